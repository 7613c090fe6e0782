/*
 * Works out where a packaged install keeps its per-user data, through one lazily created shared
 * instance. GetApplicationDataPath returns an empty string unless the running assembly's folder
 * path contains "WindowsApps". Otherwise it chooses between two package folder pairs by the main
 * UI's executable name, and within a pair it uses the first folder if it exists and the second if
 * not.
 */
using System;
using System.Linq;
using System.Reflection;

namespace GalviRio.CommonClasses
{
    internal class IsWindowsStoreApp
    {
        private static object _lockMoveObject = new object();

        private static IsWindowsStoreApp instance = null;

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each creating one.
        /// </summary>
        public static IsWindowsStoreApp GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockMoveObject)
                    {
                        if (instance == null)
                        {
                            instance = new IsWindowsStoreApp();
                        }
                    }
                }

                return instance;
            }
        }
        private IsWindowsStoreApp()
        {
        }

        public bool IsWindowsStoreAppUI()
        {
            return RemotePCMainUI.GetInstance.bWindowsStoreApp;
        }


        public string GetApplicationDataPath()
        {
            string AppDataPath = string.Empty;

            // The directory part is the location up to and including its last backslash; with no
            // backslash, LastIndexOf gives -1, the substring is empty, and the method returns an
            // empty string.
            if (Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\") + 1).Contains("WindowsApps"))
            {
                if (RemotePCMainUI.GetInstance.strProductExename == "RemotePCAPPUI.exe")
                {
                    string temp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string DataPath = temp + "\\Packages\\SelmeRiaCorp.RemotePC_2387a1vc3cyww\\";
                   if (System.IO.Directory.Exists(DataPath) == false )
                   {
                        DataPath = temp + "\\Packages\\SelmeRiaCorp.RemotePC_dv814fccbkvne\\";
                    }

                    AppDataPath = DataPath;
                }
                else
                {
                    string Temp1 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string DataPath1 = Temp1 + "\\Packages\\SelmeRiaCorp.RemoteDesktop_2387a1vc3cyww\\";
                    if (System.IO.Directory.Exists(DataPath1) == false)
                    {
                        DataPath1 = Temp1 + "\\Packages\\SelmeRiaCorp.RemoteDesktop_dv814fccbkvne\\";
                    }

                    AppDataPath = DataPath1;
                }
            }

            return AppDataPath;
        }

        public string GetPackageFolderPath()
        {
            string path= Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)+ "\\Packages\\";
            return path;
        }
    }
}
