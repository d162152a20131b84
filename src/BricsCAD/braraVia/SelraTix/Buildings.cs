/*
 * Finds building objects in the current drawing and lets the user pick one on screen. A building
 * is either a model space point whose "SC_KOOR" xdata lists outline corners or a closed
 * lightweight polyline, both carrying "SelraTix_NT" xdata. Selection filters find the candidates
 * and IsBuilding confirms them. GetBasePoints, GetBasePolygon and GetBaseAsTransient turn either
 * form into an outline polyline that is not in the database. SelectOnScreen draws these outlines
 * as transients and, while the editor waits for a point, a point monitor highlights the outline
 * nearest the cursor; afterwards it removes the transients and restores the layer and snap state
 * it changed.
 */
using System;
using System.ComponentModel;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.Runtime;

using ApplicationX  = Bricscad.ApplicationServices.Application;
using Docs          = braraVia.AutoCAD.Docs;
using EED           = braraVia.AutoCAD.EED;
using Pline         = braraVia.AutoCAD.Pline;
using PlineSegmentCollection = braraVia.AutoCAD.PlineSegmentCollection;
using View          = braraVia.AutoCAD.View;
using TransactionHelper = braraVia.AutoCAD.TransactionHelper;
using TransactionHandler = braraVia.AutoCAD.TransactionHandler;

namespace braraVia.SelraTix
{
  using System.Collections.Generic;
  using System.Linq;

  public static class Buildings
  {
    /// <summary>
    /// Pairs a building entity with the transient outline drawn for it and the type text shown in
    /// the tooltip. The default value, with Building null, means that no building is highlighted.
    /// Because this is a struct, copies share the same entity references, and Dispose sets the
    /// fields to null only on the copy it runs on.
    /// </summary>
    private struct BuildingBase
    {
      public Entity       Building;
      public Polyline     Base;
      private readonly string _Type;

      public bool                             IsNull            =>  Building == null;
      public string                           Type              =>  _Type;

      #region Konstruktor & Destruktor
      public BuildingBase (Entity oBuilding, Polyline oBase)
      {
        Building    = oBuilding;
        Base        = oBase;
        // BuildingTypeGet ignores the handle and returns the same text for every building, so
        // every tooltip shows that text.
        _Type       = BuildingTypeGet (Building.Handle.Value.ToString ("X"));
      }

      public void Dispose ()
      {
        // SelectOnScreen calls this only after erasing the outline transient, so the transient
        // manager no longer draws an outline that has been disposed.
        Base.Dispose ();
        Base        = null;
        Building.Dispose ();
        Building    = null;
      }
      #endregion Konstruktor & Destruktor

      public double GetDistanceTo (Point3d ptPoint)
      {
        // Distance from the point to the nearest point on the outline, without extending its
        // segments.
        double nDistance  = Base.GetClosestPointTo (ptPoint, false).DistanceTo (ptPoint);

        // Points inside the outline get 0.1 taken off, so the containing building wins a tie. A
        // cursor inside A and 2.0 from A's edge, which is also 2.0 from B's edge, scores 1.9 for A
        // and 2.0 for B.
        return Pline.Contains (Base, ptPoint) ? nDistance - 0.1 : nDistance;
      }
    }

    /// <summary>
    /// Runs a select-all with BuildingsFilter inside a transaction and keeps only the ids whose
    /// entity passes IsBuilding, which adds the ScObj.HasCode test that the filter cannot express.
    /// Returns an empty collection when nothing matches or the selection fails.
    /// </summary>
    private static ObjectIdCollection GetExistingBuildings ()
    {
      var lstIds    = new ObjectIdCollection ();

      TransactionHelper.Run (delegate (Transaction _tr)
      {
        PromptSelectionResult oSelectionResult  = Docs.CurrentEd.SelectAll (new SelectionFilter (BuildingsFilter));

        if (oSelectionResult.Status == PromptStatus.OK &&
            oSelectionResult.Status != PromptStatus.None &&
            oSelectionResult.Value != null && 
            oSelectionResult.Value.Count > 0)
        {
          foreach (ObjectId oId in oSelectionResult.Value.GetObjectIds ())
          {
            Entity oEnt = _tr.GetObject (oId, OpenMode.ForRead) as Entity;

            if (oEnt != null && IsBuilding (oEnt)) lstIds.Add (oId);
          }
        }
      });

      return lstIds;
    }

