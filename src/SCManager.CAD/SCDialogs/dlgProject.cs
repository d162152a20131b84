/*
 * Fills both tabs in the constructor from one project database: the first matching project row
 * becomes field/value pairs, and its ID selects the drawings. When no project has the name, both
 * tabs stay empty. The migration button reads the version number from the spin box and the folder
 * from a chosen file, and passes both to SCStd.
 */
using System.Data;
using System.IO;
using System.Windows.Forms;
using SCStandard;

namespace SCDialogs {
    // Projektinformation: the project's row of SCProjekte.db (name, folders, people) and its drawings;
    // Übernehmen... takes over the projects of an older version's SCProjekte.db (SCStd.MigrateProjects).
    public class dlgProject : Form {
        private readonly TabControl tabProject = new TabControl { Dock = DockStyle.Fill };
        private readonly ListView lvInfo = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        /// <summary>
        /// The version spin box allows 10 to 99 and starts at 23.
        /// </summary>
        private readonly NumericUpDown nudVersion = new NumericUpDown { Minimum = 10, Maximum = 99, Value = 23, Dock = DockStyle.Right };
        private readonly Button btnMigrate = new Button { Text = "Übernehmen...", Dock = DockStyle.Right, AutoSize = true };
        private readonly DataGridView grdDrawings = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };

        // StartPage: index of the page shown first (0 project, 1 drawings).
        public dlgProject(string ProjectName, string StartPage) {
            Text = "Projekt " + ProjectName;
            Width = 560;
            Height = 420;
            lvInfo.Columns.Add("Feld", 140);
            lvInfo.Columns.Add("Wert", 380);
            tabProject.TabPages.Add("Projekt");
            tabProject.TabPages.Add("Zeichnungen");
            tabProject.TabPages[0].Controls.Add(lvInfo);
            tabProject.TabPages[1].Controls.Add(grdDrawings);
            Controls.Add(tabProject);
            // The panel is added after the tab control, so it is docked first and the tabs fill
            // the space above it.
            Panel pnlMigrate = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            pnlMigrate.Controls.Add(new Label { Text = "Projekte einer älteren Version (Versionsnummer):", Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleRight });
            pnlMigrate.Controls.Add(nudVersion);
            // Added last, the button is docked first at the right edge; the spin box sits to its
            // left and the label fills the rest.
            pnlMigrate.Controls.Add(btnMigrate);
            Controls.Add(pnlMigrate);
            btnMigrate.Click += (s, e) => MigrateProjects();
            string db = Path.Combine(SCStd.GetProjectDBDir(), "SCProjekte.db");
            // upper() on both sides makes the match ignore the case of ASCII letters; only the
            // first matching row is used.
            DataTable dt = DBQuery.Table(db, "select * from PROJEKTE where upper(NAME)=upper(@p0)", ProjectName);
            if (dt.Rows.Count > 0) {
                foreach (DataColumn dc in dt.Columns) {
                    // Each column of PROJEKTE becomes one list row, with the value as text.
                    lvInfo.Items.Add(new ListViewItem(new[] { dc.ColumnName, dt.Rows[0][dc].ToString() }));
                }

                grdDrawings.DataSource = DBQuery.Table(db,
                    "select Z_NAME, INFO, DATUM_BEARBEITET, UHRZEIT_BEARBEITET from ZEICHNUNGEN where PROJEKT_ID=@p0 order by Z_NAME", dt.Rows[0]["ID"]);
            }

            // A StartPage that is not a number, or lies outside 0 to 1, leaves the first tab
            // shown.
            if (int.TryParse(StartPage, out int page) && page >= 0 && page < tabProject.TabCount) {
                tabProject.SelectedIndex = page;
            }
        }

        private void MigrateProjects() {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Projektdatenbank (SCProjekte.db)|SCProjekte.db|Alle Dateien|*.*", Title = "Projektdatenbank der älteren Version" }) {
                if (ofd.ShowDialog(this) == DialogResult.OK) {
                    // Only the folder of the chosen file is passed. The message appears whenever
                    // MigrateProjects returns without an exception.
                    SCStd.MigrateProjects((int)nudVersion.Value, Path.GetDirectoryName(ofd.FileName));
                    MessageBox.Show("Ich habe die Projekte aus " + ofd.FileName + " übernommen.", "Projekte übernehmen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
    }
}
