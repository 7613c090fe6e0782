/*
 * Starts and receives video chats with remote hosts, and refreshes the host list once over a
 * temporary websocket. CallVideoChatAPI posts tokens read from the ini configuration to the video
 * chat web URL. ParseVideoChatAPIResponse takes the host and guest meeting URLs from the reply,
 * opens the host URL locally and sends the guest URL to the remote machine, through either the
 * service or the suite websocket. WaitForVideoChatFromHostEvent blocks on a named global event and
 * opens the guest URL saved in the ini file. Every Process.Start first passes IsWebUrl.
 * LaunchWebSocketThread picks between the persistent websocket and CreateOneTimeWebSocket, which
 * reads one message, queues or dispatches it, and closes.
 */
#define ENABLE_SENTRY
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using System;
using ObriTo;
using ObriTo.Common;
using WebSocketClient;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
namespace GalviRio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
	public partial class RemotePCMainUI : System.Windows.Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Reads three ini values: the last logged-in username, that user's AT entry (sent as
		/// proxy_topic) and ViewerAT (sent as token).
		/// </summary>
		private void CallVideoChatAPI(RemoteHostModel selectedItem)
		{
			string lastLoggedInUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
			string sToken = ConfigurationIniFile.GetInstance.Read(lastLoggedInUserName, "AT");
			string accessToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

			try
			{
				// Builds a form-encoded body of the form token=...&proxy_topic=...; Trim runs on
				// each value after encoding.
				string postData = System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(accessToken).Trim() + "&"
					+ System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(sToken).Trim();

				string WebURL = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.VideoChat);

				bool isAPISucess = false;
				string strExceptionData = string.Empty;
				string strResult = string.Empty;

				// The using block disposes the client as soon as the single POST returns, before
				// the result is looked at.
				using (WEBAPI wepAPI = new WEBAPI(30000))
				{
					isAPISucess = wepAPI.ExecutePostURL(WebURL, postData, ref strResult, ref strExceptionData, false, SubscribeBy.VideoChat);
				}

				Log.WriteLogFile(string.Format("Chat API URL {0} ,Response - isAPISucess = {1} , Result [", WebURL, isAPISucess) + strResult + "]");
				// ParseVideoChatAPIResponse catches its own exceptions, so the success analytics
				// event is still captured when the body cannot be parsed; it is skipped only for
				// an empty body or a failed call.
				if (isAPISucess)
				{
					if (!string.IsNullOrEmpty(strResult))
					{
						ParseVideoChatAPIResponse(selectedItem, strResult);
						AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.video_chat_click, null, "0", "1", "Success");
					}
				}
				// Checked apart from isAPISucess; only the exact text "AUTHENTICATION FAILED" logs
				// the user out, and any other exception text is ignored here.
				if (!string.IsNullOrEmpty(strExceptionData))
				{
					if (strExceptionData == "AUTHENTICATION FAILED")
					{
						LogoutApplicationIncaseOfInvalidTokenValidation();
						AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.video_chat_click, null, "0", "0", "AUTHENTICATION FAILED");
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("Exception @ CallVideoChatAPI " + ex.Message);
			}
		}

		private void ParseVideoChatAPIResponse(RemoteHostModel selectedItem, string response)
		{
			try
			{
				VideoChatAPIResponse objVideoChatAPIResponse = JsonConvert.DeserializeObject<VideoChatAPIResponse>(response);
				// Both status "OK" and code 200 are required. A JSON null body deserializes to
				// null, so the property access throws and the outer catch logs it.
				if (objVideoChatAPIResponse.status == "OK" && objVideoChatAPIResponse.code == 200)
				{
					string hostUrl = string.Empty;
					string guestUrl = string.Empty;
					// If message or meetingInfo is missing, both URLs stay empty and the steps
					// below still run. The host launch is then refused by IsWebUrl, and the
					// broadcast carries an empty guest_url.
					try
					{
						hostUrl = objVideoChatAPIResponse.message.meetingInfo.host_url;
						guestUrl = objVideoChatAPIResponse.message.meetingInfo.guest_url;
					}
					catch (Exception ex)
					{
						Log.WriteLogFile("Exception @ CallVideoChatAPI JavaScriptSerializer " + ex.Message);
					}

					string key = selectedItem.MachineID;
					OpenVideoChatWindow(selectedItem, hostUrl, key);
					BroadCastVideoChatMessageToHost(selectedItem, guestUrl);
				}
				else
				{
					Log.WriteLogFile("APIResponse Status = " + objVideoChatAPIResponse.status + " , APIResponse Code [" + objVideoChatAPIResponse.code + "]");
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("Exception @ ParseVideoChatAPIResponse " + ex.Message);
			}
		}

		private void OpenVideoChatWindow(RemoteHostModel selectedItem, string hostUrl, string key)
		{
			try
			{
				// Scheduler items have their session window loaded from the scheduler list before
				// the browser is launched.
				bool scheduler = selectedItem.IsSchedulerItem;
				string sessionStartTime = "";
				string sessionEndTime = "";
				string sessionDisconnectOnScheduleEnd = "";
				int notifyUserBeforeSessionEndMinutes = 0;
				if (scheduler)
				{
					ProcessSchedulerHostDetails(selectedItem, ref sessionStartTime, ref sessionEndTime, ref sessionDisconnectOnScheduleEnd, ref notifyUserBeforeSessionEndMinutes);
				}
				// Only absolute http or https URLs are launched. An empty string, a file path or
				// another scheme is logged and skipped.
				if (!IsWebUrl(hostUrl))
				{
					Log.WriteLogFile("VideoChat - VideoChatHostUrl is not a web link, not launched....hostUrl = " + hostUrl);
					return;
				}
				// A ProcessStartInfo built from a URL relies on shell execution to open it with
				// the default browser.
				Process.Start(new ProcessStartInfo(hostUrl));
				Log.WriteLogFile("VideoChat - VideoChatHostUrl ProcessStart Successful....hostUrl = " + hostUrl);
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("Exception @ OpenVideoChatWindow " + ex.Message);
			}

		}
		/// <summary>
		/// Fills the ref values from the scheduler group found by ResourceUid and SchedulerUid, and
		/// leaves them unchanged when no group is found. If scheduler_settings is null, the start
		/// and end times are already set when the exception is logged.
		/// </summary>
		private void ProcessSchedulerHostDetails(RemoteHostModel selectedItem, ref string sessionStartTime, ref string sessionEndTime, ref string sessionDisconnectOnScheduleEnd, ref int notifyUserBeforeSessionEndMinutes)
		{
			try
			{
				ResourceSchedulerGroup resourceSchedulerGroupItem = SchedulerListOperations.GetInstance.GetResourceSchedulerGroupItem(selectedItem.ResourceUid, selectedItem.SchedulerUid);
				if (resourceSchedulerGroupItem != null)
				{
					sessionStartTime = resourceSchedulerGroupItem.scheduled_start_time_local;
					sessionEndTime = resourceSchedulerGroupItem.scheduled_end_time_local;
					sessionDisconnectOnScheduleEnd = "1";
					notifyUserBeforeSessionEndMinutes = resourceSchedulerGroupItem.scheduler_settings.notify_user_before_session_end_minutes;
				}            
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("Exception @ ProcessSchedulerHostDetails " + ex.ToString());
			}
		}

		private void BroadCastVideoChatMessageToHost(RemoteHostModel selectedItem, string guestUrl)
		{
			try
			{
				// Builds a MESSAGE_TO message addressed by machine ID and username, carrying type
				// VideoMeeting, the guest URL and this computer's name as viewername.
				string jsmessage = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + selectedItem.MachineID + "\",\"to_username\":\"" + selectedItem.UserName + "\",\"message_details\":{\"type\":\"VideoMeeting\",\"guest_url\":\"" + guestUrl + "\",\"viewername\":\"" + Environment.MachineName + "\"}}";
				// The service relays the message only when the suite websocket is disabled and the
				// machine is configured; in every other case the suite sends it over its own
				// websocket.
				if (!IsEnableSuiteWebsocket && IsMachineConfigured())
				{
					EventsToService.GetInstance.NotifyVideoChatBroadCastToHostToService(jsmessage);
				}
				else
				{
					SendBroadCastMessage(jsmessage);
					Log.WriteLogFile("Video Chat Brodcast Message Sent from Suite : " + jsmessage);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("Exception @ BroadCastVideoChatMessageToHost " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Runs as a long-lived listener. The outer loop opens the event handle, and the inner loop
		/// waits, resets the event and launches one guest URL per signal.
		/// </summary>
		private void WaitForVideoChatFromHostEvent()
		{
			int errRetryCount = 0;
			Log.WriteLogFile("WaitForVideoChatFromHostEvent Start");
			while (true)
			{
				try
				{
					EventWaitHandle ewh = null;
					if (ewh == null)
					{
						// With a name, this constructor opens the existing system-wide event or
						// creates it; the initial unsignalled state applies only when it is
						// created.
						ewh = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_LAUNCH_VIDEO_CHAT_FROM_SERVICE);
					}
					while (true)
					{
						try
						{
							Log.WriteLogFile("VideoChatFromHost: Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_LAUNCH_VIDEO_CHAT_FROM_SERVICE);
							try
							{
								if (ewh == null)
								{
									if (errRetryCount < 5)
									{
										errRetryCount = errRetryCount + 1;
										Thread.Sleep(2000);
										break;
									}
									return;
								}
							}
							catch (Exception)
							{
								return;
							}
							ewh.WaitOne();
							Log.WriteLogFile("VideoChatFromHost Received : " + PredefinedGlobalEvents.GetInstance.EVENT_LAUNCH_VIDEO_CHAT_FROM_SERVICE);
                            // The event is ManualReset, so without this Reset the next WaitOne
                            // would return at once and the same URL would be launched repeatedly.
                            ewh.Reset();
							string lastLoggedInUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
							// Prefers the Unicode ini reader and falls back to the plain reader
							// when that value is empty.
							string objVideoChat = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData(lastLoggedInUserName, "HostChatUrl");
							if (string.IsNullOrEmpty(objVideoChat))
                            {
								objVideoChat = ConfigurationIniFile.GetInstance.Read(lastLoggedInUserName, "HostChatUrl");
							}
							// A missing or malformed HostChatUrl throws here or on the next line.
							// The general catch then leaves the inner loop, and the outer loop
							// opens the handle again and keeps listening.
							VideoChatHostJson vcObject = JsonConvert.DeserializeObject<VideoChatHostJson>(objVideoChat);
							if (!IsWebUrl(vcObject.guest_url))
							{
								Log.WriteLogFile("VideoChatFromHost - VideoChatGuestUrl is not a web link, not launched...vcObject.guest_url = " + vcObject.guest_url);
								// A guest URL that is not http or https is skipped, and the loop
								// goes back to waiting for the next signal.
								continue;
							}
							Process.Start(new ProcessStartInfo(vcObject.guest_url));
							Log.WriteLogFile("VideoChatFromHost - VideoChatGuestUrl ProcessStart Successful...vcObject.host_url = " + vcObject.guest_url);
						}
						catch (ThreadAbortException threadabortEx)
						{
							// On thread abort, the handle is closed and the listener ends.
							Log.WriteLogFile("ThreadAbortException @ WaitForVideoChatFromHostEvent [" + threadabortEx.ToString() + "]");
							ewh.Close();
							return;
						}
						catch (Exception ex)
						{
							Log.WriteLogFile("Exception @ WaitForVideoChatFromHostEvent: " + ex.ToString());
							break;
						}
					}
				}
				catch (ThreadAbortException threadabortEx)
				{
					Log.WriteLogFile("Exception @ WaitForVideoChatFromHostEvent Outer catch block[" + threadabortEx.ToString() + "]");
					break;
				}
				catch (Exception ex)
				{
					// Handle-creation failures share one counter that is never reset, so the fifth
					// failure in the method's lifetime ends the listener, with a one-second pause
					// before each retry.
					Thread.Sleep(1000);
					errRetryCount++;
					Log.WriteLogFile("Exception while creating VideoChatFromHost event (" + errRetryCount.ToString() + ") at VideoChatFromHost: " + ex.Message);
					if (errRetryCount < 5)
					{
						continue;
					}
					break;
				}
			}
		}

		private static bool IsWebUrl(string url)
		{
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri)
				&& (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
		}

		private void LaunchVideoChatHost(object hosturl, object viewername)
		{
			try
			{
				// Convert.ToString turns a null argument into an empty string, which IsWebUrl
				// rejects.
				if (!IsWebUrl(Convert.ToString(hosturl)))
				{
					Log.WriteLogFile("LaunchVideoChatHost: url is not a web link, not launched");
					return;
				}
				// The dynamic cast makes the runtime choose the string constructor of
				// ProcessStartInfo.
				Process.Start(new ProcessStartInfo((dynamic)hosturl));
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("Exception @ LaunchVideoChatHost: " + ex.Message);
			}
		}

		/// <summary>
		/// Ignores a null dictionary, a blank key or a key that is absent, so calling it twice for
		/// the same key is harmless.
		/// </summary>
		public void RemoveVideoChatobjectsFromdict(string key)
		{
			try
			{
				if (videoChatobjectsdict != null)
				{
					if (!string.IsNullOrWhiteSpace(key) && videoChatobjectsdict.ContainsKey(key))
					{
						videoChatobjectsdict.Remove(key);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("Exception @ RemoveideoChatobjectsFromdict: " + ex.Message);
			}
		}

		public void CloseVideoChatWindowIfOpened()
		{
			try
			{
				if (videoChatobjectsdict != null)
				{
					foreach (KeyValuePair<string, object> kvp in videoChatobjectsdict)
					{
						try
						{
							//Casting the Video Chat Object from the stored Dictionary and setting Remove from dictionary flag to false to avoid unnecessary dictionary removal of the already disposing VideoChatObtains.
							VideoChat videoChatobj = videoChatobjectsdict[kvp.Key] as VideoChat;
							// A window whose cast or Close fails is skipped silently, so the
							// remaining windows still get closed.
							videoChatobj.RemoveFromDict = false;
							//Closing the VideoChat Window.
							videoChatobj.Close();
						}
						catch (Exception)
						{
						}
					}
					//Clearning all video chat objects from the dictionary.
					videoChatobjectsdict.Clear();
					//Setting the dictionary object to null.
					videoChatobjectsdict = null;
				}
			}
			catch (Exception ex)
			{
				// After this method the dictionary is null, so RemoveVideoChatobjectsFromdict does
				// nothing until the dictionary is created again.
				Log.WriteLogFile("Exception @ CloseVideoChatWindowIfOpened: " + ex.Message);
			}
		}

		public void LaunchWebSocketThread(bool bRefreshButtonClick = false)
		{
			try
			{
				Log.WriteLogFile("Launch WebSocket Thread");
				// The persistent CreateWebsocket thread is used when the suite websocket is on,
				// when the UI websocket has failed, or when the machine is not configured. Only a
				// configured machine with the suite websocket off uses the one-time restart
				// socket.
				if (IsEnableSuiteWebsocket || bUIWebSocketFailed)
				{
					ThreadFunctions.CreateThread(new Action(CreateWebsocket), ref RemotePCMainUI.GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);

				}
				else if (!IsMachineConfigured())
				{
					ThreadFunctions.CreateThread(new Action(CreateWebsocket), ref RemotePCMainUI.GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);
				}
				else
				{
					ThreadFunctions.CreateThread(new Action(CreateOneTimeWebSocket), ref RemotePCMainUI.GetInstance.objListOfThreads.RestartWebSocketThread);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ LWST [" + ex.ToString() + "]");
			}
		}

		public void CreateOneTimeWebSocket()
		{
			// outString stays empty unless a message is received; it is shared by the connect
			// block and the dispatch block below.
			string outString = string.Empty;
			int errCount = 0;

			try
			{
				// Any earlier temporary connection is closed before a new one is opened.
				if (restartWebSockForHostList != null)
				{
					if (restartWebSockForHostList.isConnected)
					{
						restartWebSockForHostList.CloseConnection();
					}
				}
			}
			catch (Exception)
			{ }

			try
			{
				// Leaves only on logout (the Login value is not "true") or on a successful
				// connection. The first 20 failures wait 500 ms each, about 10 seconds in all;
				// later failures retry every two minutes for as long as the user stays logged in.
				while (true)
				{
					if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
					{
						Log.WriteLogFile("Comingout from websocket creation, since account got logged out - COTW");
						return;
					}

					string username = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT");
					string token = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
					string strbroker = ConfigurationIniFile.GetInstance.Read("WB", "Broker");
					string machine_id = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim(); ;

					// An empty broker setting falls back to a built-in default host.
					if (string.IsNullOrEmpty(strbroker))
					{
						strbroker = "broker1.viewerbroker.example";
					}

					string WebsockURL = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_RWS&gzip_output=yes",
										 strbroker, username, token, machine_id);//machine_id _RWS indicates restart websocket request for host list

					string lpurl = string.Empty;
					string lpusername = string.Empty;
					string password = string.Empty;

					// Local proxy URL and credentials are passed only when a local proxy is
					// configured; otherwise the client gets empty strings.
					if (CommonMethods.GetInstance.IsLocalProxyConfigured())
					{
						lpurl = CommonMethods.GetInstance.GenerateLocalProxyUrl();
						lpusername = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
						password = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
					}

					restartWebSockForHostList = new RPCWebSocketClient(WebsockURL, lpurl, lpusername, password);
					if (restartWebSockForHostList.isConnected)
					{
						break;
					}

					ClearCursor();
					errCount++;
					if (errCount < 21)
					{
						Log.WriteLogFile("$$$$$ One time Websock Broker Creation failed");
						System.Threading.Thread.Sleep(500);
					}
					else
					{
						System.Threading.Thread.Sleep(120000);
					}
				}

				if (!restartWebSockForHostList.isConnected)
				{
					ClearCursor();
					Log.WriteLogFile("$$$$$ restart websocket connection not succeeded");
					return;
				}

				Log.WriteLogFile("$$$$$ restart websocket connection succeeded");
				// Only a single message is read from this connection, and the socket is then
				// closed at the end of the method.
				outString = restartWebSockForHostList.RecieveDataAsString();

				// These fixed strings come from the websocket client and mark failure; each one
				// clears the cursor and ends without dispatching.
				if (outString == "ConnectionClosed")
				{
					ClearCursor();
					Log.WriteLogFile("$$$$$ restart websocket connection closed");
					return;
				}
				else if (outString == "Ping Failed...")
				{
					ClearCursor();
					Log.WriteLogFile("$$$$$ restart websocket ping failed");
					return;
				}
				else if (outString.Contains("\"desc\":\"invalid token\"") || outString.Contains("\"desc\":\"invalid value passed for token\""))
				{
					ClearCursor();
					Log.WriteLogFile("$$$$$ restart websocket invalid token / invalid value passed for token");
					return;
				}
				else if (outString.ToLower().Contains("\"error\""))
				{
					ClearCursor();
					Log.WriteLogFile("$$$$$ restart websocket - error");
					return;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("$$$$$ restart websocket - exception [" + ex.ToString() + "]");
			}            

			try
			{
				WebsocketJson resultdata = JsonConvert.DeserializeObject<WebsocketJson>(outString);
				if (!string.IsNullOrEmpty(resultdata.type))
				{
					// The type field picks the refresh kind. Incremental details are queued with
					// their host count, unless the array is empty. A full host list is queued with
					// 0 as its count.
					switch (resultdata.type.ToLower())
					{
						case "incremental_host_details":
							try
							{
								if (!outString.Contains("incremental_host_details\":[]") && !string.IsNullOrEmpty(outString.Trim()))
								{
									CQJsonData objJsonData = new CQJsonData();
									objJsonData.jsontype = CQType.IncrementalRefreshForList;
									objJsonData.jsondata = outString;
									CQJson.GetInstance.EnqueJson(objJsonData, resultdata.host_details.Count);
								}
							}
							catch (Exception ex)
							{
								Log.WriteLogFile("Exception in incremental_host_details [" + ex.ToString() + "]");
							}
							break;
						case "host_details":
							try
							{
								if (!string.IsNullOrEmpty(outString))
								{
									CQJsonData objJsonData = new CQJsonData();
									objJsonData.jsontype = CQType.FullRefreshForList;
									objJsonData.jsondata = outString;
									CQJson.GetInstance.EnqueJson(objJsonData, 0);
								}                                
							}
							catch (Exception)
							{ }
							ClearCursor();
							break;
					}
				}
				else if (!string.IsNullOrEmpty(resultdata.msg))
				{
					// Payloads with msg but no type go to MessageReceivedFromCodecHost on their
					// own STA thread, the apartment that WPF objects need, so the socket is not
					// held up.
					Thread thrMesg = new Thread(() =>
					{
						MessageReceivedFromCodecHost(outString);
					});
					thrMesg.SetApartmentState(ApartmentState.STA);
					thrMesg.Start();
				}
				else
				{
					ClearCursor();
					Log.WriteLogFile("$$$$ Empty output from viewer broker call");
				}
			}
			catch (Exception ex)
			{
				ClearCursor();
				Log.WriteLogFile("$$$$ writing HostList from viewer broker call [StartNewWesock]: " + ex.Message);
			}
			// The cursor is cleared on every path that reaches here, and the temporary socket is
			// then closed if it is still connected.
			ClearCursor();
			try
			{
				if (restartWebSockForHostList != null)
				{
					if (restartWebSockForHostList.isConnected)
					{
						restartWebSockForHostList.CloseConnection();
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ closing temp websocket" + ex.ToString());
			}
		}
	}
}
