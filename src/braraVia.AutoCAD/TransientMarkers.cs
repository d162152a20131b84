using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Marker als temporäre Grafik (TransientManager): ein Symbol (Blockdefinition aus Symbols) an
	/// einem Punkt, optional mit Beschriftung oder als Pfeil zwischen zwei Punkten. Jeder Marker hat
	/// eine Id (größer 0) und eine Kennung (Tag), über die er wieder entfernt werden kann.
	/// Die Größe ist in Zeichnungseinheiten; mit automatischer Skalierung behält ein Marker beim
	/// Zoomen (Update) die Bildschirmgröße, die er beim Anlegen hatte.
	/// </summary>
	public static class TransientMarkers
	{
		private class Marker
		{
			public long Id;
			public Document Doc;
			public ObjectId Symbol;
			public Point3d Position;
			public string Tag;
			public double Size;
			public double ViewHeight;
			public BlockReference Ref;
			public Line Shaft;
			public DBText Text;
			public IEnumerable<Entity> Drawables => new Entity[] { Shaft, Ref, Text }.Where(oEnt => oEnt != null);
		}

		private static long _LastId = 0;
		private static readonly List<Marker> _Markers = new List<Marker>();
		private static readonly HashSet<Document> _AutoScale = new HashSet<Document>();

		#region Hinzufügen
		/// <summary>
		/// Symbol am Punkt.
		/// </summary>
		/// <returns>Id des Markers, 0 ohne Zeichnung.</returns>
		public static long Add(Point3d ptPoint, ObjectId nSymbol, double nSize, double nRotation, int nColor, bool doDraw, string strTag = "")
		{
			return Add(new Marker { Position = ptPoint, Symbol = nSymbol, Size = nSize, Tag = strTag, Ref = new BlockReference(ptPoint, nSymbol) { Rotation = nRotation } }, nColor, doDraw);
		}
		/// <summary>
		/// Symbol am Punkt mit einer Beschriftung rechts oberhalb.
		/// </summary>
		public static long Add(Point3d ptPoint, ObjectId nSymbol, string strText, double nSize, int nColor, bool doDraw, string strTag = "")
		{
			return Add(new Marker { Position = ptPoint, Symbol = nSymbol, Size = nSize, Tag = strTag, Ref = new BlockReference(ptPoint, nSymbol), Text = new DBText { TextString = strText ?? string.Empty } }, nColor, doDraw);
		}
		/// <summary>
		/// Pfeil von ptFrom nach ptTo; das Symbol (Pfeilspitze) sitzt an ptTo.
		/// </summary>
		public static long Add(Point3d ptFrom, Point3d ptTo, ObjectId nSymbol, double nSize, int nColor, bool doDraw, string strTag = "")
		{
			Vector3d vDir = ptFrom.GetVectorTo(ptTo);
			return Add(new Marker { Position = ptTo, Symbol = nSymbol, Size = nSize, Tag = strTag, Shaft = new Line(ptFrom, ptTo), Ref = new BlockReference(ptTo, nSymbol) { Rotation = Math.Atan2(vDir.Y, vDir.X) } }, nColor, doDraw);
		}
		private static long Add(Marker oMarker, int nColor, bool doDraw)
		{
			oMarker.Doc = Docs.Get(oMarker.Symbol) ?? Docs.CurrentDoc;
			if (oMarker.Doc == null) return 0;
			oMarker.Id = ++_LastId;
			oMarker.ViewHeight = ViewHeight(oMarker.Doc);
			foreach (Entity oEnt in oMarker.Drawables)
				oEnt.ColorIndex = nColor;
			Scale(oMarker);
			_Markers.Add(oMarker);
			IntegerCollection lstViews = View.GetViewportNumbers();
			foreach (Entity oEnt in oMarker.Drawables)
				TransientManager.CurrentTransientManager.AddTransient(oEnt, TransientDrawingMode.DirectShortTerm, 128, lstViews);
			if (doDraw) oMarker.Doc.Editor.UpdateScreen();
			return oMarker.Id;
		}
		#endregion

		#region Abfragen
		public static bool HasMarkers(Document oDoc) => _Markers.Any(oMarker => oMarker.Doc == oDoc);
		/// <summary>
		/// Gibt es Marker mit diesem Symbol?
		/// </summary>
		public static bool HasMarkers(ObjectId nSymbol) => _Markers.Any(oMarker => oMarker.Symbol == nSymbol);
		#endregion

		#region Entfernen
		/// <summary>
		/// Entfernt alle Marker der Zeichnung.
		/// </summary>
		public static void Remove(Document oDoc) => Remove(_Markers.Where(oMarker => oMarker.Doc == oDoc), false);
		public static void Remove(Document oDoc, long nId) => Remove(_Markers.Where(oMarker => oMarker.Doc == oDoc && oMarker.Id == nId), false);
		/// <summary>
		/// Entfernt die Marker mit dieser Kennung.
		/// </summary>
		public static void Remove(Document oDoc, string strTag) => Remove(_Markers.Where(oMarker => oMarker.Doc == oDoc && oMarker.Tag == strTag), false);
		public static void Remove(Document oDoc, IEnumerable<long> lstIds, bool doDraw = false) => Remove(_Markers.Where(oMarker => oMarker.Doc == oDoc && lstIds.Contains(oMarker.Id)), doDraw);
		/// <summary>
		/// Entfernt alle Marker mit diesem Symbol.
		/// </summary>
		public static void Remove(ObjectId nSymbol) => Remove(_Markers.Where(oMarker => oMarker.Symbol == nSymbol), false);
		/// <summary>
		/// Entfernt die Marker mit diesem Symbol an diesem Punkt.
		/// </summary>
		public static void Remove(ObjectId nSymbol, Point3d ptPoint) => Remove(_Markers.Where(oMarker => oMarker.Symbol == nSymbol && oMarker.Position.IsEqualTo(ptPoint)), false);
		private static void Remove(IEnumerable<Marker> lstMarkers, bool doDraw)
		{
			List<Marker> lstRemove = lstMarkers.ToList();
			if (lstRemove.Count == 0) return;
			IntegerCollection lstViews = View.GetViewportNumbers();
			foreach (Marker oMarker in lstRemove)
			{
				_Markers.Remove(oMarker);
				foreach (Entity oEnt in oMarker.Drawables)
				{
					TransientManager.CurrentTransientManager.EraseTransient(oEnt, lstViews);
					oEnt.Dispose();
				}
			}
			if (doDraw) lstRemove[0].Doc.Editor.UpdateScreen();
		}
		#endregion

		#region Ändern
		/// <summary>
		/// Schaltet die automatische Skalierung der Marker einer Zeichnung und passt sie an.
		/// </summary>
		public static void SetAutoScale(Document oDoc, bool isOn)
		{
			if (isOn) _AutoScale.Add(oDoc);
			else _AutoScale.Remove(oDoc);
			Update(oDoc);
		}
		/// <summary>
		/// Färbt einen Marker um.
		/// </summary>
		/// <returns>true, wenn es den Marker gibt.</returns>
		public static bool SetColor(Document oDoc, long nId, int nColor) => SetColor(oDoc, new[] { nId }, nColor);
		/// <summary>
		/// Färbt Marker um.
		/// </summary>
		/// <returns>true, wenn mindestens einer umgefärbt wurde.</returns>
		public static bool SetColor(Document oDoc, IEnumerable<long> lstIds, int nColor)
		{
			List<Marker> lstFound = _Markers.Where(oMarker => oMarker.Doc == oDoc && lstIds.Contains(oMarker.Id)).ToList();
			IntegerCollection lstViews = View.GetViewportNumbers();
			foreach (Entity oEnt in lstFound.SelectMany(oMarker => oMarker.Drawables))
			{
				oEnt.ColorIndex = nColor;
				TransientManager.CurrentTransientManager.UpdateTransient(oEnt, lstViews);
			}
			return lstFound.Count > 0;
		}
		/// <summary>
		/// Passt die Marker der Zeichnung an die aktuelle Ansicht an und zeichnet sie neu.
		/// </summary>
		public static void Update(Document oDoc)
		{
			IntegerCollection lstViews = View.GetViewportNumbers();
			foreach (Marker oMarker in _Markers.Where(oMarker => oMarker.Doc == oDoc))
			{
				Scale(oMarker);
				foreach (Entity oEnt in oMarker.Drawables)
					TransientManager.CurrentTransientManager.UpdateTransient(oEnt, lstViews);
			}
		}
		#endregion

		private static double ViewHeight(Document oDoc)
		{
			try { return oDoc.Editor.GetCurrentView().Height; }
			catch { return 0; }
		}
		/// <summary>
		/// Sets the symbol's scale (and the label's height) from the size, with auto scaling in
		/// proportion to the view height now and when the marker was made.
		/// </summary>
		private static void Scale(Marker oMarker)
		{
			double nScale = oMarker.Size;
			double nHeight = ViewHeight(oMarker.Doc);
			if (_AutoScale.Contains(oMarker.Doc) && oMarker.ViewHeight > 0 && nHeight > 0)
				nScale *= nHeight / oMarker.ViewHeight;
			oMarker.Ref.ScaleFactors = new Scale3d(nScale);
			if (oMarker.Text != null)
			{
				oMarker.Text.Height = nScale * 0.5;
				oMarker.Text.Position = oMarker.Position + new Vector3d(nScale * 0.6, nScale * 0.6, 0);
			}
		}
	}
}
