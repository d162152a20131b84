/*
 * A button with a right-hand strip that opens a context menu. A left click inside the strip shows
 * Menu under the button instead of passing the press to the base. Painting adds a small arrow and
 * a dotted divider when a menu is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace braraVia.Controls
{
    /// <summary>
    /// SplitButton
    /// </summary>
    public class SplitButton : System.Windows.Forms.Button
    {
        /// <summary>
        /// Ruft das verknüpfte Kontextmenü ab oder weist es zu
        /// </summary>
        [DefaultValue((string)null), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ContextMenuStrip Menu { get; set; } = null;

        /// <summary>
        /// Ruft die Breite des geteilten Bereich ab oder weist sie zu
        /// </summary>
        [DefaultValue(20), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int SplitWidth { get; set; } = 20;

        /// <summary>
        /// SplitButton
        /// </summary>
        public SplitButton()
            : base()
        {
            SplitWidth = 20;
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs mevent)
        {
            // The strip is the rightmost SplitWidth pixels at full height; with SplitWidth 0 it is
            // empty and every click goes to the base.
            Rectangle rc = new Rectangle(this.Width - SplitWidth, 0, SplitWidth, this.Height);

            // im Splitbereich geklickt?
            if (Menu != null && mevent.Button == MouseButtons.Left && rc.Contains(mevent.Location))
            {
                // Shows the menu at the button's bottom-left corner; the base handler is not
                // called for this click.
                Menu.Show(this, 0, this.Height);
            }
            else
            {
                base.OnMouseDown(mevent);
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pevent)
        {
            base.OnPaint(pevent);

            if (Menu != null && SplitWidth > 0)
            {
                // The arrow sits 14 pixels from the right edge whatever SplitWidth is; for a 100
                // by 30 button it spans x 86 to 93 with its tip at (89, 18).
                int nSplitX = this.ClientRectangle.Width - 14;
                int nSplitY = this.ClientRectangle.Height / 2 - 1;

                Brush oPaint = (this.Enabled ? System.Drawing.SystemBrushes.ControlText : System.Drawing.SystemBrushes.ButtonShadow);

                Point[] p = { new Point(nSplitX, nSplitY), new Point(nSplitX + 7, nSplitY), new Point(nSplitX + 3, nSplitY + 4) };
                pevent.Graphics.FillPolygon(oPaint, p);

                // aus reinen Designgründen zeichnen wir eine senkrechte Linie zum optischen Trennen des Splitbuttons
                int nLineX = this.ClientRectangle.Width - SplitWidth;

                // The divider runs from 4 above to 8 below the arrow's top edge, e.g. y 10 to 22
                // for a 30-pixel-high button.
                int nLineB = nSplitY - 4;
                int nLineH = nSplitY + 8;
                using (Pen p1 = new Pen(System.Drawing.Brushes.DarkGray))
                {
                    p1.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    pevent.Graphics.DrawLine(p1, nLineX, nLineB, nLineX, nLineH);
                }
            }
        }
    }
}
