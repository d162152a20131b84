using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

using braraVia;
using braraVia.AutoCAD;
using braraVia.Common;

namespace braraVia
{
    /// <summary>
    ///Defines an application class that contains methods to 
    ///be exported by the Lisp function call mechanism.
    /// </summary>  
    public partial class ScFunctions : IExtensionApplication
    {
        #region Lisp funktions

        #region Fangfunktion

        /// <summary>
        /// Reads at most the first three arguments, in any order: an integer sets the colour, a
        /// real sets the marker size, text sets the prompt, and points or a point list add
        /// candidates. Any other type among them returns nil. A point list starting at the fourth
        /// entry is read only when all three leading entries were accepted and the fifth entry is a
        /// point.
        /// </summary>
        [LispFunction("autocad_point_fromlist")]
        static public object LispScAutoCADPointFromList(ResultBuffer rb)
        {
            WriteLog("autocad_point_fromlist", rb);
            if (rb == null) return null;
            int nColor = 1; 
            double nSize = 30;
            string strPrompt = "\nWählen Sie den gewünschten Punkt: ";
            TypedValue[] oVals;
            Point3dCollection lstPoints = new Point3dCollection();

            oVals = rb.AsArray();

            int i;
            // The loop breaks early when fewer than three arguments are given. In that case the
            // check for the trailing list also fails, because i stays below 3.
            for (i = 0; i < 3; i++)
            {
                if (oVals.Length > i)
                    if (oVals[i].TypeCode == (short)LispDataType.Int16)
                        nColor = Common.Convert.ToInt(oVals[i].Value);
                    else if (oVals[i].TypeCode == (short)LispDataType.Int32)
                        nColor = Common.Convert.ToInt(oVals[i].Value);
                    else if (oVals[i].TypeCode == (short)LispDataType.Double)
                        nSize = Common.Convert.ToDouble(oVals[i].Value);
                    else if (oVals[i].TypeCode == (short)LispDataType.Text)
                        strPrompt = oVals[i].Value.ToString();
                    else if (oVals[i].TypeCode == (short)LispDataType.Point3d)
                        lstPoints.Add((Point3d)oVals[i].Value);
                    else if (oVals[i].TypeCode == (short)LispDataType.Point2d)
                        lstPoints.Add(Points.To3d((Point2d)oVals[i].Value));
                    else if (oVals[i].TypeCode == (short)LispDataType.ListBegin)
                    {
                        foreach (Point3d o3d in oVals.GetPoints(i))
                            lstPoints.Add(o3d);
                        while (i < oVals.Length - 1 && oVals[i].TypeCode != (short)LispDataType.ListEnd) i++;
                    }
                    else
                        return null;
                else break;
            }

            //Es kann auch sein, dass die Property einen Punktliste enthält
            if (i > 2 && oVals.Length > 4 && oVals[3].TypeCode == (short)LispDataType.ListBegin && oVals[4].TypeCode == (short)LispDataType.Point3d)
                foreach (Point3d o3d in oVals.GetPoints(3))
                    lstPoints.Add(o3d);
            
