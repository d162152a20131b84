/*
 * Lists the conversion cases of the database chosen by Version and hands one ID back through
 * XPlanID. The list is filled once in the constructor with SelectedID preselected. The choice is
 * read only when the form closes with OK.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SCStandard;

namespace SCDialogs {
    // Choice of an XPlanung object (a conversion case of XPlanGML.v<version>.db: CONV_CASES with its object
    // class); XPlanID is the chosen case's ID, or the given one when the dialog is left without a choice.
    public class dlgObjectManagement_XPlanung : Form {
        private readonly ListView lvCases = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly Button btnOK = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };

        public long XPlanID { get; private set; }

        public dlgObjectManagement_XPlanung(string Version, long SelectedID) {
            XPlanID = SelectedID;
            Text = "XPlanung-Objekt wählen (XPlanGML " + Version + ")";
            Width = 480;
            Height = 420;
            StartPosition = FormStartPosition.CenterScreen;
            lvCases.Columns.Add("ID", 50);
            lvCases.Columns.Add("Objektart", 200);
            lvCases.Columns.Add("Beschreibung", 200);
            Controls.Add(lvCases);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            // Setting DialogResult on a modal form closes it, so a double click acts like OK, and
            // the FormClosing handler then reads the selection.
            lvCases.DoubleClick += (s, e) => { DialogResult = DialogResult.OK; };
            FormClosing += (s, e) => {
                if (DialogResult == DialogResult.OK && lvCases.SelectedItems.Count > 0) {
                    // The ID is the item's text, which comes from the first column of the query.
                    XPlanID = Convert.ToInt64(lvCases.SelectedItems[0].Text);
                }
            };
            string dbFile = Path.Combine(SCStd.GetDBKDir(), "XPlanGML.v" + Version + ".db");
            if (!File.Exists(dbFile)) {
                // In place of the cases, one row shows the path of the missing file; the
                // constructor stops here and XPlanID stays SelectedID.
                lvCases.Items.Add(new ListViewItem(new[] { "", "XPlan-Datenbank nicht gefunden", dbFile }));
                return;
            }

            DataTable dt = DBQuery.Table(dbFile,
                "select c.ID, o.OBJ_NAME, c.OBJ_DESC from CONV_CASES c left join DEF_OBJNAME o on o.ID = c.OBJ_ID order by o.OBJ_NAME, c.ID");
            foreach (DataRow dr in dt.Rows) {
                // ItemArray yields ID, OBJ_NAME and OBJ_DESC in the list's column order. A case
                // without an object name from the left join shows an empty cell, because DBNull
                // converts to an empty string.
                ListViewItem item = lvCases.Items.Add(new ListViewItem(dr.ItemArray.Select(v => v.ToString()).ToArray()));
                // The IDs are compared as text, so SelectedID 17 preselects the row whose ID shows
                // '17'.
                if (item.Text == SelectedID.ToString()) {
                    item.Selected = true;
                    item.EnsureVisible();
                }
            }
        }
    }
}
