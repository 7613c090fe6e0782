/*
 * Reports how long a performance session took to connect. It measures the time since the host's
 * recorded start time, reads the viewer's settings from the configuration file and the host's
 * details from the host list, and posts them all as a form-encoded body to the error-capture web
 * endpoint. The whole report runs under a shared lock, so concurrent reports are handled one at a
 * time. Whether the post succeeds, fails or never happens, the host's entry is removed from
 * _performanceConnectionTimeInfo afterwards.
 */
namespace GalviRio
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Compression;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.ServiceProcess;
    using System.Threading;
    using System.Management;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using Amazon;
    using Amazon.Runtime;
    using Amazon.S3;
    using Amazon.S3.Model;
    using Hardcodet.Wpf.TaskbarNotification;
    using Ookii.Dialogs.Wpf;
    using Microsoft.Web.WebView2.Core;
    using DlgResult = System.Windows.Forms.DialogResult;
    using MsgBox = System.Windows.MessageBox;

    /// <summary>
    /// Interaction logic for remotepcmainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : System.Windows.Window,
            INotifyPropertyChanged
    {
        #region Performance Session Related

        /// <summary>
        /// This method is a Thread Entrypoint which executes the URL that calls the performance DB Connection time API
        /// </summary>
        /// <param name="hostMachineID"></param>
        /// <param name="info"></param>
        /// <param name="dummy"></param>
        private void CallPerformanceConnectionTimeDB(dynamic hostMachineID, object info, object dummy)
        {
            try
            {
                // Any other code that locks _lockErrorObject waits until this report, including
                // its web request, has finished.
                lock (_lockErrorObject)
                {
                    // The info argument is untyped, so the as-cast yields null both for a null
                    // argument and for an object of another type. In either case the method logs
                    // and returns, and the finally block still removes the host's entry.
                    PerformanceConnectionTimeInfo perf = info as PerformanceConnectionTimeInfo;
                    if (perf == null)
                    {
                        Log.WriteLogFile("##############CallPerformanceConnectionTimeDB info value null");
                        return;
                    }

                    // The elapsed time is only correct if StartTime was stored in UTC, because it
                    // is subtracted from UtcNow.
                    var totTime = DateTime.UtcNow - perf.StartTime;

                    int errorCode = perf.ErrorCode;
                    string errorDesc = perf.ErrorDescription;

                    // The elapsed milliseconds are formatted with two decimals, so 1234.5678 ms
                    // becomes "1234.57".
                    string totDuration = totTime.TotalMilliseconds.ToString("F2");

                    // The host model's name, version and OS fields are read below without null
                    // checks. If this lookup returns null, the resulting exception goes to the
                    // catch block, and no request is sent.
                    RemoteHostModel remoteModel = GetHosItemWithMachineID(hostMachineID);
                    Log.WriteLogFile(string.Format("##############Performance connection established in {0} ms and Proxy Pairing time " +
                                                   " {1} for host {2} and Hostdescription {3}", totDuration, perf.ProxyPairTime, hostMachineID, remoteModel.HostName));

                    string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                    string viewerID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();

                    string viewerIP = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");

                    string broker = ConfigurationIniFile.GetInstance.Read("WB", "Broker");

                    // The key read from the AT section is the trimmed username itself, not a fixed
                    // name.
                    string proxyTopic = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");


                    string viewerVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                    string token = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

                    // In this body, is_performance_session is Convert.ToInt32(true), which is 1,
                    // and access_id is sent empty. error_desc carries the proxy pairing time and
                    // the total duration joined by "|", as in "350|1234.57". The product code
                    // string is appended last, exactly as it is returned.
                    string body = HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(userName) + "&" +
                                  HttpUtility.UrlEncode("access_id") + "=" + HttpUtility.UrlEncode(string.Empty) + "&" +
                                  HttpUtility.UrlEncode("is_performance_session") + "=" + HttpUtility.UrlEncode(Convert.ToInt32(true).ToString()) + "&" +
                                  HttpUtility.UrlEncode("machine_id") + "=" + HttpUtility.UrlEncode(viewerID) + "&" +
                                  HttpUtility.UrlEncode("machine_type") + "=" + HttpUtility.UrlEncode("windows") + "&" +
                                  HttpUtility.UrlEncode("ip_address") + "=" + HttpUtility.UrlEncode(viewerIP) + "&" +
                                  HttpUtility.UrlEncode("error_code") + "=" + HttpUtility.UrlEncode(errorCode.ToString()) + "&" +
                                  HttpUtility.UrlEncode("error_desc") + "=" + HttpUtility.UrlEncode(perf.ProxyPairTime + "|" + totDuration) + "&" +
                                  HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token) + "&" +
                                  HttpUtility.UrlEncode("broker_addr") + "=" + HttpUtility.UrlEncode(broker) + "&" +
                                  HttpUtility.UrlEncode("proxy_addr") + "=" + HttpUtility.UrlEncode(GetCodeEngineConnectionDetailsFromList(hostMachineID).ProxyServer) + "&" +

                                  HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxyTopic) + "&" +
                                  HttpUtility.UrlEncode("viewer_ver") + "=" + HttpUtility.UrlEncode(viewerVersion) + "&" +
                                  HttpUtility.UrlEncode("host_ver") + "=" + HttpUtility.UrlEncode(remoteModel.Version.ToString()) + "&" +
                                  HttpUtility.UrlEncode("host_macid") + "=" + HttpUtility.UrlEncode(hostMachineID) + "&" +
                                  HttpUtility.UrlEncode("host_os") + "=" + HttpUtility.UrlEncode(remoteModel.HostOS.ToString()) + "&" +
                                  HttpUtility.UrlEncode("host_os_ver") + "=" + HttpUtility.UrlEncode(remoteModel.HostOSVersion.ToString()) + "&" + SetupProductTypeMapping.GetInstance.AppendProductCode();

                    Log.WriteLogFile("Before ShareComputertoUsers ExecuteURL");
                    string webException = string.Empty;
                    string result = string.Empty;
                    // The using block disposes the API client once the post has finished, even if
                    // the post throws.
                    using (WEBAPI apiManager = new WEBAPI(30000))
                    {
                        // The response text and any web error text come back through the ref
                        // parameters. These are only logged, not checked.
                        apiManager.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.CaptureAppErrors), body, ref result, ref webException, false);
                        Log.WriteLogFile("CallPerformanceConnectionTimeDB - api response[" + result + "] webexception [" + webException + "]");
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception is logged and swallowed here, so a failed report never stops the
                // thread that runs this entry point.
                Log.WriteLogFile("Ex @ CallPerformanceConnectionTimeDB [" + e.ToString() + "]");
            }
            finally
            {
                try
                {
                    // The removal has its own empty catch, so a failure during cleanup cannot
                    // escape the finally block either.
                    _performanceConnectionTimeInfo.Remove(hostMachineID);
                }
                catch (Exception) { }
            }
        }
        #endregion
    }
}
