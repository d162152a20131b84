// Stand-in for the AutoCAD host's drawing file: the stand-in writes a drawing as plain XML, every object
// with its handle, type and fields (ids as handles), and reads it back. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DrawingFile
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>The instance fields the file keeps: those of the type and its bases up to DBObject (not the wrapper's own).</summary>
        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(Runtime.RXObject) && t != typeof(Runtime.DisposableWrapper) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && f.FieldType != typeof(Database) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) yield return f;
        }
        static string Key(FieldInfo f) => f.DeclaringType.Name + "." + f.Name;

        internal static void Write(Database db, string fileName)
        {
            var root = new XElement("drawing", new XAttribute("next", db.NextHandle),
                new XAttribute("header", string.Join(" ", db.HeaderIds.Select(i => i.IsNull ? "0" : i.Handle.ToString()))));
            foreach (var kv in db.Objects)
                root.Add(Value(new XElement("o", new XAttribute("h", kv.Key.ToString("X"))), kv.Value, null, true));
            new XDocument(root).Save(fileName);
        }

        static XElement Value(XElement e, object val, Type declared, bool top = false)
        {
            if (val == null) { e.Add(new XAttribute("null", 1)); return e; }
            Type t = val.GetType();
            if (t != declared && Nullable.GetUnderlyingType(declared ?? typeof(object)) != t) e.Add(new XAttribute("t", t.FullName));
            if (val is ObjectId id) e.Value = id.IsNull ? "" : id.Handle.ToString();
            else if (val is DBObject o && !top) { e.Add(new XAttribute("ref", 1)); e.Value = o.Handle.ToString(); }
            else if (t.IsPrimitive || t.IsEnum || val is string || val is decimal) e.Value = Convert.ToString(val, Inv);
            else if (val is IDictionary d)
            {
                var a = t.GetGenericArguments();
                foreach (DictionaryEntry de in d) { e.Add(Value(new XElement("k"), de.Key, a[0])); e.Add(Value(new XElement("v"), de.Value, a[1])); }
            }
            else if (val is IList l)
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                foreach (var x in l) e.Add(Value(new XElement("v"), x, et));
            }
            else foreach (var f in Fields(t)) e.Add(Value(new XElement("f", new XAttribute("n", Key(f))), f.GetValue(val), f.FieldType));
            return e;
        }

        internal static void Read(Database db, string fileName)
        {
            var root = XDocument.Load(fileName).Root;
            var objs = root.Elements("o").ToList();
            foreach (var o in objs) db.Objects[long.Parse(o.Attribute("h").Value, NumberStyles.HexNumber)] = (DBObject)New(TypeOf(o.Attribute("t").Value));
            foreach (var o in objs) Fill(db, db.Objects[long.Parse(o.Attribute("h").Value, NumberStyles.HexNumber)], o);
            db.SetHeader(long.Parse(root.Attribute("next").Value), root.Attribute("header").Value.Split(' ').Select(h => Id(db, h == "0" ? "" : h)).ToArray());
        }

        /// <summary>Model space as an R12 DXF: layers, then lines, polylines (with bulges), circles, arcs, points, texts and 3d faces.</summary>
        internal static void WriteDxf(Database db, string fileName, int precision)
        {
            var w = new System.Text.StringBuilder();
            void G(int code, object v) => w.Append(code).Append('\n').Append(v is double d ? d.ToString("0." + new string('#', Math.Max(1, precision)), Inv) : Convert.ToString(v, Inv)).Append('\n');
            void P(int code, Geometry.Point3d p) { G(code, p.X); G(code + 10, p.Y); G(code + 20, p.Z); }
            G(0, "SECTION"); G(2, "TABLES"); G(0, "TABLE"); G(2, "LAYER");
            // Every layer is written with the linetype CONTINUOUS and the flag 0, whatever its own
            // linetype and state, so a frozen or locked layer loses that state here. The host's
            // DXF output writes each layer's real linetype and flags.
            foreach (ObjectId id in (SymbolTable)db.LayerTableId.Obj) { var l = (LayerTableRecord)id.Obj; G(0, "LAYER"); G(2, l.Name); G(70, 0); G(62, l.IsOff ? -Math.Abs((int)l.Color.ColorIndex) : l.Color.ColorIndex); G(6, "CONTINUOUS"); }
            G(0, "ENDTAB"); G(0, "ENDSEC"); G(0, "SECTION"); G(2, "ENTITIES");
            // Only the current space is written here. The host's DXF output also writes the other
            // layouts and the block definitions.
            foreach (ObjectId id in (BlockTableRecord)db.CurrentSpaceId.Obj)
            {
                var e = (Entity)id.Obj;
                string type = e is Line ? "LINE" : e is Polyline || e is PolylineWithVertices ? "POLYLINE" : e is Circle ? "CIRCLE" : e is Arc ? "ARC" : e is DBPoint ? "POINT" : e is DBText ? "TEXT" : e is Face ? "3DFACE" : null;
                // Entities of other types are skipped here, among them MText, hatches, block
                // references, regions, solids and dimensions. The host's DXF output keeps every
                // entity of the drawing.
                if (type == null) continue;
                G(0, type); G(8, e.Layer); if (!e.Color.IsByLayer) G(62, e.ColorIndex);
                switch (e)
                {
                    case Line l: P(10, l.StartPoint); P(11, l.EndPoint); break;
                    case Circle c: P(10, c.Center); G(40, c.Radius); break;
                    case Arc a: P(10, a.Center); G(40, a.Radius); G(50, a.StartAngle * 180 / Math.PI); G(51, a.EndAngle * 180 / Math.PI); break;
                    case DBPoint p: P(10, p.Position); break;
                    case DBText t: P(10, t.Position); G(40, t.Height); G(1, t.TextString); G(50, t.Rotation * 180 / Math.PI); break;
                    case Face f: for (short i = 0; i < 4; i++) P(10 + i, f.GetVertexAt(i)); break;
                    case Polyline pl:
                        G(66, 1); P(10, new Geometry.Point3d(0, 0, pl.Elevation)); G(70, pl.Closed ? 1 : 0);
                        for (int i = 0; i < pl.NumberOfVertices; i++) { G(0, "VERTEX"); G(8, e.Layer); var v = pl.GetPoint3dAt(i); P(10, v); G(42, pl.GetBulgeAt(i)); }
                        G(0, "SEQEND"); break;
                    case PolylineWithVertices pv:
                        G(66, 1); G(70, (pv.Closed ? 1 : 0) | (pv is Polyline3d ? 8 : 0));
                        foreach (var v in pv.Vertices) { G(0, "VERTEX"); G(8, e.Layer); P(10, pv.Pos(v)); G(42, pv.BulgeOf(v)); if (pv is Polyline3d) G(70, 32); }
                        G(0, "SEQEND"); break;
                }
            }
            G(0, "ENDSEC"); G(0, "EOF");
            System.IO.File.WriteAllText(fileName, w.ToString());
        }

        static Type TypeOf(string name) => typeof(Database).Assembly.GetType(name) ?? Type.GetType(name, true);
        static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(null)
            ?? FormatterServices.GetUninitializedObject(t);
        static ObjectId Id(Database db, string h) => h == "" ? ObjectId.Null : db.IdOf(long.Parse(h, NumberStyles.HexNumber));

        static object Fill(Database db, object target, XElement e)
        {
            var fields = Fields(target.GetType()).ToDictionary(Key);
            foreach (var f in e.Elements("f"))
                if (fields.TryGetValue(f.Attribute("n").Value, out var fi)) fi.SetValue(target, Parse(db, f, fi.FieldType));
            return target;
        }

        static object Parse(Database db, XElement e, Type declared)
        {
            if (e.Attribute("null") != null) return null;
            Type t = e.Attribute("t") != null ? TypeOf(e.Attribute("t").Value) : Nullable.GetUnderlyingType(declared) ?? declared;
            if (t == typeof(ObjectId)) return Id(db, e.Value);
            if (e.Attribute("ref") != null) return db.Objects[long.Parse(e.Value, NumberStyles.HexNumber)];
            if (t.IsEnum) return Enum.Parse(t, e.Value);
            if (t.IsPrimitive || t == typeof(string) || t == typeof(decimal)) return Convert.ChangeType(e.Value, t, Inv);
            if (typeof(IDictionary).IsAssignableFrom(t))
            {
                var a = t.GetGenericArguments();
                var d = (IDictionary)(a[0] == typeof(string) ? Activator.CreateInstance(t, StringComparer.OrdinalIgnoreCase) : Activator.CreateInstance(t));
                var ks = e.Elements("k").ToList(); var vs = e.Elements("v").ToList();
                for (int i = 0; i < ks.Count; i++) d[Parse(db, ks[i], a[0])] = Parse(db, vs[i], a[1]);
                return d;
            }
            if (t.IsArray)
            {
                var items = e.Elements("v").Select(v => Parse(db, v, t.GetElementType())).ToList();
                var arr = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var v in e.Elements("v")) l.Add(Parse(db, v, t.GetGenericArguments()[0]));
                return l;
            }
            return Fill(db, New(t), e);
        }
    }
}