            //gibt es einen Punkt in der Liste? nur dann kann der nächste ermittelt werden
            if (lstPoints.Count > 1)
            {
                // The user is prompted only when there are at least two candidates. A single
                // candidate is returned without a prompt, and no candidates return nil.
                Document oDoc = Docs.CurrentDoc;

                // The flag is kept separately because the origin is a valid candidate and cannot
                // mark "nothing picked".
                Point3d p3dFoundPoint = Point3d.Origin;
                bool boFoundPoint = false;
                // The document lock and transaction stay open for the whole prompt. The cross
                // symbol is fetched and the markers are added inside them.
                using (oDoc.LockDocument())
                using (oDoc.Database.TransactionManager.StartTransaction())
                {
                    Editor oEditor = oDoc.Editor;

                    ObjectId o = Symbols.GetOrCreateCross(oDoc.Database);
                    TransientManager _TM = TransientManager.CurrentTransientManager;

                    //Freistellungen hinzufügen
                    List<long> lstMarkers = new List<long>();
                    // The marker ids are collected so that only the markers of this call are
                    // removed afterwards, even when other markers are on screen.
                    foreach (Point3d p3d in lstPoints)
                        lstMarkers.Add(TransientMarkers.Add(p3d, o, nSize, 0, nColor, true, "PointFromList"));

                    //Punkte abfragen
                    PromptPointOptions ppo = new PromptPointOptions(strPrompt);
                    // Pressing Enter without a point gives a non-OK status, and the function then
                    // returns nil.
                    ppo.AllowNone = true;
                    ppo.UseBasePoint = false;
                    ppo.UseDashedLine = false;

                    //Line hinzufügen
                    Point3d p0 = Point3d.Origin;
                    // The line starts degenerate at the origin. The point monitor moves it to
                    // cursor and target before it is seen.
                    Line oLine = new Line(p0, p0);
                    oLine.ColorIndex = nColor;
                    IntegerCollection lstViews = View.GetViewportNumbers();
                    // The same viewport numbers must be passed to UpdateTransient and
                    // EraseTransient, or the line stays visible in some viewports.
                    _TM.AddTransient(oLine, TransientDrawingMode.DirectShortTerm, 128, lstViews);

                    // Runs on every cursor move. It draws the rubber band from the computed
                    // (snapped) cursor point to the nearest candidate.
                    PointMonitorEventHandler pmh = (object sender, PointMonitorEventArgs e) =>
                    {
                        oLine.StartPoint = e.Context.ComputedPoint;
                        oLine.EndPoint = Points.Nearest(lstPoints, oLine.StartPoint);

                        _TM.UpdateTransient(oLine, lstViews);
                        
                        string strInfo = "Wählen Sie einen der markierten Punkte aus!";
                        string strAdd = "";
                        // A line break is added only when the existing tooltip is non-empty and
                        // does not already end in "\n". The hint then starts on its own line
                        // without an empty line above it. The empty check comes first, so
                        // Substring never sees length 0.
                        if (e.Context.ToolTipText != null && e.Context.ToolTipText != "" && e.Context.ToolTipText.Substring(e.Context.ToolTipText.Length - 1) != "\n")
                            strAdd = "\r\n";
                        e.AppendToolTipText(strAdd + strInfo);
                    };
                    // The handler is attached just before the prompt and detached after cleanup.
                    // While attached it writes to oLine, which is disposed below.
                    oEditor.PointMonitor += pmh;

                    SystemSounds.Asterisk.Play();
                    PromptPointResult ppr = oEditor.GetPoint(ppo);

                    //Ist der eingegebene Punkt OK? dann den nächsten Punkt ermitteln
                    if (ppr.Status == PromptStatus.OK)
                    {
                        // The clicked point is snapped to the nearest candidate, so the result is
                        // always one of the offered points and never the raw click.
                        p3dFoundPoint = Points.Nearest(lstPoints, ppr.Value);
                        boFoundPoint = true;
                    }

                    //Frestellung entfernen
                    TransientMarkers.Remove(oDoc, lstMarkers, true);

                    //Linie entfernen
                    _TM.EraseTransient(oLine, lstViews);
                    oLine.Dispose();

                    oEditor.PointMonitor -= pmh; 
                }

                // Returns a Point3d, or nil when the prompt was cancelled or ended with Enter.
                if(boFoundPoint) return p3dFoundPoint;
                return null;
            }
            else if(lstPoints.Count == 1) return lstPoints[0];

            return null;
        }
        #endregion

        #region Fortschrittanzeige

        /// <summary>
        /// Takes no arguments. Any argument returns nil instead of the state.
        /// </summary>
        [LispFunction("autocad_progress_active")]
        static public bool LispScAutoCADProgressActive(ResultBuffer rb)
        {
            WriteLog("autocad_progress_active", rb);
            if (rb != null) return false;
            return Progress.Active;
        }

        /// <summary>
        /// Needs exactly two arguments: text, then a Lisp short integer. An integer outside the
        /// Int16 range arrives as Int32 and is rejected, so nil is returned.
        /// </summary>
        [LispFunction("autocad_progress_start")]
        static public bool LispScAutoCADProgressStart(ResultBuffer rb)
        {
            WriteLog("autocad_progress_start", rb);
            if (rb is null) return false;
            TypedValue[] oVals = rb.AsArray();
            if(oVals.Length == 2 && oVals[0].TypeCode == (short)LispDataType.Text && oVals[1].TypeCode == (short)LispDataType.Int16)
            {
                int i = System.Convert.ToInt32(oVals[1].Value);
                string s = oVals[0].Value.ToString();
                Progress.Start(s, i);
                return true;
            }
            return false;
        }

        [LispFunction("autocad_progress_continue")]
        static public bool LispScAutoCADProgressContinue(ResultBuffer rb)
        {
            WriteLog("autocad_progress_continue", rb);
            if (rb != null) return false;
            // Returns whatever Progress.Continue reports.
            return Progress.Continue();
        }

        [LispFunction("autocad_progress_stop")]
        static public bool LispScAutoCADProgressStop(ResultBuffer rb)
        {
            WriteLog("autocad_progress_stop", rb);
            if (rb != null) return false;
            Progress.Stop();
            return true;
        }
        #endregion

