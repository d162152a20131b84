using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using braraVia.Controls;
using braraVia.SelraTix;

namespace braraVia.Forms
{
    /// <summary>
    /// Compares the object definitions of two object profiles: lists each code that only one
    /// of them holds, or that has another name or geometry type in the other.
    /// </summary>
    public class ScObjCompare : Form
    {
        private readonly ObjectProfilesCombobox cbbLeft = new ObjectProfilesCombobox { Location = new Point(12, 12), Size = new Size(300, 24) };
        private readonly ObjectProfilesCombobox cbbRight = new ObjectProfilesCombobox { Location = new Point(324, 12), Size = new Size(300, 24) };
        private readonly ListView lstDiff = new ListView
        {
            Location = new Point(12, 44), Size = new Size(612, 380), View = View.Details, FullRowSelect = true,
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
        };

        public ScObjCompare(ScWaitScreen waitScreen = null)
        {
            Text = Properties.Version.Name + "-Objektvergleich";
            ClientSize = new Size(636, 436);
            StartPosition = FormStartPosition.CenterScreen;
            lstDiff.Columns.Add("Code", 100);
            lstDiff.Columns.Add("Objekt links", 200);
            lstDiff.Columns.Add("Objekt rechts", 200);
            lstDiff.Columns.Add("Unterschied", 100);
            Controls.AddRange(new Control[] { cbbLeft, cbbRight, lstDiff });
            cbbLeft.FillList();
            cbbRight.FillList();
            cbbLeft.SelectProfile();
            cbbRight.SelectProfile();
            cbbLeft.SelectedIndexChanged += (sender, e) => Compare();
            cbbRight.SelectedIndexChanged += (sender, e) => Compare();
            Compare();
            waitScreen?.Close();
        }

        private void Compare()
        {
            lstDiff.BeginUpdate();
            lstDiff.Items.Clear();
            if (cbbLeft.SelectedProfile != null && cbbRight.SelectedProfile != null)
            {
                Dictionary<string, ScDbObj> left = ObjectManager.Query(cbbLeft.SelectedProfile).GroupBy(o => o.Code).ToDictionary(g => g.Key, g => g.First());
                Dictionary<string, ScDbObj> right = ObjectManager.Query(cbbRight.SelectedProfile).GroupBy(o => o.Code).ToDictionary(g => g.Key, g => g.First());
                foreach (string code in left.Keys.Union(right.Keys).OrderBy(c => c))
                {
                    left.TryGetValue(code, out ScDbObj l);
                    right.TryGetValue(code, out ScDbObj r);
                    string diff = l == null ? "nur rechts" : r == null ? "nur links" : l.Name != r.Name ? "Name" : l.Type != r.Type ? "Geometrie" : null;
                    if (diff != null) lstDiff.Items.Add(new ListViewItem(new[] { code, l?.Name ?? "", r?.Name ?? "", diff }));
                }
            }
            lstDiff.EndUpdate();
        }
    }
}
