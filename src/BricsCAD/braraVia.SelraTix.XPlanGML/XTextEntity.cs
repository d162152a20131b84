/*
 * Maps one XPlanGML text section onto drawing data, stored as a DBDictionary with one Xrecord
 * entry per attribute and a nested dictionary for an optional reference. Write clears the
 * dictionary, re-adds every non-empty attribute, links the dictionary to the owning element
 * through key XData and resets Modified. ReadFromDwg reverses this by mapping each entry key
 * through GetAttName onto a property. XTextEntities.Write calls Write for each numbered
 * sub-dictionary that is new or modified, and XTextEntities.ReadFromDwg builds its list through
 * the static reader. AsTypedValues emits the same attributes as a framed record list.
 */
using System;
using System.Collections.Generic;
using braraVia.AutoCAD;
using Teigha.DatabaseServices;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Informationstext in ein Element
    /// </summary>
    public class XTextEntity : XTextItem
    {
        /// <summary>
        /// Creates a fresh XEntity, so Entity is set even for a text that has never been read from
        /// the drawing.
        /// </summary>
        public XTextEntity(SchemaVersion schema, XFeature fclass) : base(schema, fclass) { Entity = new XEntity(schema, fclass); }

        /// <summary>
        /// Chains to the first constructor, then replaces its placeholder entity with one read from
        /// the given object.
        /// </summary>
        public XTextEntity(SchemaVersion schema, XFeature fclass, Transaction trans, ObjectId obj)
            : this(schema, fclass)
        {
            // Kept so XTextEntities.Write can compare it with the id of the numbered
            // sub-dictionary and rewrite the text when they differ.
            ObjectId = obj;
            Entity = XEntity.Read(trans, obj, obj, schema, fclass);
        }

        /// <summary>
        /// Feature-Id in der Datenbank
        /// </summary>
        public ObjectId ObjectId { get; private set; }

        /// <summary>
        /// Das Element, dem dieser Informationstext zugeordnet ist
        /// </summary>
        public XEntity Entity { get; private set; }

        /// <summary>
        /// Schreibt den Text in die Datenbank
        /// </summary>
        /// <param name="trans">aktuelle Transaktion</param>
        /// <param name="textdic">Dictionary des Textes</param>
        public void Write(Transaction trans, DBDictionary textdic)
        {
            // The dictionary may arrive opened for read, and purging or adding entries needs write
            // access.
            if (!textdic.IsWriteEnabled) textdic.UpgradeOpen();
            // Runs before any entry is added, so a value cleared since the last write leaves no
            // entry behind.
            ExtDic.Purge(textdic, trans);
            // The counter is passed by reference to every add call, so its final value depends on
            // which attributes were present.
            var uid = 1;
            if (!String.IsNullOrEmpty(Key)) textdic.AddSimpleData(trans, "schluessel", Key, ref uid);
            if (!String.IsNullOrEmpty(LegalBase)) textdic.AddSimpleData(trans, "gesetzlicheGrundlage", LegalBase, ref uid);
            if (!String.IsNullOrEmpty(Text)) textdic.AddSimpleData(trans, "text", Text, ref uid);
            // Stored as a complex entry named after the reference's feature class; ReadFromDwg
            // detects it as a nested DICTIONARY entry.
            if (Reference != null) textdic.AddComplexData(trans, "refText", Reference.FeatureClass.Name, Reference.AsKeyValuePairs(), ref uid);
            if (!String.IsNullOrEmpty(LegalCharacter)) textdic.AddSimpleData(trans, "rechtscharakter", LegalCharacter, ref uid);
            // The key XData ties the text dictionary to the element; clearing Modified lets the
            // next XTextEntities.Write skip this text while its dictionary id still matches.
            textdic.SetKeyXData(Entity.Id);
            Modified = false;
        }

        /// <summary>
        /// Erzeugt ein fertig ausgelesenes TextItem aus einem DBObject (muß ein DBDictionary sein,
        /// sonst kommt null zurück!)
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="obj">ObjectId des Texts</param>
        /// <param name="schema"></param>
        /// <param name="fclass"></param>
        /// <returns>geladenes Objekt (oder null)</returns>
        public static XTextEntity ReadFromDwg(Transaction trans, ObjectId obj, SchemaVersion schema, XFeature fclass)
        {
            // Stays null unless the object is a DBDictionary, so callers must check the result;
            // XTextEntities.ReadFromDwg does.
            XTextEntity ti = null; // If not a DBDictionary, return null!
            var dbo = trans.GetObject(obj, OpenMode.ForRead);
            var textdic = dbo as DBDictionary;

            if (textdic != null)
            {
                ti = new XTextEntity(schema, fclass, trans, obj);

                foreach (DBDictionaryEntry dicEntry in textdic)
                {
                    // Computed for every entry but used only in the Xrecord branch below.
                    var attr = XEntityExtension.GetAttName(dicEntry.Key);

                    // Any nested dictionary is read as the reference, whatever its key; if there
                    // are several, the last one read wins.
                    if (dicEntry.Value.ObjectClass.DxfName == "DICTIONARY")
                    {
                        var refdic = trans.GetObject(dicEntry.Value, OpenMode.ForRead) as DBDictionary;
                        // The second argument is true from schema release 5 on, e.g. 5.1 gives
                        // true and 4.1 gives false.
                        var reference = new XReference(schema, schema.Release >= 5f);

                        foreach (DBDictionaryEntry subEntry in refdic)
                        {
                            var subAttr = XEntityExtension.GetAttName(subEntry.Key);
                            var xrec = trans.GetObject(subEntry.Value, OpenMode.ForRead) as Xrecord;

                            // Entries that are not Xrecords or carry no data are skipped, and keys
                            // not listed in the switch are ignored without error.
                            if (xrec != null && xrec.Data != null)
                            {
                                var val = ExtDic.GetText(xrec);

                                switch (subAttr)
                                {
                                    case "georefURL":
                                        reference.GeorefUrl = val;
                                        break;
                                    case "georefMimeType":
                                        reference.GeorefMimetype = val;
                                        break;
                                    case "art":
                                        reference.Art = val;
                                        break;
                                    case "informationssystemURL":
                                        reference.InformationssystemUrl = val;
                                        break;
                                    case "referenzName":
                                        reference.ReferenzName = val;
                                        break;
                                    case "referenzURL":
                                        reference.ReferenzUrl = val;
                                        break;
                                    case "referenzMimeType":
                                        reference.ReferenzMimeType = val;
                                        break;
                                    case "beschreibung":
                                        reference.Beschreibung = val;
                                        break;
                                    case "datum":
                                        reference.Datum = val;
                                        break;
                                    case "typ":
                                        reference.Typ = val;
                                        break;
                                }
                            }
                        }
                        ti.Reference = reference;
                    }
                    else
                    {
                        var xrec = trans.GetObject(dicEntry.Value, OpenMode.ForRead) as Xrecord;

                        // Same filtering as for reference entries: non-Xrecords, empty records and
                        // unknown attribute names leave the properties unchanged.
                        if (xrec != null && xrec.Data != null)
                        {
                            var val = ExtDic.GetText(xrec);
                            switch (attr)
                            {
                                case "schluessel":
                                    ti.Key = val;
                                    break;
                                case "gesetzlicheGrundlage":
                                    ti.LegalBase = val;
                                    break;
                                case "text":
                                    ti.Text = val;
                                    break;
                                case "rechtscharakter":
                                    ti.LegalCharacter = val;
                                    break;
                            }
                        }
                    }
                }
            }

            // A freshly loaded text counts as unchanged, so XTextEntities.Write rewrites it only
            // when its dictionary id differs.
            if (ti != null)
                ti.Modified = false;
            return ti;
        }

        /// <summary>
        /// In eine TypedValue-Liste überführen (z.B. zum Hinzufügen einer XP_Abschnitt-Tabelle
        /// zum Bauelement)
        /// </summary>
        /// <returns>TypedValue-Listenach XPlanGML-Spec.</returns>
        public TypedValueCollection AsTypedValues()
        {
            var tvc = new TypedValueCollection();

            // The list-begin and list-end markers frame the entity id and all attribute records as
            // one group.
            tvc.AddListBegin();
            // Die Id ist noch "inaktiv", wird erst beim Speichern belebt
            tvc.Add(Entity.Id);
            // Each attribute is emitted only if the feature class defines it, so the record count
            // varies with the schema.
            if (FeatureClass.Attributes.Contains("schluessel"))
                tvc.AddRecord(FeatureClass.Attributes["schluessel"].AsRecord(Key));
            if (FeatureClass.Attributes.Contains("gesetzlicheGrundlage"))
                tvc.AddRecord(FeatureClass.Attributes["gesetzlicheGrundlage"].AsRecord(LegalBase));
            // For a reference text the text record is still written, but with null in place of the
            // text.
            if (FeatureClass.Attributes.Contains("text"))
                tvc.AddRecord(FeatureClass.Attributes["text"].AsRecord(IsReference ? null : Text));
            // If the feature class has no refText attribute, a reference text keeps only its null
            // text record and the reference data is dropped.
            if (IsReference && FeatureClass.Attributes.Contains("refText"))
                tvc.AddRecord(FeatureClass.Attributes["refText"].AsRecord(Reference.AsRecords()));
            if (FeatureClass.Attributes.Contains("rechtscharakter"))
                tvc.AddRecord(FeatureClass.Attributes["rechtscharakter"].AsRecord(LegalCharacter));
            tvc.AddListEnd();

            return tvc;
        }
    }
}