        #region Hilflunktionen
        /// <summary>
        /// Ist der TypedValue vom Boolean-Typ?
        /// </summary>
        /// <param name="oVal"></param>
        /// <returns></returns>
        static bool IsBoolean(TypedValue oVal)
        {
            // Only T and nil count as boolean. Numbers such as 0 or 1 do not.
            if (oVal.TypeCode != (short)LispDataType.T_atom && oVal.TypeCode != (short)LispDataType.Nil) return false;
            return true;
        }
        /// <summary>
        /// Ist der TypedValue vom Boolean-Typ und TRUE?
        /// </summary>
        /// <param name="oVal"></param>
        /// <returns></returns>
        static bool IsTrue(TypedValue oVal)
        {
            // Only T is true. Nil and every other type are false.
            if (oVal.TypeCode != (short)LispDataType.T_atom) return false;
            return true;
        }
        #endregion
        #region VisualStyles
        /// <summary>
        /// Liest alle visuallen Styles der aktuellen Zeichung aus.
        /// 
        /// rb:
        ///     T_atom: interne Elemente beachten
        ///     Nil:    interne Elemente ausblenden
        /// 
        /// @return:
        ///               Liste aller Styles oder nil
        ///     string:   interner name
        ///     string:   externer name (für die Ausgabe)
        /// Bsp.:
        /// (("_REALISTIC" "Realistisch") ("_2DWIREFRAME" "Drahtmodell"))
        /// </summary>
        [LispFunction("visualstyles_listnames")]
        static public ResultBuffer LispScVisualStylesListNames(ResultBuffer rb)
        {
            WriteLog("visualstyles_listnames", rb);
            List<AutoCAD.VisualStyle> lstStyles = VisualStyles.ListNames();
            TypedValue[] oArgs;
            // Internal styles are included only when the first argument is T. No argument, nil or
            // any other type hides them. AsArray is evaluated only when rb is not null.
            bool boAll = rb != null && (oArgs = rb.AsArray()).Length > 0 && IsTrue(oArgs[0]); //sollen intern verwendete Styles berücksichtigt werden
            if (!(lstStyles is null))
            {
                //nach Bedarf alle Einträge ausfiltern, die intern verwendet werden
                if (!boAll) lstStyles = lstStyles.Where(oStyle => oStyle.InternalUseOnly == false).ToList();

                TypedValueCollection oTVC = new TypedValueCollection();
                foreach (AutoCAD.VisualStyle o in lstStyles)
                    oTVC.AddDottedPair(o.Name, o.LocalName);
                return oTVC.ToResultBuffer();
            }
            return null;
        }

        /// <summary>
        /// VisualStyle setzen
        /// 
        /// rb: 
        ///     string: interner Name des Stils
        /// 
        /// @return:
        ///     T_atom: Das Ändern der Art und Weise der Anzeige war erfolgreich
        ///     Nil: Es konnte nicht auf die Änderung des VisualStyles reagiert werden   
        /// </summary>
        [LispFunction("visualstyle_set")]
        static public bool LispScVisualStyleSet(ResultBuffer rb)
        {
            WriteLog("visualstyle_set", rb);
            bool isSuc = false;
            if (rb != null)
            {
                TypedValue[] oArgs = rb.AsArray();
                if (oArgs.Length == 1 && oArgs[0].TypeCode == (short)LispDataType.Text)
                {
                    string strName = oArgs[0].Value.ToString();
                    Document oDoc = Docs.CurrentDoc;
                    Database oDb = oDoc.Database;
                    using (oDoc.LockDocument())
                    {
                        // Writes the current on-screen view state into the viewport table first.
                        // Without this, the record edited below would hold a stale view, and the
                        // call at the end would restore it.
                        oDoc.Editor.UpdateTiledViewportsInDatabase();
                        TransactionHelper.Run(oTrans => //und alles bisherige im ViewportTable übernehmen
                        {
                            DBDictionary oDict = (DBDictionary)oTrans.GetObject(oDb.VisualStyleDictionaryId, OpenMode.ForRead);
                            // Only internal dictionary keys match. A local display name is not
                            // found, and nil is returned.
                            if (oDict.Contains(strName))
                            {
                                try
                                {
                                    // If the active viewport id does not refer to a
                                    // ViewportTableRecord, the cast throws. The empty catch then
                                    // leaves isSuc false, so the function returns nil.
                                    ViewportTableRecord oVp = (ViewportTableRecord)oTrans.GetObject(oDoc.Editor.ActiveViewportId, OpenMode.ForWrite);
                                    oVp.VisualStyleId = oDict.GetAt(strName);
                                    isSuc = true;
                                }
                                catch
                                {

                                }
                            }
                        });
                        // Pushes the changed viewport record back to the screen. This must run
                        // after the transaction has finished.
                        oDoc.Editor.UpdateTiledViewportsFromDatabase();
                    }
                }
            }
            return isSuc;
        }
        #endregion
        #region Marker
        #region Hilfsfunktionen
        /// <summary>
        /// long --> ResultBuffer machen
        /// </summary>
        /// <param name="nRet"></param>
        /// <returns></returns>
        static ResultBuffer LongToResultbuffer(long nRet)
        {
            // Only positive ids are returned. Zero or a negative value, such as the -1 start value
            // in marker_flag_add, becomes nil.
            if (nRet > 0)
            {
                ResultBuffer rb = new ResultBuffer();
                // Sent as a real, so ids beyond the 32-bit Lisp integer range stay exact up to
                // 2^53. For example, 12829 arrives in Lisp as 12829.0.
                rb.Add(new TypedValue((int)LispDataType.Double, nRet));
                return rb;
            }
            return null;
        }

