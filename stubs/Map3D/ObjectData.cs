// Stand-in for AutoCAD Map 3D's object data (Autodesk.Gis.Map.ObjectData, .Utilities): tables of typed
// fields, kept as Xrecords in the drawing's named objects dictionary MAP_OD, and records kept in each
// object's XData, one application per table, each record between { and } control strings.
// Part of the Map 3D stand-in in stubs/Map3D.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Gis.Map.Constants;
using Autodesk.Gis.Map.Utilities;
using OpenMode = Autodesk.AutoCAD.DatabaseServices.OpenMode;

namespace Autodesk.Gis.Map.ObjectData
{
    public class FieldDefinition
    {
        internal FieldDefinition(string name, DataType type) { Name = name; Type = type; }
        public string Name { get; }
        public DataType Type { get; }
    }

    public class FieldDefinitions : List<FieldDefinition> { }

    public class Table
    {
        internal Table(string name, FieldDefinitions fields) { Name = name; FieldDefinitions = fields; }
        public string Name { get; }
        public FieldDefinitions FieldDefinitions { get; }
    }

    public class Tables
    {
        internal const string Key = "MAP_OD";
        private readonly Database _db;
        internal Tables(Database db) { _db = db; }

        /// <summary>The table's definition: pairs of field name (1) and data type (70) in its Xrecord.</summary>
        public Table this[string name]
        {
            get
            {
                using (Transaction tr = _db.TransactionManager.StartTransaction())
                {
                    var nod = (DBDictionary)tr.GetObject(_db.NamedObjectsDictionaryId, OpenMode.ForRead);
                    var dict = nod.Contains(Key) ? (DBDictionary)tr.GetObject(nod.GetAt(Key), OpenMode.ForRead) : null;
                    if (dict == null || !dict.Contains(name)) throw new MapException("Object data table " + name + " not found.");
                    var data = ((Xrecord)tr.GetObject(dict.GetAt(name), OpenMode.ForRead)).Data?.AsArray() ?? new TypedValue[0];
                    var fields = new FieldDefinitions();
                    for (int i = 0; i + 1 < data.Length; i += 2) fields.Add(new FieldDefinition((string)data[i].Value, (DataType)Convert.ToInt32(data[i + 1].Value)));
                    tr.Commit();
                    return new Table(name, fields);
                }
            }
        }

        /// <summary>The records of all tables attached to the object.</summary>
        public Records GetObjectRecords(int updateType, DBObject obj, Constants.OpenMode openMode, bool useTransaction)
        {
            // updateType and useTransaction are ignored in this stub, unlike Map 3D.
            var records = new Records(obj, openMode);
            Record rec = null;
            foreach (TypedValue tv in obj.XData ?? new ResultBuffer())
            {
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName) rec = new Record((string)tv.Value);
                else if (tv.TypeCode == (short)DxfCode.ExtendedDataControlString && "{".Equals(tv.Value)) records.Add(rec = new Record(rec.TableName));
                else if (tv.TypeCode != (short)DxfCode.ExtendedDataControlString) rec.Add(MapValue.FromXData(tv));
            }
            records.RemoveAll(r => !IsTable(r.TableName));
            return records;
        }

        private bool IsTable(string name)
        {
            try { return this[name] != null; }
            catch (MapException) { return false; }
        }
    }

    public class Record : List<MapValue>
    {
        internal Record(string tableName) { TableName = tableName; }
        public string TableName { get; }
    }

    /// <summary>The object's records; UpdateRecord writes a changed record back to the object.</summary>
    public class Records : List<Record>
    {
        private readonly DBObject _obj;
        private readonly Constants.OpenMode _mode;
        internal Records(DBObject obj, Constants.OpenMode mode) { _obj = obj; _mode = mode; }

        public void UpdateRecord(Record record)
        {
            if (_mode != Constants.OpenMode.OpenForWrite) throw new MapException("The records are open for read.");
            var data = new List<TypedValue> { new TypedValue((int)DxfCode.ExtendedDataRegAppName, record.TableName) };
            foreach (Record r in this.Where(r => r.TableName.Equals(record.TableName, StringComparison.OrdinalIgnoreCase)))
            {
                data.Add(new TypedValue((int)DxfCode.ExtendedDataControlString, "{"));
                data.AddRange(r.Select(v => v.ToXData()));
                data.Add(new TypedValue((int)DxfCode.ExtendedDataControlString, "}"));
            }
            _obj.XData = new ResultBuffer(data.ToArray());
        }
    }
}

namespace Autodesk.Gis.Map.Utilities
{
    /// <summary>A typed object data value.</summary>
    public class MapValue
    {
        private object _value;
        public MapValue(DataType type, object value) { Type = type; _value = value; }
        public DataType Type { get; private set; }
        public int Int32Value => Convert.ToInt32(_value, CultureInfo.InvariantCulture);
        public double DoubleValue => Convert.ToDouble(_value, CultureInfo.InvariantCulture);
        public string StrValue => Convert.ToString(_value, CultureInfo.InvariantCulture);
        public Point3d Point => _value is Point3d p ? p : Point3d.Origin;

        public MapValue Assign(int value) { Type = DataType.Integer; _value = value; return this; }
        public MapValue Assign(double value) { Type = DataType.Real; _value = value; return this; }
        public MapValue Assign(string value) { Type = DataType.Character; _value = value; return this; }
        public MapValue Assign(Point3d value) { Type = DataType.Point; _value = value; return this; }

        private static readonly DxfCode[] codes = { DxfCode.ExtendedDataAsciiString, DxfCode.ExtendedDataInteger32, DxfCode.ExtendedDataReal, DxfCode.ExtendedDataAsciiString, DxfCode.ExtendedDataXCoordinate };
        internal TypedValue ToXData() => new TypedValue((int)codes[(int)Type], _value);
        internal static MapValue FromXData(TypedValue tv) => new MapValue((DataType)Math.Max(0, Array.LastIndexOf(codes, (DxfCode)tv.TypeCode)), tv.Value);
    }
}
