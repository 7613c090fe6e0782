/*
 * Floating WPF toolbar that drives a whiteboard drawn elsewhere. Each button or list change
 * updates five string fields (state, tool, pen_color, pen_width, eraser_width). It then rebuilds
 * them into a one-line JSON message, writes that through IniFile on RPCSettings.ini, and sets a
 * named global event so a waiting reader can pick the message up. Tool codes are "1" cursor, "2"
 * pen, "3" eraser, "4" clear and "5" close; state is "0" at load and while HideToggleButton is
 * unchecked, "1" otherwise. The event name comes from the host description given to the
 * constructor, Base64-encoded on request, and static members track host descriptions and open
 * toolbars across the process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Pipes;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

using Brushes = System.Windows.Media.Brushes;

namespace ObriTo
{
    public partial class WhiteBoardToolbar : Window
    {
        /// <summary>
        /// Shared by every toolbar in the process; ViewerToolbarExist adds to it and the close
        /// paths remove from it. Entries compare as exact strings, so one description in Base64 and
        /// in plain form counts as two entries.
        /// </summary>
        public static List<String> HostDescription = new List<String>();
        /// <summary>The open viewer toolbars by host description (as registered by the suite).</summary>
        public static Dictionary<string, WhiteBoardToolbar> ViewerWhiteboardToolbarThreadDict = new Dictionary<string, WhiteBoardToolbar>();
        /// <summary>
        /// Checks and registers in one step: the first call for a description adds it and returns
        /// false, later calls return true until it is removed. Removal passes the title text
        /// through ConvertToBase64, so callers must register that same form for the entry to be
        /// cleared when the toolbar closes.
        /// </summary>
        public static bool ViewerToolbarExist(string HostDesc)
        {
            if (HostDescription.Contains(HostDesc))
            {
                return true;
            }
            else
            {
                HostDescription.Add(HostDesc);
                return false;
            }
        }

        /// <summary>
        /// Unregisters this toolbar's host. The title text is stripped of surrounding parentheses
        /// and passed through ConvertToBase64, so the key removed is the converted form.
        /// </summary>
        public void RemoveHostDescription()
        {
            // Trim drops only leading and trailing parentheses, so a title "(PC1)" yields "PC1"
            // while parentheses inside the text stay.
            ViewerHostDesc = Hostdesc.Text.Trim(new Char[] { '(', ')' });
            bool is64 = false;
            HostDescription.Remove(GalviRio.UnicodeConversionUtility.GetInstance.ConvertToBase64(ViewerHostDesc));
        }

        /// <summary>
        /// One IniFile on RPCSettings.ini is reused by every handler to write the whiteboard
        /// message.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Name of the system-wide event set after each write; it is assigned once in the
        /// constructor.
        /// </summary>
        string DrawEvent = string.Empty;
        string whiteBoardViewerMsg = string.Empty;

        /// <summary>
        /// Current values of the five message fields, kept as strings and resent together in every
        /// message. The defaults of pen width 8 and eraser width 20 match the fourth entries of
        /// sizeItemList and eraserSizeItemList.
        /// </summary>
        private string state = "1";
        private string tool = "1";
        private string pen_color = "0";
        private string pen_width = "8";
        private string eraser_width = "20";

        public string ViewerHostDesc = string.Empty;
        public string CoreViewerPid = string.Empty;

        /// <summary>
        /// Builds the UI and derives DrawEvent from Hostdesc; no message is sent until
        /// Window_Loaded.
        /// </summary>
        public WhiteBoardToolbar(string Hostdesc, string PID, string flag5)
        {
            // ProcessRenderMode is process-wide, so every WPF window in the process renders in
            // software from here on.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();

            // Long labels are shortened and the full text moved to the tooltip, e.g. a five-letter
            // pen label becomes its first two letters plus "...". DrawGroup_Click depends on this,
            // reading the tooltip whenever a label contains "...". The limit is 3 characters for
            // the pen label and 6 for cursor and eraser.
            if (PenText.Text.Length > 3)
            {
                PenText.Text = PenText.Text.Substring(0, 2) + "...";
                PenText.ToolTip = GalviRio.Properties.strings.String_Pen;
            }
            else
            {
                PenText.Text = PenText.Text;
            }
            if (CursorText.Text.Length > 6)
            {
                CursorText.Text = CursorText.Text.Substring(0, 3) + "...";
                CursorText.ToolTip = GalviRio.Properties.strings.String_Cursor;
            }
            else
            {
                CursorText.Text = CursorText.Text;
            }
            if (Erasertext.Text.Length > 6)
            {
                Erasertext.Text = Erasertext.Text.Substring(0, 3) + "...";
                Erasertext.ToolTip = GalviRio.Properties.strings.String_Eraser;
            }
            else
            {
                Erasertext.Text = Erasertext.Text;
            }
            // RemoveIcon runs on SourceInitialized, the point at which the window's native handle
            // exists.
            this.SourceInitialized += new System.EventHandler(ObriTo.Common.WindowIconHelper.RemoveIcon);
            new IniFile("RPCSettings.ini");
            string Status = string.Empty;

            // With flag5 "1" the description is replaced by the Base64 of its UTF-8 bytes, e.g.
            // "ab" becomes "YWI=", and the event name below is built from that form.
            if (flag5 == "1")
            {
                Hostdesc = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(Hostdesc));
            }
            // Every signal goes to this name; for host "PC1" with flag "0" it is
            // Global\PC1_RPCDrawEvent. The Global\ prefix places the event in the global kernel
            // namespace, visible across sessions.
            DrawEvent = @"Global\" + Hostdesc + "_RPCDrawEvent";
            // The lists are bound after InitializeComponent so the controls exist; the selected
            // indexes and items read later refer to these lists.
            SizeList.ItemsSource = sizeItemList;
            colorList.ItemsSource = solidColorList;
            EraserSizeList.ItemsSource = eraserSizeItemList;
        }

        /// <summary>
        /// The form GalviRio opens the toolbar with for a host older than the whiteboard toolbox:
        /// the viewer is reached through the settings file and the draw event named after the host
        /// description, Base64 (flag5 "1") when the description has special characters.
        /// </summary>
        public WhiteBoardToolbar(string Hostdesc, bool isHostSupportWhiteboardMsgTo, string hostMachineID, bool isPerformanceHost)
            : this(Hostdesc, string.Empty, GalviRio.UnicodeConversionUtility.GetInstance.IsSpecialCharacter(Hostdesc) ? "1" : "0")
        {
        }

        /// <summary>Tells the viewer that the whiteboard collaboration ends (tool "5").</summary>
        public void SendWhiteBoardCloseMessage()
        {
            // Sends the same tool "5" message as the close button and Closed handler, but leaves
            // the window open and the static registries untouched.
            state = "1";
            tool = "5";
            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
            // Opens the named event, creating it unsignalled if it does not exist yet, and sets
            // it; as a manual-reset event it stays signalled until something resets it.
            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();
        }

        /// <summary>Disables the toolbar's controls until EnableInteraction.</summary>
        public void BlockInteraction()
        {
            this.IsEnabled = false;
        }

        /// <summary>
        /// Window-level IsEnabled re-enables child controls, except those disabled locally such as
        /// Capture and Clear.
        /// </summary>
        public void EnableInteraction()
        {
            this.IsEnabled = true;
        }

        /// <summary>Puts the toolbar back at the bottom-right of the work area.</summary>
        public void DisplayAtRightCornerBottom()
        {
            // The right edge is kept 30 DIPs in from the work area; e.g. work area right 1920 and
            // width 400 give Left 1490. The bottom sits flush with the work area's bottom edge.
            System.Windows.Rect r = SystemParameters.WorkArea;
            this.Left = r.Right - this.Width - 30;
            this.Top = r.Bottom - this.Height;
            // Activate brings the toolbar to the foreground after moving it.
            Activate();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Same placement as DisplayAtRightCornerBottom, applied when the window first loads.
            System.Windows.Rect r = SystemParameters.WorkArea;
            this.Left = r.Right - this.Width - 30;
            this.Top = r.Bottom - this.Height;

            // The first message carries state "0" with the cursor tool, the same state
            // HideToggleButton_Unchecked sends.
            state = "0";
            tool = "1";

            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

            // The message is written before the event is set, so anything woken by the signal
            // finds the new values already in the file.
            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();
        }


        private void DrawGroup_Click(object sender, RoutedEventArgs e)
        {
            // Choosing any tool enables Capture and Clear and checks HideToggleButton, so the
            // toggle matches the state "1" sent below.
            Capture.IsEnabled = true;
            Clear.IsEnabled = true;

            HideToggleButton.IsChecked = true;

            // Assumes the clicked RadioButton's content is a Border holding a StackPanel whose
            // second child is the label TextBlock; any other layout makes these casts throw.
            System.Windows.Controls.RadioButton senderbtn = (sender as System.Windows.Controls.RadioButton);

            System.Windows.Controls.Border bordercontent = (System.Windows.Controls.Border)senderbtn.Content;
            System.Windows.Controls.StackPanel canvascontainer = (System.Windows.Controls.StackPanel)bordercontent.Child;
            TextBlock senderTextblk = (System.Windows.Controls.TextBlock)canvascontainer.Children[1];
            // The label is matched against the localized names; a shortened label contains "...",
            // so its tooltip with the full name is used instead.
            string tooltiptext = senderTextblk.Text.ToString();
            if (tooltiptext.Contains("..."))
            {
                tooltiptext = senderTextblk.ToolTip.ToString();
            }

            if (tooltiptext == GalviRio.Properties.strings.String_Cursor)
            {
                // Only the chosen tool's border, plus its drop-down border for pen and eraser,
                // gets the highlight colour #71c4e0; the others are made transparent.
                CursorBorder.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#71c4e0"));
                PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                state = "1";
                tool = "1";
                whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

                ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

                EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
                DrawingEventHandle.Set();
            }
            else if (tooltiptext == GalviRio.Properties.strings.String_Pen)
            {
                CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenBorder.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#71c4e0"));
                EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                PenDropDownButtonBorder.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#71c4e0"));
                EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                state = "1";
                tool = "2";

                // pen_color is the selected index into solidColorList, not a colour value; with no
                // selection SelectedIndex is -1 and "-1" is sent. The width is read only when a
                // size is selected; otherwise the previous pen_width stays.
                pen_color = colorList.SelectedIndex.ToString();
                var item = (SizeItem)SizeList.SelectedItem;
                if (item != null)
                {
                    pen_width = item.value.ToString();
                }
                whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

                ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

                EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
                if (DrawingEventHandle != null) DrawingEventHandle.Set();
            }
            else if (tooltiptext == GalviRio.Properties.strings.String_Eraser)
            {
                CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserBorder.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#71c4e0"));

                PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserDropDownBorder.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#71c4e0"));

                state = "1";
                tool = "3";

                // The eraser width likewise keeps its previous value when nothing is selected; the
                // pen fields are resent unchanged.
                var item = (SizeItem)EraserSizeList.SelectedItem;
                if (item != null)
                {
                    eraser_width = item.value.ToString();
                }
                whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

                ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

                EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
                DrawingEventHandle.Set();
            }
        }

        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            // The capture starts at the work area's top-left, while its size is the full primary
            // screen, both converted from DIPs to device pixels with the window's DPI matrix. For
            // example, 1920×1080 DIPs at 125% (M11 = M22 = 1.25) give a 2400×1350 bitmap.
            var r = System.Windows.SystemParameters.WorkArea;
            double toolbarleft = r.Left;
            double toolbartop = r.Top;
            double screenwidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double screenheight = System.Windows.SystemParameters.PrimaryScreenHeight;
            // PresentationSource.FromVisual returns null for a visual not connected to a source,
            // so this needs the window shown.
            System.Windows.Media.Matrix toDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.FileName = "RPCWhiteboard";
            saveFileDialog1.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";
            // format stays PNG, so the file is PNG-encoded whichever filter or extension is
            // chosen.
            ImageFormat format = ImageFormat.Png;

            using (Bitmap bmp = new Bitmap((int)Math.Round(screenwidth * toDevice.M11), (int)Math.Round(screenheight * toDevice.M22)))
            {
                using (Graphics graphic = Graphics.FromImage(bmp))
                {
                    // The screen is copied before the save dialog opens, so the dialog does not
                    // appear in the image.
                    graphic.CopyFromScreen((int)Math.Round(toolbarleft * toDevice.M11), (int)Math.Round(toolbartop * toDevice.M22), 0, 0, bmp.Size);
                    if (saveFileDialog1.ShowDialog() == true)
                    {
                        bmp.Save(saveFileDialog1.FileName, format);
                    }
                    this.Opacity = 1;
                }
            }

            // After a capture the toolbar returns to the cursor button and sends tool "1".
            Cursor.IsChecked = true;
            state = "1";
            tool = "1";
            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // The tool field stays "4" afterwards, so a later HideToggleButton message carries "4"
            // until another tool is chosen.
            state = "1";
            tool = "4";

            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();
        }

        /// <summary>
        /// Keeps the current tool and only switches state to "1", re-enabling Capture and Clear.
        /// </summary>
        private void HideToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            Capture.IsEnabled = true;
            Clear.IsEnabled = true;

            state = "1";

            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();
        }

        /// <summary>
        /// Sends state "0" with the tool unchanged; Capture and Clear stay disabled until the
        /// toggle is checked again or a tool is chosen.
        /// </summary>
        private void HideToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            Capture.IsEnabled = false;
            Clear.IsEnabled = false;

            state = "0";

            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();
        }

        /// <summary>
        /// Fifteen brushes bound to colorList; the message carries only the index, so reordering or
        /// inserting entries changes which colour a given index means.
        /// </summary>
        List<SolidColorBrush> solidColorList = new List<SolidColorBrush>() { 
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF0000")), 
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF7D00")),
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFF00")),
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#7DFF00")),
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#00FF00")),
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#00FF7D")), 
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#00FFFF")),
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#007DFF")),
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#0000FF")),
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#7D00FF")), 
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF00FF")),
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF007D")),
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#000000")),
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#555555")), 
            (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFFFF"))
        };

        /// <summary>
        /// value is what is sent as pen_width, 2 to 12 in steps of 2; diameter and margin are not
        /// sent.
        /// </summary>
        List<SizeItem> sizeItemList = new List<SizeItem>() { 
            new SizeItem(){diameter = 3, margin = 10, value = 2}, 
            new SizeItem(){diameter = 5, margin = 9, value = 4}, 
            new SizeItem(){diameter = 8, margin = 8, value = 6},
            new SizeItem(){diameter = 10, margin = 7, value = 8}, 
            new SizeItem(){diameter = 12, margin = 6, value = 10}, 
            new SizeItem(){diameter = 13, margin = 5, value = 12}
        };

        /// <summary>
        /// value is sent as eraser_width, 5 to 30 in steps of 5.
        /// </summary>
        List<SizeItem> eraserSizeItemList = new List<SizeItem>() { 
            new SizeItem(){diameter = 3, margin = 10, value = 5}, 
            new SizeItem(){diameter = 5, margin = 9, value = 10}, 
            new SizeItem(){diameter = 8, margin = 8, value = 15},
            new SizeItem(){diameter = 10, margin = 7, value = 20}, 
            new SizeItem(){diameter = 12, margin = 6, value = 25}, 
            new SizeItem(){diameter = 13, margin = 5, value = 30}
        };

        /// <summary>
        /// Opening the drop-down also checks the pen radio button.
        /// </summary>
        private void PenDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            Pen.IsChecked = true;
            PenPopUp.IsOpen = true;
        }

        private void EraserDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            Eraser.IsChecked = true;
            EraserPopUp.IsOpen = true;
        }

        /// <summary>
        /// Sends the same pen message as the pen branch of DrawGroup_Click, then closes the popup
        /// once a colour is picked.
        /// </summary>
        private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            state = "1";
            tool = "2";

            pen_color = colorList.SelectedIndex.ToString();
            var item = (SizeItem)SizeList.SelectedItem;
            if (item != null)
            {
                pen_width = item.value.ToString();
            }

            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

            PenPopUp.IsOpen = false;

            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();
        }

        /// <summary>
        /// Choosing a width also switches to the pen tool and resends the current colour index.
        /// </summary>
        private void SizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            state = "1";
            tool = "2";

            pen_color = colorList.SelectedIndex.ToString();
            var item = (SizeItem)SizeList.SelectedItem;
            pen_width = item.value.ToString();

            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

            PenPopUp.IsOpen = false;

            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();
        }

        /// <summary>
        /// Choosing an eraser width switches to tool "3"; the pen fields are resent unchanged.
        /// </summary>
        private void EraserSizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            state = "1";
            tool = "3";

            var item = (SizeItem)EraserSizeList.SelectedItem;
            eraser_width = item.value.ToString();

            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

            EraserPopUp.IsOpen = false;

            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();
        }

        /// <summary>
        /// Returns the trimmed text between the first and second colon, e.g. "Size: 8" gives "8"
        /// and "a:b:c" gives "b". The input needs at least one colon, or indexing [1] throws.
        /// </summary>
        private string GetSelectedItem(string s)
        {
            return s.Split(':')[1].Trim();
        }

        /// <summary>
        /// Sends tool "5", then drops this host from both static registries by its Base64 form and
        /// closes the window.
        /// </summary>
        private void CloseImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            state = "1";
            tool = "5";

            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();

            // The key is rebuilt from the displayed title rather than the constructor argument, so
            // the title must convert to the registered form.
            ViewerHostDesc = Hostdesc.Text.Trim(new Char[] { '(', ')' });
            bool is64 = false;
            HostDescription.Remove(GalviRio.UnicodeConversionUtility.GetInstance.ConvertToBase64(ViewerHostDesc));

            ViewerWhiteboardToolbarThreadDict.Remove(GalviRio.UnicodeConversionUtility.GetInstance.ConvertToBase64(ViewerHostDesc));
            WBToolbar.Close();
        }

        /// <summary>
        /// DragMove throws unless the left button is down, hence the ButtonState check.
        /// </summary>
        private void WBToolbar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Besides the Base64 keys, also removes the plain description from both registries and
        /// closes any other toolbar still registered under that plain key. Removing an absent entry
        /// just returns false.
        /// </summary>
        private void WBToolbar_Closed(object sender, EventArgs e)
        {
            state = "1";
            tool = "5";

            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";

            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

            EventWaitHandle DrawingEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            DrawingEventHandle.Set();

            ViewerHostDesc = Hostdesc.Text.Trim(new Char[] { '(', ')' });
            bool is64 = false;
            HostDescription.Remove(GalviRio.UnicodeConversionUtility.GetInstance.ConvertToBase64(ViewerHostDesc));

            ViewerWhiteboardToolbarThreadDict.Remove(GalviRio.UnicodeConversionUtility.GetInstance.ConvertToBase64(ViewerHostDesc));
            HostDescription.Remove(ViewerHostDesc);

            // A toolbar found under the plain description is removed from the dictionary before
            // Close, so its own Closed handler no longer finds it there.
            WhiteBoardToolbar whiteboardClosed;
            if (ViewerWhiteboardToolbarThreadDict.TryGetValue(ViewerHostDesc, out whiteboardClosed))
            {
                if (whiteboardClosed != null)
                {
                    ViewerWhiteboardToolbarThreadDict.Remove(ViewerHostDesc);
                    whiteboardClosed.Close();
                }
            }
            WBToolbar.Close();
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application: an arrow over a popup, and a
        /// cross on leaving, whatever cursor was set before.
        /// </summary>
        private void PenPopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void PenPopUp_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Cross;
        }

        private void EraserPopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void EraserPopUp_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Cross;
        }

        private void WBToolbar_Closed_1(object sender, EventArgs e)
        {

        }
    }
}