        /// <summary>
        /// Ist dieser LispType ein Long bzw. Int32 Zahlenformat?
        /// </summary>
        /// <param name="nType"></param>
        /// <returns></returns>
        static bool IsLong(short nType)
        {
            // Reals are accepted so that ids returned as reals can be passed back. Convert.ToInt64
            // rounds to nearest with ties to even: 12829.0 gives 12829, and 2.5 gives 2.
            return nType == (int)LispDataType.Int16 || nType == (int)LispDataType.Int32 || nType == (int)LispDataType.Double;
        }

        /// <summary>
        /// Markierung anhand des markierte Symbols entfernen. Kann auch anhand ID oder aller Punkte der Markierter entfernt werden.
        /// </summary>
        /// <param name="rb"></param>
        /// <param name="nType"></param>
        /// <returns></returns>
        static bool RemoveMarker(ResultBuffer rb, Symbols.SymbolType nType)
        {
            Document oDoc = Docs.CurrentDoc; //aktuelles DB geben lassen
            bool boRet = false;

            // Returns false when the current document has no markers, or when the symbol of this
            // type has none.
            if (TransientMarkers.HasMarkers(oDoc))
            {
                ObjectId oId = Symbols.GetOrCreateSymbol(nType);
                if (oId != ObjectId.Null && TransientMarkers.HasMarkers(oId))
                {
                    TypedValue[] oVals;

                    // Without arguments, all markers using this symbol are removed.
                    if (rb == null)
                    {
                        TransientMarkers.Remove(oId);
                        boRet = true;
                    }
                    else if ((oVals = rb.AsArray()).Length == 1) //mitgegebene Punkte oder ID löschen
                    {
                        short nValType = oVals[0].TypeCode;
                        object oVal = oVals[0].Value;
                        if (nValType == (short)LispDataType.Point3d)
                        {
                            // A point removes only markers of this symbol at that position. Text
                            // and numeric ids below are removed document-wide, not only for this
                            // symbol.
                            TransientMarkers.Remove(oId, (Point3d)oVal);
                            boRet = true;
                        }
                        else if (nValType == (short)LispDataType.Text)
                        {
                            TransientMarkers.Remove(oDoc, oVal.ToString());
                            boRet = true;
                        }
                        else if(IsLong(nValType))
                        {
                            TransientMarkers.Remove(oDoc, System.Convert.ToInt64(oVal));
                            boRet = true;
                        }
                    }
                    else if(oVals[0].TypeCode == (short)LispDataType.ListBegin && oVals[oVals.Length - 1].TypeCode == (short)LispDataType.ListEnd)
                    {
                        // Every entry between ListBegin and ListEnd must be numeric. A single
                        // other entry discards the whole list, and nothing is removed.
                        List<long> markers = new List<long>();
                        for (int i = 1; i < oVals.Length - 1; i++)
                        {
                            if (IsLong(oVals[i].TypeCode))
                                markers.Add(System.Convert.ToInt64(oVals[i].Value));
                            else
                            {
                                markers.Clear();
                                break;
                            }
                        }
                        if(markers.Count > 0)
                        {
                            TransientMarkers.Remove(oDoc, markers, true);
                            return true;
                        }
                        return false;
                    }
                }
            }
            // Stays false for any single argument that is not a Point3d, text or number, and for
            // more than one argument that is not a list.
            return boRet;
        }

        /// <summary>
        /// Markierung anhand einer Liste von Marker-Ids entfernen.
        /// </summary>
        /// <param name="lstMarkers"></param>
        /// <returns></returns>
        static bool RemoveMarker(List<long> lstMarkers)
        {
            bool boRet = false;
            // Returns true for any non-empty list, whether or not those ids still exist.
            if (lstMarkers.Count > 0) //Liste mitgegeben?
            {
                TransientMarkers.Remove(Docs.CurrentDoc, lstMarkers, true);
                boRet = true;
            }
            return boRet;
        }
        #endregion

