/*
 * Helpers for curves and lightweight polylines that turn closed curves into regions, test
 * containment, insert shared vertices, count vertices, report and export geometry errors, and
 * unite polygons. Most geometry is handed to a PlineSegmentCollection built from the curve, and
 * error results are carried in the PlineErrorData struct at the end. Highlighted errors are added
 * through PlineErrorMarkerCollection. Methods that open database objects either use a caller's
 * transaction or start one through TransactionHelper. The interactive InsertOnCurve variants first
 * gather picks from the current editor, then open the chosen polylines for write and split their
 * segments.
 */
#region Imports

using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

using braraVia.Common;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using g3 = Teigha.Geometry;
using td = Teigha.DatabaseServices;
using ex = Teigha.Runtime.Exception;
using ErrorStatusEx = Teigha.Runtime.ErrorStatusException;

#endregion Imports

namespace braraVia.AutoCAD
{
    /// <summary>
    /// Static extension methods on Teigha curves, region and object ids; none of them keeps state
    /// between calls.
    /// </summary>
    public static class Pline
    {
        /// <summary>
        /// Erzeugt aus einem BricsCAD-Curve-Objekt ein Region-Objekt
        /// </summary>
        /// <param name="oCurve"></param>
        /// <returns></returns>
        public static td.Region AsRegion(this td.Curve oCurve)
        {
            // Only a closed curve is passed to region creation; an open curve yields null at once.
            if (oCurve.Closed)
            {
                // The curve is wrapped in a one-item collection because CreateFromCurves takes a
                // collection and returns a new one.
                td.DBObjectCollection oCol = new td.DBObjectCollection();
                oCol.Add(oCurve);
                try
                {
                    // Only the first region of the result is returned; any further regions in the
                    // returned collection are not passed on.
                    oCol = td.Region.CreateFromCurves(oCol);
                    if (oCol.Count > 0) return oCol[0] as td.Region;
                }
                catch (ex cadExc)
                {
                    string sMsg = cadExc.Message;
                }
                // Reached when creation throws or produces no region, so the caller gets null in
                // both cases and cannot tell them apart.
                return null;
            }
            else return null;
        }

        /// <summary>
        /// Prüft ob sich ein Punkt innerhalb einer Polyline/Polygon befindet
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static bool Contains(this td.Curve oCurve, g3.Point3d oPoint)
        {
            // A new segment collection is built from the curve on every call, and the
            // point-in-polygon test is done there.
            return new PlineSegmentCollection(oCurve).Contains(oPoint);
        }

        /// <summary>
        /// Prüft, ob das zweite Polygon innerhalb des ersten enthalten ist.
        /// </summary>
        /// <param name="oOuter"> - äußerer geschlossener Linienzug</param>
        /// <param name="oInner"> - innerer geschlossener Linienzug</param>
        /// <returns>true, wenn oInner innerhalb von oOuter enthalten ist.</returns>
        public static bool Contains(this td.Curve oOuter, td.Curve oInner)
        {
            // Both curves are turned into PlineGeometryData and the test is passed to the overload
            // below.
            return Contains(PlineGeometryData.FromCurve(oOuter), PlineGeometryData.FromCurve(oInner));
        }

        /// <summary>
        /// Prüft ob ein Linienzug einen zweiten Linienzug enthält.
        /// Die Geschlossenheit der Linienzüge wird dabei nicht geprüft.
        /// </summary>
        /// <param name="oOther"></param>
        /// <returns></returns>
        public static bool Contains(this PlineGeometryData oThis, PlineGeometryData oOther)
        {
            // C# binds an instance method ahead of an extension method, so this call reaches
            // PlineGeometryData's own Contains when that type declares one.
            return oThis.Contains(oOther);
        }

        /// <summary>
        /// Zerlegt einen Flächenbereich in seine einzelnen Polygone und löscht
        /// den Flächenbereich anschließend.
        /// </summary>
        /// <param name="oObject"></param>
        /// <returns>Objektbezüge der neu erzeugten Polygone</returns>
        public static td.ObjectIdCollection CreatePolygons(this td.Region region)
        {
            // Each polygon that FromRegion extracts from the region is drawn as its own entity,
            // and its new id is collected in extraction order.
            td.ObjectIdCollection idCol = new td.ObjectIdCollection();
            PlineSegmentCollection[] polyColArray = PlineSegmentCollection.FromRegion(region);
            foreach (PlineSegmentCollection polyCol in polyColArray)
                idCol.Add(polyCol.Draw(region.Database.TransactionManager.TopTransaction, region));
            return idCol;
        }

