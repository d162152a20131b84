// Stand-in for the AutoCAD host's runtime layer (Autodesk.AutoCAD.Runtime): command and Lisp
// attributes, the extension application interface, the host exception, wrapped objects with
// their runtime classes, and the progress meter (drawn as text on standard output).
// Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoPerspective = 8, NoMultiple = 16, NoTileMode = 32,
        NoPaperSpace = 64, NoOem = 256, Undefined = 512, InProgress = 1024, Defun = 2048, NoNewStack = 65536,
        NoInternalLock = 131072, DocReadLock = 524288, DocExclusiveLock = 1048576, Session = 2097152,
        Interruptible = 4194304, NoHistory = 8388608, NoUndoMarker = 16777216, NoBlockEditor = 33554432
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(null, globalName, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(null, globalName, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) { GroupName = groupName; GlobalName = globalName; Flags = flags; }
        public string GroupName { get; }
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    /// <summary>Names the class that holds an assembly's commands; the host then looks only there.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum ErrorStatus
    {
        OK = 0, NotImplementedYet = 4, InvalidInput = 5, InvalidIndex = 13, KeyNotFound = 18, DuplicateKey = 19,
        NullObjectId = 54, NotOpenForWrite = 72, WasErased = 84, DuplicateRecordName = 86, InvalidKey = 91,
        NotApplicable = 3, InvalidDxfCode = 16, BadDxfSequence = 20, NoActiveTransactions = 219,
        OnLockedLayer = 75, WasOpenForWrite = 77, NotInDatabase = 101, NullEntityPointer = 50, GeneralModelingFailure = 409, InvalidFileName = 40
    }

    public class Exception : System.Exception
    {
        public Exception() : this(ErrorStatus.NotApplicable) { }
        public Exception(ErrorStatus status) : this(status, null) { }
        public Exception(ErrorStatus status, string message) : base(message ?? "e" + status) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }

    /// <summary>A host object that lives until it is disposed; UnmanagedObject tells objects apart.</summary>
    public abstract class DisposableWrapper : IDisposable
    {
        private static long _next;
        /// <summary>
        /// Each object gets the next value of a shared counter instead of a native address as in
        /// AutoCAD, so the value can't be passed on to native code.
        /// </summary>
        private readonly IntPtr _ptr = new IntPtr(Interlocked.Increment(ref _next));
        public IntPtr UnmanagedObject => IsDisposed ? IntPtr.Zero : _ptr;
        public bool IsDisposed { get; private set; }
        public void Dispose()
        {
            if (IsDisposed) return;
            DeleteUnmanagedObject();
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }
        /// <summary>Called once, by the first Dispose.</summary>
        protected virtual void DeleteUnmanagedObject() { }
    }

    public abstract class RXObject : DisposableWrapper
    {
        public virtual RXClass GetRXClass() => RXClass.GetClass(GetType());
    }

    /// <summary>The host class of a managed type: its ObjectARX name (AcDbLine) and DXF name (LINE).</summary>
    public sealed class RXClass
    {
        private static readonly Dictionary<string, string[]> _names = new Dictionary<string, string[]>
        {   // type name: class name, DXF name
            ["DBPoint"] = new[] { "AcDbPoint", "POINT" }, ["DBText"] = new[] { "AcDbText", "TEXT" },
            ["Polyline"] = new[] { "AcDbPolyline", "LWPOLYLINE" }, ["Polyline2d"] = new[] { "AcDb2dPolyline", "POLYLINE" },
            ["Polyline3d"] = new[] { "AcDb3dPolyline", "POLYLINE" }, ["Vertex2d"] = new[] { "AcDb2dVertex", "VERTEX" },
            ["PolylineVertex3d"] = new[] { "AcDb3dPolylineVertex", "VERTEX" }, ["BlockReference"] = new[] { "AcDbBlockReference", "INSERT" },
            ["AttributeReference"] = new[] { "AcDbAttribute", "ATTRIB" }, ["AttributeDefinition"] = new[] { "AcDbAttributeDefinition", "ATTDEF" },
            ["Face"] = new[] { "AcDbFace", "3DFACE" }, ["Solid3d"] = new[] { "AcDb3dSolid", "3DSOLID" },
            ["DBDictionary"] = new[] { "AcDbDictionary", "DICTIONARY" }, ["AlignedDimension"] = new[] { "AcDbAlignedDimension", "DIMENSION" },
            ["RotatedDimension"] = new[] { "AcDbRotatedDimension", "DIMENSION" }, ["BlockTableRecord"] = new[] { "AcDbBlockTableRecord", "BLOCK_RECORD" },
            ["LayerTableRecord"] = new[] { "AcDbLayerTableRecord", "LAYER" }, ["LinetypeTableRecord"] = new[] { "AcDbLinetypeTableRecord", "LTYPE" },
            ["TextStyleTableRecord"] = new[] { "AcDbTextStyleTableRecord", "STYLE" }, ["RegAppTableRecord"] = new[] { "AcDbRegAppTableRecord", "APPID" },
            ["ViewportTableRecord"] = new[] { "AcDbViewportTableRecord", "VPORT" }, ["ViewTableRecord"] = new[] { "AcDbViewTableRecord", "VIEW" },
            ["DrawOrderTable"] = new[] { "AcDbSortentsTable", "SORTENTSTABLE" }, ["DBObject"] = new[] { "AcDbObject", "" },
            ["DBVisualStyle"] = new[] { "AcDbVisualStyle", "VISUALSTYLE" }, ["Drawable"] = new[] { "AcGiDrawable", "" }, ["GeoLocationData"] = new[] { "AcDbGeoData", "GEODATA" },
            ["VlispLData"] = new[] { "vlo_VL", "VLO-VL" },
        };

        private RXClass(string name, string dxfName, RXClass parent) { Name = name; DxfName = dxfName; MyParent = parent; }
        public string Name { get; }
        public string DxfName { get; }
        public RXClass MyParent { get; }

        private static readonly Dictionary<Type, RXClass> _cache = new Dictionary<Type, RXClass>();
        public static RXClass GetClass(Type type)
        {
            lock (_cache)
            {
                if (_cache.TryGetValue(type, out var c)) return c;
                RXClass parent = type.BaseType != null && typeof(RXObject).IsAssignableFrom(type.BaseType) ? GetClass(type.BaseType) : null;
                // A type that is not in the table gets names made from its type name, so Line
                // gives AcDbLine and LINE. AutoCAD takes both names from its own class registry
                // instead.
                c = _names.TryGetValue(type.Name, out var n) ? new RXClass(n[0], n[1], parent)
                    : new RXClass((type.Name == "RXObject" ? "AcRx" : "AcDb") + type.Name.Replace("RXObject", "Object"), type.Name.ToUpperInvariant(), parent);
                return _cache[type] = c;
            }
        }
        public override string ToString() => Name;
    }

    /// <summary>The host's progress bar, drawn as a text line on standard output.</summary>
    public class ProgressMeter : DisposableWrapper
    {
        private int _limit = 100, _pos, _shown = -1;
        private string _text = "";
        public void SetLimit(int max) { _limit = Math.Max(1, max); }
        public void Start() => Start("");
        public void Start(string displayString) { _text = displayString ?? ""; _pos = 0; _shown = -1; Show(); }
        public void MeterProgress() { _pos++; Show(); }
        public void Stop() { if (_shown >= 0) Host.CommandLine.Write("\n"); _shown = -1; }
        private void Show()
        {
            int pct = Math.Min(100, _pos * 100 / _limit);
            // The percentage is written only when its tens digit changes, unlike AutoCAD's status
            // bar meter. With a limit of 30, Start writes 0%, the first two steps (3% and 6%)
            // write nothing, and the third step writes 10%.
            if (pct / 10 == _shown / 10 && _shown >= 0) return;
            _shown = pct;
            Host.CommandLine.Write((pct == 0 ? "\n" + _text + " " : "") + pct + "% ");
        }
        protected override void DeleteUnmanagedObject() { if (_shown >= 0) Stop(); }
    }
}
