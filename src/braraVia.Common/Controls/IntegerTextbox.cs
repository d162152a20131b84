/*
 * A text box that holds only a whole number. Key filtering blocks most non-digit keys, and every
 * text change or loss of focus parses the text and writes the number back, so Value and Text stay
 * in step. A minus sign gets through the key filter only when AllowNegative is set.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace braraVia.Controls
{
    /// <summary>
    /// IntegerTextbox
    /// </summary>
    public class IntegerTextbox : System.Windows.Forms.TextBox
    {
        private bool _AllowNegative = false;
        private int _Value = 0;

        /// <summary>
        /// IntegerTextbox
        /// </summary>
        public IntegerTextbox()
        {
            this.KeyDown += new KeyEventHandler(OnKeyDown);
            this.Leave += new System.EventHandler(OnKillFocus);
            this.TextChanged += new System.EventHandler(OnTextChanged);
        }

        [Category("Darstellung"), Description("Ruft den aktuellen Textwert ab")]
        public override string Text => base.Text;

        /// <summary>
        /// Text that Convert.ToInt32 rejects, e.g. "abc" or an overflowing "99999999999", becomes
        /// 0; "007" is written back as "7".
        /// </summary>
        private void AssignText(string strVal)
        {
            int nVal = 0;

            try
            {
                nVal = System.Convert.ToInt32(strVal);
            }
            catch
            {
                // nothing
            }

            base.Text = nVal.ToString();
            _Value = nVal;
        }

        [Category("Darstellung"), Description("Gibt an, dass auch negative Werte zulässig sind")]
        public bool AllowNegative
        {
            get => _AllowNegative;
            set
            {
                if (value != _AllowNegative)
                {
                    if (_AllowNegative)
                    {
                        this.KeyDown -= new System.Windows.Forms.KeyEventHandler(OnKeyDown);
                    }
                    else
                    {
                        this.KeyDown += new System.Windows.Forms.KeyEventHandler(OnKeyDown);
                    }

                    _AllowNegative = value;
                }
            }
        }

        [Category("Darstellung"), Description("Ruft den Ganzzahlenwert ab oder weist ihn zu")]
        public int Value
        {
            get => _Value;
            set
            {
                _Value = value;
                base.Text = value.ToString();
            }
        }

        private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // 189 is the key value of the main-keyboard minus key. Otherwise keys below Keys.Help,
            // such as Back, Tab, arrows and Delete, pass, as do digits from the top row or numpad;
            // anything else, including minus without AllowNegative, is suppressed.
            if (_AllowNegative && e.KeyValue == 189)
            {
                // 189 = VK_OEM_MINUS
                string strVal = base.Text;

                // Minus is blocked unless the caret is at the start, and even there if the text is
                // non-empty, nothing is selected and it already begins with a minus, so the text
                // holds at most one leading minus.
                if ((this.SelectionStart != 0) || ((strVal.Length != 0) && (this.SelectionLength <= 0) && (!(strVal.Substring(0, 1) != "-"))))
                    e.SuppressKeyPress = true;
            }
            else if (((e.KeyValue < 48) || (e.KeyValue > 57)) && ((e.KeyCode < Keys.NumPad0) || (e.KeyCode > Keys.NumPad9)) && (e.KeyCode >= Keys.Help))
            {
                // 48 = VK_?0, 57 = VK_?9
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Leaving normalizes whatever text remains, as TextChanged does.
        /// </summary>
        private void OnKillFocus(object sender, System.EventArgs e)
        {
            AssignText(base.Text);
        }

        private void OnTextChanged(object sender, System.EventArgs e)
        {
            AssignText(base.Text);
        }
    }
}