        /// <summary>
        /// Bestimmt den nächstgelegenen Punkt auf einer Polyline zu einem 
        /// anderen gegebenen Punkt.
        /// </summary>
        /// <param name="_tr"></param>
        /// <param name="nCurve">Objektbezug der Polylinie</param>
        /// <param name="ptPoint">Der gegebene Punkt</param>
        /// <param name="isExtend">Kurve für die Abfrage verlängern</param>
        /// <returns></returns>
        public static g3.Point3d GetClosestPointTo(td.Transaction _tr, td.ObjectId nCurve, g3.Point3d ptPoint, bool isExtend)
        {
            // Origin is only a starting value; success replaces it with the curve's closest point
            // and failure with the input point.
            g3.Point3d ptClosest = g3.Point3d.Origin;

            try
            {
                // The curve is opened read-only and disposed by the using block; a non-curve id
                // makes the cast null, the following call throws, and the catch returns the input
                // point.
                using (td.Curve oCurve = _tr.GetObject(nCurve, td.OpenMode.ForRead) as td.Curve)
                {
                    // With isExtend true the closest point may lie on the curve's extension beyond
                    // its ends.
                    ptClosest = oCurve.GetClosestPointTo(ptPoint, isExtend);
                }
            }
            catch (Exception exc)
            {
                string sMsg = exc.Message;
                ptClosest = ptPoint;
            }
            return ptClosest;
        }

        /// <summary>
        /// Liefert Informationen über geometrische Fehler der übergebenen
        /// Polylinie in Form einer PlineErrorData-Struktur.
        /// Wenn doHighlight '= true' ist, werden die Fehlerpunkte jeden Typs
        /// mit PlineErrorMarker gehighlighted. und die PlineErrorData-Struktur
        /// enthält die PlineErrorMarker.Key-Properties.
        /// </summary>
        /// <param name="oEnt"></param>
        /// <returns></returns>
        public static PlineErrorData GetErrors(this td.Curve oCurve, bool doHighlight = false)
        {
            PlineErrorData errorData;

            // With highlighting the marker collection analyses the curve and places markers;
            // otherwise the curve is only analysed through the PlineErrorData constructor.
            if(doHighlight)
                errorData = PlineErrorMarkerCollection.Add(oCurve);
            else
                errorData = new PlineErrorData(oCurve);

            return errorData;
        }

        /// <summary>
        /// Die Methode liefert eine CadPoint3dCollection mit allen Stützpunkten
        /// (Scheitelpunkten) der Polylinie.
        /// Eventuelle Bubles werden anhand des Winkeparameters "nArcAngle" gezeichnet.
        /// </summary>
        /// <param name="oCurve">Die Polylinie</param>
        /// <param name="nArcAngle">Zeichnegenauigkeit der Bögen (im Bogenmaß)</param>
        /// <returns></returns>
        public static g3.Point3dCollection GetPoints(this td.Curve oCurve, double nArcAngle = 0)
        {
            g3.Point3dCollection oCol;

            // Duplicate vertices are removed before sampling so they add no zero-length output
            // points.
            PlineSegmentCollection oPSC = new PlineSegmentCollection(oCurve);
            oPSC.CleanDoubles();
            // Bulged polylines are approximated by sub-segments of at most nArcAngle each;
            // straight-only ones return their vertices directly.
            if (oPSC.HasBulges)
                oCol = oPSC.GetSegments(nArcAngle).Vertices;
            else
                oCol = oPSC.GetVertices(-1);
            return oCol;
        }

        public static g3.Point3dCollection GetPoints(this td.Curve oCurve, double nArcAngle, bool isClockwise)
        {
            g3.Point3dCollection oCol;

            PlineSegmentCollection oPSC = new PlineSegmentCollection(oCurve);
            // Direction is flipped before cleaning and sampling so the returned points run in the
            // requested orientation.
            if (oPSC.Clockwise != isClockwise) oPSC.Reverse();
            oPSC.CleanDoubles();
            if (oPSC.HasBulges)
                oCol = oPSC.GetSegments(nArcAngle).Vertices;
            else
                oCol = oPSC.GetVertices(-1);
            return oCol;
        }

