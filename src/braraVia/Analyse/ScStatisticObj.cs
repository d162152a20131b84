using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;

using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.Forms;
using braraVia.SelraTix;

namespace braraVia.Analyse
{
  /// <summary>
  /// Error bits of a statistic definition besides the ScDataState bits.
  /// </summary>
  public static class ScCheckErrors
  {
    public const ScDataState ProfileNotExist = ScDataState.ProfileNotFound;
  }

  /// <summary>
  /// The product data of one object: profile and code from its XData and what the object
  /// catalogue says about that code. Objects with the same profile and code share one definition,
  /// whose Count says how many there are.
  /// </summary>
  public class ScStatisticObjDef
  {
    ScObj _Data;

    public string Profile { get; private set; }
    public string Code { get; private set; }
    public int Count { get; set; }
    /// <summary>An object without profile id comes from the old version.</summary>
    public bool IsOld { get { return (Profile == null); } }
    public ScDataState ErrorCode { get { return (_Data.ValidationState); } }
    public bool IsValid { get { return (_Data.IsValid); } }
    public GeometryType GeomDef { get { return (_Data.Topology); } }
    public string Typus { get { return (IsValid ? _Data.Name : "Unbekanntes Objekt"); } }
    public string ProfileName { get { return (new ScStatisticProf(Profile).Name); } }
    public string Comb { get { return (ScCode.GetComb(Profile, Code)); } }
    public bool SearchForIslands { get { return (_Data.IslandDetection); } }
    public ObjectId ObjectId { get; private set; }

    public bool IsVisible
    {
      set { ((Entity)ObjectId.GetObject(OpenMode.ForWrite)).Visible = value; }
    }

    /// <summary>The special name of the object (an extra label kept in the drawing's list data).</summary>
    public string Text
    {
      set { LData.SpecialTypeSet(ObjectId.Handle.Value.ToString("X"), value); }
    }

    public ScStatisticObjDef(Entity oEnt)
    {
      ObjectId = oEnt.ObjectId;
      Profile = ScObj.GetScProf(oEnt);
      Code = ScObj.GetScCode(oEnt);
      _Data = new ScObj(Profile, Code);
      Count = 1;
    }

    public override string ToString()
    {
      return (Comb);
    }
  }

  /// <summary>
  /// The definitions in use, one per profile and code.
  /// </summary>
  public class ScStatisticObjDefs : List<ScStatisticObjDef>
  {
    public ScStatisticObjDef this[string strProf, string strCode]
    {
      get { return (Find(oDef => oDef.Profile == strProf && oDef.Code == strCode)); }
    }

    /// <summary>The definitions of one profile; null selects the old-version objects.</summary>
    public IEnumerable<ScStatisticObjDef> this[string strProf]
    {
      get { return (this.Where(oDef => oDef.Profile == strProf)); }
    }

    /// <summary>Sorts by a column of the overview (1 code, 2 profile, 3 typus, 4 count).</summary>
    public void Sort(int nColumn, bool isAscending)
    {
      Sort((o1, o2) => {
        int n = nColumn == 2 ? string.Compare(o1.ProfileName, o2.ProfileName) : nColumn == 3 ? string.Compare(o1.Typus, o2.Typus) :
          nColumn == 4 ? o1.Count.CompareTo(o2.Count) : Common.Convert.CompareTo(o1.Code, o2.Code, false);
        return (isAscending ? n : -n);
      });
    }

    public void Sort()
    {
      Sort((o1, o2) => {
        int n = string.CompareOrdinal(o1.Profile, o2.Profile);
        return (n != 0 ? n : Common.Convert.CompareTo(o1.Code, o2.Code, false));
      });
    }
  }

  /// <summary>
  /// One statistic entry: the geometry of a product object with its definition.
  /// </summary>
  public class ScStatisticObj
  {
    /// <summary>Polygons below this area and polylines below this length count as too small.</summary>
    public const double MinArea = 0.1, MinLength = 0.1;

