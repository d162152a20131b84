using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Klasse ArcBulge
	/// </summary>
	public static class ArcBulge
	{
		/// <summary>
		/// Rückgabe Ausbauchung(bulge) von Start- zu Endpunkt über Mittelpunkt, Linie von Start- zu Endpunkt
		/// </summary>
		/// <param name="ptStart"></param>
		/// <param name="ptMid"></param>
		/// <param name="ptEnd"></param>
		/// <returns></returns>
		public static double GetBulge(Point3d ptStart, Point3d ptMid, Point3d ptEnd)
		{
			// Punkte auf einer Linie
			LineSegment3d line = new LineSegment3d(ptStart, ptEnd);
			// Collinear points cannot define an arc, so a straight segment with bulge 0 is
			// returned.
			if (line.IsOn(ptMid)) return 0.0D;

			return GetBulge(new CircularArc3d(ptStart, ptMid, ptEnd));
		}
		/// <summary>
		/// Rückgabe Ausbauchung(bulge) von Start- nach Endpunkt über einen Zentrumspunkt
		/// </summary>
		/// <param name="ptStart"></param>
		/// <param name="ptEnd"></param>
		/// <param name="ptCen"></param>
		/// <param name="isClockwise"></param>
		/// <returns></returns>
		public static double GetBulge(Point3d ptStart, Point3d ptEnd, Point3d ptCen, bool isClockwise)
		{
			double dStart = ptCen.GetVectorTo(ptStart).AngleOnPlane(Angle.WCS);
			double dEnd = ptCen.GetVectorTo(ptEnd).AngleOnPlane(Angle.WCS);
			// Moving the start back by 2*PI keeps the sweep positive when the arc crosses angle 0;
			// e.g. start 300° and end 60° give a sweep of 120°.
			if (dStart > dEnd) dStart -= Angle.Ang360;
			// The bulge is tan(sweep/4); a half circle with a sweep of 180° gives tan(45°) = 1.
			double tand = Math.Tan((isClockwise && dEnd > dStart ? Angle.Ang360 - (dEnd - dStart) : dEnd - dStart) / 4);
			// A negative bulge marks a clockwise arc.
			return tand * (isClockwise ? -1.0D : 1.0D);
		}
		/// <summary>
		/// Rückgabe Ausbauchung(bulge) von Start- nach Endpunkt über einen Curve-Mittelpunkt
		/// </summary>
		/// <param name="ptStart"></param>
		/// <param name="ptEnd"></param>
		/// <param name="oCurve"></param>
		/// <returns></returns>
		public static double GetBulge(Point3d ptStart, Point3d ptEnd, Curve oCurve)
		{
			Point3d mid = Points.Mid(ptStart, ptEnd);
			Point3d ptCenter = oCurve.GetClosestPointTo(mid, false);
			// If the curve passes through the chord midpoint, the segment is treated as straight;
			// otherwise the nearest curve point serves as the third point of the arc.
			return ptCenter.DistanceTo(mid) > 0.0D ? GetBulge(new CircularArc3d(ptStart, ptCenter, ptEnd)) : 0.0D;
		}
		/// <summary>
		/// Rückgabe Ausbauchung(bulge) von Start- nach Endpunkt über einen Zentrumspunkt
		/// </summary>
		/// <param name="ptStart"></param>
		/// <param name="ptEnd"></param>
		/// <param name="oArc"></param>
		/// <returns></returns>
		public static double GetBulge(Point3d ptStart, Point3d ptEnd, CircularArc3d oArc)
		{
			Plane plane = oArc.GetPlane();
			double dStart = oArc.Center.GetVectorTo(ptStart).AngleOnPlane(plane);
			double dEnd = oArc.Center.GetVectorTo(ptEnd).AngleOnPlane(plane);
			if (dStart > dEnd) dStart -= Angle.Ang360;
			// A normal pointing down (-Z) reverses the direction of travel seen from above, so the
			// sign is flipped.
			return Math.Tan((dEnd - dStart) / 4) * (oArc.Normal.Z < 0.0D ? -1.0D : 1.0D);
		}
		/// <summary>
		/// Rückgabe Ausbauchung(bulge) vom Bogenobjekt
		/// </summary>
		/// <param name="oArc"></param>
		/// <returns></returns>
		public static double GetBulge(CircularArc3d oArc)
		{
			double dStart = oArc.StartAngle;
			double dEnd = oArc.EndAngle;
			if (dStart > dEnd) dStart -= Angle.Ang360;
			return Math.Tan((dEnd - dStart) / 4) * (oArc.Normal.Z < 0.0D ? -1.0D : 1.0D);
		}
		/// <summary>
		/// Rückgabe Ausbauchung(bulge) vom Bogenobjekt
		/// </summary>
		/// <param name="oArc"></param>
		/// <returns></returns>
		public static double GetBulge(Arc oArc)
		{
			double dStart = oArc.StartAngle;
			double dEnd = oArc.EndAngle;
			if (dStart > dEnd) dStart -= Angle.Ang360;
			// An Arc entity always runs counter-clockwise about its own normal, so the bulge is
			// always positive and its normal is not considered here.
			return Math.Tan((dEnd - dStart) / 4);
		}
	}
}
