/*
 * Collects every object in a drawing database whose XData carries the schema's registered
 * application name, as a list of XEntity values. The Create overloads fill in the current database
 * or the drawing's stored schema version when either is omitted, then read everything inside one
 * transaction. Graphical entities are found by an editor selection or by scanning layouts, and
 * nongraphical data comes from the named objects dictionary. Once loaded, CheckIds can rewrite
 * duplicate ids, and OfType and WithGuid query the list.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using braraVia.AutoCAD;
using System;
using System.Collections.Generic;
using System.Linq;


namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// A class representing lists of autocad entities/dbobjects
    /// </summary>
    public class XEntities : List<XEntity>
    {
        //------ Properties ------

        public SchemaVersion Schema { get; private set; }


        //------ Constructors ------

        private XEntities (SchemaVersion schema)
        {
            Schema = schema;
        }


        //------ static functions ------

        public static TypedValue[] GetFilter (SchemaVersion schema)
        {
            // Selection filter that matches entities holding any XData under the schema's
            // application name.
            TypedValue[] arrData = {
                new TypedValue((int)DxfCode.XDataStart),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, schema.XDataName),
            };
            return arrData;
        }

        public static XEntities Create ()
        {
            Database db = Docs.CurrentDb;
            // The schema version is taken from the settings stored in the drawing itself.
            return Create(db, Settings.FromDrawing(db).Version);
        }

        /// <summary>
        /// Erzeugt eine neue Instanz der XEntities und lädt alle Graphischen und Datenentitäten der Zeichnung die
        /// in XDATA mit der Registrierung des Schemas versehen wurden
        /// </summary>
        public static XEntities Create (SchemaVersion schema)
        {
            return Create(Docs.CurrentDb, schema);
        }

        public static XEntities Create (Database db)
        {
            return Create(db, Settings.FromDrawing(db).Version);
        }

        public static XEntities Create (Database db, SchemaVersion schema)
        {
            // The constructor is private, so instances come only from Create and are filled inside
            // the transaction run by TransactionHelper.
            XEntities entities = new XEntities(schema);
            TransactionHelper.RunIn(db, trans =>
            {
                entities.ReadFromDatabase(trans, db);
            });
            return entities;
        }


        //------ methods ------

        private void ReadFromDatabase (Transaction trans, Database db)
        {
            // Clearing first means a second read does not duplicate entries.
            Clear();


            //------ read graphical objects (features) ------

            PromptSelectionResult objKeys = null;
            ObjectId[] objIds = null;

            RegAppTable regApps = trans.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
            // If the application name is not registered, no entity can carry its XData, so
            // graphical reading is skipped while nongraphical data is still read below.
            if (regApps.Has(Schema.XDataName) && db != Docs.CurrentDb)
                objIds = GetTaggedIds(trans, db);
            else if (regApps.Has(Schema.XDataName))
            {
                try 
                { 
                    // SelectAll goes through the current editor, so it is only used when db is
                    // the active document's database.
                    objKeys = Docs.CurrentEd.SelectAll(new SelectionFilter(GetFilter(Schema))); 
                }
                catch (Exception e) 
                { 
                    // Returning here also skips the nongraphical data read at the end.
                    Docs.CurrentEd.WriteMessage("\r\nIch kann die graphischen XPlan-Objekte nicht auslesen: " + e.Message);
                    return;
                }
            }

            // A failed or empty selection gives a status other than OK, leaving objIds null, so no
            // graphical objects are added.
            if (objKeys != null && objKeys.Status == PromptStatus.OK)
                objIds = objKeys.Value.GetObjectIds();
            if (objIds != null)
            {
                foreach (ObjectId objId in objIds)
                {
                    // A failure on one object is reported with its handle in hexadecimal and the
                    // loop goes on with the next id.
                    try
                    {
                        Entity obj = trans.GetObject(objId, OpenMode.ForRead) as Entity;
                        XEntity entity = XEntity.Read(trans, obj, Schema);
                        // Objects whose XData yields neither an id nor a feature are dropped.
                        if (entity.HasId || entity.HasFeature) Add(entity);
                        obj.Dispose();
                    }
                    catch (Exception e) { Docs.CurrentEd.WriteMessage("\r\nKann Objekt " + objId.Handle.Value.ToString("X") + " nicht auslesen: " + e.Message); }
                }
            }

            // read nongraphical data
            try { AddRange(XEntity.Read(trans, db.NamedObjectsDictionaryId, Schema)); }
            catch (Exception e) { Docs.CurrentEd.WriteMessage("\r\nIch kann die nichtgraphischen XPlan-Objekte nicht auslesen: " + e.Message); }
        }

        private ObjectId[] GetTaggedIds (Transaction trans, Database db)
        {
            List<ObjectId> ids = new List<ObjectId>();
            BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
            foreach (ObjectId btrId in bt)
            {
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(btrId, OpenMode.ForRead);
                // Only layout records such as model and paper space are scanned, so entities
                // inside block definitions are not collected.
                if (!btr.IsLayout) continue;
                foreach (ObjectId id in btr)
                {
                    DBObject obj = trans.GetObject(id, OpenMode.ForRead);
                    using (ResultBuffer rb = obj.GetXDataForApplication(Schema.XDataName))
                    {
                        // Any XData under the application name, whatever its content, marks the
                        // object as tagged.
                        if (rb != null) ids.Add(id);
                    }
                }
            }
            return ids.ToArray();
        }

        public void CheckIds()
        {
            // check if there are non unique ids (possible if someone uses "save as new file")
            if (Count > 1)
            {
                // All entries are taken to live in the database of the first entry.
                Database db = this[0].ObjectId.Database;
                // Example: ids A, A, B, A give the single key A, since only groups of more than
                // one entity are kept.
                var keys = this.Where(i => i.HasId).GroupBy(c => c.Id).Where(grp => grp.Count() > 1).Select(grp => grp.Key); // only the keys of duplicates
                if (keys.Count() > 0) // are there any duplicates
                {
                    TypedValue[] arrData = {
                        new TypedValue((int)DxfCode.XDataStart),
                        new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_XP"), // literal can be left inside for performance
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, string.Empty), // guid
                    };
                    TransactionHelper.RunIn(db, trans =>
                    {
                        foreach (string key in keys)
                        {
                            var sameIds = this.Where(c => c.Id == key).ToList();
                            // Sorting by handle value makes the choice repeatable: handles 0x1F,
                            // 0x2A and 0x30 sharing one id leave 0x1F unchanged and give the other
                            // two new guids.
                            sameIds.Sort((e1, e2) => e1.ObjectId.Handle.Value.CompareTo(e2.ObjectId.Handle.Value));
                            for (int i = 1; i < sameIds.Count; i++) // Keep the lowest Handle, assign new ids to all others
                            {
                                DBObject writeObj = trans.GetObject(sameIds[i].Attributes, OpenMode.ForWrite);
                                // The third slot is replaced for each object, so every duplicate
                                // gets its own guid.
                                arrData[2] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, XEntity.NewGuid()); // guid
                                // Skip(1) drops the XDataStart marker because an XData buffer
                                // begins with the application name; the assignment replaces that
                                // application's XData with just the new guid.
                                writeObj.XData = new ResultBuffer(arrData.Skip(1).ToArray());
                            }

                        }
                    });
                }

            }
        }

        /// <summary>
        /// Generates all objects that are from the requested XPLAN type, including abstract types and subtypes 
        /// (Planart-codes for example).
        /// </summary>
        public IEnumerable<XEntity> OfType (XFeature ftype, bool exact)
        {
            if (exact)
                return this.Where(e => e.FeatureClass.Id == ftype.Id || e.FeatureClass.Name == ftype.Name).ToArray();
            // The requested type is added to its children so non-exact results include exact
            // matches too.
            List<XFeature> ftypes = new List<XFeature>(Schema.GetChildren(ftype)) { ftype };
            // A type counts as a match when either its Id or its Name agrees, and the result is
            // copied to an array.
            return this.Where(e => ftypes.Any(f => f.Id == e.FeatureClass.Id || e.FeatureClass.Name == f.Name)).ToArray();
        }

        public XEntity? WithGuid (string guid)
        {
            // The list is scanned twice; when several entities share the guid, the first in list
            // order is returned.
            if (this.Any(i => i.HasId && i.Id == guid))
                return this.First(i => i.HasId && i.Id == guid);
            return null;
        }
    }
}
