/*
 * Analyses the model-space objects of one AutoCAD drawing, or a given set of object ids, builds a
 * geometry entry for each, and works out which polygons contain islands or overlays and which have
 * the same size. Analyse selects or takes the ids, then RunAnalyse clears earlier results and
 * fills _AnalyzedObjects, _UsedDefinitions and _GeometryData inside one transaction. All filtered
 * views and exports read from _GeometryData and return empty results or null until HasResult is
 * true. GetIslands then marks the outer polygons with XData, writes cloned island entities into
 * the drawing and records their ids. The report can be written out as a summary DBF or a DXF named
 * after the drawing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.Analyse {

  //----------------------------------------------------------------------------

  /// <summary>
  /// Prüfbericht für eine Zeichnung.<br/>
  /// Analysiert die Flächen und erfasst die doppelten.
  /// </summary>
  public class QuantityReport {

    #region private fields

    /// <summary>
    /// Null until the first RunAnalyse, which is why Clear and the public getter must cope with
    /// null.
    /// </summary>
    private braraVia.SelraTix.ScObjDatas _UsedDefinitions = null;
    private braraVia.SelraTix.ScObjs _AnalyzedObjects = null;
    /// <summary>
    /// Created once and reused; RunAnalyse appends to it, so it must be cleared before each run.
    /// </summary>
    private QuantityReportGeometries _GeometryData = new QuantityReportGeometries();
    /// <summary>
    /// Ids of the island copies added to the drawing by GetIslands; ClearIslands only empties this
    /// list and leaves the entities in the drawing.
    /// </summary>
    private ObjectIdCollection _Islands   = new ObjectIdCollection();
    /// <summary>
    /// Hash code of the document passed to the constructor; the Document property looks the
    /// document up again from this value.
    /// </summary>
    private int _Id;
    private string _Name;
    private string _Path;
    
    #endregion
    #region public properties

    /// <summary>
    /// Liste der analysierten Objekte.
    /// </summary>
    public List<braraVia.SelraTix.ScObj> AnalyzedObjects {
      // Returns null before any analysis has run.
      get { return _AnalyzedObjects; }
    }

    /// <summary>
    /// Sollzeichnung, die geprüft werden soll
    /// </summary>
    public Document Document {
      // Resolved on every access through braraVia.AutoCAD.Docs.Get rather than held as a
      // reference.
      get { return braraVia.AutoCAD.Docs.Get(_Id); }
    }

    /// <summary>
    /// Objekte in der Zeichnung
    /// </summary>
    public QuantityReportGeometries GeometryData {
      get { return _GeometryData; }
    }

    /// <summary>
    /// Alle Grafikattribute
    /// </summary>
    public QuantityReportGeometries GraphicObjects {
      // Entries whose IsValid is false, in a new list; empty while there is no result.
      get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => ! oObj.IsValid)) : new QuantityReportGeometries();
      }
    }

    /// <summary>
    /// ID des Dokumentes
    /// </summary>
    public int Id {
      get { return _Id; }
    }

    /// <summary>
    /// Registered application name under which the island markers are written to, searched for in
    /// and removed from XData.
    /// </summary>
    private const string _MapKey = "AcMap_E615D161-C9D7-11d3-839F-0060B0FB6B57";

    /// <summary>
    /// Ungültige Objekte
    /// </summary>
    public QuantityReportGeometries InvalidObjects {
      get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => ! oObj.IsValid)) : new QuantityReportGeometries();
      }
    }
    
    /// <summary>
    /// Name des Prüfberichtes
    /// </summary>
    public string Name {
      get { return _Name; }
      // Keeps only the file name without extension, so a document "plans\site.dwg" gives Name
      // "site".
      set { _Name = System.IO.Path.GetFileNameWithoutExtension(value); }
    }

    /// <summary>
    /// Analysierte Objekte
    /// </summary>
    public ObjectId[] Objects { get; set; }

    /// <summary>
    /// Pfad des zu analysierenden Objektes. 
    /// </summary>
    public string Path {
      get { return _Path; }
      // Keeps only the directory, so "plans\site.dwg" gives Path "plans"; together with Name it
      // drives GetFileName.
      set { _Path = System.IO.Path.GetDirectoryName(value); }
    }

    /// <summary>
    /// Liest die Inselflächen ein
    /// </summary>
    public bool ReadIslands { get; set; }

    /// <summary>
    /// Alle Factorcodes 
    /// </summary>
    public braraVia.SelraTix.ScObjDatas UsedDefinitions {
      get { return _UsedDefinitions; }
    }

    /// <summary>
    /// Gültige Objekte
    /// </summary>
    public QuantityReportGeometries ValidObjects {
      // Each call builds a new list, so adding to or removing from it leaves GeometryData
      // unchanged, though the entries are shared.
      get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.IsValid)) : new QuantityReportGeometries();
      }
    }

    /// <summary>
    /// Gültige Flächen
    /// </summary>
    public QuantityReportGeometries ValidPolygons {
      get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.IsValidPolygon)) : new QuantityReportGeometries();
      }
    }
    
    /// <summary>
    /// Gültige Polyline 
    /// </summary>
    public QuantityReportGeometries ValidPolylines {
      get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.IsValidPolyline)) : new QuantityReportGeometries();
      }
    }

    /// <summary>
    /// Gültige Symbole oder PPOs
    /// </summary>
    public QuantityReportGeometries ValidSymbolsOrPPOs {
      get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.ScObj.IsValidSymbolOrPPO)) : new QuantityReportGeometries();
      }
    }

    /// <summary>
    /// Gültige PPOs 
    /// </summary>
    public QuantityReportGeometries ValidPPOs {
      get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.ScObj.IsForPresentation)) : new QuantityReportGeometries();
      }
    }

    /// <summary>
    /// Gültige Symbole 
    /// </summary>
    public QuantityReportGeometries ValidSymbols {
      get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.ScObj.IsValidSymbol)) : new QuantityReportGeometries();
      }
    }

    #endregion
    #region constructor + destructor

    /// <summary>
    /// Ein neuer QuantityReport wird geliefert
    /// </summary>
    public QuantityReport() : this(braraVia.AutoCAD.Docs.CurrentDoc) {
    }

    /// <summary>
    /// Ein neuer QuantityReport für einen Dokument wird geliefert
    /// </summary>
    /// <param name="oDoc">Dokument</param>
    public QuantityReport(Document oDoc) {
      ReadIslands = true;
      QuantityReports.Add(this);
      // The report is tied to this value, not to the document object.
      _Id         = oDoc.GetHashCode();
      Objects     = new ObjectId[0];
      // Both setters receive the full document name and split it into directory and base name.
      Path        = oDoc.Name;
      Name        = oDoc.Name;
    }

    #endregion
    #region public methods

    /// <summary>
    /// Prüft den Dokument.<br/>
    /// Vorher kann die Dokument und GeomertyData gesetzt werden.
    /// </summary>
    public void Analyse() {
      // If the selection finds nothing, SetObjects calls Clear(false), Objects becomes empty and
      // RunAnalyse does nothing.
      SetObjects(SelraTix.Filter.AllScObjOfModelSpace);
      RunAnalyse();
    }

    /// <summary>
    /// Prüft die Dokumentenobjekte
    /// </summary>
    public void Analyse(IEnumerable<ObjectId> lstObjects) {
      // A null or empty input resets Objects and all results instead of analysing.
      if(lstObjects != null && lstObjects.Count() > 0) { 
        Objects = lstObjects.ToArray();
        RunAnalyse();
      } else Clear(false); 
    }

    /// <summary>
    /// Objektliste als Datenrecord.<br/>
    /// Gültige Geometriedaten = Polygone und Polylines
    /// </summary>
    public braraVia.Common.DataRecords AsRecords() {
      // Without a result ValidObjects is empty, so an empty DataRecords is returned.
      return AsRecords(ValidObjects); 
    }

    /// <summary>
    /// Objektliste als Datenrecord.<br/>
    /// Gültige Geometriedaten = Polygone und Polylines
    /// </summary>
    public braraVia.Common.DataRecords AsRecords(List<QuantityReportGeometry> lstItems) {
      braraVia.Common.DataRecords lstRecords = new braraVia.Common.DataRecords();
      // An empty list skips the projection and yields an empty DataRecords.
      if(lstItems.Count > 0) {
        lstRecords.AddRange(lstItems.Select(oItem => oItem.AsRecord()));
      }
      return lstRecords;  
    }

    /// <summary>
    /// Die Objekte werden geleert
    /// </summary>
    public void Clear(bool doClearListsOnly = true) {
      // With the default true, Objects is kept so that RunAnalyse can rerun on the same ids.
      if(!doClearListsOnly) Objects = new ObjectId[0];
      if(_AnalyzedObjects != null) _AnalyzedObjects.Clear();
      if(_UsedDefinitions != null) _UsedDefinitions.Clear();
      if(_GeometryData    != null) _GeometryData.Clear();
      ClearIslands(false);
    }

    /// <summary>
    /// Löscht die von 'Analyse' erstellten Insel-Informationen und die erstellten Inselobjekte
    /// </summary>
    public void ClearIslandData() {
      // Locks the document and runs the removal in a transaction, because the overload below
      // writes to the drawing.
      using(Document.LockDocument()) {
        AutoCAD.TransactionHelper.RunIn(Document.Database, delegate(Transaction _tr) {
          ClearIslandData(_tr);
        });
      }
    }
    
    /// <summary>
    /// Selects every entity that carries XData of _MapKey and removes it by assigning a buffer that
    /// holds only the application name; failures on single objects are ignored.
    /// </summary>
    private void ClearIslandData(Transaction oTrans) {
      TypedValue[] arrFilter = {
        new TypedValue((int) DxfCode.XDataStart),
        new TypedValue((int) DxfCode.ExtendedDataRegAppName, _MapKey)
      };
      PromptSelectionResult oRes = Document.Editor.SelectAll(new SelectionFilter(arrFilter));
      if(oRes.Status == PromptStatus.OK && oRes.Value.Count > 0) {
        AutoCAD.TypedValueCollection lstTv  = new AutoCAD.TypedValueCollection();
        lstTv.Add(new TypedValue((int) DxfCode.ExtendedDataRegAppName, _MapKey));
        foreach(ObjectId nObj in oRes.Value.GetObjectIds()) {
          using(DBObject oDbo = oTrans.GetObject(nObj, OpenMode.ForWrite)) {
            try { oDbo.XData = lstTv; } catch {}
          }
        }
      }
    }

    /// <summary>
    /// Entfernt die von Datenformat für Island und Inselflächen
    /// </summary>
    public void ClearIslands(bool doPurgeLayer = false) {
      // doPurgeLayer has no effect here; only the id list is emptied.
      if(_Islands.Count > 0) {
        _Islands.Clear();
      }
    }

    /// <summary>
    /// Prüfbericht-Zusammenfassung als DBase-IV-Datei erstellen.<br/>
    /// Ergebnis = Name der Datei.
    /// </summary>
    public string CreateReportSummaryDatabase() {
      // Returns null without a result; otherwise the file is named after the drawing, for example
      // "plans\site.dbf".
      if(HasResult) return Export.ReportSummaryDatabase(GetFileName(".dbf"), UsedDefinitions.Cast<SelraTix.ScObj>().ToList());
      else          return null;
    }

    /// <summary>
    /// Prüfbericht-Zusammenfassung als DBase-IV-Datei erstellen.<br/>
    /// Ergebnis = Name der Datei.
    /// </summary>
    public string CreateReportSummaryDatabase(string strDestFile) {
      if(HasResult) return Export.ReportSummaryDatabase(strDestFile, UsedDefinitions.Cast<SelraTix.ScObj>().ToList());
      else return null;
    }

    /// <summary>
    /// Ergebnis-Dateiname für eine Quelle
    /// </summary>
    /// <param name="strExt">Extention</param>
    public string GetFileName(string strExt = null) {
      // Null or "" gives ".dwg", "dxf" becomes ".dxf", and ".dxf" or "a.b" are kept as they are.
      if(strExt == null || strExt == "") strExt = ".dwg";
      else if( ! strExt.Contains(".")) strExt = "." + strExt;
      return System.IO.Path.Combine(Path, Name + strExt);
    }
    
    /// <summary>
    /// Builds the XData marker: application name, the integer 2 for the two values that follow, the
    /// polygon number, then -1 for an island copy or 1 for the outer polygon. For example, polygon
    /// 3 gets [app, 2, 3, 1] and its islands get [app, 2, 3, -1].
    /// </summary>
    private ResultBuffer GetIslandsData(int nId, bool isIsland) {
      TypedValue[] arrFilter = {
        new TypedValue((int) DxfCode.XDataStart),
        new TypedValue((int) DxfCode.ExtendedDataRegAppName, _MapKey),
        new TypedValue((int) DxfCode.ExtendedDataInteger32, 2), // Länge!
        new TypedValue((int) DxfCode.ExtendedDataInteger32, nId), 
        new TypedValue((int) DxfCode.ExtendedDataInteger32, isIsland ? -1 : 1)
      };
      return new ResultBuffer(arrFilter);
    }

    /// <summary>
    /// Overwrites any XData on the object with the marker; errors are swallowed.
    /// </summary>
    private void SetIslandsData(Transaction oTrans, ObjectId nObj, int nId, bool isIsland) {
      using(DBObject oDbo = oTrans.GetObject(nObj, OpenMode.ForWrite)) {
        try { oDbo.XData = GetIslandsData(nId, isIsland); } catch {}
      }
    }
    
    /// <summary>
    /// Clones each island entity of oPoly, strips its EED, tags the clone with the island marker
    /// for nId, appends it to the owner of the original and records the new id in _Islands. If any
    /// step throws, that island is skipped without notice, and the original entity is left as it
    /// was.
    /// </summary>
    private void GetIslands(Transaction oTrans, QuantityReportGeometry oPoly, int nId) {
      foreach(ObjectId nObj in oPoly.Islands.Select(oIslObj => oIslObj.ScObj.ObjectId)) { // Alles Inseln
        using(DBObject oDbo = oTrans.GetObject(nObj, OpenMode.ForWrite)) {
          try {
            BlockTableRecord oMS = oTrans.GetObject(oDbo.OwnerId, OpenMode.ForWrite) as BlockTableRecord;
            Entity oIslObj       = oDbo.Clone() as Entity;
            
            braraVia.AutoCAD.EED.RemoveEED(oIslObj);
            // XData auf dem neuen Objekt setzen.
            oIslObj.XData = GetIslandsData(nId, true);

            // Insel Objekt an Zeichnung anfügen
            ObjectId nNew = oMS.AppendEntity(oIslObj);
            oTrans.AddNewlyCreatedDBObject(oIslObj, true);
            _Islands.Add(nNew);
          } catch {}
        }
      }
    }
    
    /// <summary>
    /// Bestimmt die Inselflächen.
    /// </summary>
    /// <returns>Object Id der gefundenen Inselflächen</returns>
    public ObjectIdCollection GetIslands() {
      ClearIslands(false); // Bisherige Daten löschen, aber die Island-Objekte noch nicht
      
      // Only valid polygons with HasIslands; with no result this list is empty and nothing is
      // written.
      QuantityReportGeometries lstPolygons = new QuantityReportGeometries(ValidPolygons.FindAll(oObj => oObj.HasIslands));
      if(lstPolygons.Count > 0) {
        // The application name must be registered before XData using it can be set.
        braraVia.AutoCAD.EED.RegApp(Document, _MapKey);
        using(Document.LockDocument()) {
          AutoCAD.TransactionHelper.RunIn(Document.Database, delegate(Transaction _tr) {
            // Old markers are removed first, so numbers from an earlier run are not mixed with the
            // new ones; numbering restarts at 1 in list order.
            ClearIslandData(_tr);
            int nId = 0;
            foreach(QuantityReportGeometry oPoly in lstPolygons) {
              ++nId;
              SetIslandsData(_tr, oPoly.ScObj.ObjectId, nId, false);
              GetIslands(_tr, oPoly, nId);
            }
          });
        }
      }
      // Returns the field itself, so a later Clear or ClearIslands empties the collection the
      // caller holds.
      return _Islands;
    }

    /// <summary>
    /// Hole die Informationen für ein gegebenes Objekt.<br/>
    /// Bei nicht vorhandenen Informationen = null (Flächenberechnung muss zuerst auf true gesetzt werden)
    /// </summary>
    public QuantityReportGeometry GetObject(ObjectId nObj) {
      // Returns the first entry with this ObjectId, or null when there is no result or no match.
      if(HasResult && _GeometryData.Any(oItem => oItem.ScObj.ObjectId == nObj)) return _GeometryData.FirstOrDefault(oItem => oItem.ScObj.ObjectId == nObj);
      else return null;
    }

    /// <summary>
    /// Existieren schon Analyseergebnisse?
    /// </summary>
    public bool HasResult {
      // A run in which no geometry was built also counts as having no result.
      get { return _GeometryData.Count > 0; }
    }
    #endregion
    #region private methods

    private void RunAnalyse() {
      Clear(true);
      // Drops the ids that AutoCAD.Objects.Erased reports, so a stale selection cannot fail the
      // transaction.
      ObjectId[] arrObj = Objects.ToList().FindAll(nObj => ! AutoCAD.Objects.Erased(nObj)).ToArray();
      if(arrObj.Length > 0) { 
        AutoCAD.TransactionHelper.RunIn(Document.Database, delegate(Transaction _tr) {
          _AnalyzedObjects = braraVia.SelraTix.ScObjs.FromObjList(arrObj);
          _UsedDefinitions = _AnalyzedObjects.UsedCodes; // CODE + TYP
          if(_AnalyzedObjects.Count > 0) { 
            using(ProgressMeter oPM = new ProgressMeter()) {
              // Three phases: reading the geometry, sorting, and splitting into island and overlay
              // candidates.
              oPM.SetLimit(3);
              oPM.Start("Ich lese die Geometriedaten aus...");
              oPM.MeterProgress();
              _AnalyzedObjects.ForEach(delegate(braraVia.SelraTix.ScObj oItem) { _GeometryData.Add(new QuantityReportGeometry(_tr, oItem)); });
              QuantityReportGeometries lstPolygons = new QuantityReportGeometries(_GeometryData.FindAll(oObj => oObj.IsValidPolygon));
              // Negating CompareTo sorts by descending area, for example areas 5, 20, 10 become
              // 20, 10, 5.
              lstPolygons.Sort(delegate(QuantityReportGeometry o1, QuantityReportGeometry o2) { return -o1.AreaByGeometry.CompareTo(o2.AreaByGeometry); });
              oPM.MeterProgress();
              // Candidates are taken from the same polygon list, split by whether they subtract as
              // an island or as an overlay.
              QuantityReportGeometries lstIslands = new QuantityReportGeometries(lstPolygons.FindAll(oItem => oItem.IsSubtractFromIsland)); // Inseln
              QuantityReportGeometries lstOverlay = new QuantityReportGeometries(lstPolygons.FindAll(oItem => oItem.IsSubtractFromOverlay)); // Überlauf
              oPM.MeterProgress();
              QuantityReportGeometries lstIsland  = new QuantityReportGeometries();
              oPM.Stop();

              if(ReadIslands) { 
                oPM.SetLimit(lstPolygons.Count);
                oPM.Start("Ich berechne die Inselflächen ...");
                foreach(QuantityReportGeometry oGeom in lstPolygons) {
                  oPM.MeterProgress();
                  // lstIsland is reused across polygons and must be emptied, otherwise islands of
                  // the previous polygon would be removed from this one.
                  lstIsland.Clear();
                  QuantityReportGeometries lstCompare;
                  // IslandDetection on the polygon chooses between island candidates tested with
                  // ContainsCompetitor and overlay candidates tested with ContainsOverlay.
                  if(oGeom.ScObj.IslandDetection) lstCompare = new QuantityReportGeometries(lstIslands.FindAll(oItem => oGeom.ContainsCompetitor(oItem)));
                  else lstCompare = new QuantityReportGeometries(lstOverlay.FindAll(oItem => oGeom.ContainsOverlay(oItem)));
                  if(lstCompare.Count > 0) { 
                    foreach(QuantityReportGeometry oDiffObj in lstCompare) {
                      // A contained candidate of the same size is recorded as identical instead of
                      // being subtracted.
                      if(oGeom.Geometry.SameSizeAs(oDiffObj.Geometry)) oGeom.Identic.Add(oDiffObj);
                      else lstIsland.Add(oDiffObj);
                    }
                    // Only candidates that differ in size are passed to RemoveNested.
                    if(lstIsland.Count > 0) oGeom.RemoveNested(lstIsland);
                  }
                }
              }
              oPM.Stop();
            }
           }
        });
      }
    }   
    
    /// <summary>
    /// Selektiert die Objekte
    /// </summary>
    public void SetObjects(TypedValue[] arrFilter) {
      AutoCAD.TransactionHelper.RunIn(Document.Database, delegate(Transaction _tr) { 
        Editor oEd                = Document.Editor;
        PromptSelectionResult oRes = oEd.SelectAll(new SelectionFilter(arrFilter));
        // On success Objects is replaced; otherwise Objects and all results are reset.
        if(oRes.Status == PromptStatus.OK && oRes.Value != null && oRes.Value.Count > 0)  Objects = oRes.Value.GetObjectIds();
        else Clear(false);
      });        
    }
    #endregion
    #region export objects

    /// <summary>
    /// Exportiert die gefundenen grafischen Objekte nach DXF.<br/>
    /// Ergebnis = Name der DFX-Datei
    /// </summary>
    public string WriteDXF()         { return WriteDXF(null); }

    /// <summary>
    /// Exportiert die gefundenen grafischen Objekte nach DXF.<br/>
    /// Ergebnis = Name der DFX-Datei
    /// </summary>
    public string WriteDXF(string strFileName) {
      // An empty name falls back to the drawing name; any other name keeps its directory and gets
      // ".dxf", so "out\plan.txt" becomes "out\plan.dxf".
      if(strFileName == null || strFileName == "") strFileName = GetFileName(".dxf");
      else strFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(strFileName), System.IO.Path.GetFileNameWithoutExtension(strFileName) + ".dxf");

      bool isWritten = false;
      if(HasResult) {
        ObjectIdCollection lstOut = new ObjectIdCollection();
        // Only entries in GraphicObjects that are not hatches are exported.
        foreach(QuantityReportGeometry oItem in GraphicObjects) if( ! oItem.ScObj.IsHatch) lstOut.Add(oItem.ScObj.ObjectId);

        if(lstOut.Count > 0) { 
          // jetzt die Objekte in die DXF schreiben
          try {
            // An existing file is deleted first, so that a failed write cannot leave an old file
            // that would pass the check in the final return.
            if(System.IO.File.Exists(strFileName)) System.IO.File.Delete(strFileName);
            // Wblock copies the ids into a new database with the origin as base point, and DxfOut
            // writes it with 8 decimal places in the AC1009 format.
            Database  oTmpDb = Document.Database.Wblock(lstOut, Point3d.Origin);
            oTmpDb.DxfOut(strFileName, 8, DwgVersion.AC1009);
            isWritten = true;
          } catch (System.Exception ex) {
            // Errors are reported on the command line and the name is set to null, so the method
            // returns null.
            Document.Editor.WriteMessage("\nKann die Objekte nicht nach " + strFileName  + " schreiben: " + ex.Message + "\n");
            strFileName = null;
          }
        }
      } 
      // A name is returned only when the export ran and the file exists afterwards.
      return isWritten && System.IO.File.Exists(strFileName) ? strFileName : null;
    }
    #endregion
  }
}
