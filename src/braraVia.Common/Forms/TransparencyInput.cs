using System.Drawing;
using System.Windows.Forms;

namespace braraVia.Forms
{
    /// <summary>
    /// Dialog for a transparency value in percent (0 to 90, as the host allows).
    /// </summary>
    public class TransparencyInput : StdModal
    {
        private readonly TrackBar trbValue = new TrackBar { Location = new Point(12, 12), Size = new Size(370, 45), Minimum = 0, Maximum = 90, TickFrequency = 10, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
        private readonly NumericUpDown edtValue = new NumericUpDown { Location = new Point(390, 14), Size = new Size(56, 20), Minimum = 0, Maximum = 90, Anchor = AnchorStyles.Top | AnchorStyles.Right };

        public TransparencyInput()
        {
            ClientSize = new Size(458, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            pbHelp.Visible = false;
            Controls.AddRange(new Control[] { trbValue, edtValue });
            // Each handler mirrors the other control. Assigning an equal value raises no
            // ValueChanged, so the pair stops after one round.
            trbValue.ValueChanged += (sender, e) => edtValue.Value = trbValue.Value;
            edtValue.ValueChanged += (sender, e) => trbValue.Value = (int)edtValue.Value;
        }

        /// <summary>Transparency in percent; values outside 0 to 90 are limited to it.</summary>
        public int Transparency
        {
            get => trbValue.Value;
            // TrackBar.Value throws outside Minimum..Maximum, so the value is limited first: 120
            // becomes 90 and -5 becomes 0.
            set => trbValue.Value = System.Math.Max(0, System.Math.Min(90, value));
        }
    }
}
