using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using braraVia.AutoCAD;

using System.Collections.Generic;
using System.Linq;

namespace braraVia.SelraTix
{
   /// <summary>
   /// Gemeinsame Funktionen für die Buildings-Szenarien
   /// Enthält mit <see cref="BuildingsFilter"/> einen Filter auf alle gültigen Gebäude im Modellbereich 
   /// (Punktgebäude oder geschlossene Polylinien mit SelraTix-Nutzungsart)
   /// </summary>
   public static class Buildings
   {
      /// <summary>
      /// Vorhandene Gebäudeobjekte gemäß <see cref="BuildingsFilter"/> als <see cref="ObjectIdCollection"/>
      /// </summary>
      static ObjectIdCollection GetExistingBuildings()
      {
         // Building ids are collected inside the transaction, but the ids are still valid after it
         // ends, so callers can reopen them in their own transactions.
         ObjectIdCollection lstIds = new ObjectIdCollection();
         TransactionHelper.Run(oTr =>
         {
            // Filter publiziert "TypedValue" Definition des Objekttyp "Building" für den Selektionsfilter
            PromptSelectionResult oRes = Docs.CurrentEd.SelectAll(new SelectionFilter(BuildingsFilter));
            // SelectAll returns a status other than OK when nothing matches, so an empty drawing
            // yields an empty collection rather than null.
            if (oRes.Status == PromptStatus.OK && oRes.Value != null && oRes.Value.Count > 0)
               foreach (ObjectId nId in oRes.Value.GetObjectIds())
                  if (oTr.GetObject(nId, OpenMode.ForRead) is Entity oObj && IsBuilding(oObj))
                     lstIds.Add(nId);
         });
         // Each read of ExistingBuildings runs a new selection over the whole model space; keep
         // the result in a local when it is needed more than once.
         return lstIds;
      }

      #region Properties (4) 

