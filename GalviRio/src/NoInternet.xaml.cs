using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for NoInternet.xaml
    /// </summary>
    public partial class NoInternet : UserControl, IDisposable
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

        ~NoInternet()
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
        public NoInternet()
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
        }
    }
}
