using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace braraVia.Common
{
    /// <summary>
    /// Window and shell helpers. Window handles are those of this program's windows (forms and
    /// controls); other programs' windows are found by their title.
    /// </summary>
    public static class Windows
    {
        private static Control Of(IntPtr hWnd) => hWnd == IntPtr.Zero ? null : Control.FromHandle(hWnd);

        /// <summary>The window with that title: an open form, else a running program's main window; IntPtr.Zero for none.</summary>
        public static IntPtr FindWindow(string title)
        {
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title);
            if (form != null) return form.Handle;
            Process process = Process.GetProcesses().FirstOrDefault(p => { try { return p.MainWindowTitle == title; } catch (Exception) { return false; } });
            return process?.MainWindowHandle ?? IntPtr.Zero;
        }

        /// <summary>The parent (or owner) window; IntPtr.Zero for none.</summary>
        public static IntPtr GetParentWindow(IntPtr hWnd)
        {
            Control c = Of(hWnd);
            Control parent = c?.Parent ?? (c as Form)?.Owner;
            return parent?.Handle ?? IntPtr.Zero;
        }

        /// <summary>The window's rectangle on the screen (empty for an unknown window).</summary>
        public static WindowRectangle GetWindowPosition(IntPtr hWnd)
        {
            Control c = Of(hWnd);
            Rectangle r = c == null ? Rectangle.Empty : c.Parent == null ? c.Bounds : c.Parent.RectangleToScreen(c.Bounds);
            return new WindowRectangle { Left = r.Left, Top = r.Top, Right = r.Right, Bottom = r.Bottom };
        }

        /// <summary>The display scaling, e.g. 1.5 at 144 dpi.</summary>
        public static double GetWindowScaling()
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) return g.DpiX / 96.0;
        }

        public static bool SetWindowEnabled(IntPtr hWnd, bool enabled)
        {
            Control c = Of(hWnd);
            if (c != null) c.Enabled = enabled;
            return c != null;
        }

        public static void SetFocusToPointer(IntPtr hWnd)
        {
            Of(hWnd)?.Focus();
        }

        /// <summary>Brings the form to the front and activates it.</summary>
        public static bool WindowToTop(IntPtr hWnd)
        {
            if (!(Of(hWnd)?.FindForm() is Form form)) return false;
            if (form.WindowState == FormWindowState.Minimized) form.WindowState = FormWindowState.Normal;
            form.BringToFront();
            form.Activate();
            return true;
        }

        /// <summary>Brings the window with that title (of this or another program) to the front.</summary>
        public static bool WindowToTop(string title)
        {
            if (WindowToTop(FindWindow(title))) return true;
            try
            {
                Microsoft.VisualBasic.Interaction.AppActivate(title);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Opens the file with its program.</summary>
        public static bool OpenFile(string file) => Start(new ProcessStartInfo(file) { UseShellExecute = true });

        /// <summary>Opens the address in the browser.</summary>
        public static bool OpenURL(string url) => Start(new ProcessStartInfo(url) { UseShellExecute = true });

        /// <summary>Opens the file in the Windows editor.</summary>
        public static bool OpenNotepad(string file) => Start(new ProcessStartInfo("notepad.exe", "\"" + file + "\""));

        private static bool Start(ProcessStartInfo info)
        {
            try
            {
                Process.Start(info);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
