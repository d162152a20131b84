/*
 * Holds the value lists of a schema and writes them to SQLite. Enumeration builds a list from a
 * boolean default, from one of two XML shapes (a GML dictionary or an element with a name
 * attribute and enumeration children), or from a dictionary-entry layout. EnumerationItems turns
 * each source element into EnumerationItem objects. Enumerations finds lists by name without
 * regard to case and writes every list and item into DEF_ATTLIST and DEF_ATTVALUE. Ids come from
 * static counters shared by all instances, so ResetId decides where numbering restarts before a
 * new set is built.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using System.Xml.Linq;
using System.Linq;
using braraVia.ADO;

namespace braraVia.SelraTix.XPlanGML.Schema
{
    public class Enumeration : DataType
    {
        #region static

        /// <summary>
        /// Shared by every Enumeration; it is incremented in the constructor, so the first list
        /// after a reset gets Id 1.
        /// </summary>
        static int _Id;

        public static readonly String StyleSheetList;

        static Enumeration()
        {
            StyleSheetList = "XP_StylesheetListe";
            ResetId();
        }

        /// <summary>
        /// Ids become the ID and ATT_LIST values written by Enumerations.WriteToDatabase, so a
        /// reset during one build would give two lists the same Id.
        /// </summary>
        internal static void ResetId()
        {
            _Id = 0;
        }

        #endregion

        #region Propertys

        public EnumerationType Type { get; private set; }
        public EnumerationItems Items { get; private set; }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Private, so lists come only from the factories; each call takes the next Id and creates
        /// an empty item list whose Parent is this list.
        /// </summary>
        private Enumeration(String name, EnumerationType type, String description = null)
        {
            this.Id = ++_Id;
            this.Name = name;
            this.Type = type;
            this.Description = description;
            this.Items = new EnumerationItems(this);
        }

        #endregion

        #region Factorys

        public static Enumeration CreateBoolean()
        {
            Enumeration item = new Enumeration("Boolean", EnumerationType.boolean);
            item.Items.Add("true", "ja");
            item.Items.Add("false", "nein");
            return item;
        }

        /// <summary>
        /// Reads either a GML dictionary or a schema-style type definition into an internal list;
        /// the namespace of the given element is used for every child lookup.
        /// </summary>
        public static Enumeration CreateInternal(XElement item)
        {
            // GML dictionary shape: the name comes from "identifier" and the description from
            // "description", both null when absent, and every "Definition" below, at any depth,
            // becomes an item.
            if (item.Name.LocalName == "DefinitionCollection" || item.Name.LocalName == "Dictionary")
            {
                XNamespace ns = item.Name.Namespace;
                string id = item.Attribute(ns + "id").Value;
                string desc = item.Element(ns + "description")?.Value;
                string name = item.Element(ns + "identifier")?.Value;
                Enumeration enumeration = new Enumeration(name, EnumerationType.internally, desc);
                foreach (var element in item.Descendants(ns + "Definition"))
                    enumeration.Items.Add(element);
                return enumeration;
            }
            else
            {
                // Schema shape: the "name" attribute is required, and every "enumeration"
                // descendant becomes an item through EnumerationItems.Add(XElement).
                Enumeration enumeration = new Enumeration(item.Attribute("name").Value, EnumerationType.internally);
                foreach (var element in item.Descendants(item.Name.Namespace + "enumeration"))
                    enumeration.Items.Add(element);
                return enumeration;
            }
        }

        public static Enumeration CreateExternal(String name)
        {
            return new Enumeration(name, EnumerationType.externally);
        }

        /// <summary>
        /// Reads a list from a "name" element and its "dictionaryEntry" children; both "name" and
        /// each entry's "name" and "description" must exist, or Value throws on null.
        /// </summary>
        public static Enumeration CreateExternal(XElement item)
        {
            string name = item.Element(item.Name.Namespace + "name").Value;
            // Drops the six-character "xplan:" prefix, so "xplan:XP_Liste" becomes "XP_Liste" and
            // matches names without prefix.
            if (name.StartsWith("xplan:"))
                name = name.Substring(6);
            Enumeration enumeration = new Enumeration(name, EnumerationType.externally);
            foreach (var element in item.Elements(item.Name.Namespace + "dictionaryEntry"))
            {
                // Each entry's first child element holds the key ("name") and the readable text
                // ("description").
                var entry = element.Elements().First();
                string key = entry.Element(item.Name.Namespace + "name").Value;
                string readable = entry.Element(item.Name.Namespace + "description").Value;
                enumeration.Items.Add(key, readable);
            }
            return enumeration;
        }

        #endregion
    }

    public class EnumerationItem
    {
        #region static

        /// <summary>
        /// Separate counter for items, shared by all lists, so item Ids are unique across lists
        /// until ResetId is called.
        /// </summary>
        static int _Id;

        static EnumerationItem()
        {
            ResetId();
        }

        internal static void ResetId()
        {
            _Id = 0;
        }

        #endregion

        #region Propertys

        public Int32 Id { get; private set; }
        public String Key { get; private set; }
        public String Readable { get; private set; }
        public String ShortValue { get; private set; }
        public String Sign { get; private set; }
        public String Value { get; private set; }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Five-argument form adds Sign and Readable on top of the three-argument form.
        /// </summary>
        public EnumerationItem(String key, String shortvalue, String value, String sign, String readable)
            : this(key, shortvalue, value)
        {
            this.Sign = sign;
            this.Readable = readable;
        }

        /// <summary>
        /// ShortValue and Value are separate here; the two-argument form passes the same text for
        /// both.
        /// </summary>
        public EnumerationItem(String key, String shortvalue, String value)
        {
            this.Id = ++_Id;
            this.Key = key;
            this.ShortValue = shortvalue;
            this.Value = value;
        }

        public EnumerationItem(String key, String value)
            : this(key, value, value)
        {
        }

        #endregion

        #region Methoden

        public override string ToString()
        {
            return this.Key + ": " + this.ShortValue;
        }

        #endregion
    }

    public class EnumerationItems : List<EnumerationItem>
    {
        #region Propertys

        public Enumeration Parent { get; private set; }
        /// <summary>
        /// Finds an item by key without regard to case; returns null when no key matches, and a
        /// null key throws.
        /// </summary>
        public EnumerationItem this[String key] { get { return this.Find(v => v.Key.ToUpper() == key.ToUpper()); } }

        #endregion

        #region Konstruktoren

        public EnumerationItems(Enumeration parent)
        {
            this.Parent = parent;
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Turns one XML element into one item, choosing by local name between a GML "Definition"
        /// and a schema "enumeration" element.
        /// </summary>
        public void Add(XElement item)
        {
            if (item.Name.LocalName == "Definition")
            {
                XNamespace ns = item.Name.Namespace;
                string id = item.Attribute(ns + "id").Value;
                // Keeps only the last colon-separated part of the identifier, e.g. "a:b:1000"
                // gives "1000"; with no identifier the key is null.
                string key = item.Element(ns + "identifier")?.Value.Split(':').Last();
                // The plain value is the first "name" element that has no attributes; names with a
                // codeSpace of "lesbarerName" or "kuerzel" are read separately below.
                string value = item.Elements(ns + "name").FirstOrDefault(i => !i.HasAttributes)?.Value;
                string desc = item.Element(ns + "description")?.Value;
                string readable = item.Elements(ns + "name").FirstOrDefault(i => i.Attribute("codeSpace")?.Value == "lesbarerName")?.Value;
                string shortvalue = item.Elements(ns + "name").FirstOrDefault(i => i.Attribute("codeSpace")?.Value == "kuerzel")?.Value;
                // Arguments bind by position to (key, shortvalue, value, sign, readable): the
                // plain name becomes ShortValue, the description becomes Value, and the "kuerzel"
                // name becomes Sign.
                Add(key, value, desc, shortvalue, readable);
            }
            else
            {
                // The "value" attribute is required and becomes the key; text comes from the first
                // "documentation" element and the first XML comment below it.
                string key = item.Attribute("value").Value;
                string value = string.Empty;
                string desc = string.Empty;
                var doc = item.Descendants(item.Name.Namespace + "documentation").FirstOrDefault();
                if (doc != null) value = doc.Value;
                var comment = item.DescendantNodes().OfType<XComment>().FirstOrDefault();
                if (comment != null) desc = comment.Value;
                // With only a comment, its text serves as value too; e.g. comment "B" and no
                // documentation gives ShortValue "B" and Value "B".
                if (String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(desc)) value = desc;
                // Without a comment ShortValue and Value are both the documentation text; with
                // documentation "A" and comment "B", ShortValue is "B" and Value is "A".
                if (String.IsNullOrEmpty(desc))
                    Add(key, value);
                else
                    Add(key, desc, value);
            }
        }

        public void Add(String key, String value)
        {
            base.Add(new EnumerationItem(key, value));
        }

        public void Add(String key, String shortvalue, String value)
        {
            base.Add(new EnumerationItem(key, shortvalue, value));
        }

        public void Add(String key, String shortvalue, String value, String sign, String readable)
        {
            base.Add(new EnumerationItem(key, shortvalue, value, sign, readable));
        }

        public bool ContainsKey(String key)
        {
            return this.Any(v => v.Key.ToUpper() == key.ToUpper());
        }

        #endregion
    }

    /// <summary>
    /// List of all value lists in a schema, looked up by name through DataType.SimilarTo.
    /// </summary>
    public class Enumerations : List<Enumeration>
    {
        const String sqlSelectLists = @"select ID, NAME, LIST_TYPE from DEF_ATTLIST";
        const String sqlSelectValues = @"select ID, ATT_LIST, ATT_VALUE, ATT_DESC from DEF_ATTVALUE";

        #region Propertys

        /// <summary>
        /// Hides the inherited indexer for string arguments; returns null when no list has a
        /// similar name.
        /// </summary>
        public new Enumeration this[String name]
        {
            get
            {
                Enumeration item = this.Find(e => e.SimilarTo(name));
                return item;
            }
        }

        /// <summary>
        /// Returns the stylesheet list or null when the schema has none.
        /// </summary>
        public Enumeration StyleSheet
        {
            get
            {
                if (this.Contains(Enumeration.StyleSheetList))
                    return this[Enumeration.StyleSheetList];
                else
                    return null;
            }
        }

        #endregion

        #region Methoden

        public Boolean Contains(String name)
        {
            return this.Any(e => e.SimilarTo(name));
        }

        /// <summary>
        /// Fills an empty stylesheet list with every StyleSheet enum member, using the member name
        /// as both key and value; a list that already has items stays untouched.
        /// </summary>
        public void CheckStyleSheet()
        {
            if (this.Contains(Enumeration.StyleSheetList))
            {
                Enumeration item = this[Enumeration.StyleSheetList];
                if (item.Items.Count == 0)
                {
                    foreach (StyleSheet value in Enum.GetValues(typeof(StyleSheet)))
                        item.Items.Add(value.ToString(), value.ToString());
                }
            }
        }

        /// <summary>
        /// Adds the tables DEF_ATTLIST and DEF_ATTVALUE to the DataSet, so it fails if the set
        /// already holds tables with those names. The adapter's commands are replaced, and the
        /// caller sees that through the ref parameters.
        /// </summary>
        public void WriteToDatabase(SQLiteConnection oConn, ref SQLiteDataAdapter oAdp, ref DataSet oSet)
        {
            DataTable liste = oSet.Tables.Add("DEF_ATTLIST");
            DataTable werte = oSet.Tables.Add("DEF_ATTVALUE");
            // Filling first loads the existing rows and the table columns; they stay Unchanged, so
            // Update below inserts only the rows added in the loop.
            oAdp.SelectCommand = new SQLiteCommand(sqlSelectLists, oConn);
            oAdp.Fill(oSet, "DEF_ATTLIST");
            oAdp.SelectCommand = new SQLiteCommand(sqlSelectValues, oConn);
            oAdp.Fill(oSet, "DEF_ATTVALUE");
            // Each list becomes one DEF_ATTLIST row, and each of its items becomes one
            // DEF_ATTVALUE row whose ATT_LIST points to the list Id.
            foreach (Enumeration enumeration in this)
            {
                DataRow row = liste.NewRow();
                row["ID"] = enumeration.Id;
                row["NAME"] = enumeration.Name;
                row["LIST_TYPE"] = (Int32)enumeration.Type;
                liste.Rows.Add(row);
                foreach (EnumerationItem item in enumeration.Items)
                {
                    row = werte.NewRow();
                    row["ID"] = item.Id;
                    row["ATT_LIST"] = enumeration.Id;
                    row["ATT_VALUE"] = item.Key;
                    // Turns HTML numeric character references for German umlauts, ß and § into the
                    // characters themselves; a null Value is stored as DBNull.
                    row["ATT_DESC"] = (object)item.Value?.Replace("&#228;", "ä").Replace("&#246;", "ö").Replace("&#252;", "ü").Replace("&#167;", "§").Replace("&#223;", "ß").Replace("&#214;", "Ö").Replace("&#220;", "Ü").Replace("&#196;", "Ä") ?? DBNull.Value;
                    werte.Rows.Add(row);
                }
            }
            // Inserts lists before values, so a value row is only written after the list row it
            // points to.
            oAdp.InsertCommand = SQLite.CreateInsertCommand(oConn, liste);
            oAdp.Update(oSet, "DEF_ATTLIST");
            oAdp.InsertCommand = SQLite.CreateInsertCommand(oConn, werte);
            oAdp.Update(oSet, "DEF_ATTVALUE");
        }

        #endregion
    }
}
