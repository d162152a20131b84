/*
 * Exposes LISP-callable entry points that turn ResultBuffer arguments into calls on the SQLite
 * helper, the quantity report DXF writer, building selection, a file dialog and the object/record
 * manager. Each entry point first passes its name and arguments to WriteLog, except sqlite_vacuum.
 * It then checks the argument count and LISP type codes and returns null, false or nil-like values
 * when they do not match. SQLite calls report failures through ShowError, which reads
 * SQLite.HasErrors and SQLite.LastError, so the result of a call is only returned when no error is
 * pending afterwards. The record manager functions share the static _Start and _PrintProtocol
 * fields: ProtocolInit stamps the start time and ProtocolPrint optionally writes the elapsed time
 * to the editor.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Windows.Forms;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using braraVia.AutoCAD;
using Teigha.Runtime;
using braraVia.SelraTix;
using braraVia.Common;
using braraVia.Analyse;
using braraVia.ADO;
using System.IO;
using System.Linq;
using System.Data;
using System.Threading;
using braraVia.IFix;
using LispDataType = Bricscad.Runtime.LispDataType;

namespace braraVia
{
    /// <summary>
    /// Class ScFunctions<br />
    /// </summary>
    public partial class ScFunctions : IExtensionApplication
    {
        /// <summary>
        /// Ermöglicht das exportieren des QuantityReports in eine Tabelle innerhalb von DXF.
        /// </summary>
        /// <param name="rb">Wenn rb == null  = "QuantityReport der aktuellen Zeichnung verwenden";<br />
        /// StringID ist der Key des QuantityReports;</param>
        /// <returns>DXF-String</returns>
        [LispFunction("selratix_scanalyse_report_writedxf")]
        public static string LispScAnalyseReportWriteDXF(ResultBuffer rb)
        {
            // Three call shapes are handled: no arguments uses the report of the active document,
            // one number-or-text argument selects a report by id, and an id plus a text argument
            // passes that text on to WriteDXF.
            WriteLog("selratix_scanalyse_report_writedxf", rb);
            if (rb == null)
            {
                // With no arguments the report is looked up by the current document rather than by
                // id; if the document has none, nil is returned instead of an empty DXF string.
                if (QuantityReports.Has(Docs.CurrentDoc))
                {
                    QuantityReport qs = QuantityReports.Get(Docs.CurrentDoc);
                    return qs.WriteDXF();
                }
                return null;
            }
            // From here rb is non-null, so the argument array is examined for the id-based forms.
            TypedValue[] tv = rb.AsArray();
            // IsNumberOrText lets the id arrive either as a LISP number or as text; GetInt turns
            // both into the integer key used by QuantityReports.
            if (tv.Length == 1 && IsNumberOrText(tv[0]) == true)
            {
                int iId = GetInt(tv[0]);
                if (QuantityReports.Has(iId))
                    return QuantityReports.Get(iId).WriteDXF();
            }
            else if (tv.Length == 2 && IsNumberOrText(tv[0]) == true && tv[1].TypeCode == (int)LispDataType.Text)
            {
                // Same id lookup as the single-argument form, but the second text value is
                // forwarded unchanged to the WriteDXF overload.
                int iId = GetInt(tv[0]);
                if (QuantityReports.Has(iId))
                    return QuantityReports.Get(iId).WriteDXF(tv[1].Value.ToString());
            }
            // Reached for unknown ids and for any other argument count or type combination, e.g.
            // three arguments or a list as the first argument.
            return null;
        }

        /// <summary>
        /// Ermöglicht die Auswahl eines Gebäudes in der aktuellen Zeichnungsansicht.<br />
        /// </summary>
        /// <param name="rb">Wenn rb = null, wird der Anwender zur Auswahl aufgefordert;<br />
        /// Wenn rb.TypeCode = LispDataType.Text, dann wird die Zeichenkette zur Auswahl verwendet.</param>
        [LispFunction("selratix_building_select")]
        public static object LispScBuilingSelect(ResultBuffer rb)
        {
            WriteLog("selratix_building_select", rb);
            // The message string only acts as a gate here: it is set when rb is null or holds
            // exactly one text value, and stays null for every other argument shape, which skips
            // selection entirely.
            string message = null;
            if (rb == null)
                message = "\nWählen Sie ein Gebäude: ";
            else
            {
                TypedValue[] tv = rb.AsArray();
                if (tv.Length == 1 && tv[0].TypeCode == (int)LispDataType.Text)
                    message = tv[0].Value.ToString();
            }
            // With a non-null message the user picks a building on screen; a null ObjectId
            // (nothing picked or cancelled) is turned into nil for LISP, otherwise the ObjectId
            // itself is returned.
            if (message != null)
            {
                // SelectOnScreen is called with an empty string rather than with message.
                ObjectId id = Buildings.SelectOnScreen("");
                if (id == ObjectId.Null)
                    return null;
                else return id;
            }
            return null;
        }

        #region SQLite

        /// <summary>
        /// Sucht nach Fehlern.
        /// </summary>
        private static bool ShowError(string strMethod, string strFile)
        {
            // HasErrors and LastError are read from the shared SQLite helper, so this reflects the
            // state left by the most recent SQLite call made just before it.
            bool bReturn = SQLite.HasErrors;
            if (bReturn == true)
            {
                ScError.Add(strMethod, SQLite.LastError, "Meldung");
                Docs.CurrentEd.WriteMessage("\r\nFehler! Beim Zugriff auf die SQLite-Datenbank " + strFile + " ist ein Fehler aufgetreten: " + SQLite.LastError + "\r\n");
            }
            // The return value is inverted relative to HasErrors: true means no error was found,
            // which is why every caller returns its result only when this is true.
            return !bReturn;
        }

        /// <summary>
        /// SQL-Statementausführung ohne Rückgabewert, aber ggf mit  out-Werten.<br />
        /// (list
        ///   (cons 5005 "&lt;Datenbankname&gt;") ; (Zeichenkette) Datenbankname, erforderlich<br />
        ///   (cons 5005 "&lt;Tabellenname&gt;")  ; (Zeichenkette) Tabellenname, erforderlich<br />
        ///   (cons 1000 "&lt;Feldname0&gt;")   ; (Zeichenkette) Name des ersten Feldes, mindestens ein pelement ist erforderlich<br />
        ///   (cons 1000 "&lt;Feldname1&gt;")   ; (Zeichenkette) Name des zweiten Feldes<br />
        ///   (cons 5000 "&lt;Wert0&gt;") ; (Zeichenkette) entsprechender Wert zum Feld 1, mindestens ein pelement ist erforderlich<br />
        ///   (cons 5000 "&lt;Wert1&gt;") ; (Zeichenkette) entsprechender Wert zum Feld 2<br />
        /// )<p>
        /// Beispiel:<br />
        /// (setq Result<br />
        /// (braraVia_SQLiteConnection_Insert "OBJECTHISTORY.sqlite" "SCResources"<br />
        ///    (cons 1000 "FILECHANGED" 5000 (braraVia_ToString (getvar "dbmod")))<br />
        /// )<br />
        ///</p></param>
        [LispFunction("sqlite_append")]
        public static object LispSQLiteAppend(ResultBuffer rb)
        {
            WriteLog("sqlite_append", rb);
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                // At least seven items are required: database file and table name as text, then a
                // marker at index 2 that is either T, nil or the start of a list, followed by the
                // field/value items.
                if (val.Length > 6 && val[0].TypeCode == (int)LispDataType.Text
                    && val[1].TypeCode == (int)LispDataType.Text
                    && (val[2].TypeCode == (int)LispDataType.T_atom || val[2].TypeCode == (int)LispDataType.Nil || val[2].TypeCode == (int)LispDataType.ListBegin))
                {
                    string strFile = val[0].Value.ToString(), strTable = val[1].Value.ToString();
                    // When a T or nil atom stands at index 2, it becomes the bSpecialValue flag
                    // for Insert (T gives true, nil gives false); a list start at index 2 leaves
                    // the flag false.
                    bool bSpecialValue = false;
                    if (val[2].TypeCode == (int)LispDataType.T_atom || val[2].TypeCode == (int)LispDataType.Nil)
                        bSpecialValue = val[2].TypeCode == (int)LispDataType.T_atom;
                    // The field/value pairs start right at index 2 when it opens a list, or at
                    // index 3 when index 2 was consumed as the T/nil flag.
                    Dictionary<string, object> values = val.GetList(val[2].TypeCode == (int)LispDataType.ListBegin ? 2 : 3);
                    string strFieldNames = "";
                    if (values != null)
                    {
                        // strFieldNames is passed by reference and starts empty; the integer
                        // result of Insert is what is handed back to LISP.
                        int iResult = SQLite.Insert(strFile, strTable, values, ref strFieldNames, bSpecialValue);
                        // A failed insert is written to the error list and the command line and
                        // yields nil instead of the integer.
                        if (ShowError("sqlite_append", strFile) == true)
                            return iResult;
                    }
                }
            }
            // Also returned when GetList produced null, so a badly formed pair list never reaches
            // SQLite.Insert.
            return null;
        }

        /// <summary>
        /// Gibt die Anzahl der Elemente in einer Tabelle zurück.<br />
        /// Beispiel:<br />
        /// (setq iCount (braraVia_SQLite_Count "OBJECTHISTORY.sqlite" "SCResources"))
        /// </summary>
        /// <param name="rb">Datenbankname und Tabellenname als Text</param>
        /// <returns>Anzahl der Elemente als Zahl</returns>
        [LispFunction("sqlite_count")]
        public static object LispSQLiteCount(ResultBuffer rb)
        {
            WriteLog("sqlite_count", rb);
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 2 && val[0].TypeCode == (int)LispDataType.Text
                    && val[1].TypeCode == (int)LispDataType.Text)
                {
                    string strFile = val[0].Value.ToString(), strTable = val[1].Value.ToString(), message = null;
                    // The table name is appended directly to a count(*) statement; ExecuteScalar
                    // returns the single value of that query.
                    object result = SQLite.ExecuteScalar(strFile, "select count(*) from " + strTable, ref message);
                    if (ShowError("sqlite_count", strFile) == true && result != null)
                    {
                        // Integer results of short, int or long are narrowed to Int32 for LISP,
                        // e.g. a long 42 becomes the integer 42.
                        if (result.GetType() == typeof(short) || result.GetType() == typeof(int) || result.GetType() == typeof(long))
                            return System.Convert.ToInt32(result);
                        // Any other non-null result type, such as a string or a floating value, is
                        // reported as 0 rather than converted.
                        return 0;
                    }
                    // Reached when an error was recorded or the scalar result was null.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Beendet alle Datenbank-Verbindungen und entfernt die verbundene NAme aus Pool.
        ///  Um nur ein spezielle Datenbank Verbindung zu schließen:<br />
        ///  (vl-load-com)<br />
        ///  (braraVia_SQLiteConnection_Close dbPath)
        /// </summary>
        [LispFunction("sqlite_close")]
        public static bool LispSQLiteClose(ResultBuffer rb)
        {
            WriteLog("sqlite_close", rb);
            if (rb != null)
            {
                // Exactly one argument is accepted: a text path closes that single pooled
                // connection, while T closes them all.
                TypedValueCollection tvc = new TypedValueCollection(rb);
                if (tvc.Count != 1) return false;
                if (tvc[0].IsTypeOf(Bricscad.Runtime.LispDataType.Text))
                {
                    // The connection is only removed from the pool when it is currently open, so
                    // naming a path that was never opened returns false.
                    if (SQLite.ConnectionOpened(tvc[0].Value.ToString()) == true)
                    {
                        SQLite.RemoveFromPool(tvc[0].Value.ToString());
                        return true;
                    }
                }
                else if (tvc[0].IsTypeOf(Bricscad.Runtime.LispDataType.T_atom))
                {
                    // T clears the whole connection pool and always reports success.
                    SQLite.ClearPool();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Erstellt eine Tabelle<br />(list (cons 1000 "&lt;DatabasePath&gt;"))
        /// </summary>
        /// <param name="rb">Nur ein Parameter mit (DataBasePath)</param>
        [LispFunction("sqlite_create")]
        public static object LispSQLiteCreate(ResultBuffer rb)
        {
            WriteLog("sqlite_create", rb);
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                // Only a single text argument with the database path is accepted; any other shape
                // returns false without touching the file system.
                if (val.Length == 1 && val[0].TypeCode == (int)LispDataType.Text)
                {
                    string strFile = val[0].Value.ToString();
                    // Create returns its own success flag, which is returned to LISP regardless of
                    // what ShowError finds.
                    bool bCreated = SQLite.Create(strFile);
                    // The ShowError result is ignored here; it is called only to log and print any
                    // error message.
                    ShowError("sqlite_create", strFile);
                    return bCreated;
                }
            }
            return false;
        }

        /// <summary>
        /// Löscht die Datensätze einer Tabelle, die der Bedingung entsprechen.<br />
        /// (braraVia_SQLite_Delete DatabasePath TableName CompareField CompareValue)
        /// </summary>
        /// <param name="rb">DatabasePath TableName CompareField CompareValue</param>
        /// <returns>Anzahl der gelöschten Datensätze</returns>
        [LispFunction("sqlite_delete")]
        public static object LispSQLiteDelete(ResultBuffer rb)
        {
            WriteLog("sqlite_delete", rb);
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 4 && val[0].TypeCode == (int)LispDataType.Text
                    && val[1].TypeCode == (int)LispDataType.Text && val[2].TypeCode == (int)LispDataType.Text
                    && (val[3].TypeCode == (int)LispDataType.Text || val[3].TypeCode == (int)LispDataType.Int16 
                    || val[3].TypeCode == (int)LispDataType.Int32 || val[3].TypeCode == (int)LispDataType.T_atom || val[3].TypeCode == (int)LispDataType.Nil))
                {
                    // The fourth argument may be text, a 16- or 32-bit integer, or a T/nil atom,
                    // so the comparison value keeps its LISP type instead of being forced to text.
                    string strFile = val[0].Value.ToString(), strTable = val[1].Value.ToString(), strFieldCond = val[2].Value.ToString(), message = null;
                    object oCompareCond = val[3].Value;
                    // LISP nil and T carry no usable value of their own, so they are mapped to the
                    // booleans false and true before being used as the compare value.
                    if (val[3].TypeCode == (int)LispDataType.Nil)
                        oCompareCond = false;
                    else if (val[3].TypeCode == (int)LispDataType.T_atom)
                        oCompareCond = true;
                    // Delete receives the condition field name and value separately and returns a
                    // row count, which is passed back only when no error was recorded.
                    int iResult = SQLite.Delete(strFile, strTable, strFieldCond, oCompareCond, ref message);
                    if (ShowError("sqlite_delete", strFile) == true)
                        return iResult;
                }
            }
            return null;
        }

        /// <summary>
        /// Löscht die angegebene Tabelle<br />
        /// (braraVia_SQLite_Drop DatabasePath TableName)
        /// </summary>
        /// <returns>Anzahl der betroffenen Zeilen oder -1</returns>
        /// <param name="rb">DatabasePath TableName</param>
        [LispFunction("sqlite_drop")]
        public static object LispSQLiteDrop(ResultBuffer rb)
        {
            WriteLog("sqlite_drop", rb);
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 2 && val[0].TypeCode == (int)LispDataType.Text && val[1].TypeCode == (int)LispDataType.Text)
                {
                    string strFile = val[0].Value.ToString(), strTable = val[1].Value.ToString(), message = null;
                    // Drop returns the affected row count; with an error pending nil is returned
                    // instead of that number.
                    int iResult = SQLite.Drop(strFile, strTable, ref message);
                    if (ShowError("sqlite_drop", strFile) == true)
                        return iResult;
                }
            }
            return null;
        }

        /// <summary>
        /// Sucht nach Fehlern als Ergebnis der SQLite-SQL-Statementausführung.
        /// </summary>
        /// <returns>Fehlermeldung oder null</returns>
        [LispFunction("sqlite_error")]
        public static string LispSQLiteError(ResultBuffer rb)
        {
            WriteLog("sqlite_error", rb);
            // The last error is only reported when the function is called without arguments; any
            // arguments make it return nil.
            if (rb == null)
            {
                string message = SQLite.LastError;
                // Both null and empty messages are turned into nil, so LISP can test the result
                // directly for an error.
                if (message != null && message != "") return message;
            }
            return null;
        }

        /// <summary>
        /// Ausführung von SQLite-SQL-Statements<br />
        /// (list (cons 1000 "&lt;Datenbankpfad&gt;") (cons 1000 "&lt;SQL-Statement&gt;"))
        /// </summary>
        /// <param name="rb">Resultbuffer mit Datenbankpfad und SQL-Statement</param>
        /// <returns>Anzahl der betroffenen Zeilen. Wenn -1, dann Fehler aufgetreten</returns>
        [LispFunction("sqlite_execute")]
        public static object LispSQLiteExecute(ResultBuffer rb)
        {
            WriteLog("sqlite_execute", rb);
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 2 && val[0].TypeCode == (int)LispDataType.Text && val[1].TypeCode == (int)LispDataType.Text)
                {
                    string strFile = val[0].Value.ToString(), strSQL = val[1].Value.ToString(), message = null;
                    // Arbitrary SQL text is executed and the number of affected rows returned;
                    // ShowError decides whether that number or nil reaches LISP.
                    int iResult = SQLite.Execute(strFile, strSQL, ref message);
                    if (ShowError("sqlite_execute", strFile))
                        return iResult;
                }
            }
            return null;
        }

        /// <summary>
        /// Ausführung einfacher und aggregierter SELECT-Abfragen<br />
        /// (list (cons 1000 "&lt;Datenbankpfad&gt;") (cons 1000 "&lt;SQL-Statement&gt;"))
        /// </summary>
        /// <param name="rb">Resultbuffer mit Datenbankpfad und SQL-Statement</param>
        /// <returns>Ergebnis des ersten Wertes der ersten Ergebnisspalte</returns>
        [LispFunction("sqlite_executescalar")]
        public static object LispSQLiteExecuteScalar(ResultBuffer rb)
        {
            WriteLog("sqlite_executescalar", rb);
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 2 && val[0].TypeCode == (int)LispDataType.Text && val[1].TypeCode == (int)LispDataType.Text)
                {
                    string strFile = val[0].Value.ToString(), strSQL = val[1].Value.ToString(), message = null;
                    // The first column of the first row is returned, with its type mapped to the
                    // closest LISP type below.
                    object result = SQLite.ExecuteScalar(strFile, strSQL, ref message);
                    if (ShowError("sqlite_executescalar", strFile))
                    {
                        // Database NULL is handled like no result and yields nil rather than a
                        // DBNull object.
                        if (result != null && result != DBNull.Value)
                        {
                            // Integer types become LISP integers, decimal, double and float become
                            // reals, and every other type such as text or dates is passed back as
                            // its ToString form; e.g. a count returned as long 7 gives 7, an
                            // average of 2.5 gives 2.5.
                            if (result.GetType() == typeof(short) || result.GetType() == typeof(int) || result.GetType() == typeof(long))
                                return braraVia.Common.Convert.ToInt(result);
                            if (result.GetType() == typeof(decimal) || result.GetType() == typeof(double) || result.GetType() == typeof(float))
                                return braraVia.Common.Convert.ToDouble(result);
                            return result.ToString();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Liefert die Feldnamen einer Tabelle<br />
        /// (braraVia_SQLite_Fields DatabasePath TableName)
        /// </summary>
        /// <param name="rb">DatabasePath TableName</param>
        /// <returns>ResultBuffer mit Tabellennamen</returns>
        [LispFunction("sqlite_fields")]
        public static ResultBuffer LispSQLiteFields(ResultBuffer rb)
        {
            WriteLog("sqlite_fields", rb);
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 2 && val[0].TypeCode == (int)LispDataType.Text && val[1].TypeCode == (int)LispDataType.Text)
                {
                    string strFile = val[0].Value.ToString(), strTable = val[1].Value.ToString(), message = null;
                    // The field names are returned as a LISP list built by CreateResultBuffer from
                    // the string array.
                    string[] sReading = SQLite.GetFieldNames(strFile, strTable, ref message);
                    if (ShowError("sqlite_fields", strFile) == true)
                        return sReading.CreateResultBuffer();
                }
            }
            return null;
        }

        //Neue Verbingung aufbauen
        /// <summary>
        /// Baut die Verbindung zur Datenbank auf.<br />
        /// (braraVia_SQLite_Open (list (cons 5005 "&lt;DbPath&gt;")))<br />
        /// DbPath     (Text)			Datenbankname
        /// </summary>
        /// <param name="rb">Datenbankname</param>
        [LispFunction("sqlite_open")]
        public static bool LispSQLiteOpen(ResultBuffer rb)
        {
            WriteLog("sqlite_open", rb);
            if (rb != null)
            {
                // Only one text argument, the database path, adds a connection to the pool; the
                // pool result is returned as is, and any other shape gives false.
                TypedValueCollection tvc = new TypedValueCollection(rb);
                if (tvc.Count == 1 && tvc[0].IsTypeOf(Bricscad.Runtime.LispDataType.Text))
                    return SQLite.AddToPool(tvc[0].Value.ToString());
            }
            return false;
        }

        /// <summary>
        /// Gibt die Zeilen des SELECT-Ergebnisses zurück<br />
        /// (list (cons 5005 "&lt;Datenbankpfad&gt;") (cons 5005 "&lt;SQLSTMT&gt;"))
        /// </summary>
        /// <param name="rb">Resultbuffer mit Datenbankpfad und SQL-Statement</param>
        /// <returns>Resultbuffer mit Fehlermeldung (Text) oder Wertepaaren</returns>
        [LispFunction("sqlite_select")]
        public static ResultBuffer LispSQLiteSelect(ResultBuffer rb)
        {
            WriteLog("sqlite_select", rb);
            ResultBuffer result = null;
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 2 && val[0].TypeCode == (int)LispDataType.Text && val[1].TypeCode == (int)LispDataType.Text)
                {
                    string strPath = val[0].Value.ToString(), strSQL = val[1].Value.ToString(), strError = null;
                    // strError is filled by Select but the error check below uses the shared
                    // SQLite state instead.
                    DataTable dtResult = SQLite.Select(strPath, strSQL, ref strError);
                    // Rows are converted only when no error is pending and a table was returned;
                    // otherwise the result stays null and LISP receives nil.
                    if (ShowError("sqlite_select", strPath) == true && dtResult != null)
                        result = dtResult.CreateResultBuffer();
                }
            }
            return result;
        }

        /// <summary>
        /// Listet die vorhandenen Tabellennamen einer Datenbank auf<br />
        /// (braraVia_SQLite_Tables "DatenbankPath")
        /// </summary>
        /// <param name="rb">Datenbankpfad als Text</param>
        /// <returns>Liste der Tabellennamen</returns>
        [LispFunction("sqlite_tables")]
        public static ResultBuffer LispSQLiteTables(ResultBuffer rb)
        {
            WriteLog("sqlite_tables", rb);
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 1 && val[0].TypeCode == (int)LispDataType.Text)
                {
                    string strFile = val[0].Value.ToString(), message = null;
                    // Table names come back as a string array and are returned as a LISP list when
                    // no error was recorded.
                    string[] sResult = SQLite.GetTableNames(strFile, ref message);
                    if (ShowError("sqlite_tables", strFile) == true)
                        return sResult.CreateResultBuffer();
                }
            }
            return null;
        }

        /// <summary>
        /// Aktualisiert eingräge bei der Tabelle.<br />
        /// (braraVia_SQLite_Update &lt;Datenbankpfad&gt; &lt;Tabellenname&gt; &lt;Fehlername1&gt; &lt;Wert1&gt; [&lt;Fehlername2&gt; &lt;Wert2&gt;] &lt;BedingungsFeldname&gt; &lt;BedingungsFeldwert&gt;)
        /// </summary>
        /// <param name="rb">braraVia_SQLite_Update dbPath tableName fieldName1 newValue1 [fieldName2 newValue2] fieldName condValue</param>
        /// <returns>Anzahl der betroffenen Zeilen oder -1</returns>
        [LispFunction("sqlite_update")]
        public static object LispSQLiteUpdate(ResultBuffer rb)
        {
            WriteLog("sqlite_update", rb);
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                // At least seven items are needed: file, table and condition field name as text at
                // indexes 0 to 2, the condition value at index 3, and field/value items from index
                // 4 onward.
                if (val.Length > 6 && val[0].TypeCode == (int)LispDataType.Text
                    && val[1].TypeCode == (int)LispDataType.Text && val[2].TypeCode == (int)LispDataType.Text)
                {
                    string strFile = val[0].Value.ToString(), strTable = val[1].Value.ToString(), strFieldCond = val[2].Value.ToString();
                    // The condition value is taken with whatever type it has in LISP, without the
                    // nil/T mapping done for deletes.
                    object oCondValue = val[3].Value;
                    // Field/value pairs to set start at index 4; a null result from GetList skips
                    // the update and returns nil.
                    Dictionary<string, object> values = val.GetList(4);
                    string message = "";
                    if (values != null)
                    {
                        // Update gets the condition field and value separately from the dictionary
                        // of new values and returns the affected row count.
                        int iResult = SQLite.Update(strFile, strTable, strFieldCond, oCondValue, values, ref message);
                        if (ShowError("sqlite_update", strFile) == true)
                            return iResult;
                    }
                }
            }
            return null;
        }
				
		[LispFunction("sqlite_vacuum")]
        public static bool LispSQLiteVacuum(ResultBuffer rb)
        {
            // Only one text argument with the database path is accepted; every other shape returns
            // false.
            bool result = false;
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 1 && val.First().TypeCode == (int)LispDataType.Text)
                {
                    string strFile = val.First().Value.ToString();
					// The error text from the out parameter is not used; success is judged by the
					// shared error state.
					SQLite.Vacuum(strFile, out String strError);
                    // True is returned only when the vacuum left no SQLite error behind.
                    if (ShowError("sqlite_vacuum", strFile) == true)
                        return true;
                }
            }
            return result;
        }
		
        /// <summary>
        /// Gibt die Werte der ersten Spalte zurück. ("Datenbankpfad" "Select * From TableName Where")
        /// </summary>
        /// <param name="rb">2 Werte vom Typ Text (Datenbankpfad und SQLStatement)</param>
        /// <returns>Werte des ersten Ergebnisfeldes</returns>
        [LispFunction("sqlite_values")]
        public static ResultBuffer LispSQLiteValues(ResultBuffer rb)
        {
            WriteLog("sqlite_values", rb);
            ResultBuffer result = null;
            if (rb != null)
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 2 && val[0].TypeCode == (int)LispDataType.Text && val[1].TypeCode == (int)LispDataType.Text)
                {
                    string strFile = val[0].Value.ToString(), strSQL = val[1].Value.ToString(), message = null;
                    // Values returns the first result column as an object array.
                    object[] sResult = SQLite.Values(strFile, strSQL, ref message);
                    // An empty array is treated like no result, so LISP gets nil instead of an
                    // empty list.
                    if (ShowError("sqlite_values", strFile) == true && sResult != null && sResult.Length > 0)
                        result = sResult.CreateResultBuffer();
                }
            }
            return result;
        }

        #endregion
        #region UniqueID

        /// <summary>
        /// Builds the title, start folder, file name and filter for a file dialog from up to four
        /// strings and then opens either the save or the open browser, returning the chosen path or
        /// whatever the browser returns on cancel.
        /// </summary>
        private static string GetFile(ResultBuffer rb, bool doWrite = false)
        {
            string strResult = null;
            string strExt = "*", strInitialDirectory = "C:\\", strFile = "*.*", strSearchPattern = "Alle Dateien (*.*)|*.*", strTitle = "Datei wählen";
            string[] pSelectStrings = null;
            if (rb != null)
            {
                pSelectStrings = rb.GetStrings();
                if (pSelectStrings != null)
                {
                    // Empty strings are dropped before counting, so an empty title or pattern
                    // shifts the meaning of the remaining strings; e.g. ("" "C:\\a\\b.dwg") is
                    // treated as the one-string form.
                    pSelectStrings = pSelectStrings.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();
                    // Counts of 0 or above 4 match no case and leave all defaults: title "Datei
                    // wählen", folder C:\, name *.* and the all-files filter.
                    switch (pSelectStrings.Length)
                    {
                        // One string is taken as a path: its folder becomes the start folder, and
                        // the full string becomes the file name only when it has a file part, so a
                        // path ending in a separator keeps *.*.
                        case 1:
                            strInitialDirectory = Path.GetDirectoryName(pSelectStrings[0]);
                            // Path.GetFileName returns an empty string for a path ending in a
                            // directory separator.
                            if (Path.GetFileName(pSelectStrings[0]) != "")
                                strFile = pSelectStrings[0];
                            break;
                        // Title plus path: the filter is derived from the file extension in lower
                        // case, e.g. "C:\\data\\Plan.DXF" gives "dxf-Dateien (*.dxf)|*.dxf".
                        case 2:
                            strTitle = pSelectStrings[0];
                            strInitialDirectory = Path.GetDirectoryName(pSelectStrings[1]);
                            strFile = pSelectStrings[1];
                            // A path without an extension yields an empty extension here, which
                            // then appears in the built filter as "*.".
                            strExt = Path.GetExtension(pSelectStrings[1]).TrimStart('.').ToLower();
                            strSearchPattern = strExt + "-Dateien (*." + strExt + ")|*." + strExt;
                            break;
                        // Title, path and an explicit filter string are taken as given, without
                        // deriving anything from the extension.
                        case 3:
                            strTitle = pSelectStrings[0];
                            strInitialDirectory = Path.GetDirectoryName(pSelectStrings[1]);
                            strFile = pSelectStrings[1];
                            strSearchPattern = pSelectStrings[2];
                            break;
                        // With four strings the second only supplies the start folder, the third
                        // is the file name and the fourth the filter.
                        case 4:
                            strInitialDirectory = Path.GetDirectoryName(pSelectStrings[1]);
                            strFile = pSelectStrings[2];
                            strTitle = pSelectStrings[0];
                            strSearchPattern = pSelectStrings[3];
                            break;
                    }
                }
            }
            // Path.Combine returns the second part unchanged when it is rooted, so in the one- to
            // three-string forms the full path given by the caller wins over the derived folder.
            if (doWrite == true)
                strResult = SelraTix.FileBrowser.Save(strTitle, System.IO.Path.Combine(strInitialDirectory, strFile), strSearchPattern);
            else strResult = SelraTix.FileBrowser.Open(strTitle, System.IO.Path.Combine(strInitialDirectory, strFile), strSearchPattern);
            return strResult;
        }

        /// <summary>
        /// Ermöglicht das Auswählen einer Datei zum Öffnen.
        /// (list <br />
        ///    (cons 1 "&lt;Beschriftung Fenster&gt;")<br />
        ///    (cons 1 "&lt;PathDatei&gt;")<br />
        ///    (cons 1 "&lt;SearchPattern Datei&gt;")<br />
        /// )<br />
        /// Die beiden Parameter des Result-Buffers sind optional.
        /// </summary>
        /// <param name="rb">Result-Buffer</param>
        /// <returns>Auswahl/Nichts/Result-Buffer Fehlerliste</returns>
        [LispFunction("selratix_getfile_open")]
        public static string LispScGetFileOpen(ResultBuffer rb)
        {
            WriteLog("selratix_getfile_open", rb);
            return GetFile(rb);
        }

        /// <summary>
        /// Ermöglicht das Auswählen einer Datei zum Schreiben.
        /// (list <br />
        ///    (cons 1 "&lt;Beschriftung Fenster&gt;")<br />
        ///    (cons 1 "&lt;PathDatei&gt;")<br />
        ///    (cons 1 "&lt;SearchPattern Datei&gt;")<br />
        /// )<br />
        /// Die beiden Parameter des Result-Buffers sind optional.
        /// </summary>
        /// <returns>Auswahl/Nichts/Result-Buffer Fehlerliste</returns>
        [LispFunction("selratix_getfile_write")]
        public static string LispScGetFileWrite(ResultBuffer rb)
        {
            WriteLog("selratix_getfile_write", rb);
            return GetFile(rb, true);
        }

        #endregion
        #region Datensatzmanager

        /// <summary>
        /// Stores the current time in the shared _Start field; it must be called before
        /// ProtocolPrint for the printed duration to refer to the current query.
        /// </summary>
        private static void ProtocolInit()
        {
            _Start = DateTime.Now;
        }

        /// <summary>
        /// Writes the query arguments and the time elapsed since the last ProtocolInit to the
        /// command line, but only while _PrintProtocol is true.
        /// </summary>
        private static void ProtocolPrint(ResultBuffer rb)
        {
            // A null rb is printed as "<leer>" so calls without arguments still produce a readable
            // entry.
            if (_PrintProtocol == true)
                Docs.CurrentEd.WriteMessage("\n - Abfrage (" + (rb == null ? "<leer>" : rb.ToString()) + ")\n" +
                "   Dauer der Abfrage: " + (System.DateTime.Now - _Start).ToString() + "\n");
        }

        /// <summary>
        /// Fügt einen Datensatz im aktuellen Profil ein oder komplettiert diesen.
        /// </summary>
        /// <param name="rb">list = (Profilname Datensatz Kategorie Name [Value0 Value1])</param>
        /// <returns>Bool</returns>
        [LispFunction("selratix_objmanager_addorupdate")]
        public static bool LispScObjManagerAddOrUpdate(ResultBuffer rb)
        {
            // The thread culture is switched to invariant for the record update and restored in
            // finally, so number formatting inside the call does not depend on the user's locale.
            System.Globalization.CultureInfo CI = System.Globalization.CultureInfo.CurrentCulture;
            // Every exit path, including the early return false below, passes through finally and
            // restores the saved culture.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            bool bResult = false;
            try
            {
                WriteLog("selratix_objmanager_addorupdate", rb);
                ProtocolInit();
                DataRecord pRecord = null;
                string strProfile = null;
                if (rb != null)
                {
                    int iStartIndex = 0;
                    TypedValue[] tvArray = rb.AsArray();
                    // A leading text value is read as the profile name and the record starts after
                    // it; otherwise the active profile is used and the record is read from index
                    // 0.
                    if (tvArray[0].TypeCode == (int)LispDataType.Text)
                    {
                        strProfile = tvArray[0].Value.ToString();
                        iStartIndex = 1;
                    }
                    else
                        strProfile = ObjectProfiles.ActiveProfileID;
                    // GetRecord builds the record from the array starting at the chosen index; a
                    // null record ends the call with false.
                    pRecord = tvArray.GetRecord(iStartIndex);
                }
                if (pRecord == null)
                    return false;
                // A record without a UNIQUEID key gets one set to the profile name; an existing
                // UNIQUEID is kept.
                if(pRecord.ContainsKey("UNIQUEID") == false)
                    pRecord.Add("UNIQUEID", strProfile);
                
                // Only Teigha runtime exceptions are caught and logged; in that case bResult keeps
                // its false value.
                bResult = ObjectManager.AppendOrUpdate(strProfile, pRecord);
                ProtocolPrint(rb);
            }
            catch (Teigha.Runtime.Exception e) { WriteLog(e.Message, rb); }
            finally
            {
                // Restores the culture saved on entry, whether the call succeeded, returned early
                // or threw.
                Thread.CurrentThread.CurrentCulture = CI;
            }
            return bResult;
        }

        /// <summary>
        /// Löscht einen Datensatz aus dem ausgewählten Profil.<br />
        /// (braraVia_ObjManager_Delete "xxx" "yyy" "ObjName0" "Value0" "Value1")<br />
        /// (braraVia_ObjManager_Delete "ObjName0" "Value0" "Value1")<br />
        /// "xxx"		Profilname<br />
        /// "yyy"		Kategorie Datensatz<br />
        /// Name		Name des zu löschenden Datensatzes
        /// </summary>
        [LispFunction("selratix_objmanager_delete")]
        public static bool LispScObjManagerDelete(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_delete", rb);
            ProtocolInit();
            // One argument deletes the named record without a profile (null is passed); two
            // arguments take the profile first and the record name second.
            if (rb.Count() == 1)
            {
                object val = rb.GetItemValue(0, LispDataType.Text);
                // A null value from GetItemValue for the expected text type makes the result false
                // without calling Delete.
                bool result = (val == null ? false : ObjectManager.Delete(null, val.ToString()));
                ProtocolPrint(rb);
                return result;
            }
            else if (rb.Count() == 2)
            {
                object profile = rb.GetItemValue(0, LispDataType.Text);
                object val = rb.GetItemValue(1, LispDataType.Text);
                // The profile must exist before Delete is called; the && stops at a missing
                // profile, so nothing is deleted and false is returned.
                bool result = (profile == null || val == null ? false : SelraTix.ObjectProfiles.Exists(profile.ToString()) && ObjectManager.Delete(profile.ToString(), val.ToString()));
                ProtocolPrint(rb);
                return result;
            }
            return false;
        }

        /// <summary>
        /// Löscht alle Datensätze einer Datensatzkategorie aus dem ausgewählten Profil.<br />
        /// (braraVia_ObjManager_DeleteCategory "xxx" "yyy")<br />
        /// "xxx"		Profilname<br />
        /// "yyy"		Kategorie Datensatz
        /// </summary>
        [LispFunction("selratix_objmanager_deletecategory")]
        public static bool LispScObjManagerDeleteCategory(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_deletecategory", rb);
            ProtocolInit();
            // The raw string count is checked before empty strings are removed, so three or more
            // strings are rejected even if some of them are empty.
            string[] pStrings = rb.GetStrings();
            // One string means a category in the active profile, two strings mean profile and
            // category.
            if (pStrings != null && (pStrings.Length == 1 || pStrings.Length == 2))
            {
                // Empty strings are removed after the count check, so ("" "A") ends up as the
                // one-string form with category "A" in the active profile.
                pStrings = pStrings.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();
                string strProfile, strCategory;
                // Two empty strings filter down to nothing and return false before any deletion.
                if (pStrings.Length == 0)
                    return false;
                // The remaining count decides how profile and category are assigned.
                if (pStrings.Length == 1)
                {
                    strProfile = ObjectProfiles.ActiveProfileID;
                    strCategory = pStrings[0];
                }
                else
                {
                    strProfile = pStrings[0];
                    strCategory = pStrings[1];
                }
                bool result = ObjectManager.DeleteCategory(strProfile, strCategory);
                ProtocolPrint(rb);
                return result;
            }
            return false;
        }

        /// <summary>
        /// Prüft, ob ein Datensatz existiert.<br />
        /// (braraVia_ObjManager_Exists "xxx" "yyy" "ObjName0" "Value0" "Value1")<br />
        /// "xxx"		Profilname<br />
        /// "yyy"		Kategorie Datensatz<br />
        /// Name		Name des zu suchenden Datensatzes
        /// </summary>
        [LispFunction("selratix_objmanager_exists")]
        public static bool LispScObjManagerExists(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_exists", rb);
            ProtocolInit();
            // Follows the same one- or two-argument shape as the delete function: one name checks
            // without a profile, two values check within a named profile.
            if (rb.Count() == 1)
            {
                object val = rb.GetItemValue(0, LispDataType.Text);
                bool result = (val == null ? false : ObjectManager.Exists(null, val.ToString()));
                ProtocolPrint(rb);
                return result;
            }
            else if (rb.Count() == 2)
            {
                object profile = rb.GetItemValue(0, LispDataType.Text);
                object val = rb.GetItemValue(1, LispDataType.Text);
                // False is returned for a missing or non-text value, or for a profile that does
                // not exist, before Exists is asked about the record.
                bool result = (profile == null || val == null ? false : SelraTix.ObjectProfiles.Exists(profile.ToString()) && ObjectManager.Exists(profile.ToString(), val.ToString()));
                ProtocolPrint(rb);
                return result;
            }
            return false;
        }

        /// <summary>
        /// List alle Felder sammt Eingenschaften auf.<br />
        /// (braraVia_ObjManager_FieldList)<br />
        /// </summary>
        [LispFunction("selratix_objmanager_fieldlist")]
        public static ResultBuffer LispScObjManagerFieldList(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_fieldlist", rb);
            ProtocolInit();
            // The field information is only returned when called without arguments; any argument
            // gives nil and prints no protocol entry.
            if (rb == null)
            {
                ResultBuffer result = ObjectManager.FieldInfo().CreateResultBuffer();
                ProtocolPrint(rb);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Gibt die Feldnamen der Objektprofile zurück.<br />
        /// </summary>
        [LispFunction("selratix_objmanager_fieldnames")]
        public static ResultBuffer LispScObjManagerFieldNames(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_fieldnames", rb);
            // Without arguments the field names of the object profiles are returned as a LISP
            // list; no protocol timing is recorded here.
            if (rb == null)
                return SelraTix.ObjectProfiles.FieldNames.CreateResultBuffer();
            return null;
        }
        #endregion
    } // class
} // ns
