// Stand-in for Map 3D's own AutoLISP functions that make and show its data from the command line:
// object data tables and records, drive aliases and the drawing set. Part of the Map 3D stand-in in stubs/Map3D.
//   (ade_oddefinetab '(("tablename" . "T") ("columns" (("colname" . "A") ("coltype" . "integer")) ...)))
//   (ade_odaddrecord ename "T")   (ade_odsetfield ename "T" "A" 0 value)   (ade_aliasgetlist)   (ade_dslist)
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Gis.Map.Constants;
using Autodesk.Gis.Map.ObjectData;
using Autodesk.Gis.Map.Project;
using Autodesk.Gis.Map.Utilities;
using OpenMode = Autodesk.AutoCAD.DatabaseServices.OpenMode;

namespace Autodesk.Gis.Map
{
    public static class AdeLisp
    {
        private static ProjectModel Project => HostMapApplicationServices.Application.ActiveProject;

        /// <summary>Defines a table from its "tablename" and the "colname"/"coltype" pairs of its columns; nil if it exists.</summary>
        [LispFunction("ade_oddefinetab")]
        public static object DefineTable(ResultBuffer rb)
        {
            var texts = rb.AsArray().Where(tv => tv.Value is string).Select(tv => (string)tv.Value).ToList();
            string name = texts[texts.IndexOf("tablename") + 1];
            var fields = new ResultBuffer();
            for (int i = 0; i < texts.Count - 1; i++)
                if (texts[i] == "colname") fields.Add(new TypedValue((int)DxfCode.Text, texts[i + 1]));
                else if (texts[i] == "coltype") fields.Add(new TypedValue((int)DxfCode.Int16, (short)(DataType)Enum.Parse(typeof(DataType), texts[i + 1], true)));
            Database db = Project.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                if (!nod.Contains(Tables.Key)) { var d = new DBDictionary(); nod.SetAt(Tables.Key, d); tr.AddNewlyCreatedDBObject(d, true); }
                var tables = (DBDictionary)tr.GetObject(nod.GetAt(Tables.Key), OpenMode.ForWrite);
                if (tables.Contains(name)) return null;
                var x = new Xrecord { Data = fields };
                tables.SetAt(name, x);
                tr.AddNewlyCreatedDBObject(x, true);
                tr.Commit();
            }
            return true;
        }

        /// <summary>Attaches a record of the table to the object, its fields at their empty values.</summary>
        [LispFunction("ade_odaddrecord")]
        public static object AddRecord(ResultBuffer rb) => Edit(rb, (table, records) =>
        {
            var rec = new Record(table.Name);
            foreach (FieldDefinition f in table.FieldDefinitions)
                rec.Add(new MapValue(f.Type, f.Type == DataType.Integer ? 0 : f.Type == DataType.Real ? 0.0 : f.Type == DataType.Point ? (object)Point3d.Origin : ""));
            records.Add(rec);
            return rec;
        });

        /// <summary>Sets a field of the object's record with the given number (from 0) in the table.</summary>
        [LispFunction("ade_odsetfield")]
        public static object SetField(ResultBuffer rb) => Edit(rb, (table, records) =>
        {
            var a = rb.AsArray();
            int field = table.FieldDefinitions.FindIndex(f => f.Name.Equals((string)a[2].Value, StringComparison.OrdinalIgnoreCase));
            Record rec = records.Where(r => r.TableName.Equals(table.Name, StringComparison.OrdinalIgnoreCase)).ElementAtOrDefault(Convert.ToInt32(a[3].Value));
            if (field < 0 || rec == null) return null;
            switch (table.FieldDefinitions[field].Type)
            {
                case DataType.Integer: rec[field].Assign(Convert.ToInt32(a[4].Value)); break;
                case DataType.Real: rec[field].Assign(Convert.ToDouble(a[4].Value)); break;
                case DataType.Point: rec[field].Assign((Point3d)a[4].Value); break;
                default: rec[field].Assign(Convert.ToString(a[4].Value)); break;
            }
            return rec;
        });

        /// <summary>Opens the object (first argument) and its records of the table (second); T when the edit wrote a record.</summary>
        private static object Edit(ResultBuffer rb, Func<Table, Records, Record> edit)
        {
            var a = rb.AsArray();
            Table table = Project.ODTables[(string)a[1].Value];
            using (Transaction tr = Project.Database.TransactionManager.StartTransaction())
            {
                Records records = Project.ODTables.GetObjectRecords(0, tr.GetObject((ObjectId)a[0].Value, OpenMode.ForWrite), Constants.OpenMode.OpenForWrite, true);
                Record rec = edit(table, records);
                if (rec == null) return null;
                records.UpdateRecord(rec);
                tr.Commit();
            }
            return true;
        }

        /// <summary>The drive aliases as (name . folder) pairs.</summary>
        [LispFunction("ade_aliasgetlist")]
        public static ResultBuffer AliasList(ResultBuffer rb)
        {
            var list = new ResultBuffer();
            Aliases aliases = HostMapApplicationServices.Application.Aliases;
            for (int i = 0; i < aliases.AliasesCount; i++)
            {
                list.Add(new TypedValue((int)LispDataType.ListBegin));
                list.Add(new TypedValue((int)LispDataType.Text, aliases[i].Name));
                list.Add(new TypedValue((int)LispDataType.Text, aliases[i].Value));
                list.Add(new TypedValue((int)LispDataType.DottedPair));
            }
            return list;
        }

        /// <summary>The alias paths of the drawings attached to the active project.</summary>
        [LispFunction("ade_dslist")]
        public static ResultBuffer DrawingList(ResultBuffer rb)
        {
            Database db = Project.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                var set = nod.Contains(DrawingSet.Key) ? ((Xrecord)tr.GetObject(nod.GetAt(DrawingSet.Key), OpenMode.ForRead)).Data : null;
                return new ResultBuffer((set?.AsArray() ?? new TypedValue[0]).Select(tv => new TypedValue((int)LispDataType.Text, tv.Value)).ToArray());
            }
        }
    }
}
