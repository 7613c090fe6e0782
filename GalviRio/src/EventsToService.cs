/*
 * Signals a separate service process about user actions by first storing any payload through the
 * ConfigurationIniFile or ConfigurationIniFileForUnicode singletons and then setting a named,
 * manual-reset EventWaitHandle chosen from PredefinedGlobalEvents. One lazily created instance is
 * shared, and every Notify method follows the same path: log the call, write the data if there is
 * any, open or create the named event, call Set, and log the event name. The write always comes
 * before Set, so a waiter that wakes on the event can read the data it refers to. Each method
 * catches and logs every exception, so callers get no sign of failure.
 */
using System;
using System.Security;
using System.Threading;

namespace GalviRio
{
    /// <summary>
    /// Holds no instance state, so one shared instance can serve any thread; every method reaches
    /// other processes only through stored configuration entries and named events.
    /// </summary>
    public class EventsToService
    {
        /// <summary>
        /// Lock target used only while the first instance is being created.
        /// </summary>
        static private object _lockObjectEventsToService = new object();
        /// <summary>
        /// Stays null until GetInstance is first read, then keeps that one object for the life of
        /// the process.
        /// </summary>
        static private EventsToService instance = null;

        /// <summary>
        /// Double-checked lazy creation: after the first call, readers return the stored instance
        /// without taking the lock.
        /// </summary>
        public static EventsToService GetInstance
        {
            get
            {
                if (instance == null)
                {
                    // Two threads can both see null at the outer check, so the creation step is
                    // serialized here.
                    lock (_lockObjectEventsToService)
                    {
                        // Checked again inside the lock: the second of two racing threads finds
                        // the instance the first one created and does not replace it.
                        if (instance == null)
                        {
                            instance = new EventsToService();
                        }
                    }
                }
                return instance;
            }
        }

