using System;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using Autodesk.AutoCAD.Interop;
using AutoDB = Autodesk.AutoCAD.DatabaseServices;
using AutoGI = Autodesk.AutoCAD.Geometry;
using AutoEd = Autodesk.AutoCAD.EditorInput;
using ADSK = Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using braraVia.Common;
using braraVia.Forms;
using braraVia.DB;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {

        #region Lisp-Funktionen

        #region Marker

            /// <summary>
            /// Ruft die Sc-Marker-Aktualisierung auf
            /// </summary>
            /// <param name="rb">Zur Zeit ungenutzt</param>
            /// <returns>Gibt bei Erfolg T zurueck</returns>
            [LispFunction("marker_update")]
            public static bool LispScMarkerUpdate(ResultBuffer rb)
            {
                WriteLog("marker_update", rb);
                // Any argument makes the call fail; only a call without arguments updates the
                // markers.
                if (rb == null)
                {
                    bool isSuc = false;
                    // Returns nil when the current document has no markers, even though nothing
                    // went wrong.
                    if (TransientMarkers.HasMarkers(Docs.CurrentDoc))
                    {
                        TransientMarkers.Update(Docs.CurrentDoc);
                        isSuc = true;
                    }
                    return isSuc;
                }
                return false;
            }

        #endregion

        #region Funktionen "autocad_*"

            /// <summary>
            /// Ruft die ObjectId eines Autocad-Objektes ab
            /// </summary>
            /// <param name="rb">Das Autocad-Objekt, z.B. '<Entity name:c0000001f0166080>'</param>
            /// <returns>Gibt bei Erfolg die ObjectId als Nummer zurueck bzw. nil bei einem Fehler, z.B. 38661</returns>
            [LispFunction("autocad_objectid")]
            public static object LispScGetObjectId(ResultBuffer rb)
            {
                WriteLog("autocad_objectid", rb);
                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    if (arrVals.Length == 1 && arrVals[0].IsTypeOf(LispDataType.ObjectId))
                    {
                        ObjectId nObj = (ObjectId)arrVals[0].Value;
                        // The handle, not the ObjectId, is returned as a real number, because Lisp
                        // has no 64-bit integer; handles above 2^53 lose precision.
                        if (nObj != ObjectId.Null) return System.Convert.ToDouble(nObj.Handle.Value);
                    }
                }
                return null;
            }

            /// <summary>
            /// Ruft das ObjectId eines Autocad-Objektes anhand seiner Handle-Nummer ab
            /// </summary>
            /// <param name="rb">Die Handle-Nummer als Zahl, z.B. 38661</param>
            /// <returns>Gibt bei Erfolg die ObjectId bzw. ansonsten nil an</returns>
            [LispFunction("autocad_objectbyid")]
            public static object LispScGetObjectById(ResultBuffer rb)
            {
                WriteLog("autocad_objectbyid", rb);
                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    if (arrVals.Length == 1 && ((arrVals[0].IsTypeOf(LispDataType.Double) || arrVals[0].IsTypeOf(LispDataType.Int16)) || arrVals[0].IsTypeOf(LispDataType.Int32)))
                    {
                        // A real handle is truncated to a whole number, so this reverses
                        // autocad_objectid.
                        long nHandle = System.Convert.ToInt64(arrVals[0].Value);
                        ObjectId nObj = Objects.ToObjectId(nHandle);
                        // Null means no object with this handle was found, and nil is returned.
                        if (nObj != ObjectId.Null) return nObj;
                    }
                }
                return null;
            }

            /// <summary>
            /// Ruft die OwnerId-Handle eines Autocad-Objektes ab
            /// </summary>
            /// <param name="rb">Die ObjectId des Autocad-Objektes, z.B. '<Entity name:c0000001f0166080>'</param>
            /// <returns>Gibt bei Erfolg die OwnerId zurueck bzw. nil bei einem Fehler</returns>
            [LispFunction("autocad_objectowner")]
            public static object LispScGetObjectOwner(ResultBuffer rb)
            {
                WriteLog("autocad_objectowner", rb);
                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    if (arrVals.Length == 1 && arrVals[0].IsTypeOf(LispDataType.ObjectId))
                    {
                        ObjectId nObj = (ObjectId)arrVals[0].Value;
                        if (nObj != ObjectId.Null)
                        {
                            nObj = Objects.GetOwner(nObj);
                            // Null means no owner, and nil is returned.
                            if (nObj != ObjectId.Null) return nObj;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Ruft den Textinhalt eines MText-Objektes ab
            /// </summary>
            /// <param name="rb">Die ObjectId des MText-Objektes, z.B. '<Entity name:c0000001f0166080>'</param>
            /// <returns>Gibt bei Erfolg den String mit dem Text zurueck bzw. nil bei einem Fehler</returns>
            [LispFunction("autocad_mtext_content")]
            public static string LispScGetMTextContent(ResultBuffer rb)
            {
                WriteLog("autocad_mtext_content", rb);
                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    if (arrVals.Length == 1 && arrVals[0].IsTypeOf(LispDataType.ObjectId))
                    {
                        var nText = (ObjectId)arrVals[0].Value;
                        // The DXF class name is checked before opening, so other entity types
                        // return nil without a transaction.
                        if (nText.ObjectClass.DxfName == "MTEXT")
                        {
                            string text = null;
                            TransactionHelper.Run(delegate(Autodesk.AutoCAD.DatabaseServices.Transaction trans)
                            {
                                var t = trans.GetObject(nText, OpenMode.ForRead) as MText;
                                // Text gives the content without MText format codes.
                                text = t.Text;
                            });
                            return text;
                        }
                    }
                }
                return null;
            }

        #endregion

        #region Funktionen "autocad_transparency_*"

            /// <summary>
            /// Blendet einen Dialog zu Auswahl und Eingabe eines neuen Transparenzwertes ein bzw. gibt den gespeicherten Wert aus einer Eingabe zurueckgeben, z.B. '40'
            /// </summary>
            /// <param name="rb">Optional: Ein StringType-Eintrag mit dem Beschreibungstext</param>
            /// <returns>Gibt den gespeicherten Transparenzwert bzw. nil bei Abbruch bzw. Fehler zurueck</returns>
            [LispFunction("autocad_transparency_select")]
            public static object LispScTransparencySelect(ResultBuffer rb)
            {
                WriteLog("autocad_transparency_select", rb);
                // -1 marks "no dialog"; any argument type other than short or string keeps it at
                // -1 or returns nil.
                int trans = -1;
                string text = "Neuer Transparenzwert";
                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    if (arrVals.Length == 1)
                    {
                        // TypeCode 5003 is a short integer and 5005 a string; a lone string means
                        // the dialog starts at 0 with that caption.
                        if (arrVals[0].TypeCode == 5003) trans = System.Convert.ToInt32(arrVals[0].Value); // Int16
                        else if (arrVals[0].TypeCode == 5005) // String
                        {
                            text = arrVals[0].Value.ToString();
                            trans = 0;
                        }
                        else return null;
                    }
                    else if (arrVals.Length == 2)
                    {
                        // With two arguments either order works, but two strings leave the value
                        // at -1, and then no dialog is shown and nil is returned.
                        if (arrVals[0].TypeCode == 5003) trans = System.Convert.ToInt32(arrVals[0].Value); // Int16
                        else if (arrVals[0].TypeCode == 5005) text = arrVals[0].Value.ToString(); // String
                        else return null;
                        if (arrVals[1].TypeCode == 5003) trans = System.Convert.ToInt32(arrVals[1].Value); // Int16
                        else if (arrVals[1].TypeCode == 5005) text = arrVals[1].Value.ToString(); // String
                        else return null;
                    }
                }
                else trans = 0;
                if (trans > -1)
                {
                    var frmTrans = new TransparencyInput();
                    frmTrans.Transparency = trans;
                    frmTrans.Text = text;
                    var result = frmTrans.ShowDialog();
                    // Cancelling resets the value to -1 so nil is returned instead of the starting
                    // value.
                    if(result == DialogResult.OK) trans = frmTrans.Transparency;
                    else trans = -1;
                    // The form is disposed after reading its value because ShowDialog does not
                    // dispose a modal form.
                    frmTrans.Dispose();
                    if (trans > -1) return trans;
                    else return null;
                }
                else return null;
            }

            /// <summary>
            /// Ruft den Transparenzwert eines Autocad-Objektes ab
            /// </summary>
            /// <param name="rb">typvl = Die ObjectId des Autocad-Objektes, z.B. '<Entity name:c0000001f0166080>'</param>
            /// <returns>Gibt bei Erfolg den String mit dem Wert zurueck oder 'VonBlock' bzw. 'VonLayer' ansonsten nil</returns>
            [LispFunction("autocad_transparency_get")]
            public static string LispScTransparencyGet(ResultBuffer rb)
            {
                WriteLog("autocad_transparency_get", rb);
                string ret = null;
                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    if (arrVals.Length == 1 && arrVals[0].IsTypeOf(LispDataType.ObjectId))
                    {
                        Autodesk.AutoCAD.Colors.Transparency uTrans;
                        bool isSuc = false;
                        uTrans = new Autodesk.AutoCAD.Colors.Transparency();

                        var nObj = (ObjectId)arrVals[0].Value;
                        if (nObj != ObjectId.Null)
                        {
                            TransactionHelper.RunIn(nObj.Database, delegate(Autodesk.AutoCAD.DatabaseServices.Transaction oTrans)
                            {
                                try
                                {
                                    // The entity is only read, so it is opened for read; an open
                                    // failure ends in the empty catch and the function returns
                                    // nil.
                                    var oEnt = oTrans.GetObject(nObj, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                    if (oEnt != null)
                                    {
                                        uTrans = oEnt.Transparency;
                                        isSuc = true;
                                    }
                                }
                                catch
                                { }
                            });
                        }
                        if (isSuc)
                        {
                            // ByLayer and ByBlock carry no usable alpha, so they are reported as
                            // the words understood by autocad_transparency_set instead of a
                            // number.
                            if (uTrans.IsByLayer) return "VonLayer";
                            else if (uTrans.IsByBlock) return "VonBlock";
                            else return System.Convert.ToInt32(Math.Round((255 - uTrans.Alpha) / 255.0 * 100, 0)).ToString();
                        }
                    }
                }
                return ret;
            }

            /// <summary>
            /// Setzt die Transparenz einer Geometrie
            /// </summary>
            /// <param name="rb">typvl = Ein Eintrag: Die ObjectId der Geometrie; ein weiterer Eintrag: Ein Int16-Eintrag mit dem Transparenzwert oder ein String mit dem Wert bzw. 'VonLayer' oder 'VonBlock'</param>
            /// <returns>Gibt bei Erfolg T zurueck</returns>
            [LispFunction("autocad_transparency_set")]
            public static bool LispScTransparencySet(ResultBuffer rb)
            {
                WriteLog("autocad_transparency_set", rb);
                bool isSuc = false;

                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    // ContainsType alone would also accept two ObjectIds or two values, so it is
                    // paired with the length check; a text value and an Int16 value together still
                    // pass and the Int16 wins.
                    if (arrVals.Length == 2 && arrVals.ContainsType(LispDataType.ObjectId) && (arrVals.ContainsType(LispDataType.Int16) || arrVals.ContainsType(LispDataType.Text)))
                    {
                        Autodesk.AutoCAD.Colors.Transparency uTrans;

                        // The ObjectId and the value may come in either order; the index of the
                        // ObjectId decides which slot holds the value.
                        var nObj = (ObjectId)arrVals[arrVals[0].IsTypeOf(LispDataType.ObjectId) ? 0 : 1].Value;

                        uTrans = new Autodesk.AutoCAD.Colors.Transparency();
                        if (arrVals.ContainsType(LispDataType.Int16))
                        {
                            var nVal = System.Convert.ToInt32(arrVals[arrVals[0].IsTypeOf(LispDataType.ObjectId) ? 1 : 0].Value);
                            // Only 0 to 100 is accepted, matching the percentage returned by
                            // autocad_transparency_get; anything else returns nil without touching
                            // the entity.
                            if (nVal >= 0 && nVal <= 100) uTrans = Objects.TransparencyFromPercentage(nVal);
                            else return false;
                        }
                        else
                        {
                            // The value is upper-cased first, so "vonlayer", "ByBlock" and similar
                            // spellings all match.
                            var sVal = arrVals[arrVals[0].IsTypeOf(LispDataType.ObjectId) ? 1 : 0].Value.ToString().ToUpper();
                            if (sVal.Trim() == string.Empty) return false;
                            if (sVal == "VONLAYER" || sVal == "BYLAYER") uTrans = new Autodesk.AutoCAD.Colors.Transparency(Autodesk.AutoCAD.Colors.TransparencyMethod.ByLayer);
                            else if (sVal == "VONBLOCK" || sVal == "BYBLOCK") uTrans = new Autodesk.AutoCAD.Colors.Transparency(Autodesk.AutoCAD.Colors.TransparencyMethod.ByBlock);
                            else
                            {
                                int nVal;
                                // A numeric string such as "40" is treated like the Int16 form; a
                                // string with spaces around the number fails TryParse and returns
                                // nil.
                                if (int.TryParse(sVal, out nVal) && nVal >= 0 && nVal <= 100) uTrans = Objects.TransparencyFromPercentage(nVal);
                                else return false;
                            }
                        }

                        if (nObj != ObjectId.Null)
                        {
                            TransactionHelper.RunIn(nObj.Database, delegate(Autodesk.AutoCAD.DatabaseServices.Transaction oTrans)
                            {
                                try
                                {
                                    var oEnt = oTrans.GetObject(nObj, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                    if (oEnt != null)
                                    {
                                        oEnt.Transparency = uTrans;
                                        isSuc = true;
                                    }
                                }
                                catch
                                { }
                            });
                        }
                    }
                }
                return isSuc;
            }

        #endregion

        #region Funktionen "plotparam_*"

            /// <summary>
            /// Dekomprimiert eine mit PlotParamCompress erstellte Datei mit Druckerdefinitionen
            /// </summary>
            /// <param name="rb">Erster StringType-Wert: Der Pfad der zu dekomprimierenden Datei verwendet; optionaler zweiter StringType-Wert: Der Dateipfad, in den die dekomprimierte Datei geschrieben wird (sonst wird einfach ein Dateiname ausgesucht, der noch nicht existiert und im gewuenschten Plot-Ordner erstellt)</param>
            /// <returns>Gibt im Erfolgsfall den Pfad mit dem erstellten Datei an, sonst nil</returns>
            [LispFunction("plotparam_decompress")]
            public static string LispScPlotParamDecompress(ResultBuffer rb)
            {
                WriteLog("plotparam_decompress", rb);
                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    var intLen = arrVals.GetLength(0);
                    if (intLen == 1)
                    {
                        var t0 = arrVals[0];
                        // With only a source path, the output path is chosen by
                        // DecompressPlotParam and returned by it; a null path means failure.
                        if (t0.TypeCode == 5005) return Plot.DecompressPlotParam(t0.Value.ToString());
                        else return null;
                    }
                    else if (arrVals.GetLength(0) == 2)
                    {
                        var t0 = arrVals[0];
                        var t1 = arrVals[1];
                        if (t0.TypeCode == 5005 && t1.TypeCode == 5005)
                        {
                            string s0 = t0.Value.ToString();
                            string s1 = t1.Value.ToString();
                            // With an explicit target the call only reports success, so the given
                            // target path is returned.
                            if (Plot.DecompressPlotParam(s0, s1)) return s1;
                            else return null;
                        }
                        else return null;
                    }
                    else return null;
                }
                else return null;
            }

            /// <summary>
            /// Komprimiert eine Datei mit Druckerdefinitionen
            /// </summary>
            /// <param name="rb">Erster StringType-Wert: Der Pfad der zu komprimierenden Datei verwendet; zweiter StringType-Wert: Der Dateipfad, in den die komprimierte Datei geschrieben wird</param>
            /// <returns>Bei Erfolg T ansonsten nil</returns>
            [LispFunction("plotparam_compress")]
            public static bool LispScPlotParamCompress(ResultBuffer rb)
            {
                WriteLog("plotparam_compress", rb);
                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    var intLen = arrVals.GetLength(0);
                    if (intLen == 2)
                    {
                        var t0 = arrVals[0];
                        var t1 = arrVals[1];
                        // The source must exist before compression starts; a missing file gives
                        // nil at once.
                        if (t0.TypeCode == 5005 && t1.TypeCode == 5005 && File.Exists(t0.Value.ToString())) return Plot.CompressPlotParam(t0.Value.ToString(), t1.Value.ToString());
                        else return false;
                    }
                    else return false;
                }
                else return false;
            }

        #endregion

        #region Funktionen "polyline_*"

            /// <summary>
            /// Prueft, ob eine Polylinie ein anderes Objekt beinhaltet
            /// </summary>
            /// <param name="rb">Erster Eintrag: Die ObjectId der aeusseren Polylinie, deren Umgrenzung darauf geprueft wird, ob sie ein zweites Objekt beinhaltet; zweiter Eintrag: Das innere Objekt, z.B. als MText, Blockeinfuegung</param>
            /// <returns>Gibt bei Erfolg T ansonsten nil zurueck</returns>
            [LispFunction("polyline_containsobject")]
            public static object LispScPolylineContainsObject(ResultBuffer rb)
            {
                WriteLog("polyline_containsobject", rb);
                bool isIncluded = false;
                // Both entries must be ObjectIds: the first is the boundary, the second the object
                // to test.
                if (rb != null && rb.AsArray().Length == 2 && rb.AsArray().All(i => i.IsTypeOf(LispDataType.ObjectId)))
                {
                    var vals = rb.AsArray();
                    var outerObj = (ObjectId)vals[0].Value;
                    var innerObj = (ObjectId)vals[1].Value;
                    TransactionHelper.Run(delegate(Transaction trans)
                    {
                        var plDraw = trans.GetObject(outerObj, OpenMode.ForRead) as Curve;
                        if (plDraw == null) return;
                        using (plDraw)
                        {
                            // An open curve counts as closed when its ends lie within 0.001
                            // drawing units; otherwise the test stops and nil is returned.
                            if (!plDraw.Closed && plDraw.StartPoint.DistanceTo(plDraw.EndPoint) > 0.001) return;
                            var obj = trans.GetObject(innerObj, OpenMode.ForRead) as Entity;
                            if (obj == null) return;
                            using (obj)
                            {
                                // A curve is tested as a whole; every other type is reduced to one
                                // insertion or text point, and unlisted types give nil.
                                var curve = obj as Curve;
                                if (curve != null) isIncluded = Pline.Contains(plDraw, curve);
                                else
                                {
                                    var text = obj as DBText;
                                    if (text != null) isIncluded = Pline.Contains(plDraw, text.Position);
                                    else
                                    {
                                        var mtext = obj as MText;
                                        if (mtext != null) isIncluded = Pline.Contains(plDraw, mtext.Location);
                                        else
                                        {
                                            var point = obj as DBPoint;
                                            if (point != null) isIncluded = Pline.Contains(plDraw, point.Position);
                                            else
                                            {
                                                var blockReference = obj as BlockReference;
                                                if (blockReference != null) isIncluded = Pline.Contains(plDraw, blockReference.Position);
                                                else
                                                {
                                                    var dim = obj as Dimension;
                                                    // Dimensions are tested by their text position, not
                                                    // their definition points.
                                                    if (dim != null) isIncluded = Pline.Contains(plDraw, dim.TextPosition);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
                return isIncluded;
            }

            /// <summary>
            /// Prueft, ob eine Polylinie einen Punkt beinhaltet
            /// </summary>
            /// <param name="rb">Erster Eintrag: Die ObjectId der Polylinie, deren Umgrenzung darauf geprueft wird, ob sie den zweiten Eintrag beinhaltet; zweiter Eintrag: Der Punkt, z.B. '(8.9 9.8 0.0)'</param>
            /// <returns>Gibt bei Erfolg T ansonsten nil zurueck</returns>
            [LispFunction("polyline_containspoint")]
            public static bool LispScPolylineContainsPoint(ResultBuffer rb)
            {
                WriteLog("polyline_containspoint", rb);
                bool isIncluded = false;

                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    // 5006 is an ObjectId, 5002 a 2D point and 5009 a 3D point; a 2D point is
                    // lifted to Z = 0.
                    if (arrVals.Length == 2 && arrVals[0].TypeCode == 5006 && (arrVals[1].TypeCode == 5002 || arrVals[1].TypeCode == 5009))
                    {
                        Point3d oPoint;
                        var oPline = (ObjectId)arrVals[0].Value;
                        if (arrVals[1].TypeCode == 5009) oPoint = (Point3d)arrVals[1].Value;
                        else oPoint = Points.To3d((Point2d)arrVals[1].Value, 0);
                        TransactionHelper.Run(delegate(Transaction _tr)
                        {
                            var curve = _tr.GetObject(oPline, OpenMode.ForRead) as Curve;
                            if (curve != null)
                            {
                                using (curve) isIncluded = Pline.Contains(curve, oPoint);
                            }
                        });
                    }
                }
                return isIncluded;
            }

            /// <summary>
            /// Erstellt aus einer Polylinie mit Bogensegmenten eine neue Polylinie; andere Kurven werden auch konvertiert
            /// </summary>
            /// <param name="rb">ObjectId der Polylinie mit Bogensegmenten</param>
            /// <returns>Bei Erfolg die ObjectId der neuen Polylinie; bei Fehler nil</returns>
            [LispFunction("polyline_createfromcurve")]
            public static object LispScPolylineCreateFromCurve(ResultBuffer rb)
            {
                WriteLog("polyline_createfromcurve", rb);
                if (rb != null)
                {
                    TypedValue[] arrVals = rb.AsArray();
                    // Erased objects are rejected before the transaction, so GetObject is not
                    // asked to open them.
                    if (arrVals.Length == 1 && arrVals[0].TypeCode == 5006 && !Objects.Erased((ObjectId)arrVals[0].Value))
                    {
                        ObjectId nNew = ObjectId.Null;
                        var nObj = (ObjectId)arrVals[0].Value;
                        TransactionHelper.Run(delegate(Transaction _tr)
                        {
                            var plDraw = _tr.GetObject(nObj, OpenMode.ForRead) as Curve;
                            if (plDraw != null)
                            {
                                var pl = new PlineSegmentCollection(plDraw);
                                // Draw adds the converted polyline to the drawing; a Null result
                                // means nothing was created, and nil is returned.
                                nNew = pl.Draw(_tr, null);
                            }
                        });
                        if (nNew != ObjectId.Null) return nNew;
                        return null;
                    }
                    return null;
                }
                return null;
            }

            /// <summary>
            /// Gibt die anderen Objekte innerhalb einer Polylinie in einem Array mit ObjectIds zurueck
            /// </summary>
            /// <param name="rb">Erste einzufuegende Polylinien-ObjectId ('<ObjectId>'), dann die einzelnen ObjectIds der im inneren liegenden gesuchten Kurven gefolgt von der ObjectId der umgrenzenden Polylinie</param>
            /// <returns>Entweder nil oder ein ResultBuffer-Array mit den ObjectIds, die fuer eine Topologie-Ueberpruefung etc. verwendet werden kann. Der letzte Eintrag ist dabei immer die Id der Polylinie</returns>
            [LispFunction("polyline_getinnerobjects")]
            public static ResultBuffer LispScPolylineGetInnerObjects(ResultBuffer rb)
            {
                WriteLog("polyline_getinnerobjects", rb);
                if (rb != null)
                {
                    // Entries that are not ObjectIds are dropped silently, so the last ObjectId
                    // given must be the boundary.
                    var coll = new ObjectIdCollection(rb.AsArray().Where(i => i.IsTypeOf(LispDataType.ObjectId)).Select(i => (ObjectId)i.Value).ToArray());
                    // At least the boundary and one candidate are needed.
                    if (coll.Count < 2) return null;

                    // rb is reused as the result; it stays null when the boundary is not a curve
                    // or nothing lies inside.
                    rb = null;
                    TransactionHelper.Run(delegate(Transaction _tr)
                    {
                        var plDrawId = coll[coll.Count - 1];
                        // The boundary is taken out so it is not tested against itself, then put
                        // back as the last result entry.
                        coll.RemoveAt(coll.Count - 1);
                        var plDraw = _tr.GetObject(plDrawId, OpenMode.ForRead) as Curve;
                        if (plDraw == null) return;
                        var lstObjs = plDraw.GetInnerObjects(coll);
                        if (!(lstObjs.Count > 0)) rb = null;
                        else
                        {
                            var vals = new TypedValueCollection();
                            foreach (ObjectId o in lstObjs)
                            {
                                vals.Add(o);
                            }
                            vals.Add(plDrawId);
                            rb = vals.ToResultBuffer();
                        }
                    });
                }
                return rb;
            }

            /// <summary>
            /// Gibt die Punkte einer Polylinie zurueck unter Beachtung des ggf. zu verwendenden Abstaende;
            /// also funktioniert wie eine ArcGIS-GeneralizePointCollection-Funktion
            /// </summary>
            /// <param name="rb">Erstes Objekt die ObjectId einer Polylinie, zweiter Parameter den gewuenschten Abstand der Stuetzstellen in map-Einheiten; optional T
            /// fuer die Bogenstuetzstellen und damit gekruemmte Bogenform und nil fuer die Stuetzstellen, ohne die Form zu beruecksichtigen, z.B. stuetzstellen bei breiten Kreisbogen ggf. entfallen</param>
            /// <returns>Wenn erfolgreich ein ResultBuffer mit den Punkten der Polylinie als LispDataType.Point3d ansonsten nichts</returns>
            [LispFunction("polyline_getpoints")]
            public static ResultBuffer LispScPolylineGetPoints(ResultBuffer rb)
            {
                WriteLog("polyline_getpoints", rb);
                if (rb == null) return null;

                var arrVals = rb.AsArray();
                var nLen = arrVals.Length;
                // The spacing may be a real (5001) or a short (5003); the optional flag is T
                // (5021) or nil (5019), where T keeps the arc vertices.
                if ((nLen == 2 || nLen == 3) && arrVals[0].TypeCode == 5006 && (arrVals[1].TypeCode == 5001 || arrVals[1].TypeCode == 5003) && (nLen == 2 || (arrVals[2].TypeCode == 5021 || arrVals[2].TypeCode == 5019)))
                {
                    Point3dCollection lstPoints = null;
                    TransactionHelper.Run(delegate(Transaction _tr)
                    {
                        var objCurve = _tr.GetObject((ObjectId)arrVals[0].Value, OpenMode.ForRead) as Curve;
                        if (objCurve != null)
                        {
                            try
                            {
                                // Without the flag the GetPoints default applies; an AutoCAD
                                // exception while sampling leaves the list null and nil is
                                // returned.
                                if (nLen == 2) lstPoints = objCurve.GetPoints(Common.Convert.ToDouble(arrVals[1].Value));
                                else lstPoints = objCurve.GetPoints(Common.Convert.ToDouble(arrVals[1].Value), arrVals[2].TypeCode == 5021);
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception)
                            {
                            }
                            finally
                            {
                                // The curve is disposed in finally so it is released even when
                                // sampling fails.
                                objCurve.Dispose();
                                objCurve = null;
                            }
                        }
                    });
                    // An empty point list gives nil, not an empty list.
                    if ((lstPoints != null) && lstPoints.Count > 0)
                    {
                        var TVBuild = new TypedValueCollection();
                        TVBuild.AddList(lstPoints);

                        return TVBuild.ToResultBuffer();
                    }
                    else return null;
                }
                else return null;
            }

        #endregion


        #endregion
    }
}
