// Stands in for the installers AppCentral downloads and runs: an app's setup, its uninstaller and AppCentral-Setup.exe.
// The app's name and version are this assembly's product and version, given when it is built.
// "/silent /LANG=.. [/DIR=..]": installs the app and registers it as AppCentral reads it (or, built as AppCentral,
// raises AppCentral's installVersion); "/verysilent" (the installed uninstaller): removes the app;
// no arguments (the installed app): a window with the app's name and version.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

static class Setup
{
    const string Root = @"SOFTWARE\RalvoVia, Inc.\";

    [STAThread]
    static void Main(string[] args)
    {
        Assembly asm = Assembly.GetExecutingAssembly();
        string name = asm.GetCustomAttribute<AssemblyProductAttribute>().Product;
        string version = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
        if (args.Contains("/verysilent"))
        {
            Registry.LocalMachine.DeleteSubKeyTree(Root + @"apps\" + name, false);
            Directory.Delete(AppDomain.CurrentDomain.BaseDirectory, true);
        }
        else if (!args.Contains("/silent"))
            Application.Run(new Form { Text = name + " " + version });
        else if (name == "AppCentral")
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Root + "AppCentral"))
                key.SetValue("installVersion", version);
        else
            Install(asm.Location, name, version, args.Where(a => a.StartsWith("/DIR=")).Select(a => a.Substring(5)).FirstOrDefault()
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalvoVia", name));
    }

    static void Install(string self, string name, string version, string dir)
    {
        Directory.CreateDirectory(dir);
        string exe = Path.Combine(dir, name + ".exe"), uninstall = Path.Combine(dir, "unins000.exe");
        string icon = Path.Combine(dir, "icon.png"), xml = Path.Combine(dir, name + ".xml");
        File.Copy(self, exe, true);
        File.Copy(self, uninstall, true);
        using (Bitmap bmp = new Bitmap(64, 64))
        using (Graphics g = Graphics.FromImage(bmp))
        using (Font font = new Font(FontFamily.GenericSansSerif, 28))
        {
            g.Clear(Color.FromArgb(255, Color.FromArgb(name.Sum(c => c * 7919) & 0xFFFFFF)));
            g.DrawString(name.Substring(0, 1), font, Brushes.White, 10, 8);
            bmp.Save(icon, ImageFormat.Png);
        }
        string about = string.Concat(new[] { "en-US", "zh-CHS", "zh-CHT" }.Select(l =>
            "<appAbout language=\"" + l + "\">" + name + " " + version + "</appAbout>"));
        File.WriteAllText(xml, "<app name=\"" + name + "\"><version val=\"" + version + "\">" + about + "</version></app>");
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Root + @"apps\" + name))
        {
            key.SetValue("installPath", exe);
            key.SetValue("uninstall", uninstall);
            key.SetValue("iconPath", icon);
            key.SetValue("xmlPath", xml);
            key.SetValue("installVersion", version);
            key.SetValue(name, name);
            key.SetValue("installDate", DateTime.Now.ToString("yyyyMMddHHmmss"));
        }
    }
}
