/*
 * Two static registry lookups under the installer's HKLM key. One returns the AppCentralPath value
 * and throws if the key or value is missing. The other reports whether a named app subkey exists.
 */
using Microsoft.Win32;
using System;

namespace AppLauncher2.Utility.PathUtinity
{
    class AppCentralPath
    {
        public static string getAppCentralPath()
        {
            RegistryKey appCentralInstallRegistry = Registry.LocalMachine.OpenSubKey("SOFTWARE\\RalvoVia, Inc.\\AppCentral");
            String appCentralPath = appCentralInstallRegistry.GetValue("AppCentralPath").ToString();
            return appCentralPath;
        }

        /// <summary>
        /// Returns true only when the apps subkey opens. A missing key or any exception, such as
        /// denied access, gives false.
        /// </summary>
        public static Boolean isHaveTheApp(String appEnglisthName)
        {
            try
            {
                RegistryKey registry = Registry.LocalMachine.OpenSubKey("SOFTWARE\\RalvoVia, Inc.\\apps\\" + appEnglisthName);
                if (registry != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

        }


    }
}
