/*
 * Holds public Thread fields, grouped under feature comments, plus one CancellationTokenSource,
 * each usable as a ref slot for the ThreadFunctions helpers. Those helpers abort a thread still
 * alive in the slot before storing the new one, and ThreadFunctions.AbortThread aborts and then
 * nulls it, so a slot normally holds the latest thread started through it. The class does no
 * thread work itself: every field starts as null and callers read and write it directly. Dispose
 * only sets a flag; it neither aborts nor joins any thread held here.
 */
using System;
using System.Threading;

namespace GalviRio
{
    public class ListOfThreads : IDisposable
    {
        #region "Thread_Variables"

        // Login
        public Thread LoginThread;
        /// <summary>
        /// The fields are public and carry no synchronization of their own, so two callers writing
        /// the same slot at once are ordered only by the lock inside whichever ThreadFunctions
        /// helper they call.
        /// </summary>
        public Thread ThridPartyLoginThread;
        public Thread ThridPartyLoginAbortThread;
        public Thread LoginSucessThread;
        public Thread AutoLoginThread;
        public Thread NetworkMonitorThread;
        public Thread ServiceCPUMonitorThread;
        public Thread AttendedAccessThread;
        public Thread SetupUnhandledExceptionThread;
        public Thread ClientPipeThread;
        public Thread CallBriveDor360RenameThread;
        public Thread SuiteWebsocketForRefreshThread;
        public Thread RestartWebSocketThread;
        public Thread DequeueThread;
        public Thread SearchThread;
        public Thread SendMailThread;
        public Thread BlankHostScreenOperationEventThread;
        public Thread RemotePrinterOperationEventThread;
        public Thread WaitForRPCVideoChatFromHostEventthread;
        public Thread LaunchVideoChatHostThread;
        public Thread AdminAuthCredenResponseThread;
        public Thread CancelledAccountThread;
        public Thread PasswordChangedThread;
        public Thread AccountUpgradeNoficationThread;
        public Thread AccountUpdateuserSettingsNoficationThread;
        public Thread GetUserTypeThread;
        public Thread GetFreeTrialThread;
        public Thread HandleBRIVEDOR360NotificationThread;
        public Thread NetworkAddressChangedEventHandlerThread;
        public Thread GetPublicIPFornetWorkFluctuationThread;
        public Thread GetCurrentLocalIPAddressThread;

        public Thread GetPolicyInformationThread;
        public Thread GroupAPICallNetworkChangeThead;
        public Thread SchedulerAPICallNetworkChangeThead;
        public Thread UIOpenThread;
        public Thread PolicyComputerSettingsUpdateThread;
        public Thread AwaitStartConnectingEventThread;
        /// <summary>
        /// The only field that is not a Thread. The CancellationToken overload of
        /// ThreadFunctions.CreateThread overwrites it with a fresh source on every call, and
        /// AbortThread(ref CancellationTokenSource) calls Cancel on it; a thread started that way
        /// stops only if its method checks the token.
        /// </summary>
        public CancellationTokenSource StartConnectingcancellationTokenSource;
        public Thread AwaitShowConfigureNowButtonEventFromServiceEventThread;
        public Thread AwaitAccountCancelEventThread;
        public Thread AwaitLogoutForCertErrorEventThread;
        public Thread ValidatePublicIPThread;
        public Thread ProcessPreLoginShortcutClicksThread;
        public Thread UploadLogstoE2Thread;

        // New CLient
        public Thread StickyNoteThread;
        public Thread ReadCoreViewerPipeMessagesThread;
        public Thread AwaitAccountUpgradeEventThread;
        public Thread WaitForConnectedHostEventAtAccessedHostThread;
        public Thread SendErrorReportThread;
        public Thread FreeTrialThread;
        public Thread AwaitForUserComputerSettingChangedEventThread;
        public Thread CheckAudioDeviceConnectedORNotThread;
        public Thread UpdateSystemMacIDWithSerialNumberthread;
        public Thread FetchLocalPrinterInfoThread;
        public Thread PopulateAutoRecordingPathThread;
        public Thread AwaitForAccountUpgradeEventthread;
        public Thread AwaitForBackupActivateEventthread;
        public Thread AwaitForAudioEventthread;
        public Thread AwaitForReverifyUserInfothread;
        public Thread AwaitForShowConfigureGridthread;

        //Restore_Classic
        public Thread WaitForMany2OneCountEventFromServiceThread;
        public Thread WaitForReconnectionFromServiceThread;
        public Thread WaitForReconnectionSuccessfulFromServiceThread;
        public Thread WaitForReconnectionEndFromServiceThread;
        public Thread FullRefreshFromServiceThread;
        public Thread IncrementalRefreshFromServiceThread;
        public Thread MachineRemovedFromServiceThread;
        public Thread WebDashBoardMachineRemovedFromServiceThread;
        public Thread SelfMachineRemovedFromServiceThread;
        public Thread GroupUpdateFromServiceThread;
        public Thread OTPErrorReportFromServiceThread;
        public Thread MACFileVaultErrorFromServiceThread;
        public Thread EnableWindowsLoginFromServiceThread;
        public Thread DisableWindowsLoginFromServiceThread;
        public Thread RemovedHostEventFromServiceThread;
        public Thread AwaitPolicySettingUpdateForComputerEventThread;
        public Thread AwaitPolicySettingUpdateEventThread;
        public Thread AwaitPolicyDeleteEventThread;
        public Thread AwaitForIPBlockedLogoutEventThread;
        public Thread AwaitForIPWhiteListEventThread;
        public Thread AwaitForAccountStatusChangeEventThread;
        public Thread AwaitForFlag6UpdateEventThread;

        //Performance Viewer
        public Thread PerformanceViewerLoginThread;
        public Thread PerformanceViewerGetUserTypeThread;
        public Thread PerformanceViewerLogoutThread;
        public Thread PerformanceViewerCloseConnectionThread;
        public Thread PerformanceViewerLaunchHardWareMonitorUtilityThread;

        //Performance Host
        public Thread PerformanceHostLoginThread;
        public Thread PerformanceHostGetUserTypeThread;
        public Thread PerformanceHostLogoutThread;
        public Thread PerformanceHostPnoValuesThread;
        public Thread PerformanceHostPnoValuesProxyLatencyUpdateThread;
        public Thread PerformanceHostPipeConnectionWithServiceThread;
        public Thread HandleAccountUpgradeThread;

        public Thread ProxyAuthThread;

        //Nexser 2.0
        public Thread WaitForRPCHostAuthStartEventThread;
        public Thread WaitForRPCHostAuthEndEventThread;
        public Thread WaitForVirtualDriverModifiedThread;

        //Mac 
        public Thread WaitForBriveDor360TrayLaunchEventThread;
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Set on the first Dispose call, whether it comes from Dispose() or from the finalizer, so
        /// later calls skip the body of Dispose(bool).
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Runs the shared cleanup with disposing set to true.
            Dispose(true);
            // Takes the object off the finalization queue, so the finalizer does not run
            // Dispose(false) a second time after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        // For memory leaks
        ~ListOfThreads()
        {
            // Reached only when Dispose was never called, because Dispose() suppresses
            // finalization.
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// The disposing flag is not read, so both paths do the same thing: mark the instance
        /// disposed. No Thread field or token source is stopped, disposed or cleared here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
    }
}
