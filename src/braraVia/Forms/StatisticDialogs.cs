/*
 * Small modal choice dialogs for the statistic tools, plus a modeless window that lists the
 * selected list rows. Every choice dialog derives from StatisticChoice, which shows a prompt label
 * above a combo box. Each subclass passes its title, prompt and entries to the base constructor.
 * It then reads the answer back through Choice or ChoiceIndex, exposed under a name of its own.
 * StatisticProperties keeps one shared instance and refills its list box each time ListItems is
 * set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;

using braraVia.Analyse;
using braraVia.AutoCAD;
using braraVia.SelraTix;

namespace braraVia.Forms
{
    //======================================================================================================
    /// <summary>Auswahldialog der Statistik-Werkzeuge: ein Hinweis und eine Auswahlliste.</summary>
    public class StatisticChoice : AcStdModal
    {
        protected ComboBox cbChoice = new ComboBox();

        public StatisticChoice(string strTitle, string strPrompt, IEnumerable<string> lstItems, bool isEditable = false)
        {
            Label txtPrompt = new Label() { Text = strPrompt, Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(430, 40) };
            // An editable box lets the user type a value that is not among the entries, as for the
            // text style and the island-type text; otherwise only listed entries can be picked.
            cbChoice.DropDownStyle = isEditable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            cbChoice.Location = new System.Drawing.Point(12, 60);
            cbChoice.Size = new System.Drawing.Size(430, 24);
            // Without entries the dialog is only a notice, as in StatisticAreaReference: the box
            // is hidden and Choice stays null.
            cbChoice.Visible = lstItems != null;
            if (lstItems != null) cbChoice.Items.AddRange(lstItems.Cast<object>().ToArray());
            // Preselecting the first entry means a list dialog answers with it even if the user
            // changes nothing; an empty list, as for the island-type text, leaves the index at -1.
            if (cbChoice.Items.Count > 0) cbChoice.SelectedIndex = 0;
            Controls.Add(txtPrompt);
            Controls.Add(cbChoice);
            // Set through base so the title reaches the window even in StatisticStyleText, whose
            // Text override returns the combo text instead.
            base.Text = strTitle;
            Help = "c_SC_STATISTIK";
        }

        /// <summary>The chosen entry; null before a choice.</summary>
        protected string Choice => cbChoice.Text == "" ? null : cbChoice.Text;
        /// <summary>
        /// -1 when nothing is selected, also when an editable box holds typed text that is not in
        /// the list.
        /// </summary>
        protected int ChoiceIndex => cbChoice.SelectedIndex;

        protected static IEnumerable<string> ProfileIds => ObjectProfiles.Installed.Select(oProf => oProf.ID);

        protected static IEnumerable<string> LayerNames
        {
            get
            {
                var lstNames = new List<string>();
                // Read in a fresh transaction on each access, so the entries match the layer table
                // of the active drawing at the moment the dialog is built.
                TransactionHelper.Run((Transaction _tr) => {
                    foreach (ObjectId nLayer in (LayerTable)_tr.GetObject(Docs.CurrentDb.LayerTableId, OpenMode.ForRead))
                        lstNames.Add(((LayerTableRecord)_tr.GetObject(nLayer, OpenMode.ForRead)).Name);
                });
                return lstNames;
            }
        }
    }

    public class StatisticAreaReference : StatisticChoice
    {
        public StatisticAreaReference() : base("Flächenbezug", "Die gewählten Polygone werden geprüft und ihre Fehler in der Zeichnung markiert.", null) { }
    }

    public class StatisticModelTextStyle : StatisticChoice
    {
        /// <summary>
        /// Only one entry is offered, but the box is editable, so any other style name can be
        /// typed.
        /// </summary>
        public StatisticModelTextStyle() : base("Textstil", "Textstil der Beschriftung:", new[] { "Standard" }, true) { }
        public string SelectedStyleName => Choice;
    }

    public class StatisticPlotting : StatisticChoice
    {
        public StatisticPlotting() : base("Plotten", "Sollen die gewählten Objekte geplottet werden?", new[] { "Nicht plotten", "Plotten" }) { }
        /// <summary>
        /// 0 for the first entry (no plotting), 1 for the second.
        /// </summary>
        public int Plotting => ChoiceIndex;
    }

    public class StatisticProfiles : StatisticChoice
    {
        public StatisticProfiles() : base("Objektprofil", "Objektprofil der neuen Körper:", ProfileIds) { }
        public string Profile => Choice;
    }

    public class StatisticStyleProfile : StatisticChoice
    {
        public StatisticStyleProfile() : base("Objektprofil", "Neues Objektprofil:", ProfileIds) { }
        public string SelectedProfile => Choice;
    }

    public class StatisticUeberlStyleOpPR : StatisticChoice
    {
        public StatisticUeberlStyleOpPR() : base("Objektprofil", "Neues Objektprofil der Überlagerungen:", ProfileIds) { }
        public string SelectedProfile => Choice;
    }

    public class StatisticStyleText : StatisticChoice
    {
        /// <summary>
        /// No entries, so the text can only be typed; Text then returns it.
        /// </summary>
        public StatisticStyleText() : base("Inseltyp-Text", "Text des Inseltyps:", new string[0], true) { }
        /// <summary>The entered text (the title stays as set).</summary>
        public override string Text { get => cbChoice?.Text; set => base.Text = value; }
    }

    public class StatisticTextPosition : StatisticChoice
    {
        public StatisticTextPosition() : base("Textposition", "Lage der Beschriftung:", new[] { "links unten", "Mitte unten", "rechts unten", "links Mitte", "Mitte", "rechts Mitte", "links oben", "Mitte oben", "rechts oben" }) { }
        /// <summary>
        /// The nine positions are listed row by row from the bottom left, so the index splits into
        /// column and row: index 5, right middle, gives XPos 2 and YPos 1.
        /// </summary>
        public int XPos => ChoiceIndex % 3;
        public int YPos => ChoiceIndex / 3;
    }

    public class StatisticUeberlGeomCode : StatisticChoice
    {
        public StatisticUeberlGeomCode() : base("Überlagerungskennung", "Neue Kennung:", Enumerable.Range(0, 4).Select(n => n + " " + ScObj.GetOvlText(n))) { }
        /// <summary>
        /// The entries start with the key 0 to 3, so the first character is the key: an entry
        /// beginning "2 " gives "2".
        /// </summary>
        public string SelectedCode => Choice?.Substring(0, 1);
    }

    public class StatisticUeberlGeomLayer : StatisticChoice
    {
        public StatisticUeberlGeomLayer() : base("Layer", "Neuer Layer:", LayerNames) { }
        public string SelectedLayerName => Choice;
    }

    public class StatisticUeberlGeomProfile : StatisticChoice
    {
        /// <summary>
        /// Each entry combines the active profile with one of its codes; SelectedProfile splits the
        /// chosen text back into profile and code.
        /// </summary>
        public StatisticUeberlGeomProfile() : base("Objekt", "Neues Objekt (Profil#Code):", ObjectManager.List(ObjectProfiles.ActiveProfileID).Select(c => ScCode.GetComb(ObjectProfiles.ActiveProfileID, c))) { }
        public OpPR.GeometryDefinition SelectedProfile => Choice == null ? null : new OpPR.GeometryDefinition() { Profile = new ScCode(Choice).Prof, Code = new ScCode(Choice).Code };
    }

    //======================================================================================================
    /// <summary>Nicht-modales Fenster mit den Eigenschaften der gewählten Listenzeilen.</summary>
    public class StatisticProperties : Form
    {
        private static StatisticProperties _My;
        private ListBox lstProps = new ListBox() { Dock = DockStyle.Fill };
        private List<ListViewItem> _Items = new List<ListViewItem>();

        /// <summary>
        /// One shared window; closing a modeless form disposes it, so the next access builds a new
        /// one.
        /// </summary>
        public static StatisticProperties My => _My == null || _My.IsDisposed ? (_My = new StatisticProperties()) : _My;
        public bool IsOpen => Visible;

        public StatisticProperties()
        {
            Text = "Eigenschaften";
            Controls.Add(lstProps);
        }

        public void ShowEx(Control oOwner)
        {
            // The owner is the form holding the control, which keeps this window above it; a null
            // control shows it without an owner.
            Show(oOwner?.FindForm());
        }

        public List<ListViewItem> ListItems
        {
            get => _Items;
            set
            {
                // A null list is stored as empty, so the getter never returns null.
                _Items = value ?? new List<ListViewItem>();
                lstProps.Items.Clear();
                // Each row becomes one line: the texts of all its subitems, the first being the
                // item's own text, joined by tabs.
                foreach (ListViewItem oItem in _Items)
                    lstProps.Items.Add(string.Join("\t", oItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(oSub => oSub.Text)));
            }
        }
    }
}
