/*
 * The caller builds the tree by calling AddRootNode first, then AddTabNode and AddFileNode, and
 * fills the support paths, hatch and linetype files and used profiles; the Archivieren button then
 * runs CreateArchive. Node tags tell the kinds apart: a folder carries three strings, a file
 * carries two (path and folder name), and a profile or the root carries none. A profile node is
 * found by its key 'profile:<name>'. The zip is flat and keyed by file name without case, so of
 * two files with the same name only the first one added is packed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using SCStandard;

namespace SCDialogs {
    // Projektarchivierung: the project's folders, their files, the files and object profiles each drawing
    // uses, as a tree with check boxes; Archivieren packs the checked files, with the hatch, linetype, block
    // and preview files of the used profiles, into a zip with ArchivInfo.xml, the archive SC_ProjectRestore reads.
    public class dlgProjektarchivierung : Form {
        private readonly TreeView tvArchive = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true };
        private readonly Button btnArchive = new Button { Text = "Archivieren...", Dock = DockStyle.Bottom };
        private TreeNode m_Root;

        public List<string> SupportPath { get; set; } = new List<string>();
        public List<string[]> Hatches { get; set; } = new List<string[]>();
        public List<string[]> Linetypes { get; set; } = new List<string[]>();
        public List<string> UsedProfiles { get; set; } = new List<string>();

        public dlgProjektarchivierung() {
            Text = "Projektarchivierung";
            Width = 560;
            Height = 520;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(tvArchive);
            Controls.Add(btnArchive);
            btnArchive.Click += (s, e) => {
                // The proposed file name is the project name plus .zip.
                using (SaveFileDialog sfd = new SaveFileDialog { Filter = "Archiv-Dateien (*.zip)|*.zip", FileName = m_Root?.Text + ".zip" }) {
                    if (sfd.ShowDialog(this) == DialogResult.OK) {
                        int n = CreateArchive(sfd.FileName);
                        MessageBox.Show("Ich habe " + n + " Dateien in " + sfd.FileName + " archiviert.", "Projektarchivierung",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // The form closes with OK only after an archive is written; cancelling the
                        // save dialog leaves the form open.
                        DialogResult = DialogResult.OK;
                    }
                }
            };
        }

        public void AddRootNode(string ProjectName) {
            m_Root = tvArchive.Nodes.Add(ProjectName, ProjectName);
            m_Root.Checked = true;
        }

        // A project folder: its tab name, its directory and the PROJEKTE field that holds it.
        public void AddTabNode(string TabName, string Directory, string FieldName) {
            TreeNode node = m_Root.Nodes.Add(TabName, TabName + " (" + Directory + ")");
            node.Tag = new[] { TabName, Directory ?? "", FieldName };
            node.Checked = true;
        }

        // A file below a folder or a drawing; "file#FIELD" names the PROJEKTE field of its folder.
        public void AddFileNode(string Parent, string File) {
            AddFileNode(Parent, File, false, "");
        }

        public void AddFileNode(string Parent, string File, bool IsProfile, string ProfileName) {
            // Parent is a node key searched through the whole tree. The first match is used, and
            // an unknown key puts the file under the root.
            TreeNode parent = tvArchive.Nodes.Find(Parent, true).FirstOrDefault() ?? m_Root;
            string[] parts = File.Split('#');
            // Example: 'C:\P\a.dwg#PFAD_PLAN' gets the key 'C:\P\a.dwg', the text 'a.dwg' and the
            // tag {'C:\P\a.dwg', 'PFAD_PLAN'}. Without '#' the second tag entry is the directory
            // 'C:\P'.
            string key = IsProfile ? "profile:" + ProfileName : parts[0];
            // A key that already exists under the same parent is not added again.
            if (parent.Nodes.ContainsKey(key)) {
                return;
            }

            TreeNode node = parent.Nodes.Add(key, IsProfile ? "Objektprofil " + ProfileName : Path.GetFileName(parts[0]));
            node.Tag = IsProfile ? null : new[] { parts[0], parts.Length > 1 ? parts[1] : Path.GetDirectoryName(parts[0]) };
            node.Checked = true;
        }

        public void ExpandAllNodes() {
            tvArchive.ExpandAll();
        }

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes) {
            foreach (TreeNode n in nodes) {
                yield return n;
                foreach (TreeNode c in All(n.Nodes)) {
                    yield return c;
                }
            }
        }

        private int CreateArchive(string ZipFileName) {
            // Every folder node goes into ProjectInfo, whether checked or not; only files and
            // profiles depend on the check boxes.
            XElement dirs = new XElement("ProjectInfo", new XElement("Name", m_Root.Text));
            XElement files = new XElement("Files");
            XElement profiles = new XElement("ObjectProfiles");
            // Maps each entry name in the zip to the file's full path. The case-insensitive keys
            // stop two names that differ only in case from both being packed.
            Dictionary<string, string> content = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (TreeNode tab in m_Root.Nodes.Cast<TreeNode>().Where(n => n.Tag is string[] t && t.Length == 3)) {
                string[] t = (string[])tab.Tag;
                dirs.Add(new XElement("ProjectDirectories", new XElement("TabName", t[0]), new XElement("TabDirectory", t[1]), new XElement("DBFieldName", t[2])));
            }

            // Only the node's own check box counts, not its parents'. Ordering by Level lets files
            // nearer the root claim a name before files under drawings. OrderBy is stable, so
            // nodes on the same level keep their tree order. A missing file is left out of both
            // the zip and the XML.
            foreach (TreeNode node in All(m_Root.Nodes).Where(n => n.Checked && n.Tag is string[] f && f.Length == 2).OrderBy(n => n.Level)) {
                string[] f = (string[])node.Tag;
                if (File.Exists(f[0]) && !content.ContainsKey(Path.GetFileName(f[0]))) {
                    content[Path.GetFileName(f[0])] = f[0];
                    files.Add(new XElement("File", new XElement("FileName", Path.GetFileName(f[0])), new XElement("PathName", f[1]), new XElement("FullFileName", f[0])));
                }
            }

            string objDB = Path.Combine(SCStd.GetDBKDir(), "SCObjects.db");
            // A used profile is packed only when its profile node is checked somewhere in the
            // tree.
            foreach (string name in UsedProfiles.Where(p => All(m_Root.Nodes).Any(n => n.Checked && n.Name == "profile:" + p))) {
                // The profile is looked up by name; one not found in SCObjects.db is skipped and
                // gets no XML entry.
                DataTable dt = DBQuery.Table(objDB, "select UNIQUEID, INFO from PROFILE where PNAME=@p0", name);
                if (dt.Rows.Count == 0) {
                    continue;
                }

                string id = dt.Rows[0]["UNIQUEID"].ToString();
                XElement previews = new XElement("PreviewFiles"), blocks = new XElement("Blocks"), hatches = new XElement("Hatches"), linetypes = new XElement("Linetypes");
                string previewDir = Path.Combine(SCStd.GetDataDir(), "GFK", "PREVIEWS", id);
                // All files of the profile's preview folder under the data directory are taken, if
                // that folder exists.
                foreach (string pf in Directory.Exists(previewDir) ? Directory.GetFiles(previewDir) : new string[0]) {
                    if (Add(content, pf)) previews.Add(new XElement("PreviewFile", new XElement("PreviewFileName", Path.GetFileName(pf))));
                }

                foreach (string v in ProfileValues(objDB, id, "SCHRAFFURMUSTER")) {
                    // Hatches holds pairs of name and file; the first pair whose name matches the
                    // value, ignoring case, supplies the file.
                    string hf = Hatches.Where(h => string.Equals(h[0], v, StringComparison.OrdinalIgnoreCase)).Select(h => h[1]).FirstOrDefault();
                    if (hf != null && Add(content, hf)) hatches.Add(new XElement("Hatch", new XElement("HatchFileName", Path.GetFileName(hf))));
                }

                foreach (string v in ProfileValues(objDB, id, "LINIENTYPEN")) {
                    string lf = Linetypes.Where(l => string.Equals(l[0], v, StringComparison.OrdinalIgnoreCase)).Select(l => l[1]).FirstOrDefault();
                    if (lf != null && Add(content, lf)) linetypes.Add(new XElement("Linetype", new XElement("LinetypeFileName", Path.GetFileName(lf))));
                }

                foreach (string v in ProfileValues(objDB, id, "BLOECKE")) {
                    // A block value gets .dwg appended unless it already ends with it. The first
                    // support path that holds the file wins, and a block found in none of them is
                    // left out.
                    string bf = SupportPath.Select(p => Path.Combine(p, v.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase) ? v : v + ".dwg")).FirstOrDefault(File.Exists);
                    if (bf != null && Add(content, bf)) blocks.Add(new XElement("Block", new XElement("BlockFileName", Path.GetFileName(bf)), new XElement("BlockSubPath", "")));
                }

                profiles.Add(new XElement("Profile", new XElement("Name", name), new XElement("ID", id), new XElement("Table", "OBJEKTE"),
                    new XElement("Description", dt.Rows[0]["INFO"].ToString()), previews, blocks, hatches, linetypes));
            }

            // ZipFile.Open in Create mode throws when the file already exists, so an old archive
            // is deleted first.
            if (File.Exists(ZipFileName)) {
                File.Delete(ZipFileName);
            }

            using (ZipArchive zip = ZipFile.Open(ZipFileName, ZipArchiveMode.Create)) {
                foreach (KeyValuePair<string, string> kv in content) {
                    // The entry name is the bare file name, so the zip contains no folders.
                    zip.CreateEntryFromFile(kv.Value, kv.Key);
                }

                using (Stream s = zip.CreateEntry("ArchivInfo.xml").Open()) {
                    new XDocument(new XElement("ProjectArchive", dirs, files, profiles)).Save(s);
                }
            }

            // The count covers the packed files only, not ArchivInfo.xml.
            return content.Count;
        }

        /// <summary>
        /// Adds a file under its name when the file exists and the name is still free. The result
        /// tells the caller whether to list the file in the XML.
        /// </summary>
        private static bool Add(Dictionary<string, string> Content, string FileName) {
            if (!File.Exists(FileName) || Content.ContainsKey(Path.GetFileName(FileName))) {
                return false;
            }

            Content[Path.GetFileName(FileName)] = FileName;
            return true;
        }

        // The values of a profile's objects in the columns that the setting FELDER/<Key> names.
        private static IEnumerable<string> ProfileValues(string DBFile, string ProfileID, string Key) {
            // Example: the setting 'SCHRAFF1,SCHRAFF2' selects both columns, and every non-empty
            // value of every row is returned once, trimmed. An empty setting returns nothing and
            // runs no query.
            string[] fields = SCStd.GetUserSettingAsString("FELDER", Key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length == 0) {
                return new string[0];
            }

            DataTable dt = DBQuery.Table(DBFile, "select " + string.Join(",", fields) + " from OBJEKTE where UNIQUEID=@p0", ProfileID);
            return dt.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray).Select(v => v.ToString().Trim()).Where(v => v.Length > 0).Distinct();
        }
    }
}
