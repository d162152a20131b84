/*
 * Holds the statistic entries as a list and offers sorting by column number, lookups by profile,
 * code or ObjectId, and two batch passes over polygons. UpdateIslands keeps the closed curves with
 * positive area, caches their geometry in the static _Geometries, and sorts them by area, largest
 * first. For each polygon it then collects the contained candidates and splits them into same-size
 * "identicals" and nested ones. The nested ones are reduced to the outermost, and their summed
 * area is handed to the polygon. ContainsCompetitor, ContainsOverlay and RemoveNested all index
 * _Geometries, so they only work while UpdateIslands has it populated. UpdatePolygons recounts
 * polygon errors. Both passes, when called without a transaction, rerun themselves inside one from
 * TransactionHelper.Run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using braraVia.Common;
using braraVia.AutoCAD;
using braraVia.SelraTix;
using braraVia.Forms;

namespace braraVia.Analyse
{
  public partial class ScStatisticObjs : List<ScStatisticObj>
  {
    /// <summary>
    /// Filled and cleared within one UpdateIslands run; it is null outside that run.
    /// </summary>
    static PlineGeometryDataCollection _Geometries = null;

    public ScStatisticObj Add(ScStatGeometry oGeom, ScStatisticObjDef oInfo)
    {
      ScStatisticObj oStObj = new ScStatisticObj(oGeom, oInfo);
      Add(oStObj);
      return(oStObj);
    }

    /// <summary>
    /// Column numbers 0 to 22 choose the key. Any other number leaves the order unchanged, but a
    /// descending request still reverses it.
    /// </summary>
    public void Sort(int nField, bool isAscending = true)
    {
      // A negative column is treated as its absolute value, so -7 sorts by Length just like 7.
      if (nField < 0) nField *= -1;

      if (nField == 0) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.ScInfo.Comb, oObj2.ScInfo.Comb, false); });
      else if (nField == 1) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.ScInfo.Code, oObj2.ScInfo.Code, false); });
      else if (nField == 2) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.Geometry.Handle, oObj2.Geometry.Handle, false); });
      else if (nField == 3) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.TextGeomTypeIs, oObj2.TextGeomTypeIs, false); });
      else if (nField == 4) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.TextGeomTypeHasToBe, oObj2.TextGeomTypeHasToBe, false); });
      else if (nField == 5) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.ScInfo.Typus, oObj2.ScInfo.Typus, false); });
      else if (nField == 6) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.Geometry.SpecialTypus, oObj2.Geometry.SpecialTypus, false); });
      else if (nField == 7) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return oObj1.Length.CompareTo(oObj2.Length); });
      else if (nField == 8) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return oObj1.Area.CompareTo(oObj2.Area); });
      else if (nField == 9) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.Geometry.Layout, oObj2.Geometry.Layout, false); });
      else if (nField == 10) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return oObj1.NumberVertices.CompareTo(oObj2.NumberVertices); });
      else if (nField == 11) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.TextValidPolygon, oObj2.TextValidPolygon, false); });
      else if (nField == 12) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.Geometry.Layer, oObj2.Geometry.Layer, false); });
      else if (nField == 13) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.TextBlockName, oObj2.TextBlockName, false); });
      else if (nField == 14) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.Geometry.ObjName, oObj2.Geometry.ObjName, false); });
      else if (nField == 15) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.Geometry.TextVisible, oObj2.Geometry.TextVisible, false); });
      else if (nField == 16) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.ScInfo.Profile, oObj2.ScInfo.Profile, false); });
      else if (nField == 17) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.TextOvlType, oObj2.TextOvlType, false); });
      else if (nField == 18) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return oObj1.AreaReal.CompareTo(oObj2.AreaReal); });
      else if (nField == 19) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return oObj1.NumberIslands.CompareTo(oObj2.NumberIslands); });
      else if (nField == 20) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return oObj1.NumberIdentical.CompareTo(oObj2.NumberIdentical); });
      else if (nField == 21) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.TextIslands, oObj2.TextIslands, false); });
      else if (nField == 22) Sort(delegate(ScStatisticObj oObj1, ScStatisticObj oObj2) { return Common.Convert.CompareTo(oObj1.TextIdentical, oObj2.TextIdentical, false); });

      // Descending order is the ascending result reversed, so the order of equal keys flips as
      // well.
      if ((Count > 1) && !isAscending)
        Reverse();
    }

    /// <summary>
    /// Other counts as contained when it is a different object, is not larger, and lies inside this
    /// polygon's geometry. Equal areas pass in both directions, so two congruent shapes each report
    /// the other; UpdateIslands then sorts these out as identicals.
    /// </summary>
    static bool ContainsCompetitor(ScStatisticObj oStThis, ScStatisticObj oStOther)
    {
      ObjectId oObjIDOfThis = oStThis.Geometry.ObjectId;
      ObjectId oObjIDOfOther = oStOther.Geometry.ObjectId;

      PlineGeometryData oPGeomOfThis = _Geometries[oObjIDOfThis];
      PlineGeometryData oPGeomOfOther = _Geometries[oObjIDOfOther];

      bool b = (oObjIDOfThis != oObjIDOfOther) &&
        (oPGeomOfThis.Area >= oPGeomOfOther.Area) && oPGeomOfThis.Contains(oPGeomOfOther);

      return (b);
    }

    /// <summary>
    /// Same test as ContainsCompetitor, with one more condition: both entries share the same Comb
    /// (Object.Equals, so two null Combs count as equal) or the other entry is flagged IsExclude.
    /// </summary>
    static bool ContainsOverlay(ScStatisticObj oStThis, ScStatisticObj oStOther)
    {
      ObjectId oObjIDOfThis = oStThis.Geometry.ObjectId;
      ObjectId oObjIDOfOther = oStOther.Geometry.ObjectId;

      PlineGeometryData oPGeomOfThis = _Geometries[oObjIDOfThis];
      PlineGeometryData oPGeomOfOther = _Geometries[oObjIDOfOther];

      return (oObjIDOfThis != oObjIDOfOther) &&
        (oPGeomOfThis.Area >= oPGeomOfOther.Area) && oPGeomOfThis.Contains(oPGeomOfOther) &&
        (Object.Equals(oStThis.ScInfo.Comb, oStOther.ScInfo.Comb) || oStOther.IsExclude);
    }

    /// <summary>
    /// Reduces the candidates to the outermost ones. It keeps the first remaining candidate, drops
    /// every remaining one that candidate contains, and repeats. This relies on the list being
    /// ordered by descending area, so outer shapes come first. Example: A contains B, B contains C,
    /// and D is separate; the order A, B, D, C keeps A, drops B and C, then keeps D. Kept entries
    /// flagged IsExclude are also added to lstExclude.
    /// </summary>
    static ObjectIdCollection RemoveNested(ScStatisticObj oStObj, List<ScStatisticObj> lstIslands,
      ref ObjectIdCollection lstExclude)
    {
      ObjectIdCollection lstRet = new ObjectIdCollection();

      if (lstIslands.Count > 0) {
        List<ScStatisticObj> lstOthers = new List<ScStatisticObj>();
        // Works on a copy, so the caller's list is not changed.
        lstOthers.AddRange(lstIslands);

        ScStatisticObj oNext = lstOthers[0];
        ObjectId oNextObjID = oNext.Geometry.ObjectId;
        lstRet.Add(oNextObjID);
        lstOthers.Remove(oNext);
        if (oNext.IsExclude) lstExclude.Add(oNextObjID);

        while (lstOthers.Count > 0) {
          PlineGeometryData oPGeomOfNext = _Geometries[oNextObjID];

          ScStatisticObj[] arrIslands = lstOthers.ToArray();
          foreach (ScStatisticObj oDel in arrIslands) {
            ObjectId oObjID = oDel.Geometry.ObjectId;
            if (oPGeomOfNext.Contains(_Geometries[oObjID])) {
              lstOthers.Remove(oDel);
            }
          }
          if (lstOthers.Count > 0) {
            oNext = lstOthers[0];
            oNextObjID = oNext.Geometry.ObjectId;
            lstOthers.Remove(oNext);
            lstRet.Add(oNextObjID);
            if (oNext.IsExclude) lstExclude.Add(oNextObjID);
          }
        }
      }

      return (lstRet);
    }

    public void UpdateIslands(Transaction oTrans = null)
    {
      if (oTrans != null) {
        ProgressMeter oMeter = new ProgressMeter();
        oMeter.SetLimit(this.Count);
        oMeter.Start("Ich stelle die auswertbaren Polygone zusammen... ");

        List<ScStatisticObj> lstWorks = new List<ScStatisticObj>();

        foreach (ScStatisticObj oStObj in this) {
          oMeter.MeterProgress();

          // Only entries that report ReadyForIslands take part in the pass.
          if (oStObj.ReadyForIslands) lstWorks.Add(oStObj);
        }

        oMeter.SetLimit(lstWorks.Count());
        oMeter.Start("Ich bereite die Inselberechnung vor... ");

        List<ScStatisticObj> lstScGeoms = new List<ScStatisticObj>();
        _Geometries = new PlineGeometryDataCollection();
        foreach (ScStatisticObj oStObj in lstWorks) {
          oMeter.MeterProgress();

          ObjectId oPlineID = oStObj.Geometry.ObjectId;
          // Null or erased IDs are removed from the current statistic instead of being measured.
          if ((oPlineID != ObjectId.Null) && (!Objects.Erased(oPlineID))) {
            Curve oCurve = oTrans.GetObject(oPlineID, OpenMode.ForRead) as Curve;
            // Only closed curves with positive area get cached geometry. The geometry is read
            // before the opened curve is disposed.
            if (oCurve.Closed && (oCurve.Area > 0)) {
              lstScGeoms.Add(oStObj);
              _Geometries.Add(PlineGeometryData.FromCurve(oCurve));
            }
            oCurve.Dispose();
            oCurve = null;
          }
          else StatisticPalette.CurrentStatistic.Remove(oPlineID, oTrans);
        }

        // The negated comparison sorts by descending area. RemoveNested depends on this order, and
        // the filtered lists below keep it.
        lstScGeoms.Sort(delegate(ScStatisticObj o1, ScStatisticObj o2)
        {
          PlineGeometryData a = _Geometries[(o1.Geometry.ObjectId)];
          double a1 = (a).Area;
          return (-(a1).CompareTo((_Geometries[o2.Geometry.ObjectId]).Area));
        });

        // Island candidates are entries marked IsSubtractFromIsland; overlay candidates are those
        // marked IsSubtractFromOverlay.
        List<ScStatisticObj> lstOthers = lstScGeoms.Cast<ScStatisticObj>().Where(oObj => oObj.IsSubtractFromIsland).ToList();
        if (lstOthers == null) lstOthers = new List<ScStatisticObj>();
        List<ScStatisticObj> lstOverlays = lstScGeoms.Cast<ScStatisticObj>().Where(oObj => oObj.IsSubtractFromOverlay).ToList();
        if (lstOverlays == null) lstOverlays = new List<ScStatisticObj>();

        oMeter.Stop();
        oMeter.SetLimit(lstScGeoms.Count);
        oMeter.Start("Ich berechne die Inseln für die gültigen Polygone... ");

        foreach (ScStatisticObj oStObj in lstScGeoms) {
          oMeter.MeterProgress();
          double dblIslandsArea = 0.0;
          ObjectIdCollection lstIslands = new ObjectIdCollection();
          ObjectIdCollection lstIdenticals = new ObjectIdCollection();
          ObjectIdCollection lstExcludeFromIsland = new ObjectIdCollection();

          ObjectId oGeomObjID = oStObj.Geometry.ObjectId;
          ScStatPolygon oScPline = oStObj.Geometry as ScStatPolygon;

          List<ScStatisticObj> lstNested = new List<ScStatisticObj>();
          List<ScStatisticObj> lstCompetitors = new List<ScStatisticObj>();
          // The profile's SearchForIslands setting chooses the candidate pool: island candidates,
          // or overlay candidates that also match by Comb or exclusion.
          if (oStObj.ScInfo.SearchForIslands) {
            List<ScStatisticObj> lstOthersInside = new List<ScStatisticObj>();
            lstOthersInside = lstOthers.Cast<ScStatisticObj>().Where(oObj => ContainsCompetitor(oStObj, oObj)).ToList();

            lstCompetitors = lstOthersInside;
          }
          else {
            List<ScStatisticObj> lstOthersInside = new List<ScStatisticObj>();
            lstOthersInside = lstOverlays.Cast<ScStatisticObj>().Where(oObj => ContainsOverlay(oStObj, oObj)).ToList();

            lstCompetitors = lstOthersInside;
          }

          if (lstCompetitors.Count() > 0) {
            foreach (ScStatisticObj oCompetitor in lstCompetitors) {
              // Candidates of the same size become identicals and add no island area. All other
              // candidates go on to the nesting reduction.
              if (_Geometries[oGeomObjID].SameSizeAs(_Geometries[oCompetitor.Geometry.ObjectId]))
                lstIdenticals.Add(oCompetitor.Geometry.ObjectId);
              else
                lstNested.Add(oCompetitor);
            }
            if (lstNested.Count > 0)
              lstIslands = RemoveNested(oStObj, lstNested, ref lstExcludeFromIsland);
          }

          // Only the outermost islands are summed, so nested ones are not counted twice. Example:
          // a 100 polygon with a 20 island that itself contains a 5 island gives 20, not 25.
          if (lstIslands.Count > 0) {
            foreach (ObjectId oId in lstIslands)
              dblIslandsArea += _Geometries[oId].Area;
          }

          // Replaces the placeholder IslandData from the ScStatPolygon constructor. The
          // SearchForIslands setting is passed as 1 or 0.
          oScPline.Update(new IslandData(_Geometries[oStObj.Geometry.ObjectId].Area, dblIslandsArea,
            oStObj.ScInfo.Code, oStObj.ScInfo.Profile,
            (oStObj.ScInfo.SearchForIslands ? 1 : 0), lstIslands, lstIdenticals, lstExcludeFromIsland, true, true));
        }
        // Clearing the cache means the static helpers cannot be used after this pass ends.
        _Geometries.Clear();
        _Geometries = null;
        oMeter.Stop();
        oMeter.Dispose();
        oMeter = null;
      }
      else {
        // Without a transaction, the method opens one and calls itself with it, so the work always
        // happens in the branch above.
        TransactionHelper.Run((Transaction _tr) => {
          UpdateIslands(_tr);
        });
      }
    }

    public void UpdatePolygons(Transaction oTrans = null)
    {
      if (oTrans != null) {
        // Only entries whose geometry is a ScStatPolygon are checked.
        IEnumerable<ScStatisticObj> scPolygons = this.Cast<ScStatisticObj>().Where(oStObj => oStObj.Geometry is ScStatPolygon);

        if ((scPolygons != null) && (scPolygons.Count() > 0)) {
          ProgressMeter oMeter = new ProgressMeter();
          oMeter.SetLimit(scPolygons.Count());
          oMeter.Start("Ich prüfe die geometrische Gültigkeit der Polygone... ");

          // Runs once before the loop, ahead of any per-polygon update.
          Statistic.PurgeOldErrors();
          Statistic.InitMarkers();

          foreach (ScStatisticObj oStObj in scPolygons) {
            oMeter.MeterProgress();

            ObjectId oPlineID = oStObj.Geometry.ObjectId;
            // Erased polygons are skipped, and they keep their previous error count.
            if (!Objects.Erased(oPlineID)) {
              Curve oCurve = oTrans.GetObject(oPlineID, OpenMode.ForRead) as Curve;
              try {
                if (oCurve != null) {
                  ((ScStatPolygon) oStObj.Geometry).Update(oCurve);
                  oCurve.Dispose();
                }
              }
              catch (System.Exception ex) {
                // An exception from one curve is caught and its message only kept in a local, so
                // the loop goes on with the next polygon.
                string sMsg = ex.Message;
              }
            }
          }
          oMeter.Stop();
          oMeter.Dispose();
          oMeter = null;
        }
        else MsgBox.ShowHint("Ich habe keine Polygone gefunden, die ich prüfen könnte, " + braraVia.Properties.Version.Name + "!\nHaben Sie zwischenzeitlich neue Polygone gezeichnet, aktualisieren Sie zunächst die Statistik!", "");
      }
      else {
        TransactionHelper.Run((Transaction _tr) => {
          UpdatePolygons(_tr);
        });
      }
    }

    /// <summary>
    /// A null profile selects entries flagged IsOld instead of matching by Profile. The result is a
    /// new list that refers to the same entries.
    /// </summary>
    public ScStatisticObjs this[string strProf]
    {
      get
      {
        ScStatisticObjs oRet = new ScStatisticObjs();

        List<ScStatisticObj> oFound = null;
        if (strProf == null)
          oFound = FindAll(delegate(ScStatisticObj oObj) {
            return (oObj.ScInfo.IsOld);
          });
        else
          oFound = FindAll(delegate(ScStatisticObj oObj) {
            return (oObj.ScInfo.Profile == strProf);
          });

        if (oFound != null) {
          foreach (ScStatisticObj oFnd in oFound) oRet.Add(oFnd);
        }

        return (oRet);
      }
    }

    /// <summary>
    /// Same selection as the single-key indexer, and the Code must also match exactly.
    /// </summary>
    public ScStatisticObjs this[string strProf, string strCode]
    {
      get
      {
        ScStatisticObjs oRet = new ScStatisticObjs();

        List<ScStatisticObj> oFound = null;
        if (strProf == null)
          oFound = FindAll(delegate(ScStatisticObj oObj) {
            return (oObj.ScInfo.IsOld && (oObj.ScInfo.Code == strCode));
          });
        else
          oFound = FindAll(delegate(ScStatisticObj oObj) {
            return ((oObj.ScInfo.Profile == strProf) && (oObj.ScInfo.Code == strCode));
          });

        if (oFound != null) {
          foreach (ScStatisticObj oFnd in oFound) oRet.Add(oFnd);
        }

        return (oRet);
      }
    }

    /// <summary>
    /// Returns the first entry whose geometry has this ObjectId, or null if there is none.
    /// </summary>
    public ScStatisticObj this[ObjectId oObj]
    {
      get
      {
        return this.Cast<ScStatisticObj>().Where(oThis => (oThis.Geometry.ObjectId) == oObj).FirstOrDefault();
      }
    }
  }
}
