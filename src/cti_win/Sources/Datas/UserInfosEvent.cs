namespace cti_win.Sources.Datas
{
    /// <summary>
    /// The CTI page's answer to getUserInfos(), posted back as a "getUserInfos" message.
    /// </summary>
    public class UserInfosEvent
    {
        public string? Event { get; set; }
        public UserInfosObject? Object { get; set; }

        /// <summary>
        /// True when the page reports a version 20 3CX client (Version "20.x…").
        /// </summary>
        public bool is3CXV20()
        {
            return Object?.UserData?.Version?.Split('.')[0] == "20";
        }
    }

    public class UserInfosObject
    {
        public bool? Success { get; set; }
        public UserData? UserData { get; set; }
    }

    public class UserData
    {
        public string? Extension { get; set; }
        public bool? PhysicalPhone { get; set; }
        public string? Version { get; set; }
    }
}
