/*
 * Exposes LISP-callable functions that analyse Sc objects in the current drawing: filtering
 * objects by topology, reporting the islands of a closed polyline, reading a polyline's offset
 * direction, and creating, filling and querying quantity reports. Each entry point logs its name
 * and arguments first, reads the flat TypedValue array of its ResultBuffer, and returns either a
 * value or a LISP list built with TypedValueCollection, or null (nil) when the arguments don't
 * match a known shape. Most report queries resolve their report through GetReport and answer only
 * when HasResult is true, so a report must have been run through selratix_scanalyse_report_analyse
 * before they return data.
 */
using System;
using System.Linq;
using Teigha.Runtime;
using A = braraVia.AutoCAD;
using Eg = braraVia.SelraTix;
using AcRx = Teigha.Runtime;
using AcEd = Bricscad.EditorInput;
using AcDb = Teigha.DatabaseServices;
namespace braraVia
{
  public partial class ScFunctions : AcRx.IExtensionApplication
  {
    #region scanalyse
    /// <summary>
    /// Accepts up to two leading arguments in either order: an Int16 bit filter and the objects to
    /// test, given as a selection set or a list of ObjectIds. Returns a list of the ObjectIds whose
    /// Topology is enabled by the filter. For example, filter 5 sets bits 1 and 4, so Line and PPO
    /// objects are kept and Area objects are dropped.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_filterfortopology")]
    public static AcDb.ResultBuffer LispScAnalyseFilterForTopology(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_filterfortopology", rb);
      int nCount = 0;
      // The default of 7 sets all three bits, so every Line, Area and PPO object passes when no
      // filter is given.
      int nFilter = 7;
      AcDb.TypedValue[] arrArgs = null;
      AcDb.ObjectId[] arrObjects = null;
      // Fallback that takes every Sc object in model space through SelectAll with a selection
      // filter. An AutoCAD exception is swallowed and leaves arrObjects null, which makes the
      // function return null.
      MethodInvoker1 getObjects = delegate
      {
        try
        {
          AcEd.PromptSelectionResult result = A.Docs.CurrentEd.SelectAll(new AcEd.SelectionFilter(SelraTix.Filter.AllScObjOfModelSpace));
          if (result.Status == AcEd.PromptStatus.OK && result.Value.Count > 0)
            arrObjects = result.Value.GetObjectIds();
        }
        catch (AcRx.Exception exc) { string s = exc.Message; }
      };
      // Reads the ids out of the selection set at nPos. It is only called after the caller has
      // checked that this argument's type code is SelectionSet.
      MethodInvoker2 getObjectsbyArg = delegate(int nPos)
      {
        arrObjects = ((AcEd.SelectionSet)arrArgs[nPos].Value).GetObjectIds();
      };
      if (rb != null)
        {
          arrArgs = rb.AsArray();
          nCount = arrArgs.Length;
          // The first argument may be the filter or the objects. Any other type is ignored here
          // and leaves the defaults in place.
          switch ((AcRx.LispDataType)arrArgs[0].TypeCode)
          {
            case AcRx.LispDataType.Int16: nFilter = Convert.ToInt32(arrArgs[0].Value); break;
            case AcRx.LispDataType.SelectionSet: getObjectsbyArg(0); break;
            case AcRx.LispDataType.ListBegin: arrObjects = A.TypedValueExtension.GetObjectIds(arrArgs, 0); break;
          }
          // With exactly one argument, a filter alone (or an empty object list) means "all of
          // model space". For example, (selratix_scanalyse_filterfortopology 2) returns only the
          // Area objects among all model-space Sc objects.
          if (nCount == 1)
          {
            if (arrObjects == null || arrObjects.Length == 0) getObjects();
          }
          else
          {
            // With two or more elements the second is read the same way, but there is no SelectAll
            // fallback. If neither argument supplied objects, arrObjects stays null and null is
            // returned.
            switch ((AcRx.LispDataType)arrArgs[1].TypeCode)
            {
              case AcRx.LispDataType.Int16: nFilter = Convert.ToInt32(arrArgs[1].Value); break;
              case AcRx.LispDataType.SelectionSet: getObjectsbyArg(1); break;
              case AcRx.LispDataType.ListBegin: arrObjects = A.TypedValueExtension.GetObjectIds(arrArgs, 1); break;
            }
          }
        }
        else
          getObjects();
      if (arrObjects != null && arrObjects.Length > 0)
      {
        // Each bit of nFilter enables one topology: 1 is Line, 2 is Area, 4 is PPO. Higher bits
        // have no effect.
        Boolean bLine = (nFilter & 1) == 1;
        Boolean bArea = (nFilter & 2) == 2;
        Boolean bPPO = (nFilter & 4) == 4;
        // Only objects that pass GetValidOnly are tested. If none remain, the result is null
        // rather than an empty list.
        var lstForTopology = Eg.ScObjs.FromObjList(arrObjects).GetValidOnly();
        if (lstForTopology.Count > 0)
        {
          A.TypedValueCollection forTopology = new A.TypedValueCollection();
          forTopology.AddListBegin();
          foreach (Eg.ScObj obj in lstForTopology)
          {
            var t = obj.Topology;
            // Objects of any other GeometryType never match. A filter of 0 yields just the list
            // begin and end, an empty list.
            if ((t == Eg.GeometryType.Line && bLine) || (t == Eg.GeometryType.Area && bArea) || (t == Eg.GeometryType.PPO && bPPO))
              forTopology.Add(obj.ObjectId.ToTypedValue());
          }
          forTopology.AddListEnd();
          return forTopology.ToResultBuffer();
        }
      }
      return null;
    }
    /// <summary>
    /// Expects exactly one ObjectId of a non-erased entity. Returns ((AREAOBJ . geometry area)
    /// (AREAISL . area) ("ISLANDS" ...) ("IGNORED" ...) ("EXCLUDE" ...)). The IGNORED sublist is
    /// filled from result.Identic.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_islands")]
    public static AcDb.ResultBuffer LispScAnalyseIslands(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_islands", rb);
      if (rb != null)
      {
        AcDb.TypedValue[] arrVals = rb.AsArray();
        if (arrVals.Length == 1 && arrVals[0].TypeCode == (int)AcRx.LispDataType.ObjectId && !A.Objects.Erased((AcDb.ObjectId)arrVals[0].Value))
        {
          A.TypedValueCollection data = null;
          bool hasFinished = false;
          try
          {
            // The delegate resets data and hasFinished at its start, so a run of it never begins
            // with a partly built list left from an earlier run.
            A.TransactionHelper.Run(delegate(AcDb.Transaction _tr)
            {
              data = null;
              hasFinished = false;
              using (AcDb.Entity ent = _tr.GetObject((AcDb.ObjectId)arrVals[0].Value, AcDb.OpenMode.ForRead) as AcDb.Entity)
              {
                // The comparison uses exact GetType equality, so only Polyline and Polyline2d
                // themselves qualify and subclasses are rejected. An open polyline leaves data
                // null and the function returns null.
                if ((ent.GetType() == typeof(AcDb.Polyline) || ent.GetType() == typeof(AcDb.Polyline2d)) && ((AcDb.Curve)ent).Closed)
                {
                  var result = Analyse.Islands.Get((AcDb.Curve)ent);
                  data = new A.TypedValueCollection();
                  data.AddListBegin();
                  data.AddDottedPair("AREAOBJ", result.AreaGeometry);
                  data.AddDottedPair("AREAISL", result.Area);
                  data.AddListBegin();
                  data.Add("ISLANDS".ToTypedValue());
                  // The header string is added even when a collection is null, so all three
                  // labelled sublists are always present, possibly holding only their label.
                  if (result.Islands != null)
                  {
                    foreach (object o in result.Islands)
                    {
                      data.Add(o.ToTypedValue());
                    }
                  }
                  data.AddListEnd();
                  data.AddListBegin();
                  data.Add("IGNORED".ToTypedValue());
                  if (result.Identic != null)
                  {
                    foreach (object o in result.Identic)
                    {
                      data.Add(o.ToTypedValue());
                    }
                  }
                  data.AddListEnd();
                  data.AddListBegin();
                  data.Add("EXCLUDE".ToTypedValue());
                  if (result.Exclude != null)
                  {
                    foreach (object o in result.Exclude)
                    {
                      data.Add(o.ToTypedValue());
                    }
                  }
                  data.AddListEnd();
                  data.AddListEnd();
                  hasFinished = true;
                }
              }
            });
          }
          catch (AcRx.Exception exc)
          {
            string s = exc.Message;
            // hasFinished becomes true only after the final list end has been added. A list that
            // was fully built before an exception is still returned, while a partly built one is
            // discarded.
            if (!hasFinished) data = null;
          }
          return data == null ? null : data.ToResultBuffer();
        }
      }
      return null;
    }
    /// <summary>
    /// Returns the integer from ScObj.GetOffsetDir for a Polyline or Polyline2d given as a single
    /// ObjectId. The result stays 0 when the argument shape is wrong, the object is of another
    /// type, or an AutoCAD exception is thrown. Unlike the islands function, this one does not
    /// require the curve to be closed and does not reject subclasses, because it uses `is`.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_offsetdir")]
    public static int LispScAnalyseOffsetDir(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_offsetdir", rb);
      int nDir = 0;
      if (rb != null)
      {
        AcDb.TypedValue[] arrVals = rb.AsArray();
        if (arrVals.Length == 1 && arrVals[0].TypeCode == (int)AcRx.LispDataType.ObjectId)
        {
          try
          {
            A.TransactionHelper.Run(delegate(AcDb.Transaction _tr)
            {
              using (AcDb.DBObject ent = _tr.GetObject((AcDb.ObjectId)arrVals[0].Value, AcDb.OpenMode.ForRead))
              {
                if (ent != null && (ent is AcDb.Polyline || ent is AcDb.Polyline2d))
                {
                  nDir = Eg.ScObj.GetOffsetDir(ent as AcDb.Curve);
                  ent.Dispose();
                }
              }
            });
          }
          catch (AcRx.Exception exc) { string s = exc.Message; }
        }
      }
      return nDir;
    }
    /// <summary>
    /// Runs a quantity report and returns its Id as a string. The argument shapes are: none; a
    /// report id; a selection set; an id list; an id followed by a selection set; an id followed by
    /// an id list. Without an id, the current document's report is fetched or created. With an id,
    /// an unknown id returns null and no report is created.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_analyse")]
    public static object LispScAnalyseReportAnalyse(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_analyse", rb);
      if (rb == null)
      {
        //Neuen Report
        var report = Analyse.QuantityReports.GetOrCreate(A.Docs.CurrentDoc);
        // The parameterless Analyse is used only when no objects are passed.
        report.Analyse();
        return report.Id.ToString();
      }
      else
      {
        var arr = rb.AsArray();
        // A single number or text argument is read by GetInt as the id of an existing report.
        if (arr.Length == 1 && IsNumberOrText(arr[0]))
        {
          //Vorhandenen Report auswerten
          int id = GetInt(arr[0]);
          var report = Analyse.QuantityReports.Get(id);
          if (report != null)
          {
            report.Analyse();
            return report.Id.ToString();
          }
          else
            return null;
        }
        else if (arr.Length == 1 && arr[0].TypeCode == (int)AcRx.LispDataType.SelectionSet)
        {
          //Neuen Report für Objektsatz auswertem
          var sel = (AcEd.SelectionSet)arr[0].Value;
          var report = Analyse.QuantityReports.GetOrCreate(A.Docs.CurrentDoc);
          report.Analyse(sel.GetObjectIds());
          return report.Id.ToString();
        }
        else if (arr.Length > 2 && A.TypedValueExtension.GetObjectIds(arr, 0) != null)
        {
          //Neuen Report für Objektarray auswertem
          var report = Analyse.QuantityReports.GetOrCreate(A.Docs.CurrentDoc);
          report.Analyse(A.TypedValueExtension.GetObjectIds(arr, 0));
          return report.Id.ToString();
        }
        else if (arr.Length == 2 && IsNumberOrText(arr[0]) && arr[1].TypeCode == (int)AcRx.LispDataType.SelectionSet)
        {
          //Vorhanden Report für Objektsatz auswerten
          int id = GetInt(arr[0]);
          var sel = (AcEd.SelectionSet)arr[1].Value;
          var report = Analyse.QuantityReports.Get(id);
          if (report != null)
          {
            report.Analyse(sel.GetObjectIds());
            return report.Id.ToString();
          }
          else
            return null;
        }
        else if (arr.Length > 3 && IsNumberOrText(arr[0]) && A.TypedValueExtension.GetObjectIds(arr, 1) != null)
        {
          //Vorhanden Report für Objektarray auswerten
          int id = GetInt(arr[0]);
          var report = Analyse.QuantityReports.Get(id);
          if (report != null)
          {
            report.Analyse(A.TypedValueExtension.GetObjectIds(arr, 1));
            return report.Id.ToString();
          }
          else
            return null;
        }
        // Any other argument shape, such as two numbers, returns nil without touching a report.
        return null;
      }
    }
    /// <summary>
    /// Only the call with no arguments is accepted. It passes a null Document to GetOrCreate rather
    /// than CurrentDoc, and any argument at all yields nil.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_getorcreate")]
    public static object LispScAnalyseReportGetOrCreate(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_getorcreate", rb);
      if (rb == null)
        return Analyse.QuantityReports.GetOrCreate((Bricscad.ApplicationServices.Document)null).Id.ToString();
      else
        return null;
    }
    /// <summary>
    /// For an analysed report, lists the ObjectId of each geometry in InvalidObjects, taken from
    /// its ScObj.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_invalidobjects")]
    public static object LispScAnalyseReportInvalidObjects(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_invalidobjects", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
      {
        A.TypedValueCollection invalidObjects = new A.TypedValueCollection();
        invalidObjects.AddListBegin();
        foreach (Analyse.QuantityReportGeometry geometry in report.InvalidObjects)
          invalidObjects.Add(new AcDb.TypedValue((int)AcRx.LispDataType.ObjectId, geometry.ScObj.ObjectId));
        invalidObjects.AddListEnd();
        return invalidObjects.ToResultBuffer();
      }
      return null;
    }
    /// <summary>
    /// Gets or sets the report's ReadIslands flag. With no arguments it reads the flag of the
    /// current document's report. A single T or nil sets the flag on that report and returns the
    /// new value. A single number or text reads the flag of the report with that id. It returns
    /// false whenever the report doesn't exist, and it never creates one.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_islands")]
    public static bool LispScAnalyseReportIslands(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_islands", rb);
      var doc = A.Docs.CurrentDoc;
      if (rb == null)
      {
        if (Analyse.QuantityReports.Has(doc))
          return Analyse.QuantityReports.Get(doc).ReadIslands;
        else
          return false;
      }
      AcDb.TypedValue[] arr = rb.AsArray();
      // More than two arguments are rejected here. Exactly two match none of the branches below
      // and also end in false, so only zero or one argument has an effect.
      if (arr.Length > 2)
        return false;
      if (arr.Length == 1 && (arr[0].TypeCode == (int)AcRx.LispDataType.Nil || arr[0].TypeCode == (int)AcRx.LispDataType.T_atom))
      {
        if (Analyse.QuantityReports.Has(doc))
        {
          var report = Analyse.QuantityReports.Get(doc);
          // The flag becomes true only for T. A nil argument clears it.
          report.ReadIslands = arr[0].TypeCode == (int)AcRx.LispDataType.T_atom;
          return report.ReadIslands;
        }
        else
          return false;
      }
      else if (arr.Length == 1 && IsNumberOrText(arr[0]))
      {
        int id = GetInt(arr[0]);
        if (Analyse.QuantityReports.Has(id))
          return Analyse.QuantityReports.Get(id).ReadIslands;
        else
          return false;
      }
      return false;
    }
    /// <summary>
    /// Returns the ids from GetIslands as a list, or null when the collection is empty rather than
    /// an empty list.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_islandsobjects")]
    public static AcDb.ResultBuffer LispScAnalyseReportIslandsObjects(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_islandsobjects", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
      {
        AcDb.ObjectIdCollection islands = report.GetIslands();
        if (islands.Count > 0)
        {
          A.TypedValueCollection islandObjects = new A.TypedValueCollection();
          islandObjects.AddListBegin();
          foreach (AcDb.ObjectId id in islands)
            islandObjects.Add(id.ToTypedValue());
          islandObjects.AddListEnd();
          return islandObjects.ToResultBuffer();
        }
      }
      return null;
    }
    /// <summary>
    /// Converts the report's ValidObjects with AsMapData into a ResultBuffer.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_mapdata")]
    public static object LispScAnalyseReportMapData(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_mapdata", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
        return A.ResultBufferExtension.CreateResultBuffer(report.ValidObjects.AsMapData());
      return null;
    }
    /// <summary>
    /// Reads the report name, or sets it when a second Text argument follows the report reference.
    /// A non-text second argument returns nil and leaves the name unchanged.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_name")]
    public static string LispScAnalyseReportName(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_name", rb);
      var report = GetReport(rb);
      if (report != null)
      {
        if (A.ResultBufferExtension.Count(rb) > 1)
        {
          AcDb.TypedValue[] arr = rb.AsArray();
          if (arr[1].TypeCode == (int)AcRx.LispDataType.Text)
          {
            report.Name = arr[1].Value.ToString();
            return report.Name;
          }
          return null;
        }
        return report.Name;
      }
      return null;
    }
    /// <summary>
    /// Same get/set pattern as the name function, applied to report.Path.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_path")]
    public static string LispScAnalyseReportPath(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_path", rb);
      var report = GetReport(rb);
      if (report != null)
      {
        if (A.ResultBufferExtension.Count(rb) > 1)
        {
          AcDb.TypedValue[] arr = rb.AsArray();
          if (arr[1].TypeCode == (int)AcRx.LispDataType.Text)
          {
            report.Path = arr[1].Value.ToString();
            return report.Path;
          }
          return null;
        }
        return report.Path;
      }
      return null;
    }
    /// <summary>
    /// Gets or sets the object set of a report. As a getter, with no arguments or a single id, it
    /// returns the ids as a list, or null when the report is missing or has no objects. As a
    /// setter, given a selection set or id list, optionally preceded by an id, it replaces
    /// report.Objects and returns the report Id. The current document's report is created when no
    /// id is given.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_objects")]
    public static object LispScAnalyseReportObjects(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_objects", rb);
      if (rb == null)
      {
        if (Analyse.QuantityReports.Has(A.Docs.CurrentDoc))
        {
          var report = Analyse.QuantityReports.Get(A.Docs.CurrentDoc);
          if (report.Objects.Count() > 0)
          {
            A.TypedValueCollection objects = new A.TypedValueCollection();
            objects.AddListBegin();
            foreach (AcDb.ObjectId id in report.Objects)
              objects.Add(new AcDb.TypedValue((int)AcRx.LispDataType.ObjectId, id));
            objects.AddListEnd();
            return objects.ToResultBuffer();
          }
        }
        return null;
      }
      else
      {
        var arr = rb.AsArray();
        // Assigned inside the conditions below, so the list is parsed only once for the branch
        // that uses it.
        AcDb.ObjectId[] ids;
        if (arr.Length == 1 && IsNumberOrText(arr[0]))
        {
          int id = GetInt(arr[0]);
          if (Analyse.QuantityReports.Has(id))
          {
            var report = Analyse.QuantityReports.Get(id);
            if (report.Objects.Count() > 0)
            {
              A.TypedValueCollection objects = new A.TypedValueCollection();
              objects.AddListBegin();
              foreach (AcDb.ObjectId objId in report.Objects)
                objects.Add(new AcDb.TypedValue((int)AcRx.LispDataType.ObjectId, objId));
              objects.AddListEnd();
              return objects.ToResultBuffer();
            }
          }
          return null;
        }
        else if (arr.Length == 1 && arr[0].TypeCode == (int)AcRx.LispDataType.SelectionSet)
        {
          var sel = (AcEd.SelectionSet)arr[0].Value;
          // This replaces the object set without analysing it; selratix_scanalyse_report_analyse
          // must be called before any result queries see the new objects.
          var report = Analyse.QuantityReports.GetOrCreate(A.Docs.CurrentDoc);
          report.Objects = sel.GetObjectIds();
          return report.Id.ToString();
        }
        else if (arr.Length == 2 && arr[1].TypeCode == (int)AcRx.LispDataType.SelectionSet)
        {
          int id = GetInt(arr[0]);
          if (Analyse.QuantityReports.Has(id))
          {
            var report = Analyse.QuantityReports.Get(id);
            var sel = (AcEd.SelectionSet)arr[1].Value;
            report.Objects = sel.GetObjectIds();
            return report.Id.ToString();
          }
          else
            return null;
        }
        else if (arr.Length > 2 && (ids = A.TypedValueExtension.GetObjectIds(arr, 0)) != null)
        {
          var report = Analyse.QuantityReports.GetOrCreate(A.Docs.CurrentDoc);
          report.Objects = ids;
          return report.Id.ToString();
        }
        else if (arr.Length > 3 && IsNumberOrText(arr[0]) && (ids = A.TypedValueExtension.GetObjectIds(arr, 1)) != null)
        {
          int id = GetInt(arr[0]);
          if (Analyse.QuantityReports.Has(id))
          {
            var report = Analyse.QuantityReports.Get(id);
            report.Objects = ids;
            return report.Id.ToString();
          }
          else
            return null;
        }
        return null;
      }
    }
    /// <summary>
    /// Every record from UsedDefinitions.AsRecords is appended through AddRecord inside one
    /// enclosing list.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_useddefs")]
    public static object LispScAnalyseReportUsedDefs(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_useddefs", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
      {
        A.TypedValueCollection usedDefs = new A.TypedValueCollection();
        usedDefs.AddListBegin();
        report.UsedDefinitions.AsRecords().ForEach(usedDefs.AddRecord);
        usedDefs.AddListEnd();
        return usedDefs.ToResultBuffer();
      }
      return null;
    }
    /// <summary>
    /// Returns the records of the whole report through report.AsRecords, not a single category.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_validdata")]
    public static object LispScAnalyseReportValidData(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_validdata", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
        return A.ResultBufferExtension.CreateResultBuffer(report.AsRecords());
      return null;
    }
    /// <summary>
    /// Same pattern as invalidobjects, but lists the ObjectIds of ValidObjects.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_validobjects")]
    public static object LispScAnalyseReportValidObjects(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_validobjects", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
      {
        A.TypedValueCollection validObjects = new A.TypedValueCollection();
        validObjects.AddListBegin();
        foreach (Analyse.QuantityReportGeometry geometry in report.ValidObjects)
          validObjects.Add(new AcDb.TypedValue((int)AcRx.LispDataType.ObjectId, geometry.ScObj.ObjectId));
        validObjects.AddListEnd();
        return validObjects.ToResultBuffer();
      }
      return null;
    }
    /// <summary>
    /// The valid-record queries below all share one pattern: an analysed report turns one
    /// collection into records. This one uses ValidPolygons.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_validpolygons")]
    public static object LispScAnalyseReportValidPolygons(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_validpolygons", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
        return A.ResultBufferExtension.CreateResultBuffer(report.ValidPolygons.AsRecords());
      return null;
    }
    [AcRx.LispFunction("selratix_scanalyse_report_validpolylines")]
    public static object LispScAnalyseReportValidPolylines(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_validpolylines", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
        return A.ResultBufferExtension.CreateResultBuffer(report.ValidPolylines.AsRecords());
      return null;
    }
    /// <summary>
    /// The "points" query is served from ValidSymbols.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_validpoints")]
    public static object LispScAnalyseReportValidPoints(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_validpoints", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
        return A.ResultBufferExtension.CreateResultBuffer(report.ValidSymbols.AsRecords());
      return null;
    }
    /// <summary>
    /// Returns the combined ValidSymbolsOrPPOs collection, not the union of the separate points and
    /// PPOs queries.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_report_validpointsorppos")]
    public static object LispScAnalyseReportValidPointsOrPPOs(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_validpointsorppos", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
        return A.ResultBufferExtension.CreateResultBuffer(report.ValidSymbolsOrPPOs.AsRecords());
      return null;
    }
    [AcRx.LispFunction("selratix_scanalyse_report_validppos")]
    public static object LispScAnalyseReportValidPPOs(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_validppos", rb);
      var report = GetReport(rb);
      if (report != null && report.HasResult)
        return A.ResultBufferExtension.CreateResultBuffer(report.ValidPPOs.AsRecords());
      return null;
    }

