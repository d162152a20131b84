/*
 * Supports XPlanGML object data in several ways: attribute lookup by name, geometry icons and
 * number mappings, cardinality rules and plan-type names and keys. ScObjDataXPlan extends
 * ScObjData with one name, description and id per schema version. These come either from the base
 * record's per-version columns or from that version's own SQLite database. Instances are obtained
 * through GetData from a shared static ScObjDataXPlanList, which Reset empties.
 * ScObjDataXPlanFields carries one version's values, and AsRecord or Values turn them back into
 * column/value pairs keyed by the version's field names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Linq;
using System;

using braraVia.SelraTix.XPlanGML.SQL;
using braraVia.Common;
using braraVia.ADO;
using braraVia.Properties;
using System.IO;
using System.Runtime.InteropServices;
using Convert = System.Convert;

namespace braraVia.SelraTix.XPlanGML
{
    public class XFeatureAttributes : List<XFeatureAttribute>
    {
        /// <summary>
        /// Upper-cases both the argument and each attribute name, so the lookup ignores case.
        /// List.Find gives the default of XFeatureAttribute when nothing matches, and a null name
        /// throws at ToUpper.
        /// </summary>
        public XFeatureAttribute this[string name]
        {
            get
            {
                name = name.ToUpper();
                return Find(i => i.Name.ToUpper() == name);
            }
        }
        /// <summary>
        /// Unlike the indexer, this compares names exactly, so "Name" and "NAME" count as different
        /// here.
        /// </summary>
        public bool Contains(string name) {
            return this.Any(a => a.Name == name);
        }
    }
    public static class GeometryTypeExtension
    {
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// Icon.FromHandle does not own the handle from GetHicon, so the clone is taken to get an
        /// icon of its own. The temporary icon is then disposed and, on Windows, the raw handle
        /// destroyed.
        /// </summary>
        private static Icon ToIcon(Bitmap bitmap)
        {
            IntPtr hIcon = bitmap.GetHicon();
            using (Icon temp = Icon.FromHandle(hIcon))
            {
                Icon icon = (Icon)temp.Clone();
                // Mono's GetHicon makes no user32 icon, and there is no user32 to free it.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    DestroyIcon(hIcon);
                return icon;
            }
        }

        public static Icon GetIcon(this GeometryType type)
        {
            Icon mixed = null;
            Icon line = null;
            Icon polygon = null;
            Icon point = null;
            Icon defaultIcon = null;

            // All five icons are rebuilt from the resource bytes on every call, whichever type is
            // asked for. A missing or empty resource leaves that icon null, so null can be
            // returned. The handle from GetHicon is freed once the icon has been copied.
            byte[] iconBytes = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoMultiClass_bytes");
            if (iconBytes != null && iconBytes.Length > 0)
                using (MemoryStream iconStream = new MemoryStream(iconBytes))
                using (Bitmap bitmap = new Bitmap(iconStream))
                    mixed = ToIcon(bitmap);

            iconBytes = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoLine_bytes");
            if (iconBytes != null && iconBytes.Length > 0)
                using (MemoryStream iconStream = new MemoryStream(iconBytes))
                using (Bitmap bitmap = new Bitmap(iconStream))
                    line = ToIcon(bitmap);

            iconBytes = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoPolygon_bytes");
            if (iconBytes != null && iconBytes.Length > 0)
                using (MemoryStream iconStream = new MemoryStream(iconBytes))
                using (Bitmap bitmap = new Bitmap(iconStream))
                    polygon = ToIcon(bitmap);

            iconBytes = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoPoint_bytes");
            if (iconBytes != null && iconBytes.Length > 0)
                using (MemoryStream iconStream = new MemoryStream(iconBytes))
                using (Bitmap bitmap = new Bitmap(iconStream))
                    point = ToIcon(bitmap);

            iconBytes = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoFolderClosed_bytes");
            if (iconBytes != null && iconBytes.Length > 0)
                using (MemoryStream iconStream = new MemoryStream(iconBytes))
                using (Bitmap bitmap = new Bitmap(iconStream))
                    defaultIcon = ToIcon(bitmap);

            // Any value without its own case, UnknownOrFolder included, falls through to the
            // closed-folder icon.
            switch (type)
            {
                case GeometryType.VariableGeometry:
                    return mixed;
                case GeometryType.LineString:
                    return line;
                case GeometryType.Polygon:
                    return polygon;
                case GeometryType.Point:
                    return point;
                default:
                    return defaultIcon;
            }
        }
        /// <summary>
        /// Both eText and ePoint match Point, so a text geometry counts as a point here.
        /// VariableGeometry and UnknownOrFolder never match any other type.
        /// </summary>
        public static bool IsMatching(this GeometryType type, braraVia.SelraTix.GeometryType other)
        {
            return ((other == braraVia.SelraTix.GeometryType.eSurface && type == GeometryType.Polygon)
                || (other == braraVia.SelraTix.GeometryType.eLine && type == GeometryType.LineString) 
                || (other == braraVia.SelraTix.GeometryType.eText && type == GeometryType.Point) 
                || (other == braraVia.SelraTix.GeometryType.ePoint && type == GeometryType.Point));
        }
        public static int ToInt(this GeometryType type)
        {
            return (int)type;
        }
        /// <summary>
        /// Uses a fixed table rather than a cast, so any value outside 1 to 4, including 0 and
        /// negatives, becomes UnknownOrFolder. For example, 3 gives Point and 7 gives
        /// UnknownOrFolder.
        /// </summary>
        public static GeometryType ToGeometryType(this int value)
        {
            switch(value)
            {
                case 1:
                    return GeometryType.Polygon;
                case 2:
                    return GeometryType.LineString;
                case 3:
                    return GeometryType.Point;
                case 4:
                    return GeometryType.VariableGeometry;
                default:
                    return GeometryType.UnknownOrFolder;
            }
        }
    }
    public static class CardinalityTypeExtension
    {
        /// <summary>
        /// Same scheme as ToGeometryType: 1 to 4 map to named cardinalities, and everything else
        /// maps to Unknown.
        /// </summary>
        public static CardinalityType ToCardinality(this int value)
        {
            switch (value)
            {
                case 1:
                    return CardinalityType.MaximalOne;
                case 2:
                    return CardinalityType.ExactlyOne;
                case 3:
                    return CardinalityType.Arbitrarily;
                case 4:
                    return CardinalityType.AtLeastOne;
                default:
                    return CardinalityType.Unknown;
            }
        }
        /// <summary>
        /// Unknown is neither single nor multiple. For example, 2 maps to ExactlyOne, so IsSingle
        /// is true and IsMultiple false, while 3 (Arbitrarily) gives the reverse.
        /// </summary>
        public static bool IsSingle(this CardinalityType card) 
        {
            return card.IsValid() && (card == CardinalityType.ExactlyOne || card == CardinalityType.MaximalOne);
        }
        public static bool IsMultiple(this CardinalityType card)
        {
            return card.IsValid() && (card == CardinalityType.AtLeastOne || card == CardinalityType.Arbitrarily);
        }
        public static bool IsValid(this CardinalityType card)
        {
            return card != CardinalityType.Unknown;
        }
    }
    public static class XFeatureAttributeTypeExtension
    {
        public static int ToInt(this XFeatureAttributeType type)
        {
            return (int)type;
        }
        public static XFeatureAttributeType ToAttributeType(this int type)
        {
            // Searches the enum's defined members for that number. If none has it, FirstOrDefault
            // returns default(XFeatureAttributeType), which is the value 0, so an unknown number
            // is not told apart from 0.
            return Enum.GetValues(typeof(XFeatureAttributeType)).Cast<XFeatureAttributeType>().FirstOrDefault(e => (int)e == type);
        }
    }
    public class ScObjDataXPlan: ScObjData
    {
        /// <summary>
        /// Built once on first read from the base fields followed by every available schema
        /// version's fields. Later changes to SchemaVersion.Available are not picked up.
        /// </summary>
        private static string[] _Fields;
        /// <summary>
        /// Gibt das Array mit den abzufragenden Feldnamen zurück.
        /// </summary>
        public new static string[] Fields
        {
            get
            {
                if (_Fields == null)
                {
                    List<string> list = new List<string>(ScObjData.Fields);
                    foreach (var v in SchemaVersion.Available)
                        list.AddRange(v.Fields);
                    _Fields = list.ToArray();
                }
                return _Fields;
            }
        }

        public PlanType Plan { get; private set; }
        public static bool UseList
        {
            get
            {
                return true;
            }
        }

        public bool ContainsSchema(SchemaVersion version)
        {
            return XPlanValues.ContainsKey(version);
        }
        /// <summary>
        /// Matches on the Release number with exact double equality, and only among versions
        /// already loaded into XPlanValues.
        /// </summary>
        public bool ContainsSchema(double version)
        {
            return XPlanValues.Keys.Select(v => v.Release).Contains(version);
        }
        public int? GetIdForSchema(SchemaVersion version)
        {
            if (ContainsSchema(version))
                return XPlanValues[version].Id;
            return null;
        }
        /// <summary>
        /// If the version is not loaded yet, this goes through the static GetId. That looks up the
        /// shared instance for the same profile, code and plan and may query that version's
        /// database file.
        /// </summary>
        public int? GetIdForSchema(double release)
        {
            SchemaVersion schema = SchemaVersion.Get(release);
            if (ContainsSchema(schema))
                return XPlanValues[schema].Id;
            return GetId(ScData, schema, Plan);
        }
        public Dictionary<SchemaVersion, ScObjDataXPlanFields> XPlanValues { get; private set; }
        /// <summary>
        /// Leaves Plan at its default and reads nothing; only the dictionary is set up.
        /// </summary>
        protected ScObjDataXPlan() : base()
        {
            Initialize();
        }
        public ScObjDataXPlan(ScCode oCode, PlanType plan) : this(oCode.Prof, oCode.Code, plan) { }
        /// <summary>
        /// The order matters: the database read fills XPlanValues, so it must exist first. Plan
        /// must be set before any per-version query, because that query passes Plan to the SQL.
        /// </summary>
        public ScObjDataXPlan(string strProf, string strCode, PlanType plan)
        {
            Plan = plan;
            Initialize();
            CheckData(strProf, strCode);
            ReadFromDatabase();
        }
        private void Initialize()
        {
            XPlanValues = new Dictionary<SchemaVersion, ScObjDataXPlanFields>();
        }
        /// <summary>
        /// Appends three columns for each loaded version only, so versions missing from XPlanValues
        /// add nothing to the record.
        /// </summary>
        public override DataRecord AsRecord()
        {
            DataRecord rec = base.AsRecord();
            foreach (var v in XPlanValues.Values)
            {
                rec.Add(v.Schema.NameField, v.Name);
                rec.Add(v.Schema.DescField, v.Desc);
                rec.Add(v.Schema.IdField, v.Id);
            }
            return rec;
        }

        public static new ScObjDataXPlan GetData(ScCode oCode, PlanType plan)
        {
            return GetData(oCode.Prof, oCode.Code, plan);
        }
        /// <summary>
        /// Always returns the instance held by the shared static list rather than building one
        /// here.
        /// </summary>
        public static new ScObjDataXPlan GetData(string strProf, string strCode, PlanType plan)
        {
            return _ReadedData.GetOrCreate(strProf, strCode, plan);
        }
        public static int? GetId(ScCode oCode, SchemaVersion nVersion, PlanType plan)
        {
            return GetId(oCode.Prof, oCode.Code, nVersion, plan);
        }
        /// <summary>
        /// Only answers while the shared instance is still NotValidated; otherwise it returns null.
        /// A cached positive id is returned at once. If there is none, the version's own database
        /// is read and whatever id it stored is returned, which may be 0 because that path does not
        /// check the value.
        /// </summary>
        public static int? GetId(string strProf, string strCode, SchemaVersion nVersion, PlanType plan)
        {
            ScObjDataXPlan oPlanData = GetData(strProf, strCode, plan);
            if (oPlanData._ValidationState == ScDataState.NotValidated)
            {
                if (oPlanData.XPlanValues.ContainsKey(nVersion) && oPlanData.XPlanValues[nVersion].Id > 0)
                    return oPlanData.XPlanValues[nVersion].Id;
                oPlanData.ReadFromDatabase(nVersion);
                if (oPlanData.XPlanValues.ContainsKey(nVersion))
                    return oPlanData.XPlanValues[nVersion].Id;
            }
            return null;
        }

        protected override void ReadFromDatabase()
        {
            ReadFromDatabase(Fields);
        }
        /// <summary>
        /// Rebuilds XPlanValues from the base record. A version is kept only when its name,
        /// description and id columns are all present and the id is above 0. For example, a record
        /// with id 0 for one version leaves that version out. A null record leaves the dictionary
        /// untouched.
        /// </summary>
        protected override DataRecord ReadFromDatabase(string[] arrFields)
        {
            DataRecord record = base.ReadFromDatabase(arrFields);
            if(record != null)
            {
                 XPlanValues.Clear();
                    foreach (var v in SchemaVersion.Available)
                    {
                        if (record.ContainsKey(v.NameField) && record.ContainsKey(v.DescField) && record.ContainsKey(v.IdField) && record.GetInt(v.IdField) > 0)
                            XPlanValues.Add(v, new ScObjDataXPlanFields(v, record.GetString(v.NameField), record.GetString(v.DescField), record.GetInt(v.IdField)));
                    }
            }
            return record;
        }
        /// <summary>
        /// Queries the version-specific SQLite file with the same SQL resource, filled with
        /// profile, code and the plan number. Only the first row is used: column 0 is the id, 1 the
        /// name and 2 the description. An existing entry for the version is replaced, not
        /// duplicated. When Select returns null or no rows, existing entries stay as they are.
        /// </summary>
        private void ReadFromDatabase(SchemaVersion ver)
        {
            string sql = ResourceHelper.GetSQL("GetCaseForScObject", ScData.Prof, ScData.Code, (int)Plan);
            System.Data.DataTable table = SQLite.Select(ver.DatabaseFile, sql, out string err);
            if (table != null)
            {
                using (table)
                {
                    if (table.Rows.Count > 0)
                    {
                        var row = table.Rows[0];
                        if (XPlanValues.ContainsKey(ver))
                            XPlanValues[ver] = new ScObjDataXPlanFields(ver, row[1].ToString(), row[2].ToString(), Convert.ToInt32(row[0]));
                        else XPlanValues.Add(ver, new ScObjDataXPlanFields(ver, row[1].ToString(), row[2].ToString(), Convert.ToInt32(row[0])));
                    }
                }
            }
        }
        /// <summary>
        /// Empties the shared cache, so the next GetData or GetId works from a fresh instance.
        /// </summary>
        public static new void Reset()
        {
            _ReadedData.Clear();
        }
        public override string ToString()
        {
            return base.ToString();
        }
        /// <summary>
        /// A single static list shared by all callers of GetData, GetId and Reset.
        /// </summary>
        private static ScObjDataXPlanList _ReadedData = new ScObjDataXPlanList();
    }
    public static class PlanTypeExtension
    {
        /// <summary>
        /// Gives the German display name of each plan type, with "Unbekannt" for None and any other
        /// value.
        /// </summary>
        public static string GetName(this PlanType value)
        {
            switch(value)
            {
                case PlanType.BPlan:
                    return "Bebauungsplan";
                case PlanType.FPlan:
                    return "Flächennutzungsplan";
                case PlanType.LPlan:
                    return "Landschaftsplan";
                case PlanType.RPlan:
                    return "Regionalplan";
                case PlanType.SoPlan:
                    return "Sonstige Planart";
                default:
                    return "Unbekannt";
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive: "BP" and "BP_Plan" both give BPlan, but "bp" or
        /// "BP_Objekt" give None.
        /// </summary>
        public static PlanType GetPlanType(this string featurename)
        {
            if (string.IsNullOrEmpty(featurename))
                return PlanType.None;
            switch(featurename)
            {
                case "BP":
                case "BP_Plan":
                    return PlanType.BPlan;
                case "FP":
                case "FP_Plan":
                    return PlanType.FPlan;
                case "LP":
                case "LP_Plan":
                    return PlanType.LPlan;
                case "RP":
                case "RP_Plan":
                    return PlanType.RPlan;
                case "SO":
                case "SO_Plan":
                    return PlanType.SoPlan;
            }
            return PlanType.None;
        }
        public static PlanType GetPlanType(this char key)
        {
            switch (key)
            {
                case 'B':
                    return PlanType.BPlan;
                case 'F':
                    return PlanType.FPlan;
                case 'L':
                    return PlanType.LPlan;
                case 'R':
                    return PlanType.RPlan;
                case 'S':
                    return PlanType.SoPlan;
            }
            return PlanType.None;
        }
        /// <summary>
        /// Takes the upper-cased first letter of the member name, so BPlan gives 'B' and SoPlan
        /// gives 'S'. These are the same keys GetPlanType(char) reads back. None becomes 'X', which
        /// that method maps back to None.
        /// </summary>
        public static char GetKey(this PlanType type)
        {
            if (type == PlanType.None)
                return 'X';
            return type.ToString().ToUpper()[0];
        }
    }
    public struct ScObjDataXPlanFields
    {
        public SchemaVersion Schema { get; private set; }
        public string Name { get; private set; }
        public string Desc { get; private set; }
        public int Id { get; private set; }
        /// <summary>
        /// Builds a new array on each read, using the same three version-specific column names that
        /// AsRecord writes.
        /// </summary>
        public KeyValuePair<string, object>[] Values
        {
            get
            {
                return new KeyValuePair<string, object>[]
                {
                    new KeyValuePair<string,object>(Schema.NameField, Name),
                    new KeyValuePair<string,object>(Schema.DescField, Desc),
                    new KeyValuePair<string,object>(Schema.IdField, Id),
                };
            }
        }
        /// <summary>
        /// The call to this() zero-initialises the struct first, so the auto-property setters may
        /// run inside the constructor.
        /// </summary>
        public ScObjDataXPlanFields(SchemaVersion schema, string name, string desc, int id) : this()
        {
            Schema = schema;
            Name = name;
            Desc = desc;
            Id = id;
        }
        /// <summary>
        /// Resolves the release number through SchemaVersion.Get before delegating to the main
        /// constructor.
        /// </summary>
        public ScObjDataXPlanFields(double schema, string name, string desc, int id) : this(SchemaVersion.Get(schema), name, desc, id) { }
        /// <summary>
        /// Shows the name, or "Ohne Zuordnung" when the name is null or empty, such as for a
        /// default struct.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name))
                return Name;
            return "Ohne Zuordnung";
        }
    }
}
