/*
 * Drives the instant access session of the main window and the host list and session ID boxes
 * around it. Setup starts a worker thread that registers the machine with the server, signs the
 * returned password and requests an access token, stores the results in the ini files, and then
 * shows the session ID and host key through the Dispatcher. Closing runs HandleClosingSession on a
 * BackgroundWorker, and its completion handler resets the panel to the disconnected state. The
 * fields isInstanceActive, m_onError, exitFromTray and the m_inst* credentials carry state between
 * setup, error reporting and closing. The rest handles selecting and collapsing host rows and the
 * keyboard and mouse behaviour of the saved session ID and username suggestion lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using ObriTo.Common;

namespace ObriTo
{
	/// <summary>
	/// Interaction logic for RemotePCSuit.xaml
	/// </summary>
	public partial class RemotePCSuit : Window
	{
		/// <summary>
		/// Marks the row as selected. In user mode the selection is single, because all other rows
		/// are cleared first. Otherwise the row is added to SelectedNodes, so several can be
		/// selected. A right click only highlights the row. A left click hides the open detail
		/// grids and repopulates them for this row when the distinct selection has zero or one
		/// entries, when SelectedNodesIsPresent reports the row absent, or when the row shows any
		/// action button.
		/// </summary>
		private void SelectGridHostItem(GroupListDataModel heldItem, bool rightclick = false)
		{
			if (heldItem != null)
			{
				heldItem.IsItemSelected = true;
				if (App.IsUser)
				{
					UnSelectAllHostGridItems();
					heldItem.IsSelected = true;
				}
				if (!App.IsUser)
				{
					SelectedNodes.Add(heldItem);
				}
				heldItem.GridBgColour = "#c5eaf8";
				if (!rightclick)
				{
					bool havePre = false;
					// havePre is true when any one of the eight per-row action buttons is visible,
					// and it forces the detail grid to be repopulated even during a
					// multi-selection.
					if (heldItem.ShowConnectButton == Visibility.Visible ||
						heldItem.ShowFTButton == Visibility.Visible ||
						heldItem.ShowKeyButton == Visibility.Visible ||
						heldItem.ShowSelfKeyButton == Visibility.Visible ||
						heldItem.ContextMenuArrowButton == Visibility.Visible ||
						heldItem.ShowChatButton == Visibility.Visible ||
						heldItem.ShowShareButton == Visibility.Visible ||
						heldItem.ShowShareManageButton == Visibility.Visible)
					{
						havePre = true;
					}
					// Hiding the open grids comes before the count check, so when the check fails
					// the selection ends with no detail grid shown.
					HideAllSelectedHostGrid();
					if (SelectedNodes.ToList().Distinct().ToList().Count == 0 || SelectedNodes.ToList().Distinct().ToList().Count == 1 || !SelectedNodesIsPresent(heldItem) || havePre)
					{
						PopuplatHostGrid(heldItem);
					}
				}
			}
		}

		/// <summary>
		/// Returns every online row to its compact look, a white background at 36 pixels with the
		/// arrow, text box and status hidden, except the row whose MachineName equals HostDesc.
		/// Both OnlineList and the online entries of CompleteHostList are reset, so the two views
		/// stay consistent.
		/// </summary>
		private void collapseAllOnlineList(string HostDesc)
		{
			this.OnlineGridExpanded = false;
			foreach (GroupListDataModel item in OnlineList)
			{
				if (item.MachineName != HostDesc)
				{
					// Rows already showing the close icon are left as they are. The key button
					// stays visible for rows with AllowPasswordChange "1".
					if (item.SelfComputer != Visibility.Visible && item.ArrowIcon != "/Resources/hostlist_closeicon.png")
					{
						item.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
						item.ShowArrowIcon = Visibility.Collapsed;
						item.GridBgColour = "#FFFFFF";
						item.GridHeight = 36;
						item.ShowTextBox = Visibility.Collapsed;
						if (item.AllowPasswordChange != "1")
						{
							item.ShowKeyButton = Visibility.Collapsed;
						}
						item.ShowConnectionStatus = Visibility.Collapsed;
						item.ShowErrorHostKey = Visibility.Collapsed;
					}
					else if (item.SelfComputer == Visibility.Visible && item.RenameGrid == Visibility.Visible)
					{
						this.OnlineGridExpanded = false;
						item.RenameError = "";
					}
				}
			}
			foreach (GroupListDataModel item in CompleteHostList)
			{
				if (item.IsOnline && item.MachineName != HostDesc)
				{
					if (item.SelfComputer != Visibility.Visible && item.ArrowIcon != "/Resources/hostlist_closeicon.png")
					{
						item.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
						item.ShowArrowIcon = Visibility.Collapsed;
						item.GridBgColour = "#FFFFFF";
						item.GridHeight = 36;
						item.ShowTextBox = Visibility.Collapsed;
						if (item.AllowPasswordChange != "1")
						{
							item.ShowKeyButton = Visibility.Collapsed;
						}
						item.ShowConnectionStatus = Visibility.Collapsed;
						item.ShowErrorHostKey = Visibility.Collapsed;
					}
					else if (item.SelfComputer == Visibility.Visible && item.RenameGrid == Visibility.Visible)
					{
						this.OnlineGridExpanded = false;
						item.RenameError = "";
					}
				}
			}
		}

		/// <summary>
		/// Ends any active instant session and then chooses which banner grid to show, depending on
		/// whether the login section has DesktopIconClick set to "true".
		/// </summary>
		private void EndSessionBtn_Click(object sender, RoutedEventArgs e)
		{
			if (isInstanceActive)
			{
				// With AutoCloseInstant cleared, CloseInstantAccessSession asks the plain
				// confirmation question instead of the one-time-access one when no remote session
				// is in progress.
				AutoCloseInstant = false;
				CloseInstantAccessSession();
				// This flag is written whatever CloseInstantAccessSession returns, including when
				// the user answers No.
				ini.Write("InstantInSession", "0", "General Settings");
			}
			if (ini.Read("Login", "DesktopIconClick") == "true")
			{
				SignUpNowGrid.Visibility = Visibility.Collapsed;
				if (App.IsUser || App.IsSuperAdmin)
				{
					if ("CalvaBex" == App.ProductName)
						ShowFreeTrialGrid();
					else
					{
						ConfigureNowGrid.Visibility = Visibility.Collapsed;
						ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid15");
                    }

					// When ServiceType is 2 or 3 and the service has started, the configure grid
					// is hidden and the free trial grid without configure is shown, whichever
					// product is running.
					if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
					{
						ConfigureNowGrid.Visibility = Visibility.Collapsed;
						ShowFreeTrialWithoutConfigureGrid();
						RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid16");
					}
				}
				else
				{
					ConfigureNowGrid.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				SignUpNowGrid.Visibility = Visibility.Visible;
				ConfigureNowGrid.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Shows the loading state, starts SetInstantAccessThread on a new thread and returns true
		/// after a 100 ms pause. Success or failure is reported later through isInstanceActive and
		/// ErrorInstantAccess, not through this return value.
		/// </summary>
		public bool SetupInstantAccess1()
		{
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
			{
				ShowCancelOrRefreshButton(InstantSesssionState.LoadingBtn);
			}));

			bool startInstant = true;

			m_randomGenerator = new System.Random();
			Thread setThread1 = new Thread(SetInstantAccessThread);
			if (setThread1 != null)
			{
				// The apartment state has to be set before Start, because a thread cannot change
				// it once running.
				setThread1.SetApartmentState(ApartmentState.STA);
				setThread1.Start();
			}
			Thread.Sleep(100);
			return startInstant;
		}
		/// <summary>
		/// Worker body of the setup. It first resolves the machine ID, then posts to the register
		/// endpoint and, on a "Success" reply, to the generate endpoint. It persists tokens and the
		/// host key and finally fills the session boxes on the UI thread. Each failure path logs,
		/// calls ErrorInstantAccess, clears isInstanceActive and returns.
		/// </summary>
		public void SetInstantAccessThread(object threadParams)
		{
			try
			{
				string machineID = string.Empty;
				// The machine ID is taken from the cached MACID field, then from the ini ID value,
				// and only then from GetMACAddress. A fresh address is written back to the ini so
				// later runs reuse it.
				if (string.IsNullOrEmpty(MACID))
				{
					if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
					{
						MACID = GetMACAddress(MACID);
						if (!string.IsNullOrEmpty(MACID))
							ini.Write("ID", MACID, "General Settings");
					}
					else
						MACID = ini.Read("ID", "General Settings").Trim();
				}
				if (string.IsNullOrEmpty(MACID))
				{

					string logMessage = "RPCSuite : Login : Failed : MACID empty";
					RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " " + logMessage);
					ErrorInstantAccess(Properties.strings.String_UnableToSetupInstantAccessMessage);
					isInstanceActive = false;
					return;
				}
				machineID = MACID;

				string postParams = "";
				string registrationToken = ini.Read("ViewerAT", "AT");
				string appVer = ini.Read("ProductVersion", "General Settings");
				var viewerId = ini.Read("Username", "DesktopIconClick"); 
				// Form-encoded body where every value is URL-encoded. proxy_topic is the
				// AT-section value keyed by the viewer's stored username.
				postParams = "token=" + HttpUtility.UrlEncode(registrationToken) + "&proxy_topic=" + HttpUtility.UrlEncode(ini.Read(viewerId, "AT")) + "&id=" + HttpUtility.UrlEncode(machineID) + "&os=" + HttpUtility.UrlEncode(GetCustomOSName()) + "&version=" + HttpUtility.UrlEncode(appVer);
				string registerURL = "https://api.ota-service.example/rpcnew/api/ota/v1/register";

				string response = "";
				string result = string.Empty;

				ExecuteURL(registerURL, ref response, postParams);

				RPCSuiteLog.WriteLogFile("urlString: " + registerURL);

				JavaScriptSerializer js = new JavaScriptSerializer();
#pragma warning disable S1239
				// Lifts the serializer's default length limit so a large reply does not throw
				// during deserialization.
				js.MaxJsonLength = Int32.MaxValue;
#pragma warning restore S1239

				// The reply must be a JSON object. Any other shape makes the dictionary cast or
				// lookup throw, and the outer catch reports the failure.
				ICollection resultCollection = js.DeserializeObject(response) as ICollection;
				object objectValue = new object();
				string apiResult = string.Empty;
				if (((Dictionary<string, object>)resultCollection).TryGetValue("status", out objectValue))
					apiResult = objectValue.ToString();

				// The message is read only when status is "OK". Otherwise result stays empty and
				// the "result is empty" branch runs.
				if (apiResult == "OK")
				{
					if (((Dictionary<string, object>)resultCollection).TryGetValue("message", out objectValue))
						result = objectValue.ToString();
				}

				if (result.Length > 0)
				{
					string hostAccessToken = "";
					string username = "";
					string password = "";
					string hostDescription = "";
					string brandId = "";

					if (result.Contains("Success"))
					{
						// The reply is colon-delimited: "Success:abc:xyz" gives username "abc" and
						// password "xyz". With fewer than three parts the indexing throws and the
						// outer catch handles it.
						string[] message = result.Split(':');
						username = message[1].Trim();
						password = message[2].Trim();
						string strcheckid1 = MACID + ":" + password;
						// The client signature is the HMAC of "machineID:password". It is sent
						// with the generate request and later stored with the user data.
						string checkstring2 = CreateToken(strcheckid1);

						string otaRegTokenUrl = "https://api.ota-service.example/rpcnew/api/ota/v1/generate";
						postParams = "token=" + HttpUtility.UrlEncode(registrationToken) + "&proxy_topic=" + HttpUtility.UrlEncode(ini.Read(viewerId, "AT")) + "&client_id=" + HttpUtility.UrlEncode(username) + "&client_signature=" + HttpUtility.UrlEncode(checkstring2) + "&mac_id=" + HttpUtility.UrlEncode(machineID);
						result = string.Empty;
						string generateResponse = string.Empty;
						ExecuteURL(otaRegTokenUrl, ref generateResponse, postParams);
						ICollection resultCollection1 = js.DeserializeObject(generateResponse) as ICollection;
						objectValue = new object();
						string apiResult1 = string.Empty;
						if (((Dictionary<string, object>)resultCollection1).TryGetValue("status", out objectValue))
							apiResult1 = objectValue.ToString();

						if (apiResult1 == "OK")
						{
							if (((Dictionary<string, object>)resultCollection1).TryGetValue("message", out objectValue))
								result = objectValue.ToString();
						}

						// Generate reply fields, split on colons: 1 is the host description, 2 the
						// host access token, 3 the brand ID, and 4 an optional OTA username.
						// "Success:desc:tok:br" has four parts, so no OTA username is written.
						if (result.Contains("Success"))
						{
							string[] generateMessage = result.Split(':');
							// The in-memory host description is the username. The description text
							// from the reply is stored separately as ScriptHostDesc.
							hostDescription = username;
							hostAccessToken = generateMessage[2].Trim();
							brandId = generateMessage[3].Trim();
							ini.Write("Br", brandId, "RegSettings Instant");

							if (generateMessage.Count() == 5)
							{
								string otaUserName = generateMessage[4];
								ini.Write("OTAUsername", otaUserName, "RegSettings Instant");
							}
							m_instUsername = username;
							m_instPassword = password;
							m_instMachineID = machineID;
							m_instHostDesc = hostDescription;
							ini.Write("ScriptHostDesc", generateMessage[1].Trim(), "RegSettings Instant");
							// The description is also written to HostDesc.ini through
							// IniFileForUnicode, in addition to the main ini.
							IniFileForUnicode sIni = new IniFileForUnicode("HostDesc.ini");
							sIni.WriteUnicode("ScriptHostDesc", generateMessage[1].Trim(), "RegSettings Instant");
							sIni.WriteUnicode("Host Description", generateMessage[1].Trim(), "RegSettings Instant");
							ini.Write("HostAT", hostAccessToken, "RegSettings Instant");
							// The codec JSON receives the host token only for the product name
							// checked here. The performance codec JSON always receives the viewer
							// token.
							if ("CalvaBex" == App.ProductName)
								CodecJson.Instance.UpdateJsonSettingRegistrationToken(hostAccessToken);
							var viewerAT = ini.Read("ViewerAT", "AT");
							PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(viewerAT);
							ini.Write("HostPT", username, "RegSettings Instant");
							// An existing encrypted host key is reused. A new one is generated and
							// saved to both ini and ConfigIni only when the decrypted value is
							// blank, which is the case after HandleClosingSession clears it.
							m_instHostkey = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings Instant"));
							if (m_instHostkey.ToString().Trim() == string.Empty)
							{
								m_randomGenerator = new System.Random();
								GetRandForHostKey(ref m_instHostkey);
								string encryptedHostKey = string.Empty;
								encryptedHostKey = RPCRegitryAPIs.AesHostKeyEncrypt(m_instHostkey);
								ini.Write("Access Password", encryptedHostKey, "RegSettings Instant");
								ConfigIni.Write("Access Password", encryptedHostKey, "RegSettings Instant");
							}
							new ServerCommunicator();
							string m_hostAT = hostAccessToken;
							RPCRegitryAPIs objRPCRegitryAPIs = new RPCRegitryAPIs();
							objRPCRegitryAPIs.StoreUserData(m_instUsername, m_instPassword, m_instHostDesc, m_instHostkey, m_hostAT, false, true, generateMessage[1].Trim(), true, false, false, checkstring2);
							// Clearing m_onError here keeps the finally block from resetting
							// isInstanceActive on a successful setup.
							m_onError = false;
							isInstanceActive = true;
							ini.Write("ServiceStarted", "1", "General Settings");
							try
							{
								// The Invoke is synchronous, so the boxes are filled before the
								// success log. If the window is already closed, the
								// ObjectDisposedException is caught and only logged.
								this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
								{
									sessionIDBox.Text = m_instUsername;
									sessionHostKeyBox.Text = m_instHostkey;
									ShowCancelOrRefreshButton(InstantSesssionState.CloseSession);
									RpcHostStatusColor = RTC;
									StatusMessageText.Text = Properties.strings.String_ReadyToConnect;
									StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/secureicon.png", System.UriKind.Relative));
									generatedSessionID = sessionIDBox.Text;
								}));
								RPCSuiteLog.WriteLogFile("RPCSuite : Instant Access : Enabled");
							}
							catch (System.ObjectDisposedException)
							{
								RPCSuiteLog.WriteLogFile("The Instant Access dialog was closed before the instant access ID was generated and a \"ObjectDisposedException\" was thrown .");
							}
						}
						else
						{
							RPCSuiteLog.WriteLogFile("Unable to Create CalvaBex Account");
							ErrorInstantAccess(Properties.strings.String_UnableToSetupInstantAccessMessage);
							isInstanceActive = false;
							return;
						}
					}
					else
					{
						RPCSuiteLog.WriteLogFile("Unable to Register Machine");
						ErrorInstantAccess(Properties.strings.String_UnableToSetupInstantAccessMessage);
						isInstanceActive = false;
						return;
					}
				}
				else
				{
					RPCSuiteLog.WriteLogFile("result is empty");
					ErrorInstantAccess(Properties.strings.String_UnableToSetupInstantAccessMessage);
					isInstanceActive = false;
					return;
				}
			}
			catch (System.Exception ex)
			{
				string logMessage = "RPCSuite : Login : Failed : Exception {0}";
				logMessage = string.Format(logMessage, ex.ToString());
				RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " " + logMessage);
				ErrorInstantAccess(Properties.strings.String_UnableToSetupInstantAccessMessage);
				isInstanceActive = false;
				return;
			}
			finally
			{
				// Whenever the error flag is set on the way out, isInstanceActive is forced to
				// false, including after an early return.
				if (m_onError)
				{
					isInstanceActive = false;
				}
			}
			// Reached only after a successful setup, including when the window was closed during
			// the final UI update.
			RPCSuiteLog.WriteLogFile("RPCSuite : SetInstantAccessThread : End");

		}

		/// <summary>
		/// Returns the Base64 HMAC-SHA256 of message. The 32-byte hash becomes 44 characters.
		/// Whatever is passed as secret, the key used is the constant assigned on the first line.
		/// Both key and message go through ASCII encoding, so non-ASCII characters become '?'.
		/// </summary>
		private string CreateToken(string message, string secret = "")
		{
			secret = "OTA_SIGNATURE_KEY_PLACEHOLDER";
			secret = secret ?? "";
			var encoding = new System.Text.ASCIIEncoding();
			byte[] keyByte = encoding.GetBytes(secret);
			byte[] messageBytes = encoding.GetBytes(message);
			using (var hmacsha256 = new HMACSHA256(keyByte))
			{
				byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
				return Convert.ToBase64String(hashmessage);
			}
		}

		/// <summary>
		/// Builds a numeric host key from four cryptographic random bytes read as a uint, reduced
		/// modulo the range and offset by 1000. If m_maxForPwd were 9999, the range would be 9000
		/// and keys would fall in 1000 to 9999.
		/// </summary>
		private void GetRandForHostKey(ref string hostKey)
		{
			byte[] randomBytes = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(randomBytes);
			}
			// Math.Max keeps the divisor at least 1. With m_maxForPwd at or below 999 the key is
			// always "1000".
			uint range = (uint)Math.Max(m_maxForPwd + 1 - 1000, 1);
			hostKey = (1000 + BitConverter.ToUInt32(randomBytes, 0) % range).ToString();
		}

		/// <summary>
		/// Runs synchronously on the UI thread, so the worker waits until the message box is
		/// dismissed. It sets m_onError, which CloseInstantAccessSession later checks, and shows
		/// the refresh button with the disconnected status.
		/// </summary>
		public void ErrorInstantAccess(string strMsg)
		{
			this.Dispatcher.Invoke(() =>
			{
				m_onError = true;
				CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_UnableToSetupInstantAccessMessage, CommonUtilityFunctions.DialogBoxType.Information);
				isInstanceActive = false;
				ShowCancelOrRefreshButton(InstantSesssionState.RefreshBtn);
				RefreshInstantAccessBtn.IsEnabled = true;
				StatusMessageText.Text = Properties.strings.String_Disconnected;
				StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/Disconnected.png", System.UriKind.Relative));
				RpcHostStatusColor = Red;
				if (BallonPopUp != null)
				{
					BallonPopUp.Close();
					BallonPopUp = null;
				}
			});
		}

		/// <summary>
		/// Returns whether closing went ahead. With m_onError set it only resets the status and
		/// returns false. Otherwise a tray exit closes without asking, and every other case asks
		/// first unless supressMessage is true. The question depends on whether an InSession remote
		/// session is active and on AutoCloseInstant. Each accepted path runs HandleClosingSession
		/// on a BackgroundWorker, and bWkr_RunWorkerCompleted resets the UI.
		/// </summary>
		private bool CloseInstantAccessSession(bool supressMessage = false)
		{
			bool allowClosing = true;
			if (!m_onError)
			{
				if (ini.Read("InSession", "General Settings") == "1")
				{
					if (exitFromTray)
					{
						ShowCancelOrRefreshButton(InstantSesssionState.LoadingBtn);

						Mouse.OverrideCursor = Cursors.Wait;
						try
						{
							BackgroundWorker bWkr = new BackgroundWorker();
							bWkr.DoWork += new DoWorkEventHandler(HandleClosingSession);
							bWkr.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bWkr_RunWorkerCompleted);
							bWkr.RunWorkerAsync();
						}
						finally
						{
							// The finally runs as soon as RunWorkerAsync returns, so the wait
							// cursor is shown only while the worker is started, not while it runs.
							Mouse.OverrideCursor = null;
						}
					}
					else if (supressMessage || CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_RemoteSessionIsActiveMessage, CommonUtilityFunctions.DialogBoxType.YesNo, Properties.strings.String_TonfOutError))
					{
						ShowCancelOrRefreshButton(InstantSesssionState.LoadingBtn);
						SetupUAccessEnabled = false;
						Mouse.OverrideCursor = Cursors.Wait;
						try
						{
							BackgroundWorker bWkr = new BackgroundWorker();
							bWkr.DoWork += new DoWorkEventHandler(HandleClosingSession);
							bWkr.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bWkr_RunWorkerCompleted);
							bWkr.RunWorkerAsync();
						}
						finally
						{
							Mouse.OverrideCursor = null;
						}
					}
					else
					{
						// Declined: the session stays open. In auto-close mode
						// setupUnattendedClick is also reset.
						allowClosing = false;
						if (AutoCloseInstant)
						{
							setupUnattendedClick = false;
						}
					}
				}
				else
				{
					if (exitFromTray)
					{
						ShowCancelOrRefreshButton(InstantSesssionState.LoadingBtn);

						Mouse.OverrideCursor = Cursors.Wait;
						try
						{
							BackgroundWorker bWkr = new BackgroundWorker();
							bWkr.DoWork += new DoWorkEventHandler(HandleClosingSession);
							bWkr.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bWkr_RunWorkerCompleted);
							bWkr.RunWorkerAsync();
						}
						finally
						{
							Mouse.OverrideCursor = null;
						}
					}
					else if (AutoCloseInstant)
					{
						if (supressMessage || CommonUtilityFunctions.ShowMsgBoxWithNote(this, Properties.strings.String_ThisComputerIsCurrentlyConfiguredForOneTimeAccessMessage, "2", CommonUtilityFunctions.DialogBoxType.YesNo, Properties.strings.String_TonfOutError))
						{
							ShowCancelOrRefreshButton(InstantSesssionState.LoadingBtn);
							SetupUAccessEnabled = false;
							Mouse.OverrideCursor = Cursors.Wait;
							try
							{
								BackgroundWorker bWkr = new BackgroundWorker();
								bWkr.DoWork += new DoWorkEventHandler(HandleClosingSession);
								bWkr.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bWkr_RunWorkerCompleted);
								bWkr.RunWorkerAsync();
							}
							finally
							{
								Mouse.OverrideCursor = null;
							}
						}
						else
						{
							allowClosing = false;
							setupUnattendedClick = false;
						}
					}
					else
					{
						if (supressMessage || CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_DoYouError, CommonUtilityFunctions.DialogBoxType.YesNo, Properties.strings.String_TonfOutError))
						{
							ShowCancelOrRefreshButton(InstantSesssionState.LoadingBtn);
							SetupUAccessEnabled = false;
							Mouse.OverrideCursor = Cursors.Wait;
							try
							{
								BackgroundWorker bWkr = new BackgroundWorker();
								bWkr.DoWork += new DoWorkEventHandler(HandleClosingSession);
								bWkr.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bWkr_RunWorkerCompleted);
								bWkr.RunWorkerAsync();
							}
							finally
							{
								Mouse.OverrideCursor = null;
							}
						}
						else
						{
							allowClosing = false;
						}
					}
				}
			}
			else
			{
				// After a setup error there is nothing to close on the server. The panel is only
				// shown as disconnected, and the method returns false.
				isInstanceActive = false;
				allowClosing = false;
				RpcHostStatusColor = Red;
				StatusMessageText.Text = Properties.strings.String_Disconnected;
				StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/Disconnected.png", System.UriKind.Relative));
				if (BallonPopUp != null)
				{
					BallonPopUp.Close();
					BallonPopUp = null;
				}
			}
			return allowClosing;
		}

		/// <summary>
		/// Clears the session ID and host key boxes and restores the refresh button and the
		/// disconnected status. It also sets SetupUAccessEnabled back to true, after the closing
		/// paths set it to false.
		/// </summary>
		private void bWkr_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.Dispatcher.Invoke(() =>
			{
				sessionIDBox.Text = "";
				sessionHostKeyBox.Text = "";
				ShowCancelOrRefreshButton(InstantSesssionState.RefreshBtn);
				isInstanceActive = false;
				SetupUAccessEnabled = true;
				StatusMessageText.Text = Properties.strings.String_Disconnected;
				StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/Disconnected.png", System.UriKind.Relative));
				RpcHostStatusColor = Red;
				if (BallonPopUp != null)
				{
					BallonPopUp.Close();
					BallonPopUp = null;
				}
			});
		}

		/// <summary>
		/// Runs on the worker thread; the UI flag and ShowHidechkBox are updated through Invoke,
		/// and any exception from that is swallowed.
		/// </summary>
		private void HandleClosingSession(object sender, DoWorkEventArgs e)
		{
			this.Dispatcher.Invoke(() =>
			{
				SetupUAccessEnabled = false;
			});
			// Except on a tray exit, the stored host key is wiped in both ini files and in memory,
			// so the next setup generates a new one.
			if (!exitFromTray)
			{
				ini.Write("Access Password", "", "RegSettings Instant");
				ConfigIni.Write("Access Password", "", "RegSettings Instant");
				m_instHostkey = "";
			}
			string m_hostAT = ini.Read("HostId", "RegSettings Instant");
			string m_instance_sig = ini.Read("Sig", "RegSettings Instant");
			// An empty host ID is only logged. The stored data is still rewritten below.
			if (m_hostAT.Trim() == string.Empty)
			{
				RPCSuiteLog.WriteLogFile("Empty host ID");
			}
			if (!exitFromTray)
			{
				RPCRegitryAPIs objRPCRegitryAPIs = new RPCRegitryAPIs();
				// This call differs from the one made at setup in three arguments: the empty
				// description, the eleventh argument (true) and the signature read from the ini.
				objRPCRegitryAPIs.StoreUserData(m_instUsername, m_instPassword, m_instHostDesc, m_instHostkey, m_hostAT, false, true, "", true, false, true, m_instance_sig);
				try
				{
					this.Dispatcher.Invoke(() =>
					{
					ShowHidechkBox.IsEnabled = true;
					// While the service runs with ServiceType 2 or 3, the tray checkbox is forced
					// on and locked, MinimizeTray is set to "0", and the notify icon is shown,
					// created first if it does not exist yet.
					if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
					{
						if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
						{
							ShowHidechkBox.IsEnabled = false;
							ShowHidechkBox.IsChecked = true;
							ini.Write("MinimizeTray", "0", "General Settings");
							if (notifyIcon != null)
							{
								notifyIcon.ShowNotifyIcon();
							}
							else
							{
								LaunchNotifyIconForTray(this);
								notifyIcon.ShowNotifyIcon();
							}
						}
					}
					});
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// All three states make ARCGMainGrid visible. Only RefreshBtn also collapses SessionBtn,
		/// and any other value does nothing.
		/// </summary>
		private void ShowCancelOrRefreshButton(InstantSesssionState nShow)
		{
			switch (nShow)
			{
				case InstantSesssionState.CloseSession:
					ARCGMainGrid.Visibility = Visibility.Visible;
					break;
				case InstantSesssionState.LoadingBtn:
					ARCGMainGrid.Visibility = Visibility.Visible;
					break;
				case InstantSesssionState.RefreshBtn:
					SessionBtn.Visibility = Visibility.Collapsed;
					ARCGMainGrid.Visibility = Visibility.Visible;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// The selected ID is copied only when the change came from a mouse click. The flag is
		/// cleared on every change, so arrow-key movement does not fill the box.
		/// </summary>
		private void SessionIDIntellisense_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (mouseclickdownSessionID)
				{
					if (SessionIDIntellisense.SelectedItem != null)
					{
						SessionIdBox.Text = SessionIDIntellisense.SelectedItem.ToString();
						SessionIDIntellisense.Visibility = Visibility.Collapsed;
						ErrorText.Visibility = Visibility.Collapsed;
						HostKeyForInstant.Focus();
					}
				}
				mouseclickdownSessionID = false;
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ SessionIDIntellisense_SelectionChanged [" + ex.ToString() + "]");
			}
		}

		/// <summary>
		/// Copies a clicked username into both username boxes. Any exception is logged and the
		/// cursor is reset to the arrow.
		/// </summary>
		private void UsernameIntellisense_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (mouseclickdownUsername)
				{
					if (UsernameIntellisense.SelectedItem != null)
					{
						((ListBoxItem)UsernameIntellisense.ItemContainerGenerator.ContainerFromItem(UsernameIntellisense.SelectedItem)).BringIntoView();
						username.Text = UsernameIntellisense.SelectedItem.ToString();
						ssousername.Text = username.Text;
						UsernameIntellisense.Visibility = Visibility.Collapsed;
					}
				}
				mouseclickdownUsername = false;
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ UsernameIntellisense_SelectionChanged [" + ex.ToString() + "]");
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Space never reaches the box. Delete removes the highlighted suggestion and saves the
		/// lists. Return accepts the suggestion and moves focus to the host key. Up and Down move
		/// through the list only while the mouse is not over it.
		/// </summary>
		private void SessionIdBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space)
			{
				e.Handled = true;
			}
			else if (e.Key == Key.Delete)
			{
				if (SessionIDIntellisense.HasItems && SessionIDIntellisense.Visibility == Visibility.Visible && SessionIDIntellisense.SelectedIndex != -1)
				{
					// The item is removed by value from the complete list and by list box index
					// from the search list, so the list box must show the search list in the same
					// order.
					StoredSessionIDCompleteList.Remove(SessionIDIntellisense.SelectedItem.ToString());
					StoredSessionIDSearchList.RemoveAt(SessionIDIntellisense.SelectedIndex);
					SessionIDIntellisense.Items.Refresh();
					try
					{
						string xmlPath = System.AppDomain.CurrentDomain.BaseDirectory;
						xmlPath = App.dataPath;
						// StoredValues.xml under App.dataPath is rewritten with all saved session
						// IDs and usernames. Errors while writing are ignored.
						XElement xml1 = new XElement("Data", new XElement("SessionIDs", from emp in StoredSessionIDCompleteList
																						select new XElement("sessionID", emp)));
						xml1.Add(new XElement("Usernames", from emp in StoredUsernameCompleteList
														   select new XElement("Username", emp)));
						xml1.Save(xmlPath + "StoredValues.xml");
					}
					catch (Exception)
					{ }
				}
			}
			//QC 18743 session id and host key suggestions enable with enter key 
			else if (e.Key == Key.Return)
			{
				if (SessionIDIntellisense.HasItems && SessionIDIntellisense.SelectedValue != null)
				{
					SessionIdBox.Text = SessionIDIntellisense.SelectedValue.ToString();
					SessionIDIntellisense.Visibility = Visibility.Collapsed;
					ErrorText.Visibility = Visibility.Collapsed;
					// focusKeydown records that focus moved by keyboard, for the host key box's
					// handlers.
					focusKeydown = true;
					HostKeyForInstant.Focus();
				}
			}
			else if (!MouseEnterForSessionID)
			{
				if (e.Key == Key.Up)
				{
					// Up with nothing selected only opens a non-empty list. Otherwise it moves up
					// one item and stops at index 0.
					if (SessionIDIntellisense.SelectedItem == null)
					{
						if (StoredSessionIDSearchList.Count > 0)
						{
							SessionIDIntellisense.Visibility = Visibility.Visible;
						}
					}
					else
					{
						if (SessionIDIntellisense.SelectedIndex == 0)
						{
							SessionIDIntellisense.SelectedIndex = 0;
						}
						else
							SessionIDIntellisense.SelectedIndex = SessionIDIntellisense.SelectedIndex - 1;
					}
				}
				else if (e.Key == Key.Down)
				{
					// Down with nothing selected selects index 0 and opens the list if it has
					// items. Otherwise it moves down one item and stops at the last index: with 3
					// items, index 2 stays 2.
					if (SessionIDIntellisense.SelectedItem == null)
					{
						SessionIDIntellisense.SelectedIndex = 0;
						if (StoredSessionIDSearchList.Count > 0)
						{
							SessionIDIntellisense.Visibility = Visibility.Visible;
						}
					}
					else
					{
						if (SessionIDIntellisense.SelectedIndex == (StoredSessionIDSearchList.Count - 1))
						{
							SessionIDIntellisense.SelectedIndex = (StoredSessionIDSearchList.Count - 1);
						}
						else
							SessionIDIntellisense.SelectedIndex = SessionIDIntellisense.SelectedIndex + 1;
					}
				}
			}
		}
	}
}
