/*
 * Keeps this window's host list in step with per-user files under App.dataPath. Three worker loops
 * each block on a global named event, read a .rpc or .rpc_inc file under a shared lock and push
 * its text into the CQJson queue. DequeueJsonThread drains that queue and tells full lists,
 * incremental lists and the "cancelled user" and "removed host" messages apart by substring,
 * passing lists on to ExecuteAutoRefresh or ExecuteIncRefresh. App.LastReadHostList is the shared
 * record of the last list applied, and several steps compare against it to skip unchanged text.
 * Alongside this, the file fetches the public IP, checks for a newer version, applies the
 * free-plan host limit and stores the AWL setting.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo;
using ObriTo.Common;
using ObriTo.Properties;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using WebSocketClient;
using System.IO.Compression;
using System.Text;
using System.Web;
using System.Runtime.Remoting.Messaging;

namespace ObriTo
{
	public partial class RemotePCSuit : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Asks the server for the caller's public address and returns the "remoteIp" value of the
		/// JSON reply as text, so {"remoteIp":"x"} gives "x". It returns an empty string when the
		/// request fails, the key is missing or null, or any step throws. A reply that is not a
		/// JSON object makes the "as" cast yield null, so the lookup throws and the catch returns
		/// "".
		/// </summary>
		public string GetPublicIP()
		{
			string publicIP = string.Empty;
			try
			{
				string szResult = string.Empty;
				if (ExecuteGetURL("https://ip.vendor.example/rpcnew/getRemoteIP", ref szResult))
				{
					RPCSuiteLog.WriteLogFile("Success: getRemoteIP returned with result - " + szResult);

					var js = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
					var dict = js.DeserializeObject(szResult) as global::System.Collections.Generic.Dictionary<string, object>;
					var headerIsInDict = new object();
					if (dict.TryGetValue("remoteIp", out headerIsInDict))
					{
						if (headerIsInDict != null)
						{
							publicIP = headerIsInDict.ToString();
						}
					}
				}
				else
				{
					RPCSuiteLog.WriteLogFile("Error: getRemoteIP failed with result - " + szResult);
				}
			}
			catch (Exception ex)
			{
				publicIP = "";
				RPCSuiteLog.WriteLogFile("Exception getting public IP: " + ex.Message);
			}
			return publicIP;
		}

		/// <summary>
		/// Asks the server whether this account has reached its host limit, passing the viewer
		/// token, username and host description read from the ini file. Only a return of 1 acts,
		/// and any exception is only logged. Because BeginInvoke only queues the UI work, an
		/// exception thrown inside that delegate is not caught by this method's try block.
		/// </summary>
		private void AutoLoginEnableAuthentication()
		{
			try
			{
				RPCSuiteLog.WriteLogFile("AutoLogin Enable Authentication");
				ServerCommunicator serverCommunicator = new ServerCommunicator(this);
				string username = ini.Read("Username", "DesktopIconClick");
				string message = string.Empty;
				string szDiscription = ini.Read("Host Description", "RegSettings");
				string szViewerAccessToken = ini.Read("ViewerAT", "AT");
				if (serverCommunicator.HasMaxHostReached(szViewerAccessToken, username, szDiscription, ref message) == 1)
				{
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
					{
						this.DisableUnAttendedAccess(true, true);
						// If the upgrade prompt throws when this window is passed to it, it is
						// opened again with null in place of the window, and the cursor is reset
						// afterwards in either case.
						try
						{
							ObriTo.Common.CommonUtilityFunctions.UpgradeForMaxHostReached(this);
						}
						catch (Exception)
						{
							ObriTo.Common.CommonUtilityFunctions.UpgradeForMaxHostReached(null);
						}
						System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
					});
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception at AutoLoginEnableAuthentication: " + ex.Message);
			}
		}

		/// <summary>
		/// Returns true only for a "Free User" plan whose account type reads "1", that has at least
		/// one configured host, and that has one or more hosts online or in session. For example, 3
		/// configured hosts with 0 online and 0 in session gives false. Every other account is
		/// logged as paid and gets false.
		/// </summary>
		public bool HasMaxHostCountReached()
		{
			bool result = false;
			if (ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
			{
				if (CompleteHostList.Count > 0 && (OnlineList.Count + InsessionList.Count) >= 1)
				{
					result = true;
					RPCSuiteLog.WriteLogFile("Loggedin user type is Free!! and Configured host count crossed his limit");
				}
			}
			else
			{
				RPCSuiteLog.WriteLogFile("Loggedin user type is Paid,Ignore Configured count");
			}
			return result;
		}

		/// <summary>
		/// Compares the server's latest version with the installed one part by part, each dotted
		/// part as an integer. For example, "2.1.15" is older than "2.2.0".
		/// </summary>
		private void CheckForUpdateVersion()
		{
			try
			{
				// currentInstalledSetupVersion is never changed from 0, so the update path below
				// runs exactly when the comparison result is positive. A missing version, a failed
				// comparison or an older server version all leave 0 and skip it.
				int currentInstalledVer = 0;
				int currentInstalledSetupVersion = 0;
				// An empty result is retried once with the same request. If it is still empty, the
				// comparison is skipped and no update is offered.
				string versionString = ObriTo.Common.CommonUtilityFunctions.GetRPCVersion("https://web1.vendor.example/rpcnew/getOSVersion?os=win-new");
				if (string.IsNullOrEmpty(versionString))
				{
					versionString = ObriTo.Common.CommonUtilityFunctions.GetRPCVersion("https://web1.vendor.example/rpcnew/getOSVersion?os=win-new");
				}

				App.CurrentInstalledSetupVersion = ini.Read("ProductVersion", "General Settings");
				if (!string.IsNullOrEmpty(App.CurrentInstalledSetupVersion) && !string.IsNullOrEmpty(versionString))
				{
					// Reading the install version and write by converting to int
					int numberIndex = App.CurrentInstalledSetupVersion.IndexOf(' ');
					// The version is taken as the text after the first space, so "Setup 2.1.15"
					// gives "2.1.15". With no space, IndexOf returns -1 and Substring(0) keeps the
					// whole string.
					string versionStringQuickAccessInstalled = App.CurrentInstalledSetupVersion.Substring(numberIndex + 1);
					try
					{
						// CompareVersionStrings gives 1 only when the server's version is newer; a
						// non-numeric part gives -1, and no update is offered.
						currentInstalledVer = CompareVersionStrings(versionString, versionStringQuickAccessInstalled);
					}
					catch (Exception)
					{
					}
				}
				if (currentInstalledVer > currentInstalledSetupVersion)
				{
					// The dialog is built and shown through Dispatcher.Invoke, which blocks this
					// worker until the UI thread is done, so App.VU is set before Show uses it. It
					// is shown when ReadDateFromIni returns true, or when it returns false with no
					// stored remind time. A false return with a stored time skips it.
					if (App.VU == null)
					{
						this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
						{
							App.VU = new VersionUpdate(true);
						});
						string lastRemindtime;
						if (ObriTo.Common.CommonUtilityFunctions.ReadDateFromIni(out lastRemindtime))
						{
							this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
							{
								App.VU.Show();
							});
						}
						else if (string.IsNullOrEmpty(lastRemindtime))
						{
							this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
							{
								App.VU.Show();
							});
						}
					}
					// App.VU is cleared after every pass through this branch, so the null check
					// above lets a later check build a new dialog.
					App.VU = null;
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception at CheckForUpdateVersion: " + ex.Message);
			}
		}

		/// <summary>
		/// Worker loop for the service's full-list refresh signal. The named event is manual-reset
		/// and global, so another process can set it; it is reset as soon as it wakes, so a signal
		/// set while a pass runs wakes the next one.
		/// </summary>
		private void AutoRefresh()
		{
			try
			{
				System.Threading.EventWaitHandle AutoRefreshEvent = null;
				// The Global\ prefix makes the event visible across sessions. If an event of that
				// name already exists, this constructor opens it rather than creating a new one.
				if (AutoRefreshEvent == null) { AutoRefreshEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCRefresh"); }
				while (true)
				{
					try
					{
						AutoRefreshEvent.WaitOne();
						AutoRefreshEvent.Reset();
						RPCSuiteLog.WriteLogFile("######Recived Refresh from service######");
						string username = string.Empty;
						if (ini.Read("Login", "DesktopIconClick") == "true")
						{
							try
							{
								// For one product name, when the service type is 2 or 3 and the
								// service has started, the host-list WebSocket is closed if it is
								// connected and then dropped. Errors in this step are ignored so
								// the file read below still runs.
								if (App.ProductName == "CalvaBex")
								{
									if (ini.Read("ServiceType", "General Settings").Trim() == "2"
										|| ini.Read("ServiceType", "General Settings").Trim() == "3")
									{
										if (ini.Read("ServiceStarted", "General Settings").Trim() == "1"
											&& webSockForHostList != null)
										{
											if (webSockForHostList.isConnected)
											{
												webSockForHostList.CloseConnection();
											}
											webSockForHostList = null;
										}
									}
								}
							}
							catch (Exception)
							{
							}
							// A read that throws is retried up to six more times, 400 ms apart.
							// That is seven tries and about 2.4 s of waiting at most, after which
							// the error is logged and this signal is dropped.
							int fail_count = 0;
							while (true)
							{
								string message = string.Empty;
								try
								{
									username = ini.Read("Username", "DesktopIconClick");
									if (!string.IsNullOrEmpty(username))
									{
										// The file name is the Base64 of the UTF-8 username. For
										// example, "ab" (bytes 0x61 0x62) gives "YWI=", so the
										// file read is App.dataPath + "YWI=.rpc".
										string user = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
										string RPCFile = App.dataPath + user + ".rpc";
										if (File.Exists(RPCFile))
										{
											string RPC_Json = string.Empty;
											// The shared lock object serialises this read with
											// every other block that locks on it, including the
											// other loops in this file, so two of them never read
											// at once.
											lock (ObriTo.Common.CommonUtilityFunctions._lockObjectForRPCFileReadAndWrite)
											{
												RPC_Json = System.IO.File.ReadAllText(RPCFile);
											}
											if (!string.IsNullOrEmpty(RPC_Json))
											{
												message = RPC_Json;
												if (message.Trim() == "cancelled user" ||
													message.Trim() == "canceled user")
												{
													// The cancel handler runs on its own thread. The
													// return that follows ends this worker loop for
													// good, so later refresh signals on this event are
													// not handled.
													Thread ManageAccountCancelObj = new Thread(new ThreadStart(HandleAccountCancelMsg));
													ManageAccountCancelObj.Start();
													return;
												}
												if (message.Trim() == "removed host")
												{
													// A removed host is never queued. The service flags
													// in the ini file are set to "0" before the handler
													// thread starts.
													ini.Write("ServiceStarted", "0", "General Settings");
													ini.Write("ServiceType", "0", "General Settings");
													RPCSuiteLog.WriteLogFile("removed host 4, Service Started: 0");
													Thread ManageHostRemovedObj = new Thread(new ThreadStart(HandleHostRemovedMsg));
													ManageHostRemovedObj.Start();
												}
												else if (message.Trim() != "No Hosts") // if Hosts exists in JSON file
												{
													// Any other text, JSON or not, is queued for
													// DequeueJsonThread with 0 as the second argument.
													ObriTo.Common.CQJson.GetInstance.EnqueJson(message, 0);
												}
												else if (!string.IsNullOrEmpty(message))
												{
													// "No Hosts" is not queued. The last-read record
													// becomes an empty host_details list instead, the
													// same text ExecuteAutoRefresh stores for it.
													App.LastReadHostList = "{\"type\":\"host_details\",\"host_details\":[]}";
												}

											}
										}
										else
										{
											RPCSuiteLog.WriteLogFile("File " + RPCFile + " not found");
										}
									}
									else
									{
										RPCSuiteLog.WriteLogFile(".rpc file not found for user [" + username + "]");
									}
									break;
								}
								catch (Exception ex)
								{
									if (fail_count < 6)
									{
										fail_count++;
										Thread.Sleep(400);
										continue;
									}
									RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ex.Message);
									break;
								}
							}
						}
					}
					catch (ThreadAbortException)
					{
						return;
					}
					catch (Exception ex)
					{
						RPCSuiteLog.WriteLogFile("Error at waitone() for AutoRefreshEvent: " + ex.Message);
					}
				}
			}
			catch (Exception Ex)
			{
				RPCSuiteLog.WriteLogFile("E @ AutoRefresh() " + Ex.ToString());
			}
		}

		/// <summary>
		/// Runs the same wait-and-read loop on its own global event, reading the incremental
		/// .rpc_inc file instead. Text that equals App.LastReadHostList after trimming is skipped,
		/// and "No Hosts" is dropped. Any other text is queued with the current CompleteHostList
		/// count as the second argument.
		/// </summary>
		private void ViewerAutoRefreshForIncremental_old()
		{
			try
			{
				System.Threading.EventWaitHandle AutoRefreshEvent = null;
				if (AutoRefreshEvent == null) { AutoRefreshEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCIncRefreshSuite"); }
				while (true)
				{
					try
					{
						AutoRefreshEvent.WaitOne();
						AutoRefreshEvent.Reset();

						// The counter is reset on each signal. A read that throws is retried once
						// straight away, with no pause, and a second failure drops this signal.
						int fail_count = 0;
						if (ini.Read("Login", "DesktopIconClick") == "true")
						{
							string message = string.Empty;
							while (true)
							{
								try
								{
									string username = ini.Read("Username", "DesktopIconClick");
									string user = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
									string RPC_File_inc = App.dataPath + user + ".rpc_inc";
									if (File.Exists(RPC_File_inc))
									{
										string IncHostList = string.Empty;
										lock (ObriTo.Common.CommonUtilityFunctions._lockObjectForRPCFileReadAndWrite)
										{
											IncHostList = System.IO.File.ReadAllText(RPC_File_inc);
											RPCSuiteLog.WriteIncLogFile("latest incremental List: " + IncHostList.Trim());
										}

										if (string.IsNullOrEmpty(IncHostList))
										{
											RPCSuiteLog.WriteIncLogFile("No incremental hostlist to read from (empty file)");
										}
										else
										{
											message = IncHostList;
											if (string.Compare(message.Trim(), App.LastReadHostList.Trim()) != 0)
											{
												RPCSuiteLog.WriteIncLogFile("Auto Refresh will be executed for Incremental");
												if (message.Trim() == "cancelled user" || message.Trim() == "canceled user")
												{
													Thread ManageAccountCancelObj = new Thread(new ThreadStart(HandleAccountCancelMsg));
													ManageAccountCancelObj.Start();
													return;
												}
												else if (message.Trim() != "No Hosts") // if Hosts exists in JSON file
												{
													// If the count cannot be read, 0 is passed instead.
													int iOldCount = 0;
													try
													{
														if (CompleteHostList != null)
														{
															iOldCount = CompleteHostList.Count();
														}
													}
													catch (Exception)
													{
													}
													ObriTo.Common.CQJson.GetInstance.EnqueJson(IncHostList, iOldCount);
												}
											}
										}
									}
									else
									{
										RPCSuiteLog.WriteLogFile("File " + RPC_File_inc + " not found");
									}
									break;
								}
								catch (Exception ex)
								{
									RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ex.Message);
									fail_count++;
									if (fail_count < 2)
									{
										continue;
									}
									fail_count = 0;
									break;
								}
							}
						}
					}
					catch (ThreadAbortException)
					{
						return;
					}
					catch (Exception ex)
					{
						RPCSuiteLog.WriteLogFile("Error at waitone() for AutoRefreshEvent for incremental: " + ex.Message);
					}
				}
			}
			catch (Exception Ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ ViewerAutoRefreshForIncremental_old: [" + Ex.ToString() + "]");
			}
		}

		/// <summary>
		/// Runs the full-list loop on a third global event. Unlike AutoRefresh, it makes one
		/// attempt per signal and handles only the cancel message itself. It queues the file text
		/// only when that text differs from App.LastReadHostList after trimming, so an unchanged
		/// list is not rebuilt.
		/// </summary>
		private void ViewerAutoRefresh()
		{
			try
			{
				System.Threading.EventWaitHandle AutoRefreshEvent = null;
				if (AutoRefreshEvent == null) { AutoRefreshEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCRefreshSuite"); }
				while (true)
				{
					try
					{
						AutoRefreshEvent.WaitOne();
						AutoRefreshEvent.Reset();
						string username = string.Empty;
						if (ini.Read("Login", "DesktopIconClick") == "true")
						{
							// message stays empty when the username or the file is missing, or the
							// file is empty. That empty text still reaches the comparison below
							// and is queued whenever the last-read record is not empty.
							// DequeueJsonThread then only logs it.
							string message = string.Empty;
							try
							{
								username = ini.Read("Username", "DesktopIconClick");
								if (!string.IsNullOrEmpty(username))
								{
									string user = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
									string RPCFile = App.dataPath + user + ".rpc";
									if (File.Exists(RPCFile))
									{
										string RPC_Json = string.Empty;
										lock (ObriTo.Common.CommonUtilityFunctions._lockObjectForRPCFileReadAndWrite)
										{
											RPC_Json = File.ReadAllText(RPCFile);
										}
										if (!string.IsNullOrEmpty(RPC_Json))
										{
											message = RPC_Json;
										}
									}
									else
									{
										RPCSuiteLog.WriteLogFile("File " + RPCFile + " not found");
									}
								}
								else
								{
									RPCSuiteLog.WriteLogFile(".rpc file not found for [" + username + "]");
								}
								if (message.Trim() == "cancelled user" || message.Trim() == "canceled user")
								{
									Thread ManageAccountCancelObj = new Thread(new ThreadStart(HandleAccountCancelMsg));
									ManageAccountCancelObj.Start();
									return;
								}
							}
							catch (Exception ex)
							{
								RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ex.Message);
							}
							if (string.Compare(message.Trim(), App.LastReadHostList.Trim()) != 0)
							{
								ObriTo.Common.CQJson.GetInstance.EnqueJson(message, 0);
							}
						}
					}
					catch (ThreadAbortException)
					{
						return;
					}
					catch (Exception ex)
					{
						RPCSuiteLog.WriteLogFile("Error at waitone() for AutoRefreshEvent: " + ex.Message);
					}
				}
			}
			catch (Exception Ex)
			{
				RPCSuiteLog.WriteLogFile(" V @ AutoRefreshEvent: " + Ex.ToString());
			}
		}

		/// <summary>
		/// Drains the CQJson queue in an endless loop, waiting on App.semaphore before each
		/// dequeue. Text holding the "type":"host_details" marker or "No Hosts" goes to
		/// ExecuteAutoRefresh. Text with the incremental marker goes to ExecuteIncRefresh. Anything
		/// else is checked only for the cancel and removed-host messages. A cancel message starts
		/// its handler thread and ends this loop.
		/// </summary>
		public void DequeueJsonThread()
		{
			try
			{
				RPCSuiteLog.WriteLogFile("Start DJT");
				while (true)
				{
					string outStr = string.Empty;
					try
					{
						try
						{
							App.semaphore.WaitOne();
						}
						catch (Exception Ex)
						{
							// If the wait throws, the pass pauses 1.5 s and still dequeues, so an
							// empty result is possible. That case is only logged.
							RPCSuiteLog.WriteLogFile("E @ waitone [" + Ex.ToString() + "]");
							Thread.Sleep(1500);
						}
						outStr = ObriTo.Common.CQJson.GetInstance.DequeJson();

						if (!string.IsNullOrEmpty(outStr))
						{
							// The full-list marker does not occur inside the incremental marker,
							// because "incremental_" follows the quote after type. A string
							// holding only the incremental marker therefore falls through to the
							// second branch.
							string hostListDetails = "\"type\":\"host_details\"";
							string incrementalHostListDetails = "\"type\":\"incremental_host_details\"";

							if (outStr.Contains(hostListDetails) || outStr.Contains("No Hosts"))
							{
								if (outStr.Trim() == "cancelled user" || outStr.Trim() == "canceled user")
								{
									RPCSuiteLog.WriteLogFile("Cancelled user ");
									Thread ManageAccountCancelObj = new Thread(new ThreadStart(HandleAccountCancelMsg));
									ManageAccountCancelObj.Start();
									return;
								}
								else if (outStr.Trim() == "removed host")
								{
									ini.Write("ServiceStarted", "0", "General Settings");
									ini.Write("ServiceType", "0", "General Settings");
									RPCSuiteLog.WriteLogFile("removed host 1, Service Started: 0");
									Thread ManageHostRemovedObj = new Thread(new ThreadStart(HandleHostRemovedMsg));
									ManageHostRemovedObj.Start();
								}
								ExecuteAutoRefresh(outStr);
							}
							else if (outStr.Contains(incrementalHostListDetails))
							{
								RPCSuiteLog.WriteIncLogFile("Incremental Refresh - DUP  : [" + outStr + "]");
								if (string.Compare(outStr.Trim(), App.LastReadHostList.Trim()) != 0)
								{
									if (outStr.Trim() == "cancelled user" || outStr.Trim() == "canceled user")
									{
										RPCSuiteLog.WriteLogFile("Cancelled user ");
										Thread ManageAccountCancelObj = new Thread(new ThreadStart(HandleAccountCancelMsg));
										ManageAccountCancelObj.Start();
										return;
									}
								}
								if (outStr.Trim() == "removed host")
								{
									ini.Write("ServiceStarted", "0", "General Settings");
									ini.Write("ServiceType", "0", "General Settings");
									RPCSuiteLog.WriteLogFile("removed host 2, Service Started: 0");
									Thread ManageHostRemovedObj = new Thread(new ThreadStart(HandleHostRemovedMsg));
									ManageHostRemovedObj.Start();
								}
								if (!string.IsNullOrEmpty(outStr))
								{
									ExecuteIncRefresh(outStr);
								}
								else
								{
									RPCSuiteLog.WriteIncLogFile("Empty incremental refresh ");
								}
								if (outStr.Trim() != "No Hosts")
								{
									// The incremental text becomes the last-read record, so the
									// same file text read again by the incremental loop is
									// skipped.
									App.LastReadHostList = outStr.Trim();
								}
							}
							else
							{
								RPCSuiteLog.WriteLogFile("OutString : [" + outStr + "]");
								if (outStr.Trim() == "cancelled user" || outStr.Trim() == "canceled user")
								{
									RPCSuiteLog.WriteLogFile("Cancelled user ");
									Thread ManageAccountCancelObj = new Thread(new ThreadStart(HandleAccountCancelMsg));
									ManageAccountCancelObj.Start();
									return;
								}
								else if (outStr.Trim() == "removed host")
								{
									RPCSuiteLog.WriteLogFile("Host got removed / Inavlid token crash");
									ini.Write("ServiceStarted", "0", "General Settings");
									ini.Write("ServiceType", "0", "General Settings");
									RPCSuiteLog.WriteLogFile("removed host 3, Service Started: 0");
									Thread ManageHostRemovedObj = new Thread(new ThreadStart(HandleHostRemovedMsg));
									ManageHostRemovedObj.Start();
								}
							}
						}
						else
						{
							RPCSuiteLog.WriteLogFile("OutString is null/empty");
						}
					}
					catch (ThreadAbortException Ex)
					{
						RPCSuiteLog.WriteLogFile("E @ DT Abort [" + Ex.ToString() + "]");
						return;
					}
					catch (Exception Ex)
					{
						RPCSuiteLog.WriteLogFile("E @ DT [" + Ex.ToString() + "]");
						// Other errors pause 100 ms and the loop continues. An error whose text
						// reports a thread abort ends the loop instead.
						if (!Ex.ToString().Contains("Thread was being aborted"))
						{
							Thread.Sleep(100);
							continue;
						}
						else
						{
							return;
						}
					}
				}
			}
			catch (Exception Ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ DequeueJsonThread() [" + Ex.ToString() + "]");
			}
		}

		// This function does the Full list display
		public void ExecuteAutoRefresh(string json)
		{
			try
			{
				// Setting the wait cursor is queued on the UI thread without waiting for it.
				// DoFullRefresh then runs synchronously on the calling thread.
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate
				{
					this.Cursor = System.Windows.Input.Cursors.Wait;
				});

				RPCSuiteLog.WriteLogFile("Start DoFullRefresh");
				DoFullRefresh(json);
				RPCSuiteLog.WriteLogFile("End DoFullRefresh");

				// "No Hosts" is stored as an empty host_details JSON, so that later equal-text
				// checks compare against a list rather than the bare message.
				if (json.Trim() != "No Hosts")
				{
					App.LastReadHostList = json.Trim();
				}
				else
				{
					App.LastReadHostList = "{\"type\":\"host_details\",\"host_details\":[]}";
				}
				
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate
				{
					this.ConnectingStackpanel.Visibility = System.Windows.Visibility.Collapsed;
					this.ConfigurePromptStackpanel.Visibility = System.Windows.Visibility.Visible;
					if (this.ConfigurePromptGrid.Visibility == System.Windows.Visibility.Visible)
					{
						this.ConfigurePromptGrid.Margin = new System.Windows.Thickness(0, -40, 0, 0);
					}
					this.Cursor = System.Windows.Input.Cursors.Arrow;
				});

				if (ini.Read("Login", "DesktopIconClick") == "true")
				{
					UpdateComputerLoadingVisibility(false);
					// The logged-in grid is shown only after a refresh click or the first login,
					// and only when every listed panel is collapsed, so a refresh does not hide a
					// panel that is open. Dispatcher.Invoke blocks until this runs, and the
					// refresh flag is cleared in both cases.
					if (bRefreshButtonClick || FirstTimeLogin)
					{
						FirstTimeLogin = false;
						System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
						{
							this.ComputersLoadGrid.Visibility = System.Windows.Visibility.Collapsed;
							if (this.EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && this.FeedbackGrid.Visibility == Visibility.Collapsed && this.ConfigureRemoteAccess.Visibility == Visibility.Collapsed && this.PreferenceGrid.Visibility == Visibility.Collapsed && this.AccessRemoteComputerGrid.Visibility == Visibility.Collapsed && this.ProvideInstantAccessGrid.Visibility == Visibility.Collapsed && this.ConfigurePromptGrid.Visibility == Visibility.Collapsed)
							{ 
								this.LoggedInGrid.Visibility = System.Windows.Visibility.Visible;
								if (Ent_ObsColGrpHostListData.Count > 0)
								{
									GroupHostListView.Items.Refresh();
								}
							}
							bRefreshButtonClick = false;
						});
					}
					// With no hosts, the grouped collection is cleared and the empty-list view is
					// shown. Its text depends on whether the "List" setting is "0".
					if (json.Trim() == "No Hosts")
					{
						System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
						{
							Ent_ObsColGrpHostListData.Clear(); //Clear the existing items and add a created Host list.
							EmptyList.Visibility = System.Windows.Visibility.Visible;
							GroupHostListView.Visibility = System.Windows.Visibility.Collapsed;
							ListGrid.Visibility = System.Windows.Visibility.Visible;
							GroupGrid.Visibility = System.Windows.Visibility.Collapsed;
							if (ini.Read("List", "General Settings") == "0")
							{
								NoListContent = ObriTo.Properties.strings.NO_COMPUTERS_ADDED_YET;
							}
							else
							{
								NoListContent = ObriTo.Properties.strings.NO_COMPUTERS;
							}
						});
					}
				}
				else
				{
					RPCSuiteLog.WriteLogFile("Application loggedout, so showing login screen");
					// When logged out, the host list is left alone and the login grid replaces the
					// logged-in grid.
					System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
					{
						this.LoggedInGrid.Visibility = System.Windows.Visibility.Collapsed;
						this.LoginGrid.Visibility = System.Windows.Visibility.Visible;
					});
				}
				return;
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ ExecuteAutoRefresh() [" + ex.ToString() + "]");
			}
			finally
			{
				// The finally block runs after the return above as well as after an exception, so
				// a full garbage collection is requested after every call.
				GC.SuppressFinalize(this);
				GC.Collect();
			}
		}

		/// <summary>
		/// Stores the AWL flag per user under the "AWL" section. Windows authentication in the
		/// codec settings is enabled only for the CalvaBex product but is disabled for every
		/// product.
		/// </summary>
		private void UpdateAWLInCodec(String AWL)
		{
			// The flag is written under the current username as key inside the "AWL" section. Any
			// value other than "1", null included, is treated as off.
			if (AWL == "1")
            {
				string user = ini.Read("Username", "DesktopIconClick");
				ini.Write(user, "1", "AWL");
				if (App.ProductName == "CalvaBex")
				{
					CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
				}
			}
            else
            {
				string user = ini.Read("Username", "DesktopIconClick");
				ini.Write(user, "0", "AWL");
				// The off path writes false to the codec settings for every product and logs it.
				// The on path changes the codec settings only for one product name.
				CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
				RPCSuiteLog.WriteLogFile("UpdateJsonSettingEnableWindowsAuthentication case 15: false");
			}
		}

	}
}
