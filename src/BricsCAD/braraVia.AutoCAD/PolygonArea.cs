/*
 * Captures a curve as its object id, area, 2D extents and vertex list, either from values passed
 * in or by reading a Curve entity. The value-taking constructors chain into the four-argument one,
 * and the constructors that read an entity all go through Initialize. Equality and hashing use
 * only the object id, so two snapshots of the same curve are equal even if their areas differ.
 */
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace braraVia.AutoCAD
{
    public struct PolygonArea
    {
        public ObjectId Polygon { get; private set; }

        public double Area { get; private set; }

        public Extents2d Extents { get; private set; }

        public Point3dCollection Points { get; private set; }

        public PolygonArea(ObjectId curve, double area) : this(curve, area, new Point3dCollection(), new()) { }

        /// <summary>
        /// The extents are derived from the given points, so the extents and the point list stay
        /// consistent with each other.
        /// </summary>
        public PolygonArea(ObjectId curve, double area, Point3dCollection points) : this(curve, area, points, braraVia.AutoCAD.Points.To2d(braraVia.AutoCAD.Points.Extents(points))) { }

        public PolygonArea(ObjectId curve, double area, Point3dCollection points, Extents2d extents) : this()
        {
            Polygon = curve;
            Area = area;
            Points = points;
            Extents = extents;
        }

        public PolygonArea(Curve curve) : this()
        {
            Initialize(curve);
        }

        public PolygonArea(ObjectId curve) : this()
        {
            using (var trans = curve.Database.TransactionManager.StartTransaction())
            using (var c = trans.GetObject(curve, OpenMode.ForRead) as Curve)
                Initialize(c);
        }

        /// <summary>
        /// Reads within the caller's transaction, which the caller keeps open and owns; the id must
        /// refer to a Curve.
        /// </summary>
        public PolygonArea(ObjectId curve, Transaction trans) : this()
        {
            using (var c = trans.GetObject(curve, OpenMode.ForRead) as Curve)
                Initialize(c);
        }

        private void Initialize(Curve curve)
        {
            Polygon = curve.ObjectId;
            Area = curve.Area;
            Extents = braraVia.AutoCAD.Points.To2d(curve.GeometricExtents);
            Points = Pline.GetPoints(curve, 1d);
            // Needs at least one point. If the last point lies within 0.0005 of the first, the
            // outline counts as closed and the repeated closing point is dropped, so a closed
            // square read as five points keeps four.
            var dist = Points[Points.Count - 1].DistanceTo(Points[0]);
            bool closed = dist < 0.0005;
            if (closed)
                Points.RemoveAt(Points.Count - 1);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            else if (obj.GetType() != typeof(PolygonArea))
                return false;
            else
            {
                ObjectId oId = Polygon;
                return oId.Equals(((PolygonArea)obj).Polygon);
            }
        }

        public override int GetHashCode() { return Polygon.GetHashCode(); }

        public override string ToString()
        {
            if (Polygon.IsNull)
                return base.ToString();
            else
                return $"{Polygon.Handle.Value.ToString("X")}: {Math.Round(Area, 2)}m² ({Points?.Count} Punkte)";
        }
    }
}
