/*
 * Runs AppCentral on its own STA thread and drives it from the test thread: Click posts handler
 * calls by reflection, Until polls every 100 ms and fails after a timeout, and Answer finds and
 * presses message boxes. For each test, the constructor rebuilds a private temp folder and
 * registry tree. The test then publishes catalogs into srv, installs any apps it needs with
 * RunSetup, starts the server if it needs one, and only then opens the window. Dispose undoes the
 * steps in reverse: it closes the window's forms, stops the server, clears the registry tree and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AppLauncher2;
using appStore.Control;
using appStore.Model;
using appStore.View;
using Microsoft.Win32;
using Xunit;

// AppCentral's network jobs through Form1 as Program.Main opens it, against python3's http.server on 127.0.0.77:80
// (tests/App.config points AppCentral's server settings and internet check there), serving the stand-in setups.
public class AppCentralNetTests : IDisposable
{
    /// <summary>
    /// Host is the address the HTTP server binds to and the app is pointed at. Base is the registry
    /// tree that each test deletes and rebuilds.
    /// </summary>
    const string Host = "127.0.0.77", Base = @"SOFTWARE\RalvoVia, Inc.";
    /// <summary>
    /// A GUID in "N" form (32 hex digits, no hyphens) gives each test instance its own folder,
    /// which also serves as the server's document root.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "appcentral-net-" + Guid.NewGuid().ToString("N"));
    readonly string srv;
    RegistryKey appCentral;
    Process server;
    Form1 form;
    /// <summary>
    /// The thread running Program.Main; Dispose joins it.
    /// </summary>
    Thread ui;

    // The same registry and HOME as the main window's tests (set once per process, before the registry is first used).
    static AppCentralNetTests() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(AppCentralTests).TypeHandle);

    public AppCentralNetTests()
    {
        srv = Path.Combine(root, "betatest");
        Directory.CreateDirectory(srv);
        // Points the XDG data folder inside root, so anything written there is deleted together
        // with root.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
        // Clears whatever an earlier test left behind; passing false means a missing tree is not
        // an error.
        Registry.LocalMachine.DeleteSubKeyTree(Base, false);
        appCentral = Registry.LocalMachine.CreateSubKey(Base + @"\AppCentral");
        appCentral.SetValue("AppCentralPath", Path.Combine(root, "ac"));
        appCentral.SetValue("AppCentralLanguage", "en");
        // The baseline version; the self-update test lowers and raises this value to steer the
        // comparison.
        appCentral.SetValue("installVersion", "1.0.0");
        // Each tool path points to /bin/true, a command that does nothing and exits with 0.
        foreach (string tool in new[] { "thinkgearinstallpath", "cogniScoreConnectorInstallPath", "mindWaveManagerInstallPath", "documentation" })
            appCentral.SetValue(tool, "/bin/true");
        Registry.LocalMachine.CreateSubKey(Base + @"\apps");
        Registry.CurrentUser.CreateSubKey(@"Control Panel\International\Geo").SetValue("Nation", "244");
        // countProgress is static and so shared by every test in the process; it is reset so
        // counts left by an earlier test do not carry over into the assertions that expect 0.
        Form1.countProgress = 0;
    }

    public void Dispose()
    {
        // Forms must be disposed on the thread that owns them. The InvokeRequired filter keeps
        // only forms of the window's thread, and disposing them lets Program.Main's loop end so
        // that the Join below, which waits at most 10 s, can return.
        if (form != null && !form.IsDisposed)
            form.Invoke((Action)(() => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToList()) f.Dispose(); }));
        ui?.Join(10000);
        StopServer();
        Form1.countProgress = 0;
        Registry.LocalMachine.DeleteSubKeyTree(Base, false);
        // Deleted last, after the server that serves from this folder has stopped.
        Directory.Delete(root, true);
    }

    static string Setup(string app, string version) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setups", app + "-" + version, "Setup.exe");

    // An app on the server: interface-app.xml with one <version> per (version, region), appPic.png and the setups.
    void Publish(string app, params (string version, string region)[] versions)
    {
        string dir = Path.Combine(srv, app);
        Directory.CreateDirectory(dir);
        // A version without a built setup still appears in the XML, but no file is served for it,
        // so its download gets a not-found reply. The appx and appu 1.5.0 cases rely on this.
        foreach (var v in versions.Where(v => File.Exists(Setup(app, v.version))))
        {
            Directory.CreateDirectory(Path.Combine(dir, v.version));
            File.Copy(Setup(app, v.version), Path.Combine(dir, v.version, app + "-setup.exe"), true);
        }
        using (var bmp = new System.Drawing.Bitmap(8, 8)) bmp.Save(Path.Combine(dir, "appPic.png"), System.Drawing.Imaging.ImageFormat.Png);
        // The download and update URLs are relative, inside the app's folder. Each version carries
        // one region and the MindWave device.
        File.WriteAllText(Path.Combine(dir, "interface-app.xml"), "<app name='" + app + "'><publicInfo>"
            + "<name language='en-US' val='" + app + " EN'/><name language='zh-CHS' val='" + app + " ZH'/>"
            + "<appAbout language='en-US'>About " + app + "</appAbout><appAbout language='zh-CHS'>ZH " + app + "</appAbout></publicInfo>"
            + string.Concat(versions.Select(v => "<version val='" + v.version + "'><region val='" + v.region + "'/>"
                + "<relative_storeDownLoadURL>" + v.version + "/" + app + "-setup.exe</relative_storeDownLoadURL>"
                + "<relative_updateURL>" + v.version + "/" + app + "-setup.exe</relative_updateURL>"
                + "<versionUpdateDetail language='en-US'>Notes " + v.version + "</versionUpdateDetail>"
                + "<versionUpdateDetail language='zh-CHS'>ZH " + v.version + "</versionUpdateDetail>"
                + "<device val='MindWave'/></version>")) + "</app>");
    }

    void StartServer()
    {
        server = Process.Start(new ProcessStartInfo("python3", "-m http.server 80 --bind " + Host + " --directory \"" + root + "\"")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
        // The redirected output and error are read asynchronously so that the pipes never fill up
        // and block the server.
        server.BeginErrorReadLine();
        server.BeginOutputReadLine();
        // Waits until a TCP connection succeeds, so no click happens before the server is
        // listening.
        Until(() => { try { new TcpClient(Host, 80).Close(); return true; } catch (SocketException) { return false; } });
    }

    void StopServer()
    {
        if (server == null) return;
        server.Kill();
        // Waits for the process to exit so the port is free before the self-update test starts the
        // server again.
        server.WaitForExit();
        server = null;
    }

    static void RunSetup(string app, string version)
    {
        using (Process p = Process.Start(Setup(app, version), "/silent /LANG=en")) p.WaitForExit();
    }

    // Program.Main on its own STA thread; the test drives the window from outside, as its user would.
    void StartMainWindow()
    {
        // Form1 instances already open are remembered so the wait below picks only the window this
        // call opens.
        List<Form1> before = Application.OpenForms.OfType<Form1>().ToList();
        // Main is looked up as a non-public static method and called with no arguments, so this
        // works only while Main takes no parameters.
        ui = new Thread(() => typeof(Form1).Assembly.GetType("AppLauncher2.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
        // WinForms needs a single-threaded apartment on the thread that runs its message loop.
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        // Waits for the handle as well, because Invoke and BeginInvoke on the form need one.
        Until(() => (form = OpenForm<Form1>(f => !before.Contains(f))) != null && form.IsHandleCreated);
    }

    static T OpenForm<T>(Func<T, bool> which = null) where T : Form
    {
        // OpenForms can change on another thread during the enumeration and throw
        // InvalidOperationException; returning null makes Until try again. LastOrDefault picks the
        // most recently opened visible match.
        try { return Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && (which == null || which(f))); }
        catch (InvalidOperationException) { return null; }
    }

    static void Until(Func<bool> done, int seconds = 30)
    {
        // The condition is checked before each 100 ms sleep, and the assertion fails once the
        // limit (30 s by default) has passed.
        for (Stopwatch sw = Stopwatch.StartNew(); !done(); Thread.Sleep(100))
            Assert.True(sw.Elapsed.TotalSeconds < seconds, "timed out");
    }

    /// <summary>
    /// Runs f on the window's thread and blocks until it returns, so controls are never read from
    /// the test thread.
    /// </summary>
    T OnUi<T>(Func<T> f) => (T)form.Invoke(f);

    // Clicks as the user does: the control's handler runs on the window's thread, the test goes on.
    static void Click(Control target, string handler) =>
        target.BeginInvoke((Action)(() => target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .Invoke(target, new object[] { target, EventArgs.Empty })));

    /// <summary>
    /// Finds public and private instance fields by name; a wrong name makes GetField return null,
    /// and the call then throws NullReferenceException.
    /// </summary>
    static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    // Waits for a message box (on whichever thread shows it), answers it with the button and returns its text.
    static string Answer(string button, int seconds = 30)
    {
        Form box = null;
        // The box is found by type name, and its text is read from a private field, so this relies
        // on the internal message box class of Mono's WinForms.
        Until(() => (box = OpenForm<Form>(f => f.GetType().Name == "MessageBoxForm")) != null, seconds);
        string text = Field<string>(box, "msgbox_text");
        // The button is matched by its text, such as "OK"; First throws if no button has that
        // text.
        box.Invoke((Action)(() => box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick()));
        // Waits until the box is gone, so the next Answer call cannot find this same box again.
        Until(() => box.IsDisposed || !box.Visible);
        return text;
    }

    /// <summary>
    /// Reads the app's own resource strings, so the assertions follow the language set in the
    /// constructor.
    /// </summary>
    static string Text(string key) => AppStoreControl.getResource().GetString(key);

    List<AppButton> Buttons() => OnUi(() => form.Controls.OfType<AppButton>().ToList());

    // Mono keeps the registry values a process has read: what other processes wrote is read from Mono's file.
    static string OnDisk(string key) => File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"),
        "LocalMachine", (Base + @"\" + key).ToLowerInvariant().Replace('\\', '/'), "values.xml"));

    [Fact]
    public void AppStore_ListsTheRegionsApps_SelectAllNone_InstallsTheSelected_RefusesAnInstalledOne()
    {
        foreach (string app in new[] { "appa", "appb", "appd" }) Publish(app, ("1.0.0", "US/EU"));
        // appc is published only for the China region; the store lists just the other three apps.
        Publish("appc", ("1.0.0", "China"));
        File.WriteAllText(Path.Combine(srv, "interfaceForAllApps.xml"), "<apps>"
            + string.Concat("appa appb appc appd".Split(' ').Select(a => "<app>http://" + Host + "/betatest/" + a + "/</app>")) + "</apps>");
        // appd is installed before the window opens, so its download is later refused.
        RunSetup("appd", "1.0.0");
        StartServer();
        StartMainWindow();

        Click(form, "browseappsPicture_Click");
        AppStoreForm store = null;
        // Three panels means the China-only app was left out.
        Until(() => (store = OpenForm<AppStoreForm>()) != null && OnUi(() => Field<List<AppStoreItemPanel>>(store, "itemPanelList").Count) == 3);
        AppStoreControl control = OnUi(() => Field<AppStoreControl>(form, "storeControl"));
        List<AppStoreItemModel> models = Field<List<AppStoreItemModel>>(control.getAppStoreModel(), "appItemModelListOnShow");
        Assert.Equal(new[] { "appa", "appb", "appd" }, models.Select(m => m.getAppItemDataBean().getAppID()));
        AppItemDataBean a = models[0].getAppItemDataBean();
        // The tuple checks the en-US name, the en-US description and the single supported device.
        Assert.Equal(("appa EN", "About appa", "MindWave"), (a.getAppName(), a.getAppIntroduce(), a.getSupportingDevice().Single()));
        Assert.NotNull(models[0].iconImage);

        Click(store, "selectAllBut_Click");
        Until(() => OnUi(() => store.getSelectedAppGUIDs().Count) == 3);
        Click(store, "unselectAllBut_Click");
        Until(() => OnUi(() => store.getSelectedAppGUIDs().Count) == 0);
        Click(store, "selectAllBut_Click");
        Click(store, "downloadSelectedBut_Click");
        // The first box is only dismissed; the second must begin with appd, the refusal for the
        // installed app.
        Answer("OK");
        Assert.StartsWith("appd", Answer("OK"));
        // Three buttons: appd from before, plus appa and appb from the downloads.
        Until(() => Buttons().Count == 3, 60);
        Assert.Equal(new[] { "appa", "appb", "appd" }, Buttons().Select(b => b.appName).OrderBy(n => n));
        // The setup process wrote this value, so it is read from Mono's file and not through this
        // process's registry.
        Assert.Contains(">1.0.0<", OnDisk(@"apps\appb"));
        // Waits for downloads to end before Dispose tears the folder and server down.
        Until(() => !control.checkIsHaveDownloading());
    }

    [Fact]
    public void AppStore_ASetupMissing_SaysSorry_EndsItsDownload()
    {
        Publish("appx", ("1.0.0", "US/EU")); // no stand-in setup for appx: its download is not found
        File.WriteAllText(Path.Combine(srv, "interfaceForAllApps.xml"), "<apps><app>http://" + Host + "/betatest/appx/</app></apps>");
        StartServer();
        StartMainWindow();
        Click(form, "browseappsPicture_Click");
        AppStoreForm store = null;
        Until(() => (store = OpenForm<AppStoreForm>()) != null && OnUi(() => Field<List<AppStoreItemPanel>>(store, "itemPanelList").Count) == 1);
        AppStoreItemPanel panel = OnUi(() => Field<List<AppStoreItemPanel>>(store, "itemPanelList")[0]);
        Click(store, "selectAllBut_Click");
        Click(store, "downloadSelectedBut_Click");
        Answer("OK");
        Assert.StartsWith(Text("AppStoreSorry"), Answer("OK"));
        // The failed download must both hide its progress bar and clear the panel's selection.
        Until(() => OnUi(() => !panel.getDownloadProgressBar().Visible && !panel.getIsSelected()));
    }

    [Fact]
    public void AppStore_ServerDown_SaysNoNetwork()
    {
        // No server is started, so nothing listens on Host port 80.
        StartMainWindow();
        Click(form, "browseappsPicture_Click");
        Assert.StartsWith(Text("AppStoreInitNoNet"), Answer("OK"));
    }

    [Fact]
    public void AppUpdate_NoUpdatesAtTheNewest_ThenTheNewerVersionsNotes_InstallsTheNewest()
    {
        // Exactly one installed app, so Buttons().Single() below finds its button.
        RunSetup("appu", "1.0.0");
        Publish("appu", ("1.0.0", "US/EU"));
        StartServer();
        StartMainWindow();
        AppButton button = Buttons().Single();

        Click(button, "updateToolStripMenuItem_Click_1");
        infoForm info = null;
        // Version 1.0.0 is both installed and the newest on the server, so the update button stays
        // disabled.
        Until(() => (info = OpenForm<infoForm>()) != null && OnUi(() => Field<TextBox>(info, "textBox1").Text) == Text("NoUpdates"));
        Assert.False(OnUi(() => Field<Button>(info, "button1").Enabled));
        Click(info, "button2_Click");

        // a newer version whose setup the server lacks: the message, and the download is counted off
        Publish("appu", ("1.0.0", "US/EU"), ("1.5.0", "US/EU"));
        Click(button, "updateToolStripMenuItem_Click_1");
        Until(() => (info = OpenForm<infoForm>()) != null && OnUi(() => Field<Button>(info, "button1").Enabled));
        Click(info, "button1_Click");
        Assert.Equal(Text("NoInternet"), Answer("OK"));
        // The failed download must count itself off and clear the button's download flag.
        Until(() => Form1.countProgress == 0 && !button.AppDownloadThreadEnable);

        Publish("appu", ("1.0.0", "US/EU"), ("1.5.0", "US/EU"), ("2.0.0", "US/EU"), ("3.0.0", "China"));
        Click(button, "updateToolStripMenuItem_Click_1");
        Until(() => (info = OpenForm<infoForm>()) != null && OnUi(() => Field<Button>(info, "button1").Enabled));
        // Only versions newer than 1.0.0 in the app's region are listed, newest first. 3.0.0 is
        // China-only and so left out, and 1.5.0 is listed although it has no setup.
        Assert.Equal("Notes 2.0.0\r\n\r\nNotes 1.5.0\r\n\r\n", OnUi(() => Field<TextBox>(info, "textBox1").Text));
        Click(info, "button1_Click");
        Until(() => OnUi(() => Field<ProgressBar>(button, "appProgressBar").Value) == 10);
        Assert.Equal(Text("Installing"), Answer("OK", 150));
        // After installing, the window makes a new button for the app, so the check compares by
        // reference with the old one.
        Until(() => Buttons().Count == 1 && Buttons()[0] != button);
        Assert.Contains(">2.0.0<", OnDisk(@"apps\appu"));
        Assert.Equal(0, Form1.countProgress);
    }

    [Fact]
    public void AppUpdate_AnAbsoluteUpdateURLIsTaken_AnUnreadableListSaysNoUpdates()
    {
        RunSetup("appu", "1.0.0");
        Publish("appu", ("2.0.0", "US/EU"));
        string xml = Path.Combine(srv, "appu", "interface-app.xml"), url = "http://" + Host + "/betatest/appu/2.0.0/appu-setup.exe";
        // Swaps the relative update URL of 2.0.0 for an absolute one; the assertion below expects
        // the info form to take it exactly as written.
        File.WriteAllText(xml, File.ReadAllText(xml).Replace("<relative_updateURL>2.0.0/appu-setup.exe</relative_updateURL>", "<updateURL>" + url + "</updateURL>"));
        StartServer();
        StartMainWindow();
        AppButton button = Buttons().Single();

        Click(button, "updateToolStripMenuItem_Click_1");
        infoForm info = null, first;
        Until(() => (info = OpenForm<infoForm>()) != null && OnUi(() => Field<Button>(info, "button1").Enabled));
        Assert.Equal(url, Field<string>(info, "updateURL"));
        // The first form is kept so the next wait can tell a new info form from it.
        Click(first = info, "button2_Click");

        File.WriteAllText(xml, "not xml");
        Click(button, "updateToolStripMenuItem_Click_1");
        Until(() => (info = OpenForm<infoForm>(f => f != first)) != null && OnUi(() => Field<TextBox>(info, "textBox1").Text) == Text("NoUpdates"));
    }

    [Fact]
    public void SelfUpdate_NoUpdatesAtTheSameVersion_NoNetworkMessage_ThenInstallsTheNewerAndCloses()
    {
        Directory.CreateDirectory(Path.Combine(srv, "AppCentral", "2.0.0"));
        File.Copy(Setup("AppCentral", "2.0.0"), Path.Combine(srv, "AppCentral", "2.0.0", "AppCentral-Setup.exe"));
        // The server offers AppCentral 2.0.0 with latest.txt naming it.
        File.WriteAllText(Path.Combine(srv, "AppCentral", "latest.txt"), "2.0.0\n");
        // AppCentral runs in this process, so a value set here is seen by the window directly.
        appCentral.SetValue("installVersion", "2.0.0");
        StartServer();
        StartMainWindow();

        Click(form, "updatePicture_Click");
        Assert.Equal(Text("NoUpdates"), Answer("OK"));
        StopServer();
        Click(form, "updatePicture_Click");
        Assert.Equal(Text("NoInternet"), Answer("OK"));

        // The installed version is now older, so 2.0.0 counts as newer.
        appCentral.SetValue("installVersion", "1.0.0");
        StartServer();
        // no version file on the server, then a version whose setup it lacks
        string latest = Path.Combine(srv, "AppCentral", "latest.txt");
        File.Move(latest, latest + ".off");
        Click(form, "updatePicture_Click");
        Assert.Equal(Text("LostInternet"), Answer("OK"));
        Until(() => Form1.countProgress == 0); // counted off after the message
        // A newer version is named, but the server has no setup for it.
        File.WriteAllText(latest, "3.0.0\n");
        Click(form, "updatePicture_Click");
        Assert.Equal(Text("NoUpdates"), Answer("OK"));
        Until(() => Form1.countProgress == 0 && OpenForm<ProgressForm>() == null);
        File.Delete(latest);
        File.Move(latest + ".off", latest);
        Click(form, "updatePicture_Click");
        Until(() => OpenForm<ProgressForm>(f => Field<string>(f, "updateURL") != null) != null);
        // The window closes itself when the self-update starts; up to 150 s are allowed for this.
        Until(() => form.IsDisposed, 150);
        Until(() => OnDisk("AppCentral").Contains(">2.0.0<"));
    }
}
