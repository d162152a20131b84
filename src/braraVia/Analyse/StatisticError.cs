using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Color = Autodesk.AutoCAD.Colors.Color;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using braraVia.AutoCAD;
using braraVia.SelraTix;

namespace braraVia.Analyse
{
  /// <summary>The kind of an error marker, which picks the datum symbol it is drawn with.</summary>
  public enum StatisticErrorType { FLAG, GCV, SBDATUM, ANLERS_MIX, UNNECESSARY }

  /// <summary>
  /// One error found on an object: a short title, a description and the text of the marker.
  /// </summary>
  public class StatisticError
  {
    public string Info { get; private set; }
    public string Title { get; private set; }
    public string Description { get; private set; }
    public StatisticErrorType Type { get; private set; }
    /// <summary>Share of the marker size (1 = full size).</summary>
    public double Weight { get; private set; } = 1.0;
    public double DefBlocKScale { get; set; }
    public double DefBlocKScaleMin { get; set; }
    public string DefLat { get; set; } = "";
    public string DefLong { get; set; } = "";
    public double TxtX { get; set; }
    public double TxtY { get; set; }

    public StatisticError(string strInfo, string strTitle, string strDescription, StatisticErrorType nType)
    {
      Info = strInfo; Title = strTitle; Description = strDescription; Type = nType;
    }

    public StatisticError(string strInfo, string strTitle, string strDescription, double dWeight, StatisticErrorType nType)
      : this(strInfo, strTitle, strDescription, nType)
    {
      Weight = dWeight;
    }

    public override string ToString()
    {
      return (Title + ": " + Description);
    }
  }

  /// <summary>
  /// The symbol a datum marker is drawn with: DefBlockRef "{SB}" is the diamond (filled with
  /// BlockState -3), any other value names a block. Flags are outlines, the other kinds filled.
  /// </summary>
  public class CStatisticDatum
  {
    public int BlockState { get; set; }
    public int DefType { get; set; }
    public double DefBlocKScale { get; set; } = 100.0;
    string _DefBlockRef;
    internal bool Locked;
    /// <summary>The block the datum is drawn with; a locked datum keeps it.</summary>
    public string DefBlockRef { get { return (_DefBlockRef); } set { if (!Locked) _DefBlockRef = value; } }
    public Color DefColor { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 1);
    public LineWeight DefLWeight { get; set; } = LineWeight.ByLayer;
    public string DefLType { get; set; } = "Continuous";
    public int DefLat { get; set; }
    public int DefLong { get; set; }
    public double TxtX { get; set; }
    public double TxtY { get; set; }

    /// <summary>One datum per error type.</summary>
    public static CStatisticDatums StatisticDatums { get; } = new CStatisticDatums();
  }

  /// <summary>The datums by name, each locked until it is given a new block.</summary>
  public class CStatisticDatums : Dictionary<string, CStatisticDatum>
  {
    public CStatisticDatums()
    {
      foreach (StatisticErrorType nType in Enum.GetValues(typeof(StatisticErrorType)))
        Add(nType.ToString(), new CStatisticDatum() { DefBlockRef = "{SB}", BlockState = nType == StatisticErrorType.FLAG ? 0 : -3, DefType = (int)nType, Locked = true });
    }

    public void Lock(string strKey) { this[strKey].Locked = true; }
    public void Unlock(string strKey) { this[strKey].Locked = false; }

    /// <summary>True once the datums layer holds drawn markers.</summary>
    public bool LayerHasDraw
    {
      get
      {
        bool bHas = false;
        TransactionHelper.Run((Transaction _tr) => {
          BlockTableRecord oSpace = (BlockTableRecord)_tr.GetObject(Docs.CurrentDb.CurrentSpaceId, OpenMode.ForRead);
          foreach (ObjectId nEnt in oSpace)
            if (((Entity)_tr.GetObject(nEnt, OpenMode.ForRead)).Layer == ScAcAdDb.ScDatumsLayer) { bHas = true; break; }
        });
        return (bHas);
      }
    }
  }

