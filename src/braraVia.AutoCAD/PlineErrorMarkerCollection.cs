using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Fehlermarkierungen geprüfter Polylinien: je Kurve die TransientMarkers ihrer
	/// Selbstüberschneidungen (rotes Fehlerkreuz) und doppelten Stützpunkte (magenta Doppelkreis),
	/// mit der Kennung "PlineError".
	/// </summary>
	public static class PlineErrorMarkerCollection
	{
		public const string Tag = "PlineError";
		private static readonly Dictionary<ObjectId, KeyValuePair<Document, List<long>>> _Markers = new Dictionary<ObjectId, KeyValuePair<Document, List<long>>>();

		/// <summary>
		/// Prüft die Kurve und markiert ihre Fehler mit den Standardsymbolen.
		/// </summary>
		public static PlineErrorData Add(Curve oCurve) => Add(oCurve, oCurve.Database.GetOrCreateErrorCross(), oCurve.Database.GetOrCreateErrorDouble());
		/// <summary>
		/// Prüft die Kurve und markiert ihre Fehler mit den gegebenen Symbolen; frühere Markierungen
		/// der Kurve werden ersetzt.
		/// </summary>
		public static PlineErrorData Add(Curve oCurve, ObjectId nCrossSymbol, ObjectId nDoubleSymbol)
		{
			PlineErrorData oData = new PlineErrorData(oCurve);
			Remove(oCurve);
			if (oData.HasErrors)
			{
				Document oDoc = Docs.Get(oCurve) ?? Docs.CurrentDoc;
				// A marker is an 80th of the view high, as the other pick markers.
				double nSize = oDoc == null ? 1 : oDoc.Editor.GetCurrentView().Height / 80;
				List<long> lstIds = new List<long>();
				if (oData.ListOfSelfIntersectionPoints != null)
					foreach (Point3d ptPoint in oData.ListOfSelfIntersectionPoints)
						lstIds.Add(TransientMarkers.Add(ptPoint, nCrossSymbol, nSize, 0, 1, false, Tag));
				foreach (Point3d ptPoint in oData.ListOfDistinctedDoubledPoints)
					lstIds.Add(TransientMarkers.Add(ptPoint, nDoubleSymbol, nSize, 0, 6, false, Tag));
				_Markers[oCurve.ObjectId] = new KeyValuePair<Document, List<long>>(oDoc, lstIds);
			}
			return oData;
		}
		/// <summary>
		/// Entfernt die Markierungen der Kurve.
		/// </summary>
		public static void Remove(Curve oCurve)
		{
			if (_Markers.TryGetValue(oCurve.ObjectId, out var oKvp))
			{
				_Markers.Remove(oCurve.ObjectId);
				TransientMarkers.Remove(oKvp.Key, oKvp.Value);
			}
		}
		/// <summary>
		/// Entfernt alle Fehlermarkierungen der Zeichnung; mit doDraw wird der Bildschirm gleich
		/// aktualisiert.
		/// </summary>
		public static void RemoveAll(Document oDoc, bool doDraw)
		{
			foreach (var oKvp in _Markers.Where(oKvp => oKvp.Value.Key == oDoc).ToList())
				_Markers.Remove(oKvp.Key);
			TransientMarkers.Remove(oDoc, Tag);
			if (doDraw && oDoc != null) oDoc.Editor.UpdateScreen();
		}
	}
}
