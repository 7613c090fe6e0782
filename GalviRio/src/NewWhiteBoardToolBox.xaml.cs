/*
 * Builds a floating WPF toolbox window whose controls each update a string field holding one
 * drawing setting (tool, color index, width, shape, fill, opacity, text style) and then call
 * TriggerWhiteBoardDrawEvent. That method joins all the fields into one JSON-shaped string and
 * delivers it in one of two ways. It either hands the string to RemotePCMainUI for the host named
 * by HostMachineID, or stores it through ConfigurationIniFile and sets a named event derived from
 * the host description. No message leaves before Window_Loaded sets IsWindowsLoaded, so selection
 * changes raised during construction are silent. The window can also screenshot the matching
 * viewer window to a file, and it places itself at the bottom-right of the work area.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    public partial class WhiteBoardToolBox : Window
    {
        #region Private Variables
        /// <summary>
        /// Name of the named event used by the non-message path; the constructor builds it from the
        /// base64 form of the host description, so each description gets its own event name.
        /// </summary>
        private string DrawEvent = string.Empty;
        /// <summary>
        /// Holds the most recently built settings string; it is rebuilt from every field on each
        /// send.
        /// </summary>
        private string whiteBoardViewerMsg = string.Empty;
        private string sHostDesc = string.Empty;
        /// <summary>
        /// Settings are kept as strings because they are concatenated straight into the message;
        /// state is "1" while the show/hide toggle is on and "0" after tgbtnShowHide_Unchecked.
        /// </summary>
        private string state = "1";
        /// <summary>
        /// Each left-toolbar handler passes its own code through DrawClick (pen "2", highlighter
        /// "9", eraser "3", text "7", cursor "1", shape "8", edit "10"); btnClear_Click sends "4"
        /// for a single message and SendWhiteBoardCloseMessage sends "5".
        /// </summary>
        private string tool = "1";
        /// <summary>
        /// Holds the selected index in solidColorList, not a color value, so the receiver must use
        /// the same palette order.
        /// </summary>
        private string pen_color = "0";
        /// <summary>
        /// Starts at "8" with eraser "20"; SizeList_SelectionChanged keeps the eraser at 2.5 times
        /// the pen width.
        /// </summary>
        private string pen_width = "8";
        private string eraser_width = "20";
        /// <summary>
        /// Index into ShapeItemListSVG, sent as text.
        /// </summary>
        private string shape = "0";
        private string fillShape = "0";
        /// <summary>
        /// Filled from the slider's double through ToString, so fractional slider positions produce
        /// decimal text formatted by the current culture.
        /// </summary>
        private string opacity = "100";
        private string tBold = "0";
        private string tItalic = "0";
        private string tUnderline = "0";
        /// <summary>
        /// Single character taken from the end of the checked alignment toggle's name, so "0", "1"
        /// or "2".
        /// </summary>
        private string tAlignment = "0";
        private string tFont = "Arial";
        private string tSize = "12";
        /// <summary>
        /// Chooses the transport in TriggerWhiteBoardDrawEvent: message to the host when true, ini
        /// write plus named event when false.
        /// </summary>
        private bool IsSendWhiteBoardDataViaMsgTo = false;
        private string HostMachineID = string.Empty;

        /// <summary>
        /// Fifteen palette brushes bound to lstBoxColorList; only the index 0..14 is sent, so
        /// reordering or inserting entries changes which color the receiver draws.
        /// </summary>
        List<SolidColorBrush> solidColorList = new List<SolidColorBrush>
        {
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF0000"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF7D00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFF00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#7DFF00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF7D"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#00FFFF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#007DFF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#0000FF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#7D00FF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00FF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF007D"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#000000"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#555555"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF")
        };

        /// <summary>
        /// Width choices bound to lbSizeList; the handlers here read only value, which becomes
        /// pen_width, e.g. the fourth entry sends "8".
        /// </summary>
        List<SizeItem> sizeItemList = new List<SizeItem>
        {
            new SizeItem { diameter = 3, margin = 10, value = 2 },
            new SizeItem { diameter = 5, margin = 9, value = 4 },
            new SizeItem { diameter = 8, margin = 8, value = 6 },
            new SizeItem { diameter = 10, margin = 7, value = 8 },
            new SizeItem { diameter = 12, margin = 6, value = 10 },
            new SizeItem { diameter = 13, margin = 5, value = 12 }
        };

        /// <summary>
        /// Twelve path geometries bound to lbShapeList as previews; only the selected index is
        /// sent, so list order defines the shape numbering the receiver sees.
        /// </summary>
        List<string> ShapeItemListSVG = new List<string>
        {
            "M 0 0 Q 1 0 1 1 Q 1 2 0 2 Q -1 2 -1 1 Q -1 0 0 0", //circle
            "M 0 0 L 1 0 L 1 2 L -1 2 L -1 0 L 0 0", //square
            "M 0 0 L -4 7 L 4 7 Z", //triangle
            "M 0 0 L 4 -4 L 3 -5 L 5 -5 L 5 -3 L 4 -4", //arrow
            "M 0 0 L 7 0 L 7 -2 L 11 1 L 7 4 L 7 2 L 0 2 L 0 0", //arrow 2
            "M 0 0 L 4 -4",
            "M 0 0 L -18 38 L 0 29 L 18 38 Z",
            "M 0 0 L 16 0 L 22 -15 L 8 -26 L -6 -15 Z",
            "M 0 0 L 14 24 L 0 48 H -28 L -42 24 L -28 0 Z",
            "M 0 0 L 2.5 7 L 9 7 L 4 11 L 6.5 18 L 0 13 L -6.5 18 L -4 11 L -9 7 L -2.5 7 Z", //star
            "M 0 0 L 19 24 L 0 48 L -19 24 Z",
            "M 0 9 V 21 C 0 30 17 30 17 21 V 9 C 17 0 0 0 0 9"
        };
        #endregion

        #region WHITEBOARD WINDOW TACGED WPF FUNCTIONS

        #region Public property
        public bool _isColorPopUpOpen;
        /// <summary>
        /// Setter restyles brdColorDropDown with the shared hover brushes while the color popup is
        /// open and transparent brushes when closed, then raises PropertyChanged.
        /// </summary>
        public bool IsColorPopUpOpen
        {
            get { return _isColorPopUpOpen; }
            set
            {
                _isColorPopUpOpen = value;
                if (_isColorPopUpOpen)
                {
                    brdColorDropDown.BorderBrush = Application.Current.Resources["WhiteBoardMouseHoverBorderBrush"] as SolidColorBrush;
                    brdColorDropDown.Background = Application.Current.Resources["WhiteBoardMouseHoverBackground"] as SolidColorBrush;
                }
                else
                {
                    brdColorDropDown.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    brdColorDropDown.Background = new SolidColorBrush(Colors.Transparent);
                }
                OnPropertyChanged("IsColorPopUpOpen");
            }
        }

        public bool _isSizePopUpOpen;
        /// <summary>
        /// Same pattern as IsColorPopUpOpen, applied to brdSizeDropDown.
        /// </summary>
        public bool IsSizePopUpOpen
        {
            get { return _isSizePopUpOpen; }
            set
            {
                _isSizePopUpOpen = value;
                if (_isSizePopUpOpen)
                {
                    brdSizeDropDown.BorderBrush = Application.Current.Resources["WhiteBoardMouseHoverBorderBrush"] as SolidColorBrush;
                    brdSizeDropDown.Background = Application.Current.Resources["WhiteBoardMouseHoverBackground"] as SolidColorBrush;
                }
                else
                {
                    brdSizeDropDown.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    brdSizeDropDown.Background = new SolidColorBrush(Colors.Transparent);
                }
                OnPropertyChanged("IsSizePopUpOpen");
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Raised only through OnPropertyChanged by the two popup properties above.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #endregion

        #region EXTERNAL FUNCTIONS
        /// <summary>
        /// Returns a window's bounds in screen pixels; used for both capture size and corner
        /// positioning.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Asks the target window to draw itself into a device context; the capture uses it instead
        /// of copying screen pixels.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool PrintWindow(IntPtr hWnd, IntPtr hdcBlt, uint nFlags);

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(int uiAction, int uiParam, ref RECT pvParam, int fWinIni);

        private const uint MONITOR_DEFAULTTONULL = 0x00000000;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        /// <summary>
        /// Declared as a class so it passes by reference to GetMonitorInfo; the cbSize initializer
        /// sets the size field the API checks before filling the rectangles.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hwnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_SHOWWINDOW = 0x0040;
        private const int SPI_GETWORKAREA = 48;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref RECT pvParam, uint fWinIni);
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Stores the host identity and transport choice, derives DrawEvent, and binds the picker
        /// lists; any exception is logged and rethrown, so the caller sees the construction
        /// failure.
        /// </summary>
        public WhiteBoardToolBox(string sMachineName, bool isHostSupportWhiteboardMsgTo, string hostMachineID, bool IsPerformance = false)
        {
            try
            {
                // ProcessRenderMode applies to the whole process, not just this window.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                sHostDesc = sMachineName;
                IsSendWhiteBoardDataViaMsgTo = isHostSupportWhiteboardMsgTo;
                HostMachineID = hostMachineID;
                tbWhiteboardTitle.Text = sHostDesc;
                this.Title = sHostDesc;
                isPerformanceHost = IsPerformance;
                // The base64 form of the description is what goes into the event name, so the
                // receiver must encode the same description the same way.
                string base64Encoded = UnicodeConversionUtility.GetInstance.ConvertToBase64(sHostDesc);
                DrawEvent = PredefinedGlobalEvents.GetInstance.GET_EVENT_WHITEBOARD_DRAW_TO_COREVIEWER(base64Encoded);

                this.lbSizeList.ItemsSource = sizeItemList;
                this.lstBoxColorList.ItemsSource = solidColorList;
                this.lbShapeList.ItemsSource = ShapeItemListSVG;

                // Fonts are sorted by Source; cmbFontFamily_SelectionChanged sends whatever
                // ToString yields for the chosen FontFamily.
                this.cboFontFamily.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source);

                this.cboFontSize.ItemsSource = new List<double>() { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };

                // Matches the initial tAlignment of "0".
                tgbLeftAlign0.IsChecked = true;

                // Only shrinks the logo for this product type; other types keep the XAML size.
                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    imgWhiteboardLogo.Width = 16;
                    imgWhiteboardLogo.Height = 16;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - WhiteBoardToolBox : " + ex.ToString());
                throw;
            }
        }
        #endregion

        #region WPF UI FUNCTIONS

        #region WHITEBOARD TITLE BAR ROW UI FUNCTIONS
        /// <summary>
        /// Chooses between the performance and classic viewer-window lookup in btnCapture_Click.
        /// </summary>
        private bool isPerformanceHost = false;

        /// <summary>
        /// Gate for TriggerWhiteBoardDrawEvent; stays false until Window_Loaded, so handlers fired
        /// earlier change fields without sending.
        /// </summary>
        private bool IsWindowsLoaded = false;

        /// <summary>
        /// Order matters: opacity and the pen tool are set while IsWindowsLoaded is still false, so
        /// those calls send nothing; the flag is then set and one complete message goes out before
        /// the window moves to the corner.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.slOpacitySlider.Value = 100;
            rdoPen_Click(this.rdoPen, new RoutedEventArgs());
            // Syncs the color button with whatever the list currently has selected, since
            // colorList_SelectionChanged may not have run yet.
            this.brdColorButton.Background = (SolidColorBrush)this.lstBoxColorList.SelectedItem;
            IsWindowsLoaded = true;
            TriggerWhiteBoardDrawEvent();
            DisplayAtRightCornerBottom();
        }

        /// <summary>
        /// Restores enabled styles for capture, clear and edit, then sends state "1" with the
        /// current tool.
        /// </summary>
        private void tgbtnShowHide_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                btnCapture.Style = Application.Current.Resources["WhiteBoardPopUpOKButtonStyle"] as Style;
                btnClear.Style = Application.Current.Resources["WhiteBoardPopUpCancelButtonStyle"] as Style;
                rdoEdit.Style = Application.Current.Resources["EditRadioButtonStyle"] as Style;

                // START - WHITEBOARD CHANGE
                state = "1";
                TriggerWhiteBoardDrawEvent();
                // END - WHITEBOARD CHANGE
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - tgbtnShowHide_Checked : " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies disabled styles, closes the text popup and sends state "0" so the receiver stops
        /// drawing.
        /// </summary>
        private void tgbtnShowHide_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                btnCapture.Style = Application.Current.Resources["WhiteBoardPopUpOKDisableButtonStyle"] as Style;
                btnClear.Style = Application.Current.Resources["WhiteBoardPopUpOKDisableButtonStyle"] as Style;
                rdoEdit.Style = Application.Current.Resources["EditRadioButtonDisableStyle"] as Style;

                // START - WHITEBOARD CHANGE
                popTextFeature.IsOpen = false;
                state = "0";
                TriggerWhiteBoardDrawEvent();
                // END - WHITEBOARD CHANGE
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - tgbtnShowHide_Unchecked : " + ex.ToString());
            }
        }
        #endregion

        #region ADD TEXT TOOLBAR UI FUNCTIONS
        ///<summary>
        ///
        ///Bold button
        ///</summary>

        private void btnBold_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; GetValueOrDefault treats an indeterminate toggle as "0".
            tBold = tgbBold.IsChecked.GetValueOrDefault() ? "1" : "0";

            TriggerWhiteBoardDrawEvent();
        }

        ///<summary>
        ///
        ///Italic button
        ///</summary>
        private void btnItalic_Click(object sender, RoutedEventArgs e)
        {
            tItalic = tgbItalic.IsChecked.GetValueOrDefault() ? "1" : "0";

            TriggerWhiteBoardDrawEvent();
        }

        ///<summary>
        ///
        ///Underline button
        ///</summary>
        private void btnUnderline_Click(object sender, RoutedEventArgs e)
        {
            tUnderline = tgbUnderline.IsChecked.GetValueOrDefault() ? "1" : "0";

            TriggerWhiteBoardDrawEvent();
        }

        ///<summary>
        ///
        ///Align buttons
        ///</summary>
        private void btnAlign_Click(object sender, RoutedEventArgs e)
        {
            // Clears all three alignment toggles and then checks the sender, so exactly one stays
            // checked even if the sender was clicked off.
            tgbLeftAlign0.IsChecked = false;
            tgbCenterAlign1.IsChecked = false;
            tgbRightAlign2.IsChecked = false;

            ToggleButton currbtn = (ToggleButton)sender;
            currbtn.IsEnabled = true;
            currbtn.IsChecked = true;

            string tmp = currbtn.Name.ToString();
            // Takes the last character of the control name, e.g. tgbCenterAlign1 gives "1";
            // renaming these buttons changes the value sent.
            tAlignment = tmp.Substring(tmp.Length - 1);

            TriggerWhiteBoardDrawEvent();
        }

        ///<summary>
        ///
        ///Fontsize combo box
        ///</summary>
        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is a boxed double from the list built in the constructor, so 12 becomes
            // "12".
            tSize = cboFontSize.SelectedItem.ToString();

            TriggerWhiteBoardDrawEvent();
        }

        ///<summary>
        ///
        ///Fontfamily combo box
        ///</summary>
        private void cmbFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Text sent is the ToString of the selected FontFamily.
            tFont = cboFontFamily.SelectedItem.ToString();

            TriggerWhiteBoardDrawEvent();
        }
        #endregion

        #region SHAPE TOOLBAR UI FUNCTIONS

        ///<summary>
        ///
        ///Fill button
        ///</summary>
        private void btnFill_Click(object sender, RoutedEventArgs e)
        {
            // "1" when the fill toggle is checked, otherwise "0".
            fillShape = tgbFill.IsChecked.GetValueOrDefault() ? "1" : "0";

            TriggerWhiteBoardDrawEvent();
        }

        ///<summary>
        ///
        ///Opacity Slider
        ///</summary>
        private void slOpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Also fires from Window_Loaded setting the value to 100, before sending is enabled.
            opacity = slOpacitySlider.Value.ToString();

            TriggerWhiteBoardDrawEvent();
        }
        #endregion

        #region COLORPICKER TOOLBAR UI FUNCTIONS
        ///<summary>
        ///
        ///ColourDropDownButton
        ///</summary>
        private void btnColorDropDown_Click(object sender, RoutedEventArgs e)
        {
            // The text popup is closed through the dispatcher so the close runs after the current
            // click finishes; the send repeats the current settings unchanged.
            popColor.IsOpen = true;

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                popTextFeature.IsOpen = false;
            }));

            TriggerWhiteBoardDrawEvent();
        }

        ///<summary>
        ///
        ///ColourList
        ///</summary>
        private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the index, not the brush, then updates the button swatch; the popup closes
            // after the message is sent.
            state = "1";
            pen_color = lstBoxColorList.SelectedIndex.ToString();
            SolidColorBrush mycolor = (SolidColorBrush)lstBoxColorList.SelectedItem;
            brdColorButton.Background = mycolor;

            TriggerWhiteBoardDrawEvent();
            popColor.IsOpen = false;
        }
        #endregion

        #region SIZEPICKER TOOLBAR UI FUNCTIONS
        ///<summary>
        ///
        ///SizeDropDownButton
        ///</summary>
        private void SizeDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            popSize.IsOpen = true;

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                popTextFeature.IsOpen = false;
            }));

            TriggerWhiteBoardDrawEvent();
        }

        ///<summary>
        ///
        ///SizeList
        ///</summary>
        private void SizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            state = "1";
            // Width and eraser are derived together from the chosen SizeItem.
            SizeItem size = (SizeItem)lbSizeList.SelectedItem;
            pen_width = size.value.ToString();
            // Multiplies by 2.5, so widths 2..12 give erasers 5..30, e.g. value 4 sends eraser
            // "10".
            eraser_width = (size.value * 2.5).ToString();

            TriggerWhiteBoardDrawEvent();
            popSize.IsOpen = false;
        }
        #endregion

        #region SHAPEPICKER TOOLBAR UI FUNCTIONS

        ///<summary>
        ///
        ///ShapeList
        ///</summary>
        private void ShapeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a shape forces tool "8" and rereads color and width from the current list
            // selections, so the message carries all three together.
            state = "1";
            tool = "8";
            pen_color = lstBoxColorList.SelectedIndex.ToString();
            SizeItem size = (SizeItem)lbSizeList.SelectedItem;
            pen_width = size.value.ToString();
            shape = lbShapeList.SelectedIndex.ToString();

            TriggerWhiteBoardDrawEvent();
        }
        #endregion

        #region LEFT TOOLBAR UI FUNCTIONS

        ///<summary>
        ///Pen Tool button
        ///</summary>
        private void rdoPen_Click(object sender, RoutedEventArgs e)
        {

            // Checks only this radio button; DrawClick then switches the tool and sends.
            HighlightToolBorder(sender);

            DrawClick("2");

            // Deferred so the popup closes after click handling completes.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                popTextFeature.IsOpen = false;
            }));
        }

        ///<summary>
        ///Hightlight button
        ///</summary>
        private void rdoHighLighter_Click(object sender, RoutedEventArgs e)
        {

            HighlightToolBorder(sender);

            DrawClick("9");

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                popTextFeature.IsOpen = false;
            }));
        }

        ///<summary>
        ///Eraser button
        ///</summary>
        private void rdoEraser_Click(object sender, RoutedEventArgs e)
        {

            HighlightToolBorder(sender);

            DrawClick("3");

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                popTextFeature.IsOpen = false;
            }));
        }

        ///<summary>
        ///Add Text button
        ///</summary>
        private void rdoAddText_Click(object sender, RoutedEventArgs e)
        {

            HighlightToolBorder(sender);

            DrawClick("7");

            // Clicking the text tool while its popup is open closes it instead, giving toggle
            // behavior; both paths go through the dispatcher.
            if (popTextFeature.IsOpen)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    popTextFeature.IsOpen = false;
                }));
                return;
            }

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                popTextFeature.IsOpen = true;
            }));
        }

        ///<summary>
        ///Cursor button
        ///</summary>
        private void rdoCursor_Click(object sender, RoutedEventArgs e)
        {

            HighlightToolBorder(sender);

            DrawClick("1");

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                popTextFeature.IsOpen = false;
            }));
        }

        ///<summary>
        ///Shape button
        ///</summary>
        private void rdoShape_Click(object sender, RoutedEventArgs e)
        {
            HighlightToolBorder(sender);

            // After sending tool "8", the shape popup is opened and the text popup closed in one
            // deferred call.
            DrawClick("8");

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                popShape.IsOpen = true;
                popTextFeature.IsOpen = false;
            }));
        }

        ///<summary>
        ///Edit button
        ///</summary>
        private void rdoEdit_Click(object sender, RoutedEventArgs e)
        {
            HighlightToolBorder(sender);

            // Edit is the only tool whose radio style is also switched by the show/hide toggle.
            DrawClick("10");

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                popTextFeature.IsOpen = false;
            }));
        }

        #endregion

        #region LOWER BUTTON UI FUNCTIONS
        ///<summary>
        ///
        ///Save and Delete Button
        ///</summary>
        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IntPtr ptrHandle = IntPtr.Zero;
                // Looks up the viewer window by host description; which lookup is used depends on
                // isPerformanceHost.
                if (isPerformanceHost)
                {
                    ptrHandle = CommonMethods.GetInstance.GetPerformanceCoreViewerRunningHandle(sHostDesc);
                }
                else
                {
                    ptrHandle = CommonMethods.GetInstance.GetClassicCoreViewerRunningHandle(sHostDesc);
                }

                // Default folder is the product name under the user's Personal folder, created if
                // absent.
                string sSaveFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductInfo.Name);
                
                if(!Directory.Exists(sSaveFolder)) {
                    Directory.CreateDirectory(sSaveFolder);
                }

                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";
                saveFileDialog.InitialDirectory = sSaveFolder;
                // Default file name combines the host description with a local timestamp.
                saveFileDialog.FileName = "Whiteboard_" + sHostDesc + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
                // The dialog is shown only when the capture produced a bitmap, so a missing viewer
                // window gives no dialog and no notice; the using block disposes the bitmap either
                // way.
                using (Bitmap testWhiteboardImage = CaptureWindowScreenShot(ptrHandle))
                {
                    if (testWhiteboardImage != null && saveFileDialog.ShowDialog().GetValueOrDefault())
                    {
                        testWhiteboardImage.Save(saveFileDialog.FileName, ImageFormat.Png);
                        string saveFileNotifyMsg = GalviRio.Properties.strings.String_ScreenShotSavedSuccessfully
                        + ": \n" + saveFileDialog.FileName;
                        // The notification includes the saved path and stays for the given
                        // duration argument.
                        CommonMethods.GetInstance.DisplayNotification(saveFileNotifyMsg, false, 5);
                    }
                }

                // START - WHITEBOARD CHANGE              
                // Do refresh
                rdoCursor_Click(null, null);
                // rdoCursor_Click(null, null) above unchecks every tool radio button, since a null
                // sender is not a RadioButton, and already sends tool "1"; these lines send the
                // same settings once more.
                state = "1";
                tool = "1";
                this.TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - CaptureButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns null for a zero handle, a failed GetWindowRect or any exception (logged),
        /// otherwise a bitmap sized to the window rect, e.g. Left 100, Right 900, Top 50, Bottom
        /// 650 gives 800 by 600.
        /// </summary>
        private static Bitmap CaptureWindowScreenShot(IntPtr hWnd)
        {
            try
            {
                if (hWnd == IntPtr.Zero || !GetWindowRect(hWnd, out RECT rect))
                    return null;

                int width = rect.Right - rect.Left;
                int height = rect.Bottom - rect.Top;

                Bitmap bmp = new Bitmap(width, height);
                using (Graphics gfx = Graphics.FromImage(bmp))
                {
                    // A failed PrintWindow throws into the catch below, so the caller receives
                    // null rather than an empty bitmap.
                    if (!PrintWindow(hWnd, gfx.GetHdc(), 0x00000002))
                        throw new InvalidOperationException("Failed to capture window content");
                    gfx.ReleaseHdc();
                }
                return bmp;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - CaptureButton_Click : " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Sends tool "4" for a single message; the finally block restores the previous tool even
        /// after the early return, so later messages carry the user's tool again.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            string tempTool = this.tool;
            // START - WHITEBOARD CHANGE
            try
            {
                state = "1";
                tool = "4";
                popTextFeature.IsOpen = false;
                TriggerWhiteBoardDrawEvent();
                return;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - ClearButton_Click : " + ex.ToString());
            }
            finally
            {
                tool = tempTool;
            }
            // END - WHITEBOARD CHANGE
        }
        #endregion
        #endregion

        #region WPF CUSTOM FUNCTIONS

        /// <summary>
        /// Unchecks all seven tool radio buttons and then checks the sender; a null or
        /// non-RadioButton sender leaves none checked.
        /// </summary>
        private void HighlightToolBorder(object sender)
        {
            rdoPen.IsChecked = false;
            rdoHighLighter.IsChecked = false;
            rdoEraser.IsChecked = false;
            rdoAddText.IsChecked = false;
            rdoCursor.IsChecked = false;
            rdoShape.IsChecked = false;
            rdoEdit.IsChecked = false;

            if (sender is RadioButton)
            {
                (sender as RadioButton).IsChecked = true;
            }
        }

        /// <summary>
        /// Turning the toggle on fires tgbtnShowHide_Checked, which sends state "1" with the old
        /// tool first; this method then sends again with the new tool.
        /// </summary>
        private void DrawClick(string SelectedTool)
        {
            try
            {
                if (tgbtnShowHide.IsChecked == false)
                    tgbtnShowHide.IsChecked = true;

                // START - WHITEBOARD CHANGE
                state = "1";
                tool = SelectedTool;
                TriggerWhiteBoardDrawEvent();
                // END - WHITEBOARD CHANGE
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - DrawClick : " + ex.ToString());
            }
        }

        /// <summary>
        /// Trigger WhiteBoard Draw Event to Core Viewer
        /// </summary>
        private void TriggerWhiteBoardDrawEvent()
        {
            try
            {
                // Nothing is sent before Window_Loaded; after that every field is written as a
                // quoted string in fixed order, e.g.
                // {"state":"1","tool":"2","pen_color":"0",...,"tSize":"12"}.
                if (IsWindowsLoaded)
                {
                    //Format according to Whiteboard Viewer requirement
                    whiteBoardViewerMsg = "{\"state\":\"" + state +
                                            "\",\"tool\":\"" + tool +
                                            "\",\"pen_color\":\"" + pen_color +
                                            "\",\"pen_width\":\"" + pen_width +
                                            "\",\"eraser_width\":\"" + eraser_width +
                                            "\",\"shape\":\"" + shape +
                                            "\",\"fillShape\":\"" + fillShape +
                                            "\",\"opacity\":\"" + opacity +
                                            "\",\"tBold\":\"" + tBold +
                                            "\",\"tItalic\":\"" + tItalic +
                                            "\",\"tUnderline\":\"" + tUnderline +
                                            "\",\"tAlignment\":\"" + tAlignment +
                                            "\",\"tFont\":\"" + tFont +
                                            "\",\"tSize\":\"" + tSize + "\"}";
                    Log.WriteLogFile("WhiteBoardViewerMsg : " + whiteBoardViewerMsg);
                    // Message path goes directly to the host identified by HostMachineID; the
                    // other path depends on the receiver opening the same named event.
                    if (IsSendWhiteBoardDataViaMsgTo)
                    {
                        RemotePCMainUI.GetInstance.SendWhiteBoardDataMessageToPerformanceHost(whiteBoardViewerMsg, HostMachineID);
                    }
                    else
                    {
                        // The ini write must come before the event is set, because setting the
                        // event is what tells the receiver new settings are ready.
                        ConfigurationIniFile.GetInstance.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");

                        // Opens or creates the named manual-reset event; it is never reset here,
                        // so once set it stays signaled until another party resets it.
                        EventWaitHandle whiteBoardDrawEvent = new EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, DrawEvent);

                        //Trigger WhiteBoard Draw Event
                        whiteBoardDrawEvent.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - TriggerWhiteBoardDrawEvent : " + ex.ToString());
            }
        }

        private void WBToolbar_LocationChanged(object sender, EventArgs e)
        {
            // Only acts when the text popup is open and anchored, since a popup does not follow
            // its window when the window moves.
            if (!(popTextFeature.IsOpen && popTextFeature.PlacementTarget != null))
                return;

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Nudging each offset to a tiny value and back forces the popup to recompute its
                // position against its target after the move.
                popTextFeature.Placement = PlacementMode.Bottom;
                popTextFeature.HorizontalOffset = 0.0001;
                popTextFeature.HorizontalOffset = 0;
                popTextFeature.VerticalOffset = 0.0001;
                popTextFeature.VerticalOffset = 0;
            }));
        }

        private void WBToolbar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove is only valid while the left button is down, hence the state check.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Minimise_MouseDown(object sender, RoutedEventArgs e)
        {
            // The text popup is closed first so it does not stay on screen while the window is
            // minimized.
            popTextFeature.IsOpen = false;
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Places the window at the bottom-right of the work area of the owner's monitor, or its
        /// own when there is no owner, e.g. work area Right 1920, Bottom 1040 and a 400 by 80
        /// window give position 1520, 960.
        /// </summary>
        public void DisplayAtRightCornerBottom()
        {
            try
            {
                popTextFeature.IsOpen = false;
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                IntPtr hMonitor = MonitorFromWindow(Owner != null ? new WindowInteropHelper(Owner).Handle : hwnd, 0x00000002);
                // Returns without moving when no monitor handle or monitor info is available.
                if (hMonitor == IntPtr.Zero) return;

                MONITORINFO monitorInfo = new MONITORINFO();
                if (!GetMonitorInfo(hMonitor, monitorInfo)) return;

                RECT winRect;
                // Sizes come from Win32 in screen pixels, so the position is computed without WPF
                // device-independent units.
                GetWindowRect(hwnd, out winRect);

                int winWidth = winRect.Right - winRect.Left;
                int winHeight = winRect.Bottom - winRect.Top;

                int posX = monitorInfo.rcWork.Right - winWidth;
                int posY = monitorInfo.rcWork.Bottom - winHeight;

                SetWindowPos(hwnd, HWND_NOTOPMOST, posX, posY, winWidth, winHeight, SWP_SHOWWINDOW);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - DisplayAtRightCornerBottom : " + ex.ToString());
            }
        }

        /// <summary>
        /// Field order matches the Win32 rectangle layout expected by GetWindowRect and
        /// MONITORINFO.
        /// </summary>
        public struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        ///<summary>
        ///The close whiteboard button
        ///</summary>
        private void WhiteboardClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - WhiteboardClose_Click : " + ex.ToString());
            }
        }
        #endregion

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding or showing the window closes the text popup.
            if (popTextFeature.IsOpen)
                popTextFeature.IsOpen = false;
        }
        /// <summary>
        /// Sends one message with tool "5"; unlike btnClear_Click the previous tool is not
        /// restored, so later sends also carry "5" until a tool button is used.
        /// </summary>
        public void SendWhiteBoardCloseMessage()
        {
            // START - WHITEBOARD CHANGE			
            try
            {
                state = "1";
                tool = "5"; // end Whiteboard Collaboration
                this.TriggerWhiteBoardDrawEvent();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - SendWhiteBoardCloseMessage : " + ex.ToString());
            }
            // END - WHITEBOARD CHANGE
        }

        /// <summary>
        /// Marks the cursor radio as checked and disables the whole window; only IsChecked changes,
        /// so no Click handler runs, the tool field stays as it was and nothing is sent.
        /// </summary>
        public void BlockInteraction()
        {
            try
            {
                HighlightToolBorder(rdoCursor);
                this.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - SelectCursor : " + ex.ToString());
            }
        }

        /// <summary>
        /// Re-enables the window without restoring any earlier radio selection or sending a
        /// message.
        /// </summary>
        public void EnableInteraction()
        {
            try
            {
                this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - SelectCursor : " + ex.ToString());
            }
        }
    }
}
