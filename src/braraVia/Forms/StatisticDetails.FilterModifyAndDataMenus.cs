/*
 * Menu handlers for the statistics-details control. They set the counters on two filter drop-downs
 * and turn filter clicks into numbered UpdateFilter calls. They change, clean, close or delete the
 * objects behind the selected list rows, or set their data. They also export the visible list as
 * tab-separated text. Handlers that edit objects share one pattern. They resolve each row with
 * GetObject, look the object up in Current.Objects, and change it inside a document lock and a
 * single TransactionHelper.Run. _SuppressRebuildTree stays set for the whole batch. If
 * _HasDeletedObjects is true afterwards, the tree is rebuilt once, with _SuppressRebuildList set
 * for that call.
 */
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.AutoCAD;
using static braraVia.AutoCAD.Docs;
using braraVia.Analyse;
using braraVia.SelraTix;
using braraVia.Common;
using braraVia.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using braraVia.SelraTix.DB;
using braraVia.Exceptions;
using Version = braraVia.Properties.Version;

namespace braraVia.Forms
{
    /// <summary>
    /// Unter-UserControl für die Übersicht der Statistik-Objekte
    /// </summary>
    public partial class StatisticDetails : System.Windows.Forms.UserControl
    {
        #region +++ Erstellt eine Liste der ausgewählten Objekte (Filter)

