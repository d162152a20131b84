// Stand-in for the AutoCAD host's geometric curves (Autodesk.AutoCAD.Geometry): line segments,
// lines and circular arcs in 2d and 3d with closest points, sampling and intersections.
// Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    public class PointOnCurve3d
    {
        public PointOnCurve3d(Curve3d curve, double param) { Curve = curve; Parameter = param; Point = curve.Eval(param); }
        public Curve3d Curve { get; }
        public double Parameter { get; }
        public Point3d Point { get; }
    }

    /// <summary>A parametric curve; a bounded one runs from StartParam to EndParam.</summary>
    public abstract class Curve3d : Runtime.RXObject
    {
        internal abstract Point3d Eval(double t);
        internal abstract double StartParam { get; }
        internal abstract double EndParam { get; }
        /// <summary>Parameter of the nearest point, within the bounds.</summary>
        internal abstract double ClosestParam(Point3d p);
        internal virtual bool Bounded => true;

        public virtual bool HasStartPoint => Bounded;
        public virtual bool HasEndPoint => Bounded;
        public virtual Point3d StartPoint => Eval(StartParam);
        public virtual Point3d EndPoint => Eval(EndParam);
        public Point3d EvaluatePoint(double param) => Eval(param);

        public virtual PointOnCurve3d GetClosestPointTo(Point3d p) => new PointOnCurve3d(this, ClosestParam(p));

        /// <summary>The curve point nearest to p when both are seen along direction.</summary>
        public virtual PointOnCurve3d GetProjectedClosestPointTo(Point3d p, Vector3d direction)
        {
            var plane = new Plane(p, direction);
            Func<double, double> dist = t => { Vector3d v = p.GetVectorTo(Eval(t)); return (v - plane.Normal * v.DotProduct(plane.Normal)).Length; };
            double a = StartParam, b = EndParam, best = a;
            const int n = 64;
            for (int i = 0; i <= n; i++) { double t = a + (b - a) * i / n; if (dist(t) < dist(best)) best = t; }
            double step = (b - a) / n;
            for (int k = 0; k < 60; k++)
            {
                double l = Math.Max(a, best - step), r = Math.Min(b, best + step);
                if (dist(l) < dist(best)) best = l; else if (dist(r) < dist(best)) best = r; else step /= 2;
            }
            return new PointOnCurve3d(this, best);
        }

        /// <summary>count points spread evenly over the parameter range, ends included.</summary>
        public PointOnCurve3d[] GetSamplePoints(int count)
        {
            if (count < 2) count = 2;
            return Enumerable.Range(0, count).Select(i => new PointOnCurve3d(this, StartParam + (EndParam - StartParam) * i / (count - 1))).ToArray();
        }

        public bool IsOn(Point3d p) => IsOn(p, Tolerance.Global);
        public bool IsOn(Point3d p, Tolerance tol) => Eval(ClosestParam(p)).DistanceTo(p) <= Tol(tol, p);
        internal static double Tol(Tolerance tol, Point3d p) =>
            tol.EqualPoint + 1e-13 * (Math.Abs(p.X) + Math.Abs(p.Y) + Math.Abs(p.Z));

        /// <summary>Points where the two curves meet, or null where they don't.</summary>
        public Point3d[] IntersectWith(Curve3d other) => IntersectWith(other, Tolerance.Global);
        public Point3d[] IntersectWith(Curve3d other, Tolerance tol)
        {
            Curve3d a = this is ExternalCurve3d ea ? ea.NativeCurve : this, b = other is ExternalCurve3d eb ? eb.NativeCurve : other;
            List<Point3d> pts = Intersections(a, b, tol);
            pts = pts.Where(p => a.IsOn(p, new Tolerance(tol.EqualVector, Math.Max(tol.EqualPoint, 1e-9)))
                              && b.IsOn(p, new Tolerance(tol.EqualVector, Math.Max(tol.EqualPoint, 1e-9)))).ToList();
            var res = new List<Point3d>();
            foreach (var p in pts) if (!res.Any(q => q.DistanceTo(p) <= Tol(tol, p))) res.Add(p);
            return res.Count == 0 ? null : res.ToArray();
        }

        private static List<Point3d> Intersections(Curve3d a, Curve3d b, Tolerance tol)
        {
            var res = new List<Point3d>();
            if (a is LinearEntity3d la && b is LinearEntity3d lb)
            {
                Vector3d d1 = la.Direction, d2 = lb.Direction, w = lb.Origin.GetVectorTo(la.Origin);
                double A = d1.DotProduct(d1), B = d1.DotProduct(d2), C = d2.DotProduct(d2), D = d1.DotProduct(w), E = d2.DotProduct(w);
                double den = A * C - B * B;
                if (Math.Abs(den) <= 1e-15 * A * C) return res; // parallel
                double s = (B * E - C * D) / den, t = (A * E - B * D) / den;
                Point3d p1 = la.Eval(s), p2 = lb.Eval(t);
                if (p1.DistanceTo(p2) <= Math.Max(Tol(tol, p1), 1e-9)) res.Add(p1);
            }
            else if (a is CircularArc3d ca && b is CircularArc3d cb)
            {
                if (!ca.Normal.IsParallelTo(cb.Normal) || ca.GetPlane().DistanceTo(cb.Center) > Math.Max(Tol(tol, cb.Center), 1e-9)) return res;
                Vector3d v = ca.Center.GetVectorTo(cb.Center);
                double d = v.Length, r1 = ca.Radius, r2 = cb.Radius;
                if (d == 0 || d > r1 + r2 + 1e-9 || d < Math.Abs(r1 - r2) - 1e-9) return res;
                double x = (d * d + r1 * r1 - r2 * r2) / (2 * d), h = Math.Sqrt(Math.Max(0, r1 * r1 - x * x));
                Vector3d u = v / d, n = ca.Normal.CrossProduct(u).GetNormal();
                res.Add(ca.Center + u * x + n * h);
                res.Add(ca.Center + u * x - n * h);
            }
            else if (a is CircularArc3d || b is CircularArc3d)
            {
                var arc = (a as CircularArc3d) ?? (CircularArc3d)b;
                var line = (a as LinearEntity3d) ?? b as LinearEntity3d;
                if (line == null) return res;
                Vector3d d = line.Direction, f = arc.Center.GetVectorTo(line.Origin);
                double A = d.DotProduct(d), B = 2 * f.DotProduct(d), C = f.DotProduct(f) - arc.Radius * arc.Radius;
                double disc = B * B - 4 * A * C;
                if (disc < -1e-9 * A) return res;
                double sq = Math.Sqrt(Math.Max(0, disc));
                res.Add(line.Eval((-B - sq) / (2 * A)));
                res.Add(line.Eval((-B + sq) / (2 * A)));
            }
            return res;
        }
    }

    /// <summary>A straight curve, Origin + t * Direction.</summary>
    public abstract class LinearEntity3d : Curve3d
    {
        internal Point3d Origin;
        internal Vector3d Direction;
        internal override Point3d Eval(double t) => Origin + Direction * t;
        internal override double ClosestParam(Point3d p)
        {
            double l2 = Direction.DotProduct(Direction);
            double t = l2 == 0 ? 0 : Origin.GetVectorTo(p).DotProduct(Direction) / l2;
            return Bounded ? Math.Max(0, Math.Min(1, t)) : t;
        }
    }

    public class LineSegment3d : LinearEntity3d
    {
        public LineSegment3d() { }
        public LineSegment3d(Point3d start, Point3d end) { Set(start, end); }
        public LineSegment3d Set(Point3d start, Point3d end) { Origin = start; Direction = start.GetVectorTo(end); _end = end; return this; }
        private Point3d _end;
        /// <summary>The end it was made from, exactly (start + direction may round off it).</summary>
        public override Point3d EndPoint => _end;
        internal override double StartParam => 0;
        internal override double EndParam => 1;
        public double Length => Direction.Length;
        public Point3d MidPoint => Eval(0.5);
    }

    /// <summary>An unbounded line through two points.</summary>
    public class Line3d : LinearEntity3d
    {
        public Line3d(Point3d p1, Point3d p2) { Origin = p1; Direction = p1.GetVectorTo(p2); }
        internal override bool Bounded => false;
        /// <summary>
        /// The host's Line3d has no parameter bounds, but this stub gives it the fixed range -1e6
        /// to 1e6, so GetSamplePoints and GetProjectedClosestPointTo only reach points within a
        /// million direction lengths of the first point, and StartPoint and EndPoint return points
        /// at those limits.
        /// </summary>
        internal override double StartParam => -1e6;
        internal override double EndParam => 1e6;
    }

    /// <summary>
    /// A circular arc, counter-clockwise about Normal from StartAngle to EndAngle; the angles are
    /// measured from ReferenceVector, the X axis that the arbitrary axis rule gives the normal
    /// (the entity Arc's own angles).
    /// </summary>
    public class CircularArc3d : Curve3d
    {
        public CircularArc3d(Point3d center, Vector3d normal, Vector3d referenceVector, double radius, double startAngle, double endAngle)
        {
            Center = center; Normal = normal.GetNormal(); ReferenceVector = referenceVector.GetNormal(); Radius = radius;
            StartAngle = startAngle; EndAngle = endAngle;
            while (EndAngle < StartAngle) EndAngle += 2 * Math.PI;
        }
        /// <summary>The arc through three points.</summary>
        public CircularArc3d(Point3d start, Point3d mid, Point3d end)
        {
            Vector3d a = start.GetVectorTo(mid), b = start.GetVectorTo(end), n = a.CrossProduct(b);
            if (n.Length <= 1e-15 * a.Length * b.Length) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Points are collinear");
            // centre = start + (|a|^2 (b x n) + |b|^2 (n x a)) / (2 |n|^2)
            Center = start + (n.CrossProduct(a) * b.DotProduct(b) + b.CrossProduct(n) * a.DotProduct(a)) / (2 * n.DotProduct(n));
            Normal = n.GetNormal();
            ReferenceVector = Normal.GetPerpendicularVector();
            Radius = Center.DistanceTo(start);
            StartAngle = AngleOf(start);
            EndAngle = AngleOf(end);
            if (EndAngle <= StartAngle) EndAngle += 2 * Math.PI;
            _ends = (start, end);
        }
        /// <summary>An arc through three points ends exactly at the points it was made from, not where its angles round to.</summary>
        private readonly (Point3d Start, Point3d End)? _ends;
        public override Point3d StartPoint => _ends?.Start ?? base.StartPoint;
        public override Point3d EndPoint => _ends?.End ?? base.EndPoint;
        public Point3d Center { get; }
        public Vector3d Normal { get; }
        public Vector3d ReferenceVector { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
        public Plane GetPlane() => new Plane(Center, Normal);
        private Vector3d YRef => Normal.CrossProduct(ReferenceVector);
        internal double AngleOf(Point3d p)
        {
            Vector3d v = Center.GetVectorTo(p);
            double t = Math.Atan2(v.DotProduct(YRef), v.DotProduct(ReferenceVector));
            return t < 0 ? t + 2 * Math.PI : t;
        }
        internal override double StartParam => StartAngle;
        internal override double EndParam => EndAngle;
        internal override Point3d Eval(double t) => Center + (ReferenceVector * Math.Cos(t) + YRef * Math.Sin(t)) * Radius;
        internal override double ClosestParam(Point3d p)
        {
            double t = AngleOf(p);
            while (t < StartAngle) t += 2 * Math.PI;
            if (t <= EndAngle) return t;
            return Eval(StartAngle).DistanceTo(p) <= Eval(EndAngle).DistanceTo(p) ? StartAngle : EndAngle;
        }
    }

    /// <summary>A curve handed out by a boundary representation; it wraps a native curve.</summary>
    public class ExternalCurve3d : Curve3d
    {
        public ExternalCurve3d(Curve3d native) { NativeCurve = native; }
        public bool IsNativeCurve => NativeCurve != null;
        public Curve3d NativeCurve { get; }
        internal override Point3d Eval(double t) => NativeCurve.Eval(t);
        internal override double StartParam => NativeCurve.StartParam;
        internal override double EndParam => NativeCurve.EndParam;
        internal override double ClosestParam(Point3d p) => NativeCurve.ClosestParam(p);
        internal override bool Bounded => NativeCurve.Bounded;
    }

    /// <summary>2d curves are their 3d twins in the plane z = 0.</summary>
    public abstract class Curve2d : Runtime.RXObject
    {
        internal abstract Curve3d In3d { get; }
        internal static Point3d P3(Point2d p) => new Point3d(p.X, p.Y, 0);
        internal static Point2d P2(Point3d p) => new Point2d(p.X, p.Y);
        public Point2d StartPoint => P2(In3d.StartPoint);
        public Point2d EndPoint => P2(In3d.EndPoint);
        public bool IsOn(Point2d p) => In3d.IsOn(P3(p));
        public bool IsOn(Point2d p, Tolerance tol) => In3d.IsOn(P3(p), tol);
        public Point2d[] IntersectWith(Curve2d other) => In3d.IntersectWith(other.In3d)?.Select(P2).ToArray();
    }

    public class LineSegment2d : Curve2d
    {
        private LineSegment3d _seg = new LineSegment3d();
        public LineSegment2d() { }
        public LineSegment2d(Point2d start, Point2d end) { Set(start, end); }
        public LineSegment2d Set(Point2d start, Point2d end) { _seg.Set(P3(start), P3(end)); return this; }
        internal override Curve3d In3d => _seg;
        public double Length => _seg.Length;
        public Point2d MidPoint => P2(_seg.MidPoint);
    }

    public class CircularArc2d : Curve2d
    {
        private readonly CircularArc3d _arc;
        /// <summary>
        /// The arc from start to end; bulgeFlag false: bulge is tan(sweep / 4), negative for clockwise;
        /// bulgeFlag true: bulge is the arc's height over the chord.
        /// </summary>
        public CircularArc2d(Point2d start, Point2d end, double bulge, bool bulgeFlag)
        {
            double d = start.GetDistanceTo(end);
            if (bulgeFlag) bulge = d == 0 ? 0 : 2 * bulge / d;
            if (bulge == 0 || d == 0) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "No arc");
            Vector2d c = start.GetVectorTo(end);
            Point2d mid = start + c * 0.5;
            // the arc's middle point lies bulge * d / 2 to the right of the chord for a positive bulge
            var right = new Vector2d(c.Y, -c.X).GetNormal();
            _arc = new CircularArc3d(P3(start), P3(mid + right * (bulge * d / 2)), P3(end));
        }
        internal override Curve3d In3d => _arc;
        public Point2d Center => P2(_arc.Center);
        public double Radius => _arc.Radius;
    }
}
