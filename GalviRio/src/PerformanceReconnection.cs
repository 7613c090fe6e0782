namespace GalviRio
{
    /// <summary>
    /// Values needed to resume a session; connectionId is a string here although the launch
    /// arguments hold it as a long.
    /// </summary>
    public class PerformanceReconnection
    {
        public string sessionKey { get; set; }
        public string connectionId { get; set; }
        public string bestProxy { get; set; }
    }
}
