/*
 * TextBox that turns yellow while it has focus and filters typed and pasted characters against
 * optional lists of allowed and forbidden characters. OnKeyPress checks the allowed list first and
 * then the forbidden list, and either check can reject a key. On Leave it can also turn dots into
 * commas.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace HPControls
{

    public class HPTextbox : TextBox
    {
        private Color _BackColor;

        private Font _Font;
        private bool m_IsNumeric = false;
        private char[] m_InValidChars;
        private char[] m_ValidChars;
        private bool m_DecimalPointAsComma = false;

        public bool IsNumeric
        {
            get { return m_IsNumeric; }
            set { m_IsNumeric = value; }
        }

        public string InValidChars
        {
            get { return new string(m_InValidChars); }
            set { m_InValidChars = value.ToCharArray(); }
        }

        public string ValidChars
        {
            get { return new string(m_ValidChars); }
            set { m_ValidChars = value.ToCharArray(); }
        }

        public bool DecimalPointAsComma
        {
            get { return m_DecimalPointAsComma; }
            set { m_DecimalPointAsComma = value; }
        }

        public HPTextbox()
        {
            this.Enter += HPTextbox_Enter;
            this.Leave += HPTextbox_Leave;

            _Font = this.Font;
        }

        protected void HPTextbox_Enter(System.Object sender, System.EventArgs e)
        {
            // Remembers the current colour so Leave can restore it.
            _BackColor = this.BackColor;
            this.BackColor = Color.Yellow;
        }

        protected void HPTextbox_Leave(System.Object sender, System.EventArgs e)
        {
            this.BackColor = _BackColor;

            // Every dot becomes a comma when focus leaves, so "3.5" turns into "3,5".
            if (m_DecimalPointAsComma)
            {
                this.Text = this.Text.Replace('.', ',');
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);

            // In numeric mode with no allowed list, the digits are stored as the allowed list for
            // good, so ValidChars afterwards returns "0123456789".
            if (m_IsNumeric && (m_ValidChars == null || m_ValidChars.Length == 0))
            {
                m_ValidChars = "0123456789".ToCharArray();
            }

            if ((m_ValidChars != null) && m_ValidChars.Length > 0)
            {
                if (e.KeyChar == (char)22)
                {
                    //CTRL + V (Paste)
                    string s = Clipboard.GetText();
                    // A paste is blocked as a whole if any clipboard character is outside the
                    // allowed list; otherwise the key goes on to the text box.
                    if (s != null && m_ValidChars != null && m_ValidChars.Length != 0)
                    {
                        for (int i = 0; i <= s.Length - 1; i++)
                        {
                            if (Array.IndexOf(m_ValidChars, Convert.ToChar(s.Substring(i, 1))) == -1)
                            {
                                e.Handled = true;
                                break;
                            }
                        }
                    }
                }
                else if (e.KeyChar == (char)3 | e.KeyChar == (char)1)
                {
                    //CTRL+C (Copy) or CTTL+A (SelectAll)
                    return;
                }
                else if (e.KeyChar != (char)8 && Array.IndexOf(m_ValidChars, e.KeyChar) == -1)
                {
                    //return (not valid) if not BACKSPACE and char not in allowed List
                    e.Handled = true;
                }
            }

            // This runs even after the allowed-list check, so a character that is in both lists is
            // rejected; Backspace is let through here too. Copy and select-all return before this
            // check is reached.
            if ((m_InValidChars != null) && m_InValidChars.Length > 0)
            {
                if (e.KeyChar != (char)8 && Array.IndexOf(m_InValidChars, e.KeyChar) > -1)
                {
                    //return (not valid) char is not allowed to input
                    e.Handled = true;
                }
            }
        }
    }

}
