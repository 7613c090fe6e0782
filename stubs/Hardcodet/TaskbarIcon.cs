// Stands in for Hardcodet.NotifyIcon.Wpf (TaskbarIcon), which no registry serves: the members the
// suite calls, handing the work on to System.Windows.Forms.NotifyIcon.
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// A tray icon: shows <see cref="Icon"/> with <see cref="ToolTipText"/> in the notification area,
    /// raises the tray mouse events and opens <see cref="FrameworkElement.ContextMenu"/> on a right click.
    /// </summary>
    public partial class TaskbarIcon : FrameworkElement, IDisposable
    {
        private readonly System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public event RoutedEventHandler TrayLeftMouseDown;
        public event RoutedEventHandler TrayRightMouseDown;
        public event RoutedEventHandler TrayMouseDoubleClick;

        public TaskbarIcon()
        {
            notifyIcon.MouseDown += (s, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    TrayLeftMouseDown?.Invoke(this, new RoutedEventArgs());
                }
                else if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    TrayRightMouseDown?.Invoke(this, new RoutedEventArgs());
                    if (ContextMenu != null)
                    {
                        ContextMenu.Placement = PlacementMode.MousePoint;
                        ContextMenu.IsOpen = true;
                        // The menu's window takes the foreground, so a click elsewhere closes it.
                        HwndSource source = PresentationSource.FromVisual(ContextMenu) as HwndSource;
                        if (source != null)
                        {
                            SetForegroundWindow(source.Handle);
                        }
                    }
                }
            };
            notifyIcon.MouseDoubleClick += (s, e) => TrayMouseDoubleClick?.Invoke(this, new RoutedEventArgs());
            notifyIcon.Visible = true;
        }

        public System.Drawing.Icon Icon
        {
            get { return notifyIcon.Icon; }
            set { notifyIcon.Icon = value; }
        }

        public string ToolTipText
        {
            get { return notifyIcon.Text; }
            // NotifyIcon refuses a text of 64 characters or more.
            set { notifyIcon.Text = value != null && value.Length > 63 ? value.Substring(0, 63) : value; }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
            {
                notifyIcon.Visible = Visibility == Visibility.Visible;
            }
        }

        public void Dispose()
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
