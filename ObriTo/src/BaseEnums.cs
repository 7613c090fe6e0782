/*
 * Enumerations shared across the program: balloon tip icons, notification severities, and two
 * command sets. The two command sets have identical member names and values, 1017 through 1025.
 */
namespace ObriTo
{
    /// <summary>
    /// None is first, so it is 0 and is the value an unset field of this type holds.
    /// </summary>
    public enum BalloonTipIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public enum NotificationType
    {
        Information,
        Warning,
        Error
    }

    public enum RemotePCPerformanceCommand
    {
        ConnectToHost = 1017,
        ExitApp = 1018,
        ConnectToChat = 1019,
        ConnectToFTU = 1020,
        Restart = 1021,
        RestartSafeMode = 1022,
        CancelConnection = 1023,
        SendErrorReport = 1024,
        CancelFTConnection = 1025
    }

    /// <summary>
    /// Each member equals the RemotePCPerformanceCommand member of the same name, so casting
    /// through int maps Restart (1021) to Restart.
    /// </summary>
    public enum ShortCutCommand
    {
        ConnectToHost = 1017,
        ExitApp = 1018,
        ConnectToChat = 1019,
        ConnectToFTU = 1020,
        Restart = 1021,
        RestartSafeMode = 1022,
        CancelConnection = 1023,
        SendErrorReport = 1024,
        CancelFTConnection = 1025
    }
}
