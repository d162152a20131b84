using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
namespace braraVia.AutoCAD
{
	/// <summary>
	/// Strukturdatentyp, mit dem Informationen einer geschlossenen Polylinie dargestellt werden können.
	/// </summary>
	public struct PolygonArea
	{
		/// <summary>
		/// Polygonobjekt
		/// </summary>
		public ObjectId Polygon
		{
			get;
			private set;
		}
		/// <summary>
		/// Durch das Polygon eingeschlossene Fläche.
		/// </summary>
		public double Area
		{
			get;
			private set;
		}
		/// <summary>
		/// Umhüllendes Rechteck in 2D-Koordinaten.
		/// </summary>
		public Extents2d Extents
		{
			get;
			private set;
		}
		/// <summary>
		/// Das Polygon beschreibende Stützpunkte.
		/// </summary>
		public Point3dCollection Points
		{
			get;
			private set;
		}
		/// <summary>
		/// Konstruktor zum Generieren eines PolygonAreas aus den Parametern; die Punktsammlung ist leer.
		/// </summary>
		/// <param name="curve">das Polygon</param>
		/// <param name="area">die eingeschlossene Fläche</param>
		/// <remarks>
		/// Ein umhüllendes Rechteck wird nicht berechnet.
		/// </remarks>
		public PolygonArea(ObjectId curve,double area) : this(curve,area,new Point3dCollection(),new Extents2d())
		{
		}
		/// <summary>
		/// Konstruktor zum Generieren eines PolygonAreas aus den Parametern. Ein umhüllendes Rechteck wird berechnet.
		/// </summary>
		/// <param name="curve">das Polygon</param>
		/// <param name="area">die eingeschlossene Fläche</param>
		/// <param name="points">die Punkte, die das Polygon beschreiben</param>
		public PolygonArea(ObjectId curve,double area,Point3dCollection points) : this(curve,area,points,points.Extents().To2d())
		{
		}
		/// <summary>
		/// Konstruktor zum Generieren eines PolygonAreas aus den Parametern.
		/// </summary>
		/// <param name="curve">das Polygon</param>
		/// <param name="area">die eingeschlossene Fläche</param>
		/// <param name="points">die Punkte, die das Polygon beschreiben</param>
		/// <param name="extents">ein umhüllendes Rechteck</param>
		public PolygonArea(ObjectId curve,double area,Point3dCollection points,Extents2d extents)
		{
			// All three values are stored as given; no bounds are recomputed from the points here,
			// so a caller passing an empty collection with default extents gets exactly that.
			Polygon=curve;
			this.Area=area;
			this.Points=points;
			this.Extents=extents;
		}
		/// <summary>
		/// Konstruktor, der die Flächeninformationen vom Polygon holt. Das Polygon muss in der aktuellen Transaktion verfügbar sein!
		/// </summary>
		/// <param name="curve">das Polygon</param>
		public PolygonArea(Curve curve)
		{
			// The curve must already be open in a running transaction, because Area,
			// GeometricExtents and the point sampling all read the live object.
			this.Initialize(curve);
		}
		/// <summary>
		/// Konstruktor, der die Flächeninformationen vom Polygon holt.
		/// </summary>
		/// <param name="curve">das Polygon</param>
		public PolygonArea(ObjectId curve)
		{
			// Opens its own transaction; the curve is disposed when the using block ends, so only
			// copied values survive in the struct.
			using(Transaction trans=curve.Database.TransactionManager.StartTransaction())
			using(Curve ocurve=trans.GetObject(curve,OpenMode.ForRead) as Curve)
				this.Initialize(ocurve);
		}
		/// <summary>
		/// Konstruktor, der die Flächeninformationen vom Polygon holt.
		/// </summary>
		/// <param name="curve">das Polygon</param>
		/// <param name="trans">Transaktion, in der die Informationen bezogen werden sollen</param>
		public PolygonArea(ObjectId curve,Transaction trans)
		{
			// An id that is not a Curve makes the cast yield null, and Initialize then fails on
			// the first member access.
			using(Curve ocurve=trans.GetObject(curve,OpenMode.ForRead) as Curve)
				this.Initialize(ocurve);
		}
		/// <summary>
		/// Initialisiert den PolygonArea.
		/// </summary>
		/// <param name="curve">das Polygon</param>
		private void Initialize(Curve curve)
		{
			this.Polygon=curve.ObjectId;
			this.Area=curve.Area;
			this.Extents=curve.GeometricExtents.To2d();
			// Samples the curve with a spacing of 1 drawing unit, so arcs come back as many
			// points, not just the vertices.
			this.Points=curve.GetPoints(1d);
			// A closed outline usually repeats its start point at the end; with points 0,0 / 5,0 /
			// 5,5 / 0,0 the last one is dropped, leaving three corners. An empty sample would
			// throw here.
			double dist=this.Points[this.Points.Count-1].DistanceTo(this.Points[0]);
			if(dist<0.0005)
				this.Points.RemoveAt(this.Points.Count-1);
		}
		/// <summary>
		/// Vergleicht zwei PolygonAreas.
		/// </summary>
		/// <param name="obj">zu vergleichendes Polygonobjekt.</param>
		/// <returns>PolygonArea, die auf unterschiedliches Polygon verweisen, sind ungleich; sonst sind sie gleich.</returns>
		public override bool Equals(object obj)
		{
			// Only the polygon id decides equality, so two entries for the same curve with
			// different areas count as equal.
			if(obj==null||obj.GetType()!=typeof(PolygonArea))
				return false;
			else
			{
				ObjectId id=Polygon;
				return id.Equals(((PolygonArea)obj).Polygon);
			}
		}
		/// <summary>
		/// Rückgabe des berechneten HashCodes der Struktur.
		/// </summary>
		/// <returns>Der Polygon-HashCode.</returns>
		public override int GetHashCode()
		{
			// Must stay consistent with Equals: hashing only the id keeps equal entries in the
			// same bucket.
			return this.Polygon.GetHashCode();
		}
		/// <summary>
		/// Rückgabe einer Stringrepräsentation des PolygonAreas.
		/// </summary>
		/// <returns>Handle des Polygons und eingeschlossene Fläche.</returns>
		public override string ToString()
		{
			// Base ToString is used for a default struct, since a null id has no handle to print.
			if(Polygon.IsNull)
				return base.ToString();
			else
				return string.Format("{0}: {1}m² ({2} Punkte)",Polygon.Handle.Value.ToString("X"),Math.Round(this.Area,2),this.Points?.Count);
		}
	}
	/// <summary>
	/// Typisierte Auflistung von PolygonAreas
	/// </summary>
	public class PolygonAreaCollection:System.Collections.Generic.List<PolygonArea>
	{
		/// <summary>
		/// Konstruktor, der eine leere Auflistung von PolygonAreas erstellt.
		/// </summary>
		public PolygonAreaCollection()
		{
		}
		/// <summary>
		/// Konstruktor, der eine Auflistung von PolygonAreas erstellt und die PolygonAreas aus der bereits bestehenden Liste hinzufügt.
		/// </summary>
		/// <param name="existingList">Liste mit PolygonAreas, die hinzugefügt werden sollen.</param>
		public PolygonAreaCollection(System.Collections.Generic.IEnumerable<PolygonArea> existingList) : base(existingList)
		{
		}
		/// <summary>
		/// Fügt ein PolygonArea zur Liste hinzu.
		/// </summary>
		/// <param name="curve">Polylinie.</param>
		/// <returns>PolygonArea, das hinzugefügt wurde.</returns>
		public PolygonArea Add(ObjectId curve)
		{
			PolygonArea toAdd=new PolygonArea(curve);
			base.Add(toAdd);
			return toAdd;
		}
		/// <summary>
		/// Fügt ein PolygonArea zur Liste hinzu.
		/// </summary>
		/// <param name="curve">Polylinie.</param>
		/// <param name="trans">Transaktion, in der das Polygon verfügbar ist.</param>
		/// <returns>PolygonArea, das hinzugefügt wurde.</returns>
		public PolygonArea Add(ObjectId curve,Transaction trans)
		{
			PolygonArea toAdd=new PolygonArea(curve,trans);
			base.Add(toAdd);
			return toAdd;
		}
		/// <summary>
		/// Fügt ein PolygonArea zur Liste hinzu.
		/// </summary>
		/// <param name="curve">Polylinie.</param>
		/// <returns>PolygonArea, das hinzugefügt wurde.</returns>
		public PolygonArea Add(Curve curve)
		{
			PolygonArea toAdd=new PolygonArea(curve);
			base.Add(toAdd);
			return toAdd;
		}
		/// <summary>
		/// Fügt ein PolygonArea zur Liste hinzu.
		/// </summary>
		/// <param name="curve">Polylinie.</param>
		/// <param name="area">Eingeschlossene Fläche.</param>
		/// <returns>PolygonArea, das hinzugefügt wurde.</returns>
		public PolygonArea Add(ObjectId curve,double area)
		{
			PolygonArea toAdd=new PolygonArea(curve,area);
			base.Add(toAdd);
			return toAdd;
		}
		/// <summary>
		/// Holt das PolygonArea zur Objekt-ID.
		/// </summary>
		/// <param name="oObj">Objekt-ID.</param>
		/// <returns>PolygonArea oder Standardwert.</returns>
		public PolygonArea this[ObjectId oObj]
		{
			get
			{
				// Returns a default PolygonArea with a null id when nothing matches, never null;
				// check Polygon.IsNull.
				return this.FirstOrDefault(p=>p.Polygon==oObj);
			}
		}
		/// <summary>
		/// Sortiert die PolygonAreas aufsteigend.
		/// </summary>
		public void OrderAscending()
		{
			// List.Sort is not stable, so entries with equal areas may change their relative
			// order.
			this.Sort((PolygonArea o1,PolygonArea o2)=>o1.Area.CompareTo(o2.Area));
		}
		/// <summary>
		/// Sortiert die PolygonAreas absteigend.
		/// </summary>
		public void OrderDescending()
		{
			this.Sort((PolygonArea o1,PolygonArea o2)=>o2.Area.CompareTo(o1.Area));
		}
	}
}
