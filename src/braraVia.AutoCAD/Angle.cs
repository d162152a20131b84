using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
	public static class Angle
	{
		public const double Ang000 = 0.0D;
		/// <summary>
		/// One degree in radians (PI / 180); Grd2Rad multiplies by this, e.g. 90 gives 1.5707963...
		/// </summary>
		public const double Ang001 = 0.017453292519943295D;
		public const double Ang030 = 0.5235987755982988D;
		public const double Ang045 = 0.7853981633974483D;
		public const double Ang060 = 1.0471975511965976D;
		public const double Ang090 = 1.5707963267948966D;
		public const double Ang135 = 2.356194490192345D;
		public const double Ang150 = 2.6179938779914944D;
		public const double Ang180 = 3.141592653589793D;
		public const double Ang210 = 3.6651914291880923D;
		public const double Ang225 = 3.9269908169872414D;
		public const double Ang270 = 4.71238898038469D;
		public const double Ang315 = 5.497787143782138D;
		public const double Ang330 = 5.759586531581287D;
		public const double Ang360 = 6.283185307179586D;

		/// <summary>
		/// A tolerance of 1e-7 for both point equality and vector comparison in arc geometry.
		/// </summary>
		private static Tolerance _ArcTol = new Tolerance(0.0000001D, 0.0000001D);
		/// <summary>
		/// The XY plane of the world coordinate system; angles measured on it run counter-clockwise
		/// from +X in the range 0 to 2*PI.
		/// </summary>
		private static Plane _Plane = new Plane(new Point3d(0.0D, 0.0D, 0.0D), new Vector3d(0.0D, 0.0D, 1.0D));

		public static Tolerance ArcTol
		{
			get
			{
				return _ArcTol;
			}
		}

		/// <summary>
		/// Rückgabe Winkel(rad) zwischen drei Punkten
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="p3"></param>
		/// <returns></returns>
		public static double Delta(Point3d p1, Point3d p2, Point3d p3)
		{
			// This is the change in direction from the segment p1-p2 to the segment p2-p3, not the
			// inner angle at p2.
			return Delta(Get(p1, p2), Get(p2, p3));
		}
		/// <summary>
		/// Rückgabe Delta-Winkel von zwei Winkelwerten (liefert immer positives Ergebnis)
		/// </summary>
		/// <param name="ang1"></param>
		/// <param name="ang2"></param>
		/// <returns></returns>
		public static double Delta(double ang1, double ang2)
		{
			// The result is the signed turn from ang1 to ang2 through the shorter way round, in
			// the range -PI to PI. For example, ang1=350° and ang2=10° gives +20°, since 2*PI is
			// added to ang2.
			if (ang1 > ang2 + Ang180) ang2 += Ang360;
			else if (ang2 > ang1 + Ang180) ang1 += Ang360;
			return ang2 - ang1;
		}

		/// <summary>
		/// Rückgabe Winkel(radiant 0-2*PI) zwischen zwei Punkten
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <returns></returns>
		public static double Get(Point3d p1, Point3d p2)
		{
			return p1.GetVectorTo(p2).AngleOnPlane(_Plane);
		}
		/// <summary>
		/// Umrechnen von Dezimalgrad in Radiant (rad)
		/// </summary>
		/// <param name="nAngleDec"></param>
		/// <returns></returns>
		public static double Grd2Rad(double nAngleDec)
		{
			return Ang001 * nAngleDec;
		}

		public static Plane WCS
		{
			get
			{
				return _Plane;
			}
		}
	}
}
