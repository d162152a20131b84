using System.Windows.Forms;

namespace braraVia.Common
{
    /// <summary>
    /// Message boxes of the product; an empty title gives the product name.
    /// </summary>
    public static class MsgBox
    {
        private static string Title(string title) => string.IsNullOrEmpty(title) ? Properties.Version.Name : title;

        public static void ShowError(string text, string title = "")
        {
            MessageBox.Show(text, Title(title), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowHint(string text, string title = "")
        {
            MessageBox.Show(text, Title(title), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowInfo(string text, string title = "")
        {
            MessageBox.Show(text, Title(title), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// A yes/no question; true for yes. A critical question (e.g. before deleting) shows a
        /// warning and has "No" as its default button.
        /// </summary>
        public static bool Ask(string text, string title = "", bool critical = false)
        {
            return MessageBox.Show(text, Title(title), MessageBoxButtons.YesNo, critical ? MessageBoxIcon.Warning : MessageBoxIcon.Question,
                critical ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }
    }
}
