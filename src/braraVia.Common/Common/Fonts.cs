using System;
using System.Drawing.Text;
using System.Linq;
using Microsoft.Win32;

namespace braraVia.Common
{
    /// <summary>
    /// Installed fonts.
    /// </summary>
    public static class Fonts
    {
        /// <summary>The system font folder.</summary>
        public static string Path => Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

        /// <summary>
        /// The file of the font as registered with the system (e.g. "Arial" gives "arial.ttf"),
        /// or null when it is not registered.
        /// </summary>
        public static string GetFontFileName(string fontName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts"))
            {
                // Value names are like "Arial (TrueType)" or "Arial Bold (TrueType)".
                string name = key?.GetValueNames().FirstOrDefault(n => n.Equals(fontName, StringComparison.OrdinalIgnoreCase) ||
                    n.StartsWith(fontName + " (", StringComparison.OrdinalIgnoreCase));
                return name == null ? null : key.GetValue(name)?.ToString();
            }
        }

        /// <summary>True when a font family of that name is installed.</summary>
        public static bool IsInstalled(string fontName)
        {
            using (InstalledFontCollection fonts = new InstalledFontCollection())
                return fonts.Families.Any(f => f.Name.Equals(fontName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
