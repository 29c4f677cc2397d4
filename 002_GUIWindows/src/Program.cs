/*
 * Lets only one copy of the app run by holding a named mutex, then starts a hidden Form1 on a
 * message loop that has no main form.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace GUIWindows
{
    static class Program
    {
        [DllImport("user32.dll")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(IntPtr ZeroOnly, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool UpdateWindow(IntPtr hwnd);
        [STAThread]
        static void Main()
        {

            bool aNewInstance;
            // Only the first process to create this name gets aNewInstance true.
            Mutex mutex = new Mutex(false, "CogniScore Connector",out aNewInstance);
            if (aNewInstance)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Form1 form = new Form1();
                form.Show();
                // Showing and then hiding creates the form's window handle but keeps it invisible.
                form.Hide();
                // With no form passed, the loop runs until Application.Exit or ExitThread is
                // called.
                Application.Run();

            }
            else
            {
                MessageBox.Show("CogniScore Connector is already open. Please check the system tray.", "CogniScore Connector");
            }
            // Keeps the mutex from being collected early, which would free the name for a second
            // copy.
            GC.KeepAlive(mutex);
        }

    }
}
