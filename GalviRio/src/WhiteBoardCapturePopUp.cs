using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// Tells the user that the whiteboard was captured and saved (one window at a time).
    /// </summary>
    public class WhiteBoardCapturePopUp : Window
    {
        private static WhiteBoardCapturePopUp instance = null;

        public static WhiteBoardCapturePopUp GetInstance()
        {
            if (instance == null)
            {
                instance = new WhiteBoardCapturePopUp();
            }
            return instance;
        }

        private WhiteBoardCapturePopUp()
        {
            Title = Properties.strings.String_ScreenShotCaptured;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            Button okButton = new Button { Content = Properties.strings.String_OK, IsDefault = true, Width = 80, Margin = new Thickness(12), HorizontalAlignment = HorizontalAlignment.Right };
            okButton.Click += (s, e) => Close();
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = Properties.strings.String_ScreenShotSavedSuccessfully, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12) });
            panel.Children.Add(okButton);
            Content = panel;
            Closed += (s, e) => instance = null;
        }
    }
}