        /// <summary>
        /// liefert die Punkte der Polyline als Point3dCollection
        /// Bulges werden als eine Abfolge von Punkten, die auf dem Bulge liegen wiedergegeben.
        /// Der Parameter "nArcAngle" gibt die zu approximierende Auflösung des Bulges an. Er ist in Grad anzugeben.
        /// </summary>
        public static g3.Point3dCollection GetSegmentedPoints(this td.Curve oCurve, double nArcAngle)
        {
            g3.Point3dCollection allPoints = new g3.Point3dCollection();

            PlineSegmentCollection oPSC = new PlineSegmentCollection(oCurve);
            oPSC.CleanDoubles();

            // A zero angle falls back to the drawing's cleanup setting and, if that is also zero,
            // to 5 degrees.
            if (nArcAngle == 0) nArcAngle = SelraTix.CleanupSettings.FromDwg.AngleOfArcSegments;
            if (nArcAngle == 0) nArcAngle = 5;
            // Degrees are converted to radians, so the default 5 becomes about 0.0873.
            nArcAngle = nArcAngle / 180 * Math.PI;

            foreach (PlineSegment plSeg in oPSC)
            {
                if (plSeg.IsArc)
                {
                    // Only the start of each arc sub-segment is added; the arc's end point arrives
                    // as the next segment's start or through the closing step below.
                    Points.AddRange(allPoints, plSeg.GetSegments(nArcAngle).Select(s => s.Start));
                }
                else
                {
                    // A straight segment contributes its start point and its midpoint.
                    allPoints.Add(plSeg.Start);
                    allPoints.Add(plSeg.Mid);
                }
            }
            // A closed ring is closed by repeating the first point when the last one differs; an
            // open curve gets the curve's end point, since each segment only added its start side.
            if (oPSC.Closed && allPoints[0].DistanceTo(allPoints[allPoints.Count - 1]) > 0)
                allPoints.Add(allPoints[0]);
            else if (!oPSC.Closed && allPoints.Count > 0)
                allPoints.Add(oCurve.EndPoint);
            return allPoints;
        }

        /// <summary>
        /// Verschneidet eine Polylinie zu einem Stützpunkt (LWPOLYLINE)
        /// </summary>
        public static void InsertOnCurve(this td.ObjectId polyline,
            g3.Point3d? point = null)
        {
            // A null id makes the user pick an LWPOLYLINE; a cancelled pick leaves the id null and
            // nothing is changed.
            if (polyline.IsNull)
            {
                var peo = new PromptEntityOptions("\r\nPolylinie wählen: ")
                {
                    AllowObjectOnLockedLayer = false
                };
                peo.SetRejectMessage("Objekt muss vom Typ Polylinie (LWPOLYLINE) sein");
                peo.AddAllowedClass(typeof(td.Polyline), true);
                PromptEntityResult res = Docs.CurrentEd.GetEntity(peo);
                if (res.Status == PromptStatus.OK)
                    polyline = res.ObjectId;
            }

            // Without a given point the user is asked for one; a cancelled prompt leaves it empty.
            if (!point.HasValue)
            {
                PromptPointResult res = Docs.CurrentEd.GetPoint("\r\nPosition für neuen Stützpunkt wählen: ");
                if (res.Status == PromptStatus.OK)
                    point = res.Value;
            }
            // Work is done only when both a polyline and a point are present; otherwise the method
            // returns silently.
            if (!polyline.IsNull && point.HasValue)
            {
                TransactionHelper.Run((td.Transaction trans) =>
                {
                    // The cast is null for any entity that is not a lightweight polyline, which is
                    // then skipped.
                    td.Polyline poly = trans.GetObject(polyline, td.OpenMode.ForWrite) as td.Polyline;
                    if (poly != null) InsertOnCurve(poly, point.Value);
                });
            }
        }

