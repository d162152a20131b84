// Stand-in for the AutoCAD host's prompt options and results, selection sets and filters, and
// the editor's event arguments (Autodesk.AutoCAD.EditorInput). Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message ?? ""; }
        public string Message { get; set; }
        internal readonly List<string> Keywords = new List<string>();
        /// <summary>message with the keywords in brackets; globalKeywords: the keywords separated by spaces.</summary>
        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            // This stub does not check that the bracketed keywords in the message agree with
            // globalKeywords; AutoCAD throws when they do not.
            Message = messageAndKeywords;
            Keywords.Clear();
            Keywords.AddRange((globalKeywords ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
        /// <summary>The keyword the input names: the keyword itself or a unique start of it.</summary>
        internal string MatchKeyword(string input)
        {
            if (string.IsNullOrEmpty(input)) return null;
            string exact = Keywords.FirstOrDefault(k => string.Equals(k, input, StringComparison.OrdinalIgnoreCase));
            if (exact != null) return exact;
            var starts = Keywords.Where(k => k.StartsWith(input, StringComparison.OrdinalIgnoreCase)).ToList();
            return starts.Count == 1 ? starts[0] : null;
        }
    }

    public abstract class PromptEditorOptions : PromptOptions
    {
        protected PromptEditorOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
    }

    public abstract class PromptCornerOptions : PromptEditorOptions
    {
        protected PromptCornerOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool UseDashedLine { get; set; }
    }

    public class PromptPointOptions : PromptCornerOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public PromptPointOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
    }

    public class PromptEntityOptions : PromptEditorOptions
    {
        internal readonly List<(Type Type, bool Exact)> Allowed = new List<(Type, bool)>();
        internal string RejectMessage = "";
        public PromptEntityOptions(string message) : base(message) { }
        public PromptEntityOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
        public bool AllowObjectOnLockedLayer { get; set; }
        public void SetRejectMessage(string message) => RejectMessage = message;
        /// <summary>
        /// This stub accepts the call at any time, unlike AutoCAD, which throws if SetRejectMessage
        /// has not been called first.
        /// </summary>
        public void AddAllowedClass(Type type, bool exactMatch) => Allowed.Add((type, exactMatch));
        internal bool IsAllowed(DBObject o) => Allowed.Count == 0 || Allowed.Any(a => a.Exact ? o.GetType() == a.Type : a.Type.IsInstanceOfType(o));
    }

    public class PromptSelectionOptions
    {
        public bool AllowDuplicates { get; set; }
        public bool AllowSubSelections { get; set; }
        public string MessageForAdding { get; set; } = "Select objects: ";
        public string MessageForRemoval { get; set; } = "Remove objects: ";
        /// <summary>
        /// The shown GetSelection never reads this, AllowSubSelections or SinglePickInSpace, so
        /// setting them changes nothing here, unlike AutoCAD, which applies them.
        /// </summary>
        public bool RejectObjectsFromNonCurrentSpace { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
        public bool SingleOnly { get; set; }
        public bool SinglePickInSpace { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult) { Status = status; StringResult = stringResult ?? ""; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
        public override string ToString() => "(" + Status + "," + StringResult + ")";
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult) { Value = value; }
        public Point3d Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value) : base(status, stringResult) { Value = value; }
        public double Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, string stringResult, ObjectId id) : base(status, stringResult) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(SelectionSet value) : this(value.Count > 0 ? PromptStatus.OK : PromptStatus.Error, value) { }
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = status == PromptStatus.OK ? value : null; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public enum SelectionMethod { NonGraphical = 0, PickPoint = 1, Window = 2, Crossing = 3, Fence = 4 }

    public class SelectedObject
    {
        public SelectedObject(ObjectId id, SelectionMethod method) { ObjectId = id; SelectionMethod = method; }
        public ObjectId ObjectId { get; }
        public SelectionMethod SelectionMethod { get; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly List<SelectedObject> _items;
        internal SelectionSet(IEnumerable<SelectedObject> items) { _items = items.ToList(); }
        internal static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids.Select(i => new SelectedObject(i, SelectionMethod.NonGraphical)));
        public int Count => _items.Count;
        public SelectedObject this[int index] => _items[index];
        public ObjectId[] GetObjectIds() => _items.Select(i => i.ObjectId).ToArray();
        internal void RemoveAt(int index) => _items.RemoveAt(index);
        public IEnumerator<SelectedObject> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SelectionFilter
    {
        private readonly TypedValue[] _values;
        public SelectionFilter(TypedValue[] value) { _values = value ?? new TypedValue[0]; }
        public TypedValue[] GetFilter() => (TypedValue[])_values.Clone();
    }

    public delegate void SelectionAddedEventHandler(object sender, SelectionAddedEventArgs e);
    public class SelectionAddedEventArgs : EventArgs
    {
        internal SelectionAddedEventArgs(SelectionSet selection, SelectionSet added) { Selection = selection; AddedObjects = added; }
        public SelectionSet Selection { get; }
        public SelectionSet AddedObjects { get; }
        public void Remove(int index) => AddedObjects.RemoveAt(index);
    }

    public class InputPointContext
    {
        internal InputPointContext(Point3d raw, Point3d computed) { RawPoint = raw; ComputedPoint = computed; }
        public Point3d RawPoint { get; }
        public Point3d ComputedPoint { get; }
        /// <summary>
        /// This is fixed at true in this stub, while AutoCAD reports whether a point was actually
        /// computed.
        /// </summary>
        public bool PointComputed => true;
        /// <summary>The tool tip text appended so far.</summary>
        public string ToolTipText { get; internal set; } = "";
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);
    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context) { Context = context; }
        public InputPointContext Context { get; }
        public void AppendToolTipText(string value) => Context.ToolTipText += value;
    }
}
