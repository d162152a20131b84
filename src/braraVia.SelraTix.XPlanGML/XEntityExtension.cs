using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using braraVia.AutoCAD;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Erweiterte Methoden zur Handlung von XEntity in Datenbank
    /// </summary>
    public static class XEntityExtension
    {
        /// <summary>
        /// The pattern is not anchored, so the first match of digits followed by an underscore
        /// wins. The name ends at the first non-alphanumeric character, so "12_Bau_Art" yields
        /// "Bau".
        /// </summary>
        private const string attnamepattern = @"\d+_(?<attname>([a-zA-Z0-9]+))";

        #region AddSimpleData

        /// <summary>
        /// Erzeugt eine einfache Eigenschaftsinformation in einem Dictionary
        /// </summary>
        /// <param name="dic">Übergeordnetes Dictionary</param>
        /// <param name="trans">Active Transaction</param>
        /// <param name="key">Attributname</param>
        /// <param name="value">Wert</param>
        /// <param name="id">Identnummer</param>
        public static void AddSimpleData(this DBDictionary dic, Transaction trans, string key, string value, ref int id)
        {
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
            {
                Xrecord dat = new Xrecord();
                ResultBuffer resbuf;
                // Text is stored in chunks of at most 500 characters. A 1200-character value
                // becomes three entries of 500, 500 and 200 characters. A value of exactly 500
                // characters takes this branch but still produces a single entry.
                if (value.Length < 500)
                    resbuf = new ResultBuffer(new TypedValue((int)DxfCode.Text, value));
                else
                {
                    List<TypedValue> tvs = new List<TypedValue>();
                    do
                    {
                        string substr;
                        if (value.Length > 500)
                        {
                            substr = value.Substring(0, 500);
                            value = value.Substring(500);
                        }
                        else
                        {
                            substr = value;
                            value = string.Empty;
                        }

                        tvs.Add(new TypedValue((int)DxfCode.Text, substr));
                    } while (value.Length > 0);
                    resbuf = new ResultBuffer(tvs.ToArray());
                }

                dat.Data = resbuf;
                // The entry name is the running number, an underscore and the key. For example, id
                // 3 with key "name" gives "3_name" and leaves id at 4.
                string name = id.ToString() + "_" + key;
                // id advances only when an entry is actually written, so empty keys or values
                // leave no gaps in the numbering.
                id++;
                // SetAt comes before AddNewlyCreatedDBObject, so the Xrecord is owned by the
                // dictionary when the transaction takes it over.
                dic.SetAt(name, dat);
                trans.AddNewlyCreatedDBObject(dat, true);
            }
        }

        #endregion

        #region AddComplexData

        /// <summary>
        /// Erzeugt eine komplexe Eigenschaftsinformation in einem Dictionary
        /// </summary>
        /// <param name="dic">Übergeordnetes Dictionary</param>
        /// <param name="trans">Active Transaction</param>
        /// <param name="key">Feature Name</param>
        /// <param name="fclassname">Featureklassenname</param>
        /// <param name="values">Werte des Datensatzes</param>
        /// <param name="id">Identnummer</param>
        public static void AddComplexData(this DBDictionary dic, Transaction trans, string key, string fclassname, IEnumerable<KeyValuePair<string, string>> values, ref int id)
        {
            // Nothing is written for an empty key or an empty values collection, and id stays
            // unchanged in that case.
            if (!string.IsNullOrEmpty(key) && values != null && values.Count() > 0)
            {
                DBDictionary sub = dic.GetDictionary(trans, id.ToString() + "_" + key, true);
                id++;
                // Numbering restarts at 1 inside each sub dictionary, independently of the outer
                // id.
                int subid = 1;
                foreach (var value in values)
                    sub.AddSimpleData(trans, value.Key, value.Value, ref subid);
                // The feature class name is kept in the SelraTix_XP extended data of the sub
                // dictionary, not in its entries.
                sub.SetKeyXData(fclassname);
            }
        }

        #endregion


        /// <summary>
        /// Setzt im XData Eigenschaften unter dem Schlüssel SelraTix_XP mit dem übergebenen Wert
        /// </summary>
        /// <param name="obj">DBOject</param>
        /// <param name="key">Wert</param>
        public static void SetKeyXData(this DBObject obj, string key)
        {
            ResultBuffer resbuf = new ResultBuffer();
            // AutoCAD accepts extended data only for an application name that is registered in the
            // drawing's RegAppTable.
            resbuf.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_XP"));
            resbuf.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, key));
            // Assigning XData replaces the SelraTix_XP data already on the object.
            obj.XData = resbuf;
        }

        /// <summary>
        /// Ermitteln des Attributnamens anhand der Stringstruktur 'nnnn_AttNam'
        /// </summary>
        /// <param name="value">String-Struktur 'nnnn_AttNam'</param>
        /// <returns>Attributname</returns>
        public static string GetAttName(this string value)
        {
            Match rtmat = Regex.Match(value, attnamepattern);
            if (rtmat != null && rtmat.Success)
                return rtmat.Groups["attname"].Value;
            return null;
        }

        /// <summary>
        /// Ermittelt oder erzeugt im Container-Dictionary das Unter-Dictionary nach dem Featureklasse.
        /// </summary>
        /// <param name="dic">Containerdictionary</param>
        /// <param name="trans">Aktive Transaction</param>
        /// <param name="fclassname">Featureklassenname</param>
        /// <param name="createifnotexist">Wenn true, wird ein Dictionary erzeugt, wenn nicht vorhanden.</param>
        /// <returns>Das Featureklassen-Dictionary oder null</returns>
        public static DBDictionary GetFeatureClassDictionary(this DBDictionary dic, Transaction trans, SchemaVersion schema, string fclassname = null, bool createifnotexist = false)
        {
            DBDictionary schemadic = dic.GetSchemaDictionary(trans, schema, createifnotexist);
            // The resulting path is ScXPlanGML / Attribs / release string / feature class name.
            // Null is returned when any level is missing and creation is off.
            return schemadic != null ? schemadic.GetDictionary(trans, fclassname, createifnotexist) : null;
        }

        /// <summary>
        /// Ermittelt oder erzeugt im Named-Objects-Dictionary das Unter-Dictionary nach dem Featureklasse.
        /// </summary>
        /// <param name="db">Datenbank</param>
        /// <param name="trans">Aktive Transaction</param>
        /// <param name="fclassname">Featureklassenname</param>
        /// <param name="createifnotexist">Wenn true, wird ein Dictionary erzeugt, wenn nicht vorhanden.</param>
        /// <returns>Das Featureklassen-Dictionary oder null</returns>
        public static DBDictionary GetFeatureClassDictionary(this Database db, Transaction trans, SchemaVersion schema, string fclassname, bool createifnotexist = false)
        {
            DBDictionary namedobj = trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
            return namedobj.GetFeatureClassDictionary(trans, schema, fclassname, createifnotexist);
        }


        /// <summary>
        /// Fügt ein ExtensionDictionary an einem Objekt hinzu, wenn es noch keines gibt, und gibt dieses zurück.
        /// </summary>
        /// <param name="nobj">ObjectId</param>
        /// <param name="trans">aktive Transaction</param>
        /// <returns>Das ExtensionDictionary</returns>
        private static DBDictionary InitializeExtensionDictionary(this ObjectId nobj, Transaction trans, SchemaVersion schema, bool createifnotexist = false)
        {
            // The object is opened for write only when creating, because CreateExtensionDictionary
            // needs write access.
            DBObject dbobj = trans.GetObject(nobj, createifnotexist ? OpenMode.ForWrite : OpenMode.ForRead);
            // When reading, a missing extension dictionary returns null instead of creating one.
            if (dbobj.ExtensionDictionary == ObjectId.Null && !createifnotexist)
                return null;
            if (dbobj.ExtensionDictionary == ObjectId.Null) dbobj.CreateExtensionDictionary();
            return trans.GetObject(dbobj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
        }


        /// <summary>
        /// Ermittelt oder erzeugt im ExtensionDictionary des Objekts das Unter-Dictionary nach dem Featureklasse.
        /// </summary>
        /// <param name="nobj">ObjectId</param>
        /// <param name="trans">Aktive Transaction</param>
        /// <param name="fclassname">Featureklassenname</param>
        /// <param name="createifnotexist">Wenn true, wird ein Dictionary erzeugt, wenn nicht vorhanden.</param>
        /// <returns>Das Featureklassen-Dictionary oder null</returns>
        public static DBDictionary GetFeatureClassDictionary(this ObjectId nobj, Transaction trans, SchemaVersion schema, string fclassname = null, bool createifnotexist = false)
        {
            DBDictionary xdic = InitializeExtensionDictionary(nobj, trans, schema, createifnotexist);
            return xdic != null ? xdic.GetFeatureClassDictionary(trans, schema, fclassname, createifnotexist) : null;
        }

        /// <summary>
        /// Ermittelt oder erzeugt im Container-Dictionary das Schema-Dictionary unter 'ScXPlanGML/Attribs'.
        /// </summary>
        /// <param name="dic">Containerdictionary</param>
        /// <param name="trans">Aktive Transaction</param>
        /// <param name="schema">Schemaversion</param>
        /// <param name="createifnotexist">Wenn true, wird ein Dictionary erzeugt, wenn nicht vorhanden.</param>
        /// <returns>Das Schema-Dictionary oder null</returns>
        public static DBDictionary GetSchemaDictionary(this DBDictionary dic, Transaction trans, SchemaVersion schema, bool createifnotexist = false)
        {
            DBDictionary scxplandic = dic.GetDictionary(trans, "ScXPlanGML", createifnotexist);
            if (scxplandic != null)
            {
                DBDictionary attribsdic = scxplandic.GetDictionary(trans, "Attribs", createifnotexist);
                if (attribsdic != null)
                {
                    // Each schema release gets its own sub dictionary, so values for different
                    // releases do not overwrite each other.
                    DBDictionary schemadic = attribsdic.GetDictionary(trans, schema.ReleaseString, createifnotexist);
                    return schemadic;
                }
            }
            return null;
        }

        /// <summary>
        /// Ermittelt oder erzeugt im ExtensionDictionary des Objekts das Schema-Dictionary unter 'ScXPlanGML/Attribs'.
        /// </summary>
        /// <param name="nobj">ObjectId</param>
        /// <param name="trans">Aktive Transaction</param>
        /// <param name="schema">Schemaversion</param>
        /// <param name="createifnotexist">Wenn true, wird ein Dictionary erzeugt, wenn nicht vorhanden.</param>
        /// <returns>Das Schema-Dictionary oder null</returns>
        public static DBDictionary GetSchemaDictionary(this ObjectId nobj, Transaction trans, SchemaVersion schema, bool createifnotexist = false)
        {
            DBDictionary xdic = InitializeExtensionDictionary(nobj, trans, schema, createifnotexist);
            return xdic != null ? xdic.GetSchemaDictionary(trans, schema, createifnotexist) : null;
        }

        /// <summary>
        /// Erzeugt eine Resultbuffer für XData (unter SelraTix_XP)
        /// </summary>
        /// <param name="values">Attributwerte einer Featureklasse</param>
        /// <returns>XData Resultbuffer</returns>
        public static TypedValueCollection ToTypedValue(this XFeatureAttributeValues values)
        {
            TypedValueCollection rt = new TypedValueCollection();

            // An empty value set produces an empty collection, even when a feature class is
            // present.
            if (values.Count > 0)
            {
                // The feature class name, when present, always comes first, followed by the
                // attributes in enumeration order.
                if (values.FeatureClass != null)
                    rt.Add(values.FeatureClass.Name);
                foreach (XFeatureAttributeValue att in values)
                    rt.AddRange(att.ToTypedValue());
            }
            return rt;
        }

        /// <summary>
        /// Erzeugt eine Resultbuffer für XData (unter SelraTix_XP). 
        /// </summary>
        /// <param name="att">Attributwert eines Attributes</param>
        /// <returns>XData Typed value für ein Attibut</returns>
        public static TypedValue[] ToTypedValue(this XFeatureAttributeValue att)
        {
            TypedValueCollection tvs = new TypedValueCollection();                  // SelraTix - XData
            foreach (var attval in att.Values)
            {
                // Nested value sets are converted recursively and stored as one dotted pair under
                // the attribute name.
                if (attval is XFeatureAttributeValues) // SelraTix - Struct
                    tvs.AddDottedPair(att.Attribut.Name, ((XFeatureAttributeValues)attval).ToTypedValue());
                else
                    tvs.AddDottedPair(att.Attribut.Name, attval);
            }
            return (TypedValue[])tvs;
        }

    }
}
