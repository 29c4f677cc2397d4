/*
 * Runs a downloaded installer silently for one app. It first tries to end the app's running
 * process, then starts the installer with language and target-folder switches, waits for it to
 * finish, and deletes the installer file.
 */
using System;
using System.IO;
using Utility.LanguageUtility;


namespace AppLauncher2.Utility.InstallUtility
{
    class InstallUtility
    {
        public static void installApp(AppButton appButton,String saveLocation)
        {
            //启动安装程序
            String lang = global::Utility.LanguageUtility.Language.getInstallLanguage();

            // closeProcess returns false when no process with the app's name was running; in that
            // case a notice box is shown before installing.
            if (ProcessCloseUtility.closeProcess(appButton.appName) == false)
            {
                System.Windows.Forms.MessageBox.Show(LauncherResources.Installing.ToString(), LauncherResources.Attention.ToString(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }

            System.Diagnostics.Process exe = new System.Diagnostics.Process();
            exe.StartInfo.FileName = saveLocation;
            // With language "en" and path C:\Apps\Foo the arguments read  /silent /LANG=en
            // /DIR="C:\Apps\Foo"; removing quotes keeps a value from closing the quoted switch
            // early.
            exe.StartInfo.Arguments = " /silent /LANG=" + stripQuotes(lang) + " /DIR=\"" + stripQuotes(appButton.appPath) + "\"";
            exe.Start();
            // Blocks the calling thread until the installer exits, so the file is deleted only
            // after the installer is done with it.
            exe.WaitForExit();

            if (File.Exists(saveLocation))
            {
                File.Delete(saveLocation);
            }


        }

        /// <summary>
        /// Null passes through unchanged, and concatenated into the arguments it becomes empty
        /// text.
        /// </summary>
        private static String stripQuotes(String value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\"", "");
        }

    }
}
