/*
 * Handles the two buttons of an enable-or-postpone prompt. Both buttons record the choice through
 * UpdateEnableNotNowValueInINI; Enable then shows the ConfigureAlwaysON control, while Not now
 * switches to no dynamic control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using Ookii.Dialogs.Wpf;

namespace GalviRio.UserControls
{
    /// <summary>
    /// Interaction logic for EnableAndNotNow.xaml
    /// </summary>
    public partial class EnableAndNotNow : UserControl
    {
        public EnableAndNotNow()
        {
            // ProcessRenderMode is process-wide, so creating this control switches rendering to
            // software for every window in the process.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
        }
        /// <summary>
        /// Stops without writing anything if the network check fails or the account needs an
        /// upgrade. The INI write happens only after both checks pass, and any exception is logged
        /// rather than thrown.
        /// </summary>
        private void btnEnableNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true)) return;

                RemotePCMainUI.GetInstance.UpdateEnableNotNowValueInINI();
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("EnableAndNotNow : E @ EnableNow_Click : " + ex.ToString());
            }

        }

        private void btnNotNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RemotePCMainUI.GetInstance.UpdateEnableNotNowValueInINI();
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("EnableAndNotNow : E @ NotNow_Click : " + ex.ToString());
            }

        }

    }

}