    /// <summary>
    /// Model space points carrying both "SelraTix_NT" and "SC_KOOR" xdata; the second group holds
    /// the outline coordinates read by GetBasePoints.
    /// </summary>
    public static TypedValue[]          BuildingsAsPointFilter
    {
      get
      {
        TypedValue[]  aoFilter  = new TypedValue[] {
          new TypedValue ((int) DxfCode.LayoutName, "Model"),
          new TypedValue ((int) DxfCode.Start, "POINT"),
          new TypedValue ((int) DxfCode.XDataStart),
          new TypedValue ((int) DxfCode.ExtendedDataRegAppName, "SelraTix_NT"),
          new TypedValue ((int) DxfCode.XDataStart),
          new TypedValue ((int) DxfCode.ExtendedDataRegAppName, "SC_KOOR") };

        return aoFilter;
      }
    }

    /// <summary>
    /// Model space lightweight polylines whose group 70 flag has bit 1 (closed) set and that carry
    /// "SelraTix_NT" xdata.
    /// </summary>
    public static TypedValue[]          BuildingsAsPlineFilter
    {
    	get
    	{
        TypedValue[]  aoFilter  = new TypedValue[] {
          new TypedValue ((int) DxfCode.LayoutName, "Model"),
          new TypedValue ((int) DxfCode.Start, "LWPOLYLINE"),
          new TypedValue ((int) DxfCode.Operator, "&="),
          new TypedValue ((int) DxfCode.Int16, 1),
          new TypedValue ((int) DxfCode.XDataStart),
          new TypedValue ((int) DxfCode.ExtendedDataRegAppName, "SelraTix_NT") };

        return aoFilter;
      }
    }

    /// <summary>
    /// Union of the two building filters. The shared "SelraTix_NT" xdata test stays outside the OR,
    /// so it applies to both branches.
    /// </summary>
    public static TypedValue[]          BuildingsFilter
    {
    	get
    	{
        TypedValue[]  aoFilter  = new TypedValue[] {
          new TypedValue ((int) DxfCode.LayoutName, "Model"),
          new TypedValue ((int) DxfCode.XDataStart),
          new TypedValue ((int) DxfCode.ExtendedDataRegAppName, "SelraTix_NT"),
          new TypedValue ((int) DxfCode.Operator, "<OR"),
            new TypedValue ((int) DxfCode.Operator, "<AND"),
              new TypedValue ((int) DxfCode.Start, "POINT"),
              new TypedValue ((int) DxfCode.XDataStart),
              new TypedValue ((int) DxfCode.ExtendedDataRegAppName, "SC_KOOR"),
            new TypedValue ((int) DxfCode.Operator, "AND>"),
            new TypedValue ((int) DxfCode.Operator, "<AND"),
              new TypedValue ((int) DxfCode.Start, "LWPOLYLINE"),
              new TypedValue ((int) DxfCode.Operator, "&="),
              new TypedValue ((int) DxfCode.Int16, 1),
            new TypedValue ((int) DxfCode.Operator, "AND>"),
          new TypedValue ((int) DxfCode.Operator, "OR>") };

        return aoFilter;
      }
    }

    /// <summary>
    /// Returns the same text for any handle and never returns null, so the type test in IsBuilding
    /// is always met. strHandle is not read.
    /// </summary>
    public static        string           BuildingTypeGet (string strHandle)
    {
      return "Gebäude";
    }

    /// <summary>
    /// Like BuildingTypeGet, this returns the constant text and reads neither argument.
    /// </summary>
    public static string                  BuildingTypeSet (string strHandle, string strNewText = null)
    {
    	return "Gebäude";
    } 

    /// <summary>
    /// Runs the selection again on every read, so each access scans the whole drawing and reflects
    /// the drawing as it is at that moment.
    /// </summary>
    public static ObjectIdCollection      ExistingBuildings          => GetExistingBuildings ();

    /// <summary>
    /// Builds the outline as a new polyline that is not added to the database. Returns null when
    /// the segment collection is empty.
    /// </summary>
    public static Polyline                GetBaseAsTransient (Entity oBaseObj)
    {
      var oSegments = GetBasePolygon (oBaseObj);

      return oSegments.Empty ? null : oSegments.Create ();
    }

