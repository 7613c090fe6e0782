using System.Windows;
using System.Windows.Controls;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>Tells the user that the whiteboard image was saved; one window at a time.</summary>
    public class WhiteboardCapturePopUp : Window
    {
        private static WhiteboardCapturePopUp instance;

        public static WhiteboardCapturePopUp GetInstance()
        {
            if (instance == null)
                instance = new WhiteboardCapturePopUp();
            return instance;
        }

        private WhiteboardCapturePopUp()
        {
            Title = App.ProductName;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            SourceInitialized += WindowIconHelper.RemoveIcon;
            Closed += (s, e) => instance = null;
            Button ok = new Button { Content = "OK", Width = 80, Margin = new Thickness(0, 10, 0, 0), IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => Close();
            StackPanel panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = "The whiteboard image has been saved." });
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
