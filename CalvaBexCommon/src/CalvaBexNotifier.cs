/*
 * Relays two kinds of change notice, registration status and feature status, between processes
 * through two named Global events. Start opens each event or, when none exists yet, creates it
 * with rights for the logged-on Windows user, then starts one polling thread per event. A Notify
 * call sets an event; each process holding that event, this one included, wakes its thread, which
 * resets the event and raises the matching .NET event. Stop sets the shared exit flag that both
 * threads check at least once a second.
 */
using System;
using System.Threading;

namespace CalvaBex.Common
{
    public class CalvaBexNotifier
    {
        /// <summary>
        /// This is the only instance, because the constructor is private; the static thread methods
        /// reach the handles, the exit flag and the subscribers through it.
        /// </summary>
        public static CalvaBexNotifier Instance = new CalvaBexNotifier();
        public event Action OnRegistrationStatusUpdate;
        public event Action OnFeatureStatusUpdate;
        /// <summary>
        /// Starts as true, meaning stopped; Start only proceeds while it is true, and both loops
        /// end once it becomes true again.
        /// </summary>
        bool exit = true;

        /// <summary>
        /// The Global\ prefix puts the name in the namespace shared by all Windows sessions, so
        /// processes running in different sessions reach the same event.
        /// </summary>
        const string RegistrationStatusUpdateEvent = "Global\\CalvaBexRegStatusUpdate";
        const string FeatureStatusUpdateEvent = "Global\\CalvaBexFeatureStatusUpdate";

        private EventWaitHandle ewhRegistrationStatusUpdate = null;
        private EventWaitHandle ewhFeatureStatusUpdate = null;


        Thread statusCheckThread;
        Thread featureStatusCheckThread;

        private CalvaBexNotifier() { }