        /// <summary>
        /// Snaps the point onto the polyline and, if it falls strictly inside a segment, splits
        /// that segment there, also splitting an arc's bulge between the two halves.
        /// </summary>
        public static void InsertOnCurve(this td.Polyline poly,
            g3.Point3d point)
        {
            // Punkt des Stützpunktes am Polygon anlegen
            point = poly.GetClosestPointTo(point, false);

            // Ende filtern, wenn der Stützpunkt nicht am Linienabschnitt liegt (Anf/Ende)
            double infFrom = poly.GetParameterAtPoint(point);
            // The integer part of the parameter is the index of the segment's start vertex, e.g. a
            // parameter of 2.4 lies on segment 2 between parameters 2 and 3.
            double infTo = Math.Floor(infFrom);
            // Clamping to EndParam keeps the segment end valid; a point exactly at the end gives
            // infFrom, infTo and infOver all equal, so the test below rejects it.
            double infOver = Math.Min(poly.EndParam, infTo + 1);

            // Distances along the curve let the test reject points within 0.0001 of either segment
            // end, which would create near-duplicate vertices.
            double distance = poly.GetDistanceAtParameter(infFrom);
            double distanceFrom = poly.GetDistanceAtParameter(infTo);
            double distanceTo = poly.GetDistanceAtParameter(infOver);

            // Vorhandene Segmente aufteilen (von und nach dem Stützpunkt jeweils ein Segment
            if (infTo != infFrom && infTo != infOver
                && infFrom != infOver
                && Math.Abs(distance - distanceFrom) > 0.0001
                && Math.Abs(distance - distanceTo) > 0.0001
                )
            {
                // The parameter's integer part doubles as the vertex index whose bulge describes
                // this segment.
                int index = (int)(infTo);     // Index des Segments
                double ausbuchtung = poly.GetBulgeAt(index);        // Ausbuchtung des Segments
                // For a straight segment both halves keep bulge 0, since this copy is never
                // changed.
                double ausbuchtungNew = ausbuchtung;                // Neue Ausbuchtung des Segments

                // gebogenes Polylinien-Segment
                if (ausbuchtung != 0)
                {
                    // Midway parameters of the two sub-arcs give their arc midpoints, e.g. 2.2 and
                    // 2.7 for infFrom 2.4 on segment 2.
                    double middle1 = infTo + (infFrom - infTo) * 0.5;
                    double middle2 = infFrom + (infOver - infFrom) * 0.5;
                    // The sign of the original bulge keeps the arc turning the same way in both
                    // halves.
                    double dexter = ausbuchtung < 0 ? -1 : 1;

                    // All points are read before SetBulgeAt and AddVertexAt change the geometry,
                    // which would shift the parameters.
                    g3.Point3d pA = poly.GetPointAtParameter(middle1);
                    g3.Point3d pB = poly.GetPointAtParameter(middle2);
                    g3.Point3d pC = poly.GetPointAtParameter(infTo);
                    g3.Point3d pD = poly.GetPointAtParameter(infOver);

                    // Chord midpoints of the two sub-arcs, from segment start to new point and
                    // from new point to segment end.
                    g3.Point3d pH1 = Points.Mid(pC, point);
                    g3.Point3d pH2 = Points.Mid(pD, point);

                    // Bulge equals sagitta divided by half the chord, e.g. a sub-arc with
                    // half-chord 2 and arc midpoint 0.5 from the chord midpoint gets bulge 0.25
                    // times the original sign.
                    ausbuchtung = pH1.DistanceTo(pA) / pC.DistanceTo(pH1) * dexter;
                    ausbuchtungNew = pH2.DistanceTo(pB) / pD.DistanceTo(pH2) * dexter;
                    // The existing vertex keeps the first sub-arc; the second sub-arc's bulge goes
                    // onto the new vertex.
                    poly.SetBulgeAt(index, ausbuchtung);
                }

                // Neuen Stützpunkt in die Polylinie einfügen
                poly.AddVertexAt(index + 1, Points.To2d(point), ausbuchtungNew, 0, 0);
            }
        }

        /// <summary>
        /// Verschneidet poly2 mit den Stützpunkten von poly1 und umgekehrt (andReverse)
        /// </summary>
        public static void InsertOnCurve(this td.Polyline poly1, td.Polyline poly2, bool andReverse = true)
        {
            // Each poly1 vertex lying within 0.001 of poly2 is inserted into poly2, then the roles
            // swap once with andReverse false so the recursion stops.
            try
            {
                // poly1 is not changed in this loop, so its vertex count stays fixed while poly2
                // grows.
                for (int i = 0; i < poly1.NumberOfVertices; i++)
                    if (poly1.GetPoint3dAt(i).DistanceTo(poly2.GetClosestPointTo(poly1.GetPoint3dAt(i), false)) < 0.001)
                        InsertOnCurve(poly2, poly1.GetPoint3dAt(i));

                // An exception ends the pass at that point; insertions already made stay in the
                // polylines.
                if (andReverse) InsertOnCurve(poly2, poly1, false);
            }
            catch (Exception exc)
            {
                string sMsg = exc.Message;
            }
        }

        /// <summary>
        /// Verschneidet alle Polylinien gegenseitg mit den Stützpunkten der jeweils anderen
        /// </summary>
        public static void InsertOnCurve(this ICollection<td.ObjectId> objects)
        {
            // All polylines are handled in one transaction on the first id's database; ids that
            // are not lightweight polylines are skipped.
            if (objects.Count > 0)
                TransactionHelper.RunIn(objects.ElementAt(0).Database, (td.Transaction trans) =>
                  {
                      List<td.Polyline> polylines = new List<td.Polyline>();
                      foreach (td.ObjectId item in objects)
                      {
                          td.Polyline poly = trans.GetObject(item, td.OpenMode.ForWrite) as td.Polyline;
                          if (poly != null)
                              polylines.Add(poly);
                      }
                      // At least two polylines are needed for any vertex to be shared.
                      if (polylines.Count > 1)
                      {
                          // Every ordered pair is processed and each call also runs the reverse
                          // pass, so each pair is handled four times; vertices already present
                          // fail the interior test and are not inserted again.
                          for (int i = 0; i < polylines.Count; i++)
                              for (int j = 0; j < polylines.Count; j++)
                                  if (i != j) InsertOnCurve(polylines[i], polylines[j]);
                      }
                  });
        }

