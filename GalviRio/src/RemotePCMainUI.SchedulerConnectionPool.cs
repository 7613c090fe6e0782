/*
 * Holds static lock objects and window z-order handles for the main window, plus a nested pool
 * that orders a resource scheduler's hosts for connection attempts made one after another. The
 * pool's constructor builds its list once. It takes the machine IDs of the matching scheduler's
 * hosts that pass the version check, shuffles them, and moves the host saved as last connected for
 * this scheduler and user to the front. GetNextSchedulerHostToConnect then walks that list,
 * removing each ID it examines. It hands back the first host that validates as Success or Running,
 * and returns Failed once the list is exhausted.
 */
#region Namespace
using GalviRio.Properties;
using GalviRio.UserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
#endregion


namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        private static object _lockObjectPerfViewersConnections = new object();
        private static object _lockErrorObject = new object();
        private static readonly object _lockPerformanceSessionDetailsObject = new object();
        private static readonly object _lockSessionTimerObject = new object();
        private static object _lockGetHostStateDetailsObject = new object();
        private static object _lockActiveSessionDetailsObject = new object();
        private static object _lockActiveAttendedSessionDetailsObject = new object();
        private static object _lockHostAuthenticationWindowObject = new object();
        private static object _lockXMLObject = new object();
        private static object _lockRMXMLObject = new object();
        private static object _lockCMDXMLObject = new object();

        /// <summary>
        /// These are the Win32 special insert-after handles for placing a window in, or taking it
        /// out of, the topmost band.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

        private static object _lockObjectForMainUI = new object();

        private static RemotePCMainUI instance = null;
        public static readonly object _enquelockObject = new object();
        private static object _lockObjectSelection = new object();

        void ShowHostConfigurationStatusKeepingMainWindow() { ShowHostConfigurationStatusWindow(false); }
        /// <summary>
        /// When Scheduler Hosts are Connected Sequentially
        /// Preference-based Connection Logic :
        /// First Preference will be given to Last Connected Host
        /// Then Remaining Hosts are to be selected in random priority in subsequent connections.
        /// </summary>
        public class SchedulerConnectionPool
        {
            string ResourceSchedulerUid = String.Empty;
            /// <summary>
            /// Stays empty when the scheduler is missing or has no supported hosts, so
            /// GetNextSchedulerHostToConnect then returns Failed at once.
            /// </summary>
            List<String> HostsMachineIDList = new List<String>();
            public SchedulerConnectionPool(string resourceSchedulerUid)
            {
                ResourceSchedulerUid = resourceSchedulerUid;

                string myUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // The saved host is looked up under a key built from the scheduler UID, together
                // with the user name read just before it.
                string hostMachineIDToConnectFirst = ConfigurationIniFile.GetInstance.Read("PreviousConnectionPoolHost_" + ResourceSchedulerUid, myUserName);

                List<String> hostMachineIDs = new List<String>();

                if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler != null)
                {
                    RemoteHostModel schedulerToCheck = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler.FirstOrDefault(y => y.ResourceSchedulerUid == resourceSchedulerUid);
                    if (schedulerToCheck != null)
                    {
                        hostMachineIDs = schedulerToCheck.Children.Where(x => RemotePCMainUI.GetInstance.VersionCheckForSchedulerHostSupport(x.HostOS, x.iHostVersion)).Select(y => y.MachineID).ToList();
                    }
                }
                if (hostMachineIDs != null && hostMachineIDs.Any())
                {
                    Random random = new Random();
                    // Sorting by a fresh random number for each element shuffles the list, for
                    // example [A,B,C] may become [C,A,B].
                    List<String> hostMachineIDListToBeConnected = hostMachineIDs.OrderBy(x => random.Next()).ToList();

                    // The saved ID is removed, if present, and then inserted at index 0. It is
                    // inserted even when it was not among the supported hosts, so [C,A,B] with
                    // saved B becomes [B,C,A].
                    if (!String.IsNullOrEmpty(hostMachineIDToConnectFirst))
                    {
                        if (hostMachineIDListToBeConnected.Contains(hostMachineIDToConnectFirst))
                        {
                            hostMachineIDListToBeConnected.Remove(hostMachineIDToConnectFirst);
                        }
                        hostMachineIDListToBeConnected.Insert(0, hostMachineIDToConnectFirst);
                    }

                    HostsMachineIDList = hostMachineIDListToBeConnected;
                }
            }

            public SchedulerHostAvailability GetNextSchedulerHostToConnect(ref RemoteHostModel nextHostItem)
            {
                // Iterates over a copy because HostsMachineIDList is modified inside the loop.
                foreach (var item in HostsMachineIDList.Select(x => x).ToList())
                {
                    RemoteHostModel host = RemotePCMainUI.GetInstance.CompleteHostListScheduler.FirstOrDefault(x => x.MachineID == item && x.ResourceSchedulerUid == ResourceSchedulerUid);
                    if (host != null)
                    {
                        SchedulerHostAvailability exitIssue = ValidateSchedulerHostForConnection(host);
                        // Running is accepted alongside Success and passed back to the caller, so
                        // the caller can tell an already active host from a new connection.
                        if (exitIssue == SchedulerHostAvailability.Success || exitIssue == SchedulerHostAvailability.Running)
                        {
                            nextHostItem = host;
                            // Each examined ID is removed whether it is returned or rejected. A
                            // later call therefore resumes with the untried hosts and never
                            // retries a rejected one.
                            HostsMachineIDList.Remove(item);
                            return exitIssue;
                        }
                    }
                    // IDs whose host is not found in CompleteHostListScheduler for this scheduler,
                    // or whose host fails validation, are dropped here.
                    HostsMachineIDList.Remove(item);
                }
                return SchedulerHostAvailability.Failed;
            }
            /// <summary>
            /// The checks run in order and the first match wins. A running classic or performance
            /// viewer for the host name, or a non-empty DisplayMessage, gives Running. A HostStatus
            /// other than 1, an OS version containing "-cb", or disabled concurrent sessions gives
            /// Failed. Any other host gives Success.
            /// </summary>
            private SchedulerHostAvailability ValidateSchedulerHostForConnection(RemoteHostModel hostItem)
            {
                if (CommonMethods.GetInstance.IsClassicCoreViewerRunningAndBringFront(hostItem.HostName) || CommonMethods.GetInstance.IsPerformanceCoreViewerRunningAndBringFront(hostItem.HostName))
                {
                    return SchedulerHostAvailability.Running;
                }
                else if (!String.IsNullOrEmpty(hostItem.DisplayMessage))
                {
                    return SchedulerHostAvailability.Running;
                }
                else if (hostItem.HostStatus != 1)
                {
                    return SchedulerHostAvailability.Failed;

                }
                else if (hostItem.HostOSVersion.Contains("-cb"))
                {
                    return SchedulerHostAvailability.Failed;
                }
                else if (RemotePCMainUI.GetInstance.IsConcurrentSessionDisable(hostItem))
                {
                    return SchedulerHostAvailability.Failed;
                }
                return SchedulerHostAvailability.Success;
            }
        }
    }
}
