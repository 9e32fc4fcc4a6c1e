namespace cti_win.Sources.Datas
{
    /// <summary>
    /// The configuration of a client origin: its named addresses (the CTI page under "CTI", links to
    /// open outside under "OPEN_BLANK…") and the integrator logos, saved as local files.
    /// </summary>
    public class GetUrlResult
    {
        public bool Result { get; set; }
        public List<UrlEntry>? Urls { get; set; }
        public string? IntegratorLogoDarkLocalPath { get; set; }
        public string? IntegratorLogoWhiteLocalPath { get; set; }
    }

    public class UrlEntry
    {
        public string? Name { get; set; }
        public string? Link { get; set; }
    }

    public enum UrlType
    {
        CTI,
    }

    public static class UrlTypeExtensions
    {
        /// <summary>
        /// The name of the entry in GetUrlResult.Urls, and of the "Default_…" setting.
        /// </summary>
        public static string ToValue(this UrlType urlType)
        {
            return urlType.ToString();
        }
    }

    public class CheckUpdateResult
    {
        public bool Result { get; set; }
        public string? Version { get; set; }
    }

    public class UpdateHashResult
    {
        public bool Result { get; set; }
        public string? FileName { get; set; }
        public string? FileHash { get; set; }
    }

    public class DownloadUpdateResult
    {
        public bool Result { get; set; }
        public string? FilePath { get; set; }
    }
}
