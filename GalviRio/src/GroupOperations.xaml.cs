/*
 * Runs a modal dialog that creates, renames or deletes a remote group, chosen by the operation
 * passed to the constructor. Callers set the rename or delete details through the public Update
 * methods before showing the window. OK validates the typed name on the UI thread, then posts a
 * form-encoded request on a separate STA thread. The result is marshalled back through the
 * dispatcher, which either closes the dialog with a notification or shows an inline error and
 * re-enables the buttons. The operation type, old name and delete name are shared state that
 * choose the URL, the payload and the messages.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GalviRio
{
    public partial class GroupOperations : Window
    {
        /// <summary>
        /// Set once in the constructor and never changed; it decides which validation, URL, payload
        /// fields and result messages apply.
        /// </summary>
        ContextMenuGroupOperation OperationType;

        /// <summary>
        /// Filled only by UpdateRenameGroupDetails; used as oldgroup_name in the rename payload, in
        /// the rename notification and to find the group being renamed during the duplicate check.
        /// </summary>
        private string OldGroupName = string.Empty;
        /// <summary>
        /// Filled only by UpdateDeleteGroupDetails; on OK it is used as the group name without
        /// validation, so an empty value is posted as an empty group_name.
        /// </summary>
        private string DeleteGroupName = string.Empty;

        public GroupOperations(ContextMenuGroupOperation groupOperationType)
        {
            try
            {
                // ProcessRenderMode is a WPF process-wide setting, so software-only rendering
                // applies to every window in the application from here on, not just this dialog.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                OperationType = groupOperationType;
                // Delete has no text entry to focus; the text box is collapsed later by
                // UpdateDeleteGroupDetails.
                if (groupOperationType == ContextMenuGroupOperation.CreateGroup || groupOperationType == ContextMenuGroupOperation.RenameGroup)
                {
                    txtGroupName.Focus();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ GroupOperations : " + ex.ToString());
            }
        }

        #region Public Methods

        public void UpdateRenameGroupDetails(string oldGroupNameForRename)
        {
            try
            {
                // A null or empty name leaves the dialog showing its default create texts and
                // leaves OldGroupName empty.
                if (!string.IsNullOrEmpty(oldGroupNameForRename))
                {
                    OldGroupName = oldGroupNameForRename;
                    txtGroupTitle.Text = GalviRio.Properties.strings.String_RenameGroup;
                    txtGroupHeader.Text = GalviRio.Properties.strings.String_EnterNewGroupName;
                    txtGroupName.Text = OldGroupName;
                    // Puts the caret after the prefilled name so the user can edit from the end.
                    txtGroupName.CaretIndex = oldGroupNameForRename.Length;
                    btnGroupOK.Content = GalviRio.Properties.strings.String_Rename;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ UpdateRenameGroupDetails : " + ex.ToString());
            }
        }

        public void UpdateDeleteGroupDetails(string groupNameForDelete)
        {
            try
            {
                // On null or empty input nothing changes, so the dialog keeps its text-entry
                // layout even though the operation is Delete.
                if (!string.IsNullOrEmpty(groupNameForDelete))
                {
                    DeleteGroupName = groupNameForDelete;
                    txtGroupTitle.Text = GalviRio.Properties.strings.String_DeleteGroup + " " + DeleteGroupName;
                    txtGroupTitle.ToolTip = DeleteGroupName;
                    txtDeleteGroup.Visibility = Visibility.Visible;
                    txtGroupHeader.Visibility = Visibility.Collapsed;
                    txtGroupName.Visibility = Visibility.Collapsed;
                    txtGroupNameError.Visibility = Visibility.Collapsed;
                    btnGroupOK.Content = GalviRio.Properties.strings.String_Delete;
                    // The enabled style is set explicitly because GroupName_TextChanged never runs
                    // for delete and the button would otherwise keep its initial style.
                    btnGroupOK.Style = (System.Windows.Style)Application.Current.Resources["PopupWindowOKButtonStyle"];
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ UpdateDeleteGroupDetails : " + ex.ToString());
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Gives live feedback on the raw, untrimmed text. It only swaps the OK button's style and
        /// never sets IsEnabled, so OK can still be clicked and final checks happen in
        /// ValidateGroupName.
        /// </summary>
        private void GroupName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                txtGroupNameError.Visibility = Visibility.Collapsed;
                txtGroupNameError.Text = string.Empty;
                // For example, 5 characters gives the enabled style, 0 characters gives the
                // disabled style with no message, and 21 characters gives the disabled style plus
                // the length error.
                if (txtGroupName.Text.Length >= 1 && txtGroupName.Text.Length <= 20)
                {
                    btnGroupOK.Style = (System.Windows.Style)Application.Current.Resources["PopupWindowOKButtonStyle"];
                }
                else
                {
                    btnGroupOK.Style = (System.Windows.Style)Application.Current.Resources["PopupWindowOKDisableButtonStyle"];
                    if (txtGroupName.Text.Length == 0)
                    {
                        txtGroupNameError.Visibility = Visibility.Collapsed;
                        txtGroupNameError.Text = string.Empty;
                    }
                    else
                    {
                        txtGroupNameError.Visibility = Visibility.Visible;
                        txtGroupNameError.Text = GalviRio.Properties.strings.String_GroupNameError;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ GroupName_TextChanged : " + ex.ToString());
            }
        }

        private void btnGroupClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ btnGroupClose_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the UI thread. Both buttons are disabled and the wait cursor is set before any
        /// work, and they are restored only by ShowGroupError or by the window closing.
        /// </summary>
        private void btnGroupOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the network check returns false the handler exits before touching the
                // cursor or buttons.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                    return;
                // Reset on every attempt; only a successful create sets it back to true in
                // UpdateNotificationForGroupOperation.
                RemotePCMainUI.GetInstance.isCreatedByCurrentMachine = false;
                Mouse.OverrideCursor = Cursors.Wait;
                btnGroupOK.IsEnabled = false;
                btnGroupCancel.IsEnabled = false;
                bool validateSucess = false;
                string groupName = string.Empty;
                txtGroupNameError.Visibility = Visibility.Collapsed;
                if (OperationType == ContextMenuGroupOperation.DeleteGroup)
                {
                    groupName = DeleteGroupName;
                    validateSucess = true;
                }
                else
                {
                    // Trimmed before validation, so "  Team  " is checked and sent as "Team".
                    groupName = txtGroupName.Text.Trim();
                    string errorMsg = string.Empty;
                    if (ValidateGroupName(groupName, ref errorMsg))
                    {
                        validateSucess = true;
                    }
                    else
                    {
                        ShowGroupError(errorMsg);
                        // ShowGroupError has already restored the cursor and buttons, so returning
                        // here leaves the dialog open for another try.
                        return;
                    }
                }

                if (validateSucess)
                {
                    // The HTTP call runs off the UI thread so the window stays responsive;
                    // ValidateGroupOperation returns to the UI thread through the dispatcher
                    // before touching controls.
                    System.Threading.Thread thread = new System.Threading.Thread(() => ValidateGroupOperation(groupName));
                    thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    thread.Start();
                }
                else
                {
                    Mouse.OverrideCursor = null;
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ btnGroupOK_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Suppresses the header tooltip when the text fits. It measures the rendered width of the
        /// text with the block's own font settings and compares it with the block's actual width.
        /// </summary>
        private void TextBlockHeader_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock textBlock = sender as TextBlock;
                Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                FormattedText formattedText = new FormattedText(textBlock.Text, System.Threading.Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);
                double textWidth = Math.Round(formattedText.Width, 2);//Round to digits till 2.
                double actualTextBlockWidth = Math.Round(textBlock.ActualWidth, 2);
                // Marking the event handled cancels the tooltip, so it only appears when the text
                // is wider than the block and is visibly cut off.
                if (textWidth <= actualTextBlockWidth)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GroupOperations - TextBlockHeader_ToolTipOpening : " + ex.ToString());
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shared failure path: shows the message and undoes the busy state set in
        /// btnGroupOK_Click, so the user can correct the name and press OK again.
        /// </summary>
        private void ShowGroupError(string serror)
        {
            try
            {
                txtGroupNameError.Text = serror;
                txtGroupNameError.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = null;
                btnGroupOK.IsEnabled = true;
                btnGroupCancel.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ ShowGroupError : " + ex.ToString());
            }
        }


        /// <summary>
        /// Checks are ordered, and the first failure sets errorMsg and returns false: blank,
        /// reserved system group name, surrogate characters, more than 20 characters, then
        /// duplicate. Any exception also returns false, with errorMsg left as passed in.
        /// </summary>
        private bool ValidateGroupName(string groupName, ref string errorMsg)
        {
            try
            {
                if (string.IsNullOrEmpty(groupName) || string.IsNullOrWhiteSpace(groupName))
                {
                    errorMsg = GalviRio.Properties.strings.String_GroupNameCannotBlank;
                    return false;
                }

                // The comparison ignores case, so "default" is rejected the same as the localized
                // system group name.
                if (groupName.ToLower() == GalviRio.Properties.strings.DEFAULT.ToLower()
                    || groupName.ToLower() == GalviRio.Properties.strings.RECENTLY_ACCESSED.ToLower())
                {
                    errorMsg = GalviRio.Properties.strings.String_UnableCreateGroupWithSystemGroup;
                    return false;
                }


                if (IsEmojiCharacter(groupName))
                {
                    errorMsg = GalviRio.Properties.strings.String_Emojinotallowed;
                    return false;
                }

                if (groupName.Length > 20)
                {
                    errorMsg = GalviRio.Properties.strings.String_GroupNameCannotMore20Char;
                    return false;
                }

                if (IsCurrentGroupdExistsInList(groupName))
                {
                    errorMsg = GalviRio.Properties.strings.String_GroupAlreadyExists;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ ValidateGroupName : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// \p{Cs} matches UTF-16 surrogate code units, so any character outside the Basic
        /// Multilingual Plane is rejected, including most emoji. Emoji inside the BMP still pass.
        /// </summary>
        public bool IsEmojiCharacter(string strToCheck)
        {
            System.Text.RegularExpressions.Regex emojiRegex = new System.Text.RegularExpressions.Regex(@"\p{Cs}");
            return emojiRegex.IsMatch(strToCheck);
        }

        /// <summary>
        /// Looks for any existing group whose name matches ignoring case. For create, any match is
        /// a duplicate; delete never reports one.
        /// </summary>
        private bool IsCurrentGroupdExistsInList(string groupName)
        {
            bool isExists = false;
            GroupModel foundGroup = RemotePCMainUI.GetInstance.GroupsList?.FirstOrDefault(x => x.TeamName.ToLower() == groupName.ToLower());

            if(foundGroup != null)
            {
                // For example, "sales" conflicts with an existing "Sales".
                if (OperationType == ContextMenuGroupOperation.CreateGroup)
                {
                    isExists = true;
                }
                else if(OperationType == ContextMenuGroupOperation.RenameGroup)
                {
                    // The old group is looked up with case-sensitive equality, unlike the
                    // case-insensitive search above.
                    GroupModel renameGroup = RemotePCMainUI.GetInstance.GroupsList?.FirstOrDefault(x => x.TeamName.Equals(OldGroupName));
                    if(renameGroup != null)
                    {
                        // When the match is the group being renamed, only an identical name counts
                        // as a duplicate. Renaming "Sales" to "sales" is allowed, while "Sales" to
                        // "Sales" is rejected. A match on a different TeamId is always a
                        // duplicate.
                        if (foundGroup.TeamId == renameGroup.TeamId)
                        {
                            if (foundGroup.TeamName == groupName)
                            {
                                isExists = true;
                            }
                        }
                        else
                        {
                            isExists = true;
                        }
                    }
                    else
                    {
                        // When the old group cannot be found the name is treated as not existing,
                        // so validation passes.
                        Log.WriteLogFile("GroupOperation : renameGroup is Null @ IsCurrentGroupdExistsInList");
                    }
                }
            }
            return isExists;
        }

        /// <summary>
        /// Runs on the background thread. It does the blocking request first, then switches to the
        /// UI thread to close the dialog or show an error based on the result and the error text
        /// returned.
        /// </summary>
        private void ValidateGroupOperation(string groupName)
        {
            try
            {
                bool isGroupOperationSucess = false;
                string groupOperationError = string.Empty;
                isGroupOperationSucess = GroupOperationPostRequest(groupName, ref groupOperationError);
                // Invoke blocks this thread until the UI work finishes. When there is no current
                // Application, the null-conditional skips the update entirely and the dialog stays
                // busy.
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                  {
                      try
                      {
                          if (isGroupOperationSucess)
                          {
                              UpdateNotificationForGroupOperation(groupName);
                              Mouse.OverrideCursor = null;
                              this.DialogResult = true;
                              this.Close();
                          }
                          else
                          {
                              switch (OperationType)
                              {
                                  case ContextMenuGroupOperation.CreateGroup:

                                      // The server error text is compared literally, so any other
                                      // wording falls through to the generic temporary-issue
                                      // message.
                                      if (groupOperationError == "Group name already exists")
                                      {
                                          ShowGroupError(GalviRio.Properties.strings.String_GroupAlreadyExists);
                                      }
                                      else if (groupOperationError == GalviRio.Properties.strings.Strings_NoTokenFound)
                                      {
                                          Log.WriteLogFile("Group creation failed due to " + GalviRio.Properties.strings.Strings_NoTokenFound);
                                          Mouse.OverrideCursor = null;
                                          // A missing token triggers logout. The dialog closes
                                          // without setting DialogResult, so the caller's
                                          // ShowDialog returns false.
                                          RemotePCMainUI.GetInstance.LogoutApplicationIncaseOfInvalidTokenValidation(false, ""); //Log out from application.
                                          Dispatcher.Invoke(() => { this.Close(); });
                                      }
                                      else
                                      {
                                          ShowGroupError(GalviRio.Properties.strings.String_TemporaryIssueTry);
                                      }
                                      break;
                                  case ContextMenuGroupOperation.RenameGroup:

                                      // Rename has its own server texts. "Old Group not found" is
                                      // shown as raw, unlocalized text.
                                      if (groupOperationError == "New Group is exist")
                                      {
                                          ShowGroupError(GalviRio.Properties.strings.String_GroupAlreadyExists);
                                      }
                                      else if (groupOperationError == "Old Group not found")
                                      {
                                          ShowGroupError("Old Group not found");
                                      }
                                      else
                                      {
                                          ShowGroupError(GalviRio.Properties.strings.String_TemporaryIssueTry);
                                      }
                                      break;
                                  case ContextMenuGroupOperation.DeleteGroup:

                                      // A group that no longer exists on the server is reported as
                                      // deleted. Any other failure gets a failure notification
                                      // instead of an inline error, because the delete layout has
                                      // no visible error field.
                                      if (groupOperationError == "Group does not exist")
                                      {
                                          UpdateNotificationForGroupOperation(groupName);
                                      }
                                      else
                                      {
                                          string Deletefailedmsg = "Delete " + groupName + " failed due to " + GalviRio.Properties.strings.String_TemporaryIssueTry;
                                          CommonMethods.GetInstance.DisplayNotification(Deletefailedmsg, true);
                                      }
                                      // Delete always closes with DialogResult true, whether it
                                      // succeeded or failed.
                                      Mouse.OverrideCursor = null;
                                      this.DialogResult = true;
                                      this.Close();
                                      break;
                              }
                          }
                      }
                      catch (Exception e){Log.WriteLogFile("GroupOperation : E @ ValidateGroupOperation 1 : " + e.ToString());}
                  });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ ValidateGroupOperation : " + ex.ToString());
            }
        }


        /// <summary>
        /// Success requires the request to be sent and the JSON response to carry status "OK" with
        /// code 200. groupOperationError is set only when sending fails, so a sent request with,
        /// say, status "ERROR" returns false with an empty error and leads to the generic
        /// temporary-issue message.
        /// </summary>
        private bool GroupOperationPostRequest(string groupName, ref string groupOperationError)
        {
            bool isGroupOperationUpdated = false;
            try
            {
                string postData = GetPostDataForGroupOperation(groupName);
                Log.WriteLogFile("GroupOperation : GroupOperationPostRequest postdata length : " + (postData?.Length ?? 0));
                // With empty post data no request is made and the method returns false with no
                // error text.
                if (!string.IsNullOrEmpty(postData))
                {
                    string url = GetUrlForGroupOperation();
                    bool sent = false;
                    string sResponse = string.Empty;
                    string sError = string.Empty;

                    // The using block disposes the WEBAPI instance right after the single post.
                    using (WEBAPI webapi = new WEBAPI(3000 * 10))//wait for 30 seconds
                    {
                        sent = webapi.ExecutePostURL(url, postData, ref sResponse, ref sError);
                    }
                    if (sent)
                    {
                        Log.WriteLogFile("GroupOperation : Group Operation API Success : " + sResponse);
                        GroupELementInfoClass groupELementInfo = null;
                        try
                        {
                            // An unparseable response leaves groupELementInfo null, and the
                            // null-conditional check below then treats it as failure.
                            groupELementInfo = JsonConvert.DeserializeObject<GroupELementInfoClass>(sResponse);
                        }
                        catch (Exception) { }
                        if (groupELementInfo?.status == "OK" && groupELementInfo.code == 200)
                        {
                            isGroupOperationUpdated = true;
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("GroupOperation : Group Operation API Failed : " + sError);
                        groupOperationError = sError;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ GroupOperationPostRequest : " + ex.ToString());
            }
            return isGroupOperationUpdated;
        }

        /// <summary>
        /// Builds an application/x-www-form-urlencoded body from the stored tokens and the
        /// operation's group fields, with each key and value URL-encoded. Create and rename include
        /// an mch field, and delete does not.
        /// </summary>
        private string GetPostDataForGroupOperation(string groupName)
        {
            string postData = string.Empty;
            try
            {
                // The second Read uses the value returned by the first as its key, so the
                // proxy_topic value depends on the stored user name.
                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string configAT = ConfigurationIniFile.GetInstance.Read(username, "AT");
                string configTokenAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

                string mch_uuid = string.Empty;
                //Common params for group item.
                switch (OperationType)
                {
                    case ContextMenuGroupOperation.CreateGroup:
                        postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(configTokenAT) + "&" +
                                    HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(configAT) + "&" +
                                    HttpUtility.UrlEncode("group_name") + "=" + HttpUtility.UrlEncode(groupName) + "&" +
                                    HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(mch_uuid);
                        break;
                    case ContextMenuGroupOperation.RenameGroup:
                        postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(configTokenAT) + "&" +
                                    HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(configAT) + "&" +
                                    HttpUtility.UrlEncode("oldgroup_name") + "=" + HttpUtility.UrlEncode(OldGroupName) + "&" +
                                    HttpUtility.UrlEncode("newgroup_name") + "=" + HttpUtility.UrlEncode(groupName) + "&" +
                                    HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(mch_uuid);
                        break;
                    case ContextMenuGroupOperation.DeleteGroup:
                        postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(configTokenAT) + "&" +
                                    HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(configAT) + "&" +
                                    HttpUtility.UrlEncode("group_name") + "=" + HttpUtility.UrlEncode(groupName);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ GetPostDataForGroupItem : " + ex.ToString());
            }
            //Append product code params
            postData = postData + SetupProductTypeMapping.GetInstance.AppendProductCode();
            return postData;
        }

        /// <summary>
        /// Maps the operation to its endpoint. An unhandled type returns an empty URL.
        /// </summary>
        private string GetUrlForGroupOperation()
        {
            string url = string.Empty;
            switch (OperationType)
            {
                case ContextMenuGroupOperation.CreateGroup:
                    url = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AddGroup);
                    break;
                case ContextMenuGroupOperation.RenameGroup:
                    url = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.RenameGroup);
                    break;
                case ContextMenuGroupOperation.DeleteGroup:
                    url = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.DeleteGroup);
                    break;
            }
            return url;
        }

        /// <summary>
        /// Builds the success notification from localized fragments. For example, a rename from "A"
        /// to "B" reads as the group word, then "A", the rename phrase and "B". Create also sets
        /// isCreatedByCurrentMachine.
        /// </summary>
        private void UpdateNotificationForGroupOperation(string groupName)
        {
            try
            {
                string displayMsg = "";
                if (OperationType == ContextMenuGroupOperation.CreateGroup)
                {
                    RemotePCMainUI.GetInstance.isCreatedByCurrentMachine = true;
                    displayMsg = GalviRio.Properties.strings.Strings_Group + " " + groupName + " " + GalviRio.Properties.strings.Strings_GroupCreate;
                }
                else if (OperationType == ContextMenuGroupOperation.RenameGroup)
                {
                    displayMsg = GalviRio.Properties.strings.Strings_Group + " " + OldGroupName + " " + GalviRio.Properties.strings.Strings_GroupRename + " " + groupName;
                }
                else if (OperationType == ContextMenuGroupOperation.DeleteGroup)
                {
                    displayMsg = GalviRio.Properties.strings.Strings_Group + " " + groupName + " " + GalviRio.Properties.strings.String_HasBeenDeleted;
                }
                CommonMethods.GetInstance.DisplayNotification(displayMsg, true);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("GroupOperation : E @ UpdateNotificationForGroupOperation : " + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Marks Return presses on the OK button as handled so elements further along the event
        /// route do not act on them.
        /// </summary>
        private void btnGroupOK_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
            }
        }
    }
}
