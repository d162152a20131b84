// Stand-in for the AutoCAD host's drawing database (Autodesk.AutoCAD.DatabaseServices): an in-memory
// Database holding its objects by handle, with object ids, handles, the default tables and dictionaries,
// and a plain XML drawing file for SaveAs/ReadDwgFile. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }
    public enum DwgVersion { AC1009 = 16, AC1015 = 23, AC1018 = 25, AC1021 = 27, AC1024 = 29, AC1027 = 31, AC1032 = 33, Current = 33, Newest = 33 }
    public enum DuplicateRecordCloning { NotApplicable = 0, Ignore = 1, Replace = 2, XrefMangleName = 3, MangleName = 4 }
    public enum FindFileHint { Default = 0, FontFile, CompiledShapeFile, TrueTypeFontFile, EmbeddedImageFile, XRefDrawing, PatternFile }
    public enum UnitsValue { Undefined = 0, Inches = 1, Feet = 2, Millimeters = 4, Centimeters = 5, Meters = 6, Kilometers = 7 }
    public class SecurityParameters { }

    public struct Handle : IEquatable<Handle>
    {
        readonly long _v;
        public Handle(long value) { _v = value; }
        public long Value => _v;
        public bool Equals(Handle h) => h._v == _v;
        public override bool Equals(object o) => o is Handle h && h._v == _v;
        public override int GetHashCode() => _v.GetHashCode();
        public override string ToString() => _v.ToString("X");
        public static bool operator ==(Handle a, Handle b) => a._v == b._v;
        public static bool operator !=(Handle a, Handle b) => a._v != b._v;
    }

    /// <summary>Names an object of a database by its handle.</summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        readonly Database _db;
        readonly long _h;
        internal ObjectId(Database db, long h) { _db = db; _h = h; }
        public static ObjectId Null => default(ObjectId);
        public bool IsNull => _db == null;
        public bool IsValid => Obj != null;
        public Database Database => _db;
        public Handle Handle => new Handle(_h);
        internal DBObject Obj => _db == null ? null : _db.Find(_h);
        public bool IsErased => Obj?.IsErased ?? false;
        public bool IsEffectivelyErased
        {
            get { for (DBObject o = Obj; o != null; o = o.OwnerId.Obj) if (o.IsErased) return true; return false; }
        }
        public RXClass ObjectClass => Obj?.GetRXClass();
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false, false);
        public DBObject GetObject(OpenMode mode, bool openErased) => GetObject(mode, openErased, false);
        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (IsNull) throw Err.Of(ErrorStatus.NullObjectId);
            return _db.TransactionManager.GetObject(this, mode, openErased, forceOpenOnLockedLayer);
        }
        public bool Equals(ObjectId o) => o._db == _db && o._h == _h;
        public override bool Equals(object o) => o is ObjectId i && Equals(i);
        public override int GetHashCode() => _h.GetHashCode();
        public override string ToString() => "(" + _h + ")";
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }
        public new void Remove(ObjectId id) => base.Remove(id);
    }

    public class DBObjectCollection : List<DBObject>, IDisposable
    {
        public void Dispose() { }
    }

    public class IdPair
    {
        public IdPair(ObjectId key, ObjectId value, bool isCloned) { Key = key; Value = value; IsCloned = isCloned; }
        public ObjectId Key { get; }
        public ObjectId Value { get; }
        public bool IsCloned { get; }
        public bool IsPrimary { get; internal set; } = true;
    }

    /// <summary>The source-to-clone id pairs of a deep clone.</summary>
    public class IdMapping : IEnumerable<IdPair>, IDisposable
    {
        internal readonly List<IdPair> Pairs = new List<IdPair>();
        public void Add(IdPair p) => Pairs.Add(p);
        public IdPair this[ObjectId key] => Pairs.First(p => p.Key == key);
        public IEnumerator<IdPair> GetEnumerator() => Pairs.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetLinetypeContinuousId(Database db) => db.TableOf<LinetypeTable>(db.LinetypeTableId)["Continuous"];
        public static ObjectId GetBlockModelSpaceId(Database db) => db.TableOf<BlockTable>(db.BlockTableId)[BlockTableRecord.ModelSpace];
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; set; } = new HostApplicationServices();
        /// <summary>The database of the active drawing; the host sets it on opening or switching drawings.</summary>
        public static Database WorkingDatabase { get; set; }
        /// <summary>
        /// These values are fixed here, whereas the host reports those of the installed, running
        /// product.
        /// </summary>
        public string Product { get; set; } = "AutoCAD";
        public string releaseMarketVersion { get; set; } = "2024";
        public string MachineRegistryProductRootKey { get; set; } = @"Software\Autodesk\AutoCAD\R24.3\ACAD-7101:409";
        /// <summary>Support search path; the host may fill it (the directories of ACADPREFIX).</summary>
        public List<string> SearchPaths { get; } = new List<string>();

        /// <summary>Finds a file as given, beside the drawing, in the working directory or on the search paths;
        /// an unknown file throws as in the host.</summary>
        public string FindFile(string fileName, Database db, FindFileHint hint)
        {
            var dirs = new List<string> { "" };
            if (!string.IsNullOrEmpty(db?.Filename)) dirs.Add(Path.GetDirectoryName(db.Filename));
            dirs.Add(Environment.CurrentDirectory);
            dirs.AddRange(SearchPaths);
            foreach (var d in dirs)
            {
                string p = d == "" ? fileName : Path.Combine(d, fileName);
                if (File.Exists(p)) return Path.GetFullPath(p);
            }
            throw new FileNotFoundException("eFileNotFound", fileName);
        }
    }

    /// <summary>An in-memory drawing: its objects by handle, the tables and dictionaries, the header values callers read.</summary>
    public partial class Database : DisposableWrapper
    {
        internal readonly SortedDictionary<long, DBObject> Objects = new SortedDictionary<long, DBObject>();
        long _nextHandle = 1;
        TransactionManager _tm;

        public Database() : this(true, true) { }
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            if (buildDefaultDrawing) BuildDefaults();
        }

        public TransactionManager TransactionManager => _tm ?? (_tm = new TransactionManager(this));
        public string Filename { get; internal set; } = "";
        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId LinetypeTableId { get; private set; }
        public ObjectId RegAppTableId { get; private set; }
        public ObjectId ViewportTableId { get; private set; }
        public ObjectId NamedObjectsDictionaryId { get; private set; }
        public ObjectId GroupDictionaryId => NamedEntry("ACAD_GROUP");
        public ObjectId MaterialDictionaryId => NamedEntry("ACAD_MATERIAL");
        public ObjectId VisualStyleDictionaryId => NamedEntry("ACAD_VISUALSTYLE");
        public ObjectId Clayer { get; set; }
        internal ObjectId Celtype { get; set; }
        public ObjectId CurrentSpaceId => TableOf<BlockTable>(BlockTableId)[BlockTableRecord.ModelSpace];
        public UnitsValue Insunits { get; set; } = UnitsValue.Meters;
        public SecurityParameters SecurityParameters => null;
        public ObjectContextManager ObjectContextManager { get; } = new ObjectContextManager();
        public Autodesk.AutoCAD.LayerManager.LayerFilterTree LayerFilters { get; set; } = new Autodesk.AutoCAD.LayerManager.LayerFilterTree();

        /// <summary>The drawing's geographic location object, if one has been set up (named object dictionary entry ACAD_GEOGRAPHICDATA).</summary>
        public ObjectId GeoDataObject
        {
            get
            {
                var id = NamedEntry("ACAD_GEOGRAPHICDATA");
                if (id.IsNull) throw Err.Of(ErrorStatus.NotInDatabase);
                return id;
            }
        }

        ObjectId NamedEntry(string name)
        {
            var nod = NamedObjectsDictionaryId.Obj as DBDictionary;
            return nod != null && nod.Contains(name) ? nod.GetAt(name) : ObjectId.Null;
        }

        internal T TableOf<T>(ObjectId id) where T : DBObject => (T)id.Obj;
        internal DBObject Find(long h) => Objects.TryGetValue(h, out var o) ? o : null;

        /// <summary>Every object of the drawing, in handle order.</summary>
        public IEnumerable<DBObject> GetAllObjects() => Objects.Values.ToList();

        /// <summary>Makes the object resident: gives it a handle, an owner and its sub-objects their own handles.</summary>
        internal ObjectId Add(DBObject o, ObjectId owner)
        {
            if (o.Database != null) throw Err.Of(ErrorStatus.InvalidInput);
            long h = _nextHandle++;
            Objects[h] = o;
            o.Attach(new ObjectId(this, h), owner);
            o.OnAdded();
            TransactionManager.TopTransaction?.Created(o.ObjectId);
            foreach (var sub in o.SubObjects()) if (sub.Database == null) Add(sub, o.ObjectId);
            return o.ObjectId;
        }

        internal void Remove(long h) => Objects.Remove(h);

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            id = Objects.ContainsKey(handle.Value) ? new ObjectId(this, handle.Value) : ObjectId.Null;
            return !id.IsNull;
        }

        void BuildDefaults()
        {
            var tr = TransactionManager.StartTransaction();
            BlockTableId = Add(new BlockTable(), ObjectId.Null);
            LayerTableId = Add(new LayerTable(), ObjectId.Null);
            LinetypeTableId = Add(new LinetypeTable(), ObjectId.Null);
            RegAppTableId = Add(new RegAppTable(), ObjectId.Null);
            ViewportTableId = Add(new ViewportTable(), ObjectId.Null);
            NamedObjectsDictionaryId = Add(new DBDictionary(), ObjectId.Null);
            var nod = (DBDictionary)NamedObjectsDictionaryId.Obj;
            foreach (var n in new[] { "ACAD_GROUP", "ACAD_LAYOUT", "ACAD_MATERIAL", "ACAD_VISUALSTYLE", "ACAD_MLINESTYLE", "ACAD_PLOTSETTINGS" })
                nod.SetAt(n, new DBDictionary());
            var vs = (DBDictionary)nod.GetAt("ACAD_VISUALSTYLE").Obj;
            foreach (var n in new[] { "2dWireframe", "Wireframe", "Hidden", "Realistic", "Conceptual", "Shaded", "Shaded with edges", "X-Ray" })
                vs.SetAt(n, new DBVisualStyle { Name = n });
            var mat = (DBDictionary)nod.GetAt("ACAD_MATERIAL").Obj;
            foreach (var n in new[] { "ByBlock", "ByLayer", "Global" }) mat.SetAt(n, new Material { Name = n });
            var lts = TableOf<LinetypeTable>(LinetypeTableId);
            foreach (var n in new[] { "ByBlock", "ByLayer", "Continuous" }) lts.Add(new LinetypeTableRecord { Name = n });
            Celtype = lts["ByLayer"];
            Clayer = TableOf<LayerTable>(LayerTableId).Add(new LayerTableRecord { Name = "0" });
            TableOf<RegAppTable>(RegAppTableId).Add(new RegAppTableRecord { Name = "ACAD" });
            TableOf<ViewportTable>(ViewportTableId).Add(new ViewportTableRecord { Name = "*Active" });
            var bt = TableOf<BlockTable>(BlockTableId);
            var layouts = (DBDictionary)nod.GetAt("ACAD_LAYOUT").Obj;
            foreach (var (blk, lay) in new[] { (BlockTableRecord.ModelSpace, "Model"), (BlockTableRecord.PaperSpace, "Layout1") })
            {
                var btr = new BlockTableRecord { Name = blk };
                bt.Add(btr);
                var layout = new Layout { LayoutName = lay, BlockTableRecordId = btr.ObjectId };
                layouts.SetAt(lay, layout);
                btr.LayoutId = layout.ObjectId;
            }
            tr.Commit();
        }

        /// <summary>Copies the objects into a new drawing's model space, moved so that basePoint becomes the origin.</summary>
        public Database Wblock(ObjectIdCollection ids, Point3d basePoint)
        {
            var db = new Database(true, true);
            Wblock(db, ids, basePoint, DuplicateRecordCloning.Ignore);
            return db;
        }

        /// <summary>A new drawing whose model space holds the block's entities.</summary>
        public Database Wblock(ObjectId blockId)
        {
            var btr = (BlockTableRecord)blockId.Obj;
            return Wblock(new ObjectIdCollection(btr.Cast<ObjectId>().ToArray()), btr.Origin);
        }

        /// <summary>
        /// The cloning argument is ignored: an existing block of the same name is always kept, as
        /// with Ignore, whereas the host honours Replace and the mangling modes for duplicate
        /// records.
        /// </summary>
        public void Wblock(Database target, ObjectIdCollection ids, Point3d basePoint, DuplicateRecordCloning cloning)
        {
            var ms = (BlockTableRecord)target.CurrentSpaceId.Obj;
            ms.ForceWrite();
            var move = Matrix3d.Displacement(basePoint.GetVectorTo(Point3d.Origin));
            foreach (ObjectId id in ids)
            {
                if (!(id.Obj is Entity e) || e.IsErased) continue;
                var c = CopyTo(target, e);
                c.TransformBy(move);
                ms.AppendEntity(c);
            }
        }

        /// <summary>A copy of the entity for the target drawing, which gets the layer, linetype and block definition it names.</summary>
        static Entity CopyTo(Database target, Entity e)
        {
            var c = (Entity)e.Clone();
            c.CopyTableRefs(target);
            if (!(c is BlockReference br && br.BlockTableRecord.Obj is BlockTableRecord src)) return c;
            var bt = target.TableOf<BlockTable>(target.BlockTableId);
            if (!bt.Has(src.Name))
            {
                var btr = new BlockTableRecord { Name = src.Name, Origin = src.Origin };
                bt.ForceWrite(); bt.Add(btr); btr.ForceWrite();
                foreach (ObjectId id in src) if (id.Obj is Entity s && !s.IsErased) btr.AppendEntity(CopyTo(target, s));
            }
            br.BlockTableRecord = bt[src.Name];
            return c;
        }

        /// <summary>Clones the objects into the owner (a block table record); the mapping lists the pairs.</summary>
        public void DeepCloneObjects(ObjectIdCollection ids, ObjectId ownerId, IdMapping mapping, bool deferXlation)
        {
            foreach (ObjectId id in ids)
            {
                var c = (DBObject)id.Obj.Clone();
                ownerId.Obj.ForceWrite();
                ObjectId cid = ownerId.Obj is BlockTableRecord btr && c is Entity ce ? btr.AppendEntity(ce) : Add(c, ownerId);
                mapping.Add(new IdPair(id, cid, true));
            }
        }

        public void SaveAs(string fileName, DwgVersion version) => SaveAs(fileName, false, version, null);
        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, SecurityParameters security)
        {
            DrawingFile.Write(this, fileName);
            Filename = Path.GetFullPath(fileName);
        }

        /// <summary>
        /// precision is passed on, but dwgVersion is ignored, whereas the host writes the DXF of
        /// that release.
        /// </summary>
        public void DxfOut(string fileName, int precision, DwgVersion dwgVersion) => DrawingFile.WriteDxf(this, fileName, precision);

        /// <summary>Replaces this (empty or default) drawing by the one in the file written by SaveAs.</summary>
        public void ReadDwgFile(string fileName, FileShare mode, bool allowCPConversion, string password)
        {
            Objects.Clear();
            DrawingFile.Read(this, fileName);
            Filename = Path.GetFullPath(fileName);
        }

        internal void SetHeader(long next, ObjectId[] ids)
        {
            _nextHandle = next;
            BlockTableId = ids[0]; LayerTableId = ids[1]; LinetypeTableId = ids[2]; RegAppTableId = ids[3];
            ViewportTableId = ids[4]; NamedObjectsDictionaryId = ids[5]; Clayer = ids[6]; Celtype = ids[7];
        }
        internal long NextHandle => _nextHandle;
        internal ObjectId[] HeaderIds => new[] { BlockTableId, LayerTableId, LinetypeTableId, RegAppTableId, ViewportTableId, NamedObjectsDictionaryId, Clayer, Celtype };
        internal ObjectId IdOf(long h) => new ObjectId(this, h);
    }
}