        /// <summary>
        /// Zähler beim Filtermenü der Statistik-Details
        /// </summary>
        private void mnuViewFilter_DropDownOpening(object sender, EventArgs e)
        {
            // The counts are recomputed on every opening of the drop-down, so they always match
            // the current state of the objects under the selected tree node rather than a cached
            // snapshot.
            ScStatisticObjs oStObjs = AllOfSelectedNode();

            // Count without arguments is the collection's own property, while every other label
            // uses LINQ Count with a predicate. Each of those walks the whole collection once.
            // Example: three objects, one with invalid data, gives "(3)" here and "(1)" on the
            // data entry.
            mnuViewFilterNone.ShortcutKeyDisplayString = "(" + oStObjs.Count + ")";
            mnuViewFilterData.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => !oStObj.ScInfo.IsValid) + ")";
            mnuViewFilterProfile.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.ScInfo.IsOld) + ")";
            // The test is an exact, case-sensitive comparison with the literal "Model", so any
            // object on another layout counts here.
            mnuViewFilterLayout.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.Geometry.Layout != "Model") + ")";
            mnuViewFilterTopol.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => !oStObj.ValidTopology) + ")";
            mnuViewFilterOpen.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.IsOpenPolygon) + ")";
            mnuViewFilterObject.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.Geometry.Type == GeometryType.Line) + ")";
            mnuViewFilter2Points.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.IsTwoVertexPolygon) + ")";
            mnuViewFilterSmallArea.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.IsTooSmall) + ")";
            mnuViewFilterSmallLength.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.IsTooShort) + ")";
            mnuViewFilterDoubled.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.HasIdenticWitouthOverlay) + ")";
            mnuViewFilterInvalidPolygon.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.HasPolygonErrors) + ")";
        }

        /// <summary>
        /// Zähler beim Filtermenü der Statuszeile der Statistik-Details
        /// </summary>
        private void mnuSBFilter_DropDownOpening(object sender, EventArgs e)
        {
            // This mirrors the view-menu counters for the status-bar filter menu with the same
            // predicates in the same order. A new filter category has to be added in both
            // handlers.
            ScStatisticObjs oStObjs = AllOfSelectedNode();

            mnuSBNone.ShortcutKeyDisplayString = "(" + oStObjs.Count + ")";
            mnuSBData.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => !oStObj.ScInfo.IsValid) + ")";
            mnuSBProfile.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.ScInfo.IsOld) + ")";
            mnuSBLayout.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.Geometry.Layout != "Model") + ")";
            mnuSBTopol.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => !oStObj.ValidTopology) + ")";
            mnuSBOpen.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.IsOpenPolygon) + ")";
            mnuSBObject.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.Geometry.Type == GeometryType.Line) + ")";
            mnuSB2Points.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.IsTwoVertexPolygon) + ")";
            mnuSBSmallArea.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.IsTooSmall) + ")";
            mnuSBSmallLength.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.IsTooShort) + ")";
            mnuSBDoubled.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.HasIdenticWitouthOverlay) + ")";
            mnuSBInvalidPolygon.ShortcutKeyDisplayString = "(" + oStObjs.Count(oStObj => oStObj.HasPolygonErrors) + ")";
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterNone_Click(object sender, EventArgs e)
        {
            // The indices 0 to 11 passed by these handlers follow the order of the counters in the
            // drop-down handlers above. Changing the order on one side would make a label's count
            // describe a different filter than the one its click applies.
            UpdateFilter(0);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterData_Click(object sender, EventArgs e)
        {
            UpdateFilter(1);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterProfile_Click(object sender, EventArgs e)
        {
            UpdateFilter(2);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterLayout_Click(object sender, EventArgs e)
        {
            UpdateFilter(3);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterTopol_Click(object sender, EventArgs e)
        {
            UpdateFilter(4);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterOpen_Click(object sender, EventArgs e)
        {
            UpdateFilter(5);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterObject_Click(object sender, EventArgs e)
        {
            UpdateFilter(6);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilter2Points_Click(object sender, EventArgs e)
        {
            UpdateFilter(7);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterSmallArea_Click(object sender, EventArgs e)
        {
            UpdateFilter(8);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterSmallLength_Click(object sender, EventArgs e)
        {
            UpdateFilter(9);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterDoubled_Click(object sender, EventArgs e)
        {
            UpdateFilter(10);
        }

        /// <summary>
        /// Aktualisieren der Auswahl der Objektlistenelemente, die im detaillierten Objektlistenfenster
        /// angezeigt werden sollen
        /// </summary>
        private void mnuViewFilterInvalidPolygon_Click(object sender, EventArgs e)
        {
            UpdateFilter(11);
        }

        #endregion

        #region +++ Objekte bearbeiten

        /// <summary>
        /// The layer change itself is left to an AutoCAD command posted as text. The trailing space
        /// ends the command name the way Enter would on the command line.
        /// </summary>
        private void mnuModLayer_Click(object sender, System.EventArgs e)
        {
            ListView.SelectedListViewItemCollection selItems = lstObjectList.SelectedItems;

            // With a null or empty selection the comparison is false and nothing is posted. Unlike
            // the other handlers, no hint is shown.
            if (selItems?.Count > 0)
                AutoCAD.Lisp.PostCmd("ScStatisticChangeLayer ");
        }

        private void mnuModVisible_Click(object sender, System.EventArgs e)
        {
            ListView.SelectedListViewItemCollection selItems = lstObjectList.SelectedItems;

            if (selItems?.Count > 0)
            {
                // The bar's maximum is the number of selected rows. Rows for which GetObject
                // returns null do not advance it, so it can stop short of full.
                txtInfo.Text = "Ich mache die gewählten Objekte wieder sichtbar...";
                pgProgress.Minimum = 0;
                pgProgress.Value = 0;
                pgProgress.Maximum = selItems.Count;
                pgProgress.Visible = true;

                // GetObject returns an object so that null can mark a row without a drawing
                // object. A non-null result is unboxed to ObjectId before the lookup.
                object oId = null;
                // Clearing _HasDeletedObjects here means that after the loop it reflects only this
                // batch. The suppress flag is cleared only after the single rebuild below.
                _SuppressRebuildTree = true;
                _HasDeletedObjects = false;

                // Changing the drawing from a palette control, outside a command, needs the
                // document lock. The lock is held around the whole transaction.
                using (CurrentDoc.LockDocument())
                {
                    // All changes of the batch run in one TransactionHelper.Run call rather than
                    // one per object.
                    TransactionHelper.Run(delegate
                    {
                        foreach (ListViewItem oItem in selItems)
                        {
                            if ((oId = GetObject(oItem)) != null)
                            {
                                ScStatisticObj oStObj = Current.Objects[(ObjectId)oId];

                                pgProgress.Value++;
                                // The flag is set first and then applied through Update(true,
                                // true). Setting ScInfo.IsVisible alone is not followed by
                                // anything else in this handler.
                                oStObj.ScInfo.IsVisible = true;
                                oStObj.Update(true, true);
                                // This is the Windows Forms DoEvents, since the AutoCAD
                                // application namespace is not imported. It lets the progress bar
                                // and status text repaint while the loop runs on the UI thread.
                                Application.DoEvents();
                            }
                        }
                    });
                }

                // The tree is rebuilt only once, after the transaction, and only if the batch
                // raised the flag. _SuppressRebuildList is set during RebuildTree(true) and reset
                // right after.
                if (_HasDeletedObjects)
                {
                    _SuppressRebuildList = true;
                    RebuildTree(true);
                    _SuppressRebuildList = false;
                }
                _SuppressRebuildTree = false;
                _HasDeletedObjects = false;

                // The bar is reset and hidden, and the status line refreshed, on every path
                // through the selected-items branch.
                pgProgress.Value = 0;
                pgProgress.Visible = false;
                UpdateStatus();
            }
            else
                ShowNoSelected();
            // Focus returns to AutoCAD whether or not anything was selected.
            AcadApp.SetFocusToAutoCAD();
        }

        private void mnuModClean_Click(object sender, EventArgs e)
        {
            // In AutoLISP a "C:" symbol is a function defined as a command. If PLCLEAN is not
            // defined, the handler only shows the error and changes nothing.
            if (!Lisp.IsSym("C:PLCLEAN"))
                MsgBox.ShowError("Ich kann die Funktion nicht ausführen, " + ScProduct.ScUserName + ", da ich eine wichtige Funktion nicht finden kann!" + "\n" +
                                "Offensichtlich ist " + Version.Name + " nicht vollständig geladen! Bitte starten Sie " + Version.Name + " erneut!",
                                "Fehler beim Starten der Bereinigung");

            else
            {
                // The first pass only collects. It keeps the ObjectIds and rows of selected
                // objects whose geometry is a ScStatPolygon and ignores all others.
                ListView.SelectedListViewItemCollection selItems = lstObjectList.SelectedItems;

                if (selItems?.Count > 0)
                {
                    object oId = null;
                    ScStatisticObjs oStObjs = Current.Objects;
                    List<ObjectId> oIds = new List<ObjectId>();
                    List<ListViewItem> lstItems = new List<ListViewItem>();

                    _SuppressRebuildTree = true;
                    _HasDeletedObjects = false;

                    foreach (ListViewItem oItem in selItems)
                    {
                        if ((oId = GetObject(oItem)) != null)
                        {
                            ScStatisticObj oStObj = oStObjs[(ObjectId)oId];

                            if (oStObj.Geometry is ScStatPolygon)
                            {
                                oIds.Add((ObjectId)oId);
                                lstItems.Add(oItem);
                            }
                        }
                    }
                    // Zum Objekt zoomen
                    if (oIds.Count > 0)
                    {
                        // The view zooms to all collected polygons together, and then the PLCLEAN
                        // command is posted. Both steps are skipped when no selected row held a
                        // polygon.
                        AutoCAD.View.ZoomToObj(oIds.ToArray(), 1.3, true);
                        Lisp.PostCmd("PLCLEAN ");
                    }

                    // The second pass walks only the rows kept in the first pass. It resolves each
                    // one again and repeats the polygon check before cleaning.
                    using (CurrentDoc.LockDocument())
                    {
                        TransactionHelper.Run(delegate
                        {
                            foreach (ListViewItem oItem in lstItems)
                            {
                                if ((oId = GetObject(oItem)) != null)
                                {
                                    ScStatisticObj oStObj = oStObjs[(ObjectId)oId];

                                    if (oStObj.Geometry is ScStatPolygon)
                                    {
                                        // CleanPolygon changes the object and Update(true, true)
                                        // applies it, the same update call used by the visibility
                                        // and close handlers.
                                        oStObj.CleanPolygon();
                                        oStObj.Update(true, true);
                                        Application.DoEvents();
                                    }
                                }
                            }
                        });
                    }

                    // This handler has no progress bar. UpdateStatus is called only when a tree
                    // rebuild happened, not after every run.
                    if (_HasDeletedObjects)
                    {
                        _SuppressRebuildList = true;
                        RebuildTree(true);
                        _SuppressRebuildList = false;
                        UpdateStatus();
                    }
                    _SuppressRebuildTree = false;
                    _HasDeletedObjects = false;
                }
                else
                    ShowNoSelected();
                // The focus call sits inside the branch where PLCLEAN exists. The error branch
                // above leaves focus with the message box.
                AcadApp.SetFocusToAutoCAD();
            }
        }

        private void mnuModClose_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection selItems = lstObjectList.SelectedItems;

            if (selItems?.Count > 0)
            {
                // The close handler follows the same sequence as making objects visible, with
                // CloseObject as the change applied to each resolved object.
                txtInfo.Text = "Ich schließe die gewählten Polylinien...";
                pgProgress.Minimum = 0;
                pgProgress.Value = 0;
                pgProgress.Maximum = selItems.Count;
                pgProgress.Visible = true;

                object oId = null;
                _SuppressRebuildTree = true;
                _HasDeletedObjects = false;

                using (CurrentDoc.LockDocument())
                {
                    TransactionHelper.Run(delegate
                    {
                        foreach (ListViewItem oItem in selItems)
                        {
                            if ((oId = GetObject(oItem)) != null)
                            {
                                ScStatisticObj oStObj = Current.Objects[(ObjectId)oId];

                                pgProgress.Value++;
                                // CloseObject changes the object, and Update(true, true) then
                                // applies it before the next row is handled.
                                oStObj.CloseObject(); 
                                oStObj.Update(true, true);
                                Application.DoEvents();
                            }
                        }
                    });
                }

                if (_HasDeletedObjects)
                {
                    _SuppressRebuildList = true;
                    RebuildTree(true);
                    _SuppressRebuildList = false;
                }
                _SuppressRebuildTree = false;
                _HasDeletedObjects = false;

                pgProgress.Value = 0;
                pgProgress.Visible = false;
                UpdateStatus();
            }
            else
                ShowNoSelected();
            AcadApp.SetFocusToAutoCAD();
        }

        private void mnuModDel_Click(object sender, System.EventArgs e)
        {
            ListView.SelectedListViewItemCollection selItems = lstObjectList.SelectedItems;

            if (selItems?.Count > 0)
            {
                // The question names the product through Version.Name and warns that the geometry
                // is removed from the drawing.
                string strFragenSG = "Wollen Sie wirklich die gewählten " + Version.Name + "-Objekte aus der Zeichnung löschen?" +
                                     "\n" + "Hinweis: die Geometrien werden aus der Zeichnung unwiederbringlich entfernt!";
                // If the user declines, nothing is changed and no status update is made, but focus
                // still returns to AutoCAD below.
                if (MsgBox.Ask(strFragenSG, Version.Name + "-Objekte löschen", true))
                {
                    txtInfo.Text = "Ich lösche die gewählten Objekte ...";
                    pgProgress.Minimum = 0;
                    pgProgress.Value = 0;
                    pgProgress.Maximum = selItems.Count;
                    pgProgress.Visible = true;

                    object oId = null;
                    _SuppressRebuildTree = true;
                    _HasDeletedObjects = false;

                    using (CurrentDoc.LockDocument())
                    {
                        TransactionHelper.Run(delegate
                        {
                            foreach (ListViewItem oItem in selItems)
                            {
                                if ((oId = GetObject(oItem)) != null)
                                {
                                    ScStatisticObj oStObj = Current.Objects[(ObjectId)oId];
                                    
                                    pgProgress.Value ++;
                                    // Delete is called without a following Update, unlike the
                                    // other edit handlers in this document.
                                    oStObj.Delete();
                                    Application.DoEvents();
                                }
                            }
                        });
                    }

                    // After a delete batch the same single tree rebuild applies when
                    // _HasDeletedObjects is set, with list rebuilding suppressed during it.
                    if (_HasDeletedObjects)
                    {
                        _SuppressRebuildList = true;
                        RebuildTree(true);
                        _SuppressRebuildList = false;
                    }
                    _SuppressRebuildTree = false;
                    _HasDeletedObjects = false;

                    pgProgress.Value = 0;
                    pgProgress.Visible = false;
                    UpdateStatus();
                }
            }
            else
                ShowNoSelected();
            AcadApp.SetFocusToAutoCAD();
        }

        #endregion

        #region +++ Objektdaten setzen

        private void mnuDataCode_Click(object sender, EventArgs e)
        {
            // Code, profile and data removal all get their rows from GetListItems(true) and hand
            // them to a helper, without the batch flags used in this file.
            SetCode(GetListItems(true));
        }

        private void mnuDataProf_Click(object sender, EventArgs e)
        {
            SetProfile(GetListItems(true));
        }

        private void mnuDataText_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection selItems = lstObjectList.SelectedItems;

            if (selItems?.Count > 0)
            {
                // The input is pre-filled from sub-item 5 of the first selected row. That is the
                // position the export header labels as the differing area name.
                string? strNewText = TextInput.GetText("Abweichende Gebietsbezeichnung",
                                                       "Geben Sie eine neue abweichende Gebietsbezeichnung ein",
                                                       selItems[0].SubItems[5].Text, "d_BOXSONDER",
                                                       true);
                // A null result means the input was cancelled, and nothing changes. An empty or
                // blank entry is trimmed and still assigned to all selected objects.
                if (strNewText != null)
                {
                    strNewText = strNewText.Trim();
                    txtInfo.Text = "Ich weise den gewählten Objekten eine neue abweichende Gebietsbezeichnung zu...";
                    pgProgress.Minimum = 0;
                    pgProgress.Value = 0;
                    pgProgress.Maximum = selItems.Count;
                    pgProgress.Visible = true;
                    // Refreshing the status bar forces the new text and the shown progress bar to
                    // paint before the loop starts.
                    statusBar.Refresh();

                    object oId = null;
                    _SuppressRebuildTree = true;
                    _HasDeletedObjects = false;

                    using (CurrentDoc.LockDocument())
                    {
                        TransactionHelper.Run(delegate
                        {
                            foreach (ListViewItem oItem in selItems)
                            {
                                if ((oId = GetObject(oItem)) != null)
                                {
                                    ScStatisticObj oStObj = Current.Objects[(ObjectId)oId];

                                    pgProgress.Value ++;
                                    // Only ScInfo.Text is assigned. No Update call follows here,
                                    // unlike the visibility, clean and close handlers.
                                    oStObj.ScInfo.Text = strNewText;
                                    Application.DoEvents();
                                }
                            }
                        });
                    }

                    if (_HasDeletedObjects)
                    {
                        _SuppressRebuildList = true;
                        RebuildTree(true);
                        _SuppressRebuildList = false;
                    }
                    _SuppressRebuildTree = false;
                    _HasDeletedObjects = false;

                    pgProgress.Value = 0;
                    pgProgress.Visible = false;
                    UpdateStatus();
                }
            }
            else
                ShowNoSelected();
            AcadApp.SetFocusToAutoCAD();
        }

        private void mnuDataUeberl0_Click(object sender, EventArgs e)
        {
            // The four overlay entries differ only in the value 0 to 3 passed to SetOvlKey.
            SetOvlKey(0);
        }

        private void mnuDataUeberl1_Click(object sender, EventArgs e)
        {
            SetOvlKey(1);
        }

        private void mnuDataUeberl2_Click(object sender, EventArgs e)
        {
            SetOvlKey(2);
        }

        private void mnuDataUeberl3_Click(object sender, EventArgs e)
        {
            SetOvlKey(3);
        }

        private void mnuDataDel_Click(object sender, System.EventArgs e)
        {
            // Removing the data uses the same GetListItems(true) rows as the code and profile
            // handlers.
            SetNoSc(GetListItems(true));
        }

        #endregion

        #region +++ Daten exportieren (Text)

        /// <summary>
        /// Exportiert eine detaillierte Statistik in eine Textdatei
        /// </summary>
        private void mnuText_Click(object sender, EventArgs e)
        {
            string strTitel = "Details der " + Version.Name + "-Statistik exportieren";

            // Export starts only if Current.HasScObjects is true. Otherwise a hint asks for
            // another filter or group.
            if (Current.HasScObjects)
            {
                SaveFileDialog oSaveFile = new SaveFileDialog();
                oSaveFile.AddExtension = true;
                oSaveFile.DefaultExt = ".txt";
                // The default file name and start folder come from the Projects helpers for the
                // current drawing file.
                oSaveFile.FileName = Projects.GetExportFileName(CurrentFile, "txt");
                oSaveFile.Filter = "Textdateien (*.txt)|*.txt";
                oSaveFile.InitialDirectory = Projects.GetProjectFolderByDrawingFolder(CurrentFile, "S_PFAD");
                // The overwrite question comes from the dialog. The writer below then replaces the
                // chosen file's content, because append is false.
                oSaveFile.OverwritePrompt = true;
                oSaveFile.ShowHelp = true;
                oSaveFile.Title = strTitel;

                DialogResult oRes = oSaveFile.ShowDialog();

                if (oRes == DialogResult.OK)
                {
                    string strFile = oSaveFile.FileName;

                    try
                    {
                        // Encoding.Default is the platform's default encoding, so the file's byte
                        // encoding depends on the runtime and system it runs on.
                        System.IO.StreamWriter oExportFile = new System.IO.StreamWriter(strFile, false, Encoding.Default);
                        oExportFile.WriteLine("Detaillierte " + Version.Name + "-Statistik für die Datei " + CurrentFile);
                        oExportFile.WriteLine("(aktuelles Objektprofil: " + ObjectProfiles.ActiveProfileName + ")");
                        oExportFile.WriteLine();
                        // The header is written separately from the list view. Its tab-separated
                        // column names must be kept in the same order as the list's columns, or
                        // the export labels will not match the data.
                        oExportFile.WriteLine("Schlüssel\tHandle\tIst\tSoll\tBezeichnung\t" +
                                    "Abweichende Gebietsbezeichnung\tLänge\tFläche\tBereich\t" + 
                                      "Punkte\tPolygon gültig\tLayer\tBlock\t" +
                                        "Objektart\tSichtbar\tProfil\tInseltyp\t" + 
                                            "Fläche m. Inseln\tInseln\tIdent. Flächen\t" + 
                                               "Liste Inseln\tListe Ident. Flächen");
                        oExportFile.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~" +
                                              "~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~" +
                                              "~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~" +
                                              "~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                        // All rows of lstObjectList are exported, not only the selected ones, so
                        // the file holds whatever the current filter shows.
                        foreach (ListViewItem oItem in lstObjectList.Items)
                        {
                            string strLine = "";

                            // SubItems includes the item's own text as its first entry. Each text
                            // is followed by a tab.
                            foreach (ListViewItem.ListViewSubItem oListItem in oItem.SubItems)
                                strLine += oListItem.Text + "\t";
                            // TrimEnd removes every trailing tab, not just the last one. Example:
                            // cells "A", "B", "" give "A\tB\t\t", which is written as "A\tB", so
                            // trailing empty cells disappear from the line.
                            oExportFile.WriteLine(strLine.TrimEnd('\t'));
                        }
                        oExportFile.Close();
                        oExportFile.Dispose();
                        MsgBox.ShowInfo("Ich habe die Details in die Datei \"" + strFile + "\" exportiert, " + ScProduct.ScUserName + "!", strTitel);
                    }
                    catch (Exception e1)
                    {
                        // Any exception while writing is reported with its message, and no success
                        // message is shown.
                        MsgBox.ShowError("Beim Schreiben der Datei \"" + strFile + "\" ist ein Fehler aufgetreten, " + ScProduct.ScUserName + "!" +
                                         "\n" + "Fehler: " + e1.Message, strTitel);
                    }
                }
                // The dialog is disposed whether the user confirmed or cancelled it.
                oSaveFile.Dispose();
            }
            else
                MsgBox.ShowHint("In der aktuellen Liste gibt es keine Objekte, die ich exportieren könnte, " + ScProduct.ScUserName + "!" + "\n" +
                                "Wählen Sie zunächt einen anderen Filter oder eine Gruppe, die Objekte enthält!", strTitel);
            // Focus returns to AutoCAD after the export, the hint, or an error message.
            AcadApp.SetFocusToAutoCAD();
        }

        #endregion
    }
}
