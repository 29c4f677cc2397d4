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

// AppCentral's network jobs through Form1 as Program makes it, against python3's http.server on 127.0.0.77:80
// (tests/App.config points AppCentral's server settings and internet check there), with the stand-in setups.
public class AppCentralNetTests : IDisposable
{
    const string Host = "127.0.0.77";
    const string Apps = @"SOFTWARE\RalvoVia, Inc.\apps";
    readonly string root = Path.Combine(Path.GetTempPath(), "acnet-" + Guid.NewGuid().ToString("N"));
    readonly string srv;
    Process server;
    Form1 form;

    public AppCentralNetTests()
    {
        srv = Path.Combine(root, "srv", "betatest");
        Directory.CreateDirectory(srv);
        AppCentralFixture.Register(root);
    }

    public void Dispose()
    {
        if (form != null && !form.IsDisposed) { try { form.Invoke((Action)form.Dispose); } catch (Exception) { } }
        StopServer();
        Registry.LocalMachine.DeleteSubKeyTree(Apps, false);
        Directory.Delete(root, true);
    }

    static string Setup(string app, string version) =>
        Path.Combine(Path.GetDirectoryName(typeof(AppCentralNetTests).Assembly.Location), "setups", app + "-" + version, "Setup.exe");

    // An app as the server describes it in interface-app.xml: one <version> per (version, region).
    void Publish(string app, params (string version, string region)[] versions)
    {
        string dir = Path.Combine(srv, app);
        Directory.CreateDirectory(dir);
        foreach (var v in versions.Where(v => File.Exists(Setup(app, v.version))))
        {
            Directory.CreateDirectory(Path.Combine(dir, v.version));
            File.Copy(Setup(app, v.version), Path.Combine(dir, v.version, app + "-setup.exe"), true);
        }
        using (var bmp = new System.Drawing.Bitmap(8, 8)) bmp.Save(Path.Combine(dir, "appPic.png"), System.Drawing.Imaging.ImageFormat.Png);
        File.WriteAllText(Path.Combine(dir, "interface-app.xml"), "<app name=\"" + app + "\"><publicInfo>"
            + "<name language=\"en-US\" val=\"" + app + " EN\"/><name language=\"zh-CHS\" val=\"" + app + " ZH\"/>"
            + "<appAbout language=\"en-US\">About " + app + "</appAbout><appAbout language=\"zh-CHS\">ZH " + app + "</appAbout></publicInfo>"
            + string.Concat(versions.Select(v => "<version val=\"" + v.version + "\"><region val=\"" + v.region + "\"/>"
                + "<relative_storeDownLoadURL>" + v.version + "/" + app + "-setup.exe</relative_storeDownLoadURL>"
                + "<relative_updateURL>" + v.version + "/" + app + "-setup.exe</relative_updateURL>"
                + "<versionUpdateDetail language=\"en-US\">Notes " + v.version + "</versionUpdateDetail>"
                + "<versionUpdateDetail language=\"zh-CHS\">ZH " + v.version + "</versionUpdateDetail>"
                + "<device val=\"MindWave\"/></version>")) + "</app>");
    }

    void StartServer()
    {
        server = Process.Start(new ProcessStartInfo("python3", "-m http.server 80 --bind " + Host + " --directory \"" + Path.Combine(root, "srv") + "\"")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
        server.BeginErrorReadLine();
        server.BeginOutputReadLine();
        Until(() => { try { new TcpClient(Host, 80).Close(); return true; } catch (SocketException) { return false; } });
    }

    void StopServer()
    {
        if (server == null) return;
        server.Kill();
        server.WaitForExit();
        server = null;
    }

    static void RunSetup(string app, string version)
    {
        using (var p = Process.Start(Setup(app, version), "/silent /LANG=en")) p.WaitForExit();
    }

    static void Until(Func<bool> done, int seconds = 30)
    {
        for (var sw = Stopwatch.StartNew(); !done(); Thread.Sleep(100))
            Assert.True(sw.Elapsed.TotalSeconds < seconds, "timed out");
    }

    T OnUi<T>(Func<T> f) => (T)form.Invoke(f);
    void OnUi(Action a) => form.Invoke(a);
    void Click(object target, string handler) =>
        form.BeginInvoke((Action)(() => target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .Invoke(target, new object[] { target, EventArgs.Empty })));
    static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    // Waits for a message box, answers it with the button and returns its text.
    static string Answer(string button, int seconds = 30)
    {
        Form box = null;
        Until(() => { try { box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible); } catch (InvalidOperationException) { } return box != null; }, seconds);
        box.Invoke((Action)(() => box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick()));
        Until(() => !box.Visible);
        return Field<string>(box, "msgbox_text");
    }

    List<AppButton> Buttons() => OnUi(() => Field<List<AppButton>>(form, "appButtonList").ToList());

