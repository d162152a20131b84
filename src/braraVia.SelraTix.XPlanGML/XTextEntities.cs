/*
 * Holds the ordered text sections of one feature class in the drawing and stores them in, or loads
 * them from, that feature class's dictionary. The constructor works out the schema version, the
 * plan type and the feature class. It uses the arguments where they are given and the drawing's
 * settings otherwise. Write stores each entry under its one-based list position and erases
 * dictionary entries that are no longer in the list. ReadFromDwg rebuilds the list and sorts it
 * back into that key order. Writing and reading find the same dictionary only if both resolve the
 * same feature class name.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using braraVia.SelraTix;
using System;
using System.Collections.Generic;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;

namespace braraVia.SelraTix.XPlanGML
{
    public class XTextEntities : List<XTextEntity>
    {
        #region XTextEntities Properties
        public ObjectId ElementId { get; private set; }
        public PlanType PlanType { get; private set; }
        public SchemaVersion Schema { get; private set; }
        public XFeature FeatureClass { get; private set; }
        public XTextType TextType { get; private set; }
        #endregion

        #region XTextEntities Constructors

        /// <summary>
        /// A null version takes the drawing's version. Below release 5.0 the plan type is always
        /// UNDEFINED, whatever is passed. From 5.0 on, an UNDEFINED argument takes the drawing's
        /// plan type.
        /// </summary>
        public XTextEntities(SchemaVersion version = null, XTextType texttype = XTextType.Text, PlanType plan = PlanType.UNDEFINED)
        {
            Settings DocSettings = Settings.FromDrawing();
            TextType = texttype;
            Schema = version == null ? DocSettings.Version : version;
            if (Schema.Release < 5.0)
                PlanType = PlanType.UNDEFINED;
            else if (Schema.Release >= 5.0 && plan == PlanType.UNDEFINED)
                PlanType = DocSettings.PlanType;
            else
                PlanType = plan;
            // Begruendung texts always map to XP_BegruendungAbschnitt. Other texts map to the plan
            // key plus "P_TextAbschnitt" and, from release 6.0, collapse to XP_TextAbschnitt. The
            // case-insensitive SP-to-SO mapping therefore only applies below 6.0, since at 6.0 an
            // SP name has already become XP_TextAbschnitt.
            string texttypestring;
            if (texttype == XTextType.Begruendung)
                texttypestring = "XP_BegruendungAbschnitt";
            else
                texttypestring = $"{PlanType.GetKey()}P_TextAbschnitt";
            if (Schema.Release >= 6.0)
            {
                if (texttypestring.EndsWith("P_TextAbschnitt"))
                    texttypestring = "XP_TextAbschnitt";
            }
            if (texttypestring.ToUpper() == "SP_TEXTABSCHNITT")
                texttypestring = "SO_TextAbschnitt";
            FeatureClass = Schema.GetFeatureByName(texttypestring);
        }

        #endregion

        #region XTextEntities Methods
        public XTextEntity AddNew()
        {
            XTextEntity myNewXTextEntity = new XTextEntity(Schema, FeatureClass);
            Add(myNewXTextEntity);
            return myNewXTextEntity;
        }

        public void Write( Transaction trans = null )
        {
            // Without a caller's transaction, the method reruns itself inside one opened by
            // TransactionHelper.
            if (trans == null)
                TransactionHelper.Run(delegate(Transaction oTrans) { Write(oTrans); });
            else
            {
                DBDictionary tdic = Docs.CurrentDb.GetFeatureClassDictionary(trans, Schema, FeatureClass.Name, true);
                if (tdic != null)
                {
                    EED.RegApp("SelraTix_XP");
                    ObjectIdCollection oIDs = new ObjectIdCollection();
                    // Keys are one-based positions, so the third entry goes under "3". Reordering
                    // the list moves entries to other keys. An entry is rewritten when the
                    // dictionary at its key isn't its own or when it has been modified.
                    for (int i = 1; i <= Count; i++)
                    {
                        XTextEntity entp = this[i - 1];
                        string key = i.ToString();
                        DBDictionary ndic = tdic.GetDictionary(trans, key, true);
                        if (ndic.ObjectId != entp.ObjectId || entp.Modified)
                            entp.Write(trans, ndic);
                        // The collected IDs decide which dictionary entries survive the cleanup
                        // below.
                        oIDs.Add(ndic.ObjectId);
                    }
                    // Remove all entries from the feature class dictionary that have been deleted
                    List<ObjectId> staleIds = new List<ObjectId>();
                    foreach (DBDictionaryEntry dicitem in tdic)
                    {
                        if (!oIDs.Contains(dicitem.Value))
                            staleIds.Add(dicitem.Value);
                    }
                    foreach (ObjectId staleId in staleIds)
                    {
                        tdic.Remove(staleId);
                        // Removing the entry only unlinks it from tdic, so the object is also
                        // erased to avoid leaving it orphaned in the database.
                        using (DBObject obj = trans.GetObject(staleId, OpenMode.ForWrite))
                        {
                            obj.Erase();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the constructor's resolution, so it reads the same dictionary that Write fills.
        /// Returns an empty list when that dictionary doesn't exist.
        /// </summary>
        public static XTextEntities ReadFromDwg(Database db, Transaction trans, SchemaVersion version = null, XTextType texttype = XTextType.Text, PlanType plan = PlanType.UNDEFINED)
        {
            XTextEntities texten = new XTextEntities(version, texttype, plan);
            DBDictionary tdic = db.GetFeatureClassDictionary(trans, texten.Schema, texten.FeatureClass.Name, false);
            if (tdic != null)
            {
                var items = new Dictionary<ObjectId, int>();
                foreach (DBDictionaryEntry element in tdic)
                {
                    // Only sub-dictionaries count as entries. Their keys must be integers, or
                    // int.Parse throws. Entries for which XTextEntity.ReadFromDwg returns null are
                    // skipped.
                    if (element.Value.ObjectClass.DxfName == "DICTIONARY")
                    {
                        items.Add(element.Value, int.Parse(element.Key));
                        XTextEntity elem = XTextEntity.ReadFromDwg(trans, element.Value, texten.Schema, texten.FeatureClass);
                        if (elem != null)
                            texten.Add(elem);
                    }
                }
                // Sorting compares the parsed numbers, so key "10" follows "9". The lookup works
                // because each entity's ObjectId is the dictionary value it was read from.
                texten.Sort(delegate(XTextEntity t1, XTextEntity t2)
                {
                    return items[t1.ObjectId].CompareTo(items[t2.ObjectId]);
                });
            }
            return texten;
        }
        #endregion
    }
}
