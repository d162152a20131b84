/*
 * Exposes LISP-callable functions for the BricsCAD drawing: setting a layer's transparency from a
 * percentage and redrawing its model-space entities, listing and adding annotation scales, reading
 * mapping data from a face, extracting vertices, edges and surface point lists from 3D solids,
 * letting the user pick one point from a given set, and driving a progress bar. Each function logs
 * its call through WriteLog, checks the count and LISP type codes of its ResultBuffer arguments,
 * and returns nil or false when they do not match. Database work runs inside TransactionHelper
 * callbacks that write into locals captured by the lambda. Results are built in a
 * TypedValueCollection with explicit list begin and end markers and then converted to a
 * ResultBuffer. The progress functions only relay to Progress and keep no state of their own.
 */
using System;
using System.Linq;
using braraVia.AutoCAD;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Colors;
using Teigha.Runtime;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        //****************************************************************************
        // Set Autocad Layer transparency
        //****************************************************************************
        [LispFunction("autocad_layer_transparency")]
        public static Boolean LispScAutoCADLayerTransparency(ResultBuffer rb)
        {
            WriteLog("autocad_layer_transparency", rb);

            if (rb != null)
            {
                TypedValue[] oArgs = rb.AsArray();

                // Two or three arguments are accepted: the layer, the percentage, and an optional
                // flag that decides whether entities are redrawn.
                if (oArgs.Length == 2 || oArgs.Length == 3)
                {
                    // The percentage must be a LISP short integer, so a real such as 40.0 fails
                    // here. The alpha byte is 255 scaled by the opaque share: 40 gives floor(255 *
                    // 0.6) = 153, 0 gives 255 and 100 gives 0.
                    if (oArgs[1].TypeCode == (int)LispDataType.Int16)
                    {
                        // Only Int16 values from 0 to 100 pass this check. Values above 100 would make
                        // the expression below negative, so the byte conversion cannot take them.
                        if ((short)oArgs[1].Value <= 100 && (short)oArgs[1].Value >= 0)
                        {
                            // Prozentwert in Transparenz; 100% = null
                            byte nTrans = Convert.ToByte(System.Math.Floor(255 * (((100 - (short)oArgs[1].Value)) / 100.0)));
                            bool isSuc = false;
                            // A redraw is requested when there is no third argument or it is T. A
                            // nil or any other third value still sets the transparency but skips
                            // the redraw pass.
                            bool isMatch = (oArgs.Length == 2 || oArgs[2].TypeCode == (int)LispDataType.T_atom);
                            // This is filled inside the first transaction so the second pass can
                            // match entities by layer id, whether the layer was given by id or by
                            // name.
                            ObjectId nLayer = ObjectId.Null;

                            // A first argument of any other type skips both transactions and falls
                            // through to return false.
                            if (oArgs[0].TypeCode == (int)LispDataType.ObjectId || oArgs[0].TypeCode == (int)LispDataType.Text)
                            {
                                Database oDb = Docs.CurrentDb;

                                TransactionHelper.Run(oTrans =>
                                {
                                    LayerTable oLayerTable = oTrans.GetObject(oDb.LayerTableId, OpenMode.ForRead) as LayerTable;
                                    LayerTableRecord oLayer = null;

                                    if (oArgs[0].TypeCode == (int)LispDataType.ObjectId)
                                    {
                                        // Has is checked first, so an id that is not in this
                                        // drawing's layer table leaves oLayer null and the call
                                        // reports false.
                                        if (oLayerTable.Has((ObjectId)oArgs[0].Value))
                                            oLayer = oTrans.GetObject((ObjectId)oArgs[0].Value, OpenMode.ForWrite) as LayerTableRecord;
                                    }

                                    if (oArgs[0].TypeCode == (int)LispDataType.Text)
                                    {
                                        // The name is looked up with Has before the indexer is
                                        // used, so an unknown name yields false instead of
                                        // reaching the indexer with a missing key.
                                        if (oLayerTable.Has(oArgs[0].Value.ToString()))
                                            oLayer = oTrans.GetObject(oLayerTable[oArgs[0].Value.ToString()], OpenMode.ForWrite) as LayerTableRecord;
                                    }

                                    // isSuc is set only here, so both a missing layer and an id of
                                    // the wrong kind make the function return false.
                                    if (oLayer != null)
                                    {
                                        nLayer = oLayer.ObjectId;
                                        oLayer.Color = oLayer.Color;
                                        oLayer.Transparency = new Transparency(nTrans);
                                        isSuc = true;
                                    }
                                });

                                // Objekte, die auf dem Layer liegen, neu darstellen
                                if (isSuc & isMatch && nLayer != ObjectId.Null)
                                {
                                    // This second transaction starts after the first one has
                                    // finished. It visits only model-space entities on the changed
                                    // layer, so entities in paper space or inside block
                                    // definitions are not touched.
                                    TransactionHelper.Run(oTrans =>
                                    {
                                        bool bUpdated = false;
                                        BlockTable oBlockTable = oTrans.GetObject(oDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                                        BlockTableRecord oBlock = oTrans.GetObject(oBlockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                                        foreach (ObjectId nId in oBlock)
                                        {
                                            Entity oEnt = oTrans.GetObject(nId, OpenMode.ForRead) as Entity;

                                            if (oEnt != null)
                                            {
                                                if (oEnt.LayerId == nLayer)
                                                {
                                                    if (!bUpdated)
                                                        bUpdated = true;

                                                    // Each matching entity is upgraded to write and
                                                    // marked graphics-modified so its display is
                                                    // regenerated with the layer's new transparency.
                                                    oEnt.UpgradeOpen();
                                                    oEnt.RecordGraphicsModified(true);
                                                }
                                            }
                                        }

                                        // The graphics flush is queued only when at least one
                                        // entity matched, so an empty layer triggers no redraw.
                                        if (bUpdated)
                                            oTrans.TransactionManager.QueueForGraphicsFlush();
                                    });
                                }

                                // Returns whether the layer was found and changed. The redraw pass
                                // does not affect the result.
                                return isSuc;
                            }
                        }
                    }
                }
            }

            // Reached for a null buffer, a wrong argument count, or a percentage that is not an
            // Int16 or lies outside 0 to 100.
            return false;
        }

        //****************************************************************************
        // List all currently defined annotation scales
        //****************************************************************************
        [LispFunction("autocad_scalelist_get")]
        public static object LispScScaleListGet(ResultBuffer rb)
        {
            WriteLog("autocad_scalelist_get", rb);

            // The scale list is produced only for a call with no arguments. Any argument makes the
            // function return nil.
            if (rb == null)
            {
                Scales oScales = new Scales(Docs.CurrentDb);
                TypedValueCollection oScaleList = new TypedValueCollection();

                oScaleList.AddListBegin();
                // Each scale becomes a nested list (name paperUnits drawingUnits) inside one outer
                // list, so two scales give ((n1 p1 d1) (n2 p2 d2)).
                foreach (AnnotationScale scale in oScales)
                {
                    oScaleList.AddListBegin();
                    oScaleList.Add(scale.Name.ToTypedValue());
                    oScaleList.Add(scale.PaperUnits.ToTypedValue());
                    oScaleList.Add(scale.DrawingUnits.ToTypedValue());
                    oScaleList.AddListEnd();
                }
                oScaleList.AddListEnd();

                return oScaleList.ToResultBuffer();
            }

            return null;
        }

        //****************************************************************************
        // Add a new annotation scale
        //****************************************************************************
        [LispFunction("autocad_scalelist_set")]
        public static bool LispScScaleListSet(ResultBuffer rb)
        {
            WriteLog("autocad_scalelist_set", rb);

            if (rb != null)
            {
                TypedValue[] oArgs = rb.AsArray();

                // Exactly three arguments are required: a name text and two numbers, each of which
                // may be a short, long or real. Both numbers are widened to double in argument
                // order before Scales.Add, and its result is returned as is.
                if (oArgs.Length == 3 && oArgs[0].TypeCode == (int)LispDataType.Text && 
                    (oArgs[1].TypeCode == (int)LispDataType.Int16 || oArgs[1].TypeCode == (int)LispDataType.Int32 || oArgs[1].TypeCode == (int)LispDataType.Double) &&
                    (oArgs[2].TypeCode == (int)LispDataType.Int16 || oArgs[2].TypeCode == (int)LispDataType.Int32 || oArgs[2].TypeCode == (int)LispDataType.Double))
                {
                    return Scales.Add(Docs.CurrentDb, oArgs[0].Value.ToString(), Common.Convert.ToDouble(oArgs[1].Value), Common.Convert.ToDouble(oArgs[2].Value));
                }
            }

            return false;
        }

        //****************************************************************************
        // Get Mapping Data of a face
        //****************************************************************************
        [LispFunction("autocad_mapping_getdata")]
        public static ResultBuffer LispAcGetMapping(ResultBuffer rb)
        {
            ObjectId nFace;
            ObjectId nBase;
            MappingInfo oInfo;
            Point3d ptBase;

            WriteLog("autocad_mapping_getdata", rb);

            if (rb != null)
            {
                TypedValue[] oArgs = rb.AsArray();

                // The accepted pairs are (face-id point), (point face-id) and (face-id base-id).
                // The order of id and point does not matter, but when two ids are given the first
                // one is taken as the face.
                if (oArgs.Length == 2 && 
                    ((oArgs[0].TypeCode == (int)LispDataType.Point3d && oArgs[1].TypeCode == (int)LispDataType.ObjectId) ||
                    (oArgs[1].TypeCode == (int)LispDataType.Point3d && oArgs[0].TypeCode == (int)LispDataType.ObjectId) ||
                    (oArgs[1].TypeCode == (int)LispDataType.ObjectId && oArgs[0].TypeCode == (int)LispDataType.ObjectId)))
                {
                    rb = null;
                    nFace = ObjectId.Null;
                    nBase = ObjectId.Null;
                    ptBase = Point3d.Origin;
                    bool isPt = false;
                    // oInfo starts as a new MappingInfo. It is replaced only when the face, and
                    // the curve if one is given, open with the expected types.
                    oInfo = new MappingInfo();

                    // Daten aus Parametern ermitteln
                    if (oArgs[1].TypeCode == (int)LispDataType.ObjectId && oArgs[0].TypeCode == (int)LispDataType.ObjectId)
                    {
                        // 2D Mapping
                        nFace = (ObjectId)oArgs[0].Value;
                        nBase = (ObjectId)oArgs[1].Value;
                    }
                    else if (oArgs[0].TypeCode == (int)LispDataType.ObjectId)
                    {
                        // 3D Mapping
                        nFace = (ObjectId)oArgs[0].Value;
                        ptBase = (Point3d)oArgs[1].Value;
                        isPt = true;
                    }
                    else if (oArgs[1].TypeCode == (int)LispDataType.ObjectId)
                    {
                        // 3D Mapping
                        nFace = (ObjectId)oArgs[1].Value;
                        ptBase = (Point3d)oArgs[0].Value;
                        isPt = true;
                    }

                    // 2D Mapping
                    if (nFace != ObjectId.Null && nBase != ObjectId.Null)
                    {
                        // The transaction runs in the face's own database, which need not be the
                        // current drawing.
                        TransactionHelper.RunIn(nFace.Database, oTrans =>
                        {
                            Face oFace = oTrans.GetObject(nFace, OpenMode.ForRead) as Face;
                            Curve oCurve = oTrans.GetObject(nBase, OpenMode.ForRead) as Curve;

                            if (oFace != null && oCurve != null)
                                oInfo = Faces.GetMappingInfo(oFace, oCurve);
                        });
                    }
                    // 3D Mapping
                    else if (nFace != ObjectId.Null & isPt)
                    {
                        TransactionHelper.RunIn(nFace.Database, oTrans =>
                        {
                            Face oFace = oTrans.GetObject(nFace, OpenMode.ForRead) as Face;

                            if (oFace != null)
                                oInfo = Faces.GetMappingInfo(oFace, ptBase);
                        });
                    }
                    else if (nFace != ObjectId.Null)
                    {
                        TransactionHelper.RunIn(nFace.Database, oTrans =>
                        {
                            Face oFace = oTrans.GetObject(nFace, OpenMode.ForRead) as Face;

                            if (oFace != null)
                                oInfo = Faces.GetMappingInfo(oFace);
                        });
                    }

                    // Only a value different from MappingInfo.Null is turned into a list.
                    // Otherwise, including when no branch above ran, the function returns nil.
                    if (oInfo != MappingInfo.Null)
                    {
                        TypedValueCollection oList = new TypedValueCollection();

                        // The result shape is (sourceFile (coordinates...)
                        // (mappingCoordinates...)). Without a source file the first and last items
                        // become nil, giving for example (nil (p1 p2 p3 p4) nil).
                        oList.AddListBegin();
                        if (String.IsNullOrEmpty(oInfo.SourceFile))
                            oList.AddNil();
                        else
                            oList.Add(oInfo.SourceFile.ToTypedValue());

                        oList.AddListBegin();
                        oInfo.Coordinates.ToList().ForEach(p => oList.Add(p.ToTypedValue()));
                        oList.AddListEnd();

                        // Mapping coordinates are emitted only together with a source file, so a
                        // face that has coordinates but no file still reports nil in this slot.
                        if (String.IsNullOrEmpty(oInfo.SourceFile))
                            oList.AddNil();
                        else
                        {
                            oList.AddListBegin();
                            oInfo.MappingCoordinates.ToList().ForEach(p => oList.Add(p.ToTypedValue()));
                            oList.AddListEnd();
                        }

                        oList.AddListEnd();

                        return oList.ToResultBuffer();
                    }
                }
            }

            return null;
        }

        //****************************************************************************
        // Select a material and return the object id
        //****************************************************************************
        [LispFunction("autocad_mapping_selectmaterial")]
        public static object LispAcGetMaterial(ResultBuffer rb)
        {
            WriteLog("autocad_mapping_selectmaterial", rb);

            // Only a call without arguments opens the material selection. The chosen material's id
            // is returned, or nil when the selection yields ObjectId.Null.
            if (rb == null)
            {
                MappingInfo oInfo = Materials.SelectMaterial();

                if (oInfo.MaterialId != ObjectId.Null)
                    return oInfo.MaterialId;
            }

            return null;
        }

        //****************************************************************************
        // Get the vertices of a solid
        //****************************************************************************
        [LispFunction("autocad_solid_getvertices")]
        public static object LispAcGetSolidVertices(ResultBuffer rb)
        {
            WriteLog("autocad_solid_getvertices", rb);

            // Parameter prüfen
            if (rb != null)
            {
                // Object ids are read from the buffer starting at index 0. A null or empty result
                // leads to nil.
                ObjectId[] ids = rb.GetObjectIds(0);

                // Object ids angegeben
                if (ids != null && ids.Length > 0)
                {
                    // This holds one vertex sequence per solid, in the order the ids were given.
                    var points = new System.Collections.Generic.List<System.Collections.Generic.IEnumerable<Point3d>>();

                    // Solids laden
                    TransactionHelper.Run(oTrans =>
                    {
                        foreach (ObjectId id in ids)
                        {
                            var oObj = oTrans.GetObject(id, OpenMode.ForRead);

                            // Ids that are not 3D solids are skipped silently, so the number of
                            // sequences can be smaller than the number of ids.
                            if (oObj is Solid3d)
                            {
                                Solid3d oSolid = (Solid3d)oObj;
                                points.Add(oSolid.GetVertices());
                            }
                        }
                    });


                    // Objekt gefunden
                    if (points.Count == 0)
                    {
                        return null;
                    }
                    else if (points.Count == 1)
                    {
                        // A single solid returns its vertices as a flat list. Three ids of which
                        // only one is a solid also take this path, so the caller gets the same
                        // shape as for a single id.
                        return points[0].CreateResultBuffer();
                    }
                    else
                    {
                        // Several solids give a list of vertex lists, one per solid.
                        var data = new TypedValueCollection();

                        data.AddListBegin();
                        foreach (var p in points)
                            data.AddList(p);
                        data.AddListEnd();

                        return data.ToResultBuffer();
                    }
                }
            }

            return null;
        }

        //****************************************************************************
        // Get the edges of a solid
        //****************************************************************************
        [LispFunction("autocad_solid_getedges")]
        public static object LispAcGetSolidEdges(ResultBuffer rb)
        {
            WriteLog("autocad_solid_getedges", rb);

            // Parameter prüfen
            if (rb != null)
            {
                ObjectId[] ids = rb.GetObjectIds(0);

                // Object ids angegeben
                if (ids != null && ids.Length > 0)
                {
                    var edges = new System.Collections.Generic.List<System.Collections.Generic.IEnumerable<Curve3d>>();

                    // Solids laden
                    TransactionHelper.Run(oTrans =>
                    {
                        foreach (ObjectId id in ids)
                        {
                            var oObj = oTrans.GetObject(id, OpenMode.ForRead);

                            if (oObj is Solid3d)
                            {
                                Solid3d oSolid = (Solid3d)oObj;
                                // Each solid contributes its edges as Curve3d objects. Only their
                                // start and end points are used below.
                                edges.Add(oSolid.GetEdges());
                            }
                        }
                    });


                    // Objekt gefunden
                    if (edges.Count == 0)
                    {
                        return null;
                    }
                    else if (edges.Count == 1)
                    {
                        // Each edge is written as a two-point list (start end), so one solid gives
                        // ((s1 e1) (s2 e2) ...). A curved edge is reduced to its two endpoints.
                        var data = new TypedValueCollection();

                        data.AddListBegin();

                        foreach (var c in edges[0])
                        {
                            data.AddListBegin();
                            data.Add(c.StartPoint.ToTypedValue());
                            data.Add(c.EndPoint.ToTypedValue());
                            data.AddListEnd();
                        }

                        data.AddListEnd();

                        return data.ToResultBuffer();
                    }
                    else
                    {
                        // With several solids, each one gets its own list of edge pairs, which
                        // adds one nesting level: (((s e) ...) ((s e) ...)).
                        var data = new TypedValueCollection();

                        data.AddListBegin();

                        foreach (var lst in edges)
                        {
                            data.AddListBegin();

                            foreach (var c in lst)
                            {
                                data.AddListBegin();
                                data.Add(c.StartPoint.ToTypedValue());
                                data.Add(c.EndPoint.ToTypedValue());
                                data.AddListEnd();
                            }

                            data.AddListEnd();
                        }

                        data.AddListEnd();

                        return data.ToResultBuffer();
                    }
                }
            }

            return null;
        }

        //****************************************************************************
        // Get the surfaces of a solid
        //****************************************************************************
        [LispFunction("autocad_solid_getsurfaces")]
        public static object LispAcGetSolidSurfaces(ResultBuffer rb)
        {
            WriteLog("autocad_solid_getsurfaces", rb);

            // Parameter prüfen
            if (rb != null)
            {
                ObjectId[] ids = rb.GetObjectIds(0);

                // Object ids angegeben
                if (ids != null && ids.Length > 0)
                {
                    var objects = new System.Collections.Generic.List<System.Collections.Generic.IEnumerable<Point3dCollection>>();

                    // Solids laden
                    TransactionHelper.Run(oTrans =>
                    {
                        foreach (ObjectId id in ids)
                        {
                            var oObj = oTrans.GetObject(id, OpenMode.ForRead);

                            if (oObj is Solid3d)
                            {
                                Solid3d oSolid = (Solid3d)oObj;
                                // Each surface comes back as a Point3dCollection and is written
                                // below as one point list.
                                objects.Add(oSolid.GetSurfaces());
                            }
                        }
                    });


                    // Objekt gefunden
                    if (objects.Count == 0)
                    {
                        return null;
                    }
                    else if (objects.Count == 1)
                    {
                        // One solid gives a list of point lists, one per surface: ((p p p) (p p p)
                        // ...).
                        var data = new TypedValueCollection();

                        data.AddListBegin();

                        foreach(var pl in objects[0])
                            data.AddList(pl);

                        data.AddListEnd();

                        return data.ToResultBuffer();
                    }
                    else
                    {
                        // Several solids add one nesting level, with a list of surfaces per solid
                        // in id order.
                        var data = new TypedValueCollection();

                        data.AddListBegin();

                        foreach (var source in objects)
                        {
                            data.AddListBegin();

                            foreach (var pl in source)
                            {
                                data.AddList(pl);
                            }

                            data.AddListEnd();
                        }

                        data.AddListEnd();

                        return data.ToResultBuffer();
                    }
                }
            }

            return null;
        }


        //****************************************************************************
        // POINT SELECTION FROM GIVEN LIST!
        //****************************************************************************
        [LispFunction("autocad_point_fromlist")]
        public static object LispScAutoCADPointFromList(ResultBuffer rb)
        {
            // result stays nil for a null buffer and whenever no point is chosen.
            object result = null;

            WriteLog("autocad_point_fromlist", rb);

            if (rb != null)
            {
                // The defaults are color index 1, marker size 30 and a German prompt. Each can be
                // overridden by an argument.
                int nColor = 1;
                double nMarkerSize = 30;
                string sKeyWords = "\nWählen Sie den gewünschten Punkt: ";

                Point3dCollection lstPoints = new Point3dCollection();

                TypedValue[] oArgs = rb.AsArray();

                // Only the first three positions are classified, and each item's type decides its
                // role regardless of position. A short or long sets the color, a real sets the
                // marker size, a text sets the prompt, and a point or list adds candidates. Any
                // other type returns nil at once.
                int i;
                for (i = 0; i < 3; i++)
                {
                    if (oArgs.Length > i)
                    {
                        if (oArgs[i].TypeCode == (int)LispDataType.Int16)
                            nColor = Common.Convert.ToInt(oArgs[i].Value);
                        else if (oArgs[i].TypeCode == (int)LispDataType.Int32)
                            nColor = Common.Convert.ToInt(oArgs[i].Value);
                        else if (oArgs[i].TypeCode == (int)LispDataType.Double)
                            nMarkerSize = Common.Convert.ToDouble(oArgs[i].Value);
                        else if (oArgs[i].TypeCode == (int)LispDataType.Text)
                            sKeyWords = oArgs[i].Value.ToString();
                        else if (oArgs[i].TypeCode == (int)LispDataType.Point3d)
                            lstPoints.Add((Point3d)oArgs[i].Value);
                        else if (oArgs[i].TypeCode == (int)LispDataType.Point2d)
                            lstPoints.Add(Points.To3d((Point2d)oArgs[i].Value));
                        else if (oArgs[i].TypeCode == (int)LispDataType.ListBegin)
                        {
                            // GetPoints reads the list that starts at index i, and i is then moved
                            // to the matching ListEnd. Example: (1 (p1 p2)) is Int16, ListBegin,
                            // p1, p2, ListEnd. The list starts at i = 1, i advances to 4, and the
                            // loop ends with i = 5.
                            foreach (Point3d p in oArgs.GetPoints(i))
                                lstPoints.Add(p);
                            while (i < oArgs.Length - 1 && oArgs[i].TypeCode != (int)LispDataType.ListEnd) i++;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // i > 2 means the loop did not stop early for lack of arguments. If at least five
                // items exist and items 3 and 4 are ListBegin and a 3D point, that list's points
                // are added as well.
                if (i > 2 && oArgs.Length > 4)
                {
                    if (oArgs[3].TypeCode == (int)LispDataType.ListBegin && oArgs[4].TypeCode == (int)LispDataType.Point3d)
                    {
                        // dxf 10
                        foreach (Point3d p in oArgs.GetPoints(3))
                            lstPoints.Add(p);
                    }
                }


                // Two or more candidates start an interactive pick. Exactly one is returned
                // without prompting, and none yields nil.
                if (lstPoints.Count > 1)
                {
                    Document _Doc = Docs.CurrentDoc;
                    Point3d ptBase = Point3d.Origin;
                    bool ptOkay = false;

                    // The document lock and the transaction span marker creation, the prompt and
                    // the cleanup below.
                    using (_Doc.LockDocument())
                    {
                        using (_Doc.Database.TransactionManager.StartTransaction())
                        {
                            var myEditor = _Doc.Editor;

                            // Marker einfügen
                            ObjectId idSymbol = Symbols.GetOrCreateCross(_Doc.Database);
                            TransientManager _TM = TransientManager.CurrentTransientManager;

                            System.Collections.Generic.List<long> newTransients = new System.Collections.Generic.List<long>();

                            // One transient cross marker is added per candidate, in the chosen
                            // size and color. The returned ids are kept so that exactly these
                            // markers are removed afterwards.
                            foreach (Point3d pt in lstPoints)
                                newTransients.Add(TransientMarkers.Add(pt, idSymbol, nMarkerSize,0, nColor,true, "PointFromList"));

                            // "Gummibandlinie"
                            PromptPointOptions ppo = new PromptPointOptions(sKeyWords);
                            // AllowNone lets the user press Enter without picking. That gives a
                            // status other than OK and therefore a nil result.
                            ppo.AllowNone = true;
                            ppo.UseBasePoint = false;
                            ppo.UseDashedLine = false;

                            Point3d oBase = Point3d.Origin;
                            // A zero-length line is registered as a short-term transient in the
                            // viewports. The point monitor moves its ends so it acts as a rubber
                            // band from the cursor to the nearest candidate.
                            Line oLine = new Line(oBase, oBase);
                            oLine.ColorIndex = nColor;
                            IntegerCollection oViewports = View.GetViewportNumbers();
                            _TM.AddTransient(oLine, TransientDrawingMode.DirectShortTerm, 128, oViewports);

                            // Runs on every cursor move. It snaps the line end to the candidate
                            // nearest the computed cursor point, updates the transient, reapplies
                            // the current view so the change is displayed, and appends a hint to
                            // the tooltip.
                            PointMonitorEventHandler pm = (sender, e) =>
                            {
                                oLine.StartPoint = e.Context.ComputedPoint;
                                oLine.EndPoint = Points.Nearest(lstPoints, oLine.StartPoint);
                                _TM.UpdateTransient((Drawable)oLine, oViewports);

                                _Doc.Editor.SetCurrentView(_Doc.Editor.GetCurrentView());

                                string sTooltip = "Wählen Sie einen der markierten Punkte aus!";
                                string sLineFeed = "";

                                // A line break is inserted only when an existing tooltip is
                                // non-empty and does not already end with a newline. The hint then
                                // starts on its own line without an empty line before it.
                                if (e.Context.ToolTipText != null && e.Context.ToolTipText != "" && e.Context.ToolTipText.Substring(e.Context.ToolTipText.Length - 1) != "\n")
                                    sLineFeed = "\r\n";

                                e.AppendToolTipText(sLineFeed + sTooltip);
                            };
                            // The handler is attached just before the prompt and detached after
                            // it, so it affects only this pick.
                            myEditor.PointMonitor += pm;

                            // Benutzereingabe auswerten
                            System.Media.SystemSounds.Asterisk.Play();
                            PromptPointResult point = myEditor.GetPoint(ppo);

                            if (point.Status == Bricscad.EditorInput.PromptStatus.OK)
                            {
                                // The picked point is replaced by the nearest candidate, so the
                                // result is always one of the listed points even if the click was
                                // far from all of them.
                                ptBase = Points.Nearest(lstPoints, (Point3d)point.Value);
                                ptOkay = true;
                            }

                            // Marker wieder entfernen
                            TransientMarkers.Remove(_Doc, newTransients);

                            _TM.EraseTransient(oLine, oViewports);
                            oLine.Dispose();
                            myEditor.PointMonitor -= pm;
                        }
                    }

                    if (ptOkay)
                        result = ptBase;
                    else
                        result = null;
                }
                else if (lstPoints.Count == 1)
                    result = lstPoints[0];
                else
                    result = null;
            }

            return result;
        }


        //****************************************************************************
        // FUNKTIONEN FÜR DIE SCFUNCTIONS PROGRESS BAR!!!
        //****************************************************************************
        [LispFunction("autocad_progress_active")]
        public static Boolean LispScAutoCADProgressActive(ResultBuffer rb)
        {
            WriteLog("autocad_progress_active", rb);

            // Reports the Progress state only for a call without arguments. Any argument gives
            // false.
            if (rb == null)
                return Progress.Active;

            return false;
        }

        /// <summary>
        /// Needs exactly a header text and a step count as a short integer, so ("Export" 120)
        /// starts the bar with 120 steps. A long integer count or reversed arguments return false
        /// without starting it.
        /// </summary>
        [LispFunction("autocad_progress_start")]
        public static Boolean LispScAutoCADProgressStart(ResultBuffer rb)
        {
            WriteLog("autocad_progress_start", rb);

            if (rb == null)
            {
                return false;
            }
            else
            {
                TypedValue[] oArgs = rb.AsArray();

                if (oArgs.Length == 2 && oArgs[0].TypeCode == (int)LispDataType.Text && oArgs[1].TypeCode == (int)LispDataType.Int16)
                {
                    int iCount = Convert.ToInt32(oArgs[1].Value);
                    string sHeader = oArgs[0].Value.ToString();

                    Progress.Start(sHeader, iCount);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With no arguments, returns what Progress.Continue reports for the next step. With
        /// arguments it returns false without advancing.
        /// </summary>
        [LispFunction("autocad_progress_continue")]
        public static Boolean LispScAutoCADProgressContinue(ResultBuffer rb)
        {
            WriteLog("autocad_progress_continue", rb);

            if (rb == null)
                return Progress.Continue();

            return false;
        }

        /// <summary>
        /// Stops the progress display and returns T for a call without arguments. With arguments
        /// nothing is stopped.
        /// </summary>
        [LispFunction("autocad_progress_stop")]
        public static Boolean LispScAutoCADProgressStop(ResultBuffer rb)
        {
            WriteLog("autocad_progress_stop", rb);

            if (rb == null)
            {
                Progress.Stop();
                return true;
            }

            return false;
        }

        //******************************************************************************************************
        // HILFSFUNKTIONEN
        //******************************************************************************************************
        private static Boolean IsBoolean(TypedValue oVal)
        {
            // Both T and nil count as boolean values. IsTrue below accepts only T.
            if (oVal.TypeCode == (int)LispDataType.T_atom || oVal.TypeCode == (int)LispDataType.Nil)
                return true;

            return false;

        }

        private static Boolean IsTrue(TypedValue oVal)
        {
            // Any type other than T, including nil, numbers and text, is treated as false.
            if (oVal.TypeCode == (int)LispDataType.T_atom)
                return true;

            return false;

        }

    } // Class ScFunctions
} // Namespace braraVia
