// Stand-in for the AutoCAD host's curve entities (Autodesk.AutoCAD.DatabaseServices): lines, polylines
// with bulges, 2d and 3d polylines with their vertices, circles, arcs, ellipses and splines, each giving
// its line and arc pieces to Curve's maths. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Poly2dType { SimplePoly = 0, FitCurvePoly = 1, QuadSplinePoly = 2, CubicSplinePoly = 3 }
    public enum Poly3dType { SimplePoly = 0, QuadSplinePoly = 1, CubicSplinePoly = 2 }
    public enum Vertex2dType { SimpleVertex = 0, CurveFitVertex = 1, SplineFitVertex = 2, SplineControlVertex = 3 }
    public enum Vertex3dType { SimpleVertex = 0, ControlVertex = 1, FitVertex = 2 }

    /// <summary>A line; its parameter is the distance from the start point.</summary>
    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { StartPoint = pointer1; EndPoint = pointer2; }
        Point3d _s, _e;
        public override Point3d StartPoint { get => _s; set { AssertWrite(); _s = value; } }
        public override Point3d EndPoint { get => _e; set { AssertWrite(); _e = value; } }
        public double Length => _s.DistanceTo(_e);
        internal override List<Curve3d> Pieces() => new List<Curve3d> { new LineSegment3d(_s, _e) };
        internal override double[] Params(List<Curve3d> p) => new[] { 0, Length };
        public override void TransformBy(Matrix3d m) { base.TransformBy(m); _s = _s.TransformBy(m); _e = _e.TransformBy(m); }
    }

    /// <summary>A lightweight polyline: 2d vertices with bulges in the plane of Normal at Elevation; vertex i is parameter i.</summary>
    public class Polyline : Curve
    {
        struct Vtx { public Point2d P; public double B, SW, EW; }
        List<Vtx> _v = new List<Vtx>();
        bool _closed;
        Vector3d _normal = Vector3d.ZAxis;
        public Polyline() { }
        public override bool Closed { get => _closed; set { AssertWrite(); _closed = value; } }
        /// <summary>
        /// Normal can only be read in this stub and changes only through TransformBy, while
        /// AutoCAD's Polyline also lets Normal be set.
        /// </summary>
        public override Vector3d Normal => _normal;
        /// <summary>
        /// Setting Elevation skips the AssertWrite call that this class's other setters make, while
        /// AutoCAD rejects setting it on a polyline not opened for write.
        /// </summary>
        public double Elevation { get; set; }
        public int NumberOfVertices => _v.Count;
        public double ConstantWidth
        {
            get => _v.Count > 0 && _v.All(x => x.SW == _v[0].SW && x.EW == _v[0].SW) ? _v[0].SW : 0;
            set { AssertWrite(); for (int i = 0; i < _v.Count; i++) _v[i] = new Vtx { P = _v[i].P, B = _v[i].B, SW = value, EW = value }; }
        }
        Vtx At(int i) => i >= 0 && i < _v.Count ? _v[i] : throw Err.Of(ErrorStatus.InvalidIndex);
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            AssertWrite();
            if (index < 0 || index > _v.Count) throw Err.Of(ErrorStatus.InvalidIndex);
            _v.Insert(index, new Vtx { P = pt, B = bulge, SW = startWidth, EW = endWidth });
        }
        public Point3d GetPoint3dAt(int index) => ToWcs(At(index).P, Elevation, _normal);
        public double GetBulgeAt(int index) => At(index).B;
        public Point2d GetPoint2dAt(int index) => At(index).P;
        public void RemoveVertexAt(int index) { AssertWrite(); _v.RemoveAt(index); }
        /// <summary>Key of the profile component the polyline belongs to; empty for a plain polyline.</summary>
        public string MasterKey { get; set; } = "";
        public void SetBulgeAt(int index, double bulge) { AssertWrite(); var x = At(index); x.B = bulge; _v[index] = x; }
        internal override List<Curve3d> Pieces()
        {
            var res = new List<Curve3d>();
            int n = _closed ? _v.Count : _v.Count - 1;
            for (int i = 0; i < n; i++) res.Add(BulgePiece(GetPoint3dAt(i), GetPoint3dAt((i + 1) % _v.Count), _v[i].B, _normal));
            return res;
        }
        internal override IEnumerable<Point3d> ExtentPoints() => _v.Count == 1 ? new[] { GetPoint3dAt(0) } : base.ExtentPoints();
        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            var pts = Enumerable.Range(0, _v.Count).Select(i => GetPoint3dAt(i).TransformBy(m)).ToList();
            double f = m.GetScale(), sign = Det(m) < 0 ? -1 : 1;
            _normal = _normal.TransformBy(m).GetNormal();
            for (int i = 0; i < _v.Count; i++)
            {
                var o = ToOcs(pts[i], _normal);
                _v[i] = new Vtx { P = new Point2d(o.X, o.Y), B = _v[i].B * sign, SW = _v[i].SW * f, EW = _v[i].EW * f };
                Elevation = o.Z;
            }
        }
        protected override void CopyLists() => _v = new List<Vtx>(_v);
    }

    /// <summary>A polyline whose vertices are objects of their own (owned by it once it is in the database).</summary>
    public abstract class PolylineWithVertices : Curve, IEnumerable
    {
        internal List<DBObject> Vertices = new List<DBObject>();
        bool _closed;
        public override bool Closed { get => _closed; set { AssertWrite(); _closed = value; } }
        internal override IEnumerable<DBObject> SubObjects() => Vertices;
        /// <summary>Appends the vertex; in a database it gets its own id.</summary>
        public ObjectId AppendVertex(DBObject vertex)
        {
            AssertWrite();
            Vertices.Add(vertex);
            return ObjectId.IsNull ? ObjectId.Null : Database.Add(vertex, ObjectId);
        }
        /// <summary>The vertex ids of a polyline in a database, else the vertex objects.</summary>
        public IEnumerator GetEnumerator() => Vertices.Where(v => !v.IsErased).Select(v => v.ObjectId.IsNull ? (object)v : v.ObjectId).ToList().GetEnumerator();
        internal abstract bool Drawn(DBObject vertex);
        internal abstract Point3d Pos(DBObject vertex);
        internal virtual double BulgeOf(DBObject vertex) => 0;
        internal override List<Curve3d> Pieces()
        {
            var v = Vertices.Where(x => !x.IsErased && Drawn(x)).ToList();
            var res = new List<Curve3d>();
            int n = _closed ? v.Count : v.Count - 1;
            for (int i = 0; i < n; i++) res.Add(BulgePiece(Pos(v[i]), Pos(v[(i + 1) % v.Count]), BulgeOf(v[i]), Normal));
            return res;
        }
        protected override void CopyLists() => Vertices = new List<DBObject>(Vertices);
        public override object Clone()
        {
            var c = (PolylineWithVertices)base.Clone();
            c.Vertices = Vertices.Select(v => (DBObject)v.Clone()).ToList();
            return c;
        }
    }

    public class Vertex2d : Entity
    {
        public Vertex2d() { }
        /// <summary>
        /// The tangent argument is ignored in this stub, while AutoCAD's Vertex2d keeps it as the
        /// vertex's Tangent.
        /// </summary>
        public Vertex2d(Point3d position, double bulge, double startWidth, double endWidth, double tangent) { Position = position; Bulge = bulge; StartWidth = startWidth; EndWidth = endWidth; }
        /// <summary>The position in the polyline's coordinate system (its elevation as Z).</summary>
        public Point3d Position { get; set; }
        public double Bulge { get; set; }
        public double StartWidth { get; set; }
        public double EndWidth { get; set; }
        public Vertex2dType VertexType { get; set; }
        internal override IEnumerable<Point3d> ExtentPoints() => new[] { Position };
    }

    public class PolylineVertex3d : Entity
    {
        public PolylineVertex3d() { }
        public PolylineVertex3d(Point3d position) { Position = position; }
        public Point3d Position { get; set; }
        public Vertex3dType VertexType { get; set; }
        internal override IEnumerable<Point3d> ExtentPoints() => new[] { Position };
        public override void TransformBy(Matrix3d m) { base.TransformBy(m); Position = Position.TransformBy(m); }
    }

    public class Polyline2d : PolylineWithVertices
    {
        Vector3d _normal = Vector3d.ZAxis;
        public Polyline2d() { }
        public Poly2dType PolyType { get; set; }
        public double Elevation { get; set; }
        public override Vector3d Normal => _normal;
        internal override bool Drawn(DBObject v) => ((Vertex2d)v).VertexType != Vertex2dType.SplineControlVertex;
        internal override Point3d Pos(DBObject v) { var p = ((Vertex2d)v).Position; return ToWcs(new Point2d(p.X, p.Y), Elevation, _normal); }
        internal override double BulgeOf(DBObject v) => ((Vertex2d)v).Bulge;
        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            var pts = Vertices.Select(v => Pos(v).TransformBy(m)).ToList();
            _normal = _normal.TransformBy(m).GetNormal();
            for (int i = 0; i < pts.Count; i++)
            {
                var v = (Vertex2d)Vertices[i]; var o = ToOcs(pts[i], _normal);
                v.Position = new Point3d(o.X, o.Y, o.Z); if (Det(m) < 0) v.Bulge = -v.Bulge; Elevation = o.Z;
            }
        }
    }

    public class Polyline3d : PolylineWithVertices
    {
        public Polyline3d() { }
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            PolyType = type; Closed = closed;
            foreach (Point3d p in vertices) Vertices.Add(new PolylineVertex3d(p));
        }
        public Poly3dType PolyType { get; set; }
        public override Vector3d Normal
        {
            get
            {   // Newell's normal of the vertex loop; Z for a straight polyline
                var p = Vertices.Select(Pos).ToList(); double x = 0, y = 0, z = 0;
                for (int i = 0; i < p.Count; i++) { var a = p[i]; var b = p[(i + 1) % p.Count]; x += (a.Y - b.Y) * (a.Z + b.Z); y += (a.Z - b.Z) * (a.X + b.X); z += (a.X - b.X) * (a.Y + b.Y); }
                var n = new Vector3d(x, y, z);
                return n.Length < 1e-12 ? Vector3d.ZAxis : n.GetNormal();
            }
        }
        internal override bool Drawn(DBObject v) => ((PolylineVertex3d)v).VertexType != Vertex3dType.ControlVertex;
        internal override Point3d Pos(DBObject v) => ((PolylineVertex3d)v).Position;
        public override void TransformBy(Matrix3d m) { base.TransformBy(m); foreach (PolylineVertex3d v in Vertices) v.Position = v.Position.TransformBy(m); }
    }

    /// <summary>A circle; its parameter is the angle from the normal's x axis.</summary>
    public class Circle : Curve
    {
        public Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; _normal = normal.GetNormal(); Radius = radius; }
        Vector3d _normal = Vector3d.ZAxis;
        /// <summary>
        /// Center and Radius are set here without the AssertWrite call that Line and Polyline make,
        /// while AutoCAD rejects setting them on a circle not opened for write.
        /// </summary>
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        /// <summary>
        /// The normal is fixed at construction in this stub and changes only through TransformBy,
        /// while AutoCAD's Circle also lets Normal be set.
        /// </summary>
        public override Vector3d Normal => _normal;
        public override bool Closed { get => true; set => throw Err.Of(ErrorStatus.NotApplicable); }
        public override double Area => Math.PI * Radius * Radius;
        internal override List<Curve3d> Pieces() => new List<Curve3d> { new CircularArc3d(Center, _normal, OcsX(_normal), Radius, 0, 2 * Math.PI) };
        internal override double[] Params(List<Curve3d> p) => new[] { 0, 2 * Math.PI };
        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            Radius = (Center + OcsX(_normal) * Radius).TransformBy(m).DistanceTo(Center.TransformBy(m));
            Center = Center.TransformBy(m); _normal = _normal.TransformBy(m).GetNormal();
        }
    }

    /// <summary>A circular arc counter-clockwise about its normal from StartAngle to EndAngle; its parameter is the angle.</summary>
    public class Arc : Curve
    {
        public Arc() { }
        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle)
        { Center = center; _normal = normal.GetNormal(); Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        Vector3d _normal = Vector3d.ZAxis;
        double _sa, _ea;
        static double Norm(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get => _sa; set => _sa = Norm(value); }
        public double EndAngle { get => _ea; set => _ea = Norm(value); }
        double TotalAngle { get { double t = _ea - _sa; return t <= 0 ? t + 2 * Math.PI : t; } }
        /// <summary>
        /// As with Circle, this stub gives Arc's normal no setter, while AutoCAD's Arc lets Normal
        /// be set.
        /// </summary>
        public override Vector3d Normal => _normal;
        internal override List<Curve3d> Pieces() => new List<Curve3d> { new CircularArc3d(Center, _normal, OcsX(_normal), Radius, _sa, _sa + TotalAngle) };
        internal override double[] Params(List<Curve3d> p) => new[] { _sa, _sa + TotalAngle };
        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            Point3d s = StartPoint.TransformBy(m), e = EndPoint.TransformBy(m), c = Center.TransformBy(m);
            _normal = _normal.TransformBy(m).GetNormal();
            if (Det(m) < 0) { var t = s; s = e; e = t; }   // a mirror turns the arc round
            Radius = c.DistanceTo(s); Center = c;
            Vector3d x = OcsX(_normal), y = _normal.CrossProduct(x);
            StartAngle = Math.Atan2((s - c).DotProduct(y), (s - c).DotProduct(x));
            EndAngle = Math.Atan2((e - c).DotProduct(y), (e - c).DotProduct(x));
        }
    }

    /// <summary>An ellipse (or elliptical arc); its parameter is the angle of the parametric form, the curve drawn as 64 chords a turn.</summary>
    public class Ellipse : Curve
    {
        public Ellipse() { }
        public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
        { Center = center; _normal = unitNormal.GetNormal(); MajorAxis = majorAxis; RadiusRatio = radiusRatio; StartParamE = startAngle; EndParamE = endAngle; }
        Vector3d _normal = Vector3d.ZAxis;
        double StartParamE, EndParamE = 2 * Math.PI;
        public Point3d Center { get; set; }
        public Vector3d MajorAxis { get; set; }
        public double RadiusRatio { get; set; } = 1;
        Vector3d MinorAxis => _normal.CrossProduct(MajorAxis) * RadiusRatio;
        public override Vector3d Normal => _normal;
        double Span { get { double s = EndParamE - StartParamE; while (s <= 1e-12) s += 2 * Math.PI; return s; } }
        public override bool Closed { get => Math.Abs(Span - 2 * Math.PI) < 1e-9; set => throw Err.Of(ErrorStatus.NotApplicable); }
        Point3d Eval(double t) => Center + MajorAxis * Math.Cos(t) + MinorAxis * Math.Sin(t);
        /// <summary>
        /// Each full turn is split into 64 equal parameter steps, with at least 4 for any span. For
        /// example, a half ellipse with Span π gives Ceiling(32) = 32 chords. In this stub the open
        /// ellipse is modelled by these straight chords, while AutoCAD evaluates the exact
        /// elliptical curve.
        /// </summary>
        int N => Math.Max(4, (int)Math.Ceiling(64 * Span / (2 * Math.PI)));
        internal override List<Curve3d> Pieces() =>
            Enumerable.Range(0, N).Select(i => (Curve3d)new LineSegment3d(Eval(StartParamE + Span * i / N), Eval(StartParamE + Span * (i + 1) / N))).ToList();
        internal override double[] Params(List<Curve3d> p) => Enumerable.Range(0, N + 1).Select(i => StartParamE + Span * i / N).ToArray();
        public override double Area => Closed ? Math.PI * MajorAxis.Length * MinorAxis.Length : base.Area;
        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            var c = Center.TransformBy(m);
            var minor = (Center + MinorAxis).TransformBy(m) - c;
            MajorAxis = (Center + MajorAxis).TransformBy(m) - c;
            _normal = MajorAxis.CrossProduct(minor).GetNormal(); Center = c;
            RadiusRatio = minor.Length / MajorAxis.Length;
        }
    }

    /// <summary>A spline through its fit points (or along its control points), drawn as straight pieces between them.</summary>
    public class Spline : Curve
    {
        List<Point3d> _fit = new List<Point3d>(), _ctrl = new List<Point3d>();
        public Spline() { }
        /// <summary>
        /// The order and fit tolerance are ignored in this stub, while AutoCAD uses them to build
        /// the spline through the fit points.
        /// </summary>
        public Spline(Point3dCollection fitPoints, int order, double fitTolerance) { _fit.AddRange(fitPoints.Cast<Point3d>()); }
        public int NumFitPoints => _fit.Count;
        public int NumControlPoints => _ctrl.Count;
        List<Point3d> Path => _fit.Count > 1 ? _fit : _ctrl;
        public override bool Closed { get => Path.Count > 2 && Path[0].IsEqualTo(Path[Path.Count - 1]); set => throw Err.Of(ErrorStatus.NotApplicable); }
        /// <summary>
        /// The spline is modelled as straight segments between consecutive fit points, or between
        /// control points when there are fewer than two fit points. Three points give two segments,
        /// and one or none give no piece. AutoCAD's spline is a smooth NURBS curve instead.
        /// </summary>
        internal override List<Curve3d> Pieces() => Enumerable.Range(0, Math.Max(0, Path.Count - 1)).Select(i => (Curve3d)new LineSegment3d(Path[i], Path[i + 1])).ToList();
        public override void TransformBy(Matrix3d m) { base.TransformBy(m); _fit = _fit.Select(p => p.TransformBy(m)).ToList(); _ctrl = _ctrl.Select(p => p.TransformBy(m)).ToList(); }
        protected override void CopyLists() { _fit = new List<Point3d>(_fit); _ctrl = new List<Point3d>(_ctrl); }
    }
}