    public ScStatGeometry Geometry { get; internal set; }
    public ScStatisticObjDef ScInfo { get; private set; }

    public ScStatisticObj(ScStatGeometry oGeom, ScStatisticObjDef oInfo)
    {
      Geometry = oGeom;
      ScInfo = oInfo;
    }

    ScStatPolygon Polygon { get { return (Geometry as ScStatPolygon); } }
    ScStatPolyline Polyline { get { return (Geometry as ScStatPolyline); } }

    public string Code { get { return (ScInfo.Code); } }
    public string CurrentCode { get { return (ScInfo.Comb); } }
    /// <summary>The code the definition holds for this geometry: its own when the geometry fits.</summary>
    public string CorrectCode { get { return (ValidTopology ? ScInfo.Comb : null); } }

    public bool IsPolygon { get { return (Polygon != null); } }
    public double Area { get { return (IsPolygon ? Polygon.Area : 0.0); } }
    public double AreaReal { get { return (IsPolygon ? Polygon.AreaReal : 0.0); } }
    public double IslArea { get { return (Area - AreaReal); } }
    public double IslFlaeche { get { return (IslArea); } }
    public double Length { get { return (Polyline != null ? Polyline.Length : 0.0); } }
    public int NumberVertices { get { return (Polyline != null ? Polyline.NumberOfVertices : 0); } }
    public int NumberIslands { get { return (IsPolygon ? Polygon.NumberOfIslands : 0); } }
    public int NumberIdentical { get { return (IsPolygon ? Polygon.NumberOfIdentical : 0); } }

    public bool IsExclude { get { return (IsPolygon && Polygon.OvlType == 3); } }
    public bool IsNegativeArea { get { return (IsPolygon && AreaReal < 0.0); } }
    /// <summary>A polyline whose definition asks for a polygon.</summary>
    public bool IsOpenPolygon { get { return (Geometry is ScStatPolyline && !IsPolygon && ScInfo.GeomDef == GeometryType.Polygon); } }
    public bool IsTwoVertexPolygon { get { return (IsPolygon && NumberVertices <= 2); } }
    public bool IsTooSmall { get { return (IsPolygon && Area < MinArea); } }
    public bool IsTooShort { get { return (Polyline != null && !IsPolygon && Length < MinLength); } }
    public bool HasPolygonErrors { get { return (IsPolygon && Polygon.NumberOfErrors > 0); } }
    public bool ValidPolygon { get { return (!IsPolygon || (Polygon.NumberOfErrors == 0 && NumberVertices > 2)); } }
    /// <summary>
    /// The geometry is what the definition asks for: an area (or area presentation) a polygon, a
    /// line a polyline, a symbol, point or text a point. Folders and unknown codes ask for nothing.
    /// </summary>
    public bool ValidTopology
    {
      get
      {
        switch (ScInfo.IsValid ? ScInfo.GeomDef : GeometryType.Folder) {
          case GeometryType.Polygon: case GeometryType.FPO: return (Geometry.Type == GeometryType.Polygon);
          case GeometryType.Polyline: case GeometryType.LPO: case GeometryType.LT: return (Geometry.Type == GeometryType.Polyline);
          case GeometryType.Block: case GeometryType.PPO: case GeometryType.PT: case GeometryType.NS: case GeometryType.Point: return (Geometry.Type == GeometryType.Point);
          default: return (true);
        }
      }
    }
    /// <summary>Identical polygons count as errors unless one of them is an overlay.</summary>
    public bool HasIdenticWitouthOverlay { get { return (NumberIdentical > 0 && Polygon.OvlType != 1); } }
    public bool IsSubtractFromIsland { get { return (IsPolygon && (Polygon.OvlType == -1 || Polygon.OvlType == 0 || Polygon.OvlType == 2)); } }
    public bool IsSubtractFromOverlay { get { return (IsPolygon && Polygon.OvlType >= 1); } }
    public bool ReadyForIslands { get { return (IsPolygon && ScInfo.IsValid && ValidPolygon); } }

