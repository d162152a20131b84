/*
 * Provides an owner-drawn combo box whose entries can show an image from an ImageList, an indent,
 * and their own font and text color. Entries are ImageComboBoxItem objects, added through the Add
 * overloads or directly to Items. OnDrawItem draws each one, shifting image and text right by the
 * indent times the image width. Entries of other types, or any entry while the image list is
 * empty, are drawn as plain text from ToString.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace braraVia.Controls
{
    public class ImageComboBox : System.Windows.Forms.ComboBox
    {
        /// <summary>
        /// Shared by all instances: the brush for text of a disabled control, and the color passed
        /// to DrawImageDisabled.
        /// </summary>
        private static System.Drawing.SolidBrush _GrayedText = new System.Drawing.SolidBrush(System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.GrayText));
        private static System.Drawing.Color _ControlColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ControlText);
        /// <summary>
        /// Source of entry images; a ComboBox without images here draws every entry as plain text.
        /// </summary>
        private System.Windows.Forms.ImageList _ImageList;

        /// <summary>
        /// Benutzerdefinierter Eintrag für die ImageCombobox
        /// </summary>
        public class ImageComboBoxItem
        {
            [Category("Darstellung"), Description("Ruft die Vordergrundfarbe ab oder weist sie zu")]
            public Color ForeColor { get => _ForeColor; set => _ForeColor = value; }

            [Category("Darstellung"), Description("Ruft die Schriftart ab oder weist sie zu")]
            public Font Font { get => _Font; set => _Font = value; }

            [Category("Darstellung"), Description("Ruft den Bild-Index ab oder weist ihn zu")]
            public int ImageIndex
            {
                get => _ImageIndex;
                set => _ImageIndex = value;
            }

            [Category("Darstellung"), Description("Ruft den Einzug ab oder weist ihn zu")]
            public int Indent
            {
                get => _Indent;
                set => _Indent = value;
            }

            [Category("Darstellung"), Description("Ruft die zusätzlichen Daten ab oder weist sie zu")]
            public object Tag
            {
                get => _Tag;
                set => _Tag = value;
            }

            [Category("Darstellung"), Description("Ruft den Text ab oder weist ihn zu")]
            public string Text
            {
                get => _Text;
                set => _Text = value;
            }

            /// <summary>
            /// A default-constructed Color equals Color.Empty, which OnDrawItem reads as "use the
            /// state-dependent e.ForeColor".
            /// </summary>
            private System.Drawing.Color _ForeColor = new Color();
            /// <summary>
            /// Null falls back to the combo box's own font when drawn.
            /// </summary>
            private System.Drawing.Font _Font = null;
            /// <summary>
            /// -1 means no image; any index outside the image list is drawn as text only.
            /// </summary>
            private int _ImageIndex = -1;
            /// <summary>
            /// Counted in image widths, not pixels.
            /// </summary>
            private int _Indent = 0;
            private object _Tag = null;
            private string _Text = "";

            public ImageComboBoxItem()
            {
            }

            public ImageComboBoxItem(string strText, object oTag, int nImageIndex, int nIndent, System.Drawing.Font oFont, Color oForeColor)
            {
                _Text = strText;
                _ImageIndex = nImageIndex;
                _Indent = nIndent;
                _Tag = oTag;
                _Font = oFont;
                _ForeColor = oForeColor;
            }

            /// <summary>
            /// Without a DisplayMember the combo box shows ToString, so the entry's Text is what it
            /// lists.
            /// </summary>
            public override string ToString()
            {
                return _Text;
            }
        }

        [Category("Darstellung"), Description("Ruft die Bildliste dieses Steuerelements ab, der Bilder für die Einträge entnommen werden können, oder weist eine zu")]
        public ImageList ImageList { get => _ImageList; set => _ImageList = value; }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public ImageComboBox()
        {
            // Starts empty, so until images are added every entry takes the plain-text branch of
            // OnDrawItem.
            _ImageList = new ImageList();
            // dieser Style ist zwingend erforderlich
            this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;

            // landläufig verwendet man keine Eingabemöglichkeit sondern nur Auswahl
            this.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
        {
            // Hintergrund und Fokus nur im aktivierten Zustand zeichnen
            if (this.Enabled)
            {
                base.OnDrawItem(e);
                e.DrawBackground();
                e.DrawFocusRectangle();
            }

            // Negative when there is no item to draw, such as an empty selection; then only
            // background and focus are drawn.
            int nIndex = e.Index;
            if (!(nIndex < 0))
            {
                object o = Items[nIndex];

                if ((o is ImageComboBoxItem) && _ImageList.Images.Count > 0)
                {
                    // Eintrag mit Bildliste: eingerückt mit Bild und Text zeichnen
                    ImageComboBoxItem oICBI = (ImageComboBoxItem)o;
                    // Example: 16-pixel images, Indent 2 and bounds starting at 0 put the image at
                    // x 32 and the text at x 48.
                    int nStartX = _ImageList.ImageSize.Width * oICBI.Indent + e.Bounds.Left;

                    // Both ends are checked so Images[] is only indexed with a valid position.
                    if ((oICBI.ImageIndex >= 0) && (oICBI.ImageIndex < _ImageList.Images.Count))
                    {
                        // Bild zeichnen
                        if (this.Enabled)
                            e.Graphics.DrawImage(_ImageList.Images[oICBI.ImageIndex], nStartX, e.Bounds.Top - 2);
                        else
                            System.Windows.Forms.ControlPaint.DrawImageDisabled(e.Graphics, _ImageList.Images[oICBI.ImageIndex], nStartX, e.Bounds.Top - 2, _ControlColor);

                        // Text neben dem Bild zeichnen
                        e.Graphics.DrawString(oICBI.Text, (oICBI.Font == null ? this.Font : oICBI.Font), (this.Enabled ? new System.Drawing.SolidBrush((oICBI.ForeColor == Color.Empty ? e.ForeColor : oICBI.ForeColor)) : _GrayedText), nStartX + _ImageList.ImageSize.Width, e.Bounds.Top);
                    }
                    else
                    {
                        // kein gültiger Bild-Index: nur den Text an der Bildposition vorbei zeichnen
                        e.Graphics.DrawString(oICBI.Text, (oICBI.Font == null ? this.Font : oICBI.Font), (this.Enabled ? new System.Drawing.SolidBrush((oICBI.ForeColor == Color.Empty ? e.ForeColor : oICBI.ForeColor)) : _GrayedText), nStartX + _ImageList.ImageSize.Width, e.Bounds.Top);
                    }
                }
                else
                {
                    // anderer Eintrag oder leere Bildliste: nur den Text zeichnen
                    e.Graphics.DrawString(o.ToString(), this.Font, (this.Enabled ? new System.Drawing.SolidBrush(e.ForeColor) : _GrayedText), e.Bounds.Left, e.Bounds.Top);
                }
            }
        }

        /// <summary>
        /// Adds an entry whose tag is its own text. Every overload copies the control's current
        /// Font and ForeColor into the item, so later changes to the control do not reach entries
        /// already added, and such entries use that copied color instead of e.ForeColor unless it
        /// is Color.Empty.
        /// </summary>
        public new int Add(string strItemText)
        {
            return this.Items.Add(new ImageComboBoxItem(strItemText, strItemText, -1, 0, this.Font, this.ForeColor));
        }

        /// <summary>
        /// Image index -1 gives text only, yet while the list holds images the text still starts
        /// one image width to the right.
        /// </summary>
        public int Add(string strItemText, object oTag)
        {
            return this.Items.Add(new ImageComboBoxItem(strItemText, oTag, -1, 0, this.Font, this.ForeColor));
        }

        public int Add(string strItemText, object oTag, int nImageIndex)
        {
            return this.Items.Add(new ImageComboBoxItem(strItemText, oTag, nImageIndex, 0, this.Font, this.ForeColor));
        }

        /// <summary>
        /// nIndent shifts image and text right by that many image widths.
        /// </summary>
        public int Add(string strItemText, object oTag, int nImageIndex, int nIndent)
        {
            return this.Items.Add(new ImageComboBoxItem(strItemText, oTag, nImageIndex, nIndent, this.Font, this.ForeColor));
        }
    }
}
