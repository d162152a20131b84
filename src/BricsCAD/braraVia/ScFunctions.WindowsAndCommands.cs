/*
 * Exposes LISP functions and a few commands inside BricsCAD, linking LISP calls to helpers for
 * SQLite point export, TIN triangulation, the clipboard, URL and HTML coding, images, fonts,
 * system sounds, windows and text files. Each LISP entry point reads the ResultBuffer's TypedValue
 * type codes to choose a branch. When the arguments do not match an accepted shape, it returns
 * null (nil) or false. Most entry points first pass their LISP name and raw arguments to WriteLog.
 * Initialize and Terminate fulfil IExtensionApplication, and Initialize reports load status to the
 * current editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.IO;
using Bricscad.EditorInput;
using braraVia.Common;
using braraVia.ADO;
using System.Threading;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Settings = braraVia.Common.Settings;
using braraVia.AutoCAD;
using braraVia.SelraTix;
using Datenbank = braraVia.SelraTix.Datenbank;
using braraVia.Properties;
using LispDataType = Bricscad.Runtime.LispDataType;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        /// <summary>
        /// Captured once, when the class's static fields are initialized, so it reflects load time
        /// rather than the time of any later call.
        /// </summary>
        private static DateTime _Start = DateTime.Now;
        /// <summary>
        /// A copy of ScError.DbActive taken at type initialization; later changes to
        /// ScError.DbActive do not update this bool.
        /// </summary>
        private static bool _PrintProtocol = ScError.DbActive;

        /// <summary>
        /// Turns a nested LISP list into DataRecords and hands them to SQLite.ExportPoints. An
        /// optional leading text gives the database file; otherwise dbfile stays null. The counter
        /// liste tracks nesting depth: 1 is the outer list, 2 is one record, 3 is one key/value
        /// pair and 4 is a georeference sub-list. Returns false when no record with at least one
        /// field was collected.
        /// </summary>
        [LispFunction("selratix_survey_exportpointstosqlite")]
        public static bool LispSQLiteExportPoints(ResultBuffer rb)
        {
            WriteLog("selratix_survey_exportpointstosqlite", rb);

            if (rb != null)
            {
                Int32 start = 0;
                String dbfile = null;
                TypedValue[] values = rb.AsArray();
                // A leading text argument is taken as the database path, and parsing then starts
                // at index 1 so the path is not read as a key.
                if (values[0].TypeCode == (Int16)LispDataType.Text)
                {
                    dbfile = values[0].Value.ToString();
                    start = 1;
                }

                braraVia.Common.DataRecords coll = new Common.DataRecords();
                braraVia.Common.DataRecord rec = null;
                Dictionary<int, double[]> georef = null;
                Int32 levels = values.Length;
                Int32 liste = 0;
                String key = null;
                Object value = null;

                // Example trace for ((("Nr" . 5))): depth rises to 3, "Nr" becomes the key and 5
                // (Int16) becomes Int32 value 5. The DottedPair closes the pair at depth 2 and
                // adds it to rec, the next ListEnd at depth 1 stores rec, and the final ListEnd
                // reaches 0 and stops the loop.
                for (int i = start; i < levels; i++)
                {
                    TypedValue item = values[i];
                    if (item.TypeCode == (Int16)LispDataType.ListBegin)
                    {
                        liste++;
                        // Depth 2 starts a fresh record, and depth 3 clears any key or value left
                        // from the previous pair.
                        if (liste == 2)
                            rec = new Common.DataRecord();
                        else if (liste == 3)
                        {
                            key = null;
                            value = null;
                        }
                        else if (liste == 4)
                        {
                            // The dictionary is created only on the first depth-4 list of a pair.
                            // Further sub-lists for the same key add to the same dictionary until
                            // it is handed to rec and reset to null.
                            if (georef == null)
                                georef = new Dictionary<int, double[]>();
                        }
                    }
                    else if (item.TypeCode == (Int16)LispDataType.DottedPair)
                    {
                        liste--;
                        if (liste == 2 && key != null)
                        {
                            rec.Add(key, value);
                            key = null;
                            value = null;
                        }
                    }
                    else
                    {
                        // ListEnd handling depends on the depth after decrementing. Depth 0 ends
                        // parsing, and any later items are ignored. Depth 1 closes a record, which
                        // is kept only if it holds fields. Depth 2 closes a non-dotted pair such
                        // as ("Geo" (1 x y z)) and stores the georef dictionary under the key.
                        if (item.TypeCode == (Int16)LispDataType.ListEnd)
                        {
                            liste--;
                            if (liste == 0)
                                break;

                            if (rec != null && liste == 1)
                            {
                                if (rec.Count > 0)
                                    coll.Add(rec);
                                rec = null;
                                continue;
                            }
                            if (rec != null && liste == 2 && georef != null)
                            {
                                if (georef.Count > 0)
                                {
                                    rec.Add(key, georef);
                                    key = null;
                                    value = null;
                                    georef = null;
                                }
                                continue;
                            }
                            // Closing a depth-4 sub-list returns to depth 3. The dictionary filled
                            // so far becomes the pair's current value, and the next sub-list for
                            // the same key can extend it.
                            if (rec != null && liste == 3 && georef != null)
                            {
                                if (georef.Count > 0)
                                    value = georef;
                                continue;
                            }
                        }

                        // The first text seen while both key and value are empty becomes the key,
                        // at whatever depth it appears.
                        if (key == null && value == null && item.TypeCode == (Int16)LispDataType.Text)
                        {
                            key = item.Value.ToString();
                        }
                        else if (liste == 4)
                        {
                            georef.Add(braraVia.Common.Convert.ToInt(values[i].Value), new double[] { braraVia.Common.Convert.ToDouble(values[i + 1].Value), braraVia.Common.Convert.ToDouble(values[i + 2].Value), braraVia.Common.Convert.ToDouble(values[i + 3].Value) });
                            i += 3;
                        }
                        else if (key != null && value == null)
                        {
                            // Only the first value after a key is taken. Int16 is widened to
                            // Int32, nil leaves the value null and T becomes true. Text, Double
                            // and Int32 are stored unchanged, and other types such as points are
                            // skipped.
                            switch (item.TypeCode)
                            {
                                case (short)LispDataType.Text:
                                case (short)LispDataType.Int16:
                                case (short)LispDataType.Double:
                                case (short)LispDataType.Int32:
                                case (short)LispDataType.Nil:
                                case (short)LispDataType.T_atom:
                                    {
                                        if (item.TypeCode == (short)LispDataType.Int16)
                                            value = System.Convert.ToInt32(item.Value);
                                        else if (item.TypeCode == (short)LispDataType.Nil)
                                            value = null;
                                        else if (item.TypeCode == (short)LispDataType.T_atom)
                                            value = true;
                                        else
                                            value = item.Value;
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }
                        }
                    }
                }

                // dbfile may still be null here if no leading path was given; ExportPoints
                // receives it as is.
                if (coll != null && coll.Count > 0)
                    return braraVia.ADO.SQLite.ExportPoints(dbfile, coll);
            }

            return false;
        }

        /// <summary>
        /// Builds a triangulated surface from points gathered out of every argument. Point2d values
        /// are lifted to Z = 0, Point3d values are used directly, and entity ids and selection-set
        /// members are opened for read so Objects.GetPoints can supply their points. Other argument
        /// types are ignored.
        /// </summary>
        [LispFunction("selratix_tin_create")]
        public static void LispScTinCreate(ResultBuffer rb)
        {
            WriteLog("selratix_tin_create", rb);
            if (rb != null)
            {
                Point3dCollection points = new Point3dCollection();
                TypedValueCollection coll = new TypedValueCollection(rb);
                // Entities are opened for read only inside this transaction delegate, and the
                // collected points are plain values that can be used after it ends.
                TransactionHelper.Run(new TransactionHandler(delegate(Transaction trans)
                {
                    Entity ent = null;
                    foreach (TypedValue item in coll)
                    {
                        switch (item.TypeCode)
                        {
                            case (int)LispDataType.Point2d:
                                Point2d p2d = (Point2d)item.Value;
                                points.Add(new Point3d(p2d.X, p2d.Y, 0));
                                break;
                            case (int)LispDataType.Point3d:
                                points.Add((Point3d)item.Value);
                                break;
                            case (int)LispDataType.ObjectId:
                                // Entities that do not cast to Entity, and entities for which
                                // Objects.GetPoints returns null or nothing, add no points.
                                ent = trans.GetObject((ObjectId)item.Value, OpenMode.ForRead) as Entity;
                                if (ent != null)
                                {
                                    Point3dCollection tmp = Objects.GetPoints(ent, trans);
                                    if (tmp != null && tmp.Count > 0)
                                        Points.AddRange(points, tmp);
                                }
                                break;
                            case (int)LispDataType.SelectionSet:
                                SelectionSet sset = (SelectionSet)item.Value;
                                foreach (var id in sset.GetObjectIds())
                                {
                                    ent = trans.GetObject(id, OpenMode.ForRead) as Entity;
                                    if (ent != null)
                                    {
                                        Point3dCollection tmp = Objects.GetPoints(ent, trans);
                                        if (tmp != null && tmp.Count > 0)
                                            Points.AddRange(points, tmp);
                                    }
                                }
                                break;
                        }
                    }
                }));

                // Triangles are created after TransactionHelper.Run has returned, and only when at
                // least three points were collected. Two points or fewer produce nothing, with no
                // message.
                if (points != null && points.Count > 2)
                    Faces.CreateTriangles(points);
            }
        }

        // Lädt einen Text aus der Zwischenablage
        [LispFunction("clipboard_text_get")]
        public static string LispScClipboardTextGet(ResultBuffer rb)
        {
            // Reads the clipboard only when the function is called with no arguments; any argument
            // makes it return nil.
            WriteLog("clipboard_text_get", rb);
            if (rb == null)
                return braraVia.Common.Clipboard.GetText();
            return null;
        }

        // Schreibt einen Text in die Zwischenablage
        [LispFunction("clipboard_text_set")]
        public static string LispScClipboardTextSet(ResultBuffer rb)
        {
            // Only a single argument that GetItemValue accepts as text is written to the
            // clipboard. The written text is returned, or null when nothing was written.
            WriteLog("clipboard_text_set", rb);

            object o = null;
            String s = null;

            if (rb.Count() == 1 && (o = rb.GetItemValue(0, LispDataType.Text)) != null)
            {
                s = o.ToString();
                braraVia.Common.Clipboard.SetText(s);
            }

            return s;
        }

        // Dekodiert eine URL
        [LispFunction("url_decode")]
        public static string LispScUrlDecode(ResultBuffer rb)
        {
            // Only the first argument is checked, and any further arguments are ignored. An empty
            // string returns an empty string without decoding. HttpUtility.UrlDecode turns "a%20b"
            // or "a+b" into "a b".
            WriteLog("url_decode", rb);
            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.Length == 0)
                    return null;

                // A first argument that is not text returns nil rather than raising an error.
                if (values[0].IsTypeOf(LispDataType.Text))
                {
                    String s = values[0].Value.ToString();
                    if (s.Length > 0)
                        return System.Web.HttpUtility.UrlDecode(s);
                    return string.Empty;
                }
            }

            return null;
        }

        // Kodiert eine URL
        [LispFunction("url_encode")]
        public static string LispScUrlEncode(ResultBuffer rb)
        {
            // Same argument rules as url_decode. HttpUtility.UrlEncode turns "a b" into "a+b" and
            // escapes reserved characters as %xx sequences.
            WriteLog("url_encode", rb);

            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.Length == 0)
                    return null;

                if (values[0].IsTypeOf(LispDataType.Text))
                {
                    String s = values[0].Value.ToString();
                    if (s.Length > 0)
                        return System.Web.HttpUtility.UrlEncode(s);
                    return string.Empty;
                }
            }

            return null;
        }

        // Erstellt eine transparente Kopie einer Bilddatei
        [LispFunction("image_maketransparent")]
        public static bool LispScImageMakeTransparent(ResultBuffer rb)
        {
            // Expects input path, output path and red, green and blue components as five
            // arguments, with the colour components as Int16 values. Returns false when any
            // position has another type.
            WriteLog("image_maketransparent", rb);
            if (rb != null)
            {
                TypedValueCollection tvc = new TypedValueCollection(rb);
                if (tvc[0].IsTypeOf(LispDataType.Text) && tvc[1].IsTypeOf(LispDataType.Text) && tvc[2].IsTypeOf(LispDataType.Int16) && tvc[3].IsTypeOf(LispDataType.Int16) && tvc[4].IsTypeOf(LispDataType.Int16))
                {
                    String imgInFile = tvc[0].Value.ToString();
                    String imgOutFile = tvc[1].Value.ToString();
                    Int32 r = System.Convert.ToInt32(tvc[2].Value);
                    Int32 g = System.Convert.ToInt32(tvc[3].Value);
                    Int32 b = System.Convert.ToInt32(tvc[4].Value);
                    // Color.FromArgb(r, g, b) gives an opaque colour and throws ArgumentException
                    // when a component is outside 0 to 255.
                    Boolean ok = braraVia.Common.ImageFile.CreateTransparentImage(imgInFile, imgOutFile, System.Drawing.Color.FromArgb(r, g, b));
                    return ok;
                }
            }

            return false;
        }

        // Dekodiert eine HTML-Zeichenkette
        [LispFunction("html_decode")]
        public static string LispScHtmlDecode(ResultBuffer rb)
        {
            // Only the first text argument is decoded; for example "&lt;b&gt;" becomes "<b>". An
            // empty string is returned as is.
            WriteLog("html_decode", rb);
            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.Length == 0)
                    return null;

                if (values[0].IsTypeOf(LispDataType.Text))
                {
                    String s = values[0].Value.ToString();
                    if (s.Length > 0)
                        return System.Web.HttpUtility.HtmlDecode(s);
                    return string.Empty;
                }
            }

            return null;
        }

        // Kodiert eine HTML-Zeichenkette
        [LispFunction("html_encode")]
        public static string LispScHtmlEncode(ResultBuffer rb)
        {
            // HttpUtility.HtmlEncode escapes markup characters, so "<b>" becomes "&lt;b&gt;". An
            // empty string or a non-text first argument short-circuits as in html_decode.
            WriteLog("html_encode", rb);
            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.Length == 0)
                    return null;

                if (values[0].IsTypeOf(LispDataType.Text))
                {
                    String s = values[0].Value.ToString();
                    if (s.Length > 0)
                        return System.Web.HttpUtility.HtmlEncode(s);
                    return string.Empty;
                }
            }

            return null;
        }

        // Gibt den kompletten Pfadnamen zu einem angegebenen Schriftnamen zurück
        [LispFunction("windows_fontpath")]
        public static string LispScWindowsFontPath(ResultBuffer rb)
        {
            // Called with no arguments, it returns Fonts.Path. Called with one text font name, it
            // returns the file name found by Fonts.GetFontFileName. Any other call returns nil.
            WriteLog("windows_fontpath", rb);

            if (rb == null)
                return braraVia.Common.Fonts.Path;

            object o;

            if (rb.Count() == 1 && (o = rb.GetItemValue(0, LispDataType.Text)) != null)
                return braraVia.Common.Fonts.GetFontFileName(o.ToString());

            return null;
        }

        // Prüft ob eine angegebene Schriftdatei installiert ist
        [LispFunction("windows_fontinstalled")]
        public static bool LispScWindowsFontInstalled(ResultBuffer rb)
        {
            // Needs exactly one text argument naming the font; any other call answers false
            // without checking.
            WriteLog("windows_fontinstalled", rb);
            object o;

            if (rb.Count() == 1 && (o = rb.GetItemValue(0, LispDataType.Text)) != null)
                return braraVia.Common.Fonts.IsInstalled(o.ToString());
            return false;
        }

        // Erzeugt einen Beep-Toneffekt (ohne Argument)
        [LispFunction("windows_playsound")]
        public static void LispScWindowsPlaySound(ResultBuffer rb)
        {
            // The sound is chosen from one argument: a keyword such as "INFO" or "ERROR", or a
            // number from 1 to 4. An unknown keyword, another number, another argument type or any
            // argument count other than one plays the plain beep.
            WriteLog("windows_playsound", rb);
            object o;

            if (rb.Count() == 1)
            {
                if ((o = rb.GetItemValue(0, LispDataType.Text)) != null)
                {
                    // Keyword matching is case-sensitive, so "ok" or "Info" fall through to the
                    // default beep.
                    switch (o.ToString())
                    {
                        case "OK":
                            SystemSounds.Beep.Play();
                            break;
                        case "INFO":
                            SystemSounds.Asterisk.Play();
                            break;
                        case "WARNING":
                            SystemSounds.Exclamation.Play();
                            break;
                        case "ERROR":
                            SystemSounds.Hand.Play();
                            break;
                        case "QUESTION":
                            SystemSounds.Question.Play();
                            break;
                        default:
                            SystemSounds.Beep.Play();
                            break;
                    }
                }
                else if ((o = rb.GetItemValue(0, LispDataType.Int16)) != null)
                {
                    switch (System.Convert.ToInt16(o))
                    {
                        case 1:
                            SystemSounds.Exclamation.Play();
                            break;
                        case 2:
                            SystemSounds.Asterisk.Play();
                            break;
                        case 3:
                            SystemSounds.Question.Play();
                            break;
                        case 4:
                            SystemSounds.Hand.Play();
                            break;
                        default:
                            SystemSounds.Beep.Play();
                            break;
                    }
                }
                else
                    SystemSounds.Beep.Play();
            }
            else
                SystemSounds.Beep.Play();
        }

        // Öffnet eine Internetadresse im Standardbrowser
        [LispFunction("windows_navigatetourl")]
        public static bool LispScWindowsNavigateToUrl(ResultBuffer rb)
        {
            // Exactly one text argument is passed to Windows.OpenURL; its result is returned, and
            // every other call returns false.
            WriteLog("windows_navigatetourl", rb);
            if (rb == null)
                return false;

            TypedValue[] values = rb.AsArray();
            if (values.Length == 1 && values[0].TypeCode == (int)LispDataType.Text)
                return braraVia.Common.Windows.OpenURL(values[0].Value.ToString());
            return false;
        }

        // Erzeugt eine neue GUID-Kennung
        [LispFunction("windows_newguid")]
        public static string LispScWindowsNewGUID(ResultBuffer rb)
        {
            // Returns a new GUID only when called without arguments, in the default format of 32
            // hex digits grouped 8-4-4-4-12 with hyphens. Any argument returns nil.
            WriteLog("windows_newguid", rb);
            if (rb == null)
                return Guid.NewGuid().ToString();
            return null;
        }

        // Liest den Inhalt einer Textdatei Zeile für Zeile in eine Liste ein
        [LispFunction("windows_readtextfile")]
        public static ResultBuffer LispScWindowsReadTextFile(ResultBuffer rb)
        {
            // Unlike the other functions here, this one does not call WriteLog.
            if (rb == null)
                return null;

            TypedValue[] values = rb.AsArray();
            int cnt = values.Length;

            // Three call shapes are accepted: (path), (path offset) and (path offset lines), where
            // lines may also be nil. Both numbers are passed on to FileSystem.ReadTextFile.
            if ((cnt == 1 && values[0].TypeCode == (int)LispDataType.Text) ||
                (cnt == 2 && values[0].TypeCode == (int)LispDataType.Text && values[1].TypeCode == (int)LispDataType.Int16) ||
                (cnt == 3 && values[0].TypeCode == (int)LispDataType.Text && values[1].TypeCode == (int)LispDataType.Int16 && (values[2].TypeCode == (int)LispDataType.Int16 || values[2].TypeCode == (int)LispDataType.Nil)))
            {
                // Offset and line count stay 0 when their arguments are omitted; their meaning is
                // left to ReadTextFile.
                var offset = 0;
                if (cnt > 1) offset = System.Convert.ToInt32(values[1].Value);

                var lines = 0;
                if (cnt > 2) lines = System.Convert.ToInt32(values[2].Value);

                List<string> rows = braraVia.Common.FileSystem.ReadTextFile(values[0].Value.ToString(), offset, lines);
                TypedValueCollection tvc = new TypedValueCollection();
                // The rows are wrapped in ListBegin and ListEnd so LISP receives one list of
                // strings. An empty row list gives an empty list rather than nil.
                tvc.AddListBegin();
                foreach (string row in rows) tvc.Add(new TypedValue((short)LispDataType.Text, row));
                tvc.AddListEnd();

                return tvc.ToResultBuffer();
            }
            return null;
        }

        // Sucht ein Programmfenster, setzt es in den Vordergrund und aktiviert es
        // korrekter Windows-Titel oder Prozess-Id oder Window-Handle wird benötigt
        // Konverter für Window-Handle: Win-Handle => Integer (%handle => #%handle)
        [LispFunction("windows_setforegroundwindow")]
        public static bool LispScWindowToTop(ResultBuffer rb)
        {
            // Only a single text argument is passed on to Windows.WindowToTop. A numeric handle or
            // process id must be sent as text, and any other argument answers false.
            WriteLog("windows_setforegroundwindow", rb);
            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.GetLength(0) == 1 && values[0].TypeCode == (int)LispDataType.Text)
                {
                    return braraVia.Common.Windows.WindowToTop(values[0].Value.ToString());
                }
                else
                    return false;
            }
            else
                return false;
        }

        // Gibt das Handle für das Eltern-Fenster eines angegebenen Fensters zurück
        // Argument: Windows-Titel oder Componenten-Id oder Window-Handle (Bsp.: "STadrCAD 2015.14" oder 3375255)
        // Rückgabe: Handle für übergeordnetes Fenster (Bsp.: 3375255)
        // Konverter: Handle zum Fenster: Win-Handle => Integer (%handle => #%handle)
        // Konverter: Handle übergeordnetes Fenster: Integer => Win-Handle (#handle => %handle)
        [LispFunction("windows_getparentwindow")]
        public static object LispScGetParentWindow(ResultBuffer rb)
        {
            // The window can be given as text, which is looked up with Windows.FindWindow, or as
            // an Int16 or Int32 handle value used directly. The parent handle is returned as a
            // 64-bit integer, so it is not truncated on 64-bit systems.
            WriteLog("windows_getparentwindow", rb);
            if (rb.Count() == 1)
            {
                TypedValue tvl = rb.AsArray()[0];
                IntPtr ptr = IntPtr.Zero;

                // Any exception while resolving the handle is caught and treated like a missing
                // window, so the function returns nil instead of raising a LISP error.
                try
                {
                    switch (tvl.TypeCode)
                    {
                        case (Int16)LispDataType.Text:
                            ptr = braraVia.Common.Windows.FindWindow(tvl.Value.ToString());
                            break;
                        case (Int16)LispDataType.Int16:
                            ptr = new IntPtr(System.Convert.ToInt16(tvl.Value));
                            break;
                        case (Int16)LispDataType.Int32:
                            ptr = new IntPtr(System.Convert.ToInt32(tvl.Value));
                            break;
                    }
                }
                catch (System.Exception e)
                {
                    String s = e.Message;
                    ptr = IntPtr.Zero;
                }

                // A zero pointer covers several cases: a title not found, an unsupported argument
                // type and a failed conversion. All of them return nil.
                if (ptr != IntPtr.Zero)
                {
                    IntPtr parent = braraVia.Common.Windows.GetParentWindow(ptr);
                    return parent.ToInt64().ToTypedValue();
                }
                else
                    return null;
            }
            else
                return null;
        }

        // Liest die Position und Größe eines AutoCAD Fensters ein
        // Argument: Handle des Fenster
        // Rückgabe: links, unten, rechts, oben (Pixel)
        // Konverter: Handle zum Zustand des Fensters: Win-Handle => Integer (%handle => #%handle)
        [LispFunction("windows_getwindowposition")]
        public static ResultBuffer LispScGetWindowPosition(ResultBuffer rb)
        {
            // Resolves the window the same way as windows_getparentwindow: a text title goes
            // through FindWindow, and Int16 or Int32 values are used as the handle.
            WriteLog("windows_getwindowposition", rb);
            if (rb.Count() == 1)
            {
                TypedValue tvl = rb.AsArray()[0];
                IntPtr ptr = IntPtr.Zero;

                try
                {
                    switch (tvl.TypeCode)
                    {
                        case (Int16)LispDataType.Text:
                            ptr = braraVia.Common.Windows.FindWindow(tvl.Value.ToString());
                            break;
                        case (Int16)LispDataType.Int16:
                            ptr = new IntPtr(System.Convert.ToInt16(tvl.Value));
                            break;
                        case (Int16)LispDataType.Int32:
                            ptr = new IntPtr(System.Convert.ToInt32(tvl.Value));
                            break;
                    }
                }
                catch (System.Exception e)
                {
                    String s = e.Message;
                    ptr = IntPtr.Zero;
                }

                // Only a resolved handle is measured. The rectangle's Size is turned into the LISP
                // result by CreateResultBuffer, and an unresolved window returns nil.
                if (ptr != IntPtr.Zero)
                {
                    WindowRectangle rect = braraVia.Common.Windows.GetWindowPosition(ptr);
                    return rect.Size.CreateResultBuffer();
                }
                else
                    return null;
            }
            else
                return null;
        }

        // Öffnet eine Datei in Notepad
        [LispFunction("windows_starteditor")]
        public static bool LispScWindowsStartEditor(ResultBuffer rb)
        {
            // The file must already exist; a missing path returns false without starting the
            // editor.
            WriteLog("windows_starteditor", rb);
            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.Length == 1 && values[0].TypeCode == (int)LispDataType.Text && File.Exists(values[0].Value.ToString()))
                    return braraVia.Common.Windows.OpenNotepad(values[0].Value.ToString());
                else
                    return false;
            }
            else
                return false;
        }

        // Startet das entsprechende Programm für Dateiendung zum Öffnen bzw. Editieren der angegebenen Datei
        [LispFunction("windows_startfile")]
        public static bool LispScWindowsStartFile(ResultBuffer rb)
        {
            // Same existence check as windows_starteditor; the file is then opened through
            // Windows.OpenFile, whose result is returned.
            WriteLog("windows_startfile", rb);
            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.Length == 1 && values[0].TypeCode == (int)LispDataType.Text && File.Exists(values[0].Value.ToString()))
                    return braraVia.Common.Windows.OpenFile(values[0].Value.ToString());
                else
                    return false;
            }
            else
                return false;
        }

        // Gibt einen kompletten String aus Kleinbuchstaben zurück
        [LispFunction("windows_string_tolower")]
        public static string LispScWindowsStringToLower(ResultBuffer rb)
        {
            // Needs exactly one text argument. String.ToLower follows the current culture's casing
            // rules, and the empty-string check returns early.
            WriteLog("windows_string_tolower", rb);
            if (rb == null)
                return null;

            TypedValue[] values = rb.AsArray();
            if (values.Length == 1 && values[0].TypeCode == (int)LispDataType.Text)
            {
                if (values[0].Value.ToString().Equals(""))
                    return "";
                else
                    return values[0].Value.ToString().ToLower();
            }
            else
                return null;
        }

        // Erzeugt eine Miniaturansicht aus einer Bilddatei
        [LispFunction("windows_thumbnail")]
        public static string LispScWindowsThumbnail(ResultBuffer rb)
        {
            // Accepted shapes: (image) with size 100, (image size), and (image text size), where
            // the middle text goes to CreateThumbnail's third parameter. A size may be Int16 or
            // Int32.
            WriteLog("windows_thumbnail", rb);
            if (rb == null)
                return null;

            TypedValue[] values = rb.AsArray();
            int cnt = values.Length;
            if (cnt == 1 && values[0].TypeCode == (int)LispDataType.Text)
                return braraVia.Common.ImageFile.CreateThumbnail(values[0].Value.ToString(), 100, null);
            else if (cnt == 2 && values[0].TypeCode == (int)LispDataType.Text && (values[1].TypeCode == (int)LispDataType.Int16 || values[1].TypeCode == (int)LispDataType.Int32))
                return braraVia.Common.ImageFile.CreateThumbnail(values[0].Value.ToString(), System.Convert.ToInt32(values[1].Value), null);
            else if (cnt == 3 && values[0].TypeCode == (int)LispDataType.Text && values[1].TypeCode == (int)LispDataType.Text && (values[2].TypeCode == (int)LispDataType.Int16 || values[2].TypeCode == (int)LispDataType.Int32))
                return braraVia.Common.ImageFile.CreateThumbnail(values[0].Value.ToString(), System.Convert.ToInt32(values[2].Value), values[1].Value.ToString());

            return null;
        }

        // Legt die Ausführung von Norm AutoLISP in die Warteschleife
        // AutoCAD wird angehalten bis der angegebene Zeitbetrag abgelaufen ist.
        [LispFunction("windows_wait")]
        public static bool LispScWindowsWait(ResultBuffer rb)
        {
            // Blocks the thread running the LISP call for the given number of milliseconds. As an
            // Int16 the value can be at most 32767, about 33 seconds. Thread.Sleep waits without
            // end for -1 and throws ArgumentOutOfRangeException for other negative values.
            WriteLog("windows_wait", rb);
            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.Length == 1 && values[0].TypeCode == (int)LispDataType.Int16)
                {
                    Thread.Sleep(System.Convert.ToInt32(values[0].Value));
                    return true;
                }
            }

            return false;
        }

        // Schreibt eine Textzeile in Windows Editor (Notepad.exe) ans Ende der Datei
        // wenn die Datei bereits vorhanden ist.
        // Im Argument 2 kann festgelegt werden, ob in eine neue Datei geschreiben werden soll,
        // oder der Text hinten angehängt werden soll
        // die Option Startposition kann die Werte Anfang, Mitte oder Ende annehmen (0,1,2)
        [LispFunction("windows_writetextfile")]
        public static bool LispScWindowsWriteTextFile(ResultBuffer rb)
        {
            // Needs a file name, an Int16 mode and then either one text or a list of texts.
            // Returns false when these first three positions do not match.
            WriteLog("windows_writetextfile", rb);
            if (rb == null)
                return false;

            TypedValue[] values = rb.AsArray();
            if (values.Length >= 3 && values[0].TypeCode == (int)LispDataType.Text &&
                values[1].TypeCode == (int)LispDataType.Int16 &&
                (values[2].TypeCode == (int)LispDataType.Text || values[2].TypeCode == (int)LispDataType.ListBegin))
            {
                String name = values[0].Value.ToString();
                int mode = braraVia.Common.Convert.ToInt(values[1].Value);
                String[] text = null;

                // Modes outside 0 to 4 are reset to 0; for example mode 7 is written as mode 0.
                if (mode < 0 || mode > 4) mode = 0;

                // Exactly three arguments with a text third one are written as a one-line list. A
                // list argument, or several texts, go through GetStrings from index 2 instead.
                if (values.Length == 3 && values[2].TypeCode == (Int16)LispDataType.Text)
                {
                    List<String> lst = new List<string>() { values[2].Value.ToString() };
                    return braraVia.Common.FileSystem.WriteTextFile(name, mode, lst);
                }
                else
                {
                    text = values.GetStrings(2);
                    // An empty or null result from GetStrings writes nothing and returns false.
                    if (text != null && text.Length > 0)
                        return braraVia.Common.FileSystem.WriteTextFile(name, mode, text);
                    else
                        return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Runs when the extension is loaded and writes three status lines to the current editor.
        /// The last line reads ObjectProfiles.Installed.Count at load time.
        /// </summary>
        public void Initialize()
        {
            Docs.CurrentEd.WriteMessage("\n" + Properties.Version.Name + "-Funktionsbibliothek wird geladen...");
            Docs.CurrentEd.WriteMessage("\nIch überprüfe die Datenbanken...");
            Docs.CurrentEd.WriteMessage("\nEs stehen " + ObjectProfiles.Installed.Count + " Objektprofile zur Verfügung...");
        }

        public void Terminate()
        {

        }

        /// <summary>
        /// Records every logged LISP call with ScError.AddLisp. A call without arguments is stored
        /// with the placeholder text "&lt;leer&gt;" rather than an empty string.
        /// </summary>
        private static void WriteLog(string strLisp, ResultBuffer rb)
        {
            ScError.AddLisp(strLisp, (rb == null ? "<leer>" : rb.AsString()));
        }

        #region Unit-Tester

        /// <summary>
        /// Removes both kinds of marker from the current document: polyline error markers through
        /// PlineErrorMarkerCollection and transient markers.
        /// </summary>
        [CommandMethod("ScRemoveMarker")]
        public static void CmdScRemoveMarker()
        {
            PlineErrorMarkerCollection.RemoveAll(Docs.CurrentDoc, true);
            TransientMarkers.Remove(Docs.CurrentDoc);
        }

        [CommandMethod("ScShowPolylineErrors")]
        public static void CmdScShowPolylineErrors()
        {
            // AllowNone lets the user press Enter; that returns a status other than OK, and
            // nothing is checked.
            PromptEntityOptions peo = new PromptEntityOptions("\nMarkieren Sie die zu überprüfende Polylinie: ");
            peo.AllowNone = true;
            peo.SetRejectMessage("\nIn dieser Auswahl sind nur Polylinien zulässig!");
            // With exactMatch true, only Polyline and Polyline2d themselves are accepted, and
            // classes derived from them are rejected.
            peo.AddAllowedClass(typeof(Polyline), true);
            peo.AddAllowedClass(typeof(Polyline2d), true);
            PromptEntityResult oRes = Docs.CurrentEd.GetEntity(peo);

            if (oRes.Status == PromptStatus.OK && oRes.ObjectId != ObjectId.Null)
            {
                TransactionHelper.Run(new TransactionHandler(delegate(Transaction _tr)
                {
                    // Only Teigha runtime exceptions are caught and discarded, so a failing check
                    // ends quietly. Other exception types still propagate out of the delegate.
                    try
                    {
                        Curve crv = _tr.GetObject(oRes.ObjectId, OpenMode.ForRead) as Curve;
                        if (crv != null)
                        {
                            // The curve is disposed after ShowErrors has finished with it.
                            AutoCAD.Pline.ShowErrors(crv);
                            crv.Dispose();
                        }
                    }
                    catch (Teigha.Runtime.Exception e)
                    {
                        String s = e.Message;
                    }
                }));
            }
        }

        [CommandMethod("ScShowNoPolylineErrors")]
        public static void CmdScShowNoPolylineErrors()
        {
            // Clears only the polyline error markers; transient markers stay, unlike with
            // ScRemoveMarker.
            PlineErrorMarkerCollection.RemoveAll(Docs.CurrentDoc, true);
        }

        [CommandMethod("TestSelraTix")]
        public static void TestSelraTix()
        {
        }

        #endregion Unit-Test
    }
}
