using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using braraVia.AutoCAD;
using braraVia.SelraTix;

namespace braraVia.Analyse
{
  /// <summary>
  /// Label settings of product objects (text style, text position, plotting), kept per object in
  /// the drawing's list data like the special name.
  /// </summary>
  public static class ScStatisticDoc
  {
    static void SetAll(ObjectIdCollection oIds, string strKey, string strValue, out List<ObjectId> lstLayers, out List<ObjectId> lstLocked)
    {
      lstLayers = new List<ObjectId>();
      lstLocked = new List<ObjectId>();
      foreach (ObjectId nObj in oIds) LData.SetString(nObj.Handle.Value.ToString("X"), strKey, strValue);
    }

    public static void SetModelTextStyle(Transaction _tr, ObjectIdCollection oIds, string strStyle, out List<ObjectId> lstLayers, out List<ObjectId> lstLocked)
    {
      SetAll(oIds, "Textstil", strStyle, out lstLayers, out lstLocked);
    }

    public static void SetTextPos(Transaction _tr, ObjectIdCollection oIds, int nXPos, int nYPos, out List<ObjectId> lstLayers, out List<ObjectId> lstLocked)
    {
      SetAll(oIds, "Textposition", nXPos + "," + nYPos, out lstLayers, out lstLocked);
    }

    public static void SetSiNoPlotting(Transaction _tr, ObjectIdCollection oIds, int nPlotting, out List<ObjectId> lstLayers, out List<ObjectId> lstLocked)
    {
      SetAll(oIds, "Plotten", nPlotting.ToString(), out lstLayers, out lstLocked);
    }
  }

  /// <summary>Entity helpers of the statistic's edit tools.</summary>
  public static class StatisticExtensions
  {
    /// <summary>A length on screen: the share of the view height in drawing units.</summary>
    public static double GetScreenSize(this Autodesk.AutoCAD.EditorInput.Editor oEd, double dShare)
    {
      return (System.Convert.ToDouble(Application.GetSystemVariable("VIEWSIZE")) * dShare);
    }

    public static void AddLoc(this Polyline3d oPoly, Point3d ptLoc)
    {
      oPoly.AppendVertex(new PolylineVertex3d(ptLoc));
    }

    /// <summary>
    /// Adds the entity to the record in the running transaction; a new record goes into the current
    /// drawing's block table first. Gives the record's name.
    /// </summary>
    public static string AddEntToTableRecord(this BlockTableRecord oRec, Entity oEnt)
    {
      if (oRec.ObjectId.IsNull) Docs.CurrentDb.AddToTransaction(oRec);
      else if (!oRec.IsWriteEnabled) oRec.UpgradeOpen();
      oRec.AppendEntity(oEnt);
      oRec.Database.TransactionManager.TopTransaction.AddNewlyCreatedDBObject(oEnt, true);
      return (oRec.Name);
    }

    /// <summary>
    /// Puts a new table record into the running transaction; a record not yet in a table is added to
    /// the block or layer table first.
    /// </summary>
    public static void AddToTransaction(this Database oDb, SymbolTableRecord oRec)
    {
      Transaction oTr = oDb.TransactionManager.TopTransaction;
      if (oRec.ObjectId.IsNull) {
        SymbolTable oTable = (SymbolTable)oTr.GetObject(oRec is LayerTableRecord ? oDb.LayerTableId : oDb.BlockTableId, OpenMode.ForWrite);
        oTable.Add(oRec);
      }
      oTr.AddNewlyCreatedDBObject(oRec, true);
    }

    public static void SetCurrentLayer(this Document oDoc, string strLayer)
    {
      using (Transaction oTr = oDoc.Database.TransactionManager.StartTransaction()) {
        LayerTable oLayers = (LayerTable)oTr.GetObject(oDoc.Database.LayerTableId, OpenMode.ForRead);
        if (oLayers.Has(strLayer)) oDoc.Database.Clayer = oLayers[strLayer];
        oTr.Commit();
      }
    }

    /// <summary>Blocks are inserted on the current layer.</summary>
    public static void SetInsertLayer(this Document oDoc, string strLayer)
    {
      oDoc.SetCurrentLayer(strLayer);
    }

    /// <summary>Opens the object for write until the result is disposed.</summary>
    public static IDisposable ForWrite(this DBObject oObj)
    {
      bool bWasRead = !oObj.IsWriteEnabled;
      if (bWasRead) oObj.UpgradeOpen();
      return (new WriteScope(() => { if (bWasRead) oObj.DowngradeOpen(); }));
    }

    class WriteScope : IDisposable
    {
      Action _End;
      public WriteScope(Action oEnd) { _End = oEnd; }
      public void Dispose() { _End?.Invoke(); _End = null; }
    }

    /// <summary>
    /// Marks the errors at the polyline: one error marker with its title a line, starting at its
    /// first vertex, tagged as PlineErrorMarkerCollection's (RemoveAll takes them away), and one
    /// line on the command line.
    /// </summary>
    public static void MarkErrors(this Polyline oPoly, Document oDoc, List<StatisticError> lstErrors)
    {
      double dHeight = oDoc.Editor.GetScreenSize(0.0125);
      Point3d ptAt = oPoly.GetPoint3dAt(0);
      for (int i = 0; i < lstErrors.Count; i++) {
        StatisticError oErr = lstErrors[i];
        oDoc.Editor.WriteMessage("\n" + oPoly.Handle.Value.ToString("X") + ": " + oErr.Title);
        TransientMarkers.Add(ptAt + new Vector3d(0, -(i + 1) * 1.5 * dHeight, 0), oPoly.Database.GetOrCreateErrorCross(), oErr.Title, 2 * dHeight * oErr.Weight, 1, false, PlineErrorMarkerCollection.Tag);
      }
    }

    /// <summary>Gives the polyline another object profile.</summary>
    public static void SwitchProfile(this Polyline oPoly, string strProf)
    {
      oPoly.SetEEDString("SelraTix_OP", strProf);
    }
  }
}
