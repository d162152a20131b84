/*
 * Models an external reference of an XPlan object, such as a document or a link into an
 * information system, and turns it into key-value pairs or data records for the schema version it
 * belongs to. Every property setter raises Modified, which an owner can subscribe to. IsValid
 * checks the combinations of fields, and the schema release decides whether the extended form and
 * the datum and typ fields are used.
 */
using System;
using System.Collections.Generic;

using braraVia.Common;

namespace braraVia.SelraTix.XPlanGML
{
    public class XReference
    {
        /// <summary>
        /// Backing fields for the ten string properties below; they are written only through the
        /// setters, so every change raises Modified.
        /// </summary>
        private string georefurl, georefmime, art, infosystem, refname, refurl, refmime, refdesc, refdate, reftype;

        public string GeorefUrl
        {
            get { return georefurl; } 
            // The event fires on every assignment, even when the new value equals the old one.
            set { georefurl = value; CallModifiedEvent(); }
        }

        public string GeorefMimetype
        {
            get { return georefmime; } 
            set { georefmime = value; CallModifiedEvent(); }
        }

        public string Art
        {
            get { return art; } 
            set { art = value; CallModifiedEvent(); }
        }

        public string InformationssystemUrl
        {
            get { return infosystem; } 
            set { infosystem = value; CallModifiedEvent(); }
        }

        public string ReferenzName
        {
            get { return refname; } 
            set { refname = value; CallModifiedEvent(); }
        }

        public string ReferenzUrl
        {
            get { return refurl; } 
            set { refurl = value; CallModifiedEvent(); }
        }

        public string ReferenzMimeType
        {
            get { return refmime; } 
            set { refmime = value; CallModifiedEvent(); }
        }

        public string Beschreibung
        {
            get { return refdesc; } 
            set { refdesc = value; CallModifiedEvent(); }
        }

        public string Datum
        {
            get { return refdate; } 
            set { refdate = value; CallModifiedEvent(); }
        }

        public string Typ
        {
            get { return reftype; }
            set { reftype = value; CallModifiedEvent(); }
        }

        public bool ExtendedReference { get; private set; }

        public SchemaVersion Schema { get; private set; }

        public XFeature FeatureClass { get; private set; }

        public event EventHandler Modified;

        public bool IsValid
        {
            get
            {
                // A reference needs at least one of the two URLs; the extended form also needs
                // Typ, and Art "Dokument" must carry no georeference URL or MIME type.
                if (string.IsNullOrEmpty(ReferenzUrl) && string.IsNullOrEmpty(InformationssystemUrl)) return false;
                else if (ExtendedReference && string.IsNullOrEmpty(Typ)) return false;
                else if ((Art == "Dokument") && (!string.IsNullOrEmpty(GeorefUrl) || !string.IsNullOrEmpty(GeorefMimetype))) return false;
                else return true;
            }
        }

        public XReference(SchemaVersion schema, bool extended = false)
        {
            this.Schema = schema;
            // The extended form needs release 5 or later: asking for it with a 4.1 schema gives
            // false and the plain XP_ExterneReferenz class.
            this.ExtendedReference = extended && (schema.Release >= 5);

            // FeatureClass drives AsRecords, so it must be found in the schema for that method to
            // work.
            this.FeatureClass = schema.GetFeatureByName(ExtendedReference ? "XP_SpezExterneReferenz" : "XP_ExterneReferenz");
        }

        public IEnumerable<KeyValuePair<string,string>> AsKeyValuePairs()
        {
            var items = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string,string>("georefURL", GeorefUrl),
                new KeyValuePair<string,string>("georefMimeType", GeorefMimetype),
                new KeyValuePair<string,string>("art", Art),
                new KeyValuePair<string,string>("informationssystemURL", InformationssystemUrl),
                new KeyValuePair<string,string>("referenzName", ReferenzName),
                new KeyValuePair<string,string>("referenzURL", ReferenzUrl),
                new KeyValuePair<string,string>("referenzMimeType", ReferenzMimeType),
                new KeyValuePair<string,string>("beschreibung", Beschreibung)
            };
            // "datum" is added from any release above 4.0, so 4.0 itself leaves it out while 4.1
            // includes it.
            if (Schema.Release > 4.0)
                items.Add(new KeyValuePair<string, string>("datum", Datum));
            // ExtendedReference already implies release 5 or later, so this check reduces to the
            // extended flag.
            if (Schema.Release >= 5.0 && ExtendedReference)
                items.Add(new KeyValuePair<string, string>("typ", Typ));

            return items;
        }

        /// <summary>
        /// Unlike AsKeyValuePairs, the output follows the attributes the schema's feature class
        /// actually has, so names missing from that class are skipped whatever the release.
        /// </summary>
        public DataRecords AsRecords()
        {
            DataRecords recs = new DataRecords();
            if (FeatureClass.Attributes.Contains("georefURL"))
                recs.Add(FeatureClass.Attributes["georefURL"].AsRecord(GeorefUrl));
            if (FeatureClass.Attributes.Contains("georefMimeType"))
                recs.Add(FeatureClass.Attributes["georefMimeType"].AsRecord(GeorefMimetype));
            if (FeatureClass.Attributes.Contains("art"))
                recs.Add(FeatureClass.Attributes["art"].AsRecord(Art));
            if (FeatureClass.Attributes.Contains("informationssystemURL"))
                recs.Add(FeatureClass.Attributes["informationssystemURL"].AsRecord(InformationssystemUrl));
            if (FeatureClass.Attributes.Contains("referenzName"))
                recs.Add(FeatureClass.Attributes["referenzName"].AsRecord(ReferenzName));
            if (FeatureClass.Attributes.Contains("referenzURL"))
                recs.Add(FeatureClass.Attributes["referenzURL"].AsRecord(ReferenzUrl));
            if (FeatureClass.Attributes.Contains("referenzMimeType"))
                recs.Add(FeatureClass.Attributes["referenzMimeType"].AsRecord(ReferenzMimeType));
            if (FeatureClass.Attributes.Contains("beschreibung"))
                recs.Add(FeatureClass.Attributes["beschreibung"].AsRecord(Beschreibung));
            if (FeatureClass.Attributes.Contains("datum"))
                recs.Add(FeatureClass.Attributes["datum"].AsRecord(Datum));
            if (FeatureClass.Attributes.Contains("typ"))
                recs.Add(FeatureClass.Attributes["typ"].AsRecord(Typ));

            return recs;
        }

        public override string ToString()
        {
            // The information system URL wins when set; otherwise the reference URL is shown,
            // which may be null.
            return !string.IsNullOrEmpty(InformationssystemUrl) ? InformationssystemUrl : ReferenzUrl;
        }

        private void CallModifiedEvent()
        {
            // The null check covers the case of no subscribers, where raising the event would
            // throw.
            if (Modified != null) Modified(this, new EventArgs());
        }
    }
}
