namespace GalviRio
{
    /// <summary>
    /// Single-field payload of the whiteboard launch message.
    /// </summary>
    public class PerformanceWhiteBoardMessageLaunchMsgDetails
    {
        public string HostLoggedInState { get; set; }
    }
}