        public static void InsertOnCurve()
        {
            td.ObjectId poly1 = td.ObjectId.Null;
            td.ObjectId poly2 = td.ObjectId.Null;

            // The second argument is the keyword list, and AllowNone lets Enter choose the
            // selection-set mode.
            var peo = new PromptEntityOptions("\r\nErste Polylinie wählen oder [Auswahlsatz]: <Auswahlsatz> ", "Auswahlsatz")
            {
                AllowObjectOnLockedLayer = false,
                AllowNone = true
            };
            peo.SetRejectMessage("Objekt muss vom Typ Polylinie sein");
            peo.AddAllowedClass(typeof(td.Polyline), true);
            PromptEntityResult per = Docs.CurrentEd.GetEntity(peo);

            if (per.Status == PromptStatus.OK)
            {
                // weitere Anforderung behandeln
                poly1 = per.ObjectId;
                // The same options are reused for the second pick; cancelling it ends the command
                // without changes.
                peo.Message = "\r\nZweite Polylinie wählen: ";
                per = Docs.CurrentEd.GetEntity(peo);
                if (per.Status == PromptStatus.OK)
                    poly2 = per.ObjectId;
                else
                    return;

                // Both picks are opened for write in the first polyline's database and matched in
                // both directions.
                TransactionHelper.RunIn(poly1.Database, (td.Transaction trans) =>
                {
                    td.Polyline poly_1 = trans.GetObject(poly1, td.OpenMode.ForWrite) as td.Polyline;
                    td.Polyline poly_2 = trans.GetObject(poly2, td.OpenMode.ForWrite) as td.Polyline;
                    InsertOnCurve(poly_1, poly_2, true);
                });
            }
            else if ((per.Status == PromptStatus.None) || (per.Status == PromptStatus.Keyword && per.StringResult == "Auswahlsatz"))
            {
                PromptSelectionOptions pso = new PromptSelectionOptions
                {
                    AllowDuplicates = false,
                    AllowSubSelections = false,
                    MessageForAdding = "Polylinie für Stützpunktidentität auswählen: ",
                    MessageForRemoval = "Polylinie aus der Auswahl entfernen: ",
                    RejectObjectsOnLockedLayers = true,
                    SingleOnly = false,
                    SinglePickInSpace = false
                };
                td.TypedValue[] typeFilter = null;
                // Filtering on the DXF entity type limits the selection to lightweight polylines.
                typeFilter = new td.TypedValue[] { new td.TypedValue((int)(td.DxfCode.Start), "LWPOLYLINE") };
                PromptSelectionResult psr = Docs.CurrentEd.GetSelection(pso, new SelectionFilter(typeFilter));
                // A selection of a single polyline is ignored, since there would be no second
                // polyline to match.
                if (psr.Status == PromptStatus.OK && psr.Value.Count > 1)
                    InsertOnCurve(psr.Value.GetObjectIds());
            }
        }

        public static bool IsClockwise(td.Curve oCurve)
        {
            // Orientation is worked out by the segment collection built from the curve.
            return new PlineSegmentCollection(oCurve).Clockwise;
        }

        /// <summary>
        /// liefert die Anzahl der Stützpunkte einer Polylinie (egal ob LWPOLYLINE,POLYLINE oder POLYLINEMESH)
        /// </summary>
        /// <param name="oEnt">Die Polylinie</param>
        /// <returns>die Anzahl der Stützpunkte</returns> 
        public static int NumberOfVertices(td.Curve oEnt)
        {
            // Stays 0 for null and for curve types other than the three polyline kinds.
            int nNum = 0;

            if (oEnt != null)
            {
                td.Polyline oLW = oEnt as td.Polyline;
                // Lightweight polylines report their vertex count directly.
                if (oLW != null) nNum = oLW.NumberOfVertices;
                else
                {
                    if (oEnt is td.Polyline2d)
                    {
                        td.Vertex2dType nType;
                        td.Polyline2d o2D = oEnt as td.Polyline2d;
                        // Simple and fit-curve polylines count their simple vertices. Spline-fit
                        // polylines count only their spline control vertices.
                        if (o2D.PolyType == td.Poly2dType.SimplePoly || o2D.PolyType == td.Poly2dType.FitCurvePoly)
                            nType = td.Vertex2dType.SimpleVertex;
                        else
                            nType = td.Vertex2dType.SplineControlVertex;

                        // Old-style 2D polylines store vertices as separate objects, so they are
                        // enumerated inside a transaction.
                        TransactionHelper.RunIn(oEnt.Database, (td.Transaction _tr) =>
                        {
                            td.Vertex2d oV;
                            td.ObjectId vId;
                            foreach (object o in o2D)
                            {
                                // Enumeration may yield object ids, which are opened read-only, or
                                // vertex objects, which are used directly.
                                if (o is td.ObjectId)
                                {
                                    vId = (td.ObjectId)o;
                                    oV = _tr.GetObject(vId, td.OpenMode.ForRead) as td.Vertex2d;
                                }
                                else oV = (td.Vertex2d)o;

                                // Only vertices of the chosen type are counted, so fit or spline
                                // vertices produced by curve fitting are not included.
                                if (oV.VertexType == nType)
                                {
                                    nNum += 1;
                                }

                                // Each vertex is disposed right after its type is checked.
                                oV.Dispose();
                                oV = null;
                            }
                        });
                    }
                    else
                    {
                        if (oEnt is td.Polyline3d)
                        {
                            td.Polyline3d o3D = oEnt as td.Polyline3d;
                            // A simple 3D polyline counts simple vertices; any other type counts
                            // control vertices.
                            td.Vertex3dType nType = o3D.PolyType == td.Poly3dType.SimplePoly ? td.Vertex3dType.SimpleVertex : td.Vertex3dType.ControlVertex;

                            TransactionHelper.RunIn(oEnt.Database, (td.Transaction _tr) =>
                            {
                                td.PolylineVertex3d oV;
                                td.ObjectId vId;
                                foreach (object o in o3D)
                                {
                                    if (o is td.ObjectId)
                                    {
                                        vId = (td.ObjectId)o;
                                        oV = _tr.GetObject(vId, td.OpenMode.ForRead) as td.PolylineVertex3d;
                                    }
                                    else oV = (td.PolylineVertex3d)o;

                                    if (oV.VertexType == nType)
                                    {
                                        nNum += 1;
                                    }

                                    oV.Dispose();
                                    oV = null;
                                }
                            });
                        }
                    }
                }
            }
            return nNum;
        }

