namespace cti_win.Sources.Utils;

public static class NetworkUtils
{
    /// <summary>
    /// True when both addresses share their base domain, the last two labels of the host
    /// (app.example.com and login.example.com share example.com). A host that is an IP address or a
    /// single label (localhost) must be the same as a whole; an address without a host matches nothing.
    /// </summary>
    public static bool IsSameBaseDomain(string url1, string url2)
    {
        string? baseDomain = BaseDomain(url1);
        return baseDomain != null && string.Equals(baseDomain, BaseDomain(url2), StringComparison.OrdinalIgnoreCase);
    }

    private static string? BaseDomain(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) || string.IsNullOrEmpty(uri.Host))
        {
            return null;
        }

        string[] labels = uri.Host.Split('.');
        return uri.HostNameType != UriHostNameType.Dns || labels.Length <= 2 ? uri.Host : string.Join('.', labels[^2..]);
    }
}