    [Fact]
    public void AppStore_ListsTheRegionsApps_InstallsTheSelected_RefusesAnInstalledOne()
    {
        Publish("appa", ("1.0.0", "US/EU"));
        Publish("appb", ("1.0.0", "US/EU"));
        Publish("appc", ("1.0.0", "China"));
        Publish("appd", ("1.0.0", "US/EU"));
        File.WriteAllText(Path.Combine(srv, "interfaceForAllApps.xml"), "<apps>"
            + string.Concat("appa appb appc appd".Split(' ').Select(a => "<app>http://" + Host + "/betatest/" + a + "/</app>")) + "</apps>");
        RunSetup("appd", "1.0.0");
        StartServer();
        form = AppCentralFixture.StartForm1();

        Click(form, "browseappsPicture_Click");
        Until(() => OnUi(() => Field<AppStoreControl>(form, "storeControl")) != null);
        AppStoreControl control = OnUi(() => Field<AppStoreControl>(form, "storeControl"));
        AppStoreForm store = control.getAppStoreForm();
        var models = Field<List<AppStoreItemModel>>(control.getAppStoreModel(), "appItemModelListOnShow");
        Until(() => OnUi(() => Field<List<AppStoreItemPanel>>(store, "itemPanelList").Count) == 3);
        Assert.Equal(new[] { "appa", "appb", "appd" }, models.Select(m => m.getAppItemDataBean().getAppID()));
        AppItemDataBean a = models[0].getAppItemDataBean();
        Assert.Equal(("appa EN", "About appa", "MindWave"), (a.getAppName(), a.getAppIntroduce(), a.getSupportingDevice().Single()));
        Assert.NotNull(models[0].iconImage);

        OnUi(() => store.selectAll());
        Assert.Equal(3, OnUi(() => store.getSelectedAppGUIDs()).Count);
        OnUi(() => store.unSelectAll());
        Assert.Empty(OnUi(() => store.getSelectedAppGUIDs()));
        OnUi(() => store.selectAll());
        Click(store, "downloadSelectedBut_Click");
        Answer("OK");
        Assert.StartsWith("appd", Answer("OK"));
        Until(() => Buttons().Count == 3, 60);
        Assert.Equal(new[] { "appa", "appb", "appd" }, Buttons().Select(b => b.appName).OrderBy(n => n));
        Assert.NotNull(Registry.LocalMachine.OpenSubKey(Apps + @"\appb"));
    }

    [Fact]
    public void AppUpdate_ShowsTheNewerVersionsNotes_InstallsTheNewest_ThenHasNoUpdates()
    {
        RunSetup("appu", "1.0.0");
        Publish("appu", ("1.0.0", "US/EU"), ("1.5.0", "US/EU"), ("2.0.0", "US/EU"), ("3.0.0", "China"));
        StartServer();
        form = AppCentralFixture.StartForm1();

        Click(Buttons().Single(), "updateToolStripMenuItem_Click_1");
        Until(() => OnUi(() => Application.OpenForms.OfType<infoForm>().Any(f => Field<Button>(f, "button1").Enabled)));
        infoForm info = OnUi(() => Application.OpenForms.OfType<infoForm>().Single());
        Assert.Equal("Notes 2.0.0\r\n\r\nNotes 1.5.0\r\n\r\n", OnUi(() => Field<TextBox>(info, "textBox1").Text));
        Click(info, "button1_Click");
        Assert.Equal(LauncherResources.Installing, Answer("OK", 150));
        Until(() => Buttons().Count == 1 && Buttons()[0].version == "2.0.0");
        Assert.Equal("2.0.0", Registry.LocalMachine.OpenSubKey(Apps + @"\appu").GetValue("installVersion"));

        Click(Buttons().Single(), "updateToolStripMenuItem_Click_1");
        Until(() => OnUi(() => Application.OpenForms.OfType<infoForm>().Any(f => Field<TextBox>(f, "textBox1").Text == LauncherResources.NoUpdates)));
    }

    [Fact]
    public void SelfUpdate_NoUpdatesAtTheSameVersion_NoNetworkMessage_ThenInstallsTheNewerAndCloses()
    {
        Directory.CreateDirectory(Path.Combine(srv, "AppCentral", "2.0.0"));
        File.Copy(Setup("AppCentral", "2.0.0"), Path.Combine(srv, "AppCentral", "2.0.0", "AppCentral-Setup.exe"));
        File.WriteAllText(Path.Combine(srv, "AppCentral", "latest.txt"), "2.0.0\n");
        RegistryKey appCentral = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RalvoVia, Inc.\AppCentral");
        appCentral.SetValue("installVersion", "2.0.0");
        StartServer();
        form = AppCentralFixture.StartForm1();

        Click(form, "updatePicture_Click");
        Assert.Equal(LauncherResources.NoUpdates, Answer("OK"));
        StopServer();
        Click(form, "updatePicture_Click");
        Assert.Equal(LauncherResources.NoInternet, Answer("OK"));

        appCentral.SetValue("installVersion", "1.0.0");
        StartServer();
        Click(form, "updatePicture_Click");
        Until(() => OnUi(() => Application.OpenForms.OfType<ProgressForm>().Any()));
        Until(() => form.IsDisposed || !OnUi(() => form.Visible), 150);
        Assert.Equal("2.0.0", appCentral.GetValue("installVersion"));
    }
}
