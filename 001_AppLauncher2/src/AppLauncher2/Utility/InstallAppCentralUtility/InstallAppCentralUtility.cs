/*
 * Gives the fixed path where the downloaded setup file is stored, creating the updatedownload
 * folder under the AppCentral path when it is missing. It also launches that file as a silent
 * install into the same AppCentral path, after closing two processes by name.
 */
using System;
using System.Diagnostics;
using System.IO;
using AppLauncher2.Utility.InstallUtility;
using AppLauncher2.Utility.PathUtinity;

namespace AppLauncher2.Utility.InstallAppCentralUtility
{
	internal class InstallAppCentralUtility
	{
		public static string setSaveLocation()
		{
			string saveLocation = AppCentralPath.getAppCentralPath() + "\\updatedownload";
			if (!Directory.Exists(saveLocation))
			{
				Directory.CreateDirectory(saveLocation);
			}
			saveLocation += "\\AppCentral-Setup.exe";
			Console.WriteLine(saveLocation);
			return saveLocation;
		}

		public static void installAppCentral()
		{
			ProcessCloseUtility.closeProcess("CogniScoreConnector");
			ProcessCloseUtility.closeProcess("ThinkGearConnector");
			string installLanguage = global::Utility.LanguageUtility.Language.getInstallLanguage();
			Process process = new Process();
			process.StartInfo.FileName = setSaveLocation();
			// Starts setup with the install language and the target folder, then releases the
			// process handle without waiting for setup to finish.
			process.StartInfo.Arguments = " /silent /LANG=" + installLanguage + " /DIR=\"" + AppCentralPath.getAppCentralPath() + "\"";
            process.Start();
            process.Dispose();
		}
	}
}
