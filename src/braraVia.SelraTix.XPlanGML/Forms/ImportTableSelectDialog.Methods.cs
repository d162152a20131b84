/*
 * Fills the dialog's scheme list from the conversion-scheme query on the database file of the
 * dialog's Version, and keeps SelectedSchema in step with the list selection. OnLoad starts a
 * BackgroundWorker whose DoWork only posts ReadSchemes back with BeginInvoke, so the query and the
 * list filling run on the UI thread after the form has loaded. A double click takes the clicked
 * row and closes the dialog with OK.
 */
using braraVia.ADO;
using braraVia.SelraTix.XPlanGML.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using braraVia.Common;
namespace braraVia.SelraTix.XPlanGML.Forms
{
    public partial class ImportTableSelectDialog
    {
        #region Methoden

        private void ReadSchemes()
        {
            string version;
            DataRecords records = SQLite.SelectWithUpperKeys(Version.DatabaseFile,
                ResourceHelper.GetSQL("GetConvSchemes"),
                out version);

            List<XImportSchema> schemes = new List<XImportSchema>();
            foreach (DataRecord d in records)
                schemes.Add(new XImportSchema(d.GetInt("ID"), d.GetString("NAME"), d.GetString("DESC")));

            lstSchemes.BeginUpdate();

            lstSchemes.Items.Clear();

            if (schemes.Count > 0)
            {
                foreach (XImportSchema item in schemes)
                {
                    ListViewItem listItem = new ListViewItem(new string[] { item.Name, item.Description });
                    listItem.Tag = item;
                    lstSchemes.Items.Add(listItem);
                }

                lstSchemes.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
                lstSchemes.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

                // Restores a schema chosen before the dialog loaded. List rows are added in the
                // same order as schemes, so the position in the id list is the row index; e.g. ids
                // 4, 7, 9 with selected id 7 select row 1.
                if (SelectedSchema != null && schemes.Select(item => item.Id)
                    .Contains(SelectedSchema.Id))
                {
                    lstSchemes.SelectedIndices.Add(schemes.Select(item => item.Id).ToList().IndexOf(SelectedSchema.Id));
                }
            }
            lstSchemes.EndUpdate();
        }

        private void ReadSchemesAsync()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = false;
            worker.DoWork += ReadSchemesStarted;
            worker.RunWorkerCompleted += ReadSchemesCompleted;
            worker.RunWorkerAsync();
        }
        #endregion
        #region Ereignisbehandlungsroutinen

        private void OnLoad(object sender, EventArgs e)
        {
            ReadSchemesAsync();
        }
        private void ReadSchemesStarted(object sender, DoWorkEventArgs e)
        {
            // ReadSchemes touches the controls, so it is queued onto the UI thread. It is skipped
            // when the dialog is already disposed.
            if (!IsDisposed)
                BeginInvoke(new Action(() => { ReadSchemes(); }));
        }

        private void ReadSchemesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void OnSelectedSchemaChanged(object sender, EventArgs e)
        {
            // Tag holds the XImportSchema that ReadSchemes attached to the row; with no selection,
            // SelectedSchema becomes null.
            if (lstSchemes.SelectedIndices.Count > 0)
                SelectedSchema = (XImportSchema)lstSchemes.SelectedItems[0].Tag;
            else
                SelectedSchema = null;
        }

        private void OnDoubleClicked(object sender, EventArgs e)
        {
            // Takes the schema of the double-clicked row first, so the caller can read it from
            // SelectedSchema after OK.
            OnSelectedSchemaChanged(sender, e);
            DialogResult = DialogResult.OK;
            Close();
        }
        #endregion
    }
}
