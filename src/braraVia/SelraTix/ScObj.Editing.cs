using Autodesk.AutoCAD.DatabaseServices;

using braraVia.AutoCAD;
using braraVia.Forms;

namespace braraVia.SelraTix;

/// <summary>
/// The edits the statistic makes on product objects. Each runs in the caller's transaction; a
/// locked layer is unlocked for the edit when doUnlock is set, and the statistic is updated when
/// doUpdate is set.
/// </summary>
public partial class ScObj
{
  /// <summary>Removes the product data from the object; the geometry stays.</summary>
  public static void ObjRemove(ObjectId nObj, bool doUnlock, bool doUpdate)
  {
    Edit(nObj, doUnlock, oEnt => oEnt.RemoveEED());
    if (doUpdate) StatisticPalette.CurrentStatistic?.Remove(nObj, null);
  }

  /// <summary>Sets the overlay key (0..3) of a polygon; with doRedraw the statistic entry is read again.</summary>
  public static void SetOverlay(ObjectId nObj, bool doUnlock, bool doUpdate, bool doRedraw, int nKey)
  {
    Edit(nObj, doUnlock, oEnt => oEnt.SetEEDString("UEBERL", nKey.ToString()));
    if (doUpdate || doRedraw) StatisticPalette.CurrentStatistic?.Objects[nObj]?.Update(true, Analyse.Statistic.ReadErrors);
  }

  /// <summary>Gives the object another profile and code.</summary>
  public static void SetObjectData(ObjectId nObj, string strProf, string strCode, bool doUnlock)
  {
    Edit(nObj, doUnlock, oEnt => { oEnt.SetEEDString("SelraTix_OP", strProf); oEnt.SetEEDString("SelraTix_NT", strCode); });
  }

  static void Edit(ObjectId nObj, bool doUnlock, System.Action<Entity> fnEdit)
  {
    Transaction oTr = nObj.Database.TransactionManager.TopTransaction;
    Entity oEnt = (Entity)oTr.GetObject(nObj, OpenMode.ForRead);
    LayerTableRecord oLayer = (LayerTableRecord)oTr.GetObject(oEnt.LayerId, OpenMode.ForRead);
    bool isLocked = doUnlock && oLayer.IsLocked;
    if (isLocked) { oLayer.UpgradeOpen(); oLayer.IsLocked = false; }
    oEnt.UpgradeOpen();
    fnEdit(oEnt);
    if (isLocked) oLayer.IsLocked = true;
  }
}