        /// <summary>
        /// Fügt einen Pfeil-Maker in die zuvor markierte Zeichnung ein.
        /// 
        /// rb: 
        ///     @1      Point3d;    von Punkt
        ///     @2      Point3d;    bis Punkt
        ///     @3      int;        ColorIndex in AutoCAD-Konvention
        ///     @4      double;     Größe des Markers
        ///     @5      bool        Sofort zeichnen
        /// 
        /// @return:
        ///      LONG       int:    interne ID des Markers. Bsp.: 12829
        ///      bzw. nil.
        /// </summary>
        [LispFunction("marker_arrow_add")]
        static public ResultBuffer LispScMarkerArrowAdd(ResultBuffer rb)
        {
            WriteLog("marker_arrow_add", rb);
            if (rb != null)
            {
                TypedValue[] oVals = rb.AsArray();
                int nParams = oVals.Length;
                // Needs exactly 4 or 5 arguments. The colour must be a short integer, because
                // Int32 is rejected. The size may be a short integer or a real. The optional fifth
                // argument must be T or nil.
                if ((nParams == 4 || nParams == 5) && oVals[0].TypeCode == (int)LispDataType.Point3d && oVals[1].TypeCode == (int)LispDataType.Point3d && oVals[2].TypeCode == (int)LispDataType.Int16 && (oVals[3].TypeCode == (int)LispDataType.Int16 || oVals[3].TypeCode == (int)LispDataType.Double) && (nParams == 4 || (oVals[4].TypeCode == (int)LispDataType.Nil || oVals[4].TypeCode == (int)LispDataType.T_atom)))
                {
                    Point3d p1 = (Point3d)oVals[0].Value;
                    Point3d p2 = (Point3d)oVals[1].Value;
                    int nC = Common.Convert.ToInt(oVals[2].Value);
                    double nSize = Common.Convert.ToDouble(oVals[3].Value);
                    // Only T draws the marker immediately. Nil or a missing fifth argument does
                    // not.
                    bool isB = nParams == 5 && (oVals[4].TypeCode == (short)LispDataType.T_atom);
                    ObjectId oArrow = Symbols.GetOrCreateArrowOpen();

                    return LongToResultbuffer(TransientMarkers.Add(p1, p2, oArrow, nSize, nC, isB, ""));
                }
            }
            return null;
        }

        /// <summary>
        /// Pfeil-Marker anhand der ID oder Koordinaten eines Punktes entfernen
        /// 
        /// rb:
        ///     LONG int|list:  der aus marker_arrow_add erhaltene Rückgabewert
        ///     Point2d|3d: ein Punkt im Koordinatensystem, welcher markiert wurde
        ///     ListBegin01 marker_remove ListEnd
        ///     leeres rb: entfernt alle arrow-Marker
        ///     
        /// @return:
        ///     T_atom  der Marker wurde entfernt
        ///     nil     der Marker wurde NICHT entfernt
        /// </summary>
        [LispFunction("marker_arrow_remove")]
        static public bool LispScMarkerArrowRemove(ResultBuffer rb)
        {
            WriteLog("marker_arrow_remove", rb);
            return RemoveMarker(rb, Symbols.SymbolType.Arrow);
        }

        /// <summary>
        /// Fügt einen Kreuz-Marker in die zuvor markierte Zeichnung ein.
        /// 
        /// rb: 
        ///     @1      Point3d; Mittelpunkt des Kreuzes    
        ///     @2      String   Beschriftung des Kreuzes
        ///     @3      int      ColorIndex in AutoCAD-Konvention
        ///     @4      double   Größe des Markers
        ///     @5      bool     Sofort zeichnen
        /// 
        /// @return:
        ///    LONG                 interne ID des Markers. Bsp.: 12829
        ///    bzw. nil oder
        /// </summary>
        [LispFunction("marker_cross_add")]
        static public ResultBuffer LispScMarkerCrossAdd(ResultBuffer rb)
        {
            WriteLog("marker_cross_add", rb);
            if (rb != null)
            {
                TypedValue[] oVals = rb.AsArray();
                Point3d p3d = Point3d.Origin;
                string strText = null;
                int nC = 7; //schwarz
                double nSize = 100;
                bool boNow = false;

                int nParams = oVals.Length;

                // The first argument must be a Point3d, or nil is returned.
                if (oVals[0].TypeCode == (int)LispDataType.Point3d) p3d = (Point3d)oVals[0].Value;
                else return null;

                // The remaining arguments may come in any order, and the last one of each type
                // wins. Nil, points and other types are ignored, so defaults stay at colour 7 and
                // size 100.
                for (int i = 1; i < nParams; i++)
                {
                    Object oVal = oVals[i].Value;
                    switch (oVals[i].TypeCode)
                    {
                        case (int)LispDataType.Text:
                            strText = oVal.ToString();
                            break;
                        case (int)LispDataType.Int16:
                        case (int)LispDataType.Int32:
                            nC = System.Convert.ToInt32(oVal);
                            break;
                        case (int)LispDataType.Double:
                            nSize = Common.Convert.ToDouble(oVal);
                            break;
                        case (int)LispDataType.T_atom:
                            boNow = true;
                            break;
                    }
                }
                Database oDB = Docs.CurrentDb;
                ObjectId oCross = Symbols.GetOrCreateCross(oDB);
                // Without text the overload without a label is used. An empty string still takes
                // the labelled overload.
                if(strText is null) return LongToResultbuffer(TransientMarkers.Add(p3d, oCross, nSize, 0.0, nC, boNow, ""));
                return LongToResultbuffer(TransientMarkers.Add(p3d, oCross, strText, nSize, nC, boNow, ""));
            }
            return null;
        }

