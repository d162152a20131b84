/*
 * Exposes analysis and quantity-report features to AutoLISP: each method carries a LispFunction
 * attribute, reads its arguments from a ResultBuffer, calls into Islands, ScObj, QuantityReports
 * or Export, and hands back a LISP list, string, number, flag or nil. Reports are located either
 * through the current document or through a number-or-text report ID, and the creating forms
 * return the report's Id as a string so later calls can name it. The result getters return nil
 * unless the report's HasResult is true, so callers set objects and run an analyse call before
 * reading valid, invalid, island or record data. Bad argument shapes give nil (or 0/false) instead
 * of raising errors into LISP.
 */
namespace braraVia
{
    using System;
    using System.Linq;

    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Runtime;

    using braraVia;
    using braraVia.AutoCAD;
    using braraVia.Common;
    using braraVia.Analyse;
    using braraVia.SelraTix;

    using Exception = Autodesk.AutoCAD.Runtime.Exception;

    public partial class ScFunctions
    {
        /// <summary>
        /// <para>selratix_scanalyse_islands</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_islands")]
        public static ResultBuffer LispScAnalyseIslands(ResultBuffer rb)
        {
            // rbReturn stays null unless a single, non-erased, closed polyline passes every check,
            // so LISP receives nil for any other input.
            ResultBuffer rbReturn = null;
            // Each function here logs its LISP name and raw arguments before any validation, so
            // rejected calls are logged too.
            WriteLog("selratix_scanalyse_islands", rb);

            if (rb != null)
            {
                TypedValue[] arrVals = rb.AsArray();
                // Exactly one argument, of ename type and not reported erased by Objects.Erased;
                // any other shape skips the transaction and returns nil.
                if (arrVals.Length == 1 && arrVals[0].TypeCode == (int)LispDataType.ObjectId && !braraVia.AutoCAD.Objects.Erased((ObjectId)arrVals[0].Value))
                {
                    // Both variables live outside the lambda so the built list survives the
                    // transaction and the catch block can decide whether to keep it.
                    TypedValueCollection coll = null;
                    bool hasFinished = false;
                    try
                    {
                        TransactionHelper.Run(_tr =>
                        {
                            // Resetting at the start of the callback means the result only
                            // reflects what this callback run builds.
                            coll = null;
                            hasFinished = false;

                            using (Entity ent = _tr.GetObject((ObjectId)arrVals[0].Value, OpenMode.ForRead) as Entity)
                            {
                                // The check compares exact runtime types, so subclasses of
                                // Polyline or Polyline2d are rejected here, while the
                                // offset-direction function below accepts them via `is`.
                                if (ent != null && (ent.GetType() == typeof(Polyline) || ent.GetType() == typeof(Polyline2d)))
                                {
                                    Curve curve = (Curve)ent;
                                    // Open curves give no island data and the function returns
                                    // nil.
                                    if (curve.Closed)
                                    {
                                        IslandData data = Islands.Get(curve);
                                        // Resulting shape: one outer list holding the AREAOBJ and
                                        // AREAISL dotted pairs followed by three sublists, each
                                        // starting with its tag string, e.g. ((AREAOBJ . a)
                                        // (AREAISL . b) ("ISLANDS" ...) ("IGNORED" ...) ("EXCLUDE"
                                        // ...)).
                                        coll = new TypedValueCollection();
                                        coll.AddListBegin();
                                        coll.AddDottedPair("AREAOBJ", data.AreaGeometry);
                                        coll.AddDottedPair("AREAISL", data.Area);

                                        coll.AddListBegin();
                                        coll.Add("ISLANDS".ToTypedValue());
                                        // A null collection still yields its tagged sublist, just
                                        // with only the tag, so the list keeps the same
                                        // five-element layout for LISP code that indexes into it.
                                        if (data.Islands != null)
                                        {
                                            // Each element is converted with ToTypedValue, so the
                                            // element type decides the LISP type written.
                                            foreach (object obj in data.Islands) coll.Add(obj.ToTypedValue());
                                        }
                                        coll.AddListEnd();

                                        coll.AddListBegin();
                                        coll.Add("IGNORED".ToTypedValue());
                                        // The Identic collection of the island data is published
                                        // under the IGNORED tag.
                                        if (data.Identic != null)
                                        {
                                            foreach (object obj in data.Identic) coll.Add(obj.ToTypedValue());
                                        }
                                        coll.AddListEnd();

                                        coll.AddListBegin();
                                        coll.Add("EXCLUDE".ToTypedValue());
                                        if (data.Exclude != null)
                                        {
                                            foreach (object obj in data.Exclude) coll.Add(obj.ToTypedValue());
                                        }
                                        coll.AddListEnd();
                                        // This second AddListEnd closes the outer list opened
                                        // before AREAOBJ.
                                        coll.AddListEnd();

                                        // Set only after the outer list is closed, so the catch
                                        // can tell a complete collection from one interrupted
                                        // midway.
                                        hasFinished = true;

                                        curve.Dispose();
                                    }
                                    curve = null;
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        string created = ex.Message;
                        // An exception after hasFinished was set keeps the finished collection;
                        // one thrown earlier discards the partial list so LISP gets nil rather
                        // than an unbalanced list.
                        if (!hasFinished) coll = null;
                    }

                    // Conversion to a ResultBuffer happens after the transaction has ended, using
                    // only the collected values.
                    rbReturn = coll == null ? null : coll.ToResultBuffer();
                }
            }

            return rbReturn;
        }


        /// <summary>
        /// <para>(trm (ScAnalyse_OffsetDir [ename]))</para>
        /// <para>Gibt an für ein Offset, ob es nach Innen(-1) oder Außen(1) geht</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_offsetdir")]
        public static int LispScAnalyseOffsetDir(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_offsetdir", rb);

            // 0 is what LISP receives whenever no direction is determined: no argument, wrong
            // argument shape, not a polyline, or an exception; the summary documents -1 for inward
            // and 1 for outward.
            int nDir = 0;

            if (rb != null)
            {
                TypedValue[] arrVals = rb.AsArray();
                // No erased check is made here; anything that throws while opening the object or
                // computing the direction is caught below and leaves nDir at 0.
                if (arrVals.Length == 1 && arrVals[0].TypeCode == (int)LispDataType.ObjectId)
                {

                    try
                    {
                        TransactionHelper.Run(_tr =>
                        {
                            using (DBObject dbObj = _tr.GetObject((ObjectId)arrVals[0].Value, OpenMode.ForRead))
                            {
                                // `is` also admits subclasses of Polyline and Polyline2d, unlike
                                // the exact type test in the islands function.
                                if (dbObj != null && (dbObj is Polyline || dbObj is Polyline2d))
                                {
                                    // The direction value comes from ScObj.GetOffsetDir and is
                                    // returned unchanged.
                                    nDir = braraVia.SelraTix.ScObj.GetOffsetDir(dbObj as Curve);
                                    dbObj.Dispose();
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        string ignore = ex.Message;
                    }
                }
            }

            return nDir;
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_analyse</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_analyse")]
        public static object LispScAnalyseReportAnalyse(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_analyse", rb);
            // Without arguments the current document's report is fetched or created and analysed
            // over its own object set; the report Id is returned as a string.
            if (rb == null)
            {
                QuantityReport report = QuantityReports.GetOrCreate(Docs.CurrentDoc);
                report.Analyse();
                return report.Id.ToString();
            }
            else
            {
                TypedValue[] arrVals = rb.AsArray();
                // A single number or text argument is treated as a report ID; an unknown ID
                // returns nil and, unlike the no-argument form, no report is created.
                if (arrVals.Length == 1 && IsNumberOrText(arrVals[0]))
                {
                    int nID = GetInt(arrVals[0]);
                    QuantityReport report = QuantityReports.Get(nID);
                    if (report != null)
                    {
                        report.Analyse();
                        return report.Id.ToString();
                    }
                    else return null;
                }
                else if (arrVals.Length == 1 && arrVals[0].TypeCode == (int)LispDataType.SelectionSet)
                {
                    // A selection set alone analyses its entities using the current document's
                    // report, creating it if needed.
                    SelectionSet selSet = (SelectionSet)arrVals[0].Value;
                    QuantityReport report = QuantityReports.GetOrCreate(Docs.CurrentDoc);
                    report.Analyse(selSet.GetObjectIds());
                    return report.Id.ToString();
                }
                else if (arrVals.Length >= 3 && braraVia.AutoCAD.TypedValueExtension.GetObjectIds(arrVals, 0) != null)
                {
                    ObjectId[] ids = braraVia.AutoCAD.TypedValueExtension.GetObjectIds(arrVals, 0);
                    QuantityReport report = QuantityReports.GetOrCreate(Docs.CurrentDoc);
                    report.Analyse(ids);
                    return report.Id.ToString();
                }
                else if (arrVals.Length == 2 && IsNumberOrText(arrVals[0]) && arrVals[1].TypeCode == (int)LispDataType.SelectionSet)
                {
                    int nID = GetInt(arrVals[0]);
                    SelectionSet selSet = (SelectionSet)arrVals[1].Value;
                    QuantityReport report = QuantityReports.Get(nID);
                    if (report != null)
                    {
                        report.Analyse(selSet.GetObjectIds());
                        return report.Id.ToString();
                    }
                    else return null;
                }
                else if (arrVals.Length > 3 && IsNumberOrText(arrVals[0]) && braraVia.AutoCAD.TypedValueExtension.GetObjectIds(arrVals, 1) != null)
                {
                    int nID = GetInt(arrVals[0]);
                    ObjectId[] ids = braraVia.AutoCAD.TypedValueExtension.GetObjectIds(arrVals, 1);
                    QuantityReport report = QuantityReports.Get(nID);
                    if (report != null)
                    {
                        report.Analyse(ids);
                        return report.Id.ToString();
                    }
                    else return null;
                }
                else return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_getorcreate</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_getorcreate")]
        public static object LispScAnalyseReportGetOrCreate(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_getorcreate", rb);
            // Only the argument-less form is accepted; it passes null to GetOrCreate and returns
            // the resulting Id as a string, while any argument returns nil.
            if (rb == null) return QuantityReports.GetOrCreate(null).Id.ToString();
            return null;
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_invalidobjects</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_invalidobjects")]
        public static object LispScAnalyseReportInvalidObjects(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_invalidobjects", rb);
            // GetReport resolves the report from the arguments; the list is built only when a
            // report was found and has a result.
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                TypedValueCollection coll = new TypedValueCollection();
                coll.AddListBegin();
                // Each invalid geometry is reported by its ScObj's ObjectId; with no invalid
                // objects the opened and closed list is empty.
                foreach (QuantityReportGeometry geom in report.InvalidObjects) coll.Add(new TypedValue((int)LispDataType.ObjectId, geom.ScObj.ObjectId));
                coll.AddListEnd();
                return coll.ToResultBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_islands</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_islands")]
        public static bool LispScAnalyseReportIslands(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_islands", rb);
            // Reads or sets the report's ReadIslands flag; every failure path returns false, which
            // LISP cannot tell apart from a flag that is off.
            Document doc = Docs.CurrentDoc;
            if (rb == null)
            {
                // No report is created here; without one for the current document the answer is
                // false.
                if (QuantityReports.Has(doc))
                {
                    QuantityReport report = QuantityReports.Get(doc);
                    return report.ReadIslands;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                TypedValue[] arrVals = rb.AsArray();
                // Two-value lists pass this guard but match no branch below, so they also return
                // false; only single-value forms do anything.
                if (arrVals.Length > 2) return false;

                // A single T or nil sets the flag on the current document's report: T stores true,
                // nil stores false, and the stored value is returned.
                if (arrVals.Length == 1 && (arrVals[0].TypeCode == (int)LispDataType.Nil || arrVals[0].TypeCode == (int)LispDataType.T_atom))
                {
                    if (QuantityReports.Has(doc))
                    {
                        QuantityReport report = QuantityReports.Get(doc);
                        report.ReadIslands = arrVals[0].TypeCode == (int)LispDataType.T_atom;
                        return report.ReadIslands;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (arrVals.Length == 1 && IsNumberOrText(arrVals[0]))
                {
                    // A report ID can only read the flag; setting it by ID is not supported by any
                    // branch.
                    int nReportID = GetInt(arrVals[0]);
                    if (QuantityReports.Has(nReportID)) return QuantityReports.Get(nReportID).ReadIslands;
                    else return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_islandsobjects</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_islandsobjects")]
        public static ResultBuffer LispScAnalyseReportIslandsObjects(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_islandsobjects", rb);
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                // Unlike the invalid-objects function, an empty island set returns nil rather than
                // an empty list.
                ObjectIdCollection ids = report.GetIslands();
                if (ids.Count > 0)
                {
                    TypedValueCollection coll = new TypedValueCollection();
                    coll.AddListBegin();
                    foreach (ObjectId id in ids) coll.Add(id.ToTypedValue());
                    coll.AddListEnd();
                    return coll.ToResultBuffer();
                }
                else return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_mapdata</para>
        /// <para>Gibt die MAP-Daten der gültigen Objekte des Berichts zurück</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_mapdata")]
        public static object LispScAnalyseReportMapData(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_mapdata", rb);
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                // The valid objects are converted with AsMapData and returned as a ResultBuffer.
                return report.ValidObjects.AsMapData().CreateResultBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>(setq name (selratix_scanalyse_report_name))</para>
        /// <para>Name des Berichts. Liefert String, sonst NIL</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_name")]
        public static string LispScAnalyseReportName(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_name", rb);
            QuantityReport report = GetReport(rb);
            if (report != null)
            {
                // A second argument switches to setter mode; rb.Count() enumerates the buffer, and
                // only the value at index 1 is read here, the first being left to GetReport.
                if (rb.Count() > 1)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    // A text second value stores the name and returns it; any other second value
                    // returns nil and leaves the name unchanged.
                    if (arrVals[1].TypeCode == (int)LispDataType.Text)
                    {
                        report.Name = arrVals[1].Value.ToString();
                        return report.Name;
                    }
                    else
                        return null;
                }
                else
                    return report.Name;
            }
            else
                return null;
        }

        /// <summary>
        /// <para>(setq path (selratix_scanalyse_report_path))</para>
        /// <para>Pfad für Bericht. Liefert String, sonst NIL</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_path")]
        public static string LispScAnalyseReportPath(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_path", rb);
            QuantityReport report = GetReport(rb);
            if (report != null)
            {
                // Same getter/setter pattern as the name function: a text second value replaces
                // Path, a non-text one returns nil without changing it.
                if (rb.Count() > 1)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    if (arrVals[1].TypeCode == (int)LispDataType.Text)
                    {
                        report.Path = arrVals[1].Value.ToString();
                        return report.Path;
                    }
                    else
                        return null;
                }
                else
                    return report.Path;
            }
            else
                return null;
        }

        /// <summary>
        /// <para>(SELRATIX_ANALYSE_REPORT_OBJECTS [report-ID%])</para>
        /// <para>Feststellung einer Analyse-Objekt-Liste</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_objects")]
        public static object LispScAnalyseReportObjects(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_objects", rb);

            // Without arguments the current document's report objects are returned as an ename
            // list; nil comes back when no report exists or it holds no objects.
            if (rb == null)
            {
                Document doc = Docs.CurrentDoc;
                if (QuantityReports.Has(doc))
                {
                    QuantityReport report = QuantityReports.Get(doc);
                    // Count() enumerates Objects; an empty set gives nil rather than an empty
                    // list.
                    if (report.Objects.Count() > 0)
                    {
                        TypedValueCollection coll = new TypedValueCollection();
                        coll.AddListBegin();
                        foreach (ObjectId id in report.Objects) coll.Add(new TypedValue((int)LispDataType.ObjectId, id));
                        coll.AddListEnd();
                        return coll.ToResultBuffer();
                    }
                }
                return null;
            }
            else
            {
                TypedValue[] arrVals = rb.AsArray();
                // A single ID reads that report's objects, with the same nil rules as the
                // current-document form.
                if (arrVals.Length == 1 && IsNumberOrText(arrVals[0]))
                {
                    int nReportID = GetInt(arrVals[0]);
                    if (QuantityReports.Has(nReportID))
                    {
                        QuantityReport report = QuantityReports.Get(nReportID);
                        if (report.Objects.Count() > 0)
                        {
                            TypedValueCollection coll = new TypedValueCollection();
                            coll.AddListBegin();
                            foreach (ObjectId id in report.Objects) coll.Add(new TypedValue((int)LispDataType.ObjectId, id));
                            coll.AddListEnd();
                            return coll.ToResultBuffer();
                        }
                    }
                    return null;
                }
                else if (arrVals.Length == 1 && arrVals[0].TypeCode == (int)LispDataType.SelectionSet)
                {
                    // The setter forms return the report Id string instead of a list; a selection
                    // set alone goes to the current document's report, creating it if needed.
                    SelectionSet selSet = (SelectionSet)arrVals[0].Value;
                    QuantityReport report = QuantityReports.GetOrCreate(Docs.CurrentDoc);
                    // Assignment replaces the whole object set; nothing from a previous assignment
                    // is kept.
                    report.Objects = selSet.GetObjectIds();
                    return report.Id.ToString();
                }
                else if (arrVals.Length == 2 && arrVals[1].TypeCode == (int)LispDataType.SelectionSet)
                {
                    // ID plus selection set replaces the objects of an existing report only; an
                    // unknown ID returns nil.
                    int nReportID = GetInt(arrVals[0]);
                    if (QuantityReports.Has(nReportID))
                    {
                        QuantityReport report = QuantityReports.Get(nReportID);
                        SelectionSet selSet = (SelectionSet)arrVals[1].Value;
                        report.Objects = selSet.GetObjectIds();
                        return report.Id.ToString();
                    }
                    else return null;
                }
                else if (arrVals.Length >= 3 && braraVia.AutoCAD.TypedValueExtension.GetObjectIds(arrVals, 0) != null)
                {
                    ObjectId[] ids = braraVia.AutoCAD.TypedValueExtension.GetObjectIds(arrVals, 0);
                    QuantityReport report = QuantityReports.GetOrCreate(Docs.CurrentDoc);
                    report.Objects = ids;
                    return report.Id.ToString();
                }
                else if (arrVals.Length > 3 && IsNumberOrText(arrVals[0]) && braraVia.AutoCAD.TypedValueExtension.GetObjectIds(arrVals, 1) != null)
                {
                    int nReportID = GetInt(arrVals[0]);
                    ObjectId[] ids = braraVia.AutoCAD.TypedValueExtension.GetObjectIds(arrVals, 1);
                    if (QuantityReports.Has(nReportID))
                    {
                        QuantityReport report = QuantityReports.Get(nReportID);
                        report.Objects = ids;
                        return report.Id.ToString();
                    }
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_useddefs</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_useddefs")]
        public static object LispScAnalyseReportUsedDefs(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_useddefs", rb);
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                TypedValueCollection coll = new TypedValueCollection();
                coll.AddListBegin();
                // Each record from UsedDefinitions.AsRecords is added through AddRecord inside a
                // single outer list.
                report.UsedDefinitions.AsRecords().ForEach(coll.AddRecord);
                coll.AddListEnd();
                return coll.ToResultBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_validdata</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_validdata")]
        public static object LispScAnalyseReportValidData(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_validdata", rb);
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                // The whole report is turned into records here, while the functions below each
                // convert only one valid subset.
                DataRecords records = report.AsRecords();
                return records.CreateResultBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_validobjects</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_validobjects")]
        public static object LispScAnalyseReportValidObjects(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_validobjects", rb);
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                TypedValueCollection coll = new TypedValueCollection();
                coll.AddListBegin();
                foreach (QuantityReportGeometry geom in report.ValidObjects) coll.Add(new TypedValue((int)LispDataType.ObjectId, geom.ScObj.ObjectId));
                coll.AddListEnd();
                return coll.ToResultBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_validpolygons</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_validpolygons")]
        public static object LispScAnalyseReportValidPolygons(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_validpolygons", rb);
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                // Only the ValidPolygons subset is converted to records.
                DataRecords records = report.ValidPolygons.AsRecords();
                return records.CreateResultBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_validpolylines</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_validpolylines")]
        public static object LispScAnalyseReportValidPolylines(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_validpolylines", rb);
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                // Only the ValidPolylines subset is converted to records.
                DataRecords records = report.ValidPolylines.AsRecords();
                return records.CreateResultBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_validpoints</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_validpoints")]
        public static object LispScAnalyseReportValidPoints(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_validpoints", rb);
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                // This "points" entry returns records of the report's ValidSymbols collection.
                DataRecords records = report.ValidSymbols.AsRecords();
                return records.CreateResultBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_validpointsorppos</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_validpointsorppos")]
        public static object LispScAnalyseReportValidPointsOrPPOs(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_validpointsorppos", rb);
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                // Returns records of the combined ValidSymbolsOrPPOs collection.
                DataRecords records = report.ValidSymbolsOrPPOs.AsRecords();
                return records.CreateResultBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_validppos</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_validppos")]
        public static object LispScAnalyseReportValidPPOs(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_validppos", rb);
            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                // Returns records of the ValidPPOs collection only.
                DataRecords records = report.ValidPPOs.AsRecords();
                return records.CreateResultBuffer();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_summary</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_reportsummary")]
        [LispFunction("selratix_scanalyse_report_summary")]
        public static string LispScAnalyseReportSummary(ResultBuffer rb)
        {
            // Both LISP names route here, and the log always records the underscored name.
            WriteLog("selratix_scanalyse_report_summary", rb);
            if (rb == null)
            {
                // A typed null ObjectId[] variable makes the call resolve to the ObjectId[]
                // overload of ReportSummaryDatabase; no argument means no file name and no id set.
                ObjectId[] ids = null;
                return Export.ReportSummaryDatabase(null, ids);
            }
            else
            {
                int nPos = 0;
                string filename = null;
                TypedValue[] arrVals = rb.AsArray();

                // Text is checked before IsNumberOrText, so a leading string always becomes the
                // file name and the next value is read at index 1; an ID given as text here is
                // taken as a file name.
                if (arrVals[0].TypeCode == (int)LispDataType.Text)
                {
                    filename = arrVals[0].Value.ToString();
                    nPos += 1;
                }
                else if (IsNumberOrText(arrVals[0]))
                {
                    // A leading non-text number is a report ID: that report creates its own
                    // summary and any further arguments are ignored; an unknown ID returns nil.
                    if (QuantityReports.Has(GetInt(arrVals[0]))) return QuantityReports.Get(GetInt(arrVals[0])).CreateReportSummaryDatabase();
                    else return null;
                }

                // A file name with nothing after it produces the summary with that name and no id
                // set.
                if (nPos >= arrVals.Length)
                {
                    ObjectId[] ids = null;
                    return Export.ReportSummaryDatabase(filename, ids);
                }

                // After a file name only Int16 or Int32 values count as report IDs, e.g. ("name"
                // 7) writes report 7's summary to that name; text IDs are not accepted at this
                // position.
                if (arrVals[nPos].TypeCode == (int)LispDataType.Int16 || arrVals[nPos].TypeCode == (int)LispDataType.Int32)
                {
                    if (QuantityReports.Has(GetInt(arrVals[nPos])))
                    {
                        return QuantityReports.Get(GetInt(arrVals[nPos])).CreateReportSummaryDatabase(filename);
                    }
                    else return null;
                }
                else
                {
                    ObjectId[] ids = null;
                    if (arrVals[nPos].TypeCode == (int)LispDataType.SelectionSet)
                    {
                        SelectionSet selSet = (SelectionSet)arrVals[nPos].Value;
                        // A non-empty selection set is summarised by its ids; an empty one falls
                        // through to the final nil.
                        if (selSet.Count > 0) return Export.ReportSummaryDatabase(filename, selSet.GetObjectIds());
                    }
                    else
                    {
                        // With more than two values an id list is tried first, then records are
                        // read from nPos; if neither gives data the function returns nil.
                        if (arrVals.Length > 2)
                        {
                            ids = arrVals.GetObjectIds(nPos);
                            if (ids != null) return Export.ReportSummaryDatabase(filename, ids);
                        }
                        DataRecords records = arrVals.GetRecords(nPos);
                        if (records != null && records.Count > 0) return Export.ReportSummaryDatabase(filename, records);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// <para>selratix_scanalyse_report_writedxf</para>
        /// </summary>
        [LispFunction("selratix_scanalyse_report_writedxf")]
        public static string LispScAnalyseReportWriteDXF(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_report_writedxf", rb);
            // Writes a DXF for a report and returns WriteDXF's string result, or nil when no
            // matching report exists or the arguments fit no form.
            Document doc = Docs.CurrentDoc;
            if (rb == null)
            {
                // Without arguments the current document's report is used; no report is created
                // when none exists.
                if (QuantityReports.Has(doc))
                {
                    QuantityReport report = QuantityReports.Get(doc);
                    return report.WriteDXF();
                }
                else return null;
            }
            else
            {
                TypedValue[] arrVals = rb.AsArray();
                if (arrVals.Length == 1 && IsNumberOrText(arrVals[0]))
                {
                    int nReportID = GetInt(arrVals[0]);
                    if (QuantityReports.Has(nReportID)) return QuantityReports.Get(nReportID).WriteDXF();
                    else return null;
                }
                else if (arrVals.Length == 2 && IsNumberOrText(arrVals[0]) && arrVals[1].TypeCode == (int)LispDataType.Text)
                {
                    int nReportID = GetInt(arrVals[0]);
                    if (QuantityReports.Has(nReportID)) return QuantityReports.Get(nReportID).WriteDXF(arrVals[1].Value.ToString());
                    else return null;
                }
                else
                    return null;
            }
        }

    }
}
