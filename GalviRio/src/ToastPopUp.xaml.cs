using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Xml;
using System.Windows.Markup;
using System.ComponentModel;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for ToastPopUp.xaml
    /// </summary>
    public partial class ToastPopUP : Window
    {
        public Thread ViewerWBReadThread = null;

        public bool CanvasVisible = false;
        public bool WindowLoaded = false;

        private WhiteBoardCapturePopUp WhiteBoardCapturePopUpObj;
        private bool IsWhiteBoardVisible;
        public WhiteboardCanvas Whiteboard;
        public bool bIsTrayWBOpened;

        public Color selectedColorHost;
        public int thicknessHost;
        public int shapeHost;
        public bool fillShapeHost;
        public bool tBoldHost;
        public bool tItalicHost;
        public bool tUnderlineHost;
        public bool ArrowCursor;
        public bool _isColorPopUpOpen;
        public bool _isSizePopUpOpen;

        public Color selectedColor;
        public int thickness;
        public int shape;
        public bool IsObjectCreating;
        public bool focusLost;
        public bool fillShape;
        public bool tBold;
        public bool tItalic;
        public bool tUnderline;
        public TextBox selectedTextBox;
        public int eraserSize;

        public string style = "1";
        public double ShapeOpacityHost = 1d;
        public string tAlignmentHost = "0";
        public string tFontHost = "Arial";
        public int tSizeHost = 18;

        public string tool = "0";
        public Dictionary<string, XShape> Objects = new Dictionary<string, XShape>();
        public bool IsDrawEnded = true;
        public double ShapeOpacity = 1d;
        public string tAlignment = "0";
        public string tFont = "Arial";
        public int tSize = 18;

        List<SolidColorBrush> solidColorList = new List<SolidColorBrush> {
            (SolidColorBrush)new BrushConverter().ConvertFromString("#FF0000"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#FF7D00"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFF00"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#7DFF00"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#00FF00"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#00FF7D"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#00FFFF"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#007DFF"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#0000FF"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#7D00FF"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#FF00FF"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#FF007D"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#000000"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#555555"),
            (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF")
        };

        List<SizeItem> sizeItemList = new List<SizeItem>()
        {
            new SizeItem() {diameter = 3 , margin = 10 , value = 2},
            new SizeItem() {diameter = 5 , margin = 9 , value = 4},
            new SizeItem() {diameter = 8 , margin = 8 , value = 6},
            new SizeItem() {diameter = 10 , margin = 7 , value = 8},
            new SizeItem() {diameter = 12 , margin = 6 , value = 10},
            new SizeItem() {diameter = 13 , margin = 5 , value = 12}
        };
        List<string> ShapeItemListSVG = new List<string>()
        {
            "M 0 0 Q 1 0 1 1 Q 1 2 0 2 Q -1 2 -1 1 Q -1 0 0 0",
            "M 0 0 L 1 0 L 1 2 L -1 2 L -1 0 L 0 0",
            "M 0 0 L -4 7 L 4 7 Z",
            "M 0 0 L 4 -4 L 3 -5 L 5 -5 L 5 -3 L 4 -4",
            "M 0 0 L 7 0 L 7 -2 L 11 1 L 7 4 L 7 2 L 0 2 L 0 0",
            "M 0 0 L 4 -4",
            "M 0 0 L -18 38 L 0 29 L 18 38 Z",
            "M 0 0 L 16 0 L 22 -15 L 8 -26 L -6 -15 Z",
            "M 0 0 L 14 24 L 0 48 H -28 L -42 24 L -28 0 Z",
            "M 0 0 L 2.5 7 L 9 7 L 4 11 L 6.5 18 L 0 13 L -6.5 18 L -4 11 L -9 7 L -2.5 7 Z",
            "M 0 0 L 19 24 L 0 48 L -19 24 Z",
            "M 0 9 V 21 C 0 30 17 30 17 21 V 9 C 17 0 0 0 0 9",
        };

        public ToastPopUP()
        {
            try
            {
                // Forces software rendering for the whole process, not just this window.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

                InitializeComponent();

                Whiteboard = new WhiteboardCanvas();

                opacitySlider.Value = 0;

                SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

                lbSizeList.ItemsSource = sizeItemList;
                colorList.ItemsSource = solidColorList;
                lbShapeList.ItemsSource = ShapeItemListSVG;

                // This is always true inside the constructor, so each new pop-up starts its own
                // listener thread and attaches the canvas mouse handlers once.
                if (ViewerWBReadThread == null)
                {
                    ViewerWBReadThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                    ViewerWBReadThread.Start();

                    // Initialize must run after the WhiteboardCanvas has been created above,
                    // because it subscribes to that canvas's mouse events.
                    Initialize();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP : " + ex.ToString());
            }
        }

        private void ToastPopUPWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DisplayAtRightCornerBottom();
                style = "1";

                // The font and size lists are filled on Loaded. DrawClickHost returns early until
                // WindowLoaded is set at the end of this handler, so selections made during setup
                // do not change the canvas.
                cboFontFamily.ItemsSource = System.Windows.Media.Fonts.SystemFontFamilies.OrderBy(f => f.Source);
                cboFontSize.ItemsSource = new List<double> { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };

                // Setting IsChecked from code does not raise Click, so the alignment fields keep
                // their defaults of "0".
                tgbLeftAlign0.IsChecked = true;

                WindowLoaded = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUPWindow_Loaded : " + ex.ToString());
            }
        }
        private void ChatButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RemotePCMainUI.GetInstance.LaunchHostChat();
        }
        private void WhiteBoardButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Collapsing clears the tool selection and hides the drawing, but keeps the
                // strokes. The Close button below clears them.
                if (IsWhiteBoardVisible)
                {
                    CollapseStoryBoard();
                    TransparentToolBorders();
                    tgbtnShowHide.IsChecked = false;
                    popTextFeature.IsOpen = false;
                    IsWhiteBoardVisible = false;
                }
                else
                {
                    ExpandStoryBoard();
                    // Opening the whiteboard always selects the pen as if the host had clicked it,
                    // so drawing is enabled straight away.
                    PenHost_Click(rdoPenHost, new RoutedEventArgs());
                    IsWhiteBoardVisible = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - WhiteBoardButton_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        public void ExpandStoryBoard()
        {
            Storyboard resourceStoryboard = (Storyboard)this.Resources["ExpandWhiteboardStoryboard"];
            // A new Completed handler is added on every call, and the stored storyboard is shared,
            // so handlers build up over repeated expands.
            resourceStoryboard.Completed += ((s, e) => {
                // The storyboard's FillBehavior is Stop, so the animated values drop back when it
                // ends. Writing the final heights here keeps the expanded layout.
                brdExtraSpace.Height = 0;
                brdToastPopUpWhiteBoard.Height = 195;
            });
            resourceStoryboard.Begin();
        }

        public void CollapseStoryBoard()
        {
            Storyboard resourceStoryboard = (Storyboard)this.Resources["CollapseWhiteboardStoryboard"];
            resourceStoryboard.Completed += ((s, e) => {
                // Same as for expanding: with FillBehavior set to Stop, the collapsed heights must
                // be written once the animation ends.
                brdExtraSpace.Height = 195;
                brdToastPopUpWhiteBoard.Height = 0;
            });
            resourceStoryboard.Begin();
        }

        private void ToastPopUPWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove lets the borderless window be dragged by any left-click that reaches
                // it. It throws if the button is no longer pressed, so the exception is logged and
                // not passed on.
                DragMove();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - ToastPopUPWindow_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        private void imgHideToastPopup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The pop-up is hidden and not closed, so its state and listener thread survive. A
                // shared HideToastPopUp window is created once and reused.
                Hide();
                if (RemotePCMainUI.GetInstance.HideToastPopUpObj == null)
                {
                    RemotePCMainUI.GetInstance.HideToastPopUpObj = new HideToastPopUp();
                }
                RemotePCMainUI.GetInstance.HideToastPopUpObj.IsHide = false;
                RemotePCMainUI.GetInstance.HideToastPopUpObj.Show();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - Hide_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        private void MachineName_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock textblock = (sender as TextBlock);
                Typeface typeface = new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);
                FormattedText formatted = new FormattedText(textblock.Text, Thread.CurrentThread.CurrentCulture, textblock.FlowDirection, typeface, textblock.FontSize, textblock.Foreground);

                // The tooltip is suppressed when the full text already fits, so it appears only
                // when the name is cut off.
                if (formatted.Width <= textblock.ActualWidth)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - MachineName_ToolTipOpening : " + ex.ToString());
            }
        }

        public void PopulateToastPopUPConnectedViewers(List<ConnectedViewerInfoClass> allConnectedViewersInfo)
        {
            try
            {
                // A null list means "read the current viewers from the main UI".
                if (allConnectedViewersInfo == null)
                {
                    allConnectedViewersInfo = RemotePCMainUI.GetInstance.GetAllConnctedViewersInfo();
                }
                // An empty list leaves the panels as they were, so rows for viewers who have
                // disconnected stay visible.
                if (allConnectedViewersInfo.Count > 0)
                {
                    Log.WriteLogFile("allConnectedViewersInfo count [" + allConnectedViewersInfo.Count.ToString() + "]");
                    // One or two viewers get their own rows with an End button. From three upward,
                    // only a count and a "View all" button are shown.
                    if (allConnectedViewersInfo.Count == 1)
                    {
                        brdConnectedViewer1Border.Visibility = Visibility.Visible;
                        tbConnectedViewer1Name.Text = allConnectedViewersInfo[0].viewerName;
                        // The End button's Tag carries the viewer's machine ID.
                        // ConnectedViewerCancelClick reads it back, and an empty Tag does nothing.
                        btnConnectedViewer1End.Tag = allConnectedViewersInfo[0].viewerMachineID;
                        brdConnectedViewer2Border.Visibility = Visibility.Hidden;
                        tbConnectedViewer2Name.Text = string.Empty;
                        btnConnectedViewer2End.Tag = string.Empty;
                        spConnectedViewerAllPanel.Visibility = Visibility.Hidden;
                        tbNumberofConnectedViewers.Text = string.Empty;
                    }
                    else if (allConnectedViewersInfo.Count == 2)
                    {
                        brdConnectedViewer1Border.Visibility = Visibility.Visible;
                        tbConnectedViewer1Name.Text = allConnectedViewersInfo[0].viewerName;
                        btnConnectedViewer1End.Tag = allConnectedViewersInfo[0].viewerMachineID;
                        brdConnectedViewer2Border.Visibility = Visibility.Visible;
                        tbConnectedViewer2Name.Text = allConnectedViewersInfo[1].viewerName;
                        btnConnectedViewer2End.Tag = allConnectedViewersInfo[1].viewerMachineID;
                        spConnectedViewerAllPanel.Visibility = Visibility.Hidden;
                        tbNumberofConnectedViewers.Text = string.Empty;
                    }
                    else 
                    {
                        brdConnectedViewer1Border.Visibility = Visibility.Hidden;
                        tbConnectedViewer1Name.Text = string.Empty;
                        btnConnectedViewer1End.Tag = string.Empty;
                        brdConnectedViewer2Border.Visibility = Visibility.Hidden;
                        tbConnectedViewer2Name.Text = string.Empty;
                        btnConnectedViewer2End.Tag = string.Empty;
                        spConnectedViewerAllPanel.Visibility = Visibility.Visible;
                        tbNumberofConnectedViewers.Text = allConnectedViewersInfo.Count.ToString();
                    }
                }
                else
                {
                    Log.WriteLogFile("allConnectedViewersInfo count is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - PopulateToastPopUPConnectedViewers : " + ex.ToString());
            }
        }

        private void ConnectedViewerCancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null)
                {
                    string machineID = btn.Tag as string;
                    // Rows that are hidden have an empty Tag, so this check stops a stale button
                    // from closing a session.
                    if (!(string.IsNullOrEmpty(machineID)))
                    {
                        RemotePCMainUI.GetInstance.CloseConnectedViewer(machineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - ConnectedViewerCancelClick : " + ex.ToString());
            }
        }
        private void ViewAllViewersButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RemotePCMainUI.GetInstance.ShowViewAllViewersWindow(true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - ViewAllViewersButton_Click : " + ex.ToString());
            }
        }
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                DisplayAtRightCornerBottom();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - SystemEvents_DisplaySettingsChanged : " + ex.ToString());
            }
        }
        private void TPWhiteBoardClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Whiteboard.InkCanvas != null)
                {
                    Whiteboard.InkCanvas.Strokes.Clear();
                    Whiteboard.InkCanvas.Children.Clear();
                }

                CollapseStoryBoard();

                IsWhiteBoardVisible = false;

                tgbtnShowHide.IsChecked = false;
                popTextFeature.IsOpen = false;

                TransparentToolBorders();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - TPWhiteBoardClose_Click : " + ex.ToString());
            }
        }

        private void btnHostWhiteBoardClose_Click(object sender, RoutedEventArgs e)
        {
            // Used in the tray-opened whiteboard layout. The window is hidden and not closed, so
            // the drawing stays on the overlay.
            tgbtnShowHide.IsChecked = false;
            bIsTrayWBOpened = false;
            TransparentToolBorders();
            Hide();
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            // Chooses the cursor to show once the pointer leaves the pop-up and is over the
            // overlay, based on the current tool code. The cursor tool, or a hidden drawing, gives
            // the normal arrow.
            if (style.Equals("1") || ArrowCursor)
            {
                Mouse.OverrideCursor = null;
                return;
            }
            if (style.Equals("8"))
            {
                Mouse.OverrideCursor = Cursors.Cross;
                return;
            }
            if (style.Equals("2") || style.Equals("3") || style.Equals("9"))
            {
                Mouse.OverrideCursor = CrossCursor();
                return;
            }
            if (style.Equals("7"))
            {
                Mouse.OverrideCursor = Cursors.IBeam;
                return;
            }
            if (style.Equals("10"))
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            // Inside the pop-up the normal cursor is always used, so the tool buttons can be
            // clicked.
            Mouse.OverrideCursor = null;
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // The drawing is saved before the whiteboard window is closed, because closing it
                // can free the canvas being saved.
                SaveWhiteBoardDrawing();
                if (Whiteboard != null)
                {
                    Whiteboard.Close();
                }
                if (WhiteBoardCapturePopUpObj != null)
                {
                    WhiteBoardCapturePopUpObj.Close();
                }
                if (ViewerWBReadThread != null)
                {
                    if (ViewerWBReadThread.IsAlive)
                    {
                        ViewerWBReadThread.Abort();
                    }
                }

                Mouse.OverrideCursor = null;
                // The static SystemEvents handler holds a reference to this window. Removing it
                // lets the window be collected and stops calls after closing.
                SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TPWC [" + ex.ToString() + "]");
            }
        }

        #region Helper functions
        /// <summary>
        /// Switches to the full layout: viewer list plus a collapsible whiteboard. The 328 height
        /// is 195 of spacer or board, 33 of title bar and 100 of viewer info.
        /// </summary>
        public void PopulateToastPopup(List<ConnectedViewerInfoClass> allConnectedViewerDetails)
        {
            Log.WriteLogFile("PopulateToastPopup start");
            brdConnectedViewerInfo.Visibility = Visibility.Visible;
            imgHideToastPopup.Visibility = Visibility.Visible;
            btnHostWhiteBoardClose.Visibility = Visibility.Hidden;
            brdTPWhiteBoardCancel.Visibility = Visibility.Visible;
            brdToastTitlebar.Width = 370;
            brdExtraSpace.Visibility = Visibility.Visible;
            tgbtnShowHide.IsChecked = false;
            Height = 328;
            Width = 370;
            PopulateToastPopUPConnectedViewers(allConnectedViewerDetails);
            bIsTrayWBOpened = false;
            brdExtraSpace.Height = 195;
            brdToastPopUpWhiteBoard.Height = 0;
            IsWhiteBoardVisible = false;
            DisplayAtRightCornerBottom();
            Log.WriteLogFile("PopulateToastPopup end");
        }
        /// <summary>
        /// Switches to the whiteboard-only layout: 33 of title bar plus 195 of board gives the 228
        /// height. The window is also narrower, at 340.
        /// </summary>
        public void PopulateWhiteBoard()
        {
            brdConnectedViewerInfo.Visibility = Visibility.Hidden;
            imgHideToastPopup.Visibility = Visibility.Hidden;
            btnHostWhiteBoardClose.Visibility = Visibility.Visible;
            brdTPWhiteBoardCancel.Visibility = Visibility.Hidden;
            brdToastTitlebar.Width = 340;
            brdExtraSpace.Visibility = Visibility.Hidden;
            Width = 340;
            Height = 228;
            bIsTrayWBOpened = true;
            brdExtraSpace.Height = 0;
            brdToastPopUpWhiteBoard.Height = 195;
            DisplayAtRightCornerBottom();
        }

        public void SaveWhiteBoardDrawing()
        {
            try
            {
                // Saving is skipped only when there are neither strokes nor child elements. The
                // second check is nested, so it runs only when the strokes are empty.
                if (Whiteboard?.InkCanvas?.Strokes == null || Whiteboard.InkCanvas.Strokes.Count == 0)
                    if (Whiteboard?.InkCanvas?.Children == null || Whiteboard.InkCanvas.Children.Count == 0)
                    {
                        Log.WriteLogFile("SaveWhiteBoardDrawing - Canvas is empty, nothing to save.");
                        return;
                    }

                Log.WriteLogFile("SaveWhiteBoardDrawing - Save WhiteBoard Drawing");

                string wbDataPath = Path.Combine(RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath(), "WhiteBoardData.xaml");

                // Deletes any earlier file first, so a save that fails partway leaves no file
                // rather than old data.
                if (File.Exists(wbDataPath)) File.Delete(wbDataPath);

                using (var stream = new FileStream(wbDataPath, FileMode.Create))
                using (var writer = XmlWriter.Create(stream))
                {
                    // XamlWriter stores both strokes and child elements such as shapes and text
                    // boxes, so RetainWhiteBoardDrawing can rebuild them later.
                    XamlWriter.Save(Whiteboard.InkCanvas, writer);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SaveWhiteBoardDrawing - " + ex);
            }
        }
        public void RetainWhiteBoardDrawing()
        {
            try
            {
                string wbDataPath = Path.Combine(RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath(), "WhiteBoardData.xaml");

                Log.WriteLogFile($"RetainWhiteBoardDrawing - Load WhiteBoard Drawing || Reconnection = True || WindowLoaded : {WindowLoaded}");
                // The drawing is restored only before the window has loaded. Once WindowLoaded is
                // true, the saved file is left in place and not applied.
                if (File.Exists(wbDataPath) && !WindowLoaded)
                {
                    Log.WriteLogFile($"RetainWhiteBoardDrawing - canvas Drawing file exists");

                    using (var stream = new FileStream(wbDataPath, FileMode.Open, FileAccess.Read))
                    {
                        var savedCanvas = XamlReader.Load(stream) as InkCanvas;

                        if (savedCanvas == null) return;

                        Whiteboard.InkCanvas.Children.Clear();
                        Whiteboard.InkCanvas.Strokes.Clear();

                        // Each child is copied through a XAML round trip. An element can have only
                        // one logical parent, so an element still owned by savedCanvas cannot be
                        // added to another canvas directly.
                        foreach (UIElement child in savedCanvas.Children)
                        {
                            // Clone UI element
                            string childXaml = XamlWriter.Save(child);
                            using (StringReader stringReader = new StringReader(childXaml))
                            using (XmlReader xmlReader = XmlReader.Create(stringReader))
                            {
                                UIElement clone = (UIElement)XamlReader.Load(xmlReader);
                                Whiteboard.InkCanvas.Children.Add(clone);
                            }
                        }

                        // Strokes are not UI elements, so they can be moved from the loaded canvas
                        // to the live one without cloning.
                        foreach (Stroke stroke in savedCanvas.Strokes)
                        {
                            Whiteboard.InkCanvas.Strokes.Add(stroke);
                        }
                    }
                    // The file is deleted after a successful load, so the same drawing is not
                    // restored twice. If the file does not parse as an InkCanvas, the method
                    // returns early and the file stays.
                    File.Delete(wbDataPath);
                }

                // Whatever was restored, the overlay ends in cursor mode: a transparent background
                // and no editing, so the host's desktop stays usable.
                Whiteboard.Show();
                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                Mouse.OverrideCursor = null;
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                style = tool = "1";
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RetainWhiteBoardDrawing - " + ex);
            }
        }

        private void DisplayAtRightCornerBottom()
        {
            try
            {
                // Places the window's bottom-right corner at the work area's bottom-right corner.
                // This uses the work area's size only, so it assumes the work area starts at (0,
                // 0).
                Left = SystemParameters.WorkArea.Width - this.Width;
                Top = SystemParameters.WorkArea.Height - this.Height;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - DisplayAtRightCornerBottom : " + ex.ToString());
            }
        }

        private void ViewerWhiteBoardReadEvent()
        {
            int nEventErrCount = 0;

            while (true)
            {
                try
                {
                    // A named, manual-reset wait handle shared with the background service.
                    // Because it is manual-reset, it stays signalled until the Reset below, so
                    // every wake-up must reset it before the next wait.
                    EventWaitHandle viewerWhiteboardEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WHITEBOARD_FROM_SERVICE);

                    string whiteBoardPath = RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath() + "RPCWhiteboard.txt";

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WhiteBoardToolBoxEvent Wait : " + PredefinedGlobalEvents.GetInstance.EVENT_WHITEBOARD_FROM_SERVICE);
                            viewerWhiteboardEvent.WaitOne();
                            Log.WriteLogFile("WhiteBoardToolBoxEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_WHITEBOARD_FROM_SERVICE);
                            // The handle is reset before the file is read. If the service signals
                            // again while the file is being handled, the new signal is kept for
                            // the next WaitOne and is not lost.
                            viewerWhiteboardEvent.Reset();

                            string xmlText = string.Empty;
                            int nEventErrorCount = 0;

                            // Retries the read once per second, because the service may still be
                            // writing the file. After four failed attempts the whole listener
                            // thread returns and stops listening, so later whiteboard commands are
                            // ignored until a new window is built.
                            while (true)
                            {
                                try
                                {
                                    xmlText = File.ReadAllText(whiteBoardPath);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile($"E @ ToastPopUp - ViewerWhiteBoardReadEvent : Unable to read Whiteboard text file : {ex} ");
                                    nEventErrorCount++;
                                    if (nEventErrorCount >= 4)
                                    {
                                        return;
                                    }
                                    Thread.Sleep(1000);
                                }
                            }

                            // MaxJsonLength is raised to Int32.MaxValue so a long message is never
                            // rejected for size. The payload is a flat string-to-string map, and
                            // every value, numbers included, comes in as a string.
                            var javaScriptSerializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                            Dictionary<string, string> details = javaScriptSerializer.Deserialize<Dictionary<string, string>>(xmlText);
                            Log.WriteLogFile("** Whiteboard Message: " + xmlText);

                            try
                            {
                                // Text and shape settings are applied only when the message has a
                                // "tBold" key. All the keys read here must then be present, or the
                                // indexer throws. That is caught locally, so a message without
                                // them still goes on to the "state" handling below.
                                if (details.TryGetValue("tBold", out var _))
                                {
                                    tBold = details["tBold"] == "1";
                                    tItalic = details["tItalic"] == "1";
                                    tUnderline = details["tUnderline"] == "1";
                                    fillShape = details["fillShape"] == "1";
                                    tAlignment = details["tAlignment"];
                                    tFont = details["tFont"];
                                    int.TryParse(details["shape"], out shape);
                                    int.TryParse(details["tSize"], out tSize);
                                    // Opacity comes in as a whole percent from 0 to 100 and is
                                    // stored as a fraction. For example, "40" becomes 0.4.
                                    if (int.TryParse(details["opacity"], out int op)) ShapeOpacity = op / 100.0;

                                    // Control properties can only be changed on the UI thread, so
                                    // this worker thread marshals each change through Invoke and
                                    // waits for it to finish.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        Whiteboard.popupTextFeature.IsOpen = false;
                                    }));
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile($"E @ ToastPopUp - ViewerWhiteBoardReadEvent : Old Viewer Exception : {ex} ");
                            }

                            // "state" must be present in every message. A missing key throws
                            // KeyNotFoundException, which the outer handler catches, and that
                            // break ends the listener loop.
                            if (details["state"] == "1")
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    Whiteboard.Show();
                                    tgbtnShowHide.IsChecked = true;

                                    // The tool in use is remembered so that a one-shot command
                                    // ("4") can restore it afterwards and not stay the active
                                    // tool.
                                    string previousTool = tool;
                                    tool = style = details["tool"];

                                    if (tool.Equals("1"))
                                    {
                                        Whiteboard.InkCanvas.Background = Brushes.Transparent;
                                        Mouse.OverrideCursor = null;
                                        Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                                    }
                                    else if (tool.Equals("2"))
                                    {
                                        int pen_color = 0;
                                        int pen_width = 0;

                                        // The alpha of 17 out of 255 makes the canvas almost
                                        // invisible but not fully transparent, so it still
                                        // receives mouse input for drawing. With
                                        // Brushes.Transparent, as used for the cursor tool, clicks
                                        // pass through to the desktop.
                                        Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                        Mouse.OverrideCursor = CrossCursor();
                                        Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;

                                        // pen_color is an index into the palette shown in
                                        // colorList. A negative index falls back to the first
                                        // entry. An index at or above the item count throws out of
                                        // the Invoke.
                                        if (int.TryParse(details["pen_color"], out pen_color))
                                        {
                                            if (pen_color >= 0)
                                                selectedColor = (Color)ColorConverter.ConvertFromString(colorList.Items[pen_color].ToString());
                                            else
                                                selectedColor = (Color)ColorConverter.ConvertFromString(colorList.Items[0].ToString());
                                        }
                                        else
                                            Log.WriteLogFile("Cannot Parse Pen color");

                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = selectedColor;

                                        // If pen_width does not parse, the previous thickness is
                                        // kept. The tools "7" and "8" below assign the parsed
                                        // value regardless, so there a bad width becomes 0.
                                        if (int.TryParse(details["pen_width"], out pen_width))
                                            thickness = pen_width;
                                        else
                                            Log.WriteLogFile("Cannot Parse Pen width");

                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = thickness;
                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = thickness;
                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.FitToCurve = false;
                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.StylusTip = StylusTip.Ellipse;

                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.IsHighlighter = false;
                                    }
                                    else if (tool.Equals("3"))
                                    {
                                        eraserSize = 0;
                                        Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                        Mouse.OverrideCursor = null;
                                        Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;

                                        // Here the eraser size comes straight from the message.
                                        // When the host picks the eraser, the size is instead
                                        // derived from the thickness (times 2.5). If parsing
                                        // fails, eraserSize is left at 0 by TryParse and the
                                        // previous EraserShape stays.
                                        if (int.TryParse(details["eraser_width"], out eraserSize))
                                            Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(eraserSize, eraserSize);
                                    }
                                    else if (tool.Equals("4"))
                                    {
                                        if (Whiteboard.InkCanvas != null)
                                        {
                                            Whiteboard.InkCanvas.Strokes.Clear();
                                            Whiteboard.InkCanvas.Children.Clear();
                                        }
                                        // Only "tool" is restored here. "style" keeps the value
                                        // "4", and the cursor chosen on mouse leave reads "style".
                                        tool = previousTool;
                                    }
                                    else if (tool.Equals("5"))
                                    {
                                        if (Whiteboard.InkCanvas != null)
                                        {
                                            Whiteboard.InkCanvas.Strokes.Clear();
                                            Whiteboard.InkCanvas.Children.Clear();
                                        }

                                        Mouse.OverrideCursor = null;
                                        Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                                        Whiteboard.InkCanvas.Background = Brushes.Transparent;
                                        // Unchecking the toggle runs tgbtnShowHide_Unchecked,
                                        // which hides the InkCanvas and sets the buttons to their
                                        // disabled styles.
                                        tgbtnShowHide.IsChecked = false;
                                    }
                                    else if (tool.Equals("6"))
                                    {
                                        // This runs inside the UI-thread Invoke, so the capture
                                        // below blocks both the UI and the listener thread until
                                        // it finishes, including its one-second sleep.
                                        CaptureFromMobile();
                                        Mouse.OverrideCursor = null;
                                    }
                                    else if (tool.Equals("7"))
                                    {
                                        int pen_color = 0;
                                        int pen_width = 0;

                                        Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                        Mouse.OverrideCursor = Cursors.IBeam;
                                        Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;

                                        if (int.TryParse(details["pen_color"], out pen_color))
                                        {
                                            if (pen_color >= 0)
                                                selectedColor = (Color)ColorConverter.ConvertFromString(colorList.Items[pen_color].ToString());
                                            else
                                                selectedColor = (Color)ColorConverter.ConvertFromString(colorList.Items[0].ToString());
                                        }
                                        else
                                            Log.WriteLogFile("Cannot Parse Pen color");

                                        if (!int.TryParse(details["pen_width"], out pen_width))
                                            Log.WriteLogFile("Cannot Parse Pen width");

                                        // pen_width is assigned even when parsing failed. In that
                                        // case TryParse has set it to 0, so the thickness becomes
                                        // 0.
                                        thickness = pen_width;

                                        if (selectedTextBox != null)
                                            ChangeSelectedTextBox();
                                    }
                                    else if (tool.Equals("8"))
                                    {
                                        int pen_color = 0;
                                        int pen_width = 0;

                                        Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                        Mouse.OverrideCursor = Cursors.Cross;
                                        Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;

                                        if (int.TryParse(details["pen_color"], out pen_color))
                                        {
                                            if (pen_color >= 0)
                                                selectedColor = (Color)ColorConverter.ConvertFromString(colorList.Items[pen_color].ToString());
                                            else
                                                selectedColor = (Color)ColorConverter.ConvertFromString(colorList.Items[0].ToString());
                                        }
                                        else
                                            Log.WriteLogFile("Cannot Parse Pen color");

                                        if (!int.TryParse(details["pen_width"], out pen_width))
                                            Log.WriteLogFile("Cannot Parse Pen width");

                                        thickness = pen_width;
                                    }
                                    else if (tool.Equals("9"))
                                    {
                                        int pen_color = 0;
                                        int pen_width = 0;

                                        Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                        Mouse.OverrideCursor = CrossCursor();
                                        Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;

                                        if (int.TryParse(details["pen_color"], out pen_color))
                                        {
                                            if (pen_color >= 0)
                                                selectedColor = (Color)ColorConverter.ConvertFromString(colorList.Items[pen_color].ToString());
                                            else
                                                selectedColor = (Color)ColorConverter.ConvertFromString(colorList.Items[0].ToString());
                                        }
                                        else
                                            Log.WriteLogFile("Cannot Parse Pen color");

                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = selectedColor;

                                        if (int.TryParse(details["pen_width"], out pen_width))
                                            thickness = pen_width;
                                        else
                                            Log.WriteLogFile("Cannot Parse Pen width");

                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = thickness;
                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = thickness;
                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.FitToCurve = false;
                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.StylusTip = StylusTip.Ellipse;

                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.IsHighlighter = true;
                                    }
                                    else if (tool.Equals("10"))
                                    {
                                        int pen_color = 0;
                                        int pen_width = 0;

                                        Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                        Mouse.OverrideCursor = null;
                                        Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Select;

                                        if (int.TryParse(details["pen_color"], out pen_color))
                                        {
                                            if (pen_color >= 0)
                                                selectedColor = (Color)ColorConverter.ConvertFromString(colorList.Items[pen_color].ToString());
                                            else
                                                selectedColor = (Color)ColorConverter.ConvertFromString(colorList.Items[0].ToString());
                                        }
                                        else
                                            Log.WriteLogFile("Cannot Parse Pen color");

                                        if (int.TryParse(details["pen_width"], out pen_width))
                                            thickness = pen_width;
                                        else
                                            Log.WriteLogFile("Cannot Parse Pen width");

                                        if (Whiteboard.InkCanvas != null)
                                            ShapePropertiesChanged();

                                        if (selectedTextBox != null)
                                            ChangeSelectedTextBoxEditMode();
                                    }
                                }));
                            }
                            else if (details["state"] == "0")
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    tgbtnShowHide.IsChecked = false;
                                }));
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            viewerWhiteboardEvent.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ ToastPopUp - ViewerWhiteBoardReadEvent : [" + ex.ToString() + "]");
                            break;
                        }
                    }
                    // Any exception in the inner loop leaves both loops, and the listener does not
                    // resume. Only the setup above is retried.
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception error)
                {
                    Thread.Sleep(1000);
                    nEventErrCount++;
                    Log.WriteLogFile("Exception while creating end session event (" + nEventErrCount.ToString() + ") at Viewer White Board Event: [" + error.ToString() + "]");
                    // Creating the wait handle or resolving the file path is tried up to five
                    // times, one second apart, before the thread gives up.
                    if (nEventErrCount < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }
        /*Extarct cursor from ico file*/

        private System.IO.Stream GetCursorFromICO(Uri uri, byte hotspotx, byte hotspoty)
        {
            // Reads the embedded resource fully into memory and patches a few header bytes, so an
            // icon resource can be loaded as a cursor with a chosen hotspot.
            System.IO.Stream iconStream = Application.GetResourceStream(uri).Stream;
            byte[] data = new byte[iconStream.Length];
            iconStream.Read(data, 0, (int)iconStream.Length);
            // The header, hotspot and image bytes are copied unchanged, so the returned stream
            // holds the whole resource. Its position is reset to zero so the Cursor constructor
            // reads it from the start.
            data[2] = 2;    // as cur file == 2 while ico == 1
            data[10] = hotspotx; // set cursot X offset
            data[12] = hotspoty; //set cursor Y offset

            System.IO.MemoryStream msCursorStream = new System.IO.MemoryStream();
            msCursorStream.Write(data, 0, (int)iconStream.Length);
            msCursorStream.Position = 0;
            return msCursorStream;
        }

        private System.Windows.Input.Cursor CrossCursor()
        {
            // The hotspot at (10, 10) is where the click lands inside the cursor image, so the
            // drawing point matches the visible cross and not its top-left corner.
            Uri resourceLocater = new Uri("/Resources/WhiteBoard/rpc_cross.cur", UriKind.Relative);
            return new Cursor(GetCursorFromICO(resourceLocater, 10, 10));
        }

        #endregion

        #region Capture From Mobile

        private void CaptureFromMobile()
        {
            bool bShowRPCNotifications =
                ConfigurationIniFile.GetInstance.Read("ShowRPCNotifications", "General Settings") == "1" ? true : false;
            Log.WriteLogFile("Captured from mobile");
            try
            {
                CommonMethods.RECT rect = CommonMethods.GetInstance.SystemDisplayRect();

                int x = rect.left;
                int y = rect.top;
                int width = rect.right - rect.left;
                int height = rect.bottom - rect.top;

                var UsrAgentInfo = ConfigurationIniFile.GetInstance.Read("Viewer", "ConnectedMachine");
                var directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductInfo.Name,"MobileDeviceCapture");

                if (!Directory.Exists(directoryPath))
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }

                // The file name uses the connected machine value from the configuration and a
                // timestamp down to the second. Two captures in the same second overwrite each
                // other.
                string imagePath = directoryPath + "//" + UsrAgentInfo + "_" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
                using (System.Drawing.Bitmap obj = new System.Drawing.Bitmap(width, height))
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(obj))
                {
                    // The pop-up is hidden before the screen copy so that it is not part of the
                    // image. It is shown again only when the RPC notifications setting is "1".
                    Hide();
                    graphics.CopyFromScreen(x, y, 0, 0, obj.Size);
                    obj.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
                    if (bShowRPCNotifications)
                    {
                        this.Show();
                    }
                }
                System.Threading.Thread.Sleep(1000);

                // A per-machine setting decides what happens next. If it is not "1", the capture
                // dialog is shown locally. Otherwise the service is signalled to save the image
                // itself.
                if (ConfigurationIniFile.GetInstance.Read("WhiteBoardCapturePopUp", UsrAgentInfo) != "1")
                {
                    WhiteBoardCapturePopUpObj = WhiteBoardCapturePopUp.GetInstance();
                    WhiteBoardCapturePopUpObj.Show();
                }
                else
                {
                    // Opens or creates the named event and signals it. The service side is
                    // expected to reset it.
                    EventWaitHandle viewerWhiteboardEvent = new EventWaitHandle(false, EventResetMode.ManualReset,
                    PredefinedGlobalEvents.GetInstance.EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE);
                    viewerWhiteboardEvent.Set();
                    Log.WriteLogFile("TPCFM event set : " + PredefinedGlobalEvents.GetInstance.EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE );
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUp - CaptureFromMobile() : " + ex.ToString());
            }
        }

        #endregion

        #region White Board

        // Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The setter restyles the drop-down border to show whether the colour list is open.
        /// Closing uses a fully transparent white.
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
                    brdColorDropDown.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#00FFFFFF");
                    brdColorDropDown.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#00FFFFFF");
                }

                OnPropertyChanged("IsColorPopUpOpen");
            }
        }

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
                    brdSizeDropDown.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#00FFFFFF");
                    brdSizeDropDown.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#00FFFFFF");
                }

                OnPropertyChanged("IsSizePopUpOpen");
            }
        }

        /// <summary>
        /// Showing the drawing also enables the Capture, Clear and Edit buttons by swapping in
        /// their enabled styles from application resources.
        /// </summary>
        private void tgbtnShowHide_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                Whiteboard.Visibility = Visibility.Visible;
                Whiteboard.InkCanvas.Visibility = Visibility.Visible;
                btnCapture.Style = Application.Current.Resources["WhiteBoardPopUpOKButtonStyle"] as Style;
                btnClear.Style = Application.Current.Resources["WhiteBoardPopUpCancelButtonStyle"] as Style;
                rdoEdit.Style = Application.Current.Resources["EditRadioButtonStyle"] as Style;
                ArrowCursor = false;
            }
            catch (Exception) { }
        }

        private void tgbtnShowHide_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                Whiteboard.InkCanvas.Visibility = Visibility.Hidden;
                btnCapture.Style = Application.Current.Resources["WhiteBoardPopUpOKDisableButtonStyle"] as Style;
                btnClear.Style = Application.Current.Resources["WhiteBoardPopUpOKDisableButtonStyle"] as Style;
                rdoEdit.Style = Application.Current.Resources["EditRadioButtonDisableStyle"] as Style;
                // With the drawing hidden, ArrowCursor makes Window_MouseLeave keep the normal
                // cursor, whatever tool is selected.
                ArrowCursor = true;
                popTextFeature.IsOpen = false;
            }
            catch (Exception) { }
        }

        private void btnBold_Click(object sender, RoutedEventArgs e)
        {
            // Each setting is written to two fields. The plain field is what drawing code reads,
            // and the "Host" field keeps the host's own choice, so it can be restored after the
            // viewer sends settings.
            tBold = tBoldHost = tgbBold.IsChecked.GetValueOrDefault();

            DrawClickHost();
        }

        private void btnItalic_Click(object sender, RoutedEventArgs e)
        {
            tItalic = tItalicHost = tgbItalic.IsChecked.GetValueOrDefault();

            DrawClickHost();
        }

        private void btnUnderline_Click(object sender, RoutedEventArgs e)
        {
            tUnderline = tUnderlineHost = tgbUnderline.IsChecked.GetValueOrDefault();

            DrawClickHost();
        }

        private void btnAlign_Click(object sender, RoutedEventArgs e)
        {
            tgbLeftAlign0.IsChecked = false;
            tgbCenterAlign1.IsChecked = false;
            tgbRightAlign2.IsChecked = false;

            ToggleButton button = (ToggleButton)sender;
            button.IsChecked = true;
            string buttonName = button.Name.ToString();
            // The alignment code is the last character of the button name, so the names must keep
            // ending in 0, 1 or 2. For example, "tgbCenterAlign1" gives "1".
            tAlignment = tAlignmentHost = buttonName.Substring(buttonName.Length - 1);

            DrawClickHost();
        }

        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The size list holds doubles, so only whole values parse as int. All the listed sizes
            // are whole numbers.
            if (int.TryParse(cboFontSize.SelectedItem.ToString(), out tSizeHost)) tSize = tSizeHost;

            DrawClickHost();
        }

        private void cmbFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tFont = tFontHost = cboFontFamily.SelectedItem.ToString();

            DrawClickHost();
        }

        private void btnFill_Click(object sender, RoutedEventArgs e)
        {
            fillShape = fillShapeHost = tgbFill.IsChecked.GetValueOrDefault();

            DrawClickHost();
        }

        private void opacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The slider runs from 0 to 100 and opacity is a fraction. For example, 65 gives
                // 0.65. The constructor sets the slider to 0, which also sets the shape opacity to
                // 0.
                ShapeOpacity = ShapeOpacityHost = opacitySlider.Value / 100;

                if (Whiteboard?.InkCanvas != null)
                    ShapePropertiesChanged();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HostWhiteBoard - opacitySlider_ValueChanged : " + ex.ToString());
            }
        }

        private void ColorDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            popColor.IsOpen = true;
            // The text toolbar is closed after the current input has been processed, so closing it
            // does not disturb the click that opens the colour list.
            this.Dispatcher.BeginInvoke(new Action(() => { popTextFeature.IsOpen = false; }));
        }

        private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            // The palette items are brushes, and their string form parses back into a Color.
            selectedColor = selectedColorHost = (Color)ColorConverter.ConvertFromString(lb.SelectedItem.ToString());
            popColor.IsOpen = false;
            brdSelectedColor.Background = new SolidColorBrush(selectedColorHost);     // re-color the icon

            DrawClickHost();
        }

        private void SizeDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            popSize.IsOpen = true;
            this.Dispatcher.BeginInvoke(new Action(() => { popTextFeature.IsOpen = false; }));
        }

        private void SizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SizeItem sizeItem = (SizeItem)lbSizeList.SelectedItem;
            // The stored value is the stroke width. Diameter and margin only size the preview dot.
            // For example, the third item draws an 8-pixel dot but sets the width to 6.
            thickness = thicknessHost = sizeItem.value;
            popSize.IsOpen = false;

            DrawClickHost();
        }

        private void ShapeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The shape code is the list index, so the order of ShapeItemListSVG must match the
            // index cases in StartDraw.
            shape = shapeHost = lbShapeList.SelectedIndex;
            popShape.IsOpen = false;

            DrawClickHost();
        }
        #region Menu event

        private void ToastPopUpNew_Window_LocationChanged(object sender, EventArgs e)
        {
            // Moving the window does not move an open Popup. Changing the offset briefly and
            // setting it back makes WPF work out the placement again relative to the toggle
            // button.
            if (popTextFeature.IsOpen && popTextFeature.PlacementTarget != null)
            {
                // HACK: Force update the positionof the AddTextToolBar popup menu  
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    popTextFeature.Placement = PlacementMode.Bottom;
                    popTextFeature.HorizontalOffset = 0.0001;
                    popTextFeature.HorizontalOffset = 0;
                    popTextFeature.VerticalOffset = 0.0001;
                    popTextFeature.VerticalOffset = 0;
                }));
            }
        }

        private void PenHost_Click(object sender, RoutedEventArgs e)
        {
            style = "2";
            // Picking a tool restores the host's own colour and size, because commands from the
            // viewer may have overwritten the shared fields.
            selectedColor = selectedColorHost;
            thickness = thicknessHost;
            TransparentToolBorders();
            HighlightToolBorder(sender);
            DrawClickHost();
            this.Dispatcher.BeginInvoke(new Action(() => { popTextFeature.IsOpen = false; }));
        }

        private void HighLighter_Click(object sender, RoutedEventArgs e)
        {
            style = "9";
            selectedColor = selectedColorHost;
            thickness = thicknessHost;
            TransparentToolBorders();
            HighlightToolBorder(sender);
            DrawClickHost();
            this.Dispatcher.BeginInvoke(new Action(() => { popTextFeature.IsOpen = false; }));
        }

        private void EraserHost_Click(object sender, RoutedEventArgs e)
        {
            style = "3";
            thickness = thicknessHost;

            TransparentToolBorders();
            HighlightToolBorder(sender);
            DrawClickHost();
            this.Dispatcher.BeginInvoke(new Action(() => { popTextFeature.IsOpen = false; }));
        }

        private void AddText_Click(object sender, RoutedEventArgs e)
        {
            style = "7";
            tBold = tBoldHost;
            tItalic = tItalicHost;
            tUnderline = tUnderlineHost;
            tAlignment = tAlignmentHost;
            ShapeOpacity = ShapeOpacityHost;
            tSize = tSizeHost;
            selectedColor = selectedColorHost;
            tFont = tFontHost;

            TransparentToolBorders();
            HighlightToolBorder(sender);
            DrawClickHost();

            // The text button toggles its toolbar. The toggle is deferred like the other pop-up
            // changes.
            if (popTextFeature.IsOpen)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { popTextFeature.IsOpen = false; }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() => { popTextFeature.IsOpen = true; }));
            }
        }

        private void CursorHost_Click(object sender, RoutedEventArgs e)
        {
            style = "1";

            TransparentToolBorders();
            HighlightToolBorder(sender);
            DrawClickHost();
            this.Dispatcher.BeginInvoke(new Action(() => { popTextFeature.IsOpen = false; }));
        }

        private void Shape_Click(object sender, RoutedEventArgs e)
        {
            style = "8";
            ShapeOpacity = ShapeOpacityHost;
            selectedColor = selectedColorHost;
            thickness = thicknessHost;
            fillShape = fillShapeHost;
            shape = shapeHost;

            TransparentToolBorders();
            HighlightToolBorder(sender);
            DrawClickHost();

            if (popShape.IsOpen)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { popShape.IsOpen = false; popTextFeature.IsOpen = false; }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() => { popShape.IsOpen = true; popTextFeature.IsOpen = false; }));
            }
        }
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            style = "10";
            TransparentToolBorders();
            HighlightToolBorder(sender);
            DrawClickHost();
            this.Dispatcher.BeginInvoke(new Action(() => { popTextFeature.IsOpen = false; }));
        }

        private void CaptureButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonMethods.RECT rect = CommonMethods.GetInstance.SystemDisplayRect();

                int x = rect.left;
                int y = rect.top;
                int width = rect.right - rect.left;
                int height = rect.bottom - rect.top;

                var directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductInfo.Name);

                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                Microsoft.Win32.SaveFileDialog savefileDialog = new Microsoft.Win32.SaveFileDialog();
                savefileDialog.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";
                savefileDialog.InitialDirectory = directoryPath;
                savefileDialog.FileName = "ToastPopUpWhiteBoard_" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height))
                using (System.Drawing.Graphics graphicsImage = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // The pop-up is hidden only while the screen is copied, then shown again
                    // before the save dialog appears, so the dialog has an owner on screen and the
                    // image does not show the pop-up.
                    Hide();
                    graphicsImage.CopyFromScreen(x, y, 0, 0, bitmap.Size);
                    this.Show();
                    if (savefileDialog.ShowDialog() == true)
                    {
                        // The image is always encoded as PNG, whatever extension or filter the
                        // user picked in the dialog.
                        bitmap.Save(savefileDialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                        string messageBoxText = GalviRio.Properties.strings.String_ScreenShotSavedSuccessfully + ": \n" + savefileDialog.FileName;
                        CommonMethods.GetInstance.DisplayNotification(messageBoxText, false, 5);
                    }
                }
                // After a capture the tool switches back to the cursor, so the canvas stops
                // catching input. Calling with a null sender makes HighlightToolBorder do nothing.
                CursorHost_Click(null, null);

            }
            catch (Exception ex)
            {
                // Brings the pop-up back if an exception occurred while it was hidden.
                this.Show();
                Log.WriteLogFile("E @ ToastPopUp - CaptureButton_Click : " + ex.ToString());
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            if (Whiteboard.InkCanvas != null)
            {
                Whiteboard.InkCanvas.Strokes.Clear();
                Whiteboard.InkCanvas.Children.Clear();
            }
            popTextFeature.IsOpen = false;
        }
        #endregion

        #endregion
        #region Write Board logic

        /// <summary>
        /// Applies the current tool code to the canvas. It does nothing until the window has
        /// loaded, and otherwise it first makes the drawing visible.
        /// </summary>
        private void DrawClickHost()
        {
            try
            {
                if (!WindowLoaded)
                    return;

                if (tgbtnShowHide.IsChecked == false)
                    tgbtnShowHide.IsChecked = true;

                tool = style;

                if (style.Equals("1"))
                {
                    Whiteboard.InkCanvas.Background = System.Windows.Media.Brushes.Transparent;
                    Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                }
                else if (style.Equals("2"))
                {
                    Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;

                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = selectedColor;
                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = thickness;
                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = thickness;
                    Whiteboard.InkCanvas.DefaultDrawingAttributes.FitToCurve = false;
                    Whiteboard.InkCanvas.DefaultDrawingAttributes.StylusTip = StylusTip.Ellipse;

                    Whiteboard.InkCanvas.DefaultDrawingAttributes.IsHighlighter = false;
                }
                else if (style.Equals("3"))
                {
                    Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                    // The eraser diameter is 2.5 times the thickness. For example, thickness 8
                    // gives a 20 by 20 eraser.
                    Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(thickness * 2.5, thickness * 2.5);
                }
                else if (style.Equals("7"))
                {
                    Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;

                    if (selectedTextBox != null)
                        ChangeSelectedTextBox();
                }
                else if (style.Equals("8"))
                {
                    Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                }
                else if (style.Equals("9"))
                {
                    Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;

                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = selectedColor;
                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = thickness;
                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = thickness;
                    Whiteboard.InkCanvas.DefaultDrawingAttributes.FitToCurve = false;
                    Whiteboard.InkCanvas.DefaultDrawingAttributes.StylusTip = StylusTip.Ellipse;

                    Whiteboard.InkCanvas.DefaultDrawingAttributes.IsHighlighter = true;
                }
                else if (style.Equals("10"))
                {
                    Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Select;

                    if (Whiteboard.InkCanvas != null)
                        ShapePropertiesChanged();

                    if (selectedTextBox != null)
                        ChangeSelectedTextBoxEditMode();
                }

                // Any open text toolbar on the overlay is closed whenever the tool is applied.
                Whiteboard.popupTextFeature.IsOpen = false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewWhiteBoardToolBox - DrawClickHost : " + ex.ToString());
            }
        }

        public void TransparentToolBorders()
        {
            rdoPenHost.IsChecked = false;
            rdoHighLighterHost.IsChecked = false;
            rdoEraserHost.IsChecked = false;
            rdoAddTextHost.IsChecked = false;
            rdoCursorHost.IsChecked = false;
            rdoShapeHost.IsChecked = false;
            rdoEdit.IsChecked = false;
        }

        private void HighlightToolBorder(object sender)
        {
            try
            {
                RadioButton rdoButton = sender as RadioButton;
                if (rdoButton != null)
                    rdoButton.IsChecked = true;
            }
            catch (Exception) { }
        }

        #endregion

        #region Shape

        #region Initialize

        public void Initialize()
        {
            // The handler is removed before it is added so it is never attached twice. The other
            // three handlers have no such guard.
            Whiteboard.InkCanvas.MouseLeftButtonDown -= new MouseButtonEventHandler(Whiteboard_MouseLeftButtonDown);
            Whiteboard.InkCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(Whiteboard_MouseLeftButtonDown);
            Whiteboard.InkCanvas.MouseMove += new MouseEventHandler(Whiteboard_PreviewMouseMove);
            Whiteboard.InkCanvas.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Whiteboard_PreviewMouseLeftButtonUp);
        }

        #endregion

        #region Event

        private void Whiteboard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Point point = e.GetPosition(Whiteboard.InkCanvas);

                // Tool "7" places a text box and tool "8" starts a shape at the pressed point. Ink
                // tools are handled by the InkCanvas itself.
                if (tool.Equals("7"))
                    CreateTextBox(point);
                else if (tool.Equals("8"))
                    StartDraw(point);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Shapes - Whiteboard_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        private void Whiteboard_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Point point = e.GetPosition(Whiteboard.InkCanvas);

                if (tool.Equals("8"))
                    UpdateDraw(point);
                else if (tool.Equals("3"))
                    EraseShape(e, point);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Shapes - Whiteboard_PreviewMouseMove : " + ex.ToString());
            }
        }

        private void Whiteboard_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (tool.Equals("8"))
                    FinishDraw();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Shapes - Whiteboard_PreviewMouseLeftButtonUp : " + ex.ToString());
            }
        }

        private void EraseShape(MouseEventArgs e, Point mousePosition)
        {
            // Shapes are erased only while the button is held, so a plain mouse move over a shape
            // does nothing.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
                return;

            // Uses eraserSize, which only the viewer's eraser command sets. The host's own eraser
            // does not change it, so the hit area can be empty.
            Rect eraserRect = new Rect(
                mousePosition.X - eraserSize / 2,
                mousePosition.Y - eraserSize / 2,
                eraserSize,
                eraserSize
            );

            // The children are copied to a list so one can be removed during the loop. At most one
            // shape is removed per mouse move.
            foreach (var child in Whiteboard.InkCanvas.Children.OfType<UIElement>().ToList())
            {
                if (child is System.Windows.Shapes.Shape shape)
                {
                    Rect shapeBounds = VisualTreeHelper.GetDescendantBounds(shape);
                    Rect shapeRect = shape.TransformToAncestor(Whiteboard.InkCanvas).TransformBounds(shapeBounds);

                    if (eraserRect.IntersectsWith(shapeRect))
                    {
                        Whiteboard.InkCanvas.Children.Remove(shape);
                        return;
                    }
                }
            }
        }

        public void StartDraw(Point e)
        {
            // Shape codes 0, 1, 3 and 5 have their own classes. The others are drawn from a fixed
            // path, and any unknown code draws nothing.
            if (shape == ShapeType.Ellipse)
            {
                var xellipse = new XEllipse(this);
                Objects.Add(xellipse.Id, xellipse);

                // This relies on the dictionary keeping insertion order, so Last is the object
                // just added. It also needs each Id to be new, or Add throws.
                var _this = Objects.Last();
                _this.Value.ToType<XEllipse>().Create(e);
            }
            else if (shape == ShapeType.Rectangle)
            {
                var xrectangle = new XRectangle(this);
                Objects.Add(xrectangle.Id, xrectangle);

                var _this = Objects.Last();
                _this.Value.ToType<XRectangle>().Create(e);
            }
            else if (shape == ShapeType.Arrow)
            {
                var xarrow = new XArrow(this);
                Objects.Add(xarrow.Id, xarrow);

                var _this = Objects.Last();
                _this.Value.ToType<XArrow>().Create(e);
            }
            else if (shape == ShapeType.Line)
            {
                var xline = new XLine(this);
                Objects.Add(xline.Id, xline);

                var _this = Objects.Last();
                _this.Value.ToType<XLine>().Create(e);
            }
            else
            {
                string svgPath = string.Empty;

                if (shape == ShapeType.Triangle)
                {
                    svgPath = "M 0 0 L -4 7 L 4 7 Z";
                }
                else if (shape == ShapeType.SolidArrow)
                {
                    // This path differs from the one in the picker list for the same index, so the
                    // drawn arrow and its preview icon do not match.
                    svgPath = "M 56 15 L 41 15 A 1 1 0 0 0 40 16 V 21 A 1 1 0 0 0 41 22 H 56 V 26 A 1 1 0 0 0 57 27 L 71 19 A 1 1 0 0 0 71 18 L 57 10 A 1 1 0 0 0 56 11 Z";
                }
                else if (shape == ShapeType.ArrowHead)
                {
                    svgPath = "M 0 0 L -18 38 L 0 29 L 18 38 Z";
                }
                else if (shape == ShapeType.Pentagon)
                {
                    svgPath = "M 0 0 L 16 0 L 22 -15 L 8 -26 L -6 -15 Z";
                }
                else if (shape == ShapeType.Hexagon)
                {
                    svgPath = "M 0 0 L 14 24 L 0 48 H -28 L -42 24 L -28 0 Z";
                }
                else if (shape == ShapeType.Star)
                {
                    svgPath = "M 0 0 L 2.5 7 L 9 7 L 4 11 L 6.5 18 L 0 13 L -6.5 18 L -4 11 L -9 7 L -2.5 7 Z";
                }
                else if (shape == ShapeType.Rhombus)
                {
                    svgPath = "M 0 0 L 19 24 L 0 48 L -19 24 Z";
                }
                else if (shape == ShapeType.BigO)
                {
                    svgPath = "M 0 9 V 21 C 0 30 17 30 17 21 V 9 C 17 0 0 0 0 9";
                }
                else
                {
                    return;
                }

                var xcustom = new XCustom(this, svgPath);
                Objects.Add(xcustom.Id, xcustom);

                var _this = Objects.Last();
                _this.Value.ToType<XCustom>().Create(e);
            }
        }

        public void UpdateDraw(Point e)
        {
            // IsObjectCreating is set outside this class by the shape objects. Moves and releases
            // while it is false are ignored.
            if (!IsObjectCreating)
                return;

            if (shape == ShapeType.Ellipse)
                Objects.Last().Value.ToType<XEllipse>().Update(e);
            else if (shape == ShapeType.Rectangle)
                Objects.Last().Value.ToType<XRectangle>().Update(e);
            else if (shape == ShapeType.Arrow)
                Objects.Last().Value.ToType<XArrow>().Update(e);
            else if (shape == ShapeType.Line)
                Objects.Last().Value.ToType<XLine>().Update(e);
            else if (new HashSet<int>() { 2, 4, 6, 7, 8, 9, 10, 11 }.Contains(shape))
                Objects.Last().Value.ToType<XCustom>().Update(e);
        }

        public void FinishDraw()
        {
            if (!IsObjectCreating)
                return;

            if (shape == ShapeType.Ellipse)
                Objects.Last().Value.Finish();
            else if (shape == ShapeType.Rectangle)
                Objects.Last().Value.Finish();
            else if (shape == ShapeType.Arrow)
                Objects.Last().Value.ToType<XArrow>().Finish();
            else if (shape == ShapeType.Line)
                Objects.Last().Value.ToType<XLine>().Finish();
            else if (new HashSet<int>() { 2, 4, 6, 7, 8, 9, 10, 11 }.Contains(shape))
                Objects.Last().Value.Finish();
        }

        /// <summary>
        /// Applies the current colour, fill, width and opacity to every selected shape on the
        /// canvas. Fill is removed when fillShape is false.
        /// </summary>
        private void ShapePropertiesChanged()
        {
            var selectedElements = Whiteboard.InkCanvas.GetSelectedElements();

            foreach (var child in selectedElements.OfType<System.Windows.Shapes.Shape>())
            {
                child.Fill = fillShape ? new SolidColorBrush(selectedColor) : null;
                child.Stroke = new SolidColorBrush(selectedColor);
                child.StrokeThickness = thickness;
                child.Opacity = ShapeOpacity;
            }
        }

        #endregion

        #endregion

        #region Add Text

        public void CreateTextBox(Point e)
        {
            Brush solidColorBrush = new SolidColorBrush(selectedColor);

            // Width and Height set to NaN make the box size itself to its text. Transparent
            // borders and background make only the text visible.
            TextBox textBox = new TextBox
            {
                Width = double.NaN,
                Height = double.NaN,
                BorderBrush = Brushes.Transparent,
                Background = Brushes.Transparent,
                FontWeight = tBold ? FontWeights.Bold : FontWeights.Normal,
                FontStyle = tItalic ? FontStyles.Italic : FontStyles.Normal,
                TextDecorations = tUnderline ? TextDecorations.Underline : null,
                FontFamily = new System.Windows.Media.FontFamily(tFont),
                FontSize = tSize,
                Foreground = solidColorBrush,
                TextAlignment = TextAlignment.Left,
                Opacity = ShapeOpacity
            };

            if (tAlignment == "1")
                textBox.TextAlignment = TextAlignment.Center;
            else if (tAlignment == "2")
                textBox.TextAlignment = TextAlignment.Right;

            InkCanvas.SetLeft(textBox, e.X);
            InkCanvas.SetTop(textBox, e.Y);
            Whiteboard.InkCanvas.Children.Add(textBox);

            // Focus is given before the handlers are attached, so GotFocus may not run for this
            // first focus. selectedTextBox is therefore set directly at the end.
            textBox.Focus();
            textBox.PreviewMouseDoubleClick += new MouseButtonEventHandler(textBox_PreviewMouseDoubleClick);
            textBox.PreviewKeyDown += new KeyEventHandler(TextBox_PreviewKeyDown);
            textBox.LostFocus += new RoutedEventHandler(TextBox_LostFocus);
            textBox.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
            selectedTextBox = textBox;
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            selectedTextBox = textBox;
            textBox.IsReadOnly = false;
            Whiteboard.popupTextFeature.PlacementTarget = textBox;

            TextFeaturePopUpOpen(textBox);
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return is handled here because a TextBox does not accept new lines by default. The
            // new line is inserted at the caret, and the caret is moved past it.
            if (e.Key == Key.Return)
            {
                var sentTextBox = sender as TextBox;
                int currnetCaretIndex = sentTextBox.CaretIndex;
                sentTextBox.Text = sentTextBox.Text.Insert(currnetCaretIndex, Environment.NewLine);
                sentTextBox.CaretIndex = currnetCaretIndex + Environment.NewLine.Length;
                e.Handled = true;
            }
        }

        private void textBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // In edit mode, a double click makes a read-only text box editable again.
            if (tool.Equals("10"))
            {
                TextBox textBox = sender as TextBox;
                focusLost = false;
                textBox.Focusable = true;
                textBox.IsReadOnly = false;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            // A box left empty or with only white space is removed, so stray clicks leave nothing
            // behind. Otherwise it is frozen as read-only.
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                Whiteboard.InkCanvas.Children.Remove(textBox);
            }
            else
            {
                focusLost = true;
                textBox.IsReadOnly = true;
            }

            textBox.Focusable = false;
            Whiteboard.popupTextFeature.IsOpen = false;
            // Clearing the selection stops later tool changes from restyling this box.
            selectedTextBox = null;
        }

        private void TextFeaturePopUpOpen(TextBox textBox)
        {
            Whiteboard.tgbBold.IsChecked = textBox.FontWeight == FontWeights.Bold;
            Whiteboard.tgbItalic.IsChecked = textBox.FontStyle == FontStyles.Italic;
            Whiteboard.tgbUnderline.IsChecked = textBox.TextDecorations == TextDecorations.Underline;
            Whiteboard.tgbLeftAlign0.IsChecked = textBox.TextAlignment == TextAlignment.Left;
            Whiteboard.tgbCenterAlign1.IsChecked = textBox.TextAlignment == TextAlignment.Center;
            Whiteboard.tgbRightAlign2.IsChecked = textBox.TextAlignment == TextAlignment.Right;
            // This selects the font size and family on the overlay's toolbar to match the box. An
            // item that is not in the list leaves nothing selected.
            Whiteboard.cmbFontSize.SelectedItem = textBox.FontSize;
            Whiteboard.cmbFontFamily.SelectedItem = textBox.FontFamily;
            Whiteboard.popupTextFeature.StaysOpen = true;
            Whiteboard.popupTextFeature.IsOpen = true;
        }

        /// <summary>
        /// Requires selectedTextBox to be non-null. Callers check this first. Any alignment code
        /// other than "0" or "1" gives right alignment.
        /// </summary>
        public void ChangeSelectedTextBox()
        {
            selectedTextBox.FontWeight = tBold ? FontWeights.Bold : FontWeights.Normal;
            selectedTextBox.FontStyle = tItalic ? FontStyles.Italic : FontStyles.Normal;
            selectedTextBox.TextDecorations = tUnderline ? TextDecorations.Underline : null;

            if (tAlignment == "0") selectedTextBox.TextAlignment = TextAlignment.Left;
            else if (tAlignment == "1") selectedTextBox.TextAlignment = TextAlignment.Center;
            else selectedTextBox.TextAlignment = TextAlignment.Right;

            selectedTextBox.Opacity = ShapeOpacity;
            selectedTextBox.FontSize = tSize;
            selectedTextBox.Foreground = new SolidColorBrush(selectedColor);
            selectedTextBox.FontFamily = new System.Windows.Media.FontFamily(tFont);
        }

        /// <summary>
        /// In edit mode only the colour and opacity of the selected box change. The font settings
        /// are kept.
        /// </summary>
        public void ChangeSelectedTextBoxEditMode()
        {
            selectedTextBox.Opacity = ShapeOpacity;
            selectedTextBox.Foreground = new SolidColorBrush(selectedColor);
        }

        #endregion
    }
}
