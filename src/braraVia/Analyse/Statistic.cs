using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using braraVia.AutoCAD;
using braraVia.SelraTix;

namespace braraVia.Analyse
{
  /// <summary>
  /// The statistic of one drawing: every product object (an entity with a SelraTix code in its
  /// XData) in model space and on the layouts, the definitions and profiles they use, their
  /// polygon errors and islands.
  /// </summary>
  public class Statistic
  {
    static int _ReadErrors = ReadSetting("ScStatisticAnalysePolygonGeometry");
    static int _ReadSonder = ReadSetting("ScStatisticAnalyseSpecialTypus");

    public Document AcadDoc { get; private set; }
    public ScStatisticObjs Objects { get; private set; } = new ScStatisticObjs();
    public ScStatisticObjDefs UsedDefinitions { get; private set; } = new ScStatisticObjDefs();
    public ScStatisticProfs UsedProfiles { get; private set; } = new ScStatisticProfs();
    /// <summary>The group chosen in the details tree: "*" or a profile id or profile#code.</summary>
    public string SelectedNode { get; set; } = "*";
    public bool HasScObjects { get { return (Objects.Count > 0); } }

    /// <summary>Polygons are checked for doubled points and self-intersections while reading.</summary>
    public static bool ReadErrors { get { return (_ReadErrors == 1); } set { _ReadErrors = value ? 1 : 0; } }
    public static bool ReadSonder { get { return (_ReadSonder == 1); } }
    public static ObjectId BlockDefCrosses { get; private set; } = ObjectId.Null;
    public static ObjectId BlockDefDoubles { get; private set; } = ObjectId.Null;
    /// <summary>Notes gathered by the error view for the plan report.</summary>
    public static string QuickGVPlan { get; set; } = "";
    /// <summary>The marker kind for an object code; codes without an entry get GCV.</summary>
    public static TypusIndexTable TypusIndex { get; } = new TypusIndexTable();

    public class TypusIndexTable : Dictionary<string, StatisticErrorType>
    {
      public new StatisticErrorType this[string strCode]
      {
        get { return ((strCode != null && TryGetValue(strCode, out StatisticErrorType n)) ? n : StatisticErrorType.GCV); }
      }
    }

    public Statistic(Document oDoc)
    {
      AcadDoc = oDoc;
      Recalculate();
    }

    static int ReadSetting(string strKey)
    {
      object oValue = ScProduct.ScSubKeyValueGet("\\ScAnalysis", strKey);
      return ((oValue != null && oValue.GetType() == typeof(int)) ? System.Convert.ToInt32(oValue) : 0);
    }

    public static void ReadErrorsSet(bool doRead)
    {
      ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticAnalysePolygonGeometry", doRead ? 1 : 0);
      _ReadErrors = doRead ? 1 : 0;
    }

    public static void ReadSonderSet(bool doRead)
    {
      ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticAnalyseSpecialTypus", doRead ? 1 : 0);
      _ReadSonder = doRead ? 1 : 0;
    }

    /// <summary>Fetches the block definitions the error markers are drawn with.</summary>
    public static void InitMarkers()
    {
      Database oDb = Docs.CurrentDb;
      BlockDefCrosses = oDb.GetOrCreateErrorCross();
      BlockDefDoubles = oDb.GetOrCreateErrorDouble();
    }

    /// <summary>Removes the error markers of earlier checks.</summary>
    public static void PurgeOldErrors()
    {
      PlineErrorMarkerCollection.RemoveAll(Docs.CurrentDoc, true);
    }

    /// <summary>
    /// Reads all product objects of the drawing again.
    /// </summary>
    public void Recalculate()
    {
      Objects.Clear();
      UsedDefinitions.Clear();
      UsedProfiles.Clear();
      Database oDb = AcadDoc.Database;
      TransactionHelper.RunIn(oDb, (Transaction _tr) => {
        BlockTable oBlocks = (BlockTable)_tr.GetObject(oDb.BlockTableId, OpenMode.ForRead);
        foreach (ObjectId nBlock in oBlocks) {
          BlockTableRecord oSpace = (BlockTableRecord)_tr.GetObject(nBlock, OpenMode.ForRead);
          if (!oSpace.IsLayout) continue;
          foreach (ObjectId nEnt in oSpace) {
            Entity oEnt = _tr.GetObject(nEnt, OpenMode.ForRead) as Entity;
            if (oEnt != null && ScObj.HasCode(oEnt)) Add(oEnt);
          }
        }
        if (Islands.ReadIslands) Objects.UpdateIslands(_tr);
      });
      UsedDefinitions.Sort();
    }

    void Add(Entity oEnt)
    {
      ScStatisticObjDef oDef = new ScStatisticObjDef(oEnt);
      ScStatisticObjDef oUsed = UsedDefinitions[oDef.Profile, oDef.Code];
      if (oUsed == null) UsedDefinitions.Add(oDef);
      else oUsed.Count++;
      UsedProfiles.Add(oDef.Profile);
      Objects.Add(ScStatGeometry.Create(oEnt), oDef);
    }

    /// <summary>
    /// Removes an object from the statistic; a definition without objects and a profile without
    /// definitions go with it.
    /// </summary>
    public void Remove(ObjectId nObj, Transaction _tr)
    {
      ScStatisticObj oObj = Objects[nObj];
      if (oObj == null) return;
      Objects.Remove(oObj);
      ScStatisticObjDef oUsed = UsedDefinitions[oObj.ScInfo.Profile, oObj.ScInfo.Code];
      if (oUsed != null && --oUsed.Count <= 0) UsedDefinitions.Remove(oUsed);
      if (!UsedDefinitions[oObj.ScInfo.Profile].Any()) UsedProfiles.Remove(oObj.ScInfo.Profile);
    }
  }
}
