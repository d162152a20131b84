using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;
using braraVia.Analyse;
using braraVia.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Point = Autodesk.AutoCAD.DatabaseServices.DBPoint;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Wandelt Geometrieobjekt in GML-Strukturen um
    /// </summary>
    internal partial class GMLWriter
    {
        /// <summary>
        /// Invariant culture keeps the decimal separator a dot, whatever the user's locale is.
        /// </summary>
        private static readonly CultureInfo culture = CultureInfo.InvariantCulture;
        private static readonly XNamespace gml32 = (XNamespace)"http://www.opengis.net/gml/3.2";
        private static readonly XNamespace gml31 = (XNamespace)"http://www.opengis.net/gml";
        private Transaction Transaction;
        private GeometryType GeometryType;
        /// <summary>
        /// Stays null when no srs is given; LINQ to XML ignores null content, so srsName is then
        /// simply left out of every element.
        /// </summary>
        private readonly XAttribute Coordsys;
        private static readonly XAttribute dim = new XAttribute("srsDimension", "2");
        private static readonly XAttribute lin = new XAttribute("interpolation", "linear");
        private static readonly XAttribute arc = new XAttribute("interpolation", "circularArc3Points");
        /// <summary>
        /// Set once per writer to the 3.1 or 3.2 namespace; every element name is built from it.
        /// </summary>
        private XNamespace gml;
        /// <summary>
        /// True for GML 3.1. That output writes one pos per point, omits srsDimension and never
        /// uses Curve/ArcString, even for bulged polylines.
        /// </summary>
        private readonly bool asOldGml;
        #region Properties
        private XDocument Document { get; set; }
        /// <summary>
        /// True as soon as any builder has added an element under the container root.
        /// </summary>
        private bool HasGeom { get { return Document.Root.HasElements; } }
        /// <summary>
        /// Builds a new attribute from the current id on each read, so ids replaced by NewGmlId
        /// show up in elements built afterwards.
        /// </summary>
        private XAttribute GmlId { get { return new XAttribute(gml + "id", id); } }
        private string id;
        #endregion

        #region Init
        private readonly int numIndent;
        private readonly string numCode;
        /// <summary>
        /// Base initialisation shared by the point and geometry constructors; it adds no geometry
        /// itself.
        /// </summary>
        private GMLWriter(XNamespace gmlver, string srs, string gmlid, int indent = 2, int dec = 3)
        {
            gml = gmlver;
            // Version is decided by namespace identity; the factories only ever pass gml31 or
            // gml32.
            asOldGml = gmlver == gml31;
            // The container root declares the gml prefix so that child elements serialise with
            // "gml:"; GetContent later removes the repeated declaration again.
            Document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("container", new XAttribute(XNamespace.Xmlns + "gml", gml)));
            if (!string.IsNullOrEmpty(srs)) Coordsys = new XAttribute("srsName", srs);
            numIndent = indent;
            // Standard fixed-point format with dec decimals: dec 3 gives "F3", so 12.3456 becomes
            // "12.346".
            numCode = "F" + dec.ToString();
            // A caller-supplied id is used as is; without one, a new GUID-based id is generated.
            if (string.IsNullOrEmpty(gmlid)) NewGmlId(); else id = gmlid;
        }
        // GML-Writer für Punkt
        private GMLWriter(XNamespace gmlver, Point3d point, string srs, string gmlid, int indent, int dec) : this(gmlver, srs, gmlid, indent, dec)
        {
            // ObjectId.Null means no source entity exists, so AddPoint writes no handle comment.
            AddPoint(point, ObjectId.Null);
        }
        //GML-Writer für Polyline, Polygon, MultiPolygon
        private GMLWriter(XNamespace gmlver, ObjectIdCollection geoms, GeometryType gtype, string srs, string gmlid, int indent, int dec) : this(gmlver, srs, gmlid, indent, dec)
        {
            // GeometryType must be set before AddGeometries, because AddCurve and GetLine branch
            // on it.
            GeometryType = gtype;            
            AddGeometries(geoms);
        }
        private void NewGmlId()
        {
            id = XEntity.NewGuid();
        }
        #endregion

        #region Creator
        /// <summary>
        /// Picks the GML form from the selection. A single object maps to a point, dimension or
        /// curve; several objects map to a multipolygon, a polygon with islands, or one line; a
        /// point mixed with other objects throws a UserException. An empty collection adds nothing,
        /// so HasGeom stays false.
        /// </summary>
        private void AddGeometries(ObjectIdCollection geoms)
        {
            //Eigentlicher Code für die GML-Generierung
            if (geoms.Count > 0) 
                { 
                // All objects are opened within one transaction; its database is taken from the
                // first id, so the ids are expected to belong to the same drawing.
                TransactionHelper.RunIn(geoms[0].Database, delegate (Transaction trans)
                { 
                Transaction = trans;
                // The "as Entity" cast yields null for non-entity objects; the multi-object
                // branches below test for such nulls.
                List<Entity> entity = geoms.Cast<ObjectId>().Select(o => trans.GetObject(o, OpenMode.ForRead) as Entity).ToList();

                // With one object, any kind other than point or dimension is cast to Curve
                // directly.
                if (entity.Count == 1)
                {
                    if (entity[0] is Point)
                    {
                        Point p = (Point)entity[0];
                        AddPoint(p.Position, p.ObjectId);
                    }
                    else if (entity[0] is AlignedDimension) AddDimension((AlignedDimension)entity[0]);
                    else if (entity[0] is RotatedDimension) AddDimension((RotatedDimension)entity[0]);
                    else
                    {
                        Curve curve = (Curve)entity[0];
                        // Arcs that describe a full circle are turned into their circle form
                        // before conversion.
                        if (curve is Arc && ((Arc)curve).IsCircle()) curve = ((Arc)curve).ToCircle();
                        AddCurve(curve);
                    }
                }
                else if (entity.Count(e => e == null) == 0 && entity.Count(e => e is Point) == 0)
                {
                    // More than one closed curve: only the closed curves become surface members,
                    // and open curves in the selection are dropped.
                    if (entity.Count(e => e is Curve && ((Curve)e).Closed) > 1) //Für Multipolygon/Multisurface
                    {
                        // Exactly one closed curve: islands are searched for it, and with two or
                        // more they are merged first.
                        AddMultiPolygon(entity.Where(e => e is Curve && ((Curve)e).Closed).Cast<Curve>());
                    }
                    else if (entity.Count(e => e is Curve && ((Curve)e).Closed) == 1)
                    {
                        Curve geom = (Curve)entity.FirstOrDefault(e => e is Curve && ((Curve)e).Closed);
                        //Einzelner geschlossener Curve analysieren auf mögliche Aussenkontur und Inseln.
                        ObjectIdCollection inselzeichnungen = Islands.Get(geom).Islands;
                        // Multiple islands may overlap, so they are united into outlines before
                        // being written as interior rings.
                        if (inselzeichnungen.Count > 1)
                        {
                            try
                            {
                                //Inseln bereinigen
                                var psegs = inselzeichnungen.Cast<ObjectId>().Select(o => new PlineSegmentCollection(o)).ToArray();
                                // The union result is cleaned by walking backwards, so RemoveAt
                                // does not shift entries not yet visited. Outlines with at most
                                // one segment or an area under 0.01 are dropped. The rest are
                                // forced closed and turned clockwise, the orientation GetRing
                                // expects for inner rings.
                                var undSegs = PlineSegmentCollection.Union(psegs);
                                var Islands = undSegs.ToList();
                                for (int c = Islands.Count - 1; c >= 0; c--)
                                {
                                    if (Islands[c].Count <= 1) { Islands.RemoveAt(c); continue; }
                                    if (!Islands[c].Closed) Islands[c].Closed = true;
                                    if (Islands[c].Area < 0.01) { Islands.RemoveAt(c); continue; }
                                    if (!Islands[c].Clockwise) Islands[c].Reverse();
                                }
                                if(Islands.Count > 0) 
                                    AddPolygon(new PlineSegmentCollection(geom), Islands.Select(s => GetIsland(s)).ToArray());
                                else
                                    AddPolygon(new PlineSegmentCollection(geom), new XElement[0]);
                            }
                            catch (Exception ex) {
                                string emsg = ex.Message;
                                // If merging throws, each island object is written unmerged as its
                                // own interior ring.
                                AddPolygon(new PlineSegmentCollection(geom), inselzeichnungen.Cast<ObjectId>().Select(o => GetIsland(o)).ToArray());
                            }
                        }
                        else if (inselzeichnungen.Count == 1)
                            AddPolygon(new PlineSegmentCollection(geom), inselzeichnungen.Cast<ObjectId>().Select(o => GetIsland(o)).ToArray());
                        else
                            AddPolygon(new PlineSegmentCollection(geom), new XElement[0]);
                    }
                    else //MultiPolyline
                    {
                        // Line output requires curves or dimensions, but not both kinds together.
                        if (entity.Count(e => e is Curve) == 0 && entity.Count(e => e is Dimension) == 0) throw new UserException("Für die Erzeugung einer Linie ist mindestens ein Curveobjekt erforderlich.");
                        if (entity.Count(e => e is Dimension) > 0 && entity.Count(e => e is Curve) > 0) throw new UserException("Für die Erzeugung einer Linie ist nur das gleichzeitige Auswählen von Bemaßungen oder Curveobjekten möglich.");
                        // Only the first curve or dimension is converted; further ones of the same
                        // kind are ignored.
                        if (entity.Count(e => e is Curve) > 0) AddCurve((Curve)entity.FirstOrDefault(e => e is Curve)); //nur erstes, fehlende ignorieren
                        else if (entity.Count(e => e is AlignedDimension) > 0) AddDimension((AlignedDimension)entity.FirstOrDefault(e => e is AlignedDimension));
                        else if (entity.Count(e => e is RotatedDimension) > 0) AddDimension((RotatedDimension)entity.FirstOrDefault(e => e is RotatedDimension));
                        else throw new UserException("Für die Erzeugung einer Linie kann nur eine Bemaßung oder Curveobjekt verwendet werden.");
                    }
                }
                else if(entity.Count(e => e == null) == 0 && entity.Count(e => e is Point) > 0)
                {
                    // A point may only be converted alone; a point together with any other object
                    // is rejected.
                    if (entity.Count > 1) throw new UserException("Mehrere Punkte und Objekte gleichzeitig sind nicht auswertbar (FLMULTPKT_NICHT_SUPPORTED).");
                    Point p = (Point)entity.FirstOrDefault(e => e is Point);
                    AddPoint(p.Position, p.ObjectId);
                }                
                else //Unbekannter Fehler
                    throw new UserException("Für die Erzeugung einer GML-Geometrie werden Polylinien, Ellipsen, Kreisbögen, eine Fläche, ein Multipolygon, bzw. ein Punktobjekt benötigt (GML_KONVERTER_KEINE_OBJEKTE_AUSGEWAEHLT).");
                });//Trans
                // Cleared after the transaction ends; GetIsland(ObjectId) uses this field and
                // therefore works only inside the delegate above.
                Transaction = null;
                }//if count
        }
        /// <summary>
        /// Writes a gml:Point with one pos. A handle comment is added only when the point comes
        /// from a drawing object.
        /// </summary>
        private void AddPoint(Point3d point, ObjectId geom)
        {
            string gmlpoint = GetPoint(point);
            // srsDimension is set on pos only for GML 3.2.
            Document.Root.Add(new XElement(gml + "Point", 
                Coordsys, GmlId, 
                geom != ObjectId.Null? GetComment(geom): null, 
                new XElement(gml + "pos", asOldGml? null: dim, gmlpoint)
                    ));
        }
        /// <summary>
        /// Writes a single curve as Polygon or as LineString/Curve, depending on GeometryType and
        /// closure.
        /// </summary>
        private void AddCurve(Curve geom)
        {
            PlineSegmentCollection psegs = new PlineSegmentCollection(geom);
            //Converter PolygonLine falls nicht geschlossen
            if (GeometryType == GeometryType.Polygon && !psegs.Closed) GeometryType = GeometryType.Polyline;

            if (GeometryType == GeometryType.Polygon)
            {
                Document.Root.Add(GetPolygon(geom));
            }
            else
                Document.Root.Add(GetPolyline(psegs));
        }
        /// <summary>
        /// Writes one MultiSurface with a surfaceMember per closed curve.
        /// </summary>
        private void AddMultiPolygon(IEnumerable<Curve> curves)
        {
            Document.Root.Add(
                new XElement(gml + "MultiSurface", Coordsys, GmlId,
                curves.Select(curve =>
                {
                    // The MultiSurface attribute has already read the current id, and the Select
                    // runs only when XElement enumerates it. Each member polygon therefore gets a
                    // fresh id distinct from the outer one.
                    NewGmlId();
                    return new XElement(gml + "surfaceMember", GetPolygon(curve));
                })
                )
                );
        }
        /// <summary>
        /// Dimensions are written as plain polylines built from their segment collection, never as
        /// polygons.
        /// </summary>
        private void AddDimension(AlignedDimension dim)
        {
            PlineSegmentCollection psegs = new PlineSegmentCollection(dim);
            Document.Root.Add(GetPolyline(psegs));
        }
        private void AddDimension(RotatedDimension dim)
        {
            PlineSegmentCollection psegs = new PlineSegmentCollection(dim);
            Document.Root.Add(GetPolyline(psegs));
        }
        #endregion

        #region Tools
        /// <summary>
        /// Marks the XML with the source entity handle in hexadecimal; handle value 0x2A3 gives
        /// "Zeichnungselement 2A3".
        /// </summary>
        private XComment GetComment(ObjectId geom)
        {
            return new XComment("Zeichnungselement " + geom.Handle.Value.ToString("X"));
        }
        #endregion

        #region Output
        /// <summary>
        /// Returns only the first geometry under the container, or null if none was added.
        /// </summary>
        private string GetContent()
        {
            if (HasGeom)
            {
                // The child is serialised on its own, so it repeats the xmlns:gml declaration of
                // the container.
                string raw = Document.Root.FirstNode.ToString(SaveOptions.OmitDuplicateNamespaces);
                string ind = string.Empty.PadLeft(numIndent);
                // Removes that declaration, so the fragment uses the gml prefix without declaring
                // it. Each line break then gets numIndent spaces and the first line is indented
                // too; with indent 2 every line starts with two spaces.
                raw = ind + raw.Replace(" xmlns:gml=\"" + gml.NamespaceName + "\"", string.Empty).Replace("\r\n","\r\n" + ind).Trim();
                return raw;
            }
            return null;
        }
        /// <summary>
        /// Groups consecutive straight segments into one LineStringSegment and writes each arc as
        /// its own three-point ArcString. For line A-B, line B-C, arc C-E with midpoint M and line
        /// E-F, the groups become {A,B,C}, {C,M,E} and {E,F}.
        /// </summary>
        private XElement GetCurve(PlineSegmentCollection coll)
        {
            //Segmente aufbereiten
            //Alg: Array mit Wert/Liste erzeugen. Segment lin => 0 mit Startpkt, arc/ellip => 1 mit PlineSegment.
            //Es wird der im Array letzte Eintrag betrachtet. Key 0 => Liste um Endpunkt erweitern, 1 => neues Element mit Liste Startpkt 0, Mittelpkt, Endpkt
            List<KeyValuePair<int, Point3dCollection>> segs = new List<KeyValuePair<int, Point3dCollection>>();
            foreach (PlineSegment seg in coll)
            {
                // Zero-length segments are skipped, so degenerate vertices add no points.
                if (seg.Length > 0)
                {
                    if (seg.IsArc)
                    {
                        segs.Add(new KeyValuePair<int, Point3dCollection>(1, new Point3dCollection()));
                        segs.Last().Value.Add(seg.Start);
                        segs.Last().Value.Add(seg.Mid);
                        segs.Last().Value.Add(seg.End);
                    }
                    else
                    {
                        // A new linear group starts at the beginning or after an arc; otherwise
                        // the segment extends the previous group by its end point only, since its
                        // start equals the previous end.
                        if (segs.Count == 0 || segs.Last().Key == 1)
                        {
                            segs.Add(new KeyValuePair<int, Point3dCollection>(0, new Point3dCollection()));
                            segs.Last().Value.Add(seg.Start);
                        }
                        segs.Last().Value.Add(seg.End);
                    }
                }
            }
            // Uses the current id, which GetRing has just renewed when called from there.
            XElement circle = new XElement(gml + "Curve", Coordsys, GmlId, GetComment(coll.Source),
                new XElement(gml + "segments", segs.Select(g => g.Key == 0 ? 
                                                                new XElement(gml + "LineStringSegment", lin, GetPoints(g.Value)) : 
                                                                new XElement(gml + "ArcString", arc, GetPoints(g.Value))
                                                           )
                          ));
            return circle;
        }
        /// <summary>
        /// Builds an interior ring from an island object in the drawing; the object is read through
        /// the parked Transaction.
        /// </summary>
        private XElement GetIsland(ObjectId geom)
        {
            Curve island = Transaction.GetObject(geom, OpenMode.ForRead) as Curve;
            return GetRing(new PlineSegmentCollection(island), false);
        }
        //Inselkontur als PlSgeCollection vorhanden
        private XElement GetIsland(PlineSegmentCollection geom)
        {
            //Doppelte Linien entfernen
            List<int> doppelt = new List<int>();
            // Compares every pair of segments once. Two segments count as duplicates when their 2D
            // end points match within 0.001, in the same or in reversed direction.
            for (int i = 0; i < geom.Count - 1; i++)
            {
                for (int e = i + 1; e < geom.Count; e++)
                {
                    if (geom[i].Start2d.IsEqualTo(geom[e].Start2d, new Tolerance(0.001, 0.001)) && geom[i].End2d.IsEqualTo(geom[e].End2d, new Tolerance(0.001, 0.001)) ||
                        geom[i].Start2d.IsEqualTo(geom[e].End2d, new Tolerance(0.001, 0.001)) && geom[i].End2d.IsEqualTo(geom[e].Start2d, new Tolerance(0.001, 0.001))
                        )
                    {
                        // Both members of a duplicate pair are marked, so shared edges vanish
                        // entirely instead of leaving one copy.
                        if (!doppelt.Contains(i)) { doppelt.Add(i); }
                        if (!doppelt.Contains(e)) { doppelt.Add(e); }
                    }
                }
            }
            if (doppelt.Count > 0)
            {
                // Indices are sorted and removed from the highest down, so each removal leaves the
                // smaller pending indices valid.
                doppelt.Sort();
                for (int n = doppelt.Count; n > 0; n--)
                {
                    if (geom.Count >= doppelt[n - 1])
                    {
                        geom.RemoveAt(doppelt[n - 1]);
                    }
                }
            }
            return GetRing(geom, false);            
        }
        /// <summary>
        /// Writes straight-line output from the vertex list: a bare LinearRing in polygon mode,
        /// otherwise a LineString with srsName, id and handle comment.
        /// </summary>
        private XElement GetLine(PlineSegmentCollection coll)
        {
            Point3dCollection points = coll.GetVertices(asOldGml ? 5 : -1);
            // A closed collection whose last vertex lies more than 0.001 from the first gets the
            // first vertex appended, so the ring ends where it starts.
            if (coll.Closed && points[points.Count-1].DistanceTo(points[0]) > 0.001) points.Add(points[0]);
            if (GeometryType == GeometryType.Polygon)
                return new XElement(gml + "LinearRing", GetPoints(points));
            else
                return new XElement(gml + "LineString", Coordsys, GmlId, GetComment(coll.Source), 
                    GetPoints(points) 
                    );
        }
        /// <summary>
        /// Writes X and Y only; Z is dropped, matching srsDimension 2.
        /// </summary>
        private string GetPoint(Point3d point)
        {
            return point.X.ToString(numCode, culture) + " " + point.Y.ToString(numCode, culture);
        }
        /// <summary>
        /// GML 3.1 gets one pos element per point. GML 3.2 gets a single posList with a count, so
        /// (1,2) and (3,4) at dec 3 give count "2" and "1.000 2.000 3.000 4.000".
        /// </summary>
        private IEnumerable<XElement> GetPoints(Point3dCollection points)
        {
            List<XElement> collPoints = new List<XElement>();
            if (asOldGml)
            {
                collPoints.AddRange(points.Cast<Point3d>().Select(p => new XElement(gml + "pos", GetPoint(p))));
            }
            else
            {
                //gml:posList
                collPoints.Add(new XElement(gml + "posList", dim, new XAttribute("count", points.Count.ToString()),
                    string.Join(" ", points.Cast<Point3d>().Select(p => GetPoint(p)))
                ));
            }
            return collPoints;
        }
        /// <summary>
        /// Builds a Polygon with exterior and interior rings when the curve is closed, and
        /// otherwise falls back to a polyline.
        /// </summary>
        private XElement GetPolygon(Curve geom)
        {
            PlineSegmentCollection psegs = new PlineSegmentCollection(geom);
            if (geom.Closed || psegs.Closed)
            {
                IslandData inseln = Islands.Get(geom);
                IEnumerable<XElement> polyInseln = new XElement[0];
                // Island handling matches AddGeometries: two or more islands are united and
                // cleaned, one is used directly, and a failed union falls back to the raw island
                // objects.
                if (inseln.Islands.Count > 1)
                {
                    try
                    {
                        PlineSegmentCollection[] psinseln = inseln.Islands.Cast<ObjectId>().Select(o => new PlineSegmentCollection(o)).ToArray();
                        var undSegs = PlineSegmentCollection.Union(psinseln);
                        //doppelte Inseln entfernen.
                        var Islands = undSegs.ToList();
                        for (int c = Islands.Count - 1; c >= 0; c--)
                        {
                            if (Islands[c].Count <= 1) { Islands.RemoveAt(c); continue; }
                            if (!Islands[c].Closed) Islands[c].Closed = true;
                            if (Islands[c].Area < 0.01) { Islands.RemoveAt(c); continue; }
                            if (!Islands[c].Clockwise) Islands[c].Reverse();
                        }
                        // The Select is lazy; it runs when the Polygon element below enumerates
                        // it, still inside the caller's transaction.
                        if (Islands.Count > 0) polyInseln = Islands.Select(s => GetIsland(s));
                    }
                    catch (Exception ex)
                    {
                        string emsg = ex.Message;
                        polyInseln = inseln.Islands.Cast<ObjectId>().Select(o => GetIsland(o));
                    }
                }
                else if (inseln.Islands.Count == 1)
                    polyInseln = inseln.Islands.Cast<ObjectId>().Select(o => GetIsland(o));

                // Argument order matters: the Polygon reads the id before GetRing renews it, so
                // polygon and ring curve get different ids.
                return new XElement(gml + "Polygon", Coordsys, GmlId,
                    GetComment(geom.ObjectId),
                    GetRing(psegs, true),
                    polyInseln
                    );
            }
            // Reached only when neither the entity nor its segment collection is closed.
            return GetPolyline(psegs);
        }
        /// <summary>
        /// Bulged segments become a Curve only in GML 3.2; GML 3.1, and any collection without
        /// bulges, produces straight lines.
        /// </summary>
        private XElement GetPolyline(PlineSegmentCollection coll)
        {
            if (!coll.HasBulges || asOldGml)
                return GetLine(coll);
            else
                return GetCurve(coll);
        }
        private XElement GetRing(PlineSegmentCollection coll, bool isOuterLoop)
        {
            // Orients exterior rings counter-clockwise and interior rings clockwise, reversing the
            // collection in place when needed.
            if(isOuterLoop && coll.Clockwise || !isOuterLoop && !coll.Clockwise)
                coll.Reverse();
            //Änderung der Fl.-Umgrenzung hat offensichtlich zu doppelten GUID geführt
            NewGmlId();
            // GetLine's wrapper is discarded and only its coordinate elements are kept, so the
            // LinearRing carries neither id nor srsName in either polygon or line mode.
            return new XElement(gml + (isOuterLoop ? "exterior" : "interior"),
                !coll.HasBulges || asOldGml ? new XElement(gml + "LinearRing", GetLine(coll).Elements()) :
                new XElement(gml + "Ring",
                new XElement(gml + "curveMember", GetCurve(coll))
                )
                );
        }
        #endregion

        #region Factories
        /// <summary>
        /// Returns the GML string for the selected objects, or null when nothing could be added.
        /// </summary>
        public static string Get(ObjectIdCollection geoms, GeometryType gtype, double gmlver = 3.2, string srs = null, string gmlid = null, int indent = 0, int dec = 3)
        {
            // Any version below 3.2 selects GML 3.1: 3.0 and 3.1 give gml31, while 3.2 and above
            // give gml32.
            GMLWriter gml = new GMLWriter(gmlver < 3.2 ? gml31 : gml32, geoms, gtype, srs, gmlid, indent, dec);
            if (gml.HasGeom) return gml.GetContent();
            return null;
        }
        /// <summary>
        /// Erzeugt aus einem Punkt eine GML-Einzelpunktgeometrie.
        /// </summary>
        /// <param name="point">Punktkoordinate</param>
        /// <param name="gmlver">GML-Version (unter 3.2 wird GML 3.1 erzeugt, sonst GML 3.2)</param>
        /// <param name="srs">GML-Projektionssystem</param>
        /// <param name="gmlid">GML-Id wird ggf. erzeugt</param>
        /// <param name="indent">Einrückung: GmlGeometrie</param>
        /// <param name="dec">Genauigkeit der Zahlengenerierung</param>
        /// <returns>XML-Fragment mit Einzelpunktgeometrischem gml:Point.</returns>
        public static string Get(Point3d point, double gmlver = 3.2, string srs = null, string gmlid = null, int indent = 0, int dec = 3)
        {
            // The point constructor always adds a Point, so no HasGeom check is needed.
            GMLWriter gml = new GMLWriter(gmlver < 3.2 ? gml31 : gml32, point, srs, gmlid, indent, dec);
            return gml.GetContent();
        }                
        #endregion
    }
}