        /// <summary>
        /// Lets the user pick one of the given curves on screen and returns the picked curve, or
        /// null.
        /// </summary>
        public static td.Curve SelectOnScreen(IEnumerable<td.Curve> lstCurves, string sPrompt = "")
        {
            List<PlineSegmentCollection> oPlines = new List<PlineSegmentCollection>();
            td.Curve oRet = null;

            // Kurzbeschreibungen der Layer der LWPoly-Objekte anlegen
            PlineSegmentCollection pline;

            foreach (td.Curve oCurve in lstCurves)
            {
                // Each curve is wrapped with a layer caption for display and keeps the curve in
                // Tag, so the picked wrapper leads back to it.
                pline = new PlineSegmentCollection(oCurve)
                {
                    Name = "CAD-Layer: " + oCurve.Layer,
                    Tag = oCurve,
                };
                oPlines.Add(pline);
            }

            // Prompttext gegebenenfalls anpassen
            if (sPrompt == null || sPrompt == "")
                sPrompt = "\nWählen Sie ein Objekt: ";

            pline = PlineSegmentCollection.SelectOnScreen(oPlines, sPrompt);
            if (pline != null) oRet = (td.Curve)pline.Tag;

            // Tags are cleared so the discarded wrappers hold no references to the curves.
            oPlines.ForEach(oItem => oItem.Tag = null);
            oPlines.Clear();

            return oRet;
        }

        /// <summary>
        /// Die Methode liefert die Polyline abschnittsweise von einem Benutzerpunkt
        /// zum nächsten.
        /// </summary>
        /// <param name="oCurve">Die Polylinie, von der der Abschnitt gelesen werden soll</param>
        /// <returns>Die Polylinie (der ausgewählte/ausschnitt)</returns>
        public static PlineSegmentCollection SelectSection(td.Curve oCurve)
        {
            PlineSegmentCollection oRet = null;

            // The curve's document is locked while the user picks the section, which is needed
            // when the editor changes the drawing outside a command context.
            using (Docs.Get(oCurve.Database).LockDocument())
            {
                PlineSegmentCollection oObj = new PlineSegmentCollection(oCurve);
                oRet = oObj.SelectSection();
            }

            return oRet;
        }

        public static PlineErrorData ShowErrors(td.Curve oCurve)
        {
            // Analysing through the marker collection also highlights the error points in the
            // drawing.
            PlineErrorData errorData = PlineErrorMarkerCollection.Add(oCurve);
            int nDP = errorData.DoubledPoints;
            int nSI = errorData.IntersectionPoints;

            // Four cases: no errors shows an info box; otherwise a message for only doubled
            // points, only self-intersections, or both, e.g. 1 doubled point and 3 crossings give
            // the combined message.
            if (nDP + nSI == 0)
                MsgBox.ShowInfo(
                    $"Die gewählte Polylinie hat keine geometrischen Fehler, {SelraTix.ScProduct.ScUserName}!", "");
            else if (nSI == 0)
                Docs.CurrentEd.WriteMessage("\nDiese Polylinie hat " +
                    (nDP == 1 ? "einen doppelten Stützpunkt" : nDP.ToString() + " doppelte Stützpunkte") + "\n");
            else if (nDP == 0)
                Docs.CurrentEd.WriteMessage("\nDiese Polylinie überschneidet sich an " +
                    (nSI == 1 ? "einer Stelle" : nSI.ToString() + " Stellen") + " mit sich selbst\n");
            else
                Docs.CurrentEd.WriteMessage("\nDiese Polylinie hat " +
                    (nDP == 1 ? "einen doppelten Stützpunkt" : nDP.ToString() + " doppelte Stützpunkte") + "\n" +
                    "und überschneidet sich an " +
                    (nSI == 1 ? "einer Stelle" : nSI.ToString() + " Stellen") + " mit sich selbst\n");

            return errorData;
        }

