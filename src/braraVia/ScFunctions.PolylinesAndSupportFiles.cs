/*
 * Exposes AutoLISP functions that inspect and act on polylines and other curves, read shape names
 * from SHX files, set the AutoCAD caption, and list support paths, hatch patterns and linetypes.
 * Each function first logs its arguments with WriteLog. It then matches the ResultBuffer against a
 * fixed set of argument shapes by element count and LISP type code, and answers nil (null or
 * false) when no shape fits. Drawing objects are opened read-only inside TransactionHelper.Run
 * delegates, and results leave the delegate through captured locals such as resultCollector,
 * isClockwise or oRet. Lists for LISP are built in a TypedValueCollection bracketed by
 * AddListBegin and AddListEnd, then converted with ToResultBuffer.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.LayerManager;
using LayerEntry = Autodesk.AutoCAD.LayerManager.LayerEntry;
using Autodesk.AutoCAD.Windows;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Resources;
using braraVia;
using braraVia.AutoCAD;
using braraVia.ProjProject;
using braraVia.DIB;
using braraVia.Common;

#pragma warning disable 1591

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        #region Polyline/Polygon/Pline

        /// <summary>
        /// Dispatches on five argument shapes: entity alone, entity with start and end, entity with
        /// start, end and mid point, entity with start, end and a short direction code, or entity
        /// with T. The two four-element forms are told apart only by the type code of the fourth
        /// value (Point3d versus Int16), so their order in the chain does not matter. Arguments
        /// that match no shape fall through to an empty collection.
        /// </summary>
        [LispFunction("polyline_getsegments")]
        public static ResultBuffer LispScPolylineGetSegments(ResultBuffer rb)
        {
            WriteLog("polyline_getsegments", rb);
            if (rb == null) return null;
            var resultCollector = new TypedValueCollection();
            var tvArr = rb.AsArray();
            var iValCount = tvArr.Length;
            // The entity-only form builds the segment collection from the ObjectId itself rather
            // than from an opened Curve, but it still runs inside a transaction.
            if (iValCount == 1 && tvArr[0].TypeCode == (short)LispDataType.ObjectId)  //Entity Name
            {
                ObjectId nObj = (ObjectId)tvArr[0].Value;
                // The Erased check skips the transaction entirely, so an erased entity yields an
                // empty result instead of an open failure.
                if (!Objects.Erased(nObj)) TransactionHelper.Run(delegate(Transaction tr)
                {
                    resultCollector.AddRange(new PlineSegmentCollection(nObj).AsList());
                });
            }
            else if (iValCount == 3 && tvArr[0].TypeCode == (short)LispDataType.ObjectId && tvArr[1].TypeCode == (short)LispDataType.Point3d && tvArr[2].TypeCode == (short)LispDataType.Point3d)
            //Entity Name, Start, End
            {
                ObjectId nObj = (ObjectId)tvArr[0].Value;
                Point3d ptStart, ptEnd;
                ptStart = (Point3d)tvArr[1].Value;
                ptEnd = (Point3d)tvArr[2].Value;
                if (!Objects.Erased(nObj)) TransactionHelper.Run(delegate(Transaction tr)
                {
                    // The cast with as lets non-curve entities pass silently; they add nothing to
                    // the result.
                    Curve cCurve = tr.GetObject(nObj, OpenMode.ForRead) as Curve;
                    if (cCurve != null)
                    {
                        PlineSegmentCollection pColl = new PlineSegmentCollection(cCurve).GetSegments(ptStart, ptEnd);
                        resultCollector.AddRange(pColl.AsList());
                        // Clear is called only after AsList has copied the segments into
                        // resultCollector. Moving it earlier would lose the segment data.
                        pColl.Clear();
                    }
                });
            }
            else if (iValCount == 4 && tvArr[0].TypeCode == (short)LispDataType.ObjectId && tvArr[1].TypeCode == (short)LispDataType.Point3d && tvArr[2].TypeCode == (short)LispDataType.Point3d && tvArr[3].TypeCode == (short)LispDataType.Point3d) //Entity Name, Start, End, Mid
            {
                ObjectId nObj = (ObjectId)tvArr[0].Value;
                Point3d ptStart, ptEnd, ptMid;
                ptStart = (Point3d)tvArr[1].Value;
                ptEnd = (Point3d)tvArr[2].Value;
                ptMid = (Point3d)tvArr[3].Value;
                if (!Objects.Erased(nObj)) TransactionHelper.Run(delegate(Transaction tr)
                {
                    Curve cCurve = tr.GetObject(nObj, OpenMode.ForRead) as Curve;
                    if (cCurve != null)
                    {
                        PlineSegmentCollection pColl = new PlineSegmentCollection(cCurve).GetSegments(ptStart, ptEnd, ptMid);
                        resultCollector.AddRange(pColl.AsList());
                        pColl.Clear();
                    }
                });
            }
            else if (iValCount == 4 && tvArr[0].TypeCode == (short)LispDataType.ObjectId && tvArr[1].TypeCode == (short)LispDataType.Point3d && tvArr[2].TypeCode == (short)LispDataType.Point3d && tvArr[3].TypeCode == (short)LispDataType.Int16) //Entity Name, Start, End, Direction
            {
                ObjectId nObj = (ObjectId)tvArr[0].Value;
                Point3d ptStart, ptEnd;
                ptStart = (Point3d)tvArr[1].Value;
                ptEnd = (Point3d)tvArr[2].Value;
                // The direction arrives as a LISP short (Int16) and is widened to int for
                // GetSegments.
                int nDir = (short)tvArr[3].Value;
                if (!Objects.Erased(nObj)) TransactionHelper.Run(delegate(Transaction tr)
                {
                    Curve cCurve = tr.GetObject(nObj, OpenMode.ForRead) as Curve;
                    if (cCurve != null)
                    {
                        PlineSegmentCollection pColl = new PlineSegmentCollection(cCurve).GetSegments(ptStart, ptEnd, nDir);
                        resultCollector.AddRange(pColl.AsList());
                        pColl.Clear();
                    }
                });
            }
            else if (iValCount == 2 && tvArr[0].TypeCode == (short)LispDataType.ObjectId && tvArr[1].TypeCode == (short)LispDataType.T_atom) //Entity Name, Flat
            {
                ObjectId nObj = (ObjectId)tvArr[0].Value;
                // The T atom only selects this branch; its value is not read. The whole curve is
                // returned, like the entity-only form, but built from the opened Curve.
                if (!Objects.Erased(nObj)) TransactionHelper.Run(delegate(Transaction tr)
                {
                    Curve cCurve = tr.GetObject(nObj, OpenMode.ForRead) as Curve;
                    if (cCurve != null)
                        resultCollector.AddRange(
                            new PlineSegmentCollection(cCurve).AsList());
                });
            }
            // Whichever branch ran, resultCollector holds only what the delegates added, so an
            // unmatched call still returns a buffer, just an empty one.
            return resultCollector.ToResultBuffer();
        }

        /// <summary>
        /// Argument order is free: the first ObjectId and the first Point3d anywhere in the buffer
        /// are taken, and any other values are ignored.
        /// </summary>
        [LispFunction("polyline_insertpoint")]
        public static ResultBuffer LispScPolylineInsertPoint(ResultBuffer rb) // EntityName [Point3d.TopLeft] [Flatness]
        {
            WriteLog("polyline_insertpoint", rb);
            var nObj = ObjectId.Null;
            Point3d? ptStart = null;
            if (rb != null)
            {
                var coll = new TypedValueCollection(rb);
                if (coll.Any(a => a.IsTypeOf(LispDataType.ObjectId)))
                {
                    nObj = (ObjectId)coll
                        .First(a => a.IsTypeOf(LispDataType.ObjectId))
                        .Value;
                    // Only lightweight polylines (DXF name LWPOLYLINE) are accepted; any other
                    // entity prints the class name and ends the call before anything is inserted.
                    if (nObj.ObjectClass.DxfName != "LWPOLYLINE")
                    { Docs.CurrentEd.WriteMessage(string.Format("\r\nObjekt ist keine Polylnie: {0}", nObj.ObjectClass.Name)); return null; }
                }
                // ptStart stays null when no point is passed, and that null is forwarded to
                // InsertOnCurve.
                if (coll.Any(a => a.IsTypeOf(LispDataType.Point3d))) ptStart = (Point3d)coll
                    .First(a => a.IsTypeOf(LispDataType.Point3d))
                    .Value;
                Pline.InsertOnCurve(nObj, ptStart);
            }
            // The function always answers nil to LISP, whether or not a point was inserted.
            return null;
        }

        /// <summary>
        /// Accepts either one entity name or a quoted point list. For (list '(0 0) '(1 0) '(1 1))
        /// the buffer holds five values: ListBegin, three points, ListEnd. The loop then reads
        /// indices 1 to 3.
        /// </summary>
        [LispFunction("polyline_isclockwise")]
        public static bool LispScPolylineIsClockwise(ResultBuffer rb) // EntityName
        {
            WriteLog("polyline_isclockwise", rb);
            bool isClockwise = false;
            if (rb != null)
            {
                var arrVals = rb.AsArray();
                int iValCount = arrVals.Length;
                // For the entity form the opened object must be a Curve; anything else leaves
                // isClockwise at false.
                if (iValCount == 1 && arrVals[0].TypeCode == (short)LispDataType.ObjectId) //Entity Name
                    TransactionHelper.Run(tr => {
                        Curve curve = tr.GetObject((ObjectId)arrVals[0].Value, OpenMode.ForRead) as Curve;
                        if (curve != null)
                        {
                            isClockwise = Pline.IsClockwise(curve);
                            curve.Dispose();
                        }
                    });
                else if (iValCount > 2 &&
                         arrVals[0].TypeCode == (short)LispDataType.ListBegin &&
                         arrVals[iValCount - 1].TypeCode == (short)LispDataType.ListEnd)
                {
                    bool ok = true;
                    Point3dCollection coll = new Point3dCollection();
                    for (int i = 1; i < iValCount - 1; i++)
                    {
                        TypedValue tvl = arrVals[i];
                        // 2D points are lifted to 3D with To3d so that both point kinds can share
                        // one Point3dCollection.
                        if (tvl.TypeCode == (short)LispDataType.Point2d)
                            coll.Add(((Point2d)tvl.Value).To3d());
                        else if (tvl.TypeCode == (short)LispDataType.Point3d)
                            coll.Add((Point3d)tvl.Value);
                        else { ok = false; break; }
                    }
                    if (ok) isClockwise = Points.IsClockwise(coll);
                }
            }
            return isClockwise;
        }

        /// <summary>
        /// Argument forms: a selection set; a selection set and a text in either order; a leading
        /// text followed by entity names; or entity names with an optional trailing text. It
        /// returns the ObjectId of the curve picked on screen, or nil.
        /// </summary>
        [LispFunction("polyline_select")]
        public static object LispScPolylineSelect(ResultBuffer rb) // Selectionset, << Curve >>, String Highlight
        {
            // Rueckgabe: nObj|null
            WriteLog("polyline_select", rb);
            if (rb == null) return null;
            object oRet = null;
            TypedValue[] tvArr = rb.AsArray();
            List<ObjectId> lstObj = new List<ObjectId>();
            string strKeywords = "";
            // The single-selection-set form sets no keywords, so strKeywords keeps its empty
            // default.
            if (
                tvArr.Length == 1 && //Selectionset
                tvArr[0].TypeCode == (short)LispDataType.SelectionSet)
                lstObj = ((SelectionSet)tvArr[0].Value).GetObjectIds().ToList();
            else if (tvArr.Length == 2 &&
                (
                (tvArr[0].TypeCode == (short)LispDataType.SelectionSet && tvArr[1].TypeCode == (short)LispDataType.Text)
                || (tvArr[1].TypeCode == (short)LispDataType.SelectionSet && tvArr[0].TypeCode == (short)LispDataType.Text)))
            //Selectionset, String Highlight
            {
                // i0 is the index of the selection set, and the text sits at the other index. For
                // ("abc" ss) tvArr[0] is Text, so i0 is 1 and the keywords come from index 0.
                var i0 = tvArr[0].TypeCode == (short)LispDataType.SelectionSet ? 0 : 1;
                lstObj = ((SelectionSet)tvArr[i0].Value).GetObjectIds().ToList();
                strKeywords = tvArr[i0 == 1 ? 0 : 1].Value.ToString();
            }
            else if (tvArr[0].TypeCode == (short)LispDataType.Text) //String Highlight, << Curve >
            {
                strKeywords = tvArr[0].Value.ToString();
                // Start index 1 steps past the leading text at index 0.
                lstObj = tvArr.GetObjectIds(1).ToList();
            }
            else
            {
                lstObj = tvArr.GetObjectIds(0).ToList();
                // The last element is taken as the text only when its type is Text; otherwise
                // every element is handed to GetObjectIds.
                if (tvArr[tvArr.Length - 1].TypeCode == (short)LispDataType.Text)
                    strKeywords = tvArr[tvArr.Length - 1].Value.ToString();
            }
            if (lstObj.Count > 0)
            {
                // The document lock spans the filtering, the opening of the curves and the
                // on-screen selection, so all of them run under one lock.
                using (Docs.CurrentDoc.LockDocument())
                {
                    // Only ids that PlineSegmentCollection.Applicable accepts are offered for
                    // selection; when none remain, no transaction runs and the result is nil.
                    lstObj = lstObj
                        .FindAll(nObj => PlineSegmentCollection.Applicable(nObj));
                    if (lstObj != null && lstObj.Count > 0)
                        TransactionHelper.Run(delegate(Transaction tr)
                        {
                            // Liste mit Curves erstellen...
                            List<Curve> lstCurve = new List<Curve>();
                            foreach (ObjectId nObj in lstObj)
                            {
                                Curve oItem = tr.GetObject(nObj, OpenMode.ForRead) as Curve;
                                if (oItem != null) lstCurve.Add(oItem);
                            }
                            // The ObjectId is read from the chosen curve before the loop below
                            // disposes every curve, including the chosen one.
                            Curve oCurveRet = Pline.SelectOnScreen(lstCurve,
                                "\nWählen Sie ein Objekt: ");
                            if (oCurveRet != null)
                                oRet = oCurveRet.ObjectId;
                            // Jedes Curve-Objekt muss freigegeben werden...
                            lstCurve.ForEach(delegate(Curve oItem) { oItem.Dispose(); });
                            lstCurve.Clear();
                        });
                }
            }
            return oRet;
        }

        /// <summary>
        /// Two forms: one entity name returns a LISP list of problem points, and a bracketed list
        /// of entity names places error markers in the drawing and returns T.
        /// </summary>
        [LispFunction("polyline_showerrors")]
        public static object LispScPolylineShowErrors(ResultBuffer rb) // EntityName|ObjectIdCollection
        {
            ObjectId nObj = ObjectId.Null;
            object oVal;
            WriteLog("polyline_showerrors", rb);
            // GetItemValue with LispDataType.ObjectId yields null when the single value is not an
            // entity name, and that sends the call past this branch.
            if (rb != null && rb.Count() == 1 &&
                (oVal = rb.GetItemValue(0, LispDataType.ObjectId)) != null)
            {
                TypedValueCollection coll = new TypedValueCollection();
                TransactionHelper.Run(delegate(Transaction tr)
                {
                    Curve oCurve = tr.GetObject((ObjectId)oVal, OpenMode.ForRead)
                        as Curve;
                    if (oCurve != null)
                    {
                        PlineErrorData eData = Pline.ShowErrors(oCurve);
                        // Doubled points come first, then self-intersection points, in one flat
                        // list with no separator. A caller cannot tell the two kinds apart by
                        // position alone.
                        coll.AddListBegin();
                        foreach (Point3d ptDlbl in eData.ListOfDoubledPoints)
                            coll.Add(ptDlbl.ToTypedValue());
                        foreach (Point3d ptSint in eData.ListOfSelfIntersectionPoints)
                            coll.Add(ptSint.ToTypedValue());
                        coll.AddListEnd();
                        oCurve.Dispose();
                    }
                });
                return coll.ToResultBuffer();
            }
            else if (rb != null && rb.Count() > 2)
            {
                var tvArr = rb.AsArray();
                if (tvArr[0].TypeCode == (short)LispDataType.ListBegin &&
                    tvArr[tvArr.Length - 1].TypeCode == (short)LispDataType.ListEnd)
                {
                    ObjectIdCollection lstObj = new ObjectIdCollection();
                    for (int i = 1; i < tvArr.Length - 1; i++)
                    {
                        TypedValue tvl = tvArr[i];
                        // Each element must be an entity of class AcDbPolyline or AcDb2dPolyline
                        // that is not erased. A single element failing this returns nil before any
                        // marker is created, so the batch is all or nothing.
                        if (tvl.TypeCode == (short)LispDataType.ObjectId &&
                            ((nObj = (ObjectId)tvl.Value).ObjectClass.Name == "AcDbPolyline" ||
                            nObj.ObjectClass.Name == "AcDb2dPolyline") &&
                            !nObj.Erased()) lstObj.Add(nObj);
                        else return null;
                    }
                    if (lstObj.Count > 0)
                    {
                        TransactionHelper.Run(delegate(Transaction tr)
                        {
                            // The two marker ids are fetched or created once, before the loop, and
                            // shared by the markers of every polyline.
                            Database oDb = Docs.CurrentDb;
                            ObjectId nIdErrDouble = oDb.GetOrCreateErrorDouble();
                            ObjectId nIdErrCross = oDb.GetOrCreateErrorCross();
                            foreach (ObjectId nPl in lstObj)
                            {
                                // The using block disposes each opened curve as soon as its
                                // markers have been added.
                                using (Curve cPline = tr.GetObject(nPl, OpenMode.ForRead) as Curve)
                                {
                                    PlineErrorMarkerCollection.Add(cPline,
                                        nIdErrCross, nIdErrDouble);
                                }
                            }
                        });
                        // T is returned once markers were requested for the whole list, whatever
                        // errors they found.
                        return true;
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Validates its list exactly as the list form of polyline_showerrors does: any element
        /// that is not an unerased AcDbPolyline or AcDb2dPolyline returns nil. The accepted ids are
        /// passed together to Pline.ExportPolygonErrors, and its result goes back to LISP
        /// unchanged.
        /// </summary>
        [LispFunction("polygon_showerrors")]
        public static object LispScPolygonShowErrors(ResultBuffer rb) // Liste von Polylinien
        {
            ObjectId nObj = ObjectId.Null;
            WriteLog("polygon_showerrors", rb);
            if (rb != null && rb.Count() > 2)
            {
                var tvArr = rb.AsArray();
                if (tvArr[0].TypeCode == (short)LispDataType.ListBegin &&
                    tvArr[tvArr.Length - 1].TypeCode == (short)LispDataType.ListEnd)
                {
                    ObjectIdCollection lstObj = new ObjectIdCollection();
                    for (int i = 1; i < tvArr.Length - 1; i++)
                    {
                        TypedValue tvl = tvArr[i];
                        if (tvl.TypeCode == (short)LispDataType.ObjectId &&
                            ((nObj = (ObjectId)tvl.Value).ObjectClass.Name == "AcDbPolyline" ||
                            nObj.ObjectClass.Name == "AcDb2dPolyline") &&
                            !nObj.Erased()) lstObj.Add(nObj);
                        else return null;
                    }
                    if (lstObj.Count > 0) return Pline.ExportPolygonErrors(lstObj);
                }
                return null;
            }
            return null;
        }

        #endregion

        #region SHX

        [LispFunction("shx_get_names")]
        /// <summary>
        /// Parameter: SHX-FileName
        /// Rueckgabe: Liste der Geometrienamen im SHX,
        ///            nil im Fehlerfall.
        /// </summary>

        /* 
FONTTYPE=2
SHXTYPE=2
SHPCOUNT=3
GEOMETRY=1,_KANAL_KABELSCHACHT
GEOMETRY=2,_KANAL_MH
GEOMETRY=3,_KANAL_SONDERBAUWERK
ENDSHX
         */
        public static ResultBuffer LispScSHXGetNames(ResultBuffer rb)
        {
            // Expects exactly one text argument, the SHX file name. The block above shows the file
            // layout whose GEOMETRY entries carry the names.
            WriteLog("shx_get_names", rb);
            if (rb == null) return null;
            TypedValue[] tvArr = rb.AsArray();
            // For the one-dimensional array from AsArray, GetLength(0) equals Length.
            if (tvArr.GetLength(0) == 1)
            {
                TypedValue tvl = tvArr[0];
                List<string> aNames;
                // The assignment inside the condition runs only for a Text argument. Both a null
                // and an empty name list fall through to nil, so LISP never receives an empty list
                // here.
                if (tvl.TypeCode == (short)LispDataType.Text &&
                    (aNames = SHX.GetShapeNamesFromSHX(tvl.Value.ToString())) != null &&
                    aNames.Count > 0)
                {
                    TypedValueCollection coll = new TypedValueCollection();
                    coll.AddListBegin();
                    foreach (var strName in aNames)
                        coll.Add(new TypedValue((short)LispDataType.Text, strName));
                    coll.AddListEnd();
                    return coll.ToResultBuffer();
                }
                return null;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Legt den neuen Text im Caption-Bar des AutoCAD fest.
        /// Wird in den AutoCAD-Optionen die Groesse und Position des MDI-Fensters festgelegt,
        /// wird der Text im Caption-Bar nicht angezeigt, obwohl es gesetzt wird - zumindest
        /// ist er nicht sichtbar. Diese Methode soll ein evtl. vorkommendes Verhalten umgehen.
        /// Uebergabeparameter: Neue Caption-Text
        /// Rueckgabe: T
        /// </summary>
        [LispFunction("autocad_caption")]
        public static bool LispScAutoCADCaption(ResultBuffer rb)
        {
            // An empty string is rejected along with wrong counts and types, so the caption is
            // never cleared this way.
            TypedValue[] tvArr = null;
            WriteLog("autocad_caption", rb);
            if (
                rb != null &&
                (tvArr = rb.AsArray()).Length == 1 &&
                tvArr[0].TypeCode == (short)LispDataType.Text &&
                tvArr[0].Value.ToString() != ""
                )
            {
                // Disabling and then re-enabling the main window right after setting the caption
                // is the step the summary relies on to make the new text show. The two calls must
                // stay paired, or the window would be left disabled.
                AcadApp.SetAcadCaption(tvArr[0].Value.ToString());
                Windows.SetWindowEnabled(AcadApp.AcadIntPtr, false);
                Windows.SetWindowEnabled(AcadApp.AcadIntPtr, true);
                return true;
            }
            return false;
        }

        [LispFunction("autocad_searchpaths")]
        /// <summary>
        /// Parameter: nil -> Support Paths als String-Liste <br/>
        /// Parameter: T -> Search Paths als String-Liste <br/>
        /// falsch aufgerufen -> NIL
        /// </summary>
        public static ResultBuffer LispScAutoCADSearchPaths(ResultBuffer rb)
        {
            // A missing argument and an explicit nil both select the support paths; only a single
            // T selects the search paths.
            WriteLog("autocad_searchpaths", rb);
            TypedValue[] tvArr;
            if (rb == null || ((tvArr = rb.AsArray()).Length == 1 &&
                tvArr[0].TypeCode == (short)LispDataType.Nil))
            {
                // The || short-circuits when rb is null, so tvArr is assigned only when rb holds
                // values.
                return AcadApp.AcadSupportPaths.CreateResultBuffer();
            }
            else if ((tvArr = rb.AsArray()).Length == 1 &&
                tvArr[0].TypeCode == (short)LispDataType.T_atom)
            {
                return AcadApp.AcadSearchPaths.CreateResultBuffer();
            }
            return null;
        }

        [LispFunction("autocad_hatchpatternfiles")]
        /// <summary>
        /// uebergebener ResultBuffer muss NIL sein! <br/>
        /// Rueckgabe: Alle *.pat-Dateien im Pattern-Hatch-Verzeichnis als Liste
        /// </summary>
        public static ResultBuffer LispScAutoCADHatchPatternFiles(ResultBuffer rb)
        {
            // Any argument at all makes the function answer nil; only a call without arguments
            // lists the files.
            WriteLog("autocad_hatchpatternfiles", rb);
            if (rb == null)
            {
                TypedValueCollection coll = new TypedValueCollection();
                coll.AddListBegin();
                // Each file name becomes one Text element of a flat list. With no files the result
                // is an empty list, not nil.
                foreach (string strFile in Hatches.HatchFiles)
                    coll.Add(new TypedValue((short)LispDataType.Text, strFile));
                coll.AddListEnd();
                return coll.ToResultBuffer();
            }
            return null;
        }

        [LispFunction("autocad_hatchpatterns")]
        /// <summary>
        /// uebergebener ResultBuffer muss NIL sein! <br/>
        /// Rueckgabe: Alle Hatchmuster als Definitionsliste <br/>
        /// ((
        /// (1 . "Muster")
        /// (2 . "Beschreibung")
        /// (3 . "Filename")
        /// )(
        /// (1 . "Muster")
        /// (2 . "Beschreibung")
        /// (3 . "Filename")
        /// ))
        /// </summary>
        public static ResultBuffer LispScAutoCADHatchPatterns(ResultBuffer rb)
        {
            // The outer ListBegin is added before the meter starts, and its ListEnd comes after
            // the loop, so every pattern record nests inside one outer list.
            WriteLog("autocad_hatchpatterns", rb);
            if (rb == null)
            {
                TypedValueCollection coll = new TypedValueCollection();
                List<HatchPatternName> patternList = Hatches.HatchPatterns;
                coll.AddListBegin();
                using (ProgressMeter oMeter = new ProgressMeter())
                {
                    // The limit is set to the list count before Start so that one MeterProgress
                    // per pattern moves the meter from zero to full.
                    oMeter.SetLimit(patternList.Count);
                    oMeter.Start("Ich suche Schraffurmuster...");
                    foreach (HatchPatternName pattern in patternList)
                    {
                        oMeter.MeterProgress();
                        // Each pattern becomes its own inner list of dotted pairs, with group
                        // codes 1, 2 and 3 for name, description and file name.
                        coll.AddListBegin();
                        coll.AddDottedPair(1, pattern.PatternName);
                        coll.AddDottedPair(2, pattern.Description);
                        coll.AddDottedPair(3, pattern.FileName);
                        coll.AddListEnd();
                    }
                    coll.AddListEnd();
                    oMeter.Stop();
                }
                return coll.ToResultBuffer();
            }
            return null;
        }

        /// <summary>
        /// Rueckgabe: T/NIL
        /// </summary>
        [LispFunction("autocad_ismap")]
        public static bool LispScAutoCADIsMap(ResultBuffer rb)
        {
            // The arguments are logged but not read, so any call returns the AcadIsMap flag.
            WriteLog("autocad_ismap", rb);
            return AcadApp.AcadIsMap;
        }

        [LispFunction("autocad_linetypefiles")]
        /// <summary>
        /// uebergebener ResultBuffer muss NIL sein! <br/>
        /// Rueckgabe: Alle *.LIN-Dateien im Linetype-Verzeichnis als Liste
        /// </summary>
        public static ResultBuffer LispScAutoCADLinetypeFiles(ResultBuffer rb)
        {
            // Behaves like autocad_hatchpatternfiles: any argument gives nil, and the file names
            // form a flat text list.
            WriteLog("autocad_linetypefiles", rb);
            if (rb == null)
            {
                TypedValueCollection coll = new TypedValueCollection();
                coll.AddListBegin();
                foreach (string strFile in Linetypes.LinetypeFiles)
                    coll.Add(new TypedValue((short)LispDataType.Text, strFile));
                coll.AddListEnd();
                return coll.ToResultBuffer();
            }
            return null;
        }

        [LispFunction("autocad_linetypepatterns")]
        /// <summary>
        /// uebergebener ResultBuffer muss NIL sein! <br/>
        /// Rueckgabe: Alle Linientypen als Definitionsliste <br/>
        /// ((
        /// (1 . "Muster")
        /// (2 . "Beschreibung")
        /// (3 . "Filename")
        /// (4 . "<DEFINITION>")
        /// )(
        /// (1 . "Muster")
        /// (2 . "Beschreibung")
        /// (3 . "Filename")
        /// (4 . "<DEFINITION>")
        /// ))
        /// </summary>
        public static ResultBuffer LispScAutoCADLinetypePatterns(ResultBuffer rb)
        {
            // Built the same way as the hatch pattern list, with one more dotted pair, code 4,
            // that carries the linetype definition string.
            WriteLog("autocad_linetypepatterns", rb);
            if (rb == null)
            {
                TypedValueCollection coll = new TypedValueCollection();
                coll.AddListBegin();
                // The list of linetype definitions is read once into lstLPs, so the meter limit
                // and the loop both use the same count.
                List<LinetypeDefinition> lstLPs = Linetypes.LinetypePatterns;

                using (ProgressMeter oMeter = new ProgressMeter())
                {
                    oMeter.SetLimit(lstLPs.Count);
                    oMeter.Start("Ich suche Linientypen...");
                    foreach (LinetypeDefinition lp in lstLPs)
                    {
                        oMeter.MeterProgress();
                        coll.AddListBegin();
                        coll.AddDottedPair(1, lp.PatternName);
                        coll.AddDottedPair(2, lp.Description);
                        coll.AddDottedPair(3, lp.FileName);
                        coll.AddDottedPair(4, lp.Definition);
                        coll.AddListEnd();
                    }
                    // The outer list is closed before the meter stops, inside the using block, so
                    // the buffer is complete once the meter is disposed.
                    coll.AddListEnd();
                    oMeter.Stop();
                }
                return coll.ToResultBuffer();
            }
            return null;
        }
    }
}
