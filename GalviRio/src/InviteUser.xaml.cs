/*
 * Shows an editable invitation message in a rich text box and lets the user copy it, save it, or
 * send it through the default mail client. On opening, a previously saved message from the
 * configuration folder is loaded and rebuilt so the attended-access domain appears as a clickable
 * link; otherwise a default message is assembled from localized strings. Saving, copying and
 * emailing all take the plain text of the whole document, so link formatting is never stored.
 * Copying swaps the button for a confirmation label, which a five-second timer swaps back.
 */
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GalviRio
{
    public partial class InviteUser : Window
    {
        /// <summary>
        /// Created on each copy and set back to null when it fires.
        /// </summary>
        System.Windows.Threading.DispatcherTimer objCopyLabelToBtnTimer;
        public InviteUser()
        {
            // ProcessRenderMode applies to every window in the process, not just this one.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            try
            {
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                string objPath = RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath() + "AttendedInviteUser.txt";
                if (File.Exists(objPath))
                {
                    rtbInviteBox.Document.Blocks.Clear();
                    string strData = string.Empty;
                    foreach (var item in File.ReadLines(objPath))
                    {
                        // Rejoins the file's lines with newlines. GetCustomDocument splits only on
                        // spaces, so these newlines stay inside words and survive the rebuild.
                        strData = strData + item + Environment.NewLine;
                    }
                    // TrimEnd removes every trailing CR and LF character, including the newline
                    // that btnSaveMessage_Click writes and any blank trailing lines.
                    rtbInviteBox.Document = GetCustomDocument(strData.TrimEnd(Environment.NewLine.ToCharArray()));

                }
                else
                {
                    SetDefaultContent();

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ InviteAttendedUser [" + ex.ToString() + "]");
            }
        }
        private void btnCloseInviteUser_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextRange textRange = new TextRange(rtbInviteBox.Document.ContentStart, rtbInviteBox.Document.ContentEnd);
                // Every occurrence of the Attended URL in the copied text is replaced by the
                // AttendedPage URL. The document shown on screen is unchanged.
                Clipboard.SetText(textRange.Text.Replace(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Attended), SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AttendedPage)), TextDataFormat.UnicodeText);

                btnCopy.Visibility = Visibility.Hidden;
                lblCopied.Visibility = Visibility.Visible;
                // The copy button is hidden until the timer fires, so a second click cannot start
                // another timer meanwhile.
                objCopyLabelToBtnTimer = new System.Windows.Threading.DispatcherTimer();
                objCopyLabelToBtnTimer.Interval = TimeSpan.FromSeconds(5);
                objCopyLabelToBtnTimer.Tick += ChangeButtontext;
                objCopyLabelToBtnTimer.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ ClipBoard_Click [" + ex.ToString() + "]");
            }
        }
        private void btnSaveMessage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // FileMode.Create truncates an existing message file before writing.
                using (FileStream fs = new FileStream(RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath() + "AttendedInviteUser.txt", FileMode.Create))
                {
                    // Create a StreamWriter to write the text to the file
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        TextRange textRange = new TextRange(rtbInviteBox.Document.ContentStart, rtbInviteBox.Document.ContentEnd);
                        // WriteLine adds a trailing newline, which the constructor trims off when
                        // loading.
                        sw.WriteLine(textRange.Text);
                    }
                }
                ((System.Windows.Media.Animation.Storyboard)this.Resources["sbFadeAnimation"]).Begin(txtDisplayMessage);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ SaveMessage_Click [" + ex.ToString() + "]");
            }
        }

        private void btnSendbyEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Each guard returns before the message is built: the first when the network check
                // fails, the second when the account needs an upgrade.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }
                TextRange textRange = new TextRange(rtbInviteBox.Document.ContentStart, rtbInviteBox.Document.ContentEnd);

                string subject = "RemotePC Attended Access Invitation";
                string body = textRange.Text;

                // Encode the subject and body
                string encodedSubject = Uri.EscapeDataString(subject);
                // EscapeDataString percent-encodes spaces, line breaks and ampersands, so the
                // whole body stays one mailto parameter.
                string encodedBody = Uri.EscapeDataString(body);

                // Create the mailto URL
                string mailtoUrl = $"mailto:?Subject={encodedSubject}&Body={encodedBody}";
                Console.WriteLine("Mailto URL: " + mailtoUrl);

                // Open the default email client
                System.Diagnostics.Process.Start(mailtoUrl);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ SendbyEmail_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Shared by the link span in the default content and by the links rebuilt from a saved
        /// message. Any error is swallowed.
        /// </summary>
        private void spanAttendedLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AttendedPage));

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Called only when no saved message exists. It fills the paragraph declared in the
        /// window's markup and appends it to the flow document.
        /// </summary>
        private void SetDefaultContent()
        {
            pgInviteParagraph.Inlines.Add(strings.Text1);
            pgInviteParagraph.Inlines.Add(new LineBreak());
            pgInviteParagraph.Inlines.Add(new LineBreak());
            pgInviteParagraph.Inlines.Add(strings.Text2);
            pgInviteParagraph.Inlines.Add(new LineBreak());
            pgInviteParagraph.Inlines.Add(new LineBreak());
            Span objSpanLine = new Span();
            objSpanLine.Inlines.Add(new Run { Text = strings.Text3 + " " });
            // ARGB 255, 0, 113, 188 is an opaque blue that marks the link text.
            objSpanLine.Inlines.Add(new Run { Text = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Attended), Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 113, 188)) });
            objSpanLine.Cursor = Cursors.Hand;
            objSpanLine.MouseLeftButtonDown += spanAttendedLink_MouseLeftButtonDown;
            pgInviteParagraph.Inlines.Add(objSpanLine);
            pgInviteParagraph.Inlines.Add(new LineBreak());
            pgInviteParagraph.Inlines.Add(new LineBreak());
            pgInviteParagraph.Inlines.Add(strings.Text4);
            pgInviteParagraph.Inlines.Add(new LineBreak());
            pgInviteParagraph.Inlines.Add(new LineBreak());
            pgInviteParagraph.Inlines.Add(strings.Text5 + strings.Text6);
            pgInviteParagraph.Inlines.Add(new LineBreak());
            pgInviteParagraph.Inlines.Add(new LineBreak());
            pgInviteParagraph.Inlines.Add(strings.Text7);
            pgInviteParagraph.Inlines.Add(new LineBreak());
            // Text8 is a format string whose placeholder receives the product name.
            pgInviteParagraph.Inlines.Add(string.Format(strings.Text8, ProductInfo.Name));
            fdInviteFlowDocument.Blocks.Add(pgInviteParagraph);
        }
        /// <summary>
        /// Splits the text on single spaces and re-adds one space between pieces, so the original
        /// spacing is kept. Inside any piece containing the domain, only the domain becomes a
        /// clickable span.
        /// </summary>
        private FlowDocument GetCustomDocument(string Text)
        {
            FlowDocument flowDocument = new FlowDocument();

            try
            {

                Paragraph para = new Paragraph();
                para.Margin = new Thickness(0, 0, 0, 0);

                // Consecutive spaces yield empty words. Each empty word is re-added with its
                // separator, so runs of spaces survive.
                List<string> words = Text.Split(' ').ToList();
                for (int i = 0; i < words.Count; i++)
                {
                    var word = words[i];


                    // The domain is the product name in lower case, e.g. "attended.<name>.com".
                    // Only the domain itself becomes the link: text before it in the same word is
                    // kept as plain text, and text after ".com" is handled below.
                    if (word.Contains("attended." + ProductInfo.Name.ToLower() + ".com"))
                    {
                        // Ordinal search finds only the first occurrence in a word. Any later
                        // repeat stays inside the plain suffix text.
                        int start = word.IndexOf("attended." + ProductInfo.Name.ToLower() + ".com", StringComparison.Ordinal);
                        if (start > 0)
                        {
                            para.Inlines.Add(word.Substring(0, start));
                        }

                        Span objSpan = new Span();
                        objSpan.IsEnabled = true;
                        objSpan.TextDecorations = new TextDecorationCollection { };
                        objSpan.Inlines.Add(new Run { Text = "attended." + ProductInfo.Name.ToLower() + ".com", Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 113, 188)) });
                        objSpan.Cursor = Cursors.Hand;
                        objSpan.MouseLeftButtonDown += spanAttendedLink_MouseLeftButtonDown;
                        para.Inlines.Add(objSpan);

                        try
                        {
                            // The search starts at the domain, whose own text contains ".com", so
                            // this finds the end of the domain.
                            int index = word.IndexOf(".com", start, StringComparison.Ordinal);
                            // Index+4 skips ".com" only. For "attended.x.com/abc" the index is
                            // 10, so the text from position 14 ("/abc") is kept.
                            if (index >= 0 && index + 4 < word.Length)
                            {
                                para.Inlines.Add(word.Substring(index + 4));
                            }

                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception @ Adding splink [" + ex.ToString() + "]");
                        }
                    }
                    else
                    {
                        para.Inlines.Add(word);
                    }
                    // A space is added after every piece except the last, matching the split
                    // exactly.
                    if (i < words.Count - 1)
                    {
                        para.Inlines.Add(" ");
                    }
                }
                flowDocument.Blocks.Add(para);
            }
            catch (Exception ex)
            {
                // The paragraph is added only after the loop finishes, so any exception returns an
                // empty document.
                Log.WriteLogFile("Exception @ GetCustomDocument [" + ex.ToString() + "]");
            }
            return flowDocument;
        }
        /// <summary>
        /// Stopping the timer makes it fire only once, then the copy button comes back and the
        /// label hides.
        /// </summary>
        private void ChangeButtontext(object sender, EventArgs e)
        {
            try
            {

                (sender as System.Windows.Threading.DispatcherTimer)?.Stop();
                btnCopy.Visibility = Visibility.Visible;
                lblCopied.Visibility = Visibility.Hidden;
                objCopyLabelToBtnTimer = null;
            }
            catch (Exception)
            {

            }
        }
    }
}
