using System.Drawing;
using System.Windows.Forms;

namespace braraVia.Forms
{
    /// <summary>
    /// Base of the product's dialogs: OK, cancel and help buttons at the bottom right. The help
    /// button shows the topic named by Help.
    /// </summary>
    public class StdModal : Form
    {
        protected Button pbAccept;
        protected Button pbCancel;
        protected Button pbHelp;

        /// <summary>Help topic of the dialog.</summary>
        public string Help { get; set; } = "";

        /// <summary>
        /// True (the default): the dialog keeps its designed size instead of being scaled to the
        /// display's font; set it before InitializeComponent.
        /// </summary>
        public bool SuppressScaling { get; set; } = true;

        public StdModal()
        {
            SuspendLayout();
            ClientSize = new Size(458, 215);
            pbAccept = NewButton("pbAccept", "OK", 170, DialogResult.OK);
            pbCancel = NewButton("pbCancel", "Abbrechen", 264, DialogResult.Cancel);
            pbHelp = NewButton("pbHelp", "Hilfe", 358, DialogResult.None);
            pbHelp.Click += (sender, e) => ScHelp.Show(this, Help);
            AcceptButton = pbAccept;
            CancelButton = pbCancel;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }

        private Button NewButton(string name, string text, int x, DialogResult result)
        {
            Button pb = new Button
            {
                Name = name,
                Text = text,
                DialogResult = result,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Location = new Point(x, ClientSize.Height - 36),
                Size = new Size(88, 26),
                TabIndex = 100 + x,
                UseVisualStyleBackColor = true
            };
            Controls.Add(pb);
            return pb;
        }

        /// <summary>The designer's scaling mode; None while SuppressScaling is set.</summary>
        public new AutoScaleMode AutoScaleMode
        {
            get => base.AutoScaleMode;
            set => base.AutoScaleMode = SuppressScaling ? AutoScaleMode.None : value;
        }
    }
}
