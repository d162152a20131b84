// Stand-in for the AutoCAD host's layer filters (Autodesk.AutoCAD.LayerManager): a tree of named
// filters with their expressions, kept by the database. Part of the host stand-in in stubs/AutoCAD.
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.LayerManager
{
    public class LayerFilter
    {
        public LayerFilter() { NestedFilters = new LayerFilterCollection(this); }
        public string Name { get; set; }
        public string FilterExpression { get; set; }
        public LayerFilter Parent { get; internal set; }
        public LayerFilterCollection NestedFilters { get; }
    }

    public class LayerFilterCollection : Collection<LayerFilter>
    {
        private readonly LayerFilter _owner;
        internal LayerFilterCollection(LayerFilter owner) { _owner = owner; }
        protected override void InsertItem(int index, LayerFilter item) { item.Parent = _owner; base.InsertItem(index, item); }
    }

    public class LayerFilterTree
    {
        public LayerFilterTree() : this(new LayerFilter { Name = "All" }, null) { }
        public LayerFilterTree(LayerFilter root, LayerFilter current) { Root = root; Current = current ?? root; }
        public LayerFilter Root { get; }
        public LayerFilter Current { get; }
    }

    /// <summary>A layer as the layer manager lists it.</summary>
    public class LayerEntry
    {
        public string Name { get; set; }
    }
}
