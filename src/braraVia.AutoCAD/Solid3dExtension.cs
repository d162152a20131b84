using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using System.Linq;
namespace braraVia.AutoCAD
{
	/// <summary>
	/// Statische Erweiterungsklasse für 3D-Repräsentation von AcDb3dSolids.
	/// </summary>
	public static class Solid3dExtension
	{
		#region Public methods
		/// <summary>
		/// Gibt die BRep-Repräsentation eines Pfads innerhalb eines Solid3D zurück.
		/// </summary>
		/// <param name="oSolid">3D-Körper.</param>
		/// <returns>BRep-Pfad</returns>
		public static Brep GetBoundaryRepresentationPath(this Solid3d oSolid)
		{
			FullSubentityPath oPath;
			Brep oBrep=null;
			try
			{
				oPath=oSolid.GetSubentityPath();
				// A failure in building the boundary representation is swallowed and yields null;
				// the callers below then fail on the null Brep.
				oBrep=new Brep(oPath);
			}catch(Autodesk.AutoCAD.BoundaryRepresentation.Exception)
			{
			}
			return oBrep;
		}
		/// <summary>
		/// Geniert einen Pfad zu einem 3D-Körper (Subentity).
		/// </summary>
		/// <param name="oSolid">3D-Körper.</param>
		/// <returns><c>FullSubentityPath</c>.</returns>
		public static FullSubentityPath GetSubentityPath(this Solid3d oSolid)
		{
			// A null subentity id with only the solid in the path addresses the whole solid, not
			// one face or edge.
			return new FullSubentityPath(new ObjectId[]{oSolid.ObjectId},new SubentityId(SubentityType.Null,System.IntPtr.Zero));
		}
		/// <summary>
		/// Gibt die Eckpunkte eines Solids zurück.
		/// </summary>
		/// <param name="oSolid">3D-Körper.</param>
		/// <returns>Enumeration von <c>Point3d</c>-Punkten</returns>
		public static IEnumerable<Point3d> GetVertices(this Solid3d oSolid)
		{
			List<Point3d> lstOut=new List<Point3d>();
			using(Brep oBrep=oSolid.GetBoundaryRepresentationPath())
			//Punkte hinzufügen
			lstOut.AddRange(from v in oBrep.Vertices select v.Point);
			return lstOut;
		}
		/// <summary>
		/// Gibt die BRep-Kanten eines Solid3D zurück.
		/// </summary>
		/// <param name="oSolid">3D-Körper.</param>
		/// <returns>Kanten</returns>
		public static IEnumerable<Curve3d> GetEdges(this Solid3d oSolid)
		{
			List<Curve3d> lstOut=new List<Curve3d>();
			using(Brep oBrep=oSolid.GetBoundaryRepresentationPath())
			//Kanten hinzufügen
				lstOut.AddRange(from ExternalCurve3d curve in (from edge in oBrep.Edges where edge.Curve.HasEndPoint&&edge.Curve.HasStartPoint select edge.Curve) where curve.IsNativeCurve select curve.NativeCurve);
			return lstOut;
		}
		/// <summary>
		/// Gibt die Flächen eines Solid3Ds als Punktelisten zurück.
		/// </summary>
		/// <param name="oSolid">3D-Körper.</param>
		/// <returns>Flächen als Listen mit Punktelisten</returns>
		public static IEnumerable<Point3dCollection> GetSurfaces(this Solid3d oSolid)
		{
			List<Point3dCollection> lstOut=new List<Point3dCollection>();
			using(Brep oBrep=oSolid.GetBoundaryRepresentationPath())
			{
				//Punkte hinzufügen
				foreach(var faceSet in from face in oBrep.Faces select face.Loops)
					foreach(var faceLoop in faceSet)
						lstOut.Add(new Point3dCollection((from vert in faceLoop.Vertices select vert.Point).ToArray()));
			}
			return lstOut;
		}
		#endregion
	}
}
