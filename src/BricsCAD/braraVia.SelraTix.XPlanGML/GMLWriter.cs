/*
 * Turns CAD drawing entities, or a single point, into a GML geometry fragment and returns it as an
 * indented XML string. Each static Get picks the GML 3.1 or 3.2 namespace from the version number.
 * A private constructor then builds a throwaway XDocument whose root "container" collects at most
 * one top-level geometry element. For entity ids, AddGeometries opens them in one transaction and
 * branches on the entity kind: points, dimension polylines, curves, or a MultiSurface of closed
 * curves. GetPolygon adds interior rings from detected islands, collType decides whether straight
 * rings become LinearRing or LineString, and the id field is renewed before each ring and surface
 * member.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

using braraVia.Analyse;

using Teigha.Geometry;
using Teigha.DatabaseServices;
using braraVia.AutoCAD;

using a = braraVia.AutoCAD;

namespace braraVia.SelraTix.XPlanGML
{
	internal class GMLWriter
	{
		#region fields

		/// <summary>
		/// Invariant culture keeps '.' as the decimal separator whatever the machine locale is.
		/// </summary>
		private static readonly CultureInfo culture = CultureInfo.InvariantCulture;
		private static readonly XNamespace gml32 = (XNamespace)"http://www.opengis.net/gml/3.2";
		private static readonly XNamespace gml31 = (XNamespace)"http://www.opengis.net/gml";
		/// <summary>
		/// Stays null when no srs is given; XElement skips null content, so srsName is then simply
		/// omitted.
		/// </summary>
		private readonly XAttribute Coordsys;
		private XNamespace gml;

		private static readonly XAttribute dim = new XAttribute("srsDimension", "2");
		private static readonly XAttribute lin = new XAttribute("interpolation", "linear");
		private static readonly XAttribute arc = new XAttribute("interpolation", "circularArc3Points");

		/// <summary>
		/// Requested geometry kind; AddCurve and AddMultiPolygon may overwrite it, and GetLine
		/// reads it to choose LinearRing or LineString.
		/// </summary>
		private a.GeometryType collType;
		private readonly bool asOldGml;
		private string id;
		private readonly int numIndent;
		private readonly string numCode;

		#endregion fields

		#region constructors

		/// <summary>
		/// Declaring the gml prefix on the root makes child elements serialize as gml:..., and
		/// GetContent strips that declaration again.
		/// </summary>
		private GMLWriter(XNamespace gmlver, string srs, string gmlid, int indent = 2, int dec = 3)
		{
			gml = gmlver;
			asOldGml = gmlver == GMLWriter.gml31;
			Document = new XDocument(
				new XDeclaration("1.0", "utf-8", "yes"),
				new XElement("container",
					new XAttribute(XNamespace.Xmlns + "gml", gml)));

			if (!String.IsNullOrEmpty(srs)) Coordsys = new XAttribute("srsName", srs);

			numIndent = indent;
			// Fixed-point format string, e.g. dec 3 gives "F3", so 12.3456 is written as "12.346".
			numCode = "F" + dec.ToString();

			// Without a caller id a fresh one from XEntity.NewGuid is used.
			if (String.IsNullOrEmpty(gmlid)) NewGmlId(); else id = gmlid;
		}
		private GMLWriter(XNamespace gmlver, Point3d point, string srs, string gmlid, int indent, int dec)
			: this(gmlver, srs, gmlid, indent, dec)
		{
			AddPoint(point, ObjectId.Null);
		}
		private GMLWriter(XNamespace gmlver, ObjectIdCollection geoms, a.GeometryType gtype, string srs, string gmlid, int indent, int dec)
			: this(gmlver, srs, gmlid, indent, dec)
		{
			collType = gtype;
			AddGeometries(geoms);
		}

		#endregion constructors

		#region properties

		private XDocument Document { get; set; }
		private bool HasGeom { get { return Document.Root.HasElements; } }

		private XAttribute GmlId { get { return new XAttribute(gml + "id", id); } }

		#endregion properties

		#region methods

		private void NewGmlId() { id = XEntity.NewGuid(); }

		/// <summary>
		/// Set only while the AddGeometries delegate runs; GetIsland(ObjectId) reads it and would
		/// find null outside that window.
		/// </summary>
		private Transaction Transaction;

		private void AddGeometries(ObjectIdCollection geoms)
		{
			if (geoms.Count > 0)
			{
				TransactionHelper.RunIn(geoms[0].Database, delegate (Transaction trans)
				{
					Transaction = trans;
					// A single entity is reduced by kind: texts, points and block references to
					// their insertion point, dimensions to a polyline, other curves to a curve or
					// polygon; any other entity adds nothing, leaving HasGeom false.
					if (geoms.Count == 1)
					{
						ObjectId geomId = geoms[0];
						Entity geom = trans.GetObject(geomId, OpenMode.ForRead) as Entity;
						if (geom == null)
							throw new ArgumentException("Objekt ist kein graphisches Zeichnungselement: " + geomId.Handle.Value.ToString("X"));
						else if (geom is DBText)
							AddPoint(((DBText)geom).Position, geomId);
						else if (geom is MText)
							AddPoint(((MText)geom).Location, geomId);
						else if (geom is DBPoint)
							AddPoint(((DBPoint)geom).Position, geomId);
						else if (geom is BlockReference)
							AddPoint(((BlockReference)geom).Position, geomId);
						else if (geom is AlignedDimension)
							AddDimension((AlignedDimension)geom);
						else if (geom is RotatedDimension)
							AddDimension((RotatedDimension)geom);
						else if (geom is Curve)
							AddCurve((Curve)geom);
					}
					else
					{
						// if multiple curves, create MultiPolygon
						List<Entity> entities = new List<Entity>(geoms.Cast<ObjectId>().Select(o => trans.GetObject(o, OpenMode.ForRead) as Entity));
						// Ids that don't open as entities are dropped.
						entities.RemoveAll(e => e == null);
						// Only when every remaining entity is a closed curve is a MultiSurface
						// written; otherwise nothing is added. An empty list passes All and yields
						// an empty MultiSurface.
						if (entities.All(e => e is Curve && ((Curve)e).Closed))
							AddMultiPolygon(entities.Where(e => e is Curve).Cast<Curve>());
					}
				});
				Transaction = null;
			}
		}
		/// <summary>
		/// The handle comment is added only when a real ObjectId is passed; GML 3.1 output omits
		/// srsDimension on pos.
		/// </summary>
		private void AddPoint(Point3d point, ObjectId geom)
		{ 
			Document.Root.Add(
				new XElement(gml + "Point", Coordsys, GmlId,
					geom == ObjectId.Null ? null : GetComment(geom),
					new XElement(gml + "pos",
						asOldGml ? null : dim,
						GetPoint(point))));
		}
		private void AddCurve(Curve geom)
		{
			PlineSegmentCollection coll = new PlineSegmentCollection(geom);
			// A Polygon request on an open curve falls back to LineString, and the change sticks
			// for this writer.
			if (collType == a.GeometryType.Polygon && !coll.Closed) collType = a.GeometryType.LineString;
			if (collType == GeometryType.Polygon)
			{
				Document.Root.Add(GetPolygon(geom));
			}
			else Document.Root.Add(GetPolyline(coll));
		}

		private void AddMultiPolygon(IEnumerable<Curve> curves)
		{
			// Forcing Polygon makes GetLine emit LinearRing for the rings inside each member.
			collType = a.GeometryType.Polygon;
			Document.Root.Add(
				new XElement(gml + "MultiSurface",
					Coordsys, GmlId, 						
					curves.Select(curve =>
					{
						// Each member polygon gets its own id; the MultiSurface keeps the id read
						// before this lambda runs.
						NewGmlId();
						return new XElement(gml + "surfaceMember", GetPolygon(curve));
					})));
		}

		private void AddDimension(AlignedDimension dim)
		{
			PlineSegmentCollection coll = new PlineSegmentCollection(dim);
			Document.Root.Add(GetPolyline(coll));
		}
		private void AddDimension(RotatedDimension dim)
		{
			PlineSegmentCollection coll = new PlineSegmentCollection(dim);
			Document.Root.Add(GetPolyline(coll));
		}

		/// <summary>
		/// Handle written as hex so the element can be traced back to the drawing object.
		/// </summary>
		private XComment GetComment(ObjectId geom) { return new XComment("Zeichnungselement " + geom.Handle.Value.ToString("X")); }

		private string GetContent()
		{
			if (HasGeom)
			{
				// Only the first root child is taken; the container itself never appears in the
				// output.
				var content = Document.Root.FirstNode.ToString(SaveOptions.OmitDuplicateNamespaces);
				var leftIndent = String.Empty.PadLeft(numIndent);
				// The namespace declaration is cut out, and every following line is indented by
				// numIndent spaces; the final Trim removes the indent prepended to the first line
				// again.
				content = leftIndent + content.Replace(" xmlns:gml=\"" + gml.NamespaceName + "\"", String.Empty).Replace("\r\n", "\r\n" + leftIndent).Trim();
				return content;
			}
			else return null;
		}

		/// <summary>
		/// Groups consecutive straight segments into one LineStringSegment and gives each arc its
		/// own ArcString (start, mid, end); zero-length segments are skipped. Example: line, line,
		/// arc, line gives [0: p0 p1 p2], [1: p2 m p3], [0: p3 p4].
		/// </summary>
		private XElement GetCurve(a.PlineSegmentCollection coll)
		{
			var segs = new List<KeyValuePair<int, Point3dCollection>>();

			foreach (PlineSegment seg in coll)
			{
				if (seg.Length > 0D)
				{
					if (seg.IsArc)
					{   // ArcString
						segs.Add(new KeyValuePair<int, Point3dCollection>(1, new Point3dCollection()));
						segs.Last().Value.Add(seg.Start);
						segs.Last().Value.Add(seg.Mid);
						segs.Last().Value.Add(seg.End);
					}
					else
					{   // LineStringSegment
						// A new straight group starts at the beginning or right after an arc;
						// otherwise the end point extends the current group.
						if (segs.Count == 0 || segs.Last().Key == 1)
						{
							segs.Add(new KeyValuePair<int, Point3dCollection>(0, new Point3dCollection()));
							segs.Last().Value.Add(seg.Start);
						}
						segs.Last().Value.Add(seg.End);
					}
				}
			}

			XElement geom = new XElement(gml + "Curve",
				Coordsys, GmlId, GetComment(coll.Source),
				new XElement(gml + "segments",
					segs.Select(g => g.Key == 0 ?
						new XElement(this.gml + "LineStringSegment", GMLWriter.lin, GetPoints(g.Value)) :
						new XElement(this.gml + "ArcString", GMLWriter.arc, GetPoints(g.Value)))));
			return geom;
		}

		/// <summary>
		/// Builds an interior ring straight from an island entity, through the transaction held in
		/// the Transaction field.
		/// </summary>
		private XElement GetIsland(ObjectId geom)
		{
			Curve curve = Transaction.GetObject(geom, OpenMode.ForRead) as Curve;
			return this.GetRing(new PlineSegmentCollection(curve), false);
		}

		/// <summary>
		/// Removes every pair of segments that coincide in 2D within 0.001, in either direction,
		/// before building the interior ring; both segments of a matching pair are dropped.
		/// </summary>
		private XElement GetIsland(PlineSegmentCollection geom)
		{			
			List<int> _erased = new List<int>(); //erased contains the old indexes of removed segments;

			for (int i = 0; i < geom.Count - 1; i++)
			{
				for (int j = i + 1; j < geom.Count; j++)
				{
					if (geom[i].Start2d.IsEqualTo(geom[j].Start2d, new Tolerance(0.001, 0.001)) &&
						geom[i].End2d.IsEqualTo(geom[j].End2d, new Tolerance(0.001, 0.001)) ||
						geom[i].Start2d.IsEqualTo(geom[j].End2d, new Tolerance(0.001, 0.001)) &&
						geom[i].End2d.IsEqualTo(geom[j].Start2d, new Tolerance(0.001, 0.001)) ||
						geom[i].End2d.IsEqualTo(geom[j].Start2d, new Tolerance(0.001, 0.001)) &&
						geom[i].Start2d.IsEqualTo(geom[j].End2d, new Tolerance(0.001, 0.001)))
					{
						if (!_erased.Contains(i))
						{							
							_erased.Add(i);
						}
						if (!_erased.Contains(j))
						{
							_erased.Add(j);
						}
					}
				}
			}
			if (_erased.Count > 0)
			{
				// Removing from the highest index down keeps the lower indexes still to be removed
				// valid.
				_erased.Sort();
				for (int i = _erased.Count; i > 0; i--)
				{
					if (geom.Count >= _erased[i - 1])
					{
						geom.RemoveAt(_erased[i - 1]);
					}
				}
			}


			return this.GetRing(geom, false);
		}

		private XElement GetLine(a.PlineSegmentCollection coll)
		{
			Point3dCollection pts = coll.GetVertices(asOldGml ? 5D : -1D);
			// A closed collection whose last vertex is more than 0.001 from the first gets the
			// first vertex appended, so the ring is explicitly closed.
			if (coll.Closed && pts[pts.Count - 1].DistanceTo(pts[0]) > 0.001) pts.Add(pts[0]);
			// A ring nested in exterior/interior carries no id, srsName or comment; a standalone
			// LineString does.
			if (collType == a.GeometryType.Polygon)
				return new XElement(gml + "LinearRing", GetPoints(pts));
			else
				return new XElement(gml + "LineString", Coordsys, GmlId, GetComment(coll.Source), GetPoints(pts));
		}

		/// <summary>
		/// Only X and Y are written; e.g. (1.5, 2, 7) with "F3" gives "1.500 2.000".
		/// </summary>
		private string GetPoint(Point3d point) { return point.X.ToString(numCode, culture) + " " + point.Y.ToString(numCode, culture); }

		private IEnumerable<XElement> GetPoints(Point3dCollection points)
		{
			List<XElement> pos = new List<XElement>();
			// GML 3.1 gets one pos element per point; 3.2 gets a single posList with a count
			// attribute.
			if (asOldGml)
			{
				pos.AddRange(
					points.Cast<Point3d>().Select(
						p => new XElement(gml + "pos",
							GetPoint(p))));
			}
			else
			{
				pos.Add(new XElement(gml + "posList",
					dim,
					new XAttribute("count", points.Count.ToString()),
					String.Join(" ", points.Cast<Point3d>().Select(p => GetPoint(p)))));
			}
			return pos;
		}

		private XElement GetPolygon(Curve geom)
		{
			PlineSegmentCollection coll = new PlineSegmentCollection(geom);

			//Fill the inner-holes, if any.
			if (geom.Closed || coll.Closed)
			{
				IslandData idata = Islands.Get(geom);
				IEnumerable<XElement> inner = new XElement[0];
				// Several islands are unioned first; results with at most one segment or an area
				// below 0.01 are dropped, the rest are closed and turned clockwise.
				if (idata.Islands.Count > 1)
				{
					try
					{
						IEnumerable<PlineSegmentCollection> islands = idata.Islands.Cast<ObjectId>().Select(o => new PlineSegmentCollection(o)).ToArray();
						List<PlineSegmentCollection> uis = PlineSegmentCollection.Union(islands).ToList();
						for (int i = uis.Count - 1; i >= 0; i--)
						{
							if (uis[i].Count <= 1) { uis.RemoveAt(i); continue; }
							if (!uis[i].Closed) uis[i].Closed = true;
							if (uis[i].Area < 0.01) { uis.RemoveAt(i); continue; }	// remove too small islands
							if (!uis[i].Clockwise) uis[i].Reverse();
						}
						if (uis.Count > 0) inner = uis.Select(s => GetIsland(s));
					}
					catch (System.Exception ex)
					{
						string exMsg = ex.Message;
						// If the union fails, each original island becomes its own interior ring
						// instead.
						inner = idata.Islands.Cast<ObjectId>().Select(o => GetIsland(o));
					}
				}
				else if (idata.Islands.Count == 1) inner = idata.Islands.Cast<ObjectId>().Select(o => GetIsland(o));
				return new XElement(gml + "Polygon",
					Coordsys,
					GmlId,
					GetComment(geom.ObjectId),
					GetRing(coll, true),
					inner);
			}
			else return GetPolyline(coll);
		}

		private XElement GetPolyline(a.PlineSegmentCollection coll)
		{
			// Without bulges, or for GML 3.1, vertices go out as straight lines; otherwise a Curve
			// keeps the arcs.
			return (!coll.HasBulges || asOldGml) ? GetLine(coll) : GetCurve(coll);
		}

		private XElement GetRing(a.PlineSegmentCollection coll, bool isOuterLoop)
		{
			// Exterior rings end up counter-clockwise and interior rings clockwise.
			if (isOuterLoop && coll.Clockwise || !isOuterLoop && !coll.Clockwise) coll.Reverse();
			// The fresh id is used by the Curve or LineString inside this ring, not by the ring
			// element.
			NewGmlId();
			return new XElement(gml + (isOuterLoop ? "exterior" : "interior"),
				coll.HasBulges && !asOldGml ? new XElement(gml + "Ring", new XElement(gml + "curveMember", GetCurve(coll))) : GetLine(coll));
		}

		#endregion methods

		#region public methods

		public static string Get(ObjectIdCollection geoms, a.GeometryType gtype, double gmlver = 3.2, string srs = null, string gmlid = null, int indent = 0, int dec = 3)
		{
			// Any version below 3.2 selects the GML 3.1 namespace; null is returned when nothing
			// was written.
			GMLWriter w = new GMLWriter(gmlver < 3.2 ? GMLWriter.gml31 : GMLWriter.gml32, geoms, gtype, srs, gmlid, indent, dec);
			if (w.HasGeom)
				return w.GetContent();
			else
				return null;
		}

		public static string Get(Point3d point, double gmlver = 3.2, string srs = null, string gmlid = null, int indent = 0, int dec = 3)
		{
			// A point always yields a Point element, so GetContent returns text here.
			GMLWriter w = new GMLWriter(gmlver < 3.2 ? GMLWriter.gml31 : GMLWriter.gml32, point, srs, gmlid, indent, dec);
			return w.GetContent();
		}

		#endregion public methods
	}
}
