using System.Threading;

namespace ObriTo
{
    /// <summary>
    /// The App's part that needs the window: the update windows it keeps, and the start that opens
    /// RemotePCSuit, signs the remembered account in and listens for the service's hide- and show-tray events.
    /// </summary>
    public partial class App
    {
        public static VersionUpdate VU;
        public static CheckForUpdate ShowCFU;

        partial void OpenMainWindow()
        {
            RemotePCSuit window = new RemotePCSuit();
            MainWindow = window;
            window.Show();

            IniFile ini = new IniFile("RPCSettings.ini");
            if (ini.Read("Login", "DesktopIconClick") == "true")
                window.StartAutoLogin(true);

            Thread hideTray = new Thread(window.HideTrayEvent);
            hideTray.IsBackground = true;
            hideTray.Start();
            // The service's show-tray event, the other half of the pair.
            Thread showTray = new Thread(window.ShowTrayEvent);
            showTray.IsBackground = true;
            showTray.Start();
        }
    }
}
