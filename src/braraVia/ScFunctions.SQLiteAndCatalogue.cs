/*
 * Exposes AutoCAD Lisp functions for building selection, SQLite file access, file dialogs and
 * object-manager records. Each SQLite function passes its name and raw arguments to WriteLog,
 * checks the argument count and type codes, and calls the SQLite wrapper with a ref error string.
 * It then asks ShowError whether the wrapper's shared error state is set, and it hands the result
 * back to Lisp only when no error was reported; otherwise it returns null, which Lisp sees as nil.
 * The object-manager functions share the static _Start time: ProtocolInit sets it at the start of
 * a call, and ProtocolPrint reports the time elapsed since then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia;
using braraVia.AutoCAD;
using braraVia.SelraTix;
using System.Data;
using braraVia.Common;
using braraVia.SelraTix.Profiles;
using SQLite = braraVia.ADO.SQLite;

namespace braraVia
{
    /// <summary>
    /// Klasse zum Bereitstellen von Funktionen in Lisp
    /// Die Funktionen müssen immer den Parameter ResultBuffer haben, da sie für Lisp bereitgestellt werden.
    /// Auch die Rückgabe-Typen sind für Lisp typisiert. Deshalb bitte immer die entsprechenden Werte von
    /// AutoCAD verwenden. Also bei false "null or nil" und bei true "T"
    /// Um den ResultBuffer aufzubessern, können die entsprechenden Erweiterungen aus
    /// ResultBufferExtension verwendet werden. Dazu gehört auch das Ermitteln von einzelnen Werten. Der ResultBuffer beginnt bei 0.
    /// </summary>
    public partial class ScFunctions : IExtensionApplication
    {
        /// <summary>
        /// Funktion für Lisp zum Selektieren eines Gebäudes.
        /// </summary>
        /// <param name="rb">ResultBuffer</param>
        /// <returns>ObjectID des Gebäudes oder <see cref="ObjectId.Null"/></returns>
        [LispFunction("selratix_building_select")]
        public static object LispScBuilingSelect(ResultBuffer rb)
        {
            // Logging happens before any validation, so calls with rejected arguments are recorded
            // as well.
            WriteLog("selratix_building_select", rb);
            // strPrompt works as a gate: it stays null only when arguments are given that are not
            // exactly one text value, and then no selection is started and nil is returned.
            string strPrompt = null;
            if (rb == null)
                strPrompt = "\nWählen Sie ein Gebäude: ";
            else
            {
                // With arguments present, exactly one text item is accepted; any other count or
                // type leaves strPrompt null.
                var args = rb.AsArray();
                if (args.Length == 1 && args[0].TypeCode == (int) LispDataType.Text)
                    strPrompt = args[0].Value.ToString();
            }
            if (strPrompt != null)
            {
                var objid = Buildings.SelectOnScreen("");
                // ObjectId.Null is mapped to null so Lisp receives nil instead of an empty id; a
                // valid id is boxed so that both branches of the conditional share the type
                // object.
                return objid == ObjectId.Null ? null : (object) objid;
            }
            return null;
        }

        #region ODBC-Funktionen

        /// <summary>
        /// Reads the wrapper's global HasErrors flag rather than the local strError strings. On an
        /// error it records the message in ScError under the method name and prints it in the
        /// editor with the file name. It returns the inverted flag, so true means no error. Callers
        /// use this as the condition for passing their result on: for example, if Insert leaves
        /// HasErrors set, sqlite_append returns nil instead of the inserted count.
        /// </summary>
        private static bool ShowError(string strMethod, string strFile)
        {
            // Überprüfen auf Fehler
            var err = SQLite.HasErrors;
            if (err)
            {
                ScError.Add(strMethod, SQLite.LastError, "Meldung");
                Docs.CurrentEd.WriteMessage($"\r\nFehler! Beim Zugriff auf die SQLite-Datenbank {strFile} ist ein Fehler aufgetreten: {SQLite.LastError}\r\n");
            }

            return !err;
        }

        /// <summary>
        /// Anhängen von Daten in eine Tabelle einer SQLite-Datenbank. Die Anzahl der Werte muss passend sein.
        /// </summary>
        /// <param name="rb">(STRING DB_FILE TABLE_NAME [T|nil] [wert987] [wert654] ...)
        /// Erweiterungen: Sonstige | (DB_FILE TABLE_NAME [T|nil] [(wert987)] [(wert654)] ...) Tabellen-Eintrag | (DB_FILE TABLE_NAME [T|nil] {(wertA . wert987)(wertB . wert654)} ...) Liste</param>
        /// <returns>int Anzahl der geänderten Daten</returns>
        [LispFunction("sqlite_append")]
        public static object LispSQLiteAppend(ResultBuffer rb)
        {
            // Stays null (nil for Lisp) unless every argument check passes, GetList yields a list
            // and ShowError reports no error.
            object intRetValue = null;

            WriteLog("sqlite_append", rb);

            if (rb != null)
            {
                var names = rb.AsArray();

                // At least seven items are needed, and the ListBegin and ListEnd markers count as
                // items. For example, file, table, T, ListBegin, "a", "b", ListEnd makes 7 and is
                // accepted, while the same call with only "a" inside the list makes 6 and returns
                // nil.
                if ((names.Length > 6) && names[0].TypeCode == (int) LispDataType.Text &&
                    names[1].TypeCode == (int) LispDataType.Text &&
                    (names[2].TypeCode == (int) LispDataType.T_atom ||
                     names[2].TypeCode == (int) LispDataType.Nil ||
                     names[2].TypeCode == (int) LispDataType.ListBegin))
                {
                    var strFile = names[0].Value.ToString();
                    var strTable = names[1].Value.ToString();
                    // The flag is optional. When position 2 is already a ListBegin, accessor keeps
                    // its default false; T sets it true and nil leaves it false.
                    var accessor = false;
                    if (names[2].TypeCode == (int) LispDataType.T_atom ||
                        names[2].TypeCode == (int) LispDataType.Nil)
                        accessor = names[2].TypeCode == (int) LispDataType.T_atom;

                    // The list starts at index 2 when the flag is omitted, right after the table
                    // name, and at index 3 when a T or nil flag precedes it.
                    var def = names.GetList(names[2].TypeCode == (int)LispDataType.ListBegin ? 2 : 3);
                    var strError = "";
                    // A null list means no insert is attempted and nil is returned.
                    if (def != null)
                    {
                        // strError is filled by reference but not read here; success is judged
                        // only through ShowError.
                        var retValue = SQLite.Insert(strFile, strTable, def, ref strError, accessor);
                        if (ShowError("sqlite_append", strFile))
                            intRetValue = retValue;
                    }
                }
            }

            return intRetValue;
        }

        /// <summary>
        /// Anzahl der Datensätze von einer Tabelle oder anderen SQL-Abfrage
        /// </summary>
        /// <param name="rb">(STRING FILE STRING)</param>
        /// <returns>int Anzahl der Datensätze</returns>
        [LispFunction("sqlite_count")]
        public static object LispSQLiteCount(ResultBuffer rb)
        {
            WriteLog("sqlite_count", rb);

            if (rb != null)
            {
                var args = rb.AsArray();
                // Exactly two text arguments are required: the database file and the source to
                // count.
                if (args.Length == 2 && args[0].TypeCode == (int) LispDataType.Text &&
                    args[1].TypeCode == (int) LispDataType.Text)
                {
                    var strFile = args[0].Value.ToString();
                    var strCount = args[1].Value.ToString();
                    var strError = "";
                    // Zählen der Datensätze mit Fehlerkontrolle
                    var intCount = SQLite.ExecuteScalar(strFile, $"select count(*) from {strCount}", ref strError);
                    // Returns nil on a reported error or a null scalar.
                    if (ShowError("sqlite_count", strFile) && intCount != null)
                    {
                        // Integral results are narrowed to int. A long above int.MaxValue makes
                        // Convert.ToInt32 throw an OverflowException.
                        if (intCount.GetType() == typeof(short) || intCount.GetType() == typeof(int) ||
                            intCount.GetType() == typeof(long))
                            return System.Convert.ToInt32(intCount);

                        // Any other non-null result type, including DBNull, yields 0 instead of
                        // nil.
                        return 0;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Schließen der Datenbankverbindung
        /// </summary>
        /// <param name="rb">1. (STRING Datenbankdatei)</param>
        /// <returns>bool</returns>
        [LispFunction("sqlite_close")]
        public static bool LispSQLiteClose(ResultBuffer rb)
        {
            WriteLog("sqlite_close", rb);

            if (rb != null)
            {
                // Exactly one argument is accepted; any other count returns false at once.
                var args = new TypedValueCollection(rb);
                if (args.Count != 1)
                    return false;

                // Einzelne Datenbank
                if (args[0].IsTypeOf(LispDataType.Text))
                {
                    // A file name closes only a connection that is currently pooled for that file.
                    // If none is open, the call falls through and returns false.
                    if (SQLite.ConnectionOpened(args[0].Value.ToString()))
                    {
                        SQLite.RemoveFromPool(args[0].Value.ToString());
                        return true;
                    }
                }
                // Alle Datenbanken löschen.
                else if (args[0].IsTypeOf(LispDataType.T_atom))
                {
                    // T empties the whole pool and always reports true. Any other argument type
                    // returns false.
                    SQLite.ClearPool();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Anlegen der SQLite-Datei
        /// </summary>
        /// <param name="rb">1. (STRING Datenbankdatei)</param>
        [LispFunction("sqlite_create")]
        public static object LispSQLiteCreate(ResultBuffer rb)
        {
            WriteLog("sqlite_create", rb);

            if (rb != null)
            {
                var names = rb.AsArray();
                if (names.Length == 1 && names[0].TypeCode == (int)LispDataType.Text)
                {
                    var strFile = names[0].Value.ToString();
                    // The result of Create is returned whether or not an error is reported.
                    // ShowError is called here only to record and print a possible error.
                    var retValue = SQLite.Create(strFile);
                    ShowError("sqlite_create", strFile);
                    return retValue;
                }
            }
            return false;
        }

        /// <summary>
        /// Löschen von Daten aus der SQLite-Datenbank
        /// </summary>
        /// <param name="rb">(STRING Datenbankdatei STRING Tabellenname STRING Feldname STRING Filterung)</param>
        [LispFunction("sqlite_delete")]
        public static object LispSQLiteDelete(ResultBuffer rb)
        {
            WriteLog("sqlite_delete", rb);

            if (rb != null)
            {
                var names = rb.AsArray();
                // The filter value may be text, a 16- or 32-bit integer, nil or T. Any other type,
                // or an argument count other than four, returns nil.
                if (names.Length == 4 && names[0].TypeCode == (int) LispDataType.Text &&
                    names[1].TypeCode == (int) LispDataType.Text && names[2].TypeCode == (int) LispDataType.Text &&
                    (names[3].TypeCode == (int) LispDataType.Text || names[3].TypeCode == (int) LispDataType.Int16 ||
                     names[3].TypeCode == (int) LispDataType.Int32 || names[3].TypeCode == (int) LispDataType.Nil ||
                     names[3].TypeCode == (int) LispDataType.T_atom))
                {
                    var strFile = names[0].Value.ToString();
                    var strTable = names[1].Value.ToString();
                    var strField = names[2].Value.ToString();
                    // Text and integer filters are passed as their raw values. Lisp nil and T have
                    // no useful Value, so they are replaced by the .NET booleans false and true
                    // before the call.
                    var objFilter = names[3].Value;
                    if (names[3].TypeCode == (int) LispDataType.Nil)
                        objFilter = false;
                    else if (names[3].TypeCode == (int) LispDataType.T_atom)
                        objFilter = true;

                    var strError = "";
                    var retValue = SQLite.Delete(strFile, strTable, strField, objFilter, ref strError);
                    if (ShowError("sqlite_delete", strFile))
                        return retValue;
                }
            }
            return null;
        }

        /// <summary>
        /// Löschen der SQLite-Datei
        /// </summary>
        /// <param name="rb">(STRING Datenbankdatei STRING Index)</param>
        [LispFunction("sqlite_drop")]
        public static object LispSQLiteDrop(ResultBuffer rb)
        {
            WriteLog("sqlite_drop", rb);

            if (rb != null)
            {
                var names = rb.AsArray();
                if (names.Length == 2 && names[0].TypeCode == (int) LispDataType.Text &&
                    names[1].TypeCode == (int) LispDataType.Text)
                {
                    var strFile = names[0].Value.ToString();
                    // The second text argument is passed to Drop together with the file; its
                    // result is returned only when no error was reported.
                    var strIndex = names[1].Value.ToString();
                    var strError = "";
                    var retValue = SQLite.Drop(strFile, strIndex, ref strError);
                    if (ShowError("sqlite_drop", strFile))
                        return retValue;
                }
            }
            return null;
        }

        [LispFunction("sqlite_error")]
        public static string LispSQLiteError(ResultBuffer rb)
        {
            WriteLog("sqlite_error", rb);

            // Answers only when called without arguments. The wrapper's last error text is
            // returned, and a null or empty text becomes nil.
            if (rb == null)
            {
                var strError = SQLite.LastError;
                if (strError != null && strError != "")
                    return strError;
            }
            return null;
        }

        /// <summary>
        /// Ausführen einer Anweisung in der SQLite-Datenbank.
        /// </summary>
        /// <param name="rb">(STRING Datenbankdatei STRING Anweisung)</param>
        /// <returns>int Anzahl der geänderten Datensätze</returns>
        [LispFunction("sqlite_execute")]
        public static object LispSQLiteExecute(ResultBuffer rb)
        {
            WriteLog("sqlite_execute", rb);

            if (rb != null)
            {
                var args = rb.AsArray();
                if (args.Length == 2 && args[0].TypeCode == (int) LispDataType.Text &&
                    args[1].TypeCode == (int) LispDataType.Text)
                {
                    var strFile = args[0].Value.ToString();
                    // The statement text is passed unchanged to Execute, so any statement SQLite
                    // accepts can be run.
                    var strExecute = args[1].Value.ToString();
                    var strError = "";
                    var retValue = SQLite.Execute(strFile, strExecute, ref strError);
                    if (ShowError("sqlite_execute", strFile))
                        return retValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Direktes Abfragen einer Tabelle einer Datenbank und als Rückgabe wird ein Wert zurückgegeben
        /// </summary>
        /// <param name="rb">(DB_FILE STRING)</param>
        /// <returns>object</returns>
        [LispFunction("sqlite_executescalar")]
        public static object LispSQLiteExecuteScalar(ResultBuffer rb)
        {
            WriteLog("sqlite_executescalar", rb);

            if (rb != null)
            {
                var args = rb.AsArray();
                if (args.Length == 2 && args[0].TypeCode == (int) LispDataType.Text &&
                    args[1].TypeCode == (int) LispDataType.Text)
                {
                    var strFile = args[0].Value.ToString();
                    var strExecute = args[1].Value.ToString();
                    var strError = "";
                    var retValue = SQLite.ExecuteScalar(strFile, strExecute, ref strError);
                    if (ShowError("sqlite_executescalar", strFile))
                    {
                        // Both a null result and DBNull become nil for Lisp.
                        if (retValue != null && retValue != DBNull.Value)
                        {
                            // The result type decides the Lisp type. A long 42 becomes the Lisp
                            // integer 42, a double 2.5 becomes the real 2.5, and any other type,
                            // such as text, is returned as its string form.
                            if (retValue.GetType() == typeof(short) || retValue.GetType() == typeof(int) ||
                                retValue.GetType() == typeof(long))
                                return Common.Convert.ToInt(retValue);
                            if (retValue.GetType() == typeof(decimal) || retValue.GetType() == typeof(double) ||
                                retValue.GetType() == typeof(Single))
                                return Common.Convert.ToDouble(retValue);
                            return retValue.ToString();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Feldnamen einer SQLite-Tabelle zurück geben.
        /// </summary>
        /// <param name="rb">ResultBuffer ( STRING DB_FILE STRING TABLE_NAME )</param>
        /// <returns>ResultBuffer ( STRING COL_NAME1 STRING COL_NAME2 ... )</returns>
        [LispFunction("sqlite_fields")]
        public static ResultBuffer LispSQLiteFields(ResultBuffer rb)
        {
            WriteLog("sqlite_fields", rb);

            if (rb != null)
            {
                var names = rb.AsArray();
                if (names.Length == 2 && names[0].TypeCode == (int) LispDataType.Text &&
                    names[1].TypeCode == (int) LispDataType.Text)
                {
                    var strFile = names[0].Value.ToString();
                    var strTable = names[1].Value.ToString();
                    var strError = "";
                    // The field names are converted into a buffer of strings only when ShowError
                    // reports no error; otherwise nil is returned.
                    var strNames = SQLite.GetFieldNames(strFile, strTable, ref strError);
                    if (ShowError("sqlite_fields", strFile))
                        return strNames.CreateResultBuffer();
                }
            }

            return null;
        }

        /// <summary>
        /// Offene Verbindungen der Datenbank im Hauptspeicher halten.
        /// </summary>
        /// <param name="rb">(STRING Datenbankdatei)</param>
        /// <returns>bool</returns>
        [LispFunction("sqlite_open")]
        public static bool LispSQLiteOpen(ResultBuffer rb)
        {
            WriteLog("sqlite_open", rb);

            // ResultBuffer überprüfen
            if (rb != null)
            {
                // TypedValueCollection wraps the buffer so the count and type checks work by
                // index.
                var args = new TypedValueCollection(rb);
                // Parameter prüfen
                if (args.Count == 1 && args[0].IsTypeOf(LispDataType.Text))
                    // Verbindung aufbauen
                    return SQLite.AddToPool(args[0].Value.ToString());
            }
            return false;
        }

        /// <summary>
        /// Werte einer Tabelle einer SQLite-Datenbank holen.
        /// </summary>
        /// <param name="rb">(STRING DB_FILE STRING SELECT)</param>
        /// <returns>Kursorinhalt</returns>
        [LispFunction("sqlite_select")]
        public static ResultBuffer LispSQLiteSelect(ResultBuffer rb)
        {
            WriteLog("sqlite_select", rb);

            ResultBuffer rbRetValue = null;

            if (rb != null)
            {
                var args = rb.AsArray();
                if (args.Length == 2 && args[0].TypeCode == (int) LispDataType.Text &&
                    args[1].TypeCode == (int) LispDataType.Text)
                {
                    var strFile = args[0].Value.ToString();
                    var strSelect = args[1].Value.ToString();
                    var strError = "";
                    // The query text is passed unchanged. The result is converted only when no
                    // error was reported and a result object exists; otherwise rbRetValue stays
                    // null.
                    var dtTable = SQLite.Select(strFile, strSelect, ref strError);
                    if (ShowError("sqlite_select", strFile) && dtTable != null)
                        rbRetValue = dtTable.CreateResultBuffer();
                }
            }
            return rbRetValue;
        }

        /// <summary>
        /// Tabellennamen einer SQLite-Datenbank zurück geben
        /// </summary>
        /// <param name="rb">(STRING DB_FILE)</param>
        /// <returns>ResultBufer mit STRINGS</returns>
        [LispFunction("sqlite_tables")]
        public static ResultBuffer LispSQLiteTables(ResultBuffer rb)
        {
            WriteLog("sqlite_tables", rb);

            if (rb != null)
            {
                var names = rb.AsArray();
                if (names.Length == 1 && names[0].TypeCode == (int) LispDataType.Text)
                {
                    var strFile = names[0].Value.ToString();
                    var strError = "";
                    // The table names become a buffer of strings under the same error gate as
                    // sqlite_fields.
                    var strNames = SQLite.GetTableNames(strFile, ref strError);
                    if (ShowError("sqlite_tables", strFile))
                        return strNames.CreateResultBuffer();
                }
            }

            return null;
        }

        /// <summary>
        /// Änderung von Daten in eine Tabelle der SQLite
        /// </summary>
        /// <param name="rb">
        /// (STRING DB_FILE STRING TABLE_NAME STRING Schlüsselfeld ANY Schlüsselwert (STRING Spalte1 . ANY Wert1) (STRING Spalte2 . ANY Wert2) ...)</param>
        [LispFunction("sqlite_update")]
        public static object LispSQLiteUpdate(ResultBuffer rb)
        {
            WriteLog("sqlite_update", rb);

            if (rb != null)
            {
                var names = rb.AsArray();
                // Four fixed items come first: file, table, key field and key value. The check
                // needs at least three more. One dotted pair such as ("NAME" . "X") adds
                // ListBegin, name, value and DottedPairEnd, giving 8 items.
                if (names.Length > 6 && names[0].TypeCode == (int) LispDataType.Text &&
                    names[1].TypeCode == (int) LispDataType.Text && names[2].TypeCode == (int) LispDataType.Text)
                {
                    var strFile = names[0].Value.ToString();
                    var strTable = names[1].Value.ToString();
                    var strKeyName = names[2].Value.ToString();
                    // The key value is taken as the raw Value of position 3, whatever its type,
                    // and only positions 0 to 2 are type-checked.
                    var objKeyValue = names[3].Value;

                    // The column/value pairs are read from index 4 onward. A null result means
                    // Update is not called and nil is returned.
                    var def = names.GetList(4);
                    var strError = "";
                    if (def != null)
                    {
                        var retValue = SQLite.Update(strFile, strTable, strKeyName, objKeyValue, def, ref strError);
                        if (ShowError("sqlite_update", strFile))
                            return retValue;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Komprimieren einer SQLite-Datenbank
        /// </summary>
        /// <param name="rb">(STRING DB_FILE)</param>
        [LispFunction("sqlite_vacuum")]
        public static bool LispSQLiteVacuum(ResultBuffer rb)
        {
            // retValue is only ever false; success returns true directly from inside the check.
            var retValue = false;

            if (rb != null)
            {
                var names = rb.AsArray();
                if (names.Length == 1 && names.First().TypeCode == (int) LispDataType.Text)
                {
                    var strFile = names.First().Value.ToString();
                    string strError;
                    // Vacuum reports through an out parameter, which is not read; success is
                    // judged by ShowError alone.
                    SQLite.Vacuum(strFile, out strError);
                    if (ShowError("sqlite_vacuum", strFile))
                        return true;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Werte von einer Tabelle oder einem Feld einer Datenbank zurück geben.
        /// </summary>
        /// <param name="rb">(STRING DB_FILE STRING TABLE_NAME)</param>
        [LispFunction("sqlite_values")]
        public static ResultBuffer LispSQLiteValues(ResultBuffer rb)
        {
            WriteLog("sqlite_values", rb);

            ResultBuffer rbRetValue = null;

            if (rb != null)
            {
                var names = rb.AsArray();
                if (names.Length == 2 && names[0].TypeCode == (int) LispDataType.Text &&
                    names[1].TypeCode == (int) LispDataType.Text)
                {
                    var strFile = names[0].Value.ToString();
                    var strTable = names[1].Value.ToString();
                    var strError = "";
                    var objValues = SQLite.Values(strFile, strTable, ref strError);
                    // Nil is returned on an error, a null array or an empty array, so an empty
                    // result and a failed query look the same to Lisp.
                    if (ShowError("sqlite_values", strFile) && objValues != null && objValues.Length != 0)
                        rbRetValue = objValues.CreateResultBuffer();
                }
            }

            return rbRetValue;
        }

        /// <summary>
        /// Rückgabe eines Dateinamens.
        /// </summary>
        /// <param name="rb">(FILTER) oder (TITEL FILTER) oder (TITEL DATEIFILTER FILE) oder (TITEL DATEIFILTER EXTENSIONS)</param>
        /// <param name="doWrite">true - Schreiben; false - Lesen</param>
        /// <returns>Dateiname</returns>
        private static string GetFile(ResultBuffer rb, bool doWrite = false)
        {
            string strFile = null;

            // Defaults used when no usable arguments are given: a generic title, the root of drive
            // C, the filter *.* and the all-files type entry.
            var strTitle = "Datei wählen";
            var strDir = @"C:\";
            var strFilter = "*.*";
            var strType = $"Alle Dateien (*.*)|*.*";
            var strExt = "*";

            string[] strArgs;
            if (rb != null && (strArgs = rb.GetStrings(0)) != null)
            {
                // Empty strings are removed before the count is taken. For example, ("Titel" ""
                // "C:\Daten\plan.dwg") becomes two items and is handled by case 2.
                strArgs = strArgs.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();
                switch (strArgs.Length)
                {
                    case 1:
                        // A single path supplies the directory, and it replaces the filter only
                        // when it has a file-name part. For "C:\Daten\", the directory is C:\Daten
                        // and the filter stays *.*.
                        strDir = Path.GetDirectoryName(strArgs[0]);
                        if (Path.GetFileName(strArgs[0]) != "")
                            strFilter = strArgs[0];
                        break;
                    case 2:
                        strTitle = strArgs[0];
                        strDir = Path.GetDirectoryName(strArgs[1]);
                        strFilter = strArgs[1];
                        // The extension of the second argument builds the type entry.
                        // "C:\Daten\plan.DWG" gives strExt "dwg" and the type "dwg-Dateien
                        // (*.dwg)|*.dwg".
                        strExt = Path.GetExtension(strArgs[1]).TrimStart('.').ToLower();
                        strType = $"{strExt}-Dateien (*.{strExt})|*.{strExt}";
                        break;
                    case 3:
                        strTitle = strArgs[0];
                        strDir = Path.GetDirectoryName(strArgs[1]);
                        strFilter = strArgs[1];
                        // With three items, the third one is used directly as the dialog's type
                        // string.
                        strType = strArgs[2];
                        break;
                    case 4:
                        // With four items, the directory comes from the second item, the file name
                        // or filter from the third, and the type string from the fourth. Counts of
                        // 0 or above 4 keep all defaults.
                        strDir = Path.GetDirectoryName(strArgs[1]);
                        strFilter = strArgs[2];
                        strTitle = strArgs[0];
                        strType = strArgs[3];
                        break;
                }
            }

            // Path.Combine returns the second part unchanged when it is rooted, so a full path
            // given as the filter, as in cases 2 and 3, is passed to the dialog as is.
            if (doWrite)
                strFile = FileBrowser.Save(strTitle, Path.Combine(strDir, strFilter), strType);
            else
                strFile = FileBrowser.Open(strTitle, Path.Combine(strDir, strFilter), strType);

            return strFile;
        }

        /// <summary>
        /// Rückgabe einer Datei für das Lesen
        /// </summary>
        [LispFunction("selratix_getfile_open")]
        public static string LispScGetFileOpen(ResultBuffer rb)
        {
            WriteLog("selratix_getfile_open", rb);
            return GetFile(rb);
        }

        /// <summary>
        /// Rückgabe einer Datei für das Schreiben
        /// </summary>
        [LispFunction("selratix_getfile_write")]
        public static string LispScGetFileWrite(ResultBuffer rb)
        {
            WriteLog("selratix_getfile_write", rb);
            return GetFile(rb, true);
        }

        private static void ProtocolInit()
        {
            // Stores the start time in the shared static _Start. It must run before ProtocolPrint
            // in the same call, or the printed time is measured from an earlier call.
            _Start = DateTime.Now;
        }

        private static void ProtocolPrint(ResultBuffer rb)
        {
            // Prints only when _PrintProtocol is set. The duration is the current time minus
            // _Start, so it covers everything since the last ProtocolInit.
            if (_PrintProtocol)
                Docs.CurrentEd.WriteMessage($"\n - Abfrage ({(rb == null ? "<leer>" : rb.ToString())})\n   Dauer der Abfrage: {DateTime.Now - _Start}\n");
        }

        /// <summary>
        /// Hinzufügen oder Ändern von Datensätzen. Erster Wert als Parameter für das Profil ist optional.
        /// </summary>
        /// <param name="rb">(STRING)</param>
        /// <returns>bool</returns>
        [LispFunction("selratix_objmanager_addorupdate")]
        public static bool LispScObjManagerAddOrUpdate(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_addorupdate", rb);

            ProtocolInit();

            DataRecord dr = null;
            string strProfileID = null;
            if (rb != null)
            {
                var offset = 0;
                var args = rb.AsArray();
                // The profile is optional. A leading text item is taken as the profile ID and the
                // record starts at index 1, as in ("P1" ("NAME" . "x")). Otherwise the active
                // profile is used and the record starts at index 0.
                if (args[0].TypeCode == (int) LispDataType.Text)
                {
                    strProfileID = args[0].Value.ToString();
                    offset = 1;
                }
                else
                    strProfileID = ObjectProfiles.ActiveProfileID;
                // GetRecord builds the record from the given offset; a null record makes the
                // function return false before any database work.
                dr = args.GetRecord(offset);
            }

            if (dr == null)
                return false;

            // When the record has no UNIQUEID key, the profile ID is stored under that key before
            // the call.
            if (!dr.ContainsKey("UNIQUEID"))
                dr.Add("UNIQUEID", strProfileID);

            var retValue = ObjectManager.AppendOrUpdate(strProfileID, dr);
            // ProtocolPrint runs after AppendOrUpdate, so the printed duration includes the
            // database work; early returns print nothing.
            ProtocolPrint(rb);

            return retValue;
        }

        /// <summary>
        /// Löschen von Objekten in der Datenbank über die ID und dem Profil. 
        /// Erster Wert als Parameter für das Profil ist optional.
        /// </summary>
        /// <param name="rb">(STRING)</param>
        [LispFunction("selratix_objmanager_delete")]
        public static bool LispScObjManagerDelete(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_delete", rb);

            ProtocolInit();

            // One item is an ID checked without a profile, and null is passed as the profile.
            if (rb.Count() == 1)
            {
                var id = rb.GetItemValue(0, LispDataType.Text);
                // The && stops before Delete when GetItemValue returns null for the requested text
                // type.
                var retValue = id != null && ObjectManager.Delete(null, id.ToString());
                ProtocolPrint(rb);
                return retValue;
            }

            if (rb.Count() == 2)
            {
                var profile = rb.GetItemValue(0, LispDataType.Text);
                var uniqueId = rb.GetItemValue(1, LispDataType.Text);
                // With a profile and an ID, the profile must exist in ObjectProfiles; the
                // short-circuit means Delete is never called for an unknown profile. Any other
                // argument count returns false without printing the protocol.
                var retValue = profile != null && uniqueId != null && ObjectProfiles.Exists(profile.ToString()) &&
                               ObjectManager.Delete(profile.ToString(), uniqueId.ToString());
                ProtocolPrint(rb);
                return retValue;
            }

            return false;
        }

        [LispFunction("selratix_objmanager_deletecategory")]
        public static bool LispScObjManagerDeleteCategory(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_deletecategory", rb);

            ProtocolInit();

            var args = rb.GetStrings(0);
            // The count of 1 or 2 is checked before empty strings are removed. ("" "Cat")
            // therefore passes, shrinks to one item and deletes category "Cat" in the active
            // profile.
            if (args != null && (args.Length == 1 || args.Length == 2))
            {
                args = args.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();
                string strProfile;
                string strCategory;
                // When every string was empty, nothing is deleted and false is returned.
                if (args.Length == 0)
                    return false;
                if (args.Length == 1)
                {
                    strProfile = ObjectProfiles.ActiveProfileID;
                    strCategory = args[0];
                }
                else
                {
                    strProfile = args[0];
                    strCategory = args[1];
                }

                var retValue = ObjectManager.DeleteCategory(strProfile, strCategory);
                ProtocolPrint(rb);
                return retValue;
            }

            return false;
        }

        /// <summary>
        /// Abfrage, ob ein Datensatz anhand der ID im Profil existiert.
        /// Erster Wert als Parameter für das Profil ist optional.
        /// </summary>
        /// <returns>bool</returns>
        [LispFunction("selratix_objmanager_exists")]
        public static bool LispScObjManagerExists(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_exists", rb);

            ProtocolInit();

            // Same argument rules as selratix_objmanager_delete. One ID checks with a null
            // profile; a profile plus ID requires the profile to exist.
            if (rb.Count() == 1)
            {
                var strValue = rb.GetItemValue(0, LispDataType.Text);
                // Exists is called with a null profile only for a non-null text ID.
                var retValue = strValue != null && ObjectManager.Exists(null, strValue.ToString());
                ProtocolPrint(rb);
                return retValue;
            }

            if (rb.Count() == 2)
            {
                var strProfile = rb.GetItemValue(0, LispDataType.Text);
                var strValue = rb.GetItemValue(1, LispDataType.Text);
                // The profile must exist before Exists is asked, so an unknown profile yields
                // false without a lookup.
                var retValue = strProfile != null && strValue != null && ObjectProfiles.Exists(strProfile.ToString()) &&
                               ObjectManager.Exists(strProfile.ToString(), strValue.ToString());
                ProtocolPrint(rb);
                return retValue;
            }

            return false;
        }

        /// <summary>
        /// Datentyp aller Felder.
        /// </summary>
        /// <returns>List of {Fieldname, Type, MaxLen} </returns>
        [LispFunction("selratix_objmanager_fieldlist")]
        public static ResultBuffer LispScObjManagerFieldList(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_fieldlist", rb);

            ProtocolInit();

            // Answers only when called without arguments; any argument returns nil and prints no
            // protocol.
            if (rb == null)
            {
                // The field information from ObjectManager is converted into a result buffer, one
                // entry per field.
                var retValue = ObjectManager.FieldInfo().CreateResultBuffer();
                ProtocolPrint(rb);
                return retValue;
            }

            return null;
        }

        /// <summary>
        /// Abfrage, welche Felder verfügbar sind.
        /// </summary>
        /// <returns>List of strings</returns>
        [LispFunction("selratix_objmanager_fieldnames")]
        public static ResultBuffer LispScObjManagerFieldNames(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_fieldnames", rb);

            // Without arguments, the field names of ObjectProfiles are returned; unlike the other
            // object-manager functions, this one does no protocol timing.
            if (rb == null)
                return ObjectProfiles.FieldNames.CreateResultBuffer();
            return null;
        }

        #endregion
    }
}