    public string TextArea { get { return (IsPolygon ? Area.ToString("0.000") : ""); } }
    public string TextAreaReal { get { return (IsPolygon ? AreaReal.ToString("0.000") : ""); } }
    public string TextLength { get { return (Polyline != null ? Length.ToString("0.000") : ""); } }
    public string TextNumberVertices { get { return (Polyline != null ? NumberVertices.ToString() : ""); } }
    public string TextNumberIslands { get { return (IsPolygon ? NumberIslands.ToString() : ""); } }
    public string TextNumberIdentical { get { return (IsPolygon ? NumberIdentical.ToString() : ""); } }
    public string TextIslands { get { return (IsPolygon ? Polygon.ListOfIslands.Trim() : ""); } }
    public string TextIdentical { get { return (IsPolygon ? Polygon.ListOfIdentical.Trim() : ""); } }
    public string TextOvlType { get { return (IsPolygon ? Polygon.TextIslandType : ""); } }
    public string TextValidPolygon { get { return (IsPolygon ? Polygon.TextValidPolygon : ""); } }
    public string TextBlockName { get { return (Geometry.BlockName); } }
    public string TextGeomTypeIs { get { return (GeometryTypeReader.DisplayName(Geometry.Type)); } }
    public string TextGeomTypeHasToBe { get { return (ScInfo.IsValid ? GeometryTypeReader.DisplayName(ScInfo.GeomDef) : ""); } }

    public string TextImageKey
    {
      get
      {
        if (!ScInfo.IsValid) return ("Unknown");
        switch (Geometry.Type) {
          case GeometryType.Polygon: return ("Polygon");
          case GeometryType.Polyline: return ("Polyline");
          case GeometryType.Point: return ("Point");
          default: return ("Geometry");
        }
      }
    }

    /// <summary>
    /// Reads the geometry again, and with doErrors the polygon check too.
    /// </summary>
    public void Update(bool doGeometry, bool doErrors)
    {
      Transaction oTr = Geometry.ObjectId.Database.TransactionManager.TopTransaction;
      Entity oEnt = (Entity)oTr.GetObject(Geometry.ObjectId, OpenMode.ForRead);
      if (doGeometry) Geometry = ScStatGeometry.Create(oEnt);
      if (doErrors && IsPolygon) Polygon.Update((Curve)oEnt);
    }

    /// <summary>Removes doubled vertices of the polygon.</summary>
    public void CleanPolygon()
    {
      Polyline oPoly = Geometry.ObjectId.GetObject(OpenMode.ForWrite) as Polyline;
      if (oPoly == null) return;
      for (int i = oPoly.NumberOfVertices - 1; i > 0; i--)
        if (oPoly.GetPoint2dAt(i).GetDistanceTo(oPoly.GetPoint2dAt(i - 1)) < 1e-8) oPoly.RemoveVertexAt(i);
      if (oPoly.Closed && oPoly.NumberOfVertices > 1 && oPoly.GetPoint2dAt(0).GetDistanceTo(oPoly.GetPoint2dAt(oPoly.NumberOfVertices - 1)) < 1e-8)
        oPoly.RemoveVertexAt(oPoly.NumberOfVertices - 1);
    }

    public void CloseObject()
    {
      Entity oEnt = (Entity)Geometry.ObjectId.GetObject(OpenMode.ForRead);
      ScStatGeometry.SetClosed(oEnt.Database.TransactionManager.TopTransaction, oEnt, this);
    }

    /// <summary>Erases the object from the drawing and from the statistic.</summary>
    public void Delete()
    {
      Transaction oTr = Geometry.ObjectId.Database.TransactionManager.TopTransaction;
      Objects.Erase(oTr, Geometry.ObjectId);
      StatisticPalette.CurrentStatistic?.Remove(Geometry.ObjectId, oTr);
    }
  }
}
