using System.Windows;
using System.Windows.Controls;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// Shown while the viewer signs in to the remote computer's Windows account with the saved
    /// profile; the main window closes it when the host reports status 1007.
    /// </summary>
    public class WinAutoLoginPopup : Window
    {
        public WinAutoLoginPopup(string hostDesc, string profileName, string processId)
        {
            Title = hostDesc;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            Tag = processId;
            SourceInitialized += WindowIconHelper.RemoveIcon;
            Content = new TextBlock
            {
                Margin = new Thickness(20),
                Text = "Logging in to " + hostDesc + " as " + profileName + "..."
            };
        }
    }
}
