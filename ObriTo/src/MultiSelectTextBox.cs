using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for MultiSelectTextBox.xaml
    /// A user control that implements an ItemControl for selected list, and a
    /// textbox and asscociated popup containing a Available item list.
    /// </summary>
    public partial class MultiSelectTextBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Command to remove item from the SelectedList and return it to the AvailableList
        /// </summary>
        public static RoutedUICommand RemoveCommand = new RoutedUICommand("Remove", "RemoveCommand", typeof(MultiSelectTextBox));

        /// <summary>
        /// Selected item list. This is list of selected items, typically bound to the two-way
        /// </summary>
        public static readonly DependencyProperty SelectedListProperty = DependencyProperty.Register("SelectedList", typeof(IList), typeof(MultiSelectTextBox), new UIPropertyMetadata(null));

        /// <summary>
        /// indicates whether new items can be entered and added
        /// </summary>
        public static readonly DependencyProperty AllowNewItemsProperty = DependencyProperty.Register("AllowNewItems", typeof(bool), typeof(MultiSelectTextBox), new UIPropertyMetadata(true));

        /// <summary>
        /// what's available to select from
        /// </summary>
        public static readonly DependencyProperty AvailableListProperty
            = DependencyProperty.Register("AvailableList", typeof(ObservableCollection<MyData>), typeof(MultiSelectTextBox), new UIPropertyMetadata(AvailableList_Changed));

        private bool alreadyselected = false;
        /// <summary>
        /// Will be raised if new item entered and added to the list. Can be used with AllowNewList DP to create objects
        /// on the fly.
        /// </summary>
        public delegate object CreateObjectDelegate(string DisplayName);
        public event CreateObjectDelegate m_createObjectDelegate = null;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool m_fetchingData = false;
        public bool FetchingData
        {
            get { return m_fetchingData; }
            set
            {
                // Setting the value always raises PropertyChanged, even when the new value equals
                // the old one.
                m_fetchingData = value;
                NotifyPropertyChanged("FetchingData");
            }
        }
        public bool m_availableListLoaded = false;

        /// <summary>
        /// forces refresh of the control, and re-runs the binding expression associated with SelectedItems
        /// </summary>
        public void Refresh()
        {
            ListCollectionView collectionView = GetListCollectionView();
            if (collectionView != null)
            {
                collectionView.Refresh();
            }
        }

        public MultiSelectTextBox()
        {
            InitializeComponent();

            // doesn't really get set this way, but for controls we need to specify our DataContext is ourselves.
            this.DataContext = this;

            // The placement callback also closes the popup when the mouse is not over this control
            // and the text box does not have keyboard focus at the moment WPF recomputes the popup position.
            m_popup.CustomPopupPlacementCallback += PopupRepositioning;

            this.CommandBindings.Add(new CommandBinding(RemoveCommand, RemoveCommand_Execute, RemoveCommand_CanExecute));
        }

        /// <summary>
        /// Custom popup placement that will position it under the parent text entry box
        /// </summary>
        /// <param name="popupSize"></param>
        /// <param name="targetSize"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private CustomPopupPlacement[] PopupRepositioning(Size popupSize, Size targetSize, Point offset)
        {

            Point mousePositionRelativeToWindow = Mouse.GetPosition(this);
            if ((this.InputHitTest(mousePositionRelativeToWindow)) == null && !m_searchTextBox.IsKeyboardFocusWithin)
            {
                m_popup.IsOpen = false;
            }
            return new CustomPopupPlacement[]
            {
                new CustomPopupPlacement(new Point((0.01-offset.X) , root.ActualHeight - (offset.Y)),  PopupPrimaryAxis.Horizontal)
            };
        }

        /// <summary>
        /// removes a selected item from the list if the remove command is issued
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is not MyData is ignored.
            MyData selectedItem = e.Parameter as MyData;
            if (selectedItem != null)
            {
                SelectedList.Remove(selectedItem);

                // The removed item returns to the suggestions only if an equal item is not already
                // there. Refresh then re-runs the filter so it is shown again.
                if (!AvailableList.Contains(selectedItem))
                {
                    AvailableList.Add(selectedItem);
                }

                Refresh();
                m_searchTextBox.Focus();
            }
        }

        private void RemoveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Either move selected item in popup list to the selected item list, or, if no item selected
        /// attempts to find an existing item in the popup list with display text equal to the entered text, and
        /// uses this instead. If nothing matches, and AllowNewItems is true, will raise the CreateObjectDelegate event
        /// and use the return value to create a new object that is added to the selected item list
        /// </summary>
        /// <returns></returns>
        private bool SelectSelectedItem(object sender)
        {
            // m_availableListLoaded becomes true only in AvailableList_Changed and is cleared by
            // F5. Until the list is assigned again, Enter or a double click only opens the popup
            // and selects nothing.
            if (!m_availableListLoaded)
            {
                m_popup.IsOpen = true;
                return false;
            }
            bool result = false;
            string displayName = string.Empty;
            MyData selectedItem = null;

            // check for selected item in popup list
            if (m_popup.IsOpen)
            {
                MyData source = m_searchDataListBox.SelectedItem as MyData;
                if (source != null)
                {
                    selectedItem = source;
                }
            }
            else
            {
                displayName = m_searchTextBox.Text;

                // not explicitly selected, so see if it matches existing one exactly. 
                foreach (var availableItem in AvailableList)
                {
                    if (availableItem is null)
                        continue;

                    // The typed text must equal the whole display text, ignoring case. For example
                    // "Bob" matches "bob" but not "Bobby". A partial match is only a suggestion in
                    // the popup.
                    if (availableItem.DisplayText.Equals(displayName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        selectedItem = availableItem;
                        break;
                    }
                }
            }



            // didn't match or allow new, so see if we can get the client to create an object from the raw name (it is expected to then return an instance of MyData
            if (selectedItem == null && AllowNewItems && displayName != string.Empty && m_createObjectDelegate != null)
            {
                object newObject = m_createObjectDelegate(displayName);
                if (newObject != null && newObject is MyData)
                {
                    selectedItem = newObject as MyData;
                    // AvailableList receives a separate MyData with the same display text, kept in
                    // order by Helpers.AddSorted. SearchFilter hides it by display text while the
                    // returned object stays selected.
                    Helpers.AddSorted(AvailableList, new MyData(selectedItem.DisplayText));

                }
            }

            // add selected item to selection list if it's non-null
            if (selectedItem != null)
            {
                // A duplicate leaves SelectedList unchanged. It clears the text, shows the
                // duplicate message and sets alreadyselected, so the Return handler does not
                // replace that message with the generic one.
                if (SelectedList.Contains(selectedItem) == false)
                {
                    SelectedList.Add(selectedItem);
                    m_searchTextBox.Text = string.Empty;
                    m_searchTextBox.Focus();
                    m_popup.IsOpen = false;
                    result = true;
                    Refresh();
                }
                else
                {
                    m_searchTextBox.Text = string.Empty;
                    UpdateErrorMessage(sender, ObriTo.Properties.strings.String_ShareValidateMsg1);
                    alreadyselected = true; m_searchTextBox.Focus();
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// filter function for the collection view we are using that allows an item to be
        /// filtered by its presence in the hidden selected item list, or by its inability
        /// to meet the string filter in the m_searcTextBox
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool SearchFilter(object obj)
        {
            IMultiSelctTextBoxData data = obj as IMultiSelctTextBoxData;
            if (data != null)
            {
                if (SelectedList != null)
                {
                    foreach (IMultiSelctTextBoxData selectedData in SelectedList)
                    {
                        // Entries already selected are hidden from the popup. This comparison is
                        // case-sensitive and ordinal, unlike the matching done when Enter is
                        // pressed.
                        if (selectedData != null && selectedData.DisplayText == data.DisplayText)
                        {
                            return false;
                        }
                    }
                }

                if (m_searchTextBox.Text == string.Empty)
                    return true;


                // Suggestions match anywhere in the display text, ignoring case under the current
                // culture. For example "ob" shows "Bob".
                if (data.DisplayText.IndexOf(m_searchTextBox.Text, 0, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        private ListCollectionView GetListCollectionView()
        {
            return CollectionViewSource.GetDefaultView(AvailableList) as ListCollectionView;
        }

        private void m_searchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key press clears the previous error text and the duplicate flag, so a message
            // lasts only until the next key.
            alreadyselected = false;
            UpdateErrorMessage(sender, string.Empty);
            switch (e.Key)
            {
                case Key.Tab:
                    // Tab moves focus to the share button of the hosting window when that window
                    // is a ShareComputer or ManageComputer. In any other window focus is left
                    // unchanged.
                    if (sender != null)
                    {
                        Window parentWindow = (FindParent((UIElement)sender, typeof(Window)) as Window);

                        if (parentWindow != null && parentWindow is ShareComputer)
                        {
                            ShareComputer shareComputer = (ShareComputer)parentWindow;
                            shareComputer.btnShare.Focus();
                        }
                        else if (parentWindow != null && parentWindow is ManageComputer)
                        {
                            ManageComputer manageComputer = (ManageComputer)parentWindow;
                            manageComputer.btnShare.Focus();
                        }
                    }
                    break;
                case Key.Return:
                    if (m_popup.IsOpen == false)
                    {
                        // This will block return of an empty new text...
                        BindingExpression expr = m_searchTextBox.GetBindingExpression(TextBox.TextProperty);
                        expr.UpdateSource();
                        if (expr.HasError == true)
                        {
                            return;
                        }
                    }

                    if (SelectSelectedItem(sender))
                    {
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        // A failed selection clears the text. The generic message appears only
                        // when the failure was not a duplicate.
                        m_searchTextBox.Text = string.Empty;
                        if (!alreadyselected)
                            UpdateErrorMessage(sender, ObriTo.Properties.strings.String_ShareValidateMsg);
                        m_searchTextBox.Focus();
                        e.Handled = true;
                    }
                    break;
            }

        }

        private void UpdateErrorMessage(object sender, string msg)
        {
            try
            {
                // sender is cast to UIElement to find the hosting window. Any failure while
                // setting the message is logged and does not reach the key handler.
                Window activeWindow = (FindParent((UIElement)sender, typeof(Window)) as Window);
                if (activeWindow != null)
                {
                    if (activeWindow is ShareComputer)
                    {
                        ((ShareComputer)activeWindow).lblErrorMsg.Content = msg;
                    }
                    else if (activeWindow is ManageComputer)
                    {
                        ((ManageComputer)activeWindow).lblErrorMsg.Content = msg;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("UpdateErrorMessage " + ex.Message);
            }
        }

        private void m_searchTextBox_KeyUp(object sender, KeyEventArgs e)
        {


            // Refresh re-runs SearchFilter after the text has changed, so the popup reflects the
            // key just typed.
            Refresh();

            switch (e.Key)
            {
                case Key.Tab:
                case Key.Return:
                // Up and Down are already handled in PreviewKeyDown. Handling them again here
                // would move the selection twice per key press.
                case Key.Up:
                case Key.Down:
                    break;
                default:

                    e.Handled = HandleKeys(e.Key, false);
                    break;
            }
        }

        private void m_searchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Back is processed both here, with previewDown true, and on key up, with false.
                // Only the preview pass removes the last tag, so one press removes at most one
                // tag.
                case Key.Back:
                case Key.Up:
                case Key.Down:
                    e.Handled = HandleKeys(e.Key, true);
                    break;
                case Key.F5:
                    // F5 empties the list and marks it unloaded. Selection stays blocked until a
                    // new AvailableList value is assigned.
                    m_availableListLoaded = false;
                    this.AvailableList.Clear();
                    break;
            }
        }


        private void m_searchTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private static void AvailableList_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            MultiSelectTextBox me = sender as MultiSelectTextBox;
            if (me != null)
            {
                ListCollectionView collectionView = me.GetListCollectionView();
                if (collectionView != null)
                {
                    // The filter is set on the default view of the collection. Other bindings to
                    // the same collection that use its default view are filtered too.
                    collectionView.Filter = me.SearchFilter;
                }
                // A change to the property value means a list has been supplied, even if that list
                // is empty.
                me.m_availableListLoaded = true;

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void m_searchDataListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectSelectedItem(sender);
        }

        private void m_searchDataListBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                case Key.Tab:
                    SelectSelectedItem(sender);
                    e.Handled = true;
                    break;
            }
        }

        private bool HandleKeys(Key Key, bool previewDown)
        {
            bool handled = false;

            bool? showPopup = null;
            int? selectionMoveIndex = null;

            switch (Key)
            {
                case Key.Down:
                    if (m_popup.IsOpen)
                    {
                        selectionMoveIndex = m_searchDataListBox.SelectedIndex + 1;
                    }
                    showPopup = true;
                    handled = true;
                    break;

                case Key.Up:
                    if (m_popup.IsOpen)
                    {
                        // Moving up stops at the first entry, index 0.
                        selectionMoveIndex = Math.Max(m_searchDataListBox.SelectedIndex - 1, 0);
                        showPopup = true;
                        handled = true;
                    }
                    break;

                case Key.F4:
                    if (m_popup.IsOpen)
                    {
                        // F4 toggles the popup.
                        showPopup = false;
                    }
                    else
                    {
                        showPopup = true;
                    }
                    handled = true;
                    break;

                case Key.Escape:
                    if (m_popup.IsOpen)
                    {
                        showPopup = false;
                        handled = true;
                    }
                    break;

                case Key.Back:
                    {
                        if (m_searchTextBox.Text == string.Empty)
                        {
                            if (previewDown)
                            {
                                // removing selected item
                                if (SelectedList.Count > 0)
                                {
                                    SelectedList.RemoveAt(SelectedList.Count - 1);
                                    Refresh();
                                }
                            }
                            showPopup = false;
                            handled = true;
                        }
                    }
                    break;
            }

            // Keys that did not decide the popup state open it only when there is text and the
            // filtered view has at least one entry. A missing view counts as having entries.
            if (showPopup == null)
            {
                if (m_searchTextBox.Text == string.Empty)
                {
                    showPopup = false;
                }
                else
                {
                    ListCollectionView collectionView = GetListCollectionView();
                    if (collectionView == null || collectionView.Count > 0)
                    {
                        showPopup = true;
                    }
                    else
                    {
                        showPopup = false;
                        // don't mark handled, since we might want to manually close the popup with escape
                    }
                }
            }

            if (showPopup != null)
            {
                // When the popup was closed, any requested move is dropped and the first entry is
                // selected. For example, Down with the popup closed opens it at index 0 instead of
                // 1.
                if (!m_popup.IsOpen)
                {
                    selectionMoveIndex = null;
                }
                m_popup.IsOpen = showPopup.Value;

                if (m_popup.IsOpen)
                {
                    if (selectionMoveIndex != null)
                    {
                        m_searchDataListBox.SelectedIndex = selectionMoveIndex.Value;
                        m_searchDataListBox.ScrollIntoView(m_searchDataListBox.SelectedItem);
                    }
                    else
                    {
                        m_searchDataListBox.SelectedIndex = 0;
                    }
                }
            }
            return handled;
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void txtSelectedUser_MouseEnter(object sender, MouseEventArgs e)
        {
            // Cursor overrides are skipped while this control shows the Wait cursor, so hovering a
            // tag does not hide a busy indicator.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void txtSelectedUser_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnSelectedUser_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void btnSelectedUser_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }



        #region Public properties
        /// <summary>
        /// Get the selected item list. This will be bound to a list of selected objects that implement IMultiSelectTextBoxData. When
        /// the user executes the remove command, this list is updated.
        /// </summary>
        public ObservableCollection<MyData> SelectedList
        {
            get { return (ObservableCollection<MyData>)GetValue(SelectedListProperty); }
            set { SetValue(SelectedListProperty, value); }
        }

        /// <summary>
        /// Get or Set whether the client can create new items that have been typed into the text entry area, and are not 
        /// already in the available list (contiained in AvailableList). If this is true, then the client is expected
        /// to respond to the CreateObjectDelegate event
        /// </summary>
        public bool AllowNewItems
        {
            get { return (bool)GetValue(AllowNewItemsProperty); }
            set { SetValue(AllowNewItemsProperty, value); }
        }

        /// <summary>
        /// Get or Set the list of all available items that can be selected from. This will be bound to a list of MyData objects. This
        /// list is used to populate a popup containing the list that's visible as the user types into the text box. 
        /// </summary>
        public ObservableCollection<MyData> AvailableList
        {
            get { return (ObservableCollection<MyData>)GetValue(AvailableListProperty); }
            set { SetValue(AvailableListProperty, value); }
        }
        #endregion
        #region Public Interfaces
        /// <summary>
        /// If you are using objects in the list, they must implement this so the control can filter the display text
        /// </summary>
        public interface IMultiSelctTextBoxData
        {
            string DisplayText { get; set; }
        }
        #endregion Public Interfaces

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #region public String Email
        public string Email { get; set; }
        private void validationError(object sender, ValidationErrorEventArgs e)
        {
            if (m_popup.IsOpen == false)
            {
                if (e.Action == ValidationErrorEventAction.Added)
                {
                    MessageBox.Show(e.Error.ErrorContent.ToString());
                }
            }
        }
        #endregion


        public System.Windows.UIElement FindParent(System.Windows.UIElement uieSearchStart, Type t)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(uieSearchStart);

            while (parent != null)
            {
                // Only the exact type or its direct base type matches. A window class derived
                // straight from Window, such as ShareComputer, is found when searching for
                // typeof(Window), but a class two levels down is not.
                if (parent.GetType() == t || parent.GetType().BaseType == t)
                {
                    return (UIElement)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        private void UserList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the tag area moves focus to the text box and marks the click handled, so
            // typing can continue.
            m_searchTextBox.Focus();
            e.Handled = true;
        }

        private void UserList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            m_searchTextBox.Focus();
            e.Handled = true;
        }
    }
}
