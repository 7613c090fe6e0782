/*
 * Provides one lazily created shared object that reports how the process was deployed. It tells
 * whether the current app domain has one fixed executable name and, for a packaged install, which
 * per-user package data folder to use. Callers reach it only through GetInstance, and it holds no
 * state beyond the lock and the instance.
 */
using System;

namespace ObriTo.Common
{
    internal class WindowsStoreApp
    {
        #region Private Constructor

        private WindowsStoreApp()
        {
        }
        #endregion

        #region Static Public property

        public static WindowsStoreApp GetInstance
        {
            get
            {
                // The outer null test skips the lock once the instance exists. The inner test
                // keeps two threads that both passed the outer test from each creating an
                // instance.
                if (instance == null)
                {
                    lock (_lockMoveObject)
                    {
                        if (instance == null)
                        {
                            instance = new WindowsStoreApp();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        public bool IsWindowsStoreAppUI()
        {
            bool isWindowsStoreUI = false;
            // The == comparison is exact and case-sensitive, so any other name or casing gives
            // false.
            if (AppDomain.CurrentDomain.FriendlyName == "RemotePCAPPUI.exe")
            {
                isWindowsStoreUI = true;
            }
            return isWindowsStoreUI;
        }

        public string GetApplicationDataPath()
        {
            string strPath = string.Empty;
            // The directory part of the assembly location runs up to and including the last
            // backslash. If the location has no backslash, LastIndexOf gives -1, the substring is
            // empty and the method returns the empty string.
            if (System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(0, System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf("\\") + 1).Contains(@"WindowsApps"))
            {
                string strAllUsersProfileFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string strAppPath = strAllUsersProfileFolder + @"\Packages\SelmeRiaCorp.RemotePC_2387a1vc3cyww\";
                // Only the first package folder is tested for existence, so the second one is
                // returned unchecked and may not exist.
                if (!System.IO.Directory.Exists(strAppPath))
                    strAppPath = strAllUsersProfileFolder + @"\Packages\SelmeRiaCorp.RemotePC_dv814fccbkvne\";
                strPath = strAppPath;
            }
            return strPath;
        }

        #region Private members

        private static object _lockMoveObject = new object();
        private static WindowsStoreApp instance = null;
        #endregion
    }
}
