/*
 * Reads the installer's language code from a machine-wide registry value, maps it to a .NET
 * culture name, and applies that name as the current thread's UI culture. Each call reads the
 * registry again.
 */
using System;
using Microsoft.Win32;
using System.Globalization;
using System.Threading;

namespace Utility.LanguageUtility
{
    public class Language
    {
        public static String getInstallLanguage()
        {
            RegistryKey HKLM = Registry.LocalMachine;
            RegistryKey software = HKLM.OpenSubKey(@"SOFTWARE\RalvoVia, Inc.\AppCentral");
            // A missing key or value falls back to "en".
            string installLanguage = software?.GetValue("AppCentralLanguage")?.ToString() ?? "en";

            return installLanguage;
        }

        public static String getStandardLanguage()
        {
            String installLanguage = getInstallLanguage();
            // Matching is exact and case-sensitive: "zh_cn" gives "zh-CHS", "zh_tw" gives
            // "zh-CHT", and anything else, including "en", gives "en-US".
            if (installLanguage.Equals("zh_cn"))
            {
                return "zh-CHS";
            }
            else if (installLanguage.Equals("zh_tw"))
            {
                return "zh-CHT";
            }
            else
            {
                return "en-US";
            }
        }

        public static void setACCultureAccordingToLanguage()
        {
            // Only the calling thread's resource lookups change; other threads keep their culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(getStandardLanguage()); 

        }

    }
}
