using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using SCStandard;

namespace SCDialogs {
    // Flächenbilanz: the balance values (BILANZWERTE of SCProjekte.db) of a drawing of a project, summed by
    // kind, code and name. ForceIE chose the browser of the original HTML view; this view is a table.
    public class dlgBalance : Form {
        private readonly DataGridView grdBalance = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };

        public dlgBalance(string ProjectID, string DrawingID, bool ForceIE) {
            Text = "Flächenbilanz";
            Width = 640;
            Height = 420;
            Controls.Add(grdBalance);
            grdBalance.DataSource = DBQuery.Table(Path.Combine(SCStd.GetProjectDBDir(), "SCProjekte.db"),
                "select ART, CODE_NR, BEZEICHNUNG, PROFILENAME, sum(ANZAHL) as ANZAHL, sum(FLAECHE) as FLAECHE, sum(UMFANG) as UMFANG " +
                "from BILANZWERTE where PROJEKT_ID=@p0 and ZEICHNUNG_ID=@p1 group by ART, CODE_NR, BEZEICHNUNG, PROFILENAME order by ART, CODE_NR",
                ProjectID, DrawingID);
        }
    }
}
