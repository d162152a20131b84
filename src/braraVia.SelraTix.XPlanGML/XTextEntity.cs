/*
 * Represents one text section as a dictionary of named Xrecords, linked to an XEntity through
 * xdata. Write purges the dictionary, then writes the non-empty attributes in a fixed order. The
 * reference is written as a nested dictionary, and the entity ID is stored in the dictionary's
 * xdata. ReadFromDwg reverses this. It maps Xrecords by attribute name onto the properties and
 * turns a nested dictionary into an XReference. AsTypedValues builds a delimited value list that
 * contains only the attributes the feature class defines. Both Write and ReadFromDwg clear
 * Modified, so XTextEntities.Write skips an entry that is unchanged and already in place.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;
using braraVia.SelraTix.XPlanGML;
using System.Linq;

namespace braraVia.SelraTix.XPlanGML
{
    public class XTextEntity : XTextItem
    {
        /// <summary>
        /// A new entry gets a blank XEntity. The second constructor replaces it with one read from
        /// the stored object.
        /// </summary>
        public XTextEntity(SchemaVersion schema, XFeature fclass) : base(schema, fclass )
        {
            Entity = new XEntity(schema,fclass );
        }

        public XTextEntity(SchemaVersion schema, XFeature fclass, Transaction trans, ObjectId obj) : this(schema,fclass)
        {
            ObjectId = obj;
            Entity = XEntity.Read(trans, obj, obj, schema, fclass);
        }

        public ObjectId ObjectId { get; private set; }

        public XEntity Entity { get; private set; }

        #region XText Methods
        public void Write(Transaction trans, DBDictionary textdic )
        {
            // Write access is needed before purging and adding records.
            if (!textdic.IsWriteEnabled) textdic.UpgradeOpen();
            // Purging first ensures that attributes now empty don't keep their old records.
            textdic.Purge(trans);    // Purge the dictionary before writing new entries

            // The counter starts at 1 and is passed by reference, so each add call sees the value
            // the previous call left.
            int cnt = 1;

            if (!string.IsNullOrEmpty(Key)) textdic.AddSimpleData(trans, "schluessel", Key, ref cnt);
            if (!string.IsNullOrEmpty(LegalBase)) textdic.AddSimpleData(trans, "gesetzlicheGrundlage", LegalBase, ref cnt);
            if (!string.IsNullOrEmpty(Text)) textdic.AddSimpleData(trans, "text", Text, ref cnt);
            // The reference is stored under refText, with its feature class name and key/value
            // pairs. ReadFromDwg reads it back from a nested dictionary.
            if (Reference != null) textdic.AddComplexData(trans, "refText", Reference.FeatureClass.Name, Reference.AsKeyValuePairs(), ref cnt);
            if (!string.IsNullOrEmpty(LegalCharacter)) textdic.AddSimpleData(trans, "rechtscharakter", LegalCharacter, ref cnt);
            textdic.SetKeyXData(Entity.Id);
            Modified = false;
        }

        public static XTextEntity ReadFromDwg(Transaction trans, ObjectId obj, SchemaVersion schema, XFeature fclass)
        {
            XTextEntity usertexte = null;

            // Returns null when obj isn't a dictionary.
            DBObject oobj = trans.GetObject(obj, OpenMode.ForRead);
            if (oobj is DBDictionary tdic)
            {
                usertexte = new XTextEntity(schema, fclass, trans, obj);
                foreach (DBDictionaryEntry element in tdic)
                {
                    string att = element.Key.GetAttName();
                    // Any nested dictionary is read as the reference, whatever its key. If there
                    // are several, the last one wins. Unknown attribute names inside it are
                    // ignored.
                    if (element.Value.ObjectClass.DxfName == "DICTIONARY")
                    {
                        DBDictionary rdic = trans.GetObject(element.Value, OpenMode.ForRead) as DBDictionary;
                        // The boolean argument is true from schema release 5.0 on.
                        XReference xr = new XReference(schema, schema.Release >= 5.0);
                        foreach (DBDictionaryEntry rd in rdic)
                        {
                            string ratt = rd.Key.GetAttName();
                            Xrecord rxr = trans.GetObject(rd.Value, OpenMode.ForRead) as Xrecord;
                            // Records without data are skipped, and the property keeps its
                            // default.
                            if (rxr != null && rxr.Data != null)
                            {
                                string rvalue = rxr.GetText();

                                switch (ratt)
                                {
                                    case "georefURL":
                                        xr.GeorefUrl = rvalue;
                                        break;
                                    case "georefMimeType":
                                        xr.GeorefMimetype = rvalue;
                                        break;
                                    case "art":
                                        xr.Art = rvalue;
                                        break;
                                    case "informationssystemURL":
                                        xr.InformationssystemUrl = rvalue;
                                        break;
                                    case "referenzName":
                                        xr.ReferenzName = rvalue;
                                        break;
                                    case "referenzURL":
                                        xr.ReferenzUrl = rvalue;
                                        break;
                                    case "referenzMimeType":
                                        xr.ReferenzMimeType = rvalue;
                                        break;
                                    case "beschreibung":
                                        xr.Beschreibung = rvalue;
                                        break;
                                    case "datum":
                                        xr.Datum = rvalue;
                                        break;
                                    case "typ":
                                        xr.Typ = rvalue;
                                        break;
                                }
                            }
                        }
                        usertexte.Reference = xr;
                    }
                    else
                    {
                        Xrecord oxr = trans.GetObject(element.Value, OpenMode.ForRead) as Xrecord;
                        // Unrecognised attribute names fall through the switch and are ignored.
                        if (oxr != null && oxr.Data != null)
                        {
                            string svalue = oxr.GetText();
                            switch (att)
                            {
                                case "schluessel":
                                    usertexte.Key = svalue;
                                    break;
                                case "gesetzlicheGrundlage":
                                    usertexte.LegalBase = svalue;
                                    break;
                                case "text":
                                    usertexte.Text = svalue;
                                    break;
                                case "rechtscharakter":
                                    usertexte.LegalCharacter = svalue;
                                    break;
                            }
                        }
                    }
                }
            }
            // Modified is cleared after the property assignments, so a freshly loaded entry counts
            // as unchanged.
            if (usertexte != null)
                usertexte.Modified = false;
            return usertexte;
        }

        /// <summary>
        /// The list starts with the entity ID and then has the attributes in a fixed order, limited
        /// to those the feature class defines.
        /// </summary>
        public TypedValueCollection AsTypedValues()
        {
            TypedValueCollection rbuffer = new TypedValueCollection();

            // Prepare Result array
            rbuffer.AddListBegin();
            rbuffer.Add(Entity.Id);
            if (FeatureClass.Attributes.Contains("schluessel"))
                rbuffer.AddRecord(FeatureClass.Attributes["schluessel"].AsRecord(Key));
            if (FeatureClass.Attributes.Contains("gesetzlicheGrundlage"))
                rbuffer.AddRecord(FeatureClass.Attributes["gesetzlicheGrundlage"].AsRecord(LegalBase));
            // For a reference, text is emitted as null and refText carries the content instead, so
            // only one of the two holds data.
            if (FeatureClass.Attributes.Contains("text"))
                rbuffer.AddRecord(FeatureClass.Attributes["text"].AsRecord(!IsReference ? Text : null));
            if (IsReference && FeatureClass.Attributes.Contains("refText"))
                rbuffer.AddRecord(FeatureClass.Attributes["refText"].AsRecord(Reference.AsRecords()));
            if (FeatureClass.Attributes.Contains("rechtscharakter"))
                rbuffer.AddRecord(FeatureClass.Attributes["rechtscharakter"].AsRecord(LegalCharacter));
            rbuffer.AddListEnd();

            return rbuffer;
        }

        #endregion
    }
}