        /// <summary>
        /// Schreibt protokollierte Informationen zu den Polygonen mit Fehlern in der Geometrie in eine Datei
        /// </summary>
        public static string ExportPolygonErrors(td.ObjectIdCollection lstObjects)
        {
            // An empty id collection returns null without creating a file.
            if (lstObjects.Count > 0)
            {
                // The report sits next to the current drawing with the drawing's extension
                // replaced, and FileMode.Create overwrites an earlier report.
                string sFile = Docs.CurrentFile.FileNameReplaceExtension("_PolygonErrors.err");
                try
                {
                    FileStream fs = new FileStream(sFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    StreamWriter oFile = new StreamWriter(fs);

                    TransactionHelper.Run((td.Transaction _tr) =>
                    {
                        foreach (td.ObjectId id in lstObjects)
                        {
                            // Erased objects are skipped without any line in the report.
                            if (Objects.Erased(id))
                                continue;

                            string sClass = id.ObjectClass.Name;
                            // The handle is written in hex, matching how handles are shown in the
                            // drawing.
                            string sHandle = id.Handle.Value.ToString("X");

                            // Only lightweight and old-style 2D polylines are analysed; any other
                            // class gets a one-line note with its handle.
                            if (sClass == "AcDbPolyline" || sClass == "AcDb2dPolyline")
                            {
                                PlineErrorData errorData;

                                // Opened for write because the marker collection may add or remove
                                // highlight markers for it.
                                using (td.Curve oCurve = _tr.GetObject(id, td.OpenMode.ForWrite) as td.Curve)
                                {
                                    string sLayer = oCurve.Layer;
                                    // Removing the four-character prefix of the class name leaves
                                    // the type name for the report.
                                    string sMsg = sClass.Substring(4) + "\t\t" + sLayer + "\t\t";
                                    // Checks run in order, so an open curve is reported as open
                                    // only, and a zero-area closed curve is not analysed further.
                                    if (!oCurve.Closed)
                                        oFile.WriteLine(sMsg + "Polylinie ist nicht geschlossen");
                                    else if (oCurve.Area == 0)
                                        oFile.WriteLine(sMsg + "Polylinie hat einen Flächeninhalt von 0.0 m²");
                                    else
                                    {
                                        errorData = PlineErrorMarkerCollection.Add(oCurve);
                                        if (errorData.HasErrors)
                                            oFile.WriteLine(sMsg + "Ungültige Geometrie: " +
                                                errorData.IntersectionPoints.ToString() + " Kreuzung(en) " +
                                                errorData.DoubledPoints.ToString() + " doppelte(r) Punkt(e)");
                                        else
                                            PlineErrorMarkerCollection.Remove(oCurve);
                                    }
                                }
                            }
                            else
                                oFile.WriteLine("Objekt " + sHandle + " ist keine Polylinie: " + sClass);
                        }
                    });

                    // Writer and stream are closed before Notepad opens the file, so all lines are
                    // flushed to disk.
                    oFile.Close();
                    oFile.Dispose();
                    fs.Close();
                    fs.Dispose();
                    braraVia.Common.Windows.OpenNotepad(sFile);
                    return sFile;
                }
                catch
                {
                }
            }
            // Reached for empty input and after any exception while writing, so the caller gets
            // null in both cases.
            return null;
        }

        /// <summary>
        /// Air Code Nr.: 0440 - Vereinigung von Polylienien
        /// Vereinigung von Polygonen.
        /// 
        /// Geschlossene Linienzüge, aus denen keine Region erzeugt werden kann,
        /// werden unvereinigt zurückgeliefert.
        /// </summary>
        public static PlineSegmentCollection[] UnitePolygons(this IEnumerable<td.Curve> lstPoly)
        {
            // Count() walks the sequence once here, and the loop below walks it again.
            if (lstPoly.Count() == 0) return new PlineSegmentCollection[0];

            List<PlineSegmentCollection> polylines = new List<PlineSegmentCollection>();

            List<KeyValuePair<td.Curve, td.Region>> polygons = new List<KeyValuePair<td.Curve, td.Region>>();

            // Erst frei verfügbare Regionen vereinigen
            foreach (var pl in lstPoly)
            {
                // Closed curves that yield a region go into the union; closed curves without a
                // region are returned unchanged, and open curves are dropped.
                td.Region rgReg = pl.AsRegion();
                if (rgReg != null)
                    polygons.Add(new KeyValuePair<td.Curve, td.Region>(pl, rgReg));
                else if (pl.Closed)
                    polylines.Add(new PlineSegmentCollection(pl));
            }

            if (polygons.Count > 0)
            {
                var pair = polygons[0];
                // A single region is not used; the original curve is returned as its polygon.
                if (polygons.Count == 1)
                {
                    polylines.Add(new PlineSegmentCollection(pair.Key));
                }
                else
                {
                    bool isUnited = false;
                    // The first region collects the union; BooleanOperation changes it in place.
                    td.Region reg = pair.Value;
                    for (int i = 1; i < polygons.Count; i++)
                    {
                        try
                        {
                            // A region that fails to unite is returned separately as its original
                            // curve, and the loop goes on with the next one.
                            reg.BooleanOperation(td.BooleanOperationType.BoolUnite, polygons[i].Value);
                            isUnited = true;
                        }
                        catch (Exception exc)
                        {
                            string s = exc.Message;
                            polylines.Add(new PlineSegmentCollection(polygons[i].Key));
                        }
                    }
                    // If no union succeeded only the first curve is added; otherwise the combined
                    // first region is split into its polygons.
                    if (!isUnited)
                        polylines.Add(new PlineSegmentCollection(pair.Key));
                    else
                    {
                        polylines.AddRange(PlineSegmentCollection.FromRegion(pair.Value));
                    }
                }
            }

            return polylines.ToArray();
        }
    }

