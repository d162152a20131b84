/*
 * Event handlers for the statistic details form. They export the visible object list to Microsoft
 * Excel or OpenOffice Calc through late-bound helper classes, sort the list by clicked column and
 * zoom the drawing to double-clicked objects. They also turn tree selections into a filter key,
 * route Ctrl shortcuts to the menu handlers and manage focus between the form, its search box and
 * AutoCAD. The handlers share the form's state: Current (the statistic with its Objects,
 * SelectedNode and AcadDoc), the sort fields _LastColumn and _Ascending, the remembered
 * right-click position _TreeMousePos, and the flags _SuppressRebuildList and _FocusOnSearch. Many
 * handlers end by giving the keyboard focus back to AutoCAD.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using braraVia.SelraTix;

using braraVia.Common;
using braraVia.Office;

using braraVia.AutoCAD;
using braraVia.AutoCAD.Windows;

using Autodesk.AutoCAD.DatabaseServices;

using Convert = braraVia.Common.Convert;
using View = braraVia.AutoCAD.View;

namespace braraVia.Forms;

public partial class StatisticDetails {
    /// <summary>
    /// Runs only when the statistic holds objects and an Excel instance can be obtained; if
    /// GetOrCreateInstance returns null nothing is written and no message appears, only the focus
    /// goes back to AutoCAD. The progress bar first counts the header phase: 3 steps before the
    /// headings, 22 headings and 1 after them make 26 steps, which stays within the maximum of 30.
    /// </summary>
    private void mnuExcel_Click(object sender, EventArgs e) {
        string ActionTitle = "Details der " + Properties.Version.Name + "-Statistik exportieren";
        if (Current.HasScObjects) {
            object objExcelApp = Excel.GetOrCreateInstance();
            if (objExcelApp != null) {
                txtInfo.Text = "Ich exportiere die Liste nach Microsoft " + Excel.ProductName + "...";
                pgProgress.Value = 0;
                pgProgress.Minimum = 0;
                pgProgress.Maximum = 30;
                pgProgress.Visible = true;
                statusBar.Refresh();
                ++pgProgress.Value;

                object objWorkSheet = Excel.GetOrCreateSingleWorksheet(objExcelApp, "Detaillierte " + Properties.Version.Name + "-Statistik");
                object objCells = Excel.Get(objWorkSheet, "Cells");
                // Excel cells are addressed 1-based. The title goes to row 1, the profile line to
                // row 2, row 3 stays empty and the headings go to row 4, starting in column 2.
                int iRow = 1;
                int iCol = 2;
                Hashtable htFormatOptions = Excel.FormatOptions(12.0, true);
                ++pgProgress.Value;

                Excel.SetCellContent(objCells, iRow++, 1, "Detaillierte " + Properties.Version.Name + "-Statistik für die Datei " + Docs.CurrentFile, 3, htFormatOptions);
                // Only the size is lowered for the profile line and the headings. The emphasis set
                // by FormatOptions(12.0, true) stays in effect until Bold is cleared before the
                // data rows.
                htFormatOptions["Size"] = 10.0;
                ++pgProgress.Value;
                Excel.SetCellContent(objCells, iRow++, 1, "(aktuelles Objektprofil: " + ObjectProfiles.ActiveProfileName + ")", 3, htFormatOptions);
                iRow++;

                foreach (string s in new string[] {
                    "Schlüssel", "Handle", "Ist", "Soll", "Bezeichnung", "Abweichende Gebietsbezeichnung", "Länge", "Fläche", "Bereich",
                    "Punkte", "Polygon gültig", "Layer", "Block", "Objektart", "Sichtbar", "Profil", "Inseltyp", "Fläche m. Inseln",
                    "Inseln", "Ident. Flächen", "Liste Inseln", "Liste Ident. Flächen"}) {
                    ++pgProgress.Value;
                    Excel.SetCellContent(objCells, iRow, iCol++, s, 3, htFormatOptions);
                }

                ++pgProgress.Value;
                // SplitRow 4 puts the window split below the title and heading rows, so those rows
                // stay in view while scrolling.
                object objWindow = Excel.Get(objExcelApp, "ActiveWindow");
                Excel.Set(objWindow, "SplitRow", 4);

                // The progress bar is reused for the data phase, with one step per list row.
                pgProgress.Value = 0;
                pgProgress.Maximum = lstObjectList.Items.Count;
                // iRow still points at the heading row (4), so the post-increment starts the first
                // object on row 5.
                int iMerk = iRow++;
                htFormatOptions["Size"] = 10.0;
                htFormatOptions["Bold"] = false;
                foreach (ListViewItem t in lstObjectList.Items) {
                    ++pgProgress.Value;
                    iCol = 2;

                    ListViewItem.ListViewSubItemCollection subitems = t.SubItems;
                    // Subitem k always lands in column k + 2, because iCol advances once per
                    // subitem. This matches the order of the 22 headings above.
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[0].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[1].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[2].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[3].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[4].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[5].Text, 3, htFormatOptions);
                    // Subitems 6, 7, 9, 17, 18 and 19 (length, area, points, area with islands,
                    // islands, identical areas) are written as numbers. Empty text leaves the cell
                    // blank but still advances iCol, so the following columns stay aligned.
                    if (subitems[6].Text != "") Excel.SetCellContent(objCells, iRow, iCol++, Convert.ToNumber(subitems[6].Text), 3, htFormatOptions);
                    else iCol++;
                    if (subitems[7].Text != "") Excel.SetCellContent(objCells, iRow, iCol++, Convert.ToNumber(subitems[7].Text), 3, htFormatOptions);
                    else iCol++;
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[8].Text, 3, htFormatOptions);
                    if (subitems[9].Text != "") Excel.SetCellContent(objCells, iRow, iCol++, Convert.ToNumber(subitems[9].Text), 3, htFormatOptions);
                    else iCol++;
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[10].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[11].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[12].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[13].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[14].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[15].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[16].Text, 3, htFormatOptions);
                    if (subitems[17].Text != "") Excel.SetCellContent(objCells, iRow, iCol++, Convert.ToNumber(subitems[17].Text), 3, htFormatOptions);
                    else iCol++;
                    if (subitems[18].Text != "") Excel.SetCellContent(objCells, iRow, iCol++, Convert.ToNumber(subitems[18].Text), 3, htFormatOptions);
                    else iCol++;
                    if (subitems[19].Text != "") Excel.SetCellContent(objCells, iRow, iCol++, Convert.ToNumber(subitems[19].Text), 3, htFormatOptions);
                    else iCol++;
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[20].Text, 3, htFormatOptions);
                    Excel.SetCellContent(objCells, iRow, iCol++, subitems[21].Text, 3, htFormatOptions);
                    iRow++;
                }
                Excel.AutoFitColumns(objCells, 2, 22);

                // Hands back the late-bound references obtained above, releasing the window first
                // and the application last.
                Excel.Release(objWindow);
                Excel.Release(objCells);
                Excel.Release(objWorkSheet);
                Excel.Release(objExcelApp);
                pgProgress.Visible = false;
                UpdateStatus();

                statusBar.Refresh();
                MsgBox.ShowInfo("Ich habe den Inhalt der " + Properties.Version.Name + "-Statistik erfolgreich nach Microsoft " + Excel.ProductName + " exportiert, " +
                                ScProduct.ScUserName + "!\nSie können die Arbeitsmappe jetzt speichern!", ActionTitle);
            }
        }
        else MsgBox.ShowHint("In der aktuellen Liste gibt es keine Objekte, die ich exportieren könnte, " +
                             ScProduct.ScUserName + "!\nWählen Sie zunächt einen anderen Filter oder eine Gruppe, die Objekte enthält!", ActionTitle);
        // Reached on every path: after a successful export, after refusing an empty list, and when
        // no Excel instance was available.
        AcadApp.SetFocusToAutoCAD();
    }

    /// <summary>
    /// Mirrors the Excel export, but Calc cells are addressed 0-based. Title at row 0 column 0,
    /// headings on row 3 from column 1, and data from row 4 produce the same layout as the Excel
    /// sheet (B4 headings, data from row 5).
    /// </summary>
    private void mnuOCalc_Click(object sender, EventArgs e) {
        string ActionTitle = "Details der " + Properties.Version.Name + "-Statistik exportieren";
        if (Current.HasScObjects) {
            object objOOCalc = OOCalc.New();
            if (objOOCalc != null) {
                txtInfo.Text = "Ich exportiere die Liste nach " + OOCalc.ProductName + "...";
                pgProgress.Value = 0;
                pgProgress.Minimum = 0;
                pgProgress.Maximum = 30;
                pgProgress.Visible = true;
                statusBar.Refresh();
                ++pgProgress.Value;

                object objSheet = OOCalc.GetOrCreateSingleWorksheet(objOOCalc, "Detaillierte " + Properties.Version.Name + "-Statistik");

                int iRow = 0;
                int iCol = 1;
                // The 150.0 is a font weight. In the UNO API 150 means bold and 100 normal, which
                // is why CharWeight is set to 100.0 before the data rows are written.
                Hashtable htFormatOptions = OOCalc.FormatOptions(12.0, 150.0);
                ++pgProgress.Value;

                OOCalc.SetCellContent(objSheet, iRow++, 0, "Detaillierte " + Properties.Version.Name + "-Statistik für die Datei " + Docs.CurrentFile, true, htFormatOptions);
                htFormatOptions["CharHeight"] = 10.0;
                ++pgProgress.Value;
                OOCalc.SetCellContent(objSheet, iRow++, 0, "(aktuelles Objektprofil: " + ObjectProfiles.ActiveProfileName + ")", true, htFormatOptions);
                iRow++;

                foreach (string s in new string[] {
                    "Schlüssel", "Handle", "Ist", "Soll", "Bezeichnung", "Abweichende Gebietsbezeichnung", "Länge", "Fläche", "Bereich",
                    "Punkte", "Polygon gültig", "Layer", "Block", "Objektart", "Sichtbar", "Profil", "Inseltyp", "Fläche m. Inseln",
                    "Inseln", "Ident. Flächen", "Liste Inseln", "Liste Ident. Flächen"}) {
                    ++pgProgress.Value;
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, s, true, htFormatOptions);
                }

                ++pgProgress.Value;
                OOCalc.Split(objOOCalc, 0, 90);

                pgProgress.Value = 0;
                pgProgress.Maximum = lstObjectList.Items.Count;
                int iMerk = iRow++;
                htFormatOptions["CharHeight"] = 10.0;
                htFormatOptions["CharWeight"] = 100.0;
                foreach (ListViewItem t in lstObjectList.Items) {
                    ++pgProgress.Value;
                    iCol = 1;

                    ListViewItem.ListViewSubItemCollection subitems = t.SubItems;
                    // Same column mapping and blank-number handling as in the Excel export,
                    // shifted by one because iCol starts at 1 here.
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[0].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[1].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[2].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[3].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[4].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[5].Text, true, htFormatOptions);
                    if (subitems[6].Text != "") OOCalc.SetCellContent(objSheet, iRow, iCol++, Convert.ToNumber(subitems[6].Text), true, htFormatOptions);
                    else iCol++;
                    if (subitems[7].Text != "") OOCalc.SetCellContent(objSheet, iRow, iCol++, Convert.ToNumber(subitems[7].Text), true, htFormatOptions);
                    else iCol++;
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[8].Text, true, htFormatOptions);
                    if (subitems[9].Text != "") OOCalc.SetCellContent(objSheet, iRow, iCol++, Convert.ToNumber(subitems[9].Text), true, htFormatOptions);
                    else iCol++;
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[10].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[11].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[12].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[13].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[14].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[15].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[16].Text, true, htFormatOptions);
                    if (subitems[17].Text != "") OOCalc.SetCellContent(objSheet, iRow, iCol++, Convert.ToNumber(subitems[17].Text), true, htFormatOptions);
                    else iCol++;
                    if (subitems[18].Text != "") OOCalc.SetCellContent(objSheet, iRow, iCol++, Convert.ToNumber(subitems[18].Text), true, htFormatOptions);
                    else iCol++;
                    if (subitems[19].Text != "") OOCalc.SetCellContent(objSheet, iRow, iCol++, Convert.ToNumber(subitems[19].Text), true, htFormatOptions);
                    else iCol++;
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[20].Text, true, htFormatOptions);
                    OOCalc.SetCellContent(objSheet, iRow, iCol++, subitems[21].Text, true, htFormatOptions);
                    iRow++;
                }
                OOCalc.AutoFitColumns(objSheet, 1, 21);

                pgProgress.Visible = false;
                UpdateStatus();

                statusBar.Refresh();
                MsgBox.ShowInfo("Ich habe den Inhalt der " + Properties.Version.Name + "-Statistik erfolgreich nach " + OOCalc.ProductName + " exportiert, " +
                                ScProduct.ScUserName + "!\nSie können die Arbeitsmappe jetzt speichern!", ActionTitle);
            }
        }
        else MsgBox.ShowHint("In der aktuellen Liste gibt es keine Objekte, die ich exportieren könnte, " +
                             ScProduct.ScUserName + "!\nWählen Sie zunächt einen anderen Filter oder eine Gruppe, die Objekte enthält!", ActionTitle);
        AcadApp.SetFocusToAutoCAD();
    }

    /// <summary>
    /// _LastColumn holds the clicked ListView column plus one. For example, clicking column index 2
    /// sets it to 3. Clicking that column again only flips _Ascending, while a new column keeps the
    /// current direction.
    /// </summary>
    private void OnColumnClick(object sender, ColumnClickEventArgs e) {
        // Without a current statistic the click is ignored completely, including the focus change.
        if (Current == null) return;
        if (e.Column + 1 == _LastColumn) _Ascending = !_Ascending;
        else _LastColumn = e.Column + 1;
        // Both the sort column and the direction are written to the product's settings under
        // \ScAnalysis before the objects are re-sorted and the list is rebuilt.
        ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticLastSort", _LastColumn);
        ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticLastOrder", _Ascending ? 1 : 0);
        Current.Objects.Sort(_LastColumn, _Ascending);
        RebuildList();
        AcadApp.SetFocusToAutoCAD();
    }

    private void OnDblClicked(object sender, MouseEventArgs e) {
        // Reacts only to a left double click while at least one row is selected. The hit test then
        // finds the exact row and cell under the cursor.
        if (e.Button == MouseButtons.Left && e.Clicks == 2 && lstObjectList.SelectedItems.Count > 0) {
            ListViewHitTestInfo info = lstObjectList.HitTest(e.Location);
            ListViewItem oItem = info.Item;
            ListViewItem.ListViewSubItem oSubItem = info.SubItem;
            object oObj = null;
            int iSubItem = 0;
            if (oItem != null && (oObj = GetObject(oItem)) != null) {
                // A cell's Tag holds its column number. Tags 20 and 21 are the island list and the
                // identical-area list. For these columns the drawing zooms to the listed objects,
                // and only when the matching count is above zero. Other tags of 20 or more do
                // nothing. A click outside any cell, or on a lower column, zooms to the row's own
                // object.
                if (oSubItem != null && (iSubItem = Convert.ToInt(oSubItem.Tag)) >= 20) {
                    ObjectIdCollection oColl = null;
                    // GetObject returns the row's ObjectId as a boxed object, and Current.Objects
                    // is indexed by that ObjectId.
                    var stsobj = Current.Objects[(Autodesk.AutoCAD.DatabaseServices.ObjectId)oObj];
                    if (iSubItem == 20 && stsobj.NumberIslands > 0) {
                        oColl = Objects.ToObjectIdCollection(stsobj.TextIslands);
                    }
                    else if (iSubItem == 21 && stsobj.NumberIdentical > 0) {
                        oColl = Objects.ToObjectIdCollection(stsobj.TextIdentical);
                    }
                    // The zoom is queued with BeginInvoke so it runs after the mouse event has
                    // finished. IsDisposed is checked first because BeginInvoke cannot be used
                    // once the form's handle is gone.
                    if (oColl != null && oColl.Count > 0)
                        if (!IsDisposed) BeginInvoke(new Action(delegate { View.ZoomToObj(oColl, 1.3, true); }));
                }
                else {
                    if (!IsDisposed) BeginInvoke(new Action(delegate { View.ZoomToObj((Autodesk.AutoCAD.DatabaseServices.ObjectId)oObj, 1.3, true); }));
                }
            }
        }
        // Queued after any zoom request, so the focus returns to AutoCAD only once the zoom has
        // been processed in message order.
        if (!IsDisposed) BeginInvoke(new Action(delegate { AcadApp.SetFocusToAutoCAD(); }));
    }

    private void OnContextOpening(object sender, System.ComponentModel.CancelEventArgs e) {
        // Every context menu item whose type is exactly ToolStripMenuItem is enabled only while
        // rows are selected. The exceptions are select-all, which always stays as it is, and
        // separators or other item types, which are left untouched.
        bool bEnable = lstObjectList.SelectedIndices.Count > 0;
        foreach (ToolStripItem i in mnuListContext.Items)
            if (i.GetType() == typeof(ToolStripMenuItem) && i.Name != "mnuListSelAll")
                i.Enabled = bEnable;
        e.Cancel = false;
    }

    private void OnKeyDown(object sender, KeyEventArgs e) {
        // Shortcuts fire only with Ctrl held down. Letters with an empty case are deliberately
        // swallowed without action. Ctrl+0 to Ctrl+3 on the main key row pass 0 to 3 to SetOvlKey,
        // and numpad digits are not matched.
        if (e.Control)
            switch (e.KeyCode) {
                case Keys.A: mnuEditSelAll_Click(sender, e); break;
                case Keys.B: mnuModClean_Click(sender, e); break;
                case Keys.C: mnuEditCopy_Click(sender, e); break;
                case Keys.D: mnuDataDel_Click(sender, e); break;
                case Keys.E: break;
                case Keys.F: break;
                case Keys.G: mnuDataText_Click(sender, e); break;
                case Keys.H: break;
                case Keys.I: break;
                case Keys.J: break;
                case Keys.K: break;
                case Keys.L: mnuModLayer_Click(sender, e); break;
                case Keys.M: mnuViewError_Click(sender, e); break;
                case Keys.N: break;
                case Keys.O: mnuDataCode_Click(sender, e); break;
                case Keys.P: mnuDataProf_Click(sender, e); break;
                case Keys.Q: break;
                case Keys.R: mnuEditRegen_Click(sender, e); break;
                case Keys.S: mnuModClose_Click(sender, e); break;
                case Keys.T: break;
                case Keys.U: pbRebuild_Click(sender, e); break;
                case Keys.V: mnuModVisible_Click(sender, e); break;
                case Keys.W: mnuEditSelObj_Click(sender, e); break;
                case Keys.X: break;
                case Keys.Y: mnuEditValid_Click(sender, e); break;
                case Keys.D0: SetOvlKey(0); break;
                case Keys.D1: SetOvlKey(1); break;
                case Keys.D2: SetOvlKey(2); break;
                case Keys.D3: SetOvlKey(3); break;
            }
    }

    private void OnMouseUp(object sender, MouseEventArgs e) {
        // Refreshes the status bar after a mouse selection in the list has changed.
        UpdateStatus();
    }

    /// <summary>
    /// Wertet aus, welche Gruppen im Filter selektiert wurde und übermittelt die abgefragten Informationen an die Listendarstellung.
    /// </summary>
    private void OnTreeSelect(object sender, TreeViewEventArgs e) {
        // Every selection, whether made with the mouse, the keyboard or set in code, changes
        // Current.SelectedNode before the list is rebuilt.
        if (Current != null) {
            // "*" stands for the whole list and is kept when no node, or the "*" node, is
            // selected. A root node's name is used as the key directly. A child node's name is
            // combined with its parent's name through ScCode.GetComb.
            string sNode = "*";
            if (e.Node != null && e.Node.Name != "*") {
                if (e.Node.Parent == null) sNode = e.Node.Name;
                else sNode = ScCode.GetComb(e.Node.Parent.Name, e.Node.Name);
            }
            Current.SelectedNode = sNode;
        }
        // The list is rebuilt even when Current is null. Setting _SuppressRebuildList lets code
        // change the tree selection without triggering a rebuild.
        if (!_SuppressRebuildList) RebuildList();
    }

    private void OnMouseDown(object sender, MouseEventArgs e) {
        // On a right click the node under the cursor becomes the selected node, so the tree
        // context commands act on it. The position is stored because the context menu opens later
        // and checks it again.
        if (e.Button == MouseButtons.Right) {
            _TreeMousePos.X = e.X;
            _TreeMousePos.Y = e.Y;
            TreeViewHitTestInfo info = treeStructure.HitTest(e.X, e.Y);
            if (info.Node != null && info.Node != treeStructure.SelectedNode) treeStructure.SelectedNode = info.Node;
        }
    }

    private void OnTreeContextOpening(object sender, System.ComponentModel.CancelEventArgs e) {
        TreeViewHitTestInfo info = treeStructure.HitTest(_TreeMousePos);
        // Suppresses the tree context menu when the right click did not hit a node.
        e.Cancel = info.Node == null;
    }

    private void mnuTreeCode_Click(object sender, EventArgs e) {
        // The tree commands feed GetListItems(false) into the same SetCode, SetProfile and SetNoSc
        // helpers that apply codes, profiles and removal.
        SetCode(GetListItems(false));
    }

    private void mnuTreeProf_Click(object sender, EventArgs e) {
        SetProfile(GetListItems(false));
    }

    private void mnuTreeDel_Click(object sender, EventArgs e) {
        SetNoSc(GetListItems(false));
    }

    private void OnMouseEnter(object sender, EventArgs e) {
        // Visuelles Feedback!
        Type theType = sender.GetType();
        // The types are compared exactly, so only a plain ToolStripButton (which focuses its whole
        // strip) or a plain ListView takes the focus on hover. Subclasses are ignored.
        if (theType == typeof(ToolStripButton)) {
            ToolStripButton theButton = sender as ToolStripButton;
            if (theButton != null && !theButton.Owner.Focused) theButton.Owner.Focus();
        }
        else if (theType == typeof(ListView)) {
            Control theList = sender as Control;
            if (theList != null && !theList.Focused) theList.Focus();
        }
    }

    private void OnMouseOff(object sender, EventArgs e) {
        // Leaving the form clears the palette's KeepFocus flag and then always hands the focus
        // back to AutoCAD.
        if (StatisticPalette.KeepFocus) StatisticPalette.KeepFocus = false;
        AcadApp.SetFocusToAutoCAD();
    }

    private void pbHelp_Click(object sender, EventArgs e) {
        ScHelp.Show(this, "c_SCSTATISTIC");
    }

    private void pbRebuild_Click(object sender, EventArgs e) {
        // If the palette still belongs to the active drawing, it is rebuilt in place. Otherwise it
        // is shown for the drawing that is now active. Each path locks the affected document
        // first, as the AutoCAD API requires when a modeless palette works on a drawing.
        if (Current.AcadDoc == Docs.CurrentDoc) {
            using (Current.AcadDoc.LockDocument()) {
                StatisticPalette.Rebuild(true);
            }
        }
        else {
            using (Docs.CurrentDoc.LockDocument()) {
                StatisticPalette.Show(Docs.CurrentDoc);
            }
        }
        AcadApp.SetFocusToAutoCAD();
    }

    private void OnSetFocus(object sender, EventArgs e) {
        // The ScrollBar text color marks the grey hint text. On the first focus the hint is
        // cleared, and the box switches to normal color, a regular font and upper-case input.
        if (edtSearch.ForeColor == System.Drawing.SystemColors.ScrollBar) {
            edtSearch.Text = "";
            edtSearch.ForeColor = System.Drawing.SystemColors.WindowText;
            edtSearch.Font = new System.Drawing.Font(edtSearch.Font, System.Drawing.FontStyle.Regular);
            edtSearch.CharacterCasing = CharacterCasing.Upper;
        }
        // _FocusOnSearch stays true until the search box loses focus in OnKillFocus.
        _FocusOnSearch = true;
    }

    private void OnKillFocus(object sender, EventArgs e) {
        _FocusOnSearch = false;
    }

    private void edtSearch_KeyPress(object sender, KeyPressEventArgs e) {
        // Enter in the search box starts SelectHandle with the text typed so far.
        if (e.KeyChar == '\r') SelectHandle();
    }

    /// <summary> 
    /// Verwendete Ressourcen bereinigen.
    /// </summary>
    /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
    protected override void Dispose(bool disposing) {
        // Designer-created components are disposed only when called with disposing set to true.
        // The base call runs in every case so the form itself is released.
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
