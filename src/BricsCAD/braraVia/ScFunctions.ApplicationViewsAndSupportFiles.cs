/*
 * Exposes drawing-analysis, application, view and export helpers to LISP callers and the command
 * line. Most LISP entry points first pass their name and arguments to WriteLog, then check that
 * the ResultBuffer has the exact shape they accept, and return null or false for any other shape.
 * Arguments are read with AsArray and told apart by their LispDataType codes. Lists are built in a
 * TypedValueCollection between ListBegin and ListEnd markers and then converted back to a
 * ResultBuffer. Database reads run inside TransactionHelper.Run delegates, which fill locals
 * captured from the enclosing method; the method returns those locals after the delegate runs.
 */
namespace braraVia;

using Bricscad.EditorInput;
using Bricscad.Runtime;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.SelraTix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

public partial class ScFunctions
{
    #region LISP Schnittstellen der Analyse

    /// <summary>
    /// Accepts two argument shapes: a single ObjectId returns a list of that curve's error points,
    /// while a LISP list of polyline ObjectIds places error markers in the drawing and returns
    /// true.
    /// </summary>
    [Teigha.Runtime.LispFunction("polyline_showerrors")]
    public static object? LispScPolylineShowErrors(ResultBuffer rb)
    {
        // Reused for every list item in the loop below, so it only holds the id currently being
        // tested.
        ObjectId _AcDbEntity;
        // Holds the boxed ObjectId taken from the first argument, whatever its name; the delegate
        // casts it back to ObjectId before opening the object.
        object? strError = null;
        WriteLog("polyline_showerrors", rb);
        // The single-argument form is taken only when item 0 can be read as an ObjectId. A null
        // result falls through to the list form below.
        if (rb != null && rb.Count() == 1 && (strError = rb.GetItemValue<object>(0, LispDataType.ObjectId)) != null)
        {
            // Declared outside the delegate so the transaction can fill it. If the object does not
            // open as a Curve, nothing is added and the empty collection is still converted and
            // returned.
            TypedValueCollection coll = new TypedValueCollection();
            TransactionHelper.Run(delegate (Teigha.DatabaseServices.Transaction _tr)
            {
                Curve? curve;
                if ((curve = _tr.GetObject((ObjectId)strError, OpenMode.ForRead) as Curve) != null)
                {
                    PlineErrorData oData = Pline.ShowErrors(curve);
                    // Both point groups go into one flat list with no separator, doubled points
                    // first. For example, two doubled points and one self-intersection give three
                    // points, and the caller cannot tell the groups apart by position alone.
                    coll.AddListBegin();
                    foreach (Point3d p in oData.ListOfDoubledPoints)
                    {
                        coll.Add(p.ToTypedValue());
                    }
                    foreach (Point3d p in oData.ListOfSelfIntersectionPoints)
                    {
                        coll.Add(p.ToTypedValue());
                    }
                    coll.AddListEnd();
                    // The curve is disposed inside the transaction, after all of its points have
                    // been copied into the collection.
                    curve.Dispose();
                }
            });
            return coll.ToResultBuffer();
        }
        else if (rb != null && rb.Count() > 2)
        {
            TypedValue[] oValues = rb.AsArray();
            // The list form requires the first item to be ListBegin and the last (index ^1) to be
            // ListEnd; any other framing returns null.
            if (oValues[0].TypeCode == (int)LispDataType.ListBegin && oValues[^1].TypeCode == (int)LispDataType.ListEnd)
            {
                ObjectIdCollection lstObj = new ObjectIdCollection();
                // Walks only the items between the two markers. The first item that is not a live
                // lightweight or 2D polyline id aborts the whole call with null, so no markers are
                // placed for a partly valid list.
                for (int i = 1; i < oValues.Length - 1; i++)
                {
                    TypedValue oVal;
                    // This test admits only lightweight and 2D polylines.
                    if ((oVal = oValues[i]).TypeCode == (int)LispDataType.ObjectId &&
                        ((_AcDbEntity = (ObjectId)oVal.Value).ObjectClass.Name == "AcDbPolyline" || _AcDbEntity.ObjectClass.Name == "AcDb2dPolyline") &&
                        !Objects.Erased(_AcDbEntity))
                        lstObj.Add(_AcDbEntity);
                    else
                        return null;
                }
                if (lstObj.Count > 0)
                {
                    TransactionHelper.Run(delegate (Teigha.DatabaseServices.Transaction _tr)
                    {
                        Database database = Docs.CurrentDb;
                        // Both symbol ids are fetched once per call and shared by every marker
                        // added in the loop below.
                        ObjectId errorMarkerLayerName = Symbols.GetOrCreateErrorDouble(database);
                        ObjectId errorMarkerBlockId = Symbols.GetOrCreateErrorCross(database);
                        // Each curve is opened for read and disposed by the using block once its
                        // markers have been added.
                        foreach (ObjectId pl in lstObj)
                            using (Curve curve = _tr.GetObject(pl, OpenMode.ForRead) as Curve)
                                PlineErrorMarkerCollection.Add(curve, errorMarkerBlockId, errorMarkerLayerName);
                    });
                    // Returns true once the transaction delegate has run, whatever the number of
                    // markers added.
                    return true;
                }
            }
            return null;
        }