    #region typedefs

    /// <summary>
    /// Holds the doubled points and self-intersection points of one polyline; a default struct has
    /// both collections null and counts zero errors.
    /// </summary>
    public struct PlineErrorData
    {
        private g3.Point3dCollection _Doubled;
        private g3.Point3dCollection _Intersect;

        /// <summary>
        /// Anzahl der doppelten Punkte
        /// </summary>
        public int DoubledPoints
        {
            get
            {
                // A null collection counts as 0, so counts are valid even for a default struct.
                return (_Doubled != null) ? _Doubled.Count : 0;
            }
        }

        /// <summary>
        /// Anzahl der Selbstüberschneidungspunkte
        /// </summary>
        public int IntersectionPoints
        {
            get
            {
                return (_Intersect != null) ? _Intersect.Count : 0;
            }
        }

        /// <summary>
        /// Liste der doppelten Punkte
        /// </summary>
        public g3.Point3dCollection ListOfDoubledPoints
        {
            get
            {
                // May be null for a default struct, unlike the distinct list, which always returns
                // a collection.
                return _Doubled;
            }
        }

        /// <summary>
        /// Liste der unterschiedlichen doppelten Punkte
        /// </summary>
        public g3.Point3dCollection ListOfDistinctedDoubledPoints
        {
            get
            {
                // Duplicates are removed by a linear Contains scan for each point, keeping
                // first-seen order; without doubled points a new empty collection is returned.
                if (_Doubled != null && _Doubled.Count > 0)
                {
                    var distincts = new g3.Point3dCollection();

                    foreach (g3.Point3d p in _Doubled)
                        if (!distincts.Contains(p))
                            distincts.Add(p);
                    return distincts;
                }
                return new g3.Point3dCollection();
            }
        }

        /// <summary>
        /// Liste der Selbstüberschneidungspunkte
        /// </summary>
        public g3.Point3dCollection ListOfSelfIntersectionPoints
        {
            get
            {
                return _Intersect;
            }
        }

        /// <summary>
        /// Wahr, wenn die Polylinie mindestens 1 Fehler enthält
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // True when at least one doubled or self-intersection point exists.
                return this.NumberOfErrors > 0;
            }
        }

        /// <summary>
        /// Gibt die Anzahl der Polylinien-Fehler an: Selbstüberschneidungen plus doppelten Punkten
        /// </summary>
        public int NumberOfErrors
        {
            get
            {
                return this.DoubledPoints + this.IntersectionPoints;
            }
        }

        #region constructors

        /// <summary>
        /// The curve is analysed once here; the struct keeps the resulting collections.
        /// </summary>
        public PlineErrorData(td.Curve oCurve)
        {
            var oPSC = new PlineSegmentCollection(oCurve);
            _Doubled = oPSC.DoubledPoints;
            _Intersect = oPSC.SelfIntersects;
        }

        /// <summary>
        /// The given collections are stored as passed; null is accepted and counts as zero.
        /// </summary>
        public PlineErrorData(g3.Point3dCollection lstDoubled, g3.Point3dCollection lstSelfIntersect)
        {
            _Doubled = lstDoubled;
            _Intersect = lstSelfIntersect;
        }

        #endregion constructors
    }

    #endregion typedefs
}
