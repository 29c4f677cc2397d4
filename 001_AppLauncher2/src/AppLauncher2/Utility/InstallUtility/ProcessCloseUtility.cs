/*
 * Ends at most one running process whose name matches exactly. It returns true as soon as one is
 * killed, and false if none is found.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;


namespace AppLauncher2.Utility.InstallUtility
{
    class ProcessCloseUtility
    {
        public static bool closeProcess(String processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            for (int i = 0; i < processes.Length; i++)
            {
                if (processes[i].ProcessName == processName)
                {
                    processes[i].Kill();
                    return true;
                }
            }
            return false;
        }

    }
}
