/*
 * Launches the classic file-transfer program for an unattended host, and handles the share and
 * manage-share buttons of the computer list. ClassicFTLaunch first brings an already running
 * transfer window forward using the PID it saved earlier. Otherwise it checks the account and
 * trial state and any active connect-block time. It then gathers and validates the host key and OS
 * credentials. Finally it builds a space-separated argument string of encrypted values and starts
 * ObbeZa.exe with it. IsFTConnectionTypeLAN and PingFTHostLanIP choose between the two frame
 * options in that string. Settings pass between these steps through the shared ini object, keyed
 * by machine ID or machine name.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ObriTo.Common;
using ObriTo.Properties;
using System;
using GalviRio;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Management;

namespace ObriTo {
	/// <summary>
	/// Interaction logic for RemotePCSuit.xaml
	/// </summary>
	public partial class RemotePCSuit : Window, INotifyPropertyChanged {

		/// <summary>
		/// FT - UNATTEDNED HOST CONNECTION FIRST STEP
		/// </summary>
		/// <param name="oldHeldItem">selected computer</param>
		private void ClassicFTLaunch(GroupListDataModel oldHeldItem) {
			//Check whether FT is running and bring to foreground
			bool bResult = false;
			try {
				// Step one reads the "FtPid" value that a previous launch wrote for this machine
				// ID. If that process is still alive, it is focused and no second copy is started.
				RPCSuiteLog.WriteLogFile("Classic FT Launch started");
				if (ShowFTIsClassicIsRunning(oldHeldItem.MachineID)) {
					RPCSuiteLog.WriteLogFile("Launch Running Classic FT : " + oldHeldItem.MachineName);
					return;
				}
				// The wait cursor is set back to Arrow on each return path below that prompts or
				// stops, and again after the launch or in the outer catch.
				this.Cursor = Cursors.Wait;
				string Username_ = string.Empty;
				string UnattendedCommand_ = string.Empty;
				//Verify Free trail
				Username_ = ini.Read("AccountStatus", "General Settings");
				string FreeTrailDays = string.Empty;
				// The trial-day count is read from a section named by the current user's name,
				// which is itself read from the DesktopIconClick section.
				FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
				// Gate: an account status of "S" goes to the upgrade box at the end. A trial-day
				// value of exactly "0" does the same through the inner else. Any other value,
				// including empty, continues.
				if ((Username_ != "S") || (string.IsNullOrEmpty(Username_))) {
					if (FreeTrailDays != "0") {
						//Check account status
						if (ini.Read("AccountStatus", "General Settings") != "S") {
							OnlineGridExpanded = false;
							// BlockMessage "1" skips the whole launch and shows the
							// suspended-account message instead.
							if (oldHeldItem.BlockMessage != "1") {
								# region Tick count
								try {
									// ConnectAllowTime holds '|'-separated text whose first part
									// is parsed as a DateTime. While the current time is still
									// before it, the connection is refused and the remaining time
									// is shown on the row.
									string strConnectAllowTime = ini.Read("ConnectAllowTime", oldHeldItem.MachineName);
									if (!string.IsNullOrEmpty(strConnectAllowTime)) {
										string[] times = strConnectAllowTime.Split('|');
										if (!string.IsNullOrEmpty(times[0])) {
											DateTime t1 = Convert.ToDateTime(times[0]);
											if (DateTime.Compare(DateTime.Now, t1) == -1) {
												// Example: if the stored time is 90 seconds ahead,
												// TotalSeconds is about 90 and Convert.ToInt32
												// rounds it to 90. That number goes to BlockTime,
												// whose text becomes the row's error message.
												TimeSpan span = (t1 - DateTime.Now);
												double secondsTest = span.TotalSeconds;
												string timeSet = BlockTime(Convert.ToInt32(secondsTest), oldHeldItem.MachineName);
												oldHeldItem.ErrorHostKey = timeSet;
												oldHeldItem.ShowErrorHostKey = Visibility.Visible;
												oldHeldItem.GridHeight = 60;
												oldHeldItem.ConnectMachineNameMargiin = new Thickness(-10, -8, 0, 7);
												oldHeldItem.ConnectionStatus = string.Empty;
												// The stamp joins year, month, day, hour, minute and
												// second with no padding, so single-digit parts take
												// one character each.
												string Template = DateTime.Now.Year.ToString()
												+ DateTime.Now.Month.ToString()
												+ DateTime.Now.Day.ToString()
												+ DateTime.Now.Hour.ToString()
												+ DateTime.Now.Minute.ToString()
												+ DateTime.Now.Second.ToString();
												bool bResult_ = false;
												ini.Write("UnattendedFTLaunch", Template, Utilities.ConvertToBase64(UnattendedCommand_, ref bResult_));
												try {
													// The close event is signalled even though the
													// launch is refused, so the waiting shortcut process
													// is released.
													Common.GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CloseShortut" + oldHeldItem.MachineID).Set();
													//Bring UI to foreground if UI not state normal
													ShowUIIfnotNormalState();
												} catch (Exception ex) {
													RPCSuiteLog.WriteLogFile("E @ closing shortcut for blocking time [" + ex.ToString() + "]");
												}
												return; //RETURN IF BLOCKING TIME IS INPROGRESS

											} else {
												// Once the block time has passed, the stored value
												// is cleared. The clear targets the section named by
												// the Base64 form of the machine name.
												ini.Write("ConnectAllowTime", string.Empty, Utilities.ConvertToBase64(oldHeldItem.MachineName, ref bResult));
											}
										}
									}
								} catch (Exception ex) {
									// A malformed stored time makes Convert.ToDateTime throw. It
									// is logged here and the launch goes on as if no block were
									// set.
									RPCSuiteLog.WriteLogFile("Exception @ UnAttened FT, showing many attempts failed case [" + ex.ToString() + "]");
								}
								# endregion

								OnlineGridExpanded = false;
								if (ini.Read("VPN", "General Settings") != "1") {
									GroupListDataModel selectedGroupListItem = oldHeldItem;
									// Searches the visual tree for the HostKeyBox password box
									// bound to this machine name and copies its password. The next
									// lines then reset HostKey and both OS fields to empty before
									// the credential loop starts.
									foreach (PasswordBox HostPasswordBox in FindVisualChildren<PasswordBox>(this)) {
										if (HostPasswordBox.Name == "HostKeyBox" && ((GroupListDataModel)HostPasswordBox.DataContext).MachineName == selectedGroupListItem.MachineName) {
											selectedGroupListItem.HostKey = HostPasswordBox.Password;
											break;
										}
									}
									bool byForward = false;
									bool bPromptShown = false;
									selectedGroupListItem.HostKey = string.Empty;
									selectedGroupListItem.HostOSUser = string.Empty;
									selectedGroupListItem.HostOSPass = string.Empty;
									// The loop gathers credentials, prompts if needed, and
									// validates the key. It ends with break on success, or with
									// return when the prompt was forwarded or a prompted key is
									// invalid.
									while (true) {
										#region SessionSettingList
										//Check HostAddress Book details saved in SessionSetting.xml
										try {
											List<PerformanceViewerSessionSettingsDetails> _list = new List<PerformanceViewerSessionSettingsDetails>();
											// Saved session settings for this machine ID are
											// copied into the host description XML before the
											// checks below read the credentials. A failure here is
											// logged and the loop continues without them.
											_list = PromptForHostKey.GetSessionSettingList();
											if (_list != null && _list.Count > 0) {
												_list.ForEach(x => {
													if (x.machineID != null) {
														if (x.machineID.Equals(selectedGroupListItem.MachineID)) {
															bool bIsWindowPasswordConverted = false;
															//OSDetails
															if (!string.IsNullOrEmpty(x.authentication.userName) || !string.IsNullOrEmpty(x.authentication.password)) {
																// OS credentials are decrypted and stored when
																// either the user name or the password is non-empty.
																string userName = AESDecrypted(x.authentication.userName);
																string password = AESDecrypted(x.authentication.password);
																CommonUtilityFunctions.AddToHostDescriptionXML(selectedGroupListItem.MachineName, null, userName, password);
															}

															//Personal Key
															string decryptPersonalKeyV2 = PerformanceV2.Instance.decryptV2(x.authentication.personalKeyV2);
															if (!string.IsNullOrEmpty(decryptPersonalKeyV2)) {
																CommonUtilityFunctions.AddToHostDescriptionXML(selectedGroupListItem.MachineName, decryptPersonalKeyV2, null, null);
															} else {
																string decryptPersonalKey = AESDecrypted(x.authentication.personalKey);
																if (!string.IsNullOrEmpty(x.authentication.personalKey)) {
																	// Only the flag set by this call is used. When it
																	// comes back true, the older key is not stored and
																	// the remember flag below is not written.
																	Utilities.ConvertToBase64ForPK(decryptPersonalKey, ref bIsWindowPasswordConverted);
																	if (!bIsWindowPasswordConverted) {
																		CommonUtilityFunctions.AddToHostDescriptionXML(selectedGroupListItem.MachineName, decryptPersonalKey, null, null);
																	}
																}
															}


															if (!bIsWindowPasswordConverted) {
																//Remember
																if (x.authentication.remember) {
																	PromptForHostKey.AddToHostDescriptionRMXML(selectedGroupListItem.MachineName, "1");
																} else {
																	PromptForHostKey.AddToHostDescriptionRMXML(selectedGroupListItem.MachineName, "0");
																}
															}
														}
													}
												});
											}


										} catch (Exception ex) {

											RPCSuiteLog.WriteLogFile("E @ GetSessionSettingList FT [" + ex.Message + "]");
										}
										#endregion
										// VerifyStoredCred runs after the session settings are
										// merged, so it sees any credentials copied in above.
										VerifyStoredCred(selectedGroupListItem);
										// When "FTOSCred Valid" is "1", the in-memory credentials
										// are cleared. A background thread also wipes the stored
										// description entry and the JSON authentication for this
										// machine. The loop does not wait for that thread.
										if (ini.Read("FTOSCred Valid", selectedGroupListItem.MachineID) == "1") {
											RPCSuiteLog.WriteLogFile("FTOSCred is 1");
											selectedGroupListItem.HostKey = string.Empty;
											selectedGroupListItem.HostOSUser = string.Empty;
											selectedGroupListItem.HostOSPass = string.Empty;
											string hostDesc = selectedGroupListItem.MachineName;
											new Thread(() => {
												CommonUtilityFunctions.AddToHostDescriptionXML(hostDesc, "", "", "");
												PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(selectedGroupListItem.MachineID);
											}).Start();
										}
										string currentUser = ini.Read("Username", "DesktopIconClick");
										string automaticWindowsLogin = ini.Read(currentUser, "AWL");
										// The per-user AWL setting sets AllowWindowsLogin only for
										// MachineOS 1, 2 or 6, and only when App.IsUser is false.
										// An AWL value of empty counts as "0".
										if (automaticWindowsLogin == "1") {
											if (selectedGroupListItem.MachineOS == 1 || selectedGroupListItem.MachineOS == 2 || selectedGroupListItem.MachineOS == 6) {
												if (!App.IsUser) {
													selectedGroupListItem.AllowWindowsLogin = "1";
												}
											}
										} else if (automaticWindowsLogin == "0" || string.IsNullOrEmpty(automaticWindowsLogin)) {
											if (selectedGroupListItem.MachineOS == 1 || selectedGroupListItem.MachineOS == 2 || selectedGroupListItem.MachineOS == 6) {
												if (!App.IsUser) {
													selectedGroupListItem.AllowWindowsLogin = "0";
												}
											}
										}
										bool ShowPrompt = false;
										// A prompt is considered for user accounts, when a key
										// change is allowed but no key is held, or when Windows
										// login is allowed but no OS user or password is held.
										if (App.IsUser || (selectedGroupListItem.AllowPasswordChange == "1" && ((selectedGroupListItem.HostKey == null) || selectedGroupListItem.HostKey.Trim() == ""))
								|| ((selectedGroupListItem.AllowWindowsLogin == "1" && string.IsNullOrEmpty(selectedGroupListItem.HostOSUser) && string.IsNullOrEmpty(selectedGroupListItem.HostOSPass)))) {//Prompt
											RPCSuiteLog.WriteLogFile("User / Super Admin, Set the personal key, asking personal key for connect");
											Mouse.OverrideCursor = Cursors.Arrow;
											bConnectClick = true;
											// This default reply means "not accepted", because
											// index 3 is "false". HostKey and the OS fields change
											// only when EnterHostKey returns "true" in that slot.
											string[] val = new string[] { "0000", string.Empty, string.Empty, "false" };
											if (string.IsNullOrEmpty(selectedGroupListItem.HostKey)
												&& (selectedGroupListItem.AllowPasswordChange == "1" || App.IsUser) && (selectedGroupListItem.AllowWindowsLogin == "1" && string.IsNullOrEmpty(selectedGroupListItem.HostOSUser) && string.IsNullOrEmpty(selectedGroupListItem.HostOSPass))) {
												bPromptShown = true;
												string windowsLogin = "2"; //Windows Login
												val = EnterHostKey(selectedGroupListItem.MachineName, string.Empty, ref byForward, windowsLogin, selectedGroupListItem.MachineOS, selectedGroupListItem.MachineID);
												if (val[3] == "true") {
													selectedGroupListItem.HostKey = val[0];
													selectedGroupListItem.HostOSUser = val[1];
													selectedGroupListItem.HostOSPass = val[2];
												}
												ShowPrompt = true;
											} else if (string.IsNullOrEmpty(selectedGroupListItem.HostKey)
												&& (selectedGroupListItem.AllowPasswordChange == "1" || App.IsUser) && (string.IsNullOrEmpty(selectedGroupListItem.HostOSUser) && string.IsNullOrEmpty(selectedGroupListItem.HostOSPass))) {
												bPromptShown = true;
												string windowsLogin = "1";
												val = EnterHostKey(selectedGroupListItem.MachineName, string.Empty, ref byForward, windowsLogin, selectedGroupListItem.MachineOS, selectedGroupListItem.MachineID);
												if (val[3] == "true") {
													selectedGroupListItem.HostKey = val[0];
													selectedGroupListItem.HostOSUser = val[1];
													selectedGroupListItem.HostOSPass = val[2];
												}
												ShowPrompt = true;
											} else if (!App.IsUser) {
												// When a non-user may not change the key, the key is
												// cleared. The prompt opens only when Windows login
												// is allowed and no OS credentials are held.
												if (selectedGroupListItem.AllowPasswordChange == "0" || string.IsNullOrEmpty(selectedGroupListItem.AllowPasswordChange)) {
													selectedGroupListItem.HostKey = string.Empty;
													if (string.IsNullOrEmpty(selectedGroupListItem.HostOSUser) && string.IsNullOrEmpty(selectedGroupListItem.HostOSPass) && selectedGroupListItem.AllowWindowsLogin == "1" && string.IsNullOrEmpty(selectedGroupListItem.HostKey)) {
														bPromptShown = true;
														string zeroLogin = "0";
														val = EnterHostKey(selectedGroupListItem.MachineName, string.Empty, ref byForward, zeroLogin, selectedGroupListItem.MachineOS, selectedGroupListItem.MachineID);
														if (val[3] == "true") {
															selectedGroupListItem.HostKey = val[0];
															selectedGroupListItem.HostOSUser = val[1];
															selectedGroupListItem.HostOSPass = val[2];
														}
														ShowPrompt = true;
													}
												}
											}
										}
										// EnterHostKey sets byForward through its ref argument.
										// When it is true, the launch stops here without starting
										// the transfer program.
										if (byForward) {
											this.Cursor = Cursors.Arrow;
											return;
										}

										// A blank key, or a non-user with AllowPasswordChange "0",
										// falls back to the key "0000". The "ispkdefault" flag for
										// this machine ID records whether that fallback was used.
										if (selectedGroupListItem.HostKey == null || (selectedGroupListItem.HostKey.Trim() == "") || (!App.IsUser && selectedGroupListItem.AllowPasswordChange == "0")) {
											selectedGroupListItem.HostKey = "0000";
											ini.Write("ispkdefault", "true", selectedGroupListItem.MachineID);
										} else {
											ini.Write("ispkdefault", "false", selectedGroupListItem.MachineID);
										}
										// A key that came from a prompt must be 2 to 100
										// characters long. Otherwise the row shows the invalid-key
										// error, the stored description credentials are cleared,
										// and the launch ends.
										if (ShowPrompt && !((selectedGroupListItem.HostKey.Length <= 100 && selectedGroupListItem.HostKey.Length >= 2))) {
											selectedGroupListItem.ErrorHostKey = Properties.strings.String_EnterValidKey;
											selectedGroupListItem.ShowErrorHostKey = Visibility.Visible;
											CommonUtilityFunctions.AddToHostDescriptionXML(selectedGroupListItem.MachineName, "", "", "");
											if (bPromptShown) {
												this.Cursor = Cursors.Arrow;
												return;
											}
											bPromptShown = true;
											continue;
										}
										break;
									}

									string Username = selectedGroupListItem.UserTopic;
									string strPasstag = string.Empty;
									string strHostKeyPasstag = string.Empty;
									string strDefFrameSize = string.Empty;
									string strDefPixelFormat = string.Empty;
									string strMultimon = string.Empty;
									string strMachineTopic = string.Empty;
									string strUserTopic = string.Empty;
									string strEnablePSiteMode = string.Empty;
									string MachineNameTxtPassword = string.Empty;
									string strbypassproxy = string.Empty;
									string strHostIP = string.Empty;
									string HostVersionStr = string.Empty;
									string HostOSUserStr = string.Empty;
									string HostOSPassStr = string.Empty;
									string strMachineNameTopic = string.Empty;

									if ((string.IsNullOrEmpty(selectedGroupListItem.HostIPAddress))) {
										RPCSuiteLog.WriteLogFile("hostIP null - UnattendFT - so setting [1.1.1.1]");
										selectedGroupListItem.HostIPAddress = "1.1.1.1";
									}

									SaveBestProxy(selectedGroupListItem.HostProxyAddress, selectedGroupListItem.MachineName, selectedGroupListItem.MachineID);

									try {
										if (!string.IsNullOrEmpty(selectedGroupListItem.HostPublicIP)) {
											// Only the text before the first ':' of the public
											// address is kept. It is written under both the Base64
											// machine-name section and the machine-ID section.
											string IpAddress = selectedGroupListItem.HostPublicIP.Split(':')[0];
											bool bResult__ = false;
											ini.Write("hostpublicIP", IpAddress, Utilities.ConvertToBase64(selectedGroupListItem.MachineName, ref bResult__));
											ini.Write("hostpublicIP", IpAddress, selectedGroupListItem.MachineID);
										} else {
											RPCSuiteLog.WriteLogFile("Host public ip empty");
										}
									} catch (Exception ex) {
										RPCSuiteLog.WriteLogFile("Exception @ hostgetting public ip [" + ex.ToString() + "]");
									}
									bool bResult__forpk = false;
									EncryptPasswords(Username, ref strUserTopic);
									EncryptPasswords(selectedGroupListItem.MachineID, ref strMachineTopic);
									int HostVersion = 0;
									try {
										if (!string.IsNullOrEmpty(selectedGroupListItem.HostVersion)) {
											// Dots are removed before parsing, so "4.4.0" gives
											// 440. A value that does not parse leaves HostVersion
											// at 0, and only the part-by-part comparison below can
											// then select the newer encryption.
											HostVersion = Convert.ToInt32(selectedGroupListItem.HostVersion.Replace(".", ""));
										}
									} catch (Exception) {

									}
									// Newer hosts take the key through EncryptHostKey and older
									// hosts through EncryptPasswords. The version is compared as
									// the digits left after removing the dots, so "7.6.49" becomes
									// 7649. Each OS value has its own threshold; for "1" and "2"
									// the version is also compared part by part.
									if ((selectedGroupListItem.MachineOS.ToString() == "1" && (HostVersion >= 7649 || CompareVersionStrings(selectedGroupListItem.HostVersion, "7.6.49") > 0)) || (selectedGroupListItem.MachineOS.ToString() == "2" && (HostVersion >= 7634 || CompareVersionStrings(selectedGroupListItem.HostVersion, "7.6.34") > 0)) || (selectedGroupListItem.MachineOS.ToString() == "6" && HostVersion >= 440)) {
										Utilities.EncryptHostKey(selectedGroupListItem.HostKey, ref strHostKeyPasstag);
									} else {
										EncryptPasswords(selectedGroupListItem.HostKey, ref strHostKeyPasstag);
									}
									string machineNameForAT = string.Empty;
									// Host OS details are stored under a section that depends on
									// the name. With Flag5 "1" the Base64 name is used. A name
									// with special characters uses both the Base64 name and the
									// machine ID, with UnicodeHD "1". Any other name uses the
									// plain name and the machine ID, with UnicodeHD "0".
									if (selectedGroupListItem.Flag5 == "1") {
										ini.Write("HostOSDetails", selectedGroupListItem.HostOSDetail, Utilities.ConvertToBase64(selectedGroupListItem.MachineName, ref bResult__forpk));
										ini.Write("flag5", selectedGroupListItem.Flag5, Utilities.ConvertToBase64(selectedGroupListItem.MachineName, ref bResult__forpk));
										ini.Write("HostOS", selectedGroupListItem.MachineOS.ToString(), Utilities.ConvertToBase64(selectedGroupListItem.MachineName, ref bResult));
										machineNameForAT = selectedGroupListItem.MachineName;
										ini.Write("UnicodeHD", "1", selectedGroupListItem.MachineID);
										EncryptPasswords(machineNameForAT, ref MachineNameTxtPassword);
									} else {
										if (Utilities.IsSpecialCharacter(selectedGroupListItem.MachineName, ref bResult)) {
											ini.Write("HostOS", selectedGroupListItem.MachineOS.ToString(), Utilities.ConvertToBase64(selectedGroupListItem.MachineName, ref bResult));
											ini.Write("UnicodeHD", "1", Utilities.ConvertToBase64(selectedGroupListItem.MachineName, ref bResult));
											ini.Write("HostOSDetails", selectedGroupListItem.HostOSDetail, Utilities.ConvertToBase64(selectedGroupListItem.MachineName, ref bResult));
											ini.Write("flag5", selectedGroupListItem.Flag5, Utilities.ConvertToBase64(selectedGroupListItem.MachineName, ref bResult));
											ini.Write("HostOS", selectedGroupListItem.MachineOS.ToString(), selectedGroupListItem.MachineID);
											ini.Write("UnicodeHD", "1", selectedGroupListItem.MachineID);
											ini.Write("HostOSDetails", selectedGroupListItem.HostOSDetail, selectedGroupListItem.MachineID);
											ini.Write("flag5", selectedGroupListItem.Flag5, selectedGroupListItem.MachineID);
										} else {
											ini.Write("HostOS", selectedGroupListItem.MachineOS.ToString(), selectedGroupListItem.MachineName);
											ini.Write("HostOSDetails", selectedGroupListItem.HostOSDetail, selectedGroupListItem.MachineName);
											ini.Write("flag5", selectedGroupListItem.Flag5, selectedGroupListItem.MachineName);
											ini.Write("UnicodeHD", "0", selectedGroupListItem.MachineName);
											ini.Write("HostOS", selectedGroupListItem.MachineOS.ToString(), selectedGroupListItem.MachineID);
											ini.Write("UnicodeHD", "0", selectedGroupListItem.MachineID);
											ini.Write("HostOSDetails", selectedGroupListItem.HostOSDetail, selectedGroupListItem.MachineID);
											ini.Write("flag5", selectedGroupListItem.Flag5, selectedGroupListItem.MachineID);
										}
										machineNameForAT = selectedGroupListItem.MachineName;
										EncryptPasswords(selectedGroupListItem.MachineName, ref MachineNameTxtPassword);
									}
									ini.Write("Attended", "0", selectedGroupListItem.MachineID);
									EncryptPasswords("3", ref strDefFrameSize);
									EncryptPasswords("4", ref strDefPixelFormat);
									bool bResult_ = false;
									// When the Base64 conversion reports success, the encoded name
									// is encrypted for the machine-name argument. Otherwise the
									// raw name is used.
									string str1 = Utilities.ConvertToBase64(selectedGroupListItem.MachineName, ref bResult_);
									if (bResult_) {
										EncryptPasswords(str1, ref strMachineNameTopic);
									} else {
										EncryptPasswords(selectedGroupListItem.MachineName, ref strMachineNameTopic);
									}
									EncryptPasswords("1", ref strMultimon);
									EncryptPasswords("0", ref strPasstag);
									EncryptPasswords(ini.Read("WB", "Broker"), ref strEnablePSiteMode);
									EncryptPasswords(selectedGroupListItem.HostIPAddress, ref strHostIP);
									EncryptPasswords(selectedGroupListItem.HostVersion, ref HostVersionStr);
									EncryptPasswords(selectedGroupListItem.HostOSUser, ref HostOSUserStr);
									EncryptPasswords(selectedGroupListItem.HostOSPass, ref HostOSPassStr);
									// The arguments are positional and space-separated: host IP,
									// tag "0", two frame values, user, machine ID, machine name,
									// key, version, broker WB value, machine-name topic, viewer
									// AT, OS user and OS password. Adding or reordering parts
									// changes which value lands at each position.
									strbypassproxy = strHostIP + " " + strPasstag + " ";
									bool DefConnectVanilla = IsFTConnectionTypeLAN(selectedGroupListItem.HostPublicIP, selectedGroupListItem.HostIPAddress, selectedGroupListItem.MachineOS);
									ini.Write("FTHostIPAddress", selectedGroupListItem.HostIPAddress, selectedGroupListItem.MachineID);
									// A LAN connection passes the multimon and frame-size values.
									// Any other connection passes the "0" tag and the pixel-format
									// value.
									if (DefConnectVanilla) {
										strbypassproxy += strMultimon + " " + strDefFrameSize + " ";
									} else {
										strbypassproxy += strPasstag + " " + strDefPixelFormat + " ";
									}
									strbypassproxy += strUserTopic + " ";
									strbypassproxy += strMachineTopic + " ";
									strbypassproxy += MachineNameTxtPassword + " ";
									if (!string.IsNullOrEmpty((selectedGroupListItem.HostKey).Trim())) {
										strbypassproxy += strHostKeyPasstag + " ";
									} else {
										strbypassproxy += strPasstag + " ";
									}
									strbypassproxy += HostVersionStr + " ";
									strbypassproxy += strEnablePSiteMode + " ";
									strbypassproxy += strMachineNameTopic + " ";
									string strViewerAT = "";
									ServerCommunicator sc = new ServerCommunicator();
									strViewerAT = ini.Read("ViewerAT", "AT");
									strbypassproxy += strViewerAT.Trim() + " ";
									strbypassproxy += HostOSUserStr + " ";
									strbypassproxy += HostOSPassStr;
									// The new PID is saved per machine ID.
									// ShowFTIsClassicIsRunning uses it on the next launch to focus
									// this process instead of starting another.
									int ftPid = Process.Start(new ProcessStartInfo(App.InstallPath + "ObbeZa.exe", strbypassproxy)).Id;
									ini.Write("FtPid", ftPid.ToString(), selectedGroupListItem.MachineID);
									try {
										// Signals the named global close event for this machine.
										// If the event is null or signalling throws,
										// KillShortcutModule runs instead.
										EventWaitHandle CloseEvent = Common.GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CloseShortut" + oldHeldItem.MachineID);
										if (CloseEvent != null) {
											CloseEvent.Set();
										} else {
											RPCSuiteLog.WriteLogFile("CloseEvent is null,so closing stm - ClassicFTLaunch [" + oldHeldItem.MachineID + "]");
											KillShortcutModule(oldHeldItem.MachineID);
										}
									} catch (Exception ex) {
										RPCSuiteLog.WriteLogFile("E @ ClassicFTLaunch - Set close event [" + ex.ToString());
										KillShortcutModule(oldHeldItem.MachineID);
									}
									try {
										UnattendedCommand_ = selectedGroupListItem.MachineName;
										// Resets the row to its collapsed online look. The key
										// button stays visible only when a key change is allowed,
										// and any error in these setters is ignored.
										selectedGroupListItem.ConnectionStatus = "";
										selectedGroupListItem.ShowAnimation = Visibility.Collapsed;
										selectedGroupListItem.GridBgColour = "#FFFFFF";
										selectedGroupListItem.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
										selectedGroupListItem.ShowArrowIcon = Visibility.Collapsed;
										selectedGroupListItem.GridHeight = 36;
										selectedGroupListItem.ErrorHostKey = string.Empty;
										selectedGroupListItem.ConnectMachineNameMargiin = new Thickness(-10, -2, 0, 7);
										selectedGroupListItem.ShowConnectionStatus = Visibility.Collapsed;
										selectedGroupListItem.ShowTextBox = Visibility.Collapsed;
										if (selectedGroupListItem.AllowPasswordChange != "1") {
											selectedGroupListItem.ShowKeyButton = Visibility.Collapsed;
										}
										selectedGroupListItem.StateColour = "#35ac19";
										selectedGroupListItem.DisplayState = Properties.strings.String_Online;
									} catch (Exception) {
									}
								}




								// After a launch attempt, the in-memory key is kept only when
								// RememberKey is "1". The OS credentials are kept only when
								// SaveWinCred is "1".
								if (ini.Read("RememberKey", "Advanced Settings") != "1") {
									oldHeldItem.HostKey = "";
								}
								if (ini.Read("SaveWinCred", "Advanced Settings") != "1") {
									oldHeldItem.HostOSUser = "";
									oldHeldItem.HostOSPass = "";
								}
							} else {
								oldHeldItem.ShowErrorHostKey = Visibility.Visible;
								oldHeldItem.ErrorHostKey = Properties.strings.String_YourAccountHasBeenSuspendedMessage;
							}
						} else {
							this.Cursor = Cursors.Arrow;
							//Free Trail pop up
							if (!bPopupOpned) {
								UpgradeBox upgradeBoxObject = new UpgradeBox(this);
								upgradeBoxObject.Owner = this;
								upgradeBoxObject.WindowStartupLocation = WindowStartupLocation.CenterOwner;
								this.Opacity = 0.3;
								upgradeBoxObject.ShowDialog();
								this.Opacity = 1;
							}
						}
					} else {
						this.Cursor = Cursors.Arrow;
						//Free Trail pop up
						if (!bPopupOpned) {
							UpgradeBox upgradeBoxObject = new UpgradeBox(this);
							upgradeBoxObject.Owner = this;
							upgradeBoxObject.WindowStartupLocation = WindowStartupLocation.CenterOwner;
							this.Opacity = 0.3;
							upgradeBoxObject.ShowDialog();
							upgradeBoxObject.Opacity = 1;
							this.Opacity = 1;
						}
					}
				} else {
					this.Cursor = Cursors.Arrow;
					//Free Trail pop up
					if (!bPopupOpned) {
						UpgradeBox upgradeBoxObject = new UpgradeBox(this);
						upgradeBoxObject.Owner = this;
						upgradeBoxObject.WindowStartupLocation = WindowStartupLocation.CenterOwner;
						this.Opacity = 0.3;
						upgradeBoxObject.ShowDialog();
						upgradeBoxObject.Opacity = 1;
						this.Opacity = 1;
					}
				}
				// This is reached after a launch, after the suspended message, or after the
				// upgrade box. The launch stamp is written and the close event signalled in each
				// of these cases.
				this.Cursor = Cursors.Arrow;
				RPCSuiteLog.WriteLogFile("Classic FT Launch end");
				string Template1 = DateTime.Now.Year.ToString()
				+ DateTime.Now.Month.ToString()
						+ DateTime.Now.Day.ToString()
						+ DateTime.Now.Hour.ToString()
						+ DateTime.Now.Minute.ToString()
						+ DateTime.Now.Second.ToString();
				ini.Write("UnattendedFTLaunch", Template1, Utilities.ConvertToBase64(UnattendedCommand_, ref bResult));

				try {
					EventWaitHandle CloseEvent = Common.GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CloseShortut" + oldHeldItem.MachineID);
					if (CloseEvent != null) {
						CloseEvent.Set();
					} else {
						RPCSuiteLog.WriteLogFile("CloseEvent is null (CFTL),so closing stm");
						KillShortcutModule(oldHeldItem.MachineID);
					}
				} catch (Exception ex) {
					RPCSuiteLog.WriteLogFile("E @ ClassicFTLaunch - Set close event [" + ex.ToString());
					KillShortcutModule(oldHeldItem.MachineID);
				}
			} catch (Exception ex) {
				// Any exception, including one thrown by ShowFTIsClassicIsRunning, ends the launch
				// with the cursor reset and a log entry. Nothing is rethrown.
				this.Cursor = Cursors.Arrow;
				RPCSuiteLog.WriteLogFile("Exception @ UnAttendedFT_Click [" + ex.ToString() + "]");
			}

		}

		/// <summary>
		/// This returns true only if the saved PID still belongs to a process named ObbeZa, so
		/// a PID reused by another program is ignored. A minimised window is restored before it is
		/// focused.
		/// </summary>
		bool ShowFTIsClassicIsRunning(string HostMACId) {
			bool result = false;
			string PidStr = ini.Read("FtPid", HostMACId);
			int pid = 0;
			const int SW_SHOWNORMAL = 9;
			if (!string.IsNullOrEmpty(PidStr)) {
				// A non-numeric saved PID makes int.Parse throw here, outside the local try
				// blocks, so the exception reaches the caller.
				pid = int.Parse(PidStr);
				Process ClassicProcess = null;
				try {
					// GetProcessById throws when no process has that ID. The exception is ignored
					// and the null process makes the method return false.
					ClassicProcess = Process.GetProcessById(pid);
				} catch (Exception) {

				}
				try {
					if (ClassicProcess != null && ClassicProcess.ProcessName == "ObbeZa") {
						IntPtr HWND = ClassicProcess.MainWindowHandle;
						if (IsIconic(HWND)) {
							ShowWindowAsync(HWND, SW_SHOWNORMAL);
						}
						SetForegroundWindow(HWND);//Show Window
						result = true;
					}
				} catch (Exception) {

				}
			}
			return result;

		}


		private void UnAttendedFT_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			try {
				GroupListDataModel selectedGroupListItem = null;
				// Marks the double-clicked row as clicked for file transfer. The as-cast yields
				// null when the DataContext is not a GroupListDataModel. A source that is not a
				// FrameworkElement throws a null reference, which is caught and logged.
				selectedGroupListItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
				if (selectedGroupListItem != null) {
					selectedGroupListItem.ClickedOnFT = true;
				}
			} catch (Exception ex) {
				RPCSuiteLog.WriteLogFile("Exception @ UnAttendedFT_MouseDoubleClick [" + ex.ToString() + "]");
			}

		}

		/// <summary>
		/// Check Whether ft Host ip in lan ip
		/// </summary>
		/// <param name="HostPublicIP"></param>
		/// <returns></returns>
		bool IsFTConnectionTypeLAN(string HostPublicIP, string HostLocalIP, int MachineOS) {
			// resultFlag is never set, so true comes only from the early return below. Every
			// failed check and every exception returns false.
			bool resultFlag = false;
			try {
				// Reads RPCSettings.ini through a local IniFile that hides the ini field of the
				// class for the rest of this method.
				IniFile ini = new IniFile("RPCSettings.ini");
				string disableFTlanStr = ini.Read("disable_ftlan", "General Settings");
				// LAN is considered only for MachineOS 1 or 2, and only when disable_ftlan is not
				// "1".
				if (MachineOS == 1 || MachineOS == 2) {
					if (disableFTlanStr != "1") {
						RPCSuiteLog.WriteLogFile("HostPublicIP : " + HostPublicIP + ", HostLocalIP : " + HostLocalIP);
						if (!string.IsNullOrEmpty(HostPublicIP)) {
							string strViewerPublicIP = string.Empty;
							string strHostPublicIP = string.Empty;
							strViewerPublicIP = ini.Read("IP", "General Settings");
							RPCSuiteLog.WriteLogFile("ViewerPublic : " + strViewerPublicIP);
							if (HostPublicIP.Contains(":")) {
								// A port suffix is dropped by keeping the text before the first
								// ':'.
								strHostPublicIP = HostPublicIP.Substring(0, HostPublicIP.IndexOf(':'));
							} else {
								strHostPublicIP = HostPublicIP;
							}
							RPCSuiteLog.WriteLogFile("HostPublicIP after trim : " + strHostPublicIP);

							if (!string.IsNullOrEmpty(strViewerPublicIP) && !string.IsNullOrEmpty(strHostPublicIP)) {
								// Equal public addresses (after trimming) show that viewer and
								// host share a network. The host's local IP must also be non-empty
								// and answer a ping before LAN is chosen.
								if ((strViewerPublicIP.Trim() == strHostPublicIP.Trim())
										&& !string.IsNullOrEmpty(HostLocalIP)
										&& PingFTHostLanIP(HostLocalIP)) {
									RPCSuiteLog.WriteLogFile("Launch FT Lan Connection");
									return true;
								}
							} else {
								RPCSuiteLog.WriteLogFile("IsFTConnectionTypeLAN : Public IP of Viewer is Empty");
							}
						} else {
							RPCSuiteLog.WriteLogFile("IsFTConnectionTypeLAN : Public IP of Host is Empty");
						}
					}
				}
			} catch (Exception ex) {
				RPCSuiteLog.WriteLogFile("E @ IsFTConnectionTypeLAN : " + ex.ToString());
			}
			return resultFlag;
		}
		public bool PingFTHostLanIP(string nameOrAddress) {
			try {
				using (System.Net.NetworkInformation.Ping pinger = new System.Net.NetworkInformation.Ping()) {
					// The ping waits at most 50 milliseconds. A slower reply, a failed status or
					// an exception all count as not reachable.
					var pingtt = pinger.Send(nameOrAddress, 50);
					if (pingtt.Status == System.Net.NetworkInformation.IPStatus.Success) {
						return true;
					}
				}
			} catch (Exception ex) {
				RPCSuiteLog.WriteLogFile("E @ PingHostLanIP : " + ex.ToString());
			}
			return false;
		}

		private void Share_Click(object sender, RoutedEventArgs e) {
			try {
				// Nothing happens when IsNetWorkAvailable reports no network.
				if (!IsNetWorkAvailable()) {
					return;
				}
				//Free Trail
				string AccountStatus = string.Empty;
				AccountStatus = ini.Read("AccountStatus", "General Settings");
				string FreeTrailDays = string.Empty;
				FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
				// Same account and trial gate as ClassicFTLaunch. An account status of "S" or a
				// trial-day value of "0" opens the upgrade box instead of the share dialog.
				if ((AccountStatus != "S") || (string.IsNullOrEmpty(AccountStatus))) {
					if (FreeTrailDays != "0") {
						GroupListDataModel selectedGroupListItem = null;
						try {
							selectedGroupListItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
						} catch (Exception ex) {
							RPCSuiteLog.WriteLogFile("Exception @ Share_Click 1 [" + ex.ToString() + "]");
						}
						if (selectedGroupListItem != null) {
							// The main window is dimmed to half opacity while the modal
							// ShareComputer dialog is open, and restored when it closes.
							this.Opacity = 0.5;
							ShareComputer popUp = new ShareComputer(this, selectedGroupListItem);
							popUp.ShowDialog();
							this.Opacity = 1;
						}
					} else {
						//Free Trail pop up
						if (!bPopupOpned) {
							UpgradeBox upgradeBoxObject = new UpgradeBox(this);
							upgradeBoxObject.Owner = this;
							upgradeBoxObject.WindowStartupLocation = WindowStartupLocation.CenterOwner;
							this.Opacity = 0.3;
							upgradeBoxObject.ShowDialog();
							upgradeBoxObject.Opacity = 1;
							this.Opacity = 1;
						}
					}
				} else {
					//Free Trail pop up
					if (!bPopupOpned) {
						UpgradeBox upgradeBoxObject = new UpgradeBox(this);
						upgradeBoxObject.Owner = this;
						upgradeBoxObject.WindowStartupLocation = WindowStartupLocation.CenterOwner;
						this.Opacity = 0.3;
						upgradeBoxObject.ShowDialog();
						upgradeBoxObject.Opacity = 1;
						this.Opacity = 1;
					}
				}
			} catch (Exception ex) {
				RPCSuiteLog.WriteLogFile("Exception @ Share_Click [" + ex.ToString() + "]");
			}
		}

		private void ManageShare_Click(object sender, RoutedEventArgs e) {
			try {
				if (!IsNetWorkAvailable()) {
					return;
				}
				//Free Trail
				string AccountStatus = string.Empty;
				AccountStatus = ini.Read("AccountStatus", "General Settings");
				string FreeTrailDays = string.Empty;
				FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
				// Same gate as Share_Click. Here the ManageComputer dialog opens for the row that
				// raised the click.
				if ((AccountStatus != "S") || (string.IsNullOrEmpty(AccountStatus))) {
					if (FreeTrailDays != "0") {
						GroupListDataModel selecteditem = null;
						try {
							selecteditem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
						} catch (Exception ex) {

							RPCSuiteLog.WriteLogFile("Exception @ ManageShare_Click 1 [" + ex.ToString() + "]");
						}
						// A click whose source has no GroupListDataModel DataContext opens no
						// dialog.
						if (selecteditem != null) {
							this.Opacity = 0.5;
							ManageComputer popUp = new ManageComputer(this, selecteditem);
							popUp.ShowDialog();
							this.Opacity = 1;
						}
					} else {
						//Free Trail pop up
						if (!bPopupOpned) {
							UpgradeBox upgradeBoxObject = new UpgradeBox(this);
							upgradeBoxObject.Owner = this;
							upgradeBoxObject.WindowStartupLocation = WindowStartupLocation.CenterOwner;
							this.Opacity = 0.3;
							upgradeBoxObject.ShowDialog();
							upgradeBoxObject.Opacity = 1;
							this.Opacity = 1;
						}
					}
				} else {
					//Free Trail pop up
					if (!bPopupOpned) {
						UpgradeBox upgradeBoxObject = new UpgradeBox(this);
						upgradeBoxObject.Owner = this;
						upgradeBoxObject.WindowStartupLocation = WindowStartupLocation.CenterOwner;
						this.Opacity = 0.3;
						upgradeBoxObject.ShowDialog();
						upgradeBoxObject.Opacity = 1;
						this.Opacity = 1;
					}
				}
			} catch (Exception ex) {
				RPCSuiteLog.WriteLogFile("Exception @ ManageShare_Click [" + ex.ToString() + "]");
			}
		}
	}
}
