/*
 * Runs Form1 on its own STA thread with a DoEvents loop, then drives it from the test thread.
 * Field reads private controls by reflection, OnUi and Click marshal work onto the UI thread
 * through Invoke, and WaitFor polls a condition there. Loopback clients talk to the form's server
 * on port 23854 to make it log, list tasks and raise balloons. Dispose quits through the tray menu
 * unless a test already did, then deletes the per-test data folder named by XDG_DATA_HOME.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GUIWindows;
using GUIWindows.Properties;
using Xunit;

// CogniScore Connector: Form1 started as Program.Main starts it, with a loopback client on 23854.
public class GUIWindowsTests : IDisposable
{
    private readonly string dataDir = Path.Combine(Path.GetTempPath(), "guiwindows-" + Guid.NewGuid().ToString("N"));
    private readonly Thread ui;
    private Form1 form;

    public GUIWindowsTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDir);
        ManualResetEvent ready = new ManualResetEvent(false);
        ui = new Thread(() =>
        {
            form = new Form1();
            // Show then Hide creates the window handle that Invoke needs from other threads, and
            // leaves the form hidden as the tray start expects.
            form.Show();
            form.Hide();
            ready.Set();
            // Mono posts Application.Exit's quit message to the process's first UI thread only, so the
            // loop here runs until Exit has closed the form.
            while (!form.IsDisposed)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        // Waits up to 20 s for the handle; Field and Invoke on the form are unusable before then.
        Assert.True(ready.WaitOne(20000));
    }

    public void Dispose()
    {
        // Lets the server report a client that a test has just closed before the form goes.
        Thread.Sleep(200);
        // The quit test has already ended the loop, and clicking on a disposed form would throw.
        if (ui.IsAlive)
            Click("quitToolStripMenuItem");
        ui.Join(10000);
        // Keeps the finalizer of the form's server object from running after the form is gone.
        GC.SuppressFinalize(Field<object>("server"));
        Directory.Delete(dataDir, true);
    }

    private T Field<T>(string name)
    {
        // GetField returns null for an unknown name, so a renamed control makes this throw
        // NullReferenceException.
        return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private T OnUi<T>(Func<T> f)
    {
        // Invoke blocks until f has run on the UI thread, the only thread that may read the
        // controls.
        return (T)form.Invoke(f);
    }

    private void Click(string name)
    {
        form.Invoke((MethodInvoker)delegate
        {
            object control = Field<object>(name);
            // Button and ToolStripItem share no PerformClick base, so each is cast separately; any
            // other control type throws InvalidCastException.
            if (control is Button) ((Button)control).PerformClick(); else ((ToolStripItem)control).PerformClick();
        });
    }

    private void WaitFor(Func<bool> condition)
    {
        // Up to 50 polls at 100 ms, about 5 s, each evaluated on the UI thread.
        for (int i = 0; i < 50 && !OnUi(condition); i++)
            Thread.Sleep(100);
        Assert.True(OnUi(condition));
    }

    private string[] Log()
    {
        return OnUi(() => Field<ListBox>("listBox1").Items.Cast<string>().ToArray());
    }

    private ListViewItem[] Tasks()
    {
        return OnUi(() => Field<ListView>("listView1").Items.Cast<ListViewItem>().ToArray());
    }

    private static NetworkStream Connect()
    {
        NetworkStream s = new TcpClient("127.0.0.1", 23854).GetStream();
        s.ReadTimeout = 5000;
        return s;
    }

    private static string Send(NetworkStream s, string json)
    {
        // Requests here are plain ASCII JSON, so the ASCII bytes match what UTF-8 would send.
        byte[] request = Encoding.ASCII.GetBytes(json);
        s.Write(request, 0, request.Length);
        byte[] buf = new byte[4096];
        return Encoding.UTF8.GetString(buf, 0, s.Read(buf, 0, buf.Length));
    }

    private const string AppInfo = "{\"method\":\"SendAppInfo\",\"appKey\":\"k1\",\"appName\":\"MindGame\",\"tasks\":[{\"taskName\":\"Level1\",\"description\":\"Finish level one\",\"value\":5}]}";
    private const string Identify = "{\"method\":\"Identify\",\"appKey\":\"k1\"}";
    private const string Complete = "{\"method\":\"CompleteTask\",\"appKey\":\"k1\",\"taskName\":\"Level1\"}";

    [Fact]
    public void Start_HiddenWithTrayIcon_ServerListening()
    {
        NotifyIcon tray = Field<NotifyIcon>("notifyIcon1");
        Assert.False(OnUi(() => form.Visible));
        Assert.True(tray.Visible);
        Assert.Equal(Resources.SystemTrayIconText, tray.Text);
        // With no application known, the list view holds one placeholder row.
        Assert.Equal(Resources.NoApplicationAvailableText, Tasks().Single().Text);
        WaitFor(() => Log().Contains(Resources.ServerStartedText));
        using (NetworkStream s = Connect())
            Assert.Contains("NeedInfo", Send(s, Identify));
    }

    [Fact]
    public void ClientSession_ShowsConnectionAppTasksAndLog()
    {
        using (NetworkStream s = Connect())
        {
            // label3 shows Label1Text while a client is connected and Label2Text after it leaves.
            WaitFor(() => Field<Label>("label3").Text == Resources.Label1Text);
            Assert.Contains("NeedInfo", Send(s, Identify));
            Assert.Contains("Ok", Send(s, AppInfo));
            Assert.Contains("Ok", Send(s, Identify));
            Assert.Contains("\"completed\":true", Send(s, Complete));
            WaitFor(() => Log().Contains(Resources.TaskCompleteText + " Level1"));
            ListViewItem task = Tasks().Single(t => t.Text == "Level1");
            // The test expects image index 0 on a completed task row, with the app name in the
            // third column.
            Assert.Equal(0, task.ImageIndex);
            Assert.Equal("MindGame", task.SubItems[2].Text);
            Assert.Contains(Resources.ClientConnectedText, Log());
            Assert.Contains(Resources.ReceivedAppText + " MindGame", Log());
            // Balloon text stays empty while both popup boxes are unchecked, as they are at start.
            Assert.Equal("", Field<NotifyIcon>("notifyIcon1").BalloonTipText);
        }
        WaitFor(() => Field<Label>("label3").Text == Resources.Label2Text);
        Assert.Contains(Resources.ClientDisconnectedText, Log());
    }

    [Fact]
    public void PopupBoxesTicked_RaiseBalloons()
    {
        NotifyIcon tray = Field<NotifyIcon>("notifyIcon1");
        form.Invoke((MethodInvoker)delegate
        {
            Field<CheckBox>("achievementPopupCheckBox").Checked = true;
            Field<CheckBox>("applicationPopupCheckBox").Checked = true;
        });
        using (NetworkStream s = Connect())
        {
            Send(s, AppInfo);
            // Each request raises its own balloon only because both popup boxes were ticked above.
            WaitFor(() => tray.BalloonTipTitle == Resources.NewAppInfoText && tray.BalloonTipText == "MindGame");
            Send(s, Identify);
            WaitFor(() => tray.BalloonTipTitle == "MindGame" && tray.BalloonTipText == Resources.ApplicationConnectedText);
            Send(s, Complete);
            WaitFor(() => tray.BalloonTipTitle == Resources.TaskCompleteText && tray.BalloonTipText == "Level1");
        }
    }

    [Fact]
    public void StopThenStart_FromServerTab()
    {
        // The form is opened before the tab switch; tab index 1 holds the start and stop buttons.
        Click("openToolStripMenuItem");
        form.Invoke((MethodInvoker)delegate { Field<TabControl>("tabControl1").SelectedIndex = 1; });
        Click("stopButton");
        WaitFor(() => Log().Contains(Resources.ServerStoppedText));
        // Once stopped, nothing listens on 23854, so connecting throws.
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 23854));
        Click("startButton");
        // Two ServerStartedText entries: one from launch, one from the Start button.
        WaitFor(() => Log().Count(l => l == Resources.ServerStartedText) == 2);
        using (NetworkStream s = Connect())
            Assert.Contains("NeedInfo", Send(s, Identify));
    }

    [Fact]
    public void Tray_OpenShows_CloseHides_QuitEndsLoop()
    {
        Click("openToolStripMenuItem");
        Assert.True(OnUi(() => form.Visible));
        // Closing the form hides it without disposing it, so the tray can reopen it.
        form.Invoke((MethodInvoker)form.Close);
        Assert.False(OnUi(() => form.Visible || form.IsDisposed));
        Click("openToolStripMenuItem");
        Click("closeButton");
        Assert.False(OnUi(() => form.Visible));
        Click("quitToolStripMenuItem");
        // Quit disposes the form, ending the UI thread's loop; the tray icon is hidden and the
        // port closed.
        Assert.True(ui.Join(10000));
        Assert.False(Field<NotifyIcon>("notifyIcon1").Visible);
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 23854));
    }
}
