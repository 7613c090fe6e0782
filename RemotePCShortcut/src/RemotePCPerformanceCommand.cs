/*
 * Gives the named commands fixed, consecutive numeric codes from 1017 through 1025.
 */
using System.Web.Script.Serialization;
using System.Dynamic;
using System.Net.Mail;
using Microsoft.Win32;

namespace RemotePCShortcut
{
    /// <summary>
    /// Lists the codes used for each command
    /// </summary>
    public enum RemotePCPerformanceCommand
    {
        /// <summary>
        /// Explicit values keep each code unchanged even if members are reordered or new ones are
        /// inserted.
        /// </summary>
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
