using System.Drawing;
using System.Windows.Forms;

namespace braraVia.Forms
{
    /// <summary>
    /// A message shown in a small window while a longer action starts; close it when done.
    /// </summary>
    public class ScWaitScreen : Form
    {
        private ScWaitScreen(string message)
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 80);
            Text = Properties.Version.Name;
            Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, UseWaitCursor = true });
        }

        /// <summary>Shows the message at once and returns its window.</summary>
        public static ScWaitScreen Display(string message)
        {
            ScWaitScreen ws = new ScWaitScreen(message);
            ws.Show();
            ws.Refresh();
            return ws;
        }
    }
}
