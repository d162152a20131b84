using System;
using System.Collections.ObjectModel;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Umriss eines Linienzugs (Bögen in Sehnen zerlegt) mit Fläche und Ausdehnung, für schnelle
	/// Enthaltensein-Prüfungen vieler Polygone untereinander.
	/// </summary>
	public class PlineGeometryData
	{
		private readonly Point2d[] _Points;
		private readonly Point2d _Min, _Max;
		private readonly double _Tol;

		private PlineGeometryData(ObjectId nId, double nArea, Point3dCollection lstPoints)
		{
			ObjectId = nId;
			Area = nArea;
			_Points = lstPoints.Cast<Point3d>().Select(pt => new Point2d(pt.X, pt.Y)).ToArray();
			// A closing point that repeats the first is dropped; the ring is closed implicitly.
			if (_Points.Length > 1 && _Points[0].GetDistanceTo(_Points[_Points.Length - 1]) == 0)
				Array.Resize(ref _Points, _Points.Length - 1);
			if (_Points.Length > 0)
			{
				_Min = new Point2d(_Points.Min(pt => pt.X), _Points.Min(pt => pt.Y));
				_Max = new Point2d(_Points.Max(pt => pt.X), _Points.Max(pt => pt.Y));
			}
			// The tolerance grows with the size of the coordinates (e.g. UTM values of 10^7).
			_Tol = 1e-7 + 1e-12 * Math.Max(Math.Max(Math.Abs(_Min.X), Math.Abs(_Min.Y)), Math.Max(Math.Abs(_Max.X), Math.Abs(_Max.Y)));
		}

		/// <summary>
		/// Objektbezug der Kurve.
		/// </summary>
		public ObjectId ObjectId { get; }
		/// <summary>
		/// Fläche der Kurve.
		/// </summary>
		public double Area { get; }

		/// <summary>
		/// Liest den Umriss einer Kurve; Bögen werden nach CleanupSettings.AngleOfArcSegments zerlegt.
		/// </summary>
		public static PlineGeometryData FromCurve(Curve oCurve)
		{
			PlineSegmentCollection lstSegments = new PlineSegmentCollection(oCurve);
			lstSegments.CleanDoubles();
			Point3dCollection lstPoints = lstSegments.HasBulges ? lstSegments.GetSegments(0).Vertices : lstSegments.Vertices;
			return new PlineGeometryData(oCurve.ObjectId, oCurve.Area, lstPoints);
		}

		/// <summary>
		/// Prüft, ob der andere Umriss ganz in diesem liegt; Berührungen auf dem Rand zählen als
		/// innen, ein gleicher Umriss ist also enthalten. Die Geschlossenheit wird nicht geprüft.
		/// </summary>
		public bool Contains(PlineGeometryData oOther)
		{
			Point2d[] arrOther = oOther._Points;
			if (_Points.Length < 3 || arrOther.Length == 0) return false;
			if (oOther._Min.X < _Min.X - _Tol || oOther._Min.Y < _Min.Y - _Tol || oOther._Max.X > _Max.X + _Tol || oOther._Max.Y > _Max.Y + _Tol) return false;
			for (int i = 0; i < arrOther.Length; i++)
			{
				Point2d ptA = arrOther[i], ptB = arrOther[(i + 1) % arrOther.Length];
				// Vertices and edge midpoints must lie inside or on the border, and no edge may
				// cross a border edge, so an edge cannot leave this outline between two vertices.
				if (!IsInside(ptA) || !IsInside(new Point2d((ptA.X + ptB.X) * 0.5, (ptA.Y + ptB.Y) * 0.5))) return false;
				for (int j = 0; j < _Points.Length; j++)
					if (Crosses(ptA, ptB, _Points[j], _Points[(j + 1) % _Points.Length])) return false;
			}
			return true;
		}

		private bool IsInside(Point2d pt)
		{
			bool isIn = false;
			for (int i = 0, j = _Points.Length - 1; i < _Points.Length; j = i++)
			{
				Point2d ptI = _Points[i], ptJ = _Points[j];
				if (Distance(pt, ptJ, ptI) <= _Tol) return true;
				if ((ptI.Y > pt.Y) != (ptJ.Y > pt.Y) && pt.X < (ptJ.X - ptI.X) * (pt.Y - ptI.Y) / (ptJ.Y - ptI.Y) + ptI.X)
					isIn = !isIn;
			}
			return isIn;
		}

		private static double Distance(Point2d pt, Point2d ptA, Point2d ptB)
		{
			Vector2d vAB = ptB - ptA;
			double nLen2 = vAB.X * vAB.X + vAB.Y * vAB.Y;
			double t = nLen2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((pt.X - ptA.X) * vAB.X + (pt.Y - ptA.Y) * vAB.Y) / nLen2));
			return pt.GetDistanceTo(ptA + vAB * t);
		}

		/// <summary>
		/// The segments cross each other inside both of them (touching does not count).
		/// </summary>
		private bool Crosses(Point2d ptA, Point2d ptB, Point2d ptC, Point2d ptD)
		{
			double d1 = Side(ptC, ptD, ptA), d2 = Side(ptC, ptD, ptB), d3 = Side(ptA, ptB, ptC), d4 = Side(ptA, ptB, ptD);
			return d1 * d2 < 0 && d3 * d4 < 0;
		}

		/// <summary>
		/// Signed distance of the point from the line through A and B; 0 within the tolerance.
		/// </summary>
		private double Side(Point2d ptA, Point2d ptB, Point2d pt)
		{
			Vector2d vAB = ptB - ptA;
			double nLen = vAB.Length;
			if (nLen == 0) return 0;
			double nSide = (vAB.X * (pt.Y - ptA.Y) - vAB.Y * (pt.X - ptA.X)) / nLen;
			return Math.Abs(nSide) <= _Tol ? 0 : nSide;
		}
	}

	/// <summary>
	/// Umrisse nach dem Objektbezug ihrer Kurve.
	/// </summary>
	public class PlineGeometryDataCollection : KeyedCollection<ObjectId, PlineGeometryData>
	{
		protected override ObjectId GetKeyForItem(PlineGeometryData oItem) => oItem.ObjectId;
	}
}
