/*
 * Holds one installed application's descriptive strings and derives the application's folder from
 * its executable path.
 */
using System.IO;

namespace AppLauncher2
{
    public class AppInfo
    {
        public string AppName { get; set; }
        public string LocalName { get; set; }
        public string IconPath { get; set; }
        public string ExePath { get; set; }
        public string UninstallPath { get; set; }
        public string Version { get; set; }
        public string XmlPath { get; set; }
        public string InstallDate { get; set; }

        public string AppPath
        {
            // The folder is the executable's directory: C:\Apps\Foo\foo.exe gives C:\Apps\Foo, and
            // a null ExePath gives null.
            get { return Path.GetDirectoryName(ExePath); }
        }
    }
}
