/*
 * A control that paints a rectangle filled with a color at a chosen opacity over what lies behind
 * it, with an optional border and percentage label. Background erasing is suppressed and the
 * window uses the transparent extended style, so what shows through is refreshed by recreating the
 * window. Every appearance setter, each move and a one-shot timer after construction call
 * RecreateHandle for that. OnPaint turns Opacity into the fill's alpha and draws border and text
 * on top.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace braraVia.Controls
{
    /// <summary>. 
    /// Eine transparente UserControl
    /// </summary>
    public class TransparentRectangle : System.Windows.Forms.Control
    {
        /// <summary>
        /// Transparent means no fill at all, whatever Opacity is.
        /// </summary>
        private Color _Color = Color.Transparent;

        private Color _TextColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ControlText);
        /// <summary>
        /// Fires once, 50 ms after construction, to recreate the handle; OnTick then stops it.
        /// </summary>
        private System.Windows.Forms.Timer _Timer = new Timer();
        private int _Opacity = 100;

        private bool _ShowBorder = true;
        private bool _ShowText = true;
        private bool _TextAsTransparency = false;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// . TransparentRectangle
        /// </summary>
        public TransparentRectangle()
        {
            _Timer.Tick += OnTick;
            _Timer.Interval = 50;
            _Timer.Enabled = true;
        }

        [Category("Darstellung"), Description("Ruft die Hintergrundfarbe dieses Steuerelements ab oder weist eine zu")]
        public Color FillColor
        {
            get => _Color;
            set
            {
                _Color = value;
                // Each setter recreates the window handle so the control is composited again with
                // the new setting.
                this.RecreateHandle();
            }
        }

        [Category("Darstellung"), Description("Ruft die Vordergrundfarbe dieses Steuerelements ab oder weist eine zu")]
        public override Color ForeColor
        {
            get => base.ForeColor;
            set
            {
                base.ForeColor = value;
                RecreateHandle();
            }
        }

        [Category("Darstellung"), Description("Ruft die Randausprägung dieses Steuerelements ab oder weist eine zu")]
        public bool ShowBorder
        {
            get => _ShowBorder;
            set
            {
                _ShowBorder = value;
                RecreateHandle();
            }
        }

        [Category("Darstellung"), Description("Ruft die Textfarbe dieses Steuerelements ab oder weist eine zu")]
        public Color TextColor
        {
            get => _TextColor;
            set
            {
                _TextColor = value;
                RecreateHandle();
            }
        }

        [Category("Darstellung"), Description("Ruft die Sichtbarkeit des Text in diesem Steuerelement ab oder weist sie zu")]
        public bool ShowText
        {
            get => _ShowText;
            set
            {
                _ShowText = value;
                RecreateHandle();
            }
        }

        [Category("Darstellung"), Description("Ruft die Art des Texts in diesem Steuerelement ab oder weist sie zu")]
        public bool TextAsTransparency
        {
            get => _TextAsTransparency;
            set
            {
                _TextAsTransparency = value;
                RecreateHandle();
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // 0x20 is WS_EX_TRANSPARENT, which makes the window paint after its siblings so
                // they show through.
                cp.ExStyle = cp.ExStyle | 0x20;
                return cp;
            }
        }

        [Category("Darstellung"), Description("Ruft die Transparenz dieses Steuerelements ab oder weist sie zu")]
        public int Opacity
        {
            get => _Opacity;
            set
            {
                // Keeps the old value so the handle is recreated only on a real change; input is
                // clamped, e.g. 150 becomes 100 and -5 becomes 0.
                int nOpacity = _Opacity;

                if (value > 100)
                {
                    _Opacity = 100;
                }
                else
                    if (value < 0)
                {
                    _Opacity = 0;
                }
                else
                    _Opacity = value;

                if (nOpacity != _Opacity)
                    RecreateHandle();
            }
        }

        protected override void OnMove(EventArgs e)
        {
            // Moving recreates the handle so the newly covered background is picked up.
            RecreateHandle();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // One pixel smaller than the control so DrawRectangle's right and bottom edges fall
            // inside it.
            Rectangle rcImage = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
            Color oColor = _Color;

            // Integer math: Opacity 50 gives 50 * 255 / 100 = 127; Opacity 100 gives 255.
            int nAlpha = (oColor == Color.Transparent ? 0 : (_Opacity * 255 / 100));

            SolidBrush oBrush = new SolidBrush(Color.FromArgb(nAlpha, oColor));

            g.FillRectangle(oBrush, rcImage);
            oBrush.Dispose();

            if (_ShowBorder)
            {
                Pen oPen = new Pen(ForeColor);
                g.DrawRectangle(oPen, rcImage);
                oPen.Dispose();
            }

            if (_ShowText)
            {
                // TextAsTransparency shows the complement, e.g. Opacity 30 reads "70%".
                string strText = (_TextAsTransparency ? (100 - _Opacity).ToString() : _Opacity.ToString()) + "%";

                g.DrawString(strText, this.Font, new SolidBrush(_TextColor), new PointF(0, 0));
            }
        }

        /// <summary>
        /// Left empty so the area behind is not erased before OnPaint draws the translucent fill.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// One-shot: the timer is stopped after its first recreate.
        /// </summary>
        private void OnTick(System.Object source, System.EventArgs e)
        {
            RecreateHandle();
            _Timer.Stop();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
              
        }
    }
}