        public void NotifyRenameHostUpdateToService(string broadCastMessage)
            {
            try
            {
                Log.WriteLogFile($"NotifyRenameHostUpdateToService : {broadCastMessage}");
                // Uses the Unicode writer rather than ConfigurationIniFile. The first argument is
                // whatever Read returns for "Username" and "DesktopIconClick", so the entry
                // depends on that stored value.
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), broadCastMessage, "Rename Broadcast");
                // With a name, the constructor opens the system-wide event if it exists and
                // creates it otherwise. The initial state false applies only on creation. Manual
                // reset keeps the event signalled until someone calls Reset, so a waiter that
                // starts late still sees it.
                EventWaitHandle renameHostUpdateToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_RENAME_HOST_TO_SERVICE);
                // Set comes after the write so the service never wakes to a stale or missing
                // broadcast message.
                renameHostUpdateToService.Set();
                Log.WriteLogFile($"NRENAMEHUTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_RENAME_HOST_TO_SERVICE}");
            }
            catch(Exception e)
            {
                // Any failure in the read, the write, opening the event or Set ends up here. A
                // write may already have happened without the event being set.
                Log.WriteLogFile($" E @ NotifyRenameHostUpdateToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyRestartHostUpdateToService(string broadCastMessage)
        {
            try
            {
                Log.WriteLogFile($"NotifyRestartHostUpdateToService : {broadCastMessage}");
                // Same pattern as the rename notification, but under "RemoteReboot Broadcast" and
                // paired with the remote-reboot event, so the service can tell the two apart.
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), broadCastMessage, "RemoteReboot Broadcast");
                EventWaitHandle restartHostUpdateToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_REMOTE_REBOOT_TO_SERVICE);
                restartHostUpdateToService.Set();
                Log.WriteLogFile($"NRESTARTHUTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_REMOTE_REBOOT_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyRestartHostUpdateToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyRemoveHostUpdateToService(string broadCastMessage, string removeHostMsgType)
        {
            try
            {
                Log.WriteLogFile($"NotifyRemoveHostUpdateToService : {broadCastMessage}");
                // Two entries are written, the message type under "Remove Host" and the message
                // under "Remove Host Broadcast". Both come before the single Set, so the service
                // sees the pair together.
                ConfigurationIniFile.GetInstance.Write(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), removeHostMsgType, "Remove Host");
                ConfigurationIniFile.GetInstance.Write(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), broadCastMessage, "Remove Host Broadcast");
                EventWaitHandle removeHostUpdateToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST_TO_SERVICE);
                removeHostUpdateToService.Set();
                Log.WriteLogFile($"NREMOVEHUTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyRemoveHostUpdateToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyRemoveHostBroadCastUpdateToService(string broadCastMessage)
        {
            try
            {
                Log.WriteLogFile($"NotifyRemoveHostBroadCastUpdateToService : {broadCastMessage}");
                // Stored under "MachineRemoved Broadcast" and signalled on a different event from
                // NotifyRemoveHostUpdateToService, which keeps the two removal paths separate.
                ConfigurationIniFile.GetInstance.Write(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), broadCastMessage, "MachineRemoved Broadcast");
                EventWaitHandle removeHostUpdateToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_MACHINE_REMOVED_FROM_VIEWER_TO_SERVICE);
                removeHostUpdateToService.Set();
                Log.WriteLogFile($"NREMOVEHBCUTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_MACHINE_REMOVED_FROM_VIEWER_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyRemoveHostBrodCastAllUpdateToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyPersonalKeyChangeToService()
        {
            try
            {
                Log.WriteLogFile($"NotifyPersonalKeyChangeToService");
                // Carries no payload: the event alone is the message, and the service must get any
                // details from elsewhere.
                EventWaitHandle personalKeyChangeToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CHANGE_SELF_PK_TO_SERVICE);
                personalKeyChangeToService.Set();
                Log.WriteLogFile($"NPKCTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_CHANGE_SELF_PK_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyPersonalKeyChangeToService : " + $"{e.ToString()}");
            }
        }


        public void NotifyConnectMessageTotoService(string broadCastMessage)
        {
            try
            {
                Log.WriteLogFile($"NotifyConnectMessageTotoService : {broadCastMessage}");
                // The video-chat notification writes with these same first and third arguments, so
                // both go to the same entry; only the event that follows tells the service which
                // one it is.
                ConfigurationIniFile.GetInstance.Write(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), broadCastMessage, "MessageTo Broadcast");
                EventWaitHandle connectMessageTotoService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_MESSAGETO_HOST_TO_SERVICE);
                connectMessageTotoService.Set();
                Log.WriteLogFile($"NCMTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_MESSAGETO_HOST_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyConnectMessageTotoService : " + $"{e.ToString()}");
            }
        }

        public void NotifyEndSessionToHostToService(string broadCastMessage)
        {
            try
            {
                Log.WriteLogFile($"NotifyEndSessionToHostToService : {broadCastMessage}");
                ConfigurationIniFile.GetInstance.Write(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), broadCastMessage, "End Session Broadcast");
                EventWaitHandle endSessionToHostToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_END_INSESSION_TO_SERVICE);
                endSessionToHostToService.Set();
                Log.WriteLogFile($"NESTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_END_INSESSION_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyEndSessionToHostToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyServiceRestartToService()
        {
            try
            {
                Log.WriteLogFile($"NotifyServiceRestartToService");
                // Signal only, with no stored data.
                EventWaitHandle serviceRestartToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_START1_TO_SERVICE);
                serviceRestartToService.Set();
                Log.WriteLogFile($"NSRTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_START1_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyServiceRestartToService [" + $"{e.ToString()}" + "]");
            }
        }
        public void NotifySetGroupUpdateEventToService(string groupInfo, string userName)
        {
            try
            {
                Log.WriteLogFile($"NotifySetGroupUpdateEventToService");
                // Here the caller's userName is the last argument and the section-like first
                // argument is the literal "group_info". This differs from the broadcast writes,
                // which put the Read result first.
                ConfigurationIniFile.GetInstance.Write("group_info", groupInfo, userName);
                // Built by string concatenation with no escaping. For groupInfo "Sales" this gives
                // {"message_type":"HOST_DETAILS_UPDATE","details":{"group_info":"Sales"}}.
                string data_Json = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"group_info\":\"" + groupInfo + "\"}}";
                // The JSON goes under the caller-supplied userName rather than the value read from
                // "DesktopIconClick", and it is written after the plain group_info entry so both
                // exist before Set.
                ConfigurationIniFile.GetInstance.Write(userName, data_Json, "GroupInfo Broadcast");
                EventWaitHandle serviceGroupInfoToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_GROUP_INFO_UPDATE_TO_SERVICE);
                serviceGroupInfoToService.Set();
                Log.WriteLogFile($"NSGPETS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_GROUP_INFO_UPDATE_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($"E @ NotifySetGroupUpdateEventToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyOpenChatToService()
        {
            try
            {
                Log.WriteLogFile($"NotifyOpenChatToService");
                // Signal only: the event itself asks the service to open chat.
                EventWaitHandle chatOpenToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CHAT_OPEN_TO_SERVICE);
                chatOpenToService.Set();
                Log.WriteLogFile($"NOCTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_CHAT_OPEN_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyOpenChatToService : " + $"{e.ToString()}");
            }
        }
        public void NotifyCloseConnectedViewerSessionToService(string viewerMachineID)
        {
            try
            {
                Log.WriteLogFile($"NotifyCloseConnectedViewerSessionToService : {viewerMachineID}");
                // The viewer ID is stored with the fixed arguments "SessionCloseList" and
                // "multiple_conn", not per user. A second call before the service reads it stores
                // a new ID with the same key arguments.
                ConfigurationIniFile.GetInstance.Write("SessionCloseList", viewerMachineID, "multiple_conn");
                EventWaitHandle closeConnectionToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_CONNECTION_TO_SERVICE);
                closeConnectionToService.Set();
                Log.WriteLogFile($"NCCVSTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_CONNECTION_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($"E @ NotifyCloseConnectedViewerSessionToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyWindowsLoginChangeToService()
        {
            try
            {
                Log.WriteLogFile($"NotifyWindowsLoginChangeToService");
                // No data is written, so the service must read the current Windows-login setting
                // itself when signalled.
                EventWaitHandle windowsLoginChangeToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ALLOW_WIN_AUTH_TO_SERVICE);
                windowsLoginChangeToService.Set();
                Log.WriteLogFile($"NWLCTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_ALLOW_WIN_AUTH_TO_SERVICE}");
            }
            catch(Exception e)
            {
                Log.WriteLogFile($" E @ NotifyWindowsLoginChangeToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyBHSInstallUninstallToService(bool isBHSInstall)
        {
            try
            {
                Log.WriteLogFile($"NotifyBHSInstallUninstallToService : " + $"{isBHSInstall.ToString()}");
                // true selects the install event and false the uninstall event, so one method
                // drives two distinct named events and the log records the chosen name.
                string eventName = isBHSInstall ? PredefinedGlobalEvents.GetInstance.EVENT_BHS_INSTALL_TO_SERVICE
                                               : PredefinedGlobalEvents.GetInstance.EVENT_BHS_UNINSTALL_TO_SERVICE;
                EventWaitHandle bhsInstallUninstallToService = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                bhsInstallUninstallToService.Set();
                Log.WriteLogFile($"NBHSIUTS event set : " + $"{eventName}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyBHSInstallUninstallToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyPrinterInstallUninstallToService(bool isPrinterInstall)
        {
            try
            {
                Log.WriteLogFile($"NotifyPrinterInstallUninstallToService : " + $"{isPrinterInstall.ToString()}");
                // Same true/false selection as the BHS method, applied to the printer install and
                // uninstall events.
                string eventName = isPrinterInstall ? PredefinedGlobalEvents.GetInstance.EVENT_PRINTER_INSTALL_TO_SERVICE
                                               : PredefinedGlobalEvents.GetInstance.EVENT_PRINTER_UNINSTALL_TO_SERVICE;
                EventWaitHandle printerInstallUninstallToService = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                printerInstallUninstallToService.Set();
                Log.WriteLogFile($"NPIUTS event set : " + $"{eventName}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyPrinterInstallUninstallToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyWOLUpdateToService(string wolValue)
        {
            try
            {
                // For wolValue "1" the message is
                // {"message_type":"HOST_DETAILS_UPDATE","details":{"wol":"1"}}. The value is
                // inserted unescaped.
                string message = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + wolValue + "\"}}";
                Log.WriteLogFile($"NotifyWOLUpdateToService : " + $"{message}");
                // Argument order differs from the broadcast writes: the fixed "WOL Updated" comes
                // first and the Read result last.
                ConfigurationIniFile.GetInstance.Write("WOL Updated", message, ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                EventWaitHandle wolUpdateToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WOL_UPDATE_TO_SERVICE);
                wolUpdateToService.Set();
                Log.WriteLogFile($"NWOLUTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_WOL_UPDATE_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyWOLUpdateToService : " + $"{e.ToString()}");
            }
        }


        public void NotifyWOLToHostUpdateToService(string wolHostMachineID)
        {
            try
            {
                Log.WriteLogFile($"NotifyWOLToHostUpdateToService : {wolHostMachineID}");
                // Read once into a local and passed as the third argument, unlike the broadcast
                // methods, which read it inline as the first argument.
                string viewerMachineName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // The target host's machine ID is stored before the wake-on-LAN event is set, so
                // the service knows which host to act on.
                ConfigurationIniFile.GetInstance.Write("Wolmacid", wolHostMachineID, viewerMachineName);
                EventWaitHandle wolViewViaSuiteToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WOL_VIA_SUITE_TO_SERVICE);
                wolViewViaSuiteToService.Set();
                Log.WriteLogFile($"NWOLTHUTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_WOL_VIA_SUITE_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyWOLToHostUpdateToService : " + $"{e.ToString()}");
            }
        }

        public void NotifyProxySettingChangeToService()
        {
            try
            {
                Log.WriteLogFile($"NotifyProxySettingChangeToService");
                // Signal only; the service is expected to reload the proxy settings on its own.
                EventWaitHandle proxyChangeToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_PROXY_CHANGE_TO_SERVICE);
                proxyChangeToService.Set();
                Log.WriteLogFile($"NPSCTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_PROXY_CHANGE_TO_SERVICE}");
            }
            catch(Exception e)
            {
                Log.WriteLogFile($"E @ NotifyProxySettingChangeToService : " + $"{e.ToString()}"); 
            }
        }

        public void NotifyVideoChatBroadCastToHostToService(string broadCastMessage)
        {
            try
            {
                Log.WriteLogFile($"NotifyVideoChatBroadCastToHostToService : {broadCastMessage}");
                // Shares the "MessageTo Broadcast" entry with NotifyConnectMessageTotoService but
                // sets the video-chat event, so the event decides how the stored message is
                // treated.
                ConfigurationIniFile.GetInstance.Write(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), broadCastMessage, "MessageTo Broadcast");
                EventWaitHandle notifyVideoChatBroadCastToHostToService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_VIDEO_CHAT_TO_SERVICE);
                notifyVideoChatBroadCastToHostToService.Set();
                Log.WriteLogFile($"NVCBTHTS event set : " + $"{PredefinedGlobalEvents.GetInstance.EVENT_VIDEO_CHAT_TO_SERVICE}");
            }
            catch (Exception e)
            {
                Log.WriteLogFile($" E @ NotifyVideoChatBroadCastToHostToService : " + $"{e.ToString()}");
            }
        }
    }
}
