/*
 * Watches the current user's Internet Settings registry key and reacts when the proxy
 * configuration changes. RegistryWatcher opens a key under HKEY_CURRENT_USER on a background
 * thread and loops, arming an asynchronous notification for value changes anywhere in the subtree
 * and raising RegistryChanged on that same thread each time one fires. ProxyChangeDetector, a
 * lazily created singleton, owns one watcher. It handles the watcher's event by recording the
 * trigger time and reloading the proxy details, then either re-checks proxy authentication or
 * stops the authentication thread and closes any open message box.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace GalviRio.CommonClasses
{
    public class RegistryWatcher
    {
        private readonly string registryKeyPath;
        private Thread monitoringThread;
        private volatile bool isRunning;
        /// <summary>
        /// Stop signals this to wake the monitoring thread out of its wait; Start resets it so a
        /// stopped watcher can be started again.
        /// </summary>
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

        private const uint HKEY_CURRENT_USER = 0x80000001;
        private const uint KEY_READ = 0x20019;
        private const uint REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint RegOpenKeyEx(uint hKey, string lpSubKey, uint ulOptions, uint samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint RegNotifyChangeKeyValue(IntPtr hKey, bool bWatchSubtree, uint dwNotifyFilter, IntPtr hEvent, bool fAsynchronous);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint RegCloseKey(IntPtr hKey);

        public event EventHandler RegistryChanged;
        public RegistryWatcher(string registryKeyPath)
        {
            this.registryKeyPath = registryKeyPath;
        }
        /// <summary>
        /// Returns at once; the key is opened on the new thread, so a failure to open it is thrown
        /// there rather than to this caller. As a background thread it does not keep the process
        /// alive.
        /// </summary>
        public void Start()
        {
            isRunning = true;
            stopEvent.Reset();
            monitoringThread = new Thread(MonitorRegistryKey)
            {
                IsBackground = true
            };
            monitoringThread.Start();
        }
        /// <summary>
        /// Clearing isRunning before setting stopEvent means the woken loop sees the flag as false
        /// and exits; Join then blocks until the key handle has been closed.
        /// </summary>
        public void Stop()
        {
            isRunning = false;
            stopEvent.Set();
            monitoringThread?.Join();
        }
        private void MonitorRegistryKey()
        {
            IntPtr registryKeyHandle = IntPtr.Zero;
            try
            {
                // KEY_READ access is enough for RegNotifyChangeKeyValue; the finally block closes
                // the handle whether the loop ends normally or throws.
                uint result = RegOpenKeyEx(HKEY_CURRENT_USER, registryKeyPath, 0, KEY_READ, out registryKeyHandle);
                if (result != 0 || registryKeyHandle == IntPtr.Zero)
                {
                    throw new InvalidOperationException("Failed to open registry key for monitoring.");
                }
                using (AutoResetEvent changeEvent = new AutoResetEvent(false))
                {
                    while (isRunning)
                    {
                        // Asynchronous registration signals changeEvent, and waiting on it together
                        // with stopEvent lets Stop end the wait. Re-checking isRunning keeps a change
                        // that arrives after Stop from being raised.
                        if (RegNotifyChangeKeyValue(registryKeyHandle, true, REG_NOTIFY_CHANGE_LAST_SET, changeEvent.SafeWaitHandle.DangerousGetHandle(), true) == 0
                            && WaitHandle.WaitAny(new WaitHandle[] { changeEvent, stopEvent }) == 0 && isRunning)
                        {
                            RegistryChanged?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
            finally
            {
                if (registryKeyHandle != IntPtr.Zero)
                {
                    RegCloseKey(registryKeyHandle);
                }
            }
        }

    }

    public class ProxyChangeDetector
    {
        private const string ProxyRegistryKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private RegistryWatcher registryWatcher;

        private static object _lockObjectForMainUI = new object();

        private static ProxyChangeDetector instance = null;

        public static ProxyChangeDetector GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObjectForMainUI)
                    {
                        if (instance == null)
                        {
                            instance = new ProxyChangeDetector();
                        }
                    }
                }

                return instance;
            }
        }

        public void StartRegistryWatcher()
        {
            try
            {
                Log.WriteLogFile("***** strat local proxy watcher *****");
                // The null check makes repeated calls do nothing while a watcher exists, and
                // removing the handler before adding it keeps OnProxySettingsChanged subscribed
                // once.
                if (registryWatcher == null)
                {
                    registryWatcher = new RegistryWatcher(ProxyRegistryKey);
                    registryWatcher.RegistryChanged -= OnProxySettingsChanged;
                    registryWatcher.RegistryChanged += OnProxySettingsChanged;
                    registryWatcher.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ StartRegistryWatcher [" + ex.ToString() + "]");
            }
        }
         /// <summary>
         /// Blocks until the watcher thread ends; clearing the field lets StartRegistryWatcher
         /// create a fresh watcher afterwards.
         /// </summary>
         void StopRegistryWatcher()
        {
            registryWatcher?.Stop();
            registryWatcher = null;
        }
        /// <summary>
        /// Runs on the watcher thread, not the UI thread; any exception is logged here so it does
        /// not reach the monitoring loop.
        /// </summary>
        void OnProxySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                RemotePCMainUI.GetInstance.WriteCurrentTriggerTime("ProxyDetectTriggerTime");

                HandleProxySettingsChange();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ OnProxySettingsChanged [" + ex.ToString() + "]");
            }
        }

        void HandleProxySettingsChange()
        {
            try
            {
                // The handler is detached while this work runs and reattached in the finally
                // block, so it comes back even when fetching or checking the proxy throws.
                registryWatcher.RegistryChanged -= OnProxySettingsChanged;

                bool bRet = CommonMethods.GetInstance.FetchConfiguredProxyDetails();
                if (bRet == true)
                {
                    CommonMethods.GetInstance.CheckProxyAuthentication();
                }
                else
                {
                    ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.ProxyAuthThread);
                    try
                    {
                        // The message box is a UI object, so it is closed on the dispatcher
                        // thread; BeginInvoke queues the close without making the watcher thread
                        // wait for it.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (CommonMethods.GetInstance.objMessageBox != null)
                            {
                                CommonMethods.GetInstance.objMessageBox.Close();
                                CommonMethods.GetInstance.objMessageBox = null;
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Ex @ HandleProxySettingsChange [" + ex.ToString() + "]");
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ HPSChange [" + ex.ToString() + "]");
            }
            finally
            {
                registryWatcher.RegistryChanged += OnProxySettingsChanged;
            }
        }

    }
}