    /// <summary>
    /// Reads the outline corners: for a DBPoint from its "SC_KOOR" xdata, and for a Polyline from
    /// its vertices. Returns null for any other type and for a point without that xdata. The type
    /// tests are exact, so subclasses of either type also give null.
    /// </summary>
    public static List<Point3d>           GetBasePoints (Entity oBaseObj)
    {
      List<Point3d> oBasePoints = null;

      if (oBaseObj.GetType () == typeof (DBPoint))
      {
        DBPoint      oPoint = oBaseObj as DBPoint;

        if (EED.HasEED (oPoint, "SC_KOOR"))
        {
          var oBaseAsResbuf  =  oPoint.GetXDataForApplication ("SC_KOOR");

          // Keeps only the world-coordinate entries (group 1011) of the xdata, each already a
          // Point3d, in their stored order. All other values in the group are dropped.
          oBasePoints        =  oBaseAsResbuf.AsArray ().Cast<TypedValue> ().Where (oVal => oVal.TypeCode == (short) DxfCode.ExtendedDataWorldXCoordinate).Select (oVal => (Point3d) oVal.Value).ToList ();
        }

        if (oBasePoints != null && oBasePoints.Count > 0)
        {
          // Only the first corner is flattened to Z 0. The other corners keep their stored Z.
          if (oBasePoints [0].Z != 0.0)
            oBasePoints [0] = new Point3d (oBasePoints [0].X, oBasePoints [0].Y, 0.0);

          // A closing corner that repeats the first is dropped, because GetBasePolygon closes the
          // outline itself. For example, the corners A,B,C,A become A,B,C.
          if (oBasePoints [0].IsEqualTo (oBasePoints [oBasePoints.Count - 1]))
            oBasePoints.RemoveAt (oBasePoints.Count - 1);
        }
      }
      else if (oBaseObj.GetType () == typeof (Polyline))
      {
        Polyline oPolygon       = oBaseObj as Polyline;
        int      nVerticesCount = oPolygon.NumberOfVertices;

        oBasePoints = new List<Point3d> ();

        // Vertices are read in order as 3D points. Bulges are not kept in this list.
        for (int nIndex = 0; nIndex < nVerticesCount; ++nIndex)
        {
          oBasePoints.Add (oPolygon.GetPoint3dAt (nIndex));
        }
      }

      return oBasePoints;
    }

    /// <summary>
    /// Builds the segment collection from the corner list for a point, or directly from the
    /// polyline, and then closes it so the last corner joins the first.
    /// </summary>
    public static PlineSegmentCollection  GetBasePolygon (Entity oBaseObj)
    {
      PlineSegmentCollection  oBasePolygon  = null;

      if (oBaseObj is DBPoint)
        oBasePolygon = new PlineSegmentCollection (GetBasePoints (oBaseObj));
      else if (oBaseObj is Polyline)
        oBasePolygon = new PlineSegmentCollection (oBaseObj as Polyline);

      oBasePolygon.Close ();

      return oBasePolygon;
    }

    /// <summary>
    /// A building must be a DBPoint or a Polyline, have a type text and pass ScObj.HasCode. Unlike
    /// GetBasePoints, these are "is" tests, so subclasses pass.
    /// </summary>
    public static bool IsBuilding (Entity oEnt)
    {
      return (oEnt is DBPoint || oEnt is Polyline) && BuildingTypeGet (oEnt.Handle.Value.ToString ("X")) != null && ScObj.HasCode (oEnt);
    }
    
