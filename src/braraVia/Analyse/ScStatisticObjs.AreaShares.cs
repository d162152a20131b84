using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;

using braraVia.AutoCAD;
using braraVia.SelraTix;

namespace braraVia.Analyse
{
  /// <summary>
  /// How the area of the polygons of one code is shared among the codes of their islands.
  /// </summary>
  public class ScAreaShares
  {
    /// <summary>Island area by island code.</summary>
    public Dictionary<string, double> Geteilt { get; } = new Dictionary<string, double>();
    /// <summary>The shares of Geteilt in the same order, as parts of Ausdehnung.</summary>
    public List<double> Teile { get; } = new List<double>();
    /// <summary>For each share, the index of its code in the used definitions.</summary>
    public List<double> TIndx { get; } = new List<double>();
    /// <summary>The geometric area of the polygons.</summary>
    public double Ausdehnung { get; set; }
    /// <summary>The area left after the islands.</summary>
    public double Fläche { get; set; }
    /// <summary>The largest share.</summary>
    public KeyValuePair<string, double> Max { get { return (Geteilt.OrderByDescending(o => o.Value).FirstOrDefault()); } }
    /// <summary>Island codes the catalogue does not know.</summary>
    public List<string> Nichtschlüssel { get; } = new List<string>();
  }

  public partial class ScStatisticObjs
  {
    public bool ContainsKey(ObjectId nObj)
    {
      return (this[nObj] != null);
    }

    /// <summary>The island shares the polygons of each code have (by profile#code).</summary>
    public Dictionary<string, ScAreaShares> m_Ist { get { return (Shares(oObj => oObj.CurrentCode)); } }

    /// <summary>The island shares of the polygons whose geometry fits their definition.</summary>
    public Dictionary<string, ScAreaShares> m_Soll { get { return (Shares(oObj => oObj.CorrectCode)); } }

    Dictionary<string, ScAreaShares> Shares(Func<ScStatisticObj, string> fnKey)
    {
      var dicRet = new Dictionary<string, ScAreaShares>();
      List<string> lstCodes = this.Select(o => o.CurrentCode).Distinct().ToList();
      foreach (ScStatisticObj oObj in this.Where(o => o.IsPolygon && fnKey(o) != null)) {
        if (!dicRet.TryGetValue(fnKey(oObj), out ScAreaShares oShares)) dicRet.Add(fnKey(oObj), oShares = new ScAreaShares());
        oShares.Ausdehnung += oObj.Area;
        oShares.Fläche += oObj.AreaReal;
        foreach (ObjectId nIsland in Objects.ToObjectIdCollection(oObj.TextIslands)) {
          ScStatisticObj oIsland = this[nIsland];
          if (oIsland == null) continue;
          oShares.Geteilt.TryGetValue(oIsland.CurrentCode, out double dArea);
          oShares.Geteilt[oIsland.CurrentCode] = dArea + oIsland.Area;
          if (!oIsland.ScInfo.IsValid && !oShares.Nichtschlüssel.Contains(oIsland.CurrentCode)) oShares.Nichtschlüssel.Add(oIsland.CurrentCode);
        }
      }
      foreach (ScAreaShares oShares in dicRet.Values)
        foreach (var oPart in oShares.Geteilt) {
          oShares.Teile.Add(oShares.Ausdehnung > 0 ? oPart.Value / oShares.Ausdehnung : 0.0);
          oShares.TIndx.Add(lstCodes.IndexOf(oPart.Key));
        }
      return (dicRet);
    }

    /// <summary>
    /// The errors of one object: unknown definition, wrong geometry, an open or two-point
    /// polygon, doubled points and self-intersections, and identical polygons without overlay.
    /// </summary>
    public List<StatisticError> GetAreaDefinitionErrors(ObjectId nObj)
    {
      var lstRet = new List<StatisticError>();
      ScStatisticObj oObj = this[nObj];
      if (oObj == null) return (lstRet);
      string strInfo = "Handle " + oObj.Geometry.Handle;
      if (!oObj.ScInfo.IsValid)
        lstRet.Add(new StatisticError(strInfo, "Unbekannte Objektdefinition", "Der Code " + oObj.ScInfo.Comb + " ist im Objektkatalog nicht vorhanden.", StatisticErrorType.FLAG));
      else if (!oObj.ValidTopology)
        lstRet.Add(new StatisticError(strInfo, "Falscher Geometrietyp", "Erwartet: " + oObj.TextGeomTypeHasToBe + ", vorhanden: " + oObj.TextGeomTypeIs + ".", StatisticErrorType.GCV));
      if (oObj.IsOpenPolygon)
        lstRet.Add(new StatisticError(strInfo, "Polygon ist nicht geschlossen", "Die Polylinie muss geschlossen sein.", StatisticErrorType.FLAG));
      if (oObj.IsTwoVertexPolygon)
        lstRet.Add(new StatisticError(strInfo, "2-Punkt-Polygon", "Das Polygon hat keine Fläche.", StatisticErrorType.UNNECESSARY));
      if (oObj.HasPolygonErrors)
        lstRet.Add(new StatisticError(strInfo, "Ungültiges Polygon", oObj.TextValidPolygon + ": doppelte Punkte oder Selbstüberschneidungen.", StatisticErrorType.SBDATUM));
      if (oObj.HasIdenticWitouthOverlay)
        lstRet.Add(new StatisticError(strInfo, "Identische Flächen", "Identisch mit " + oObj.TextIdentical + ".", StatisticErrorType.GCV));
      return (lstRet);
    }
  }
}
