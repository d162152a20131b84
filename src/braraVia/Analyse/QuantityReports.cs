using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;

namespace braraVia.Analyse {

  /// <summary>
  /// Die Prüfberichte der Sitzung; ein Bericht gehört zu einem Dokument (Id = Hashcode des Dokumentes).
  /// </summary>
  public static class QuantityReports {

    private static readonly List<QuantityReport> _Reports = new List<QuantityReport>();

    /// <summary>Jeder neue Bericht meldet sich hier an; der neueste eines Dokumentes gilt.</summary>
    public static void Add(QuantityReport oReport) {
      if (!_Reports.Contains(oReport)) _Reports.Add(oReport);
    }

    public static QuantityReport Get(int nId) {
      return _Reports.LastOrDefault(oRep => oRep.Id == nId);
    }

    public static QuantityReport Get(Document oDoc) {
      return oDoc == null ? null : Get(oDoc.GetHashCode());
    }

    /// <summary>Bericht des Dokumentes (ohne Dokument: des aktuellen), sonst ein neuer</summary>
    public static QuantityReport GetOrCreate(Document oDoc) {
      if (oDoc == null) oDoc = braraVia.AutoCAD.Docs.CurrentDoc;
      return Get(oDoc) ?? new QuantityReport(oDoc);
    }

    public static bool Has(int nId) {
      return Get(nId) != null;
    }

    public static bool Has(Document oDoc) {
      return Get(oDoc) != null;
    }
  }
}
