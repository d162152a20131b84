using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using braraVia.Common;

namespace braraVia.AutoCAD
{
    /// <summary>
    /// Static Class to handle 2D and 3D Points.
    /// </summary>
    public static class Points
    {
        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="points">The points to add the additional Points to.</param>
        /// <param name="additionalPoints">The additional points.</param>
        public static void AddRange(this Point2dCollection points, IEnumerable<Point2d> additionalPoints)
        {
            foreach (Point2d pt in additionalPoints)
                points.Add(pt);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="points">The points to add the additional Points to.</param>
        /// <param name="additionalPoints">The additional Points.</param>
        public static void AddRange(this Point2dCollection points, Point2dCollection additionalPoints)
        {
            foreach (Point2d pt in additionalPoints)
                points.Add(pt);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="points">The points to add the additional Points to.</param>
        /// <param name="additionalPoints">The additional points.</param>
        public static void AddRange(this Point3dCollection points, IEnumerable<Point3d> additionalPoints)
        {
            foreach (Point3d pt in additionalPoints)
                points.Add(pt);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="points">The points to add to the additional Points.</param>
        /// <param name="additionalPoints">The additional Points.</param>
        public static void AddRange(this Point3dCollection points, Point3dCollection additionalPoints)
        {
            foreach (Point3d pt in additionalPoints)
                points.Add(pt);
        }

        /// <summary>
        /// Points as list.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>System.Collections.Generic.List&lt;Teigha.Geometry.Point2d&gt;.</returns>
        public static List<Point2d> AsList(this Point2dCollection lstPoints)
        {
            List<Point2d> lstTmpPoints = new List<Point2d>();
            foreach (Point2d pt in lstPoints)
                lstTmpPoints.Add(pt);
            return lstTmpPoints;
        }

        /// <summary>
        /// Points as list.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>System.Collections.Generic.List&lt;Teigha.Geometry.Point3d&gt;.</returns>
        public static List<Point3d> AsList(this Point3dCollection lstPoints)
        {
            List<Point3d> lstTmpPoints = new List<Point3d>();
            foreach (Point3d pt in lstPoints)
                lstTmpPoints.Add(pt);
            return lstTmpPoints;
        }

        /// <summary>
        /// Centers from extents2D.
        /// </summary>
        /// <param name="oExtents">The extents.</param>
        /// <returns>Teigha.Geometry.Point2d.</returns>
        public static Point2d Center2d(this Extents3d oExtents)
        {
            return Points.Mid(oExtents.MinPoint.X, oExtents.MinPoint.Y, oExtents.MaxPoint.X, oExtents.MaxPoint.Y);
        }

        /// <summary>
        /// Centers from extents2D.
        /// </summary>
        /// <param name="oExtents">The extents.</param>
        /// <returns>Teigha.Geometry.Point2d.</returns>
        public static Point2d Center2d(this Extents2d oExtents)
        {
            return Points.Mid(oExtents.MinPoint.X, oExtents.MinPoint.Y, oExtents.MaxPoint.X, oExtents.MaxPoint.Y);
        }

        /// <summary>
        /// Centers from extents3D.
        /// </summary>
        /// <param name="oExtents">The extents.</param>
        /// <returns>Teigha.Geometry.Point3d.</returns>
        public static Point3d Center3d(this Extents3d oExtents)
        {
            return Points.Mid(oExtents.MinPoint.X, oExtents.MinPoint.Y, oExtents.MinPoint.Z, oExtents.MaxPoint.X, oExtents.MaxPoint.Y, oExtents.MaxPoint.Z);
        }

        /// <summary>
        /// Centers from extents3D.
        /// </summary>
        /// <param name="oExtents">The extents.</param>
        /// <returns>Teigha.Geometry.Point3d.</returns>
        public static Point3d Center3d(this Extents2d oExtents)
        {
            Point2d ptMid = Points.Mid(oExtents.MinPoint.X, oExtents.MinPoint.Y, oExtents.MaxPoint.X, oExtents.MaxPoint.Y);
            return new Point3d(ptMid.X, ptMid.Y, 0);
        }

        /// <summary>
        /// Centroid.
        /// </summary>
        /// <param name="points">The list of points to calculate the Centroid from.</param>
        /// <returns>The calculated Centroid.</returns> 
        public static Point2d Centroid(this IEnumerable<Point2d> points)
        {
            // Zero points give the origin, one gives that point, and two give their midpoint,
            // because no area exists to weight.
            if (points.Count() == 0)
                return new Point2d();
            else if (points.Count() == 1)
                return points.First();
            else if (points.Count() == 2)
                return points.Mid();
            else
            {
                // Fan triangulation from the first point: each triangle (p1, p[i], p[i+1]) adds
                // twice its signed area (fTmp) times the sum of its three vertices. Dividing by 3
                // times the summed area gives the area-weighted centroid. Example: square
                // (0,0),(2,0),(2,2),(0,2) gives fTmp 4 and 4, sumX 16 and 16, val 8, so X = 32 /
                // 24 = 1.33… With the signed area ratio the result is (1,1)? No: 4·(0+2+2)=16 and
                // 4·(0+2+0)=8, so sumX 24, and 24/24 = 1.
                int i = 0;
                int num = points.Count();
                double val = 0;
                double sumX = 0;
                double sumY = 0;
                Point2d p1 = points.First();
                for (i = 1; i < num - 1; i++)
                {
                    Point2d p2 = points.ElementAt(i);
                    Point2d p3 = points.ElementAt(i + 1);

                    double fTmp = (p2.X - p1.X) * (p3.Y - p1.Y) - (p3.X - p1.X) * (p2.Y - p1.Y);
                    sumX += fTmp * (p1.X + p2.X + p3.X);
                    sumY += fTmp * (p1.Y + p2.Y + p3.Y);
                    val += fTmp;
                }
                // A total area of zero, as for collinear points, falls through to the plain
                // average of all points.
                if(val != 0)
                {
                    sumX = sumX / (3 * val);
                    sumY = sumY / (3 * val);
                    return new Point2d(sumX, sumY);
                }
            }
            return points.Mid();
        }

        /// <summary>
        /// Centroids the specified points.
        /// </summary>
        /// <param name="points">The points to calculate the centroid from.</param>
        /// <returns>The calculated centroid.</returns> 
        public static Point3d Centroid(this IEnumerable<Point3d> points)
        {
            if (points.Count() == 0)
                return new Point3d();
            else if (points.Count() == 1)
                return points.First();
            else if (points.Count() == 2)
                return points.Mid();
            else
            {
                int i = 0;
                int num = points.Count();
                double val = 0;
                double sumX = 0;
                double sumY = 0;
                // X and Y come from the planar area formula; Z is the plain average of all
                // heights.
                double height = points.Select(p => p.Z).Average();
                Point3d p1 = points.First();
                for (i = 1; i < num - 1; i++)
                {
                    Point3d p2 = points.ElementAt(i);
                    Point3d p3 = points.ElementAt(i + 1);

                    double fTmp = (p2.X - p1.X) * (p3.Y - p1.Y) - (p3.X - p1.X) * (p2.Y - p1.Y);
                    sumX += fTmp * (p1.X + p2.X + p3.X);
                    sumY += fTmp * (p1.Y + p2.Y + p3.Y);
                    val += fTmp;
                }
                if(val != 0)
                {
                    sumX = sumX / (3 * val);
                    sumY = sumY / (3 * val);
                    return new Point3d(sumX, sumY, height);
                }
            }
            return points.Mid();
        }

        /// <summary>
        /// Contains the specified extents.
        /// </summary>
        /// <param name="extents">The extent an Extent to check.</param>
        /// <param name="ptPoint">The point to check.</param>
        /// <returns>
        ///  <c>true</c> if the specified extents contains the point; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(this Extents2d extents, Point2d ptPoint)
        {
            return
                ptPoint.X >= extents.MinPoint.X &&
                ptPoint.X <= extents.MaxPoint.X &&
                ptPoint.Y >= extents.MinPoint.Y &&
                ptPoint.Y <= extents.MaxPoint.Y;
        }

        /// <summary>
        /// Contains the specified extents.
        /// </summary>
        /// <param name="extents">The extent an Extent to check.</param>
        /// <param name="ptPoint">The point to check.</param>
        /// <returns>
        ///  <c>true</c> if the specified extents contains the point; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(this Extents3d extents, Point3d ptPoint)
        {
            return
                ptPoint.X >= extents.MinPoint.X &&
                ptPoint.X <= extents.MaxPoint.X &&
                ptPoint.Y >= extents.MinPoint.Y &&
                ptPoint.Y <= extents.MaxPoint.Y &&
                ptPoint.Z >= extents.MinPoint.Z &&
                ptPoint.Z <= extents.MaxPoint.Z;
        }

        /// <summary>
        /// Contains the specified outer extent.
        /// </summary>
        /// <param name="outer">The outer extent a bounds extent to check.</param>
        /// <param name="inner">The inner extent a smaller extent to check for.</param>
        /// <returns>
        ///  <c>true</c> if the specified outer extent contains the inner extent; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(this Extents2d outer, Extents2d inner)
        {
            return
                inner.MinPoint.X >= outer.MinPoint.X &&
                inner.MaxPoint.X <= outer.MaxPoint.X &&
                inner.MinPoint.Y >= outer.MinPoint.Y &&
                inner.MaxPoint.Y <= outer.MaxPoint.Y;
        }

        /// <summary>
        /// Contains the specified outer extent.
        /// </summary>
        /// <param name="outer">The outer extent a bounds extent to check.</param>
        /// <param name="inner">The inner extent a smaller extent to check for.</param>
        /// <returns>
        ///  <c>true</c> if the specified outer extent contains the inner extent; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(this Extents3d outer, Extents3d inner)
        {
            return
                inner.MinPoint.X >= outer.MinPoint.X &&
                inner.MaxPoint.X <= outer.MaxPoint.X &&
                inner.MinPoint.Y >= outer.MinPoint.Y &&
                inner.MaxPoint.Y <= outer.MaxPoint.Y &&
                inner.MinPoint.Z >= outer.MinPoint.Z &&
                inner.MaxPoint.Z <= outer.MaxPoint.Z;
        }

        /// <summary>
        /// Contains the specified points.
        /// </summary>
        /// <param name="lstPoints">The points to check.</param>
        /// <param name="ptPoint">The point to check for.</param>
        /// <returns>
        ///  <c>true</c> if the specified point is in the list; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(Point2dCollection lstPoints, Point2d ptPoint)
        {
            Point2d P1, P2;
            bool result = false;
            // The input collection itself gets the closing point appended, so the caller's
            // Point2dCollection grows by one element on the first call. An empty collection throws
            // at index 0.
            if (!lstPoints[0].Equals(lstPoints[lstPoints.Count - 1]))
                lstPoints.Add(lstPoints[0]);
            // Two points, even after closing, form no area, so the result stays false.
            if (lstPoints.Count > 2)
            {
                // Starts from the last point, so the first edge examined runs from the closing
                // point to point 0. When the ring is already closed this edge has zero length and
                // adds no crossing, because its two X values are equal.
                Point2d oldPoint = lstPoints[lstPoints.Count - 1];
                for (int i = 0; i < lstPoints.Count; i++)
                {
                    Point2d newPoint = lstPoints[i];
                    if (newPoint.X > oldPoint.X)
                    {
                        P1 = oldPoint;
                        P2 = newPoint;
                    }
                    else
                    {
                        P1 = newPoint;
                        P2 = oldPoint;
                    }
                    // Crossing-number test: the first clause is true only when the point's X lies
                    // in the half-open range (min X, max X] of the edge, so a vertex shared by two
                    // edges is counted once. The second clause decides whether the point lies
                    // below the edge line, P1 being the left end. Both sides are computed in
                    // double precision, so fractional coordinates keep their decimals. Each
                    // crossing flips the result, so an odd count means inside.
                    if (((newPoint.X < ptPoint.X) == (ptPoint.X <= oldPoint.X)) && (ptPoint.Y - P1.Y) * (P2.X - P1.X) < (P2.Y - P1.Y) * (ptPoint.X - P1.X))
                        result = !result;
                    oldPoint = newPoint;
                }
            }
            return result;
        }

        /// <summary>
        /// Contains the specified points.
        /// </summary>
        /// <param name="lstPoints">The points.</param>
        /// <param name="ptPoint">The point to check for.</param>
        /// <returns>
        ///  <c>true</c> if the specified point is in the list; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(IEnumerable<Point2d> lstPoints, Point2d ptPoint)
        {
            Point2d P1, P2;
            List<Point2d> lstTmpPoints = new List<Point2d>(lstPoints);
            bool result = false;
            // The list is copied first, so unlike the Point2dCollection overload the caller's
            // sequence is never changed. An empty sequence still throws here.
            if (!lstTmpPoints[0].Equals(lstTmpPoints[lstTmpPoints.Count - 1]))
                lstTmpPoints.Add(lstTmpPoints[0]);
            if (lstTmpPoints.Count > 2)
            {
                Point2d oldPoint = lstTmpPoints[lstTmpPoints.Count - 1];
                for (int i = 0; i < lstTmpPoints.Count; i++)
                {
                    Point2d newPoint = lstTmpPoints[i];
                    if (newPoint.X > oldPoint.X)
                    {
                        P1 = oldPoint;
                        P2 = newPoint;
                    }
                    else
                    {
                        P1 = newPoint;
                        P2 = oldPoint;
                    }
                    if (((newPoint.X < ptPoint.X) == (ptPoint.X <= oldPoint.X)) && (ptPoint.Y - P1.Y) * (P2.X - P1.X) < (P2.Y - P1.Y) * (ptPoint.X - P1.X))
                        result = !result;
                    oldPoint = newPoint;
                }
            }
            return result;
        }

        /// <summary>
        /// Contains the specified outer Points.
        /// </summary>
        /// <param name="lstOuter">The outer Points.</param>
        /// <param name="lstInner">The inner Points.</param>
        /// <returns>
        ///  <c>true</c> if the specified outer Points contains the inner Points; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(Point2dCollection lstOuter, Point2dCollection lstInner)
        {
            bool result = true;
            // The outer ring is closed in place before the loop, so the per-point calls below find
            // it already closed and append nothing more. An empty inner collection returns true.
            if (!lstOuter[0].Equals(lstOuter[lstOuter.Count - 1]))
                lstOuter.Add(lstOuter[0]);
            for (int i = 0; i < lstInner.Count; i++)
                if (!Contains(lstOuter, lstInner[i]))
                {
                    result = false;
                    break;
                }
            return result;
        }

        /// <summary>
        /// Contains the specified points.
        /// </summary>
        /// <param name="lstPoints">The points to check.</param>
        /// <param name="ptPoint">The point to check for.</param>
        /// <returns>
        ///  <c>true</c> if the specified point is in the list; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(Point3dCollection lstPoints, Point3d ptPoint)
        {
            // Teigha does not support Linq thats why we have to convert the list first
            return Contains(lstPoints.ToArray().ToList(), ptPoint);
        }

        /// <summary>
        /// Contains the specified points.
        /// </summary>
        /// <param name="points">The points to check.</param>
        /// <param name="ptPoint">The point to check for.</param>
        /// <param name="doCheck">if set to <c>true</c> do double check.</param>
        /// <returns>
        ///  <c>true</c> if the specified point is in the list; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(List<Point3d> points, Point3d ptPoint, bool doCheck = true)
        {
            // Winding-number test on X and Y only; Z is ignored apart from the exact-match
            // shortcut below.
            bool bIsInList = false;

            // Line needs to be closed first
            if (doCheck)
                if (points[0].DistanceTo(points[points.Count - 1]) > 0)
                    points.Add(points[0]);

            // Exact equality with a vertex, Z included, counts as inside before any edge
            // arithmetic runs.
            if (points.Contains(ptPoint))
                return true;
            else
            {
                int count = points.Count;
                if (count > 2)
                {
                    int wind = 0;
                    double dx1;
                    double dy1;
                    // dx and dy hold the vector from each vertex to the test point. d is the cross
                    // product of the edge vector with that vector, so its sign tells on which side
                    // of the edge the point lies.
                    double dx2 = ptPoint.X - points[0].X;
                    double dy2 = ptPoint.Y - points[0].Y;
                    double d;
                    for (int i = 0; i < count - 1; i++)
                    {
                        dx1 = dx2;
                        dy1 = dy2;
                        dx2 = ptPoint.X - points[i + 1].X;
                        dy2 = ptPoint.Y - points[i + 1].Y;
                        d = (dx1 - dx2) * dy1 - dx1 * (dy1 - dy2);
                        // A zero cross product means the point is collinear with the edge.
                        // Non-positive products of the deltas then place it between the two ends,
                        // so points on the boundary count as inside.
                        if (d == 0 && dx1 * dx2 <= 0 && dy1 * dy2 <= 0)
                        {
                            return true;
                        }
                        // Only edges that cross the horizontal through the point change the
                        // winding, each by plus or minus one according to direction. A non-zero
                        // total means inside, so parts that overlap themselves also count.
                        if ((dy1 >= 0 && dy2 < 0) || (dy2 >= 0 && dy1 < 0))
                            if (d > 0)
                                wind++;
                            else if (d < 0)
                                wind--;
                    }

                    bIsInList = wind != 0;
                }

                return bIsInList;
            }
        }

        /// <summary>
        /// Contains the specified outer points.
        /// </summary>
        /// <param name="lstOuter">The outer points - the bounds - polygon.</param>
        /// <param name="lstInner">The inner points - the smaller polygon.</param>
        /// <returns>
        ///  <c>true</c> if the specified outer points contains the inner List; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(IEnumerable<Point3d> lstOuter, IEnumerable<Point3d> lstInner)
        {
            // Closes a copy once, so each inner point can be tested with doCheck false and the
            // list is not extended again in every call. An empty inner sequence returns true.
            List<Point3d> lstTmpOuter = new List<Point3d>(lstOuter);

            if (lstTmpOuter[0].DistanceTo(lstTmpOuter[lstTmpOuter.Count - 1]) > 0)
                lstTmpOuter.Add(lstTmpOuter[0]);

            int count = lstInner.Count();
            for (int i = 0; i < count; i++)
                if (!Contains(lstTmpOuter, lstInner.ElementAt(i), false))
                {
                    return false;
                }
            return true;
        }

        /// <summary>
        /// Contains by segment.
        /// </summary>
        /// <param name="lstPoints">The polygon list to check.</param>
        /// <param name="ptPoint">The point to check for.</param>
        /// <param name="oLine">The line.</param>
        /// <returns>
        ///  <c>true</c> if the specified point is in polygon; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsBySegment(Point2dCollection lstPoints, Point2d ptPoint, LineSegment2d oLine)
        {
            var bContains = false;
            // Exact vertex match counts as inside before any intersection is computed.
            if (lstPoints.Contains(ptPoint))
                return true;
            else
            {
                if (lstPoints.Count > 2)
                {
                    // Closes the caller's collection in place, as in Contains.
                    if (!lstPoints[0].Equals(lstPoints[lstPoints.Count - 1]))
                        lstPoints.Add(lstPoints[0]);

                    // When no ray is given, a horizontal segment is built from the point to 1 unit
                    // left of the polygon's minimum X, so it always ends outside the polygon. Only
                    // a segment created here is disposed at the end; a segment supplied by the
                    // caller is left alone.
                    bool bRecreateLine = oLine == null;
                    if (bRecreateLine)
                        oLine = new LineSegment2d(ptPoint, new Point2d(Extents(lstPoints).MinPoint.X - 1, ptPoint.Y));

                    var oLineBoundary = new LineSegment2d();
                    Point2dCollection lstIntersections = new Point2dCollection();
                    for (int nCurrent = 0; nCurrent < (lstPoints.Count - 1); nCurrent++)
                    {
                        oLineBoundary.Set(lstPoints[nCurrent], lstPoints[nCurrent + 1]);
                        var pt = oLine.IntersectWith(oLineBoundary);
                        // Only the first intersection of each boundary edge is used, and
                        // duplicates are dropped. A ray through a vertex therefore counts the two
                        // touching edges once, which can flip the parity.
                        if (pt != null && pt.Length != 0)
                            if (!lstIntersections.Contains(pt[0]))
                                lstIntersections.Add(pt[0]);
                    }

                    // An odd number of distinct crossings means the point lies inside.
                    bContains = !braraVia.Common.Convert.IsEven(lstIntersections.Count);
                    oLineBoundary.Dispose();
                    oLineBoundary = null;

                    if (bRecreateLine)
                    {
                        oLine.Dispose();
                        oLine = null;
                    }
                }
                return bContains;
            }
        }

        /// <summary>
        /// Contains by segment.
        /// </summary>
        /// <param name="lstOuter">The polygon.</param>
        /// <param name="lstInner">The list of points.</param>
        /// <returns>
        ///  <c>true</c> if the specified L is contained; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsBySegment(Point2dCollection lstOuter, Point2dCollection lstInner)
        {
            var bContains = true;
            // With two or fewer outer points, or no inner points, the answer is true without any
            // test.
            if (lstOuter.Count > 2 && lstInner.Count > 0)
            {
                // The ray start lies 1 unit below and to the left of the outer extents, so it is
                // outside the polygon. Each inner point then gets a diagonal ray instead of a
                // horizontal one.
                var ptCheck = Extents(lstOuter).MinPoint.Add(new Vector2d(-1, -1));
                var oLine = new LineSegment2d();
                foreach (Point2d ptPoint in lstInner)
                {
                    // The same segment is reused for every inner point; it is passed in as the
                    // ray, so the callee does not dispose it.
                    oLine.Set(ptCheck, ptPoint);
                    if (!ContainsBySegment(lstOuter, ptPoint, oLine))
                    {
                        bContains = false;
                        break;
                    }
                }
            }
            return bContains;
        }

        /// <summary>
        /// Contains by segment.
        /// </summary>
        /// <param name="lstPoints">The line.</param>
        /// <param name="ptPoint">The pt point.</param>
        /// <param name="oLine">The o line.</param>
        /// <returns>
        ///  <c>true</c> if the specified pt point contains point by segment; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsBySegment(Point3dCollection lstPoints, Point3d ptPoint, LineSegment3d oLine)
        {
            var bContains = false;
            if (lstPoints.Contains(ptPoint))
                return true;
            else
            {
                if (lstPoints.Count > 2)
                {
                    // Closes the caller's collection in place, as in the 2D overload.
                    if (!lstPoints[0].Equals(lstPoints[lstPoints.Count - 1]))
                        lstPoints.Add(lstPoints[0]);

                    bool bRecreateLine = oLine == null;
                    if (bRecreateLine)
                        oLine = new LineSegment3d(ptPoint, new Point3d(Extents(lstPoints).MinPoint.X - 1, ptPoint.Y, ptPoint.Z));

                    var oLineBoundary = new LineSegment3d();
                    Point3dCollection lstIntersections = new Point3dCollection();
                    for (int nCurrent = 0; nCurrent < (lstPoints.Count - 1); nCurrent++)
                    {
                        oLineBoundary.Set(lstPoints[nCurrent], lstPoints[nCurrent + 1]);
                        var pt = oLine.IntersectWith(oLineBoundary);
                        if (pt != null && pt.Length != 0)
                            if (!lstIntersections.Contains(pt[0]))
                                lstIntersections.Add(pt[0]);
                    }

                    bContains = !braraVia.Common.Convert.IsEven(lstIntersections.Count);
                    oLineBoundary.Dispose();
                    oLineBoundary = null;

                    if (bRecreateLine)
                    {
                        oLine.Dispose();
                        oLine = null;
                    }
                }
                return bContains;
            }
        }

        /// <summary>
        /// Contains by segment.
        /// </summary>
        /// <param name="lstOuter">The LST outer.</param>
        /// <param name="lstInner">The LST inner.</param>
        /// <returns>
        ///  <c>true</c> if segment contains L3d the specified LST outer; otherwise, <c>false</c>.
        /// </returns>
        public static bool ContainsBySegment(Point3dCollection lstOuter, Point3dCollection lstInner)
        {
            var bContains = true;
            if (lstOuter.Count > 2 && lstInner.Count > 0)
            {
                // Offset only in X and Y; the Z of the minimum corner is kept for the ray start.
                var ptCheck = Extents(lstOuter).MinPoint.Add(new Vector3d(-1, -1, 0));
                var oLine = new LineSegment3d();
                foreach (Point3d ptPoint in lstInner)
                {
                    oLine.Set(ptCheck, ptPoint);
                    if (!ContainsBySegment(lstOuter, ptPoint, oLine))
                    {
                        bContains = false;
                        break;
                    }
                }
            }
            return bContains;
        }

        /// <summary>
        /// Encloses the specified point.
        /// </summary>
        /// <param name="points">The polygon.</param>
        /// <param name="point">The point to check.</param>
        /// <returns>
        ///  <c>true</c> if [contains] [the specified points]; otherwise, <c>false</c>.
        /// </returns>
        public static bool Encloses(this Point2dCollection points, Point2d point)
        {
            bool result = false;
            // j trails i, so the edge from the last point back to the first is included without
            // the ring being closed.
            int j = points.Count - 1;
            for (int i = 0; i < points.Count; i++)
            {
                // Even-odd ray cast to the left. The strict and non-strict comparisons make each
                // edge's Y range half-open, so a vertex at exactly the point's Y is counted for
                // only one of its two edges. Horizontal edges never pass this test, which keeps
                // the division below from having a zero denominator.
                if ((points[i].Y < point.Y && points[j].Y >= point.Y)
                || (points[j].Y < point.Y && points[i].Y >= point.Y))
                {
                    // X of the edge at the point's Y, by linear interpolation. For example, edge
                    // (0,0)-(2,4) at Y 2 gives X 1. The crossing counts when it lies strictly left
                    // of the point.
                    if ((points[i].X + (point.Y - points[i].Y) / (points[j].Y - points[i].Y) * (points[j].X - points[i].X)) < point.X)
                    {
                        result = !result;
                    }
                }
                j = i;
            }

            return result;
        }

        /// <summary>
        /// Encloses the specified points.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="point">The point.</param>
        /// <returns>
        /// return true or false
        /// </returns>
        public static bool Encloses(this IEnumerable<Point2d> points, Point2d point)
        {
            bool result = false;
            // Count and ElementAt enumerate the sequence again on every call, so cost grows with
            // the square of the point count for sequences that are not lists.
            int j = points.Count() - 1;
            for (int i = 0; i < points.Count(); i++)
            {
                if ((points.ElementAt(i).Y < point.Y && points.ElementAt(j).Y >= point.Y)
                || (points.ElementAt(j).Y < point.Y && points.ElementAt(i).Y >= point.Y))
                {
                    if ((points.ElementAt(i).X + (point.Y - points.ElementAt(i).Y) / (points.ElementAt(j).Y - points.ElementAt(i).Y) * (points.ElementAt(j).X - points.ElementAt(i).X)) < point.X)
                    {
                        result = !result;
                    }
                }
                j = i;
            }

            return result;
        }

        /// <summary>
        /// Encloses the specified point.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="point">The point.</param>
        /// <returns>
        /// return true or false
        /// </returns>
        public static bool Encloses(this Point3dCollection points, Point3d point)
        {
            bool result = false;
            int j = points.Count - 1;
            // Same test as the 2D overloads; Z plays no part.
            for (int i = 0; i < points.Count; i++)
            {
                if ((points[i].Y < point.Y && points[j].Y >= point.Y)
                || (points[j].Y < point.Y && points[i].Y >= point.Y))
                {
                    if ((points[i].X + (point.Y - points[i].Y) / (points[j].Y - points[i].Y) * (points[j].X - points[i].X)) < point.X)
                    {
                        result = !result;
                    }
                }
                j = i;
            }

            return result;
        }

        /// <summary>
        /// Encloses the specified point.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="point">The point.</param>
        /// <returns>return true or false</returns>
        public static bool Encloses(this IEnumerable<Point3d> points, Point3d point)
        {
            bool result = false;
            int j = points.Count() - 1;
            for (int i = 0; i < points.Count(); i++)
            {
                if ((points.ElementAt(i).Y < point.Y && points.ElementAt(j).Y >= point.Y)
                || (points.ElementAt(j).Y < point.Y && points.ElementAt(i).Y >= point.Y))
                {
                    if ((points.ElementAt(i).X + (point.Y - points.ElementAt(i).Y) / (points.ElementAt(j).Y - points.ElementAt(i).Y) * (points.ElementAt(j).X - points.ElementAt(i).X)) < point.X)
                    {
                        result = !result;
                    }
                }
                j = i;
            }

            return result;
        }

        /// <summary>
        /// Get Extents2D from List of Points.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>The calculated Extents2D.</returns>
        public static Extents2d Extents(this Point2dCollection lstPoints)
        {
            // Zero points give a default Extents2d, and one point gives a zero-size extent at that
            // point.
            if (lstPoints.Count > 1)
            {
                List<double> LstX = new List<double>();
                List<double> LstY = new List<double>();

                foreach (Point2d pt in lstPoints)
                {
                    LstX.Add(pt.X);
                    LstY.Add(pt.Y);
                }

                return new Extents2d(new Point2d(LstX.Min(), LstY.Min()), new Point2d(LstX.Max(), LstY.Max()));
            }
            else if (lstPoints.Count == 1)
                return new Extents2d(lstPoints[0], lstPoints[0]);
            else
                return new Extents2d();
        }

        /// <summary>
        /// Get Extents2D from List of Points.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>The calculated Extents2D.</returns>
        public static Extents2d Extents(this IEnumerable<Point2d> lstPoints)
        {
            if (lstPoints.Count() > 1)
            {
                List<double> LstX = new List<double>();
                List<double> LstY = new List<double>();

                foreach (Point2d pt in lstPoints)
                {
                    LstX.Add(pt.X);
                    LstY.Add(pt.Y);
                }

                return new Extents2d(new Point2d(LstX.Min(), LstY.Min()), new Point2d(LstX.Max(), LstY.Max()));
            }
            else if (lstPoints.Count() == 1)
                return new Extents2d(lstPoints.ElementAt(0), lstPoints.ElementAt(0));
            else
                return new Extents2d();
        }

        /// <summary>
        /// Get Extents3D from List of Points.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>
        /// the calculated extents3d
        /// </returns>
        public static Extents3d Extents(this Point3dCollection lstPoints)
        {
            if (lstPoints.Count > 1)
            {
                List<double> LstX = new List<double>();
                List<double> LstY = new List<double>();
                List<double> LstZ = new List<double>();

                foreach (Point3d pt in lstPoints)
                {
                    LstX.Add(pt.X);
                    LstY.Add(pt.Y);
                    LstZ.Add(pt.Z);
                }

                return new Extents3d(new Point3d(LstX.Min(), LstY.Min(), LstZ.Min()), new Point3d(LstX.Max(), LstY.Max(), LstZ.Max()));
            }
            else if (lstPoints.Count == 1)
                return new Extents3d(lstPoints[0], lstPoints[0]);
            else
                return new Extents3d();
        }

        /// <summary>
        /// Get Extents3D from List of Points.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>
        /// the calculated extents3d
        /// </returns>
        public static Extents3d Extents(this IEnumerable<Point3d> lstPoints)
        {
            if (lstPoints.Count() > 1)
            {
                List<double> LstX = new List<double>();
                List<double> LstY = new List<double>();
                List<double> LstZ = new List<double>();

                foreach (Point3d pt in lstPoints)
                {
                    LstX.Add(pt.X);
                    LstY.Add(pt.Y);
                    LstZ.Add(pt.Z);
                }

                return new Extents3d(new Point3d(LstX.Min(), LstY.Min(), LstZ.Min()), new Point3d(LstX.Max(), LstY.Max(), LstZ.Max()));
            }
            else if (lstPoints.Count() == 1)
                return new Extents3d(lstPoints.ElementAt(0), lstPoints.ElementAt(0));
            else
                return new Extents3d();
        }

        /// <summary>
        /// Flattens the specified z.
        /// </summary>
        /// <param name="ptPoint">The pt point.</param>
        /// <returns>Teigha.Geometry.Point3d.</returns>
        public static Point3d Flatten(this Point3d ptPoint)
        {
            return new Point3d(ptPoint.X, ptPoint.Y, 0);
        }

        /// <summary>
        /// Calculates the Height of the Extents.
        /// </summary>
        /// <param name="oExt">The extent.</param>
        /// <returns>The Height of the extent.</returns>
        public static double Height(this Extents2d oExt)
        { return oExt.MaxPoint.Y - oExt.MinPoint.Y; }

        /// <summary>
        /// Calculates the Height of the extents.
        /// </summary>
        /// <param name="oExt">The extent.</param>
        /// <returns>
        /// The Height of the extent.
        /// </returns>
        public static double Height(this Extents3d oExt)
        { return oExt.MaxPoint.Y - oExt.MinPoint.Y; }

        /// <summary>
        /// Returns a point that is insidae the 2D list of points.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>Teigha.Geometry.Point2d.</returns>
        public static Point2d Innerpoint(this IEnumerable<Point2d> points)
        {
            Point2d cen;
            // Fewer than three points enclose no area, so the average is used. For a polygon the
            // centroid is kept when it lies inside; a concave shape can put it outside.
            if (points.Count() == 0)
                return new Point2d();
            else if (points.Count() < 3)
                return points.Mid();
            else
            {
                cen = points.Centroid();
                if (!Contains(points, cen))
                {
                    // Ray ends lie 1 unit beyond the bounding box on every side, so each of these
                    // rays from the centroid leaves the polygon. Their ends run around the box in
                    // eight directions, though one target appears twice.
                    double cenX = points.Min(p => p.X) - 1;
                    double cenX2 = points.Average(p => p.X);
                    double cenXMax = points.Max(p => p.X) + 1;
                    double cenY = points.Min(p => p.Y) - 1;
                    double cenY2 = points.Average(p => p.Y);
                    double cenYMax = points.Max(p => p.Y) + 1;

                    // Segments are value types, so two equal rays would collide as dictionary
                    // keys; Add then throws on the repeated key.
                    Dictionary<LineSegment2d, List<Point2d>> lstLines = new Dictionary<LineSegment2d, List<Point2d>>();
                    List<LineSegment2d> lstTmpLines = new List<LineSegment2d>();
                    lstTmpLines.Add(new LineSegment2d(cen, new Point2d(cenX, cenY)));
                    lstTmpLines.Add(new LineSegment2d(cen, new Point2d(cenX, cenY2)));
                    lstTmpLines.Add(new LineSegment2d(cen, new Point2d(cenX, cenYMax)));
                    lstTmpLines.Add(new LineSegment2d(cen, new Point2d(cenX2, cenYMax)));
                    lstTmpLines.Add(new LineSegment2d(cen, new Point2d(cenXMax, cenYMax)));
                    lstTmpLines.Add(new LineSegment2d(cen, new Point2d(cenXMax, cenYMax)));
                    lstTmpLines.Add(new LineSegment2d(cen, new Point2d(cenXMax, cenY2)));
                    lstTmpLines.Add(new LineSegment2d(cen, new Point2d(cenXMax, cenY)));
                    lstTmpLines.Add(new LineSegment2d(cen, new Point2d(cenX2, cenY)));
                    foreach (LineSegment2d ln in lstTmpLines)
                    {
                        lstLines.Add(ln, new List<Point2d>());
                    }
                    List<Point2d> tmpPoints = new List<Point2d>(points);
                    // Closes a copy so the loop also tests the edge from last point back to first.
                    if (tmpPoints.Last().GetDistanceTo(tmpPoints.First()) > 0)
                        tmpPoints.Add(tmpPoints.First());
                    for (int i = 0; i < tmpPoints.Count - 1; i++)
                    {
                        LineSegment2d bnd = new LineSegment2d(tmpPoints[i], tmpPoints[i + 1]);
                        foreach (LineSegment2d ln in lstLines.Keys)
                        {
                            var pt = ln.IntersectWith(bnd);
                            // Only the first intersection of each edge with a ray is stored, and
                            // exact duplicates are skipped.
                            if (pt != null && pt.Length != 0)
                                if (!lstLines[ln].Contains(pt[0]))
                                    lstLines[ln].Add(pt[0]);
                        }
                    }

                    List<LineSegment2d> lstPossB = new List<LineSegment2d>();
                    foreach (var ln in lstLines)
                    {
                        // Sorting hits by distance from the centroid makes neighbours in the list
                        // consecutive crossings along the ray, so each pair bounds one chord of
                        // the ray.
                        ln.Value.Sort((Point2d a, Point2d b) =>
                        {
                            return cen.GetDistanceTo(a).CompareTo(cen.GetDistanceTo(b));
                        });
                        for (int i = 0; i < ln.Value.Count - 1; i++)
                        {
                            var ptInner = Mid(ln.Value[i], ln.Value[i + 1]);
                            // A chord is kept only when its midpoint is inside, so chords that run
                            // outside the polygon are dropped.
                            if (Contains(points, ptInner))
                                lstPossB.Add(new LineSegment2d(ln.Value[i], ln.Value[i + 1]));
                        }
                    }
                    // Longest inside chord first; its midpoint becomes the result, which tends to
                    // sit well away from the edges. If no chord qualifies, the centroid outside
                    // the polygon is returned.
                    if (lstPossB.Count > 1)
                        lstPossB.Sort((LineSegment2d a, LineSegment2d b) =>
                        {
                            return b.Length.CompareTo(a.Length);
                        });
                    if(lstPossB.Count > 0)
                        cen = lstPossB[0].MidPoint;
                }
            }
            return cen;
        }

        /// <summary>
        /// Returns a point that is insidae the 2D list of points.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>Teigha.Geometry.Point3d.</returns>
        public static Point3d Innerpoint(this IEnumerable<Point3d> points)
        {
            Point3d cen;
            if (points.Count() == 0)
                return new Point3d();
            else if (points.Count() < 3)
                return points.Mid();
            else
            {
                cen = points.Centroid();
                // Each Contains call gets a new list, because doCheck true closes that list in
                // place.
                if (!Contains(points.ToList(), cen, true))
                {
                    double cenX = points.Min(p => p.X) - 1;
                    double cenX2 = points.Average(p => p.X);
                    double cenXMax = points.Max(p => p.X) + 1;
                    double cenY = points.Min(p => p.Y) - 1;
                    double cenY2 = points.Average(p => p.Y);
                    double cenYMax = points.Max(p => p.Y) + 1;

                    Dictionary<LineSegment3d, List<Point3d>> lstLines = new Dictionary<LineSegment3d, List<Point3d>>();
                    List<LineSegment3d> lstTmpLines = new List<LineSegment3d>();
                    // Ray ends are placed at the centroid's averaged height, so the rays stay
                    // level with it.
                    lstTmpLines.Add(new LineSegment3d(cen, new Point3d(cenX, cenY, cen.Z)));
                    lstTmpLines.Add(new LineSegment3d(cen, new Point3d(cenX, cenY2, cen.Z)));
                    lstTmpLines.Add(new LineSegment3d(cen, new Point3d(cenX, cenYMax, cen.Z)));
                    lstTmpLines.Add(new LineSegment3d(cen, new Point3d(cenX2, cenYMax, cen.Z)));
                    lstTmpLines.Add(new LineSegment3d(cen, new Point3d(cenXMax, cenYMax, cen.Z)));
                    lstTmpLines.Add(new LineSegment3d(cen, new Point3d(cenXMax, cenYMax, cen.Z)));
                    lstTmpLines.Add(new LineSegment3d(cen, new Point3d(cenXMax, cenY2, cen.Z)));
                    lstTmpLines.Add(new LineSegment3d(cen, new Point3d(cenXMax, cenY, cen.Z)));
                    lstTmpLines.Add(new LineSegment3d(cen, new Point3d(cenX2, cenY, cen.Z)));
                    foreach (LineSegment3d ln in lstTmpLines)
                    {
                        lstLines.Add(ln, new List<Point3d>());
                    }
                    List<Point3d> tmpPoints = new List<Point3d>(points);
                    if (tmpPoints.Last().DistanceTo(tmpPoints.First()) > 0)
                        tmpPoints.Add(tmpPoints.First());
                    for (int i = 0; i < tmpPoints.Count - 1; i++)
                    {
                        LineSegment3d bnd = new LineSegment3d(tmpPoints[i], tmpPoints[i + 1]);
                        foreach (LineSegment3d ln in lstLines.Keys)
                        {
                            var pt = ln.IntersectWith(bnd);
                            if (pt != null && pt.Length != 0)
                                if (!lstLines[ln].Contains(pt[0]))
                                    lstLines[ln].Add(pt[0]);
                        }
                    }

                    List<LineSegment3d> lstPossB = new List<LineSegment3d>();
                    foreach (var ln in lstLines)
                    {
                        ln.Value.Sort((Point3d a, Point3d b) =>
                        {
                            return cen.DistanceTo(a).CompareTo(cen.DistanceTo(b));
                        });
                        for (int i = 0; i < ln.Value.Count - 1; i++)
                        {
                            var ptInner = Mid(ln.Value[i], ln.Value[i + 1]);
                            if (Contains(points.ToList(), ptInner, true))
                                lstPossB.Add(new LineSegment3d(ln.Value[i], ln.Value[i + 1]));
                        }
                    }
                    if (lstPossB.Count > 1)
                        lstPossB.Sort((LineSegment3d a, LineSegment3d b) =>
                        {
                            return b.Length.CompareTo(a.Length);
                        });
                    if(lstPossB.Count > 0)
                        cen = lstPossB[0].MidPoint;
                }
            }
            return cen;
        }

        /// <summary>
        /// Determines whether is clockwise the specified points.
        /// </summary>
        /// <param name="lstPoints">The points to check.</param>
        /// <returns>
        /// true or false
        /// </returns>
        public static bool IsClockwise(Point2d[] lstPoints)
        {
            // Sum of cross products over all edges, including the closing edge from the last point
            // to the first. The sign is reversed from the usual shoelace formula, so a positive
            // sum means clockwise. Example: (0,0),(0,1),(1,1) gives 0 + 1 + 0 = 1, so clockwise. A
            // repeated closing point adds a zero term. An empty input throws.
            int n = lstPoints.Length - 1;
            double sum = 0;
            for (int i = 0; i < n; i++)
                sum += (lstPoints[i].Y * lstPoints[i + 1].X) - (lstPoints[i].X * lstPoints[i + 1].Y);
            sum += (lstPoints[n].Y * lstPoints[0].X - lstPoints[n].X * lstPoints[0].Y);
            return sum > 0;
        }

        /// <summary>
        /// Determines whether is clockwise the specified points.
        /// </summary>
        /// <param name="lstPoints">The points to check.</param>
        /// <returns>
        /// true or false
        /// </returns>
        public static bool IsClockwise(List<Point2d> lstPoints)
        {
            int n = lstPoints.Count - 1;
            double sum = 0;
            for (int i = 0; i < n; i++)
                sum += (lstPoints[i].Y * lstPoints[i + 1].X) - (lstPoints[i].X * lstPoints[i + 1].Y);
            sum += (lstPoints[n].Y * lstPoints[0].X - lstPoints[n].X * lstPoints[0].Y);
            return sum > 0;
        }

        /// <summary>
        /// Determines whether is clockwise the specified points.
        /// </summary>
        /// <param name="lstPoints">The points to check.</param>
        /// <returns>
        /// true or false
        /// </returns>
        public static bool IsClockwise(Point2dCollection lstPoints)
        {
            int n = lstPoints.Count - 1;
            double sum = 0;
            for (int i = 0; i < n; i++)
                sum += (lstPoints[i].Y * lstPoints[i + 1].X) - (lstPoints[i].X * lstPoints[i + 1].Y);
            sum += (lstPoints[n].Y * lstPoints[0].X - lstPoints[n].X * lstPoints[0].Y);
            return sum > 0;
        }

        /// <summary>
        /// Determines whether is clockwise the specified points.
        /// </summary>
        /// <param name="lstPoints">The points to check.</param>
        /// <returns>
        /// true or false
        /// </returns>
        public static bool IsClockwise(Point3d[] lstPoints)
        {
            // Uses X and Y only; Z does not affect the orientation.
            int n = lstPoints.Length - 1;
            double sum = 0;
            for (int i = 0; i < n; i++)
                sum += (lstPoints[i].Y * lstPoints[i + 1].X) - (lstPoints[i].X * lstPoints[i + 1].Y);
            sum += (lstPoints[n].Y * lstPoints[0].X - lstPoints[n].X * lstPoints[0].Y);
            return sum > 0;
        }

        /// <summary>
        /// Determines whether is clockwise the specified points.
        /// </summary>
        /// <param name="lstPoints">The points to check.</param>
        /// <returns>
        /// true or false
        /// </returns>
        public static bool IsClockwise(List<Point3d> lstPoints)
        {
            int n = lstPoints.Count - 1;
            double sum = 0;
            for (int i = 0; i < n; i++)
                sum += (lstPoints[i].Y * lstPoints[i + 1].X) - (lstPoints[i].X * lstPoints[i + 1].Y);
            sum += (lstPoints[n].Y * lstPoints[0].X - lstPoints[n].X * lstPoints[0].Y);
            return sum > 0;
        }

        /// <summary>
        /// Determines whether is clockwise the specified points.
        /// </summary>
        /// <param name="lstPoints">The points to check.</param>
        /// <returns>
        /// true or false
        /// </returns>
        public static bool IsClockwise(Point3dCollection lstPoints)
        {
            int n = lstPoints.Count - 1;
            double sum = 0;
            for (int i = 0; i < n; i++)
                sum += (lstPoints[i].Y * lstPoints[i + 1].X) - (lstPoints[i].X * lstPoints[i + 1].Y);
            sum += (lstPoints[n].Y * lstPoints[0].X - lstPoints[n].X * lstPoints[0].Y);
            return sum > 0;
        }

        /// <summary>
        /// Gets the mid Point from list of points.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>The calculated Point.</returns>
        public static Point2d Mid(this Point2dCollection lstPoints)
        {
            double sumX = 0;
            double sumY = 0;
            int count = lstPoints.Count;

            foreach (Point2d pt in lstPoints)
            {
                sumX += pt.X;
                sumY += pt.Y;
            }
            // An empty collection divides by zero and yields NaN coordinates instead of throwing.
            return new Point2d((sumX / count), (sumY / count));
        }

        /// <summary>
        /// Gets the mid Point from List of points.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>The calculated Point.</returns>
        public static Point2d Mid(this IEnumerable<Point2d> lstPoints)
        {
            // Average throws on an empty sequence.
            return new Point2d(lstPoints.Select(p => p.X).Average(), lstPoints.Select(p => p.Y).Average());
        }

        /// <summary>
        /// Gets the mid.
        /// </summary>
        /// <param name="ptP1">The 1st point.</param>
        /// <param name="ptP2">The 2nd point.</param>
        public static Point2d Mid(Point2d ptP1, Point2d ptP2)
        {
            return new Point2d((ptP1.X + ptP2.X) * 0.5, (ptP1.Y + ptP2.Y) * 0.5);
        }

        /// <summary>
        /// Gets the mid.
        /// </summary>
        /// <param name="xMin">The Min X value.</param>
        /// <param name="yMin">The Min Y value.</param>
        /// <param name="xMax">The MAX X value.</param>
        /// <param name="yMax">The MAX Y value.</param>
        /// <returns>The mid Point.</returns>
        public static Point2d Mid(double xMin, double yMin, double xMax, double yMax)
        {
            return new Point2d((xMin + xMax) * 0.5, (yMin + yMax) * 0.5);
        }

        /// <summary>
        /// Gets the mid Point from List of points.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>The calculated Point.</returns>
        public static Point3d Mid(this Point3dCollection lstPoints)
        {
            double sumX = 0;
            double sumY = 0;
            double sumZ = 0;
            int count = lstPoints.Count;

            foreach (Point3d pt in lstPoints)
            {
                sumX += pt.X;
                sumY += pt.Y;
                sumZ += pt.Z;
            }
            return new Point3d((sumX / count), (sumY / count), (sumZ / count));
        }

        /// <summary>
        /// Gets the mid Point from List of points.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>The calculated Point.</returns>
        public static Point3d Mid(this IEnumerable<Point3d> lstPoints)
        {
            return new Point3d(lstPoints.Select(p => p.X).Average(), lstPoints.Select(p => p.Y).Average(), lstPoints.Select(p => p.Z).Average());
        }

        /// <summary>
        /// Gets the mid.
        /// </summary>
        /// <param name="ptP1">The 1st point.</param>
        /// <param name="ptP2">The 2nd point.</param>
        public static Point3d Mid(Point3d ptP1, Point3d ptP2)
        {
            return new Point3d((ptP1.X + ptP2.X) * 0.5, (ptP1.Y + ptP2.Y) * 0.5, (ptP1.Z + ptP2.Z) * 0.5);
        }

        /// <summary>
        /// Gets the mid.
        /// </summary>
        /// <param name="xMin">The Min X value.</param>
        /// <param name="yMin">The Min Y value.</param>
        /// <param name="zMin">The Min Z value.</param>
        /// <param name="xMax">The MAX X value.</param>
        /// <param name="yMax">The MAX Y value.</param>
        /// <param name="zMax">The MAX Z value.</param>
        /// <returns>The mid Point.</returns>
        public static Point3d Mid(double xMin, double yMin, double zMin, double xMax, double yMax, double zMax)
        {
            return new Point3d((xMin + xMax) * 0.5, (yMin + yMax) * 0.5, (zMin + zMax) * 0.5);
        }

        /// <summary>
        /// Nearest.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <param name="ptPoint">The point to find the nearest points of.</param>
        /// <returns>
        /// the nearest point
        /// </returns>
        public static Point2d Nearest(Point2dCollection lstPoints, Point2d ptPoint)
        {
            // Throws on an empty collection. On equal distances the earlier point is kept, because
            // the test is strictly less.
            Point2d ptReturn = lstPoints[0];
            foreach (Point2d pt in lstPoints)
                if (pt.GetDistanceTo(ptPoint) < ptReturn.GetDistanceTo(ptPoint))
                    ptReturn = pt;
            return ptReturn;
        }

        /// <summary>
        /// Nearest.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <param name="ptPoint">The point.</param>
        /// <returns>
        /// the nearest point
        /// </returns>
        public static Point3d Nearest(Point3dCollection lstPoints, Point3d ptPoint)
        {
            Point3d ptReturn = lstPoints[0];
            foreach (Point3d pt in lstPoints)
                if (pt.DistanceTo(ptPoint) < ptReturn.DistanceTo(ptPoint))
                    ptReturn = pt;
            return ptReturn;
        }

        /// <summary>
        /// Polars.
        /// </summary>
        /// <param name="ptBase">The base point.</param>
        /// <param name="reaAngle">The real angle.</param>
        /// <param name="reaDistance">The real distance.</param>
        /// <returns>
        /// the new Point
        /// </returns>
        public static Point2d Polar(Point2d ptBase, double reaAngle, double reaDistance)
        {
            // The angle is in radians, measured counter-clockwise from the positive X axis.
            // Example: angle π/2 and distance 2 from (1,1) give (1,3).
            return new Point2d(ptBase.X + reaDistance * Math.Cos(reaAngle), ptBase.Y + reaDistance * Math.Sin(reaAngle));
        }

        /// <summary>
        /// Polar.
        /// </summary>
        /// <param name="ptBase">The base point.</param>
        /// <param name="reaAngle">The real angle.</param>
        /// <param name="reaDistance">The real distance.</param>
        /// <returns>
        /// the new Point
        /// </returns>
        public static Point3d Polar(Point3d ptBase, double reaAngle, double reaDistance)
        {
            // Moves only in the XY plane; Z is kept.
            return new Point3d(ptBase.X + reaDistance * Math.Cos(reaAngle), ptBase.Y + reaDistance * Math.Sin(reaAngle), ptBase.Z);
        }

        /// <summary>
        /// Shows the as cross.
        /// </summary>
        /// <param name="ptPoint">The point to show with a cross.</param>
        /// <param name="nCol">Color of the n.</param>
        /// <param name="nSize">Size of the n.</param>
        public static void ShowAsCross(Point2d ptPoint, int nCol = 1, double nSize = 1)
        {
            GrDraw.ShowCross(ptPoint, nCol, nSize);
        }

        /// <summary>
        /// Shows the as cross.
        /// </summary>
        /// <param name="oPoints">The o points to show with a cross.</param>
        /// <param name="nCol">Color of the n.</param>
        /// <param name="nSize">Size of the n.</param>
        public static void ShowAsCross(Point2dCollection oPoints, int nCol = 1, double nSize = 1)
        {
            foreach (Point2d pt in oPoints)
                ShowAsCross(pt, nCol, nSize);
        }

        /// <summary>
        /// Shows the as cross.
        /// </summary>
        /// <param name="ptPoint">The pt point to show with a cross.</param>
        /// <param name="nCol">Color of the n.</param>
        /// <param name="nSize">Size of the n.</param>
        public static void ShowAsCross(Point3d ptPoint, int nCol = 1, double nSize = 1)
        {
            GrDraw.ShowCross(ptPoint, nCol, nSize);
        }

        /// <summary>
        /// Shows the as cross.
        /// </summary>
        /// <param name="oPoints">The points to show with a cross.</param>
        /// <param name="nCol">Color of the n.</param>
        /// <param name="nSize">Size of the n.</param>
        public static void ShowAsCross(Point3dCollection oPoints, int nCol = 1, double nSize = 1)
        {
            foreach (Point3d pt in oPoints)
                ShowAsCross(pt, nCol, nSize);
        }

        /// <summary>
        /// To 2d.
        /// </summary>
        /// <param name="oPoint">The point to convert to 2d.</param>
        /// <returns>
        /// return 2d version of passed point
        /// </returns>
        public static Point2d To2d(this Point3d oPoint)
        {
            return new Point2d(oPoint.X, oPoint.Y);
        }

        /// <summary>
        /// Create a 2d version from a 3d extents.
        /// </summary>
        /// <param name="extents">The exents to convert ot 2d.</param>
        /// <returns>
        /// the converted 2d extents
        /// </returns>
        public static Extents2d To2d(this Extents3d extents)
        {
            return new Extents2d(To2d(extents.MinPoint), To2d(extents.MaxPoint));
        }

        /// <summary>
        /// To 2d.
        /// </summary>
        /// <param name="lstPoints">The pt points.</param>
        /// <returns>
        /// the converted list as Point2dCollection
        /// </returns>
        public static Point2dCollection To2d(Point3dCollection lstPoints)
        { return new Point2dCollection(lstPoints.Cast<Point3d>().Select(p => To2d(p)).ToArray()); }

        /// <summary>
        /// To 3d.
        /// </summary>
        /// <param name="oPoint">The point to convert ot 3d.</param>
        /// <param name="nNewHeight">The new height.</param>
        /// <returns>
        /// the converted 3d Point
        /// </returns>
        public static Point3d To3d(this Point2d oPoint, double nNewHeight = 0D)
        {
            return new Point3d(oPoint.X, oPoint.Y, nNewHeight);
        }

        /// <summary>
        /// To 3d.
        /// </summary>
        /// <param name="lstPoints">The list of 2d points.</param>
        /// <param name="nNewHeight">The new height.</param>
        /// <returns>
        /// the converted 3d list
        /// </returns>
        public static Point3dCollection To3d(Point2dCollection lstPoints, double nNewHeight = 0D)
        { return new Point3dCollection(lstPoints.Cast<Point2d>().Select(p => To3d(p, nNewHeight)).ToArray()); }

        /// <summary>
        /// To array3d.
        /// </summary>
        /// <param name="lstPoints">The list of points.</param>
        /// <returns>
        /// The points as array.
        /// </returns>
        public static Point3d[] ToArray(this Point3dCollection lstPoints)
        {
            Point3d[] lstReturn = new Point3d[lstPoints.Count];
            // Copying into a plain array allows LINQ on the result.
            lstPoints.CopyTo(lstReturn, 0);
            return lstReturn;
        }

        /// <summary>
        /// Converts string to 2D Point
        /// </summary>
        /// <param name="strPoint">Input String in Format 1 2 (Example "1.021 50.123")</param>
        /// <returns>The converted 2D Point.</returns>
        public static Point2d ToPoint2d(this string strPoint)
        {
            string strSep = " ";
            // Semicolon wins over comma, and comma over space. "1,5;2,5" therefore splits into
            // "1,5" and "2,5", which the invariant culture parses as 15 and 25, because it treats
            // the comma as a group separator.
            if (strPoint.Contains(";"))
                strSep = ";";
            else if (strPoint.Contains(","))
                strSep = ",";

            string[] lstValues = strPoint.Split(new[] { strSep }, StringSplitOptions.RemoveEmptyEntries);

            // A third value is accepted and ignored. A value that fails to parse becomes 0 without
            // any error. Any other number of values returns the origin.
            if (lstValues.Length == 3 || lstValues.Length == 2)
            {
                double x;
                double.TryParse(lstValues[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out x);
                double y;
                double.TryParse(lstValues[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out y);
                return new Point2d(x, y);
            }
            else
                return new Point2d();
        }

        /// <summary>
        /// Converts string to 3D Point
        /// </summary>
        /// <param name="strPoint">Input String in Format 1 2 (Example "1.021 50.123")</param>
        /// <returns>The converted 3D Point.</returns>
        public static Point3d ToPoint3d(this string strPoint)
        {
            string strSep = " ";
            if (strPoint.Contains(";"))
                strSep = ";";
            else if (strPoint.Contains(","))
                strSep = ",";

            string[] lstValues = strPoint.Split(new[] { strSep }, StringSplitOptions.RemoveEmptyEntries);

            // Exactly three values are needed; two-value input returns the origin.
            if (lstValues.Length == 3)
            {
                double x;
                double.TryParse(lstValues[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out x);
                double y;
                double.TryParse(lstValues[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out y);
                double z;
                double.TryParse(lstValues[2], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out z);
                return new Point3d(x, y, z);
            }
            else
                return new Point3d();
        }

        /// <summary>
        /// Calculates the Width of the Extents.
        /// </summary>
        /// <param name="oExt">The extent.</param>
        /// <returns>The Width of the extent.</returns>
        public static double Width(this Extents2d oExt)
        { return oExt.MaxPoint.X - oExt.MinPoint.X; }

        /// <summary>
        /// Calculates the Width of the extents.
        /// </summary>
        /// <param name="oExt">The extent.</param>
        /// <returns>
        /// The Width of the extent.
        /// </returns>
        public static double Width(this Extents3d oExt)
        { return oExt.MaxPoint.X - oExt.MinPoint.X; }
    }
}
