using System.Drawing;
using System.Windows.Forms;

namespace braraVia.SCManager.CAD
{
    /// <summary>
    /// Window of the Topobase interface, shown modeless by SC_Topobase; it works in the Topobase
    /// application it is given.
    /// </summary>
    public class dlgSC_Topobase : Form
    {
        public Autodesk.Map.IM.Forms.Application Application { get; set; }

        public dlgSC_Topobase()
        {
            Button pbClose = new Button { Text = "Schließen", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(196, 74), Size = new Size(88, 26) };
            pbClose.Click += (sender, e) => Close();
            Controls.Add(pbClose);
            CancelButton = pbClose;
            ClientSize = new Size(296, 112);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "SelraTix - Topobase";
        }
    }
}