        /// <summary>
        /// Kreuz-Marker anhand der ID oder Koordinaten eines Punktes entfernen
        /// 
        /// rb:
        ///     LONG int|list:  der aus marker_cross_add erhaltene Rückgabewert
        ///     Point2d|3d: ein Punkt im Koordinatensystem, welcher markiert wurde
        ///     ListBegin01 marker_remove ListEnd
        ///     leeres rb: entfernt alle cross-Marker
        ///     
        /// @return:
        ///     T_atom  der Marker wurde entfernt
        ///     nil     der Marker wurde NICHT entfernt
        /// </summary>
        [LispFunction("marker_cross_remove")]
        static public bool LispScMarkerCrossRemove(ResultBuffer rb)
        {
            WriteLog("marker_cross_remove", rb);
            return RemoveMarker(rb, Symbols.SymbolType.Cross);
        }

        /// <summary>
        /// Fügt einen Flaggen-Marker in die zuvor markierte Zeichnung ein.
        /// 
        /// rb: 
        ///     @1      Point3d; Mittelpunkt der Flagge
        ///     @2      bool     Sofort zeichnen
        /// 
        /// @return:
        ///    LONG                 interne ID des Markers. Bsp.: 12829
        ///    bzw. nil oder
        /// </summary>
        [LispFunction("marker_flag_add")]
        static public ResultBuffer LispScMarkerFlagAdd(ResultBuffer rb)
        {
            WriteLog("marker_flag_add", rb);
            if (rb != null)
            {
                // Starts at -1, so a first argument that is not a Point3d yields nil.
                long nRet = -1;
                TypedValue[] oVals = rb.AsArray();
                if (oVals[0].TypeCode == (short)LispDataType.Point3d)
                {
                    Point3d p = (Point3d)oVals[0].Value;
                    // Immediate drawing only with exactly two arguments and T second. Extra
                    // arguments silently turn it off. Size 15 and colour 1 are fixed.
                    bool boNow = (oVals.Length == 2 && oVals[1].TypeCode == (int)LispDataType.T_atom);
                    ObjectId oFlag = Symbols.GetOrCreateFlag();
                    nRet = TransientMarkers.Add(p, oFlag, 15, 0.0, 1, boNow, "");
                }
                return LongToResultbuffer(nRet);
            }
            return null;
        }

        /// <summary>
        /// Flaggen-Marker anhand der ID oder Koordinaten eines Punktes entfernen
        /// 
        /// rb:
        ///     LONG int|list:  der aus marker_flag_add erhaltene Rückgabewert
        ///     Point2d|3d: ein Punkt im Koordinatensystem, welcher markiert wurde
        ///     ListBegin01 marker_remove ListEnd
        ///     leeres rb: entfernt alle flag-Marker
        ///     
        /// @return:
        ///     T_atom  der Marker wurde entfernt
        ///     nil     der Marker wurde NICHT entfernt
        /// </summary>
        [LispFunction("marker_flag_remove")]
        static public bool LispScMarkerFlagRemove(ResultBuffer rb)
        {
            WriteLog("marker_flag_remove", rb);
            return RemoveMarker(rb, Symbols.SymbolType.Flag);
        }

        /// <summary>
        /// Fügt einen Dreieck-Marker in die zuvor markierte Zeichnung ein.
        /// 
        /// rb: 
        ///     @1      Point3d; Mittelpunkt des Dreiecks    
        ///     @2      int      ColorIndex in AutoCAD-Konvention
        ///     @3      double   Größe des Markers
        ///     @4      bool     Sofort zeichnen
        /// 
        /// @return:
        ///    LONG                 interne ID des Markers. Bsp.: 12829
        ///    bzw. nil oder
        /// </summary>
        [LispFunction("marker_triangle_add")]
        static public ResultBuffer LispScMarkerTriangleAdd(ResultBuffer rb)
        {
            WriteLog("marker_triangle_add", rb);
            if (rb != null)
            {
                TypedValue[] oVals = rb.AsArray();
                int nParams = oVals.Length;
                // Needs exactly 3 or 4 arguments: a point, a short-integer colour, a size as short
                // integer or real, and optionally T or nil.
                if ((nParams == 3 || nParams == 4) && oVals[0].TypeCode == (int)LispDataType.Point3d && oVals[1].TypeCode == (int)LispDataType.Int16 && (oVals[2].TypeCode == (int)LispDataType.Int16 || oVals[2].TypeCode == (int)LispDataType.Double) && (nParams == 3 || (oVals[3].TypeCode == (int)LispDataType.Nil || oVals[3].TypeCode == (int)LispDataType.T_atom)))
                {
                    bool boNow = nParams == 4 && oVals[3].TypeCode == (int)LispDataType.T_atom;
                    Point3d p = (Point3d)oVals[0].Value;
                    int nColor = Common.Convert.ToInt(oVals[1].Value);
                    double nSize = Common.Convert.ToDouble(oVals[2].Value);

                    Database oDB = Docs.CurrentDb;
                    ObjectId oMarker = Symbols.GetOrCreateTriangle(oDB);
                    return LongToResultbuffer(TransientMarkers.Add(p, oMarker, nSize, 0.0, nColor, boNow, ""));
                }
            }
            return null;
        }

