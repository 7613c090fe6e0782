using System;
using System.Windows;

namespace ObbeZa
{
    /// <summary>
    /// Shows the program's message boxes (RPCMessageBox, RPCSmallMessageBox, RPCMessageBoxWithRemAll) as
    /// dialogs over their parent and returns the answer: true for OK / Yes. Callers on the transfer
    /// threads get the box on the UI thread.
    /// </summary>
    public static class CommonUtilityFunctions
    {
        public static bool ShowMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            return OnUIThread(() => ShowDialog(new RPCMessageBox(displayString, displayType, header), parent));
        }

        public static bool ShowSmallMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            return OnUIThread(() => ShowDialog(new RPCSmallMessageBox(displayString, displayType, header), parent));
        }

        /// <summary>
        /// remAll comes back as the state of the box's "apply to all" check box.
        /// </summary>
        public static bool ShowMsgBoxWithRemAll(Window parent, string displayString, ref bool remAll, int displayType = 1, string header = "")
        {
            bool chk = remAll;
            bool result = OnUIThread(() =>
            {
                RPCMessageBoxWithRemAll box = new RPCMessageBoxWithRemAll(displayString, displayType, header);
                bool answer = ShowDialog(box, parent);
                chk = box.ChkBoxForRemAll;
                return answer;
            });
            remAll = chk;
            return result;
        }

        private static bool OnUIThread(Func<bool> show)
        {
            if (Application.Current == null || Application.Current.Dispatcher.CheckAccess())
            {
                return show();
            }
            return Application.Current.Dispatcher.Invoke(show);
        }

        private static bool ShowDialog(Window box, Window parent)
        {
            try
            {
                if (parent != null && parent.IsLoaded)
                {
                    box.Owner = parent;
                    box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                return box.ShowDialog() == true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while showing message box [" + ex.ToString() + "]");
                return false;
            }
        }
    }
}
