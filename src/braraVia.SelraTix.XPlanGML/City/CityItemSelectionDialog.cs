/*
 * Lets the user pick one municipality, exposed as SelectedCity. Items are read from the database
 * once, on Load, and the list is rebuilt from them whenever the search text changes; each row
 * keeps its item in Tag, which the selection handler reads back. A double-click closes with OK
 * only when the selection is valid.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace braraVia.SelraTix.XPlanGML.City
{
    /// <summary>
    /// Picks one municipality of GEMLIST; the list is narrowed to the rows in which any of the
    /// shown fields contains the search text.
    /// </summary>
    public class CityItemSelectionDialog : braraVia.Forms.StdModal
    {
        readonly CityItems cities = new CityItems();
        readonly TextBox edtSearch = new TextBox { Dock = DockStyle.Top };
        readonly ListView lstCities = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        public CityItem SelectedCity { get; private set; }

        public CityItemSelectionDialog()
        {
            Text = "Gemeinde wählen";
            ClientSize = new System.Drawing.Size(640, 420);
            Panel panel = new Panel { Dock = DockStyle.Top, Height = 340 };
            foreach (string column in new[] { "Gemeinde", "PLZ", "Land", "Regierungsbezirk", "Kreis", "Verband" })
                lstCities.Columns.Add(column, 100);
            panel.Controls.Add(lstCities);
            panel.Controls.Add(edtSearch);
            Controls.Add(panel);
            edtSearch.TextChanged += (s, e) => FillList();
            // Clearing the selection resets SelectedCity to the default value rather than keeping
            // the last pick.
            lstCities.SelectedIndexChanged += (s, e) => SelectedCity = lstCities.SelectedItems.Count > 0 ? (CityItem)lstCities.SelectedItems[0].Tag : default(CityItem);
            lstCities.DoubleClick += (s, e) => { if (SelectedCity.IsValid) { DialogResult = DialogResult.OK; Close(); } };
            Load += (s, e) => { cities.FillFromDatabase(); FillList(); };
        }

        void FillList()
        {
            // Upper-casing both the search and each field makes the match ignore case, e.g.
            // "münch" finds a row with "München"; an empty search shows every item.
            string search = edtSearch.Text.Trim().ToUpper();
            // Suspending redraw while clearing and refilling paints the list once.
            lstCities.BeginUpdate();
            lstCities.Items.Clear();
            foreach (CityItem city in cities.Items.Where(c => search.Length == 0 || c.DisplayValues.Any(v => (v ?? "").ToUpper().Contains(search))))
                lstCities.Items.Add(new ListViewItem(city.DisplayValues) { Tag = city });
            lstCities.EndUpdate();
        }
    }
}
