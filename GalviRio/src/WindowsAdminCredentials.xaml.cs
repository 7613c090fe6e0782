/*
 * Offers two ways to authenticate as Windows administrator on a remote host, which is identified
 * by a machine id and a connection id. The remote-user path opens a short-lived websocket to a
 * broker, sends one adminAuth message and closes the socket. The technician path opens an
 * AdminAuthentication window and registers it, keyed by connection id, in a dictionary on the
 * shared RemotePCMainUI instance. Construction first closes any such window already open for the
 * same connection. Closing this window removes its connection id from a second dictionary,
 * AdminCredobjectsDict.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.ComponentModel;
using System.Web;
using System.Windows.Input;
using System.Threading;
using WebSocketClient;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for WindowsAdminCredentials.xaml
    /// </summary>
    /// 

    public partial class WindowsAdminCredentials : Window, IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing) // Take input for current instance disposing status
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }

        }
        #endregion

        ~WindowsAdminCredentials()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both values are set once by the constructor. HostconnectionID is the key into both
        /// dictionaries and the section name for the broker settings.
        /// </summary>
        private string Hostmacid = string.Empty;
        private string HostconnectionID = string.Empty;

        public WindowsAdminCredentials(string hostmacid, string hostconnectionID)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

            InitializeComponent();

            Hostmacid = hostmacid;
            HostconnectionID = hostconnectionID;
            CheckAndCloseExistingAdminAuthenticationWindow();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {            
            this.Close();
        }
        private void btnByRemoteUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RPCWebSocketClient wsc_agent = CreateWebscocketForByRemoteUser();
                // The helper returns a client even when every attempt fails, so isConnected is
                // checked as well. Without a connection nothing is sent, but the window still
                // closes.
                if (wsc_agent != null && wsc_agent.isConnected)
                {
                    string SendAdminAuthMsg = GetAdminAuthMsg();
                    wsc_agent.SendData(SendAdminAuthMsg);
                    Log.WriteLogFile("MessageTo success: msg SendAdminAuth ByRemoteUser - " + SendAdminAuthMsg);

                    // Blocks the UI thread for one second before closing the socket, which gives
                    // the send time to go out.
                    Thread.Sleep(1000);
                    wsc_agent.CloseConnection();
                    wsc_agent = null;
                }
                this.Close();
            }
            catch (Exception ex)
            {
                // On an exception, only a log line is written and the window stays open.
                Log.WriteLogFile("Exception @ btnByRemoteUser_Click = " + ex.ToString());
            }
        }
        private void btnByTechnician_Click(object sender, RoutedEventArgs e)
        {
            // Runs on the dispatcher thread. If Application.Current is null, the null-conditional
            // skips everything, including closing this window.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                AdminAuthentication obj = new AdminAuthentication(Hostmacid, HostconnectionID);
                obj.Show();
                // Turning Topmost on and then off brings the new window to the front without
                // leaving it pinned above other windows.
                obj.Topmost = true;
                obj.Topmost = false;
                obj.Activate();

                // If an entry for this connection already exists, it is kept, and the new window
                // is not registered.
                if (!RemotePCMainUI.GetInstance.AdminAuthenticationobjectsDict.ContainsKey(HostconnectionID))
                {
                    RemotePCMainUI.GetInstance.AdminAuthenticationobjectsDict.Add(HostconnectionID, obj);
                }

                this.Close();
            });
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down, so that exception is ignored.
                this.DragMove();
            }
            catch (Exception)
            {

            }
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Every route that closes the window, including the button handlers' Close calls,
                // passes through here and drops this connection's entry from AdminCredobjectsDict.
                RemoveObjectsFromDict(HostconnectionID);
                this.Dispose();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception in Window_Closing - {ex.ToString()}");
            }
        }

        private RPCWebSocketClient CreateWebscocketForByRemoteUser()
        {
            string url = string.Empty;
            string broker = ConfigurationIniFile.GetInstance.Read("AttendedBroker", HostconnectionID);
            string access_token = ConfigurationIniFile.GetInstance.Read("Access_token", HostconnectionID);
            string hostdesc = ConfigurationIniFile.GetInstance.Read("Script_hostdesc", HostconnectionID);
            // An empty stored broker falls back to a built-in default host.
            if (string.IsNullOrEmpty(broker))
            {
                broker = "broker1.relay-host.example";
            }
            // The local machine id from General Settings is sent with an _U suffix, and
            // HostconnectionID serves as the username.
            url = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_U", broker, HostconnectionID, access_token, ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim());
            string WebSocketURL = string.Empty;
            string proxyUsername = string.Empty;
            string proxyPassword = string.Empty;

            #region  Set proxy parameters

            // web proxy
            if (CommonMethods.GetInstance.IsLocalProxyConfigured())
            {
                // A configured local proxy supplies the proxy URL and its credentials. Otherwise
                // all three stay empty and are passed that way.
                WebSocketURL = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                proxyUsername = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                proxyPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
            }

            #endregion

            // Makes at most three attempts, 500 ms apart. Failures one and two sleep and log,
            // while the third breaks out at once and returns the unconnected client.
            int retryCount = 0;
            RPCWebSocketClient wsc_user;
            while (true)
            {
                wsc_user = new RPCWebSocketClient(url, WebSocketURL, proxyUsername, proxyPassword);
                if (wsc_user.isConnected)
                { break; }
                else
                {
                    retryCount += 1;
                    if (retryCount >= 3)
                    { break; }
                    else
                    { Thread.Sleep(500); }

                    Log.WriteLogFile("WebSocketClient Creation For AttendedAccess Failed retryCount " + retryCount.ToString());
                }
            }
            Log.WriteLogFile("WebSocketClient Created For Attended SendAdminAuth Msg ByRemoteUser ");
            return wsc_user;
        }
        private string GetAdminAuthMsg()
        {
            string msg = string.Empty;
            try
            {
                string SenderName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string SenderMachineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                string ReceiverName = string.Empty;

                string ReceiverMachineID = string.Empty;
                ReceiverName = HostconnectionID;
                ReceiverMachineID = HostconnectionID;
                String HostIP = ConfigurationIniFile.GetInstance.Read("HostIP", Hostmacid);
                // Placeholders are filled with Replace rather than string.Format, because the
                // template has literal JSON braces that Format would reject. to_machine_id gets
                // Hostmacid, while to_username and hostdesc both get HostconnectionID; the account
                // name and password fields stay empty.
                msg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{0}\",\"from_machine_id\":\"{3}\",\"to_username\":\"{1}\",\"from_username\":\"{6}\",message_details:{\"type\":\"adminAuth\",\"hostdesc\":\"{2}\",\"accountUsername\":\"{5}\",\"accountPassword\":\"{4}\",\"timeStamp\":\"{7}\"}}";
                msg = msg.Replace("{1}", ReceiverMachineID);
                msg = msg.Replace("{0}", Hostmacid);
                msg = msg.Replace("{2}", this.HostconnectionID);
                msg = msg.Replace("{4}", "");
                msg = msg.Replace("{5}", "");
                msg = msg.Replace("{3}", SenderMachineID);
                msg = msg.Replace("{6}", SenderName);
                // The timestamp is local time written as month, day, four-digit year, hour
                // (24-hour), minute and second, with no separators.
                msg = msg.Replace("{7}", DateTime.Now.ToString("MMddyyyyHHmmss"));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception in WindowsAdminCredentials- GetAdminAuthMsg - " + ex.ToString());
            }
            // If reading settings throws, whatever msg held at that point is returned, and it may
            // still be empty.
            return msg;
        }
        private void RemoveObjectsFromDict(string ConnectionID)
        {
            try
            {
                if (RemotePCMainUI.GetInstance.AdminCredobjectsDict.ContainsKey(ConnectionID))
                {
                    RemotePCMainUI.GetInstance.AdminCredobjectsDict.Remove(ConnectionID);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception in RemoveConnectionIDFromDict - {ex.ToString()}");
            }
        }
        /// <summary>
        /// If the stored object is not an AdminAuthentication, the as-cast yields null and the
        /// Close call throws. The error is then logged, and the entry stays in the dictionary.
        /// </summary>
        private void CheckAndCloseExistingAdminAuthenticationWindow()
        {
            try
            {
                if (RemotePCMainUI.GetInstance.AdminAuthenticationobjectsDict.ContainsKey(HostconnectionID))
                {
                    (RemotePCMainUI.GetInstance.AdminAuthenticationobjectsDict[HostconnectionID] as AdminAuthentication).Close();
                    RemotePCMainUI.GetInstance.AdminAuthenticationobjectsDict.Remove(HostconnectionID);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception in Remove AdminAuthenticationobjects From Dict - {ex.ToString()}");
            }
        }
    }
}