    /// <summary>
    /// Registered under two LISP names that call the same method. Returns the string from a report
    /// summary. With no arguments, Export.ReportSummaryDatabase is given a null name and null ids.
    /// </summary>
    [AcRx.LispFunction("selratix_scanalyse_reportsummary")]
    [AcRx.LispFunction("selratix_scanalyse_report_summary")]
    public static string LispScAnalyseReportSummary(AcDb.ResultBuffer rb)
    {
      WriteLog("selratix_scanalyse_report_summary", rb);
      if (rb == null)
        return Analyse.Export.ReportSummaryDatabase(null, (AcDb.ObjectId[])null);
      else
      {
        int nPos = 0;
        string name = null;
        AcDb.TypedValue[] arr = rb.AsArray();
        
        // Text is tested before IsNumberOrText, so a leading string is always taken as the summary
        // name and never as a report id. The remaining arguments are then read from position 1.
        if (arr[0].TypeCode == (int)AcRx.LispDataType.Text)
        {
          name = arr[0].Value.ToString();
          nPos = 1;
        }
        else if (IsNumberOrText(arr[0]))
        {
          if (Analyse.QuantityReports.Has(GetInt(arr[0])))
            return Analyse.QuantityReports.Get(GetInt(arr[0])).CreateReportSummaryDatabase();
          return null;
        }
        // A name with nothing after it produces a summary with that name and null ids.
        if (nPos >= arr.Length)
          return Analyse.Export.ReportSummaryDatabase(name, (AcDb.ObjectId[])null);
        // After a name, an Int16 or Int32 picks an existing report, whose summary is created under
        // that name.
        if (arr[nPos].TypeCode == (int)AcRx.LispDataType.Int16 || arr[nPos].TypeCode == (int)AcRx.LispDataType.Int32)
        {
          if (Analyse.QuantityReports.Has(GetInt(arr[nPos])))
            return Analyse.QuantityReports.Get(GetInt(arr[nPos])).CreateReportSummaryDatabase(name);
          else
            return null;
        }
        else if (arr[nPos].TypeCode == (int)AcRx.LispDataType.SelectionSet)
        {
          var sel = (AcEd.SelectionSet)arr[nPos].Value;
          // An empty selection set produces no summary and falls through to null.
          if (sel.Count > 0)
            return Analyse.Export.ReportSummaryDatabase(name, sel.GetObjectIds());
        }
        else
        {
          AcDb.ObjectId[] ids;
          // The Length > 2 check is made on the whole array, not counted from nPos. When the
          // arguments are not an id list, they are tried as records instead.
          if (arr.Length > 2 && (ids = A.TypedValueExtension.GetObjectIds(arr, nPos)) != null)
            return Analyse.Export.ReportSummaryDatabase(name, ids);
          // Records are used only when at least one is parsed. Otherwise the function returns
          // null.
          var records = A.TypedValueExtension.GetRecords(arr, nPos);
          if (records != null && records.Count > 0)
            return Analyse.Export.ReportSummaryDatabase(name, records);
        }
        return null;
      }
    }
    #endregion
  }
}
