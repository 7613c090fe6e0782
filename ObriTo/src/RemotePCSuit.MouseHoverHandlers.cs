/*
 * Holds the main window's mouse and keyboard handlers. Most of them swap the application-wide
 * Mouse.OverrideCursor between hand and arrow on enter and leave, and leave it alone while the
 * window's own Cursor is Wait. The click handlers on host entries take the GroupListDataModel
 * bound as the clicked element's DataContext. They turn away offline, self or already-viewed
 * hosts, then either call ConnectFunction or show a suspension message. After a connect, the host
 * key and OS credentials stored on the model are cleared unless the ini settings say to keep them.
 * The main connect handler also checks running viewer processes, a recent file-transfer timestamp,
 * host version thresholds and account status, and can open an upgrade dialog.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ObriTo.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Web;

namespace ObriTo
{
	public partial class RemotePCSuit : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Renames the host from the text box that raised the key event. The text is read on every
		/// key but used only on Return, which is also marked handled so no other handler acts on
		/// that Enter. If the source is not a TextBox the cast throws, the exception is swallowed
		/// and nothing happens.
		/// </summary>
		private void RenameComputer_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			try
			{
				string newitemname = string.Empty;
				newitemname = ((TextBox)e.OriginalSource).Text;
				// Any key other than Return leaves the method without renaming.
				if (!System.Windows.Input.Key.Return.Equals(e.Key))
				{
					if (!Key.Return.Equals(e.Key))
					{
						return;
					}
				}
				e.Handled = true;
				this.RenameHost(newitemname);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Mouse.OverrideCursor applies to the whole application, so the matching leave handler
		/// must reset it. Both handlers skip the change when the window's Cursor is Wait, so the
		/// busy indicator is not replaced.
		/// </summary>
		private void close_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		private void close_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		private void LoginButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// While a login is in progress (loginClicked), leaving the button forces the wait cursor
		/// instead of the arrow. The pointer keeps showing that work is pending after it moves
		/// away.
		/// </summary>
		private void LoginButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.loginClicked)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				return;
			}
			if (this.Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Closing the trusted-device panel hides its grid and shows the sign-up grid in its place.
		/// </summary>
		private void TrustedClose_Click(object sender, RoutedEventArgs e)
		{
			this.Trustedwindow_Grid.Visibility = Visibility.Collapsed;
			this.SignUpNowGrid.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Besides the hand cursor, this raises DisableContextMenu while the pointer is on the
		/// connect button, and the leave handler clears it. Both changes are skipped when the
		/// window cursor is Wait, so a leave during a busy state leaves the flag raised.
		/// </summary>
		private void ConnectionButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
				this.DisableContextMenu = true;
			}
		}

		private void ConnectionButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
				this.DisableContextMenu = false;
			}
		}

		/// <summary>
		/// Connects to the host bound to the clicked element. The DataContext is cast with as, so a
		/// click on an element not bound to a GroupListDataModel only collapses the online grid.
		/// </summary>
		private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.OnlineGridExpanded = false;
			GroupListDataModel groupListDataModel = null;
			groupListDataModel = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
			if (groupListDataModel != null)
			{
				try
				{
					// MachineStatus 0 is treated as offline. The log line and return stop the
					// click before any connect attempt, and errors in this check are swallowed.
					if (groupListDataModel.MachineStatus == 0)
					{
						RPCSuiteLog.WriteLogFile("Machine Status is offline, returning.");
						return;
					}
				}
				catch (Exception)
				{
				}
				// A connect is attempted only when the host is online and its connect button is
				// visible. Otherwise the click has no further effect and the cursor is not reset.
				if (groupListDataModel.IsOnline && groupListDataModel.ShowConnectButton == Visibility.Visible)
				{
					// BlockMessage "1" marks the account as suspended. Instead of connecting, the
					// row shows the suspended message and is resized to a height of 60 with a
					// shifted machine-name margin so the message fits.
					if (groupListDataModel.BlockMessage != "1")
					{
						this.ConnectFunction(groupListDataModel);
						// After ConnectFunction returns, the host key is wiped from the model
						// unless RememberKey under Advanced Settings is exactly "1"; any other
						// value, including empty, clears it. SaveWinCred works the same way for
						// the OS user name and password.
						if (this.ini.Read("RememberKey", "Advanced Settings") != "1")
						{
							groupListDataModel.HostKey = "";
						}
						if (this.ini.Read("SaveWinCred", "Advanced Settings") != "1")
						{
							groupListDataModel.HostOSUser = "";
							groupListDataModel.HostOSPass = "";
						}
					}
					else
					{
						groupListDataModel.ShowErrorHostKey = Visibility.Visible;
						groupListDataModel.ErrorHostKey = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage;
						groupListDataModel.GridHeight = 60.0;
						groupListDataModel.ConnectMachineNameMargiin = new Thickness(-10.0, -8.0, 0.0, 7.0);
					}
					// Resets the override cursor set by the hover handlers, since the pointer may
					// still be over the element when the connect starts.
					Mouse.OverrideCursor = Cursors.Arrow;
				}
			}
		}

		/// <summary>
		/// Follows the same connect path as TextBlock_MouseLeftButtonDown, but for the host image.
		/// Here a suspended account only shows the error text and does not change the row height or
		/// margin.
		/// </summary>
		private void Image_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.OnlineGridExpanded = false;
			GroupListDataModel groupListDataModel = null;
			groupListDataModel = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
			try
			{
				if (groupListDataModel != null)
				{
					if (groupListDataModel.MachineStatus == 0)
					{
						RPCSuiteLog.WriteLogFile("Machine Status is offline, returning.");
						return;
					}
				}
			}
			catch (Exception)
			{
			}
			if (groupListDataModel != null && groupListDataModel.IsOnline && groupListDataModel.ShowConnectButton == Visibility.Visible)
			{
				if (groupListDataModel.BlockMessage != "1")
				{
					this.ConnectFunction(groupListDataModel);
					if (this.ini.Read("RememberKey", "Advanced Settings") != "1")
					{
						groupListDataModel.HostKey = "";
					}
					if (this.ini.Read("SaveWinCred", "Advanced Settings") != "1")
					{
						groupListDataModel.HostOSUser = "";
						groupListDataModel.HostOSPass = "";
					}
				}
				else
				{
					groupListDataModel.ShowErrorHostKey = Visibility.Visible;
					groupListDataModel.ErrorHostKey = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage;
				}
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Shows the hand over a host name only for online hosts that are not this machine
		/// (SelfComputer not Visible), so offline and own entries keep the normal cursor.
		/// Exceptions are logged rather than thrown.
		/// </summary>
		private void TextBlock_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			try
			{
				GroupListDataModel groupListDataModel = null;
				groupListDataModel = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
				if (groupListDataModel != null && groupListDataModel.IsOnline && this.Cursor != Cursors.Wait && groupListDataModel.SelfComputer != Visibility.Visible)
				{
					Mouse.OverrideCursor = Cursors.Hand;
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception in HostName MouseEnter [" + ex.ToString() + "]");
			}
		}

		private void TextBlock_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			try
			{
				GroupListDataModel groupListDataModel = null;
				groupListDataModel = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
				if (groupListDataModel != null && groupListDataModel.IsOnline && this.Cursor != Cursors.Wait && groupListDataModel.SelfComputer != Visibility.Visible)
				{
					Mouse.OverrideCursor = Cursors.Arrow;
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception in HostName MouseLeave [" + ex.ToString() + "]");
			}
		}

		/// <summary>
		/// Applies the same hand-cursor test as TextBlock_MouseEnter, but over the host image. Any
		/// exception is swallowed silently, leaving the cursor unchanged.
		/// </summary>
		private void Image_MouseEnter_2(object sender, System.Windows.Input.MouseEventArgs e)
		{
			try
			{
				GroupListDataModel groupListDataModel = null;
				groupListDataModel = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
				if (groupListDataModel.IsOnline && this.Cursor != Cursors.Wait && groupListDataModel.SelfComputer != Visibility.Visible)
				{
					Mouse.OverrideCursor = Cursors.Hand;
				}
			}
			catch (Exception)
			{
			}
		}

		private void Image_MouseLeave_2(object sender, System.Windows.Input.MouseEventArgs e)
		{
			try
			{
				GroupListDataModel groupListDataModel = null;
				groupListDataModel = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
				if (groupListDataModel.IsOnline && this.Cursor != Cursors.Wait && groupListDataModel.SelfComputer != Visibility.Visible)
				{
					Mouse.OverrideCursor = Cursors.Arrow;
				}
			}
			catch (Exception)
			{
			}
		}

		private void ConnectStackpanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Main connect handler for a host entry; its log lines refer to a double click. It first
		/// passes a chain of early exits: offline, this computer, a pending file-transfer click, a
		/// viewer already attached, or a performance viewer that ConnectPerformanceViewer manages
		/// to launch. It then checks account status and trial days before connecting or opening the
		/// upgrade dialog. Every exception is swallowed by the outer catch.
		/// </summary>
		private void TextBlock_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				string accountStatus = string.Empty;
				accountStatus = this.ini.Read("AccountStatus", "General Settings");
				GroupListDataModel groupListDataModel = null;
				groupListDataModel = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
				try
				{
					if (groupListDataModel != null)
					{
						if (groupListDataModel.MachineStatus == 0)
						{
							RPCSuiteLog.WriteLogFile("Machine Status is offline, returning.");
							return;
						}
						// A host whose status text is the self-configure message is this computer,
						// so connecting to it is refused.
						if (groupListDataModel.ConnectionStatus == "You’re on this computer!")
						{
							RPCSuiteLog.WriteLogFile("Self Configure, returning.");
							return;
						}
					}
				}
				catch (Exception)
				{
				}
				try
				{
					if (groupListDataModel != null)
					{
						// ClickedOnFT is consumed here: it is reset to false and this one click is
						// ignored. A click that began on the file-transfer button therefore does
						// not also start a connection.
						if (groupListDataModel.ClickedOnFT)
						{
							groupListDataModel.ClickedOnFT = false;
							RPCSuiteLog.WriteLogFile("Double Click on FT So Return: " + groupListDataModel.MachineName);
							return;
						}
						// A viewer already attached to the host ends the click; the performance
						// check runs before the regular one. If neither is running,
						// ConnectPerformanceViewer is tried, and its success also ends the click.
						// Errors in these checks are swallowed and fall through to the normal
						// connect path.
						if (groupListDataModel.CheckPerfConnectedORNotExists())
						{
							RPCSuiteLog.WriteLogFile("Performance Viewer Is Running @ Double Click So Return: " + groupListDataModel.MachineName);
							return;
						}
						if (groupListDataModel.CheckRegularConnectedORNotExists())
						{
							RPCSuiteLog.WriteLogFile("Regular Viewer Is Running @ Double Click So Return: " + groupListDataModel.MachineName);
							return;
						}
						if (this.ConnectPerformanceViewer(groupListDataModel, ""))
						{
							RPCSuiteLog.WriteLogFile("Performance Viewer Launched @ Double Click So Return: " + groupListDataModel.MachineName);
							return;
						}
					}
				}
				catch (Exception)
				{
				}
				// TobeRenamedList is emptied before any connect attempt.
				this.TobeRenamedList.Clear();
				string freeTrialDays = string.Empty;
				// The trial-day count is read with the stored Username value as the second
				// argument. A value of "0" sends the user to the upgrade dialog.
				freeTrialDays = this.ini.Read("FreeTrailDays", this.ini.Read("Username", "DesktopIconClick"));
				// Account status "S" leads to the upgrade dialog. Any other status, including an
				// empty one, continues as long as the trial days are not "0".
				if (accountStatus != "S" || string.IsNullOrEmpty(accountStatus))
				{
					if (freeTrialDays != "0")
					{
						this.OnlineGridExpanded = false;
						// Blocks a connect right after an unattended file-transfer launch for the
						// same machine, whose time is stored as a number under the machine name.
						// An empty value skips this check.
						string lastFTLaunch = this.ini.Read("UnattendedFTLaunch", groupListDataModel.MachineName);
						if (!string.IsNullOrEmpty(lastFTLaunch))
						{
							long lastFTLaunchTime = Convert.ToInt64(lastFTLaunch);
							// Concatenates the current year, month, day, hour, minute and second
							// as unpadded digits and subtracts the stored value. A difference from
							// 0 to 2 blocks the connect: for example, stored and current values
							// differing only in the last digit, 5 then 7, give 2.
							string[] timeParts = new string[]
							{
								DateTime.Now.Year.ToString(),
								DateTime.Now.Month.ToString(),
								DateTime.Now.Day.ToString(),
								DateTime.Now.Hour.ToString(),
								DateTime.Now.Minute.ToString(),
								DateTime.Now.Second.ToString()
							};
							long diffFT = Convert.ToInt64(string.Concat(timeParts)) - lastFTLaunchTime;
							RPCSuiteLog.WriteLogFile("^^^^^^^ nDiffFT [" + diffFT.ToString() + "]");
							if (diffFT >= 0L && diffFT < 3L)
							{
								string reason = "Unattaended FT Click, blocking direct connection";
								RPCSuiteLog.WriteLogFile("Connect click [" + reason + "]");
								return;
							}
						}
						// allowConnect lets hosts that pass the version check below bypass the
						// online and connect-button test.
						bool allowConnect = false;
						int hostVersion = 0;
						try
						{
							if (!string.IsNullOrEmpty(groupListDataModel.HostVersion))
							{
								// Dots are removed before parsing, so a HostVersion of "7.7.10"
								// becomes 7710. A value that is not numeric after that leaves
								// hostVersion at 0, which fails every threshold.
								hostVersion = Convert.ToInt32(groupListDataModel.HostVersion.Replace(".", ""));
							}
						}
						catch (Exception)
						{
						}
						// Clicks on this computer's own entry stop here, before any viewer check
						// or connect.
						if (groupListDataModel.SelfComputer == Visibility.Visible)
						{
							RPCSuiteLog.WriteLogFile("CLicked on self machine.");
							return;
						}
						// Thresholds depend on MachineOS: WindowsOS needs 7663 or more, 2 needs
						// 7710, and LinuxOS needs 460. Only hosts that pass are checked for an
						// open viewer and get allowConnect.
						if ((groupListDataModel.MachineOS == Constants.WindowsOS && hostVersion >= 7663) || (groupListDataModel.MachineOS == 2 && hostVersion >= 7710) || (groupListDataModel.MachineOS == Constants.LinuxOS && hostVersion >= 460))
						{
							try
							{
								// Looks for a running RPCCoreViewer whose window title, minus its
								// last 11 characters, equals the machine name. A title made of the
								// name followed by any 11 characters matches. A match hides the
								// row's connect, key and file-transfer buttons and starts no new
								// connection. Failures are logged, and the connect still proceeds.
								string[] titles = Array.ConvertAll<Process, string>(Process.GetProcessesByName("RPCCoreViewer"), (Process p) => p.MainWindowTitle);
								if (titles != null)
								{
									for (int i = 0; i < titles.Length; i++)
									{
										string title = titles[i];
										if (title != null && title.Length > 11)
										{
											string viewerMachineName = title.Substring(0, title.Length - 11);
											if (!string.IsNullOrEmpty(viewerMachineName) && !string.IsNullOrEmpty(groupListDataModel.MachineName) && viewerMachineName == groupListDataModel.MachineName)
											{
												groupListDataModel.ShowConnectButton = Visibility.Collapsed;
												groupListDataModel.ShowKeyButton = Visibility.Collapsed;
												groupListDataModel.ShowFTButton = Visibility.Collapsed;
												this.ini.Read("Username", "DesktopIconClick");
												return;
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								RPCSuiteLog.WriteLogFile("Exception @ checking if same coreviewer running: " + ex.ToString());
							}
							allowConnect = true;
						}
						// The non-short-circuit | means allowConnect alone is enough. A host that
						// passed the version check connects even if it is not marked online or its
						// connect button is hidden.
						if ((groupListDataModel != null && groupListDataModel.IsOnline && groupListDataModel.ShowConnectButton == Visibility.Visible) | allowConnect)
						{
							if (groupListDataModel.BlockMessage != "1")
							{
								this.ConnectFunction(groupListDataModel);
								// allowConnect is reset after the connect. The stored key and OS
								// credentials are then cleared under the same RememberKey and
								// SaveWinCred rules as in the other click handlers.
								allowConnect = false;
								if (this.ini.Read("RememberKey", "Advanced Settings") != "1")
								{
									groupListDataModel.HostKey = "";
								}
								if (this.ini.Read("SaveWinCred", "Advanced Settings") != "1")
								{
									groupListDataModel.HostOSUser = "";
									groupListDataModel.HostOSPass = "";
								}
							}
							else
							{
								// For a suspended account, shows the message and enlarges the row
								// as TextBlock_MouseLeftButtonDown does.
								groupListDataModel.ShowErrorHostKey = Visibility.Visible;
								groupListDataModel.ErrorHostKey = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage;
								groupListDataModel.GridHeight = 60.0;
								groupListDataModel.ConnectMachineNameMargiin = new Thickness(-10.0, -8.0, 0.0, 7.0);
							}
							Mouse.OverrideCursor = Cursors.Arrow;
						}
						// Accounts that pass the status and trial checks return here whether or
						// not a connection was made, so only ineligible accounts reach the upgrade
						// dialog.
						return;
					}
				}
				// bPopupOpned keeps a second upgrade dialog from opening. The main window is
				// dimmed to 0.3 opacity while the modal dialog is shown and set back to 1.0 after
				// ShowDialog returns.
				if (!this.bPopupOpned)
				{
					UpgradeBox upgradeBox = new UpgradeBox(this);
					upgradeBox.Owner = this;
					upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					this.Opacity = 0.3;
					upgradeBox.ShowDialog();
					upgradeBox.Opacity = 1.0;
					this.Opacity = 1.0;
				}
			}
			catch (Exception)
			{
			}
		}

		private void TextBlock_MouseEnter_1(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}

		private void TextBlock_MouseLeave_1(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}

		/// <summary>
		/// The hover pairs from here follow one rule: enter sets the hand, leave sets the arrow,
		/// and the negated test returns early when the window's Cursor is Wait.
		/// </summary>
		private void InstantLabelContent_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void InstantLabelContent_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void RPCPerformanceLabelContent_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void RPCPerformanceLabelContent_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void AccessInstantLabelContent_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}

		private void AccessInstantLabelContent_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}

		private void optionsToolStripMenuItem_MouseEnter_1(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void optionsToolStripMenuItem_MouseLeave_1(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void optionsToolStripMenuItem_MouseEnter_2(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void optionsToolStripMenuItem_MouseLeave_2(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void LoginAccountLabelSelect_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void LoginAccountLabelSelect_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void LogoutMenu_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void LogoutMenu_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void menu2_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void menu2_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void ConfigureForWOL_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void ConfigureForWOL_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void QualityComboBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void QualityComboBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void SetupUAccess_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void SetupUAccess_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		/// <summary>
		/// Unlike the other hover handlers, this pair marks the event handled even when the window
		/// is busy and the cursor is left unchanged.
		/// </summary>
		private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
			e.Handled = true;
		}

		private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Reads the Login flag from a new IniFile on RPCSettings.ini on each hover, rather than
		/// from this.ini. Exactly "false" gives the hand cursor and any other value gives the
		/// arrow, both only when not busy.
		/// </summary>
		private void Image_MouseEnter_3(object sender, System.Windows.Input.MouseEventArgs e)
		{
			IniFile iniFile = new IniFile("RPCSettings.ini");
			if (iniFile.Read("Login", "DesktopIconClick") == "false")
			{
				if (this.Cursor != Cursors.Wait)
				{
					Mouse.OverrideCursor = Cursors.Hand;
				}
			}
			else if (this.Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		private void Image_MouseLeave_3(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// When Login is "true", a click refreshes the host data with GeneralRefreshForXaml and
		/// then redraws the list view items. Otherwise it opens the account login page in the
		/// default browser through Process.Start. Any exception is logged and also opens the login
		/// page.
		/// </summary>
		private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				if (this.ini.Read("Login", "DesktopIconClick") == "true")
				{
					this.GeneralRefreshForXaml(false);
					this.GroupHostListView.Items.Refresh();
				}
				else
				{
					Process.Start("https://www.vendor.example/account/login");
				}
				// The configure prompt is shown again after either branch when
				// IsConfigurePromptGridVisible is set.
				if (this.IsConfigurePromptGridVisible)
				{
					this.ShowConfigurePromptGrid();
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception on OpenWebsiteLink_Click: " + ex.ToString());
				Process.Start("https://www.vendor.example/account/login");
			}
		}

		private void EndSessionBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void EndSessionBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void RefreshInstantAccessBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void RefreshInstantAccessBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		/// <summary>
		/// Restores the arrow when the pointer leaves the session button, unless the window is
		/// busy.
		/// </summary>
		private void SessionBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void CancelInstantSessionBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void CancelInstantSessionBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void enableRemoteAccess_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void enableRemoteAccess_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void OldUserTextBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void OldUserTextBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void OldUserSignUpTextBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void OldUserSignUpTextBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void UpgradeAccountBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void UpgradeAccountBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		/// <summary>
		/// The fbSend and fbClose hover pairs use the same Wait guard, so the cursor stays as it is
		/// while work is pending.
		/// </summary>
		private void fbSend_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void fbSend_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void fbClose_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void fbClose_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void Button_MouseEnter_1(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void Button_MouseLeave_1(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void Button_MouseEnter_2(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void Button_MouseLeave_2(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		/// <summary>
		/// The TriggerWOL hover pair also changes nothing while the window cursor is Wait.
		/// </summary>
		private void TriggerWOL_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}

		private void TriggerWOL_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		/// <summary>
		/// Sets the hand over the rename control when the window is not busy; nothing in this
		/// handler restores the arrow.
		/// </summary>
		private void RenameHost_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!(this.Cursor != Cursors.Wait))
			{
				return;
			}
			Mouse.OverrideCursor = Cursors.Hand;
		}
	}
}
