using System;
using System.Linq;
using System.Windows.Forms;

namespace braraVia.SCManager.CAD {
    // The plug-in's own windows by caption and handle, as user32's FindWindow and SendMessage(WM_CLOSE) found
    // and closed them; those exist only on Windows.
    public partial class SCManager4CAD {
        public static int SendMessage(IntPtr hWnd, uint wMsg, IntPtr wParam, IntPtr lParam) {
            if (wMsg == WM_CLOSE && Control.FromHandle(hWnd) is Form form) {
                form.Close();
            }

            return 0;
        }

        public static IntPtr FindWindow(string lpClassName, string lpWindowName) {
            Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == lpWindowName);
            return form == null ? IntPtr.Zero : form.Handle;
        }
    }
}