        return null;
    }

    /// <summary>
    /// Accepts only the LISP-list form of polyline ids, validated exactly as in
    /// polyline_showerrors, and returns whatever ExportPolygonErrors produces for the collected
    /// ids.
    /// </summary>
    [Teigha.Runtime.LispFunction("polygon_showerrors")]
    public static object? LispScPolygonShowErrors(ResultBuffer rb)
    {
        ObjectId _AcDbEntity;
        WriteLog("polygon_showerrors", rb);
        if (rb != null && rb.Count() > 2)
        {
            TypedValue[] oValues = rb.AsArray();
            if (oValues[0].TypeCode == (int)LispDataType.ListBegin && oValues[^1].TypeCode == (int)LispDataType.ListEnd)
            {
                ObjectIdCollection lstObj = new ObjectIdCollection();
                for (int i = 1; i < oValues.Length - 1; i++)
                {
                    TypedValue oVal;
                    // The same filter applies here: an item is kept only if it is an ObjectId of
                    // class AcDbPolyline or AcDb2dPolyline that is not erased; any other item
                    // makes the call return null.
                    if ((oVal = oValues[i]).TypeCode == (int)LispDataType.ObjectId &&
                        ((_AcDbEntity = (ObjectId)oVal.Value).ObjectClass.Name == "AcDbPolyline" || _AcDbEntity.ObjectClass.Name == "AcDb2dPolyline") &&
                        !Objects.Erased(_AcDbEntity))
                        lstObj.Add(_AcDbEntity);
                    else
                        return null;
                }
                if (lstObj.Count > 0)
                    return Pline.ExportPolygonErrors(lstObj);
            }
        }
        return null;
    }

    /// <summary>
    /// Takes exactly one text argument, passes it to SHX.GetShapeNamesFromSHX, and returns the
    /// shape names as a LISP list of strings.
    /// </summary>
    [Teigha.Runtime.LispFunction("shx_get_names")]
    public static ResultBuffer LispScSHXGetNames(ResultBuffer rb)
    {
        WriteLog("shx_get_names", rb);
        if (rb != null)
        {
            TypedValue[] oValues = rb.AsArray();
            if (oValues.GetLength(0) == 1)
            {
                TypedValue oVal = oValues[0];
                List<string> lst;
                // The assignment inside the condition is short-circuited, so Count is read only
                // when the type check passed and the list is non-null. An empty name list also
                // returns null.
                if (oVal.TypeCode == (int)LispDataType.Text && (lst = SHX.GetShapeNamesFromSHX(oVal.Value.ToString())) != null
                    && lst.Count > 0)
                {
                    TypedValueCollection strings = new TypedValueCollection();
                    strings.AddListBegin();
                    foreach (string str in lst)
                        strings.Add(new TypedValue((int)LispDataType.Text, str));
                    strings.AddListEnd();
                    return strings.ToResultBuffer();
                }
                else
                    return null;
            }
            else
                return null;
        }
        else
            return null;
    }