  /// <summary>The drawing the statistic works in and its layer for error markers.</summary>
  public static class ScAcAdDb
  {
    /// <summary>The layer of the error markers, made in the current drawing when it is missing.</summary>
    public static string ScDatumsLayer
    {
      get
      {
        ScFilterObject.AddRequiredLayer("SC_DATUMS", out string strError);
        return ("SC_DATUMS");
      }
    }
    public static Database ScCurDb { get { return (Docs.CurrentDb); } }
  }

  /// <summary>Boundary entities of a hatch loop that are not in the drawing.</summary>
  public class EntityCollection : List<Entity> { }

  /// <summary>Sets the look of marker entities.</summary>
  public static class TechHandler
  {
    public static Entity ApplyAttribs(Entity oEnt, int nType, Color oColor, LineWeight nWeight, string strLType, int nTransparency, double dThickness)
    {
      oEnt.Color = oColor;
      oEnt.LineWeight = nWeight;
      oEnt.Linetype = strLType;
      oEnt.Transparency = new Transparency((byte)(255 * (100 - nTransparency) / 100));
      oEnt.Thickness = dThickness;
      oEnt.Layer = ScAcAdDb.ScDatumsLayer;
      return (oEnt);
    }

    /// <summary>A single-line text has no background mask; it takes the mask's transparency.</summary>
    public static void SetBackground(Transparency oTransparency, double dBorder, DBText oText, System.Drawing.Color oColor)
    {
      oText.Transparency = oTransparency;
    }
  }

  /// <summary>Name lookups in the object catalogue.</summary>
  public static class Main
  {
    /// <summary>The Typus of a code ("profile#code" or a code of the active profile).</summary>
    public static string GetTypusName(string strCode)
    {
      ScCode oCode = new ScCode(strCode);
      return (Common.Convert.ToString(ObjectManager.FieldGet(oCode.Prof, oCode.Code, "TYPUS"), false));
    }
  }

  /// <summary>The object profile rules.</summary>
  public static class OpPR
  {
    public class GeometryDefinition
    {
      public string Profile { get; set; }
      public string Code { get; set; }
    }
  }

  public static class ProfileContent
  {
    /// <summary>
    /// A layer is switchable when an object of the active profile is drawn on it; strSwitchLayer
    /// then names the layer to make current.
    /// </summary>
    public static bool IsLayerSwitchable(string strLayer, out string strSwitchLayer)
    {
      object[] arrCodes = ObjectManager.Query(ObjectProfiles.ActiveProfileID, "LAYER", strLayer, "CODE_NR");
      strSwitchLayer = (arrCodes != null && arrCodes.Length > 0) ? strLayer : null;
      return (strSwitchLayer != null);
    }
  }

  public static class Std
  {
    /// <summary>"True", "Ja", "Yes", "T" and "1" are true (any case); everything else is false.</summary>
    public static bool CSVToBool(string strValue)
    {
      return (strValue != null && new[] { "TRUE", "JA", "YES", "T", "1" }.Contains(strValue.Trim().ToUpper()));
    }
  }

  /// <summary>The layers the user may edit with the statistic.</summary>
  public static class ScFilterObject
  {
    /// <summary>Creates the layer if needed and unlocks it; strError tells why that failed.</summary>
    public static void AddRequiredLayer(string strLayer, out string strError)
    {
      string strErr = null;
      try {
        TransactionHelper.Run((Transaction _tr) => {
          Database oDb = Docs.CurrentDb;
          LayerTable oLayers = (LayerTable)_tr.GetObject(oDb.LayerTableId, OpenMode.ForRead);
          if (!oLayers.Has(strLayer)) {
            oLayers.UpgradeOpen();
            LayerTableRecord oNew = new LayerTableRecord() { Name = strLayer };
            oLayers.Add(oNew);
            _tr.AddNewlyCreatedDBObject(oNew, true);
          }
          LayerTableRecord oLayer = (LayerTableRecord)_tr.GetObject(oLayers[strLayer], OpenMode.ForWrite);
          oLayer.IsLocked = false;
        });
      }
      catch (System.Exception ex) { strErr = ex.Message; }
      strError = strErr;
    }
  }

  /// <summary>The status of the statistic module.</summary>
  public static class ScStatisticExtension
  {
    /// <summary>True once the module has been initialised; then a first palette asks for its settings.</summary>
    public static bool IsInit { get; private set; }
  }
}
