/*
 * Builds AutoCAD selection filters as arrays of DXF group code and value pairs, whose entries are
 * ANDed. Each property returns a new array on every get. The -3 entry followed by the application
 * name keeps only objects that carry XData of that application.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.SelraTix;

/// <summary>
/// Selection filters for coded objects. Each marks the objects through the XData of the SelraTix_NT
/// application.
/// </summary>
public static class Filter
{
  public static TypedValue[] AllScObj
  {
    get => [new(-3), new((int)DxfCode.ExtendedDataRegAppName, "SelraTix_NT")];
  }

  public static TypedValue[] AllScObjOfModelSpace
  {
    // The layout name entry keeps only model space entities.
    get => [new((int)DxfCode.LayoutName, "Model"), new(-3), new((int)DxfCode.ExtendedDataRegAppName, "SelraTix_NT")];
  }

  public static TypedValue[] AllScBlocks
  {
    get => [new(0, "INSERT"), new(-3), new((int)DxfCode.ExtendedDataRegAppName, "SelraTix_NT")];
  }

  public static TypedValue[] AllScPoints
  {
    // The OR group accepts block references or points, and the XData condition after it applies to
    // both.
    get => [
      new((int)DxfCode.Operator, "<OR"),
      new(0, "INSERT"),
      new(0, "POINT"),
      new((int)DxfCode.Operator, "OR>"),
      new(-3),
      new((int)DxfCode.ExtendedDataRegAppName, "SelraTix_NT")
    ];
  }

  public static TypedValue[] AllScPolygonsOfModelspace
  {
    get
    {
      // The XData pair is appended after all polygon conditions, so it must hold in addition to
      // them.
      var lstFilter = new List<TypedValue>(AllPolygonsOfModelspace);
      lstFilter.AddRange(
        new TypedValue[] { new(-3), new((int)DxfCode.ExtendedDataRegAppName, "SelraTix_NT") }
      );
      return lstFilter.ToArray();
    }
  }

  public static TypedValue[] AllPolygonsOfModelspace
  {
    // Group 70 holds bit flags. Each NOT around a bitwise &= test drops polylines with that bit
    // set. The final &= 1 requires the closed bit for both polyline kinds.
    get => [
      new((int)DxfCode.LayoutName, "Model"),
      // geschlossene Polylinien, auch "Bikodierte Flächen" (ehemalige Symbole)
      new((int)DxfCode.Operator, "<OR"),
      new(0, "LWPOLYLINE"),
      // 2D-Polylinien: geschlossen und keine PolyMesh
      new((int)DxfCode.Operator, "<AND"),
      new(0, "POLYLINE"),
      new((int)DxfCode.Operator, "<NOT"),
      new((int)DxfCode.Operator, "&="),
      new(70, 8),
      new((int)DxfCode.Operator, "NOT>"),
      new((int)DxfCode.Operator, "<NOT"),
      new((int)DxfCode.Operator, "&="),
      new(70, 16),
      new((int)DxfCode.Operator, "NOT>"),
      new((int)DxfCode.Operator, "<NOT"),
      new((int)DxfCode.Operator, "&="),
      new(70, 32),
      new((int)DxfCode.Operator, "NOT>"),
      new((int)DxfCode.Operator, "<NOT"),
      new((int)DxfCode.Operator, "&="),
      new(70, 64),
      new((int)DxfCode.Operator, "NOT>"),
      new((int)DxfCode.Operator, "AND>"),
      new((int)DxfCode.Operator, "OR>"),
      // geschlossen
      new((int)DxfCode.Operator, "&="),
      new(70, 1)
    ];
  }
}
