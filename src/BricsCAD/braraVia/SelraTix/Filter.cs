/*
 * Static properties that each build a new TypedValue array for a SelectionFilter, so callers may
 * change the array they receive. Top-level entries are combined with AND. The "<OR"/"OR>",
 * "<AND"/"AND>" and "<NOT"/"NOT>" pairs group conditions. An XDataStart entry followed by an
 * application name restricts the match to entities that carry xdata for that application.
 * AllScPolygonsOfModelspace reuses AllPolygonsOfModelspace and appends the xdata test.
 */
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;

namespace braraVia.SelraTix
{
  /// <summary>
  /// Selection filter arrays for the add-in's objects, which are recognised by "SelraTix_NT" xdata.
  /// </summary>
  public static class Filter
  {
    /// <summary>
    /// There is no layout or type test, so objects in any space match.
    /// </summary>
    public static TypedValue[] AllScObj
    {
      get
      {
	      TypedValue[]	aoFilter	= new TypedValue[] {
 	        new TypedValue (	(int) DxfCode.XDataStart),
          new TypedValue (	(int) DxfCode.ExtendedDataRegAppName, "SelraTix_NT") };

    	  return aoFilter;
      }
    }

    public static TypedValue[] AllScObjOfModelSpace
    {
      get
      {
	      TypedValue[]	aoFilter	= new TypedValue[] {
          new TypedValue (	(int) DxfCode.LayoutName, "Model"),
 	        new TypedValue (	(int) DxfCode.XDataStart),
          new TypedValue (	(int) DxfCode.ExtendedDataRegAppName, "SelraTix_NT") };

    	  return aoFilter;
      }
    }

    /// <summary>
    /// Matches block references in any layout.
    /// </summary>
    public static TypedValue[] AllScBlocks
    {
      get
      {
	      TypedValue[]	aoFilter	= new TypedValue[] {
          new TypedValue (	(int) DxfCode.Start, "INSERT"),
 	        new TypedValue (	(int) DxfCode.XDataStart),
          new TypedValue (	(int) DxfCode.ExtendedDataRegAppName, "SelraTix_NT") };

      	return aoFilter;
      }
    }

    /// <summary>
    /// Blocks or points carrying "SelraTix_NT" xdata. The OR covers only the entity type.
    /// </summary>
    public static TypedValue[] AllScPoints
    {
      get
      {
        TypedValue[]  aoFilter  = new TypedValue[] {
          new TypedValue (	(int) DxfCode.Operator, "<OR"),
            new TypedValue ((int) DxfCode.Start, "INSERT"),
            new TypedValue ((int) DxfCode.Start, "POINT"),
          new TypedValue (	(int) DxfCode.Operator, "OR>"),
 	        new TypedValue (	(int) DxfCode.XDataStart),
          new TypedValue (	(int) DxfCode.ExtendedDataRegAppName, "SelraTix_NT") };

    	  return aoFilter;
      }
    }

    public static TypedValue[] AllScPolygonsOfModelspace
    {
      get
      {
        // A copy of the base filter is extended, so the appended xdata test is ANDed with the
        // whole polygon condition, including the closed-flag test.
        var           aoFilter = new List<TypedValue> (AllPolygonsOfModelspace);
        aoFilter.AddRange (new TypedValue[] {
 	        new TypedValue ((int) DxfCode.XDataStart),
          new TypedValue ((int) DxfCode.ExtendedDataRegAppName, "SelraTix_NT") });

        return aoFilter.ToArray ();
      }
    }

    public static TypedValue[] AllPolygonsOfModelspace
    {
      get
      {
        // Matches closed polygons in model space. A candidate is either a lightweight polyline or
        // an old-style POLYLINE with none of the group 70 bits 8, 16, 32 and 64 set, which by DXF
        // excludes 3D polylines, polygon meshes and polyface meshes. The trailing "&=" 1 test
        // stands outside the OR, so both kinds must have the closed bit set.
        TypedValue[]  aoFilter  = new TypedValue[] {
          new TypedValue ((int) DxfCode.LayoutName, "Model"),
          new TypedValue (	(int) DxfCode.Operator, "<OR"),
          new TypedValue ((int) DxfCode.Start, "LWPOLYLINE"),
          new TypedValue ((int) DxfCode.Operator, "<AND"),
            new TypedValue ((int) DxfCode.Start, "POLYLINE"),
            new TypedValue (	(int) DxfCode.Operator, "<NOT"),
            new TypedValue (	(int) DxfCode.Operator, "&="),
            new TypedValue ((int) DxfCode.Int16, 8),
            new TypedValue ((int) DxfCode.Operator, "NOT>"),
            new TypedValue (	(int) DxfCode.Operator, "<NOT"),
            new TypedValue (	(int) DxfCode.Operator, "&="),
            new TypedValue ((int) DxfCode.Int16, 16),
            new TypedValue (	(int) DxfCode.Operator, "NOT>"),
            new TypedValue (	(int) DxfCode.Operator, "<NOT"),
            new TypedValue (	(int) DxfCode.Operator, "&="),
            new TypedValue ((int) DxfCode.Int16, 32),
            new TypedValue (	(int) DxfCode.Operator, "NOT>"),
            new TypedValue (	(int) DxfCode.Operator, "<NOT"),
            new TypedValue (	(int) DxfCode.Operator, "&="),
            new TypedValue ((int) DxfCode.Int16, 64),
            new TypedValue (	(int) DxfCode.Operator, "NOT>"),
          new TypedValue ((int) DxfCode.Operator, "AND>"),
          new TypedValue ((int) DxfCode.Operator, "OR>"),
          new TypedValue (	(int) DxfCode.Operator, "&="),
          new TypedValue ((int) DxfCode.Int16, 1) };

        return aoFilter;
      }
    }
  }
}
