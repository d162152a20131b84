// Stand-in for the AutoCAD host's symbol tables and named objects (Autodesk.AutoCAD.DatabaseServices):
// block, layer, linetype, regapp and viewport tables with their records, layouts, groups, draw order,
// materials, visual styles, annotation scales and geographic data. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class SymbolTableRecord : DBObject
    {
        string _name = "";
        public string Name { get => _name; set { AssertWrite(); _name = value; } }
        /// <summary>A record that comes from an external reference (name "xref|name").</summary>
        public bool IsDependent => _name.Contains("|");
    }

    /// <summary>Records by name (without regard to case); erased records are passed over.</summary>
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        List<ObjectId> _ids = new List<ObjectId>();
        IEnumerable<ObjectId> Live => _ids.Where(i => i.IsValid && !i.IsErased);
        ObjectId Find(string name) => Live.FirstOrDefault(i => string.Equals(((SymbolTableRecord)i.Obj).Name, name, StringComparison.OrdinalIgnoreCase));
        public bool Has(string name) => !Find(name).IsNull;
        public bool Has(ObjectId id) => Live.Contains(id);
        public ObjectId this[string name] { get { var id = Find(name); return id.IsNull ? throw Err.Of(ErrorStatus.KeyNotFound) : id; } }
        public ObjectId Add(SymbolTableRecord record)
        {
            if (ObjectId.IsNull) throw Err.Of(ErrorStatus.NotInDatabase);
            AssertWrite();
            if (string.IsNullOrEmpty(record.Name) || Has(record.Name)) throw Err.Of(ErrorStatus.DuplicateRecordName);
            var id = Database.Add(record, ObjectId);
            _ids.Add(id);
            return id;
        }
        public IEnumerator<ObjectId> GetEnumerator() => Live.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        protected override void CopyLists() => _ids = new List<ObjectId>(_ids);
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class LinetypeTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }
    public class ViewportTable : SymbolTable { }
    public class RegAppTableRecord : SymbolTableRecord { }

    public class LinetypeTableRecord : SymbolTableRecord { }

    public class LayerTableRecord : SymbolTableRecord
    {
        /// <summary>
        /// These setters skip AssertWrite, so the stub changes a record opened for read, where
        /// AutoCAD throws eNotOpenForWrite; the same holds for the other plain properties in this
        /// file, such as Origin, Units, the view settings and LayoutName.
        /// </summary>
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public bool IsLocked { get; set; }
        public bool IsOff { get; set; }
        public bool IsFrozen { get; set; }
        public Transparency Transparency { get; set; } = new Transparency((byte)255);
    }

    public class BlockTableRecordEnumerator : IEnumerator<ObjectId>
    {
        readonly IEnumerator<ObjectId> _e;
        internal BlockTableRecordEnumerator(IEnumerable<ObjectId> ids) { _e = ids.GetEnumerator(); }
        public ObjectId Current => _e.Current;
        object IEnumerator.Current => Current;
        public bool MoveNext() => _e.MoveNext();
        public void Reset() => _e.Reset();
        public void Dispose() => _e.Dispose();
    }

    /// <summary>A block: its entities in drawing order; *Model_Space and *Paper_Space hold the drawing.</summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        List<ObjectId> _ents = new List<ObjectId>();
        ObjectId _sortents;
        public Point3d Origin { get; set; }
        public UnitsValue Units { get; set; }
        public bool Explodable { get; set; } = true;
        public ObjectId LayoutId { get; internal set; }
        public bool IsLayout => !LayoutId.IsNull;

        public ObjectId AppendEntity(Entity entity)
        {
            if (ObjectId.IsNull) throw Err.Of(ErrorStatus.NotInDatabase);
            AssertWrite();
            var id = Database.Add(entity, ObjectId);
            _ents.Add(id);
            return id;
        }
        internal void Forget(ObjectId id) { ForceWrite(); _ents.Remove(id); }
        IEnumerable<ObjectId> Live => _ents.Where(i => i.IsValid && !i.IsErased).ToList();
        public BlockTableRecordEnumerator GetEnumerator() => new BlockTableRecordEnumerator(Live);
        IEnumerator<ObjectId> IEnumerable<ObjectId>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>The block's draw order table, made on first use in its extension dictionary (ACAD_SORTENTS).</summary>
        public ObjectId DrawOrderTableId
        {
            get
            {
                if (_sortents.IsValid) return _sortents;
                ForceWrite();
                CreateExtensionDictionary();
                var d = (DBDictionary)ExtensionDictionary.Obj;
                d.ForceWrite();
                return _sortents = d.SetAt("ACAD_SORTENTS", new DrawOrderTable { BlockId = ObjectId });
            }
        }
        internal List<ObjectId> Entities => _ents;
        protected override void CopyLists() => _ents = new List<ObjectId>(_ents);
        public override object Clone() { var c = (BlockTableRecord)base.Clone(); c._ents.Clear(); c._sortents = c.LayoutId = ObjectId.Null; return c; }
    }

    /// <summary>The drawing order of a block's entities (first drawn first); entities not named keep their block order.</summary>
    public class DrawOrderTable : DBObject
    {
        List<ObjectId> _order = new List<ObjectId>();
        internal ObjectId BlockId;
        ObjectIdCollection GetFullDrawOrder(byte honorSortentsMask)
        {
            var all = ((BlockTableRecord)BlockId.Obj).Cast<ObjectId>().ToList();
            var res = _order.Where(all.Contains).ToList();
            res.AddRange(all.Where(i => !res.Contains(i)));
            return new ObjectIdCollection(res.ToArray());
        }
        public void MoveBelow(ObjectIdCollection ids, ObjectId target)
        {
            AssertWrite();
            var order = GetFullDrawOrder(0).Where(i => !ids.Contains(i)).ToList();
            int at = order.IndexOf(target);
            order.InsertRange(at < 0 ? 0 : at, ids);
            _order = order;
        }
        protected override void CopyLists() => _order = new List<ObjectId>(_order);
    }

    public abstract class AbstractViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; } = 300;
        public double Width { get; set; } = 400;
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public Point3d Target { get; set; }
        public ObjectId VisualStyleId { get; set; }
    }
    public class ViewportTableRecord : AbstractViewTableRecord { }
    public class ViewTableRecord : AbstractViewTableRecord { }

    public class Layout : DBObject
    {
        public string LayoutName { get; set; } = "";
        public ObjectId BlockTableRecordId { get; set; }
    }

    public class DBVisualStyle : DBObject
    {
        public string Name { get; set; } = "";
        public bool InternalUseOnly { get; set; }
    }

    public class Material : DBObject
    {
        public string Name { get; set; } = "";
        public MaterialDiffuseComponent Diffuse { get; set; } = new MaterialDiffuseComponent();
    }

    /// <summary>The drawing's geographic location; its coordinate system is a code or a definition.</summary>
    public class GeoLocationData : DBObject
    {
        public string CoordinateSystem { get; set; } = "";
        public ObjectId PostToDb() { var nod = (DBDictionary)Database.NamedObjectsDictionaryId.Obj; nod.ForceWrite(); return nod.SetAt("ACAD_GEOGRAPHICDATA", this); }
    }

    /// <summary>A named set of entities (kept in the ACAD_GROUP dictionary).</summary>
    public class Group : DBObject
    {
        List<ObjectId> _ids = new List<ObjectId>();
        public Group() { }
        public Group(string description, bool selectable) { Description = description; Selectable = selectable; }
        /// <summary>
        /// The stub keeps the description and the selectable flag in private fields, whereas
        /// AutoCAD's Group exposes Description and Selectable as public properties.
        /// </summary>
        string Description; bool Selectable;
        public void Append(ObjectIdCollection ids) { AssertWrite(); foreach (ObjectId id in ids) if (!_ids.Contains(id)) _ids.Add(id); }
        protected override void CopyLists() => _ids = new List<ObjectId>(_ids);
    }

    public class ObjectContext : RXObject
    {
        public virtual string Name { get; set; } = "";
    }

    /// <summary>A drawing scale: PaperUnits on paper stand for DrawingUnits in the drawing.</summary>
    public class AnnotationScale : ObjectContext
    {
        public double PaperUnits { get; set; } = 1;
        public double DrawingUnits { get; set; } = 1;
    }

    public class ObjectContextCollection : IEnumerable<ObjectContext>
    {
        readonly List<ObjectContext> _items = new List<ObjectContext>();
        internal ObjectContextCollection(string name) { Name = name; }
        public string Name { get; }
        public bool HasContext(string name) => _items.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        public ObjectContext GetContext(string name) => _items.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        public void AddContext(ObjectContext context)
        {
            if (HasContext(context.Name)) throw Err.Of(ErrorStatus.DuplicateRecordName);
            _items.Add(context);
        }
        public IEnumerator<ObjectContext> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The drawing's context collections; ACDB_ANNOTATIONSCALES starts with the usual scales, 1:1 current.</summary>
    public class ObjectContextManager
    {
        readonly Dictionary<string, ObjectContextCollection> _cols = new Dictionary<string, ObjectContextCollection>();
        public ObjectContextManager()
        {
            var scales = new ObjectContextCollection("ACDB_ANNOTATIONSCALES");
            foreach (var n in new[] { 1, 2, 4, 5, 8, 10, 16, 20, 30, 40, 50, 100 })
                scales.AddContext(new AnnotationScale { Name = "1:" + n, PaperUnits = 1, DrawingUnits = n });
            _cols[scales.Name] = scales;
        }
        public ObjectContextCollection GetContextCollection(string name) => _cols.TryGetValue(name, out var c) ? c : null;
    }

    public enum SubentityType { Null = 0, Face = 1, Edge = 2, Vertex = 3 }

    public struct SubentityId
    {
        public SubentityId(SubentityType type, IntPtr index) { Type = type; IndexPtr = index; }
        public SubentityType Type { get; }
        public IntPtr IndexPtr { get; }
    }

    public struct FullSubentityPath
    {
        public FullSubentityPath(ObjectId[] objectIds, SubentityId subentId) { ObjectIds = objectIds; SubentId = subentId; }
        public ObjectId[] GetObjectIds() => ObjectIds;
        internal ObjectId[] ObjectIds { get; }
        public SubentityId SubentId { get; }
    }
}
