/*
 * Converts AutoCAD curves (lightweight, 2D and 3D polylines, circles, lines, arcs, ellipses,
 * splines) and aligned or rotated dimensions, as well as plain point lists, into an ordered list
 * of PlineSegment items, each holding start, end, bulge and an index Id. Read overloads fill the
 * list and record the source type, object id and layer. Curves that have no bulge data of their
 * own are sampled into points by Divide. Properties compute metrics such as area, orientation,
 * closure, doubled points and self-intersections from the current segments on every access, and
 * nothing is cached. Methods turn the list back into a Polyline or typed-value list, draw it into
 * model space, cut a section between two points (optionally picked on screen with transient
 * graphics), and split or merge collections; many of them rely on segment Ids matching list
 * positions, which ReIndex restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using braraVia.Common;
using braraVia.SelraTix;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Conv = braraVia.Common.Convert;
using braraVia.Forms;

namespace braraVia.AutoCAD {
    /// <summary>
    /// Inherits List&lt;PlineSegment&gt;, so the base Add, Insert, Remove and indexer stay
    /// available; those calls do not renumber Ids, so callers that later use IndexOf, FindNext,
    /// FindPrev, IsNeighbour or GetSegments should call ReIndex after editing.
    /// </summary>
    public class PlineSegmentCollection : List<PlineSegment> {

        /// <summary>
        /// Kind of object the segments were built from; None unless a Read overload or a point-list
        /// constructor sets it.
        /// </summary>
        private PlineSegmentSourceType _BornBy;
        /// <summary>
        /// Object id of the source entity; the curve constructors set it before Read, and Read sets
        /// it again, while point-list and region-built collections keep ObjectId.Null.
        /// </summary>
        private ObjectId _Source;
        /// <summary>
        /// Layer name copied from the source entity by each Read overload; stays empty for
        /// collections built from points, regions or other collections.
        /// </summary>
        private string _Layer;

        #region Shared functions

        /// <summary>
        /// DXF class names that Applicable accepts; a fresh array is built on each access.
        /// Dimensions are not in this list even though constructors accept AlignedDimension and
        /// RotatedDimension directly.
        /// </summary>
        private static string[] Classes { get { return new string[]{"AcDbPolyline", "AcDb2dPolyline", "AcDb3dPolyline", 
        "AcDbCircle", "AcDbLine", "AcDbArc", "AcDbEllipse", "AcDbSpline" }; } }
        #region Divide

        /// <summary>
        /// Divisor: Validates having chords (intersect line between vertex pairs) longer than the given
        /// tolerance distance from the original (touching the original curve).
        /// If not, cuts given segment into two smaller parts (parked at middle point), then tries again to these smaller pieces
        /// (recursive method).
        /// Then it removes doublette points due to using the below algorithm (because the neighbors of an already split
        /// point were built around a different mid point... due to the recursive process).
        /// </summary>
        /// <param name="oCurve"></param>
        /// <returns></returns>
        private static Point3dCollection Divide(Curve oCurve, int nNumParts) {
            // Both tolerances come from the drawing's cleanup settings: the chord ratio drives
            // refinement, the deviation drives the later thinning pass.
            CleanupSettings oSettings = CleanupSettings.FromDwg;
            var nToleranceDeviation = oSettings.TolaranceDeviation;
            var nToleranceChordToSpline = oSettings.ToleranceChordToSpline;

            // Curve length measured as the distance at the end parameter, used as the upper limit
            // of the even sampling below.
            var nDistance = oCurve.GetDistanceAtParameter(oCurve.EndParam);
            // Initial sample spacing is a tenth of the length divided by nNumParts; for length 100
            // and nNumParts 4 the width is 2.5, giving samples at 0, 2.5 … 97.5 (40 points) before
            // the end point is appended.
            var nWidth = nDistance * (0.1 / nNumParts);
            double nStart = 0;
            Point3dCollection lstPoints = new Point3dCollection();
            // The do-while always adds the start point, even for a zero-length curve where the
            // loop then stops at once.
            do {
                lstPoints.Add(oCurve.GetPointAtDist(nStart));
                nStart += nWidth;
            } while (nStart < nDistance);
            // The last sample is the start point on closed curves so the list wraps around, and
            // the end point on open ones.
            if (oCurve.Closed)
                lstPoints.Add(oCurve.StartPoint);
            else
                lstPoints.Add(oCurve.EndPoint);

            #region build points list (populate mid points if geometry fits tolerance sufficientibly)

            // lstTemp collects the refined point sequence; each pair contributes its start and any
            // inserted points, never its end.
            Point3dCollection lstTemp = new Point3dCollection();
            // Walk every consecutive pair of evenly spaced samples and decide whether its chord is
            // close enough to the curve.
            for (int i = 0; i < lstPoints.Count - 1; i++) {
                var ptPoint1 = lstPoints[i];
                var ptPoint2 = lstPoints[i + 1];
                nWidth = ptPoint1.DistanceTo(ptPoint2);
                // Coincident pairs are skipped completely, so neither of their points is copied
                // here; the shared point comes back from the neighbouring pair.
                if (nWidth > 0) {
                    var ptMid = Points.Mid(ptPoint1, ptPoint2);
                    var ptRealMid = oCurve.GetClosestPointTo(ptMid, false);
                    // The deviation is the gap between the chord midpoint and the nearest curve
                    // point, compared against the chord length times the ratio; with a chord of 2
                    // and a ratio of 0.01, a gap of 0.02 or more triggers refinement.
                    if (ptMid.DistanceTo(ptRealMid) >= nWidth * nToleranceChordToSpline) {
                        #region Original algorithmus

                        // Iterative refinement: each pass replaces every chord that still deviates
                        // by two chords through the curve point nearest its midpoint, and passes
                        // repeat until one pass finds no deviating chord.
                        bool wasIntersecting = true;
                        var lstOld = new List<Point3d>();
                        var lstNew = new List<Point3d>();
                        lstOld.Add(ptPoint1);
                        lstOld.Add(ptPoint2);
                        while (wasIntersecting) {
                            lstNew.Clear();
                            wasIntersecting = false;
                            // Only the start of each chord and the inserted curve point go into
                            // lstNew; the end of the whole sub-range is appended after
                            // deduplication below.
                            for (var k = 0; k < lstOld.Count - 1; k++) {
                                ptPoint1 = lstOld[k];
                                ptPoint2 = lstOld[k + 1];
                                nWidth = ptPoint1.DistanceTo(ptPoint2);
                                if (nWidth > 0) {
                                    ptMid = Points.Mid(ptPoint1, ptPoint2);
                                    ptRealMid = oCurve.GetClosestPointTo(ptMid, false);
                                    if (ptMid.DistanceTo(ptRealMid) >= nWidth * nToleranceChordToSpline) {
                                        lstNew.Add(ptPoint1);
                                        lstNew.Add(ptRealMid);
                                        wasIntersecting = true;
                                    } else
                                        lstNew.Add(ptPoint1);
                                }
                            }
                            // Rebuild lstOld from lstNew, dropping points that coincide with the
                            // previously kept one, so the next pass works on distinct points.
                            lstOld.Clear();
                            lstOld.Add(lstNew[0]);
                            foreach (var ptPoint in lstNew)
                                if (ptPoint.DistanceTo(lstOld[lstOld.Count - 1]) > 0)
                                    lstOld.Add(ptPoint);
                            // ptPoint2 still holds the end of the last chord handled in this pass,
                            // which closes the sub-range again.
                            lstOld.Add(ptPoint2);
                        }
                        // The refined sub-range includes its end point, which is also the start of
                        // the next pair; that repeat is removed by the dedup loop below.
                        lstOld.ForEach(ptPoint => lstTemp.Add(ptPoint));

                        #endregion
                    } else
                        lstTemp.Add(ptPoint1);
                }
            }
            // Compact the refined list, keeping a point only when it differs from the last kept
            // one.
            lstPoints.Clear();
            lstPoints.Add(lstTemp[0]);
            for (int i = 1; i < lstTemp.Count; i++)
                if (lstPoints[lstPoints.Count - 1].DistanceTo(lstTemp[i]) > 0)
                    lstPoints.Add(lstTemp[i]);
            // Open curves must end exactly at the curve end, which can be missing when the final
            // sample pair was skipped as coincident.
            if (!oCurve.Closed)
                if (lstPoints[lstPoints.Count - 1].DistanceTo(oCurve.EndPoint) > 0)
                    lstPoints.Add(oCurve.EndPoint);

            #endregion

            #region Delete as many double pointe as possible

            // Thinning pass: a middle point is removed when it lies closer than the tolerance to
            // the midpoint of its two neighbours; (0,0),(1,0.0001),(2,0) with tolerance 0.001
            // loses the middle point, while collinear (0,0),(1,0),(3,0) keeps it because the
            // midpoint (1.5,0) is 0.5 away.
            if (nToleranceDeviation > 0) {
                // On closed curves the neighbour indices wrap, so the last point is tested against
                // the last-but-one and the first point.
                if (oCurve.Closed) {
                    for (int j = 0; j < lstPoints.Count; j++) {
                        int k = j + 1;
                        int l = j + 2;
                        if (j == lstPoints.Count - 1) {
                            k = 0;
                            l = 1;
                        } else if (j == lstPoints.Count - 2)
                            l = 0;
                        if (Points.Mid(lstPoints[j], lstPoints[l]).DistanceTo(lstPoints[k]) < nToleranceDeviation) {
                            lstPoints.RemoveAt(k);
                            // After a removal j is stepped back so the same point is tested again
                            // against its new neighbour.
                            j--;
                        }
                    }
                } else {
                    // On open curves the first and last points are never removed, only interior
                    // ones.
                    for (int j = 0; j < lstPoints.Count - 2; j++)
                        if (Points.Mid(lstPoints[j], lstPoints[j + 2]).DistanceTo(lstPoints[j + 1]) < nToleranceDeviation) {
                            lstPoints.RemoveAt(j + 1);
                            j--;
                        }
                }
            }

            #endregion

            return lstPoints;
        }
        #endregion
        /// <summary>
        /// Dispatches on the runtime type; any curve type not listed adds no segments and leaves
        /// BornBy at None. Dimensions are not curves and are read through their own overloads.
        /// </summary>
        private void Read(Curve oCurve) {
            if (oCurve is Polyline)
                Read(oCurve as Polyline);
            else if (oCurve is Polyline2d)
                Read(oCurve as Polyline2d);
            else if (oCurve is Polyline3d)
                Read(oCurve as Polyline3d);
            else if (oCurve is Circle)
                Read(oCurve as Circle);
            else if (oCurve is Line)
                Read(oCurve as Line);
            else if (oCurve is Arc)
                Read(oCurve as Arc);
            else if (oCurve is Ellipse)
                Read(oCurve as Ellipse);
            else if (oCurve is Spline)
                Read(oCurve as Spline);
        }
        /// <summary>
        /// Vertex readers first add each vertex as a zero-length segment (start equals end); this
        /// pass sets every end to the next vertex, so vertices A, B, C give A-B, B-C, C-C, and the
        /// last segment then becomes C-A on closed polylines or is removed on open ones. It assumes
        /// the list holds only that polyline's vertices and at least one of them.
        /// </summary>
        private void FinalizeOldPoly(Curve oCurve) {
            #region Finish old Poly => set bulges

            for (int i = 0; i < LastIndex; i++) {
                PlineSegment oSeg = this[i];
                oSeg.SetPoints(oSeg.Start, this[i + 1].Start);
            }
            if (oCurve.Closed) {
                PlineSegment oSeg = this[LastIndex];
                oSeg.SetPoints(oSeg.Start, this[0].Start);
            } else
                RemoveAt(LastIndex);

            #endregion
        }
        /// <summary>
        /// A single arc becomes one segment whose bulge is derived from the arc by ArcBulge.
        /// </summary>
        private void Read(Arc oArc) {
            _BornBy = PlineSegmentSourceType.FromArc;
            _Source = oArc.ObjectId;
            _Layer = oArc.Layer;
            Add(new PlineSegment(oArc.StartPoint, oArc.EndPoint, ArcBulge.GetBulge(oArc), 0));
        }
        /// <summary>
        /// An ellipse is sampled with nNumParts 4, so the initial spacing is a fortieth of its
        /// length, and every chord gets a bulge computed by ArcBulge against the ellipse so the
        /// arcs follow its curvature.
        /// </summary>
        private void Read(Ellipse oEllipse) {
            _BornBy = PlineSegmentSourceType.FromEllipse;
            _Source = oEllipse.ObjectId;
            _Layer = oEllipse.Layer;
            Point3dCollection lstPoints = Divide(oEllipse, 4);
            // For a closed ellipse, drops the final sample. The closing segment added below
            // reconnects the last remaining point to the first.
            if (oEllipse.Closed)
                lstPoints.RemoveAt(lstPoints.Count - 1);
            // Chords are numbered by their position in the sampled list.
            for (int i = 0; i < lstPoints.Count - 1; i++)
                Add(new PlineSegment(lstPoints[i], lstPoints[i + 1], ArcBulge.GetBulge(lstPoints[i], lstPoints[i + 1], oEllipse), i));
            if (oEllipse.Closed)
                Add(new PlineSegment(lstPoints[lstPoints.Count - 1], lstPoints[0], ArcBulge.GetBulge(lstPoints[lstPoints.Count - 1], lstPoints[0], oEllipse), lstPoints.Count));
        }
        /// <summary>
        /// Sampling density follows the spline's control-point count, or its fit-point count when
        /// there are no control points; with 8 control points the initial spacing is length / 80.
        /// </summary>
        private void Read(Spline oSpline) {
            _BornBy = PlineSegmentSourceType.FromSpline;
            _Source = oSpline.ObjectId;
            _Layer = oSpline.Layer;
            int nPts = oSpline.NumControlPoints;
            if (nPts == 0)
                nPts = oSpline.NumFitPoints;
            Point3dCollection lstPoints = Divide(oSpline, nPts);
            // Spline chords are straight (bulge 0), so the curvature is carried only by the
            // density of points that Divide returns.
            for (int i = 0; i < lstPoints.Count - 1; i++)
                Add(new PlineSegment(lstPoints[i], lstPoints[i + 1], 0, i));
            // A closed spline gets one more segment linking the last sample back to the first.
            if (oSpline.Closed)
                Add(new PlineSegment(lstPoints[lstPoints.Count - 1], lstPoints[0], 0, lstPoints.Count));
        }
        /// <summary>
        /// A line maps to exactly one straight segment with Id 0.
        /// </summary>
        private void Read(Line oLine) {
            _BornBy = PlineSegmentSourceType.FromLine;
            _Source = oLine.ObjectId;
            _Layer = oLine.Layer;
            Add(new PlineSegment(oLine.StartPoint, oLine.EndPoint, 0, 0));
        }
        /// <summary>
        /// The segment is placed on the dimension line: DimLinePoint is projected onto the line
        /// through both extension-line points and the offset vector shifts both points; with points
        /// (0,0), (10,0) and DimLinePoint (5,3) the offset is (0,3) and the segment runs
        /// (0,3)-(10,3).
        /// </summary>
        private void Read(AlignedDimension oDim) {
            _BornBy = PlineSegmentSourceType.FromDimension;
            _Source = oDim.ObjectId;
            _Layer = oDim.Layer;
            Line3d oLine = new Line3d(oDim.XLine1Point, oDim.XLine2Point);
            PointOnCurve3d oPoint = oLine.GetClosestPointTo(oDim.DimLinePoint);
            Vector3d oDiff = oPoint.Point.GetVectorTo(oDim.DimLinePoint);
            Add(new PlineSegment(oDim.XLine1Point + oDiff, oDim.XLine2Point + oDiff, 0, 0));
        }
        /// <summary>
        /// Same construction as for aligned dimensions: the offset is taken perpendicular to the
        /// line through the two extension points, and the rotation angle of the dimension is not
        /// read.
        /// </summary>
        private void Read(RotatedDimension oDim) {
            _BornBy = PlineSegmentSourceType.FromDimension;
            _Source = oDim.ObjectId;
            _Layer = oDim.Layer;
            Line3d oLine = new Line3d(oDim.XLine1Point, oDim.XLine2Point);
            PointOnCurve3d oPoint = oLine.GetClosestPointTo(oDim.DimLinePoint);
            Vector3d oDiff = oPoint.Point.GetVectorTo(oDim.DimLinePoint);
            Add(new PlineSegment(oDim.XLine1Point + oDiff, oDim.XLine2Point + oDiff, 0, 0));
        }
        /// <summary>
        /// Vertices are read inside a transaction on the polyline's database; each becomes a
        /// zero-length segment carrying its bulge, and FinalizeOldPoly connects them at the end. Z
        /// of every point is replaced by the polyline's Elevation.
        /// </summary>
        private void Read(Polyline2d oPoly) {
            _BornBy = PlineSegmentSourceType.From2dPolyline;
            _Source = oPoly.ObjectId;
            _Layer = oPoly.Layer;
            Poly2dType nType = oPoly.PolyType;
            double nElevation = oPoly.Elevation;
            var id = 0;
            var _tranHandler = new TransactionHandler(_tr => {
                Vertex2d oVertex;
                if (nType == Poly2dType.SimplePoly) {
                    // Enumerating the polyline can yield either ObjectIds or vertex objects, so
                    // both forms are handled.
                    foreach (object oObj in oPoly) {
                        if (oObj is ObjectId)
                            oVertex = _tr.GetObject((ObjectId)oObj, OpenMode.ForRead) as Vertex2d;
                        else
                            oVertex = oObj as Vertex2d;
                        // Only X and Y of the vertex position are kept; Z comes from the polyline
                        // elevation read before the transaction.
                        Point3d pt = new Point3d(oVertex.Position.X, oVertex.Position.Y, nElevation);
                        Add(new PlineSegment(pt, pt, oVertex.Bulge, id));
                        oVertex.Dispose();
                        id++;
                    }
                } else if (nType == Poly2dType.FitCurvePoly) {
                    foreach (object oObj in oPoly) {
                        if (oObj is ObjectId)
                            oVertex = _tr.GetObject((ObjectId)oObj, OpenMode.ForRead) as Vertex2d;
                        else
                            oVertex = oObj as Vertex2d;
                        Point3d pt = new Point3d(oVertex.Position.X, oVertex.Position.Y, nElevation);
                        if (oVertex.VertexType == Vertex2dType.CurveFitVertex || oVertex.VertexType == Vertex2dType.SimpleVertex) {
                            Add(new PlineSegment(pt, pt, oVertex.Bulge, id));
                            id++;
                        }
                        oVertex.Dispose();
                    }
                } else if (nType == Poly2dType.CubicSplinePoly || nType == Poly2dType.QuadSplinePoly) {
                    // nRow counts processed vertices and is only used to build the error text in
                    // the catch block.
                    int nRow = 0;
                    try {
                        foreach (object oObj in oPoly) {
                            nRow++;
                            if (oObj is ObjectId)
                                oVertex = _tr.GetObject((ObjectId)oObj, OpenMode.ForRead) as Vertex2d;
                            else
                                oVertex = oObj as Vertex2d;
                            Point3d pt = new Point3d(oVertex.Position.X, oVertex.Position.Y, nElevation);
                            double nBulge = oVertex.Bulge;
                            if (oVertex.VertexType == Vertex2dType.CurveFitVertex || oVertex.VertexType == Vertex2dType.SplineFitVertex) {
                                var nCount = Count;
                                if (nCount > 0) {
                                    var oSeg = this[nCount - 1];
                                    // A vertex at exactly the same position as the previous kept
                                    // one does not add a segment; it only overwrites that
                                    // segment's bulge.
                                    if (oSeg.Start.DistanceTo(pt) == 0) {
                                        oSeg.Bulge = nBulge;
                                        this[nCount - 1] = oSeg;
                                    } else {
                                        Add(new PlineSegment(pt, pt, nBulge, id));
                                        id++;
                                    }
                                } else {
                                    Add(new PlineSegment(pt, pt, nBulge, id));
                                    id++;
                                }
                            }
                            oVertex.Dispose();
                        }
                    } catch (Autodesk.AutoCAD.Runtime.Exception ex) {
                        string sInfo = "Fehler bei Subentity " + nRow.ToString() + "\n" + ex.Message;
                    }
                }
                // FinalizeOldPoly runs inside the transaction, after all vertices of every branch
                // have been collected.
                FinalizeOldPoly(oPoly);
            });
            try {
                TransactionHelper.RunIn(oPoly.Database, _tranHandler);
            } catch (Autodesk.AutoCAD.Runtime.Exception ex) {
                string sInfo = ex.Message;
            }
        }
        /// <summary>
        /// 3D polylines are read like 2D ones but carry no bulges: simple polylines keep every
        /// vertex, all other types keep only fit vertices, and FinalizeOldPoly then links them.
        /// </summary>
        private void Read(Polyline3d oPoly) {
            _BornBy = PlineSegmentSourceType.From3dPolyline;
            _Source = oPoly.ObjectId;
            _Layer = oPoly.Layer;
            Poly3dType nType = oPoly.PolyType;
            var id = 0;
            try {
                TransactionHelper.RunIn(oPoly.Database, _tr => {
                    PolylineVertex3d oVertex;
                    // For simple 3D polylines the full vertex position, including Z, becomes the
                    // segment point.
                    if (nType == Poly3dType.SimplePoly) {
                        foreach (object oObj in oPoly) {
                            if (oObj is ObjectId)
                                oVertex = _tr.GetObject((ObjectId)oObj, OpenMode.ForRead) as PolylineVertex3d;
                            else
                                oVertex = oObj as PolylineVertex3d;
                            Add(new PlineSegment(oVertex.Position, oVertex.Position, 0, id));
                            oVertex.Dispose();
                            id++;
                        }
                    } else {
                        foreach (object oObj in oPoly) {
                            if (oObj is ObjectId)
                                oVertex = _tr.GetObject((ObjectId)oObj, OpenMode.ForRead) as PolylineVertex3d;
                            else
                                oVertex = oObj as PolylineVertex3d;
                            // Non-simple 3D polylines keep only fit vertices, so the generated
                            // curve points form the straight chords.
                            if (oVertex.VertexType == Vertex3dType.FitVertex) {
                                Add(new PlineSegment(oVertex.Position, oVertex.Position, 0, id));
                                id++;
                            }
                        }
                    }
                    FinalizeOldPoly(oPoly);
                });
            } catch (System.Exception ex) {
                string sInfo = ex.Message;
            }
        }
        /// <summary>
        /// A circle becomes four quarter arcs through the points at 0°, 90°, 180° and 270° around
        /// the centre, numbered 0 to 3.
        /// </summary>
        private void Read(Circle oCircle) {
            _BornBy = PlineSegmentSourceType.FromCircle;
            _Source = oCircle.ObjectId;
            _Layer = oCircle.Layer;
            double nRadius = oCircle.Radius;
            Point3d oCenter = oCircle.Center;
            var ptR = Points.Polar(oCenter, 0, nRadius);
            var ptL = Points.Polar(oCenter, Math.PI / 2, nRadius);
            var ptO = Points.Polar(oCenter, Math.PI, nRadius);
            var ptU = Points.Polar(oCenter, Math.PI * 1.5, nRadius);
            // Bulge is the tangent of a quarter of the included angle; for 90° arcs that is
            // tan(22.5°) = √2 − 1 ≈ 0.4142.
            var nBulge = Math.Sqrt(2.0) - 1;
            Add(new PlineSegment(ptR, ptL, nBulge, 0));
            Add(new PlineSegment(ptL, ptO, nBulge, 1));
            Add(new PlineSegment(ptO, ptU, nBulge, 2));
            Add(new PlineSegment(ptU, ptR, nBulge, 3));
        }
        /// <summary>
        /// One segment per vertex pair using the bulge stored at the first vertex; a polyline with
        /// 4 vertices gives 3 segments, plus a fourth from vertex 3 back to vertex 0 with vertex
        /// 3's bulge when closed.
        /// </summary>
        private void Read(Polyline oPoly) {
            _BornBy = PlineSegmentSourceType.FromPolyline;
            _Source = oPoly.ObjectId;
            _Layer = oPoly.Layer;
            // With a single vertex nLast is 0, so no segment is added for an open polyline.
            int nLast = oPoly.NumberOfVertices - 1;
            for (int i = 0; i <= nLast - 1; i++)
                Add(new PlineSegment(oPoly.GetPoint3dAt(i), oPoly.GetPoint3dAt(i + 1), oPoly.GetBulgeAt(i), i));
            if (oPoly.Closed)
                Add(new PlineSegment(oPoly.GetPoint3dAt(nLast), oPoly.GetPoint3dAt(0), oPoly.GetBulgeAt(nLast), Count));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Default state: empty list, no source, and empty strings for Key, Name and layer.
        /// </summary>
        public PlineSegmentCollection() {
            Id = 0;
            Key = "";
            _Layer = "";
            Name = "";
            Tag = null;
            _BornBy = PlineSegmentSourceType.None;
            _Source = ObjectId.Null;
        }
        /// <summary>
        /// Each typed constructor runs the default one first, so Read always starts from an empty
        /// list.
        /// </summary>
        public PlineSegmentCollection(Circle oCircle)
            : this() {
            _Source = oCircle.ObjectId;
            Read(oCircle);
        }
        public PlineSegmentCollection(Polyline2d oPoly)
            : this() {
            _Source = oPoly.ObjectId;
            Read(oPoly);
        }
        public PlineSegmentCollection(Polyline3d oPoly)
            : this() {
            _Source = oPoly.ObjectId;
            Read(oPoly);
        }
        public PlineSegmentCollection(Polyline oPoly)
            : this() {
            _Source = oPoly.ObjectId;
            Read(oPoly);
        }
        /// <summary>
        /// Opens the object for reading in a transaction on its own database; objects that are not
        /// curves leave the list empty and BornBy at None while Source still holds the given id.
        /// </summary>
        public PlineSegmentCollection(ObjectId nObj)
            : this() {
            _Source = nObj;
            TransactionHelper.RunIn(nObj.Database, _tr => {
                Curve oCurve = _tr.GetObject(nObj, OpenMode.ForRead) as Curve;
                if (oCurve != null)
                    Read(oCurve);
                else
                    _BornBy = PlineSegmentSourceType.None;
            });
        }
        /// <summary>
        /// Curve types not handled by Read(Curve) give an empty collection.
        /// </summary>
        public PlineSegmentCollection(Curve oCurve)
            : this() {
            Read(oCurve);
        }
        public PlineSegmentCollection(AlignedDimension oDim)
            : this() {
            Read(oDim);
        }
        public PlineSegmentCollection(RotatedDimension oDim)
            : this() {
            Read(oDim);
        }
        /// <summary>
        /// Builds an open chain of straight segments whose Ids equal their positions; a single
        /// point gives one zero-length segment, an empty list nothing. Closed becomes true only
        /// when the last point repeats the first.
        /// </summary>
        public PlineSegmentCollection(Point2dCollection lstPoints)
            : this() {
            _BornBy = PlineSegmentSourceType.FromPointList;
            if (lstPoints.Count >= 2) {
                for (int i = 0; i < lstPoints.Count - 1; i++)
                    Add(new PlineSegment(lstPoints[i], lstPoints[i + 1], 0, i));
            } else if (lstPoints.Count == 1)
                Add(new PlineSegment(lstPoints[0], lstPoints[0], 0, 0));
        }
        /// <summary>
        /// Same rules as the 2D overload, with the Z coordinates kept.
        /// </summary>
        public PlineSegmentCollection(Point3dCollection lstPoints)
            : this() {
            _BornBy = PlineSegmentSourceType.FromPointList;
            if (lstPoints.Count >= 2) {
                for (int i = 0; i < lstPoints.Count - 1; i++)
                    Add(new PlineSegment(lstPoints[i], lstPoints[i + 1], 0, i));
            } else if (lstPoints.Count == 1)
                Add(new PlineSegment(lstPoints[0], lstPoints[0], 0, 0));
        }
        /// <summary>
        /// Same rules for any IList of 3D points; the count is read once.
        /// </summary>
        public PlineSegmentCollection(IList<Point3d> lstPoints)
            : this() {
            _BornBy = PlineSegmentSourceType.FromPointList;
            int nCount = lstPoints.Count;
            if (nCount >= 2) {
                for (int i = 0; i < nCount - 1; i++)
                    Add(new PlineSegment(lstPoints[i], lstPoints[i + 1], 0, i));
            } else if (nCount == 1)
                Add(new PlineSegment(lstPoints[0], lstPoints[0], 0, 0));
        }
        /// <summary>
        /// Builds a tessellated copy of lstOld: every non-zero-length segment is replaced by the
        /// pieces its GetSegments returns for the given angle step; the produced Ids are left as
        /// GetSegments assigns them.
        /// </summary>
        public PlineSegmentCollection(PlineSegmentCollection lstOld, double reaAngDist)
            : this() {
            // An angle of 0 falls back to the drawing setting, and if that is 0 too, to 5 degrees.
            if (reaAngDist == 0)
                reaAngDist = CleanupSettings.FromDwg.AngleOfArcSegments;
            if (reaAngDist == 0)
                reaAngDist = 5.0;
            // Degrees to radians: 5° becomes about 0.0873.
            reaAngDist = reaAngDist / 180.0 * Math.PI;
            foreach (PlineSegment oSeg in lstOld) {
                if (!oSeg.IsZeroLength)
                    oSeg.GetSegments(reaAngDist).ForEach(oNew => Add(oNew));
            }
        }

        #endregion

        #region Creator

        /// <summary>
        /// Walks the boundary edges of the region and chains them into collections: an edge whose
        /// start meets the current chain's end is appended, one whose end meets the chain's start
        /// is prepended, and a closed chain is stored before a new one begins.
        /// </summary>
        public static PlineSegmentCollection[] FromRegion(Region region) {
            List<PlineSegmentCollection> lstCollections = new List<PlineSegmentCollection>();
            PlineSegmentCollection oCurCollection = new PlineSegmentCollection();
            Brep body = new Brep(region);
            foreach (var edge in body.Edges) {
                var edgeCurve = edge.Curve as ExternalCurve3d;
                if (edgeCurve != null) {
                    // Matching uses exact 2D distance 0; an edge that meets neither end of the
                    // current chain is not added anywhere.
                    if ((oCurCollection.Count == 0) || (oCurCollection.Last.End2d.GetDistanceTo(Points.To2d(edgeCurve.NativeCurve.StartPoint)) == 0)) {
                        oCurCollection.Add(new PlineSegment(edgeCurve.NativeCurve, 0));
                    } else if ((Points.To2d(edgeCurve.NativeCurve.EndPoint).GetDistanceTo(oCurCollection.First.Start2d) == 0)) {
                        oCurCollection.Insert(0, new PlineSegment(edgeCurve.NativeCurve, 0));
                    }
                    // Closed is checked after every edge so each finished loop becomes its own
                    // collection.
                    if (oCurCollection.Closed) {
                        lstCollections.Add(oCurCollection);
                        oCurCollection = new PlineSegmentCollection();
                    }
                }
            }
            // A last chain that never closed is still returned.
            if (oCurCollection.Count > 0)
                lstCollections.Add(oCurCollection);
            return lstCollections.ToArray();
        }

        #endregion

        #region Coords & Metrics
        /// <summary>
        /// Area based on lines: acttually this ist the area minus the dissolved arcs
        /// </summary>
        public double Area {
            // Shoelace sum over segment chords plus the collected arc areas; this sign convention
            // gives a negative sum for counterclockwise order, e.g. the unit square
            // (0,0),(1,0),(1,1),(0,1) sums to −2, so the chord area is 1.
            get {
                double nArea = 0;
                double n = 0;
                foreach (PlineSegment item in this) {
                    // Zero-length segments contribute neither to the chord sum nor to the arc
                    // area.
                    if (!item.IsZeroLength) {
                        nArea += item.Start.Y * item.End.X - item.Start.X * item.End.Y;
                        if (item.IsArc)
                            n += item.Area;
                    }
                }
                // Open chains are closed implicitly by the term from the last end back to the
                // first start; closed chains already contain that edge.
                if (!Closed)
                    nArea += Last.End.Y * First.Start.X - Last.End.X * First.Start.Y;
                // Arc areas are added when the sum is not positive and subtracted when it is
                // positive, then the absolute value is returned.
                nArea = Math.Abs(nArea) * 0.5 + (nArea > 0 ? -n : n);
                return Math.Abs(nArea);
            }
        }
        public PlineSegmentSourceType BornBy { get { return _BornBy; } }
        /// <summary>
        /// Average of all vertices and segment midpoints as computed by Points.Centroid; the origin
        /// for an empty collection.
        /// </summary>
        public Point3d Centroid {
            get {
                if (Empty) return Point3d.Origin;
                else return Points.Centroid(VerticesAndMids.ToArray());
            }
        }
        /// <summary>
        /// The real length of all segments (=Length(Count) for pure lines)
        /// </summary>
        public double ChordLength {
            // Sum of every segment's ChordLength; compare Length, which sums segment Length.
            get {
                if (Empty) return 0;
                else return this.Sum(oSeg => oSeg.ChordLength);
            }
        }
        /// <summary>
        /// Direction the polyline is drawn - important for arcs and closed polygons.
        /// The value only obtains something usefull, if the polyline is rather closed or it contains at least one arc segment
        /// </summary>
        public bool Clockwise {
            // Uses the same sign convention as Area: a positive sum means clockwise; the clockwise
            // square (0,0),(0,1),(1,1),(1,0) sums to 2 and returns true.
            get {
                if (Count > 1) {
                    // Closed outlines with arcs include arc midpoints (mode −0.5) so bulges affect
                    // the result; otherwise mode −1 uses segment starts only.
                    Point3dCollection lstPoints = GetVertices(Closed && HasBulges ? -0.5 : -1);
                    double nSum = 0;
                    for (int i = 0; i <= lstPoints.Count - 2; i++)
                        nSum += lstPoints[i].Y * lstPoints[i + 1].X - lstPoints[i].X * lstPoints[i + 1].Y;
                    // Wrap-around term from the last collected point back to the first.
                    nSum += lstPoints[lstPoints.Count - 1].Y * lstPoints[0].X - lstPoints[lstPoints.Count - 1].X * lstPoints[0].Y;
                    return nSum > 0;
                } else
                    return false;
            }
            // Setting the opposite orientation reverses the whole collection, including every
            // segment and the Ids.
            set {
                if (value != Clockwise)
                    Reverse();
            }
        }
        /// <summary>
        /// Start and end point are equal
        /// </summary>
        public bool Closed {
            // Requires at least two segments and an exact match between the first start and the
            // last end.
            get {
                return Count > 1 && First.Start.DistanceTo(Last.End) == 0;
            }
            // Closing appends a straight segment from the end to the start with Id = Count;
            // opening removes trailing segments until the end no longer meets the start.
            set {
                if (value) {
                    if (!Closed)
                        Add(new PlineSegment(Last.End, First.Start, 0, Count));
                } else
                    while (Closed) RemoveAt(LastIndex);
            }
        }
        /// <summary>
        /// Returns all points occuring more than once (in order of occurence)
        /// </summary>
        public Point3dCollection DoubledPoints {
            // Scans GetVertices() in order; a point met for the second or later time is added once
            // per repeat, so a point occurring three times appears twice.
            get {
                Point3dCollection lstReturn = new Point3dCollection();
                Point3dCollection lstExists = new Point3dCollection();
                foreach (Point3d ptPoint in GetVertices())
                    if (lstExists.Contains(ptPoint))
                        lstReturn.Add(ptPoint);
                    else
                        lstExists.Add(ptPoint);
                return lstReturn;
            }
        }
        /// <summary>
        /// Returns all points occurring more than once (no doublettes)
        /// </summary>
        public Point3dCollection DoubledPointsDistinct {
            // Like DoubledPoints but each repeated point is listed once.
            get {
                Point3dCollection lstReturn = new Point3dCollection();
                Point3dCollection lstExists = new Point3dCollection();
                foreach (Point3d ptPoint in GetVertices())
                    if (lstExists.Contains(ptPoint)) {
                        if (!lstReturn.Contains(ptPoint))
                            lstReturn.Add(ptPoint);
                    } else
                        lstExists.Add(ptPoint);
                return lstReturn;
            }
        }
        /// <summary>
        /// Read from the Z of the first start; setting it flattens every segment to the new value.
        /// </summary>
        public double Elevation {
            get {
                return (Count > 0) ? this[0].Start.Z : 0;
            }
            set {
                ForEach(oSeg => oSeg.Flatten(value));
            }
        }
        public bool Empty { get { return Count == 0; } }
        /// <summary>
        /// The endpoint of the line
        /// </summary>
        public Point3d End { get { return (Empty ? new Point3d() : Last.End); } }
        /// <summary>
        /// Union of all segment extents; an empty collection returns a default Extents3d.
        /// </summary>
        public Extents3d Extents {
            get {
                if (Empty)
                    return new Extents3d();
                else {
                    Extents3d oExt = new Extents3d();
                    ForEach(oSeg => oExt.AddExtents(oSeg.Extents));
                    return oExt;
                }
            }
        }
        public PlineSegment First { get { return (Empty ? null : this[0]); } }
        /// <summary>
        /// Recomputes both DoubledPoints and SelfIntersects on every access.
        /// </summary>
        public PlineErrorData GeometricErrors { get { return new PlineErrorData(DoubledPoints, SelfIntersects); } }
        public bool HasBulges { get { return this.Any(oSeg => oSeg.IsArc); } }
        public bool HasDoubledPoints { get { return DoubledPoints.Count > 0; } }
        /// <summary>
        /// Segments do not touch in contrast to closed = false
        /// </summary>
        public bool HasGaps {
            get {
                if (Count > 1) {
                    for (int i = 0; i <= Count - 2; i++)
                        if (this[i].End2d.GetDistanceTo(this[i + 1].Start2d) > 0.001)
                            return true;
                }
                return false;
            }
        }
        /// <summary>
        /// True, if at least one self intersection or double point exists
        /// </summary>
        public bool HasGeometricErrors { get { return NumberOfErrors > 0; } }
        /// <summary>
        /// True, if at least one self intersection exists
        /// </summary>
        public bool HasSelfIntersects { get { return SelfIntersects.Count > 0; } }
        public bool HasZeroSegments { get { return this.Any(oSeg => oSeg.IsZeroLength); } }
        public int Id { get; set; }
        /// <summary>
        /// An arbitrary point inside the polygon(EXACT INSIDE!)
        /// </summary>
        public Point3d Innerpoint { get { return Points.Innerpoint(VerticesAndMids.ToArray()); } }
        /// <summary>
        /// Compares segment Ids, so it is correct only while Ids match positions; when closed the
        /// first and last are neighbours too, e.g. Ids 0 and 4 in a five-segment ring.
        /// </summary>
        public bool IsNeighbour(PlineSegment oFirst, PlineSegment oSecond) {
            if (Closed) {
                return oFirst.Id == (oSecond.Id - 1) || oFirst.Id == (oSecond.Id + 1)
                    || (oFirst.Id == 0 && oSecond.Id == Count - 1)
                    || (oSecond.Id == 0 && oFirst.Id == Count - 1);
            } else
                return oFirst.Id == (oSecond.Id - 1) || oFirst.Id == (oSecond.Id + 1);
        }
        public string Key { get; set; }
        public PlineSegment Last { get { return (Empty ? null : this[LastIndex]); } }
        /// <summary>
        /// Index of the last segment
        /// </summary>
        public int LastIndex { get { return Empty ? -1 : Count - 1; } }
        /// <summary>
        /// Returns True if last point touches first point
        /// </summary>
        public bool LastPointOnFirst { get { return Count >= 2 && this[LastIndex].Start.Equals(this[0].Start); } }
        /// <summary>
        /// Sum of segment Length, which for arc segments can differ from ChordLength.
        /// </summary>
        public double Length {
            get {
                if (Empty) return 0;
                else return this.Sum(oSeg => oSeg.Length);
            }
        }
        public Point3dCollection MidPoints {
            get {
                Point3dCollection lstPoints = new Point3dCollection();
                ForEach(oSeg => lstPoints.Add(oSeg.Mid));
                return lstPoints;
            }
        }
        public string Name { get; set; }
        public int NumberOfDoubledPoints { get { return DoubledPoints.Count; } }
        public int NumberOfErrors { get { return NumberOfSelfIntersectings + NumberOfDoubledPoints; } }
        public int NumberOfSelfIntersectings { get { return SelfIntersects.Count; } }
        /// <summary>
        /// An open chain of 3 segments has 4 vertices; a closed one of 3 has 3, since the last end
        /// repeats the first start.
        /// </summary>
        public int NumberOfVertices {
            get {
                if (Empty)
                    return 0;
                if (Closed)
                    return Count;
                else
                    return Count + 1;
            }
        }
        public int NumberOfZeroSegments {
            get {
                return this.Count(oSeg => oSeg.IsZeroLength);
            }
        }
        /// <summary>
        /// Returns the calculated intersection points in real scale (No trial with because this is for any case)
        /// </summary>
        public Point3dCollection SelfIntersects {
            // Tests every unordered pair of non-zero-length segments (O(n²)) and collects their
            // intersection points, filtering the joints that neighbouring segments naturally
            // share.
            get {
                var lstPoints = new Point3dCollection();
                var nClosed = Closed;
                var nConnected = false;
                var nCount = Count;
                var nLast = nCount - 1;
                if (nCount > 1) {
                    for (var i = 0; i < nCount - 1; i++) {
                        PlineSegment oSegOld = this[i];
                        if (oSegOld.IsZeroLength)
                            continue;
                        for (var j = i + 1; j < nCount; j++) {
                            PlineSegment oSegNew = this[j];
                            if (oSegNew.IsZeroLength)
                                continue;
                            // Neighbour detection uses list positions; in a closed ring the first
                            // and last segments are also neighbours.
                            if (nClosed)
                                nConnected = i == j - 1 || i == j + 1 || (i == 0 && j == nLast) || (j == 0 && i == nLast);
                            else
                                nConnected = i == j - 1 || i == j + 1;
                            Point3d[] aPoints = oSegOld.IntersectWith(oSegNew);
                            if (aPoints != null) {
                                foreach (Point3d ptPoint in aPoints) {
                                    var nAdd = false;
                                    // For neighbours, a hit at the earlier segment's end is
                                    // ignored; a hit at its start is ignored only for the closing
                                    // pair (0, last) when it also equals the later segment's end.
                                    if (nConnected)
                                        nAdd = (!oSegOld.End.Equals(ptPoint) && (!oSegOld.Start.Equals(ptPoint)
                                            || (!oSegNew.End.Equals(ptPoint) || i != 0 || j != nLast)));
                                    else
                                        nAdd = !(ptPoint.Equals(oSegOld.Start) || ptPoint.Equals(oSegOld.End))
                                            || !ptPoint.Equals(oSegNew.End) && !ptPoint.Equals(oSegNew.Start);
                                    if (nAdd)
                                        lstPoints.Add(ptPoint);
                                }
                            }
                        }
                    }
                }
                return lstPoints;
            }
        }
        public ObjectId Source { get { return _Source; } }
        /// <summary>
        /// Startpoint of the line
        /// </summary>
        public Point3d Start { get { return (Empty ? new Point3d() : First.Start); } }
        public object Tag { get; set; }
        /// <summary>
        /// The startpoint and line endpoint
        /// </summary>
        public Point3dCollection Vertices {
            // Segment starts, plus the final end for open chains; a closed outline does not repeat
            // its first point.
            get {
                Point3dCollection lstPoints = new Point3dCollection();
                if (!Empty) {
                    ForEach(oSeg => lstPoints.Add(oSeg.Start));
                    if (!Closed)
                        lstPoints.Add(Last.End);
                }
                return lstPoints;
            }
        }
        /// <summary>
        /// Start and midpoint of every segment, plus the last end when open; Centroid and
        /// Innerpoint use this list so arc bulges influence them.
        /// </summary>
        public Point3dCollection VerticesAndMids {
            get {
                Point3dCollection lstPoints = new Point3dCollection();
                if (!Empty) {
                    ForEach(oSeg => { lstPoints.Add(oSeg.Start); lstPoints.Add(oSeg.Mid); });
                    if (!Closed)
                        lstPoints.Add(Last.End);
                }
                return lstPoints;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Appends a point as a straight segment: the first point creates a zero-length seed, the
        /// next point farther than 0.001 stretches that seed, and later points add a segment from
        /// the current end; closer points are ignored. Added segments get Id 0, so call ReIndex
        /// before relying on Ids.
        /// </summary>
        public void Add(Point3d point) {
            if (Empty)
                Add(new PlineSegment(point, point, 0, 0));
            else if (Last.Length == 0 && End.DistanceTo(point) > 0.001)
                Last.End = point;
            else if (End.DistanceTo(point) > 0.001)
                Add(new PlineSegment(End, point, 0, 0));
        }

        /// <summary>
        /// Appends a point run: a single point into an empty list becomes a seed; otherwise a gap
        /// larger than 0.001 to the first point is bridged by stretching a zero-length last segment
        /// or adding a connector, then each consecutive pair becomes a straight segment with Id 0.
        /// </summary>
        public void AddRange(Point3dCollection lstPoints) {
            if (Empty && lstPoints.Count == 1)
                Add(new PlineSegment(lstPoints[0], lstPoints[0], 0, 0));
            else {
                var nStart = 0;
                if (!Empty && End.DistanceTo(lstPoints[nStart]) > 0.001)
                {
                    if (Last.Length == 0)
                        Last.End = lstPoints[0];
                    else
                        Add(new PlineSegment(End, lstPoints[0], 0, 0));
                }
                // Consecutive equal points in the input are not filtered, so they give zero-length
                // segments.
                for (int i = nStart; i <= lstPoints.Count - 2; i++)
                    Add(new PlineSegment(lstPoints[i], lstPoints[i + 1], 0, 0));
            }
        }
        /// <summary>
        /// Checks the object's DXF class name against Classes without opening the object.
        /// </summary>
        public static bool Applicable(ObjectId nObj) {
            return Classes.Contains(nObj.ObjectClass.Name);
        }

        /// <summary>
        /// A Polyline ist the inaccurate presentation of a line. Arcs (faster to draw, but more data to write into the database) can be replaced
        /// by sections of lines without visual content. This method creates a list of values in order to write a "new" line into the database.
        /// In many cases this is easier then parse different source objects.
        /// </summary>
        /// <returns>Values of points and bulges as a list of typed values</returns>
        public TypedValueCollection AsList() {
            // Each segment becomes a list group with DXF group 10 (point) and 42 (bulge); an open
            // chain gets one more group for its end with bulge 0. Returns null for an empty
            // collection.
            if (!Empty) {
                TypedValueCollection oList = new TypedValueCollection();
                foreach (PlineSegment oSeg in this) {
                    oList.AddListBegin();
                    oList.Add(new TypedValue(10, oSeg.Start));
                    oList.Add(new TypedValue(42, oSeg.Bulge));
                    oList.AddListEnd();
                }
                if (!Closed) {
                    oList.AddListBegin();
                    oList.Add(new TypedValue(10, Last.End));
                    oList.Add(new TypedValue(42, 0.0));
                    oList.AddListEnd();
                }
                return oList;
            } else
                return null;
        }

        /// <summary>
        /// A Polyline ist the inaccurate presentation of a line. Arcs (faster to draw, but more data to write into the database) can be replaced
        /// by sections of lines without visual content. This method creates a list of values in order to write a "new" line into the database.
        /// In many cases this is easier then parse different source objects.
        /// </summary>
        /// <returns>Values of X,Y,Bulges as a List(Of T)</returns>
        public BulgeVertexCollection AsVertices() {
            // One vertex per segment start via AsVertex; a closed outline appends the first
            // segment's vertex again so the ring ends where it began.
            BulgeVertexCollection coll = new BulgeVertexCollection();
            ForEach(v => coll.Add(v.AsVertex()));
            if (Closed)
                coll.Add(First.AsVertex());
            return coll;
        }
        /// <summary>
        /// Removes all segments from this list where the real length of the segment(if curved) is 0
        /// (no chords at all)
        /// Normally this is the criteria to not be regarded at all (no drawing)
        /// </summary>
        public void CleanDoubles() {
            // Removes segments with zero real length and renumbers; neighbouring segments still
            // meet because a zero-length segment starts and ends at the same point.
            if (!Empty) {
                RemoveAll(oSeg => oSeg.IsZeroLength);
                ReIndex();
            }
        }
        /// <summary>
        /// Uses the doubled-point tolerance from the drawing's cleanup settings.
        /// </summary>
        public void CleanDoublesByTolerance() {
            CleanDoublesByTolerance(CleanupSettings.FromDwg.ToleranceDoubled);
        }
        /// <summary>
        /// Removes every segment whose chord is shorter than the tolerance. Removing short chords
        /// can drop the final segment, so for open chains the old end point is put back onto the
        /// new last segment: with tolerance 0.01, A-B (length 5) and B-C (length 0.005) become A-C.
        /// </summary>
        public void CleanDoublesByTolerance(double nTolerance) {
            if (!Empty) {
                Point3d ptLast = Last.End;
                bool oClose = !Closed;
                RemoveAll(oSeg => oSeg.ChordLength < nTolerance);
                if (oClose && End.DistanceTo(ptLast) > 0)
                    Last.End = ptLast;
                ReIndex();
            }
        }
        /// <summary>
        /// Adds a straight closing segment only when the outline is not already closed.
        /// </summary>
        public void Close() {
            if (!Closed)
                Closed = true;
        }
        /// <summary>
        /// Returns the closest point of one of the segments to a given point
        /// If the closest point is a bulged segment the closest to center is selected
        /// </summary>
        /// <param name="ptPoint"></param>
        /// <returns></returns>
        public Point3d ClosestPointTo(Point3d ptPoint) {
            // Linear scan over each segment's Curve3d; on equal distances the earlier segment
            // wins. An empty collection returns the input point.
            if (!Empty) {
                Point3d ptResult = this[0].Curve3d.GetClosestPointTo(ptPoint).Point;
                double nDist = ptResult.DistanceTo(ptPoint);
                for (int i = 1; i < Count; i++) {
                    PointOnCurve3d oResult = this[i].Curve3d.GetClosestPointTo(ptPoint);
                    if (oResult.Point.DistanceTo(ptPoint) < nDist) {
                        ptResult = oResult.Point;
                        nDist = ptResult.DistanceTo(ptPoint);
                    }
                }
                return ptResult;
            } else
                return ptPoint;
        }
        /// <summary>
        /// Returns the closest point of one of the segments to a given point
        /// If the closest point is a bulged segment the closest to center is selected
        /// </summary>
        /// <param name="ptPoint"></param>
        /// <returns></returns>
        public PointOnSegment3d ClosestSegmentTo(Point3d ptPoint) {
            // Collects a PointOnSegment3d for every segment whose closest-point query succeeds,
            // sorts them by distance to the point and returns the nearest; a default instance is
            // returned when the list is empty or every query failed.
            PointOnSegment3d oResult = new PointOnSegment3d();
            if (!Empty) {
                List<PointOnSegment3d> lstPoints = new List<PointOnSegment3d>();
                Curve3d oCurrent = this[0].Curve3d;
                foreach (PlineSegment oSeg in this) {
                    try {
                        PointOnSegment3d oInter = new PointOnSegment3d(oSeg.Curve3d.GetClosestPointTo(ptPoint), oSeg);
                        if (oInter.Curve.Point != null)
                            lstPoints.Add(oInter);
                    } catch { }
                }
                if (lstPoints.Count > 0) {
                    // List.Sort is not stable, so between equally close segments the chosen one is
                    // not guaranteed to be the earlier.
                    lstPoints.Sort(delegate (PointOnSegment3d oSeg1, PointOnSegment3d oSeg2) {
                        Point3d ptPoint1 = oSeg1.Curve.Point;
                        var nDist = ptPoint1.DistanceTo(ptPoint);
                        return nDist.CompareTo(oSeg2.Curve.Point.DistanceTo(ptPoint));
                    });
                    oResult = lstPoints[0];
                }
            }
            return oResult;
        }
        /// <summary>
        /// Determines if a certain point is contained inside of this polyline
        /// </summary>
        /// <param name="ptPoint"></param>
        /// <returns></returns>
        public bool Contains(Point3d ptPoint) {
            // Needs more than two segments; a point lying on any segment counts as inside.
            // Otherwise it casts horizontal rays to the left and right, each reaching one unit
            // past the extents.
            if (Count > 2) {
                if (this.Any(oSeg => oSeg.IsOn(ptPoint)))
                    return true;
                else {
                    bool nContained = false;
                    LineSegment3d oL1 = new LineSegment3d(ptPoint, new Point3d(Extents.MinPoint.X - 1, ptPoint.Y, ptPoint.Z));
                    LineSegment3d oL2 = new LineSegment3d(ptPoint, new Point3d(Extents.MaxPoint.X + 1, ptPoint.Y, ptPoint.Z));
                    // Only segments that meet the point's Y are intersected with the rays.
                    var lstSegments = MeetsOrdinate(ptPoint.Y);
                    if (lstSegments != null && lstSegments.Count() > 0) {
                        List<Point3d> lstPt1 = new List<Point3d>();
                        List<Point3d> lstPt2 = new List<Point3d>();
                        foreach (PlineSegment oSeg in lstSegments) {
                            Point3d[] pts1 = oSeg.IntersectWith(oL1);
                            if (pts1 != null && pts1.Length > 0)
                                foreach (Point3d ptP in pts1) {
                                    // Hits closer than 0.00001 in 2D are merged, so a vertex
                                    // shared by two segments counts once.
                                    if (lstPt1.Count == 0 || lstPt1.All(p => Points.To2d(p).GetDistanceTo(Points.To2d(ptP)) > 0.00001))
                                        if (!lstPt1.Contains(ptP))
                                            lstPt1.Add(ptP);
                                }
                            Point3d[] pts2 = oSeg.IntersectWith(oL2);
                            if (pts2 != null && pts2.Length > 0)
                                foreach (Point3d ptP in pts2) {
                                    if (lstPt2.Count == 0 || lstPt2.All(p => Points.To2d(p).GetDistanceTo(Points.To2d(ptP)) > 0.00001))
                                        if (!lstPt2.Contains(ptP))
                                            lstPt2.Add(ptP);
                                }
                        }
                        // http://geomalgorithms.com/a03-_inclusion.html
                        nContained = !Conv.IsEven(lstPt1.Count) || !Conv.IsEven(lstPt2.Count);
                    }
                    return nContained;
                }
            } else
                return false;
        }
        /// <summary>
        /// Returns false when either side is empty. With exactly equal Area and Length it compares
        /// vertex lists; otherwise every vertex of the other outline, arc midpoints included, must
        /// be inside or on this one, and edges are not tested between vertices.
        /// </summary>
        public bool Contains(PlineSegmentCollection oOtherSegs) {
            if (Empty || oOtherSegs.Empty)
                return false;
            else {
                bool oValue = true;
                Point3dCollection lstPoints = oOtherSegs.GetVertices(-0.5);
                // Equal area and length are compared with exact floating-point equality; then
                // every own vertex must appear in the other's vertex list.
                if (Area == oOtherSegs.Area && Length == oOtherSegs.Length) {
                    Point3dCollection lstMyPoints = GetVertices(-0.5);
                    foreach (Point3d ptPoint in lstMyPoints)
                        if (!lstPoints.Contains(ptPoint)) {
                            oValue = false;
                            break;
                        }
                } else {
                    foreach (Point3d ptPoint in lstPoints)
                        if (!Contains(ptPoint)) {
                            oValue = false;
                            break;
                        }
                }
                return oValue;
            }
        }
        /// <summary>
        /// Builds an unsaved lightweight polyline: one vertex per segment start with its bulge and
        /// zero widths, then either the Closed flag or a final vertex at the last end. The do-while
        /// reads this[0] before checking Count, so the collection must not be empty.
        /// </summary>
        public Polyline Create() {
            Polyline oPline = new Polyline();
            var oNorm = Angle.WCS;
            int i = 0;
            do {
                PlineSegment oSeg = this[i];
                oPline.AddVertexAt(i, oSeg.Start.Convert2d(oNorm), oSeg.Bulge, 0, 0);
                i++;
            } while (i < Count);
            if (Closed)
                oPline.Closed = true;
            else {
                PlineSegment oSeg = this[LastIndex];
                oPline.AddVertexAt(i, oSeg.End.Convert2d(oNorm), 0, 0, 0);
            }
            // Elevation is the Z of the first start point, and all vertices were projected to 2D
            // in the plane given by Angle.WCS.
            oPline.Elevation = Elevation;
            return oPline;
        }
        /// <summary>
        /// Appends the polyline built by Create to model space of the current document's database,
        /// not the source entity's; layer, colour, linetype, lineweight, linetype scale and
        /// transparency are copied from source when given. Returns ObjectId.Null when empty, when
        /// no transaction is passed or when the result has fewer than two vertices.
        /// </summary>
        public ObjectId Draw(Transaction _tr, Entity source = null) {
            ObjectId oId = ObjectId.Null;
            if (!Empty && _tr != null) {
                using (BlockTable oBT = _tr.GetObject(Docs.CurrentDb.BlockTableId, OpenMode.ForRead) as BlockTable)
                using (BlockTableRecord oBTR = _tr.GetObject(oBT[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord) {
                    Polyline oPoly = Create();
                    if (oPoly != null && oPoly.NumberOfVertices > 1) {
                        using (oPoly) {
                            if (source != null) {
                                oPoly.SetLayerId(source.LayerId, true);
                                oPoly.Color = source.Color;
                                oPoly.LinetypeId = source.LinetypeId;
                                oPoly.LineWeight = source.LineWeight;
                                oPoly.LinetypeScale = source.LinetypeScale;
                                oPoly.Transparency = source.Transparency;
                            }
                            oBTR.AppendEntity(oPoly);
                            _tr.AddNewlyCreatedDBObject(oPoly, true);
                            oId = oPoly.ObjectId;
                        }
                    }
                }
            }
            return oId;
        }

        /// <summary>
        /// Locks the current document and runs Draw inside a transaction started by
        /// TransactionHelper.Run, returning the new id or ObjectId.Null.
        /// </summary>
        public ObjectId Draw() {
            ObjectId oId = ObjectId.Null;
            using (Docs.CurrentDoc.LockDocument()) {
                TransactionHandler _tranHandler = new TransactionHandler(_tr => oId = Draw(_tr, null));
                TransactionHelper.Run(_tranHandler);
            }
            return oId;
        }
        /// <summary>
        /// Search for the segment with the given zero-timed id and returns the next segment to that
        /// This is important for closed polygons to get the next segment, which otherwise would end with Nothing
        /// </summary>
        /// <param name="oSeg"></param>
        /// <returns></returns>
        public PlineSegment FindNext(PlineSegment oSeg) {
            if (!Empty) {
                int nIndex = IndexOf(oSeg);
                if (nIndex == LastIndex && !Closed)
                    return null;
                else if (nIndex == LastIndex)
                    return this[0];
                else
                    return this[nIndex + 1];
            } else
                return null;
        }
        /// <summary>
        /// Search for the segment with the given zero-timed id and returns the previous segment to that
        /// This is important for closed polygons to get the next segment, which otherwise would end with Nothing
        /// </summary>
        /// <param name="oSeg"></param>
        /// <returns></returns>
        public PlineSegment FindPrev(PlineSegment oSeg) {
            // Mirrors FindNext: the first segment of a closed outline wraps to Last, that of an
            // open one gives null.
            if (!Empty) {
                int nIndex = IndexOf(oSeg);
                if (nIndex == 0 && !Closed)
                    return null;
                else if (nIndex == 0)
                    return Last;
                else
                    return this[nIndex - 1];
            } else
                return null;
        }
        /// <summary>
        /// This method returns a polygonsegment based on the points closest to the given points.
        /// Because segments nay contain more than one line, the endpoints will be reassigned points along their direction
        /// (see also braraVia.AutoCAD.PointOnSegment3d) so they are not touching the original points
        /// </summary>
        /// <param name="ptStart"></param>
        /// <param name="ptEnde"></param>
        /// <param name="oDir">-1 for upright, 1 for counterclockwise, Point3d or -( = Nothinge) to prompt for</param>
        /// <returns>A list of touched original segments except the two endsegments that were possibly parted</returns>
        public PlineSegmentCollection GetSegments(Point3d ptStart, Point3d ptEnde, object oDir = null) {

            Document doc = Docs.CurrentDoc;

            CleanDoubles();
            PlineSegmentCollection oResult;
            // A closed outline has two possible sections between the points: lstSec1 runs forward
            // from start to end, lstSec2 runs the other way round; both are arranged to begin at
            // the start point.
            if (Closed) {
                PointOnSegment3d iStart = ClosestSegmentTo(ptStart);
                PointOnSegment3d iEnde = ClosestSegmentTo(ptEnde);
                PlineSegmentCollection lstSec1 = new PlineSegmentCollection();
                PlineSegmentCollection lstSec2 = new PlineSegmentCollection();
                int nLast = Last.Id;
                // When both points fall on the same segment, lstSec1 is the direct piece between
                // them and lstSec2 is the rest of the ring.
                if (iStart.Segment.Id == iEnde.Segment.Id) {
                    if (iStart.Segment.IsArc) {
                        // The sub-arc passes through the point at the average of both local
                        // parameters, e.g. 0.2 and 0.8 give 0.5, so the piece keeps the arc's
                        // curvature.
                        double nB = (iEnde.Parameter - iEnde.Segment.Id + (iStart.Parameter - iStart.Segment.Id)) * 0.5;
                        Point3d pt = iStart.Segment.Curve3d.EvaluatePoint(nB);
                        lstSec1.Add(new PlineSegment(iStart.Curve.Point, iEnde.Curve.Point, pt, 0));
                    } else {
                        lstSec1.Add(new PlineSegment(iStart.Curve.Point, iEnde.Curve.Point, 0, 0));
                    }
                    // After the swap iStart is the earlier point along the segment, so lstSec2 can
                    // walk forward from the later point around the ring.
                    bool oUp = iStart.Parameter > iEnde.Parameter;
                    if (oUp) {
                        PointOnSegment3d oSwap = iStart;
                        iStart = iEnde;
                        iEnde = oSwap;
                    }
                    PlineSegment oNextItem = iEnde.Segment;
                    // The first piece of lstSec2 is the tail of the segment from the later point,
                    // or the whole segment when the point sits at its start.
                    lstSec2.Add(new PlineSegment(iEnde.Parameter > oNextItem.Id ? iEnde.Curve.Point : oNextItem.Start, oNextItem.End, oNextItem, 0));
                    // FindNext wraps at the end of the closed ring, so the walk always reaches the
                    // start segment again.
                    do {
                        oNextItem = FindNext(oNextItem);
                        if (oNextItem.Id != iStart.Segment.Id)
                            lstSec2.Add(oNextItem.Clone());
                    } while (oNextItem.Id != iStart.Segment.Id);
                    oNextItem = iStart.Segment;
                    if (iStart.Parameter > oNextItem.Id)
                        lstSec2.Add(new PlineSegment(oNextItem.Start, iStart.Curve.Point, oNextItem, 0));
                    // Without a swap lstSec2 was built from the end back round to the start, so
                    // reversing makes it begin at the start point; after a swap it already does
                    // and only needs renumbering.
                    if (oUp)
                        lstSec2.ReIndex();
                    else
                        lstSec2.Reverse();
                } else {
                    // Different segments: lstSec1 takes the tail of the start segment, all whole
                    // segments up to the end segment, then the head of the end segment.
                    PlineSegment oNextItem = iStart.Segment;
                    lstSec1.Add(new PlineSegment(iStart.Parameter > oNextItem.Id ? iStart.Curve.Point : oNextItem.Start, oNextItem.End, oNextItem, 0));
                    do {
                        oNextItem = FindNext(oNextItem);
                        if (oNextItem.Id != iEnde.Segment.Id)
                            lstSec1.Add(oNextItem.Clone());
                    } while (oNextItem.Id != iEnde.Segment.Id);
                    oNextItem = iEnde.Segment;
                    if (iEnde.Parameter > oNextItem.Id)
                        lstSec1.Add(new PlineSegment(oNextItem.Start, iEnde.Curve.Point, oNextItem, 0));
                    lstSec1.ReIndex();
                    // oNextItem is now the end segment, so lstSec2 begins with its tail and walks
                    // forward round the ring to the start segment.
                    lstSec2.Add(new PlineSegment(iEnde.Parameter > oNextItem.Id ? iEnde.Curve.Point : oNextItem.Start, oNextItem.End, oNextItem, 0));
                    do {
                        oNextItem = FindNext(oNextItem);
                        if (oNextItem.Id != iStart.Segment.Id)
                            lstSec2.Add(oNextItem.Clone());
                    } while (oNextItem.Id != iStart.Segment.Id);
                    oNextItem = iStart.Segment;
                    if (iStart.Parameter > oNextItem.Id)
                        lstSec2.Add(new PlineSegment(oNextItem.Start, iStart.Curve.Point, oNextItem, 0));
                    // Reversing lstSec2 makes it begin at the start point, matching lstSec1.
                    lstSec2.Reverse();
                }

                // oDir picks the section: −1 gives lstSec2, 1 gives lstSec1, a Point3d gives
                // whichever section lies closer to it, anything else asks the user.
                if (oDir is Int32 && (Int32)oDir == -1)
                    oResult = lstSec2;
                else if (oDir is Int32 && (Int32)oDir == 1)
                    oResult = lstSec1;
                else if (oDir is Point3d) {
                    Point3d ptPoint = (Point3d)oDir;
                    if (lstSec2.ClosestPointTo(ptPoint).DistanceTo(ptPoint) < lstSec1.ClosestPointTo(ptPoint).DistanceTo(ptPoint))
                        oResult = lstSec2;
                    else
                        oResult = lstSec1;
                } else {
                    #region sections registered

                    // Interactive choice: both sections are drawn as wide transient polylines and
                    // the one nearer the cursor is highlighted; OSMODE is set to 0 for the prompt
                    // and restored in the finally block.
                    Editor _ed = Docs.CurrentEd;
                    double nOldSize = _ed.GetCurrentView().Height;
                    double nMeasure = 60.0;
                    object sOsmode = Application.GetSystemVariable("OSMODE");
                    Application.SetSystemVariable("OSMODE", 0);
                    IntegerCollection oViews = View.GetViewportNumbers();
                    TransientDrawingMode nMode = TransientDrawingMode.DirectShortTerm;
                    TransientManager oTrMan = TransientManager.CurrentTransientManager;

                    PointMonitorEventHandler evtPointMonitor = null;
                    oResult = null;
                    int nCol1 = 10;
                    int nCol2 = 8;
                    Polyline oPolyA = lstSec1.Create();
                    Polyline oPolyB = lstSec2.Create();
                    oPolyA.ColorIndex = nCol1;
                    oPolyB.ColorIndex = nCol1;
                    // Width follows the view height so the preview looks the same at any zoom; a
                    // view height of 300 gives a width of 5.
                    oPolyA.ConstantWidth = nOldSize / nMeasure;
                    oPolyB.ConstantWidth = nOldSize / nMeasure;
                    try {
                        oTrMan.AddTransient(oPolyA, nMode, 128, oViews);
                        oTrMan.AddTransient(oPolyB, nMode, 128, oViews);
                        // On every cursor move the widths are rescaled after a zoom, the nearer
                        // section gets colour 10 and the other colour 8, and the transients are
                        // redrawn only when something changed.
                        evtPointMonitor = new PointMonitorEventHandler((oSender, e) => {
                            bool nUpdate = false;
                            double nNewSize = _ed.GetCurrentView().Height;
                            if (nNewSize != nOldSize) {
                                oPolyA.ConstantWidth = nNewSize / nMeasure;
                                oPolyB.ConstantWidth = nNewSize / nMeasure;
                                nOldSize = nNewSize;
                                nUpdate = true;
                            }
                            Point3d ptPoint;
                            if (e.Context.PointComputed)
                                ptPoint = e.Context.ComputedPoint;
                            else
                                ptPoint = e.Context.RawPoint;
                            Point3d ptPointA = oPolyA.GetClosestPointTo(ptPoint, false);
                            Point3d ptPointB = oPolyB.GetClosestPointTo(ptPoint, false);
                            if (ptPointA.DistanceTo(ptPoint) < ptPointB.DistanceTo(ptPoint)) {
                                if (oPolyA.ColorIndex != nCol1) {
                                    oPolyA.ColorIndex = nCol1;
                                    nUpdate = true;
                                }
                                if (oPolyB.ColorIndex == nCol1) {
                                    oPolyB.ColorIndex = nCol2;
                                    nUpdate = true;
                                }
                            } else {
                                if (oPolyA.ColorIndex == nCol1) {
                                    oPolyA.ColorIndex = nCol2;
                                    nUpdate = true;
                                }
                                if (oPolyB.ColorIndex != nCol1) {
                                    oPolyB.ColorIndex = nCol1;
                                    nUpdate = true;
                                }
                            }
                            if (nUpdate) {
                                oTrMan.UpdateTransient(oPolyA, oViews);
                                oTrMan.UpdateTransient(oPolyB, oViews);
                                // Re-applying the current view refreshes the display so the
                                // updated transients appear.
                                doc.Editor.SetCurrentView(doc.Editor.GetCurrentView());
                            }
                            e.AppendToolTipText("Wählen Sie die gewünschte Seite.\nIhre aktuelle Auswahl wird rot hervorgehoben.");
                        });
                        _ed.PointMonitor += evtPointMonitor;
                        var oPointOptions = new PromptPointOptions("\nWählen Sie die gewünschte Seite des Abschnitts: ");
                        oPointOptions.AllowNone = true;
                        var oPointResult = _ed.GetPoint(oPointOptions);
                        // The highlighted section (colour 10) is taken on a picked point or on
                        // Enter; if the cursor never moved both are still colour 10 and lstSec2 is
                        // chosen. On cancel oResult stays null.
                        if (oPointResult.Status == PromptStatus.OK || oPointResult.Status == PromptStatus.None) {
                            if (oPolyB.ColorIndex == nCol1)
                                oResult = lstSec2;
                            else
                                oResult = lstSec1;
                        }
                    } catch (Autodesk.AutoCAD.Runtime.Exception ex) {
                        string sInfo = ex.Message;
                    } finally {
                        _ed.PointMonitor -= evtPointMonitor;
                        oTrMan.EraseTransient(oPolyA, oViews);
                        oTrMan.EraseTransient(oPolyB, oViews);
                        oPolyA.Dispose();
                        oPolyB.Dispose();
                        oPolyA = null;
                        oPolyB = null;
                        Application.SetSystemVariable("OSMODE", sOsmode);
                    }
                    #endregion
                }
            } else {
                // Open chains have only one section: the points are ordered along the chain, then
                // the result holds the head piece, the whole segments between them and the tail
                // piece.
                oResult = new PlineSegmentCollection();
                PointOnSegment3d iStart = ClosestSegmentTo(ptStart);
                PointOnSegment3d iEnde = ClosestSegmentTo(ptEnde);
                bool oUp = iStart.Parameter > iEnde.Parameter;
                if (oUp) {
                    PointOnSegment3d oSwap = iStart;
                    iStart = iEnde;
                    iEnde = oSwap;
                }
                // Both points on one segment give a single piece built from that segment between
                // them.
                if (iStart.Segment.Id == iEnde.Segment.Id)
                    oResult.Add(new PlineSegment(iStart.Curve.Point, iEnde.Curve.Point, iStart.Segment, 0));
                else {
                    PlineSegment oNextItem = iStart.Segment;
                    oResult.Add(new PlineSegment(iStart.Parameter > oNextItem.Id ? iStart.Curve.Point : oNextItem.Start, oNextItem.End, oNextItem, 0));
                    // Intermediate segments are copied by list index, which depends on Ids
                    // matching positions; the CleanDoubles call above ensures that.
                    for (int j = oNextItem.Id + 1; j <= iEnde.Segment.Id - 1; j++)
                        oResult.Add(this[j].Clone());
                    oNextItem = iEnde.Segment;
                    if (iEnde.Parameter > oNextItem.Id)
                        oResult.Add(new PlineSegment(oNextItem.Start, iEnde.Curve.Point, oNextItem, 0));
                }
                // When the points were swapped the result is reversed so it runs from ptStart
                // toward ptEnde; otherwise it is only renumbered.
                if (oUp)
                    oResult.Reverse();
                else
                    oResult.ReIndex();
            }
            return oResult;
        }
        /// <summary>
        /// Returns a tessellated copy; 0 uses the drawing setting or 5 degrees, as in the copy
        /// constructor.
        /// </summary>
        public PlineSegmentCollection GetSegments(double nAngDif = 0) {
            return new PlineSegmentCollection(this, nAngDif);
        }
        /// <summary>
        /// Starting and endpoints of all segments. For LWPolylines (Type UInt16_2d!) the third coordinate is set to 0.
        /// </summary>
        /// <returns></returns>
        public Point3dCollection GetVertices(double nAngle = 0) {
            var lstPoints = new Point3dCollection();
            if (nAngle == -1) {
                foreach (PlineSegment oSeg in this)
                    if (!oSeg.IsZeroLength)
                        lstPoints.Add(oSeg.Start);
                // The open end is added only when it differs from both the first and the last
                // collected point.
                if (!Closed && Last.End.DistanceTo(lstPoints[0]) > 0 && Last.End.DistanceTo(lstPoints[lstPoints.Count - 1]) > 0)
                    lstPoints.Add(Last.End);
            } else if (nAngle == -0.5) {
                foreach (PlineSegment oSeg in this)
                    if (!oSeg.IsZeroLength) {
                        lstPoints.Add(oSeg.Start);
                        if (oSeg.IsArc)
                            lstPoints.Add(oSeg.Mid);
                    }
                if (Count > 1 && !Closed && Last.End.DistanceTo(lstPoints[0]) > 0 && Last.End.DistanceTo(lstPoints[lstPoints.Count - 1]) > 0)
                    lstPoints.Add(Last.End);
            } else {
                // Positive angles tessellate a copy, drop its zero-length pieces and return its
                // plain vertices, leaving this collection unchanged.
                if (nAngle > 0) {
                    PlineSegmentCollection lstNew = new PlineSegmentCollection(this, nAngle);
                    lstNew.CleanDoubles();
                    return lstNew.GetVertices(0);
                }
                foreach (PlineSegment item in this)
                    lstPoints.Add(item.Start);
                if (!Empty && !Closed)
                    lstPoints.Add(Last.End);
            }
            return lstPoints;
        }
        /// <summary>
        /// Returns the index of the segment corresponding to the given segment
        /// </summary>
        /// <param name="oSeg"></param>
        /// <returns></returns>
        public int IndexOf(PlineSegment oSeg) {
            // Matches by Id, not by reference, so after Add calls that leave every Id at 0 it
            // returns the first segment; with duplicate Ids the first match wins.
            return FindIndex(oListSeg => oListSeg.Id == oSeg.Id);
        }
        /// <summary>
        /// Returns the segments points touching with an other polyline segment
        /// </summary>
        /// <param name="oOtherSegs"></param>
        /// <returns></returns>
        public Point3dCollection IntersectWith(PlineSegmentCollection oOtherSegs) {
            // Tests every pair of segments from both collections (n × m) and keeps each
            // intersection point once.
            Point3dCollection lstResult = new Point3dCollection();
            foreach (PlineSegment oMySeg in this)
                foreach (PlineSegment oSec in oOtherSegs) {
                    var pts = oMySeg.IntersectWith(oSec);
                    if (pts != null && pts.Length > 0) {
                        foreach (Point3d pt in pts)
                            if (!lstResult.Contains(pt))
                                lstResult.Add(pt);
                    }
                }
            return lstResult;
        }
        /// <summary>
        /// Returns true, if this segment is lying totally inside another segment or vice versa
        /// </summary>
        /// <param name="oOtherSegs"></param>
        /// <returns></returns>
        public bool IsIntersecting(PlineSegmentCollection oOtherSegs) {
            // True whenever the outlines share at least one point; one outline lying inside the
            // other without touching gives false.
            return IntersectWith(oOtherSegs).Count > 0;
        }
        /// <summary>
        /// Lazy filter over the segments that report meeting the given Y; re-evaluated on each
        /// enumeration.
        /// </summary>
        public IEnumerable<PlineSegment> MeetsOrdinate(double nY) {
            return Enumerable.Cast<PlineSegment>(this).Where(oSeg => oSeg.MeetsOrdinate(nY));
        }
        /// <summary>
        /// Moves this line by the given amount (no rotations!)
        /// </summary>
        /// <param name="oVector"></param>
        public void Move(Vector3d oVector) {
            // Translates each segment by the vector; nothing happens on an empty collection.
            if (Count > 0)
                ForEach(oSeg => oSeg.Move(oVector));
        }
        /// <summary>
        /// Resets the internal index for all segments.
        /// </summary>
        public void ReIndex() {
            // Assigns Ids 0..Count−1 in list order; IndexOf, FindNext, FindPrev, IsNeighbour and
            // GetSegments depend on this.
            int nId = 0;
            ForEach(oSeg => oSeg.SetIndex(nId++));
        }
        /// <summary>
        /// Replaces the contents. No copying of items. The given collection will be replaced by this one.
        /// </summary>
        /// <param name="lstSegments">New segments</param>
        public void ReplaceWith(IEnumerable<PlineSegment> lstSegments) {
            // The given segment objects are stored as they are, so renumbering here also changes
            // the Ids seen through the list they came from.
            Clear();
            if (lstSegments != null) {
                AddRange(lstSegments);
                ReIndex();
            }
        }
        /// <summary>
        /// Reverses list order, swaps each segment's direction and renumbers, so the outline is
        /// traversed the other way and Ids run from the new start.
        /// </summary>
        public void Reverse() {
            Reverse(0, Count);
            ForEach(oSeg => oSeg.Reverse());
            ReIndex();
        }

        /// <summary>
        /// Requires exactly equal Area and Length, then checks that every own vertex and midpoint
        /// appears in the other's list; the check runs in one direction only.
        /// </summary>
        public bool SameAs(PlineSegmentCollection oOtherSegs) {
            if (Area == oOtherSegs.Area && Length == oOtherSegs.Length) {
                Point3dCollection lstThis = VerticesAndMids;
                Point3dCollection lstOther = oOtherSegs.VerticesAndMids;
                bool oResult = true;
                foreach (Point3d ptPoint in lstThis)
                    if (!lstOther.Contains(ptPoint)) {
                        oResult = false;
                        break;
                    }
                return oResult;
            } else
                return false;
        }
        /// <summary>
        /// Dynamically shows all given polylines and provides interactive selection of one of them.
        /// </summary>
        /// <param name="lstPlines"></param>
        /// <param name="sPrompt"></param>
        /// <returns></returns>
        public static PlineSegmentCollection SelectOnScreen(IEnumerable<PlineSegmentCollection> lstPlines, string sPrompt = "") {
            Point3d ptPoint;
            Document doc = Docs.CurrentDoc;

            if (lstPlines == null || lstPlines.Count() == 0)
                return null;
            else if (lstPlines.Count() == 1)
                return lstPlines.First();
            PlineSegmentCollection oResult = null;
            Polyline oCurrent = null;
            var oDb = Docs.CurrentDb;
            string strName = "";
            var oTransparency = new Transparency(255);
            var oTrMan = TransientManager.CurrentTransientManager;
            var nMode = TransientDrawingMode.DirectTopmost;
            var oViews = View.GetViewportNumbers();
            double nOldsize = View.CurrentSize();
            double nMeasure = 60.0;
            object oOsmode = Application.GetSystemVariable("OSMODE");
            Application.SetSystemVariable("OSMODE", 0);
            if (sPrompt == null || sPrompt == "")
                sPrompt = "\nWählen Sie eine Polylinie: ";
            // Maps each preview polyline back to its collection so the highlighted preview can be
            // resolved on pick.
            var lstPoly = new Dictionary<Polyline, PlineSegmentCollection>();
            foreach (PlineSegmentCollection oColl in lstPlines) {
                Polyline oIt = oColl.Create();
                if (oIt != null) {
                    oIt.ColorIndex = 1;
                    oIt.ConstantWidth = 0;
                    oIt.LineWeight = LineWeight.LineWeight000;
                    oIt.LinetypeId = SymbolUtilityServices.GetLinetypeContinuousId(oDb);
                    oIt.Transparency = oTransparency;
                    lstPoly.Add(oIt, oColl);
                    oTrMan.AddTransient(oIt, nMode, 128, oViews);
                }
            }
            var lstItems = lstPoly.ToList();
            ptPoint = Point3d.Origin;
            // The comparison reads the captured ptPoint, which the monitor updates before sorting,
            // so the list is ordered by distance to the current cursor.
            Comparison<KeyValuePair<Polyline, PlineSegmentCollection>> funCompare = delegate (KeyValuePair<Polyline, PlineSegmentCollection> a, KeyValuePair<Polyline, PlineSegmentCollection> b) {
                var ptP1 = a.Key.GetClosestPointTo(ptPoint, false);
                var nDist1 = ptP1.DistanceTo(ptPoint);
                return nDist1.CompareTo(b.Key.GetClosestPointTo(ptPoint, false).DistanceTo(ptPoint));
            };

            PointMonitorEventHandler evtPointMonitor = delegate (object sender, PointMonitorEventArgs e) {
                ptPoint = e.Context.PointComputed ? e.Context.ComputedPoint : e.Context.RawPoint;
                lstItems.Sort(funCompare);
                Polyline oNew = lstItems[0].Key;
                // Reference comparison: the width and tooltip change only when a different preview
                // becomes the nearest.
                if (oCurrent == null || oCurrent != oNew) {
                    if (oCurrent != null) {
                        oCurrent.ConstantWidth = 0;
                        oTrMan.UpdateTransient(oCurrent, oViews);
                    }
                    nOldsize = View.CurrentSize();
                    // Width is the current view size divided by 60, so the highlight keeps its
                    // on-screen thickness.
                    oNew.ConstantWidth = nOldsize / nMeasure;
                    oTrMan.UpdateTransient(oNew, oViews);
                    strName = lstPoly[oNew].Name;
                    if ((strName != null) && (strName != ""))
                        e.AppendToolTipText(strName);
                    oCurrent = oNew;
                } else if (oCurrent != null) {
                    double nNewSize = View.CurrentSize();
                    if (nNewSize != nOldsize) {
                        oCurrent.ConstantWidth = nNewSize / nMeasure;
                        oTrMan.UpdateTransient(oCurrent, oViews);
                        nOldsize = nNewSize;
                    }
                    if ((strName != null) && (strName != ""))
                        e.AppendToolTipText(strName);
                }
                doc.Editor.SetCurrentView(doc.Editor.GetCurrentView());
                oNew = null;
            };
            Docs.CurrentEd.PointMonitor += evtPointMonitor;
            try {
                var oPointResult = Docs.CurrentEd.GetPoint(sPrompt);
                // If the cursor never moved oCurrent is still null and the result stays null.
                if ((oPointResult.Status == PromptStatus.OK || oPointResult.Status == PromptStatus.None)
                    && oCurrent != null) {
                    oResult = lstPoly[oCurrent];
                }
            } catch (Autodesk.AutoCAD.Runtime.Exception ex) {
                string sInfo = ex.Message;
            } finally {
                // Every preview is erased and disposed whatever the prompt outcome.
                oCurrent = null;
                lstPoly.Clear();
                foreach (var poly in lstItems) {
                    oTrMan.EraseTransient(poly.Key, oViews);
                    poly.Key.Dispose();
                }
                lstItems.Clear();
            }
            // The point monitor is removed and OSMODE restored after the finally block.
            Docs.CurrentEd.PointMonitor -= evtPointMonitor;
            Application.SetSystemVariable("OSMODE", oOsmode);
            lstPoly.Clear();
            return oResult;
        }
        /// <summary>
        /// Cuts off some slices of this polyline. Displaying transient drawings after cutting this line changes the internal DB related object handle and
        /// so sets the DB unrestorable from database.
        /// Because this method uses a lot of transient objects the database transaction is nested
        /// (to omit the database handle conflict)!
        /// </summary>
        /// <returns></returns>
        public PlineSegmentCollection SelectSection() {
            Point3d ptStart;
            Point3d ptEnde;
            Point3dCollection lstPoints = GetVertices(-1);
            PlineSegmentCollection lstNewSegments = null;
            ptStart = new Point3d();
            ptEnde = new Point3d();
            bool wasSelected = false;
            bool useDialog = true;
            Database _db = Docs.CurrentDb;
            Editor _ed = Docs.CurrentDoc.Editor;
            ObjectId nSquare = Symbols.GetOrCreateSquare();
            ObjectId nTriangle = Symbols.GetOrCreateTriangle();
            double nOldSize = _ed.GetCurrentView().Height;
            double nMeasure = 80.0;
            int nColor = 6;
            // The dialog is used unless the stored setting is an Int32 other than 1.
            var oSetting = ScProduct.ScSubKeyValueGet("DrawLeadPolygon", "PlineFollowUseDialog");
            if (oSetting != null && oSetting.GetType() == typeof(Int32))
                useDialog = Conv.ToInt(oSetting) == 1;
            oSetting = ScProduct.ScSubKeyValueGet("DrawLeadPolygon", "PlineFollowSelectPoints");
            // A stored 1 means picks start in the on-curve mode (nearest point on the segments);
            // otherwise they snap to the nearest vertex.
            bool doGetRealPointStd = (oSetting != null && (Int32)oSetting == 1);
            bool doGetRealPoint = !doGetRealPointStd;

            object oOsmode = Application.GetSystemVariable("OSMODE");
            int nOsmode = System.Convert.ToInt32(oOsmode);
            // Markers are scaled to a eightieth of the view height and rescaled in the monitor
            // after zooming.
            Scale3d matScale = new Scale3d(nOldSize / nMeasure);
            var lstSymbols = new List<BlockReference>();
            Line oLine = null;
            IntegerCollection oViews = View.GetViewportNumbers();
            TransientDrawingMode nMode = TransientDrawingMode.DirectShortTerm;
            TransientManager oTrMan = TransientManager.CurrentTransientManager;
            PointMonitorEventHandler evtPointMonitor = null;
            var strToolTip = "Wählen Sie den Anfangspunkt der Verfolgung.";
            // Everything runs inside a transaction on the current database, including the final
            // GetSegments call.
            TransactionHelper.RunIn(_db, _tr => {
                Document doc = Docs.Get(_db);
                try {
                    #region selection zone

                    foreach (Point3d ptPoint in lstPoints) {
                        BlockReference oRef = new BlockReference(ptPoint, nSquare);
                        oRef.ScaleFactors = matScale;
                        oRef.ColorIndex = nColor;
                        oTrMan.AddTransient(oRef, nMode, 128, oViews);
                        lstSymbols.Add(oRef);
                    }
                    oLine = new Line(Point3d.Origin, Point3d.Origin);
                    oLine.ColorIndex = nColor;
                    oLine.LinetypeId = ObjectId.Null;
                    oLine.LineWeight = LineWeight.LineWeight000;
                    oTrMan.AddTransient(oLine, TransientDrawingMode.Contrast, 128, oViews);
                    PromptPointOptions oPointOptions = null;
                    PromptPointResult oPointResult = null;
                    bool isFor = true;
                    ScPlineFollowMethod oDlg = null;
                    if (useDialog)
                        oDlg = ScPlineFollowMethod.ShowCursorMenu(doGetRealPoint, nOsmode);
                    #region Point Monitor
                    // The monitor syncs the mode from the dialog, rescales the markers after a
                    // zoom, moves the rubber line to the vertex or curve point the pick would use
                    // and adds the current prompt to the tooltip.
                    evtPointMonitor = delegate (object oSender, PointMonitorEventArgs e) {
                        if (useDialog && oDlg != null) {
                            oDlg.Move(false);
                            doGetRealPoint = oDlg.GetRealPoint;
                        }
                        try {
                            double nNewSize = _ed.GetCurrentView().Height;
                            if (nNewSize != nOldSize) {
                                matScale = new Scale3d(nNewSize / nMeasure);
                                foreach (BlockReference oRef in lstSymbols) {
                                    oRef.ScaleFactors = matScale;
                                    oTrMan.UpdateTransient(oRef, oViews);
                                }
                                nOldSize = nNewSize;
                            }
                            if (oLine != null && !oLine.IsDisposed) {
                                Point3d ptRaw;
                                Point3d ptCalc;
                                // Vertex mode searches the remaining candidate vertices, starting
                                // from the first marker's position.
                                if (doGetRealPoint) {
                                    ptRaw = e.Context.RawPoint;
                                    ptCalc = lstSymbols[0].Position;
                                    foreach (Point3d ptPoint in lstPoints) {
                                        if (ptPoint.DistanceTo(ptRaw) < ptCalc.DistanceTo(ptRaw))
                                            ptCalc = ptPoint;
                                    }
                                } else {
                                    ptRaw = e.Context.RawPoint;
                                    if (e.Context.PointComputed)
                                        ptCalc = ClosestPointTo(e.Context.ComputedPoint);
                                    else
                                        ptCalc = ClosestPointTo(ptRaw);
                                }
                                oLine.StartPoint = ptRaw;
                                oLine.EndPoint = ptCalc;
                                oTrMan.UpdateTransient(oLine, oViews);
                            }

                            var strAdd = "";
                            // A line break is inserted only when an existing tooltip does not
                            // already end with one.
                            if ((e.Context.ToolTipText != null) && (e.Context.ToolTipText != "") && e.Context.ToolTipText.Substring(e.Context.ToolTipText.Length - 1) != "\n")
                                strAdd = "\r\n";
                            e.AppendToolTipText(strAdd + strToolTip);
                            doc.Editor.SetCurrentView(doc.Editor.GetCurrentView());
                        } catch (Autodesk.AutoCAD.Runtime.Exception ex) {
                            string sInfo = ex.Message;
                        }
                    };
                    #endregion
                    _ed.PointMonitor += evtPointMonitor;
                    oPointOptions = new PromptPointOptions("\nAnfangspunkt der Verfolgung [Außerhalb/Stützpunkte]: ", "Außerhalb Stützpunkte");
                    oPointResult = null;
                    while (isFor) {
                        // Vertex mode needs OSMODE 0 so the raw pick decides the nearest vertex;
                        // on-curve mode uses the dialog's snap setting or the original OSMODE.
                        if (doGetRealPoint)
                            Application.SetSystemVariable("OSMODE", 0);
                        else
                            Application.SetSystemVariable("OSMODE", (useDialog && oDlg != null) ? oDlg.Osmode : nOsmode);
                        oPointResult = _ed.GetPoint(oPointOptions);
                        if (oPointResult.Status == PromptStatus.OK) {
                            // The nearest vertex becomes the start; its marker and every equal
                            // point are removed so the end pick cannot land on the same vertex.
                            if (doGetRealPoint) {
                                ptStart = lstPoints[0];
                                foreach (Point3d ptPoint in lstPoints) {
                                    if (ptPoint.DistanceTo(oPointResult.Value) < ptStart.DistanceTo(oPointResult.Value))
                                        ptStart = ptPoint;
                                }
                                foreach (BlockReference oRef in lstSymbols.Where(oRef => oRef.Position.DistanceTo(ptStart) == 0).ToList()) {
                                    lstSymbols.Remove(oRef);
                                    oTrMan.EraseTransient(oRef, oViews);
                                    oRef.Dispose();
                                }
                                foreach (Point3d ptPoint in lstPoints.Cast<Point3d>().Where(ptPoint => ptPoint.DistanceTo(ptStart) == 0).ToList())
                                    lstPoints.Remove(ptPoint);
                                isFor = false;
                            } else
                                try {
                                    ptStart = ClosestPointTo(oPointResult.Value);
                                    isFor = false;
                                } catch (System.Exception ex) {
                                    string sInfo = ex.Message;
                                    isFor = true;
                                }
                        } else if (oPointResult.Status == PromptStatus.Keyword) {
                            // The first keyword switches to on-curve mode, the other to vertex
                            // mode, and the dialog is kept in sync.
                            doGetRealPoint = oPointResult.StringResult == "Außerhalb" ? false : true;
                            if (useDialog && oDlg != null)
                                oDlg.GetRealPoint = doGetRealPoint;
                        } else
                            isFor = false;
                    }
                    // The start gets a triangle marker (colour 3) and the mode resets to the
                    // default before the end is requested.
                    if (oPointResult != null && oPointResult.Status == PromptStatus.OK) {
                        BlockReference oRef = new BlockReference(ptStart, nTriangle);
                        oRef.ScaleFactors = matScale;
                        oRef.ColorIndex = 3;
                        oTrMan.AddTransient(oRef, nMode, 128, oViews);
                        _ed.UpdateScreen();
                        lstSymbols.Add(oRef);
                        doGetRealPoint = !doGetRealPointStd;
                        if (useDialog && oDlg != null)
                            oDlg.GetRealPoint = doGetRealPoint;
                        isFor = true;
                        strToolTip = "Wählen Sie den Endpunkt der Verfolgung.";
                        oPointOptions.SetMessageAndKeywords("\nEndpunkt der Verfolgung [Außerhalb/Stützpunkte]: ", "Außerhalb Stützpunkte");
                        while (isFor) {
                            if (doGetRealPoint)
                                Application.SetSystemVariable("OSMODE", 0);
                            else
                                Application.SetSystemVariable("OSMODE", (useDialog && oDlg != null) ? oDlg.Osmode : nOsmode);
                            oPointResult = _ed.GetPoint(oPointOptions);
                            if (oPointResult.Status == PromptStatus.OK) {
                                // With the dialog open its current mode overrides the mode from
                                // the keyword or default.
                                if (useDialog && oDlg != null)
                                    doGetRealPoint = oDlg.GetRealPoint;
                                if (doGetRealPoint) {
                                    ptEnde = lstPoints[0];
                                    foreach (Point3d ptPoint in lstPoints) {
                                        if (ptPoint.DistanceTo(oPointResult.Value) < ptEnde.DistanceTo(oPointResult.Value))
                                            ptEnde = ptPoint;
                                    }
                                    isFor = false;
                                } else
                                    try {
                                        ptEnde = ClosestPointTo(oPointResult.Value);
                                        isFor = false;
                                    } catch (System.Exception ex) {
                                        string sInfo = ex.Message;
                                        isFor = true;
                                    }
                                // The end gets its own triangle marker (colour 140) only when it
                                // differs from the start; when they coincide an error message is
                                // shown.
                                if (ptEnde.DistanceTo(ptStart) > 0) {
                                    oRef = new BlockReference(ptEnde, nTriangle);
                                    oRef.ScaleFactors = matScale;
                                    oRef.ColorIndex = 140;
                                    oTrMan.AddTransient(oRef, nMode, 128, oViews);
                                    _ed.UpdateScreen();
                                    lstSymbols.Add(oRef);
                                    isFor = false;
                                } else {
                                    MsgBox.ShowError("Anfangs- und Endpunkt der Verfolgung dürfen nicht identisch sein, " + ScProduct.ScUserName + "!\nBitte wählen Sie einen anderen Endpunkt der Verfolgung!");
                                }
                            } else if (oPointResult.Status == PromptStatus.Keyword) {
                                doGetRealPoint = oPointResult.StringResult == "Außerhalb" ? false : true;
                                if (useDialog && oDlg != null)
                                    doGetRealPoint = oDlg.GetRealPoint;
                            } else
                                isFor = false;
                        }
                    }
                    // The selection counts only when the last prompt ended with a picked point.
                    wasSelected = oPointResult.Status == PromptStatus.OK;
                    if (useDialog && oDlg != null) {
                        oDlg.Close();
                        oDlg.Dispose();
                    }
                    #endregion
                } catch (Autodesk.AutoCAD.Runtime.Exception ex) {
                    string sInfo = ex.Message;
                } finally {
                    if (evtPointMonitor != null)
                        _ed.PointMonitor -= evtPointMonitor;
                    // Markers are shrunk and hidden before being erased and disposed.
                    foreach (BlockReference oRef in lstSymbols) {
                        oRef.ScaleFactors = new Scale3d(1.0E-05);
                        oRef.Visible = false;
                        oTrMan.UpdateTransient(oRef, oViews);
                        doc.Editor.SetCurrentView(doc.Editor.GetCurrentView());
                    }
                    foreach (BlockReference oRef in lstSymbols) {
                        oTrMan.EraseTransient(oRef, oViews);
                        oRef.Dispose();
                    }
                    lstSymbols.Clear();
                    if (oLine != null) {
                        oTrMan.EraseTransient(oLine, oViews);
                        oLine.Dispose();
                    }
                }
                // OSMODE is restored before GetSegments, which may prompt again with OSMODE set to
                // 0.
                Application.SetSystemVariable("OSMODE", oOsmode);
                if (wasSelected) {
                    lstNewSegments = GetSegments(ptStart, ptEnde);
                }
            });

            return lstNewSegments;
        }

        /// <summary>
        /// Closed outlines, gapless chains and single segments return an array holding this same
        /// instance. Otherwise a new piece starts after each 2D gap larger than 0.001: A-B, B-C,
        /// D-E gives [A-B, B-C] and [D-E]. The pieces share the original segment objects and their
        /// Ids are not renumbered.
        /// </summary>
        public PlineSegmentCollection[] SplitAtGaps() {
            var lstResult = new List<PlineSegmentCollection>();
            if (Count == 1 || !HasGaps || Closed) {
                lstResult.Add(this);
            } else {
                lstResult.Add(new PlineSegmentCollection());
                for (var i = 0; i <= Count - 2; i++) {
                    lstResult.Last().Add(this[i]);
                    if (this[i].End2d.GetDistanceTo(this[i + 1].Start2d) > 0.001)
                        lstResult.Add(new PlineSegmentCollection());
                }
                lstResult.Last().Add(Last);
            }
            return lstResult.ToArray();
        }
        /// <summary>
        /// Merges outlines by dropping every segment that occurs more than once across the inputs
        /// (for two squares sharing an edge, both copies of that edge vanish) and chaining what
        /// remains into new collections. A single input is returned as it is; an empty or null
        /// input gives an empty array.
        /// </summary>
        public static PlineSegmentCollection[] Union(IEnumerable<PlineSegmentCollection> inputCollections) {
            if ((inputCollections == null) || (inputCollections.Count() == 0)) return new PlineSegmentCollection[0];
            else if (inputCollections.Count() == 1)
                return inputCollections.ToArray();
            else {
                var outCollections = new List<PlineSegmentCollection>();
                var oldSegments = new Dictionary<PlineSegment, List<PlineSegment>>();
                PlineSegment[] foldSegments = inputCollections.SelectMany(s => s).Where(s => !s.IsZeroLength).ToArray();
                var inputSegments = inputCollections.SelectMany(s => s).Where(s => !s.IsZeroLength).ToArray();
                for (int i = 0; i < inputSegments.Length; i++) {
                    var segment = inputSegments[i];
                    // Groups equal segments with IsEqualTo by a linear search over the keys, so
                    // grouping costs O(n²).
                    var newSeg = oldSegments.Keys.FirstOrDefault(s => s.IsEqualTo(segment));
                    if (newSeg == null) {
                        newSeg = segment;
                        oldSegments.Add(newSeg, new List<PlineSegment> { newSeg });
                    } else oldSegments[newSeg].Add(segment);
                }
                if (oldSegments.Count == 0) return outCollections.ToArray();
                // Any segment that appears in more than one place is removed entirely, not just
                // its duplicates.
                foreach (PlineSegment old in oldSegments.Keys.ToArray())
                    if (oldSegments[old].Count > 1)
                        oldSegments.Remove(old);
                if (oldSegments.Count == 0) return outCollections.ToArray();
                List<PlineSegment> segs = new List<PlineSegment>(oldSegments.Keys);
                PlineSegmentCollection current = new PlineSegmentCollection();
                outCollections.Add(current);
                // Chaining: take any remaining segment, then repeatedly append one whose start or
                // end lies within 0.001 of the chain end, reversing it in place when its end
                // matched; these are the input segment objects, so the inputs change too.
                do {
                    if (current.Count == 0) {
                        PlineSegment seg = segs[0];
                        segs.Remove(seg);
                        current.Add(seg);
                    } else {
                        PlineSegment seg = segs.FirstOrDefault(s => current.Last.End2d.IsEqualTo(s.Start2d, new Tolerance(0.001, 0.001)) || current.Last.End2d.IsEqualTo(s.End2d, new Tolerance(0.001, 0.001)));
                        if (seg != null) {
                            segs.Remove(seg);
                            if (current.Last.End2d.IsEqualTo(seg.End2d, new Tolerance(0.001, 0.001)))
                                seg.Reverse();
                            current.Add(seg);
                            // A chain whose end returns to its start is finished and a new chain
                            // begins with the next remaining segment.
                            if (current.Last.End2d.IsEqualTo(current.First.Start2d, new Tolerance(0.001, 0.001)) && segs.Count > 0) {
                                current = new PlineSegmentCollection();
                                seg = (segs[0]);
                                segs.Remove(seg);
                                current.Add(seg);
                                outCollections.Add(current);
                            }
                        } else {
                            // No segment continues the chain, so an open chain is left as it is
                            // and a new one starts.
                            current = new PlineSegmentCollection();
                            seg = (segs[0]);
                            segs.Remove(seg);
                            current.Add(seg);
                            outCollections.Add(current);
                        }
                    }
                } while (segs.Count > 0);
                return outCollections.ToArray();
            }
        }
        #endregion
    }
}
