/*
 * Keeps a full-screen whiteboard window sized to the display and applies text formatting from its
 * toolbar. It sizes itself at construction and again on every display settings change, and drops
 * that subscription when closed. Toolbar handlers write bold, italic, underline, alignment, font
 * size and family to the text box in selectedTextBox on the shared RemotePCMainUI instance's
 * HostToastPopUPObj, and most of them skip the change when none is selected. Topmost is cleared
 * while the window is active and set again when it loses activation, and hovering the feature bar
 * shows a hand cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for WhiteboardCanvas.xaml
    /// </summary>
    public partial class WhiteboardCanvas : Window
    {
        public WhiteboardCanvas()
        {
            // ProcessRenderMode applies to the whole process, not just this window, and it is set
            // before the window's content is built.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            InitializeComponent();

            // To Update MonitorResolution During WhiteBoard is in draw mode.

            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            // DisplaySettingsChanged only fires on later changes, so the first sizing happens
            // here.
            SetWhiteBoardDimensions();
        }

        private void DrawingCanvas_Deactivated(object sender, EventArgs e)
        {
            // Once another window takes activation, this window is forced above it so the
            // whiteboard stays visible.
            DrawingCanvas.Topmost = true;
        }

        private void DrawingCanvas_Activated(object sender, EventArgs e)
        {
            DrawingCanvas.Topmost = false;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            SetWhiteBoardDimensions();
        }

        #region "Unsubscribed events"

        private void DrawingCanvas_Closed(object sender, EventArgs e)
        {
            // A new delegate with the same target and method compares equal, so this removes the
            // handler added in the constructor; without it the static event would keep calling
            // this closed window.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        #endregion

        #region "TextFeature"
        private void DrawingCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // Fonts are listed in order of their Source name.
            cmbFontFamily.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source);
            cmbFontSize.ItemsSource = new List<Double>() { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
        }

        private void btnBold_Click(object sender, RoutedEventArgs e)
        {
            if (RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox == null) return;
            // IsChecked is a nullable bool, so an indeterminate state counts as unchecked here.
            if (tgbBold.IsChecked == true)
                RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.FontWeight = FontWeights.Bold;
            else
                RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.FontWeight = FontWeights.Normal;
        }

        private void btnItalic_Click(object sender, RoutedEventArgs e)
        {
            if (RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox == null) return;
            if (tgbItalic.IsChecked == true)
                RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.FontStyle = FontStyles.Italic;
            else
                RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.FontStyle = FontStyles.Normal;
        }

        private void btnUnderline_Click(object sender, RoutedEventArgs e)
        {
            if (RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox == null) return;
            if (tgbUnderline.IsChecked == true)
                RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.TextDecorations = TextDecorations.Underline;
            else
                RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.TextDecorations = null;
        }

        #endregion

        #region"Variable"
        /// <summary>
        /// Holds the last character of the chosen alignment button's name: "0" left, "1" center,
        /// anything else right.
        /// </summary>
        private String tAlignment = "0";
        private String tFont = "Arial";
        private int tSize = 12;
        #endregion

        #region"TextChanged Event"

        private void btnAlign_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing all three and re-checking only the sender makes the toggle buttons act
                // as a single-choice group.
                tgbLeftAlign0.IsChecked = false;
                tgbCenterAlign1.IsChecked = false;
                tgbRightAlign2.IsChecked = false;

                ToggleButton rb = (ToggleButton)sender;
                rb.IsChecked = true;
                String rbName = rb.Name.ToString();
                // The alignment is read from the button's name, so tgbCenterAlign1 yields "1" and
                // maps to Center below.
                tAlignment = rbName.Substring(rbName.Length - 1);

                if (tAlignment == "0")
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.TextAlignment = TextAlignment.Left;
                else if (tAlignment == "1")
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.TextAlignment = TextAlignment.Center;
                else
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.TextAlignment = TextAlignment.Right;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(string.Format("E WhiteBoardCanvas @ btnAlign_Checked : {0}", ex));
            }
        }

        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are doubles with whole values, so 14 becomes "14" and parses to 14; a failed
            // parse would leave tSize at 0.
            Int32.TryParse(((ComboBox)sender).SelectedItem.ToString(), out tSize);

            // Size and font are applied only when a text box is selected.
            if (RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox != null)
                RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.FontSize = tSize;
        }

        private void cmbFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            // The item is a FontFamily from the system list, whose string form is its family name,
            // and that name is used to build the new FontFamily below.
            tFont = comboBox.SelectedItem.ToString();

            if (RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox != null)
                RemotePCMainUI.GetInstance.HostToastPopUPObj.selectedTextBox.FontFamily = new FontFamily(tFont);
        }

        #endregion

        #region"MouseEnter and Leave for FeatureBar"

        Cursor savedCursor;
        private void PopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            // The previous override, possibly null for none, is kept so the leave handler can put
            // it back.
            savedCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void PopUp_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = savedCursor;
        }

        #endregion

        #region"Common Method"

        private void SetWhiteBoardDimensions()
        {
            try
            {
                // Width and height come from the edge differences, e.g. left -1920 and right 0
                // give a width of 1920; left and top may be negative on a secondary monitor.
                CommonMethods.RECT rDisplay = CommonMethods.GetInstance.SystemDisplayRect();
                int screenWidth = rDisplay.right - rDisplay.left;
                int screenHeight = rDisplay.bottom - rDisplay.top;

                Log.WriteLogFile(string.Format("CanvasDimentions - screenWidth : {0}  | screenHeight : {1}  | Left : {2}  | Top : {3}", screenWidth, screenHeight,rDisplay.left,rDisplay.top));

                // The move and resize are queued onto the window's dispatcher because this runs
                // from the constructor and from a system event that may arrive on another thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Left = rDisplay.left;
                    this.Top = rDisplay.top;
                    this.Width = screenWidth;
                    this.Height = screenHeight;
                }), null);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E WhiteboardCanvas @ SetWhiteBoardDimensions : {ex}");
            }
        }

        #endregion
    }
}
