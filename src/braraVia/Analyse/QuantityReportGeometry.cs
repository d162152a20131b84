using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.AutoCAD;
using braraVia.SelraTix;

namespace braraVia.Analyse {

  //----------------------------------------------------------------------------

  /// <summary>
  /// Geometriedaten eines analysierten SelraTix-Objektes im Prüfbericht:
  /// Umriss und Fläche der geschlossenen Polylinien, Inseln und gleich große Flächen darin.
  /// </summary>
  public class QuantityReportGeometry {

    #region constructor

    /// <summary>
    /// Liest die Geometrie des Objektes in der gegebenen Transaktion
    /// </summary>
    public QuantityReportGeometry(Transaction oTrans, ScObj oObj) {
      ScObj = oObj;
      Islands = new QuantityReportGeometries();
      Identic = new QuantityReportGeometries();
      Curve oCurve = oTrans.GetObject(oObj.ObjectId, OpenMode.ForRead) as Curve;
      // Only closed curves with an area get an outline to compare with others.
      if (oCurve != null && oCurve.Closed && oCurve.Area > 0) Geometry = PlineGeometryData.FromCurve(oCurve);
    }

    #endregion
    #region public properties

    /// <summary>Brutto-Fläche des Umrisses (0 ohne Umriss)</summary>
    public double AreaByGeometry { get { return Geometry == null ? 0 : Geometry.Area; } }

    /// <summary>Umriss der geschlossenen Polylinie, sonst null</summary>
    public PlineGeometryData Geometry { get; private set; }

    public bool HasIslands { get { return Islands.Count > 0; } }

    /// <summary>Gleich große Flächen innerhalb (werden nicht abgezogen)</summary>
    public QuantityReportGeometries Identic { get; private set; }

    /// <summary>Inseln, die von der Fläche abgezogen werden</summary>
    public QuantityReportGeometries Islands { get; private set; }

    /// <summary>Zieht sich von einer umgebenden Fläche als Insel ab</summary>
    public bool IsSubtractFromIsland { get { return ScObj.OvlSubtractFromIsland; } }

    /// <summary>Zieht sich von einer umgebenden Fläche gleicher Art als Überlagerung ab</summary>
    public bool IsSubtractFromOverlay { get { return ScObj.OvlSubtractFromOverlay; } }

    /// <summary>Gültiges Objekt: gültiger Code und passende Geometrie</summary>
    public bool IsValid { get { return IsValidPolygon || IsValidPolyline || (ScObj.IsValid && ScObj.IsValidSymbolOrPPO); } }

    /// <summary>Fläche mit gültigem Code und geschlossenem Umriss</summary>
    public bool IsValidPolygon { get { return ScObj.IsValid && ScObj.Topology == GeometryType.Polygon && ScObj.IsPolyline && Geometry != null; } }

    /// <summary>Linie mit gültigem Code</summary>
    public bool IsValidPolyline { get { return ScObj.IsValid && ScObj.Topology == GeometryType.Polyline && ScObj.IsPolyline; } }

    public ScObj ScObj { get; private set; }

    #endregion
    #region public methods

    /// <summary>
    /// Objekt als Datenrecord: die Objektdaten mit Handle, Längen, Flächen und Inseln
    /// </summary>
    public braraVia.Common.DataRecord AsRecord() {
      braraVia.Common.DataRecord oRec = ScObj.AsRecord();
      oRec.Add("HANDLE", ScObj.Handle);
      oRec.Add("AREAOBJ", AreaByGeometry);
      oRec.Add("AREA", AreaByGeometry - Islands.Sum(oIsl => oIsl.AreaByGeometry));
      oRec.Add("ISLANDS", Islands.Count);
      oRec.Add("IDENTIC", Identic.Count);
      return oRec;
    }

    /// <summary>
    /// Objekt als Map-Objektdaten: Handle, Code, Profil und Flächen
    /// </summary>
    public braraVia.Common.DataRecord AsMapData() {
      braraVia.Common.DataRecord oRec = new braraVia.Common.DataRecord();
      oRec.Add("HANDLE", ScObj.Handle);
      oRec.Add("CODE", ScObj.ScData.Code);
      oRec.Add("PROF_ID", ScObj.ScData.Prof);
      oRec.Add("AREAOBJ", AreaByGeometry);
      oRec.Add("AREA", AreaByGeometry - Islands.Sum(oIsl => oIsl.AreaByGeometry));
      return oRec;
    }

    /// <summary>
    /// Liegt die andere, nicht größere Fläche innerhalb dieser?
    /// </summary>
    public bool ContainsCompetitor(QuantityReportGeometry oOther) {
      return oOther != this && Geometry != null && oOther.Geometry != null &&
        AreaByGeometry >= oOther.AreaByGeometry && Geometry.Contains(oOther.Geometry);
    }

    /// <summary>
    /// Wie ContainsCompetitor, die Fläche muss aber dieselbe Kombination haben oder ein Ausschluss sein
    /// </summary>
    public bool ContainsOverlay(QuantityReportGeometry oOther) {
      return ContainsCompetitor(oOther) && (Equals(ScObj.ScData.Comb, oOther.ScObj.ScData.Comb) || oOther.ScObj.IsExclusion);
    }

    /// <summary>
    /// Übernimmt nur die äußersten Inseln (nach Fläche absteigend sortiert), damit verschachtelte nicht doppelt abgezogen werden
    /// </summary>
    public void RemoveNested(IEnumerable<QuantityReportGeometry> lstIslands) {
      foreach (QuantityReportGeometry oIsl in lstIslands.OrderByDescending(o => o.AreaByGeometry))
        if (!Islands.Any(oOuter => oOuter.Geometry.Contains(oIsl.Geometry))) Islands.Add(oIsl);
    }

    #endregion
  }

  /// <summary>
  /// Vergleich der Umrisse
  /// </summary>
  public static class QuantityReportGeometryExtension {

    /// <summary>
    /// Gleich groß: gleiche Fläche (bis auf Rundung) und gegenseitig enthalten
    /// </summary>
    public static bool SameSizeAs(this PlineGeometryData oThis, PlineGeometryData oOther) {
      return System.Math.Abs(oThis.Area - oOther.Area) < 1e-6 && oThis.Contains(oOther) && oOther.Contains(oThis);
    }
  }
}
