/*
 * Starts the app only if it creates the named mutex, so a second copy exits without showing
 * anything. Console output goes to the parent's console, and the main panel opens in wizard-only
 * mode when the first argument asks for it.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace MindWaveManager {
    static class Program {
        /// <summary>
        /// Passing -1 to AttachConsole selects the parent process's console.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        // Define the signature of the AttachConsole function
        [DllImport("kernel32.dll", EntryPoint = "AttachConsole")]
        static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// The main entry point for the application.
        /// Checks if another instance of the application has already been opened.
        /// Command "MindWaveManager.exe /wizardonly" runs MindWaveManager with only the pairing wizard instead of with all of its functions.
        /// </summary>
        [STAThread]
        static void Main (string [] args) {
            AttachConsole ( ATTACH_PARENT_PROCESS );
            Mutex mutex = new Mutex (true, "MindWave Manager", out bool createdNew);

            if (createdNew) {
                Application.EnableVisualStyles ();
                Application.SetCompatibleTextRenderingDefault (false);
                try {
                    // Only an exact, case-sensitive "/wizardonly" as the first argument selects
                    // wizard mode.
                    Application.Run (new MainPanel (args.Length > 0 && args [0] == "/wizardonly"));
                } catch (ObjectDisposedException e) {
                    Console.WriteLine ($"Exception on application instantiation: {e}");
                }
            }
            // Keeps the mutex reachable until Main returns, so collection can't release it while
            // the form runs.
            GC.KeepAlive (mutex);
        }
    }
}
