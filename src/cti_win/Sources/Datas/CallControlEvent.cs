namespace cti_win.Sources.Datas
{
    /// <summary>
    /// A request posted by the CTI page: makeCall, disconnectCall, answerCall or shortcut, with the
    /// object of that request.
    /// </summary>
    public class CallControlEvent
    {
        public string? Event { get; set; }
        public string? CtiEvent { get; set; }
        public string? CtiCallId { get; set; }
        public CallObject? MakeCallObject { get; set; }
        public CallObject? DisconnectCallObject { get; set; }
        public CallObject? AnswerCallObject { get; set; }
        public ShortcutRequest? ShortcutData { get; set; }
    }

    public class CallObject
    {
        public string? Ext { get; set; }
        public string? Number { get; set; }
    }

    public class ShortcutRequest
    {
        public string? Id { get; set; }
        public string? StrToPaste { get; set; }
    }

    /// <summary>
    /// The result of a request, posted back to the page through AppsEventResult(json).
    /// </summary>
    public class PostMessageData
    {
        public string? EventFrom { get; set; }
        public string? CtiEvent { get; set; }
        public string? CtiCallId { get; set; }
        public string? Ext { get; set; }
        public string? Number { get; set; }
        public string? ShortcutId { get; set; }
        public bool Success { get; set; }
        public string? Message { get; set; }
    }
}
