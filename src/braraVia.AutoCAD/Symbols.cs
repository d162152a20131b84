using System;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Blockdefinitionen der Markierungssymbole. Jedes Symbol ist eine Einheit groß, liegt um den
	/// Einfügepunkt und ist VONBLOCK gefärbt, so dass Skalierung und Farbe von der Referenz kommen.
	/// Ohne (oder mit null als) Zeichnung wird die aktuelle verwendet.
	/// </summary>
	public static class Symbols
	{
		/// <summary>
		/// Die Symbole der Marker-Lispfunktionen.
		/// </summary>
		public enum SymbolType { Arrow, Cross, Flag, Triangle }

		/// <summary>
		/// Offene Pfeilspitze, Spitze im Einfügepunkt, nach +X zeigend.
		/// </summary>
		public static ObjectId GetOrCreateArrowOpen(Database oDb = null) =>
			GetOrCreate(oDb, "SC_ARROWOPEN", () => new Entity[] { Pline(false, -1, 1 / 6.0, 0, 0, -1, -1 / 6.0) });
		/// <summary>
		/// Diagonales Kreuz.
		/// </summary>
		public static ObjectId GetOrCreateCross(this Database oDb) =>
			GetOrCreate(oDb, "SC_CROSS", () => new Entity[] { new Line(new Point3d(-0.5, -0.5, 0), new Point3d(0.5, 0.5, 0)), new Line(new Point3d(-0.5, 0.5, 0), new Point3d(0.5, -0.5, 0)) });
		/// <summary>
		/// Kreuz im Kreis: Selbstüberschneidung einer Polylinie.
		/// </summary>
		public static ObjectId GetOrCreateErrorCross(this Database oDb) =>
			GetOrCreate(oDb, "SC_ERRORCROSS", () => new Entity[] { new Line(new Point3d(-0.35, -0.35, 0), new Point3d(0.35, 0.35, 0)), new Line(new Point3d(-0.35, 0.35, 0), new Point3d(0.35, -0.35, 0)), new Circle(Point3d.Origin, Vector3d.ZAxis, 0.5) });
		/// <summary>
		/// Zwei Kreise: doppelter Stützpunkt einer Polylinie.
		/// </summary>
		public static ObjectId GetOrCreateErrorDouble(this Database oDb) =>
			GetOrCreate(oDb, "SC_ERRORDOUBLE", () => new Entity[] { new Circle(Point3d.Origin, Vector3d.ZAxis, 0.5), new Circle(Point3d.Origin, Vector3d.ZAxis, 0.25) });
		/// <summary>
		/// Fahne, der Mast steht im Einfügepunkt.
		/// </summary>
		public static ObjectId GetOrCreateFlag(Database oDb = null) =>
			GetOrCreate(oDb, "SC_FLAG", () => new Entity[] { new Line(Point3d.Origin, new Point3d(0, 1, 0)), Pline(true, 0, 1, 0.6, 0.8, 0, 0.6) });
		/// <summary>
		/// Quadrat.
		/// </summary>
		public static ObjectId GetOrCreateSquare(Database oDb = null) =>
			GetOrCreate(oDb, "SC_SQUARE", () => new Entity[] { Pline(true, -0.5, -0.5, 0.5, -0.5, 0.5, 0.5, -0.5, 0.5) });
		/// <summary>
		/// Gleichseitiges Dreieck mit dem Schwerpunkt im Einfügepunkt.
		/// </summary>
		public static ObjectId GetOrCreateTriangle(this Database oDb) =>
			GetOrCreate(oDb, "SC_TRIANGLE", () => new Entity[] { Pline(true, -0.5, -Math.Sqrt(3) / 6, 0.5, -Math.Sqrt(3) / 6, 0, Math.Sqrt(3) / 3) });
		public static ObjectId GetOrCreateTriangle() => GetOrCreateTriangle(null);
		/// <summary>
		/// Das Symbol einer Art.
		/// </summary>
		public static ObjectId GetOrCreateSymbol(SymbolType nType, Database oDb = null)
		{
			switch (nType)
			{
				case SymbolType.Arrow: return GetOrCreateArrowOpen(oDb);
				case SymbolType.Cross: return GetOrCreateCross(oDb);
				case SymbolType.Flag: return GetOrCreateFlag(oDb);
				case SymbolType.Triangle: return GetOrCreateTriangle(oDb);
				default: return ObjectId.Null;
			}
		}

		private static Polyline Pline(bool isClosed, params double[] arrXY)
		{
			Polyline oPline = new Polyline();
			for (int i = 0; i < arrXY.Length; i += 2)
				oPline.AddVertexAt(i / 2, new Point2d(arrXY[i], arrXY[i + 1]), 0, 0, 0);
			oPline.Closed = isClosed;
			return oPline;
		}

		/// <summary>
		/// The block of that name, made from the given entities when the drawing has none.
		/// </summary>
		private static ObjectId GetOrCreate(Database oDb, string strName, Func<Entity[]> fnEntities)
		{
			oDb = oDb ?? Docs.CurrentDb;
			if (oDb == null) return ObjectId.Null;
			using (Transaction oTr = oDb.TransactionManager.StartTransaction())
			{
				BlockTable oBt = (BlockTable)oTr.GetObject(oDb.BlockTableId, OpenMode.ForRead);
				ObjectId nId;
				if (oBt.Has(strName)) nId = oBt[strName];
				else
				{
					oBt.UpgradeOpen();
					BlockTableRecord oBtr = new BlockTableRecord { Name = strName, Origin = Point3d.Origin };
					nId = oBt.Add(oBtr);
					oTr.AddNewlyCreatedDBObject(oBtr, true);
					foreach (Entity oEnt in fnEntities())
					{
						oEnt.Layer = "0";
						oEnt.ColorIndex = 0;
						oBtr.AppendEntity(oEnt);
						oTr.AddNewlyCreatedDBObject(oEnt, true);
					}
				}
				oTr.Commit();
				return nId;
			}
		}
	}
}
