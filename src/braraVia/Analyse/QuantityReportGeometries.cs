using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace braraVia.Analyse {

  //----------------------------------------------------------------------------

  /// <summary>
  /// Liste mit mehrere QuantityReportItem
  /// </summary>
  public class QuantityReportGeometries : List<QuantityReportGeometry> {

    #region constructor

    /// <summary>
    /// Neue Liste
    /// </summary>
    public QuantityReportGeometries() : base() {
    }

    /// <summary>
    /// Neue Liste mit den gegebenen Objekten
    /// </summary>
    public QuantityReportGeometries(IEnumerable<QuantityReportGeometry> lstObj) : this() {
      // Copies the items into a new list, so filtering results do not change the source list.
      AddRange(lstObj);
    }
    #endregion
    #region methods

    /// <summary>
    /// Objektliste als Datenrecord
    /// </summary>
    public braraVia.Common.DataRecords AsRecords() {
      braraVia.Common.DataRecords lstRecords = new braraVia.Common.DataRecords();
      ForEach(oItem => lstRecords.Add(oItem.AsRecord()));
      return lstRecords;  
    }

    /// <summary>
    /// Objektliste als Mapobjekts erzeugen
    /// </summary>
    public braraVia.Common.DataRecords AsMapData() {
      braraVia.Common.DataRecords lstRecords = new braraVia.Common.DataRecords();
      lstRecords.AddRange(this.Select(oItem => oItem.AsMapData()));
      return lstRecords;
    }

    /// <summary>
    /// Ersetzt die alte Liste durch die neue Liste
    /// </summary>
    public void Replace(IEnumerable<QuantityReportGeometry> lstObj) {
      // Replaces the contents in place, so references to this list see the new items.
      List<QuantityReportGeometry> lstNew = lstObj.ToList();
      Clear();
      AddRange(lstNew);
    }

    #endregion
    #region operators
    #endregion
  }
}
