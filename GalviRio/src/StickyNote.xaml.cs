/*
 * Hosts a WPF sticky-note window where the user writes rich text, picks a font, size and color
 * theme, and can save the note as an RTF file in a product folder under Documents. The constructor
 * stores itself in the static Instance, which Window_Closed clears, and makes itself the
 * DataContext so the XAML can bind to IsSaveEnabled and MachineName through PropertyChanged. Each
 * text change recomputes IsSaveEnabled with IsRichTextBoxEmpty and stamps the last-update label.
 * The popup menu enables its items from the clipboard and selection each time it opens. AddViewer
 * and RemoveViewer keep a list of viewer names and set MachineName from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GalviRio
{
    public partial class StickyNote : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the most recently constructed note; a second window replaces the reference, and
        /// closing any note sets it back to null.
        /// </summary>
        public static StickyNote? Instance;
        public string? ComputerName;

        public StickyNote(string stickyNoteViewerName)
        {
            // ProcessRenderMode is process-wide, so every WPF window in the process renders in
            // software from this point on.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            Instance = this;
            AddViewer(stickyNoteViewerName);

            // Sorted by Source so that the FindIndex lookup below searches the same order the
            // ComboBox shows.
            cmbFontFamily.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source);
            cmbFontSize.ItemsSource = new List<double>() { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };

            IsSaveEnabled = false;
            // FindIndex gives -1 when Segoe UI is not installed, which leaves the ComboBox with no
            // selection; setting the index raises cmbFontFamily_SelectionChanged, which applies
            // the font.
            cmbFontFamily.SelectedIndex = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList().FindIndex(x => x.Source == "Segoe UI");
            // Index 6 of the size list is 16.
            cmbFontSize.SelectedIndex = 6;

            DataContext = this;
        }

        #region Save Function

        public event PropertyChangedEventHandler? PropertyChanged;
        private bool _isSaveEnabled;
        /// <summary>
        /// Notifies only on an actual change, so repeated TextChanged events with the same empty or
        /// non-empty state raise no binding updates.
        /// </summary>
        public bool IsSaveEnabled
        {
            get { return _isSaveEnabled; }
            set
            {
                if (_isSaveEnabled != value)
                {
                    _isSaveEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSaveEnabled)));
                }
            }
        }

        #endregion

        #region Top Level Operation

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            rtbStickyText.Focus();
        }

        private void btnStickyNoteClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this event guarantees; it moves the
            // window while the user drags.
            this.DragMove();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Personal resolves to the user's Documents folder; the product subfolder is created
            // on first save so the dialog can open there.
            string hostSideFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductInfo.Name);
            if (!Directory.Exists(hostSideFolderPath))
            {
                Directory.CreateDirectory(hostSideFolderPath);
            }

            // The suggested name follows StickyNote_<viewer text>_<yyyyMMdd_HHmmss>.rtf, so saves
            // made in different seconds get different default names.
            Microsoft.Win32.SaveFileDialog saveFileDialog = new()
            {
                Filter = "Rich Text Format (*.rtf)|*.rtf|All files (*.*)|*.*",
                InitialDirectory = hostSideFolderPath,
                FileName = "StickyNote_" + tbViewerComputerName.Text.ToString() + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".rtf"
            };
            // ShowDialog returns a nullable bool, so both Cancel and null skip the save.
            if (saveFileDialog.ShowDialog() == true)
            {
                // Create a file stream.
                using (FileStream fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create))
                {
                    // Save rich text format contents to  file stream.
                    TextRange range = new TextRange(rtbStickyText.Document.ContentStart, rtbStickyText.Document.ContentEnd);
                    // The foreground is forced to black only for the duration of the save, so the
                    // RTF is written in black. The content kept here is put back afterwards.
                    using MemoryStream original = new MemoryStream();
                    // XamlPackage keeps every run's own formatting, including its foreground, so
                    // the snapshot can restore colors that the black override replaces.
                    range.Save(original, DataFormats.XamlPackage);
                    range.ApplyPropertyValue(TextElement.ForegroundProperty, System.Windows.Media.Brushes.Black);
                    range.Save(fileStream, DataFormats.Rtf);
                    // The snapshot stream is rewound first; otherwise Load would start reading at
                    // its end.
                    original.Position = 0;
                    range.Load(original, DataFormats.XamlPackage);
                }
            }
        }

        /// <summary>
        /// The size is applied to the whole RichTextBox rather than only the selection; runs that
        /// carry their own size keep it.
        /// </summary>
        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (rtbStickyText.IsReadOnly == false && (cmbFontSize.SelectedItem != null))
                {
                    // The list items are doubles, so SelectedValue unboxes directly to double.
                    rtbStickyText.FontSize = (double)cmbFontSize.SelectedValue;
                    rtbStickyText.Focus();
                }
            }
            catch (Exception)
            {
            }
        }

        private void cmbFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Like the size handler, this sets the control-wide font family; it also fires
                // when rtbStickyText_SelectionChanged sets SelectedItem.
                if (rtbStickyText.IsReadOnly == false && (cmbFontFamily.SelectedItem != null))
                {
                    rtbStickyText.FontFamily = (System.Windows.Media.FontFamily)cmbFontFamily.SelectedItem;
                    rtbStickyText.Focus();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Instance = null;
        }

        #endregion

        #region StickyNotes Operation

        private void rtbStickyText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Save becomes available as soon as the document has any insertion positions between
            // start and end, so whitespace alone counts as content.
            IsSaveEnabled = !IsRichTextBoxEmpty((sender as RichTextBox)!);
            tbLastUpdate.Text = Properties.strings.String_LastUpdate + " " + DateTime.Now.ToString();
        }

        /// <summary>
        /// A document that holds only one empty paragraph has its first forward and last backward
        /// insertion positions at the same spot, so the pointers compare equal; a document with no
        /// blocks at all returns true before any pointer is taken.
        /// </summary>
        private bool IsRichTextBoxEmpty(RichTextBox rtb)
        {
            if (rtb.Document.Blocks.Count == 0)
            {
                return true;
            }

            // Obtains TextPointer to the start of content in RichTextBox.
            TextPointer startPointer = rtb.Document.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward);

            // Obtains TextPointer to the end of content in RichTextBox.
            TextPointer endPointer = rtb.Document.ContentEnd.GetNextInsertionPosition(LogicalDirection.Backward);

            // indicates whether the RichTextBox has no content
            bool docIsEmpty = startPointer.CompareTo(endPointer) == 0;
            return docIsEmpty;
        }

        private void rtbStickyText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            TextSelection selection = rtbStickyText.Selection;
            // A collapsed caret keeps the toolbar state as it was, so only a real selection
            // updates the toggles and font boxes.
            if (selection.IsEmpty)
            {
                return;
            }

            // GetPropertyValue returns DependencyProperty.UnsetValue when the selection mixes
            // formats, so the type patterns fail and the toggle ends up unchecked.
            tgbBold.IsChecked = (selection.GetPropertyValue(TextElement.FontWeightProperty) is System.Windows.FontWeight weight) && weight == FontWeights.Bold;
            tgbItalic.IsChecked = (selection.GetPropertyValue(TextElement.FontStyleProperty) is FontStyle style) && style == FontStyles.Italic;
            tgbUnderline.IsChecked = (selection.GetPropertyValue(Inline.TextDecorationsProperty) is TextDecorationCollection textDecorations) && textDecorations == TextDecorations.Underline;
            // With mixed fonts the value is UnsetValue, which matches no item; a real family
            // raises cmbFontFamily_SelectionChanged.
            cmbFontFamily.SelectedItem = selection.GetPropertyValue(TextElement.FontFamilyProperty);
            cmbFontSize.Text = selection.GetPropertyValue(TextElement.FontSizeProperty)?.ToString();
        }

        private void rtbStickyText_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any click in the text dismisses the custom menu.
            popCustomMenu.IsOpen = false;
        }

        private void btnMoreIcon_Click(object sender, RoutedEventArgs e)
        {
            popCustomMenu.IsOpen = true;
        }

        private void CustomMenuPopup_Opened(object sender, EventArgs e)
        {
            // Evaluated every time the popup opens; empty or whitespace-only clipboard text
            // disables Paste.
            if (Clipboard.GetText().Trim().Length > 0)
            {
                menuPaste.IsEnabled = true;
            }
            else
            {
                menuPaste.IsEnabled = false;
            }

            if (!IsRichTextBoxEmpty((rtbStickyText as RichTextBox)!))
            {
                menuSelectAll.IsEnabled = true;

                // A whitespace-only selection disables Cut and Copy even though text is selected.
                if (rtbStickyText.Selection.Text.Trim().Length > 0)
                {
                    menuCut.IsEnabled = true;
                    CopyMenuItem.IsEnabled = true;
                }
                else
                {
                    menuCut.IsEnabled = false;
                    CopyMenuItem.IsEnabled = false;
                }
            }
            else
            {
                menuSelectAll.IsEnabled = false;
                menuCut.IsEnabled = false;
                CopyMenuItem.IsEnabled = false;
            }
        }

        private void menuSelectAll_Click(object sender, RoutedEventArgs e)
        {
            rtbStickyText.SelectAll();
            popCustomMenu.IsOpen = false;
            rtbStickyText.Focus();
        }

        private void menuCut_Click(object sender, RoutedEventArgs e)
        {
            rtbStickyText.Cut();
            popCustomMenu.IsOpen = false;
            rtbStickyText.Focus();
        }

        private void menuCopy_Click(object sender, RoutedEventArgs e)
        {
            rtbStickyText.Copy();
            popCustomMenu.IsOpen = false;
            rtbStickyText.Focus();
        }

        private void menuPaste_Click(object sender, RoutedEventArgs e)
        {
            // In read-only mode nothing happens and the popup stays open.
            if (rtbStickyText.IsReadOnly == false)
            {
                rtbStickyText.Paste();
                popCustomMenu.IsOpen = false;
                rtbStickyText.Focus();
            }
        }

        private void menuClearAll_Click(object sender, RoutedEventArgs e)
        {
            if (rtbStickyText.IsReadOnly == false)
            {
                // Clearing leaves zero blocks, which IsRichTextBoxEmpty reports as empty, so the
                // resulting TextChanged turns Save off.
                rtbStickyText.Document.Blocks.Clear();
                popCustomMenu.IsOpen = false;
                rtbStickyText.Focus();
            }
        }

        /// <summary>
        /// Each color handler sets three shades, for the outer grid, the toolbar and the text area,
        /// then marks the clicked swatch.
        /// </summary>
        private void brdYellow_Click(object sender, RoutedEventArgs e)
        {
            grdMain.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xf6, 0xf7, 0xac));
            brdTools.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xf2, 0xf4, 0x9f));
            rtbStickyText.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xfd, 0xfc, 0xd1));

            // The handler must be attached to the swatch Border itself, because HighlightBorder
            // thickens whatever sender it receives.
            HighlightBorder(sender as System.Windows.Controls.Border);
        }

        private void brdPink_Click(object sender, RoutedEventArgs e)
        {
            grdMain.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xe7, 0xcc, 0xf8));
            brdTools.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xd8, 0xc1, 0xf0));
            rtbStickyText.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xf9, 0xe8, 0xff));

            HighlightBorder(sender as System.Windows.Controls.Border);
        }

        private void brdGreen_Click(object sender, RoutedEventArgs e)
        {
            grdMain.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xde, 0xf8, 0x97));
            brdTools.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xcf, 0xee, 0x8f));
            rtbStickyText.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xf0, 0xff, 0xbd));

            HighlightBorder(sender as System.Windows.Controls.Border);
        }

        private void brdBlue_Click(object sender, RoutedEventArgs e)
        {
            grdMain.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xd2, 0xe8, 0xf9));
            brdTools.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xc3, 0xdf, 0xf6));
            rtbStickyText.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xe4, 0xf2, 0xfd));

            HighlightBorder(sender as System.Windows.Controls.Border);
        }

        private void brdOrange_Click(object sender, RoutedEventArgs e)
        {
            grdMain.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xf3, 0xe0, 0xa9));
            brdTools.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xe4, 0xd5, 0xa1));
            rtbStickyText.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xfe, 0xef, 0xc9));

            HighlightBorder(sender as System.Windows.Controls.Border);
        }

        private void brdWhite_Click(object sender, RoutedEventArgs e)
        {
            grdMain.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xee, 0xf4, 0xf7));
            brdTools.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xd5, 0xe3, 0xea));
            rtbStickyText.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xff, 0xff, 0xff));

            HighlightBorder(sender as System.Windows.Controls.Border);
        }

        /// <summary>
        /// All six swatches are reset to thickness 1 before the chosen one gets 2, so only one
        /// stays marked; the control foreground is set to black, while runs with their own
        /// foreground keep it.
        /// </summary>
        private void HighlightBorder(Border brdColorDropDown)
        {
            brdYellow.BorderThickness = new Thickness(1);
            brdGreen.BorderThickness = new Thickness(1);
            brdPink.BorderThickness = new Thickness(1);
            brdBlue.BorderThickness = new Thickness(1);
            brdOrange.BorderThickness = new Thickness(1);
            brdWhite.BorderThickness = new Thickness(1);
            brdColorDropDown.BorderThickness = new Thickness(2);
            rtbStickyText.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);

            popCustomMenu.IsOpen = false;
            rtbStickyText.Focus();
        }

        /// <summary>
        /// Keeps the three alignment toggles mutually exclusive by checking the clicked one and
        /// unchecking the other two.
        /// </summary>
        private void btnLeftAlign_Click(object sender, RoutedEventArgs e)
        {
            btnLeftAlign.IsChecked = true;
            btnCenterAlign.IsChecked = false;
            btnRightAlign.IsChecked = false;
        }

        private void btnCenterAlign_Click(object sender, RoutedEventArgs e)
        {
            btnCenterAlign.IsChecked = true;
            btnLeftAlign.IsChecked = false;
            btnRightAlign.IsChecked = false;
        }

        private void btnRightAlign_Click(object sender, RoutedEventArgs e)
        {
            btnRightAlign.IsChecked = true;
            btnLeftAlign.IsChecked = false;
            btnCenterAlign.IsChecked = false;
        }

        #endregion

        #region Viewer/HostName Operation
        private string machinename = string.Empty;
        /// <summary>
        /// The setter appends "'s ", so assigning "PC1" stores "PC1's "; assigning the getter's
        /// value back would append the suffix a second time.
        /// </summary>
        public string MachineName
        {
            get => machinename;
            set
            {
                var newValue = value + @"'s ";
                // The comparison uses the suffixed value, so setting the same name twice raises no
                // event.
                if (machinename != newValue)
                {
                    machinename = newValue;
                    OnPropertyChanged(nameof(MachineName));
                }
            }
        }
        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Unique viewer names in the order they were added; the last entry is the one RemoveViewer
        /// falls back to.
        /// </summary>
        private List<string> ViewerList = new List<string>();

        public void AddViewer(string ViewerName)
        {
            // Names that are empty or contain "@RPCWeb" are ignored entirely; a duplicate is not
            // added again but still becomes the displayed MachineName.
            if (!string.IsNullOrEmpty(ViewerName) && !ViewerName.Contains("@RPCWeb"))
            {
                if (!ViewerList.Contains(ViewerName))
                {
                    ViewerList.Add(ViewerName);
                }
                MachineName = ViewerName;
            }
        }

        public void RemoveViewer(List<ConnectedViewerInfoClass> ConnectedViewersList)
        {
            List<string> connectedViewerListToCompare = ConnectedViewersList.Select(v =>
            {
                // matches Display name with username and domainname
                Match match = Regex.Match(v.viewerName!, @"^(.*) \([^)]*\)$");
                return match.Success ? match.Groups[1].Value : null;
            }
            )
            .Where(name => !string.IsNullOrEmpty(name)).ToList()!;

            // Takes the first name from the symmetric difference; with ViewerList [A, B] and
            // connected [A] it yields B, and with no difference it yields null.
            string disconnectedViewer = ViewerList
                .Except(connectedViewerListToCompare)
                .Union(connectedViewerListToCompare.Except(ViewerList))
                .ToList()
                .FirstOrDefault()!;

            // A name present only on the connected side, or a null, fails this check and leaves
            // the list and MachineName unchanged.
            if (ViewerList.Contains(disconnectedViewer))
            {
                ViewerList.Remove(disconnectedViewer);
                // Shows the last remaining viewer; if the list is now empty, MachineName keeps the
                // removed name.
                MachineName = ViewerList.Any() ? ViewerList.LastOrDefault()! : disconnectedViewer;
            }
        }

        #endregion
    }
}
