/*
 * Represents one straight or arc piece of a polyline as a start point, an end point and a bulge.
 * The bulge is the tangent of a quarter of the arc's included angle: it is negative for clockwise
 * arcs and zero for a line. Constructors read the piece at an index from polyline entities, or
 * build it from geometry curves, points or another segment. Centre, radius, length, area, extents
 * and geometry curves are recomputed from those three values on every access. The Start and End
 * setters keep an arc on its circle by recomputing the bulge, while SetPoints, Move and Flatten
 * change only the points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
    public class PlineSegment
    {
        private Point3d _Start;
        private Point3d _End;
        /// <summary>
        /// Finds the arc's midpoint. From the chord midpoint it steps the sagitta (|Bulge| times
        /// half the chord) at right angles to the chord, turning +90° for a negative bulge and −90°
        /// otherwise. Example: start (0,0), end (2,0) and bulge 1 give angle −90° and height 1, so
        /// (1,−1) on the counterclockwise half circle.
        /// </summary>
        private static Point3d _Mid (Point3d _Start, Point3d _End, double Bulge)
        {
            Point3d PtMid = Points.Mid(_Start, _End);
            double AngToEnd = _Start.GetVectorTo(_End).AngleOnPlane(Angle.WCS);
            double AngToMid = AngToEnd + (Bulge < 0 ? Math.PI * 0.5 : -Math.PI * 0.5);
            double DistChord = _Start.DistanceTo(_End);
            double Height = Math.Abs(Bulge) * (DistChord * 0.5);
            return Points.Polar(PtMid, AngToMid, Height);
        }

        #region New PlineSegment
        /// <summary>
        /// Reads segment nIndex of a polyline entity. For simple or fit-curve 2D polylines, only
        /// simple and spline-control vertices are counted. Counted vertex nIndex gives the start
        /// and the bulge, and the next counted vertex gives the end. An index past the last counted
        /// vertex leaves both points at the origin with bulge 0.
        /// </summary>
        public PlineSegment (Curve oPline, int nIndex)
        {
            Bulge = 0;
            Id = nIndex;
            Polyline2d oPline2d = oPline as Polyline2d;
            if (oPline2d != null && (oPline2d.PolyType == Poly2dType.SimplePoly || oPline2d.PolyType == Poly2dType.FitCurvePoly))
            {
                    Vertex2d oVertex;
                    int nCount = 0;
                    foreach (var Member in oPline2d)
                    {
                        // Enumeration can yield ObjectIds or vertex objects, and ids are opened
                        // for read to reach the vertex.
                        if (Member is ObjectId) oVertex = (Vertex2d)((ObjectId)Member).GetObject(OpenMode.ForRead);
                        else oVertex = (Vertex2d)Member;
                        if (oVertex.VertexType == Vertex2dType.SimpleVertex || oVertex.VertexType == Vertex2dType.SplineControlVertex)
                        {
                            if (nCount == nIndex)
                            {
                                _Start = oVertex.Position;
                                // This provisional end holds for the last vertex: closed polylines
                                // wrap to their start, and open ones give a zero-length segment.
                                _End = oPline2d.Closed ? oPline2d.StartPoint : _Start;
                                Bulge = oVertex.Bulge;
                            }
                            else if (nCount > nIndex)
                            {
                                _End = oVertex.Position;
                                break;
                            }
                            nCount++;
                        }
                    }
            }
            else
            {
                // Other curves are addressed by parameter, with segment nIndex running from
                // parameter nIndex to nIndex + 1. EndParam is rounded to the nearest integer.
                int CurveEndParam = Convert.ToInt32(oPline.EndParam);
                if (nIndex < CurveEndParam)
                {
                    _Start = oPline.GetPointAtParameter(nIndex);
                    _End = oPline.GetPointAtParameter(nIndex + 1);
                }
                else if (nIndex == CurveEndParam)
                {
                    // At the final parameter there is no next point, so closed curves return to
                    // the start point and open ones give a zero-length segment.
                    _Start = oPline.GetPointAtParameter(nIndex);
                    _End = oPline.Closed ? oPline.StartPoint : _Start;

                }
                else
                {
                    // Indices beyond the curve give a zero-length segment at the origin.
                    _Start = new Point3d(0,0,0);
                    _End = _Start;
                }
                // Only lightweight polylines supply a bulge on this path; any other curve keeps
                // bulge 0 and is treated as a straight chord.
                if (oPline is Polyline && nIndex < ((Polyline)oPline).NumberOfVertices) Bulge = ((Polyline)oPline).GetBulgeAt(nIndex);
            }
        }
        /// <summary>
        /// Arcs take their bulge from ArcBulge and lines get 0. Any other curve type leaves both
        /// points at the origin with bulge 0.
        /// </summary>
        public PlineSegment (Curve3d oCurveSeg, int nIndex)
        {
            var oArc = oCurveSeg as CircularArc3d;
            if (oArc != null)
            {
                _Start = oArc.StartPoint;
                _End = oArc.EndPoint;
                Bulge = ArcBulge.GetBulge(oArc);
            }
            else
            {
                var oLine = oCurveSeg as LineSegment3d;
                if (oLine != null)
                {
                    _Start = oLine.StartPoint;
                    _End = oLine.EndPoint;
                    Bulge = 0;
                }
            }
            Id = nIndex;
        }
        public PlineSegment (PlineSegment oSeg)
        {
            Id = oSeg.Id;
            _Start = oSeg.Start;
            _End = oSeg.End;
            Bulge = oSeg.Bulge;
        }
        /// <summary>
        /// Places new end points on the circle of oSeg's arc and recomputes the bulge for the part
        /// between them. A straight oSeg gives a line.
        /// </summary>
        public PlineSegment (Point3d pStart, Point3d pEnd, PlineSegment oSeg, int nIndex = 0)
        {
            Id = nIndex;
            _Start = pStart;
            _End = pEnd;
            Bulge = 0;
            if (oSeg.IsArc) Bulge = ArcBulge.GetBulge(pStart, pEnd, oSeg.Arc3d);
        }
        public PlineSegment (Point3d pStart, Point3d pEnd, double nBulge = 0, int nIndex = 0)
        {
            _Start = pStart;
            _End = pEnd;
            Bulge = nBulge;
            Id = nIndex;
        }
        /// <summary>
        /// Points are placed at Z 0.
        /// </summary>
        public PlineSegment (Point2d pStart, Point2d pEnd, double nBulge = 0, int nIndex = 0)
        {
            _Start = new Point3d(pStart.X, pStart.Y, 0);
            _End = new Point3d(pEnd.X, pEnd.Y, 0);
            Bulge = nBulge;
            Id = nIndex;
        }
        /// <summary>
        /// The bulge comes from the arc through pStart, pMid and pEnd.
        /// </summary>
        public PlineSegment (Point3d pStart, Point3d pEnd, Point3d pMid, int nIndex = 0)
        {
            _Start = pStart;
            _End = pEnd;
            Bulge = ArcBulge.GetBulge(pStart, pMid, pEnd);
            Id = nIndex;
        }
        /// <summary>
        /// The 2D overload lifts all three points to Z 0 before the same computation.
        /// </summary>
        public PlineSegment (Point2d pStart, Point2d pEnd, Point2d pMid, int nIndex = 0)
        {
            Point3d pMid2 = new Point3d(pMid.X, pMid.Y, 0);
            _Start = new Point3d(pStart.X, pStart.Y, 0);
            _End = new Point3d(pEnd.X, pEnd.Y, 0);
            Bulge = ArcBulge.GetBulge(_Start, pMid2, _End);
            Id = nIndex;
        }
        #endregion

        /// <summary>
        /// Zero-length segments return 0, since they have no direction.
        /// </summary>
        public double AngleToEnd { get { return IsZeroLength ? 0 : _Start.GetVectorTo(_End).AngleOnPlane(Angle.WCS); } }
        /// <summary>
        /// Points perpendicular to the chord toward the arc's midpoint side, using the same ±90°
        /// choice as _Mid.
        /// </summary>
        public double AngleToMid { get { return AngleToEnd + (ArcIsClockwise ? Math.PI * 0.5 : -Math.PI * 0.5); } }
        /// <summary>
        /// The included angle is signed like the bulge. Bulge 1 gives π, a half circle, and bulge
        /// −0.5 gives about −1.85 rad.
        /// </summary>
        public double ArcAngle { get { return IsArc ? 4 * Math.Atan(Bulge) : 0; } }
        public bool ArcIsClockwise { get { return Bulge < 0; } }
        public CircularArc2d Arc2d { get { return IsArc ? new CircularArc2d(Points.To2d(_Start), Points.To2d(_End), Bulge, false) : null; } }
        /// <summary>
        /// Built through the start, the computed arc midpoint and the end, so the three-point
        /// circle matches the bulge.
        /// </summary>
        public CircularArc3d Arc3d { get { return IsArc ? new CircularArc3d(_Start, _Mid(_Start, _End, Bulge), _End) : null; } }
        /// <summary>
        /// Area between the arc and its chord, r²(θ − sin θ)/2, using the signed angle, so
        /// clockwise arcs give a negative area. Example: chord 2 and bulge 1 give r 1 and θ π, so
        /// the area is π/2.
        /// </summary>
        public double Area
        {
            get
            {
                if (IsArc)
                {
                    double nRadius = Radius;
                    double nAngle = ArcAngle;
                    return nRadius * nRadius * (nAngle - Math.Sin(nAngle)) * 0.5;
                }
                else return 0;
            }
        }
        public double Bulge { get; set; }
        /// <summary>
        /// The offset from the chord midpoint to the centre is r − h, where h is the sagitta and r
        /// = c²/(8h) + h/2. It is applied away from the arc's midpoint. Example: chord 2 and bulge
        /// 0.5 give h 0.5, r 1.25 and offset 0.75. For |bulge| &gt; 1 the offset is negative, which
        /// puts the centre on the bulge side. Half circles (bulge 1), lines and zero-length
        /// segments return the chord midpoint.
        /// </summary>
        public Point3d Center
        {
            get
            {
                double nChord = ChordLength;
                if (IsArc && Bulge != 1 && nChord > 0)
                {
                    double nBulgeHeight = Math.Abs(Bulge) * (nChord * 0.5);
                    double nOffsetDistance = nChord * nChord / (8 * nBulgeHeight) + nBulgeHeight * 0.5 - nBulgeHeight;
                    return Points.Polar(ChordMid, AngleToMid + Math.PI, nOffsetDistance);
                }
                else return ChordMid;
            }
        }
        public double ChordLength {  get { return _Start.DistanceTo(_End); } }
        public Point3d ChordMid { get { return Points.Mid(_Start, _End); } }
        public Curve2d Curve2d { get { return IsArc ? Arc2d : Line2d; } }
        public Curve3d Curve3d { get { return IsArc ? Arc3d : Line3d; } }
        /// <summary>
        /// Reads the start point's Z. Setting it moves both points to the new Z through Flatten.
        /// </summary>
        public double Elevation { get { return _Start.Z; } set { Flatten (value); } }
        public Point3d End
        {
            get { return _End; }
            set
            {
                // The bulge is computed from the arc on the current points before the new end is
                // stored. Storing the end first would make Arc3d use the wrong circle.
                if (IsArc) Bulge = ArcBulge.GetBulge(_Start, value, Arc3d);
                _End = value;
            }
        }
        public Point2d End2d { get { return Points.To2d(_End); } }
        /// <summary>
        /// Arcs get their box from a temporary Arc entity that is disposed at once. The straight
        /// case uses the box spanning both endpoints.
        /// </summary>
        public Extents3d Extents
        {
            get
            {
                if (IsArc && Length > 0)
                {
                    CircularArc3d oArc = Arc3d;
                    // CircularArc3d angles are measured from its reference vector, while Arc
                    // entity angles are measured from the plane's X axis for that normal. nRef is
                    // the angle between the two and is added to convert.
                    double nRef = Vector3d.XAxis.TransformBy(Matrix3d.PlaneToWorld(oArc.Normal)).GetAngleTo(oArc.ReferenceVector, oArc.Normal);
                    using (Arc arc = new Arc(oArc.Center, oArc.Normal, oArc.Radius, oArc.StartAngle + nRef, oArc.EndAngle + nRef))
                    {
                        return arc.GeometricExtents;
                    }
                }
                else return new Extents3d(new Point3d(Math.Min(_Start.X, _End.X), Math.Min(_Start.Y, _End.Y), Math.Min(_Start.Z, _End.Z)),
                                          new Point3d(Math.Max(_Start.X, _End.X), Math.Max(_Start.Y, _End.Y), Math.Max(_Start.Z, _End.Z)));
            }
        }

        #region Get information about PlineSegment
        public PointOnCurve3d GetClosestPointTo (Point3d ptPoint)
        {
            return Curve3d.GetClosestPointTo(ptPoint);
        }
        public PointOnCurve3d GetClosestPointToProjection (Point3d ptPoint)
        {
            return GetClosestPointToProjection(ptPoint, Angle.WCS.Normal);
        }
        public PointOnCurve3d GetClosestPointToProjection (Point3d ptPoint, Vector3d projectDirection)
        {
            return Curve3d.GetProjectedClosestPointTo(ptPoint, projectDirection);
        }
        /// <summary>
        /// The sagitta is |bulge| times half the chord; chord 2 with bulge 0.5 gives 0.5.
        /// </summary>
        public double Height { get { double nChord = ChordLength; return IsArc && nChord > 0 ? Math.Abs(Bulge) * (nChord * 0.5) : 0; } }
        /// <summary>
        /// Set only by the constructors and SetIndex.
        /// </summary>
        public int Id { get; private set; }
        public bool IsArc { get { return Bulge != 0; } }
        public bool IsZeroLength { get { return ChordLength == 0; } }
        public LineSegment2d Line2d { get { return new LineSegment2d(Points.To2d(_Start), Points.To2d(_End)); } }
        public LineSegment3d Line3d { get { return new LineSegment3d(_Start, _End); } }
        /// <summary>
        /// Arc length is θ·r, with half-angle 2·atan(bulge) and r = (c/2)/sin(half-angle). For
        /// negative bulges both factors are negative, so the result stays positive. Example: chord
        /// 2 and bulge 1 give r 1 and θ π, so the length is π.
        /// </summary>
        public double Length
        {
            get
            {
                double nChord = ChordLength;
                if (IsArc && nChord > 0)
                {
                    double nArcHAlfAngle = Math.Atan(Bulge) * 2;
                    double nArcAngle = nArcHAlfAngle * 2;
                    double nArcRadius = (nChord * 0.5) / Math.Sin(nArcHAlfAngle);
                    return nArcAngle * nArcRadius;
                }
                else return nChord;
            }
        }
        public Point3d Mid { get { return IsArc ? _Mid (_Start, _End, Bulge) : ChordMid; } }
        /// <summary>
        /// Uses the same radius formula as Length, made positive.
        /// </summary>
        public double Radius
        {
            get
            {
                double nChord = ChordLength;
                if (IsArc && nChord > 0)
                {
                    double nArcHAlfAngle = Math.Atan(Bulge) * 2;
                    double nArcAngle = nArcHAlfAngle * 2;
                    return Math.Abs((nChord * 0.5) / Math.Sin(nArcHAlfAngle));
                }
                else return 0;
            }
        }
        public Point3d Start 
        { 
            get 
            { 
                return _Start; 
            } 
            set
            {
                // As with End, the bulge is taken from the arc on the current points before the
                // start changes.
                if (IsArc) Bulge = ArcBulge.GetBulge(value, _End, Arc3d);
                _Start = value;
            }
        }
        public Point2d Start2d { get { return Points.To2d(_Start); } }
        /// <summary>
        /// Builds a list of dotted pairs keyed by integer codes: 10 start, 11 end, 12 centre (arcs
        /// only), 40 length, 42 bulge, 50 angle to end, 70 Id.
        /// </summary>
        public TypedValueCollection AsList()
        {
            TypedValueCollection oList = new TypedValueCollection();
            oList.AddListBegin();
            oList.AddDottedPair(10, Start);
            oList.AddDottedPair(11, End);
            if (IsArc) oList.AddDottedPair(12, Center);
            oList.AddDottedPair(40, Length);
            oList.AddDottedPair(42, Bulge);
            oList.AddDottedPair(50, AngleToEnd);
            oList.AddDottedPair(70, Id);
            oList.AddListEnd();
            return oList;
        }
        /// <summary>
        /// Keeps only the start and the bulge; in a vertex list the following vertex supplies the
        /// end.
        /// </summary>
        public BulgeVertex AsVertex()
        {
            return new BulgeVertex(Start2d, Bulge);
        }
        public PlineSegment Clone()
        {
            return new PlineSegment(this);
        }
        #endregion

        /// <summary>
        /// Compares the points and the bulge in the stored direction only. IsEqualTo also accepts
        /// the reversed segment.
        /// </summary>
        public override bool Equals (object obj)
        {
            bool bRet = false;
            if (obj is PlineSegment)
            {
                PlineSegment oSeg = (PlineSegment)obj;
                bRet = Start.Equals(oSeg.Start) && End.Equals(oSeg.End) && Bulge.Equals(oSeg.Bulge);
            }
            return bRet;
        }
        #region Modify PlineSegment
        /// <summary>
        /// Moves each endpoint to Z = nNewHeight by adding its Z difference, keeping X, Y and the
        /// bulge.
        /// </summary>
        public void Flatten(double nNewHeight = 0)
        {
            _Start = _Start.Add(new Vector3d(0, 0, nNewHeight - _Start.Z));
            _End = _End.Add(new Vector3d(0, 0, nNewHeight - _End.Z));
        }
        #endregion

        /// <summary>
        /// Combines the same three values that Equals compares.
        /// </summary>
        public override int GetHashCode() {return Start.GetHashCode() ^ End.GetHashCode() ^ Bulge.GetHashCode();}

        /// <summary>
        /// Splits the segment into straight chords spanning about nAngDif each. The point count is
        /// |round(ArcAngle / nAngDif)| + 1, so a quarter circle with nAngDif π/8 gives 5 points and
        /// 4 chords. If sampling gives two points or fewer, one chord is returned. A zero-length
        /// segment yields an empty list, and every output segment has Id 0. A zero nAngDif on an
        /// arc makes Convert.ToInt32 throw OverflowException.
        /// </summary>
        public List<PlineSegment> GetSegments(double nAngDif)
        {
            List<PlineSegment> oPlineSegments = new List<PlineSegment>();

            if (!IsZeroLength)
            {
                if (IsArc)
                {

                    int nCount = Math.Abs(Convert.ToInt32(Math.Round(ArcAngle / nAngDif, 0))) + 1;
                    PointOnCurve3d[] points;
                    if (nCount >= 2 && (points = Arc3d.GetSamplePoints(nCount)) != null && points.Length > 2)
                    {
                        for (int i = 0; i < points.Length - 1; i++) oPlineSegments.Add(new PlineSegment(points[i].Point, points[i + 1].Point, 0, 0));
                    }
                    else oPlineSegments.Add(new PlineSegment(_Start, _End, 0, 0));

                }
                else oPlineSegments.Add(new PlineSegment(_Start, _End, 0, 0));
            }

            return oPlineSegments;
        }
        public Point3d[] IntersectWith(LineSegment3d oSeg)
        {
            try
            {
                if (IsArc)
                {
                    // Keeps only the points that Arc3d.IsOn accepts; the null-conditional passes a
                    // null result through.
                    Point3d[] pts = Arc3d.IntersectWith(oSeg)?.Where(p => Arc3d.IsOn(p)).ToArray();
                    if (pts != null && pts.Length >=2)
                    {
                        List<Point3d> ret = new List<Point3d>();

                        foreach (Point3d pt in pts)
                        {
                            // Drops any point within 0.00001 in XY of a point already kept.
                            if (ret.Count == 0 || ret.All(p => Points.To2d(p).GetDistanceTo(Points.To2d(pt)) > 0.00001)) ret.Add(pt);
                        }

                        return ret.ToArray();
                    }

                    // Fewer than two points, or null, are returned without the distance check.
                    return pts;
                }
                else return Line3d.IntersectWith(oSeg);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }
            // An AutoCAD runtime error while intersecting gives null.
            return null;
        }
        /// <summary>
        /// Picks the arc or line overload for each of the four arc and line pairings. An AutoCAD
        /// runtime error gives null.
        /// </summary>
        public Point3d[] IntersectWith(PlineSegment oSeg)
        {
            try
            {
                if (IsArc)
                {
                    if (oSeg.IsArc) return Arc3d.IntersectWith(oSeg.Arc3d);
                    else return Arc3d.IntersectWith(oSeg.Line3d);
                }
                else
                {
                    if (oSeg.IsArc) return oSeg.Arc3d.IntersectWith(Line3d);
                    else return Line3d.IntersectWith(oSeg.Line3d);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Compares under a temporary global tolerance of 0.001 and also accepts the same segment
        /// traced backwards, with ends swapped and bulge negated. The previous Tolerance.Global is
        /// restored before returning. The bulge is compared with double.Equals, so it must match
        /// exactly.
        /// </summary>
        public bool IsEqualTo(PlineSegment oSeg)
        {
            bool bRet;

            Tolerance oTolOriginal = Tolerance.Global;
            Tolerance.Global = new Tolerance(0.001, 0.001);

            bRet = Start.Equals(oSeg.Start) && End.Equals(oSeg.End) && Bulge.Equals(oSeg.Bulge);
            if (!bRet) bRet = Start.Equals(oSeg.End) && End.Equals(oSeg.Start) && Bulge.Equals(-oSeg.Bulge);

            Tolerance.Global = oTolOriginal;
            return bRet;
        }
        public bool IsIntersecting(PlineSegment oSeg)
        {
            // A null result compares as false, so failed or empty intersections count as not
            // intersecting.
            return IntersectWith(oSeg)?.Length > 0;
        }
        public bool IsOn(Point2d ptPoint)
        {
            // Endpoints are accepted first with the default tolerance, then the arc or line test
            // decides.
            if (ptPoint.IsEqualTo(Start2d) || ptPoint.IsEqualTo(End2d)) return true;
            else if (IsArc) return Arc2d.IsOn(ptPoint);
            else return Line2d.IsOn(ptPoint);
        }
        public bool IsOn(Point3d ptPoint)
        {
            // The 3D arc test uses a tight tolerance of 1e-7.
            if (ptPoint.IsEqualTo(_Start) || ptPoint.IsEqualTo(_End)) return true;
            else if (IsArc) return Arc3d.IsOn(ptPoint, new Tolerance(0.0000001, 0.0000001));
            else return Line3d.IsOn(ptPoint);
        }
        public bool MeetsOrdinate (double nY)
        {
            // True when nY lies between the endpoint Y values, inclusive, in either order; the
            // bulge is ignored. Example: Y from 2 to 5 meets 3 and 5 but not 6.
            return Start.Y >= nY && nY >= End.Y || Start.Y <= nY && nY <= End.Y;
        }
        #region Modify PlineSegment
        public void Move (Vector3d oVector)
        {
            _Start = _Start.Add(oVector);
            _End = _End.Add(oVector);
        }
        public void Reverse ()
        {
            // Swaps the ends and negates the bulge so the same arc is traced the other way.
            Point3d Stored = _Start;
            _Start = _End;
            _End = Stored;
            Bulge *= -1;
        }
        internal void SetIndex(int NewId)
        {
            Id = NewId;
        }
        /// <summary>
        /// Unlike the Start and End setters, this leaves the bulge unchanged, so an arc applies its
        /// old bulge to the new chord.
        /// </summary>
        public void SetPoints (Point3d pStart, Point3d pEnd)
        {
            _Start = pStart;
            _End = pEnd;
        }
        #endregion
        public override string ToString()
        {
            return "PlineSegment, Length=" + Length.ToString("0.00") + "; " + 
                                (IsArc ? "IsArc: B(" + Bulge.ToString("0.00") + ") R(" + Radius.ToString("0.00") + ")" : "linear");
        }
    }
}
