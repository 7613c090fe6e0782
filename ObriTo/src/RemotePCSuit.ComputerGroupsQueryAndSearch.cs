/*
 * Builds and filters the remote-computer group tree and drives several related panels in this
 * window. RunSearchInThread refreshes the search icons and clears the current selection. It then
 * calls QueryGroupsAndMachinces, which works on deep copies of ClonedObsColGrpHostListData and
 * filters them by group name, machine name and the machine status chosen in the INI "List"
 * setting. It hands the result to UpdateUIView. The Expand* helpers re-open groups in
 * Ent_ObsColGrpHostListData from saved name lists. Other helpers read the user's plan from
 * RPCSettings.ini, reset connection status rows, choose the configure or trial grids, and check
 * the session ID typed by the user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ObriTo
{
	public partial class RemotePCSuit : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Expands every group row in Ent_ObsColGrpHostListData whose group_name appears in
		/// AllComputerExpandGroupList. A saved name with no matching IsGroup row is skipped. Both
		/// collections are copied with ToList first, so the loop works on snapshots. Any exception
		/// is swallowed, so a failure leaves the tree partly expanded.
		/// </summary>
		private void ExpandAllComputerListGroup()
		{
			try
			{
				foreach (var AllComputerGroup in AllComputerExpandGroupList.ToList())
				{
					var GroupMatch = Ent_ObsColGrpHostListData.ToList().FirstOrDefault(x => x.group_name == AllComputerGroup && x.IsGroup);
					if (GroupMatch != null)
					{
						GroupMatch.IsExpanded = true;
					}
				}
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Same re-expansion as ExpandAllComputerListGroup, driven by InSessionExpandGroupList
		/// instead.
		/// </summary>
		private void ExpandInSessionComputerListGroup()
		{
			try
			{
				foreach (var AllComputerGroup in InSessionExpandGroupList.ToList())
				{
					var GroupMatch = Ent_ObsColGrpHostListData.ToList().FirstOrDefault(x => x.group_name == AllComputerGroup && x.IsGroup);
					if (GroupMatch != null)
					{
						GroupMatch.IsExpanded = true;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Same re-expansion, driven by OnLineExpandGroupList.
		/// </summary>
		private void ExpandOnlineComputerListGroup()
		{
			try
			{
				foreach (var AllComputerGroup in OnLineExpandGroupList.ToList())
				{
					var GroupMatch = Ent_ObsColGrpHostListData.ToList().FirstOrDefault(x => x.group_name == AllComputerGroup && x.IsGroup);
					if (GroupMatch != null)
					{
						GroupMatch.IsExpanded = true;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Same re-expansion, driven by OffLineExpandGroupList.
		/// </summary>
		private void ExpandOffLineComputerListGroup()
		{
			try
			{
				foreach (var AllComputerGroup in OffLineExpandGroupList.ToList())
				{
					var GroupMatch = Ent_ObsColGrpHostListData.ToList().FirstOrDefault(x => x.group_name == AllComputerGroup && x.IsGroup);
					if (GroupMatch != null)
					{
						GroupMatch.IsExpanded = true;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Clears AllComputerExpandGroupList and expands the groups named in NewList. It then picks
		/// one group to expand and record: the recently accessed group if it exists, otherwise the
		/// Default group if that group has children, otherwise the first group row. After a normal
		/// run the list holds at most that one name.
		/// </summary>
		private void ExpandRecentlyAccessdGroup(List<GroupListDataModel> NewList = null)
		{
			try
			{
				AllComputerExpandGroupList.Clear();
				if (NewList != null)
				{
					NewList.ForEach(x =>
					{
						// Matching here is on CurrentGroupName, not group_name, and every matching
						// entry is expanded, not only IsGroup rows.
						Ent_ObsColGrpHostListData.Where(y => y.CurrentGroupName == x.CurrentGroupName).ToList().ForEach(z =>
						{
							z.IsExpanded = true;
						});
					});
				}

				var match = Ent_ObsColGrpHostListData.FirstOrDefault(x => x.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED && x.IsGroup);
				if (match != null)
				{
					match.IsExpanded = true;
					if (!AllComputerExpandGroupList.Contains(match.group_name))
						AllComputerExpandGroupList.Add(match.group_name);
				}
				else if (match == null)
				{
					var FstDefault = Ent_ObsColGrpHostListData?.FirstOrDefault(x => x.group_name == ObriTo.Properties.strings.DEFAULT && x.IsGroup);
					// A null Children makes the ?.Count comparison false, so an empty or childless
					// Default falls through to the first group.
					if (FstDefault != null && FstDefault != null && FstDefault.Children?.Count > 0)
					{
						FstDefault.IsExpanded = true;
						if (!AllComputerExpandGroupList.Contains(FstDefault.group_name))
							AllComputerExpandGroupList.Add(FstDefault.group_name);
					}
					else
					{
						var FstGroup = Ent_ObsColGrpHostListData?.Where(x => x.IsGroup)?.FirstOrDefault();
						if (FstGroup != null)
						{
							FstGroup.IsExpanded = true;
							if (!AllComputerExpandGroupList.Contains(FstGroup.group_name))
							{
								AllComputerExpandGroupList.Add(FstGroup.group_name);
								// isExpandFirstTime is reset only on this last fallback, when the
								// name was newly added, or when an exception occurs.
								isExpandFirstTime = false;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				isExpandFirstTime = false;
			}
		}




		/// <summary>
		/// Clears the ConnectAllowTime value kept in the INI section keyed by HD, and writes only
		/// when a non-empty value is stored. For machines whose MachineOS is not
		/// Constants.WindowsOS and whose HD passes Utilities.IsSpecialCharacter, the section name
		/// is the Utilities.ConvertToBase64 form of HD. Otherwise the raw HD is the section name.
		/// </summary>
		public void CheckForCAT(string HD, int MachineOS)
		{
			string HC = String.Empty;
			bool flag = false;
			if (MachineOS != Constants.WindowsOS)
			{
				if (Utilities.IsSpecialCharacter(HD, ref flag))
				{
					if (!string.IsNullOrEmpty(ini.Read("ConnectAllowTime", Utilities.ConvertToBase64(HD, ref flag))))
					{
						this.ini.Write("ConnectAllowTime", String.Empty, Utilities.ConvertToBase64(HD, ref flag));
					}
				}
				else if (!string.IsNullOrEmpty(ini.Read("ConnectAllowTime", HD)))
				{
					ini.Write("ConnectAllowTime", String.Empty, HD);
				}
			}
			else if (!string.IsNullOrEmpty(ini.Read("ConnectAllowTime", HD)))
			{
				ini.Write("ConnectAllowTime", String.Empty, HD);
			}
		}


		/// <summary>
		/// Reads the current username from the DesktopIconClick section, then plan_desc from that
		/// user's section. While the plan is empty it retries 100 ms apart. Trace: attempts goes 0
		/// to 5 across sleeps, so the sixth empty read breaks, giving six reads and about 500 ms of
		/// blocking. Only the exact, case-sensitive "free" returns true; errors are logged and
		/// return false.
		/// </summary>
		private bool IsFreeUser()
		{

			string GroupName = String.Empty;
			bool isFree = false;
			int attempts = 0;
			try
			{
				while (true)
				{
					IniFile IniUser = new IniFile("RPCSettings.ini");
					var Username = IniUser.Read("Username", "DesktopIconClick");
					var planName = IniUser.Read("plan_desc", Username);
					if (!string.IsNullOrEmpty(planName))
					{
						if (planName == "free")
						{
							isFree = true;
						}
						break;
					}
					else if (attempts >= 5)
					{
						break;
					}
					else
					{
						Thread.Sleep(100);
						attempts++;
					}
				}

			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception while Getting User plan type [" + ex.ToString() + "]");
			}
			return isFree;
		}

		/// <summary>
		/// Returns 5 for the consumer, soho and consumer/soho plans. Every other value, including
		/// an empty plan or one whose case differs, keeps the default of 10.
		/// </summary>
		private int GetGroupDisplayCount()
		{
			int cnt = 10;
			string planName = GetUserPlanTye();
			if (!string.IsNullOrEmpty(planName))
			{
				switch (planName)
				{
					case "team":
					case "enterprise":
						cnt = 10;
						break;
					case "consumer/soho":
					case "consumer":
					case "soho":
						cnt = 5;
						break;
				}
			}
			return cnt;
		}

		/// <summary>
		/// True only when plan_desc equals "enterprise" ignoring case. There is no retry, so an
		/// empty value read too early gives false.
		/// </summary>
		private bool CanAccessGroups()
		{
			bool Flag = false;
			IniFile IniUser = new IniFile("RPCSettings.ini");
			var Username = IniUser.Read("Username", "DesktopIconClick");
			var planName = IniUser.Read("plan_desc", Username);

			if (!string.IsNullOrEmpty(planName) && planName.ToLower() == "enterprise")
			{
				Flag = true;
			}
			return Flag;
		}

		/// <summary>
		/// Sleeps 10 seconds on the calling thread, then clears the status text, tooltip text,
		/// status indicator and animation on Host. It also clears the same fields on every entry
		/// with Host's MachineID inside the recently accessed group of ClonedObsColGrpHostListData.
		/// The collections are walked on the calling thread, and only the property sets are
		/// marshalled through the dispatcher.
		/// </summary>
		private void UpdateConnectionStatusThread(GroupListDataModel Host)
		{
			Thread.Sleep(10000);
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				Host.ConnectionStatus = string.Empty;
				Host.ConnectionStatusTP = string.Empty;
				Host.ShowConnectionStatus = Visibility.Collapsed;
				Host.ShowAnimation = Visibility.Collapsed;
			}));

			ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList().ForEach(y =>
			{
				y.Children.ToList().Where(a => a.MachineID == Host.MachineID).ToList().ForEach(z =>
				{
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						z.ConnectionStatus = string.Empty;
						z.ConnectionStatusTP = string.Empty;
						z.ShowConnectionStatus = Visibility.Collapsed;
						z.ShowAnimation = Visibility.Collapsed;
					}));
				});
			});
		}

		/// <summary>
		/// Runs four synchronous dispatcher calls in order. It sets the error text, shows it,
		/// re-enables SessionIdBox and sets the cursor override to the arrow.
		/// </summary>
		private void DisplayErrorMessageThread(string v)
		{
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				ViewerUnableToConnect.Text = v;
			}));
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				ViewerUnableToConnect.Visibility = Visibility.Visible;
			}));
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				SessionIdBox.IsEnabled = true;
			}));
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}));
		}

		/// <summary>
		/// Chooses between the configure-now, free-trial and upgrade grids, and only for the
		/// RemotePC product. If ServiceType is 2 or 3 with ServiceStarted 1, the
		/// free-trial-without-configure grid replaces the configure grid. A user or super admin
		/// reaches the plan checks only when none of the six listed panels is visible. There an
		/// ecomflag other than "Y" shows the free trial, and "Y" with an AccountStatus other than
		/// "S" takes the configure path. Other roles get the free-trial-without-configure grid.
		/// </summary>
		private void ShowConfigureNowGrid()
		{
			try
			{
				if (App.ProductName == "RemotePC")
				{
					if ((ini.Read("ServiceType", "General Settings") == "2" || ini.Read("ServiceType", "General Settings") == "3") && ini.Read("ServiceStarted", "General Settings") == "1")
					{
						ConfigureNowGrid.Visibility = Visibility.Collapsed;
						ShowFreeTrialWithoutConfigureGrid();
						RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid9");
					}
					else
					{
						if (App.IsUser || App.IsSuperAdmin)
						{
							if (EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && FeedbackGrid.Visibility == Visibility.Collapsed && ConfigureRemoteAccess.Visibility == Visibility.Collapsed && PreferenceGrid.Visibility == Visibility.Collapsed && AccessRemoteComputerGrid.Visibility == Visibility.Collapsed && ProvideInstantAccessGrid.Visibility == Visibility.Collapsed)
							{
								string IsAccountStatusStatus = String.Empty;
								IsAccountStatusStatus = ini.Read("AccountStatus", "General Settings");

								string currentUser = ini.Read("Username", "DesktopIconClick");
								string planname = ini.Read("ecomflag", currentUser);
								if (planname != "Y")
								{
									ShowFreeTrialGrid();
								}
								else if ((planname == "Y") && IsAccountStatusStatus != "S")
								{
									if (ini.Read("ServiceType", "General Settings") != "2" && ini.Read("ServiceType", "General Settings") != "3")
									{
										if (App.ProductName == "RemotePC" && ConfigurePromptGrid.Visibility == Visibility.Collapsed)
										{
											if (ini.Read("Login", "DesktopIconClick") == "true")
											{
												// When logged in, a running auto-refresh thread is
												// aborted before the configure grid may be shown.
												if (this.AutoRefreshThread != null && AutoRefreshThread.IsAlive)
												{
													AutoRefreshThread.Abort();
												}

												// The grid becomes visible only when the user's
												// NotNow value is "1".
												if (ini.Read("NotNow", ini.Read("Username", "DesktopIconClick")) == "1")
												{
													ConfigureNowGrid.Visibility = Visibility.Visible;
												}
											}
											RPCSuiteLog.WriteLogFile("Showing configure grid - SCN");
										}
									}
									else
									{
										ConfigureNowGrid.Visibility = Visibility.Collapsed;
									}
									// These three grids are hidden on every pass through the
									// ecomflag "Y" branch, whatever the ServiceType outcome.
									FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
									FreeTrialGrid.Visibility = Visibility.Collapsed;
									UpgradeGrid.Visibility = Visibility.Collapsed;
									RPCSuiteLog.WriteLogFile("Showing Configure grid, since account status is not S and ecom flag Y");
								}
							}
						}
						else
						{
							ConfigureNowGrid.Visibility = Visibility.Collapsed;
							ShowFreeTrialWithoutConfigureGrid();
						}
					}
				}
				// Runs for every product: a visible configure prompt always hides the
				// configure-now grid.
				if (ConfigurePromptGrid.Visibility == Visibility.Visible)
				{
					ConfigureNowGrid.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ ShowConfigureNowGrid [" + ex.ToString() + "]");
			}
		}
		#region Launch Session
		/// <summary>
		/// Any character other than a digit, apostrophe or hyphen empties the box and returns; that
		/// change raises this handler again with empty text. Otherwise it stops ErrorTimer,
		/// ignoring failures, clears the error displays, and enables the connect button only for
		/// accepted shapes.
		/// </summary>
		private void SessionIdBox_TextChanged(object sender, TextChangedEventArgs e)
		{

			if (IsTextpresentt(SessionIdBox.Text))
			{
				SessionIdBox.Text = "";
				return;
			}
			try
			{
				ErrorTimer.Stop();
			}
			catch (Exception ex) { ex.ToString(); }
			ConnectingMsg.Content = string.Empty;
			ErrorText.Visibility = Visibility.Collapsed;
			ErrorText.Text = "";
			ViewerUnableToConnect.Text = string.Empty;
			ViewerUnableToConnect.Visibility = Visibility.Collapsed;

			string SessionId = SessionIdBox.Text;
			char seperator = '-';
			int count = 0;
			try
			{
				count = SessionIdBox.Text.Count(f => f == seperator);
			}
			catch (Exception ex)
			{
				ex.ToString();
			}
			// Accepted: 9 characters with no hyphen (123456789), 11 with two (123-456-789), 15
			// with three, or any 12 characters with no hyphen check. For example, "123-456-78" (10
			// characters) leaves connect disabled.
			if ((SessionId.Length == 9 && count == 0) || (SessionId.Length == 11 && count == 2) || ((SessionId.Length == 12) || (SessionId.Length == 15 && count == 3)))
			{
				SessionBtn.Visibility = Visibility.Visible;
				DisableConnect.Visibility = Visibility.Collapsed;
			}
			else
			{
				SessionBtn.Visibility = Visibility.Collapsed;
				DisableConnect.Visibility = Visibility.Visible;
				SessionIdBox.IsEnabled = true;
			}
		}

		/// <summary>
		/// True when the text contains at least one run of characters outside digits, apostrophe
		/// and hyphen; an empty string gives false.
		/// </summary>
		public bool IsTextpresentt(string text)
		{
			Regex regex = new Regex("[^0-9'-]+");
			return regex.IsMatch(text);
		}
		#endregion

		#region Search
		/// <summary>
		/// Updates the search icons on the UI thread from Searchtext, clears grid selection and
		/// re-queries with SwitchtoMainWindow set and without retaining collapsed groups.
		/// </summary>
		public void RunSearchInThread()
		{
			try
			{
				Application.Current?.Dispatcher.Invoke(new Action(() =>
				{
					if (!string.IsNullOrEmpty(Searchtext))
					{
						SearchCloseImage.Visibility = Visibility.Visible;
						Search.Visibility = Visibility.Collapsed;
					}
					else
					{
						SearchCloseImage.Visibility = Visibility.Collapsed;
						Search.Visibility = Visibility.Visible;
					}
					RPCSuiteLog.WriteLogFile("@@@@RunSearchInThread");
				}));
				HideAllSelectedHostGrid();
				UnSelectAllHostGridItems();
				QueryGroupsAndMachinces(false, true);
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ AddDelayInSearch[" + ex.ToString() + "]");

			}
		}
		public void QueryGroupsAndMachinces(bool IsRetainExpandedList = false, bool SwitchtoMainWindow = false, bool IsInternetFluc = false)
		{
			try
			{
				RPCSuiteLog.WriteLogFile(" start QueryGroupsAndMachinces");
				string searchpattern = Searchtext;
				List<GroupListDataModel> FinalObsColGrpHostListDataWithRC = new List<GroupListDataModel>();
				List<GroupListDataModel> MachinceMatchHostListData = new List<GroupListDataModel>();
				List<GroupListDataModel> ClonedObsColGrpHostListDataWithoutRC = new List<GroupListDataModel>();
				List<GroupListDataModel> FinalObsColGrpHostListData = new List<GroupListDataModel>();

				// Copies every group except the recently accessed one with Ent_DeepCopy. The
				// filters below replace Children on these copies, not on
				// ClonedObsColGrpHostListData entries.
				ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName != ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList().ForEach(x =>
				{
					GroupListDataModel entMn = new GroupListDataModel();
					entMn = x.Ent_DeepCopy(x.CurrentGroupName);
					ClonedObsColGrpHostListDataWithoutRC.Add(entMn);
				});

				// A "List" value of "0" means no status filter. Other values go through
				// GetMachinceIType, and a negative result yields an empty tree.
				string SelectedListValue = ini.Read("List", "General Settings");
				if (string.IsNullOrEmpty(searchpattern))
				{
					// With no search and no status filter, the full list, including the recently
					// accessed group, is shown and the method returns early without forcing
					// expansion.
					if (SelectedListValue == "0")
					{
						List<GroupListDataModel> ClonedObsColGrpHostListDataDeepCopy = new List<GroupListDataModel>();
						ClonedObsColGrpHostListData.ForEach(x =>
						{
							GroupListDataModel entMn = new GroupListDataModel();
							entMn = x.Ent_DeepCopy(x.CurrentGroupName);
							ClonedObsColGrpHostListDataDeepCopy.Add(entMn);
						});

						// On connection changes, groups expanded in the current tree stay expanded
						// in the copy, matched by CurrentGroupName.
						if (IsInternetFluc)
						{
							Ent_ObsColGrpHostListData.Where(x => x.IsExpanded).ToList().ForEach(x =>
							{
								ClonedObsColGrpHostListDataDeepCopy.Where(y => y.CurrentGroupName == x.CurrentGroupName).ToList().ForEach(z =>
								{
									z.IsExpanded = true;
								});
							});
						}

						UpdateUIView(ClonedObsColGrpHostListDataDeepCopy, searchpattern, SwitchtoMainWindow);
						return;
					}
					else
					{
						int itype = GetMachinceIType(SelectedListValue);
						if (itype >= 0)
						{
							// Keeps only groups with children of the selected MachineStatus and
							// trims each one to those children.
							ClonedObsColGrpHostListDataWithoutRC.Where(x => x.Children.Count > 0).ToList().ForEach(x =>
							{
								List<GroupListDataModel> mchilds = new List<GroupListDataModel>();
								mchilds = x.Children.ToList().Where(y => y.MachineStatus == itype).ToList();
								if (mchilds.Count > 0)
								{
									x.Children = new ObservableCollection<GroupListDataModel>(mchilds);
									MachinceMatchHostListData.Add(x);
								}
							});
						}
					}
				}
				else
				{
					// Both sides are lowercased before Contains, so matching ignores case.
					searchpattern = searchpattern.ToLower();
					if (SelectedListValue == "0")
					{
						// A group whose name matches keeps all its children, even when it has
						// none. Other groups stay only with machine-name matches. Example with
						// "lab": "Lab PCs" is shown whole, and "Office" is shown with just
						// "lab-01".
						FinalObsColGrpHostListData = ClonedObsColGrpHostListDataWithoutRC.Where(x => x.CurrentGroupName.ToLower().Contains(searchpattern)).ToList();
						ClonedObsColGrpHostListDataWithoutRC.Where(x => !x.CurrentGroupName.ToLower().Contains(searchpattern) && x.Children.Count > 0).ToList().ForEach(x =>
						{
							List<GroupListDataModel> mchilds = new List<GroupListDataModel>();
							mchilds = x.Children.ToList().Where(y => y.MachineName.ToLower().Contains(searchpattern)).ToList();
							if (mchilds.Count > 0)
							{
								x.Children = new ObservableCollection<GroupListDataModel>(mchilds);
								MachinceMatchHostListData.Add(x);
							}
						});
					}
					else
					{
						int itype = GetMachinceIType(SelectedListValue);
						if (itype >= 0)
						{

							// With a status filter, groups whose names match are trimmed by
							// status. Other groups need both a machine-name match and the status.
							ClonedObsColGrpHostListDataWithoutRC.Where(x => x.CurrentGroupName.ToLower().Contains(searchpattern) && x.Children.Count > 0).ToList().ForEach(x =>
							{
								List<GroupListDataModel> mchilds = new List<GroupListDataModel>();
								mchilds = x.Children.ToList().Where(y => y.MachineStatus == itype).ToList();
								if (mchilds.Count > 0)
								{
									x.Children = new ObservableCollection<GroupListDataModel>(mchilds);
									MachinceMatchHostListData.Add(x);
								}
							});
							ClonedObsColGrpHostListDataWithoutRC.Where(x => !x.CurrentGroupName.ToLower().Contains(searchpattern) && x.Children.Count > 0).ToList().ForEach(x =>
							{
								List<GroupListDataModel> mchilds = new List<GroupListDataModel>();
								mchilds = x.Children.ToList().Where(y => y.MachineName.ToLower().Contains(searchpattern) && y.MachineStatus == itype).ToList();
								if (mchilds.Count > 0)
								{
									x.Children = new ObservableCollection<GroupListDataModel>(mchilds);
									MachinceMatchHostListData.Add(x);
								}
							});
						}
					}
				}
				// Drops groups left without children. Group-name matches added earlier bypass this
				// check.
				MachinceMatchHostListData = MachinceMatchHostListData.Where(x => x.Children.Count > 0).ToList();
				FinalObsColGrpHostListData.AddRange(FinalObsColGrpHostListDataWithRC);
				FinalObsColGrpHostListData.AddRange(MachinceMatchHostListData);
				// Every result group is expanded and CheckSelfMachine is run on it.
				FinalObsColGrpHostListData.ForEach(x =>
				{
					x.IsExpanded = true;
					x.CheckSelfMachine();
				});
				if (IsRetainExpandedList)
				{
					// When asked to retain state, groups collapsed in the current tree stay
					// collapsed, matched by CurrentGroupName.
					Ent_ObsColGrpHostListData.Where(x => !x.IsExpanded).ToList().ForEach(x =>
					{
						FinalObsColGrpHostListData.Where(y => y.CurrentGroupName == x.CurrentGroupName).ToList().ForEach(z =>
						{
							z.IsExpanded = false;

						});
					});
				}

				RPCSuiteLog.WriteLogFile(" QGAM - before UpdateUIView");
				// A non-empty searchpattern reaches UpdateUIView in lowercase.
				UpdateUIView(FinalObsColGrpHostListData, searchpattern, SwitchtoMainWindow);
				RPCSuiteLog.WriteLogFile(" QGAM - after UpdateUIView");
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ QueryGroupsAndMachinces [" + ex.ToString() + "]");

			}
		}
		#endregion
	}
}
