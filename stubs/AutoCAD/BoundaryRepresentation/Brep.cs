// Stand-in for the AutoCAD host's boundary representation (Autodesk.AutoCAD.BoundaryRepresentation):
// faces, loops, edges and vertices of a 3d solid (its planar faces) or a region (its loops of curves).
// Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.BoundaryRepresentation
{
    public class Exception : Runtime.Exception
    {
        public Exception(string message) : base(Runtime.ErrorStatus.NotApplicable, message) { }
    }

    public class BrepCollection<T> : IEnumerable<T>
    {
        private readonly List<T> _items;
        internal BrepCollection(IEnumerable<T> items) { _items = items.ToList(); }
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public class BrepEdgeCollection : BrepCollection<Edge> { internal BrepEdgeCollection(IEnumerable<Edge> i) : base(i) { } }
    public class BrepFaceCollection : BrepCollection<Face> { internal BrepFaceCollection(IEnumerable<Face> i) : base(i) { } }
    public class BrepVertexCollection : BrepCollection<Vertex> { internal BrepVertexCollection(IEnumerable<Vertex> i) : base(i) { } }
    public class FaceLoopCollection : BrepCollection<BoundaryLoop> { internal FaceLoopCollection(IEnumerable<BoundaryLoop> i) : base(i) { } }
    public class LoopVertexCollection : BrepCollection<Vertex> { internal LoopVertexCollection(IEnumerable<Vertex> i) : base(i) { } }

    public class Vertex
    {
        internal Vertex(Point3d p) { Point = p; }
        public Point3d Point { get; }
    }

    public class Edge
    {
        internal Edge(Curve3d native) { Curve = new ExternalCurve3d(native); }
        public Curve3d Curve { get; }
    }

    public class BoundaryLoop
    {
        internal BoundaryLoop(IEnumerable<Point3d> points) { Vertices = new LoopVertexCollection(points.Select(p => new Vertex(p))); }
        public LoopVertexCollection Vertices { get; }
    }

    public class Face
    {
        internal Face(IEnumerable<BoundaryLoop> loops) { Loops = new FaceLoopCollection(loops); }
        public FaceLoopCollection Loops { get; }
    }

    /// <summary>The topology of a solid or region, read when it is made.</summary>
    public class Brep : IDisposable
    {
        public Brep(FullSubentityPath path) : this(path.GetObjectIds().Last().GetObject(OpenMode.ForRead) as Entity) { }

        public Brep(Entity entity)
        {
            var loops = new List<List<Curve3d>>();
            if (entity is Solid3d solid)
            {
                Faces = new BrepFaceCollection(solid.Faces.Select(f => new Face(new[] { new BoundaryLoop(f) })));
                foreach (var f in solid.Faces) loops.Add(f.Select((p, i) => (Curve3d)new LineSegment3d(p, f[(i + 1) % f.Length])).ToList());
            }
            else if (entity is Region region)
            {
                loops = region.Loops;
                Faces = new BrepFaceCollection(new[] { new Face(loops.Select(l => new BoundaryLoop(l.Select(c => c.StartPoint)))) });
            }
            else throw new Exception("eNotApplicable: no boundary representation for " + (entity?.GetType().Name ?? "null"));
            // Each straight edge once, though two faces of a solid share it.
            var edges = new List<Curve3d>();
            foreach (var c in loops.SelectMany(l => l))
                if (!(c is LineSegment3d) || !edges.Any(e => e is LineSegment3d && (e.StartPoint.IsEqualTo(c.EndPoint) && e.EndPoint.IsEqualTo(c.StartPoint) || e.StartPoint.IsEqualTo(c.StartPoint) && e.EndPoint.IsEqualTo(c.EndPoint))))
                    edges.Add(c);
            Edges = new BrepEdgeCollection(edges.Select(c => new Edge(c)));
            var verts = new List<Point3d>();
            foreach (var p in edges.SelectMany(c => new[] { c.StartPoint, c.EndPoint })) if (!verts.Any(v => v.IsEqualTo(p))) verts.Add(p);
            Vertices = new BrepVertexCollection(verts.Select(p => new Vertex(p)));
        }

        public BrepFaceCollection Faces { get; }
        public BrepEdgeCollection Edges { get; }
        public BrepVertexCollection Vertices { get; }
        /// <summary>
        /// Dispose does nothing in this stub, since the topology lives in managed lists, while
        /// AutoCAD's Brep frees its native topology data here.
        /// </summary>
        public void Dispose() { }
    }
}
