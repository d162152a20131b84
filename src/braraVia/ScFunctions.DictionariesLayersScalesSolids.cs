/*
 * Exposes drawing operations to AutoLISP as functions registered through LispFunction attributes:
 * extension dictionary access and deletion, layer transparency, the annotation scale list, face
 * texture mapping data, material selection, and vertex, edge and surface extraction from 3D
 * solids. Every function first passes its name and raw arguments to WriteLog, then checks the
 * ResultBuffer's count and type codes before touching the database. Database work happens inside
 * TransactionHelper callbacks, and the lambdas write results into locals that are read after the
 * callback returns. Results go back to LISP as nested lists built with TypedValueCollection, where
 * each AddListBegin is paired with an AddListEnd. Arguments that are missing or of the wrong type
 * make a function return nil or false instead of throwing.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using System;
using System.Collections.Generic;
using System.Linq;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        /// <summary>
        /// Same entry as autocad_dict_getorcreate, except that it passes false instead of true as
        /// the last argument of GetOrCreateDictionary.
        /// </summary>
        [LispFunction("autocad_dict_get")]
        public static object LispScDictGet(ResultBuffer rb)
        {
            ScFunctions.WriteLog("autocad_dict_get", rb);
            return ScFunctions.GetOrCreateDictionary(rb, false);
        }

        /// <summary>
        /// Passes true to the shared GetOrCreateDictionary helper; the rest of the argument
        /// handling lives in that helper.
        /// </summary>
        [LispFunction("autocad_dict_getorcreate")]
        public static object LispScDictGetOrCreate(ResultBuffer rb)
        {
            ScFunctions.WriteLog("autocad_dict_getorcreate", rb);
            return ScFunctions.GetOrCreateDictionary(rb, true);
        }

        /// <summary>
        /// Deletes by the kind of object given: an xrecord is purged, and for a dictionary or an
        /// entity the named entry is removed. It returns nil in every case, so LISP callers cannot
        /// tell whether anything was deleted.
        /// </summary>
        [LispFunction("autocad_dict_delete")]
        public static object LispScDictDelete(ResultBuffer rb)
        {
            ScFunctions.WriteLog("autocad_dict_delete", rb);

            if (rb != null)
            {
                ObjectId? obj = null;
                string dictname = null;
                // A non-null ResultBuffer holds at least one value, so args[0] can be read without
                // a count check; the optional name needs the Count check below.
                TypedValueCollection args = new TypedValueCollection(rb);

                // If the first argument is not an ObjectId, obj stays null and the function does
                // nothing.
                if (args[0].IsTypeOf(LispDataType.ObjectId))
                    obj = (ObjectId)args[0].Value;

                // The entry name is optional; without it dictname stays null and is still passed
                // to DeleteDictionaryEntry.
                if (args.Count > 1 && args[1].IsTypeOf(LispDataType.Text))
                    dictname = args[1].Value.ToString();

                if (obj.HasValue)
                {
                    TransactionHelper.Run((trans) =>
                    {
                        // The branch is chosen from the class metadata carried by the ObjectId, so
                        // the right type is known before the object is opened for write.
                        switch (obj.Value.ObjectClass.DxfName)
                        {
                            case "XRECORD":
                                {
                                    Xrecord obj2 = trans.GetObject(obj.Value, OpenMode.ForWrite) as Xrecord;
                                    // For an xrecord the name argument is ignored and the whole
                                    // record is handed to Purge.
                                    ExtDic.Purge(obj2, trans);
                                    break;
                                }
                            case "DICTIONARY":
                                {
                                    DBDictionary obj2 = trans.GetObject(obj.Value, OpenMode.ForWrite) as DBDictionary;
                                    ExtDic.DeleteDictionaryEntry(obj2, trans, dictname);
                                    break;
                                }
                            default:
                                {
                                    // Objects that are neither xrecords, dictionaries nor entities
                                    // cast to null here and are skipped silently.
                                    Entity obj2 = trans.GetObject(obj.Value, OpenMode.ForWrite) as Entity;
                                    if (obj2 != null)
                                        ExtDic.DeleteDictionaryEntry(obj2, trans, dictname);
                                    break;
                                }
                        }
                    });
                }
            }

            return null;
        }

        [LispFunction("autocad_layer_createfilters")]
        public static object LispScAutoCADLayerCreateFilters(ResultBuffer rb)
        {
            ScFunctions.WriteLog("autocad_layer_createfilters", rb);
            // Any arguments are only logged; the return value of CreateFilters goes straight back
            // to LISP.
            return LayerFilterDefinitons.CreateFilters();
        }

        /// <summary>
        /// Lisp funkcija za transparentnost layera.
        /// 
        /// Argumenti:
        /// 1. Layer, ime ili ObjectID
        /// 2. Transparency, Int16, manje ili jednako 100 i vece ili jednako 0
        /// 3. Opciono, T za osvezavanje entiteta na layeru
        /// Povratna vrednost: true ako je transparentnost postavljena, inace false
        /// </summary>
        /// <param name="rb">List od dva ili tri elementa</param>
        [LispFunction("autocad_layer_transparency")]
        public static bool LispScAutoCADLayerTransparency(ResultBuffer rb)
        {
            ScFunctions.WriteLog("autocad_layer_transparency", rb);

            if (rb != null)
            {
                TypedValue[] arrArgs = rb.AsArray();
                if (arrArgs.Length == 2 || arrArgs.Length == 3)
                {
                    // Only a 16-bit integer is accepted, so a value LISP passes as a 32-bit
                    // integer, or a real, makes the call return false.
                    if (arrArgs[1].TypeCode == (Int16)LispDataType.Int16 && (Int16)arrArgs[1].Value <= 100 && (Int16)arrArgs[1].Value >= 0)
                    {
                        // Converts the percent into an alpha byte where 0 percent is opaque. For
                        // example, 0 gives floor(255 × 1.0) = 255, 50 gives floor(127.5) = 127,
                        // and 100 gives 0.
                        Byte nTrans = Convert.ToByte(Math.Floor(255.0 * ((100 - (Int16)arrArgs[1].Value) / 100.0)));
                        Boolean isSuc = false;
                        // With two arguments, entity refresh is on by default. With three, it is
                        // on only when the third argument is T, so passing nil turns it off.
                        Boolean isEntity = arrArgs.Length == 2 ? true : arrArgs[2].TypeCode == (Int16)LispDataType.T_atom;
                        ObjectId nLayer = ObjectId.Null;

                        // A first argument that is neither an ObjectId nor a name falls through to
                        // the final return false.
                        if (arrArgs[0].TypeCode == (Int16)LispDataType.ObjectId || arrArgs[0].TypeCode == (Int16)LispDataType.Text)
                        {
                            Database oDb = Docs.CurrentDb;
                            TransactionHelper.Run((Transaction oTrans) =>
                            {
                                LayerTable oTable = (LayerTable)oTrans.GetObject(oDb.LayerTableId, OpenMode.ForRead, false);
                                LayerTableRecord oRec = null;

                                if (arrArgs[0].TypeCode == (Int16)LispDataType.ObjectId)
                                {
                                    // An ObjectId is accepted only if it belongs to the layer
                                    // table, so an id for any other object leaves oRec null and
                                    // the call returns false.
                                    if (oTable.Has((ObjectId)arrArgs[0].Value) == true)
                                    {
                                        oRec = (LayerTableRecord)oTrans.GetObject((ObjectId)arrArgs[0].Value, OpenMode.ForWrite, false);
                                    }
                                }
                                if (arrArgs[0].TypeCode == (Int16)LispDataType.Text)
                                {
                                    // Name lookup goes through the layer table indexer only after
                                    // Has confirms the name exists, because the indexer is not
                                    // used for missing names.
                                    if (oTable.Has(arrArgs[0].Value.ToString()) == true)
                                    {
                                        oRec = (LayerTableRecord)oTrans.GetObject(oTable[arrArgs[0].Value.ToString()], OpenMode.ForWrite, false);
                                    }
                                }

                                if (oRec != null)
                                {
                                    // The layer id is copied out so that the second transaction
                                    // can find matching entities without keeping this record open.
                                    nLayer = oRec.ObjectId;
                                    oRec.Color = oRec.Color;
                                    oRec.Transparency = new Transparency(nTrans);
                                    isSuc = true;
                                }
                            });
                            // The refresh runs in a separate transaction after the first one has
                            // finished, and only when a layer was found and updated.
                            if (isSuc == true && isEntity == true && nLayer != ObjectId.Null)
                            {
                                TransactionHelper.Run((Transaction oTrans) =>
                                {
                                    Boolean isDirty = false;
                                    BlockTable oTable = (BlockTable)oTrans.GetObject(oDb.BlockTableId, OpenMode.ForRead);
                                    BlockTableRecord oRec = (BlockTableRecord)oTrans.GetObject(oTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                                    // Only model space is scanned, so entities in paper space
                                    // layouts or inside block definitions are not marked for
                                    // redraw.
                                    foreach (ObjectId objId in oRec)
                                    {
                                        Entity oEnt = oTrans.GetObject(objId, OpenMode.ForRead) as Entity;
                                        if (oEnt != null && oEnt.LayerId == nLayer)
                                        {
                                            // isDirty only records that at least one entity
                                            // matched, so that the graphics flush below is queued
                                            // once rather than per entity.
                                            if (isDirty == false)
                                            {
                                                isDirty = true;
                                            }
                                            // Each matching entity is upgraded from read to write
                                            // only when needed, and RecordGraphicsModified marks
                                            // it so that its display is regenerated with the new
                                            // layer transparency.
                                            oEnt.UpgradeOpen();
                                            oEnt.RecordGraphicsModified(true);
                                        }
                                    }
                                    if (isDirty == true)
                                    {
                                        oTrans.TransactionManager.QueueForGraphicsFlush();
                                    }
                                });
                            }
                            // The result reports only whether the transparency was set; the
                            // refresh pass does not affect it.
                            return isSuc;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Vraca listu skala crteza
        /// </summary>
        [LispFunction("autocad_scalelist_get")]
        public static object LispScScaleListGet(ResultBuffer rb)
        {
            // Takes no arguments and returns one list holding, for each annotation scale, a
            // sublist (name paper-units drawing-units).
            ScFunctions.WriteLog("autocad_scalelist_get", rb);

            // Any argument at all makes the function return nil instead of the list.
            if (rb == null)
            {
                Scales coll = new Scales(Docs.CurrentDb);
                TypedValueCollection outVal = new TypedValueCollection();
                outVal.AddListBegin();
                foreach (AnnotationScale scale in coll)
                {
                    outVal.AddListBegin();
                    outVal.Add(scale.Name.ToTypedValue());
                    outVal.Add(scale.PaperUnits.ToTypedValue());
                    outVal.Add(scale.DrawingUnits.ToTypedValue());
                    outVal.AddListEnd();
                }
                outVal.AddListEnd();
                return outVal.ToResultBuffer();
            }
            return null;
        }

        /// <summary>
        /// Dodavanje scale u listu skala
        /// </summary>
        [LispFunction("autocad_scalelist_set")]
        public static bool LispScScaleListSet(ResultBuffer rb)
        {
            // Expects exactly three arguments: a text name, then paper units and drawing units,
            // each a real or an integer. For example, ("1:50" 1 50) is converted to doubles 1.0
            // and 50.0 before Scales.Add is called.
            ScFunctions.WriteLog("autocad_scalelist_set", rb);

            if (rb != null)
            {
                TypedValue[] outVal = rb.AsArray();
                if (outVal.Length == 3 && outVal[0].TypeCode == (Int16)LispDataType.Text && (outVal[1].TypeCode == (Int16)LispDataType.Double || outVal[1].TypeCode == (Int16)LispDataType.Int16 || outVal[1].TypeCode == (Int16)LispDataType.Int32) && (outVal[2].TypeCode == (Int16)LispDataType.Double || outVal[2].TypeCode == (Int16)LispDataType.Int16 || outVal[2].TypeCode == (Int16)LispDataType.Int32))
                    return Scales.Add(Docs.CurrentDb, outVal[0].Value.ToString(), Common.Convert.ToDouble(outVal[1].Value), Common.Convert.ToDouble(outVal[2].Value));
            }
            return false;
        }

        #region GetMapping / GetMaterials

        [LispFunction("autocad_mapping_getdata")]
        public static ResultBuffer LispAcGetMapping(ResultBuffer rb)
        {
            // Reads texture mapping data from a Face. The face can be given alone with an ObjectId
            // and a point in either order, or as two ObjectIds where the second is a base curve.
            ScFunctions.WriteLog("autocad_mapping_getdata", rb);

            if (rb == null)
                return null;

            TypedValue[] args = rb.AsArray();
            // Rejects any call that does not have exactly two arguments matching one of the three
            // accepted type pairings.
            if (args.Length != 2 || !(
                (args[0].TypeCode == (Int16)LispDataType.Point3d && args[1].TypeCode == (Int16)LispDataType.ObjectId) ||
                (args[1].TypeCode == (Int16)LispDataType.Point3d && args[0].TypeCode == (Int16)LispDataType.ObjectId) ||
                (args[1].TypeCode == (Int16)LispDataType.ObjectId && args[0].TypeCode == (Int16)LispDataType.ObjectId)))
                return null;


            rb = null;
            ObjectId nFace = ObjectId.Null, nBase = ObjectId.Null;
            Point3d ptBase = Point3d.Origin;
            Boolean isFaceBase = false;

            MappingInfo oInfo = default;

            // The two-id case is tested first because the branches below each check only one
            // argument's type and would otherwise take an id as a point.
            if (args[1].TypeCode == (Int16)LispDataType.ObjectId && args[0].TypeCode == (Int16)LispDataType.ObjectId)
            {
                nFace = (ObjectId)args[0].Value;
                nBase = (ObjectId)args[1].Value;
            }
            else if (args[0].TypeCode == (Int16)LispDataType.ObjectId)
            {
                nFace = (ObjectId)args[0].Value;
                ptBase = (Point3d)args[1].Value;
                isFaceBase = true;
            }
            else if (args[1].TypeCode == (Int16)LispDataType.ObjectId)
            {
                nFace = (ObjectId)args[1].Value;
                ptBase = (Point3d)args[0].Value;
                isFaceBase = true;
            }

            // nBase is set only in the two-id branch, so this condition singles out the
            // face-and-curve call.
            if (nFace != ObjectId.Null && nBase != ObjectId.Null)
            {
                // The transaction runs in the database that owns the face, not necessarily the
                // current document's database.
                TransactionHelper.RunIn(nFace.Database, (Transaction oTrans) =>
                {
                    DBObject oObj = oTrans.GetObject(nFace, OpenMode.ForRead);
                    DBObject oBase = oTrans.GetObject(nBase, OpenMode.ForRead);
                    // If the face id does not point to a Face or the base is not a Curve, oInfo
                    // keeps its default value.
                    if (oObj is Face && oBase is Curve curveObj)
                        oInfo = Faces.GetMappingInfo((Face)oObj, curveObj);
                });
            }
            else if (nFace != ObjectId.Null && isFaceBase)
            {
                TransactionHelper.RunIn(nFace.Database, (Transaction oTrans) =>
                {
                    DBObject oObj = oTrans.GetObject(nFace, OpenMode.ForRead);
                    if (oObj is Face)
                        oInfo = Faces.GetMappingInfo((Face)oObj, ptBase);
                });
            }
            else if (nFace != ObjectId.Null)
            {
                TransactionHelper.RunIn(nFace.Database, (Transaction oTrans) =>
                {
                    DBObject oObj = oTrans.GetObject(nFace, OpenMode.ForRead);
                    if (oObj is Face)
                        oInfo = Faces.GetMappingInfo((Face)oObj);
                });
            }

            // Nothing is returned unless one of the lookups produced data that differs from
            // MappingInfo.Null.
            if (oInfo != MappingInfo.Null)
            {
                TypedValueCollection coll = new TypedValueCollection();

                // Result shape is (source (coordinates...) (mapping-coordinates...)), with nil in
                // place of the source when there is no source file name.
                coll.AddListBegin();
                if (String.IsNullOrEmpty(oInfo.SourceFile))
                    coll.AddNil();
                else
                    coll.Add(oInfo.SourceFile.ToTypedValue());

                coll.AddListBegin();
                oInfo.Coordinates.ToList().ForEach((Point3d p) => coll.Add(p.ToTypedValue()));
                coll.AddListEnd();

                // Mapping coordinates are emitted only when a source file is present; otherwise
                // the third element is nil even if mapping coordinates exist.
                if (String.IsNullOrEmpty(oInfo.SourceFile))
                {
                    coll.AddNil();
                }
                else
                {
                    coll.AddListBegin();
                    oInfo.MappingCoordinates.ToList().ForEach((Point3d p) => coll.Add(p.ToTypedValue()));
                    coll.AddListEnd();
                }
                coll.AddListEnd();

                return coll.ToResultBuffer();
            }
            else
            {
                return null;
            }
        }

        [LispFunction("autocad_mapping_selectmaterial")]
        public static object LispAcGetMaterial(ResultBuffer rb)
        {
            ScFunctions.WriteLog("autocad_mapping_selectmaterial", rb);

            // Works only when called with no arguments. It returns the chosen material's ObjectId,
            // or nil when SelectMaterial yields a null id.
            if (rb == null)
            {
                MappingInfo coll = Materials.SelectMaterial();
                if (coll.MaterialId != ObjectId.Null)
                    return coll.MaterialId;
            }
            return null;
        }

        #endregion GetMapping / GetMaterials

        #region Solid Methods

        [LispFunction("autocad_solid_getvertices")]
        public static object LispAcGetSolidVertices(ResultBuffer rb)
        {
            ScFunctions.WriteLog("autocad_solid_getvertices", rb);

            if (rb != null)
            {
                ObjectId[] ids = rb.GetObjectIds(0);

                if (ids != null && ids.Length > 0)
                {
                    // One entry is added per Solid3d found; ids of other object types are skipped
                    // without error.
                    var points = new List<IEnumerable<Point3d>>();
                    TransactionHelper.Run((Transaction oTrans) =>
                    {
                        foreach (ObjectId objId in ids)
                        {
                            DBObject oObj = oTrans.GetObject(objId, OpenMode.ForRead);
                            if (oObj is Solid3d)
                            {
                                Solid3d o = (Solid3d)oObj;
                                points.Add(o.GetVertices());
                            }
                        }
                    });

                    // The nesting depends on how many solids were found, not on how many ids were
                    // passed. One solid among several ids returns a flat vertex list, two or more
                    // return a list of per-solid lists, and none returns nil.
                    if (points.Count == 0)
                        return null;
                    else if (points.Count == 1)
                        return points[0].CreateResultBuffer();
                    else
                    {
                        TypedValueCollection coll = new TypedValueCollection();
                        coll.AddListBegin();
                        foreach (var p in points)
                            coll.AddList(p);
                        coll.AddListEnd();

                        return coll.ToResultBuffer();
                    }
                }
            }

            return null;
        }

        [LispFunction("autocad_solid_getedges")]
        public static object LispAcGetSolidEdges(ResultBuffer rb)
        {
            ScFunctions.WriteLog("autocad_solid_getedges", rb);

            if (rb != null)
            {
                ObjectId[] ids = rb.GetObjectIds(0);

                if (ids != null && ids.Length > 0)
                {
                    var edges = new List<IEnumerable<Curve3d>>();
                    TransactionHelper.Run((Transaction oTrans) =>
                    {
                        foreach (ObjectId objId in ids)
                        {
                            DBObject oObj = oTrans.GetObject(objId, OpenMode.ForRead);
                            if (oObj is Solid3d)
                            {
                                Solid3d o = (Solid3d)oObj;
                                edges.Add(o.GetEdges());
                            }
                        }
                    });

                    // With one solid the result is a list of (start end) pairs. With several, each
                    // solid's pairs are wrapped in their own list, one level deeper.
                    if (edges.Count == 0)
                        return null;
                    else if (edges.Count == 1)
                    {
                        TypedValueCollection coll = new TypedValueCollection();
                        coll.AddListBegin();

                        foreach (Curve3d edge in edges[0])
                        {
                            coll.AddListBegin();
                            // Only the endpoints of each edge curve are kept, so a curved edge is
                            // reduced to the chord between its ends.
                            coll.Add(edge.StartPoint.ToTypedValue());
                            coll.Add(edge.EndPoint.ToTypedValue());

                            coll.AddListEnd();
                        }

                        coll.AddListEnd();

                        return coll.ToResultBuffer();
                    }
                    else
                    {

                        TypedValueCollection coll = new TypedValueCollection();

                        coll.AddListBegin();
                        foreach (var edge in edges)
                        {
                            coll.AddListBegin();

                            foreach (Curve3d edg in edge)
                            {
                                coll.AddListBegin();
                                coll.Add(edg.StartPoint.ToTypedValue());
                                coll.Add(edg.EndPoint.ToTypedValue());

                                coll.AddListEnd();
                            }

                            coll.AddListEnd();
                        }
                        coll.AddListEnd();

                        return coll.ToResultBuffer();
                    }

                }
            }

            return null;
        }

        [LispFunction("autocad_solid_getsurfaces")]
        public static object LispAcGetSolidSurfaces(ResultBuffer rb)
        {
            ScFunctions.WriteLog("autocad_solid_getsurfaces", rb);

            if (rb != null)
            {
                ObjectId[] ids = rb.GetObjectIds(0);

                if (ids != null && ids.Length > 0)
                {
                    var objects = new List<IEnumerable<Point3dCollection>>();
                    TransactionHelper.Run((Transaction oTrans) =>
                    {
                        foreach (ObjectId objId in ids)
                        {
                            DBObject oObj = oTrans.GetObject(objId, OpenMode.ForRead);
                            if (oObj is Solid3d)
                            {
                                Solid3d o = (Solid3d)oObj;
                                objects.Add(o.GetSurfaces());
                            }
                        }
                    });

                    // Each surface is added as one list of its points. A single solid gives a list
                    // of surfaces, and several solids give a list of per-solid surface lists.
                    if (objects.Count == 0)
                        return null;
                    else if (objects.Count == 1)
                    {
                        TypedValueCollection coll = new TypedValueCollection();
                        coll.AddListBegin();

                        foreach (Point3dCollection surface in objects[0])
                        {
                            coll.AddList(surface);
                        }

                        coll.AddListEnd();

                        return coll.ToResultBuffer();
                    }
                    else
                    {
                        TypedValueCollection coll = new TypedValueCollection();
                        coll.AddListBegin();

                        foreach (var edge in objects)
                        {
                            coll.AddListBegin();

                            foreach (Point3dCollection surface in edge)
                            {
                                coll.AddList(surface); ;
                            }

                            coll.AddListEnd();
                        }

                        coll.AddListEnd();

                        return coll.ToResultBuffer();
                    }
                }
            }

            return null;
        }

        #endregion Solid Methods
    }
}
