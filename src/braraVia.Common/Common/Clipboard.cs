using System.Windows;

namespace braraVia.Common
{
    /// <summary>
    /// Summary description for Clipboard.
    /// </summary>
    public static class Clipboard
    {
        /// <summary>
        /// Leistet das gleiche wie System.Windows.Clipboard.GetText(), liefert aber "" wenn kein Text vorhanden ist
        /// </summary>
        /// <returns></returns>
        public static string GetText()
        {
            // Never returns null: with no text on the clipboard the result is "".
            string strValue = null;

            if (System.Windows.Clipboard.ContainsText())
                strValue = System.Windows.Clipboard.GetText();
            else
                strValue = "";

            return strValue;
        }

        public static void SetText(string strText)
        {
            try
            {
                // Any exception is swallowed, so the caller gets no sign when the copy fails.
                System.Windows.Clipboard.SetText(strText);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
