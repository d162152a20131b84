/*
 * Makes plot-parameter compression and polyline geometry helpers callable from LISP. Each static
 * method is registered with LispFunction and flattens its ResultBuffer into TypedValues. It checks
 * the argument count and type codes, then hands the file or geometry work to Plot, Pline and
 * PlineSegmentCollection. Drawing objects are opened inside TransactionHelper.Run delegates that
 * write into captured locals. The method converts those locals back into a LISP value after the
 * delegate has run. Each entry first passes its own LISP name and the raw arguments to WriteLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Linq;
using braraVia.AutoCAD;
using braraVia.Common;
using cm = braraVia.Common.Messages;
using sc = braraVia.Common.ScConstants;
using Dict = braraVia.AutoCAD.DictionaryHelper;
using Ex = Teigha.Runtime.Exception;
using eg = braraVia.AutoCAD.Common;
using ex = braraVia.Common.Exception;
using Helper = System.Windows.Forms.Application;
using dbx = Teigha.DatabaseServices;
using Exception = System.Exception;
using mk = Teigha.GraphicsInterface;
using Bricscad.Runtime;
using Bricscad.EditorInput;
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using MessageBox = System.Windows.Forms.MessageBox;


namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        #region Plot-Werkzeuge
        /// <summary>
        /// There are two call forms. With one text argument, the function returns the string that
        /// Plot.DecompressPlotParam produces for it. With a file and a directory, both as text, it
        /// decompresses into that directory and returns the directory when that succeeds. Any other
        /// count or argument type returns nil.
        /// </summary>
        [LispFunction("plotparam_decompress")]
        public static string LispScPlotParamDecompress(dbx.ResultBuffer rb)
        {
            // Logging happens before any validation, so calls with wrong arguments are still
            // passed to WriteLog.
            WriteLog("plotparam_decompress", rb);

            if (rb != null)
            {
                // The array is one-dimensional, so GetLength(0) is simply the number of arguments.
                var arrVals = rb.AsArray();
                var nLen = arrVals.GetLength(0);
                if (nLen == 1)
                {
                    var tv = arrVals[0];

                    // Only a text value (LispDataType.Text) is accepted. A number or other atom
                    // returns nil rather than being turned into a string with ToString.
                    if (tv.TypeCode == (short)LispDataType.Text)
                        return braraVia.AutoCAD.Plot.DecompressPlotParam(tv.Value.ToString());

                    return null;
                }

                else if (arrVals.GetLength(0) == 2)
                {
                    var tv1 = arrVals[0];
                    var tv2 = arrVals[1];

                    // tv1 is the compressed file and tv2 the target directory. Returning dir
                    // instead of T gives the caller the extraction location as the result.
                    if (tv1.TypeCode == (short)LispDataType.Text && tv2.TypeCode == (short)LispDataType.Text)
                    {
                        string file = tv1.Value.ToString();
                        string dir = tv2.Value.ToString();

                        if (braraVia.AutoCAD.Plot.DecompressPlotParam(file, dir))
                            return dir;
                    }

                    return null;
                }
            }

            return null;
        }


        /// <summary>
        /// The function takes a source path and a target path as text. The source must exist on
        /// disk before Plot.CompressPlotParam is called, so a missing file yields false without
        /// calling it.
        /// </summary>
        [LispFunction("plotparam_compress")]
        public static bool LispScPlotParamCompress(dbx.ResultBuffer rb)
        {
            WriteLog("plotparam_compress", rb);

            if (rb != null)
            {
                var arrVals = rb.AsArray();
                var nLen = arrVals.GetLength(0);
                if (nLen == 2)
                {
                    var tv1 = arrVals[0];
                    var tv2 = arrVals[1];

                    if (tv1.TypeCode == (short)LispDataType.Text && tv2.TypeCode == (short)LispDataType.Text && System.IO.File.Exists(tv1.Value.ToString()))
                        return braraVia.AutoCAD.Plot.CompressPlotParam(tv1.Value.ToString(), tv2.Value.ToString());

                    return false;
                }

                return false;
            }

            return false;
        }
        #endregion

        #region Polyline-Werkzeuge
        /// <summary>
        /// Returns T when the second entity lies inside the first, which must be a closed or nearly
        /// closed curve. Every other outcome returns false, including wrong arguments, a non-curve
        /// outer object, an open outer curve or an unsupported inner type.
        /// </summary>
        [LispFunction("polyline_containsobject")]
        public static object LispScPolylineContainsObject(dbx.ResultBuffer rb)
        {
            WriteLog("polyline_containsobject", rb);

            bool isIncluded = false;

            TypedValue[] arrVals;
            // arrVals is assigned inside the condition, so the length and type checks run only
            // after the null check. Both arguments must be entity names (LispDataType.ObjectId).
            if (rb != null && (arrVals = rb.AsArray()).Length == 2 && arrVals.All(i => i.IsTypeOf(LispDataType.ObjectId)))
            {
                ObjectId nOuter = (ObjectId)arrVals[0].Value;
                ObjectId nInner = (ObjectId)arrVals[1].Value;

                // isIncluded is captured by the delegate, so its value after Run is whatever was
                // assigned inside the transaction. It stays false if the delegate returns early.
                TransactionHelper.Run(delegate (dbx.Transaction trans)
                {
                    using (dbx.Curve oOuterCurve = trans.GetObject(nOuter, dbx.OpenMode.ForRead) as dbx.Curve)
                    {
                        if (oOuterCurve == null)
                            return;

                        // A curve counts as closed when Closed is set or when its start and end
                        // lie within 0.001 drawing units of each other. For example, a polyline
                        // drawn back onto its start point without the closed flag still qualifies.
                        if (!oOuterCurve.Closed && oOuterCurve.StartPoint.DistanceTo(oOuterCurve.EndPoint) > 0.001)
                            return;

                        // The inner object's type decides the test. Curves are tested as whole
                        // shapes. Other entities are tested by one reference point: text position,
                        // MText location, point position, block insertion point or dimension text
                        // position.
                        using (dbx.Entity ent = trans.GetObject(nInner, dbx.OpenMode.ForRead) as dbx.Entity)
                        {
                            if (ent == null) return;

                            if (ent is dbx.Curve oInnerCurve)
                                isIncluded = Pline.Contains(oOuterCurve, oInnerCurve);

                            else if (ent is dbx.DBText oText)
                                isIncluded = Pline.Contains(oOuterCurve, oText.Position);

                            else if (ent is dbx.MText oMText)
                                isIncluded = Pline.Contains(oOuterCurve, oMText.Location);

                            else if (ent is dbx.DBPoint oPoint)
                                isIncluded = Pline.Contains(oOuterCurve, oPoint.Position);

                            else if(ent is dbx.BlockReference oBlkRef)
                                isIncluded = Pline.Contains(oOuterCurve, oBlkRef.Position);

                            else if(ent is dbx.Dimension oDim)
                                isIncluded = Pline.Contains(oOuterCurve, oDim.TextPosition);

                        }
                    }
                });
            }

            return isIncluded;
        }


        /// <summary>
        /// Expects an entity name (5006) and a point, either a 3D point (5009) or a 2D point
        /// (5002). Unlike polyline_containsobject, the curve is not checked for being closed here,
        /// so the result for an open curve rests on Pline.Contains alone.
        /// </summary>
        [LispFunction("polyline_containspoint")]
        public static bool LispScPolylineContainsPoint(dbx.ResultBuffer rb)
        {
            WriteLog("polyline_containspoint", rb);

            bool isIncluded = false;

            if (rb != null)
            {
                TypedValue[] arrVals = rb.AsArray();

                if (arrVals.Length == 2 && arrVals[0].TypeCode == 5006 && (arrVals[1].TypeCode == 5009 || arrVals[1].TypeCode == 5002))
                {
                    ObjectId oPline = (ObjectId)arrVals[0].Value;

                    Point3d oPoint;
                    // A 2D point from LISP is converted with To3d, so both point forms reach
                    // Pline.Contains as a Point3d.
                    if (arrVals[1].TypeCode == 5009)
                        oPoint = (Point3d)arrVals[1].Value;
                    else
                        oPoint = ((Point2d)arrVals[1].Value).To3d();

                    TransactionHelper.Run(delegate (dbx.Transaction _tr)
                    {
                        using (dbx.Curve oCurve = _tr.GetObject(oPline, dbx.OpenMode.ForRead) as dbx.Curve)
                        {
                            if (oCurve != null)
                            {
                                isIncluded = Pline.Contains(oCurve, oPoint);
                            }
                        }
                    });
                }
            }

            return isIncluded;
        }


        /// <summary>
        /// Rebuilds the given curve as a new polyline through PlineSegmentCollection.Draw and
        /// returns the new entity name. Nil is returned for an erased id, an object that is not a
        /// curve, or a Draw result of ObjectId.Null.
        /// </summary>
        [LispFunction("polyline_createfromcurve")]
        public static object LispScPolylineCreateFromCurve(dbx.ResultBuffer rb)
        {
            WriteLog("polyline_createfromcurve", rb);

            if (rb != null)
            {
                var arrVals = rb.AsArray();
                if (arrVals.Length == 1)
                {
                    var tv = arrVals[0];
                    // The erased check runs before the transaction, so an erased id never reaches
                    // GetObject.
                    if (tv.TypeCode == 5006 && !Objects.Erased((ObjectId)tv.Value))
                    {
                        ObjectId nNew = ObjectId.Null;
                        ObjectId nObj = (ObjectId)tv.Value;
                        TransactionHelper.Run(delegate (dbx.Transaction _tr)
                        {
                            dbx.Curve oCurve = _tr.GetObject(nObj, dbx.OpenMode.ForRead) as dbx.Curve;
                            if (oCurve != null)
                            {
                                PlineSegmentCollection oSegCol = new PlineSegmentCollection(oCurve);
                                nNew = oSegCol.Draw(_tr, null);
                            }
                        });

                        if (nNew != ObjectId.Null)
                            return nNew;
                    }

                    return null;
                }

                return null;
            }

            return null;
        }


        /// <summary>
        /// Takes a set of entity names and returns them minus every entity found inside a closed
        /// curve listed earlier in the set. It returns nil when fewer than two entity names are
        /// given.
        /// </summary>
        [LispFunction("polyline_getinnerobjects")]
        public static dbx.ResultBuffer LispScPolylineGetInnerObjects(dbx.ResultBuffer rb)
        {
            WriteLog("polyline_getinnerobjects", rb);

            if (rb != null)
            {
                // Arguments that are not entity names are dropped. With fewer than two remaining
                // ids there is no container/content pair, so nil is returned.
                ObjectIdCollection coll = new ObjectIdCollection(rb.AsArray().Where(i => i.IsTypeOf(LispDataType.ObjectId)).Select(i => (ObjectId)i.Value).ToArray());
                if (coll.Count < 2) 
                    return null;


                rb = null;

                TransactionHelper.Run(delegate (dbx.Transaction trans)
                {
                    // Each id in turn is tried as a container for the ids after it. Items removed
                    // as contained are gone from coll, so they are never themselves used as
                    // containers.
                    for (int i = 0; i < coll.Count; i++)
                    {
                        dbx.Curve oOuter = trans.GetObject(coll[i], dbx.OpenMode.ForRead) as dbx.Curve;
                        // This uses the same near-closed rule as polyline_containsobject.
                        // Non-curves and open curves whose endpoints are more than 0.001 apart
                        // never act as containers.
                        if (oOuter == null || (!oOuter.Closed && oOuter.StartPoint.DistanceTo(oOuter.EndPoint) > 0.001))
                            continue;
                        

                        // Only later entries are tested, so an object is removed only if its
                        // container comes earlier in the arguments. For example, (square, text
                        // inside square, circle outside) returns (square, circle), but (text,
                        // square) returns both.
                        for (int j = i + 1; j < coll.Count; j++)
                        {
                            dbx.Entity inner = trans.GetObject(coll[j], dbx.OpenMode.ForRead) as dbx.Entity;
                            if (inner == null)
                                continue;

                            if (inner is dbx.Curve oCurve && Pline.Contains(oOuter, oCurve))
                            {
                                // RemoveAt followed by j-- keeps the loop on the element that has
                                // just shifted into slot j. Without the decrement that element
                                // would be skipped.
                                coll.RemoveAt(j--);
                                continue;
                            }
                            
                            if(inner is dbx.DBText oText && Pline.Contains(oOuter, oText.Position))
                            {
                                coll.RemoveAt(j--);
                                continue;
                            }
                            

                            if(inner is dbx.MText oMText && Pline.Contains(oOuter, oMText.Location))
                            {
                                coll.RemoveAt(j--);
                                continue;
                            }
                            

                            if(inner is dbx.DBPoint oPoint && Pline.Contains(oOuter, oPoint.Position))
                            {
                                coll.RemoveAt(j--);
                                continue;
                            }

                            if(inner is dbx.BlockReference oBlkRef && Pline.Contains(oOuter, oBlkRef.Position))
                            {
                                coll.RemoveAt(j--);
                                continue;
                            }

                            if(inner is dbx.Dimension oDim && Pline.Contains(oOuter, oDim.TextPosition))
                            {
                                coll.RemoveAt(j--);
                                continue;
                            }
                            


                        }
                    }
                });

                // The remaining ids are returned as entity names in their original argument order.
                rb = new dbx.ResultBuffer(coll.Cast<ObjectId>().Select(id => new TypedValue((int)LispDataType.ObjectId, id)).ToArray());
            }

            return rb;
        }


        /// <summary>
        /// Arguments are a curve entity name and a number, real (5001) or short (5003), which is
        /// passed to Pline.GetPoints as a double. An optional third value, T (5021) or nil (5019),
        /// is forwarded as true only when it is T.
        /// </summary>
        [LispFunction("polyline_getpoints")]
        public static dbx.ResultBuffer LispScPolylineGetPoints(dbx.ResultBuffer rb)
        {
            WriteLog("polyline_getpoints", rb);

            if (rb == null)
                return null;

            var arrVals = rb.AsArray();
            int nLen = arrVals.Length;
            if ((nLen == 2 || nLen == 3) && (arrVals[0].TypeCode == 5006 && (arrVals[1].TypeCode == 5001 || arrVals[1].TypeCode == 5003) && (nLen == 2 || arrVals[2].TypeCode == 5021 || arrVals[2].TypeCode == 5019)))
            {
                Point3dCollection lstPoints = null;

                TransactionHelper.Run(delegate (dbx.Transaction _tr)
                {
                    using (dbx.Curve oCurve = _tr.GetObject((ObjectId)arrVals[0].Value, dbx.OpenMode.ForRead) as dbx.Curve)
                    {
                        if (oCurve != null)
                        {
                            try
                            {
                                // If GetPoints throws a Teigha exception, it is caught below and
                                // its message discarded. lstPoints then stays null and the
                                // function returns nil.
                                if (nLen == 2)
                                    lstPoints = Pline.GetPoints(oCurve, arrVals[1].Value.ToDouble());
                                else
                                    lstPoints = Pline.GetPoints(oCurve, arrVals[1].Value.ToDouble(), arrVals[2].TypeCode == 5021);
                            }
                            catch (Ex ex)
                            {
                                string err = ex.Message;
                            }
                        }
                    }
                });

                // An empty point collection is treated like a failure and also returns nil rather
                // than an empty list.
                if (lstPoints != null && lstPoints.Count > 0)
                {
                    TypedValueCollection tc_Ret = new TypedValueCollection();
                    tc_Ret.AddList(lstPoints);

                    return tc_Ret.ToResultBuffer();
                }
            }

            return null;
        }


        /// <summary>
        /// Five argument shapes are told apart by count and type codes. (ent) uses
        /// Pline.SelectSection. (ent start end) passes two 3D points to GetSegments. (ent start end
        /// mid) adds a third 3D point. (ent start end short) passes a short value. (ent T) lists
        /// all segments after CleanDoubles.
        /// </summary>
        [LispFunction("polyline_getsegments")]
        public static dbx.ResultBuffer LispScPolylineGetSegments(dbx.ResultBuffer rb)
        {
            WriteLog("polyline_getsegments", rb);

            if (rb != null)
            {
                // tcRet starts empty, and only a null rb returns nil. An unmatched shape, an
                // erased id, a non-curve or a null segment collection returns the buffer built
                // from this empty collection.
                TypedValueCollection tcRet = new TypedValueCollection();

                var arrVals = rb.AsArray();
                int nLen = arrVals.Length;
                if (nLen == 1 && arrVals[0].TypeCode == 5006)
                {
                    ObjectId nObj = (ObjectId)arrVals[0].Value;
                    if (!Objects.Erased(nObj))
                    {
                        TransactionHelper.Run(delegate (dbx.Transaction _tr)
                        {
                            dbx.Curve oCurve = _tr.GetObject(nObj, dbx.OpenMode.ForRead) as dbx.Curve;
                            if (oCurve != null)
                            {
                                PlineSegmentCollection segCol = Pline.SelectSection(oCurve);
                                if (segCol != null)
                                    tcRet = segCol.AsList();
                            }
                        });
                    }
                }
                else if (nLen == 3 && arrVals[0].TypeCode == 5006 && arrVals[1].TypeCode == 5009 && arrVals[2].TypeCode == 5009)
                {
                    ObjectId nObj = (ObjectId)arrVals[0].Value;
                    Point3d ptStart = (Point3d)arrVals[1].Value;
                    Point3d ptEnd = (Point3d)arrVals[2].Value;
                    if (!Objects.Erased(nObj))
                    {
                        TransactionHelper.Run(delegate (dbx.Transaction _tr)
                        {
                            dbx.Curve oCurve = _tr.GetObject(nObj, dbx.OpenMode.ForRead) as dbx.Curve;
                            if (oCurve != null)
                            {
                                PlineSegmentCollection segCol = new PlineSegmentCollection(oCurve).GetSegments(ptStart, ptEnd);
                                if (segCol != null)
                                    tcRet = segCol.AsList();
                            }
                        });
                    }
                }
                else if (nLen == 4 && arrVals[0].TypeCode == 5006 && arrVals[1].TypeCode == 5009 && arrVals[2].TypeCode == 5009 && arrVals[3].TypeCode == 5009)
                {
                    ObjectId nObj = (ObjectId)arrVals[0].Value;
                    Point3d ptStart = (Point3d)arrVals[1].Value;
                    Point3d ptEnd = (Point3d)arrVals[2].Value;
                    Point3d ptMid = (Point3d)arrVals[3].Value;
                    if (!Objects.Erased(nObj))
                    {
                        TransactionHelper.Run(delegate (dbx.Transaction _tr)
                        {
                            dbx.Curve oCurve = _tr.GetObject(nObj, dbx.OpenMode.ForRead) as dbx.Curve;
                            if (oCurve != null)
                            {
                                PlineSegmentCollection segCol = new PlineSegmentCollection(oCurve).GetSegments(ptStart, ptEnd, ptMid);
                                if (segCol != null)
                                    tcRet = segCol.AsList();
                            }
                        });
                    }
                }
                else if (nLen == 4 && arrVals[0].TypeCode == 5006 && arrVals[1].TypeCode == 5009 && arrVals[2].TypeCode == 5009 && arrVals[3].TypeCode == 5003)
                {
                    // This branch differs from the previous four-argument branch only in its
                    // fourth value, a short (5003) instead of a 3D point. That value is unboxed
                    // directly as short and goes to the GetSegments overload taking nDir.
                    ObjectId nObj = (ObjectId)arrVals[0].Value;
                    Point3d ptStart = (Point3d)arrVals[1].Value;
                    Point3d ptEnd = (Point3d)arrVals[2].Value;
                    short nDir = (short)arrVals[3].Value;
                    if (!Objects.Erased(nObj))
                    {
                        TransactionHelper.Run(delegate (dbx.Transaction _tr)
                        {
                            dbx.Curve oCurve = _tr.GetObject(nObj, dbx.OpenMode.ForRead) as dbx.Curve;
                            if (oCurve != null)
                            {
                                PlineSegmentCollection segCol = new PlineSegmentCollection(oCurve).GetSegments(ptStart, ptEnd, nDir);
                                if (segCol != null)
                                    tcRet = segCol.AsList();
                            }
                        });
                    }
                }

                else if ((nLen == 2) && (arrVals[0].TypeCode == 5006) && (arrVals[1].TypeCode == 5021))
                {
                    ObjectId nObj = (ObjectId)arrVals[0].Value;
                    if (!Objects.Erased(nObj))
                    {
                        TransactionHelper.Run(delegate (dbx.Transaction _tr)
                        {
                            dbx.Curve oCurve = _tr.GetObject(nObj, dbx.OpenMode.ForRead) as dbx.Curve;
                            if (oCurve != null)
                            {
                                var oPSC = new PlineSegmentCollection(oCurve);
                                if (oPSC != null)
                                {
                                    // CleanDoubles runs on the full segment collection before
                                    // AsList, so the T form returns the cleaned list of every
                                    // segment.
                                    oPSC.CleanDoubles();
                                    tcRet = oPSC.AsList();
                                }
                            }
                        });
                    }
                }

                return tcRet.ToResultBuffer();
            }

            return null;
        }


        /// <summary>
        /// Takes the first entity name and the first 3D point found anywhere in the arguments. If
        /// the entity is not an LWPOLYLINE, a message is printed and the call stops. When either
        /// argument is missing, Pline.InsertOnCurve receives ObjectId.Null or a null point. The
        /// LISP result is nil in every case.
        /// </summary>
        [LispFunction("polyline_insertpoint")]
        public static dbx.ResultBuffer LispScPolylineInsertPoint(dbx.ResultBuffer rb)
        {
            WriteLog("polyline_insertpoint", rb);

            ObjectId nObj = ObjectId.Null;
            Point3d? ptInsert = null;

            if (rb != null)
            {
                TypedValueCollection tvc = new TypedValueCollection(rb);

                if (tvc.Any(a => a.IsTypeOf(LispDataType.ObjectId)))
                {
                    nObj = (ObjectId)tvc.First(a => a.IsTypeOf(LispDataType.ObjectId)).Value;
                    // The DXF class name is read from the ObjectId without opening the object, so
                    // no transaction is needed for this check.
                    if (nObj.ObjectClass.DxfName != "LWPOLYLINE")
                    {
                        Docs.CurrentEd.WriteMessage(string.Format("\r\nObjekt ist keine Polylnie: {0}", nObj.ObjectClass.Name));
                        return null;
                    }
                }
                if (tvc.Any(a => a.IsTypeOf(LispDataType.Point3d)))
                    ptInsert = (Point3d)tvc.First(a => a.IsTypeOf(LispDataType.Point3d)).Value;

                Pline.InsertOnCurve(nObj, ptInsert);
            }


            return null;
        }


        /// <summary>
        /// Accepts either one curve entity name, tested with Pline.IsClockwise, or a LISP list of
        /// points enclosed by list-begin (5016) and list-end (5017) codes. Anything else returns
        /// false.
        /// </summary>
        [LispFunction("polyline_isclockwise")]
        public static bool LispScPolylineIsClockwise(dbx.ResultBuffer rb)
        {
            WriteLog("polyline_isclockwise", rb);

            bool isClockwise = false;
            if (rb != null)
            {
                var arrVals = rb.AsArray();
                var nLen = arrVals.Length;
                if (nLen == 1 && arrVals[0].TypeCode == 5006)
                {
                    TransactionHelper.Run(delegate (dbx.Transaction _tr)
                    {
                        dbx.Curve oCurve = _tr.GetObject((ObjectId)arrVals[0].Value, dbx.OpenMode.ForRead) as dbx.Curve;
                        if (oCurve != null)
                        {
                            isClockwise = Pline.IsClockwise(oCurve);
                            // The curve is disposed explicitly here because, unlike in most other
                            // functions, it is not opened in a using block.
                            oCurve.Dispose();
                        }
                    });
                }
                else if (nLen > 2 && arrVals[0].TypeCode == 5016 && arrVals[nLen - 1].TypeCode == 5017)
                {
                    bool bMatch = true;

                    short nCode2D = 5002;
                    short nCode3D = 5009;

                    Point3dCollection lstPoints = new Point3dCollection();
                    int i;
                    for (i = 1; i < nLen - 1; i++)
                    {
                        dbx.TypedValue oTV = arrVals[i];

                        if (oTV.TypeCode == nCode2D)
                            lstPoints.Add(((Point2d)oTV.Value).To3d());
                        else if (oTV.TypeCode == nCode3D)
                            lstPoints.Add((Point3d)oTV.Value);
                        else
                        {
                            // Any non-point element, such as a number, stops the scan. isClockwise
                            // stays false, the same answer as for a counter-clockwise list.
                            bMatch = false;
                            break;
                        }
                    }

                    if(bMatch)
                        isClockwise = lstPoints.IsClockwise();
                }
            }
            
            return isClockwise;
        }


        /// <summary>
        /// Builds a list of candidate objects from one of several argument shapes and keeps those
        /// accepted by PlineSegmentCollection.Applicable. The user then picks one of them on
        /// screen, and the chosen curve's entity name is returned. Nil is returned when nothing is
        /// picked or no candidate remains.
        /// </summary>
        [LispFunction("polyline_select")]
        public static object LispScPolylineSelect(dbx.ResultBuffer rb)
        {
            WriteLog("polyline_select", rb);

            if (rb != null)
            {
                object oRet = null;

                TypedValue[] arrVals = rb.AsArray();
                ObjectId[] lstObj = new ObjectId[0];
                string sPrompt = "";
                if(arrVals.Length == 1 && arrVals[0].TypeCode == 5007)
                {
                    lstObj = ((SelectionSet)arrVals[0].Value).GetObjectIds();
                }
                else if(arrVals.Length == 2 && ((arrVals[0].TypeCode == 5007 && arrVals[1].TypeCode == 5005) || (arrVals[1].TypeCode == 5007 && arrVals[0].TypeCode == 5005)))
                {
                    // The selection set and the text may come in either order. nIdx marks the
                    // selection set, and the other index holds the text.
                    var nIdx = arrVals[0].TypeCode == 5007 ? 0 : 1;
                    lstObj = ((SelectionSet)arrVals[nIdx].Value).GetObjectIds();
                    sPrompt = arrVals[nIdx == 1 ? 0 : 1].Value.ToString();
                }
                else if(arrVals[0].TypeCode == 5005)
                {
                    // When the first value is text, it becomes sPrompt and the values are passed
                    // to GetObjectIds with an offset of 1.
                    sPrompt = arrVals[0].Value.ToString();
                    lstObj = arrVals.GetObjectIds(1);
                }
                else
                {
                    // In the fallback case, all values go to GetObjectIds, and a trailing text
                    // value, if present, is kept as sPrompt.
                    lstObj = arrVals.GetObjectIds();
                    if (arrVals[arrVals.Length - 1].TypeCode == 5005)
                        sPrompt = arrVals[arrVals.Length - 1].Value.ToString();
                }

                if(lstObj.Length > 0)
                {
                    var l = new List<Curve>();
                    // The document lock is held across both the Applicable filter and the
                    // transaction that opens the curves.
                    using (Docs.CurrentDoc.LockDocument())
                    {
                        // Only objects accepted by Applicable go on to be opened. If none remain,
                        // oRet stays null and nil is returned.
                        lstObj = lstObj.ToList().FindAll(nObj => PlineSegmentCollection.Applicable(nObj)).ToArray();
                        if(lstObj != null && lstObj.Length > 0)
                        {
                            TransactionHelper.Run(delegate (dbx.Transaction _tr)
                            {
                                foreach (ObjectId nObj in lstObj)
                                {
                                    dbx.Curve oCurve = _tr.GetObject(nObj, dbx.OpenMode.ForRead) as dbx.Curve;
                                    if (oCurve != null)
                                        l.Add(oCurve);
                                }
                                // Pline.SelectOnScreen receives the opened curves and this fixed
                                // prompt text. The chosen curve's ObjectId becomes the result.
                                Curve oPline = Pline.SelectOnScreen(l, "\nWählen Sie ein Objekt: ");
                                if (oPline != null)
                                    oRet = oPline.ObjectId;

                                // The curves are disposed inside the transaction once the choice
                                // is made, so only the ObjectId leaves the delegate.
                                l.ForEach(oItem => oItem.Dispose());
                                l.Clear();
                            });
                        }
                    }
                }
                return oRet;
            }

            return null;
        }
        #endregion
    }
}