      /// <summary>
      /// Filter für Punktgebäude der SelraTix-Nutzungsart.
      /// </summary>
      public static TypedValue[] BuildingsAsPointFilter => new TypedValue[] {
            new TypedValue((int)DxfCode.LayoutName, "Model"),
            new TypedValue((int)DxfCode.Start, "POINT"),
            new TypedValue((int)DxfCode.XDataStart), new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_NT"),
            new TypedValue((int)DxfCode.XDataStart), new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SC_KOOR") };

      /// <summary>
      /// Filter für geschlossene Polylinien (LW) der SelraTix-Nutzungsart.
      /// </summary>
      public static TypedValue[] BuildingsAsPlineFilter => new TypedValue[] {
            new TypedValue((int)DxfCode.LayoutName, "Model"),
            new TypedValue((int)DxfCode.Start, "LWPOLYLINE"), new TypedValue((int)DxfCode.Operator, "&="), new TypedValue((int)DxfCode.Int16, 1),
            new TypedValue((int)DxfCode.XDataStart), new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_NT") };

      /// <summary>
      /// Filter-Beschreibung für Gebäude (Punkte oder geschlossene Polylinien mit SelraTix-Nutzungsart).
      /// </summary>
      public static TypedValue[] BuildingsFilter => new TypedValue[] {
            new TypedValue((int)DxfCode.LayoutName, "Model"),
            new TypedValue((int)DxfCode.XDataStart), new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_NT"),
            new TypedValue((int)DxfCode.Operator, "<OR"),
            new TypedValue((int)DxfCode.Operator, "<AND"),
            new TypedValue((int)DxfCode.Start, "POINT"),
            new TypedValue((int)DxfCode.XDataStart), new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SC_KOOR"),
            new TypedValue((int)DxfCode.Operator, "AND>"),
            new TypedValue((int)DxfCode.Operator, "<AND"),
            new TypedValue((int)DxfCode.Start, "LWPOLYLINE"), new TypedValue((int)DxfCode.Operator, "&="), new TypedValue((int)DxfCode.Int16, 1),
            new TypedValue((int)DxfCode.Operator, "AND>"),
            new TypedValue((int)DxfCode.Operator, "OR>")
         };

      /// <summary>
      /// Enthält die vorhandenen Gebäudeobjekte gemäß <see cref="BuildingsFilter"/> als <see cref="ObjectIdCollection"/>
      /// </summary>
      public static ObjectIdCollection ExistingBuildings => GetExistingBuildings();

      #endregion Properties 

      #region Public Methods (2) 

      /// <summary>
      /// Gibt den TYPUS-Eintrag eines Entity per Handle zurück.
      /// </summary>
      public static string BuildingTypeGet(string strHandle) => LData.GetString(strHandle, "TYPUS");

      /// <summary>
      /// Setzt den TYPUS-Eintrag eines Entity per Handle.
      /// </summary>
      public static string BuildingTypeSet(string strHandle, string strNewText = null) => LData.SetString(strHandle, "TYPUS", strNewText);

      /// <summary>
      /// Gibt die vom <see cref="DBObject"/> <paramref name="oBaseObj"/> vorgegebenen Polylinie als Transient-Objekt zurück.
      /// </summary>
      public static Polyline GetBaseAsTransient(Entity oBaseObj)
      {
         PlineSegmentCollection oColl = GetBasePolygon(oBaseObj);
         // An empty segment collection gives null, and callers must check for it. For a polyline
         // or a point with coordinates, Create builds a new entity that is not in the database and
         // that the caller must dispose.
         return oColl.Empty ? null : oColl.Create();
      }

      /// <summary>
      /// Gibt die vom <see cref="DBObject"/> <paramref name="oBaseObj"/> vorgegebene Fläche als Punktliste zurück.
      /// </summary>
      public static List<Point3d> GetBasePoints(Entity oBaseObj)
      {
         List<Point3d> lstPts = null;
         // The type is compared exactly here, so subclasses of DBPoint or Polyline get null.
         // GetBasePolygon uses "is", so the two methods can disagree on derived types.
         if (oBaseObj.GetType() == typeof(DBPoint))   // Punktgebäude aus AKS-Erfassung
         {
            DBPoint oBase = oBaseObj as DBPoint;
            if (EED.HasEED(oBase, "SC_KOOR"))
            {
               ResultBuffer xRes = oBase.GetXDataForApplication("SC_KOOR");
               // Only world X coordinate entries (group 1011) are taken as vertices; every other
               // value in the SC_KOOR xdata is skipped.
               lstPts = xRes.AsArray().OfType<TypedValue>().Where(oVal => oVal.TypeCode == (int)DxfCode.ExtendedDataWorldXCoordinate).Select(oVal => (Point3d)oVal.Value).ToList();
            }
            if (lstPts?.Count > 0)      // Bei 2 gleichen Koordinaten, letzten Punkt entfernen
            {
               // Only the first point is flattened to Z = 0. The closing check below compares it
               // with the last point, and IsEqualTo also compares Z, so the last point must have Z
               // = 0 for a closed ring to be seen as closed.
               if (lstPts[0].Z != 0.0) lstPts[0] = new Point3d(lstPts[0].X, lstPts[0].Y, 0.0);
               // A ring stored closed, for example A,B,C,A, becomes A,B,C. The closing segment is
               // then added again by PlineSegmentCollection.Close.
               if (lstPts[0].IsEqualTo(lstPts[lstPts.Count - 1])) lstPts.RemoveAt(lstPts.Count - 1);
            }
         }
         else if (oBaseObj.GetType() == typeof(Polyline))  // LWPOLYLINE aus CAD-Zeichnung
         {
            Polyline oBase = oBaseObj as Polyline;
            int nVertex = oBase.NumberOfVertices;
            lstPts = new List<Point3d>();
            // Vertices come back in polyline order with elevation applied. Bulges are dropped, so
            // arc segments come out as chords in this point list.
            for (int i = 0; i < nVertex; i++) lstPts.Add(oBase.GetPoint3dAt(i));
         }

         return lstPts;
      }

      /// <summary>
      /// Gibt die vom <see cref="DBObject"/> <paramref name="oBaseObj"/> vorgegebene Fläche als <see cref="PlineSegmentCollection"/> zurück.
      /// </summary>
      public static PlineSegmentCollection GetBasePolygon(Entity oBaseObj)
      {
         PlineSegmentCollection oColl = null;
         // A point without SC_KOOR data gives a null list here, so the collection is built from
         // null.
         if (oBaseObj is DBPoint) oColl = new(GetBasePoints(oBaseObj));      // Punktgebäude aus AKS-Erfassung
         else if (oBaseObj is Polyline) oColl = new(oBaseObj as Polyline);   // LWPOLYLINE aus CAD-Zeichnung
         // The collection is closed for every input. Any entity that is neither a point nor a
         // polyline leaves oColl null, and this call then throws.
         oColl.Close();
         return oColl;
      }

      /// <summary>
      /// Prüft, ob das Entity ein gültiges SelraTix (DBPoint oder geschlossene Polylinie) mit zugewiesener Nutzungsart ist.
      /// </summary>
      public static bool IsBuilding(Entity oEnt) => ((oEnt is DBPoint || oEnt is Polyline) && BuildingTypeGet(oEnt.Handle.Value.ToString("X")) != null) && ScObj.HasCode(oEnt);

      /// <summary>
      /// Selektiert ein Gebäude im Bildschirm mit Hervorhebung der vorhandenen Gebäude-Grundflächen. <br />
      /// Beim Maustoolltip werden das aktuelle Gebäude und die Nutzungsart angezeigt.
      /// </summary>
      /// <param name="sPrompt">Werktkonstante für Kommandoeingabe</param>
      public static ObjectId SelectOnScreen(string sPrompt = "")
      {
         ObjectId nBuilding = ObjectId.Null;
         TransactionHelper.Run(oTr =>
         {
            BuildingBase oCurrent = new();                                                        // vom Mauszeiger berührtes Gebäude
            List<BuildingBase> lstBuildings = new();
            // Filter publiziert "TypedValue" Definition des Objekttyp "Building" für den Selektionsfilter
            PromptSelectionResult oRes = Docs.CurrentEd.SelectAll(new SelectionFilter(BuildingsFilter));
            Document oDoc = Docs.CurrentDoc;
            Database oDB = oDoc.Database;

            // Alpha 255 means fully opaque, so the highlight stays visible whatever transparency
            // the layer has.
            Autodesk.AutoCAD.Colors.Transparency oTransp = new(255);

            if (oRes.Status == PromptStatus.OK && oRes.Value != null && oRes.Value.Count > 0)
               foreach (ObjectId nId in oRes.Value.GetObjectIds())
               {
                  Entity oEnt = oTr.GetObject(nId, OpenMode.ForRead) as Entity;
                  if (oEnt is not null && IsBuilding(oEnt))
                  {
                     Polyline oBase = GetBaseAsTransient(oEnt);                               // Grundfläche des Gebäudes laden
                     if (oBase is not null)
                     {
                        oBase.ColorIndex = 1;                                                 // rot
                        oBase.ConstantWidth = 0.0d;                                           // ohne Breite
                        oBase.LineWeight = LineWeight.LineWeight000;                          // Linienstärke 0
                        oBase.LinetypeId = SymbolUtilityServices.GetLinetypeContinuousId(oDB);// durchgezogene Linie
                        oBase.Transparency = oTransp;                                         // 100% undurchsichtig

                        lstBuildings.Add(new BuildingBase(oEnt, oBase));
                     }
                  }
                  else oEnt.Dispose();
               }

            if (lstBuildings.Count > 0)
            {
               LayerTableRecord vlr = null; bool b2dDach = false;                             // 2dDach ausschalten
               LayerTableRecord tr = null; bool b2dAbstand = false;                           // 2dAbstand ausschalten

               // The 2ddach and 2dabstand layers are turned off while picking and turned back on
               // afterwards. Only a layer that was on before is restored, so the user's layer
               // state is kept.
               LayerTable oLT = oTr.GetObject(Docs.CurrentDb.LayerTableId, OpenMode.ForRead) as LayerTable;
               if (oLT.Has("2ddach"))
               {
                  vlr = oTr.GetObject(oLT["2ddach"], OpenMode.ForRead) as LayerTableRecord;
                  if ((b2dDach = vlr != null && !vlr.IsOff) == true)
                  {
                     vlr.UpgradeOpen();
                     vlr.IsOff = true;
                     vlr.DowngradeOpen();
                  }
               }
               if (oLT.Has("2dabstand"))
               {
                  tr = oTr.GetObject(oLT["2dabstand"], OpenMode.ForRead) as LayerTableRecord;
                  if ((b2dAbstand = tr != null && !tr.IsOff) == true)
                  {
                     tr.UpgradeOpen();
                     tr.IsOff = true;
                     tr.DowngradeOpen();
                  }
               }

               TransientManager oTM = TransientManager.CurrentTransientManager;
               TransientDrawingMode nDrawMode = TransientDrawingMode.DirectTopmost;
               IntegerCollection oViews = View.GetViewportNumbers();
               double nOldsize = View.CurrentSize();
               // The highlight width is the view size divided by 60. For a view height of 120
               // units the width is 2, so the outline keeps the same width on screen when zooming.
               double nMeasure = 60d;
               object nOldOsMode = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("OSMODE");
               // Object snap is turned off while picking so the pick point is not snapped away
               // from the building under the cursor. The old value is put back after the prompt.
               Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", 0);

               if (sPrompt == "") sPrompt = "\nWählen Sie ein Gebäude: ";

               // Every footprint is drawn as a transient on top in all viewports. The same objects
               // must be passed to EraseTransient, or the outlines stay on screen.
               foreach (BuildingBase oBuilding in lstBuildings) oTM.AddTransient(oBuilding.Base, nDrawMode, 128, oViews);
               PointMonitorEventHandler oHandler = new((sender, e) =>
               {
                  Point3d ptPoint = (e.Context.PointComputed ? e.Context.ComputedPoint : e.Context.RawPoint);
                  // The building nearest to the cursor always wins, even when the cursor is far
                  // from every footprint. A point inside a footprint counts 0.1 closer, so a
                  // building that encloses the cursor beats a neighbour whose edge is equally
                  // close.
                  BuildingBase oHovered = lstBuildings.OrderBy(oBuilding => oBuilding.GetDistanceTo(ptPoint)).First();
                  if (oCurrent.IsNull || oCurrent.Base != oHovered.Base)
                  {
                     if (!oCurrent.IsNull)
                     {
                        oCurrent.Base.ConstantWidth = 0.0d;
                        oTM.UpdateTransient(oCurrent.Base, oViews);
                     }
                     // Only one outline is drawn wide at a time. The one highlighted before goes
                     // back to width 0 first.
                     oHovered.Base.ConstantWidth = nOldsize / nMeasure;
                     oTM.UpdateTransient(oHovered.Base, oViews);

                     e.AppendToolTipText(oHovered.Type);

                     oCurrent = oHovered;
                  }
                  else if (!oCurrent.IsNull)
                  {
                     double nScale = View.CurrentSize();
                     // When the cursor stays on the same building, the width is only recalculated
                     // if the view size changed, which avoids redrawing the transient on every
                     // mouse move.
                     if (nScale != nOldsize)
                     {
                        oCurrent.Base.ConstantWidth = nScale / nMeasure;
                        oTM.UpdateTransient(oCurrent.Base, oViews);
                        nOldsize = nScale;
                     }
                     e.AppendToolTipText(oCurrent.Type);
                  }
               });
               Docs.CurrentEd.PointMonitor += oHandler;
               try
               {
                  PromptPointResult oPrompt = Docs.CurrentEd.GetPoint(sPrompt);
                  // Status None, for example from Enter, also accepts the building currently
                  // highlighted, so the user can confirm without clicking.
                  if ((oPrompt.Status == PromptStatus.OK || oPrompt.Status == PromptStatus.None) && !oCurrent.IsNull)
                     nBuilding = oCurrent.Building.ObjectId;
               }
               catch (Autodesk.AutoCAD.Runtime.Exception e) { string str = e.Message; }
               finally
               {
                  // The transients are erased in finally, so an exception during the prompt does
                  // not leave highlights in the view.
                  foreach (BuildingBase oBuilding in lstBuildings) oTM.EraseTransient(oBuilding.Base, oViews);
               }
               Docs.CurrentEd.PointMonitor -= oHandler;
               Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", nOldOsMode);

               // The handler is removed before the objects are disposed, so later point events
               // cannot reach disposed polylines.
               oCurrent = default;
               lstBuildings.ForEach(oBuildingBase => oBuildingBase.Dispose());
               lstBuildings.Clear();

               if (b2dDach)
               {
                  // The layer record may already be open for write from earlier in this
                  // transaction, and calling UpgradeOpen twice would throw.
                  if (!vlr.IsWriteEnabled) vlr.UpgradeOpen();
                  vlr.IsOff = false;
               }
               if (b2dAbstand)
               {
                  if (!tr.IsWriteEnabled) tr.UpgradeOpen();
                  tr.IsOff = false;
               }
            }
         });

         // ObjectId.Null means no building was chosen, either because there are none or because
         // the prompt was cancelled.
         return nBuilding;
      }

      #endregion Public Methods 

      /// <summary>
      /// Puffer für hervorgehobene Gebäude-Grundfläche.
      /// </summary>
      private struct BuildingBase
      {
         #region Fields (2) 

         /// <summary>
         /// Gebäude
         /// </summary>
         public Entity Building;
         /// <summary>
         /// Grundfläche
         /// </summary>
         public Polyline Base;

         #endregion Fields 

         #region Constructors (1) 

         public BuildingBase(Entity oBuilding, Polyline oBase)
         {
            Building = oBuilding;
            Base = oBase;
            // The type is read once here, so the tooltip does not look it up in the data store on
            // every mouse move.
            _Type = BuildingTypeGet(Building.Handle.Value.ToString("X"));
         }

         #endregion Constructors 

         #region Properties (2) 

         /// <summary>
         /// Prüft, ob Initialisierung bzw. Objekterzeugung stattgefunden hat.
         /// </summary>
         public bool IsNull => Building == null;

         /// <summary>
         /// Nutzungsart (kann ggf. mit Unicode-Zeichen belegt sein).
         /// </summary>
         public string Type => _Type;

         #endregion Properties 

         #region Public Methods (2) 

         /// <summary>
         /// Entsorgt das Objekt.
         /// </summary>
         public void Dispose()
         {
            // This disposes the building entity itself as well as the transient. It must only run
            // after the selection no longer uses the entity; the ObjectId copied out earlier stays
            // valid.
            Base.Dispose();
            Base = null;
            Building.Dispose();
            Building = null;
         }

         /// <summary>
         /// Ermittelt die Distanz des Objekt zur Koordinate mit Berücksichtigung der Objektfläche. 
         /// Ein umschlossener Punkt wird mit neg. Abstand bewertet, damit es oben liegt.
         /// </summary>
         public double GetDistanceTo(Point3d ptPoint)
         {
            double d = Base.GetClosestPointTo(ptPoint, false).DistanceTo(ptPoint);
            // Subtracting 0.1 can make the value negative, so buildings under the cursor sort
            // first.
            return Pline.Contains(Base, ptPoint) ? d - 0.1 : d;
         }

         #endregion Public Methods 

         #region Fields (1) 

         private readonly string _Type;

         #endregion Fields 
      }
   }
}
