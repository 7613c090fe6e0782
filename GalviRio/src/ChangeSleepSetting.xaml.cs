/*
 * Dialog that shows the computer's current sleep-time message. A checkbox stores "1" or "0" under
 * SettingsPower in the General Settings section of the ini configuration. A link opens the Windows
 * Power Options control panel (powercfg.cpl) and starts a 5-second timer, so changes made there
 * show up in the text; OK stops and drops the timer before closing.
 */
using System;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GalviRio
{
    public partial class ChangeSleepSetting : Window
    {
        /// <summary>
        /// Fires every 5000 ms once started. System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, not the UI thread.
        /// </summary>
        private Timer objComputerSleepTimeTimer = new Timer(5000);

        public ChangeSleepSetting()
        {
            // ProcessRenderMode is process-wide, so this switches every WPF window in the app to
            // software rendering, not just this one.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            // Seeds SettingsPower with "0" when the key is missing or empty, so later reads see an
            // explicit value before the checkbox is touched.
            if (ConfigurationIniFile.GetInstance.Read("SettingsPower", "General Settings") == "")
            {
                ConfigurationIniFile.GetInstance.Write("SettingsPower", "0", "General Settings");
            }
            rpcsleeptime.Text = CommonMethods.GetInstance.GetComputerSleepTimeMsg();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                objComputerSleepTimeTimer.Stop();
                objComputerSleepTimeTimer = null;
                Close();
            }
            catch (Exception ex)
            {
            }
        }

        private void chkDoNotAsk_Checked(object sender, RoutedEventArgs e)
        {
            ConfigurationIniFile.GetInstance.Write("SettingsPower", "1", "General Settings");
        }

        private void chkDoNotAsk_Unchecked(object sender, RoutedEventArgs e)
        {
            ConfigurationIniFile.GetInstance.Write("SettingsPower", "0", "General Settings");
        }

        private void tbChangeSleepSetting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start("powercfg.cpl");
                objComputerSleepTimeTimer.Elapsed += new ElapsedEventHandler(ComputerSleepTimeTimer_Elapsed);
                objComputerSleepTimeTimer.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ChangeSleepSetting : E @ hyperlink click");
            }
        }

        private void ComputerSleepTimeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs off the UI thread, so the TextBlock update is marshalled through the
            // application dispatcher; the null checks skip the update when no application or
            // dispatcher exists.
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                rpcsleeptime.Text = " " + CommonMethods.GetInstance.GetComputerSleepTimeMsg();
            }));
        }
    }
}
