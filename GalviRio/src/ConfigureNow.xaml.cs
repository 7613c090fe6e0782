using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for ConfigureNow.xaml
    /// </summary>
    public partial class ConfigureNow : UserControl,IDisposable
    {
        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~ConfigureNow()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        public ConfigureNow()
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
        }

        private void btnConfigureNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Open ConfigureAlwaysON Page
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow()) return;

                RemotePCMainUI.GetInstance.UpdateEnableNotNowValueInINI();

                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);

            }
            catch (Exception ex)
            {
                throw;
            }

        }
    }
}
