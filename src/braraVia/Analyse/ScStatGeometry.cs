/*
 * Three classes derived from ScStatGeometry record statistics about one drawing entity when they
 * are constructed, and each sets its geometry type after the base constructor runs. The polyline
 * class reads the closed flag, full length and vertex count from the entity as a Curve. The
 * polygon class builds on the polyline and adds an overlay type, island data and an error count.
 * Its island data starts with the curve area and no islands, and is later replaced through
 * Update(IslandData). The error count is filled at construction only while Statistic.ReadErrors is
 * set; otherwise it is filled by a later Update(Curve).
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using braraVia.Common;
using braraVia.SelraTix;
using braraVia.AutoCAD;

namespace braraVia.Analyse
{
  public class ScStatPoint : ScStatGeometry
  {
    public ScStatPoint(Entity oEnt) : base(oEnt)
    {
      _Type = GeometryType.POINTOBJ;
    }
  }

  public class ScStatPolyline : ScStatGeometry
  {
    private bool _Closed = false;
    private double _Length = 0.0;
    private int _NumberOfVertices = 0;

    public bool Closed
    {
      get { return(_Closed); }
    }
    public double Length
    {
      get { return(_Length); }
    }
    public int NumberOfVertices
    {
      get { return(_NumberOfVertices); }
    }

    public ScStatPolyline(Entity oEnt) : base(oEnt)
    {
      // The entity must be a Curve; for any other entity the cast yields null and the next line
      // throws.
      Curve oCurve = (oEnt as Curve);
      _Closed = oCurve.Closed;
      // The distance from the start to EndParam is the length along the whole curve.
      _Length = oCurve.GetDistanceAtParameter(oCurve.EndParam);
      _NumberOfVertices = Pline.NumberOfVertices(oEnt as Curve);

      // ScStatPolygon overwrites this type again after this constructor has finished.
      _Type = GeometryType.POLYLINEOBJ;
    }
  }

  public class ScStatPolygon : ScStatPolyline
  {
    private int _NumberOfErrors = 0;
    private int _OvlType = 0;
    private IslandData _Islands;

    public double Area
    {
      get { return(_Islands.AreaGeometry); }
    }
    public double AreaReal
    {
      get { return(_Islands.Area); }
    }
    public int NumberOfIslands
    {
      get { return(_Islands.Islands != null ? _Islands.Islands.Count : 0); }
    }
    public int NumberOfIdentical
    {
      get { return(_Islands.Identic != null ? _Islands.Identic.Count : 0); }
    }
    public int NumberOfErrors
    {
      get { return(_NumberOfErrors); }
    }
    public string ListOfIslands
    {
      get
      {
        string sRet = "";
        // Handles are joined as hex, each followed by a space, so handles 0x2A3 and 0x1F give "2A3
        // 1F ". The result is an empty string when there are no islands.
        if ((_Islands.Islands != null) && (_Islands.Islands.Count > 0)) {
          foreach (ObjectId oObj in _Islands.Islands)
            sRet += oObj.Handle.Value.ToString("X") + " ";
        }
        return (sRet);
      }
    }
    public string ListOfIdentical
    {
      get
      {
        string sRet = "";
        if ((_Islands.Identic != null) && (_Islands.Identic.Count > 0)) {
          foreach (ObjectId oObj in _Islands.Identic)
            sRet += oObj.Handle.Value.ToString("X") + " ";
        }
        return (sRet);
      }
    }
    public int OvlType
    {
      get { return(_OvlType); }
    }
    public string TextIslandType
    {
      get { return (_Type == GeometryType.POLYGONOBJ ? ScObj.GetOvlText(_OvlType) : ""); }
    }
    public string TextValidPolygon
    {
      get {
        // Errors win first. If there are none, Statistic.ReadErrors is read at call time to choose
        // between "not checked" and "valid".
        if (_NumberOfErrors > 0)
          return (_NumberOfErrors.ToString() + " Fehler");
        else if (!Statistic.ReadErrors)
          return ("nicht geprüft");
        else
          return ("gültig");
      }
    }

    public ScStatPolygon(Entity oEnt) : base(oEnt)
    {
      _Type = GeometryType.POLYGONOBJ;
      _OvlType = ScObj.GetOvlType(oEnt);
      // The curve area and 0.0 island area stay in place until UpdateIslands supplies the computed
      // IslandData.
      _Islands = new IslandData((oEnt as Curve).Area, 0.0);

      if (Statistic.ReadErrors) Update((oEnt as Curve), false);
    }

    public void Update(IslandData oData)
    {
      _Islands = oData;
    }

    public void Update(Curve oCurve, bool doHighlight = false)
    {
      // With highlighting, the count comes from adding error markers built from the Statistic
      // block definitions. Without it, PlineErrorData counts the errors and adds no markers.
      if (doHighlight) _NumberOfErrors = PlineErrorMarkerCollection.Add(oCurve, Statistic.BlockDefCrosses, Statistic.BlockDefDoubles).NumberOfErrors;
      else _NumberOfErrors = new PlineErrorData(oCurve).NumberOfErrors;
    }
  }
}
