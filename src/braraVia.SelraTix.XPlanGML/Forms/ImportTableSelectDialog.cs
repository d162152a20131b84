/*
 * Modal dialog for choosing an import conversion scheme, with a settable caption and the schema
 * version whose database supplies the list.
 */
using braraVia.SelraTix.XPlanGML.SQL;
using System;
using System.Windows.Forms;

namespace braraVia.SelraTix.XPlanGML.Forms
{
    public partial class ImportTableSelectDialog : braraVia.Forms.StdModal
    {
        public string Caption
        {
            get
            {
                return txtCaption.Text;
            }
            set
            {
                txtCaption.Text = value;
            }
        }
        public SchemaVersion Version { get; set; }
        internal XImportSchema SelectedSchema { get; set; }

        public ImportTableSelectDialog()
        {
            Version = SchemaVersion.Default;
            InitializeComponent();
        }
        
        /// <summary>
        /// Version must be set before the form loads, because OnLoad reads the schemes from this
        /// version's database file.
        /// </summary>
        public ImportTableSelectDialog(double VersionNumber)
        {
            // WICHTIG: Version wird hier explizit gesetzt
            Version = SchemaVersion.Get(VersionNumber);
            InitializeComponent();
        }
    }
}
