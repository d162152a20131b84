/*
 * Collects the XPlanGML objects of a drawing into an XEntities list, with one XEntity per object
 * that links the drawing object to its attribute dictionary and feature class. Create opens a
 * transaction, and ReadFromDatabase gathers the graphic objects that carry the schema's XData
 * application name. For the active drawing it uses an editor SelectAll; for any other database it
 * scans the layout block records. It then appends the non-graphic entries stored under the
 * ScXPlanGML named dictionary. XEntity.Read takes each id from SelraTix_XP XData or makes a new
 * GML_ id, and GetAttributeValues walks attribute dictionaries recursively.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using braraVia.AutoCAD;
using Teigha.DatabaseServices;
using Bricscad.EditorInput;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Liste aller vom SelraTix-Plugin ViewXPlanGML verwalteten Entitäten.
    /// </summary>
    public class XEntities : List<XEntity>
    {
        /// <summary>
        /// Fixed at construction. It sets the XData application name, the release sub-dictionary
        /// and the feature hierarchy used by OfType.
        /// </summary>
        public SchemaVersion Schema { get; private set; }

        /// <summary>
        /// Private, so lists are only built through the Create overloads, which also fill them.
        /// </summary>
        private XEntities(SchemaVersion schema) { Schema = schema; }

        /// <summary>
        /// Builds a selection filter that matches any entity carrying XData registered under the
        /// schema's application name. The XDataStart marker must come before the application name
        /// for the filter to test XData.
        /// </summary>
        public static TypedValue[] GetFilter(SchemaVersion schema)
        {
            // The order matters: the XData start marker comes first, then the registered
            // application name it applies to.
            TypedValue[] filter = new TypedValue[]
            {
                new TypedValue((int)DxfCode.XDataStart),  // dxf code -3
				new TypedValue((int)DxfCode.ExtendedDataRegAppName, schema.XDataName)
            };
            return filter;
        }

        /// <summary>
        /// Aktuelle Zeichnung abfragen.
        /// </summary>
        /// <returns></returns>
        public static XEntities Create()
        {
            // With no schema given, the version recorded in the drawing's settings decides which
            // XData name and dictionaries are read.
            var db = Docs.CurrentDb;
            return Create(db, Settings.FromDrawing(db).Version);
        }

        public static XEntities Create(SchemaVersion schema)
        {
            // Reads the active drawing, but with a schema chosen by the caller instead of the one
            // stored in the drawing.
            return Create(Docs.CurrentDb, schema);
        }

        public static XEntities Create(Database db)
        {
            // Reads the given database, using the schema version stored in that database's own
            // settings.
            return Create(db, Settings.FromDrawing(db).Version);
        }

        public static XEntities Create(Database db, SchemaVersion schema)
        {
            // The list is filled inside a transaction from TransactionHelper.RunIn. The object ids
            // inside the returned XEntity values stay usable after it ends, but the opened objects
            // do not.
            var entities = new XEntities(schema);
            TransactionHelper.RunIn(db, trans => entities.ReadFromDatabase(trans, db));
            return entities;
        }

        /// <summary>
        /// Fills the list in two passes: first the graphic objects, then the non-graphic ones. A
        /// graphic object is kept only if its read yields an id or a feature class. A failure while
        /// reading one object is reported on the command line, and that object is skipped.
        /// </summary>
        private void ReadFromDatabase(Transaction trans, Database db)
        {
            // Empties the list so that the reads below are the whole content.
            Clear();

            PromptSelectionResult oSelRes = null;
            ObjectId[] oIds = null;
            // The application name must be registered in the RegApp table before any object can
            // carry its XData. If it is missing, the graphic pass is skipped and only the
            // non-graphic pass runs.
            var regAppTable = trans.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;

            // SelectAll only searches the editor's active document, so other databases are scanned
            // object by object through GetTaggedIds.
            if (regAppTable.Has(Schema.XDataName) && db != Docs.CurrentDb)
                oIds = GetTaggedIds(trans, db);
            else if (regAppTable.Has(Schema.XDataName))
            {
                try
                {
                    // SelectAll works on the current editor's document, so it is only used when
                    // db is the active drawing.
                    oSelRes = Docs.CurrentEd.SelectAll(new SelectionFilter(GetFilter(Schema)));
                }
                catch (Exception ex)
                {
                    // Returning here also skips the non-graphic pass below, so the list stays
                    // empty.
                    Docs.CurrentEd.WriteMessage("\r\nIch kann die graphischen XPlan-Objekte nicht auslesen: " + ex.Message);
                    return;
                }
            }
            // A status other than OK, for example when nothing matches the filter, leaves oIds
            // null and skips the loop.
            if (oSelRes != null && oSelRes.Status == Bricscad.EditorInput.PromptStatus.OK)
                oIds = oSelRes.Value.GetObjectIds();
            if (oIds != null)
            {
                foreach (ObjectId oId in oIds)
                {
                    try
                    {
                        // Each id is opened read-only. XEntity.Read returns default(XEntity) when
                        // the object has no schema dictionary, so such objects fail the
                        // HasId/HasFeature test below.
                        var entity = trans.GetObject(oId, OpenMode.ForRead) as Entity;
                        var xo = XEntity.Read(trans, entity, Schema);
                        if (xo.HasId || xo.HasFeature)
                            Add(xo);
                        entity.Dispose();
                    }
                    catch (System.Exception ex)
                    {
                        // The handle is printed in hexadecimal, the form in which handles are
                        // usually shown to users.
                        Docs.CurrentEd.WriteMessage("\r\nKann Objekt " + oId.Handle.Value.ToString("X") + " nicht auslesen: " + ex.Message);
                    }
                }
            }

            // non-graphical XPlan stuff
            try
            {
                // Runs whether or not the XData application is registered, because these entries
                // live in the named objects dictionary rather than on entities.
                AddRange(XEntity.Read(trans, db.NamedObjectsDictionaryId, Schema));
            }
            catch (System.Exception ex)
            {
                Docs.CurrentEd.WriteMessage("\r\nIch kann die nichtgraphischen XPlan-Objekte nicht auslesen: " + ex.Message);
            }
        }

        /// <summary>
        /// Collects every object in model space and paper space layouts that has XData for the
        /// schema's application name. Objects inside ordinary block definitions are not collected
        /// because non-layout records are skipped.
        /// </summary>
        private ObjectId[] GetTaggedIds(Transaction trans, Database db)
        {
            var ids = new List<ObjectId>();
            var bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
            foreach (ObjectId btrId in bt)
            {
                var btr = (BlockTableRecord)trans.GetObject(btrId, OpenMode.ForRead);
                // Only layout records, meaning model space and the paper space layouts, count;
                // block definitions are skipped.
                if (!btr.IsLayout) continue;
                foreach (ObjectId id in btr)
                {
                    // GetXDataForApplication returns null when the object has no XData for that
                    // name. The returned buffer is disposed after each test.
                    using (var rb = trans.GetObject(id, OpenMode.ForRead).GetXDataForApplication(Schema.XDataName))
                    {
                        if (rb != null) ids.Add(id);
                    }
                }
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Prüft die vorhandenen Id's im Hinblick auf Eindeutigkeit und vergibt für mehrfach vorhandene Id's neue.
        /// </summary>
        public void CheckIds()
        {
            // With fewer than two entries there can be no duplicates. This guard also keeps
            // this[0] from being read on an empty list.
            if (Count > 1)
            {
                // The write transaction runs on the database of the first entry, so every entry is
                // assumed to belong to that database.
                var db = this[0].ObjectId.Database;
                // Entries without an id are ignored. The query is lazy and is evaluated again on
                // each use below. Example: ids A, A, B, null yields the single key A.
                var keys = this
                            .Where(i => i.HasId) // Nur die, die auch einen Guid haben 
                            .GroupBy(c => c.Id)
                            .Where(grp => grp.Count() > 1)
                            .Select(grp => grp.Key);

                if (keys.Count() > 0)
                {
                    // The XData written under SelraTix_XP is made of the start marker, the
                    // application name and one string slot that holds the id.
                    TypedValue[] tv = new TypedValue[] {
                    new TypedValue((int)DxfCode.XDataStart),  // dxf code -3
				    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_XP"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, string.Empty),
                };

                    // The transaction comes from TransactionHelper.RunIn. All new ids are written
                    // in it together.
                    TransactionHelper.RunIn(db, trans =>
                    {
                        foreach (var key in keys)
                        {
                            var ee1 = this.Where(c => c.Id == key).ToList();
                            // Sorting by handle value makes the choice repeatable. The entry with
                            // the lowest handle keeps its id, and every later one gets a new id.
                            // Example: handles 0x1F, 0x2A and 0x30 sharing one id leave 0x1F
                            // unchanged and rewrite 0x2A and 0x30.
                            ee1.Sort((e1, e2) => e1.ObjectId.Handle.Value.CompareTo(e2.ObjectId.Handle.Value));
                            for (int i = 1; i < ee1.Count; i++)
                            {
                                // The id is written on the attribute object, not on the drawing
                                // entity. The XEntity values in this list keep their old Id until
                                // the drawing is read again.
                                var obj = trans.GetObject(ee1[i].Attributes, OpenMode.ForWrite);
                                // The same array is reused for every duplicate; only slot 2 is
                                // replaced, so each object gets its own fresh "GML_" id written as
                                // XData under SelraTix_XP.
                                tv[2] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, XEntity.NewGuid());

                                // Setting XData for SelraTix_XP replaces that application's
                                // previous XData on the object.
                                obj.XData = new ResultBuffer(tv);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Returns a snapshot array. With exact, an entry matches on either the feature class id or
        /// the name. Otherwise the classes that Schema.GetChildren returns for ftype are also
        /// accepted, together with ftype itself.
        /// </summary>
        public IEnumerable<XEntity> OfType(XFeature ftype, bool exact)
        {
            if (exact)
                return this.Where(e => e.FeatureClass.Id == ftype.Id || e.FeatureClass.Name == ftype.Name).ToArray();
            else
            {
                // ftype is added after its children, so the class itself matches as well as its
                // descendants.
                var ftypes = new List<XFeature>(Schema.GetChildren(ftype)) { ftype };
                return this.Where(e => ftypes.Any(f => f.Id == e.FeatureClass.Id || e.FeatureClass.Name == f.Name)).ToArray();
            }
        }

        /// <summary>
        /// Returns null when no entry has this id. An empty or null guid never matches, because
        /// entries without an id are excluded. If several entries share the id, the first in list
        /// order is returned.
        /// </summary>
        public XEntity? WithGuid(string guid)
        {
            if (this.Any(i => i.HasId && i.Id == guid))
                return this.First(i => i.HasId && i.Id == guid);
            else return null;
        }
    }

    /// <summary>
    /// Entität, die der XPlanGML-Info-Tool verwaltet; Attributes verweist auf die AttConDic
    /// bzw. AttConRec (siehe XPlan-GML\06_Einmessung).
    /// </summary>
    public struct XEntity
    {
        /// <summary>
        /// Null or empty means the entity has no id. HasId is false, for example for XEntity.None.
        /// </summary>
        public string Id { get; private set; }
        /// <summary>
        /// Die Objekt-ID des eigentlichen Autocad-Objekt (nur valide, wenn ObjectId valide).
        /// VORSICHT: Nach dem Löschen eines ObjectId's scheint diese für die DB gültig zu bleiben, enthält aber -1L!!
        /// </summary>
        public ObjectId ObjectId { get; private set; }
        /// <summary>
        /// The attribute dictionary or record of the object. GetAttributeValues and Delete work
        /// from it, and CheckIds writes new ids onto it.
        /// </summary>
        public ObjectId Attributes { get; private set; }
        public SchemaVersion Schema { get; private set; }
        public XFeature FeatureClass { get; private set; }
        public bool HasId { get { return !String.IsNullOrEmpty(Id); } }
        public bool HasFeature { get { return FeatureClass != null; } }
        /// <summary>
        /// True when the object's class has the DXF name DICTIONARY, that is a non-graphic entry
        /// rather than a drawing entity.
        /// </summary>
        public bool IsDictionary { get; private set; }

        /// <summary>
        /// String XData values have this type code (1000). It is used to find the feature class
        /// name in a nested dictionary's XData.
        /// </summary>
        private static readonly short xdataString = (short)DxfCode.ExtendedDataAsciiString;

        /// <summary>
        /// Liefert ein leeres XEntity.
        /// </summary>
        public static XEntity None => default(XEntity);

        /// <summary>
        /// Assigning default first sets every auto-property, as the struct constructor requires,
        /// before the chosen ones are set.
        /// </summary>
        private XEntity(string id, ObjectId obj, ObjectId att, SchemaVersion schema)
        {
            this = default(XEntity);
            Id = id;
            // A null object id gives false without opening ObjectClass.
            IsDictionary = obj != ObjectId.Null && obj.ObjectClass.DxfName == "DICTIONARY";
            ObjectId = obj;
            Attributes = att;
            Schema = schema;
        }

        /// <summary>
        /// Creates an entity not yet in any database: a fresh GML_ id, no object and no attribute
        /// dictionary.
        /// </summary>
        public XEntity(SchemaVersion schema, XFeature fclass) : this(NewGuid(), schema, fclass) { }
        public XEntity(string id, SchemaVersion schema, XFeature fclass) : this(id, ObjectId.Null, ObjectId.Null, schema)
        {
            FeatureClass = fclass;
        }
        public XEntity(string id, ObjectId obj, ObjectId att, SchemaVersion schema, string fclassname) : this(id, obj, att, schema)
        {
            // The feature class is looked up by name in the schema. HasFeature tells whether the
            // lookup produced a class.
            FeatureClass = schema.GetFeatureByName(fclassname);
        }
        public XEntity(string id, ObjectId obj, ObjectId att, SchemaVersion schema, int featid) : this(id, obj, att, schema)
        {
            // Like the name overload, but the feature class is found by its numeric id in the
            // schema.
            FeatureClass = schema.GetFeatureById(featid);
        }
        public XEntity(string id, ObjectId obj, ObjectId att, SchemaVersion schema, XFeature fclass) : this(id, obj, att, schema)
        {
            FeatureClass = fclass;
        }

        /// <summary>
        /// Dieses Objekt und alle seine Attribute löschen.
        /// </summary>
        public void Delete(Transaction oTrans)
        {
            // Three AutoLISP variables are set before any change and set to a different value at
            // the end of the method.
            Lisp.SetSym("NICHT_ASOZI", new ResultBuffer(new TypedValue(5021)));
            Lisp.SetSym("***sc_disable_object_close***", new ResultBuffer(new TypedValue(5021)));
            Lisp.SetSym("*MASSUPDATE*", new ResultBuffer(new TypedValue(5021)));

            // Ids that are null, erased or effectively erased are left alone, so calling Delete
            // again on data that is already gone does nothing here.
            if (Attributes != ObjectId.Null && !Attributes.IsErased && !Attributes.IsEffectivelyErased)
            {
                using (var oAttDic = oTrans.GetObject(Attributes, OpenMode.ForWrite) as DBDictionary)
                {
                    // Entries are removed while a copy of the entry list is enumerated; each
                    // attribute object is detached from its owner first and then erased.
                    foreach (DBDictionaryEntry de in oAttDic.Cast<DBDictionaryEntry>().ToList())
                    {
                        var oAtt = oTrans.GetObject(de.Value, OpenMode.ForWrite);
                        oAttDic.Remove(de.Value);
                        oAtt.Erase();
                    }
                    var oParDic = oTrans.GetObject(oAttDic.OwnerId, OpenMode.ForWrite) as DBDictionary;
                    // The attribute dictionary is taken out of its owner before being erased, so
                    // the owner holds no entry for an erased object.
                    oParDic.Remove((ObjectId)Attributes);
                    oAttDic.Erase();
                }
            }
            if (ObjectId != ObjectId.Null && !ObjectId.IsErased && !ObjectId.IsEffectivelyErased)
            {
                // Non-graphic entries are dictionaries and are removed with their entries. Graphic
                // entities take the else branch.
                if (ObjectId.ObjectClass.DxfName == "DICTIONARY")
                {
                    using (var objDic = oTrans.GetObject(ObjectId, OpenMode.ForWrite) as DBDictionary)
                    {
                        foreach (DBDictionaryEntry de in objDic)
                        {
                            var obj = oTrans.GetObject(de.Value, OpenMode.ForWrite);
                            objDic.Remove(de.Value);
                            obj.Erase();
                        }
                        var oParDic = oTrans.GetObject(objDic.OwnerId, OpenMode.ForWrite) as DBDictionary;
                        oParDic.Remove((ObjectId)ObjectId);
                        objDic.Erase();
                    }
                }
                else
                {
                    using (var entity = oTrans.GetObject(ObjectId, OpenMode.ForWrite) as Entity)
                    {
                        var dxDic = entity.ObjectId.GetSchemaDictionary(oTrans, Schema, false);
                        if (dxDic != null)
                        {
                            foreach (DBDictionaryEntry de in dxDic)
                            {
                                var obj = oTrans.GetObject(de.Value, OpenMode.ForWrite);
                                obj.Erase();
                                dxDic.Remove(de.Value);
                            }
                        }
                        // The entity itself is not erased. Only its schema dictionary entries and
                        // its XData for the schema application are removed.
                        entity.RemoveEED(Schema.XDataName);
                    }
                }
            }

            // Sets the three AutoLISP variables back to the second value once the deletion steps
            // above have run.
            Lisp.SetSym("NICHT_ASOZI", new ResultBuffer(new TypedValue(5019)));
            Lisp.SetSym("***sc_disable_object_close***", new ResultBuffer(new TypedValue(5019)));
            Lisp.SetSym("*MASSUPDATE*", new ResultBuffer(new TypedValue(5019)));
        }

        /// <summary>
        /// Alle Attribute inklusive der untergeordneten Objekte als ein Diktionary laden.
        /// </summary>
        /// <returns></returns>
        public XFeatureAttributeValues GetAttributeValues(Transaction oTrans)
        {
            // Returns null when there is no usable attribute dictionary or no feature class.
            // Callers must handle a null result.
            XFeatureAttributeValues dx = null;
            if (Attributes != ObjectId.Null && !Attributes.Erased())
            {
                using (var manAtt = oTrans.GetObject(Attributes, OpenMode.ForRead) as DBDictionary)
                {
                    if (FeatureClass != null)
                    {
                        dx = new XFeatureAttributeValues(FeatureClass);

                        // Adds one value slot for each attribute the feature class defines, so
                        // attributes missing from the drawing still appear, but with no value.
                        dx.AddRange(dx.FeatureClass.Attributes.Select(a => new XFeatureAttributeValue(a)));
                        foreach (DBDictionaryEntry de in manAtt)
                        {
                            // GetAttName turns the dictionary key into an attribute name. Entries
                            // whose key gives no name are ignored.
                            string name = de.Key.GetAttName();
                            if (!String.IsNullOrEmpty(name))
                            {
                                XFeatureAttributeValue lastAtt = dx.FirstOrDefault(a => a.Attribut.Name == name);
                                if (lastAtt != null)
                                {
                                    var id = de.Value;
                                    if (id != ObjectId.Null && !id.Erased())
                                    {
                                        // A nested dictionary holds a complex or referenced value.
                                        // It is read recursively as its own XEntity. A plain entry
                                        // is read as an Xrecord value.
                                        if (id.ObjectClass.DxfName == "DICTIONARY")
                                        {
                                            // bei den speziellen Attributetypen (reft) gibt es noch einen Autocad-Model XXX_Class, 
                                            // die oft einen der obrigen AttCls aufruft, wenn der WMS gelesen wird. Ob das wirkliche 
                                            // Attribut-Objekte sind weiß Gott alleine.
                                            // Das in der "Attribute" dieser Klasse angegebene Attribut-Objekt XXX_AttTyp ist dann 
                                            // das, welches wirklich geladen werden soll.
                                            if (lastAtt.Attribut.RefObjectId.HasValue && lastAtt.Attribut.RefObjectId.HasValue)
                                            {
                                                // The feature class of the nested object is taken
                                                // first from its SelraTix_XP XData. For
                                                // hatGenerAttribut it comes from its type code.
                                                // Failing both, it is the schema feature whose id
                                                // equals the attribute's RefObjectId.
                                                XFeature ft = null;
                                                var typeObj = oTrans.GetObject(id, OpenMode.ForRead) as DBDictionary;
                                                if (typeObj != null)
                                                {
                                                    using (typeObj)
                                                    {
                                                        if (typeObj.XData != null)
                                                        {
                                                            var xd = typeObj.GetXDataForApplication("SelraTix_XP");
                                                            if (xd != null)
                                                            {
                                                                var tpValue = xd.AsArray().FirstOrDefault(v => v.TypeCode == xdataString);
                                                                // FirstOrDefault on the TypedValue struct returns a
                                                                // default value with type code 0 when nothing
                                                                // matches. Testing the type code tells a real string
                                                                // apart from no match.
                                                                if (tpValue.TypeCode == xdataString)
                                                                {
                                                                    string featName = tpValue.Value.ToString();
                                                                    ft = Schema.Features.FirstOrDefault(f => f.Name == featName);
                                                                }
                                                            }
                                                        }
                                                        else if (lastAtt.Attribut.Name == "hatGenerAttribut")
                                                        {
                                                            foreach (DBDictionaryEntry dx1 in typeObj)
                                                            {
                                                                if (dx1.Key.GetAttName() == "type")
                                                                {
                                                                    var typeCode = (oTrans.GetObject(dx1.Value, OpenMode.ForRead) as Xrecord).GetValue();
                                                                    // Only an Int16 value is mapped. Other integer types
                                                                    // skip the switch and fall back to the RefObjectId
                                                                    // lookup below.
                                                                    if (typeCode != null && typeCode.GetType() == typeof(Int16))
                                                                    {
                                                                        string oname = null;
                                                                        // Codes 1 to 4 pick integer, double, URL or date
                                                                        // attributes. Any other code, for example 7, gives
                                                                        // XP_StringAttribut.
                                                                        switch ((Int16)typeCode)
                                                                        {
                                                                            case 1:
                                                                                oname = "XP_IntegerAttribut"; break;
                                                                            case 2:
                                                                                oname = "XP_DoubleAttribut"; break;
                                                                            case 3:
                                                                                oname = "XP_URLAttribut"; break;
                                                                            case 4:
                                                                                oname = "XP_DatumAttribut"; break;
                                                                            default:
                                                                                oname = "XP_StringAttribut"; break;
                                                                        }
                                                                        if (!string.IsNullOrEmpty(oname))
                                                                            ft = Schema.Features.First(s => s.Name == oname);
                                                                    }
                                                                    // Only the first type entry of the nested dictionary
                                                                    // is read.
                                                                    break;
                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                                if (ft == null)
                                                    ft = Schema.Features.First(s => s.Id == lastAtt.Attribut.RefObjectId);
                                                if (ft != null)
                                                {
                                                    // The nested entity keeps this entity's Id and
                                                    // object but uses the nested dictionary as its
                                                    // attributes. Its values become a single value of
                                                    // the current attribute.
                                                    XEntity complex = new XEntity(this.Id, this.ObjectId, id, Schema, ft.Name);
                                                    lastAtt.AddValue(complex.GetAttributeValues(oTrans));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            var xrec = oTrans.GetObject(de.Value, OpenMode.ForRead) as Xrecord;
                                            // GetValue yields the Xrecord's value and adds it to
                                            // the matching slot. An attribute can collect several
                                            // values this way.
                                            lastAtt.AddValue(xrec.GetValue());
                                        }
                                    }
                                }
                                else if (name == "type")
                                {
                                    //
                                    // bei mehreren Aufrufen von LIES_ASOZIATION_XPLANGML kann es zu mehrfachen "type"-Einträgen kommen, die
                                    // dann zu Fehlern führen (siehe .LIN 202 und LIE_ASOZIATION_XPLANGML in A_ASOZIATION_XPLANGML.lsp).
                                    //
                                    // Deshalb wird nur der erste type-Eintrag übernommen.
                                    //
                                    if (!dx.Where(v => v.Attribut.Name == "type").Any())
                                    {
                                        // The type entry is not part of the feature class
                                        // attributes, so a separate attribute is made for it with
                                        // id 0.
                                        lastAtt = new XFeatureAttributeValue(new XFeatureAttribute(0, "type", FeatureClass));
                                        var xrec = oTrans.GetObject(de.Value, OpenMode.ForRead) as Xrecord;
                                        lastAtt.AddValue(xrec.GetValue());
                                        dx.Add(lastAtt);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return dx;
        }

        public override string ToString()
        {
            // Shows the feature class name when there is one; otherwise the default struct text.
            return FeatureClass == null ? base.ToString() : FeatureClass.Name;
        }

        public static string NewGuid()
        {
            // Example format: GML_ followed by a 36-character hyphenated GUID, a new one on every
            // call.
            return "GML_" + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Only the first entry of the entity's schema dictionary is used. Its key is taken as the
        /// feature class name and its value as the attribute dictionary. An entity without entries
        /// yields default(XEntity).
        /// </summary>
        public static XEntity Read(Transaction trans, Entity obj, SchemaVersion schema)
        {
            var manDic = obj.ObjectId.GetSchemaDictionary(trans, schema, false);
            if (manDic != null && manDic.Count > 0)
            {
                foreach (DBDictionaryEntry de in manDic)
                {
                    var gD = trans.GetObject(de.Value, OpenMode.ForRead);
                    XEntity e;
                    var ed = gD.GetXDataForApplication("SelraTix_XP");
                    string guid = null;
                    if (ed != null)
                        guid = ed.AsArray().Where(i => i.TypeCode == 1000).First().Value.ToString();
                    if (String.IsNullOrEmpty(guid))
                        guid = NewGuid();
                    e = new XEntity(guid, obj.ObjectId, de.Value, schema, de.Key);
                    return e;
                }
            }
            return default(XEntity);
        }

        /// <summary>
        /// XEntity auslesen. Kann auch für nichtgraphische ObjectIds genutzt werden (Image...).
        /// </summary>
        /// <param name="nobj">Auslesendes Dictionary</param>
        /// <param name="ndic">Attribut-Dictionary</param>
        /// <param name="schema">XPlanCache</param>
        /// <param name="fclass">Featureklasse</param>
        /// <returns></returns>
        public static XEntity Read(Transaction trans, ObjectId nobj, ObjectId ndic, SchemaVersion schema, XFeature fclass)
        {
            // nobj must be a dictionary. Its SelraTix_XP XData supplies the id, and a new GML_ id
            // is used when the XData is missing or empty.
            XEntity e = default(XEntity);
            using (var manDic = trans.GetObject(nobj, OpenMode.ForRead) as DBDictionary)
            {
                var dx = manDic.GetXDataForApplication("SelraTix_XP");
                string guid = null;
                if (dx != null)
                    guid = dx.AsArray().Where(i => i.TypeCode == 1000).First().Value.ToString();

                if (String.IsNullOrEmpty(guid))
                    guid = NewGuid();
                e = new XEntity(guid, nobj, ndic, schema, fclass);
            }
            return e;
        }

        /// <summary>
        /// Non XPlan GML Managed Entities (Images) laden.
        /// </summary>
        /// <param name="nameddic"></param>
        /// <returns></returns>
        public static IEnumerable<XEntity> Read(Transaction trans, ObjectId nameddic, SchemaVersion schema)
        {
            // Reads non-graphic entries from ScXPlanGML/Attribs and ScXPlanGML/Images in the named
            // objects dictionary. Missing dictionaries give an empty result.
            var exi = new List<XEntity>();
            if (nameddic != ObjectId.Null)
            {
                var namdic = trans.GetObject(nameddic, OpenMode.ForRead) as DBDictionary;

                if (namdic.Contains("ScXPlanGML"))
                {
                    var man = trans.GetObject((ObjectId)namdic["ScXPlanGML"], OpenMode.ForRead) as DBDictionary;

                    exi.AddRange(Read(trans, man, "Attribs", schema));
                    exi.AddRange(Read(trans, man, "Images", schema));
                }
            }
            return exi;
        }

        /// <summary>
        /// Walks name/ReleaseString/feature class/entry. The key of each feature class level
        /// becomes the feature class name of the entries found under it.
        /// </summary>
        private static IEnumerable<XEntity> Read(Transaction trans, DBDictionary xpDic, string name, SchemaVersion schema)
        {
            List<XEntity> exi = new List<XEntity>();
            if (!String.IsNullOrEmpty(name) && schema != null && xpDic != null && xpDic.Contains(name))
            {
                var attDic = trans.GetObject((ObjectId)xpDic[name], OpenMode.ForRead) as DBDictionary;

                // Only the sub-dictionary for the schema's release is read. Entries stored for
                // other releases are ignored.
                if (attDic.Contains(schema.ReleaseString))
                {
                    var schemaDic = trans.GetObject((ObjectId)attDic[schema.ReleaseString], OpenMode.ForRead) as DBDictionary;

                    foreach (DBDictionaryEntry de in schemaDic)
                    {
                        string fclsKey = null;
                        fclsKey = de.Key;
                        try
                        {
                            var obj = trans.GetObject(de.Value, OpenMode.ForRead);
                            // Entries that are not dictionaries are skipped without a message.
                            if (obj is DBDictionary)
                            {
                                foreach (DBDictionaryEntry de1 in (DBDictionary)obj)
                                {
                                    var gD = trans.GetObject(de1.Value, OpenMode.ForRead);
                                    var dx = gD.GetXDataForApplication("SelraTix_XP");
                                    string guid = null;
                                    if (dx != null)
                                        guid = dx.AsArray().Where(i => i.TypeCode == 1000).First().Value.ToString();
                                    // The object id is the object's own attribute dictionary,
                                    // and the guid may stay null here, so HasId is
                                    // false for objects without XData.
                                    exi.Add(new XEntity(guid, de1.Value, de1.Value, schema, fclsKey));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An error in one feature class is swallowed, and reading goes on with
                            // the next one. XEntities already added from the failing dictionary
                            // stay in the result.
                            string info = ex.Message;
                        }
                    }
                }
            }
            return exi;
        }
    }
}
