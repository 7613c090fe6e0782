/*
 * Edits the note attached to a host entry, capped at 50 characters after trimming. The constructor
 * copies the current text out of the owning SettingsNew window's EditNotesBox1. OKButton_Click
 * validates the edit and builds a JSON message. It passes that message to IniFile for
 * RPCSettings.ini, sets the global RPCMessageToHost event, writes the text back into EditNotesBox1
 * and closes. The local computer's entry gets a HOST_DETAILS_UPDATE message and any other entry
 * gets a MESSAGE_TO. The other handlers keep images out of the box, switch the cursor over the
 * buttons and let the window be dragged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Management;
using System.Threading;
using System.Windows.Interop;
using System.ServiceProcess;
using System.ComponentModel;
using System.Windows.Threading;
using ObriTo;
using ObriTo.Properties;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for NotesWindow.xaml
    /// </summary>
    public partial class NotesWindow : Window
    {
        /// <summary>
        /// The entry whose note is edited; its SelfComputer, MachineOS, MachineID and UserTopic
        /// values choose and fill the outgoing JSON.
        /// </summary>
        GroupListDataModel ClickedContextMenu;
        /// <summary>
        /// The owning window; its EditNotesBox1 is read once in the constructor and overwritten
        /// only after an accepted OK click.
        /// </summary>
        SettingsNew obj;
        private List<GroupListDataModel> completeList { get; set; }

        private string _notes;
        public string Notes { 
            get{
                return _notes;
            }
            set{
                _notes = value;
                UpdatePropertyChanged("Notes");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the event field is null, so nothing is raised.
        /// </summary>
        private void UpdatePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        ServerCommunicator newServerComm = new ServerCommunicator();
        
        public NotesWindow(GroupListDataModel _clickedContextmenu, SettingsNew obj)
        {
            this.obj = obj;
            // This setting applies to the whole process, so every WPF window in it switches to
            // software rendering, not only this one.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            SourceInitialized += new EventHandler(ObriTo.Common.WindowIconHelper.RemoveIcon);
            ClickedContextMenu = _clickedContextmenu;             
                  
                            
            // The starting text is trimmed, so leading and trailing blanks and the trailing
            // paragraph break of the parent's rich text box are dropped.
            TextRange contents = new TextRange(obj.EditNotesBox1.Document.ContentStart, obj.EditNotesBox1.Document.ContentEnd);
            String notesShown = contents.Text.Trim();
            string val = Utilities.ConvertFromBase64(ClickedContextMenu.Comments, "0");
            EditNotesBox.AppendText(notesShown);

            TextPointer tp = EditNotesBox.CaretPosition;
            tp = tp.DocumentEnd;
            EditNotesBox.CaretPosition = tp;
            EditNotesBox.Focus();

        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            bool Flag = new bool();
            TextRange contents = new TextRange(EditNotesBox.Document.ContentStart, EditNotesBox.Document.ContentEnd);
            string Json = string.Empty;
            string Editnote = contents.Text.Trim();
            // The limit counts trimmed characters: "  abc  " counts as 3, exactly 50 characters
            // are accepted and 51 are rejected.
            if (Editnote.Trim().Length > 50)
            {
                ResultDes.Visibility = System.Windows.Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.Notes_Should_1to50_char;  
                TextPointer ts = EditNotesBox.CaretPosition;
                ts = ts.DocumentEnd;
                EditNotesBox.CaretPosition = ts;
                EditNotesBox.Focus();
                
            }
            else
            {
                ResultDes.Visibility = System.Windows.Visibility.Collapsed;
                // Flag is passed by reference, and its value after the call decides below whether
                // the note is sent Base64-encoded or as a JSON-escaped string.
                string Base64EditedNote = Utilities.ConvertToBase64(Editnote.Trim(), ref Flag);

                IniFile clientWorkgrp = new IniFile("RPCSettings.ini");


                // The local machine's own entry is updated with HOST_DETAILS_UPDATE; any other
                // entry gets MESSAGE_TO, addressed by machine ID and user name.
                if (ClickedContextMenu.SelfComputer == Visibility.Visible)
                {

                    if (Flag)
                    {
                        Json = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"comments\":\"" + Utilities.ConvertToBase64(Editnote, ref Flag) + "\"}}";
                    }
                    else
                    {
                        Json = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"comments\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(Editnote) + "\"}}";
                    }
                    // The JSON is handed to IniFile.Write with the value read for
                    // "Username"/"DesktopIconClick" and the "MessageTo Broadcast" name, before the
                    // event below is set.
                    clientWorkgrp.Write(clientWorkgrp.Read("Username", "DesktopIconClick"), Json, "MessageTo Broadcast");
                   
                    try
                    {
                        // The event is in the Global namespace, so it is shared across sessions,
                        // and it is created non-signalled if it is absent. Because it is
                        // manual-reset, it stays signalled after Set until something resets it.
                        // Failures are only logged, so the note is still copied back and the
                        // window still closes.
                        EventWaitHandle EvtLaunch = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\" + "RPCMessageToHost");
                        EvtLaunch.Set();
                    }
                    catch (Exception ex)
                    { RPCSuiteLog.WriteLogFile(" E @ RPCMessageToHost event [" + ex.ToString() + "]"); }
                }
                else
                {
                    // A remote note goes as Base64 only when Flag is set and MachineOS equals the
                    // Mac value. Every other remote target gets JavaScriptStringEncode output,
                    // which escapes quotes and backslashes.
                    if (Flag && ClickedContextMenu.MachineOS == (int)GUZOSTYPE.Mac)//Mac
                    {
                        Json = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ClickedContextMenu.MachineID + "\",\"to_username\":\"" + ClickedContextMenu.UserTopic + "\",message_details: {\"type\":\"comments\",\"comments\":\"" + Utilities.ConvertToBase64(Editnote, ref Flag) + "\"}}";

                    }
                    else
                    {
                        Json = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ClickedContextMenu.MachineID + "\",\"to_username\":\"" + ClickedContextMenu.UserTopic + "\",message_details: {\"type\":\"comments\",\"comments\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(Editnote) + "\"}}";
                    }
                    clientWorkgrp.Write(clientWorkgrp.Read("Username", "DesktopIconClick"), Json, "MessageTo Broadcast");

                    try
                    {
                        EventWaitHandle EvtLaunch = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\" + "RPCMessageToHost");
                        EvtLaunch.Set();

                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile(" E @ RPCMessageToHost event1 [" + ex.ToString() + "]");
                    }
                    // Blocks the UI thread for one second before the window closes; the
                    // local-machine branch has no such pause.
                    Thread.Sleep(1000);
                }
            }
            // ResultDes is collapsed only when the length check passed, so a rejected note leaves
            // the parent box untouched and the dialog open.
            if (ResultDes.Visibility == System.Windows.Visibility.Collapsed)
            {
                // The parent's box is cleared and refilled with the trimmed plain text, which
                // drops any formatting it held.
                obj.EditNotesBox1.Document.Blocks.Clear();
                obj.EditNotesBox1.AppendText(Editnote);
                this.Close();
            }
        }

        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application; the change is skipped while the
        /// window's Cursor is Wait.
        /// </summary>
        private void OKButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void OKButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void KeyCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void KeyCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void EditNotesBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextRange check = new TextRange(EditNotesBox.Document.ContentStart, EditNotesBox.Document.ContentEnd);
            String Check = check.Text.Trim();
            // Exactly 50 characters matches neither this test nor the next, so the message keeps
            // whatever visibility it had. Below 50 it is hidden, but the clipboard-image branch
            // can still run.
            if (Check.Trim().Length < 50)
            {
                ResultDes.Visibility = System.Windows.Visibility.Collapsed;
                EditNotesBox.Focus();
            }
            if (Check.Trim().Length > 50)
            {
                ResultDes.Visibility = System.Windows.Visibility.Visible;
                ResultDes.Text =ObriTo.Properties.strings.Notes_Should_1to50_char;
                TextPointer tp = EditNotesBox.CaretPosition;
                tp = tp.DocumentEnd;
                EditNotesBox.CaretPosition = tp;
                EditNotesBox.Focus();
            }
            else if (Clipboard.ContainsImage())
            {
                ResultDes.Visibility = System.Windows.Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.Image_not_saved;
                Thread.Sleep(1000);
                ResultDes.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        private void EditNotesBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Clearing the clipboard stops the same image from being pasted again; the message
            // stays until a later text change hides it.
            if (Clipboard.ContainsImage())
            {
                ResultDes.Visibility = System.Windows.Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.Image_not_saved;
                Clipboard.Clear();
            }
            // IsKeyUp is true for a Ctrl key that is not held, so this test passes unless both
            // Ctrl keys are down.
            if (e.KeyboardDevice.IsKeyUp(Key.LeftCtrl) || e.KeyboardDevice.IsKeyUp(Key.RightCtrl))
            {
                if (e.Key == Key.V)
                {
                    if (Clipboard.GetData("Text") != null)
                    {
                        // Setting the clipboard to its own plain text replaces every other format
                        // it held, so a later paste brings in text only.
                        Clipboard.SetText((string)Clipboard.GetData(DataFormats.Text), TextDataFormat.Text); 
                    }
                    else
                        e.Handled = true;
                }
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed; the exception is logged
                // and the window stays as it was.
                this.DragMove();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Renamehost Window Drag [" + ex.ToString() + "]");
            }
        }

        private void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult already closes it and
            // reports false to the caller.
            this.DialogResult = false;
            Close();
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same clipboard clean-up as EditNotesBox_KeyUp, but from the context menu
            // and with a fixed message instead of the localized resource.
            if (Clipboard.ContainsImage())
            {
                ResultDes.Visibility = System.Windows.Visibility.Visible;
                ResultDes.Text = "Image will not be saved!!";
                Clipboard.Clear();
            }
            if (Clipboard.GetData("Text") != null)
            {
                Clipboard.SetText((string)Clipboard.GetData(DataFormats.Text), TextDataFormat.Text);
            }
            else
            { 
                e.Handled = true;
            }
        }

        private void RichTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only the Bitmap format is cancelled; text pastes go ahead as usual.
            if (e.FormatToApply == "Bitmap")
            {
                e.CancelCommand();
            }
        }
    }
}
