using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Objects inside a closed curve (polyline_getinnerobjects).
	/// </summary>
	public static class CurveExtension
	{
		/// <summary>
		/// The objects of the list that lie inside the closed curve: curves wholly inside it, texts,
		/// points, block references and dimensions by their insertion or text point. The curve must be
		/// open in a transaction.
		/// </summary>
		public static ObjectIdCollection GetInnerObjects(this Curve oOuter, ObjectIdCollection lstObjects)
		{
			var lstInner = new ObjectIdCollection();
			// An open curve whose ends do not meet encloses nothing.
			if (!oOuter.Closed && oOuter.StartPoint.DistanceTo(oOuter.EndPoint) > 0.001) return lstInner;
			Transaction tr = oOuter.Database.TransactionManager.TopTransaction;
			foreach (ObjectId nObj in lstObjects)
			{
				Entity oEnt = tr.GetObject(nObj, OpenMode.ForRead) as Entity;
				Point3d? ptPos = oEnt is DBText oText ? oText.Position : oEnt is MText oMText ? oMText.Location : oEnt is DBPoint oPoint ? oPoint.Position
					: oEnt is BlockReference oRef ? oRef.Position : oEnt is Dimension oDim ? oDim.TextPosition : (Point3d?)null;
				if (oEnt is Curve oCurve ? oOuter.Contains(oCurve) : ptPos.HasValue && oOuter.Contains(ptPos.Value)) lstInner.Add(nObj);
			}
			return lstInner;
		}
	}
}
