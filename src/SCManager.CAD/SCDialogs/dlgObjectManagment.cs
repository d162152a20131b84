/*
 * Reads the profiles into the combo box. On each profile change it stores that profile as the
 * user's current one and rebuilds the object tree from OBJEKTE. InitData fills the box with
 * m_Filling set, so clearing and adding items starts no rebuild. It then selects a profile, which
 * triggers the one rebuild. Tree nodes carry the code as Name and the symbol as Tag, and
 * SelectObjectinTree searches both.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SCStandard;

namespace SCDialogs {
    // Objektverwaltung: the object profiles of SCObjects.db and the objects of the chosen profile as a tree
    // (PARENT_ID to CODE_NR); choosing a profile makes it the current one, Export writes it as an .oedx file.
    public class dlgObjectManagment : Form {
        private readonly ComboBox cboProfile = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TreeView tvObjects = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly Button btnExport = new Button { Text = "Exportieren...", Dock = DockStyle.Bottom };
        /// <summary>
        /// True while InitData refills the combo box; during that time SelectedIndexChanged skips
        /// ProfileChanged.
        /// </summary>
        private bool m_Filling;

        public string CADBase { get; set; } = string.Empty;
        public bool RunsInCAD { get; set; }

        public dlgObjectManagment() {
            Text = "SelraTix-Objektverwaltung";
            Width = 420;
            Height = 560;
            // The Fill control is added first, so the top and bottom controls are docked before it
            // and keep their space, and the tree takes the rest.
            Controls.Add(tvObjects);
            Controls.Add(cboProfile);
            Controls.Add(btnExport);
            cboProfile.SelectedIndexChanged += (s, e) => { if (!m_Filling) ProfileChanged(); };
            btnExport.Click += (s, e) => ExportProfile();
            InitData();
        }

        private string DBFile => Path.Combine(SCStd.GetDBKDir(), "SCObjects.db");

        private string CurrentID => cboProfile.SelectedItem is ProfileItem p ? p.ID : string.Empty;

        // Profiles and objects read anew; the current profile (OBJEKTVERWALTUNG/AKTUELLESPROFIL) is selected.
        public void InitData() {
            m_Filling = true;
            cboProfile.Items.Clear();
            foreach (DataRow dr in DBQuery.Table(DBFile, "select UNIQUEID,PNAME from PROFILE order by PNAME").Rows) {
                cboProfile.Items.Add(new ProfileItem { ID = dr["UNIQUEID"].ToString(), Name = dr["PNAME"].ToString() });
            }

            m_Filling = false;
            // Selecting the stored profile fires SelectedIndexChanged and so runs ProfileChanged.
            // When the stored ID is not found, the first profile is taken instead and becomes the
            // stored one.
            SelectObjectProfile(SCStd.GetUserSettingAsString("OBJEKTVERWALTUNG", "AKTUELLESPROFIL"));
            if (cboProfile.SelectedIndex < 0 && cboProfile.Items.Count > 0) {
                cboProfile.SelectedIndex = 0;
            }
        }

        public void SelectObjectProfile(string ProfileID) {
            ProfileItem item = cboProfile.Items.OfType<ProfileItem>()
                .FirstOrDefault(p => string.Equals(p.ID, ProfileID, StringComparison.OrdinalIgnoreCase));
            if (item != null) {
                cboProfile.SelectedItem = item;
            }
        }

        // Selects the object whose code or symbol is given.
        public void SelectObjectinTree(string Symbol) {
            // The first match in depth-first order wins, and the comparison is case-sensitive.
            TreeNode node = Flatten(tvObjects.Nodes).FirstOrDefault(n => n.Name == Symbol || (string)n.Tag == Symbol);
            if (node != null) {
                tvObjects.SelectedNode = node;
                node.EnsureVisible();
            }
        }

        private void ProfileChanged() {
            // Runs on every profile change, including the one InitData makes, so the stored
            // setting names the profile that is shown.
            SCStd.SetUserSetting("OBJEKTVERWALTUNG", "AKTUELLESPROFIL", CurrentID);
            tvObjects.Nodes.Clear();
            DataTable dt = DBQuery.Table(DBFile, "select CODE_NR,PARENT_ID,TYPUS,SYMB from OBJEKTE where UNIQUEID=@p0 order by CODE_NR", CurrentID);
            foreach (DataRow dr in dt.Rows) {
                string code = dr["CODE_NR"].ToString();
                TreeNode node = new TreeNode(code + " " + dr["TYPUS"]) { Name = code, Tag = dr["SYMB"].ToString() };
                // A parent is found only among nodes already added, so the CODE_NR order must put
                // a parent before its children. A row whose parent is missing or comes later
                // becomes a root node. Example: 1100 with PARENT_ID 1000 goes below 1000 only if
                // 1000 came first.
                TreeNode parent = Flatten(tvObjects.Nodes).FirstOrDefault(n => n.Name == dr["PARENT_ID"].ToString());
                (parent == null ? tvObjects.Nodes : parent.Nodes).Add(node);
            }

            tvObjects.ExpandAll();
        }

        private void ExportProfile() {
            using (SaveFileDialog sfd = new SaveFileDialog { Filter = "Objektprofile (*.oedx)|*.oedx", FileName = cboProfile.Text + ".oedx" }) {
                // Without a chosen profile the save dialog is never shown and nothing is exported.
                if (CurrentID.Length > 0 && sfd.ShowDialog(this) == DialogResult.OK) {
                    SCStd.ExportProfile(CurrentID, sfd.FileName, false);
                }
            }
        }

        /// <summary>
        /// Yields each node before its children, depth first, over the whole tree.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes) {
            foreach (TreeNode n in nodes) {
                yield return n;
                foreach (TreeNode c in Flatten(n.Nodes)) {
                    yield return c;
                }
            }
        }

        private class ProfileItem {
            public string ID;
            public string Name;
            /// <summary>
            /// The combo box shows Name, while ID stays hidden and is read back through CurrentID.
            /// </summary>
            public override string ToString() => Name;
        }
    }
}
