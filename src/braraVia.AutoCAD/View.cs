using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Ansicht der aktuellen Zeichnung: Größe, Ausschnitt, Zoom.
	/// </summary>
	public static class View
	{
		/// <summary>
		/// Höhe der aktuellen Ansicht in Zeichnungseinheiten (VIEWSIZE).
		/// </summary>
		public static double CurrentSize()
		{
			return Docs.CurrentEd.GetCurrentView().Height;
		}

		/// <summary>
		/// Nummer des aktuellen Ansichtsfensters (CVPORT) zum Zeichnen temporärer Grafik.
		/// </summary>
		public static IntegerCollection GetViewportNumbers()
		{
			return new IntegerCollection(new[] { System.Convert.ToInt32(Application.GetSystemVariable("CVPORT")) });
		}

		public static Extents2d GetCurrentViewExtents()
		{
			var v = Docs.CurrentEd.GetCurrentView();
			return new Extents2d(v.CenterPoint.X - v.Width / 2, v.CenterPoint.Y - v.Height / 2, v.CenterPoint.X + v.Width / 2, v.CenterPoint.Y + v.Height / 2);
		}

		public static bool IsVisible(Point3d ptPoint) => IsVisible(new Point2d(ptPoint.X, ptPoint.Y));

		public static bool IsVisible(Point2d ptPoint)
		{
			var ext = GetCurrentViewExtents();
			return ptPoint.X >= ext.MinPoint.X && ptPoint.X <= ext.MaxPoint.X && ptPoint.Y >= ext.MinPoint.Y && ptPoint.Y <= ext.MaxPoint.Y;
		}

		/// <summary>
		/// Verschiebt die Ansicht, wenn nicht alle Punkte sichtbar sind, auf deren Mitte und vergrößert sie bei Bedarf.
		/// </summary>
		public static void EnsureVisible(Point3d[] ptPoints)
		{
			if (ptPoints == null || ptPoints.Length == 0 || ptPoints.All(IsVisible)) return;
			var ext = new Extents3d();
			foreach (Point3d pt in ptPoints) ext.AddPoint(pt);
			Zoom(ext, 1.1, CurrentSize());
		}

		public static void EnsureVisible(Point3d ptPoint) => EnsureVisible(new[] { ptPoint });

		public static void EnsureVisible(Point2d ptPoint) => EnsureVisible(new Point3d(ptPoint.X, ptPoint.Y, 0));

		public static void EnsureVisible(Entity oEnt)
		{
			if (oEnt?.Bounds is Extents3d ext) EnsureVisible(new[] { ext.MinPoint, ext.MaxPoint });
		}

		public static void EnsureVisible(ObjectId[] lstIds)
		{
			if (Extents(lstIds) is Extents3d ext) EnsureVisible(new[] { ext.MinPoint, ext.MaxPoint });
		}

		/// <summary>
		/// Zoomt auf die Objekte, vergrößert um nFactor, und hebt sie auf Wunsch hervor.
		/// </summary>
		public static void ZoomToObj(ObjectId[] lstIds, double nFactor, bool doHighlight)
		{
			if (Extents(lstIds) is Extents3d ext) Zoom(ext, nFactor, 0);
			if (doHighlight && lstIds.Length > 0)
				TransactionHelper.RunIn(lstIds[0].Database, tr => { foreach (ObjectId id in lstIds) (tr.GetObject(id, OpenMode.ForRead) as Entity)?.Highlight(); });
		}

		public static void ZoomToObj(ObjectId nId, double nFactor, bool doHighlight) => ZoomToObj(new[] { nId }, nFactor, doHighlight);

		public static void ZoomToObj(ObjectIdCollection lstIds, double nFactor, bool doHighlight) => ZoomToObj(lstIds.Cast<ObjectId>().ToArray(), nFactor, doHighlight);

		/// <summary>
		/// Zoomt auf alle Objekte des Modellbereichs; eine Zeichnung ohne Dokument bekommt die Ansicht in ihr aktives Ansichtsfenster.
		/// </summary>
		public static void ZoomExtents(Database oDb, double nFactor)
		{
			var lstIds = new List<ObjectId>();
			TransactionHelper.RunIn(oDb, tr => lstIds.AddRange(((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(oDb), OpenMode.ForRead)).Cast<ObjectId>()));
			if (!(Extents(lstIds.ToArray()) is Extents3d ext)) return;
			Document oDoc = Docs.Get(oDb);
			if (oDoc != null)
			{
				var v = oDoc.Editor.GetCurrentView();
				Fit(v, ext, nFactor, 0);
				oDoc.Editor.SetCurrentView(v);
			}
			else
				TransactionHelper.RunIn(oDb, tr =>
				{
					var vpt = (ViewportTable)tr.GetObject(oDb.ViewportTableId, OpenMode.ForRead);
					if (vpt.Has("*Active")) Fit((ViewportTableRecord)tr.GetObject(vpt["*Active"], OpenMode.ForWrite), ext, nFactor, 0);
				});
		}

		private static Extents3d? Extents(ObjectId[] lstIds)
		{
			Extents3d? result = null;
			if (lstIds == null || lstIds.Length == 0) return null;
			TransactionHelper.RunIn(lstIds[0].Database, tr =>
			{
				foreach (ObjectId id in lstIds)
					if (!id.IsNull && !id.IsErased && tr.GetObject(id, OpenMode.ForRead) is Entity oEnt && oEnt.Bounds is Extents3d ext)
					{
						if (result is Extents3d all) { all.AddExtents(ext); result = all; } else result = ext;
					}
			});
			return result;
		}

		private static void Zoom(Extents3d ext, double nFactor, double nMinSize)
		{
			var v = Docs.CurrentEd.GetCurrentView();
			Fit(v, ext, nFactor, nMinSize);
			Docs.CurrentEd.SetCurrentView(v);
		}

		/// <summary>
		/// Setzt die Ansicht auf die Mitte der Ausdehnung, so groß, dass sie um nFactor vergrößert hineinpasst (mindestens nMinSize hoch).
		/// </summary>
		private static void Fit(AbstractViewTableRecord v, Extents3d ext, double nFactor, double nMinSize)
		{
			double nRatio = v.Height > 0 ? v.Width / v.Height : 4.0 / 3.0;
			double nHeight = Math.Max((ext.MaxPoint.Y - ext.MinPoint.Y) * nFactor, (ext.MaxPoint.X - ext.MinPoint.X) * nFactor / nRatio);
			v.CenterPoint = new Point2d((ext.MinPoint.X + ext.MaxPoint.X) / 2, (ext.MinPoint.Y + ext.MaxPoint.Y) / 2);
			v.Height = Math.Max(nHeight, nMinSize) > 0 ? Math.Max(nHeight, nMinSize) : v.Height;
			v.Width = v.Height * nRatio;
		}
	}

	/// <summary>
	/// Visueller Stil der Zeichnung: Name im Verzeichnis, angezeigter Name, nur intern verwendet.
	/// </summary>
	public class VisualStyle
	{
		public string Name { get; set; }
		public string LocalName { get; set; }
		public bool InternalUseOnly { get; set; }
	}

	public static class VisualStyles
	{
		/// <summary>
		/// Die visuellen Stile der aktuellen Zeichnung.
		/// </summary>
		public static List<VisualStyle> ListNames()
		{
			var lst = new List<VisualStyle>();
			Database oDb = Docs.CurrentDb;
			TransactionHelper.RunIn(oDb, tr =>
			{
				foreach (DBDictionaryEntry e in (DBDictionary)tr.GetObject(oDb.VisualStyleDictionaryId, OpenMode.ForRead))
					if (tr.GetObject(e.Value, OpenMode.ForRead) is DBVisualStyle oStyle)
						lst.Add(new VisualStyle { Name = e.Key, LocalName = oStyle.Name, InternalUseOnly = oStyle.InternalUseOnly });
			});
			return lst;
		}
	}
}
