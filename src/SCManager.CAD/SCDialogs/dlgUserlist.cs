using System.IO;
using System.Windows.Forms;
using SCStandard;

namespace SCDialogs {
    // Lizenznutzer: per user the licence entries of SCUsers.db (LICENCE: the CAD/MANAGER timer ticks of a
    // running session, the module licences with their user bits).
    public class dlgUserlist : Form {
        private readonly DataGridView grdUsers = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };

        public dlgUserlist() {
            Text = "Lizenznutzer";
            Width = 480;
            Height = 360;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(grdUsers);
            Button btnClose = new Button { Text = "Schließen", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(btnClose);
            CancelButton = btnClose;
            grdUsers.DataSource = DBQuery.Table(Path.Combine(SCStd.GetDBKDir(), "SCUsers.db"),
                "select USERNAME as Benutzer, NAME as Lizenz, VALUE as Wert from SETTINGS where upper(CATEGORIE)=@p0 and USERNAME<>@p1 and VALUE<>'' order by USERNAME, NAME",
                "LICENCE", "ALLUSERS");
        }
    }
}
