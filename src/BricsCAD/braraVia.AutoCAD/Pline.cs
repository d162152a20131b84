using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace braraVia.AutoCAD {
    /// <summary>Typ mit Hilfsfunktionen für den Umgang mit Linien und Polylinien</summary>
    public static class Pline {
        /// <summary>Erzeugt aus der Geometrie des übergebenen Objekts (Geschlossene Polylinie) eine neue Fläche.</summary>
        /// <remarks>Gibt null zurück, wenn die übergebene Polylinie nicht geschlossen ist.</remarks>
        /// <param name="oCurve">Polylinie</param>
        public static Region AsRegion(this Curve oCurve) {
            if (oCurve.Closed) {
                DBObjectCollection oColl = new DBObjectCollection();
                // The curve is only referenced by the collection; CreateFromCurves builds a new
                // region and the curve stays as it is.
                oColl.Add(oCurve);
                try {
                    oColl = Region.CreateFromCurves(oColl);
                    // Only the first region is returned, even when the curve gives more than one.
                    if (oColl.Count > 0)
                        return oColl[0] as Region;
                }
                catch (Teigha.Runtime.Exception Err) {
                    string sErr = Err.Message;
                }

                return null;
            }
            else
                return null;
        }

        public static bool Contains(this Curve oCurve, Point3d oPoint) => new PlineSegmentCollection(oCurve).Contains(oPoint);

        /// <summary>Gibt True zurück, wenn sich die geschlossene Fläche <paramref name="oOuter"/> Teilweise oder komplett innerhalb <paramref name="oInner"/> befindet.</summary>
        /// <remarks>Gibt auch True zurück, wenn beide Flächen identisch sind (Haben die gleiche Ausdehnung)
        /// <para>Gibt False zurück, wenn eine der beiden Flächen nicht geschlossen ist.</para></remarks>
        public static bool Contains(this Curve oOuter, Curve oInner) => Contains(PlineGeometryData.FromCurve(oOuter), PlineGeometryData.FromCurve(oInner));

        /// <summary>Gibt True zurück, wenn sich das geschlossene Rechteck <paramref name="oOther"/> Teilweise oder komplett innerhalb <paramref name="oThis"/> befindet.</summary>
        /// <remarks>Gibt auch True zurück, wenn beide Rechtecke identisch sind (Haben die gleiche Ausdehnung)
        /// <para>Gibt False zurück, wenn eine der beiden Rechtecke nicht geschlossen ist.</para></remarks>
        public static bool Contains(this PlineGeometryData oThis, PlineGeometryData oOther) => oThis.Contains(oOther);

        /// <summary>Creates a new set of polygons in database
        /// </summary>
        public static ObjectIdCollection CreatePolygons(this Region region) {
            ObjectIdCollection oColl = new ObjectIdCollection();
            PlineSegmentCollection[] rg = PlineSegmentCollection.FromRegion(region);
            // Every outline of the region is drawn in the running top transaction, so a
            // transaction must already be open on the region's database.
            foreach (PlineSegmentCollection oPline in rg)
                oColl.Add(oPline.Draw(region.Database.TransactionManager.TopTransaction, region));

            return oColl;
        }

        /// <summary>Gibt den Punkt auf <paramref name="nCurve"/> zurück, der <paramref name="ptPoint"/> am nächsten liegt.</summary>
        /// <param name="_tr">Transaktion zum Zugriff auf die Datenbank</param>
        /// <param name="nCurve">ObjektId der Linie, aus der der am nächsten auf <paramref name="ptPoint"/> liegende Punkt bestimmt werden soll</param>
        /// <param name="ptPoint">Punkt, für den der am nächsten liegende Punkt auf <paramref name="nCurve"/> bestimmt werden soll</param>
        /// <param name="isExtend">Angabe ob auch für Projektionen außerhalb <paramref name="nCurve"/> der am nächsten liegende Punkt bestimmt werden soll (Default = <see langword="false"/>)</param>
        /// <returns><paramref name="ptPoint"/> selbst, wenn <paramref name="nCurve"/> ungültig ist, ansonsten den berechneten Punkt</returns>
        public static Point3d GetClosestPointTo(Transaction _tr, ObjectId nCurve, Point3d ptPoint, bool isExtend) {
            Point3d oResult = Point3d.Origin;
            try {
                // The curve is opened for reading only. If the id is invalid or not a curve, the
                // exception leads to the input point being returned unchanged.
                using (Curve oEnt = _tr.GetObject(nCurve, OpenMode.ForRead) as Curve) {
                    oResult = oEnt.GetClosestPointTo(ptPoint, isExtend);
                }
            }
            catch (System.Exception Err) {
                string sErr = Err.Message;
                oResult = ptPoint;
            }

            return oResult;
        }

        /// <summary>Gibt die Fehler der übergebenen Polylinie zurück</summary>
        /// <param name="doHighlight">Angabe, ob die geometrischen Fehler der übergebenen Polylinie hervorgehoben oder geglättet werden sollen</param>
        public static PlineErrorData GetErrors(this Curve oCurve, bool doHighlight = false) {
            PlineErrorData oRet;
            // With highlighting, the result comes from the error marker collection, which also
            // keeps the markers in the drawing; without it the line is only checked.
            if (doHighlight)
                oRet = PlineErrorMarkerCollection.Add(oCurve);
            else
                oRet = new PlineErrorData(oCurve);
            return oRet;
        }

        /// <summary>Gibt eine Auflistung aller Stützpunkte der Polylinie zurück
        /// <para>Polylinien- und Spline-Objekte werden vorher aufgebrochen</para></summary>
        /// <param name="nArcAngle">Winkel</param>
        public static Point3dCollection GetPoints(this Curve oCurve, double nArcAngle = 0.0) {
            Point3dCollection oColl;
            PlineSegmentCollection oSegs = new PlineSegmentCollection(oCurve);
            // Doubled points are removed first so that the listed vertices have no zero-length
            // steps.
            oSegs.CleanDoubles();
            if (oSegs.HasBulges)
                oColl = oSegs.GetSegments(nArcAngle).Vertices;
            else
                oColl = oSegs.GetVertices();
            return oColl;
        }

        /// <summary>Gibt eine Auflistung aller Stützpunkte der Polylinie mit der vorgegebenen Laufrichtung zurück
        /// <para>Polylinien- und Spline-Objekte werden vorher aufgebrochen</para></summary>
        /// <param name="isClockwise">Vorgabe der gewünschten Laufrichtung</param>
        /// <param name="nArcAngle">Winkel</param>
        public static Point3dCollection GetPoints(this Curve oCurve, double nArcAngle, bool isClockwise) {
            Point3dCollection oColl;
            PlineSegmentCollection oSegs = new PlineSegmentCollection(oCurve);
            // The direction is set before doubled points are removed, so the cleanup works on the
            // order that is returned.
            if (oSegs.Clockwise != isClockwise)
                oSegs.Reverse();
            oSegs.CleanDoubles();
            if (oSegs.HasBulges)
                oColl = oSegs.GetSegments(nArcAngle).Vertices;
            else
                oColl = oSegs.GetVertices();
            return oColl;
        }

        /// <summary>Gibt eine Auflistung aller Stützpunkte der Polylinie zurück, Kurvenobjekte werden geglättet someit
        /// <para>Polylinien- und Spline-Objekte werden vorher aufgebrochen</para></summary>
        /// <param name="nArcAngle">Winkel</param>
        public static Point3dCollection GetSegmentedPoints(this Curve oCurve, double nArcAngle) {
            Point3dCollection oColl = new Point3dCollection();
            PlineSegmentCollection oSegs = new PlineSegmentCollection(oCurve);
            oSegs.CleanDoubles();
            // An angle of 0 falls back to the drawing setting and then to 5 degrees; it is given
            // in degrees and converted to radians, e.g. 5 gives about 0.0873.
            if (nArcAngle == 0) nArcAngle = SelraTix.CleanupSettings.FromDwg.AngleOfArcSegments;
            if (nArcAngle == 0) nArcAngle = 5;
            nArcAngle = nArcAngle / 180 * Math.PI;
            foreach (PlineSegment oSeg in oSegs) {
                if (oSeg.IsArc) {
                    oColl.AddRange(oSeg.GetSegments(nArcAngle).Select(s => s.Start));
                }
                else {
                    // Straight segments give both start and midpoint, so every straight piece adds
                    // a point halfway along.
                    oColl.Add(oSeg.Start);
                    oColl.Add(oSeg.Mid);
                }
            }
            // A closed line gets its first point repeated at the end unless it is already there.
            // Empty input would fail here, since oColl[0] is read without a count check.
            if (oSegs.Closed && oColl[0].DistanceTo(oColl[oColl.Count - 1]) > 0)
                oColl.Add(oColl[0]);
            else if (!oSegs.Closed && oColl.Count > 0)
                oColl.Add(oCurve.EndPoint);
            return oColl;
        }

        /// <summary>Fügt dem Objekt <paramref name="polyline"/> am Punkt <paramref name="point"/> einen Stützpunkt hinzu. Fehlt <paramref name="polyline"/> oder <paramref name="point"/>, werden diese interaktiv abgefragt</summary>
        public static void InsertOnCurve(this ObjectId polyline, Point3d? point = null) {
            // Missing input is asked for interactively; if the user cancels, the id stays null or
            // the point stays empty and nothing is changed.
            if (polyline.IsNull) {
                PromptEntityOptions oPrompt = new PromptEntityOptions("\r\nPolylinie wählen: ");
                oPrompt.AllowObjectOnLockedLayer = false;
                oPrompt.SetRejectMessage("Objekt muss vom Typ Polylinie (LWPOLYLINE) sein");
                oPrompt.AddAllowedClass(typeof(Polyline), true);
                PromptEntityResult oResult = Docs.CurrentEd.GetEntity(oPrompt);
                if (oResult.Status == Bricscad.EditorInput.PromptStatus.OK)
                    polyline = oResult.ObjectId;
            }
            if (point == null) {
                PromptPointResult oRes = Docs.CurrentEd.GetPoint("\r\nPosition für neuen Stützpunkt wählen: ");
                if (oRes.Status == PromptStatus.OK)
                    point = oRes.Value;
            }

            if (!polyline.IsNull && point != null) {
                // The polyline is opened for writing in its own transaction; objects that are not
                // a lightweight Polyline are ignored.
                TransactionHelper.Run(new TransactionHandler((trans) => {
                    Polyline poly = trans.GetObject(polyline, OpenMode.ForWrite) as Polyline;
                    if (poly != null)
                        InsertOnCurve(poly, point.Value);
                }));
            }
        }

        /// <summary>Fügt dem Objekt <paramref name="poly"/> am Punkt <paramref name="point"/> einen Stützpunkt hinzu.</summary>
        public static void InsertOnCurve(this Polyline poly, Point3d point) {
            // The given point is first pulled onto the line, so a picked point beside the line
            // still inserts on it.
            point = poly.GetClosestPointTo(point, false);
            double doParamAtPt = poly.GetParameterAtPoint(point);
            // Whole parameters of a Polyline are its vertices, so floor and floor + 1 enclose the
            // segment holding the point; the upper bound is capped at EndParam for the last
            // segment.
            double dbParam1 = Math.Floor(doParamAtPt);
            double dbParam2 = Math.Min(poly.EndParam, dbParam1 + 1);
            double doDistPt = poly.GetDistanceAtParameter(doParamAtPt);
            double doDistBeg = poly.GetDistanceAtParameter(dbParam1);
            double doDistEnd = poly.GetDistanceAtParameter(dbParam2);
            // Only a point strictly inside a segment gets a new vertex: a point on an existing
            // vertex (parameter is whole) or within 0.0001 drawing units of either segment end is
            // left alone, so repeated calls never stack duplicate vertices.
            if (dbParam1 != doParamAtPt && dbParam1 != dbParam2 && doParamAtPt != dbParam2
                && Math.Abs(doDistPt - doDistBeg) > 0.0001 && Math.Abs(doDistPt - doDistEnd) > 0.0001) {
                int nIndex = (int)dbParam1;

                double nBulge = poly.GetBulgeAt(nIndex);
                double nBulge2 = nBulge;

                if (nBulge != 0.0) {
                    // For an arc segment the old bulge must be split into two bulges. These
                    // parameters lie halfway along each of the two new part arcs, e.g. 2.2 with
                    // 2..3 gives 2.1 and 2.6.
                    double doParamBeg = dbParam1 + (doParamAtPt - dbParam1) * 0.5, doParamEnd = doParamAtPt + (dbParam2 - doParamAtPt) * 0.5;
                    double doTurn = nBulge < 0 ? -1 : 1;
                    Point3d ptBeg = poly.GetPointAtParameter(doParamBeg), ptEnd = poly.GetPointAtParameter(doParamEnd);
                    Point3d p1 = poly.GetPointAtParameter(dbParam1), p2 = poly.GetPointAtParameter(dbParam2);
                    Point3d ptNew1 = Points.Mid(p1, point), ptNew2 = Points.Mid(p2, point);
                    // Each new bulge is the sagitta (distance from chord midpoint to arc midpoint)
                    // divided by half the chord, carrying the sign of the old bulge so both parts
                    // keep its turning direction.
                    nBulge = ptNew1.DistanceTo(ptBeg) / p1.DistanceTo(ptNew1) * doTurn;
                    nBulge2 = ptNew2.DistanceTo(ptEnd) / p2.DistanceTo(ptNew2) * doTurn;
                    // The bulge of the first part is written onto the existing vertex before
                    // inserting; the inserted vertex then carries the bulge of the second part up
                    // to the next vertex.
                    poly.SetBulgeAt(nIndex, nBulge);
                }
                // The new vertex goes right after the segment's start vertex, at index
                // floor(parameter) + 1.
                poly.AddVertexAt(nIndex + 1, Points.To2d(point), nBulge2, 0, 0);
            }
        }

        /// <summary>Fügt dem Objekt <paramref name="poly1"/>, an der Position des nächstliegenden Stützpunktes des Objekts <paramref name="poly2"/>, einen Stützpunkt hinzu</summary>
        /// <param name="poly1">Polylinie, an die Stützpunkte angefügt werden</param>
        /// <param name="poly2">Polylinie, von der ggf. Stützpunkte auf <paramref name="poly1"/> verteil sollen</param>
        /// <param name="andReverse">Angabe, deren auch für den Fall ausgeführt werden soll, dass <paramref name="poly1"/> und <paramref name="poly2"/> vertauscht sind</param>
        public static void InsertOnCurve(this Polyline poly1, Polyline poly2, bool andReverse = true) {
            try {
                // NumberOfVertices is read anew on every pass, so vertices added to poly1 during
                // the reverse call of an earlier pair are also looked at. Only vertices of poly1
                // within 0.001 of poly2 are copied onto poly2.
                for (int nLoop = 0; nLoop < poly1.NumberOfVertices; nLoop++)
                    if (poly1.GetPoint3dAt(nLoop).DistanceTo(poly2.GetClosestPointTo(poly1.GetPoint3dAt(nLoop), false)) < 0.001)
                        InsertOnCurve(poly2, poly1.GetPoint3dAt(nLoop));
                // The reverse call passes false, so the recursion stops after one swap.
                if (andReverse)
                    InsertOnCurve(poly2, poly1, false);
            }
            catch (System.Exception Err) {
                string sErr = Err.Message;
            }
        }

        /// <summary>Fügt den Polylinien-Objekten, an den Positionen von anderen Polylinien-Objekten, entsprechende Stützpunkte ein</summary>
        /// <param name="objects">Liste der ObjectIds von Polylinien</param>
        public static void InsertOnCurve(this ICollection<ObjectId> objects) {
            if (objects.Count > 0) {
                // All objects are opened in the database of the first id, so the collection is
                // expected to hold ids from one drawing only.
                TransactionHelper.RunIn(objects.ElementAt(0).Database, new TransactionHandler((trans) => {
                    List<Polyline> polys = new List<Polyline>();
                    foreach (var item in objects) {
                        var poly = trans.GetObject(item, OpenMode.ForWrite) as Polyline;
                        if (poly != null)
                            polys.Add(poly);
                    }
                    if (polys.Count > 1) {
                        // Every ordered pair is handled, and each call also does the reverse
                        // direction, so every pair is matched several times; the tolerance checks
                        // in the single-point insert keep this from adding vertices twice.
                        for (int idxPoly = 0; idxPoly < polys.Count; idxPoly++)
                            for (int idxOther = 0; idxOther < polys.Count; idxOther++)
                                if (idxPoly != idxOther)
                                    InsertOnCurve(polys[idxPoly], polys[idxOther], true);
                    }
                }));
            }
        }

        /// <summary>Fügt interaktiv Polylinien-Objekten, an den Positionen von anderen Polylinien-Objekten, entsprechende Stützpunkte ein</summary>
        public static void InsertOnCurve() {
            ObjectId objPoly1 = ObjectId.Null, objPoly2 = ObjectId.Null;
            PromptEntityOptions oPromptPoly = new PromptEntityOptions("\r\nErste Polylinie wählen oder [" +
                 "Auswahlsatz" + "]: <Auswahlsatz> ", "Auswahlsatz");
            oPromptPoly.AllowObjectOnLockedLayer = false;
            oPromptPoly.AllowNone = true;
            oPromptPoly.SetRejectMessage("Objekt muss vom Typ Polylinie sein");
            oPromptPoly.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult oResult = Docs.CurrentEd.GetEntity(oPromptPoly);
            if (oResult.Status == Bricscad.EditorInput.PromptStatus.OK) {
                objPoly1 = oResult.ObjectId;
                oPromptPoly.Message = "\r\nZweite Polylinie wählen: ";
                oResult = Docs.CurrentEd.GetEntity(oPromptPoly);
                if (oResult.Status == Bricscad.EditorInput.PromptStatus.OK)
                    objPoly2 = oResult.ObjectId;
                else
                    return;
                TransactionHelper.RunIn(objPoly1.Database, new TransactionHandler((trans) => {
                    Polyline poly1 = trans.GetObject(objPoly1, OpenMode.ForWrite) as Polyline;
                    Polyline poly2 = trans.GetObject(objPoly2, OpenMode.ForWrite) as Polyline;
                    InsertOnCurve(poly1, poly2);
                }));
            }
            else if (oResult.Status == PromptStatus.None || (oResult.Status == PromptStatus.Keyword && (oResult.StringResult == "Auswahlsatz"))) {
                PromptSelectionOptions oSelOpt = new PromptSelectionOptions() {
                    AllowDuplicates = false,
                    AllowSubSelections = false,
                    MessageForAdding = "Polylinie für Stützpunktidentität auswählen: ",
                    MessageForRemoval = "Polylinie aus der Auswahl entfernen: ",
                    RejectObjectsOnLockedLayers = true,
                    SingleOnly = false,
                    SinglePickInSpace = false
                };
                // DXF group code 0 is the entity type, so only lightweight polylines can be
                // selected.
                TypedValue[] oFilter = new TypedValue[] { new TypedValue(0, "LWPOLYLINE") };

                PromptSelectionResult oSelRes = Docs.CurrentEd.GetSelection(oSelOpt, new SelectionFilter(oFilter));
                // At least two polylines are needed, since vertices are only copied between
                // different lines.
                if (oSelRes.Status == PromptStatus.OK && (oSelRes.Value.Count > 1))
                    InsertOnCurve(oSelRes.Value.GetObjectIds());
            }
            else {
                // VOID
            }
        }

        /// <summary>Gibt True zurück, wenn die als Parameter übergebene Polylinie im Uhrzeigersinn orientiert ist.</summary>
        public static bool IsClockwise(Curve oCurve) => new PlineSegmentCollection(oCurve).Clockwise;

        /// <summary>Gibt die Anzahl der Stützpunkte einer 2D-Polylinie zurück</summary>
        public static int NumberOfVertices(Curve oEnt) {
            int nNum = 0;
            if (oEnt != null) {
                {
                    Polyline oLW = oEnt as Polyline;
                    if (oLW != null)
                        nNum = oLW.NumberOfVertices;
                    else if (oEnt is Polyline2d) {
                        Vertex2dType nType;
                        Polyline2d poly = oEnt as Polyline2d;
                        // Simple and fit-curve 2D polylines count their simple vertices;
                        // spline-fit ones count their spline control vertices, so vertices
                        // generated for the curve are left out.
                        if (poly.PolyType == Poly2dType.SimplePoly || poly.PolyType == Poly2dType.FitCurvePoly)
                            nType = Vertex2dType.SimpleVertex;
                        else
                            nType = Vertex2dType.SplineControlVertex;
                        TransactionHelper.RunIn(oEnt.Database, new TransactionHandler((_tr) => {
                            foreach (object obj in poly) {
                                ObjectId idVertex;
                                Vertex2d curVertex;

                                // Iterating a polyline gives either ids or vertex objects, so both
                                // cases are handled before reading the type.
                                if (obj is ObjectId) {
                                    idVertex = (ObjectId)obj;
                                    curVertex = _tr.GetObject(idVertex, OpenMode.ForRead) as Vertex2d;
                                }
                                else
                                    curVertex = (Vertex2d)obj;

                                if (curVertex.VertexType == nType) {
                                    nNum++;
                                }
                                // Each vertex is disposed right after it is read, since it was
                                // opened only for counting.
                                curVertex.Dispose();
                                curVertex = null;
                            }
                        }));
                    }
                    else if (oEnt is Polyline3d) {
                        Polyline3d poly = oEnt as Polyline3d;
                        Vertex3dType nType;

                        // For 3D polylines other than simple ones, only control vertices are
                        // counted.
                        if (poly.PolyType == Poly3dType.SimplePoly)
                            nType = Vertex3dType.SimpleVertex;
                        else
                            nType = Vertex3dType.ControlVertex;

                        TransactionHelper.RunIn(oEnt.Database, new TransactionHandler((_tr) => {
                            foreach (object obj in poly) {
                                ObjectId idVertex;
                                PolylineVertex3d curVertex;

                                if (obj is ObjectId) {
                                    idVertex = (ObjectId)obj;
                                    curVertex = _tr.GetObject(idVertex, OpenMode.ForRead) as PolylineVertex3d;
                                }
                                else
                                    curVertex = (PolylineVertex3d)obj;

                                if (curVertex.VertexType == nType) {
                                    nNum++;
                                }
                                curVertex.Dispose();
                                curVertex = null;
                            }
                        }));
                    }
                }
            }
            return nNum;
        }


        /// <summary>Zeigt interaktiv die im Argument <paramref name="lstCurves"/> übergebenen Objekte an und gibt das gewählte Objekt zurück</summary>
        /// <param name="lstCurves">Liste der Objekte, die angezeigt werden</param>
        /// <param name="sPrompt">Bezeichnung des ausgewählten Objekts</param>
        public static Curve SelectOnScreen(IEnumerable<Curve> lstCurves, string sPrompt = "") {
            List<PlineSegmentCollection> lstOb = new List<PlineSegmentCollection>();
            Curve oPoly = null;

            foreach (Curve oCurve in lstCurves) {
                var oItem = new PlineSegmentCollection(oCurve) {
                    Name = "CAD-Layer: " + oCurve.Layer,
                    Tag = oCurve
                };
                lstOb.Add(oItem);
            }

            // An empty or null prompt is replaced by a default text.
            if (sPrompt == null || sPrompt == "") sPrompt = "\nWählen Sie ein Objekt: ";

            var oColl = PlineSegmentCollection.SelectOnScreen(lstOb, sPrompt);
            if (oColl != null)
                oPoly = (Curve)oColl.Tag;

            // The Tag references are cleared so the temporary collections do not keep the curves
            // alive.
            lstOb.ForEach(oItem => oItem.Tag = null);
            lstOb.Clear();

            return oPoly;
        }

        /// <summary>Lässt den Benutzer einen zu verarbeitenden Abschnitt der übergebenen Polylinie auswählen</summary>
        /// <param name="oCurve">Linie, die zur Abschnittsverarbeitung verwendet wird</param>
        /// <returns>PolylineSegments-Element oder <c>null</c>, wenn der Benutzer die Aktion abgebrochen hat</returns>
        public static PlineSegmentCollection SelectSection(Curve oCurve) {
            PlineSegmentCollection oRes = null;
            // The document is locked while the user picks a section, because the selection works
            // on the drawing.
            using (Docs.Get(oCurve.Database).LockDocument()) {
                var oPLines = new PlineSegmentCollection(oCurve);
                oRes = oPLines.SelectSection();
            }
            return oRes;
        }

        /// <summary>Zeigt die Fehler der übergebenen Polylinie an und gibt die Anzahl der Fehler zurück</summary>
        public static PlineErrorData ShowErrors(Curve oCurve) {
            PlineErrorData oRes = PlineErrorMarkerCollection.Add(oCurve);

            int nDoubled = oRes.DoubledPoints;
            int nSelfInters = oRes.IntersectionPoints;

            // The message depends on which error kinds were found, with singular and plural worded
            // separately.
            if (nDoubled + nSelfInters == 0)
                Common.MsgBox.ShowInfo("Die gewählte Polylinie hat keine geometrischen Fehler, " + SelraTix.ScProduct.ScUserName + "!", "");
            else if (nSelfInters == 0)
                Docs.CurrentEd.WriteMessage("\nDiese Polylinie hat " + (nDoubled == 1 ? "einen doppelten Stützpunkt" : nDoubled.ToString() + " doppelte Stützpunkte") + "\n");
            else if (nDoubled == 0)
                Docs.CurrentEd.WriteMessage("\nDiese Polylinie überschneidet sich an " + (nSelfInters == 1 ? "einer Stelle" : nSelfInters.ToString() + " Stellen") + " mit sich selbst\n");
            else
                Docs.CurrentEd.WriteMessage("\nDiese Polylinie hat " + (nDoubled == 1 ? "einen doppelten Stützpunkt" : nDoubled.ToString() + " doppelte Stützpunkte") + "\nund überschneidet sich an " + (nSelfInters == 1 ? "einer Stelle" : nSelfInters.ToString() + " Stellen") + " mit sich selbst\n");

            return oRes;
        }

        /// <summary>Gibt den Pfad der Datei mit Fehlern zurück oder null.</summary>
        /// <remarks>Für die übergebene Collection von Polylinien wird eine Fehler-Datei im CAD-File-Pfad erstellt</remarks>
        public static string ExportPolygonErrors(ObjectIdCollection lstObjects) {
            if (lstObjects.Count > 0) {
                // The report file sits next to the drawing with the extension replaced, and
                // FileMode.Create empties any earlier report.
                string sFile = Common.FileSystem.FileNameReplaceExtension(Docs.CurrentFile, "_PolygonErrors.err");
                try {
                    FileStream objFileStream = new FileStream(sFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    StreamWriter oFile = new StreamWriter(objFileStream);
                    TransactionHelper.Run(new TransactionHandler((_tr) => {
                        foreach (ObjectId obj in lstObjects) {
                            if (!obj.Erased()) {
                                string sType = obj.ObjectClass.Name;
                                string sHandle = obj.Handle.Value.ToString("X");
                                // Only lightweight and old-style 2D polylines are checked; any
                                // other object gets one line with its handle in hex.
                                if (sType == "AcDbPolyline" || sType == "AcDb2dPolyline") {
                                    Curve oPline = _tr.GetObject(obj, OpenMode.ForWrite) as Curve;
                                    PlineErrorData oInvalid, oCheck;
                                    string sLayer = oPline.Layer;
                                    // Substring(4) cuts the leading "AcDb" from the class name,
                                    // e.g. "AcDbPolyline" becomes "Polyline".
                                    string sStart = sType.Substring(4) + "\t\t" + sLayer + "\t\t";
                                    // Open lines and lines with zero area are reported without a
                                    // geometry check, since they cannot form an area.
                                    if (!oPline.Closed)
                                        oFile.WriteLine(sStart + "Polylinie ist nicht geschlossen");
                                    else if (oPline.Area == 0.0)
                                        oFile.WriteLine(sStart + "Polylinie hat einen Flächeninhalt von 0.0 m²");
                                    else {
                                        // Checking adds error markers; for a line without errors
                                        // the marker is removed again, so only faulty lines stay
                                        // marked.
                                        oInvalid = oCheck = PlineErrorMarkerCollection.Add(oPline);
                                        if (oInvalid.HasErrors)
                                            oFile.WriteLine(sStart + "Ungültige Geometrie: " + oCheck.IntersectionPoints.ToString() + " Kreuzung(en) " + oCheck.DoubledPoints.ToString() + " doppelte(r) Punkt(e)");
                                        else
                                            PlineErrorMarkerCollection.Remove(oPline);
                                    }
                                    oPline.Dispose();
                                }
                                else
                                    oFile.WriteLine("Objekt " + sHandle + " ist keine Polylinie: " + sType);
                            }
                        }
                    }));
                    oFile.Close();
                    oFile.Dispose();
                    objFileStream.Close();
                    objFileStream.Dispose();
                    Common.Windows.OpenNotepad(sFile);
                    return sFile;
                }
                catch {
                }
            }
            return null;
        }

        /// <summary>Vereinigt alle Objekte in <paramref name="lstPoly"/> und gibt das Ergebnis als <see cref="PlineSegmentCollection"/>-Array zurück</summary>
        /// <remarks>Wurden in<paramref name="lstPoly"/> keine Elemente übergeben, wird ein Array der Länge 0 zurückgegeben</remarks>
        public static PlineSegmentCollection[] UnitePolygons(this IEnumerable<Curve> lstPoly) {
            // Count() walks the whole enumerable, and the loop below walks it again.
            if (lstPoly.Count() == 0)
                return new PlineSegmentCollection[0];

            List<PlineSegmentCollection> lstRes = new List<PlineSegmentCollection>();

            List<KeyValuePair<Curve, Region>> lstOverlap = new List<KeyValuePair<Curve, Region>>();
            foreach (Curve curve in lstPoly) {
                Region oRg = curve.AsRegion();
                if (oRg != null)
                    lstOverlap.Add(new KeyValuePair<Curve, Region>(curve, oRg));
                else if (curve.Closed)
                    lstRes.Add(new PlineSegmentCollection(curve));
            }

            if (lstOverlap.Count > 0) {
                var oFirst = lstOverlap[0];
                if (lstOverlap.Count == 1) {
                    lstRes.Add(new PlineSegmentCollection(oFirst.Key));
                }
                else {
                    bool bRes = false;
                    var oPrim = oFirst.Value;
                    // All other regions are united one after another into the first region, which
                    // is changed in place; a region whose union throws is kept as its own polygon
                    // instead.
                    for (int nCount = 1; nCount < lstOverlap.Count; nCount++) {
                        try {
                            oPrim.BooleanOperation(BooleanOperationType.BoolUnite, lstOverlap[nCount].Value);
                            bRes = true;
                        }
                        catch (System.Exception Err) {
                            string sErr = Err.Message;
                            lstRes.Add(new PlineSegmentCollection(lstOverlap[nCount].Key));
                        }
                    }

                    // This runs after the loop, so the result of the first region is added
                    // once. Once one union has worked, bRes stays true.
                    if (!bRes)
                        lstRes.Add(new PlineSegmentCollection(oFirst.Key));
                    else {
                        lstRes.AddRange(PlineSegmentCollection.FromRegion(oFirst.Value));
                    }
                }
            }

            return lstRes.ToArray();
        }
    }

    /// <summary>
    /// Holds the result of one line check: doubled points and self-crossings. A default instance
    /// has null lists, for which both counts are zero.
    /// </summary>
    public struct PlineErrorData {
        private Point3dCollection _Doubled, _Intersect;

        /// <summary>Gibt die Anzahl der gefunden doppelten Punkte zurück.</summary>
        public int DoubledPoints => this._Doubled != null ? this._Doubled.Count : 0;

        /// <summary>Gibt die Anzahl der Schnittpunkte mit sich selbst zurück.</summary>
        public int IntersectionPoints => this._Intersect != null ? this._Intersect.Count : 0;

        /// <summary>Gibt die 3D-Koordinaten der doppelten Punkte zurück.</summary>
        public Point3dCollection ListOfDoubledPoints => this._Doubled;

        /// <summary>Gibt eine Liste mit der ersten Stelle der doppelten Punkte zurück (ohne doppelte Punkte).</summary>
        /// <returns>Auflistung der Stützpunkte</returns>
        public Point3dCollection ListOfDistinctedDoubledPoints {
            get {
                if (this._Doubled != null && this._Doubled.Count > 0) {
                    Point3dCollection oColl = new Point3dCollection();
                    // Point3dCollection.Contains compares exactly, so points differing by a tiny
                    // amount stay as separate entries.
                    foreach (Point3d pt in this._Doubled)
                        if (!oColl.Contains(pt))
                            oColl.Add(pt);
                    return oColl;
                }
                else
                    return new Point3dCollection();
            }
        }
        /// <summary>Gibt die 3D-Koordinaten der Selbstschnittpunkte zurück.</summary>
        public Point3dCollection ListOfSelfIntersectionPoints => this._Intersect;
        /// <summary>Gibt True zurück, wenn Fehler gefunden wurden.</summary>
        /// <remarks>Gibt False zurück, wenn die Auswerung nicht ausgeführt wurde.</remarks>
        public bool HasErrors => this.NumberOfErrors > 0;

        /// <summary>Gibt die Gesamtanzahl der Fehler zurück.</summary>
        public int NumberOfErrors => this.DoubledPoints + this.IntersectionPoints;

        /// <summary>Eine Instanz von PlineErrorData aus der Polylinie erstellen.</summary>
        /// <param name="oCurve">Zu prüfende Polylinie</param>
        public PlineErrorData(Curve oCurve) {
            PlineSegmentCollection oSegs = new PlineSegmentCollection(oCurve);
            _Doubled = oSegs.DoubledPoints;
            _Intersect = oSegs.SelfIntersects;
        }

        /// <summary>Eine Instanz von PlineErrorData aus den übergebenen Listen erstellen</summary>
        /// <param name="lstDoubled">Liste der doppelten Punkte</param>
        /// <param name="lstSelfIntersect">Liste der Selbstschnittpunkte</param>
        public PlineErrorData(Point3dCollection lstDoubled, Point3dCollection lstSelfIntersect) {
            _Doubled = lstDoubled;
            _Intersect = lstSelfIntersect;
        }
    }
}
