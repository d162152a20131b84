// Stand-in for the AutoCAD host's database objects (Autodesk.AutoCAD.DatabaseServices): DBObject with
// XData and extension dictionaries, transactions with undo on abort, dictionaries, Xrecords,
// ResultBuffer and TypedValue. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum AnnotativeStates { NotApplicable = 0, False = 1, True = 2 }

    internal static class Err
    {
        internal static Runtime.Exception Of(ErrorStatus s) => new Runtime.Exception(s, "e" + s);
    }

    /// <summary>An object of a drawing; resident once a table, record, dictionary or block gave it a handle.</summary>
    public class DBObject : GraphicsInterface.Drawable
    {
        ObjectId _id, _owner, _ext;
        List<TypedValue> _xdata = new List<TypedValue>();
        bool _erased;
        [NonSerialized] internal bool WriteOpen;

        public ObjectId ObjectId => _id;
        public ObjectId Id => _id;
        public ObjectId OwnerId => _owner;
        public Database Database => _id.Database;
        public Handle Handle => _id.Handle;
        public bool IsErased => _erased;
        public bool IsWriteEnabled => _id.IsNull || WriteOpen;
        public AnnotativeStates Annotative { get; set; } = AnnotativeStates.NotApplicable;

        internal void Attach(ObjectId id, ObjectId owner)
        {
            _id = id; _owner = owner;
            WriteOpen = id.Database.TransactionManager.TopTransaction != null;
        }
        internal void SetOwner(ObjectId owner) => _owner = owner;
        internal virtual void OnAdded() { }
        /// <summary>Objects owned by this one that become resident with it (vertices, attributes).</summary>
        internal virtual IEnumerable<DBObject> SubObjects() => Enumerable.Empty<DBObject>();

        internal void AssertWrite() { if (!IsWriteEnabled) throw Err.Of(ErrorStatus.NotOpenForWrite); }
        public void UpgradeOpen()
        {
            if (WriteOpen || _id.IsNull) return;
            Database.TransactionManager.TopTransaction?.Opened(this, true);
            WriteOpen = true;
        }
        public void DowngradeOpen() => WriteOpen = false;
        /// <summary>Opens for write for the stand-in's own changes (undone with the top transaction).</summary>
        internal void ForceWrite() { if (_id.IsNull) return; var t = Database.TransactionManager.TopTransaction; if (t != null) t.Opened(this, true); else WriteOpen = true; }
        public void Erase() => Erase(true);
        public virtual void Erase(bool erasing)
        {
            AssertWrite();
            _erased = erasing;
        }

        public ObjectId ExtensionDictionary => _ext.IsErased ? ObjectId.Null : _ext;
        public void CreateExtensionDictionary()
        {
            if (!ExtensionDictionary.IsNull) return;
            if (_id.IsNull) throw Err.Of(ErrorStatus.NotInDatabase);
            AssertWrite();
            _ext = Database.Add(new DBDictionary(), _id);
        }
        /// <summary>Erases the extension dictionary if it holds nothing; false if it still has entries.</summary>
        public bool ReleaseExtensionDictionary()
        {
            if (ExtensionDictionary.IsNull) return true;
            AssertWrite();
            var d = (DBDictionary)_ext.Obj;
            if (d.Count > 0) return false;
            d.ForceWrite(); d.Erase();
            _ext = ObjectId.Null;
            return true;
        }

        /// <summary>The extended data of all applications, each group led by its 1001 application name.</summary>
        public ResultBuffer XData
        {
            get => _xdata.Count == 0 ? null : new ResultBuffer(_xdata.ToArray());
            set
            {
                // Application names are not checked against the RegAppTable here, whereas the host
                // throws eRegappIdNotFound when XData names an application that was never
                // registered.
                AssertWrite();
                var groups = Groups(_xdata);
                foreach (var g in Groups(value?.AsArray() ?? new TypedValue[0]))
                    if (g.Value.Count == 1) groups.Remove(g.Key); else groups[g.Key] = g.Value;
                _xdata = groups.Values.SelectMany(v => v).ToList();
            }
        }
        public ResultBuffer GetXDataForApplication(string appName) =>
            Groups(_xdata).TryGetValue(appName, out var g) ? new ResultBuffer(g.ToArray()) : null;

        static Dictionary<string, List<TypedValue>> Groups(IEnumerable<TypedValue> data)
        {
            var res = new Dictionary<string, List<TypedValue>>(StringComparer.OrdinalIgnoreCase);
            List<TypedValue> cur = null;
            foreach (var tv in data)
            {
                if (tv.TypeCode == (short)DxfCode.XDataStart) continue; // the -3 marker that may open the list
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName) res[(string)tv.Value] = cur = new List<TypedValue>();
                else if (cur == null) throw Err.Of(ErrorStatus.BadDxfSequence);
                cur.Add(tv);
            }
            return res;
        }

        /// <summary>A copy that is not in a database: same properties, no handle, owner or extension dictionary.</summary>
        public virtual object Clone()
        {
            var c = Copy();
            c._id = c._owner = c._ext = ObjectId.Null;
            c.WriteOpen = false;
            c._erased = false;
            return c;
        }
        /// <summary>A field-by-field copy whose lists are its own.</summary>
        internal DBObject Copy()
        {
            var c = (DBObject)MemberwiseClone();
            c._xdata = new List<TypedValue>(_xdata);
            c.CopyLists();
            return c;
        }
        protected virtual void CopyLists() { }
        public override string ToString() => GetType().Name + (_id.IsNull ? "" : " " + Handle);
    }

    public class TransactionManager
    {
        readonly Database _db;
        readonly List<Transaction> _stack = new List<Transaction>();
        internal TransactionManager(Database db) { _db = db; }
        public Database Database => _db;
        public Transaction TopTransaction => _stack.Count == 0 ? null : _stack[_stack.Count - 1];
        public Transaction StartTransaction() { var t = new Transaction(this); _stack.Add(t); return t; }
        public Transaction StartOpenCloseTransaction() { var t = new OpenCloseTransaction(this); _stack.Add(t); return t; }
        internal Transaction Parent(Transaction t) { int i = _stack.IndexOf(t); return i > 0 ? _stack[i - 1] : null; }
        internal void End(Transaction t) => _stack.Remove(t);
        /// <summary>The host redraws here; the stand-in has no display to refresh.</summary>
        public void QueueForGraphicsFlush() { }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) => TopTransaction?.AddNewlyCreatedDBObject(obj, add);
        /// <summary>Opens through the top transaction, or directly when none is running.</summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (TopTransaction != null) return TopTransaction.GetObject(id, mode, openErased, forceOpenOnLockedLayer);
            var o = Transaction.Check(id, mode, openErased, forceOpenOnLockedLayer);
            if (mode == OpenMode.ForWrite) o.WriteOpen = true;
            return o;
        }
    }

    /// <summary>Opens objects; Abort (or Dispose without Commit) puts back every object opened for write as it was, and drops the objects made inside.</summary>
    public class Transaction : DisposableWrapper
    {
        readonly TransactionManager _tm;
        // id -> copy taken before the first write; null for objects made inside the transaction
        readonly Dictionary<ObjectId, DBObject> _before = new Dictionary<ObjectId, DBObject>();
        readonly HashSet<DBObject> _opened = new HashSet<DBObject>();
        bool _ended;
        internal Transaction(TransactionManager tm) { _tm = tm; }
        public TransactionManager TransactionManager => _tm;

        internal static DBObject Check(ObjectId id, OpenMode mode, bool openErased, bool force)
        {
            if (id.IsNull) throw Err.Of(ErrorStatus.NullObjectId);
            var o = id.Obj ?? throw Err.Of(ErrorStatus.NullObjectId);
            if (o.IsErased && !openErased) throw Err.Of(ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite && !force && o is Entity e && e.OnLockedLayer) throw Err.Of(ErrorStatus.OnLockedLayer);
            return o;
        }
        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);
        public virtual DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            var o = Check(id, mode, openErased, forceOpenOnLockedLayer);
            Opened(o, mode == OpenMode.ForWrite);
            return o;
        }
        internal void Opened(DBObject o, bool write)
        {
            _opened.Add(o);
            if (!write) return;
            if (!_before.ContainsKey(o.ObjectId)) _before[o.ObjectId] = o.Copy();
            o.WriteOpen = true;
        }
        internal void Created(ObjectId id) { _before[id] = null; _opened.Add(id.Obj); }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj.ObjectId.IsNull) throw Err.Of(ErrorStatus.NotInDatabase);
            if (add) Created(obj.ObjectId);
            else _before.Remove(obj.ObjectId);
        }

        public void Commit()
        {
            if (_ended) throw Err.Of(ErrorStatus.NoActiveTransactions);
            var parent = _tm.Parent(this);
            if (parent != null)
            {
                foreach (var kv in _before) if (!parent._before.ContainsKey(kv.Key)) parent._before[kv.Key] = kv.Value;
                parent._opened.UnionWith(_opened);
            }
            else foreach (var o in _opened) o.WriteOpen = false;
            Finish();
        }

        public void Abort()
        {
            if (_ended) return;
            foreach (var kv in _before)
            {
                var cur = kv.Key.Obj;
                if (kv.Value == null) kv.Key.Database.Remove(kv.Key.Handle.Value);
                else if (cur == null) kv.Key.Database.Objects[kv.Key.Handle.Value] = kv.Value;
                else foreach (var f in DrawingFile.Fields(cur.GetType())) f.SetValue(cur, f.GetValue(kv.Value));
            }
            foreach (var o in _opened) o.WriteOpen = false;
            Finish();
        }
        void Finish() { _ended = true; _tm.End(this); }
        protected override void DeleteUnmanagedObject() => Abort();
    }

    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(TransactionManager tm) : base(tm) { }
    }

    public struct TypedValue : IEquatable<TypedValue>
    {
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public bool Equals(TypedValue o) => o.TypeCode == TypeCode && Equals(o.Value, Value);
        public override bool Equals(object o) => o is TypedValue t && Equals(t);
        public override int GetHashCode() => TypeCode ^ (Value?.GetHashCode() ?? 0);
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
        public static bool operator ==(TypedValue a, TypedValue b) => a.Equals(b);
        public static bool operator !=(TypedValue a, TypedValue b) => !a.Equals(b);
    }

    /// <summary>A list of typed values (XData, Xrecord data, Lisp arguments and results).</summary>
    public class ResultBuffer : DisposableWrapper, IEnumerable<TypedValue>
    {
        readonly List<TypedValue> _vals = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { _vals.AddRange(values); }
        public void Add(TypedValue value) => _vals.Add(value);
        public TypedValue[] AsArray() => _vals.ToArray();
        public IEnumerator<TypedValue> GetEnumerator() => _vals.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => "(" + string.Join(",", _vals) + ")";
    }

    public class Xrecord : DBObject
    {
        List<TypedValue> _data = new List<TypedValue>();
        public ResultBuffer Data
        {
            get => _data.Count == 0 ? null : new ResultBuffer(_data.ToArray());
            set { AssertWrite(); _data = value == null ? new List<TypedValue>() : value.AsArray().ToList(); }
        }
        protected override void CopyLists() => _data = new List<TypedValue>(_data);
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    /// <summary>Named entries, sorted by name without regard to case; erased entries are passed over.</summary>
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        SortedDictionary<string, ObjectId> _e = new SortedDictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        IEnumerable<KeyValuePair<string, ObjectId>> Live => _e.Where(kv => kv.Value.IsValid && !kv.Value.IsErased);
        public int Count => Live.Count();
        public bool Contains(string key) => _e.TryGetValue(key, out var id) && id.IsValid && !id.IsErased;
        public bool Contains(ObjectId id) => Live.Any(kv => kv.Value == id);
        public ObjectId GetAt(string key) => Contains(key) ? _e[key] : throw Err.Of(ErrorStatus.KeyNotFound);
        public ObjectId this[string key] => GetAt(key);
        public string NameAt(ObjectId id) => Live.Where(kv => kv.Value == id).Select(kv => kv.Key).FirstOrDefault() ?? throw Err.Of(ErrorStatus.KeyNotFound);
        /// <summary>Adds or replaces the entry; an object not yet in the database is added, owned by this dictionary.</summary>
        public ObjectId SetAt(string key, DBObject value)
        {
            if (ObjectId.IsNull) throw Err.Of(ErrorStatus.NotInDatabase);
            AssertWrite();
            if (_e.TryGetValue(key, out var old) && old.Obj is DBObject o && o != value && !o.IsErased) { o.ForceWrite(); o.Erase(); }
            if (value.ObjectId.IsNull) Database.Add(value, ObjectId); else value.SetOwner(ObjectId);
            _e.Remove(key);
            _e[key] = value.ObjectId;
            return value.ObjectId;
        }
        public ObjectId Remove(string key)
        {
            AssertWrite();
            var id = GetAt(key);
            _e.Remove(key);
            return id;
        }
        public void Remove(ObjectId id) => Remove(NameAt(id));
        public IEnumerator<DBDictionaryEntry> GetEnumerator() => Live.Select(kv => new DBDictionaryEntry(kv.Key, kv.Value)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        protected override void CopyLists() => _e = new SortedDictionary<string, ObjectId>(_e, StringComparer.OrdinalIgnoreCase);
        public override object Clone() { var c = (DBDictionary)base.Clone(); c._e.Clear(); return c; }
    }

    public enum DxfCode
    {
        Operator = -4, XDataStart = -3, FirstEntityId = -2, End = -1, Start = 0, Text = 1, BlockName = 2, LayerName = 8,
        XCoordinate = 10, Real = 40, Color = 62, Int16 = 70, Int32 = 90, SoftPointerId = 330, HardPointerId = 340,
        SoftOwnershipId = 350, HardOwnershipId = 360, LayoutName = 410,
        ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001, ExtendedDataControlString = 1002, ExtendedDataLayerName = 1003,
        ExtendedDataHandle = 1005, ExtendedDataXCoordinate = 1010, ExtendedDataWorldXCoordinate = 1011, ExtendedDataReal = 1040,
        ExtendedDataInteger16 = 1070, ExtendedDataInteger32 = 1071,
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>The type codes of Lisp values in a ResultBuffer. T and Integer are the names some callers use for T_atom and Int16.</summary>
    public enum LispDataType
    {
        None = 5000, Double = 5001, Point2d = 5002, Int16 = 5003, Integer = 5003, Angle = 5004, Text = 5005, ObjectId = 5006,
        SelectionSet = 5007, Orientation = 5008, Point3d = 5009, Int32 = 5010, Void = 5014, ListBegin = 5016, ListEnd = 5017,
        DottedPair = 5018, Nil = 5019, DxfEnd = 5020, T_atom = 5021, T = 5021, Int64 = 5031
    }
}
