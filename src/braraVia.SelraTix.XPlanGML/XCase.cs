/*
 * Models a conversion case: one feature class, one geometry type and a set of attribute name/value
 * pairs, stored as a row in CONV_CASES with its attribute rows in CONV_ATTRIBS. A case can be
 * built from a bare id, from explicit values, or from an XML case element whose XPObj, PPO and
 * Style children are resolved against a SchemaVersion. XCaseAttribute turns a value into a
 * value-list id when it is built, and GetDisplayValue turns that id back into a display text.
 * GenerateName joins these texts after the feature name. GetOrCreateFor builds an unsaved
 * candidate and lets XCases find or create the stored match. WriteToDb writes the case row before
 * the attribute rows, because the attribute rows need the case id.
 */
using braraVia.ADO;
using braraVia.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Convert = System.Convert;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Abbildung eines Attributs
    /// </summary>
    public class XCaseAttribute
    {
        /// <summary>
        /// Id of the owning case. XCaseAttributes.UpdateCaseId overwrites it, and WriteToDb writes
        /// the case's own id into CASE_ID rather than this value.
        /// </summary>
        public int CaseId { get; set; }
        public int? NameId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Id of the matching entry in the attribute's value list. Only the schema-based
        /// constructor sets it, and only when the lookup returns a row; GetDisplayValue reads
        /// att_desc through it.
        /// </summary>
        public int? ValueId { get; set; }
        public string Value { get; set; }

        public XCaseAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public XCaseAttribute(SchemaVersion version, XFeatureAttribute fatt, string value)
            : this(fatt.Name, value)
        {
            NameId = fatt.Id;
            if (fatt.DomainId.HasValue)
            {
                // Looks up the value within the attribute's value list, with single quotes doubled
                // because the value is placed inside the SQL text. A null result leaves ValueId
                // null.
                object res = ADO.SQLite.ExecuteScalar(version.DatabaseFile, SQL.ResourceHelper.GetSQL("GetAttValueIdForListAndValue", fatt.DomainId.Value, value?.Replace("'", "''")), out string err);
                if (res != null)
                    ValueId = Convert.ToInt32(res);
            }
        }

        public XCaseAttribute(int case_id, string name, string value)
            : this(name, value)
        {
            CaseId = case_id;
        }

        /// <summary>
        /// ermittelt und ggf. korrigiert den anzuzeigenden/exportierenden Wert
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public string GetDisplayValue(SchemaVersion version)
        {
            // Without a ValueId, or when the description is null or empty, the fallback is
            // ToString. For example, Name "art" and Value "1000" give "art: 1000".
            if(ValueId.HasValue)
            {
                object res = ADO.SQLite.ExecuteScalar(version.DatabaseFile, "select att_desc from def_attvalue where id=" + ValueId.Value.ToString(), out string err);
                if(res == null || string.IsNullOrEmpty(res.ToString()))
                    return this.ToString();
                else
                    return res.ToString();
            }
            return this.ToString();
        }

        public override string ToString()
        {
            // An empty Name is shown as the literal "Name" and an empty Value as nothing, so the
            // result always contains ": ".
            return (string.IsNullOrEmpty(Name) ? "Name" : Name) + ": " + (string.IsNullOrEmpty(Value) ? string.Empty : Value);
        }
    }

    /// <summary>
    /// Abbildung eines Falls
    /// </summary>
    public class XCase
    {
        private int id;
        public int Id
        {
            get { return id; }
            internal set { id = value; }
        }
        public string Name { get; private set; }
        public XFeature Feature { get; private set; }
        public GeometryType GeometryType { get; private set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public int PPOAttId { get; set; }
        public string PPOAttName { get; set; }
        public int StyleSheetId { get; set; }
        public string StyleSheetName { get; set; }
        public XCaseAttributes Attributes { get; private set; }

        private XCase()
        {
            id = 0;
            Attributes = new XCaseAttributes(this);
        }

        /// <summary>
        /// Builds a placeholder case that carries only an id, with a generic name, an unknown
        /// geometry type and no feature; XExchange uses this cast when it reads only a case id. Ids
        /// of 0 or below throw, because 0 marks an unsaved case.
        /// </summary>
        public static explicit operator XCase(int x)
        {
            if (x <= 0)
                throw new ArgumentException("Id muss größer als 0 sein!", "xcase");
            return new XCase(x, "Fall " + x.ToString(), GeometryType.UnknownOrFolder, null, null);
        }

        public XCase(int id, string name, GeometryType gtype, XFeature obj, XCaseAttributes attribs = null)
            : this()
        {
            Id = id;
            Name = name;
            Feature = obj;
            GeometryType = gtype;
            // AddRange ignores null input and skips attributes already present with the same name
            // (compared case-insensitively) and the same value.
            Attributes.AddRange(attribs);
        }

        /// <summary>
        /// Parses one case element. XPObj is required and must name a feature of this version, and
        /// PPO, if present, must name an attribute of that feature. Each failure throws
        /// XmlException with the element's inner XML appended. The feature must be resolved first,
        /// because the PPO lookup reads Feature.Attributes.
        /// </summary>
        public XCase(SchemaVersion version, XElement xcase)
            : this()
        {
            XElement xe = xcase.Element("Description");
            if (xe != null)
            {
                Name = xe.Value;
            }
            else
                Name = "Neuer Fall";

            xe = xcase.Element("XPObj");
            if (xe != null)
            {
                string obj = xe.Attribute("object").Value;
                Feature = version.GetFeatureByName(obj);
                if (Feature != null)
                {
                    // The topology attribute must hold an integer; a non-numeric value makes
                    // int.Parse throw.
                    int topol = int.Parse(xe.Attribute("topology").Value);
                    GeometryType = topol.ToGeometryType();

                    //Attribut für Überschreibung
                    foreach (XElement xa in xe.Descendants("Attribute"))
                        Attributes.Add(xa.Attribute("name").Value, xa.Attribute("value").Value);
                }
                else
                    throw new XmlException("Das Objekt \"" + obj + "\" ist in der Version " + version.ReleaseString + " nicht definiert: \r\n" + GetCaseXml(xcase));
            }
            else
                throw new XmlException("Der Abschnitt XPObj fehlt im Abschnitt: \r\n" + GetCaseXml(xcase));


            xe = xcase.Element("PPO");
            if (xe != null)
            {
                PPOAttName = xe.Value;
                XFeatureAttribute xfa = Feature.Attributes[PPOAttName];
                if (xfa != null)
                    PPOAttId = xfa.Id;
                else
                    throw new XmlException("Das Attribut \"" + PPOAttName + "\" ist für das Objekt \"" + Feature.Name + "\"in der Version " + version.ReleaseString + " nicht definiert: \r\n" + GetCaseXml(xcase));
            }

            xe = xcase.Element("Style");
            if (xe != null)
            {
                StyleSheetName = xe.Value;
                // The style name is matched case-insensitively. With no match, FirstOrDefault
                // yields a default pair, so StyleSheetId becomes 0, which WriteToDb treats as no
                // style.
                StyleSheetId = version.Styles.FirstOrDefault(s => s.Value.ToUpper() == StyleSheetName.ToUpper()).Key;
            }
        }

        /// <summary>
        /// ermittelt anhand der Feature-Klasse und der GeometryType einen Fall, welcher mit diesem Attributsatz übereinstimmt;
        /// wenn kein solcher Fall gefunden wurde, wird ein neuer erstellt und zurückgegeben
        /// </summary>
        /// <param name="version"></param>
        /// <param name="fclass"></param>
        /// <param name="gtype"></param>
        /// <param name="atts"></param>
        /// <returns></returns>
        public static XCase GetOrCreateFor(SchemaVersion version, XFeature fclass, GeometryType gtype, XCaseAttributes atts)
        {
            // The candidate has Id 0, so it is not tied to a stored row. GenerateName then
            // replaces the plain feature name with the feature name plus the attribute display
            // values.
            XCase xcase = new XCase(0, fclass.Name, gtype, fclass, atts);
            xcase.GenerateName(version);

            XCases cases = new XCases(version, xcase);
            xcase = cases.GetOrCreateCaseLike(xcase);

            // Only a case with a positive id, meaning one found or stored by XCases, is returned;
            // any other outcome gives null.
            if (xcase != null && xcase.Id > 0)
                return xcase;

            return null;
        }

        /// <summary>
        /// Returns only the element's inner XML, without the element's own tag, for use in error
        /// messages.
        /// </summary>
        private string GetCaseXml(XElement xcase)
        {
            string xildef = null;
            using (var xr = xcase.CreateReader())
            {
                xr.MoveToContent();
                xildef = xr.ReadInnerXml();
            }
            return xildef;
        }

        /// <summary>
        /// erzeugt aus dem Feature-Namen und dem Attributsatz einen möglichst vollständigen Display-Namen für den Fall
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public string GenerateName(SchemaVersion version)
        {
            // For example, feature "F" with attributes whose display values are "a1" and "b: 2"
            // gives "F a1, b: 2". Without attributes, the name is just the feature name.
            string displayname = Feature.Name;

            if (Attributes.Count > 0)
            {
                displayname += " " + string.Join(", ", Attributes.Select(a => a.GetDisplayValue(version)));
            }

            // The Name property is cut to 255 characters, but the full text is returned, and the
            // full text is what WriteToDb puts into OBJ_DESC.
            Name = displayname.Length > 255 ? displayname.Substring(0, 255) : displayname;

            return displayname;
        }


        /// <summary>
        /// schreibt einen Fall in die Datenbank;
        /// die Methode schreibt alle Datensätze auf einmal und es darf nur die Gesamt-Info true/false zurück gegeben werden;
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool WriteToDb(SchemaVersion version)
        {
            string sErr1 = null;
            string sErr2 = null;
            bool isUpdate = false;

            string[] attnames = Feature.Attributes.Select(a => a.Name.ToUpper()).ToArray();

            // The case is written only when every attribute name exists in the feature class,
            // compared in upper case; otherwise nothing is written and false is returned. An empty
            // attribute list passes this check.
            if (Attributes.All(xca => attnames.Contains(xca.Name.ToUpper())))
            {
                //Fall schreiben, wenn alle Attribute aus der Auswahl in der Objektklasse liegen
                DataRecord rec = new DataRecord();
                rec.Add("OBJ_ID", Feature.Id);
                rec.Add("OBJ_TOPOL", (int)GeometryType);
                rec.Add("OBJ_DESC", GenerateName(version));
                // Ids of 0 mean "not set", so those columns are left out of the record instead of
                // being written as 0.
                if (PPOAttId > 0)
                    rec.Add("OBJ_PPOATTID", PPOAttId);
                if (StyleSheetId > 0)
                    rec.Add("OBJ_PPOSTYLE", StyleSheetId);
                if (GroupId > 0)
                    rec.Add("PARENT_ID", GroupId);

                //create or update
                int id = Id;
                // Id 0 means a new row, and Insert returns the new id. For an existing id, an
                // update that changes no rows resets id to 0, so the method returns false.
                if (id == 0)
                    id = ADO.SQLite.Insert(version.DatabaseFile, "CONV_CASES", rec, ref sErr2, true);
                else
                {
                    if (ADO.SQLite.Update(version.DatabaseFile, "CONV_CASES", "ID=" + Id.ToString(), rec, ref sErr2) == 0)
                        id = 0;
                    else
                        isUpdate = true;
                }

                if (id > 0)
                {
                    // On an update, the old attribute rows of the case are deleted first, so the
                    // new rows replace them instead of being added next to them.
                    if (isUpdate)
                        ADO.SQLite.Delete(version.DatabaseFile, "CONV_ATTRIBS", "CASE_ID", id, ref sErr1);

                    if (Attributes.Count > 0)
                    {
                        foreach (var xa in Attributes)
                        {
                            // The record is reused for each attribute row, so Clear must drop the
                            // case columns added above.
                            rec.Clear();
                            // ATT_ID is null when the attribute name is not found in the feature's
                            // attributes.
                            rec.Add("ATT_ID", Feature.Attributes[xa.Name]?.Id);
                            rec.Add("CASE_ID", id);
                            rec.Add("ATT_VALID", xa.ValueId);
                            rec.Add("ATT_VALUE", xa.Value);
                            ADO.SQLite.Insert(version.DatabaseFile, "CONV_ATTRIBS", rec, ref sErr1, true);
                            // Errors from each attribute row are appended to sErr2, so a single
                            // failed row makes the overall result false.
                            sErr2 += sErr1 ?? string.Empty;
                        }
                    }

                    // The id is stored back, so a later call updates the row instead of inserting
                    // a new one.
                    Id = id;
                    return sErr2.Length == 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Vergleichsoperator
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        public static bool operator ==(XCase c1, XCase c2)
        {
            //check for null
            if (((object)c1 == null) && ((object)c2 == null))
                return true;

            // With exactly one side null the cases are unequal; when both are set, Equals decides.
            if (((object)c1 == null) && ((object)c2 != null))
                return false;

            if (((object)c1 != null) && ((object)c2 == null))
                return false;

            return c1.Equals(c2);
        }

        /// <summary>
        /// Vergleichsoperator
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        public static bool operator !=(XCase c1, XCase c2)
        {
            //check for null
            if (((object)c1 == null) && ((object)c2 == null))
                return false;

            if (((object)c1 == null) && ((object)c2 != null))
                return true;

            if (((object)c1 != null) && ((object)c2 == null))
                return true;

            return !c1.Equals(c2);
        }

        /// <summary>
        /// Hashcode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Combines the type name, Id, Name (null treated as empty), Feature and GeometryType.
            // The attribute list takes no part in the hash.
            int hash = 31;
            hash = hash * 23 + GetType().FullName.GetHashCode();
            hash = hash * 23 + Id.GetHashCode();
            hash = hash * 23 + ((string.IsNullOrEmpty(Name) ? "" : Name).GetHashCode());
            hash = hash * 23 + (Feature == null ? 0 : Feature.GetHashCode());
            hash = hash * 23 + GeometryType.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj.GetType() != typeof(XCase))
                return false;

            // Two cases count as equal when their hash codes match, so exactly the fields combined
            // in GetHashCode decide equality.
            return GetHashCode() == ((XCase)obj).GetHashCode();
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }
    }
}
