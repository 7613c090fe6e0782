/*
 * Shows an invitation text in an editable rich text box and lets the user copy it, email it or
 * save it for the next time the window opens. The constructor builds a fixed introductory
 * paragraph from resource strings and shortens long button labels. When a saved message file
 * exists under App.dataPath, it loads that file through GetCustomDocument, which turns pieces
 * naming the invitation site into clickable links. SaveMessage_Click writes the box's plain text
 * back to that same file, so the links are rebuilt from text on each load. Copy and save show a
 * status line, and a DispatcherTimer later clears it through ChangeButtontext.
 */
using ObriTo;
using ObriTo.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for Inviteuser.xaml
    /// </summary>
    public partial class Inviteuser : Window
    {
        public Inviteuser()
        {


            // An exception from any step below is logged and skips the remaining steps, so a
            // failure while building the text can leave labels untruncated and the saved message
            // unloaded.
            try
            {



                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                InitializeComponent();

                // Add more content to the flow document wrapper.
                InvitePar.Inlines.Add(Properties.strings.Text1);
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(Properties.strings.Text2);
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(Properties.strings.Text3);
                InvitePar.Inlines.Add(Hyperlink);
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(Properties.strings.Text4);
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(Properties.strings.Text5);
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(Properties.strings.Text6);
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(Properties.strings.Text7);
                InvitePar.Inlines.Add(new LineBreak());
                InvitePar.Inlines.Add(Properties.strings.Text8);

                InviteFlowDoc.Blocks.Add(InvitePar);

                // Labels longer than 19 characters are cut to 17 and "..." is added, giving 20 in
                // all, so a 25-character label loses its last 8 characters; the tooltip is then
                // set from a resource string.
                if (ClipBoard.Content.ToString().Length > 19)
                {
                    ClipBoard.Content = ClipBoard.Content.ToString().Substring(0, 17) + "...";
                    ClipBoard.ToolTip = Properties.strings.String_CopyToClipBoard1;
                }
                else
                {
                    ClipBoard.Content = ClipBoard.Content;
                }

                // Same shortening with a limit of 15: a longer label keeps 13 characters plus
                // "...", and SaveMessage below uses the same numbers.
                if (SendbyEmail.Content.ToString().Length > 15)
                {
                    SendbyEmail.Content = SendbyEmail.Content.ToString().Substring(0, 13) + "...";
                    SendbyEmail.ToolTip = Properties.strings.String_SendByEmail;
                }
                else
                {
                    SendbyEmail.Content = SendbyEmail.Content;
                }

                if (SaveMessage.Content.ToString().Length > 15)
                {
                    SaveMessage.Content = SaveMessage.Content.ToString().Substring(0, 13) + "...";
                    SaveMessage.ToolTip = Properties.strings.String_Savemessage;
                }
                else
                {
                    SaveMessage.Content = SaveMessage.Content;
                }

                SourceInitialized += new EventHandler(ObriTo.Common.WindowIconHelper.RemoveIcon);


                // Each line is rejoined with Environment.NewLine, so the text handed to
                // GetCustomDocument keeps the saved line breaks.
                string text = string.Empty;

                // Without a saved file the box keeps the content it starts with.
                if (System.IO.File.Exists(App.dataPath + "AttendedInviteUser.txt"))
                {
                    InviteBox.Document.Blocks.Clear();
                    var lines = File.ReadLines(App.dataPath + "AttendedInviteUser.txt");
                    foreach (string line in lines)
                    {
                        text += line + Environment.NewLine;
                    }
                    InviteBox.Document = GetCustomDocument(text);
                }

            }
            catch (Exception e)
            {

                RPCSuiteLog.WriteLogFile("Exception @ Inviteuser [" + e.ToString() + "]");

            }
        }

        /// <summary>
        /// Rebuilds a one-paragraph document from plain text by splitting only on spaces, so line
        /// breaks stay inside pieces and are carried into the inlines, and each piece is followed
        /// by a space. If anything throws before the paragraph is added, the returned document has
        /// no blocks.
        /// </summary>
        private static FlowDocument GetCustomDocument(string Text)
        {
            FlowDocument doc = new FlowDocument();
            try
            {
                Paragraph par = new Paragraph();

                par.Margin = new Thickness(0);


                foreach (var item in Text.Split(' ').ToList())
                {

                    if (item.Contains("attended.invite.example"))
                    {
                        // 8 is the length of ".example", so Url runs from the piece's start
                        // through its first ".example". Any text before the site name, such as a
                        // line break kept by the space split, stays in Url and in the link GetUrl
                        // builds.
                        int index = item.IndexOf(".example");

                        if (index >= 0)
                        {
                            string Url = item.Substring(0, index + 8);
                            string link = GetUrl(Url);
                            Hyperlink myEmail = new Hyperlink();

                            myEmail.IsEnabled = true;
                            // An empty decoration collection removes the default hyperlink
                            // underline.
                            myEmail.TextDecorations = new TextDecorationCollection();

                            // Set the text displayed in myEmail, which is inserted as a inline element.
                            myEmail.Inlines.Add(Url);

                            // Set NavigatUri, the property for a link
                            myEmail.NavigateUri = new Uri(link);
                            // Adding a handler
                            myEmail.RequestNavigate += (sender, args) =>
                            {
                                // Use Process.Star() to start any application associated with a specific URI.
                                System.Diagnostics.Process.Start(args.Uri.ToString());
                            };
                            // Adding a mouse down event handler
                            myEmail.MouseLeftButtonDown += Clicklink_MouseLeftButtonDown;
                            // Besides RequestNavigate, which opens the built link, a left press
                            // also opens the site root through Clicklink_MouseLeftButtonDown. The
                            // hover handlers switch the application-wide cursor.
                            myEmail.MouseEnter += link_MouseEnter;
                            myEmail.MouseLeave += link_MouseLeave;

                            par.Inlines.Add(myEmail);
                            // The tail starts right after ".example": "attended.invite.example/x"
                            // adds "/x", and a piece ending at ".example" adds an empty tail.
                            try
                            {
                                par.Inlines.Add(item.Substring(index + 8));

                            }
                            catch (Exception e)
                            {

                                RPCSuiteLog.WriteLogFile("Exception @ Adding hypelink [" + e.ToString() + "]");

                            }
                        }
                    }
                    else
                    {
                        par.Inlines.Add(item);

                    }
                    par.Inlines.Add(" ");
                }
                doc.Blocks.Add(par);

            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetCustomDocument [" + e.ToString() + "]");
            }
            return doc;


        }
        /// <summary>
        /// Leave sets an explicit arrow rather than clearing Mouse.OverrideCursor, so the override
        /// stays in effect until something else changes it.
        /// </summary>
        private static void link_MouseLeave(object sender, MouseEventArgs e)
        {

            try
            {
                Mouse.OverrideCursor = Cursors.Arrow;

            }
            catch (Exception)
            { }
        }

        private static void link_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand;

            }
            catch (Exception)
            { }
        }

        private static void Clicklink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                System.Diagnostics.Process.Start(@"https://attended.invite.example/");

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Puts key into the site address after "#q=". If formatting throws, the result is an empty
        /// string.
        /// </summary>
        private static string GetUrl(string key)
        {

            try
            {
                return string.Format(@"https://attended.invite.example/#q={0}", key);

            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the box's plain text, without hyperlink formatting, to the file the constructor
        /// reads, and FileMode.Create replaces any earlier save. The status line then shows the
        /// saved message until the timer clears it ten seconds later.
        /// </summary>
        private void SaveMessage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (FileStream fileStream = new FileStream(App.dataPath + "AttendedInviteUser.txt", FileMode.Create))
                {
                    // StreamWriter with Encoding.UTF8 writes a byte order mark, and WriteLine
                    // appends a line break after the text.
                    using (StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
                    {
                        TextRange textRange = new TextRange(InviteBox.Document.ContentStart, InviteBox.Document.ContentEnd);
                        streamWriter.WriteLine(textRange.Text);
                    }
                }
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
                timer.Tick += ChangeButtontext;
                timer.Start();
                Placeholder.Text = Properties.strings.String_MessageSaved;

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SaveMessage_Click [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// The hover handlers for the three buttons set the application-wide Mouse.OverrideCursor
        /// to a hand on enter and an arrow on leave, and they ignore any errors.
        /// </summary>
        private void SaveMessage_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
            }
        }

        private void SaveMessage_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            catch (Exception ex)
            {
            }
        }

        private void SendbyEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextRange textRange = new TextRange(InviteBox.Document.ContentStart, InviteBox.Document.ContentEnd);

                // Opens the default mail handler with an empty recipient, a fixed subject and the
                // box's plain text as the body. Uri.EscapeUriString percent-encodes spaces and
                // line breaks so they survive in the mailto URI.
                Process.Start(Uri.EscapeUriString(string.Format("mailto:{0}?Subject={1}&Body={2}", "", "CalvaBex Attended Access Invitation", textRange.Text)));


            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SendbyEmail_Click [" + ex.ToString() + "]");
            }

        }

        private void SendbyEmail_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            catch (Exception ex)
            {
            }
        }

        private void SendbyEmail_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
            }
        }

        private void ClipBoard_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            catch (Exception ex)
            {
            }
        }

        private void ClipBoard_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
            }
        }

        private void ClipBoard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextRange textRange = new TextRange(InviteBox.Document.ContentStart, InviteBox.Document.ContentEnd);
                // SetDataObject places the plain text on the clipboard, and the status line shows
                // the copied message until the timer clears it ten seconds later.
                Clipboard.SetDataObject(textRange.Text);
                Placeholder.Text = Properties.strings.String_CopiedToClipboard;
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
                timer.Tick += ChangeButtontext;
                timer.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ClipBoard_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Tick handler for the timers started by save and copy; it empties the status line.
        /// </summary>
        private void ChangeButtontext(object sender, EventArgs e)
        {
            try
            {
                Placeholder.Text = string.Empty;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A click and a left press on the Hyperlink inline both open the site root, not a query
        /// link.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(@"https://attended.invite.example/");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Hyperlink_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        private void Hyperlink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(@"https://attended.invite.example/");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Hyperlink_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Same hover cursor pattern as the buttons above.
        /// </summary>
        private void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand;

            }
            catch (Exception)
            { }
        }

        private void Hyperlink_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Arrow;

            }
            catch (Exception)
            { }
        }
    }
}
