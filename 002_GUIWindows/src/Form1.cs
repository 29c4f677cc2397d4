/*
 * Runs a socket server behind a window that lives in the system tray, and shows what the server
 * reports: start and stop, client connects and the tasks of the latest application. The
 * constructor subscribes to the server's events and the Load handler starts the server. Each
 * handler hands its work to the UI thread with BeginInvoke and then updates the log list, the
 * status label or the task list. It also shows a tray balloon when the matching check box is
 * ticked. A close by the user only hides the window; the tray menu reopens it, or stops the server
 * and exits.
 */
using System;
using System.Windows.Forms;
using GUIWindows.Properties;
using RalvoVia.CogniScoreConnector;

namespace GUIWindows
{
    public partial class Form1 : Form
    {
        private SocketServer server;
        /// <summary>
        /// The application whose tasks are listed; only ShowTasks sets it, and the task-complete
        /// handler redraws from it.
        /// </summary>
        private SocketServer.Application app;

        public Form1()
        {
            InitializeComponent();
            // Draws the placeholder row before any application has arrived.
            ShowTasks(null);

            server = new SocketServer();
            server.ServerStarted += server_ServerStarted;
            server.ServerStopped += server_ServerStopped;
            server.ClientConnected += server_ClientConnected;
            server.ClientDisconnected += server_ClientDisconnected;
            server.AppInfoReceived += server_AppInfoReceived;
            server.ApplicationConnected += server_ApplicationConnected;
            server.TaskComplete += server_TaskComplete;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            server.Start();
        }

        // The server raises its events on its own threads: the UI is updated on the form's thread.
        private void server_ServerStarted(object sender, EventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate { Log(Resources.ServerStartedText); });
        }

        private void server_ServerStopped(object sender, EventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate { Log(Resources.ServerStoppedText); });
        }

        private void server_ClientConnected(object sender, EventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                label3.Text = Resources.Label1Text;
                Log(Resources.ClientConnectedText);
            });
        }

        private void server_ClientDisconnected(object sender, EventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                label3.Text = Resources.Label2Text;
                Log(Resources.ClientDisconnectedText);
            });
        }

        private void server_AppInfoReceived(object sender, EventArgs e)
        {
            // The app is taken from the event args on the server thread, and the queued delegate
            // then uses that object.
            SocketServer.Application newApp = ((SocketServer.AppInfoEventArgs)e).app;
            BeginInvoke((MethodInvoker)delegate
            {
                Log(Resources.ReceivedAppText + " " + newApp.name);
                ShowTasks(newApp);
                if (applicationPopupCheckBox.Checked)
                    Popup(Resources.NewAppInfoText, newApp.name);
            });
        }

        private void server_ApplicationConnected(object sender, EventArgs e)
        {
            SocketServer.Application connectedApp = ((SocketServer.AppInfoEventArgs)e).app;
            BeginInvoke((MethodInvoker)delegate
            {
                ShowTasks(connectedApp);
                if (applicationPopupCheckBox.Checked)
                    Popup(connectedApp.name, Resources.ApplicationConnectedText);
            });
        }

        private void server_TaskComplete(object sender, EventArgs e)
        {
            Task task = ((SocketServer.TaskEventArgs)e).task;
            BeginInvoke((MethodInvoker)delegate
            {
                Log(Resources.TaskCompleteText + " " + task.taskName);
                // Redraws the current application so that a newly completed task gets its check
                // mark; if no app has arrived yet, the placeholder row is shown.
                ShowTasks(app);
                if (achievementPopupCheckBox.Checked)
                    Popup(Resources.TaskCompleteText, task.taskName);
            });
        }

        private void Log(string text)
        {
            listBox1.Items.Add(text);
        }

        private void Popup(string title, string text)
        {
            notifyIcon1.BalloonTipTitle = title;
            notifyIcon1.BalloonTipText = text;
            // 5000 is the balloon timeout in milliseconds.
            notifyIcon1.ShowBalloonTip(5000);
        }

        /// <summary>
        /// Replaces the list with shownApp's tasks, the fixed RalvoVia tasks first and then the
        /// app's own; null leaves a single placeholder row.
        /// </summary>
        private void ShowTasks(SocketServer.Application shownApp)
        {
            app = shownApp;
            listView1.Items.Clear();
            if (app == null)
            {
                listView1.Items.Add(Resources.NoApplicationAvailableText);
                return;
            }
            foreach (Task[] tasks in new Task[][] { app.fixedRalvoViaTasks, app.fixedAppTasks })
                foreach (Task t in tasks)
                    listView1.Items.Add(new ListViewItem(new string[] { t.taskName, t.description, app.name }, t.completed ? 0 : -1));
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            server.Start();
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            server.Stop();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Hide();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close by the user is turned into a hide, so a shutdown or Application.Exit
            // still closes the form.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Show();
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The server is stopped and the tray icon hidden before exiting, so that no icon is
            // left in the tray.
            server.Stop();
            notifyIcon1.Visible = false;
            Application.Exit();
        }
    }
}
