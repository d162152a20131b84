/*
 * Shows the objects of the current statistic (taken from StatisticPalette) as a tree of profiles
 * with their definitions, next to a list view of the objects under the selected tree node.
 * RebuildTree refills the tree from UsedProfiles and UsedDefinitions and tries to restore the
 * previous selection. RebuildList collects the node's objects through AllOfSelectedNode, drops
 * those outside the active filter and adds one row per object through ListViewAddItem. The bulk
 * actions SetNoSc, SetOvlKey and SetCode lock the drawing, run one transaction over the chosen
 * rows and resolve each row through GetObject, which drops rows whose object was erased and sets
 * _HasDeletedObjects. The flags _SuppressRebuildTree, _SuppressRebuildList, _HasChangedCodes and
 * _ChangedCode control when and how the tree is rebuilt around these steps.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;

using braraVia.Analyse;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.SelraTix;

#endregion

namespace braraVia.Forms
{
    public partial class StatisticDetails : UserControl
    {
        private StatusStrip                  statusBar;
        private ToolStripStatusLabel         txtInfo;
        private ToolStripProgressBar         pgProgress;
        private MenuStrip                    mnuBar;
        private ToolStripMenuItem            mnuEdit;
        private ToolStripMenuItem            mnuEditRegen;
        private ToolStripMenuItem            mnuEditUpdate;
        private ToolStripSeparator           linEdit2;
        private ToolStripMenuItem            mnuEditSel;
        private ToolStripMenuItem            mnuEditCopy;
        private ToolStripMenuItem            mnuMod;
        private ToolStripMenuItem            mnuData;
        private ToolStripMenuItem            mnuDataCode;
        private ToolStripMenuItem            mnuDataProf;
        private ToolStripSeparator           linData1;
        private ToolStripMenuItem            mnuDataText;
        private ToolStripSeparator           linData2;
        private ToolStripMenuItem            mnuDataUeberl0;
        private ToolStripMenuItem            mnuDataUeberl1;
        private ToolStripMenuItem            mnuDataUeberl2;
        private ToolStripMenuItem            mnuDataUeberl3;
        private ToolStripSeparator           linData3;
        private ToolStripMenuItem            mnuDataDel;
        private ToolStripMenuItem            mnuExport;
        private ToolStripMenuItem            mnuText;
        private ToolStripMenuItem            mnuExcel;
        private ToolStripMenuItem            mnuOCalc;
        private ToolStripMenuItem            mnuModLayer;
        private ToolStripMenuItem            mnuModVisible;
        private ToolStripSeparator           linMod1;
        private ToolStripMenuItem            mnuModClean;
        private ToolStripMenuItem            mnuModClose;
        private ToolStripSeparator           linMod2;
        private ToolStripMenuItem            mnuModDel;
        private ToolStripMenuItem            mnuEditIsl;
        private ToolStripMenuItem            mnuEditVal;
        private ToolStripSeparator           linEdit3;
        private ToolStripMenuItem            pbHelp;
        private ToolStripMenuItem            pbRebuild;
        private SplitContainer               splitContainer1;
        private TreeView                     treeStructure;
        private ListView                     lstObjectList;
        private ImageList                    imgList;
        private ToolStripMenuItem            mnuView;
        private ToolStripMenuItem            mnuViewCol;
        private ToolStripMenuItem            mnuEditSelect;
        private ContextMenuStrip             mnuListContext;
        private ToolStripMenuItem            mnuListSelAll;
        private ToolStripSeparator           toolStripSeparator1;
        private ToolStripMenuItem            mnuListCopy;
        private ToolStripMenuItem            mnuListSelObj;
        private ToolStripMenuItem            mnuListEdit;
        private ToolStripMenuItem            mnuListLayer;
        private ToolStripMenuItem            mnuListVisible;
        private ToolStripSeparator           toolStripSeparator2;
        private ToolStripMenuItem            mnuListPlClose;
        private ToolStripSeparator           toolStripSeparator3;
        private ToolStripMenuItem            mnuListDelete;
        private ToolStripMenuItem            mnuListData;
        private ToolStripMenuItem            mnuListTypus;
        private ToolStripSeparator           toolStripSeparator4;
        private ToolStripMenuItem            mnuListDataDel;
        private ContextMenuStrip             mnuTreeContext;
        private ToolStripMenuItem            mnuTreeCode;
        private ToolStripMenuItem            mnuTreeProf;
        private ToolStripSeparator           toolStripSeparator5;
        private ToolStripMenuItem            mnuTreeDel;
        private ToolStripMenuItem            mnuListCode;
        private ToolStripMenuItem            mnuListProf;
        private ToolStripSeparator           toolStripSeparator6;
        private ToolStripMenuItem            mnuListOvl0;
        private ToolStripMenuItem            mnuListOvl1;
        private ToolStripMenuItem            mnuListOvl2;
        private ToolStripMenuItem            mnuListOvl3;
        private ToolStripSeparator           toolStripSeparator7;
        private ToolStripMenuItem            mnuViewBack;
        private ToolStripMenuItem            mnuEditIslands;
        private ToolStripMenuItem            mnuEditValid;
        private ToolStripSeparator           toolStripSeparator8;
        private ToolStripMenuItem            mnuViewError;
        private ToolStripMenuItem            mnuListError;
        private ToolStripMenuItem            mnuListPlClean;
        private ToolStripMenuItem            mnuViewNoError;
        private ToolStripMenuItem            mnuEditAuto;
        private ToolStripMenuItem            mnuEditSonder;
        private ToolStripSeparator           toolStripSeparator9;
        private ToolStripMenuItem            mnuViewFilter;
        private ToolStripMenuItem            mnuViewFilterNone;
        private ToolStripSeparator           toolStripSeparator10;
        private ToolStripMenuItem            mnuViewFilterData;
        private ToolStripMenuItem            mnuViewFilterProfile;
        private ToolStripMenuItem            mnuViewFilterLayout;
        private ToolStripMenuItem            mnuViewFilterOpen;
        private ToolStripMenuItem            mnuViewFilterObject;
        private ToolStripMenuItem            mnuViewFilter2Points;
        private ToolStripMenuItem            mnuViewFilterSmallArea;
        private ToolStripMenuItem            mnuViewFilterSmallLength;
        private ToolStripMenuItem            mnuViewFilterDoubled;
        private ToolStripMenuItem            mnuViewFilterInvalidPolygon;
        private ToolStripDropDownButton      mnuSBFilter;
        private ToolStripMenuItem            mnuSBInvalidPolygon;
        private ToolStripMenuItem            mnuSBDoubled;
        private ToolStripMenuItem            mnuSBSmallLength;
        private ToolStripMenuItem            mnuSBSmallArea;
        private ToolStripMenuItem            mnuSB2Points;
        private ToolStripMenuItem            mnuSBObject;
        private ToolStripMenuItem            mnuSBOpen;
        private ToolStripMenuItem            mnuSBLayout;
        private ToolStripMenuItem            mnuSBProfile;
        private ToolStripMenuItem            mnuSBData;
        private ToolStripSeparator           toolStripSeparator11;
        private ToolStripMenuItem            mnuSBNone;
        private ToolStripTextBox             edtSearch;
        private ToolStripMenuItem            mnuViewFilterTopol;
        private ToolStripMenuItem            mnuSBTopol;

        /// <summary>
        /// Read again from StatisticPalette on each access, so it is null whenever no statistic is
        /// current; callers that use Current! depend on having checked this first.
        /// </summary>
        private Statistic? Current => StatisticPalette.CurrentStatistic;

        /// <summary>
        /// Gathers the objects shown under the selected tree node. No statistic gives an empty
        /// collection; no selection or the "*" root gives every object; a top-level node gives
        /// Objects indexed by its Tag; a child node gives Objects indexed by its parent's Tag and
        /// its own Name.
        /// </summary>
        private ScStatisticObjs AllOfSelectedNode()
        {
            var oStCol = new ScStatisticObjs();
            var oNodeParent = treeStructure.SelectedNode;

            if (Current == null)
                oStCol.Clear();
            else if (oNodeParent == null || oNodeParent.Name == "*")
                oStCol.AddRange(Current.Objects);
            else
            {
                var oNode = oNodeParent.Parent;
                // A node without a parent is a top-level profile node, whose Tag holds the profile
                // id set in RebuildTree.
                if (oNode == null)
                    oStCol.AddRange(Current.Objects[oNodeParent.Tag == null ? null! : oNodeParent.Tag.ToString()!]);
                else
                    oStCol.AddRange(Current.Objects[oNode.Tag == null ? null! : oNode.Tag.ToString()!, oNodeParent.Name]);
            }

            return oStCol;
        }

        /// <summary>
        /// Copies the rows into a new list, either the selected ones or all of them, so that
        /// callers can remove rows from the ListView while looping without changing what they loop
        /// over.
        /// </summary>
        private List<ListViewItem> GetListItems(bool isSelectedOnly = false)
        {
            var lstItems = new List<ListViewItem>();

            if (isSelectedOnly)
            {
                if (lstObjectList.SelectedItems.Count > 0)
                    foreach (ListViewItem oItem in lstObjectList.SelectedItems)
                        lstItems.Add(oItem);
            }
            else
            {
                if (lstObjectList.Items.Count > 0)
                    foreach (ListViewItem oItem in lstObjectList.Items)
                        lstItems.Add(oItem);
            }

            return lstItems;
        }

        /// <summary>
        /// Builds the tree label for a definition. An empty or null Code gives only Typus. A
        /// current definition flagged ProfileNotExist gives Code plus ProfileName. Every other case
        /// gives Code plus Typus, for example Code "A1" with Typus "Tree" gives "A1 - Tree".
        /// </summary>
        private string GetNameForDef(ScStatisticObjDef oDef)
        {
            if (oDef.Code == null || oDef.Code == "")
                return oDef.Typus;
            else
            {
                // ErrorCode is a bit mask, so the flag is tested with a bitwise AND rather than by
                // equality.
                if (!oDef.IsOld && (oDef.ErrorCode & ScCheckErrors.ProfileNotExist) == ScCheckErrors.ProfileNotExist)
                    return oDef.Code + " - " + oDef.ProfileName;
                else
                    return oDef.Code + " - " + oDef.Typus;
            }
        }

        /// <summary>
        /// Returns the row's ObjectId boxed as an object, or null when the Tag is missing, is not
        /// an ObjectId or points to an erased object. An erased object also removes its row through
        /// RemoveObj and sets _HasDeletedObjects, so the bulk actions know they must rebuild the
        /// tree afterwards.
        /// </summary>
        private object? GetObject(ListViewItem oItem)
        {
            object? oResult = null;

            if (oItem.Tag != null)
            {
                var oId = ObjectId.Null;
                // If the Tag is not an ObjectId, the cast throws and is swallowed, so oId stays
                // Null and the row is left in place.
                try
                {
                    oId = (ObjectId)oItem.Tag;
                }
                catch
                {
                }

                if (oId != ObjectId.Null && !Objects.Erased(oId))
                    oResult = oId;
                else if (oId != ObjectId.Null)
                {
                    RemoveObj(oItem);
                    _HasDeletedObjects = true;
                }
            }

            return oResult;
        }

        /// <summary>
        /// Picks the image key for a profile node: a null id gives "Error", an empty id gives
        /// "Unknown", and any other id gives "Profile".
        /// </summary>
        private string GetParentPicture(string strProf)
        {
            if (strProf == null)
                return "Error";
            else if (strProf == "")
                return "Unknown";
            else
                return "Profile";
        }

        /// <summary>
        /// The order of the tests sets the priority. An empty Code wins over validity, and an
        /// invalid definition shows "Unknown" whatever its geometry type. A null Code is not equal
        /// to "", so it is judged by the later tests.
        /// </summary>
        private string GetPicForDef(ScStatisticObjDef oDef)
        {
            if (oDef.Code == "")
                return "Error";
            else if (!oDef.IsValid)
                return "Unknown";
            else if (oDef.GeomDef == GeometryType.Polygon)
                return "Polygon";
            else if (oDef.GeomDef == GeometryType.Polyline)
                return "Polyline";
            else if (oDef.GeomDef == GeometryType.Point)
                return "Point";
            else if (oDef.GeomDef == GeometryType.Folder)
                return "Folder";
            else
                return "Unknown";
        }

        /// <summary>
        /// Adds one row per object and advances the progress bar only while RebuildList has made it
        /// visible. Each column is filled in a fixed order, as the trailing index comments show.
        /// The handle in column 1 is what SelectHandle searches for.
        /// </summary>
        private void ListViewAddItem(ScStatisticObj oObj)
        {
            if (pgProgress.Visible)
                pgProgress.Value += 1;

            var oItem = new ListViewItem(Common.Convert.ToString(oObj.ScInfo.Code, false), oObj.TextImageKey);
            var lviSubs = oItem.SubItems;
            lviSubs.Add(oObj.Geometry.Handle);                   // 1
            lviSubs.Add(oObj.TextGeomTypeIs);                    // 2
            lviSubs.Add(oObj.TextGeomTypeHasToBe);               // 3
            lviSubs.Add(oObj.ScInfo.Typus);                      // 4
            lviSubs.Add(oObj.Geometry.SpecialTypus);             // 5
            lviSubs.Add(oObj.TextLength);                        // 6
            lviSubs.Add(oObj.TextArea);                          // 7
            lviSubs.Add(oObj.Geometry.Layout);                   // 8
            lviSubs.Add(oObj.TextNumberVertices);                // 9
            lviSubs.Add(oObj.TextValidPolygon);                  // 10
            lviSubs.Add(oObj.Geometry.Layer);                    // 11
            lviSubs.Add(oObj.TextBlockName);                     // 12
            lviSubs.Add(oObj.Geometry.ObjName);                  // 13
            lviSubs.Add(oObj.Geometry.TextVisible);              // 14
            lviSubs.Add(oObj.ScInfo.ProfileName);                // 15
            lviSubs.Add(oObj.TextOvlType);                       // 16
            lviSubs.Add(oObj.TextAreaReal);                      // 17
            lviSubs.Add(oObj.TextNumberIslands);                 // 18
            lviSubs.Add(oObj.TextNumberIdentical);               // 19
            var oSub = lviSubs.Add(oObj.TextIslands);            // 20
            // The last two subitems carry their column index in Tag, so code handling a subitem
            // can tell the islands column (20) from the identical-objects column (21).
            oSub.Tag = 20;
            oSub = lviSubs.Add(oObj.TextIdentical);              // 21
            oSub.Tag = 21;

            // The ObjectId kept in Tag is the link back to the drawing, which GetObject and
            // RemoveObj read.
            oItem.Tag = oObj.Geometry.ObjectId;

            if (HighlightErrors)
            {
                // Only the first matching case sets the colour. An invalid or topology-failing
                // object shows salmon even when it is also old, has a negative area or is an
                // invalid polygon.
                if (!oObj.ScInfo.IsValid || !oObj.ValidTopology)
                    oItem.BackColor = Color.Salmon;
                else if (oObj.ScInfo.IsOld)
                    oItem.BackColor = Color.SeaShell;
                else if (oObj.IsNegativeArea)
                    oItem.BackColor = Color.Gold;
                else if (oObj.IsPolygon && !oObj.ValidPolygon)
                    oItem.BackColor = Color.Yellow;
            }

            lstObjectList.Items.Add(oItem);
        }

        /// <summary>
        /// 0x100 is the Windows WM_KEYDOWN message. F5 over the list refills the list, and F5 over
        /// the tree rebuilds the tree and keeps the selection when a statistic exists. Delete over
        /// the list goes through the same handler as the delete menu item. Enter while the search
        /// box has focus jumps to the typed handle. Returning true marks a key as handled. Any
        /// other key refreshes the status and is passed on.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msgWin, Keys keyData)
        {
            if ((msgWin.HWnd == lstObjectList.Handle || msgWin.HWnd == treeStructure.Handle) &&
                 msgWin.Msg == 0x100 && keyData == Keys.F5)
            {
                if (msgWin.HWnd == lstObjectList.Handle)
                    RebuildList();
                else if (Current != null)
                    RebuildTree(true);
                return true;
            }
            else if (msgWin.HWnd == lstObjectList.Handle && msgWin.Msg == 0x100 && keyData == Keys.Delete)
            {
                mnuModDel_Click(lstObjectList, null!);
                return true;
            }
            else if (_FocusOnSearch && msgWin.Msg == 0x100 && keyData == Keys.Enter)
            {
                SelectHandle();
                return true;
            }
            else
            {
                UpdateStatus();
                return base.ProcessCmdKey(ref msgWin, keyData);
            }
        }

        /// <summary>
        /// Clears and refills the tree, then chooses the node to select. When doKeepSelection is
        /// set, the old selection is first stored in strCodeID and strProfileID. The root or no
        /// selection gives "*". A top-level node puts its Name in strCodeID and null in
        /// strProfileID. A child puts its parent's Name in strCodeID and its own Name in
        /// strProfileID.
        /// </summary>
        private void RebuildTree(bool doKeepSelection = false)
        {
            string? strProfileID = "*";
            string? strCodeID    = "";

            TreeNode oNodeParent, oNode = null!;
            if (doKeepSelection)
            {
                oNode = treeStructure.SelectedNode;
                if (oNode == null || oNode.Name == "*")
                    strProfileID = "*";
                else if ((oNodeParent = oNode.Parent!) == null)               // Wurde ein Profil gewählt?
                {
                    strCodeID    = oNode.Name;
                    strProfileID = null;
                }
                else
                {
                    strCodeID    = oNodeParent.Name;
                    strProfileID = oNode.Name;
                    if (!_HasChangedCodes)
                        _SuppressRebuildList = doKeepSelection;
                }
            }
            treeStructure.Nodes.Clear();

            var oNodeAll = treeStructure.Nodes.Add("*", "Alle", "DWG", "DWG");

            foreach (ScStatisticProf oProf in Current!.UsedProfiles!)
            {
                var strPic = GetParentPicture(oProf.Id!);
                // Nodes.Add with a key sets the node's Name. That key is what Nodes[...] looks up
                // later to restore the selection.
                oNode = treeStructure.Nodes.Add(oProf.Id!, oProf.Name, strPic, strPic);
                oNode.Tag = oProf.Id;
                oNode.Name = oProf.Id!;

                // Definitions are grouped per profile id, and each child node is keyed by its
                // definition Code.
                foreach (ScStatisticObjDef oDef in Current.UsedDefinitions![oProf.Id!]!)
                {
                    strPic = GetPicForDef(oDef);
                    oNode.Nodes.Add(oDef.Code!, GetNameForDef(oDef), strPic, strPic);
                }
            }

            // The branches run in order. Without doKeepSelection, or with the root stored, the
            // root "Alle" is selected. Otherwise, after a code change, _ChangedCode[0] and [1]
            // name the profile node and its child. If not, the stored top-level node or the stored
            // parent and child are looked up. The root is the fallback when a lookup finds no
            // node.
            if (!(doKeepSelection && strProfileID != "*") ||
                strProfileID == null && strCodeID == null &&
                !_HasChangedCodes)
                treeStructure.SelectedNode = oNodeAll;
            else if (strProfileID == null && strCodeID == null && _HasChangedCodes &&
                _ChangedCode![0] != null && _ChangedCode![1] != null &&
                (oNodeParent = treeStructure.Nodes[_ChangedCode[0]!]) != null && (oNode = oNodeParent.Nodes[_ChangedCode[1]!]) != null)
                treeStructure.SelectedNode = oNode;
            else if (strCodeID != null && strProfileID == null && (oNodeParent = treeStructure.Nodes[strCodeID]) != null)
                treeStructure.SelectedNode = oNodeParent;
            else if (strCodeID != null && strProfileID != null && (oNodeParent = treeStructure.Nodes[strCodeID]) != null && (oNode = oNodeParent.Nodes[strProfileID]) != null)
                treeStructure.SelectedNode = oNode;
            else if (!_HasChangedCodes && strCodeID != null && (oNodeParent = treeStructure.Nodes[strCodeID]) != null)
                treeStructure.SelectedNode = oNodeParent;
            else if (_HasChangedCodes && _ChangedCode![0] != null && _ChangedCode![1] != null &&
                (oNodeParent = treeStructure.Nodes[_ChangedCode[0]!]) != null && (oNode = oNodeParent.Nodes[_ChangedCode[1]!]) != null)
                treeStructure.SelectedNode = oNode;
            else
                treeStructure.SelectedNode = oNodeAll;

            // Always resets _SuppressRebuildList, including when the caller set it before the
            // call.
            _SuppressRebuildList = false;
        }

        /// <summary>
        /// Refills the list from the selected tree node, narrowed by _LastFilter. Each case removes
        /// what does not match, so case 1 keeps only invalid objects, case 3 keeps only objects off
        /// the "Model" layout, case 4 keeps only objects with invalid topology and case 6 keeps
        /// only Folder geometry. A value of 0, or any value without a case, keeps everything.
        /// </summary>
        private void RebuildList()
        {
            var oStCol = AllOfSelectedNode();

            switch (_LastFilter)
            {
                case 1:
                    oStCol.RemoveAll(oStObj => oStObj.ScInfo.IsValid);
                    break;
                case 2:
                    oStCol.RemoveAll(oStObj => !oStObj.ScInfo.IsOld);                                               // nur veraltete
                    break;
                case 3:
                    oStCol.RemoveAll(oStObj => oStObj.Geometry.Layout == "Model");                                  // die auf Layouts
                    break;
                case 4:
                    oStCol.RemoveAll(oStObj => oStObj.ValidTopology);                                               // die in der Topologie nicht grüne
                    break;
                case 5:
                    oStCol.RemoveAll(oStObj => !oStObj.IsOpenPolygon);                                              // nur offene Polygone
                    break;
                case 6:
                    oStCol.RemoveAll(oStObj => oStObj.Geometry.Type != GeometryType.Folder);
                    break;
                case 7:
                    oStCol.RemoveAll(oStObj => !oStObj.IsTwoVertexPolygon);                                         // nur "2-Punkt-Polygone"
                    break;
                case 8:
                    oStCol.RemoveAll(oStObj => !oStObj.IsTooSmall);                                                 // nur kleine Polygone
                    break;
                case 9:
                    oStCol.RemoveAll(oStObj => !oStObj.IsTooShort);                                                 // nur kurze Polylinien
                    break;
                case 10:
                    oStCol.RemoveAll(oStObj => !oStObj.HasIdenticWitouthOverlay);                                   // Identische ohne Überlagerungskennung
                    break;
                case 11:
                    oStCol.RemoveAll(oStObj => !oStObj.HasPolygonErrors);                                     // Polygonfehler
                    break;
            }

            lstObjectList.Items.Clear();
            if (oStCol.Count > 0)                                                                               // wenn dann doch nichts da ist, dann erst gar keine Liste füllen
            {
                txtInfo.Text              = "Ich fülle die Liste...";
                pgProgress.Visible        = true;
                pgProgress.Value          = 0;
                pgProgress.Maximum        = oStCol.Count;

                // The status bar is redrawn before the loop, so the message and the empty progress
                // bar appear before the possibly long fill. Each ListViewAddItem then adds one
                // step up to Maximum = oStCol.Count.
                statusBar.Refresh();
                oStCol.ForEach(ListViewAddItem);

                pgProgress.Visible = false;
            }

            UpdateStatus();
        }

        /// <summary>
        /// Removes the object from the statistic and its row from the list. Unless a bulk action
        /// has set _SuppressRebuildTree, it rebuilds the tree at once while keeping the selection,
        /// with _SuppressRebuildList held for that rebuild. The bulk actions instead rebuild once
        /// after their loop.
        /// </summary>
        private void RemoveObj(ListViewItem oItem)
        {
            var oId = (ObjectId)oItem.Tag!;
            Current!.Remove(oId, null!);
            lstObjectList.Items.Remove(oItem);

            if (!_SuppressRebuildTree)
            {
                _SuppressRebuildList = true;
                RebuildTree(true);
                _SuppressRebuildList = false;

                UpdateStatus();
            }

            // Focus goes back to AutoCAD in both cases.
            AcadApp.SetFocusToAutoCAD();
        }

        /// <summary>
        /// Scrolls to the selected row with the lowest index. nCount serves as the starting value
        /// that any real index undercuts, so selected indices 7, 3 and 12 scroll row 3 into view.
        /// </summary>
        private void ScrollToSelected()
        {
            int nCount = lstObjectList.Items.Count;
            if (nCount > 0 && lstObjectList.SelectedItems.Count > 0)
            {
                int nItemIndex = nCount;
                foreach (int nIndex in lstObjectList.SelectedIndices)
                    if (nIndex < nItemIndex)
                        nItemIndex = nIndex;

                if (nItemIndex < nCount)
                    lstObjectList.Items[nItemIndex].EnsureVisible();
            }
        }

        /// <summary>
        /// The typed handle is trimmed and upper-cased, so " 2a3f " matches "2A3F". It is checked
        /// first against every object of the statistic and then against column 1 of the rows shown
        /// now. This way the user learns whether the object is missing from the statistic or only
        /// hidden by the node or filter.
        /// </summary>
        private void SelectHandle()
        {
            var strHandle   = edtSearch.Text.Trim().ToUpper();
            if (strHandle != "")
            {
                var oObj = Current!.Objects.Cast<ScStatisticObj>().Where(oItem => oItem.Geometry.Handle == strHandle).FirstOrDefault();
                if (oObj != null)
                {
                    var oItem = lstObjectList.Items.Cast<ListViewItem>().Where(oItem => oItem.SubItems[1].Text == strHandle).FirstOrDefault();
                    if (oItem != null)
                    {
                        // Clearing all other rows first leaves exactly the found row selected.
                        foreach (ListViewItem oOtherItem in lstObjectList.Items)
                            if (oOtherItem == oItem)
                                oItem.Selected = true;
                            else
                                oOtherItem.Selected = false;
                        lstObjectList.Select();
                        ScrollToSelected();
                        UpdateStatus();
                    }
                    else
                        MsgBox.ShowHint("Das Objekt mit dem angegebenen Handle wird in der aktuellen Liste nicht angezeigt, " + ScProduct.ScUserName + "!" + 
                                         "\nIch kann es nur in der Liste hervorheben, wenn Sie einen anderen Filter aktivieren, z.B. in der Baumstruktur den Eintrag \"Alle\" und " +
                                         "\nin der Liste der Filter \"Alle anzeigen\"", "");

                    // The zoom runs only when the row exists and its object is not erased.
                    // GetObject removes the row if the object was erased. The factor 1.3 is passed
                    // to ZoomToObj.
                    if (oItem != null && GetObject(oItem) is ObjectId oId)
                        AutoCAD.View.ZoomToObj(oId, 1.3, true);
                }
                else
                    MsgBox.ShowError("In der aktuellen Statistik gibt es kein Objekt mit dem angegebenen Handle, " + ScProduct.ScUserName + "!", "");
            }
        }

        /// <summary>
        /// After a confirmation, removes the attribute data from the objects of the given rows; the
        /// geometries stay in the drawing. With an empty list it only reports that nothing is
        /// selected.
        /// </summary>
        private void SetNoSc(List<ListViewItem> lstItems)
        {
            if (lstItems.Count > 0 &&
                 MsgBox.Ask("Wollen Sie wirklich von den gewählten " + Properties.Version.Name + "-Objekten die Sachinformationen entfernen?" +
                                                             "\nHinweis: die Geometrien bleiben in der Zeichnung erhalten!", Properties.Version.Name + "-Sachdaten entfernen", true))
            {
                txtInfo.Text       = "Ich entferne die Sachdaten von den gewählten Objekten ...";
                pgProgress.Minimum = 0;
                pgProgress.Value   = 0;
                pgProgress.Maximum = lstItems.Count;
                pgProgress.Visible = true;

                object? oId = null;
                // With the tree rebuild suppressed, an erased row found by GetObject is only
                // removed from the list inside the loop. The tree is then rebuilt once after the
                // loop, and only if such a row was met.
                _SuppressRebuildTree = true;
                _HasDeletedObjects   = false;
                // The document is locked around the transaction because AutoCAD requires a lock
                // for database changes made from a modeless palette.
                using (Docs.CurrentDoc.LockDocument())
                {
                    TransactionHelper.Run(oTr =>
                    {
                        int nCount = lstItems.Count;

                        for (int nI = 0; nI < nCount; nI++)
                        {
                            oId = this.GetObject(lstItems[nI]);
                            if (oId != null)
                            {
                                ScObj.ObjRemove((ObjectId)oId!, true, true);
                            }

                            pgProgress.PerformStep();
                        }
                    });
                }

                // Rebuilding while _SuppressRebuildList is held keeps the current list rows, since
                // erased rows were already removed one by one.
                if (_HasDeletedObjects)
                {
                    _SuppressRebuildList = true;
                    RebuildTree(true);
                    _SuppressRebuildList = false;
                }
                _SuppressRebuildTree = false;
                _HasDeletedObjects   = false;

                pgProgress.Value   = 0;
                pgProgress.Visible = false;
                UpdateStatus();
            }
            else if (lstItems.Count == 0)
                ShowNoSelected();
            AcadApp.SetFocusToAutoCAD();
        }

        /// <summary>
        /// Sets overlay key nKey on the selected items. This works on a copy of the SelectedItems
        /// collection, so GetObject can remove an erased item during the loop without shifting
        /// the remaining items.
        /// </summary>
        private void SetOvlKey(int nKey)
        {
            // Overlay keys run in the same pattern as SetNoSc. An empty selection only reports
            // that nothing is selected, and there is no confirmation step.
            var lstItems = GetListItems(true);

            if (lstItems.Count > 0)
            {
                var strText        = ScObj.GetOvlText(nKey);
                txtInfo.Text       = "Ich den weise gewählten Objekten die Kennung \"" + strText + "\" zu ...";
                pgProgress.Minimum = 0;
                pgProgress.Value   = 0;
                pgProgress.Maximum = lstItems.Count;
                pgProgress.Visible = true;

                object? oId = null;
                _SuppressRebuildTree = true;
                _HasDeletedObjects   = false;
                using (Docs.CurrentDoc.LockDocument())
                {
                    TransactionHelper.Run(oTr =>
                    {
                        int nCount = lstItems.Count;

                        for (int nI = 0; nI < nCount; nI++)
                        {
                            oId = this.GetObject(lstItems[nI]);
                            if (oId != null)
                                {
                                ScObj.SetOverlay((ObjectId)oId!, true, true, false, nKey);
                                }

                            pgProgress.PerformStep();
                        }
                    });
                }
                // As in SetNoSc, the tree is rebuilt only when erased rows were dropped during the
                // loop.
                if (_HasDeletedObjects)
                {
                    _SuppressRebuildList = true;
                    RebuildTree(true);
                    _SuppressRebuildList = false;
                }
                _SuppressRebuildTree = false;
                _HasDeletedObjects   = false;

                pgProgress.Value   = 0;
                pgProgress.Visible = false;
                UpdateStatus();
            }
            else
                ShowNoSelected();
            AcadApp.SetFocusToAutoCAD();
        }

        /// <summary>
        /// Assigns a new profile and code to the objects of the given rows. The chooser is preset
        /// from the first row's definition when its object still exists, and from the active
        /// profile otherwise. SelectObject must return a two-element array of profile then code.
        /// Null or any other length counts as cancelled and changes nothing.
        /// </summary>
        private void SetCode(List<ListViewItem> lstItems)
        {
            if (lstItems.Count > 0)
            {
                var oId    = this.GetObject(lstItems[0]);
                var strProf = default(string)!;
                var strCode = default(string);
                if (oId != null)
                {
                    var oDef = Current!.Objects[(ObjectId)oId!].ScInfo!;
                    strProf = oDef.Profile!;
                    strCode = oDef.Code!;
                }
                else
                    strProf = ObjectProfiles.ActiveProfileID!;

                var strInfo = ObjectManager.SelectObject(strProf, strCode!, GeometryType.Unknown);
                if (strInfo != null && strInfo.Length == 2)
                {
                    txtInfo.Text       = "Ich tausche die " + Properties.Version.Name + "-Objektdaten ...";
                    strProf            = strInfo[0]!;
                    strCode            = strInfo[1];
                    pgProgress.Minimum = 0;
                    pgProgress.Value   = 0;
                    pgProgress.Maximum = lstItems.Count;
                    pgProgress.Visible = true;

                    oId = null;
                    using (Docs.CurrentDoc.LockDocument())
                    {
                        TransactionHelper.Run(oTr =>
                        {
                            int nCount = lstItems.Count;

                            for (int nI = 0; nI < nCount; nI++)
                            {
                                oId = GetObject(lstItems[nI]);
                                if (oId != null)
                                    {
                                    ScObj.SetObjectData((ObjectId)oId!, strProf, strCode, false);
                                    }
                                pgProgress.PerformStep();
                            }
                        });
                    }
                    // These flags are reset directly because _SuppressRebuildTree is not set here;
                    // every row GetObject dropped has already rebuilt the tree through RemoveObj.
                    _HasDeletedObjects   = false;
                    _SuppressRebuildList = false;
                    _SuppressRebuildTree = false;

                    pgProgress.Value   = 0;
                    pgProgress.Visible = false;
                    // The rebuild runs while _HasChangedCodes and _ChangedCode are set.
                    // RebuildTree reads them to select the profile node _ChangedCode[0] and its
                    // child _ChangedCode[1]. The flag is cleared right after the rebuild.
                    _HasChangedCodes   = true;
                    _ChangedCode       = strInfo;
                    pbRebuild_Click(null!, null!);
                    _HasChangedCodes   = false;
                }
            }
            else
                ShowNoSelected();
            AcadApp.SetFocusToAutoCAD();
        }
    }
}
