/*
 * Drives the launcher's main window end to end over a fresh temp directory and registry tree. The
 * constructor writes the registry values and, for each app, a PNG icon, an XML about file and
 * shell scripts. WithMainWindow runs Program.Main on an STA thread and hands the visible Form1 to
 * a test body from a WinForms timer tick. Answer arms a timer that clicks a message box button
 * while the UI thread is blocked inside the box, and Logged polls the shared run.log that every
 * script appends to. Dispose resets the static countProgress and removes the key tree and the
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AppLauncher2;
using Microsoft.Win32;
using Xunit;

// AppCentral's main window as Program.Main opens it, over registry keys written as its installer would and
// apps that are small shell scripts of the test's own (each logs its name and arguments).
public class AppCentralTests : IDisposable
{
    /// <summary>
    /// The whole tree is deleted and rebuilt for each test, so every window starts with exactly the
    /// three apps added by the constructor.
    /// </summary>
    const string Base = @"SOFTWARE\RalvoVia, Inc.";
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own directory, scripts and
    /// log.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "appcentral-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Each script appends one line to this file; tests delete it to see only the lines written
    /// after that point.
    /// </summary>
    string Log => Path.Combine(dir, "run.log");

    static AppCentralTests()
    {
        // Mono keeps HKLM under MONO_REGISTRY_PATH and HKCU under HOME, read when the registry is first used.
        string home = Path.Combine(Path.GetTempPath(), "appcentral-home-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        // A MONO_REGISTRY_PATH that is already set is kept; HOME is always moved to a directory
        // named after the process id.
        if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(home, "registry"));
        Environment.SetEnvironmentVariable("HOME", home);
    }

    public AppCentralTests()
    {
        Directory.CreateDirectory(dir);
        // Passing false makes a missing tree no error, which also clears leftovers from an aborted
        // run.
        Registry.LocalMachine.DeleteSubKeyTree(Base, false);
        RegistryKey ac = Registry.LocalMachine.CreateSubKey(Base + @"\AppCentral");
        ac.SetValue("AppCentralPath", dir);
        ac.SetValue("AppCentralLanguage", "en");
        ac.SetValue("installVersion", "1.0.0.0");
        ac.SetValue("thinkgearinstallpath", Script("ThinkGearConnector"));
        ac.SetValue("cogniScoreConnectorInstallPath", Script("CogniScoreConnector"));
        ac.SetValue("mindWaveManagerInstallPath", Script("MindWaveManager"));
        ac.SetValue("documentation", Script("documentation"));
        Registry.CurrentUser.CreateSubKey(@"Control Panel\International\Geo").SetValue("Nation", "244");
        // Mono keeps key names in lower case, so the apps are registered under lower-case names.
        AddApp("gamma", "Gamma", "2026-03-01 10:00");
        // The apps are registered with gamma first, so the alpha, beta, gamma order the tests
        // expect comes from installDate (2025-11-20, 2026-01-15, 2026-03-01), not from the order
        // in which they were registered.
        AddApp("alpha", "Alpha", "2025-11-20 09:30");
        AddApp("beta", "Beta", "2026-01-15 18:00");
    }

    public void Dispose()
    {
        // countProgress is static and so outlives the window; a value left at 1 would make the
        // next test's window ask before closing.
        Form1.countProgress = 0;
        Registry.LocalMachine.DeleteSubKeyTree(Base, false);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Writes an executable sh script that logs its own name followed by its arguments. With no
    /// arguments, "$*" is empty, so the line is "name " with a trailing space, which is why tests
    /// look for "ThinkGearConnector ".
    /// </summary>
    string Script(string name)
    {
        string path = Path.Combine(dir, name + ".sh");
        File.WriteAllText(path, "#!/bin/sh\necho \"" + name + " $*\" >> '" + Log + "'\n");
        // WaitForExit ensures the script is executable before its path is written to the registry.
        System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        return path;
    }

    /// <summary>
    /// Registers one app under apps\key with an 8x8 icon, an about XML file and run and uninstall
    /// scripts. The value named after the key holds the display name that the tests read back as
    /// localName.
    /// </summary>
    void AddApp(string key, string shown, string date)
    {
        string icon = Path.Combine(dir, key + ".png");
        using (Bitmap b = new Bitmap(8, 8)) b.Save(icon, System.Drawing.Imaging.ImageFormat.Png);
        string xml = Path.Combine(dir, key + ".xml");
        // The English and Chinese texts differ only in their last word, so the About test can tell
        // which language element was used.
        File.WriteAllText(xml, "<app name='" + key + "'><version val='1.0.0.0'><region val='US/EU'/>"
            + "<appAbout language='en-US'>" + shown + " in English</appAbout>"
            + "<appAbout language='zh-CHS'>" + shown + " in Chinese</appAbout></version></app>");
        RegistryKey k = Registry.LocalMachine.CreateSubKey(Base + @"\apps\" + key);
        k.SetValue("iconPath", icon);
        k.SetValue("installPath", Script(key));
        k.SetValue("uninstall", Script("unins-" + key));
        k.SetValue("installVersion", "1.0.0.0");
        k.SetValue("xmlPath", xml);
        k.SetValue(key, shown);
        k.SetValue("installDate", date);
    }

    // Runs Program.Main on its own STA thread and the body on the main window once it is up, then closes it.
    static void WithMainWindow(Action<Form1> body)
    {
        Exception error = null;
        Thread t = new Thread(() =>
        {
            // The timer is created on the new thread, so it ticks in the message loop that Main
            // starts there, every 50 ms, until the form is visible.
            System.Windows.Forms.Timer start = new System.Windows.Forms.Timer { Interval = 50 };
            start.Tick += (s, e) =>
            {
                Form1 form = Application.OpenForms.OfType<Form1>().FirstOrDefault();
                if (form == null || !form.Visible) return;
                start.Stop();
                // The exception is kept rather than thrown so the window still closes and Main
                // returns; it is rethrown on the test thread at the end.
                try { body(form); } catch (Exception ex) { error = ex; }
                // Reset before closing, since a nonzero count makes closing ask first, as
                // Closing_WhileADownloadRuns_AsksFirst shows.
                Form1.countProgress = 0;
                // ToList takes a snapshot because closing forms changes Application.OpenForms
                // during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList()) f.Close();
                // The body may already have closed the window, as the closing test does.
                if (!form.IsDisposed) form.Close();
            };
            start.Start();
            // Program.Main is static and non-public, so it is found and invoked by reflection; the
            // thread ends when Main returns.
            typeof(Form1).Assembly.GetType("AppLauncher2.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        });
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        // Gives the window at most 60 s to close.
        Assert.True(t.Join(60000), "main window did not close");
        if (error != null) throw new Exception("in the main window", error);
    }

    // Answers the next message box with the given button, while the UI thread waits in it.
    static void Answer(string button)
    {
        // Must be called before the action that shows the box: that action blocks the UI thread in
        // the box's modal loop, and this timer ticks inside that loop. It keeps polling every 50
        // ms until a form whose type name contains "MessageBox" shows a button with this text.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            Button b = Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox"))
                .SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(x => x.Text == button);
            if (b == null) return;
            timer.Stop();
            b.PerformClick();
        };
        timer.Start();
    }

    /// <summary>
    /// Reads a private or public instance field by reflection; a wrong name makes GetField return
    /// null and GetValue throw.
    /// </summary>
    static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    /// <summary>
    /// Calls a protected On* method of Control to simulate input without a real mouse.
    /// </summary>
    static void Raise(Control c, string method, EventArgs e) =>
        typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });

    /// <summary>
    /// Sorted by Y and then X, so the order is reading order on screen.
    /// </summary>
    static List<AppButton> Buttons(Form1 form) =>
        form.Controls.OfType<AppButton>().OrderBy(b => b.Location.Y).ThenBy(b => b.Location.X).ToList();

    static AppButton Button(Form1 form, string name) => Buttons(form).Single(b => b.appName == name);

    // Waits for the log of the scripts to hold each line.
    void Logged(params string[] lines)
    {
        // Polls up to 100 times at 50 ms, about 5 s in all, because the scripts run
        // asynchronously.
        for (int i = 0; i < 100 && !lines.All(l => File.Exists(Log) && File.ReadAllLines(Log).Contains(l)); i++) Thread.Sleep(50);
        // Passes when every wanted line is among the log's lines; other lines are allowed.
        Assert.Subset(new HashSet<string>(File.Exists(Log) ? File.ReadAllLines(Log) : new string[0]), new HashSet<string>(lines));
    }

    [Fact]
    public void Start_ShowsOneButtonPerAppInInstallDateOrder_AndStartsTheConnectors()
    {
        WithMainWindow(form =>
        {
            List<AppButton> buttons = Buttons(form);
            Assert.Equal(new[] { "alpha", "beta", "gamma" }, buttons.Select(b => b.appName));
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, buttons.Select(b => b.localName));
            Assert.Equal(buttons.Select(b => Path.Combine(dir, b.appName + ".png")), buttons.Select(b => b.iconPath));
            // appPath is the AppCentralPath value set in the constructor.
            Assert.Equal(dir, buttons[0].appPath);
            Assert.Equal("AppCentral", form.Text);
            Logged("ThinkGearConnector ", "CogniScoreConnector ");
        });
    }

    [Fact]
    public void Launch_ByClickAndByRunInTheMenu_StartsTheAppAndChecksTheConnectorsAgain()
    {
        WithMainWindow(form =>
        {
            Logged("ThinkGearConnector ", "CogniScoreConnector ");
            File.Delete(Log);
            // A right-button release must not start alpha, which is checked after beta's lines
            // arrive.
            Raise(Button(form, "alpha"), "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
            Raise(Button(form, "beta"), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            // A left click starts beta, and the connectors are logged again.
            Logged("beta ", "ThinkGearConnector ", "CogniScoreConnector ");
            Assert.DoesNotContain("alpha ", File.ReadAllLines(Log));
            Field<ToolStripMenuItem>(Button(form, "gamma"), "runToolStripMenuItem").PerformClick();
            Logged("gamma ");
        });
    }

    [Theory]
    [InlineData("en", "Alpha in English\r\n")]
    [InlineData("zh_cn", "Alpha in Chinese\r\n")]
    public void About_ShowsTheAboutTextOfTheCurrentLanguage(string language, string text)
    {
        // Set before the window opens; "zh_cn" is expected to select the zh-CHS text.
        Registry.LocalMachine.OpenSubKey(Base + @"\AppCentral", true).SetValue("AppCentralLanguage", language);
        WithMainWindow(form =>
        {
            Field<ToolStripMenuItem>(Button(form, "alpha"), "aboutToolStripMenuItem").PerformClick();
            infoForm about = Application.OpenForms.OfType<infoForm>().Single();
            // The text box holds the about text followed by "\r\n".
            Assert.Equal(text, Field<TextBox>(about, "textBox1").Text);
            Assert.Equal("About", about.Text);
        });
    }

    [Fact]
    public void Uninstall_AsksFirst_NoKeepsTheApp_YesRemovesTheButtonAndRunsTheUninstaller_AlsoWhileDownloading()
    {
        WithMainWindow(form =>
        {
            ToolStripMenuItem uninstall = Field<ToolStripMenuItem>(Button(form, "beta"), "uninstallToolStripMenuItem");
            Answer("No");
            uninstall.PerformClick();
            // Answering No leaves all three buttons.
            Assert.Equal(3, Buttons(form).Count);
            Answer("Yes");
            uninstall.PerformClick();
            Assert.Equal(new[] { "alpha", "gamma" }, Buttons(form).Select(b => b.appName));
            // Only beta's uninstaller may have run; each uninstaller is given "/verysilent".
            Assert.DoesNotContain("unins-alpha /verysilent", File.ReadAllLines(Log));
            Logged("unins-beta /verysilent");
            // while its update downloads: Yes stops the download (its thread then counts it off) and uninstalls it
            AppButton alpha = Button(form, "alpha");
            alpha.AppDownloadThreadEnable = true;
            // Stands for one running download; no download thread exists here.
            Form1.countProgress = 1;
            Answer("Yes");
            Field<ToolStripMenuItem>(alpha, "uninstallToolStripMenuItem").PerformClick();
            // With no real download thread to count the download off, the count stays at 1 after
            // the uninstall.
            Assert.Equal(1, Form1.countProgress);
            Assert.False(alpha.AppDownloadThreadEnable);
            Assert.Equal(new[] { "gamma" }, Buttons(form).Select(b => b.appName));
            Logged("unins-alpha /verysilent");
        });
    }

    [Fact]
    public void TopBar_StartsMindWaveManager_OpensTheDocumentation()
    {
        WithMainWindow(form =>
        {
            Raise(Field<PictureBox>(form, "mwmPicture"), "OnClick", EventArgs.Empty);
            Raise(Field<PictureBox>(form, "DocumentationPicture"), "OnClick", EventArgs.Empty);
            Logged("MindWaveManager ", "documentation ");
        });
    }

    [Fact]
    public void Closing_WhileADownloadRuns_AsksFirst()
    {
        WithMainWindow(form =>
        {
            // One download is counted as running for the rest of this test.
            Form1.countProgress = 1;
            // a second update is refused while the download runs, and leaves the count as it was
            Answer("OK");
            Field<ToolStripMenuItem>(Button(form, "alpha"), "updateToolStripMenuItem").PerformClick();
            Assert.Equal(1, Form1.countProgress);
            Answer("No");
            form.Close();
            // Answering No cancels the close: the window stays shown and undisposed.
            Assert.False(form.IsDisposed);
            Assert.True(form.Visible);
            Answer("Yes");
            form.Close();
            // After this, WithMainWindow sees IsDisposed and skips its own Close.
            Assert.True(form.IsDisposed);
        });
    }
}