    //sets the title of the application's title bar
    
    #region Application LISP-Funktionen

    [Teigha.Runtime.LispFunction("autocad_caption")]
    public static bool LispScAutoCADCaption(ResultBuffer rb)
    {
        // Nullable because it is assigned only inside the condition, and only when rb is not null.
        TypedValue[]? oValues = null;
        WriteLog("autocad_caption", rb);
        // Requires one non-empty text value; an empty string or any other shape leaves the caption
        // unchanged and returns false.
        if (rb != null && (oValues = rb.AsArray()).Length == 1 && oValues[0].TypeCode == (int)LispDataType.Text
            && oValues[0].Value.ToString() != "")
        {
            AcadApp.SetAcadCaption(oValues[0].Value.ToString());
            
            // The main window is disabled and then immediately re-enabled after the caption
            // change; enabling last leaves the window usable.
            Windows.SetWindowEnabled(AcadApp.AcadIntPtr, false);
            Windows.SetWindowEnabled(AcadApp.AcadIntPtr, true);
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// No argument or nil returns AcadSupportPaths, while the T atom returns AcadSearchPaths; any
    /// other argument returns null.
    /// </summary>
    [Teigha.Runtime.LispFunction("autocad_searchpaths")]
    public static ResultBuffer LispScAutoCADSearchPaths(ResultBuffer rb)
    {
        WriteLog("autocad_searchpaths", rb);
        //returns a string list of currently defined support file search paths.
        TypedValue[] oValues;
        // A null rb short-circuits before AsArray is called, so null and an explicit nil share
        // this branch.
        if (rb == null || ((oValues = rb.AsArray()).Length == 1 && oValues[0].TypeCode == (int)LispDataType.Nil))
        {
            return ResultBufferExtension.CreateResultBuffer(AcadApp.AcadSupportPaths);
        }
        else if ((oValues = rb.AsArray()).Length == 1 && oValues[0].TypeCode == (int)LispDataType.T_atom)
        {
            return ResultBufferExtension.CreateResultBuffer(AcadApp.AcadSearchPaths);
        }
        else
            return null;
    }

    /// <summary>
    /// Works only when called with no arguments; each hatch file becomes one text item, in the
    /// order Hatches.HatchFiles holds them.
    /// </summary>
    [Teigha.Runtime.LispFunction("autocad_hatchpatternfiles")]
    public static ResultBuffer LispScAutoCADHatchPatternFiles(ResultBuffer rb)
    {
        WriteLog("autocad_hatchpatternfiles", rb);
        //returns the names of the loaded hatch pattern files.
        if (rb == null)
        {
            TypedValueCollection oResult = new TypedValueCollection();
            oResult.AddListBegin();
            Hatches.HatchFiles.ForEach(strFile => oResult.Add(new TypedValue((int)LispDataType.Text, strFile)));
            oResult.AddListEnd();
            return oResult.ToResultBuffer();
        }
        else
            return null;
    }

    /// <summary>
    /// With no arguments, returns one sublist per loaded pattern, e.g. ((1 . name) (2 .
    /// description) (3 . file) ...); any argument returns null.
    /// </summary>
    [Teigha.Runtime.LispFunction("autocad_hatchpatterns")]
    public static ResultBuffer LispScAutoCADHatchPatterns(ResultBuffer rb)
    {
        WriteLog("autocad_hatchpatterns", rb);
        //returns a list of currently loaded hatch pattern definitions. The list includes hatch pattern name, description, and file name.
        if (rb == null) //no args, return all patterns
        {
            TypedValueCollection oResult = new TypedValueCollection();
            List<HatchPatternName> lst = Hatches.HatchPatterns;
            oResult.AddListBegin();
            // The meter limit equals the pattern count, and the meter is advanced once per pattern
            // before that pattern's entry is written.
            ProgressMeter oProgress = new ProgressMeter();
            oProgress.SetLimit(lst.Count);
            oProgress.Start("Ich suche Schraffurmuster...");
            foreach (HatchPatternName p in lst)
            {
                oProgress.MeterProgress();
                oResult.AddListBegin();
                oResult.AddDottedPair(1, p.PatternName);
                oResult.AddDottedPair(2, p.Description);
                oResult.AddDottedPair(3, p.FileName);
                oResult.AddListEnd();
            }
            oResult.AddListEnd();
            // The meter is stopped and disposed only after the closing ListEnd has been added.
            oProgress.Stop();
            oProgress.Dispose();
            oProgress = null;
            return oResult.ToResultBuffer();
        }
        else
            return null;
    }

    /// <summary>
    /// Ignores its arguments and returns the AcadIsMap flag as it stands.
    /// </summary>
    [Teigha.Runtime.LispFunction("autocad_ismap")]
    public static bool LispScAutoCADIsMap(ResultBuffer rb)
    {
        WriteLog("autocad_ismap", rb);
        return AcadApp.AcadIsMap;
    }

    /// <summary>
    /// Works only with no arguments and returns one text item per loaded linetype file, in the
    /// order Linetypes.LinetypeFiles holds them.
    /// </summary>
    [Teigha.Runtime.LispFunction("autocad_linetypefiles")]
    public static ResultBuffer LispScAutoCADLinetypeFiles(ResultBuffer rb)
    {
        WriteLog("autocad_linetypefiles", rb);
        //returns a list of currently loaded linetype definition files.
        if (rb == null)
        {
            TypedValueCollection oResult = new TypedValueCollection();
            oResult.AddListBegin();
            Linetypes.LinetypeFiles.ForEach(strFile => oResult.Add(new TypedValue((int)LispDataType.Text, strFile)));
            oResult.AddListEnd();
            return oResult.ToResultBuffer();
        }
        else
            return null;
    }

    /// <summary>
    /// Builds the same shape as the hatch pattern list, with a fourth dotted pair keyed 4 that
    /// carries the linetype definition.
    /// </summary>
    [Teigha.Runtime.LispFunction("autocad_linetypepatterns")]
    public static ResultBuffer LispScAutoCADLinetypePatterns(ResultBuffer rb)
    {
        WriteLog("autocad_linetypepatterns", rb);
        //returns a list of currently loaded linetype definitions. Each item in the list itself is a list containing the pattern name, description, file name and definition.
        if (rb == null)
        {
            TypedValueCollection oResult = new TypedValueCollection();
            oResult.AddListBegin();
            List<LinetypeDefinition> lst = Linetypes.LinetypePatterns;
            // Advanced once per linetype, so the meter reaches its limit exactly when the last
            // entry has been written.
            ProgressMeter oProgress = new ProgressMeter();
            oProgress.SetLimit(lst.Count);
            oProgress.Start("Ich suche Linientypen...");
            foreach (LinetypeDefinition l in lst)
            {
                oProgress.MeterProgress();
                oResult.AddListBegin();
                oResult.AddDottedPair(1, l.PatternName);
                oResult.AddDottedPair(2, l.Description);
                oResult.AddDottedPair(3, l.FileName);
                oResult.AddDottedPair(4, l.Definition);
                oResult.AddListEnd();
            }
            oResult.AddListEnd();
            oProgress.Stop();
            oProgress.Dispose();
            oProgress = null;
            return oResult.ToResultBuffer();
        }
        else
            return null;
    }

    /// <summary>
    /// Reuses the rb parameter for the result. Each module name is added as its own value with no
    /// ListBegin or ListEnd markers.
    /// </summary>
    [Teigha.Runtime.LispFunction("autocad_modules")]
    public static ResultBuffer LispScAppModules(ResultBuffer rb)
    {
        WriteLog("autocad_modules", rb);
        //returns a string list showing all of the executable modules present.
        if (rb == null)
        {
            rb = new ResultBuffer();
            foreach (string item in AcadApp.AcadModules)
                rb.Add(item.ToTypedValue());
            return rb;
        }
        else
            return null;
    }

    [Teigha.Runtime.LispFunction("autocad_product_key")]
    public static string? LispScAutoCADProductKey(ResultBuffer rb)
    {
        // Does not log and ignores any arguments; it returns AcadKey directly.
        return AcadApp.AcadKey;
    }

    [Teigha.Runtime.LispFunction("autocad_statustext")]
    public static bool LispScAutoCADStatusText(ResultBuffer rb)
    {
        // Accepts any arguments and returns false in every case.
        WriteLog("autocad_statustext", rb);
        return false;
    }

    /// <summary>
    /// Parses one text argument as hexadecimal and returns it as a real. For example, "FF" gives
    /// 255.0, while "0xFF" or text outside long's 16 hex digits fails and returns null.
    /// </summary>
    [Teigha.Runtime.LispFunction("autocad_hex2num")]
    public static object LispScAutoCADHex2Num(ResultBuffer rb)
    {
        WriteLog("autocad_hex2num", rb);
        if (rb == null)
            return null;
        else
        {
            TypedValue[] oVals = rb.AsArray();
            if (oVals.Length == 1 && oVals[0].IsTypeOf(LispDataType.Text))
            {
                // HexNumber reads the digits as two's complement, so "FFFFFFFFFFFFFFFF" returns
                // -1.0 rather than a large positive value.
                if (long.TryParse(oVals[0].Value.ToString(), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out long l))
                    return System.Convert.ToDouble(l);
                else
                    return null;
            }
            else
                return null;
        }
    }

    /// <summary>
    /// Formats one integer or real as upper-case hex and returns null for any other input.
    /// </summary>
    [Teigha.Runtime.LispFunction("autocad_num2hex")]
    public static object? LispScAutoCADNum2Hex(ResultBuffer rb)
    {
        WriteLog("autocad_num2hex", rb);
        if (rb == null)
            return null;
        else
        {
            TypedValue[] oVals = rb.AsArray();
            if (oVals.Length == 1)
            {
                switch (oVals[0].TypeCode)
                {
                    case (int)LispDataType.Int32:
                        // Negative values print in two's complement at the value's own width: -1
                        // as Int32 gives "FFFFFFFF", while -1 as Int16 gives "FFFF".
                        return (System.Convert.ToInt32(oVals[0].Value)).ToString("X");
                    case (int)LispDataType.Int16:
                        return (System.Convert.ToInt16(oVals[0].Value)).ToString("X");
                    case (int)LispDataType.Double:
                        // Convert.ToInt64 rounds to the nearest integer and sends halves to the
                        // even neighbour, so 2.5 gives "2" and 3.5 gives "4". A value outside the
                        // long range throws, and the catch turns that into null.
                        try
                        {
                            return (System.Convert.ToInt64(oVals[0].Value)).ToString("X");
                        }
                        catch
                        {
                            return null;
                        }
                    default:
                        return null;
                }
            }
            else
                return null;
        }
    }

    [Teigha.Runtime.LispFunction("autocad_transactioncommitting")]
    public static bool LispScAutoCADTransactionCommitting(ResultBuffer rb)
    {
        // Reports the committing flag only when called with no arguments; any argument gives
        // false.
        return rb == null && TransactionHelper.CommittingInProgress;
    }

    [Teigha.Runtime.LispFunction("autocad_transactionstarted")]
    public static bool LispScAutoCADTransactionStarted(ResultBuffer rb)
    {
        // Reports the transaction-started flag only when called with no arguments; any argument
        // gives false.
        return rb == null && TransactionHelper.TransactionStarted;
    }

    //Bringt das das Programmfenster in den Vordergrund.
    [Teigha.Runtime.LispFunction("autocad_windowtotop")]
    public static bool LispScAutoCADWindowToTop(ResultBuffer rb)
    {
        // With no arguments, brings the main window to the front and then gives it focus,
        // returning true; any argument returns false.
        WriteLog("autocad_windowtotop", rb);
        if (rb == null)
        {
            Windows.WindowToTop(AcadApp.AcadIntPtr);
            AcadApp.SetFocusToAutoCAD();
            return true;
        }
        else
            return false;
    }
    #endregion


    #region Views LISP-Funktionen

    /// <summary>
    /// Picks the View.EnsureVisible overload from the argument type and returns nothing, so the
    /// caller gets no result from this call.
    /// </summary>
    [Teigha.Runtime.LispFunction("view_ensurevisible")]
    public static void LispScViewEnsureVisible(ResultBuffer rb)
    {
        ObjectId[] objects;
        Point3d[] _3dPoints;

        WriteLog("view_ensurevisible", rb);
        if (rb != null)
        {
            TypedValue[] values = rb.AsArray();
            TypedValue value;
            // Admits a single value or any buffer that contains a list. With a list, item 0 is
            // ListBegin, which matches none of the single-value tests and falls through to the
            // list branches.
            if (values.Length == 1 || values.ContainsList())
            {
                value = values[0];
                if (value.TypeCode == (int)LispDataType.Point3d)
                    View.EnsureVisible((Point3d)value.Value);
                else if (value.TypeCode == (int)LispDataType.Point2d)
                    View.EnsureVisible((Point2d)value.Value);
                else if (value.TypeCode == (int)LispDataType.ObjectId)
                    View.EnsureVisible((ObjectId)value.Value);
                else if (value.TypeCode == (int)LispDataType.SelectionSet)
                    View.EnsureVisible(((SelectionSet)value.Value).GetObjectIds());
                else if (value.TypeCode == (int)LispDataType.Text)
                    View.EnsureVisible(value.Value.ToString().ToObjectId());
                else if (values.ContainsList() && (objects = values.GetObjectIds()) != null && objects.Length > 0)
                    View.EnsureVisible(objects);
                else if (values.ContainsList() && (_3dPoints = values.GetPoints()) != null && _3dPoints.Length > 0)
                    View.EnsureVisible(_3dPoints);
            }
        }
    }

    /// <summary>
    /// With no arguments, returns the current view's extents as a two-element list, minimum corner
    /// first and maximum corner second.
    /// </summary>
    [Teigha.Runtime.LispFunction("view_extents")]
    public static ResultBuffer LispScViewExtents(ResultBuffer rb)
    {
        WriteLog("view_extents", rb);
        if (rb == null)
        {
            TypedValueCollection oResult = new TypedValueCollection();
            Extents2d _2dExtents = View.GetCurrentViewExtents();
            oResult.AddListBegin();
            oResult.Add(new TypedValue((int)LispDataType.Point2d, _2dExtents.MinPoint));
            oResult.Add(new TypedValue((int)LispDataType.Point2d, _2dExtents.MaxPoint));
            oResult.AddListEnd();
            return oResult.ToResultBuffer();
        }
        else
            return null;
    }

    /// <summary>
    /// Accepts exactly one 2D or 3D point and returns View.IsVisible for it; any other input
    /// returns false.
    /// </summary>
    [Teigha.Runtime.LispFunction("view_pointisvisible")]
    public static bool LispScViewIsVisible(ResultBuffer rb)
    {
        WriteLog("view_pointisvisible", rb);
        TypedValue value;
        if (rb != null)
        {
            TypedValue[] values = rb.AsArray();
            // The assignment to value inside the condition runs only when the length test passes;
            // the branch below relies on that.
            if (values.Length == 1
                && ((value = values[0]).TypeCode == (int)LispDataType.Point2d || value.TypeCode == (int)LispDataType.Point3d))
            {
                if (value.TypeCode == (int)LispDataType.Point3d)
                    return View.IsVisible((Point3d)value.Value);
                else
                    return View.IsVisible((Point2d)value.Value);
            }
            else
                return false;
        }
        else
            return false;
    }

    #endregion

    #region Analyse LISP-Funktionen

    #region Analyse Export

    /// <summary>
    /// Passes no path and a null id array to ReportSummaryDatabase, then opens the returned file
    /// through the shell only if the path is non-null and the file exists.
    /// </summary>
    [Teigha.Runtime.CommandMethod("ScReportSummary")]
    public static void CmdScReportSummary()
    {
        string csvPath;
        ObjectId[]? _AcDbObjects = null;
        if ((csvPath = Analyse.Export.ReportSummaryDatabase(null, _AcDbObjects)) != null && File.Exists(csvPath))
            Process.Start(new ProcessStartInfo(csvPath) { UseShellExecute = true });
    }

    /// <summary>
    /// Loads the current drawing's island settings into the dialog and writes the edited settings
    /// back only when the dialog closes with OK.
    /// </summary>
    [Teigha.Runtime.CommandMethod("ScIslandSettings")]
    public static void CmdScIslandSettings()
    {
        Analyse.IslandSettings oIsland = Analyse.IslandSettings.FromDatabase(Docs.CurrentDb);
        // Reads the same current database as the previous line; this is the database the settings
        // are written to.
        Database database = Docs.CurrentDb;
        Analyse.IslandSettingsDialog oDialog = new Analyse.IslandSettingsDialog(oIsland);
        if (oDialog.ShowDialog() == DialogResult.OK)
        {
            GlobalSettingUtils.Write(database, oDialog.Settings.AsDictionary());
        }
    }

    [Teigha.Runtime.CommandMethod("ScDllRegister", CommandFlags.NoHistory)]
    public static void CmdScDllRegister()
    {
        // Registers the assembly that contains this code, not the assembly of the caller.
        ScAssembly.DllRegister(Assembly.GetExecutingAssembly());
    }

    [Teigha.Runtime.CommandMethod("ScDllUnRegister", CommandFlags.NoHistory)]
    public static void CmdScDllUnRegister()
    {
        ScAssembly.DllUnRegister(Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// The LISP wrapper ignores its arguments and runs the registration command.
    /// </summary>
    [Teigha.Runtime.LispFunction("selratix_dll_register")]
    public static void LispScDllRegister(ResultBuffer rb)
    {
        CmdScDllRegister();
    }

    /// <summary>
    /// The LISP wrapper ignores its arguments and runs the unregistration command.
    /// </summary>
    [Teigha.Runtime.LispFunction("selratix_dll_unregister")]
    public static void LispScDllUnRegister(ResultBuffer rb)
    {
        CmdScDllUnRegister();
    }

    #endregion
    #region Analyse Ausgabe

    /// <summary>
    /// True for text, 16-bit or 32-bit integers and reals, which are the types GetInt is willing to
    /// convert.
    /// </summary>
    private static bool IsNumberOrText(TypedValue oVal)
    {
        return oVal.TypeCode == (int)LispDataType.Text
            || oVal.TypeCode == (int)LispDataType.Int16
            || oVal.TypeCode == (int)LispDataType.Int32
            || oVal.TypeCode == (int)LispDataType.Double;
    }

    private static int GetInt(TypedValue oVal)
    {
        // Any other type maps to 0 without calling the converter.
        return IsNumberOrText(oVal) ? Common.Convert.ToInt(oVal.Value) : 0;
    }

    /// <summary>
    /// With no arguments, looks up the report of the current document. Otherwise it looks up the
    /// report by the number or text in the first argument. Null is returned when no report matches.
    /// </summary>
    private static Analyse.QuantityReport? GetReport(ResultBuffer rb)
    {
        Analyse.QuantityReport? oReport = null;

        if (rb == null)
        {
            if (Analyse.QuantityReports.Has(Docs.CurrentDoc))
                oReport = Analyse.QuantityReports.Get(Docs.CurrentDoc);
        }
        else
        {
            TypedValue[] oValues = rb.AsArray();
            TypedValue[] oArgs = oValues;
            if (oValues.Length >= 1 && IsNumberOrText(oArgs[0]))
            {
                // Text arguments go through Common.Convert.ToInt as well, in the same way as
                // numeric ones.
                int iDoc = GetInt(oArgs[0]);
                if (Analyse.QuantityReports.Has(iDoc))
                    oReport = Analyse.QuantityReports.Get(iDoc);
            }
        }
        return oReport;
    }

    /// <summary>
    /// Returns the island area of one live closed polyline, 0.0 for any other entity, and null for
    /// any other argument shape.
    /// </summary>
    [Teigha.Runtime.LispFunction("selratix_scanalyse_area")]
    public static object? LispScAnalyseArea(ResultBuffer rb)
    {
        WriteLog("selratix_scanalyse_area", rb);
        double dblArea = 0d;
        if (rb != null)
        {
            TypedValue[] oValues = rb.AsArray();
            if (oValues.Length == 1 && oValues[0].TypeCode == (int)LispDataType.ObjectId && !Objects.Erased((ObjectId)oValues[0].Value))
            {
                TransactionHelper.Run(delegate (Teigha.DatabaseServices.Transaction _tr)
                {
                    Entity entity = _tr.GetObject((ObjectId)oValues[0].Value, OpenMode.ForRead) as Entity;
                    Curve curve;
                    // GetType is compared for exact equality, so only Polyline and Polyline2d
                    // objects qualify; other curve types and open polylines leave the area at 0.
                    if ((entity.GetType() == typeof(Teigha.DatabaseServices.Polyline) || entity.GetType() == typeof(Polyline2d))
                        && (curve = (Curve)entity).Closed)
                        dblArea = Analyse.Islands.Get(curve).Area;
                    entity.Dispose();
                });
                // The area was set inside the delegate, which has already run by the time this
                // line returns it.
                return dblArea;
            }
            else
                return null;
        }
        else
            return null;
    }

    //zum Export der zusammengefassten Flächenbilanz für Kostenermittlung
    [Teigha.Runtime.LispFunction("selratix_scanalyse_exportoverlaptable")]
    public static string? LispScAnalyseExportOverlapTable(ResultBuffer rb)
    {
        // Records are read starting at argument 0. When there are no arguments or no records, the
        // existing overlap table is deleted instead and null is returned.
        WriteLog("selratix_scanalyse_exportoverlaptable", rb);
        DataRecords? records;
        if (rb != null && (records = rb.GetRecords(0)) != null)
            return Analyse.Export.ExportOverlapTable(records);
        else
        {
            Analyse.Export.ExportOverlapTableDelete(null);
            return null;
        }
    }

    [Teigha.Runtime.LispFunction("selratix_scanalyse_deleteoverlaptable")]
    public static bool LispScAnalyseExportDeleteTable(ResultBuffer rb)
    {
        WriteLog("selratix_scanalyse_deleteoverlaptable", rb);
        // Deletes the overlap table only when called with no arguments and returns the delete
        // result; any argument returns false without deleting.
        return rb == null && Analyse.Export.ExportOverlapTableDelete(null);
    }

    //ausgewählt Flächen für Maßnahmenbericht
    [Teigha.Runtime.LispFunction("selratix_scanalyse_exportstrucmeasureanalysistable")]
    public static string? LispScAnalyseExportStrucMeasureAnalysisTable(ResultBuffer rb)
    {
        // An optional leading text argument is taken as the CSV path, and the records follow it.
        // Null is returned when no records can be read.
        WriteLog("selratix_scanalyse_exportstrucmeasureanalysistable", rb);
        if (rb != null)
        {
                int iOffset = 0;
                string? strCsvFile = null;
                TypedValue[] oValues = rb.AsArray();
                // With a leading text, such as ("out.csv" ...), records are read from index 1;
                // without one, they are read from index 0 and a null path is passed to the export.
                if (oValues[0].TypeCode == (int)LispDataType.Text)
                {
                    strCsvFile = oValues[0].Value.ToString();
                    iOffset = 1;
                }
                DataRecords? oRecords;
                if ((oRecords = TypedValueExtension.GetRecords(oValues, iOffset)) != null && oRecords.Count > 0)
                    return Analyse.Export.UrbanMeasurementDatabase(strCsvFile, oRecords);
            
        }
        return null;
    }
    #endregion
    #endregion
#endregion
}
