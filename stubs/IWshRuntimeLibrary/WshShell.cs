// Stand-in for the Windows Script Host COM objects (WScript.Shell, IWshShortcut) of wshom.ocx:
// only the shortcut members the callers use. A shortcut is saved as a text file of its properties.
using System.IO;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ProgId("WScript.Shell")]
    public class WshShell
    {
        public object CreateShortcut(string PathLink) => new IWshShortcut { FullName = PathLink };
    }

    public class IWshShortcut
    {
        public string FullName { get; internal set; }
        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string WorkingDirectory { get; set; }
        public string IconLocation { get; set; }

        public void Save() => File.WriteAllLines(FullName, new[] { "[Shortcut]",
            "TargetPath=" + TargetPath, "Arguments=" + Arguments, "Description=" + Description,
            "WorkingDirectory=" + WorkingDirectory, "IconLocation=" + IconLocation });
    }
}