        /// <summary>
        /// Dreiecks-Marker anhand der ID oder Koordinaten eines Punktes entfernen
        /// 
        /// rb:
        ///     LONG int|list:  der aus marker_triangle_add erhaltene Rückgabewert
        ///     Point2d|3d: ein Punkt im Koordinatensystem, welcher markiert wurde
        ///     ListBegin01 marker_remove ListEnd
        ///     leeres rb: entfernt alle triangle-Marker
        ///     
        /// @return:
        ///     T_atom  der Marker wurde entfernt
        ///     nil     der Marker wurde NICHT entfernt
        /// </summary>
        [LispFunction("marker_triangle_remove")]
        static public bool LispScMarkerTriangleRemove(ResultBuffer rb)
        {
            WriteLog("marker_triangle_remove", rb);
            return RemoveMarker(rb, Symbols.SymbolType.Triangle);
        }

        /// <summary>
        /// Marker(s) anhand der ID oder Koordinaten eines Punktes entfernen.
        /// rb:
        ///     Point2d|3d: ein Punkt im Koordinatensystem, welcher markiert wurde
        ///     ListBegin01 marker_remove ListEnd
        ///     leeres rb: entfernt alle Marker
        ///     
        /// @return:
        ///     T_atom  der Marker wurde entfernt
        ///     nil     der Marker wurde NICHT entfernt
        /// </summary>
        [LispFunction("marker_remove")]
        static public bool LispScMarkerRemove(ResultBuffer rb)
        {
            WriteLog("marker_remove", rb);
            List<long> lstMarkers = new List<long>();
            if (rb == null) //alle Marker entfernen
            {
                CmdScRemoveMarker();
                return true;
            }
            else
            {
                TypedValue[] oVals = rb.AsArray();
                int nParams = oVals.Length;
                // A Lisp list of two or three reals arrives as a Point2d or Point3d. Its
                // coordinates are therefore read back as marker ids, e.g. (12829.0 12830.0)
                // removes ids 12829 and 12830.
                if (nParams == 1 && oVals[0].TypeCode == (int)LispDataType.Point2d) //oVals[0], 2D
                {
                    Point2d coord2D = (Point2d)oVals[0].Value;
                    lstMarkers.Add(System.Convert.ToInt64(coord2D.X));
                    lstMarkers.Add(System.Convert.ToInt64(coord2D.Y));
                    return RemoveMarker(lstMarkers);
                }
                else if (nParams == 1 && oVals[0].TypeCode == (int)LispDataType.Point3d) //oVals[0], 3D
                {
                    Point3d coord = (Point3d)oVals[0].Value;
                    lstMarkers.Add(System.Convert.ToInt64(coord.X));
                    lstMarkers.Add(System.Convert.ToInt64(coord.Y));
                    lstMarkers.Add(System.Convert.ToInt64(coord.Z));
                    return RemoveMarker(lstMarkers);
                }
                else if (nParams > 2 && oVals[0].TypeCode == (int)LispDataType.ListBegin && oVals[nParams - 1].TypeCode == (int)LispDataType.ListEnd) //LONG int;List; [aus marker_cross_add]
                {
                    // The delimiters are stripped. Any non-numeric entry clears the list, and
                    // RemoveMarker then returns false.
                    List<TypedValue> values = new List<TypedValue>();
                    values.AddRange(oVals);
                    values.RemoveAt(nParams - 1);
                    values.RemoveAt(0);
                    foreach (TypedValue val in values)
                    {
                        if (IsLong(val.TypeCode))
                            lstMarkers.Add(System.Convert.ToInt64(val.Value));
                        else
                        {
                            lstMarkers.Clear();
                            break;
                        }
                    }
                    return RemoveMarker(lstMarkers);
                }
                return false;
            }
        }

