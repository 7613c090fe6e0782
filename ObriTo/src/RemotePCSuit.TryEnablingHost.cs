/*
 * Enables this machine as a host for unattended access and moves the window through the outcome.
 * The file also holds an HTTP POST helper and small dispatcher-flush helpers. TryEnablingHost
 * reads the saved username from RPCSettings.ini, asks ServerCommunicator whether the host may be
 * enabled, and maps the numeric result onto Program.g_uAccessStatus. Paths that do not return
 * early go on to UpdateHostStatus and a block that sets the UI, tray icon, JSON settings and
 * monitor threads by that status. Along the way it aborts and restarts background threads kept in
 * window fields and writes shared ini sections. The enterprise click handler starts a worker
 * thread that marshals EntHostEnable back onto the UI dispatcher.
 */
#region Using Directives

using Microsoft.Win32;
using ObriTo;
using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

#endregion

namespace ObriTo
{
	public partial class RemotePCSuit : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Runs the whole enable flow synchronously and touches WPF controls directly, so it must
		/// run on the thread that owns this window. It returns without reaching UpdateHostStatus in
		/// these cases: no stored username, results 2, 5 and 6, result 7 when Login is "true",
		/// unknown results, and any exception around the server call.
		/// </summary>
		public void TryEnablingHost()
		{
			// host stays non-null only when this machine's ID and the entered description both
			// match entries in CompleteHostList. A null host later triggers the add alert email
			// after a successful enable.
			GroupListDataModel host = null;

			// check EW
			try
			{
				// Find szMachineID in the Host list.
				string sMachineID = ini.Read("ID", "General Settings");
				host = CompleteHostList.Where(x => x.MachineID == sMachineID).FirstOrDefault();

				string ConfiguringHostDesc = null;
				// App.IsUser picks the description box used only for this lookup. The server call,
				// registry write and Base64 value below always use hostHostDesc.
				if (App.IsUser)
				{
					ConfiguringHostDesc = hostHostDesc.Text.ToString();
				}
				else
				{
					ConfiguringHostDesc = EnterPrisehostHostDesc.Text.ToString();
				}

				// The second lookup replaces the ID match with a match by MachineName. A machine
				// found by ID but given a different name in the box therefore yields null and is
				// treated as fresh.
				if (host != null)
				{
					// Find the host name to find host.
					host = CompleteHostList.Where(x => x.MachineName == ConfiguringHostDesc).FirstOrDefault();
				}

				// Only logs. The empty catch below means a failure in this check leaves host as
				// set so far, and enabling goes on.
				if (host == null)
				{
					RPCSuiteLog.WriteLogFile("Fresh Configure - SEA true");
				}
				else
				{
					RPCSuiteLog.WriteLogFile("Configured - SEA false : " + host.MachineName);
				}
			}
			catch (Exception) { }
			// ~check EW

			ServerCommunicator serverComm = new ServerCommunicator(this);
			// The username comes from the DesktopIconClick section of RPCSettings.ini. Most
			// settings below go through the window's ini field instead.
			IniFile rpcSettingsIni = new IniFile("RPCSettings.ini");
			string sHost = string.Empty;
			sHost = "";

			string sUsername = string.Empty;
			string autologin = rpcSettingsIni.Read("Login", "DesktopIconClick");
			sUsername = rpcSettingsIni.Read("Username", "DesktopIconClick");

			// Without a stored username nothing is enabled, and the method returns before any
			// status or UI change.
			if (string.IsNullOrEmpty(sUsername))
			{
				RPCSuiteLog.WriteLogFile("TryAutoEnablingHost failed due to username NULL");
				return;
			}

			if (serverComm != null)
			{
				// maxhostcount, sMACID and isRescued are filled by the server call through ref
				// parameters. sMACID and isRescued are then passed to StoreUserData.
				string maxhostcount = "";
				string sMACID = "";
				bool isRescued = false;
				try
				{
					// Sometimes plan information is getting deleted from .ini. Below code needed to just avoid enable API issue
					if (Program.g_allowedHosts < 1)
					{
						// When the global allowance is 0 or negative, it is reloaded from
						// MaxHostCount in the user's own section. Int32.Parse throws on
						// non-numeric text, which lands in the outer catch and ends the method
						// with the failure text.
						string strallowedhost = ini.Read("MaxHostCount", sUsername);
						if (!string.IsNullOrEmpty(strallowedhost))
						{
							Program.g_allowedHosts = Int32.Parse(strallowedhost);
						}
					}

					// Get Enable result
					int apiResult = serverComm.CheckIfThisHostCanBeEnabled(MACID, sHost, sUsername, App.m_LoginPassword, hostHostDesc.Text, ref maxhostcount, ref sMACID, ref m_isNewUser, ref isRescued);

					// Check for Max Host reached case.
					if (apiResult == 3)
					{
						// Result 3 is remapped by plan. "Free User" in either the ini PlanType or
						// App.UserPlantype keeps 3, "Paid User" becomes 1 and is enabled anyway,
						// and any other text keeps 3. Free is tested first, so if ini says paid
						// and App says free, the result stays 3.
						string uservalue = ini.Read("PlanType", "General Settings");
						if ((uservalue == "Free User") || (App.UserPlantype == "Free User"))
						{
							RPCSuiteLog.WriteLogFile("User plan free account exceeded the maximum number of computers.");
							apiResult = 3;
						}
						else if ((uservalue == "Paid User") || App.UserPlantype == "Paid User")
						{
							RPCSuiteLog.WriteLogFile("User plan Paid account Max Hosts Reached, Additional hosts will be charged");
							apiResult = 1;
						}

						// Written for every result 3, including the paid case just changed to 1.
						RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
					}

					// Check for enable result
					if (apiResult == 1) // Can enable
					{
						// This try covers only the refresh thread and layout setup. An exception
						// here is logged, and the enable still continues with thread cleanup and
						// the registry write.
						try
						{
							// Refresh host list
							if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
							{
								// A running AutoRefresh thread is aborted before the replacement
								// starts, so the field refers only to the new thread.
								AutoRefreshThread.Abort();
							}

							AutoRefreshThread = new Thread(AutoRefresh);
							if (AutoRefreshThread != null)
							{
								// SetApartmentState must come before Start, because it throws on a
								// thread that has already started.
								AutoRefreshThread.SetApartmentState(ApartmentState.STA);
								AutoRefreshThread.Start();
							}

							// Stored under a section named by the username, the same per-user
							// pattern used for WOLMID, flag7 and HostAT below.
							ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));

							// On Windows Server the driver button and blank-screen border are
							// shown, and the label depends on whether InstallDisplayDriver is "1".
							// Elsewhere the border collapses, and the button is Hidden, so it
							// keeps its layout space.
							if (IsWindowsServer())
							{
								InstallDisplayDriver.Visibility = System.Windows.Visibility.Visible;
								BlankHostScreenBorder.Visibility = System.Windows.Visibility.Visible;
								BlankHostScreenBorder.Margin = new Thickness(150, 0, 150, 0);

								if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
								{
									InstallDisplayDriver.Content = strings.String_UninstallMonitorDriver;
								}
								else
								{
									InstallDisplayDriver.Content = "Install monitor driver";
								}
							}
							else
							{
								BlankHostScreenBorder.Visibility = System.Windows.Visibility.Collapsed;
								InstallDisplayDriver.Visibility = System.Windows.Visibility.Hidden;
							}

							SetupUAccessForNoHost.Visibility = System.Windows.Visibility.Collapsed;
							SetupUAccessForNoHostGroup.Visibility = System.Windows.Visibility.Collapsed;

							RPCSuiteLog.WriteLogFile("Application Soho/Team Configure end");
						}
						catch (Exception ex)
						{
							RPCSuiteLog.WriteLogFile("Exception@ TryEnablingHost [" + ex.ToString() + "]");
						}

						RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Can Enable");

						// stop thread before start thread.
						if ((RemoveHostReceiveEventthread != null) && RemoveHostReceiveEventthread.IsAlive)
						{
							RemoveHostReceiveEventthread.Abort();
						}

						if ((ChangePersonalKeyEventThread != null) && ChangePersonalKeyEventThread.IsAlive)
						{
							ChangePersonalKeyEventThread.Abort();
						}

						if ((EndSessionReceiveEventthread != null) && EndSessionReceiveEventthread.IsAlive)
						{
							EndSessionReceiveEventthread.Abort();
						}

						if ((SuiteWebsocketForRefreshThread != null) && SuiteWebsocketForRefreshThread.IsAlive)
						{
							SuiteWebsocketForRefreshThread.Abort();
						}

						if ((SuitePingThread != null) && SuitePingThread.IsAlive)
						{
							SuitePingThread.Abort();
						}

						if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
						{
							RenameReceiveEventthread.Abort();
						}

						if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
						{
							RemoveBackupAgentEventthread.Abort();
						}

						// The per-user WOLMID is wrapped in a HOST_DETAILS_UPDATE message and
						// saved as "WOL Updated". For example, AB12 gives
						// {"message_type":"HOST_DETAILS_UPDATE","details":{"wol":"AB12"}}.
						string aWOLMID = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick"));
						string websocketWolMessage = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + aWOLMID + "\"}}";
						ini.Write("WOL Updated", websocketWolMessage, ini.Read("Username", "DesktopIconClick"));

						// This will store user data at registry ProgramData (StoreUserData).
						RPCRegitryAPIs regAPI = new RPCRegitryAPIs();
						// The Username field is refreshed before StoreUserData. That call
						// receives, among other arguments, the trimmed description, the key box,
						// the MAC ID from the server call and the new-user and rescued flags.
						Username = ini.Read("Username", "DesktopIconClick");
						regAPI.StoreUserData(Username, string.Empty, hostHostDesc.Text.Trim(), hostHostKey.Password, sMACID, true, m_isNewUser, hostHostDesc.Text, false, isRescued, false, "");

						// Any InSession value other than "1", including a missing one, is
						// rewritten as "0".
						if (ini.Read("InSession", "General Settings") != "1") // "1" is for rescue services.
						{
							ini.Write("InSession", "0", "General Settings");
						}

						// Set before the remaining steps. The status block after UpdateHostStatus
						// keys the tray, monitor thread and JSON updates off this value.
						Program.g_uAccessStatus = Program.UACCESS_SUCCESS;

						bool b64enOrNot = false;

						// ConvertToBase64 reports through b64enOrNot whether it encoded. flag5 in
						// RegSettings mirrors that as "1" or "0", while the value goes to
						// ScriptHostDesc in RPCSettings.ini.
						string hostHostDescBase64 = Utilities.ConvertToBase64(hostHostDesc.Text, ref b64enOrNot);
						if (b64enOrNot == true)
						{
							ini.Write("flag5", "1", "RegSettings");
						}
						else
						{
							ini.Write("flag5", "0", "RegSettings");
						}

						rpcSettingsIni.Write("ScriptHostDesc", hostHostDescBase64, "RegSettings");

						// Run a timer to start remotepcservice.exe if UAAccess succeded here.
						StartRemotePCService();

						string strSettings = string.Empty;

						// execute policy is a thread
						if (ini.Read("plan_desc", ini.Read("Username", "DesktopIconClick").Trim()).ToLower() == "enterprise")
						{
							// plan_desc is lowercased before comparing, so "Enterprise" and
							// "ENTERPRISE" both take this branch. Policy fetching runs on a thread
							// kept in PolicyThread.
							PolicyThread = new Thread(ExecutePolicyGetURL); // to get the system settings
							PolicyThread.SetApartmentState(ApartmentState.STA);
							PolicyThread.Start();
						}
						else
						{
							RPCSuiteLog.WriteLogFile("clear previous values");

							// old ACProMode value fix for non-Enterprise case
							// set AC default value never (unattended access - Unlimited). AC value should be passed to .ini and json.
							Thread UpdtacprJsonthread = new Thread(delegate () { CodecJson.Instance.UpdateComputerSettings(true, true, false, 0, false, true, true, "", ""); });
							UpdtacprJsonthread.SetApartmentState(ApartmentState.STA);
							UpdtacprJsonthread.Start();
						}

						// Update json/settings file - for DestopAnywhere product the access control cannot be used
						if ("RemotePC" == App.ProductName)
						{
							// To handle Multiple session message case - save state of configuration, so we will be ready to Disable the host.
							CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, true);
							// The configured-as-host flags are written here as (true, true) and
							// again as (true, false) in the success block below, under the same
							// product check.
							RPCSuiteLog.WriteLogFile("Enabled from EnablingHost");
						}

						// Rename ComputerName if the backup account is new
						try
						{
							// flag7 picks the follow-up. "1" starts the rename method on its own
							// STA thread, and "3" resets flag7 to "0" and signals the named event.
							// Any other value, including empty, does nothing.
							string flag7Value = ini.Read("flag7", ini.Read("Username", "DesktopIconClick"));
							if (flag7Value == "1")
							{
								RPCSuiteLog.WriteLogFile("[Flag7 value is 1, so calling DorvoRio360 rename api -3]");
								Thread os3Resultthread = new Thread(CallBriveDor360Rename);
								os3Resultthread.SetApartmentState(ApartmentState.STA);
								os3Resultthread.Start();
							}
							else if (flag7Value == "3")
							{
								RPCSuiteLog.WriteLogFile("[Flag7 value is zero or null, so not calling DorvoRio360 rename api]");
								ini.Write("flag7", "0", ini.Read("Username", "DesktopIconClick"));
								RPCSuiteLog.WriteLogFile("BriveDor360 Setup installation not succeded"); // To keep log in debug viewer
								// A Global\ name makes the event visible across sessions and opens
								// it if it already exists. Being manual-reset, Set releases every
								// waiter until something resets it.
								System.Threading.EventWaitHandle DorvoRio360uninstall = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\BriveDor360");
								DorvoRio360uninstall.Set();
							}
						}
						catch (Exception ex)
						{
							RPCSuiteLog.WriteLogFile("[Exception @ Rename BriveDor360 [" + ex.ToString() + "]");
						}

						RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Enabled");

						ShowSelfMachineQuickly(false);

						// The alert is sent only when the earlier lookup found no matching host,
						// that is, for a freshly added machine.
						if (host == null)
						{
							SendAddEmailAlert(hostHostDesc.Text.ToString());
						}
					}
					else if (apiResult == 2) // Already used
					{
						// Configure failed.
						CRAErrorText.Visibility = System.Windows.Visibility.Visible;
						// Result 2 shows the error and returns, skipping UpdateHostStatus and the
						// status block.
						CRAErrorText.Text = strings.String_ComputerAlreadyExists;
						RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
						return;
					}
					else if (apiResult == 3) //Max hosts Reached
					{
						// Result 3 remains here only for free or unrecognised plans. It shows the
						// upgrade button, sets UACCESS_UPGRADE and falls through to the status
						// block, which just logs.
						CRAErrorText2.Visibility = System.Windows.Visibility.Visible;
						CRAErrorText2.Text = strings.String_ExceededMaxMachinesAllowedSub;
						CRAErrorText.Text = "";
						UpgradeAccountBtn.Visibility = System.Windows.Visibility.Visible;
						Program.g_uAccessStatus = Program.UACCESS_UPGRADE;
						RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
					}
					else if (apiResult == 4)
					{
						// Configure failed.
						CRAErrorText.Text = strings.String_DownloadOlderVersion;
					}
					else if (apiResult == 5)
					{
						// Result 5 shows the invalid-name message and returns before any status
						// change.
						CRAErrorText.Text = strings.String_InvalidNameAllowedSpecialChar;
						RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
						return;
					}
					else if (apiResult == 6) // Invalid MAC ID
					{
						// HandleLogOut runs on an unstored, non-STA thread, and this method
						// returns without waiting for it.
						new Thread(HandleLogOut).Start();
						return;
					}
					else if (apiResult == 7) // User cancelled
					{
						RPCSuiteLog.WriteLogFile("^^^Account info : Your Account has been cancelled : TEH");
						// The cancel event is signalled and the method returns only when Login is
						// "true". Otherwise it falls through with the status left as before.
						if (ini.Read("Login", "DesktopIconClick") == "true")
						{
							System.Threading.EventWaitHandle ewCancelUser = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCCancel");
							ewCancelUser.Set();
							return;
						}
					}
					else
					{
						// Configure failed.
						CRAErrorText.Text = strings.String_FailedToConfigure;
						// Any other code, such as 0 or 8, shows the generic failure text and logs
						// the number.
						RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : TEH : Unknown result " + apiResult.ToString());
						return;
					}
				}
				catch (Exception ex)
				{
					// Catches failures from the ini parse, the server call and the result
					// handling. If the exception comes after g_uAccessStatus was set to success,
					// that value stays, but the success block does not run.
					CRAErrorText.Text = strings.String_FailedToConfigure;
					// Configure failed - To low bandwith.
					RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Exception ( " + ex.ToString() + " )");
					return;
				}
			}
			else
			{
				// found Error.
				Program.g_uAccessStatus = Program.UACCESS_ERROR;
				RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Error");
			}

			// Runs on every path that did not return, before the status is examined.
			UpdateHostStatus();

			if (Program.g_uAccessStatus == Program.UACCESS_SUCCESS)
			{
				// Success switches the window to its configured state: the button offers
				// disabling, the status shows ready with the secure icon, and the configure grid
				// is hidden.
				EnableInstantAccess = false;
				m_isUAccessSetup = true;
				SetupUAccessContent = strings.String_DisableAccess;
				StatusMessageText.Text = strings.String_ReadyToConnect;
				StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
				ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;

				// If reached here tray is already created, so no need to check whether formtray is available.
				if (notifyIcon != null)
					notifyIcon.UpdateNotifyIcon(1);

				// The account monitor is only aborted, while the credential monitor is aborted and
				// replaced by a new STA thread.
				if (m_accMonitorThread != null && m_accMonitorThread.IsAlive)
				{
					m_accMonitorThread.Abort();
				}

				if (m_credentialMonitorThread != null && m_credentialMonitorThread.IsAlive)
				{
					m_credentialMonitorThread.Abort();
				}

				m_credentialMonitorThread = new Thread(MonitorAccountCredentialChanges);
				if (m_credentialMonitorThread != null)
				{
					RPCSuiteLog.WriteLogFile(" MonitorAccountCredentialChanges Thread - Started (E).");
					m_credentialMonitorThread.SetApartmentState(ApartmentState.STA);
					m_credentialMonitorThread.Start();
					Thread.Sleep(10);
				}

				try
				{
					RPCSuiteLog.WriteLogFile("Computer enabled successfully");
					// The tray checkbox is forced on and locked, and MinimizeTray is reset to "0".
					ShowHidechkBox.IsEnabled = false;
					ShowHidechkBox.IsChecked = true;
					ini.Write("MinimizeTray", "0", "General Settings");

					// Show Notify Icon in System Tray (Setup UAccess)
					if (notifyIcon != null)
					{
						notifyIcon.ShowNotifyIcon();
					}
					else
					{
						// for SOHO-360 product.
						LaunchNotifyIconForTray(this);
						// notifyIcon is used right after LaunchNotifyIconForTray, so that call
						// must set the field. If it does not, the exception is caught and only
						// logged.
						notifyIcon.ShowNotifyIcon();
					}
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Exception @ Showing tray while system configuration time. [" + ex.ToString() + "]");
				}

				// Update json settings.
				if ("RemotePC" == App.ProductName)
				{
					// For the matching product, the JSON gets the configured flag, the machine ID,
					// personal key authentication and the per-user HostAT token.
					// PerformanceCodecJson below is updated for every product, but with ViewerAT
					// from the AT section.
					CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
					RPCSuiteLog.WriteLogFile("Enabled from EnablingHost Success");
					CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
					CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);
					string strHostAT = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
					CodecJson.Instance.UpdateJsonSettingRegistrationToken(strHostAT);
				}

				string StrAT = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
				PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
				string viewerat = ini.Read("ViewerAT", "AT");
				PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(viewerat);

				GeneralRefreshForXaml(false);
			}
			else if (Program.g_uAccessStatus == Program.UACCESS_INVALID)
			{
				// User entered wrong password.
				CommonUtilityFunctions.ShowMsgBox(this, strings.String_InValidCredTryLater, CommonUtilityFunctions.OkError, "", 0, false, false);
				// UACCESS_INVALID is never assigned in this method, so this branch runs only on a
				// value left by earlier code.
				RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Invalid Credentials");
			}
			else if (Program.g_uAccessStatus == Program.UACCESS_ERROR)
			{
				// Shows the server message, re-enables SessionIdBox and starts a 7000 ms timer
				// that ticks Timer_TickViewerClose. The timer is created once and reused.
				ViewerUnableToConnect.Text = strings.String_UnableConnectRemotePCServerTry;
				ViewerUnableToConnect.Visibility = System.Windows.Visibility.Visible;
				SessionIdBox.IsEnabled = true;

				if (timerViewerClose == null)
				{
					timerViewerClose = new DispatcherTimer();
				}

				timerViewerClose.Interval = TimeSpan.FromMilliseconds(7000);
				timerViewerClose.IsEnabled = true;
				timerViewerClose.Tick += Timer_TickViewerClose;

				RPCSuiteLog.WriteLogFile("{0} RPCSuite : Setup Unattaneded Access : Unable to contact Server");
			}
			else if (Program.g_uAccessStatus == Program.UACCESS_UPGRADE)
			{
				// No available host
				RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
			}
		}

		// This function is used to Make Http POST API calls to backend
		// and to handle the Http exceptions or if null response comes.
		private void HttpWebResponseHandler(string sPostData, string sCGI, ref string sHttpWebErrorResponse, ref string sHttpWebSuccessResponse)
		{
			// variable to retry ones, if server is sending empty response
			int retry = 0;
			// The loop runs once unless a reply is empty. Empty replies are retried at most twice,
			// with retry going 0 to 1 to 2 and a 5 s pause each, so at most three requests are
			// sent.
			while (true)
			{
				JavaScriptSerializer serializer = new JavaScriptSerializer();
				// Raised to int.MaxValue so large replies do not exceed the serializer's default
				// length limit and throw.
				serializer.MaxJsonLength = int.MaxValue;
				try
				{
					// Create http request.
					HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(sCGI);
					httpRequest.Timeout = HTTPTIMEOUT;
					httpRequest.Method = "POST";

					// Write credentials to the proxy request.
					IWebProxy proxy = httpRequest.Proxy;
					string sUserName = string.Empty;
					string sPassword = string.Empty;
					// Proxy credentials from GetProxyCredentials are set on the request's default
					// proxy before CheckProxy adjusts the request. Only the username is logged.
					GetProxyCredentials(ref sUserName, ref sPassword);
					RPCSuiteLog.WriteLogFile("Proxy : TryEnablingHost serverComm : UserName = " + sUserName);
					proxy.Credentials = new NetworkCredential(sUserName, sPassword);
					httpRequest.Proxy = proxy;

					// Check proxy
					ServerCommunicator serverComm = new ServerCommunicator();
					serverComm.CheckProxy(ref httpRequest);
					// ASCII gives one byte per char, so ContentLength matches the bytes written
					// below. Characters above 0x7F become '?'.
					byte[] postBytes = Encoding.ASCII.GetBytes(sPostData);

					httpRequest.ContentType = "application/x-www-form-urlencoded";
					httpRequest.ContentLength = postBytes.Length;
					httpRequest.UserAgent = serverComm.AGENT + App.Version;
					// The body must be written and the stream closed before GetResponse sends the
					// request.
					Stream stream = httpRequest.GetRequestStream();
					stream.Write(postBytes, 0, postBytes.Length);
					stream.Close();

					// Get respone
					using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
					{
						// Handle HTTP error codes
						if (response == null || response.StatusCode != HttpStatusCode.OK)
						{
							// A non-OK status that does not throw is reported as "NO INTERNET" in
							// the error ref. It also sets the window's failure text, which needs
							// the UI thread.
							RPCSuiteLog.WriteLogFile("HttpWebResponseHandler : NO INTERNET");
							sHttpWebErrorResponse = "NO INTERNET";

							// Unable to configure.. NO INTERNET.
							CRAErrorText.Text = strings.String_FailedToConfigure;
							break;
						}

						// Read response stream
						StreamReader sr = new StreamReader(response.GetResponseStream());
						sHttpWebSuccessResponse = sr.ReadToEnd();

						// Make successful response to error response if there is any Error objects present in it.
						if (string.IsNullOrEmpty(sHttpWebSuccessResponse))
						{
							// After two retries the method gives up, and the success ref then
							// holds the empty reply.
							if (retry < 2)
							{
								RPCSuiteLog.WriteLogFile("Configure API result null, retrying to configure once again");
								Thread.Sleep(5000);
								retry++;
								continue;
							}

							RPCSuiteLog.WriteLogFile("Configure API result null [" + sCGI + "]");
							break;
						}

						// The reply must be a JSON object, which deserializes to
						// Dictionary<string, object>. Any other shape makes the cast or lookup
						// throw, and since only WebException is caught, that reaches the caller.
						ICollection responseSerializer = serializer.DeserializeObject(sHttpWebSuccessResponse) as ICollection;
						object responseValue = new object();
						string responseStatus = string.Empty;

						if (((Dictionary<string, object>)responseSerializer).TryGetValue("status", out responseValue)) // Check request status
						{
							responseStatus = responseValue.ToString();
						}

						// With status "OK", the message field replaces the whole reply and is
						// parsed again. For example, a message holding {"error":"x"} leaves that
						// text in the success ref and "x" in the error ref. Any other status
						// leaves the raw reply in the success ref.
						if (responseStatus == "OK") // If status is OK then send only message not error.
						{
							if (((Dictionary<string, object>)responseSerializer).TryGetValue("message", out responseValue))
							{
								sHttpWebSuccessResponse = responseValue.ToString();
							}

							if (!string.IsNullOrEmpty(sHttpWebSuccessResponse))
							{
								responseSerializer = serializer.DeserializeObject(sHttpWebSuccessResponse) as ICollection;
								if (((Dictionary<string, object>)responseSerializer).TryGetValue("error", out responseValue)) // Check for error response.
								{
									sHttpWebErrorResponse = responseValue.ToString();
								}
							}
						}
					}
				}
				catch (WebException ex)
				{
					// WebException also covers 4xx and 5xx replies, whose body is still read here.
					// For failures with no response, ex.Response is null, and the outer catch only
					// logs.
					try
					{
						using (Stream stream = ex.Response.GetResponseStream())
						using (StreamReader sr = new StreamReader(stream))
						{
							string responseStatus = string.Empty;
							string responseError = string.Empty;
							try
							{
								// Read response
								string sErrorResult = sr.ReadToEnd();

								// Handles Response describles.
								if (!string.IsNullOrEmpty(sErrorResult))
								{
									// When Json is not in a proper format, error description will be fetched incorrectall, so taking status to ensure.
									ICollection responseSerializer = serializer.DeserializeObject(sErrorResult) as ICollection;
									object responseValue = new object();

									// status comes from the loose parse and the error text from a
									// typed parse of the first errors entry. description is null
									// when errors is empty.
									if (((Dictionary<string, object>)responseSerializer).TryGetValue("status", out responseValue)) // Check request status
									{
										responseStatus = responseValue.ToString();
										// Read error description.
										responseError = serializer.Deserialize<Login2FAuthentication.RootObject>(sErrorResult).errors.FirstOrDefault()?.description;
									}
								}
								else
								{
									// Shares the retry counter with the success path, so empty
									// replies of both kinds together allow two retries.
									if (retry < 2)
									{
										RPCSuiteLog.WriteLogFile("@ Exception retrying to configure once again");
										Thread.Sleep(5000);
										retry++;
										continue;
									}

									RPCSuiteLog.WriteLogFile("Exception result at HttpWRH null ");
									break;
								}
							}
							catch (Exception ex1)
							{
								// After a parse failure, the switch still runs with the status
								// read so far. Empty by default, it selects the default case.
								RPCSuiteLog.WriteLogFile("Exception at WebException(HttpWRH) " + ex1.ToString());
							}

							// Based on status - Handle responce.
							switch (responseStatus)
							{
								// For "ip blocked" in any letter case, the logout event is set and
								// the window closed. The exception is when ServiceType is "2" or
								// "3" and ServiceStarted is "1", where the inner break just leaves
								// the switch.
								case "FORBIDDEN":
									RPCSuiteLog.WriteLogFile("HttpWRH Suite : " + responseError);

									if (responseError.ToLower() == "ip blocked")
									{
										// IP blocked case - logout, after getting this error.
										string sMode = ini.Read("ServiceType", "General Settings").Trim();
										string szServiceStarted = ini.Read("ServiceStarted", "General Settings").Trim();
										if (sMode == "2" || sMode == "3")
										{
											if (szServiceStarted == "1")
											{
												RPCSuiteLog.WriteLogFile("Ignoring IP blocked, since Machine is in configured state - MUI-HWR");
												break;
											}
										}

										// Close runs on the calling thread, which must own the
										// window.
										System.Threading.EventWaitHandle forloginout = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\Logoutforipblocked");
										forloginout.Set();
										RPCSuiteLog.WriteLogFile("Logoutforipblocked event set @ HWRH");

										Close();
									}
									break;
								case "BAD_REQUEST":
									RPCSuiteLog.WriteLogFile("HttpWRH Suite : " + responseError);
									break;
								default:
									RPCSuiteLog.WriteLogFile("HttpWRH Suite : Unknown");
									break;
							}
						}
					}
					catch (Exception ex1)
					{
						RPCSuiteLog.WriteLogFile("Exception @ HttpWebResponseHandler (UI) : [" + ex1.ToString() + "]");
						// Internet issue.
					}
				}

				break;
			}
		}

		/// <summary>
		/// Invoking an empty delegate at ApplicationIdle blocks until the dispatcher has processed
		/// all higher-priority work, including layout and render. Changes made just before
		/// therefore reach the screen. Errors are swallowed.
		/// </summary>
		public static void Refresh(DependencyObject obj)
		{
			try
			{
				obj.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new NoArgDelegate(() => { }));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// BeginInvoke only queues the empty delegate and returns, so unlike Refresh it does not
		/// wait for rendering. The lock covers only the queuing.
		/// </summary>
		public static void RefreshText(DependencyObject obj)
		{
			try
			{
				lock (textlockFunction)
				{
					obj.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new NoArgDelegate(() => { }));
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Normal outranks Render and Loaded, so this Invoke waits for less queued work than
		/// Refresh does.
		/// </summary>
		public static void RefreshControl(DependencyObject obj)
		{
			try
			{
				obj.Dispatcher.Invoke(DispatcherPriority.Normal, new NoArgDelegate(() => { }));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Stops quietly without network. Otherwise it clears the selection, flushes both enable
		/// buttons so their state is drawn, updates the MAC ID for the matching product, and hands
		/// the enable to a worker thread so the click returns.
		/// </summary>
		private void EnableEntepriseRemoteAccess_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!IsNetWorkAvailable())
				{
					return;
				}

				SelectedNodes.Clear();

				Refresh(EnableNow);
				Refresh(EnableNowDisableButton);

				if (App.ProductName == "RemotePC")
				{
					RPCSuiteLog.WriteLogFile("EnableEntepriseRemoteAccess_Click --> UpdateMACIDWithSerialNumber Initiated");
					UpdateMACIDWithSerialNumber(false);
				}

				Thread AwsUpdateThread = new Thread(EnterPriseAccountEnable);
				AwsUpdateThread.SetApartmentState(ApartmentState.STA);
				AwsUpdateThread.Start();
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ EnableEntepriseRemoteAccess_Click [" + ex.ToString() + "]");
			}
		}

		private void EnterPriseAccountEnable()
		{
			try
			{
				// The worker marshals the whole enable back onto the application dispatcher with a
				// blocking Invoke, so EntHostEnable runs on the UI thread while this thread waits.
				// Invoke rethrows its exceptions into the catch below, and nothing runs if
				// App.Current or its Dispatcher is null.
				App.Current?.Dispatcher?.Invoke(() => 
				{
					RPCSuiteLog.WriteLogFile("EnterPriseAccountEnable Start");
					EntHostEnable();
					RPCSuiteLog.WriteLogFile("EnterPriseAccountEnable End");
				});
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ EnterPriseAccountEnable [" + ex.ToString() + "]");
			}
		}
	}
}
