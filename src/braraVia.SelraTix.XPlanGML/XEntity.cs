/*
 * XEntity is a value type that binds an id, a drawing object, an attribute dictionary, a schema
 * version and a feature class for XPlanGML data stored in AutoCAD dictionaries and extended data.
 * The static Read overloads build entities from an entity's schema dictionary, from a given
 * dictionary, or by walking the "ScXPlanGML" entry of the named object dictionary.
 * GetAttributeValues turns the attribute dictionary into typed values and recurses into embedded
 * object dictionaries. Delete erases the attribute records, their dictionaries and the object
 * links, with three Lisp symbols set before the work and set again after it. Ids come from the
 * first string in the "SelraTix_XP" extended data, or from a new "GML_" GUID.
 */
using Autodesk.AutoCAD.EditorInput;
using braraVia.AutoCAD;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using a = Autodesk.AutoCAD;
using ao = Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.SelraTix.XPlanGML
{
    public struct XEntity
    {
        /// <summary>
        /// Type code of the string values read from "SelraTix_XP" extended data; ids and embedded
        /// feature names are the first value with this code.
        /// </summary>
        static readonly short xdataString = 1000;

        public string Id { get; private set; }
        public a.DatabaseServices.ObjectId ObjectId { get; private set; }
        public a.DatabaseServices.ObjectId Attributes { get; private set; }
        public SchemaVersion Schema { get; private set; }
        public XFeature FeatureClass { get; private set; }
        /// <summary>
        /// False for both null and empty ids, so a default XEntity and records read without
        /// extended data report no id.
        /// </summary>
        public bool HasId { get { return !string.IsNullOrEmpty(Id); } }
        public bool HasFeature { get { return FeatureClass != null; } }
        public bool IsDictionary { get; private set; }
        /// <summary>
        /// Returns default(XEntity): null Id, Schema and FeatureClass, Null object ids, so HasId,
        /// HasFeature and IsDictionary are all false.
        /// </summary>
        public static XEntity None { get { return new XEntity(); } }

        /// <summary>
        /// Shared by all public constructors; FeatureClass is set afterwards by each of them.
        /// IsDictionary is true only when obj is not Null and its DXF class name is "DICTIONARY".
        /// </summary>
        private XEntity(string id, a.DatabaseServices.ObjectId obj, a.DatabaseServices.ObjectId att, SchemaVersion schema)
        {
            Id = id;
            IsDictionary = obj != a.DatabaseServices.ObjectId.Null && obj.ObjectClass.DxfName == "DICTIONARY";
            ObjectId = obj;
            Attributes = att;
            Schema = schema;
        }

        /// <summary>
        /// Builds an entity not yet stored in the drawing, with a fresh "GML_" id and Null object
        /// and attribute ids.
        /// </summary>
        public XEntity(SchemaVersion schema, XFeature fclass) : this(NewGuid(), schema, fclass)
        { }

        public XEntity(string id, SchemaVersion schema, XFeature fclass) :
            this(id, a.DatabaseServices.ObjectId.Null, a.DatabaseServices.ObjectId.Null, schema)
        {
            this.FeatureClass = fclass;
        }

        public XEntity(string id, a.DatabaseServices.ObjectId obj, a.DatabaseServices.ObjectId att, SchemaVersion schema, string fclassname) :
            this(id, obj, att, schema)
        {
            // The feature class is looked up by name in the schema; if the lookup yields null,
            // HasFeature is false.
            this.FeatureClass = schema.GetFeatureByName(fclassname);
        }

        public XEntity(string id, a.DatabaseServices.ObjectId obj, a.DatabaseServices.ObjectId att, SchemaVersion schema, int featid) :
            this(id, obj, att, schema)
        {
            // Same as the name-based constructor, but the feature class is looked up by its
            // numeric id.
            this.FeatureClass = schema.GetFeatureById(featid);
        }

        public XEntity(string id, a.DatabaseServices.ObjectId obj, a.DatabaseServices.ObjectId att, SchemaVersion schema, XFeature fclass) :
            this(id, obj, att, schema)
        {
            this.FeatureClass = fclass;
        }

        /// <summary>
        /// Must run inside an open transaction, since every object is opened for write through
        /// oTrans. The attribute side is removed first, then the object side. The three Lisp
        /// symbols get one typed value before this work and a different one after it.
        /// </summary>
        public void Delete(a.DatabaseServices.Transaction oTrans)
        {
            Lisp.SetSym("NICHT_ASOZI", new ao.ResultBuffer(new ao.TypedValue(5021)));
            Lisp.SetSym("***sc_disable_object_close***", new ao.ResultBuffer(new ao.TypedValue(5021)));
            Lisp.SetSym("*MASSUPDATE*", new ao.ResultBuffer(new ao.TypedValue(5021)));

            // Both erase checks keep an already erased dictionary, or one whose owner is erased,
            // from being opened for write.
            if (Attributes != a.DatabaseServices.ObjectId.Null && !Attributes.IsErased && !Attributes.IsEffectivelyErased)
            {
                using (ao.DBDictionary atts = oTrans.GetObject(Attributes, ao.OpenMode.ForWrite) as ao.DBDictionary)
                {
                    // Attributwerte löschen
                    foreach (ao.DBDictionaryEntry entry in atts.Cast<ao.DBDictionaryEntry>().ToList())
                    {
                        // The entries were copied into a list first, so removing them from atts
                        // does not change the collection being enumerated; each record is unlinked
                        // from the dictionary, then erased.
                        ao.DBObject obj = oTrans.GetObject(entry.Value, ao.OpenMode.ForWrite);
                        atts.Remove(entry.Value);
                        obj.Erase();
                    }

                    // Once emptied, the attribute dictionary is detached from its owner by its own
                    // id and erased.
                    ao.DBDictionary parent = oTrans.GetObject(atts.OwnerId, ao.OpenMode.ForWrite) as ao.DBDictionary;
                    parent.Remove(this.Attributes);
                    atts.Erase();
                }
            }

            // For entities built by the private Read overload, ObjectId equals Attributes, so the
            // block above has already erased it and this block is skipped.
            if (ObjectId != a.DatabaseServices.ObjectId.Null && !ObjectId.IsErased && !ObjectId.IsEffectivelyErased)
            {
                // A dictionary here stands for an embedded object: its records and the dictionary
                // itself are erased and removed from the owner.
                if (ObjectId.ObjectClass.DxfName == "DICTIONARY")
                {
                    // Objektverbindungen zu Attributen löschen
                    using (ao.DBDictionary objdic = oTrans.GetObject(ObjectId, ao.OpenMode.ForWrite) as ao.DBDictionary)
                    {
                        foreach (ao.DBDictionaryEntry entry in objdic)
                        {
                            ao.DBObject obj = oTrans.GetObject(entry.Value, ao.OpenMode.ForWrite);
                            objdic.Remove(entry.Value);
                            obj.Erase();
                        }
                        ao.DBDictionary parent = oTrans.GetObject(objdic.OwnerId, ao.OpenMode.ForWrite) as ao.DBDictionary;
                        parent.Remove(this.ObjectId);
                        objdic.Erase();
                    }
                }
                else
                {
                    // For a drawing entity, only the records in its schema dictionary are erased;
                    // the dictionary stays. Passing false means a missing dictionary is not
                    // created, and then only the extended data is removed.
                    using (ao.Entity obj = oTrans.GetObject(ObjectId, ao.OpenMode.ForWrite) as ao.Entity)
                    {
                        ao.DBDictionary objdic = obj.ObjectId.GetSchemaDictionary(oTrans, Schema, false);

                        if (objdic != null)
                        {
                            // Objektverbindungen zu Attributen löschen
                            foreach (ao.DBDictionaryEntry entry in objdic)
                            {
                                ao.DBObject xobj = oTrans.GetObject(entry.Value, ao.OpenMode.ForWrite);
                                xobj.Erase();
                                objdic.Remove(entry.Value);
                            }
                        }

                        // Drops the entity's extended data registered under the schema's XData
                        // application name.
                        obj.RemoveEED(Schema.XDataName);
                    }
                }
            }

            Lisp.SetSym("NICHT_ASOZI", new ao.ResultBuffer(new ao.TypedValue(5019)));
            Lisp.SetSym("***sc_disable_object_close***", new ao.ResultBuffer(new ao.TypedValue(5019)));
            Lisp.SetSym("*MASSUPDATE*", new ao.ResultBuffer(new ao.TypedValue(5019)));
        }

        /// <summary>
        /// Returns null when there is no live attribute dictionary or no feature class. Otherwise
        /// the result holds one value object per schema attribute, filled from the dictionary
        /// entries whose keys resolve to attribute names.
        /// </summary>
        public XFeatureAttributeValues GetAttributeValues(a.DatabaseServices.Transaction oTrans)
        {
            XFeatureAttributeValues ret = null;
            if (Attributes != a.DatabaseServices.ObjectId.Null && !Attributes.Erased())
            {
                using (ao.DBDictionary xdic = oTrans.GetObject(Attributes, ao.OpenMode.ForRead) as ao.DBDictionary)
                {
                    if (FeatureClass != null)
                    {
                        ret = new(FeatureClass);
                        // Pre-filling keeps every schema attribute in the result, even without
                        // stored data, and limits the lookup below to names the feature class
                        // defines.
                        ret.AddRange(ret.FeatureClass.Attributes.Select(a => new XFeatureAttributeValue(a)));
                        foreach (ao.DBDictionaryEntry entry in xdic)
                        {
                            string name = entry.Key.GetAttName();
                            if (!string.IsNullOrEmpty(name))
                            {
                                // Matching is by name and takes the first match; several keys that
                                // resolve to the same name each add a value to that one attribute.
                                XFeatureAttributeValue lastAtt = ret.FirstOrDefault(a => a.Attribut.Name == name);
                                if (lastAtt != null && entry.Value != ao.ObjectId.Null && !entry.Value.Erased())
                                {
                                    // A dictionary entry is an embedded object; any other entry is
                                    // read as an Xrecord.
                                    if (entry.Value.ObjectClass.DxfName == "DICTIONARY")
                                    {
                                        // eingebettetes Objekt
                                        if (lastAtt.Attribut.RefObjectId != null && lastAtt.Attribut.RefObjectId.HasValue)
                                        {
                                            XFeature fclass = null;
                                            using (ao.DBDictionary xdic1 = oTrans.GetObject(entry.Value, ao.OpenMode.ForRead) as ao.DBDictionary)
                                            {
                                                if (xdic1 != null)
                                                {
                                                    // The embedded object's feature class is taken from
                                                    // the first string (1000) value in its "SelraTix_XP"
                                                    // extended data. If there is extended data but no
                                                    // match, fclass stays null and the fallback further
                                                    // down is used.
                                                    ao.ResultBuffer rb = xdic1.XData;
                                                    if (rb != null)
                                                    {
                                                        // erweiterte Daten lesen
                                                        ao.ResultBuffer xrb = xdic1.GetXDataForApplication("SelraTix_XP");
                                                        if (xrb != null)
                                                        {
                                                            ao.TypedValue fid = xrb.AsArray().FirstOrDefault(v => v.TypeCode == xdataString);
                                                            if (fid.TypeCode == xdataString)
                                                            {
                                                                string featName = fid.Value.ToString();
                                                                fclass = Schema.Features.FirstOrDefault(f => f.Name == featName);
                                                            }
                                                        }
                                                    }
                                                    // wenn keine erweiterten Daten vorhanden sind, muss der Attributinhalt geraten werden
                                                    else if (lastAtt.Attribut.Name == "hatGenerAttribut")
                                                    {
                                                        foreach (ao.DBDictionaryEntry entry1 in xdic1)
                                                        {
                                                            if (entry1.Key.GetAttName() == "type")
                                                            {
                                                                ao.Xrecord xrec1 = oTrans.GetObject(entry1.Value, ao.OpenMode.ForRead) as ao.Xrecord;
                                                                object vv = xrec1.GetValue();
                                                                if (vv != null && vv.GetType() == typeof(short))
                                                                {
                                                                    string oname = null;
                                                                    switch ((short)vv)
                                                                    {
                                                                        case 1:
                                                                            oname = "XP_IntegerAttribut";
                                                                            break;
                                                                        case 2:
                                                                            oname = "XP_DoubleAttribut";
                                                                            break;
                                                                        case 3:
                                                                            oname = "XP_URLAttribut";
                                                                            break;
                                                                        case 4:
                                                                            oname = "XP_DatumAttribut";
                                                                            break;
                                                                        default: oname = "XP_StringAttribut";
                                                                            break;
                                                                    }
                                                                    if (!string.IsNullOrEmpty(oname))
                                                                        fclass = Schema.Features.First(s => s.Name == oname);
                                                                }
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Fallback when neither extended data nor a guess gave
                                            // a class: the schema feature whose Id equals the
                                            // attribute's RefObjectId.
                                            if (fclass == null)
                                                fclass = Schema.Features.FirstOrDefault(s => s.Id == lastAtt.Attribut.RefObjectId);

                                            if (fclass != null)
                                            {
                                                // The nested entity keeps the parent's Id and
                                                // ObjectId but uses the embedded dictionary as its
                                                // attribute source. Its values are read recursively,
                                                // so nesting of any depth is read, and the whole set
                                                // is added as one value.
                                                XEntity nxEnt = new XEntity(Id, ObjectId, entry.Value, Schema, fclass.Name);
                                                lastAtt.AddValue(nxEnt.GetAttributeValues(oTrans));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ao.Xrecord xrec = oTrans.GetObject(entry.Value, ao.OpenMode.ForRead) as ao.Xrecord;
                                        // Plain attribute values are taken from the Xrecord
                                        // through GetValue and appended, so repeated keys build
                                        // multi-valued attributes.
                                        lastAtt.AddValue(xrec.GetValue());
                                    }
                                }
                                else if (name == "type")
                                {
                                    // A "type" key that the feature class does not define is added
                                    // once as an extra attribute with id 0. Later "type" entries
                                    // are skipped because of the check on ret.
                                    if (!ret.Any(v => v.Attribut.Name == "type"))
                                    {
                                        // Comfort for sc_epl_sql()
                                        lastAtt = new XFeatureAttributeValue(new XFeatureAttribute(0, "type", FeatureClass));
                                        ao.Xrecord xrec = oTrans.GetObject(entry.Value, ao.OpenMode.ForRead) as ao.Xrecord;
                                        lastAtt.AddValue(xrec.GetValue());
                                        ret.Add(lastAtt);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        public override string ToString()
        {
            // Without a feature class, the struct's default type name is returned.
            if (FeatureClass == null)
                return base.ToString();
            return FeatureClass.Name;
        }
        
        public static string NewGuid()
        {
            // Produces ids such as "GML_" followed by the 36-character hyphenated GUID text.
            return "GML_" + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Only the first entry of the entity's schema dictionary is used, since the loop returns
        /// on its first pass. The entry key is taken as the feature class name and its value as the
        /// attribute dictionary. A missing or empty schema dictionary yields a default entity, just
        /// like None.
        /// </summary>
        public static XEntity Read(ao.Transaction trans, ao.Entity obj, SchemaVersion schema)
        {
            var xpDic = obj.ObjectId.GetSchemaDictionary(trans, schema, false);
            if (xpDic != null && xpDic.Count > 0)
            {
                foreach (ao.DBDictionaryEntry e in xpDic)
                {
                    ao.DBObject dicObj = trans.GetObject(e.Value, ao.OpenMode.ForRead);
                    ao.ResultBuffer rb = dicObj.GetXDataForApplication("SelraTix_XP");
                    string id = null;
                    if (rb != null)
                        id = rb.AsArray().Where(i => i.TypeCode == xdataString).First().Value.ToString();
                    if (string.IsNullOrEmpty(id))
                        id = NewGuid();
                    return new XEntity(id, obj.ObjectId, e.Value, schema, e.Key);
                }
            }
            return new XEntity();
        }

        /// <summary>
        /// nobj is opened as a DBDictionary; it becomes ObjectId, so IsDictionary is true, while
        /// ndic becomes the attribute source. The id comes from nobj's extended data, with a new
        /// GUID as fallback.
        /// </summary>
        public static XEntity Read(ao.Transaction trans, ao.ObjectId nobj, ao.ObjectId ndic, SchemaVersion schema, XFeature fclass)
        {
            using (ao.DBDictionary xdic = trans.GetObject(nobj, ao.OpenMode.ForRead) as ao.DBDictionary)
            {
                ao.ResultBuffer rb = xdic.GetXDataForApplication("SelraTix_XP");
                string id = null;
                if (rb != null)
                    id = rb.AsArray().Where(i => i.TypeCode == xdataString).First().Value.ToString();
                if (string.IsNullOrEmpty(id))
                    id = NewGuid();
                return new XEntity(id, nobj, ndic, schema, fclass);
            }
        }

        /// <summary>
        /// Returns an empty list for a Null id or when "ScXPlanGML" is missing. Otherwise the
        /// "Attribs" entities come first, then the "Images" entities.
        /// </summary>
        public static IEnumerable<XEntity> Read(ao.Transaction trans, ao.ObjectId nameddic, SchemaVersion schema)
        {
            List<XEntity> ret = new List<XEntity>();
            if (nameddic != ao.ObjectId.Null)
            {
                ao.DBDictionary ndic = trans.GetObject(nameddic, ao.OpenMode.ForRead) as ao.DBDictionary;
                if (ndic.Contains("ScXPlanGML"))
                {
                    ao.DBDictionary xpDic = trans.GetObject((ao.ObjectId)ndic["ScXPlanGML"], ao.OpenMode.ForRead) as ao.DBDictionary;
                    ret.AddRange(Read(trans, xpDic, "Attribs", schema));
                    ret.AddRange(Read(trans, xpDic, "Images", schema));
                }
            }
            return ret;
        }

        /// <summary>
        /// Walks xpDic[name], then the dictionary for the schema's release string, then one
        /// dictionary per feature class name holding one record dictionary per entity.
        /// Feature-level entries that are not dictionaries are skipped.
        /// </summary>
        static IEnumerable<XEntity> Read(ao.Transaction trans, ao.DBDictionary xpDic, string name, SchemaVersion schema)
        {
            List<XEntity> ret = new List<XEntity>();
            if (!string.IsNullOrEmpty(name) && schema != null && xpDic != null && xpDic.Contains(name))
            {
                ao.DBDictionary attDic = trans.GetObject((ao.ObjectId)xpDic[name], ao.OpenMode.ForRead) as ao.DBDictionary;
                if (attDic.Contains(schema.ReleaseString))
                {
                    ao.DBDictionary rnDic = trans.GetObject((ao.ObjectId)attDic[schema.ReleaseString], ao.OpenMode.ForRead) as ao.DBDictionary;
                    foreach (ao.DBDictionaryEntry e in rnDic)
                    {
                        string fname = e.Key;
                        // An exception inside one feature-name group stops that group only;
                        // entities added before it remain in the result, and the next group is
                        // still read.
                        try
                        {
                            ao.DBObject dicObj = trans.GetObject(e.Value, ao.OpenMode.ForRead);
                            if (dicObj is ao.DBDictionary fDic)
                            {
                                foreach (ao.DBDictionaryEntry fEntry in fDic)
                                {
                                    ao.DBObject fObj = trans.GetObject(fEntry.Value, ao.OpenMode.ForRead);
                                    ao.ResultBuffer rb = fObj.GetXDataForApplication("SelraTix_XP");
                                    string id = null;
                                    if (rb != null)
                                        id = rb.AsArray().Where(i => i.TypeCode == xdataString).First().Value.ToString();
                                    // Unlike the other Read overloads, no GUID is created here, so
                                    // records without extended data get a null Id and HasId is
                                    // false. ObjectId is the record's own dictionary, so Delete
                                    // removes this record only.
                                    ret.Add(new XEntity(id, fEntry.Value, fEntry.Value, schema, fname));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            string emsg = ex.Message;
                        }
                    }
                }
            }
            return ret;
        }
    }
}
