/*
 * Dialog that lists account names from a space-separated string and records the one the user
 * picks. OK-style handlers store the selected item's text, or show an error when nothing is
 * selected, and close the window either way. The caller reads the result afterwards through
 * GetSelectedAccName.
 */
using System.Windows;
using System.Windows.Controls;
using ObriTo.Common;

namespace ObriTo
{
    public partial class SelectAccountNames : Window
    {
        #region Private Data Members
        // Returns the selected account name.    
        private string m_selectedAccName = "";
        #endregion

        #region Event Handling Methods
        /// <summary>
        /// When nothing is selected, the message box is shown and the window still closes, so the
        /// stored name stays "".
        /// </summary>
        private void rpcMsgOk_Click(object sender, RoutedEventArgs e)
        {
            if (userNamesListView.SelectedIndex == -1)
            {
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_PleaseSelectError, RPCMessageBoxButton.RPCOK);
            }
            else
            {
                // The item is the string inserted by PopulateUserNames, so ToString returns that
                // name.
                m_selectedAccName = userNamesListView.SelectedItem.ToString();
            }
            this.Close();
        }

        private void rpcMsgCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region APIs
        public SelectAccountNames(string userNames)
        {
            InitializeComponent();
            PopulateUserNames(userNames);
        }

        public void PopulateUserNames(string usernames)
        {
            // Split never returns an empty array. Doubled spaces yield empty entries, which are
            // listed as blank items.
            string[] arrNames = usernames.Split(' ');
            if (arrNames.Length == 0)
                return;

            // The last split element is never added, so only names followed by a space appear. For
            // example, "alice bob " lists alice and bob, while "alice bob" lists only alice.
            for (int i = 0; i < arrNames.Length - 1; ++i)
            {
                userNamesListView.Items.Insert(i, arrNames[i]);
            }
        }

        // Gets the selected account name.
        public void GetSelectedAccName(ref string selAccName)
        {
            // Empty after Cancel, after closing the window, or after OK with no selection.
            selAccName = m_selectedAccName;
        }

        #endregion

        #region Win32 GUI call backs

        /// <summary>
        /// Same logic as rpcMsgOk_Click, with a System.EventArgs signature.
        /// </summary>
        private void unSelectBtn_Click(object sender, System.EventArgs e)
        {
            if (userNamesListView.SelectedIndex == -1)
            {
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_PleaseSelectError, RPCMessageBoxButton.RPCOK);
            }
            else
            {
                m_selectedAccName = userNamesListView.SelectedItem.ToString();
            }
            this.Close();

        }

        private void unSelectCancel_Click(object sender, System.EventArgs e)
        {

            this.Close();
        }

        private void xToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
        #endregion   
    }
}