        /// <summary>
        /// OpenExisting throws when no such event exists or access is denied; that is logged and
        /// returned as false, so Start goes on to try creating it.
        /// </summary>
        private bool OpenRegistrationStatusUpdateEvent()
        {
            try
            {
                ewhRegistrationStatusUpdate = EventWaitHandle.OpenExisting(RegistrationStatusUpdateEvent);
                LogWriter.Debug("Open RegistrationStatusUpdateEvent success!!");
                return ewhRegistrationStatusUpdate != null;
            }
            catch (Exception e) 
            {
                LogWriter.Warning("Exception while OpenRegistrationStatusUpdateEvent: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// When no logged-on user name is found, nothing is created and false is returned, which
        /// makes Start fail.
        /// </summary>
        private bool CreateRegistrationStatusUpdateEvent()
        {
            System.Security.AccessControl.EventWaitHandleSecurity securitySettings;
            System.Security.AccessControl.EventWaitHandleAccessRule rule;

            try
            {
                string loginUserName = WindowsSessionHelper.GetLogonCurrentUserName();
                securitySettings = new System.Security.AccessControl.EventWaitHandleSecurity();

                if (!string.IsNullOrEmpty(loginUserName))
                {
                    LogWriter.Debug("Logon user name: " + loginUserName);

                    // Modify lets that user Set and Reset the event and Synchronize lets it wait,
                    // so a process running as that user can both signal and listen.
                    rule = new System.Security.AccessControl.EventWaitHandleAccessRule(loginUserName,
                        System.Security.AccessControl.EventWaitHandleRights.Modify |
                        System.Security.AccessControl.EventWaitHandleRights.ReadPermissions |
                        System.Security.AccessControl.EventWaitHandleRights.Synchronize,
                        System.Security.AccessControl.AccessControlType.Allow);

                    securitySettings.AddAccessRule(rule);

                    bool createdNew;
                    // Manual reset keeps the event signalled until a listener resets it, so a Set
                    // made while no thread is waiting is still seen on the next wait. If another
                    // process created this name first, the constructor opens that event instead.
                    ewhRegistrationStatusUpdate = new EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, RegistrationStatusUpdateEvent, out createdNew, securitySettings);

                    LogWriter.Info("Create RegistrationStatusUpdateEvent success!!");
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while CreateRegistrationStatusUpdateEvent: " + ex.Message);
            }
            return (ewhRegistrationStatusUpdate != null);
        }

        private void CreateStatusCheckThread()
        {
            statusCheckThread = new Thread(new ThreadStart(StatusCheckThread));
            statusCheckThread.Start();
        }

        private void CreateFeatureStatusCheckThread()
        {
            featureStatusCheckThread = new Thread(new ThreadStart(FeatureStatusCheckThread));
            featureStatusCheckThread.Start();
        }

        static void StatusCheckThread()
        {
            LogWriter.Info("CalvaBexNotifier: Starting notifier status check thread");

            while (!Instance.exit && (Instance.ewhRegistrationStatusUpdate != null))
            {
                try
                {
                    // The 1000 ms timeout means a Stop is noticed within about one second, even
                    // when no notice arrives.
                    if (!Instance.ewhRegistrationStatusUpdate.WaitOne(1000))
                    {
                        if (Instance.exit)
                            break;

                        continue;
                    }

                    LogWriter.Info("CalvaBexNotifier: Registration status update event triggered");

                    if (Instance.ewhRegistrationStatusUpdate == null)
                        break;

                    // Resetting before the handlers run means a Set that arrives while they are
                    // still working leaves the event signalled, so the next wait returns at once
                    // and that notice is not lost.
                    Instance.ewhRegistrationStatusUpdate.Reset();

                    if (Instance.exit)
                        break;

                    // Subscribers run on this background thread, not on the thread that called
                    // Notify. An exception they throw is logged below and the loop keeps
                    // listening.
                    if (Instance.OnRegistrationStatusUpdate != null)
                    {
                        LogWriter.Info("CalvaBexNotifier: notifying all...");
                        Instance.OnRegistrationStatusUpdate.Invoke();
                    }
                }
                catch (Exception e)
                {
                    LogWriter.Error("Exception in status check thread: " + e.Message);
                }
            }

            LogWriter.Info("CalvaBexNotifier: Notifier status check thread stopped");
        }

        /// <summary>
        /// Does nothing until Start has obtained the handle; errors from Set are logged, not
        /// thrown.
        /// </summary>
        public void NotifyRegistrationStatusUpdate()
        {
            LogWriter.Debug("Notifying registration status update");
            SetRegistrationStatusEvent();
        }

        void SetRegistrationStatusEvent()
        {
            LogWriter.Debug("SetRegistrationStatusEvent");

            if (ewhRegistrationStatusUpdate == null)
                return;

            try
            {
                ewhRegistrationStatusUpdate.Set();
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception on registration status update: " + e.Message);
            }
        }

        /// <summary>
        /// Returns true at once when already running. Returns false if either event can be neither
        /// opened nor created; in that case no thread starts and exit stays true.
        /// </summary>
        public bool Start()
        {
            // create/open event
            if (!exit)
                return true;

            // wait for threads of an earlier run to end before starting new ones
            if (statusCheckThread != null && statusCheckThread != Thread.CurrentThread)
                statusCheckThread.Join();
            // A thread is not joined from itself, for example when a subscriber calls Start,
            // because a thread joining itself would never return.
            if (featureStatusCheckThread != null && featureStatusCheckThread != Thread.CurrentThread)
                featureStatusCheckThread.Join();

            // Opening comes first, so a later process attaches to the event an earlier one
            // created.
            if (!OpenRegistrationStatusUpdateEvent() && !CreateRegistrationStatusUpdateEvent())
                return false;

            if (!OpenFeatureStatusUpdateEvent() && !CreateFeatureStatusUpdateEvent())
                return false;

            //start thread
            exit = false;
            // exit is cleared before the threads start, because each loop ends at once while it
            // reads true.
            CreateStatusCheckThread();
            CreateFeatureStatusCheckThread();

            return true;
        }

        /// <summary>
        /// Stop does not join the threads; they end within about one wait timeout. A thread blocked
        /// in WaitOne on the closed registration handle may get an exception, which is logged
        /// before the loop sees exit. The next Start joins them.
        /// </summary>
        public bool Stop()
        {
            // close event
            if (exit)
                return true;

            exit = true;

            if (ewhRegistrationStatusUpdate != null)
            {
                ewhRegistrationStatusUpdate.Close();
                ewhRegistrationStatusUpdate = null;
            }

            return true;
        }

        public void NotifyFeatureStatusUpdate()
        {
            LogWriter.Debug("Notifying feature status update");
            SetFeatureStatusEvent();
        }

        void SetFeatureStatusEvent()
        {
            LogWriter.Debug("SetFeatureStatusEvent");

            if (ewhFeatureStatusUpdate == null)
                return;

            try
            {
                ewhFeatureStatusUpdate.Set();
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception on feature status update: " + e.Message);
            }
        }

        private bool OpenFeatureStatusUpdateEvent()
        {
            try
            {
                ewhFeatureStatusUpdate = EventWaitHandle.OpenExisting(FeatureStatusUpdateEvent);
                LogWriter.Debug("Open FeatureStatusUpdateEvent success!!");
                return ewhFeatureStatusUpdate != null;
            }
            catch (Exception e)
            {
                LogWriter.Warning("Exception while OpenFeatureStatusUpdateEvent: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Uses the same user rule and reset mode as CreateRegistrationStatusUpdateEvent, for the
        /// feature event.
        /// </summary>
        private bool CreateFeatureStatusUpdateEvent()
        {
            System.Security.AccessControl.EventWaitHandleSecurity securitySettings;
            System.Security.AccessControl.EventWaitHandleAccessRule rule;

            try
            {
                string loginUserName = WindowsSessionHelper.GetLogonCurrentUserName();
                securitySettings = new System.Security.AccessControl.EventWaitHandleSecurity();

                if (!string.IsNullOrEmpty(loginUserName))
                {
                    LogWriter.Debug("Logon user name: " + loginUserName);

                    rule = new System.Security.AccessControl.EventWaitHandleAccessRule(loginUserName,
                        System.Security.AccessControl.EventWaitHandleRights.Modify |
                        System.Security.AccessControl.EventWaitHandleRights.ReadPermissions |
                        System.Security.AccessControl.EventWaitHandleRights.Synchronize,
                        System.Security.AccessControl.AccessControlType.Allow);

                    securitySettings.AddAccessRule(rule);

                    bool createdNew;
                    ewhFeatureStatusUpdate = new EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, FeatureStatusUpdateEvent, out createdNew, securitySettings);

                    LogWriter.Info("Create FeatureStatusUpdateEvent success!!");
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while CreateFeatureStatusUpdateEvent: " + ex.Message);
            }
            return (ewhFeatureStatusUpdate != null);
        }

        /// <summary>
        /// Same loop as StatusCheckThread, but on the feature event, raising OnFeatureStatusUpdate.
        /// </summary>
        static void FeatureStatusCheckThread()
        {
            LogWriter.Info("CalvaBexNotifier: Starting notifier status check thread");

            while (!Instance.exit && (Instance.ewhFeatureStatusUpdate != null))
            {
                try
                {
                    if (!Instance.ewhFeatureStatusUpdate.WaitOne(1000))
                    {
                        if (Instance.exit)
                            break;

                        continue;
                    }

                    LogWriter.Info("CalvaBexNotifier: Feature status update event triggered");

                    if (Instance.ewhFeatureStatusUpdate == null)
                        break;

                    Instance.ewhFeatureStatusUpdate.Reset();

                    if (Instance.exit)
                        break;

                    if (Instance.OnFeatureStatusUpdate != null)
                    {
                        LogWriter.Info("CalvaBexNotifier: Feature status notifying all...");
                        Instance.OnFeatureStatusUpdate.Invoke();
                    }
                }
                catch (Exception e)
                {
                    LogWriter.Error("Exception in status check thread: " + e.Message);
                }
            }

            LogWriter.Info("CalvaBexNotifier: Notifier status check thread stopped");
        }
    }
}