    /// <summary>
    /// Lets the user pick a building by moving the cursor. The nearest outline is highlighted, and
    /// its building's ObjectId is returned when a point is entered. Returns ObjectId.Null when
    /// there are no buildings, when no outline was highlighted, when the prompt ends with another
    /// status or when a Teigha exception is raised. All steps, including the layer changes, run
    /// inside the single transaction given by TransactionHelper.Run.
    /// </summary>
    public static ObjectId                SelectOnScreen (string sPrompt = "")
    {
      ObjectId       nBuilding  = ObjectId.Null;

      TransactionHelper.Run (delegate (Transaction _tr)
      {
        BuildingBase          oCurrent;
        List<BuildingBase>    lstBuildings    = new List<BuildingBase> ();

        // The default value marks that nothing is highlighted yet. The point monitor lambda
        // captures this variable and reassigns it.
        oCurrent = new BuildingBase ();

        PromptSelectionResult oSelectionResult = Docs.CurrentEd.SelectAll (new SelectionFilter (BuildingsFilter));
        Document              oDoc             = Docs.CurrentDoc;
        Database              oDb              = oDoc.Database;
        // An alpha of 255 draws the outlines fully opaque.
        Transparency          oTransparency    = new Transparency ((byte) 255);

        if (oSelectionResult.Status == PromptStatus.OK &&
            oSelectionResult.Status != PromptStatus.None &&
            oSelectionResult.Value != null && 
            oSelectionResult.Value.Count > 0)
        {
          foreach (ObjectId oId in oSelectionResult.Value.GetObjectIds ())
          {
            Entity    oEnt        = _tr.GetObject (oId, OpenMode.ForRead) as Entity;
            Polyline  oPolyline;
            bool      bIsBuilding = IsBuilding (oEnt);

            if (oEnt != null && bIsBuilding)
            {
              oPolyline = GetBaseAsTransient (oEnt);

              if (oPolyline != null)
              {
                // Colour index 1 is red. The width starts at 0 and is raised only for the
                // highlighted outline.
                oPolyline.ColorIndex    = 1;
                oPolyline.ConstantWidth = 0.0;
                oPolyline.LineWeight    = LineWeight.LineWeight000;
                oPolyline.LinetypeId    = SymbolUtilityServices.GetLinetypeContinuousId (oDb);
                oPolyline.Transparency  = oTransparency;

                lstBuildings.Add (new BuildingBase (oEnt, oPolyline));
              }
            }
            else
              oEnt.Dispose ();
          }
        }

        if (lstBuildings.Count > 0)
        {
          // Layer 
          //      2ddach
          //      2dabstand
          // ausschalten
          LayerTableRecord  _tr2dDach = null;
          // The FilterStorage flags record whether this method switched a layer off, so only those
          // layers are switched back on at the end. Layers that were already off stay off.
          bool              _tr2dDachFilterStorage = false;
          LayerTableRecord  _tr2dAbstand = null;
          bool              _tr2dAbstandFilterStorage = false;
          LayerTable        _tblLayerTable = _tr.GetObject(Docs.CurrentDb.LayerTableId, OpenMode.ForRead) as LayerTable;
          if (_tblLayerTable.Has("2ddach"))
          {
            _tr2dDach = _tr.GetObject(_tblLayerTable["2ddach"], OpenMode.ForRead) as LayerTableRecord;
            if (_tr2dDach != null && !_tr2dDach.IsOff)
            {
              _tr2dDachFilterStorage = true;
              // Write access is taken only for this change and then dropped, leaving the record
              // open for read as before.
              _tr2dDach.UpgradeOpen();
              _tr2dDach.IsOff = true;
              _tr2dDach.DowngradeOpen();
            }
          }
          if (_tblLayerTable.Has("2dabstand"))
          {
            _tr2dAbstand = _tr.GetObject(_tblLayerTable["2dabstand"], OpenMode.ForRead) as LayerTableRecord;
            if (_tr2dAbstand != null && !_tr2dAbstand.IsOff)
            {
              _tr2dAbstandFilterStorage = true;
              _tr2dAbstand.UpgradeOpen();
              _tr2dAbstand.IsOff = true;
              _tr2dAbstand.DowngradeOpen();
            }
          }

          TransientManager      oTM      = TransientManager.CurrentTransientManager;
          TransientDrawingMode  nDrawMode = TransientDrawingMode.Contrast;
          var                   oViews    = View.GetViewportNumbers ();
          // The highlight width is the value of View.CurrentSize divided by this number, so its
          // size on screen stays the same. For example, a size of 300 gives a width of 5.
          double                nMeasure  = 60.0;
          double                nOldsize  = View.CurrentSize ();
          // Object snap is saved and set to 0 so that snap points do not pull the cursor position
          // used for the nearest-building search. It is restored after the prompt.
          var                   oOSMode   = ApplicationX.GetSystemVariable ("OSMODE");

          ApplicationX.SetSystemVariable ("OSMODE", 0);

          if (sPrompt == "") sPrompt = "\nWählen Sie ein Gebäude: ";

          foreach (BuildingBase oBuilding in lstBuildings)
          {
            oTM.AddTransient (oBuilding.Base, nDrawMode, 128, oViews);
          }

          PointMonitorEventHandler oPointMonitor =
            new PointMonitorEventHandler (delegate (object sender, PointMonitorEventArgs oEventArgs)
            {
              // Uses the computed point when the editor provides one, otherwise the raw cursor
              // point.
              Point3d             ptPoint   = oEventArgs.Context.PointComputed ? oEventArgs.Context.ComputedPoint : oEventArgs.Context.RawPoint;
              // Sorts all buildings by GetDistanceTo on every mouse move and takes the nearest.
              // lstBuildings is not empty here, so First cannot fail.
              BuildingBase        oNext     = lstBuildings.OrderBy (oBuilding => oBuilding.GetDistanceTo (ptPoint)).First<BuildingBase> ();

              // Another outline is now nearest: the old outline goes back to width 0, the new
              // outline gets the current highlight width, and the new building becomes oCurrent.
              if (oCurrent.IsNull || oCurrent.Base != oNext.Base)
              {
                if (!oCurrent.IsNull)
                {
                  oCurrent.Base.ConstantWidth  = 0.0;
                  oTM.UpdateTransient (oCurrent.Base, oViews);
                }

                oNext.Base.ConstantWidth  = nOldsize / nMeasure;
                oTM.UpdateTransient (oNext.Base, oViews);

                oEventArgs.AppendToolTipText (oNext.Type);

                oCurrent = oNext;
              }
              else if (!oCurrent.IsNull)
              {
                // The same building is still nearest. The width is recalculated only when the view
                // size has changed since the last move, for example after a zoom.
                double nNewsize   = View.CurrentSize ();

                if (nNewsize != nOldsize)
                {
                  oCurrent.Base.ConstantWidth = nNewsize / nMeasure;
                  oTM.UpdateTransient (oCurrent.Base, oViews);
                  nOldsize  = nNewsize;
                }

                oEventArgs.AppendToolTipText (oCurrent.Type);
              }

              oDoc.Editor.SetCurrentView (oDoc.Editor.GetCurrentView ());
            });

          // The monitor is attached only after the transients exist, and it is detached only after
          // they have been erased.
          Docs.CurrentEd.PointMonitor += oPointMonitor;

          try
          {
            PromptPointResult     oPointResult = Docs.CurrentEd.GetPoint (sPrompt);

            // The picked point itself is not used: the result is the building that the monitor
            // highlighted last. Status None is accepted as well as OK.
            if ((oPointResult.Status == PromptStatus.OK || oPointResult.Status == PromptStatus.None) && !oCurrent.IsNull)
            {
              nBuilding = oCurrent.Building.ObjectId;
            }
          }
          catch (Teigha.Runtime.Exception oException)
          {
            string strMessage = oException.Message;
          }
          finally
          {
            // The finally block erases every outline even when the prompt throws.
            foreach (BuildingBase oBuilding in lstBuildings)
            {
              oTM.EraseTransient (oBuilding.Base, oViews);
            }
          }

          Docs.CurrentEd.PointMonitor -= oPointMonitor;

          ApplicationX.SetSystemVariable ("OSMODE", oOSMode);

          // oCurrent is reset before the disposal so that it no longer refers to disposed
          // entities.
          oCurrent  = new BuildingBase ();
          lstBuildings.ForEach(oBuildingBase => oBuildingBase.Dispose ());
          lstBuildings.Clear ();
          
          // The record was downgraded to read earlier, so write access is taken again when it is
          // needed before the layer is switched back on.
          if (_tr2dDachFilterStorage)
          {
            if (!_tr2dDach.IsWriteEnabled) _tr2dDach.UpgradeOpen();
            _tr2dDach.IsOff = false;
          }
          if (_tr2dAbstandFilterStorage)
          {
            if (!_tr2dAbstand.IsWriteEnabled) _tr2dAbstand.UpgradeOpen();
            _tr2dAbstand.IsOff = false;
          }
        }
      });

      return nBuilding;
    }
  }
}
