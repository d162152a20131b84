/*
 * Context-menu handlers for the object list of the statistics panel, each applying one action to
 * the drawing entities behind the selected list rows. A handler usually asks for a value in a
 * modal dialog, then runs its work in a delegate passed to ExecAsTransaction, mapping each row to
 * an ObjectId through GetObject and skipping rows that yield none. Most handlers that write
 * extended data or change layers first unlock any locked layer they meet and relock it after the
 * loop, so the layer lock state ends as it began. After each change, the handler copies updated
 * values from the ScStatisticObj held in Current.Objects into the matching row's sub-items.
 * Deleting rows also sets _HasDeletedObjects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using braraVia.Analyse;
using braraVia.AutoCAD;
using braraVia.SelraTix;
using braraVia.SelraTix.Layouts;
using AutoCADColor = Autodesk.AutoCAD.Colors.Color;
using ScDBRecords = braraVia.Analyse.Statistic;
using View = braraVia.AutoCAD.View;

namespace braraVia.Forms
{
    public partial class StatisticDetails : UserControl
    {
        /// <summary>
        /// Shared handle to the project's generated resource manager, held once for the whole
        /// class.
        /// </summary>
        static readonly System.Resources.ResourceManager ImageResourceManager = braraVia.Properties.Resources.ResourceManager;

        /// <summary>
        /// Zooms the view to the selected objects: a single selection goes through the ObjectId
        /// overload, several go through a collection.
        /// </summary>
        private void buGrundObjOptionsZoom_Click(object sender, EventArgs e)
        {
            // Focus moves to the drawing window before zooming.
            AcadApp.SetFocusToAutoCAD();
            // The single-object branch needs GetObject to yield an ObjectId; if it does not, the
            // else-if branch still runs, because the count is above zero.
            if (lstObjectList.SelectedItems.Count == 1 && GetObject(lstObjectList.SelectedItems[0]) is ObjectId oObj)
            {
                View.ZoomToObj(oObj, 1.3, true);
            }
            else if (lstObjectList.SelectedItems.Count > 0)
            {
                // Rows without an ObjectId are presumably left out of the collection, so the count
                // is checked again before zooming.
                ObjectIdCollection oColl = GetObjects(lstObjectList.SelectedItems);

                if (oColl.Count > 0)
                    View.ZoomToObj(oColl, 1.3, true);
            }
        }

        /// <summary>
        /// Removes the statistic data from the selected entities and drops their rows, for each
        /// entity whose extended data EED.RemoveEED reports as removed.
        /// </summary>
        private void buGrundObjOptionsDelete_Click(object sender, EventArgs e)
        {
            if (lstObjectList.SelectedItems.Count == 0)
                return;

            {
                // Snapshot of the selection, because removing rows from lstObjectList.Items inside
                // the loop also shrinks the live SelectedItems collection.
                List<ListViewItem> lstItems = new List<ListViewItem>();
                foreach (ListViewItem oItem in lstObjectList.SelectedItems)
                    lstItems.Add(oItem);

                ExecAsTransaction(delegate (Transaction _tr) {
                    List<ObjectId> oLayerColl = new List<ObjectId>();
                    List<ObjectId> oLockedLayerColl = new List<ObjectId>();
                    // Walks the snapshot backwards; because it is a copy, the removals below do
                    // not shift its indices.
                    for (int nCnt = lstItems.Count - 1; nCnt >= 0; nCnt--)
                    {
                        ListViewItem oItem = lstItems[nCnt];
                        // Advances the panel's progress bar once per row, whether or not the row
                        // is processed.
                        pgProgress.Value += 1;

                        if (GetObject(oItem) is ObjectId oId)
                        {
                            // Non-entity objects are skipped, and the using block disposes the
                            // entity after its row is handled.
                            if (_tr.GetObject(oId, OpenMode.ForWrite) is Entity oEntity)
                            {
                                using (oEntity)
                                {
                                    // Each layer is looked at only once per run; oLayerColl
                                    // records layers already checked, so a layer holding many
                                    // selected entities is opened only once.
                                    if (!oLayerColl.Contains(oEntity.LayerId))
                                    {
                                        LayerTableRecord oLayer = _tr.GetObject(oEntity.LayerId, OpenMode.ForWrite) as LayerTableRecord;

                                        // A locked layer is unlocked and noted in oLockedLayerColl
                                        // so the loop after this one can relock it.
                                        if (oLayer!.IsLocked)
                                        {
                                            oLayer.IsLocked = false;
                                            oLockedLayerColl.Add(oEntity.LayerId);
                                        }

                                        oLayerColl.Add(oEntity.LayerId);
                                        // Once the lock flag is changed, the layer record is
                                        // downgraded to read and released.
                                        oLayer.DowngradeOpen();
                                        oLayer.Dispose();
                                    }

                                    // Only when the extended data is actually removed is the
                                    // object dropped from Current and its row removed; otherwise
                                    // the row stays listed.
                                    if (EED.RemoveEED(oEntity))
                                    {
                                        // Passes null as the transaction here, unlike
                                        // StyleDelete_Click, which passes the running one.
                                        Current!.Remove(oId, null);
                                        lstObjectList.Items.Remove(oItem);
                                        _HasDeletedObjects = true;
                                    }
                                }
                            }
                        }
                    }
                    // End For

                    foreach (ObjectId oId in oLockedLayerColl)
                    {
                        // Relocks every layer this run unlocked, inside the same transaction as
                        // the edits.
                        LayerTableRecord oLayer = _tr.GetObject(oId, OpenMode.ForWrite) as LayerTableRecord;

                        oLayer.IsLocked = true;
                        oLayer.DowngradeOpen();
                        oLayer.Dispose();
                    }
                });
            }
        }

        /// <summary>
        /// Writes an overlay code, picked in a dialog, as UEBERL extended data onto the selected
        /// polygon objects and shows the text in sub-item 16.
        /// </summary>
        private void UeberlCode_Click(object sender, EventArgs e)
        {
            if (lstObjectList.SelectedItems.Count == 0)
                return;

            string strText;
            using (StatisticUeberlGeomCode oFrm = new StatisticUeberlGeomCode())
            {
                if (oFrm.ShowDialog() != DialogResult.OK)
                    return;
                // The dialog is disposed when the using block ends, so only its chosen code string
                // is kept.
                strText = oFrm.SelectedCode!;
            }

            {
                // Live selection collection; rows are not removed here, so indexing it backwards
                // stays stable.
                ListView.SelectedListViewItemCollection lstItems = lstObjectList.SelectedItems;

                int nKey = 0;
                try
                {
                    // Text that is null or not a whole number throws here, the catch swallows it,
                    // and nKey stays 0; for example, "12" writes "12", but "12a" writes "0".
                    nKey = Int32.Parse(strText);
                }
                catch
                {
                }
                ExecAsTransaction(delegate (Transaction _tr) {
                    List<ObjectId> oLayerColl = new List<ObjectId>();
                    List<ObjectId> oLockedLayerColl = new List<ObjectId>();
                    // One buffer serves every entity: the UEBERL application name followed by the
                    // code as an ASCII string, so each entity gets the same XData.
                    ResultBuffer oRb = new ResultBuffer();
                    oRb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "UEBERL"));
                    oRb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, nKey.ToString()));
                    for (int nCnt = lstItems.Count - 1; nCnt >= 0; nCnt--)
                    {
                        ListViewItem oItem = lstItems[nCnt];
                        pgProgress.Value += 1;

                        if (GetObject(oItem) is ObjectId oId)
                        {
                            ScStatisticObj oObj = Current!.Objects[oId]!;
                            // Only objects with valid ScInfo whose defined and actual geometry are
                            // both polygons are changed; other selected rows are counted on the
                            // progress bar but left alone.
                            if (oObj.ScInfo.IsValid && oObj.ScInfo.GeomDef == GeometryType.GT_POLYGON &&
                                oObj.Geometry.Type == GeometryType.GT_POLYGON)
                            {
                                if (_tr.GetObject(oId, OpenMode.ForWrite) is Entity oEntity)
                                {
                                    if (!oLayerColl.Contains(oEntity.LayerId))
                                    {
                                        LayerTableRecord oLayer = _tr.GetObject(oEntity.LayerId, OpenMode.ForWrite) as LayerTableRecord;

                                        if (oLayer!.IsLocked)
                                        {
                                            oLayer.IsLocked = false;
                                            oLockedLayerColl.Add(oEntity.LayerId);
                                        }

                                        oLayerColl.Add(oEntity.LayerId);
                                        oLayer.DowngradeOpen();
                                        oLayer.Dispose();
                                    }

                                    // Any failure assigning XData is swallowed, so one bad entity
                                    // does not stop the loop, and the sub-item is updated only if
                                    // the assignment succeeded.
                                    try
                                    {
                                        oEntity.XData = oRb;

                                        oItem.SubItems[16].Text = strText;
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        // The finally block releases the entity whether or not the
                                        // write succeeded.
                                        oEntity.Dispose();
                                    }
                                }
                            }
                        }
                    }
                    // End For

                    foreach (ObjectId oId in oLockedLayerColl)
                    {
                        // Relocks the layers unlocked above; the using block disposes each record.
                        using (LayerTableRecord oLayer = _tr.GetObject(oId, OpenMode.ForWrite) as LayerTableRecord)
                        {
                            oLayer.IsLocked = true;
                            oLayer.DowngradeOpen();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Applies a profile and code, picked in a dialog, to the selected objects as SelraTix_OP
        /// and SelraTix_NT extended data.
        /// </summary>
        private void UebstGeomProfile_Click(object sender, EventArgs e)
        {
            if (lstObjectList.SelectedItems.Count == 0)
                return;

            OpPR.GeometryDefinition? oProfInfo;

            using (StatisticUeberlGeomProfile oFrm = new StatisticUeberlGeomProfile())
            {
                if (oFrm.ShowDialog() != DialogResult.OK)
                    return;

                oProfInfo = oFrm.SelectedProfile;
            }

            {
                // Snapshot of the selection taken before the dialog's values are used inside the
                // transaction.
                List<ListViewItem> lstItems = new List<ListViewItem>();
                foreach (ListViewItem oItem in lstObjectList.SelectedItems)
                    lstItems.Add(oItem);

                // The dialog's profile definition is read outside the transaction, and its Profile
                // and Code strings are captured for the delegate.
                string strProf = oProfInfo!.Profile;
                string strCode = oProfInfo!.Code;
                ExecAsTransaction(delegate (Transaction _tr) {
                    List<ObjectId> oLayerColl = new List<ObjectId>();
                    List<ObjectId> oLockedLayerColl = new List<ObjectId>();
                    // The buffer holds the profile under SelraTix_OP followed by the code under
                    // SelraTix_NT.
                    ResultBuffer oRb = new ResultBuffer();
                    oRb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_OP"));
                    oRb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, strProf));
                    ResultBuffer oRbCode = new ResultBuffer();
                    oRb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_NT"));
                    oRb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, strCode));
                    for (int nCnt = lstItems.Count - 1; nCnt >= 0; nCnt--)
                    {
                        ListViewItem oItem = lstItems[nCnt];
                        pgProgress.Value += 1;

                        // An object is rewritten when either its profile or its code differs from
                        // the chosen pair; objects already matching both are skipped.
                        if (GetObject(oItem) is ObjectId oId &&
                            (Current!.Objects[oId]!.ScInfo.Profile != strProf ||
                             Current!.Objects[oId]!.ScInfo.Code != strCode))
                        {
                            if (_tr.GetObject(oId, OpenMode.ForWrite) is Entity oEntity)
                            {
                                if (!oLayerColl.Contains(oEntity.LayerId))
                                {
                                    LayerTableRecord oLayer = _tr.GetObject(oEntity.LayerId, OpenMode.ForWrite) as LayerTableRecord;

                                    if (oLayer!.IsLocked)
                                    {
                                        oLayer.IsLocked = false;
                                        oLockedLayerColl.Add(oEntity.LayerId);
                                    }

                                    oLayerColl.Add(oEntity.LayerId);
                                    oLayer.DowngradeOpen();
                                    oLayer.Dispose();
                                }

                                // Write failures are swallowed per entity, and the entity is
                                // always disposed in the finally block.
                                try
                                {
                                    oEntity.XData = oRb;
                                    oEntity.XData = oRbCode;
                                }
                                catch
                                {
                                }
                                finally
                                {
                                    oEntity.Dispose();
                                }
                            }
                        }
                    }
                    // End For

                    foreach (ObjectId oId in oLockedLayerColl)
                    {
                        using (LayerTableRecord oLayer = _tr.GetObject(oId, OpenMode.ForWrite) as LayerTableRecord)
                        {
                            oLayer.IsLocked = true;
                            oLayer.DowngradeOpen();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Sets a new SelraTix_OP profile on the selected objects.
        /// </summary>
        private void UebstOpPR_Click(object sender, EventArgs e)
        {
            // Nothing happens, and no dialog opens, when no row is selected.
            if (lstObjectList.SelectedItems.Count == 0)
                return;

            string strNewProf;

            using (StatisticUeberlStyleOpPR oFrm = new StatisticUeberlStyleOpPR())
            {
                if (oFrm.ShowDialog() != DialogResult.OK)
                    return;

                // The selected profile is read with the null-forgiving operator, so the dialog is
                // expected to return a value on OK.
                strNewProf = oFrm.SelectedProfile!;
            }

            {
                // Snapshot of the current selection taken before the transaction runs.
                List<ListViewItem> lstItems = new List<ListViewItem>();
                foreach (ListViewItem oItem in lstObjectList.SelectedItems)
                    lstItems.Add(oItem);

                ExecAsTransaction(delegate (Transaction _tr) {
                    List<ObjectId> oLayerColl = new List<ObjectId>();
                    List<ObjectId> oLockedLayerColl = new List<ObjectId>();
                    // Registers the SelraTix_OP application name first, because AutoCAD accepts
                    // extended data only under a name present in the registered-application table.
                    EED.RegApp("SelraTix_OP");
                    ResultBuffer oRb = new ResultBuffer();
                    oRb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_OP"));
                    oRb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, strNewProf));
                    for (int nCnt = lstItems.Count - 1; nCnt >= 0; nCnt--)
                    {
                        ListViewItem oItem = lstItems[nCnt];
                        pgProgress.Value += 1;

                        if (GetObject(oItem) is ObjectId oId)
                        {
                            ScStatisticObj oObj = Current!.Objects[oId]!;
                            // Rewrites objects flagged IsOld even when their profile already
                            // matches; for example, a non-old object with profile "A" is skipped
                            // when "A" is chosen again.
                            if (oObj.ScInfo.IsOld || oObj.ScInfo.Profile != strNewProf)
                            {
                                if (_tr.GetObject(oId, OpenMode.ForWrite) is Entity oEntity)
                                {
                                    if (!oLayerColl.Contains(oEntity.LayerId))
                                    {
                                        LayerTableRecord oLayer = _tr.GetObject(oEntity.LayerId, OpenMode.ForWrite) as LayerTableRecord;

                                        if (oLayer!.IsLocked)
                                        {
                                            oLayer.IsLocked = false;
                                            oLockedLayerColl.Add(oEntity.LayerId);
                                        }

                                        oLayerColl.Add(oEntity.LayerId);
                                        oLayer.DowngradeOpen();
                                        oLayer.Dispose();
                                    }

                                    // A failed XData write leaves the entity unchanged and the
                                    // loop goes on.
                                    try
                                    {
                                        oEntity.XData = oRb;
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        oEntity.Dispose();
                                    }
                                }
                            }
                        }
                    }
                    // End For

                    foreach (ObjectId oId in oLockedLayerColl)
                    {
                        using (LayerTableRecord oLayer = _tr.GetObject(oId, OpenMode.ForWrite) as LayerTableRecord)
                        {
                            oLayer.IsLocked = true;
                            oLayer.DowngradeOpen();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Moves the geometry of each selected object to a layer picked in a dialog, delegating the
        /// change to the geometry's SetLayer.
        /// </summary>
        private void UebstGeomLayer_Click(object sender, EventArgs e)
        {
            // Captured before the dialog opens and iterated live inside the transaction; no rows
            // are removed, so the iteration is not disturbed.
            ListView.SelectedListViewItemCollection oColl = lstObjectList.SelectedItems;
            if (oColl.Count == 0)
                return;

            string strNewLayer;
            using (StatisticUeberlGeomLayer oFrm = new StatisticUeberlGeomLayer())
            {
                if (oFrm.ShowDialog() != DialogResult.OK)
                    return;
                strNewLayer = oFrm.SelectedLayerName!;
            }

            ExecAsTransaction(delegate (Transaction _tr) {
                foreach (ListViewItem oItem in oColl)
                {
                    pgProgress.Value += 1;
                    if (GetObject(oItem) is ObjectId oId)
                    {
                        // Objects missing from Current.Objects are skipped by the null check
                        // below.
                        ScStatisticObj oObj = Current!.Objects[oId]!;

                        if (oObj != null)
                        {
                            // Opens the entity through the geometry's own ObjectId, read-only;
                            // SetLayer receives the transaction and the entity.
                            if (_tr.GetObject(oObj.Geometry.ObjectId, OpenMode.ForRead) is Entity oEnt)
                            {
                                // The layer column, sub-item 11, is refreshed from the geometry
                                // only when SetLayer reports a change.
                                if (oObj.Geometry.SetLayer(_tr, oEnt, strNewLayer))
                                    oItem.SubItems[11].Text = oObj.Geometry.Layer;
                                oEnt.Dispose();
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Moves focus to the drawing and hands the selection to _SelectObjects.
        /// </summary>
        private void UebstGeomZoom_Click(object sender, EventArgs e)
        {
            AcadApp.SetFocusToAutoCAD();
            _SelectObjects();
        }

        /// <summary>
        /// Rechecks the selected polygons after confirmation in StatisticAreaReference, building
        /// error markers while reading errors is turned on.
        /// </summary>
        private void GeometryAreaDo_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection oColl = lstObjectList.SelectedItems;

            if (oColl == null || oColl.Count == 0) return;

            using (StatisticAreaReference oForm = new StatisticAreaReference())
            {
                DialogResult oResult = oForm.ShowDialog();
                // Only the dialog's OK result is used here; it is disposed before any object is
                // processed.
                if (oResult != DialogResult.OK) return;
            }

            ScStatisticObjs oStObjs = Current!.Objects;
            ExecAsTransaction(delegate (Transaction _tr) {
                // Saves the global ReadErrors flag so it can be restored; the flag is forced on
                // only if it was off.
                bool bReadSave = ScDBRecords.ReadErrors;

                if (!bReadSave) ScDBRecords.ReadErrors = true;

                // Old error records are purged and markers initialised before any polygon is
                // updated, so markers from this run start from an empty state.
                ScDBRecords.PurgeOldErrors();
                ScDBRecords.InitMarkers();

                // An AutoCAD progress meter is sized to the selection count and advanced once per
                // row, including rows that are skipped.
                ProgressMeter oMeter = new ProgressMeter();
                oMeter.SetLimit(oColl.Count);
                oMeter.Start("Ich generiere die Fehlermarkierungen...");

                foreach (ListViewItem oItem in oColl)
                {
                    oMeter.MeterProgress();

                    if (GetObject(oItem) is ObjectId oId)
                    {
                        ScStatisticObj oObj = oStObjs[oId]!;
                        // Only polygon geometry whose entity opens as a Curve is updated; Update
                        // receives the curve with true, and sub-item 10 then shows the new
                        // validity text.
                        if (oObj.Geometry is ScStatPolygon)
                        {
                            if (_tr.GetObject(oId, OpenMode.ForRead) is Curve oCurve)
                            {
                                ((ScStatPolygon)oObj.Geometry).Update(oCurve, true);
                                oItem.SubItems[10].Text = oObj.TextValidPolygon;
                                oCurve.Dispose();
                            }
                        }
                    }
                }
                // The meter is stopped and disposed inside the transaction delegate, after the
                // loop.
                oMeter.Stop();
                oMeter.Dispose();

                // Restores the flag only when this method switched it on; if it was already on, it
                // stays on.
                if (!bReadSave) ScDBRecords.ReadErrors = false;

                // Auto-scaling is enabled only when the document has transient markers.
                if (TransientMarkers.HasMarkers(Docs.CurrentDoc))
                    TransientMarkers.SetAutoScale(Docs.CurrentDoc, true);
            });
        }

        /// <summary>
        /// Updates the selected polygons the same way as GeometryAreaDo_Click but without a dialog,
        /// purging old errors or initialising markers.
        /// </summary>
        private void GeometryAreaUndo_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection oColl = lstObjectList.SelectedItems;

            if (oColl == null || oColl.Count == 0) return;

            // The selection is copied into an array and then a list before the transaction runs.
            ListViewItem[] aItems = new ListViewItem[oColl.Count];
            oColl.CopyTo(aItems, 0);
            List<ListViewItem> lstItems = new List<ListViewItem>(aItems);
            ScStatisticObjs oStObjs = Current!.Objects;

            ExecAsTransaction(delegate (Transaction _tr) {
                bool bReadSave = ScDBRecords.ReadErrors;

                // Forces ReadErrors on for the update loop if it was off.
                if (!bReadSave) ScDBRecords.ReadErrors = true;

                foreach (ListViewItem oItem in lstItems)
                {
                    if (GetObject(oItem) is ObjectId oId)
                    {
                        ScStatisticObj oObj = oStObjs[oId]!;
                        if (oObj.Geometry is ScStatPolygon)
                        {
                            // The entity must open as a Curve for Update to run; other entities
                            // are left as they are.
                            if (_tr.GetObject(oId, OpenMode.ForRead) is Curve oCurve)
                            {
                                ((ScStatPolygon)oObj.Geometry).Update(oCurve, true);
                                oItem.SubItems[10].Text = oObj.TextValidPolygon;
                                oCurve.Dispose();
                            }
                        }
                    }
                }

                if (!bReadSave) ReadErrors = false;
            });
        }

        /// <summary>
        /// Applies the geometry's SetVisible to each selected object and shows its new visibility
        /// text in sub-item 14.
        /// </summary>
        private void GeometrySetVisible_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection oColl = lstObjectList.SelectedItems;

            if (oColl == null || oColl.Count == 0)
                return;

            ExecAsTransaction(delegate (Transaction _tr) {
                foreach (ListViewItem oItem in oColl)
                {
                    pgProgress.Value += 1;

                    if (GetObject(oItem) is ObjectId oId)
                    {
                        ScStatisticObj oObj = Current!.Objects[oId]!;
                        if (oObj != null)
                        {
                            // The condition short-circuits: SetVisible runs only for objects that
                            // open as an Entity, and the row and disposal follow only if it
                            // returns true.
                            if (_tr.GetObject(oObj.Geometry.ObjectId, OpenMode.ForRead) is Entity oEnt && oObj.Geometry.SetVisible(_tr, oEnt))
                            {
                                oItem.SubItems[14].Text = oObj.Geometry.TextVisible;

                                oEnt.Dispose();
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Closes selected line geometries through ScStatGeometry.SetClosed and refreshes every row
        /// column that depends on the geometry's shape.
        /// </summary>
        private void UebstGeometryClosed_Click(object sender, EventArgs e)
        {
            // No empty check: with no selection the loop simply does not run inside the
            // transaction.
            ListView.SelectedListViewItemCollection oColl = lstObjectList.SelectedItems;
            ExecAsTransaction(delegate (Transaction _tr) {
                foreach (ListViewItem oLsvItem in oColl)
                {
                    pgProgress.Value += 1;

                    if (GetObject(oLsvItem) is ObjectId oId)
                    {
                        ScStatisticObj oObj = Current!.Objects[oId]!;
                        // Only GT_LINE geometry is passed to SetClosed; other types and objects
                        // missing from Current are skipped.
                        if (oObj != null && oObj.Geometry.Type == GeometryType.GT_LINE &&
                            _tr.GetObject(oObj.Geometry.ObjectId, OpenMode.ForRead) is Entity oEnt &&
                            ScStatGeometry.SetClosed(_tr, oEnt, oObj))
                        {
                            // Closing can change type, length, area, polygon validity, overlap and
                            // island data, so the image key and sub-items 2, 6, 7, 10 and 16 to 21
                            // are all rewritten from the object.
                            oLsvItem.ImageKey = oObj.TextImageKey;
                            oLsvItem.SubItems[2].Text = oObj.TextGeomTypeIs;
                            oLsvItem.SubItems[6].Text = oObj.TextLength;
                            oLsvItem.SubItems[7].Text = oObj.TextArea;
                            oLsvItem.SubItems[10].Text = oObj.TextValidPolygon;
                            oLsvItem.SubItems[16].Text = oObj.TextOvlType;
                            oLsvItem.SubItems[17].Text = oObj.TextAreaReal;
                            oLsvItem.SubItems[18].Text = oObj.TextNumberIslands;
                            oLsvItem.SubItems[19].Text = oObj.TextNumberIdentical;
                            oLsvItem.SubItems[20].Text = oObj.TextIslands;
                            oLsvItem.SubItems[21].Text = oObj.TextIdentical;
                            // The row's background is reset to the window colour after a
                            // successful close.
                            oLsvItem.BackColor = SystemColors.Window;
                            oEnt.Dispose();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Removes the selected objects from the statistics within the running transaction and
        /// drops their rows.
        /// </summary>
        private void StyleDelete_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection oColl = lstObjectList.SelectedItems;
            ExecAsTransaction(delegate (Transaction _tr) {
                // Iterates the live SelectedItems from its last index down, so removing a row,
                // which also leaves the selection, never shifts an index not yet visited; for
                // three selected rows the indices 2, 1, 0 stay valid.
                for (int nCnt = oColl.Count - 1; nCnt >= 0; nCnt--)
                {
                    ListViewItem oItem = oColl[nCnt];
                    pgProgress.Value += 1;
                    if (GetObject(oItem) is ObjectId oId)
                    {
                        // Unlike the extended-data delete above, the removal here does not depend
                        // on any return value.
                        Current!.Remove(oId, _tr);
                        lstObjectList.Items.Remove(oItem);
                        _HasDeletedObjects = true;
                    }
                }
            });
        }

        /// <summary>
        /// Writes fixed UEBERL extended data onto every selected entity and shows the text from
        /// StatisticStyleText in sub-item 16.
        /// </summary>
        private void StyleText_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection oColl = lstObjectList.SelectedItems;
            string strNewText;
            using (StatisticStyleText oFrm = new StatisticStyleText())
            {
                if (oFrm.ShowDialog() != DialogResult.OK)
                    return;
                // Only the dialog's Text property is kept once the dialog is disposed.
                strNewText = oFrm.Text;
            }

            ExecAsTransaction(delegate (Transaction _tr) {
                List<ObjectId> oLayerColl = new List<ObjectId>();
                List<ObjectId> oLockedLayerColl = new List<ObjectId>();
                // The buffer holds the UEBERL application name and the 16-bit integer 3010; the
                // dialog's text is not written into it.
                ResultBuffer oRb = new ResultBuffer();
                oRb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "UEBERL"));
                oRb.Add(new TypedValue((int)DxfCode.ExtendedDataInteger16, 3010));
                for (int nCnt = oColl.Count - 1; nCnt >= 0; nCnt--)
                {
                    ListViewItem oItem = oColl[nCnt];
                    pgProgress.Value += 1;
                    // Both conditions must hold: the row yields an ObjectId and the object opens
                    // for write as an Entity.
                    if (GetObject(oItem) is ObjectId oId && _tr.GetObject(oId, OpenMode.ForWrite) is Entity oEntity)
                    {
                        using (oEntity)
                        {
                            if (!oLayerColl.Contains(oEntity.LayerId))
                            {
                                LayerTableRecord oLayer = _tr.GetObject(oEntity.LayerId, OpenMode.ForWrite) as LayerTableRecord;

                                if (oLayer!.IsLocked)
                                {
                                    oLayer.IsLocked = false;
                                    oLockedLayerColl.Add(oEntity.LayerId);
                                }

                                oLayerColl.Add(oEntity.LayerId);
                                oLayer.DowngradeOpen();
                                oLayer.Dispose();
                            }

                            // The row text changes only when the XData write succeeded; failures
                            // are swallowed.
                            try
                            {
                                oEntity.XData = oRb;

                                oItem.SubItems[16].Text = strNewText;
                            }
                            catch
                            {
                            }
                            finally
                            {
                                oEntity.Dispose();
                            }
                        }
                    }
                }
                // End For

                foreach (ObjectId oId in oLockedLayerColl)
                {
                    using (LayerTableRecord oLayer = _tr.GetObject(oId, OpenMode.ForWrite) as LayerTableRecord)
                    {
                        oLayer.IsLocked = true;
                        oLayer.DowngradeOpen();
                    }
                }
            });
        }

        /// <summary>
        /// Sets the SelraTix_OP profile chosen in StatisticStyleProfile on the selected objects,
        /// the same way as UebstOpPR_Click but reading the live selection by index.
        /// </summary>
        private void StyleChange_Click(object sender, EventArgs e)
        {
            string strNewProf;
            using (StatisticStyleProfile oFrm = new StatisticStyleProfile())
            {
                if (oFrm.ShowDialog() != DialogResult.OK)
                    return;
                strNewProf = oFrm.SelectedProfile!;
            }

            ExecAsTransaction(delegate (Transaction _tr) {
                List<ObjectId> oLayerColl = new List<ObjectId>();
                List<ObjectId> oLockedLayerColl = new List<ObjectId>();
                // The application name is registered before extended data under it is assigned.
                EED.RegApp("SelraTix_OP");
                ResultBuffer oRb = new ResultBuffer();
                oRb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_OP"));
                oRb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, strNewProf));
                // The live selection is indexed on every pass; no rows are removed, so the indices
                // stay valid.
                for (int nCnt = lstObjectList.SelectedItems.Count - 1; nCnt >= 0; nCnt--)
                {
                    ListViewItem oItem = lstObjectList.SelectedItems[nCnt];
                    pgProgress.Value += 1;
                    if (GetObject(oItem) is ObjectId oId)
                    {
                        ScStatisticObj oObj = Current!.Objects[oId]!;
                        // Objects that are not IsOld and already carry the chosen profile are left
                        // alone.
                        if (oObj.ScInfo.IsOld || oObj.ScInfo.Profile != strNewProf)
                        {
                            if (_tr.GetObject(oId, OpenMode.ForWrite) is Entity oEntity)
                            {
                                if (!oLayerColl.Contains(oEntity.LayerId))
                                {
                                    LayerTableRecord oLayer = _tr.GetObject(oEntity.LayerId, OpenMode.ForWrite) as LayerTableRecord;

                                    if (oLayer!.IsLocked)
                                    {
                                        oLayer.IsLocked = false;
                                        oLockedLayerColl.Add(oEntity.LayerId);
                                    }

                                    oLayerColl.Add(oEntity.LayerId);
                                    oLayer.DowngradeOpen();
                                    oLayer.Dispose();
                                }

                                try
                                {
                                    oEntity.XData = oRb;
                                }
                                catch
                                {
                                }
                                finally
                                {
                                    oEntity.Dispose();
                                }
                            }
                        }
                    }
                }
                // End For

                foreach (ObjectId oId in oLockedLayerColl)
                {
                    using (LayerTableRecord oLayer = _tr.GetObject(oId, OpenMode.ForWrite) as LayerTableRecord)
                    {
                        oLayer.IsLocked = true;
                        oLayer.DowngradeOpen();
                    }
                }
            });
        }

        /// <summary>
        /// Applies the profile chosen in StatisticProfiles to each selected 3D body and adds the
        /// body's generated entities to the current space.
        /// </summary>
        private void StyleDistribute_Click(object sender, EventArgs e)
        {
            StatisticProfiles oOptions = new StatisticProfiles();
            if (oOptions.ShowDialog() != DialogResult.OK)
                return;

            ExecAsTransaction(delegate (Transaction _tr) {
                // The current space record is opened for write once, because new entities are
                // appended to it inside the loop.
                BlockTableRecord oControlSpace = _tr.GetObject(NewDocument.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                for (int nCnt = lstObjectList.SelectedItems.Count - 1; nCnt >= 0; nCnt--)
                {
                    ListViewItem oItem = lstObjectList.SelectedItems[nCnt];
                    pgProgress.Value += 1;

                    if (GetObject(oItem) is ObjectId oId)
                    {
                        ScStatisticObj oObj = Current!.Objects[oId]!;

                        if (oObj != null)
                        {
                            // Only ScStat3dBody geometry is handled; any other geometry type makes
                            // the cast yield null and the object is skipped.
                            ScStat3dBody oBody = oObj.Geometry as ScStat3dBody;
                            if (oBody != null)
                            {
                                if (_tr.GetObject(oId, OpenMode.ForRead) is Entity oEntity)
                                {
                                    // The body takes its colour from the existing entity before
                                    // the profile is set; the entity is disposed right after.
                                    using (oEntity)
                                        oBody.SetProfColor(_tr, oEntity);
                                }

                                oBody.SetProfile(_tr, oOptions.Profile);

                                // Each entity that is appended is also registered with
                                // AddNewlyCreatedDBObject, so the transaction takes charge of the
                                // new object.
                                oControlSpace.AppendEntity(oBody.EntityInside);
                                _tr.AddNewlyCreatedDBObject(oBody.EntityInside, true);

                                // EntityBoundary is added only when present, and EntityZ only when
                                // a boundary was added as well.
                                if (oBody.EntityBoundary != null)
                                {
                                    oControlSpace.AppendEntity(oBody.EntityBoundary);
                                    _tr.AddNewlyCreatedDBObject(oBody.EntityBoundary, true);

                                    if (oBody.EntityZ != null)
                                    {
                                        oControlSpace.AppendEntity(oBody.EntityZ);
                                        _tr.AddNewlyCreatedDBObject(oBody.EntityZ, true);
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Applies a model text style chosen in a dialog to the selected objects through
        /// ScStatisticDoc.SetModelTextStyle.
        /// </summary>
        private void StyleModelText_Click(object sender, EventArgs e)
        {
            string strName;

            using (StatisticModelTextStyle oForm = new StatisticModelTextStyle())
            {
                if (oForm.ShowDialog() != DialogResult.OK)
                    return;
                strName = oForm.SelectedStyleName!;
            }

            {
                // The ids are gathered before the transaction, skipping objects flagged IsOld.
                ObjectIdCollection oCol = new ObjectIdCollection();

                for (int nCnt = lstObjectList.SelectedItems.Count - 1; nCnt >= 0; nCnt--)
                {
                    ListViewItem oItem = lstObjectList.SelectedItems[nCnt];
                    pgProgress.Value += 1;

                    if (GetObject(oItem) is ObjectId oId)
                    {
                        ScStatisticObj oObj = Current!.Objects[oId]!;

                        if (!oObj.ScInfo.IsOld)
                            oCol.Add(oId);
                    }
                }

                ExecAsTransaction(delegate (Transaction _tr) {
                    List<ObjectId> oLayerColl = new List<ObjectId>();
                    List<ObjectId> oLockedLayerColl = new List<ObjectId>();
                    // The two lists are replaced by the out parameters, so their initial empty
                    // values are discarded, and the returned layer lists are not used here.
                    ScStatisticDoc.SetModelTextStyle(_tr, oCol, strName, out oLayerColl, out oLockedLayerColl);
                });
            }
        }

        /// <summary>
        /// Moves the text of the selected objects to the X and Y position chosen in
        /// StatisticTextPosition through ScStatisticDoc.SetTextPos.
        /// </summary>
        private void StyleTextPos_Click(object sender, EventArgs e)
        {
            int nXPos;
            int nYPos;
            using (StatisticTextPosition oFrm = new StatisticTextPosition())
            {
                if (oFrm.ShowDialog() != DialogResult.OK)
                    return;
                nXPos = oFrm.XPos;
                nYPos = oFrm.YPos;
            }

            {
                // Only objects that are not IsOld are collected; the progress bar still advances
                // for each selected row.
                ObjectIdCollection oCol = new ObjectIdCollection();

                for (int nCnt = lstObjectList.SelectedItems.Count - 1; nCnt >= 0; nCnt--)
                {
                    ListViewItem oItem = lstObjectList.SelectedItems[nCnt];
                    pgProgress.Value += 1;

                    if (GetObject(oItem) is ObjectId oId)
                    {
                        ScStatisticObj oObj = Current!.Objects[oId]!;

                        if (!oObj.ScInfo.IsOld)
                            oCol.Add(oId);
                    }
                }

                ExecAsTransaction(delegate (Transaction _tr) {
                    // Any exception from SetTextPos is swallowed inside the transaction delegate.
                    try
                    {
                        List<ObjectId> oLayerColl = new List<ObjectId>();
                        List<ObjectId> oLockedLayerColl = new List<ObjectId>();

                        ScStatisticDoc.SetTextPos(_tr, oCol, nXPos, nYPos, out oLayerColl, out oLockedLayerColl);
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Sets the plotting value chosen in StatisticPlotting on the non-old selected objects
        /// through ScStatisticDoc.SetSiNoPlotting.
        /// </summary>
        private void StyleSiNoPlot_Click(object sender, EventArgs e)
        {
            int nPlotting;
            using (StatisticPlotting oFrm = new StatisticPlotting())
            {
                if (oFrm.ShowDialog() != DialogResult.OK)
                    return;
                nPlotting = oFrm.Plotting;
            }

            {
                // The ids are collected outside the transaction, as in the two text-style handlers
                // above.
                ObjectIdCollection oCol = new ObjectIdCollection();

                for (int nCnt = lstObjectList.SelectedItems.Count - 1; nCnt >= 0; nCnt--)
                {
                    ListViewItem oItem = lstObjectList.SelectedItems[nCnt];
                    pgProgress.Value += 1;

                    if (GetObject(oItem) is ObjectId oId)
                    {
                        ScStatisticObj oObj = Current!.Objects[oId]!;

                        if (!oObj.ScInfo.IsOld)
                            oCol.Add(oId);
                    }
                }

                ExecAsTransaction(delegate (Transaction _tr) {
                    List<ObjectId> oLayerColl = new List<ObjectId>();
                    List<ObjectId> oLockedLayerColl = new List<ObjectId>();
                    // The returned layer lists overwrite the local ones and are not read
                    // afterwards.
                    ScStatisticDoc.SetSiNoPlotting(_tr, oCol, nPlotting, out oLayerColl, out oLockedLayerColl);
                });
            }
        }

        /// <summary>
        /// Opens the shared properties window with this control as owner and hands it the current
        /// selection, or, if it is already open, only refreshes its item list.
        /// </summary>
        private void objStylePropertiesAdd_Click(object sender, EventArgs e)
        {
            if (!StatisticProperties.My.IsOpen)
            {
                StatisticProperties.My.ShowEx(this);
                // The window is shown before the item list is assigned.
                ListViewItem[] aItems = new ListViewItem[lstObjectList.SelectedItems.Count];
                lstObjectList.SelectedItems.CopyTo(aItems, 0);
                StatisticProperties.My.ListItems = new List<ListViewItem>(aItems);
            }
            else
                refreshPropertiesAdd();
        }

        /// <summary>
        /// Hands the open properties window an array snapshot of the selected rows; does nothing
        /// when the window is closed.
        /// </summary>
        void refreshPropertiesAdd()
        {
            if (StatisticProperties.My.IsOpen)
            {
                // Copying into an array means later selection changes in the list do not alter the
                // list the window holds, though the row objects themselves are shared.
                ListViewItem[] aItems = new ListViewItem[lstObjectList.SelectedItems.Count];
                lstObjectList.SelectedItems.CopyTo(aItems, 0);
                StatisticProperties.My.ListItems = new List<ListViewItem>(aItems);
            }
        }

        #region FUNCTIONS
        #endregion FUNCTIONS
    }
}
