using System;

using Autodesk.AutoCAD.DatabaseServices;

using braraVia.AutoCAD;
using braraVia.SelraTix;

namespace braraVia.Analyse
{
  /// <summary>
  /// The geometry part of a statistic entry: what the entity is, where it lies and how it looks.
  /// The values are read once from the entity; the Set methods change the entity and the values.
  /// </summary>
  public class ScStatGeometry
  {
    protected GeometryType _Type = GeometryType.Unknown;

    public ObjectId ObjectId { get; private set; }
    public string Handle { get; private set; }
    public string Layer { get; private set; }
    public string Layout { get; private set; }
    public string ObjName { get; private set; }
    public string BlockName { get; private set; }
    public string SpecialTypus { get; private set; }
    public bool Visible { get; private set; }
    public GeometryType Type { get { return (_Type); } }
    public string TextVisible { get { return (Visible ? "ja" : "nein"); } }

    public ScStatGeometry(Entity oEnt)
    {
      ObjectId = oEnt.ObjectId;
      Handle = oEnt.Handle.Value.ToString("X");
      Layer = oEnt.Layer;
      Visible = oEnt.Visible;
      ObjName = oEnt.GetRXClass().Name;
      BlockName = (oEnt is BlockReference oRef) ? oRef.Name : "";
      Transaction oTr = oEnt.Database.TransactionManager.TopTransaction;
      Layout = Objects.DrawnOnLayout(oTr, oEnt);
      // The special name is an extra read; without ReadSonder it stays empty.
      SpecialTypus = Statistic.ReadSonder ? (LData.SpecialTypeGet(oTr, oEnt) ?? "") : "";
    }

    /// <summary>
    /// Builds the statistic geometry that fits the entity: closed curves become polygons, open
    /// curves polylines, solids 3D bodies and everything else points.
    /// </summary>
    public static ScStatGeometry Create(Entity oEnt)
    {
      if (oEnt is Curve oCurve && !(oEnt is Line) && !(oEnt is Arc))
        return (oCurve.Closed ? new ScStatPolygon(oEnt) : new ScStatPolyline(oEnt));
      else if (oEnt is Solid3d)
        return (new ScStat3dBody(oEnt));
      else if (oEnt is Line || oEnt is Arc)
        return (new ScStatPolyline(oEnt));
      return (new ScStatPoint(oEnt));
    }

    public bool SetTypus(Transaction _tr, Entity oEnt, string strText)
    {
      LData.SpecialTypeSet(oEnt.Handle.Value.ToString("X"), strText);
      SpecialTypus = strText ?? "";
      return (true);
    }

    public bool SetLayer(Transaction _tr, Entity oEnt, string strLayer)
    {
      LayerTable oLayers = (LayerTable)_tr.GetObject(oEnt.Database.LayerTableId, OpenMode.ForRead);
      if (!oLayers.Has(strLayer)) return (false);
      if (!oEnt.IsWriteEnabled) oEnt.UpgradeOpen();
      oEnt.Layer = strLayer;
      Layer = strLayer;
      return (true);
    }

    public bool SetVisible(Transaction _tr, Entity oEnt)
    {
      if (oEnt.Visible) return (false);
      if (!oEnt.IsWriteEnabled) oEnt.UpgradeOpen();
      oEnt.Visible = true;
      Visible = true;
      return (true);
    }

    /// <summary>
    /// Closes an open polyline and turns its statistic entry into a polygon.
    /// </summary>
    public static bool SetClosed(Transaction _tr, Entity oEnt, ScStatisticObj oObj)
    {
      if (!(oEnt is Curve oCurve) || oCurve.Closed) return (false);
      if (!oEnt.IsWriteEnabled) oEnt.UpgradeOpen();
      oCurve.Closed = true;
      oObj.Geometry = new ScStatPolygon(oEnt);
      return (true);
    }
  }

  /// <summary>
  /// A 3D solid of the product. Distributing it to a profile builds an inside body, an outline
  /// and a height line in the profile's colour.
  /// </summary>
  public class ScStat3dBody : ScStatGeometry
  {
    public Entity EntityInside { get; private set; }
    public Entity EntityBoundary { get; private set; }
    public Entity EntityZ { get; private set; }
    Autodesk.AutoCAD.Colors.Color _Color;

    public ScStat3dBody(Entity oEnt) : base(oEnt)
    {
      _Type = GeometryType.Block;
    }

    public void SetProfColor(Transaction _tr, Entity oEnt)
    {
      _Color = oEnt.Color;
      EntityInside = (Entity)oEnt.Clone();
      Extents3d oExt = oEnt.GeometricExtents;
      Polyline oOutline = new Polyline();
      oOutline.AddVertexAt(0, new Autodesk.AutoCAD.Geometry.Point2d(oExt.MinPoint.X, oExt.MinPoint.Y), 0, 0, 0);
      oOutline.AddVertexAt(1, new Autodesk.AutoCAD.Geometry.Point2d(oExt.MaxPoint.X, oExt.MinPoint.Y), 0, 0, 0);
      oOutline.AddVertexAt(2, new Autodesk.AutoCAD.Geometry.Point2d(oExt.MaxPoint.X, oExt.MaxPoint.Y), 0, 0, 0);
      oOutline.AddVertexAt(3, new Autodesk.AutoCAD.Geometry.Point2d(oExt.MinPoint.X, oExt.MaxPoint.Y), 0, 0, 0);
      oOutline.Closed = true;
      EntityBoundary = oOutline;
      EntityZ = (oExt.MaxPoint.Z > oExt.MinPoint.Z) ? new Line(oExt.MinPoint, new Autodesk.AutoCAD.Geometry.Point3d(oExt.MinPoint.X, oExt.MinPoint.Y, oExt.MaxPoint.Z)) : null;
    }

    /// <summary>The new entities take the solid's colour and the profile in their XData.</summary>
    public void SetProfile(Transaction _tr, string strProfile)
    {
      EED.RegApp("SelraTix_OP");
      foreach (Entity oEnt in new[] { EntityInside, EntityBoundary, EntityZ }) {
        if (oEnt == null) continue;
        oEnt.Color = _Color;
        oEnt.XData = new ResultBuffer(new TypedValue(1001, "SelraTix_OP"), new TypedValue(1000, strProfile));
      }
    }
  }
}
