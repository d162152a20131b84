/*
 * Exposes AutoCAD application state, the active display theme, view control and SC object analysis
 * to AutoLISP through LispFunction methods, plus a few CommandMethod commands. Most Lisp entry
 * points first pass their name and raw arguments to WriteLog. They then branch on whether the
 * ResultBuffer is null, which is how a call without arguments arrives, and on the TypeCode of the
 * TypedValues inside it. Results go back as ResultBuffers, strings, numbers or booleans, and
 * unexpected argument shapes usually yield null or false, which Lisp sees as nil. The theme
 * functions share AcadApp.GetActiveTheme and turn colors into ARGB integers, the view functions
 * dispatch to View overloads, and the analysis functions hand their work to Export, Islands and
 * ScObjs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

using braraVia;
using braraVia.AutoCAD;
using braraVia.Analyse;
using braraVia.SelraTix;
using braraVia.Common;
using View = braraVia.AutoCAD.View;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        /// <summary>
        /// Returns the names from AcadApp.AcadModules as a Lisp list only when called without
        /// arguments; any argument makes it return null.
        /// </summary>
        [LispFunction("autocad_modules")]
        public static ResultBuffer LispScAppModules(ResultBuffer rb)
        {
            WriteLog("autocad_modules", rb);

            if (rb == null)
            {
                // The null argument buffer is replaced by a fresh buffer, which is filled and then
                // returned.
                rb = new ResultBuffer();

                foreach (string sModule in braraVia.AutoCAD.AcadApp.AcadModules)
                    rb.Add(sModule.ToTypedValue());

                return rb;
            }

            return null;
        }

        /// <summary>
        /// Returns AcadApp.AcadKey whatever arguments are passed; unlike most entry points here, it
        /// does not log the call.
        /// </summary>
        [LispFunction("autocad_product_key")]
        public static string LispScAutoCADProductKey(ResultBuffer rb)
        {
            return braraVia.AutoCAD.AcadApp.AcadKey;
        }

        /// <summary>
        /// With no arguments, the status text is cleared by showing an empty string. With exactly
        /// one argument, a text value is shown and any other type clears the text; both cases
        /// return true. Two or more arguments return false and leave the status bar untouched.
        /// </summary>
        [LispFunction("autocad_statustext")]
        public static bool LispScAutoCADStatusText(ResultBuffer rb)
        {
            WriteLog("autocad_statustext", rb);

            if (rb == null)
            {
                AppStatusBar.StatusText.Show("");
                return true;
            }
            else if (rb != null && rb.Count() == 1)
            {
                TypedValue oVal = rb.AsArray()[0];
                if (oVal.TypeCode == (int)LispDataType.Text)
                    AppStatusBar.StatusText.Show(oVal.Value.ToString());
                else
                    AppStatusBar.StatusText.Show("");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses a single text argument as hexadecimal and returns it as a double, for example
        /// "FF" gives 255.0 and "1a" gives 26.0. A "0x" prefix, non-hex characters or a value
        /// beyond the long range make TryParse fail, and the result is then null.
        /// </summary>
        [LispFunction("autocad_hex2num")]
        public static object LispScAutoCADHex2Num(ResultBuffer rb)
        {
            WriteLog("autocad_hex2num", rb);

            if (rb == null)
                return null;

            TypedValue[] arrArgs = rb.AsArray();
            if (arrArgs.Length == 1 && arrArgs[0].IsTypeOf(LispDataType.Text))
            {
                long n;
                // HexNumber reads the digits as a two's complement long, so sixteen digits
                // "FFFFFFFFFFFFFFFF" give -1; magnitudes above 2^53 also lose precision once
                // converted to double.
                if (long.TryParse(arrArgs[0].Value.ToString(), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out n))
                    return System.Convert.ToDouble(n);
                else
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Formats one integer argument as uppercase hex without a prefix, for example 255 gives
        /// "FF". Negative numbers come out in two's complement at the width of their Lisp type:
        /// Int32 -1 gives "FFFFFFFF" and Int16 -1 gives "FFFF".
        /// </summary>
        [LispFunction("autocad_num2hex")]
        public static object LispScAutoCADNum2Hex(ResultBuffer rb)
        {
            WriteLog("autocad_num2hex", rb);

            if (rb == null)
                return null;

            TypedValue[] arrArgs = rb.AsArray();
            if (arrArgs.Length == 1)
            {
                switch (arrArgs[0].TypeCode)
                {
                    case (short)LispDataType.Int32:
                        return ((int)arrArgs[0].Value).ToString("X");
                    case (short)LispDataType.Int16:
                        return ((short)arrArgs[0].Value).ToString("X");
                    // Convert.ToInt64 rounds doubles to the nearest long, with midpoints going to
                    // the even neighbour, so 26.4 gives "1A" and 2.5 gives "2". NaN or a value
                    // outside the long range throws OverflowException, which is caught and turned
                    // into null.
                    case (short)LispDataType.Double:
                        try
                        {
                            return System.Convert.ToInt64(arrArgs[0].Value).ToString("X");
                        }
                        catch
                        {
                            return null;
                        }
                    default:
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the text values of the arguments by position and pads the list with empty strings
        /// to six entries, so infos[0] to infos[5] can be indexed even when fewer are given.
        /// Entries beyond the sixth are ignored. The fourth entry picks the icon by comparing its
        /// uppercase form with ERROR, WARNING and INFO, and anything else leaves IconType.None. The
        /// function always returns null.
        /// </summary>
        [LispFunction("autocad_showballoon")]
        public static ResultBuffer LispScAutoCADShowBalloon(ResultBuffer rb)
        {
            WriteLog("autocad_showballoon", rb);

            if (rb != null)
            {
                List<string> infos = rb.GetValues<string>(LispDataType.Text).ToList();
                while (infos.Count < 6) infos.Add(string.Empty);

                IconType iconType = IconType.None;
                if (infos[3].ToUpper() == "ERROR")
                    iconType = IconType.Critical;
                else if (infos[3].ToUpper() == "WARNING")
                    iconType = IconType.Warning;
                else if (infos[3].ToUpper() == "INFO")
                    iconType = IconType.Information;

                AcadApp.ShowBubble(infos[0], infos[1], infos[2], iconType, infos[4], infos[5]);
            }            
            return null;
        }

        /// <summary>
        /// Works only without arguments. The active theme is written out as an HTML file, and its
        /// path is returned after the file has been handed to OpenURL; any argument returns null.
        /// </summary>
        [LispFunction("autocad_theme_showcolors")]
        public static string LispScAutoCADThemeShowColors(ResultBuffer rb)
        {
            WriteLog("autocad_theme_showcolors", rb);

            if (rb == null)
            {
                // Liefert die aktuellen AutoCAD-Farben
                DisplayTheme theme = AcadApp.GetActiveTheme();

                // Liefert die aktuellen Farben als HTML zurück
                string sFilePath = theme.CreateWebDocument();

                // Aktiviert die Datei, sofern ein Browser eingerichtet ist
                Common.Windows.OpenURL(sFilePath); 

                return sFilePath;
            }

            return null;
        }

        /// <summary>
        /// Returns the keys of the active theme as a Lisp list when called without arguments; any
        /// argument returns null.
        /// </summary>
        [LispFunction("autocad_theme_getnames")]
        public static ResultBuffer LispScAutoCADThemeNames(ResultBuffer rb)
        {
            WriteLog("autocad_theme_getnames", rb);

            if (rb == null)
            {
                DisplayTheme theme = AcadApp.GetActiveTheme();
                return theme.Keys.CreateResultBuffer();
            }

            return null;
        }

        /// <summary>
        /// Looks up only the first string argument in the active theme and returns its color from
        /// Color.ToArgb. This is a signed integer that packs alpha, red, green and blue as
        /// 0xAARRGGBB, so opaque pure red gives -65536. An unknown name, no string or no argument
        /// returns null.
        /// </summary>
        [LispFunction("autocad_theme_getcolor")]
        public static object LispScAutoCADThemeColor(ResultBuffer rb)
        {
            WriteLog("autocad_theme_getcolor", rb);

            if (rb != null)
            {
                string[] names = rb.GetStrings(0);
                if (names != null && names.Length > 0)
                {
                    DisplayTheme theme = AcadApp.GetActiveTheme();
                    if (theme.Has(names[0]))
                        return theme[names[0]].ToArgb();
                }                
            }
            return null;
        }

        /// <summary>
        /// Without arguments, returns one dotted pair of name and ARGB integer for every entry in
        /// the active theme. With arguments, only the given names that the theme has are returned,
        /// in the order given. Unknown names are skipped silently, and a repeated name yields a
        /// repeated pair. If no name is known, the empty collection is still converted and
        /// returned.
        /// </summary>
        [LispFunction("autocad_theme_getcolors")]
        public static object LispScAutoCADThemeColors(ResultBuffer rb)
        {
            WriteLog("autocad_theme_getcolors", rb);

            if (rb == null)
            {                
                DisplayTheme theme = AcadApp.GetActiveTheme();
    
                TypedValueCollection tvc = new TypedValueCollection();
                foreach (KeyValuePair<string, Color> pair in theme.Values)
                {
                    tvc.AddDottedPair(pair.Key, pair.Value.ToArgb());
                }
                return tvc.ToResultBuffer();
            }
            else
            {
                string[] names = rb.GetStrings(0);
                // A null or empty array means the arguments held no strings, and the function then
                // returns null.
                if (names != null && names.Length > 0)
                {
                    DisplayTheme theme = AcadApp.GetActiveTheme();

                    TypedValueCollection tvc = new TypedValueCollection();

                    foreach (string name in names)
                    {
                        if (theme.Has(name))
                            tvc.AddDottedPair(name, theme[name].ToArgb());
                    }

                    return tvc.ToResultBuffer();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reports TransactionHelper.CommittingInProgress when called without arguments; any
        /// argument gives false. This call is not logged.
        /// </summary>
        [LispFunction("autocad_transactioncommitting")]
        public static bool LispScAutoCADTransactionCommitting(ResultBuffer rb)
        {
            if (rb == null)
                return TransactionHelper.CommittingInProgress;
            else
                return false;
        }

        /// <summary>
        /// Uses the same pattern as autocad_transactioncommitting, but for
        /// TransactionHelper.TransactionStarted, and is likewise not logged.
        /// </summary>
        [LispFunction("autocad_transactionstarted")]
        public static bool LispScAutoCADTransactionStarted(ResultBuffer rb)
        {
            if (rb == null)
                return TransactionHelper.TransactionStarted;
            else
                return false;
        }

        /// <summary>
        /// Raises the AutoCAD main window first and then moves the keyboard focus to AutoCAD.
        /// Returns true only for a call without arguments; any argument does nothing and returns
        /// false.
        /// </summary>
        [LispFunction("autocad_windowtotop")]
        public static bool LispScAutoCADWindowToTop(ResultBuffer rb)
        {
            WriteLog("autocad_windowtotop", rb);

            if (rb == null)
            {
                braraVia.Common.Windows.WindowToTop(AcadApp.AcadIntPtr);
                AcadApp.SetFocusToAutoCAD();

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Brings into view whatever one argument describes: a 3D or 2D point, an entity name, a
        /// selection set, or a text converted to an ObjectId by Objects.ToObjectId. A Lisp list
        /// arrives flattened into several TypedValues, so a list of entity names or points is
        /// recognised through ContainsList and read from index 0. Nothing is returned.
        /// </summary>
        [LispFunction("view_ensurevisible")]
        public static void LispScViewEnsureVisible(ResultBuffer rb)
        {
            WriteLog("view_ensurevisible", rb);

            if (rb != null)
            {
                TypedValue[] listArgs = rb.AsArray();
                // This value is left at its default TypedValue when the call has more than one
                // value.
                TypedValue oArg = new TypedValue();

                if (listArgs.Length == 1)
                {
                    // Exakt 1 Parameter
                    oArg = listArgs[0];
                }

                if (listArgs.Length == 1 || listArgs.ContainsList())
                {
                    if (oArg.TypeCode == (int)LispDataType.Point3d)
                    {
                        View.EnsureVisible((Point3d)oArg.Value);
                    }
                    else if (oArg.TypeCode == (int)LispDataType.Point2d)
                    {
                        View.EnsureVisible((Point2d)oArg.Value);
                    }
                    else if (oArg.TypeCode == (int)LispDataType.ObjectId)
                    {
                        View.EnsureVisible(new[] { (ObjectId)oArg.Value });
                    }
                    else if (oArg.TypeCode == (int)LispDataType.SelectionSet)
                    {
                        View.EnsureVisible(((SelectionSet)oArg.Value).GetObjectIds());
                    }
                    else if (oArg.TypeCode == (int)LispDataType.Text)
                    {
                        View.EnsureVisible(new[] { Objects.ToObjectId(oArg.Value.ToString()) });  
                    }
                    else if (listArgs.ContainsList() && listArgs.GetObjectIds(0) is ObjectId[] objectIds && objectIds.Length > 0)
                    {
                        View.EnsureVisible(objectIds);
                    }
                    else if (listArgs.ContainsList() && listArgs.GetPoints(0) is Point3d[] points && points.Length > 0)
                    {
                        View.EnsureVisible(points);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current view as a single Lisp list of two 2D points: the minimum corner
        /// first, then the maximum corner, both taken from View.GetCurrentViewExtents. Any argument
        /// returns null.
        /// </summary>
        [LispFunction("view_extents")]
        public static ResultBuffer LispScViewExtents(ResultBuffer rb)
        {
            WriteLog("view_extents", rb);

            if (rb == null)
            {
                TypedValueCollection col = new TypedValueCollection();

                Extents2d extents = View.GetCurrentViewExtents();

                col.AddListBegin();
                col.Add(new TypedValue((int)LispDataType.Point2d, extents.MinPoint));
                col.Add(new TypedValue((int)LispDataType.Point2d, extents.MaxPoint));
                col.AddListEnd();

                return col.ToResultBuffer();                
            }
            else
                return null;
        }

        /// <summary>
        /// Returns true only when exactly one 2D or 3D point is passed and View.IsVisible reports
        /// it visible; every other argument shape returns false.
        /// </summary>
        [LispFunction("view_pointisvisible")]
        public static bool LispScViewIsVisible(ResultBuffer rb)
        {
            WriteLog("view_pointisvisible", rb);

            if (rb != null)
            {
                TypedValue[] listArgs = rb.AsArray();
                if (listArgs.Length == 1 && (listArgs[0].TypeCode == (int)LispDataType.Point2d || listArgs[0].TypeCode == (int)LispDataType.Point3d))
                {
                    var oArg = listArgs[0];
                    if (oArg.TypeCode == (int)LispDataType.Point3d)
                    {
                        return View.IsVisible((Point3d)oArg.Value);
                    }
                    else
                    {
                        return View.IsVisible((Point2d)oArg.Value);
                    }
                }
                else
                {
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Passes null for both parameters of Export.ReportSummaryDatabase. The returned path is
        /// started through Process.Start only if it is not null and the file exists.
        /// </summary>
        [CommandMethod("ScReportSummary")]
        public static void CmdScReportSummary()
        {
            // Alle Mengen exportieren
            ObjectId[] objectIds = null;
            string sFileName = Export.ReportSummaryDatabase(null, objectIds);

            if (sFileName != null && File.Exists(sFileName))
                Process.Start(sFileName);
        }

        /// <summary>
        /// Loads the island settings stored in the current drawing and shows them in a modal
        /// dialog. The edited values are written back as a dictionary only when the dialog ends
        /// with OK; any other result writes nothing.
        /// </summary>
        [CommandMethod("ScIslandSettings")]
        public static void CmdScIslandSettings()
        {
            IslandSettings settings = IslandSettings.FromDatabase(Docs.CurrentDb);

            // The database is taken before the dialog opens, so the write goes to the drawing the
            // settings were read from.
            Database db = Docs.CurrentDb;

            IslandSettingsDialog dialog = new IslandSettingsDialog(settings);

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                GlobalSettingUtils.Write(db, dialog.Settings.AsDictionary());
            }
        }

        /// <summary>
        /// CommandFlags.Session runs the command in the application context instead of a single
        /// document's context. The command passes this assembly to ScAssembly.DllRegister.
        /// </summary>
        [CommandMethod("ScDllRegister", CommandFlags.Session)]
        public static void CmdScDllRegister()
        {
            // .Net-Anwendung registrieren
            ScAssembly.DllRegister(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// This is the counterpart of ScDllRegister, with the same session flag; it passes this
        /// assembly to ScAssembly.DllUnRegister.
        /// </summary>
        [CommandMethod("ScDllUnRegister", CommandFlags.Session)]
        public static void CmdScDllUnRegister()
        {
            // .Net-Anwendung deregistrieren
            ScAssembly.DllUnRegister(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// This Lisp entry ignores its arguments, runs the ScDllRegister command body directly and
        /// is not logged.
        /// </summary>
        [LispFunction("selratix_dll_register")]
        public static void LispScDllRegister(ResultBuffer rb)
        {
            CmdScDllRegister();
        }

        /// <summary>
        /// This Lisp entry for unregistering also ignores its arguments and is not logged.
        /// </summary>
        [LispFunction("selratix_dll_unregister")]
        public static void LispScDllUnRegister(ResultBuffer rb)
        {
            CmdScDllUnRegister();
        }

        /// <summary>
        /// Returns true for text, Int16, Int32 and double values, which are the types that GetInt
        /// hands to Common.Convert.ToInt.
        /// </summary>
        private static bool IsNumberOrText(TypedValue oVal)
        {
            return oVal.TypeCode == (int)LispDataType.Text || oVal.TypeCode == (int)LispDataType.Int16 || oVal.TypeCode == (int)LispDataType.Int32 || oVal.TypeCode == (int)LispDataType.Double;
        }

        /// <summary>
        /// Any other type, such as a point or an entity name, gives 0.
        /// </summary>
        private static int GetInt(TypedValue oVal)
        {
            return IsNumberOrText(oVal) ? Common.Convert.ToInt(oVal.Value) : 0;
        }

        /// <summary>
        /// Finds a quantity report. Without arguments, it takes the one kept for the current
        /// document; otherwise, it takes the one whose id is the first argument, read through
        /// GetInt. Returns null when no matching report is registered or the first argument has
        /// another type. Further arguments are ignored.
        /// </summary>
        private static QuantityReport GetReport(ResultBuffer rb)
        {
            QuantityReport report = null;

            if (rb == null)
            {
                // Gibt es einen Mengenbericht des aktuellen Dokuments?
                if (QuantityReports.Has(Docs.CurrentDoc))
                    report = QuantityReports.Get(Docs.CurrentDoc);
            }
            else
            {
                TypedValue[] vals = rb.AsArray();
                TypedValue[] args = vals;
                if (vals.Length >= 1 && IsNumberOrText(args[0]))
                {
                    int nID = GetInt(args[0]);
                    if (QuantityReports.Has(nID))
                        report = QuantityReports.Get(nID);
                }
            }
            return report;
        }

        /// <summary>
        /// Returns the area of one closed polyline given by entity name, computed by Islands.Get
        /// rather than read from the curve. The type test compares exact runtime types, so only
        /// Polyline and Polyline2d pass. A valid object of another type, or an open polyline,
        /// returns 0.0. Erased objects and any other argument shape return null.
        /// </summary>
        [LispFunction("selratix_scanalyse_area")]
        public static object LispScAnalyseArea(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_area", rb);

            double reaArea = 0.0;

            if (rb != null)
            {
                TypedValue[] arrVals = rb.AsArray();
                if (arrVals.Length == 1 && arrVals[0].TypeCode == (short)LispDataType.ObjectId)
                {
                    if (!Objects.Erased((ObjectId)arrVals[0].Value))
                    {
                        // reaArea is assigned inside the transaction lambda and read after Run
                        // returns.
                        TransactionHelper.Run((Transaction _tr) =>
                        {
                            using (Entity ent = _tr.GetObject((ObjectId)arrVals[0].Value, OpenMode.ForRead) as Entity)
                            {
                                if ((ent.GetType() == typeof(Polyline) || ent.GetType() == typeof(Polyline2d)) && (ent as Curve).Closed)
                                    reaArea = Islands.Get(ent as Curve).Area;
                            };
                        });

                        return reaArea;
                    }                    
                }
            }

            return null;
        }

        /// <summary>
        /// With arguments that GetRecords turns into records, this exports the overlap table and
        /// returns what ExportOverlapTable gives back. Without arguments, or when no records can be
        /// read, the overlap table is deleted instead and null is returned.
        /// </summary>
        [LispFunction("selratix_scanalyse_exportoverlaptable")]
        public static string LispScAnalyseExportOverlapTable(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_exportoverlaptable", rb);

            DataRecords records = new DataRecords();
            // The DataRecords created above is replaced by the result of GetRecords whenever rb is
            // not null.
            if (rb != null && (records = rb.GetRecords()) != null)
                return Export.ExportOverlapTable(records);
            else
            {
                Export.ExportOverlapTableDelete();
                return null;
            }
        }

        /// <summary>
        /// Deletes the overlap table and returns the result of the delete only when called without
        /// arguments; any argument returns false and deletes nothing.
        /// </summary>
        [LispFunction("selratix_scanalyse_deleteoverlaptable")]
        public static bool LispScAnalyseExportDeleteTable(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_deleteoverlaptable", rb);

            if (rb == null)
                return Export.ExportOverlapTableDelete();
            else
                return false;          
        }

        /// <summary>
        /// An optional leading text is taken as the target path and shifts record reading by one.
        /// With a leading text, records are read from index 1; otherwise they are read from index
        /// 0. Returns the result of UrbanMeasurementDatabase when at least one record is found, and
        /// null otherwise or without arguments.
        /// </summary>
        [LispFunction("selratix_scanalyse_exportstrucmeasureanalysistable")]
        public static string LispScAnalyseExportStrucMeasureAnalysisTable(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_exportstrucmeasureanalysistable", rb);

            if (rb != null)
            {
                int nOffset = 0;
                string sOptionalPath = null;

                TypedValue[] vals = rb.AsArray();
                if (vals[0].TypeCode == (int)LispDataType.Text)
                {
                    sOptionalPath = vals[0].Value.ToString();
                    nOffset = 1;
                }

                var records = vals.GetRecords(nOffset);
                if (records != null)
                {
                    if (records.Count > 0)
                    {
                        return Export.UrbanMeasurementDatabase(sOptionalPath, records);
                    }                    
                }
            }
            return null;
        }

        /// <summary>
        /// Filters SC objects by topology and returns their ObjectIds as one Lisp list. The objects
        /// come from a selection set or an entity-name list among the first two arguments. When
        /// called without arguments, or with a single value that yields no objects, all SC objects
        /// in model space are used instead. An Int16 among those two arguments replaces the default
        /// mask.
        /// </summary>
        [LispFunction("selratix_scanalyse_filterfortopology")]
        public static ResultBuffer LispScAnalyseFilterForTopology(ResultBuffer rb)
        {
            WriteLog("selratix_scanalyse_filterfortopology", rb);

            int nArgLength = 0;
            // Default mask 7 sets bits 1, 2 and 4, so lines, areas and point objects all pass when no
            // Int16 mask is given. A mask of 5 keeps lines and point objects and drops areas.
            int nTopology = 7;           
            TypedValue[] arrArgs = null;
            ObjectId[] arrObjects = null;

            // Selects with SelraTix.Filter.AllScObjOfModelSpace. If the selection fails, finds
            // nothing or throws an AutoCAD exception, arrObjects stays null and the function
            // returns null.
            MethodInvoker localFunc1 = new MethodInvoker(() => // Kein Parameter -> gesamte Zeichnung
            {
                try
                {
                    var res = Docs.CurrentEd.SelectAll(new SelectionFilter(SelraTix.Filter.AllScObjOfModelSpace));
                    if (res.Status == PromptStatus.OK && res.Value.Count > 0)
                        arrObjects = res.Value.GetObjectIds();
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    var msg = ex.Message;
                }
            });

            // Reads the ObjectIds of the selection set at the given position in arrArgs.
            Action<int> localFunc2 = new Action<int>((int nPos) => // 2. Parameter selektierte Objekte
            {
                arrObjects = ((SelectionSet)arrArgs[(short)nPos].Value).GetObjectIds();
            });

            short nType;
            if (rb != null)
            {
                arrArgs = rb.AsArray();
                nArgLength = arrArgs.Length;

                nType = arrArgs[0].TypeCode; // 1. Parameter
                // After an object list the second parameter follows its end.
                int nSecond = nType == (short)LispDataType.ListBegin ? Array.FindIndex(arrArgs, tv => tv.TypeCode == (short)LispDataType.ListEnd) + 1 : 1;

                // For a first argument (list e1 e2) followed by 5, arrArgs holds ListBegin, e1,
                // e2, ListEnd and 5. The ListEnd sits at index 3, so nSecond is 4 and the mask 5
                // is read from there.
                if (nType == (short)LispDataType.Int16)
                    nTopology = System.Convert.ToInt32(arrArgs[0].Value);
                else if (nType == (short)LispDataType.SelectionSet)
                    localFunc2(0);
                else if (nType == (short)LispDataType.ListBegin)
                    arrObjects = arrArgs.GetObjectIds(0);

                // A single value means a single non-list argument; if it gave no objects, as with
                // a lone mask, the whole model space is searched. A list always spans several
                // values and never takes this fallback, and two arguments that give no objects
                // lead to null.
                if (nArgLength == 1)
                {
                    if (arrObjects == null || arrObjects.Length == 0)
                        localFunc1();
                }
                else if (nSecond < nArgLength)
                {
                    // The second argument is read like the first, so a second mask, selection set
                    // or list replaces what the first argument set.
                    nType = arrArgs[nSecond].TypeCode; // 2. Parameter

                    if (nType == (short)LispDataType.Int16)
                        nTopology = System.Convert.ToInt32(arrArgs[nSecond].Value);
                    else if (nType == (short)LispDataType.SelectionSet)
                        localFunc2(nSecond);
                    else if (nType == (short)LispDataType.ListBegin)
                        arrObjects = arrArgs.GetObjectIds(nSecond);
                }
            }
            else // Kein Parameter -> gesamte Zeichnung
            {
                localFunc1();
            }

            if (arrObjects != null && arrObjects.Length > 0)
            {
                // Bit 1 selects GeometryType.Line, bit 2 Area and bit 4 Symbol (point objects); other
                // bits have no effect. For example, 6 keeps areas and point objects.
                bool lyr = (nTopology & 1) == 1;
                bool ply = (nTopology & 2) == 2;
                bool pnt = (nTopology & 4) == 4;

                // GetValidOnly drops objects that are not valid SC objects; if none remain, null
                // is returned.
                ScObjs scObjs = ScObjs.FromObjList(arrObjects).GetValidOnly();

                if (scObjs.Count > 0)
                {
                    // The list markers are added even when no object matches the mask, so the
                    // result is then an empty list rather than null.
                    TypedValueCollection outCol = new TypedValueCollection();
                    outCol.AddListBegin();
                    foreach (ScObj scObj in scObjs)
                    {
                        var topo = scObj.Topology;
                        if ((topo == GeometryType.Line && lyr) || (topo == GeometryType.Area && ply) || (topo == GeometryType.Symbol && pnt))
                            outCol.Add(scObj.ObjectId.ToTypedValue());
                    }
                    outCol.AddListEnd();
                    return outCol.ToResultBuffer();
                }
                else
                    return null; // Leeres 1. Argument 
            }
            else
                return null; // Leeres 1. Argument 
        }
    }
}
