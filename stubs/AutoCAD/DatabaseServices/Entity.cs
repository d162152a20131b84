// Stand-in for the AutoCAD host's entities (Autodesk.AutoCAD.DatabaseServices): Entity with its common
// properties, Curve with its maths over line and arc pieces (parameters, distances, closest points,
// area, extents, intersections), extents. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Intersect { OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3 }
    public enum LineWeight
    {
        ByProfile = -4, ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1, LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9,
        LineWeight013 = 13, LineWeight015 = 15, LineWeight018 = 18, LineWeight020 = 20, LineWeight025 = 25, LineWeight030 = 30,
        LineWeight035 = 35, LineWeight040 = 40, LineWeight050 = 50, LineWeight053 = 53, LineWeight060 = 60, LineWeight070 = 70,
        LineWeight080 = 80, LineWeight090 = 90, LineWeight100 = 100, LineWeight106 = 106, LineWeight120 = 120, LineWeight140 = 140,
        LineWeight158 = 158, LineWeight200 = 200, LineWeight211 = 211
    }

    public struct Extents3d
    {
        /// <summary>Empty extents (minimum above maximum), which the first added point replaces.</summary>
        public Extents3d() : this(new Point3d(1e20, 1e20, 1e20), new Point3d(-1e20, -1e20, -1e20)) { }
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }
        public static Point3d BoxCenter(Extents3d e) => e.MinPoint + (e.MaxPoint - e.MinPoint) / 2;
        public void AddPoint(Point3d p)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }
        public void AddExtents(Extents3d e) { AddPoint(e.MinPoint); AddPoint(e.MaxPoint); }
        public void TransformBy(Matrix3d m)
        {
            var pts = new[] { MinPoint, MaxPoint, new Point3d(MinPoint.X, MaxPoint.Y, MinPoint.Z), new Point3d(MaxPoint.X, MinPoint.Y, MaxPoint.Z),
                new Point3d(MinPoint.X, MinPoint.Y, MaxPoint.Z), new Point3d(MaxPoint.X, MaxPoint.Y, MinPoint.Z),
                new Point3d(MinPoint.X, MaxPoint.Y, MaxPoint.Z), new Point3d(MaxPoint.X, MinPoint.Y, MaxPoint.Z) }.Select(p => p.TransformBy(m)).ToList();
            MinPoint = MaxPoint = pts[0];
            foreach (var p in pts) AddPoint(p);
        }
        internal static Extents3d? Of(IEnumerable<Point3d> pts)
        {
            Extents3d? e = null;
            foreach (var p in pts) { if (e == null) e = new Extents3d(p, p); else { var x = e.Value; x.AddPoint(p); e = x; } }
            return e;
        }
        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    public struct Extents2d
    {
        public Extents2d() : this(new Point2d(1e20, 1e20), new Point2d(-1e20, -1e20)) { }
        public Extents2d(Point2d min, Point2d max) { MinPoint = min; MaxPoint = max; }
        public Extents2d(double minX, double minY, double maxX, double maxY) : this(new Point2d(minX, minY), new Point2d(maxX, maxY)) { }
        public Point2d MinPoint { get; }
        public Point2d MaxPoint { get; }
        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    /// <summary>A drawn object with layer, colour, linetype, lineweight, transparency and visibility.</summary>
    public abstract class Entity : DBObject
    {
        string _layer, _linetype = "ByLayer", _material = "ByLayer";
        Color _color = Color.FromColorIndex(ColorMethod.ByLayer, 256);

        Database Db => Database ?? HostApplicationServices.WorkingDatabase;
        LayerTable Layers => Db?.TableOf<LayerTable>(Db.LayerTableId);
        public string Layer
        {
            get => _layer ?? "0";
            set { AssertWrite(); if (Layers != null && !Layers.Has(value)) throw Err.Of(ErrorStatus.KeyNotFound); _layer = Layers == null ? value : ((SymbolTableRecord)Layers[value].Obj).Name; }
        }
        public ObjectId LayerId
        {
            get => Layers != null && Layers.Has(Layer) ? Layers[Layer] : ObjectId.Null;
            set { AssertWrite(); _layer = ((LayerTableRecord)value.Obj).Name; }
        }
        /// <summary>
        /// This stub ignores doSubents and sets only the entity's own layer, whereas AutoCAD also
        /// uses it to decide whether subentities take the new layer.
        /// </summary>
        public void SetLayerId(ObjectId layerId, bool doSubents) => LayerId = layerId;
        internal bool OnLockedLayer => LayerId.Obj is LayerTableRecord l && l.IsLocked;
        public string Linetype
        {
            get => _linetype;
            set { AssertWrite(); var t = Db?.TableOf<LinetypeTable>(Db.LinetypeTableId); if (t != null && !t.Has(value)) throw Err.Of(ErrorStatus.KeyNotFound); _linetype = value; }
        }
        public ObjectId LinetypeId
        {
            get { var t = Db?.TableOf<LinetypeTable>(Db.LinetypeTableId); return t != null && t.Has(_linetype) ? t[_linetype] : ObjectId.Null; }
            set { AssertWrite(); _linetype = ((SymbolTableRecord)value.Obj).Name; }
        }
        /// <summary>
        /// This setter and those of LineWeight, Transparency, Visible, Thickness and MaterialMapper
        /// skip AssertWrite, so the stub lets them change an entity opened for read, where AutoCAD
        /// throws eNotOpenForWrite.
        /// </summary>
        public double LinetypeScale { get; set; } = 1;
        public Color Color { get => _color; set { AssertWrite(); _color = value; } }
        public int ColorIndex { get => _color.ColorIndex; set => Color = Color.FromColorIndex(ColorMethod.ByAci, (short)value); }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        public Transparency Transparency { get; set; }
        public bool Visible { get; set; } = true;
        public double Thickness { get; set; }
        public string Material => _material;
        public ObjectId MaterialId
        {
            get { var d = Db?.MaterialDictionaryId.Obj as DBDictionary; return d != null && d.Contains(_material) ? d.GetAt(_material) : ObjectId.Null; }
            set { AssertWrite(); _material = ((Material)value.Obj).Name; }
        }
        public Mapper MaterialMapper { get; set; }

        /// <summary>Takes the current layer and linetype of the database (the host does so on appending an entity with no layer).</summary>
        public void SetDatabaseDefaults() => SetDatabaseDefaults(Db);
        public void SetDatabaseDefaults(Database db)
        {
            if (db == null) return;
            _layer = ((SymbolTableRecord)db.Clayer.Obj).Name;
            _linetype = ((SymbolTableRecord)db.Celtype.Obj).Name;
            _color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        }
        internal override void OnAdded() { if (_layer == null) { _layer = ((SymbolTableRecord)Database.Clayer.Obj).Name; } }
        /// <summary>Gives the target drawing the layer and linetype this entity names (for copies into another drawing).</summary>
        internal void CopyTableRefs(Database target)
        {
            var lt = target.TableOf<LayerTable>(target.LayerTableId);
            if (!lt.Has(Layer)) { lt.ForceWrite(); lt.Add(new LayerTableRecord { Name = Layer, Color = (LayerId.Obj as LayerTableRecord)?.Color ?? Color.FromColorIndex(ColorMethod.ByAci, 7) }); }
            var lts = target.TableOf<LinetypeTable>(target.LinetypeTableId);
            if (!lts.Has(_linetype)) { lts.ForceWrite(); lts.Add(new LinetypeTableRecord { Name = _linetype }); }
        }

        /// <summary>The points whose box is the entity's extents; null where it has none.</summary>
        internal abstract IEnumerable<Point3d> ExtentPoints();
        public Extents3d? Bounds => Extents3d.Of(ExtentPoints());
        /// <summary>
        /// An entity with no extent points throws InvalidInput here, whereas AutoCAD reports
        /// eNullExtents for an entity without extents.
        /// </summary>
        public Extents3d GeometricExtents => Bounds ?? throw Err.Of(ErrorStatus.InvalidInput);
        /// <summary>
        /// The base body only checks write access, so an entity that does not override it keeps its
        /// geometry, whereas AutoCAD transforms the entity's geometry.
        /// </summary>
        public virtual void TransformBy(Matrix3d transform) { AssertWrite(); }
        public virtual Plane GetPlane() => new Plane(Point3d.Origin, Vector3d.ZAxis);
        /// <summary>The host redraws the entity; the stand-in has no display.</summary>
        public void RecordGraphicsModified(bool setModifiedFlag) { }
        /// <summary>The host ends the highlight on screen; the stand-in has no display.</summary>
        public void Unhighlight() { }
        /// <summary>The host shows the entity highlighted; the stand-in has no display.</summary>
        public void Highlight() { }

        /// <summary>The line and arc pieces of a curve; empty for other entities.</summary>
        internal virtual List<Curve3d> Pieces() => new List<Curve3d>();

        /// <summary>
        /// All six overloads drop both graphics system markers, whereas AutoCAD uses nonzero
        /// markers to restrict the intersection to the marked subentities.
        /// </summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
            => Intersections(entityPointer, intersectType, null, points);
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, long thisGraphicSystemMarker, long otherGraphicSystemMarker)
            => Intersections(entityPointer, intersectType, null, points);
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, int thisGraphicSystemMarker, int otherGraphicSystemMarker)
            => Intersections(entityPointer, intersectType, null, points);
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
            => Intersections(entityPointer, intersectType, projectionPlane, points);
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, long thisGraphicSystemMarker, long otherGraphicSystemMarker)
            => Intersections(entityPointer, intersectType, projectionPlane, points);
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, int thisGraphicSystemMarker, int otherGraphicSystemMarker)
            => Intersections(entityPointer, intersectType, projectionPlane, points);

        /// <summary>Adds the meeting points of the two entities' pieces; an extended line or arc counts as its whole line or circle.
        /// With a plane, both are first projected onto it (along its normal).</summary>
        void Intersections(Entity other, Intersect type, Plane plane, Point3dCollection points)
        {
            var mine = Extended(Pieces(), type == Intersect.ExtendThis || type == Intersect.ExtendBoth, plane);
            var theirs = Extended(other.Pieces(), type == Intersect.ExtendArgument || type == Intersect.ExtendBoth, plane);
            foreach (var a in mine)
                foreach (var b in theirs)
                    foreach (var p in a.IntersectWith(b) ?? new Point3d[0])
                        if (!points.Any(q => q.IsEqualTo(p, new Tolerance(1e-9, 1e-8)))) points.Add(p);
        }
        static List<Curve3d> Extended(List<Curve3d> pieces, bool extend, Plane plane)
        {
            if (plane != null) pieces = pieces.SelectMany(c => Curve.Project(c, plane)).ToList();
            if (!extend || pieces.Count != 1) return pieces;
            if (pieces[0] is LineSegment3d l) return new List<Curve3d> { new Line3d(l.StartPoint, l.EndPoint) };
            if (pieces[0] is CircularArc3d a) return new List<Curve3d> { new CircularArc3d(a.Center, a.Normal, a.ReferenceVector, a.Radius, 0, 2 * Math.PI) };
            return pieces;
        }
    }

    /// <summary>A curve made of line and arc pieces; each piece spans a parameter range that runs along it in proportion to length.</summary>
    public abstract class Curve : Entity
    {
        /// <summary>The parameter ranges of the pieces, one more entry than pieces.</summary>
        internal virtual double[] Params(List<Curve3d> pieces) => Enumerable.Range(0, pieces.Count + 1).Select(i => (double)i).ToArray();
        public virtual bool Closed { get => false; set => throw Err.Of(ErrorStatus.NotApplicable); }
        public virtual Vector3d Normal => Vector3d.ZAxis;
        public double StartParam => Params(Pieces())[0];
        public double EndParam { get { var p = Pieces(); return Params(p)[p.Count]; } }
        public virtual Point3d StartPoint { get => GetPointAtParameter(StartParam); set => throw Err.Of(ErrorStatus.NotApplicable); }
        public virtual Point3d EndPoint { get => GetPointAtParameter(EndParam); set => throw Err.Of(ErrorStatus.NotApplicable); }
        public override Plane GetPlane() => new Plane(StartPoint, Normal);

        static double Len(Curve3d c) => c is CircularArc3d a ? a.Radius * (a.EndAngle - a.StartAngle) : c.StartPoint.DistanceTo(c.EndPoint);
        /// <summary>The piece that holds the parameter and the piece's own parameter for it.</summary>
        (int, double) Locate(double param)
        {
            var p = Pieces(); var pr = Params(p);
            if (p.Count == 0 || param < pr[0] - 1e-9 || param > pr[p.Count] + 1e-9) throw Err.Of(ErrorStatus.InvalidInput);
            int i = 0;
            while (i < p.Count - 1 && param > pr[i + 1]) i++;
            double f = pr[i + 1] == pr[i] ? 0 : (param - pr[i]) / (pr[i + 1] - pr[i]);
            return (i, f);
        }
        static double Local(Curve3d c, double f) => c.StartParam + (c.EndParam - c.StartParam) * f;
        public Point3d GetPointAtParameter(double value) { var (i, f) = Locate(value); var c = Pieces()[i]; return c.Eval(Local(c, f)); }
        public double GetDistanceAtParameter(double value)
        {
            var (i, f) = Locate(value); var p = Pieces();
            return p.Take(i).Sum(Len) + Len(p[i]) * f;
        }
        double GetParameterAtDistance(double dist)
        {
            var p = Pieces(); var pr = Params(p);
            for (int i = 0; i < p.Count; i++)
            {
                double l = Len(p[i]);
                if (dist <= l + 1e-9 || i == p.Count - 1)
                {
                    if (dist > l + 1e-9 || dist < -1e-9) throw Err.Of(ErrorStatus.InvalidInput);
                    return pr[i] + (pr[i + 1] - pr[i]) * (l == 0 ? 0 : Math.Min(1, dist / l));
                }
                dist -= l;
            }
            throw Err.Of(ErrorStatus.InvalidInput);
        }
        public Point3d GetPointAtDist(double value) => GetPointAtParameter(GetParameterAtDistance(value));
        public double GetParameterAtPoint(Point3d point)
        {
            var p = Pieces(); var pr = Params(p);
            for (int i = 0; i < p.Count; i++)
            {
                double t = p[i].ClosestParam(point);
                if (p[i].Eval(t).DistanceTo(point) > 1e-6 * Math.Max(1, point.GetAsVector().Length)) continue;
                double span = p[i].EndParam - p[i].StartParam;
                return pr[i] + (pr[i + 1] - pr[i]) * (span == 0 ? 0 : (t - p[i].StartParam) / span);
            }
            throw Err.Of(ErrorStatus.InvalidInput);
        }
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            var p = Pieces();
            if (extend && p.Count == 1 && p[0] is LineSegment3d l) p = new List<Curve3d> { new Line3d(l.StartPoint, l.EndPoint) };
            return p.Select(c => c.GetClosestPointTo(givenPoint).Point).OrderBy(q => q.DistanceTo(givenPoint)).First();
        }

        /// <summary>The area the curve encloses in its plane, taken as closed from end to start.</summary>
        public virtual double Area
        {
            get
            {
                var p = Pieces();
                if (p.Count == 0) return 0;
                Vector3d n = Normal.GetNormal(), u = n.GetPerpendicularVector(), v = n.CrossProduct(u);
                Func<Point3d, (double x, double y)> xy = q => (q.GetAsVector().DotProduct(u), q.GetAsVector().DotProduct(v));
                double sum = 0;
                foreach (var c in p)
                {
                    var (x0, y0) = xy(c.StartPoint); var (x1, y1) = xy(c.EndPoint);
                    if (c is CircularArc3d a)
                    {
                        var (cx, cy) = xy(a.Center);
                        double a0 = Math.Atan2(y0 - cy, x0 - cx), s = (a.EndAngle - a.StartAngle) * Math.Sign(a.Normal.DotProduct(n)), r = a.Radius;
                        sum += r * cx * (Math.Sin(a0 + s) - Math.Sin(a0)) - r * cy * (Math.Cos(a0 + s) - Math.Cos(a0)) + r * r * s;
                    }
                    else sum += x0 * y1 - x1 * y0;
                }
                var (xs, ys) = xy(p[0].StartPoint); var (xe, ye) = xy(p[p.Count - 1].EndPoint);
                sum += xe * ys - xs * ye;
                return Math.Abs(sum) / 2;
            }
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            foreach (var c in Pieces())
            {
                yield return c.StartPoint; yield return c.EndPoint;
                if (!(c is CircularArc3d a)) continue;
                Vector3d x = a.ReferenceVector, y = a.Normal.CrossProduct(x);
                foreach (var (rx, ry) in new[] { (x.X, y.X), (x.Y, y.Y), (x.Z, y.Z) })
                    for (int k = 0; k < 2; k++)
                    {
                        double t = Math.Atan2(ry, rx) + k * Math.PI;
                        while (t < a.StartAngle) t += 2 * Math.PI;
                        while (t > a.StartAngle + 2 * Math.PI) t -= 2 * Math.PI;
                        if (t <= a.EndAngle) yield return a.Center + (x * Math.Cos(t) + y * Math.Sin(t)) * a.Radius;
                    }
            }
        }

        /// <summary>The piece seen along the plane's normal, in the plane; an arc not parallel to the plane becomes 32 chords.</summary>
        internal static IEnumerable<Curve3d> Project(Curve3d c, Plane plane)
        {
            Func<Point3d, Point3d> pr = q => q - plane.Normal * plane.PointOnPlane.GetVectorTo(q).DotProduct(plane.Normal);
            if (c is LinearEntity3d) return new[] { new LineSegment3d(pr(c.StartPoint), pr(c.EndPoint)) };
            var a = (CircularArc3d)c;
            if (a.Normal.IsParallelTo(plane.Normal)) return new[] { new CircularArc3d(pr(a.Center), a.Normal, a.ReferenceVector, a.Radius, a.StartAngle, a.EndAngle) };
            // An arc that is not parallel to the plane becomes chords here, so intersections found
            // through a projection plane are approximate, while AutoCAD intersects the projected
            // curve itself.
            var s = a.GetSamplePoints(33).Select(q => pr(q.Point)).ToList();
            return Enumerable.Range(0, 32).Select(i => new LineSegment3d(s[i], s[i + 1]));
        }
        /// <summary>The arc from start to end with the bulge (tan of a quarter of the included angle, positive counter-clockwise about the normal).</summary>
        internal static Curve3d BulgePiece(Point3d s, Point3d e, double bulge, Vector3d normal)
        {
            if (Math.Abs(bulge) < 1e-12 || s.IsEqualTo(e)) return new LineSegment3d(s, e);
            Vector3d d = s.GetVectorTo(e), left = normal.GetNormal().CrossProduct(d) / d.Length;
            Point3d mid = s + d / 2 - left * (bulge * d.Length / 2);
            return new CircularArc3d(s, mid, e);
        }
        /// <summary>The x axis of an object coordinate system (the arbitrary axis rule).</summary>
        internal static Vector3d OcsX(Vector3d n) => n.GetPerpendicularVector();
        internal static Point3d ToWcs(Point2d p, double elev, Vector3d n) { var x = OcsX(n); var y = n.GetNormal().CrossProduct(x); return Point3d.Origin + x * p.X + y * p.Y + n.GetNormal() * elev; }
        internal static Point3d ToOcs(Point3d p, Vector3d n) { var x = OcsX(n); var y = n.GetNormal().CrossProduct(x); var v = p.GetAsVector(); return new Point3d(v.DotProduct(x), v.DotProduct(y), v.DotProduct(n.GetNormal())); }
        internal static double Det(Matrix3d m) =>
            m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
    }
}
