using System.Drawing;
using System.Windows.Forms;

namespace braraVia.Forms
{
    /// <summary>
    /// Dialog asking for one line of text.
    /// </summary>
    public class TextInput : StdModal
    {
        private readonly Label txtPrompt = new Label { Location = new Point(12, 9), Size = new Size(434, 20), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
        private readonly TextBox edtText = new TextBox { Location = new Point(12, 32), Size = new Size(434, 20), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
        private bool _AllowEmpty;

        private TextInput()
        {
            ClientSize = new Size(458, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.AddRange(new Control[] { txtPrompt, edtText });
            edtText.TextChanged += (sender, e) => pbAccept.Enabled = _AllowEmpty || edtText.Text.Trim().Length > 0;
        }

        /// <summary>
        /// Asks for a text, starting with strDefault; null when cancelled. Without bAllowEmpty the
        /// dialog can only be accepted with a text.
        /// </summary>
        public static string GetText(string strTitle, string strPrompt, string strDefault = "", string strHelp = "", bool bAllowEmpty = true)
        {
            using (TextInput dlg = new TextInput { Text = strTitle, Help = strHelp, _AllowEmpty = bAllowEmpty })
            {
                dlg.txtPrompt.Text = strPrompt;
                dlg.edtText.Text = strDefault ?? "";
                dlg.pbHelp.Visible = !string.IsNullOrEmpty(strHelp);
                dlg.pbAccept.Enabled = bAllowEmpty || dlg.edtText.Text.Trim().Length > 0;
                return dlg.ShowDialog() == DialogResult.OK ? dlg.edtText.Text : null;
            }
        }
    }
}
