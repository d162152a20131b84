/*
 * Exposes LISP functions to BricsCAD for three jobs: listing and switching visual styles, adding
 * and removing transient markers (arrows, crosses, flags, triangles), and reading or changing
 * drawing objects (handle and ObjectId conversion, owner lookup, MText text, transparency). Every
 * LISP entry point first passes its raw ResultBuffer to WriteLog, then checks the argument count
 * and LISP type codes, and only then calls the shared helpers Symbols, TransientMarkers and
 * TransactionHelper. The marker add functions return the new marker id through LongToResultbuffer.
 * The marker remove functions go through the two RemoveMarker overloads, which turn the LISP
 * arguments into a symbol, a point, a text or a list of ids. Arguments that fail these checks come
 * back to LISP as nil or false rather than as an exception.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using braraVia.AutoCAD;
using braraVia.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = System.Drawing.Color;

namespace braraVia
{
    public partial class ScFunctions : Teigha.Runtime.IExtensionApplication
    {
        #region Visual Styles extensions

        /// <summary>
        /// List names of the visual styles
        /// </summary>
        [Teigha.Runtime.LispFunction("visualstyles_listnames")]
        public static Teigha.DatabaseServices.ResultBuffer LispScVisualStylesListNames(
            Teigha.DatabaseServices.ResultBuffer rb)
        {
            // Logging runs before any validation, so malformed calls are recorded with their raw
            // argument buffer too.
            WriteLog("visualstyles_listnames", rb);

            var lstStyles = VisualStyles.ListNames();
            // Private styles are shown only when a first argument exists and IsTrue accepts it; a
            // nil buffer, an empty buffer or a null array from AsArray all leave them hidden.
            var bShowPrivate =
                rb != null && rb.AsArray() is Teigha.DatabaseServices.TypedValue[] args && args.Length > 0 &&
                IsTrue(args[0]);

            // A null style list yields nil in LISP rather than an empty list.
            if (lstStyles != null)
            {
                if (!bShowPrivate)
                    lstStyles =
                        lstStyles
                            .Where(oStyle => oStyle.InternalUseOnly == false).ToList();

                // The result is an association list with one dotted pair per style, Name first: a
                // style named "A" whose LocalName is "B" becomes ("A" . "B").
                var collStylesDict = new TypedValueCollection();
                foreach (var oStyle in lstStyles) collStylesDict.AddDottedPair(oStyle.Name, oStyle.LocalName);

                return collStylesDict.ToResultBuffer();
            }

            return null;
        }

        /// <summary>
        /// Set current Visual Style for current tiled viewport
        /// </summary>
        [Teigha.Runtime.LispFunction("visualstyle_set")]
        public static bool LispScVisualStyleSet(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("visualstyle_set", rb);
            // Stays false unless the active viewport record is actually written inside the
            // transaction.
            var isSuc = false;

            if (rb != null)
            {
                var args = rb.AsArray();
                // Exactly one string argument is accepted; any other shape returns false without
                // locking or touching the document.
                if (args.Length == 1 && args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Text)
                {
                    var strName = args[0].Value.ToString();
                    var oDoc = Docs.CurrentDoc;
                    var oDb = oDoc.Database;
                    // The transaction below writes the viewport table record, so the document is
                    // locked for the write and for both viewport refreshes.
                    using (oDoc.LockDocument())
                    {
                        // This pushes the current on-screen tiled viewport state into the database
                        // first, so the record edited below matches what is displayed.
                        oDoc.Editor.UpdateTiledViewportsInDatabase();

                        TransactionHelper.Run(oTrans =>
                        {
                            var oStyles =
                                (Teigha.DatabaseServices.DBDictionary) oTrans.GetObject(
                                    oDb.VisualStyleDictionaryId,
                                    Teigha.DatabaseServices.OpenMode.ForRead);

                            // For an unknown style name nothing is written and the result is
                            // false, but both viewport refreshes still run.
                            if (oStyles.Contains(strName))
                                try
                                {
                                    // Any exception while opening or assigning, including an
                                    // InvalidCastException if the active id is not a
                                    // ViewportTableRecord, is swallowed and leaves isSuc false.
                                    var oView =
                                        (Teigha.DatabaseServices.ViewportTableRecord) oTrans.GetObject(
                                            oDoc.Editor.ActiveViewportId,
                                            Teigha.DatabaseServices.OpenMode.ForWrite);
                                    // GetAt resolves the dictionary entry name to the visual
                                    // style's ObjectId, which the viewport then references.
                                    oView.VisualStyleId = oStyles.GetAt(strName);
                                    isSuc = true;
                                }
                                catch
                                {
                                }
                        });

                        // Copies the changed record back to the on-screen viewports so the new
                        // style shows without a regen.
                        oDoc.Editor.UpdateTiledViewportsFromDatabase();
                    }
                }
            }

            return isSuc;
        }

        #endregion

        #region Transient Marker

        #region facility

        /// <summary>
        /// Wraps a marker id as a LISP real under the Double type code, so id 42 reaches LISP as
        /// 42.0; ids of zero or below, such as the -1 default in marker_flag_add, return null,
        /// which LISP sees as nil.
        /// </summary>
        private static Teigha.DatabaseServices.ResultBuffer LongToResultbuffer(long nRet)
        {
            if (nRet > 0)
            {
                var rb = new Teigha.DatabaseServices.ResultBuffer();
                rb.Add(new Teigha.DatabaseServices.TypedValue(
                    (int) Bricscad.Runtime.LispDataType.Double,
                    nRet));
                return rb;
            }

            return null;
        }

        /// <summary>
        /// Reals count as ids so that the real values handed out by LongToResultbuffer can be
        /// passed straight back; Convert.ToInt64 rounds them to the nearest whole number, so 42.0
        /// becomes 42.
        /// </summary>
        private static bool IsLong(short nType)
        {
            return nType == (short) Bricscad.Runtime.LispDataType.Int16
                   || nType == (short) Bricscad.Runtime.LispDataType.Int32
                   || nType == (short) Bricscad.Runtime.LispDataType.Double;
        }

        /// <summary>
        /// Shared removal for one symbol kind: with no arguments it removes every marker of that
        /// symbol; a single point removes that symbol's markers at the point; a single string or
        /// number removes by text or by id; a bracketed list removes a list of ids. It returns
        /// false when the document or the symbol has no markers, or when the arguments match none
        /// of these shapes.
        /// </summary>
        private static bool RemoveMarker(Teigha.DatabaseServices.ResultBuffer rb, Symbols.SymbolType nType)
        {
            var oDoc = Docs.CurrentDoc;
            var bRet = false;
            // Checking the document first means the call returns false without going to
            // Symbols.GetOrCreateSymbol when no markers exist at all.
            if (TransientMarkers.HasMarkers(oDoc))
            {
                var oSymbol = Symbols.GetOrCreateSymbol(nType);
                if (oSymbol != Teigha.DatabaseServices.ObjectId.Null && TransientMarkers.HasMarkers(oSymbol))
                {
                    if (rb == null)
                    {
                        // A nil argument clears every marker that uses this symbol, not just one.
                        TransientMarkers.Remove(oSymbol);
                        bRet = true;
                    }
                    else
                    {
                        var args = rb.AsArray();
                        if (args.Length == 1)
                        {
                            var nTypeCode = args[0].TypeCode;
                            var oValue = args[0].Value;
                            // The point overload receives the symbol, while the text and id
                            // overloads below receive the document instead of oSymbol.
                            if (nTypeCode == (short) Bricscad.Runtime.LispDataType.Point3d)
                            {
                                TransientMarkers.Remove(oSymbol, (Teigha.Geometry.Point3d) oValue);
                                bRet = true;
                            }
                            else if (nTypeCode == (short) Bricscad.Runtime.LispDataType.Text)
                            {
                                TransientMarkers.Remove(oDoc, oValue.ToString());
                                bRet = true;
                            }
                            else if (IsLong(nTypeCode))
                            {
                                // Any single argument of another type falls through and leaves
                                // bRet false.
                                TransientMarkers.Remove(oDoc, Convert.ToInt64(oValue));
                                bRet = true;
                            }
                        }
                        else
                        {
                            // Two or more arguments are accepted only as one LISP list whose first
                            // and last entries are the list brackets; for example '(3 5.0 7)
                            // arrives as ListBegin, 3, 5.0, 7, ListEnd and yields ids 3, 5 and 7.
                            if (args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.ListBegin &&
                                args[args.Length - 1].TypeCode == (short) Bricscad.Runtime.LispDataType.ListEnd)
                            {
                                var lstMarkers = new List<long>();
                                for (var i = 1; i < args.Length - 1; i++)
                                {
                                    if (IsLong(args[i].TypeCode))
                                    {
                                        lstMarkers.Add(Convert.ToInt64(args[i].Value));
                                    }
                                    else
                                    {
                                        // One non-number anywhere empties the list, so a mixed
                                        // list removes nothing instead of removing only part of
                                        // it.
                                        lstMarkers.Clear();
                                        break;
                                    }
                                }

                                // An empty list or a list with a non-number returns false; a
                                // bracketed list returns here directly, while other multi-argument
                                // shapes reach the final return with false.
                                if (lstMarkers.Count > 0)
                                {
                                    TransientMarkers.Remove(oDoc, lstMarkers);
                                    return true;
                                }

                                return false;
                            }
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// The result is true whenever the list is non-empty; unlike the symbol overload it does
        /// not check HasMarkers or whether the ids exist.
        /// </summary>
        private static bool RemoveMarker(List<long> lstMarkers)
        {
            var bRet = false;
            if (lstMarkers.Count > 0)
            {
                TransientMarkers.Remove(Docs.CurrentDoc, lstMarkers);
                bRet = true;
            }

            return bRet;
        }

        #endregion

        /// <summary>
        /// Fügt eine Pfeilmarkierung im Zeichnungsbereich hinzu
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_arrow_add")]
        public static Teigha.DatabaseServices.ResultBuffer LispScMarkerArrowAdd(
            Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_arrow_add", rb);
            // Two shapes are accepted: (start end size width), or the same plus a fifth nil or T
            // snap flag; size must be a 16-bit integer and width an integer or a real, e.g.
            // (marker_arrow_add '(0 0 0) '(10 0 0) 5 0.5 T).
            if (rb != null && rb.AsArray() is var args
                           && ((args.Length == 4
                                && args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Point3d
                                && args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.Point3d
                                && args[2].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16
                                && (args[3].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16 ||
                                    args[3].TypeCode == (short) Bricscad.Runtime.LispDataType.Double))
                               || (args.Length == 5
                                   && args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Point3d
                                   && args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.Point3d
                                   && args[2].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16
                                   && (args[3].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16 ||
                                       args[3].TypeCode == (short) Bricscad.Runtime.LispDataType.Double)
                                   && (args[4].TypeCode == (short) Bricscad.Runtime.LispDataType.Nil ||
                                       args[4].TypeCode == (short) Bricscad.Runtime.LispDataType.T_atom))))
            {
                var pStart = (Teigha.Geometry.Point3d) args[0].Value;
                var pEnd = (Teigha.Geometry.Point3d) args[1].Value;
                var nSize = braraVia.Common.Convert.ToInt(args[2].Value);
                var dWidth = braraVia.Common.Convert.ToDouble(args[3].Value);
                // Snapping is on only when the fifth argument is T; a nil fifth argument and the
                // four-argument form both give false.
                var bSnap = args.Length == 5 && args[4].TypeCode == (short) Bricscad.Runtime.LispDataType.T_atom;

                // Width is passed to TransientMarkers.Add before size, the reverse of the LISP
                // argument order; the id it returns is turned into a LISP real, or nil when it is
                // not positive.
                var oOpenArrow = Symbols.GetOrCreateArrowOpen();
                return LongToResultbuffer(
                    TransientMarkers.Add(pStart, pEnd, oOpenArrow, dWidth, nSize, bSnap));
            }

            // Any other argument shape returns nil, so no marker is created.
            return null;
        }

        /// <summary>
        /// Entfernt eine Pfeilmarkierung im Zeichnungsbereich
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_arrow_remove")]
        public static bool LispScMarkerArrowRemove(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_arrow_remove", rb);

            return RemoveMarker(rb, Symbols.SymbolType.Arrow);
        }

        /// <summary>
        /// Fügt eine Kreuzmarkierung im Zeichnungsbereich hinzu
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_cross_add")]
        public static Teigha.DatabaseServices.ResultBuffer LispScMarkerCrossAdd(
            Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_cross_add", rb);
            if (rb != null)
            {
                var args = rb.AsArray();

                // The defaults below apply to whichever optional arguments are left out.
                Teigha.Geometry.Point3d pPoint = Teigha.Geometry.Point3d.Origin;
                string strText = null;
                var nColor = 7;
                var dSize = 100.0;
                var bSnap = false;

                var argCount = args.Length;

                // The first argument must be a point, otherwise the call returns nil without
                // reading the rest.
                if (args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Point3d)
                    pPoint = (Teigha.Geometry.Point3d) args[0].Value;
                else return null;

                // The optional arguments are matched by type, so their order is free and a later
                // one of the same type overrides an earlier one; ('(1 2 0) "A" 3 50.0 T) gives
                // text "A", color 3, size 50.0 and snapping on, while nil and any other types are
                // ignored.
                for (var i = 1; i < argCount; i++)
                {
                    var oValue = args[i].Value;
                    switch (args[i].TypeCode)
                    {
                        case (short) Bricscad.Runtime.LispDataType.Text:
                            strText = oValue.ToString();
                            break;
                        case (short) Bricscad.Runtime.LispDataType.Int16:
                        case (short) Bricscad.Runtime.LispDataType.Int32:
                            nColor = Convert.ToInt32(oValue);
                            break;
                        case (short) Bricscad.Runtime.LispDataType.Double:
                            dSize = braraVia.Common.Convert.ToDouble(oValue);
                            break;
                        case (short) Bricscad.Runtime.LispDataType.T_atom:
                            bSnap = true;
                            break;
                    }
                }

                var oDb = Docs.CurrentDb;
                // The cross symbol is taken from the current database; the same symbol object is
                // used whether or not a label is given.
                var oCross = Symbols.GetOrCreateCross(oDb);
                // Without a label the numeric overload gets 0.0 in its fourth position; with a
                // label the text overload carries the string instead.
                if (strText == null)
                    return LongToResultbuffer(
                        TransientMarkers.Add(pPoint, oCross, dSize, 0.0, nColor, bSnap));
                return LongToResultbuffer(
                    TransientMarkers.Add(pPoint, oCross, strText, dSize, nColor, bSnap));
            }

            return null;
        }

        /// <summary>
        /// Entfernt eine Kreuzmarkierung im Zeichnungsbereich
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_cross_remove")]
        public static bool LispScMarkerCrossRemove(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_cross_remove", rb);
            return RemoveMarker(rb, Symbols.SymbolType.Cross);
        }

        /// <summary>
        /// Fügt eine Flag Markierung im Zeichnungsbereich hinzu
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_flag_add")]
        public static Teigha.DatabaseServices.ResultBuffer LispScMarkerFlagAdd(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_flag_add", rb);
            if (rb != null)
            {
                // -1 is the fallback so that a first argument that is not a point passes through
                // LongToResultbuffer and comes back as nil.
                var retLong = -1L;
                var args = rb.AsArray();
                if (args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Point3d)
                {
                    var pPoint = (Teigha.Geometry.Point3d) args[0].Value;
                    // Snapping is on only when there are exactly two arguments and the second is
                    // T; with three or more arguments it stays off.
                    var bSnap = args.Length == 2 &&
                                args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.T_atom;

                    var oFlag = Symbols.GetOrCreateFlag();
                    // The flag has a fixed size of 15.0 and color 1, placed where the cross call
                    // puts size and color; there are no LISP arguments for either.
                    retLong = TransientMarkers.Add(pPoint, oFlag, 15.0, 0.0, 1, bSnap);
                }

                return LongToResultbuffer(retLong);
            }

            return null;
        }

        /// <summary>
        /// Entfernt eine Flag Markierung im Zeichnungsbereich
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_flag_remove")]
        public static bool LispScMarkerFlagRemove(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_flag_remove", rb);
            return RemoveMarker(rb, Symbols.SymbolType.Flag);
        }

        /// <summary>
        /// Fügt ein Dreieck Markierung im Zeichnungsbereich hinzu
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_triangle_add")]
        public static Teigha.DatabaseServices.ResultBuffer LispScMarkerTriangleAdd(
            Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_triangle_add", rb);
            // Accepted shapes are (point color size) or the same plus a nil or T snap flag; color
            // must be a 16-bit integer and size an integer or a real, so (marker_triangle_add '(5
            // 5 0) 1 20.0) is valid.
            if (rb != null && rb.AsArray() is var args
                           && ((args.Length == 3
                                && args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Point3d
                                && args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16
                                && (args[2].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16 ||
                                    args[2].TypeCode == (short) Bricscad.Runtime.LispDataType.Double))
                               || (args.Length == 4
                                   && args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Point3d
                                   && args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16
                                   && (args[2].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16 ||
                                       args[2].TypeCode == (short) Bricscad.Runtime.LispDataType.Double)
                                   && (args[3].TypeCode == (short) Bricscad.Runtime.LispDataType.Nil ||
                                       args[3].TypeCode == (short) Bricscad.Runtime.LispDataType.T_atom))))
            {
                var bSnap = args.Length == 4 && args[3].TypeCode == (short) Bricscad.Runtime.LispDataType.T_atom;
                var pPoint = (Teigha.Geometry.Point3d) args[0].Value;
                var nColor = braraVia.Common.Convert.ToInt(args[1].Value);
                var dSize = braraVia.Common.Convert.ToDouble(args[2].Value);

                var oDb = Docs.CurrentDb;
                // As with the cross, the triangle symbol is looked up or created in the current
                // database.
                var oTriangle = Symbols.GetOrCreateTriangle(oDb);
                return LongToResultbuffer(
                    TransientMarkers.Add(pPoint, oTriangle, dSize, 0.0, nColor, bSnap));
            }

            return null;
        }

        /// <summary>
        /// Entfernt ein Dreieck Markierung im Zeichnungsbereich
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_triangle_remove")]
        public static bool LispScMarkerTriangleRemove(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_triangle_remove", rb);
            return RemoveMarker(rb, Symbols.SymbolType.Triangle);
        }

        /// <summary>
        /// Entfernt verscheidene Markierungen im Zeichnungsbereich, je nach Übergabeparametern
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_remove")]
        public static bool LispScMarkerRemove(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_remove", rb);

            var lstMarkers = new List<long>();
            // With no arguments the whole job goes to CmdScRemoveMarker and the result is always
            // true.
            if (rb == null)
            {
                CmdScRemoveMarker();
                return true;
            }

            var args = rb.AsArray();
            // A two-number LISP list arrives as a Point2d and is read as two marker ids, so '(3 5)
            // removes ids 3 and 5; reals are rounded by Convert.ToInt64.
            if (args.Length == 1 && args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Point2d)
            {
                var pPoint2d = (Teigha.Geometry.Point2d) args[0].Value;
                lstMarkers.Add(Convert.ToInt64(pPoint2d.X));
                lstMarkers.Add(Convert.ToInt64(pPoint2d.Y));
                return RemoveMarker(lstMarkers);
            }

            // A three-number list arrives as a Point3d, and each coordinate is read as an id in
            // the same way.
            if (args.Length == 1 && args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Point3d)
            {
                var pPoint3d = (Teigha.Geometry.Point3d) args[0].Value;
                lstMarkers.Add(Convert.ToInt64(pPoint3d.X));
                lstMarkers.Add(Convert.ToInt64(pPoint3d.Y));
                lstMarkers.Add(Convert.ToInt64(pPoint3d.Z));
                return RemoveMarker(lstMarkers);
            }

            // Longer lists keep their bracket entries, which are removed before the ids are read;
            // a list of four ids comes in as six entries.
            if (args.Length > 2 && args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.ListBegin
                                && args[args.Length - 1].TypeCode == (short) Bricscad.Runtime.LispDataType.ListEnd)
            {
                var lstArgs = new List<Teigha.DatabaseServices.TypedValue>();
                lstArgs.AddRange(args);
                lstArgs.RemoveAt(args.Length - 1);
                lstArgs.RemoveAt(0);
                foreach (var oArg in lstArgs)
                {
                    if (IsLong(oArg.TypeCode))
                    {
                        lstMarkers.Add(Convert.ToInt64(oArg.Value));
                    }
                    else
                    {
                        // One non-number empties the list, so RemoveMarker gets an empty list and
                        // returns false.
                        lstMarkers.Clear();
                        break;
                    }
                }

                // Unlike the symbol-specific removes, this path does not check HasMarkers, and it
                // returns true whenever at least one id was collected.
                return RemoveMarker(lstMarkers);
            }

            return false;
        }

        /// <summary>
        /// Setzt die automatische Skalierung der Transient Marker
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_setautoscale")]
        public static bool LispScMarkerAutoScale(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_setautoscale", rb);
            if (rb != null)
            {
                var bRet = false;
                // Only the first argument is read, and any extra arguments are ignored.
                var oArg = rb.AsArray()[0];
                // T, nil, 0 and 1 are the only accepted values; T or 1 turns autoscale on, and nil
                // or 0 turns it off, while 2 returns false.
                if (oArg.TypeCode == (short) Bricscad.Runtime.LispDataType.T_atom ||
                    oArg.TypeCode == (short) Bricscad.Runtime.LispDataType.Nil ||
                    (oArg.TypeCode == (short) Bricscad.Runtime.LispDataType.Int16
                     && (Convert.ToInt16(oArg.Value) == 0 || Convert.ToInt16(oArg.Value) == 1)))
                {
                    var bValue = oArg.TypeCode == (short) Bricscad.Runtime.LispDataType.T_atom ||
                                 (oArg.TypeCode == (short) Bricscad.Runtime.LispDataType.Int16 &&
                                  Convert.ToInt16(oArg.Value) == 1);
                    // With no markers in the document nothing is set, but the call still returns
                    // true because the argument was valid.
                    if (TransientMarkers.HasMarkers(Docs.CurrentDoc))
                        TransientMarkers.SetAutoScale(Docs.CurrentDoc, bValue);
                    bRet = true;
                }

                return bRet;
            }

            return false;
        }

        /// <summary>
        /// Setzt die Farbe von Transient Markern
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_setcolor")]
        public static bool LispScMarkerSetColor(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_setcolor", rb);
            if (rb != null)
            {
                bool bRet;
                var args = rb.AsArray();

                // First shape: (id color), where the id may be an integer or a real but the color
                // must be an integer; a real color falls through to the else branch and ends in
                // false.
                if (args.Length == 2 && IsLong(args[0].TypeCode)
                                     && (args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.Int32 ||
                                         args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16))
                {
                    bRet = TransientMarkers.SetColor(Docs.CurrentDoc, Convert.ToInt64(args[0].Value),
                        Convert.ToInt32(args[1].Value));
                }
                else
                {
                    var nLen = args.Length;
                    Teigha.Geometry.Point3d pPoint3d;
                    Teigha.Geometry.Point2d pPoint2d;

                    var result = false;

                    // A two- or three-number id list arrives as a point and is read as ids the
                    // same way marker_remove reads it, e.g. ('(3 5) 1) recolors ids 3 and 5.
                    if (args.Length == 2 && (args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Point2d
                                             || args[0].TypeCode == (short) Bricscad.Runtime.LispDataType
                                                 .Point3d) &&
                        (args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.Int32 ||
                         args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16))
                    {
                        var lstMarkers = new List<long>();
                        if (args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Point2d)
                        {
                            pPoint2d = (Teigha.Geometry.Point2d) args[0].Value;
                            lstMarkers.Add(Convert.ToInt64(pPoint2d.X));
                            lstMarkers.Add(Convert.ToInt64(pPoint2d.Y));
                        }
                        else
                        {
                            pPoint3d = (Teigha.Geometry.Point3d) args[0].Value;
                            lstMarkers.Add(Convert.ToInt64(pPoint3d.X));
                            lstMarkers.Add(Convert.ToInt64(pPoint3d.Y));
                            lstMarkers.Add(Convert.ToInt64(pPoint3d.Z));
                        }

                        result = TransientMarkers.SetColor(Docs.CurrentDoc, lstMarkers,
                            Convert.ToInt32(args[nLen - 1].Value));
                    }
                    else if (nLen > 3 && args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.ListBegin
                                      && args[nLen - 2].TypeCode ==
                                      (short) Bricscad.Runtime.LispDataType.ListEnd &&
                             (args[nLen - 1].TypeCode == (short) Bricscad.Runtime.LispDataType.Int32 ||
                              args[nLen - 1].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16))
                    {
                        var lstMarkers = new List<long>();
                        for (var i = 1; i < nLen - 2; i++)
                        {
                            if (IsLong(args[i].TypeCode))
                            {
                                lstMarkers.Add(Convert.ToInt64(args[i].Value));
                            }
                            else
                            {
                                // A non-number entry empties the list and the call returns false.
                                lstMarkers.Clear();
                                break;
                            }
                        }

                        // The empty check short-circuits, so SetColor is never called with an
                        // empty list.
                        result = lstMarkers.Count > 0 &&
                                 TransientMarkers.SetColor(Docs.CurrentDoc, lstMarkers,
                                     Convert.ToInt32(args[nLen - 1].Value));
                    }

                    bRet = result;
                }

                return bRet;
            }

            return false;
        }

        /// <summary>
        /// Aktualisiert die Transient Markers
        /// </summary>
        [Teigha.Runtime.LispFunction("marker_update")]
        public static bool LispScMarkerUpdate(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("marker_update", rb);

            // Update runs only when called with no arguments; any argument, or a document without
            // markers, returns false.
            if (rb == null)
            {
                var bRet = false;
                if (TransientMarkers.HasMarkers(Docs.CurrentDoc))
                {
                    TransientMarkers.Update(Docs.CurrentDoc);
                    bRet = true;
                }

                return bRet;
            }

            return false;
        }

        #endregion

        #region Objects extensions

        /// <summary>
        /// Get ObjectId as double value
        /// </summary>
        [Teigha.Runtime.LispFunction("autocad_objectid")]
        public static object LispScGetObjectId(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("autocad_objectid", rb);

            if (rb != null)
            {
                var args = rb.AsArray();
                if (args.Length == 1 && args[0].IsTypeOf(Bricscad.Runtime.LispDataType.ObjectId))
                {
                    var objid = (Teigha.DatabaseServices.ObjectId) args[0].Value;
                    // The handle value is returned as a LISP real, so handle 2A in hex gives 42.0;
                    // a nil, a null id or a non-ObjectId argument gives nil.
                    if (objid != Teigha.DatabaseServices.ObjectId.Null) return Convert.ToDouble(objid.Handle.Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Get Objects by handle value
        /// </summary>
        [Teigha.Runtime.LispFunction("autocad_objectbyid")]
        public static object LispScGetObjectById(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("autocad_objectbyid", rb);

            if (rb != null)
            {
                var args = rb.AsArray();
                if (args.Length == 1 && (args[0].IsTypeOf(Bricscad.Runtime.LispDataType.Int32) ||
                                         args[0].IsTypeOf(Bricscad.Runtime.LispDataType.Double) ||
                                         args[0].IsTypeOf(Bricscad.Runtime.LispDataType.Int16)))
                {
                    // Integers and reals are both accepted, so a value from autocad_objectid can
                    // be passed straight back; a real is rounded to the nearest whole number
                    // before ToObjectId resolves it as a handle.
                    long nHandle = Convert.ToInt64(args[0].Value);
                    var objid = nHandle.ToObjectId();
                    // A handle that resolves to the null id is returned as nil rather than as an
                    // empty ObjectId.
                    if (objid != Teigha.DatabaseServices.ObjectId.Null) return objid;
                }
            }

            return null;
        }

        /// <summary>
        /// Get owners of entities
        /// </summary>
        [Teigha.Runtime.LispFunction("autocad_objectowner")]
        public static object LispScGetObjectOwner(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("autocad_objectowner", rb);

            if (rb != null)
            {
                var args = rb.AsArray();
                if (args.Length == 1 && args[0].IsTypeOf(Bricscad.Runtime.LispDataType.ObjectId))
                {
                    var objid = (Teigha.DatabaseServices.ObjectId) args[0].Value;
                    if (objid != Teigha.DatabaseServices.ObjectId.Null)
                    {
                        // An object without an owner yields the null id and therefore nil.
                        objid = objid.GetOwner();
                        if (objid != Teigha.DatabaseServices.ObjectId.Null) return objid;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get content from mtext-object
        /// </summary>
        [Teigha.Runtime.LispFunction("autocad_mtext_content")]
        public static string LispScGetMTextContent(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("autocad_mtext_content", rb);

            if (rb != null)
            {
                var args = rb.AsArray();
                if (args.Length == 1 && args[0].IsTypeOf(Bricscad.Runtime.LispDataType.ObjectId))
                {
                    var nText = (Teigha.DatabaseServices.ObjectId) args[0].Value;
                    // The DXF class name is checked before any transaction, so ids of non-MText
                    // objects return nil without being opened.
                    if (nText.ObjectClass.DxfName == "MTEXT")
                    {
                        string text = null;
                        TransactionHelper.Run(trans =>
                        {
                            // If the opened object is not an MText, text stays null and the
                            // function returns nil.
                            if (trans.GetObject(nText, Teigha.DatabaseServices.OpenMode.ForRead) is
                                Teigha.DatabaseServices.MText oText) text = oText.Text;
                        });

                        return text;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Dialog für die Bearbeitung der Transparenz aufrufen
        /// </summary>
        [Teigha.Runtime.LispFunction("autocad_transparency_select")]
        public static object LispScTransparencySelect(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("autocad_transparency_select", rb);

            // -1 means the dialog is not shown; each valid argument shape below sets it to zero or
            // higher.
            var iTransparency = -1;
            var sLabel = "Neuer Transparenzwert";

            if (rb != null)
            {
                var args = rb.AsArray();
                // One integer sets the starting value with the default label; one string sets the
                // label and starts at 0; any other single type returns nil.
                if (args.Length == 1)
                {
                    if (args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16)
                        iTransparency = Convert.ToInt32(args[0].Value);
                    else if (args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Text)
                    {
                        sLabel = args[0].Value.ToString();
                        iTransparency = 0;
                    }
                    else
                        return null;
                }
                else if (args.Length == 2)
                {
                    if (args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16)
                        iTransparency = Convert.ToInt32(args[0].Value);
                    else if (args[0].TypeCode == (short) Bricscad.Runtime.LispDataType.Text)
                        sLabel = args[0].Value.ToString();
                    else
                        return null;

                    if (args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.Int16)
                        iTransparency = Convert.ToInt32(args[1].Value);
                    else if (args[1].TypeCode == (short) Bricscad.Runtime.LispDataType.Text)
                        sLabel = args[1].Value.ToString();
                    else
                        return null;
                }
            }
            else
            {
                // No arguments opens the dialog at 0 with the default label; three or more
                // arguments keep -1 and return nil.
                iTransparency = 0;
            }

            // A negative integer argument also skips the dialog.
            if (iTransparency > -1)
            {
                var oFormTrans = new TransparencyInput();

                oFormTrans.Transparency = iTransparency;
                oFormTrans.Text = sLabel;

                // The dialog is modal; OK returns the value from the form, and any other result is
                // turned into -1 and so into nil.
                var dRes = oFormTrans.ShowDialog();
                if (dRes == System.Windows.Forms.DialogResult.OK)
                    iTransparency = oFormTrans.Transparency;
                else
                    iTransparency = -1;

                // Forms shown with ShowDialog are not disposed when closed, so the form is
                // disposed here explicitly.
                oFormTrans.Dispose();

                if (iTransparency > -1)
                    return iTransparency;

                return null;
            }

            return null;
        }

        /// <summary>
        /// Get Tansparency
        /// </summary>
        [Teigha.Runtime.LispFunction("autocad_transparency_get")]
        public static string LispScTransparencyGet(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("autocad_transparency_get", rb);
            string strRet = null;

            if (rb != null)
            {
                var args = rb.AsArray();
                if (args.Length == 1 && args[0].IsTypeOf(Bricscad.Runtime.LispDataType.ObjectId))
                {
                    Teigha.Colors.Transparency uTrans;
                    var isSuc = false;

                    // A default value that is read only when isSuc is set by a successful entity
                    // read.
                    uTrans = new Teigha.Colors.Transparency();

                    var nObj = (Teigha.DatabaseServices.ObjectId) args[0].Value;
                    if (nObj != Teigha.DatabaseServices.ObjectId.Null)
                        TransactionHelper.RunIn(nObj.Database,
                            oTrans =>
                            {
                                try
                                {
                                    if (oTrans.GetObject(nObj, Teigha.DatabaseServices.OpenMode.ForRead) is
                                        Teigha.DatabaseServices.Entity oEnt)
                                    {
                                        uTrans = oEnt.Transparency;
                                        isSuc = true;
                                    }
                                }
                                catch
                                {
                                }
                            });

                    if (isSuc)
                    {
                        // ByLayer and ByBlock come back as the strings "VonLayer" and "VonBlock"
                        // rather than as a number.
                        if (uTrans.IsByLayer)
                            return "VonLayer";
                        if (uTrans.IsByBlock)
                            return "VonBlock";
                        // Alpha 255 is fully opaque, so the percentage is (255 - Alpha) / 255 *
                        // 100 rounded: Alpha 127 gives 128 / 255 * 100 = 50.196, returned as "50",
                        // and Alpha 255 gives "0".
                        return Convert.ToInt32(System.Math.Round((255 - uTrans.Alpha) / 255.0 * 100.0, 0)).ToString();
                    }
                }
            }

            return strRet;
        }

        /// <summary>
        /// Set Tansparency
        /// </summary>
        [Teigha.Runtime.LispFunction("autocad_transparency_set")]
        public static bool LispScTransparencySet(Teigha.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("autocad_transparency_set", rb);
            var isSuc = false;

            if (rb != null)
            {
                var args = rb.AsArray();
                // Needs two arguments, one ObjectId and one integer or string, in either order;
                // the position of the ObjectId decides which index holds the value.
                if (args.Length == 2 && args.ContainsType(Bricscad.Runtime.LispDataType.ObjectId)
                                     && (args.ContainsType(Bricscad.Runtime.LispDataType.Int16) ||
                                         args.ContainsType(Bricscad.Runtime.LispDataType.Text)))
                {
                    Teigha.Colors.Transparency uTrans;

                    var nObj = (Teigha.DatabaseServices.ObjectId) args[
                        args[0].IsTypeOf(Bricscad.Runtime.LispDataType.ObjectId) ? 0 : 1].Value;
                    uTrans = new Teigha.Colors.Transparency();

                    if (args.ContainsType(Bricscad.Runtime.LispDataType.Int16))
                    {
                        var iTransparency =
                            Convert.ToInt32(
                                args[args[0].IsTypeOf(Bricscad.Runtime.LispDataType.ObjectId) ? 1 : 0]
                                    .Value);
                        // Integers outside 0 to 100 return false before any object is opened.
                        if (iTransparency >= 0 && iTransparency <= 100)
                            uTrans = iTransparency.TransparencyFromPercentage();
                        else
                            return false;
                    }
                    else
                    {
                        // Text is upper-cased, so "VonLayer", "bylayer" and similar spellings
                        // match, and every string autocad_transparency_get returns is accepted
                        // here, e.g. "50" sets 50 percent.
                        var strValue = args[args[0].IsTypeOf(Bricscad.Runtime.LispDataType.ObjectId) ? 1 : 0]
                            .Value.ToString().ToUpper();
                        // A blank string returns false before any other check.
                        if (strValue.Trim() == string.Empty) return false;
                        if (strValue == "VONLAYER" || strValue == "BYLAYER")
                            uTrans = new Teigha.Colors.Transparency(Teigha.Colors.TransparencyMethod.ByLayer);
                        else if (strValue == "VONBLOCK" || strValue == "BYBLOCK")
                            uTrans = new Teigha.Colors.Transparency(Teigha.Colors.TransparencyMethod.ByBlock);
                        else if (int.TryParse(strValue, out var nTrans) && nTrans >= 0 && nTrans <= 100)
                            uTrans = nTrans.TransparencyFromPercentage();
                        else
                            return false;
                    }

                    // A null id skips the write and returns false; an exception while opening for
                    // write or assigning is swallowed and also leaves false.
                    if (nObj != Teigha.DatabaseServices.ObjectId.Null)
                        TransactionHelper.RunIn(
                            nObj.Database,
                            oTrans =>
                            {
                                try
                                {
                                    if (oTrans.GetObject(nObj, Teigha.DatabaseServices.OpenMode.ForWrite) is
                                        Teigha.DatabaseServices.Entity oEnt)
                                    {
                                        oEnt.Transparency = uTrans;
                                        isSuc = true;
                                    }
                                }
                                catch
                                {
                                }
                            });
                }
            }

            return isSuc;
        }

        #endregion
    }
}