        /// <summary>
        /// Soll für etwaige vorhandene Marker die automatische Skalierung eines Markers aktiviert werden?
        /// 
        /// rb: 
        ///     bool/int:
        ///         true/1:     wenn die automatische Markergrößenanpassung aktiviert sein soll
        ///         false/0:     sonst
        ///         
        /// @return:
        ///     T_atom  wenn die Änderung erfolgreich war (Parameter ok)
        ///     nil     sonst
        /// </summary>
        [LispFunction("marker_setautoscale")]
        static public bool LispScMarkerAutoScale(ResultBuffer rb)
        {
            WriteLog("marker_setautoscale", rb);
            if (rb != null)
            {
                bool boRet = false;
                // Only the first argument is read, and the rest are ignored. Accepted values are
                // T, nil and the short integers 0 and 1.
                TypedValue tv = rb.AsArray()[0];
                if (tv.TypeCode == (short)LispDataType.T_atom || tv.TypeCode == (short)LispDataType.Nil || (tv.TypeCode == (short)LispDataType.Int16 && (System.Convert.ToInt16(tv.Value) == 0 || System.Convert.ToInt16(tv.Value) == 1)))
                {
                    bool boVal = tv.TypeCode == (short)LispDataType.T_atom || (tv.TypeCode == (short)LispDataType.Int16 && (System.Convert.ToInt16(tv.Value) == 1));

                    Document acDoc = Docs.CurrentDoc; //Document geben lassen
                    // Without markers nothing is changed, yet the function still returns true
                    // because the parameter was valid.
                    if (TransientMarkers.HasMarkers(acDoc)) TransientMarkers.SetAutoScale(acDoc, boVal);

                    boRet = true;
                }
                return boRet;
            }
            return false;
        }

        /// <summary>
        /// Kann der einer Liste angegebene oder angeklickte Marker umgefärbt werden?
        /// 
        /// rb:
        ///     Marker-ID, Punkt oder Liste von Marker-IDs, gefolgt vom neuen ColorIndex
        ///     
        /// @return:
        ///     T_atom  der Marker wurde umgefärbt
        ///     nil     der Marker wurde NICHT umgefärbt
        /// </summary>
        [LispFunction("marker_setcolor")]
        static public bool LispScMarkerSetColor(ResultBuffer rb)
        {
            WriteLog("marker_setcolor", rb);
            if (rb != null)
            {
                TypedValue[] oVals = rb.AsArray();
                int nCount = oVals.Length;
                // Single id form: an id (integer or real), then a colour as short or long integer.
                if (nCount == 2 && IsLong(oVals[0].TypeCode) && (oVals[1].TypeCode == (int)LispDataType.Int16 || oVals[1].TypeCode == (int)LispDataType.Int32))
                    return TransientMarkers.SetColor(Docs.CurrentDoc, System.Convert.ToInt64(oVals[0].Value), System.Convert.ToInt32(oVals[1].Value));
                // Two or three ids given as a Lisp list of reals arrive as a point, as in
                // marker_remove. The coordinates are rounded back to ids.
                if (nCount == 2 && (oVals[0].TypeCode == (int)LispDataType.Point2d || oVals[0].TypeCode == (int)LispDataType.Point3d) && (oVals[nCount - 1].TypeCode == (int)LispDataType.Int16 || oVals[nCount - 1].TypeCode == (int)LispDataType.Int32))
                {
                    List<long> oLongs = new List<long>();
                    if (oVals[0].TypeCode == (int)LispDataType.Point2d)
                    {
                        Point2d coord2D = (Point2d)oVals[0].Value;
                        oLongs.Add(System.Convert.ToInt64(coord2D.X));
                        oLongs.Add(System.Convert.ToInt64(coord2D.Y));
                    }
                    else
                    {
                        Point3d coord = (Point3d)oVals[0].Value;
                        oLongs.Add(System.Convert.ToInt64(coord.X));
                        oLongs.Add(System.Convert.ToInt64(coord.Y));
                        oLongs.Add(System.Convert.ToInt64(coord.Z));

                    }
                    return TransientMarkers.SetColor(Docs.CurrentDoc, oLongs, System.Convert.ToInt32(oVals[nCount - 1].Value));
                }
                else if (nCount > 3 && oVals[0].TypeCode == (short)LispDataType.ListBegin && oVals[nCount - 2].TypeCode == (short)LispDataType.ListEnd && (oVals[nCount - 1].TypeCode == (short)LispDataType.Int16 || oVals[nCount - 1].TypeCode == (short)LispDataType.Int32))
                {
                    List<long> markers = new List<long>();
                    for (int i = 1; i < nCount - 2; i++)
                    {
                        if (IsLong(oVals[i].TypeCode))
                            markers.Add(System.Convert.ToInt64(oVals[i].Value));
                        else
                        {
                            markers.Clear();
                            break;
                        }
                    }
                    return (markers.Count > 0 ? TransientMarkers.SetColor(Docs.CurrentDoc, markers, System.Convert.ToInt32(oVals[nCount - 1].Value)) : false);
                }
            }
            return false;
        }
        #endregion
        #endregion
    }
}
