/*
 * Hosts the overview control in one of two modes: a modeless viewer reached through ShowOverview
 * or a modal picker reached through ShowForSelection. The constructor's forSelection flag sets the
 * button layout and taskbar entry, and passes the mode on to the control. Load starts the
 * control's automatic refresh and FormClosed stops it, so every instance starts and stops
 * refreshing exactly once. The modal path returns the control's Schema and Items only when the
 * dialog ends with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using braraVia.Forms;
using braraVia.Properties;

namespace braraVia.SelraTix.XPlanGML
{
    public partial class XOverviewDialog : StdModal
    {
        /// <summary>
        /// Single modeless instance reused by ShowOverview; its FormClosed handler disposes it and
        /// clears the field, so the next call builds a new dialog.
        /// </summary>
        static XOverviewDialog XOverviewFlying;

        #region static members

        public static void ShowOverview()
        {
            // A new dialog is created when none exists or the previous one has been disposed.
            if (null == XOverviewFlying || XOverviewFlying.IsDisposed)
            {
                XOverviewFlying = new XOverviewDialog(false);
                XOverviewFlying.FormClosed += (sender, e) =>
                                              {
                                                  XOverviewFlying.Dispose();
                                                  XOverviewFlying = null;
                                              };
            }

            if (!XOverviewFlying.Visible) XOverviewFlying.Show();
        }

        public static bool ShowForSelection(out SchemaVersion schema, out IEnumerable<XOverviewItem> values)
        {
            schema = null;
            values = null;

            // Schema and Items are read before the using block disposes the dialog; on any result
            // other than OK both out values stay null and false is returned.
            using (XOverviewDialog oOvw = new XOverviewDialog(true))
            {
                if (oOvw.ShowDialog() == DialogResult.OK)
                {
                    schema = oOvw.Schema;
                    values = oOvw.Items;
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gibt ein Schema-Objekt zurück, wenn die Elemente nach Klassen gefiltert dargestellt werden. Sonst null
        /// </summary>
        [ReadOnly(true)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SchemaVersion Schema
        {
            get { return custOverview.Schema; }
        }

        /// <summary>
        /// Gibt alle in der Übersicht dargestellten XOverviewItems zurück.
        /// </summary>
        [ReadOnly(true)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<XOverviewItem> Items
        {
            get { return custOverview.Items; }        
        }
        #endregion

        #region Initialisierung

        public XOverviewDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// forSelection true gives a modal picker with Accept visible and no taskbar entry; false
        /// gives a viewer with Accept hidden and the cancel button relabelled to close.
        /// </summary>
        public XOverviewDialog(bool forSelection)
            : this()
        {
            ShowInTaskbar = !forSelection;
            pbAccept.Visible = forSelection;
            pbCancel.Text = forSelection ? "Abbrechen" : "Schließen";

            if (forSelection)
                custOverview.ReadingFinished += CustOverview_ReadingFinished;
            else 
            {
                // Only in viewer mode does a click on this button call Close explicitly.
                pbCancel.Click += OnCloseForm;
            }

            custOverview.InitializeContent(forSelection);
            Load += OnLoadForm;
            // Pairs with OnLoadForm so the refresh started on load is stopped in both modes.
            FormClosed += new FormClosedEventHandler(OnCloseForm);
        }
        #endregion

        #region Event Handling
        private void CustOverview_ReadingFinished(object sender, EventArgs e)
        {
            Text = "XPlanGML - Übersicht über XPlanGML-Objekte";
        }

        private void OnLoadForm(object sender, EventArgs e)
        {
            custOverview.StartAutomaticRefresh();
        }

        private void OnCloseForm(object sender, FormClosedEventArgs e)
        {
            custOverview.StopAutomaticRefresh();
        }

        private void OnCloseForm(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

    }
}
