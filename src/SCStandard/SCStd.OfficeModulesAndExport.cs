/*
 * Static helpers on the shared SCStd class: counting stored objects, reading Office and OpenOffice
 * installs from the registry, reading module and licence state, building date strings, and
 * exporting a profile as a ZIP archive. Most lookups open an SQLite table or registry key, read
 * one value and return an empty string, zero or false when nothing is found, often logging
 * exceptions through WriteSCErrorLog instead of throwing. Licence checks reach a COM licence
 * manager whose ProgID comes from the user setting LICENCE/LICENCEMANAGER_ACTVEXNAME and call its
 * methods by name through reflection. ExportProfile gathers the profile's rows, previews and, with
 * PackAndGo, the block, hatch and line type files into a temporary folder, then zips it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;
using HPGlobal;
using SC.Resources;
using SelveDor;
using SCMANAGER;
using System.Resources;

namespace SCStandard
{
    public partial class SCStd
    {
        /// <summary>
        /// Anzahl der Objekte in SelraTix
        /// </summary>
        /// <returns>Objekt Anzahl</returns>
        public static int GetObjectCount(string Profile)
        {
            // Stays 0 when the count cannot be read, so callers cannot tell an empty profile from
            // a failed query; failures are only visible in the error log.
            int ObjCount = 0;
            try
            {
                using (SQLiteTable m_ConnProfiles = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "PROFILE"))
                using (SQLiteTable m_ConnObjects = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "OBJEKTE"))
                {
                    // "*" means all profiles and skips the PROFILE lookup; any other value is a
                    // profile NAME that must first be turned into its UNIQUEID.
                    string ProfileNr = "*";
                    if (Profile != "*")
                    {
                        // The name is escaped before being embedded in the filter, so a quote in a
                        // profile name cannot end the literal early.
                        DataSet dsProfile = m_ConnProfiles.GetData("UNIQUEID", "NAME='" + EscapeSqlValue(Profile) + "'");
                        if (dsProfile.Tables.Count > 0 && dsProfile.Tables[0].Rows.Count > 0)
                        {
                            // Only the first matching row is used; if no profile has this name,
                            // ProfileNr keeps "*" and the object count below filters on that
                            // literal value.
                            ProfileNr = dsProfile.Tables[0].Rows[0][0].ToString();
                        }
                        // Objects are linked to their profile through the UniqueID column of
                        // OBJEKTE, which holds the profile's UNIQUEID.
                        DataSet ds = m_ConnObjects.GetData("Count(*)", "UniqueID='" + EscapeSqlValue(ProfileNr) + "'");
                        if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            // Count(*) comes back as a single cell; it is converted through its
                            // string form to int.
                            ObjCount = Convert.ToInt32(ds.Tables[0].Rows[0][0].ToString());
                        }
                    }
                    else
                    {
                        // Without a filter every row of OBJEKTE is counted, across all profiles.
                        DataSet ds = m_ConnObjects.GetData("Count(*)");
                        if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            ObjCount = Convert.ToInt32(ds.Tables[0].Rows[0][0].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; the method then returns whatever ObjCount
                // held, normally 0.
                WriteSCErrorLog(ex, "Fehler beim Ermitteln der Objektzahl für Profil " + Profile);
            }
            return ObjCount;
        }

        /// <summary>
        /// Maskiert Hochkommas in einem Wert für einen SQL-Filter.
        /// </summary>
        private static string EscapeSqlValue(string Value)
        {
            // Doubles each single quote so the value can sit inside '...' in a filter, e.g. A'B
            // becomes A''B; null gives an empty string, so the filter compares with ''.
            return Value == null ? string.Empty : Value.Replace("'", "''");
        }

        /// <summary>
        /// Wandelt eine Komma-getrennte Werteliste in maskierte SQL-Literale um.
        /// </summary>
        private static string[] QuoteSqlValueList(string ValueList)
        {
            // Splits on every comma with no regard to quotes, so a value that itself contains a
            // comma is cut into two items.
            return ValueList.Split(',').Select(Item =>
            {
                // Blanks around each item are dropped, so "12, 13" yields the items 12 and 13.
                string Value = Item.Trim();
                // An item already written as a quoted literal is unwrapped and its doubled quotes
                // collapsed first, so it is not quoted twice; e.g. '3''4' becomes 3'4 here.
                if (Value.Length >= 2 && Value.StartsWith("'") && Value.EndsWith("'"))
                {
                    Value = Value.Substring(1, Value.Length - 2).Replace("''", "'");
                }
                // Every item is re-escaped and quoted, so "12,'3''4'" gives '12' and '3''4'; an
                // empty item gives ''.
                return "'" + EscapeSqlValue(Value) + "'";
            }).ToArray();
        }

        /// <summary>
        /// Prüft, ob OpenOffice installiert ist.
        /// </summary>
        public static bool IsOpenOfficeInstalled()
        {
            // Installed means the registry lookup produced a non-empty path; any exception from
            // that lookup is not caught here.
            return (GetOpenOfficeExeName().Length > 0);
        }

        /// <summary>
        /// Ermittelt den OpenOffice Exe-Dateinamen mit Pfad vom Registrierungsschlüssel com.sun.Star.Servicemanager
        /// </summary>
        /// <returns>OpenOffice (soffice.exe) - String</returns>
        public static string GetOpenOfficeExeName()
        {
            // Empty is returned when the service manager ProgID or its LocalServer32 key is not
            // registered.
            string Filename = string.Empty;

            // The default value of this key is the CLSID of the registered service manager, used
            // to find the server's command line.
            using (RegistryKey ShellKey = Registry.ClassesRoot.OpenSubKey("com.sun.Star.Servicemanager\\CLSID", false))
            {
                if (ShellKey != null)
                {
                    // The CLSID string is read from the key's default (unnamed) value.
                    string ValueName = (string)ShellKey.GetValue("");

                    // LocalServer32 holds the command line used to start the COM server, which may
                    // carry quotes or arguments after the executable.
                    RegistryKey SubKey = Registry.ClassesRoot.OpenSubKey("CLSID\\" + ValueName + "\\LocalServer32", false);

                    // 32-Bit - Registry?
                    if (SubKey == null)
                    {
                        // Falls back to the WOW6432Node view when the CLSID is only registered
                        // there.
                        SubKey = Registry.ClassesRoot.OpenSubKey("WOW6432Node\\CLSID\\" + ValueName + "\\LocalServer32", false);
                    }

                    if (SubKey != null)
                    {
                        // The default value is the full command line of the server.
                        Filename = (string)SubKey.GetValue("");
                        string SOFFICE_EXE = "soffice.exe";
                        // Cuts everything after the first "soffice.exe", dropping trailing
                        // switches; text before it is kept as it stands.
                        Filename = Filename.Substring(0, Filename.IndexOf(SOFFICE_EXE) + SOFFICE_EXE.Length);
                    }
                }
            }
            // Holds either the trimmed command line or an empty string.
            return Filename;
        }

        /// <summary>
        /// Ermittelt die Excel-Version vom Registrierungsschlüssel CurVer
        /// </summary>
        /// <returns>Excel-Version - String als Integer, wie 5,7,8,9,...</returns>
        public static string GetExcelVersion()
        {
            // Thin wrapper; see GetOfficeVersion for how the number is taken from CurVer.
            return GetOfficeVersion("EXCEL");
        }

        /// <summary>
        /// Ermittelt die Word-Version vom Registrierungsschlüssel CurVer
        /// </summary>
        /// <returns>Word-Version - String als Integer, wie 5,7,8,9,...</returns>
        public static string GetWordVersion()
        {
            // Same lookup as GetExcelVersion with the WORD prefix.
            return GetOfficeVersion("WORD");
        }

        /// <summary>
        /// Ermittelt die Excel- bzw. Word-Version vom Registrierungsschlüssel CurVer
        /// </summary>
        /// <param name="OfficeProduct">EXCEL bzw. WORD</param>
        /// <returns>Excel- bzw. Word-Version - String als Integer, wie 5,7,8,9,...</returns>
        private static string GetOfficeVersion(string OfficeProduct)
        {
            // Remains empty when the CurVer key is absent, has no dot, or an error occurs.
            string Version = string.Empty;
            try
            {
                // The CurVer default value names the current versioned ProgID of the product.
                RegistryKey ShellKey = Registry.ClassesRoot.OpenSubKey(OfficeProduct + ".Application\\CurVer");
                if (ShellKey != null)
                {
                    // The default value of CurVer is read; a null result is handled below.
                    Version = (string)ShellKey.GetValue("");
                    // Only a value with a dot after its first character has a version suffix; e.g.
                    // Excel.Application.16 passes.
                    if (Version != null && Version.LastIndexOf(".") > 0)
                    {
                        // Keeps the text after the last dot, so Excel.Application.16 yields "16".
                        Version = Version.Substring(Version.LastIndexOf(".") + 1);
                    }
                    else
                    {
                        // A value without a usable dot counts as no version, which makes
                        // IsOfficeInstalled report false.
                        Version = string.Empty;
                    }
                }
            }
            catch { }

            // Returned as a string, not parsed, so callers compare it as text, e.g. against the
            // VERSION column in GetOfficeName.
            return Version;
        }

        /// <summary>
        /// Prüft, ob Excel installiert ist.
        /// </summary>
        public static bool IsExcelInstalled()
        {
            // Delegates to the shared product switch.
            return IsOfficeInstalled("EXCEL");
        }

        /// <summary>
        /// Prüft, ob Word installiert ist.
        /// </summary>
        public static bool IsWordInstalled()
        {
            // Delegates to the shared product switch.
            return IsOfficeInstalled("WORD");
        }

        /// <summary>
        /// Prüft, ob das angegebene MS Office-Produkt installiert ist.
        /// </summary>
        private static bool IsOfficeInstalled(string OfficeProduct)
        {
            // The product names must be upper case exactly as used by the two wrappers; any other
            // spelling returns false.
            switch (OfficeProduct)
            {
                case "EXCEL":
                    // An installed product is one whose CurVer value yields a non-empty version.
                    return (SCStd.GetExcelVersion() != string.Empty);

                case "WORD":
                    return (SCStd.GetWordVersion() != string.Empty);

                default:
                    // Unknown products are treated as not installed rather than raising an error.
                    return false;
            }
        }

        /// <summary>
        ///Excel-Beschreibung anhand der Version in "SCSys" / choose office product version from database
        /// </summary>
        /// <returns>Excel-Beschreibung</returns>
        public static string GetExcelName()
        {
            // The registry is read twice, once for the check and once for the version passed on.
            if (IsExcelInstalled())
            {
                // Looks up the description stored for the detected version in SCSys.db.
                return GetOfficeName("EXCEL", GetExcelVersion());
            }
            else
            {
                // An empty name signals that Excel was not found.
                return "";
            }
        }

        /// <summary>
        /// Office Text mit Version aus der Datenbank ermitteln
        /// </summary>
        /// <param name="OfficeProduct">EXCEL bzw. WORD</param>
        /// <param name="OfficeVersionFromRegistry"> Version aus der Registry</param>
        /// <returns>Anwendungstext</returns>
        public static string GetOfficeName(string OfficeProduct, string OfficeVersionFromRegistry)
        {
            // Stays empty when SCSys.db is missing or holds no row for the product and version.
            string ReturnVal = string.Empty;
            // SCSys.db in the DBK directory holds the OFFICE table mapping product and version to
            // a description.
            string DBFile = Path.Combine(GetDBKDir(), "SCSys.db");

            if (File.Exists(DBFile))
            {
                // The path is passed through SQLiteChkUNCFileName before being placed in the
                // connection string.
                DBFile = SQLiteChkUNCFileName(DBFile);

                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + DBFile))
                {
                    conn.Open();
                    // Only an open connection is queried; otherwise the empty result is returned.
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            // The name is compared upper-cased on both sides, so the table may
                            // store it in any case; the version must match exactly.
                            cmd.CommandText = "select DESCRIPTION from OFFICE where UPPER(NAME)=@Name and VERSION=@Version";
                            cmd.Parameters.AddWithValue("@Name", OfficeProduct.ToUpper());
                            // A null version is sent as an empty string, which matches only a row
                            // with an empty VERSION.
                            cmd.Parameters.AddWithValue("@Version", OfficeVersionFromRegistry ?? string.Empty);

                            using (SQLiteDataReader rd = cmd.ExecuteReader())
                            {
                                // Only the first matching row is read; further duplicates are
                                // ignored.
                                if (rd.HasRows)
                                {
                                    rd.Read();
                                    // The cast assumes DESCRIPTION holds text; a NULL there would
                                    // make the cast throw, and this method has no catch.
                                    ReturnVal = (string)rd["DESCRIPTION"];
                                }
                                // Close calls are explicit even though the using blocks would also
                                // release the reader and connection.
                                rd.Close();
                            }
                            conn.Close();
                        }
                    }
                }
            }

            // The description, or an empty string when nothing matched.
            return ReturnVal;
        }


        /// <summary>
        /// Allgemeine KomponentenListe für Erweiterung ermitteln
        /// </summary>
        /// <returns> Liste</returns>
        public static List<KeyValuePair<string, string>> GetModuleList()
        {
            // Each entry pairs the module NAME (Key) with its SHORTNAME (Value).
            var ModuleList = new List<KeyValuePair<string, string>>();

            try
            {
                // Reads the MODULES table from SCSys.db, ordered by the POS column so callers see
                // the configured order.
                using (SQLiteTable SCModules = new SQLiteTable(Path.Combine(GetDBKDir(), "SCSys.db"), "MODULES"))
                using (DataTable dt = SCModules.GetDataTable("NAME,SHORTNAME", "", "POS"))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The string casts need NAME and SHORTNAME to be non-NULL; a NULL value
                        // throws and ends the list at that row.
                        ModuleList.Add(new KeyValuePair<string, string>((string)dr["NAME"], (string)dr["SHORTNAME"]));
                    }
                }
            }
            catch (Exception error)
            {
                // After logging, the rows added so far are still returned, possibly none.
                WriteSCErrorLog(error, "Fehler beim Ermitteln der Modulliste");
            }
            // CheckUserLicenses and ResetUserLicenses both walk this list by its keys.
            return ModuleList;
        }

        /// <summary>
        /// Ermittelt über den Lizenzmanager das vorhandene Package, dessen Module alle lizenziert sind.
        /// </summary>
        /// <returns>Name des Packages oder Leerstring</returns>
        public static string GetInstalledPackage()
        {
            // Stays empty if the ProgID is not registered or no package has all of its modules
            // licensed.
            string package = string.Empty;

            // The licence manager is a COM object whose ProgID is configured per user, so every
            // call depends on that setting.
            string progID = SCStd.GetUserSettingAsString("LICENCE", "LICENCEMANAGER_ACTVEXNAME");
            // An unknown ProgID yields null and the method returns the empty package name.
            Type type = Type.GetTypeFromProgID(progID);
            if (type != null)
            {
                object obj = Activator.CreateInstance(type);
                if (obj != null)
                {
                    object[] parameters = null;
                    // Packages come back as one '#'-separated string, split below into single
                    // package names.
                    string result = obj.GetType().InvokeMember("GetPackagesasString", BindingFlags.InvokeMethod, null, obj, parameters).ToString();
                    string[] packages = result.Split('#');
                    foreach (string pack in packages)
                    {
                        // Module ermitteln
                        parameters = new object[] { pack };
                        // For each package its module codes are fetched, again as a '#'-separated
                        // string.
                        string modules = obj.GetType().InvokeMember("GetModulesForPackageAsString", BindingFlags.InvokeMethod, null, obj, parameters).ToString();
                        string[] mcodes = modules.Split('#');
                        string mc = string.Empty;
                        // Rebuilds the module list with a trailing '#', removed again after the
                        // loop, so the string passed on keeps the '#' separator form.
                        foreach (string mcode in mcodes)
                        {
                            mc = mc + mcode + "#";
                        }
                        // Drops the final '#'; for codes A#B the result is again A#B.
                        mc = mc.Substring(0, mc.Length - 1);

                        // weisst die Lizenzen mit den aktuellen Lizenzschlüsseln den Permissions/Authorisationen zu (z.B. SelraTix darf 2D/3D/GIS)
                        parameters = new object[] { mc };
                        // The reply is a string of licence flags for the given modules; a '0'
                        // character anywhere marks one that is not licensed.
                        string licenses = obj.GetType().InvokeMember("IsLicensedModuleListasString", BindingFlags.InvokeMethod, null, obj, parameters).ToString();
                        // Packages are checked in order and each fully licensed one overwrites the
                        // previous, so the last fully licensed package wins.
                        if (!licenses.Contains("0"))
                        {
                            package = pack;
                        }
                    }
                }
            }

            // The chosen package name, or an empty string.
            return package;
        }

        /// <summary>
        /// Prüft für das angegebene Modul (SCManager), ob der Kunde eine gültige Lizenz hat.
        /// </summary>
        /// <param name="ModuleName"></param>
        public static bool IsLicensedModule(string ModuleName)
        {
            // Defaults to false when the licence manager cannot be created.
            bool LicensedModule = false;

            object obj = null;
            // Each call creates a fresh COM instance, so checking many modules creates many
            // instances.
            string progID = SCStd.GetUserSettingAsString("LICENCE", "LICENCEMANAGER_ACTVEXNAME");
            // An unregistered ProgID yields null and the module is reported as unlicensed.
            Type type = Type.GetTypeFromProgID(progID);
            if (type != null)
            {
                obj = Activator.CreateInstance(type);
                // The Type reference is not needed after the instance exists.
                type = null;
            }

            if (obj != null)
            {
                object[] parameters = new object[] { ModuleName };
                // Only a reply that converts to exactly 1 counts as licensed; a reply that is not
                // a number throws, and this method does not catch it.
                LicensedModule = Convert.ToInt16(obj.GetType().InvokeMember("Is_Licensed_Module", BindingFlags.InvokeMethod, null, obj, parameters).ToString()) == 1;
            }

            return LicensedModule;
        }

        /// <summary>
        /// Prüft für alle Module in Tabelle MODULES, ob der Kunde eine gültige Lizenz hat und schreibt diesen Wert in die Tabelle LICENCE der SCUsers.
        /// </summary>
        public static void CheckUserLicenses()
        {
            // One try wraps the whole loop, so an exception for one module stops the loop and
            // later modules keep their stored values.
            try
            {
                // SQL-Datei Lizenzen
                List<KeyValuePair<string, string>> ModuleList = SCStd.GetModuleList();
                // Walks the modules in POS order as delivered by GetModuleList.
                foreach (KeyValuePair<string, string> kvp in ModuleList)
                {
                    // The module NAME is passed to the licence manager and also used as the
                    // setting name.
                    string ModuleName = kvp.Key;
                    // Ist Modul lizenziert
                    if (SCStd.IsLicensedModule(ModuleName))
                    {
                        // Setting names are stored upper case, so later reads must use the
                        // upper-case module name.
                        SCStd.SetUserSetting("LICENCE", ModuleName.ToUpper(), 1);
                    }
                    else
                    {
                        // Unlicensed modules are written explicitly as 0, overwriting any earlier
                        // 1.
                        SCStd.SetUserSetting("LICENCE", ModuleName.ToUpper(), 0);
                    }
                }
            }
            catch (Exception error)
            {
                // Logged and swallowed; callers get no signal that some licences were not written.
                WriteSCErrorLog(error, "Fehler beim Schreiben der Modullizenzen in SCUsers");
            }
        }

        /// <summary>
        /// Setzt alle Wert der möglichen Module auf 0
        /// </summary>
        public static void ResetUserLicenses()
        {
            // Needs no licence manager, so it also works when the COM component is missing.
            try
            {
                // Uses the same module list as CheckUserLicenses, so both touch the same set of
                // settings.
                List<KeyValuePair<string, string>> ModuleList = SCStd.GetModuleList();
                foreach (KeyValuePair<string, string> kvp in ModuleList)
                {
                    // Only the key (module NAME) is used; the short name is ignored.
                    string ModuleName = kvp.Key;
                    // Every listed module is set to 0, upper-cased like in CheckUserLicenses.
                    SCStd.SetUserSetting("LICENCE", ModuleName.ToUpper(), 0);
                }
            }
            catch (Exception error)
            {
                // Logged and swallowed like the other licence writers.
                WriteSCErrorLog(error, "Fehler beim Zurücksetzen der Benutzerlizenzen");
            }
        }

        /// <summary>
        /// Sollte der Standardbrowser 32 Bit Icon ermittelt werden.
        /// </summary>
        public static Image BrowserIcon()
        {
            // Determine must run before ErrorMessage and Bitmap are read, since both are read from
            // DefaultSystemBrowser right after this call.
            DefaultSystemBrowser.Determine();
            // A null ErrorMessage is the only success signal checked here.
            if (DefaultSystemBrowser.ErrorMessage == null)
            {
                // The icon of the detected default browser.
                return DefaultSystemBrowser.Bitmap;
            }
            else
            {
                // On any detection error a generic web icon from the resources is used instead.
                return (Image)GetResource("web_32x32");
            }
        }

        /// <summary>
        /// Prüft, ob eine SelraTix- bzw. BetonCAD-Version installiert ist.
        /// </summary>
        public static bool IsSCVersionInstalled(int Version)
        {
            // Installed means the version's registry key exists and names a DataDir folder that
            // exists on disk.
            bool VersionInstalled = false;
            string RegPath;
            // Versions above 23 are read from the regular Software path, 23 and below from
            // WoW6432Node; e.g. 24 uses Software\braraVia\SelraTix\SelraTix24.
            if (Version > 23)
            {
                RegPath = @"Software\braraVia\SelraTix\SelraTix" + Version.ToString();
            }
            else
            {
                RegPath = @"Software\WoW6432Node\braraVia\SelraTix\SelraTix" + Version.ToString();
            }

            // Opened read-only under HKEY_LOCAL_MACHINE.
            RegistryKey SubKey = Registry.LocalMachine.OpenSubKey(RegPath, false);

            if (SubKey != null)
            {
                // DataDir is the value that proves a usable install; a key without it counts as
                // not installed.
                string DataDir = (string)SubKey.GetValue("DataDir");
                if (DataDir != null)
                {
                    // An empty DataDir or one pointing to a deleted folder also gives false.
                    VersionInstalled = ((DataDir.Length > 0) && System.IO.Directory.Exists(DataDir));
                }
            }

            return VersionInstalled;
        }

        /// <summary>
        /// Erzeugt einen DateTime-String im Format YYYY-MM-DD HH:MM:SS aus einem Datum(DD.MM.YY) und einer Zeit(HH:MM:SS)
        /// </summary>
        /// <param name="Date"></param>
        /// <param name="Time"></param>
        /// <returns>Datetime als String im Format YYYY-MM-DD HH:MM:SS</returns>
        public static string MakeDateTimeString(string Date, string Time)
        {
            // Any parsing error, e.g. a date with no dots, is caught and turns the result into an
            // empty string.
            try
            {
                // Nulls are treated as unset values, which produce blank fields below.
                if (Date == null) Date = "";
                if (Time == null) Time = "";

                // erst mal eventuelle Blanks entfernen
                Date = Date.Replace(" ", "");
                // Blanks are removed first so "1. 2. 24" parses like "1.2.24".
                Time = Time.Replace(" ", "");

                // The first and last dot split the date into day, month and year.
                int P = Date.IndexOf(".");
                int P2 = Date.LastIndexOf(".");
                string D, M, Y;
                // Fewer than five characters counts as no date; the fields are filled with spaces
                // of the same width so the layout stays fixed.
                if (Date.Length < 5)
                {
                    // Datum ungueltig oder nicht gesetzt
                    Y = "    ";
                    M = "  ";
                    D = "  ";
                }
                else
                {
                    // The year is the text after the last dot; a two-digit year gets "20" in
                    // front, e.g. 24 becomes 2024, while 2024 is kept.
                    Y = Date.Substring(P2 + 1).PadLeft(2, '0');
                    if (Y.Length == 2)
                    {
                        Y = "20" + Y;
                    }
                    // Month lies between the two dots, day before the first; each is padded to two
                    // digits, so "1.2.24" gives D=01, M=02, Y=2024.
                    M = Date.Substring(P + 1, P2 - P - 1).PadLeft(2, '0');
                    D = Date.Substring(0, P).PadLeft(2, '0');
                }

                // The first and last colon split the time into hour, minute and second.
                P = Time.IndexOf(":");
                P2 = Time.LastIndexOf(":");
                string H, Min, S;
                // Fewer than six characters counts as no time, so "9:05" leaves the time blank.
                if (Time.Length < 6)
                {
                    // Zeit ungueltig oder nicht gesetzt
                    S = "  ";
                    Min = "  ";
                    H = "  ";
                }
                else
                {
                    // Each part is padded to two digits; "9:05:3" gives H=09, Min=05, S=03.
                    S = Time.Substring(P2 + 1).PadLeft(2, '0');
                    Min = Time.Substring(P + 1, P2 - P - 1).PadLeft(2, '0');
                    H = Time.Substring(0, P).PadLeft(2, '0');
                }

                // E.g. "1.2.24" and "9:05:3" yield "2024-02-01 09:05:03"; unset parts keep their
                // width as spaces.
                return Y + "-" + M + "-" + D + " " + H + ":" + Min + ":" + S;
            }
            catch (Exception ex)
            {
                // Both inputs are written to the log to show which value failed to parse.
                SCStd.WriteSCErrorLog(ex, "Fehler bei der Erzeugung eines DateTimeStrings (Date: " + Date + ",Time: " + Time);
                return "";
            }
        }

        

        /// <summary>
        /// Exportiert ein Profil mit den zugehörigen Objekten in die angegebene Datei (Endung wird nicht geändert und muss in ExcportFullFileName enthalten sein)
        /// </summary>
        /// <param name="UniqueID">ID des Profils</param>
        /// <param name="ExportFullFileName">vollständiger Dateiname</param>
        /// <param name="PackAndGo">Objektexport mit HP-Ressourcen</param>
        /// <returns>True, wenn OK, sonst False</returns>
        public static bool ExportProfile(string UniqueID, string ExportFullFileName, bool PackAndGo)
        {
            // Exports all objects of the profile by passing an empty code list.
            return SCStd.ExportProfile(UniqueID, ExportFullFileName, PackAndGo, "");
        }


        /// <summary>
        /// Exportiert ein Profil mit den zugehörigen Objekten in die angegebene Datei (Endung wird nicht geändert und muss in ExportFullFileName enthalten sein)
        /// </summary>
        /// <param name="UniqueID">ID des Profils</param>
        /// <param name="ExportFullFileName">vollständiger Dateiname</param>
        /// <param name="PackAndGo">Objektexport mit HP-Ressourcen</param>
        /// <param name="ExportCodes">Komma-getrennte CodeNr Liste</param>
        /// <returns>True, wenn OK, sonst False</returns>
        public static bool ExportProfile(string UniqueID, string ExportFullFileName, bool PackAndGo, string ExportCodes)
        {
            // Stays false when no temporary folder could be made or any step throws.
            bool ExportOK = false;

            // All export files are first gathered in this folder, which is zipped as a whole and
            // deleted afterwards.
            string TmpDir = SCStd.CreateTmpDir();
            // An empty path means no folder; the method then returns false without logging.
            if (TmpDir.Length > 0)
            {
                try
                {
                    using (SQLiteTable SCObjects = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "OBJEKTE"))
                    {
                        // Selects only the objects that belong to the given profile ID.
                        string Filter = "UNIQUEID='" + EscapeSqlValue(UniqueID) + "'";
                        // Without a code list the objects are sorted by their code.
                        string OrderBy = "CODE_NR";
                        // ExportCodes must not be null; a null value throws here and the outer
                        // catch reports a failed export.
                        if (ExportCodes.Length > 0)
                        {
                            string[] QuotedCodes = QuoteSqlValueList(ExportCodes);
                            // Restricts the export to the listed codes, each quoted and escaped by
                            // QuoteSqlValueList.
                            Filter += " AND CODE_NR in (" + string.Join(",", QuotedCodes) + ")";
                            // Sorts rows in list order: for codes 5,3 the clause is CODE_NR='5'
                            // DESC,CODE_NR='3' DESC, so rows matching the first code come first.
                            OrderBy = "CODE_NR=" + string.Join(" DESC,CODE_NR=", QuotedCodes) + " DESC";
                        }
                        DataSet ds = SCObjects.GetData("*", Filter, OrderBy);
                        // The object rows are written as XML, the first entry of the archive.
                        ds.Tables[0].WriteXml(Path.Combine(TmpDir, "OED_OBJECTS.XML"));

                        // OED_ID.TXT erstellen
                        using (StreamWriter SW = new StreamWriter(Path.Combine(TmpDir, "OED_ID.TXT")))
                        {
                            // OED_ID.TXT holds only the profile ID.
                            SW.WriteLine(UniqueID);
                        }

                        // OED_INFO.TXT erstellen
                        using (StreamWriter SW = new StreamWriter(Path.Combine(TmpDir, "OED_INFO.TXT")))
                        {
                            // OED_INFO.TXT is written with the five keys and no values.
                            SW.WriteLine("LEG1=");
                            SW.WriteLine("LEG2=");
                            SW.WriteLine("WERT1=");
                            SW.WriteLine("WERT2=");
                            SW.WriteLine("WERT3=");
                        }

                        // OED_PREVIEW.TXT erstellen
                        using (StreamWriter SW = new StreamWriter(Path.Combine(TmpDir, "OED_PREVIEW.TXT")))
                        {
                            List<string> PreviewFiles = new List<string>();
                            // Previews are looked up in GFK\PREVIEWS\<UniqueID> under the data
                            // directory, with the PREVIEW column plus .DWG as the file name.
                            string PreviewDir = Path.Combine(SCStd.GetDataDir(), "GFK\\PREVIEWS", UniqueID);
                            foreach (DataRow dr in ds.Tables[0].Rows)
                            {
                                // Preview files are taken from the profile's own folder under
                                // GFK\PREVIEWS, each once. Rows whose preview does not exist are
                                // skipped without notice.
                                string PreviewFile = Path.Combine(PreviewDir, (string)dr["PREVIEW"] + ".DWG");
                                // The list check keeps a preview shared by several rows from being
                                // copied twice.
                                if (File.Exists(PreviewFile) && !PreviewFiles.Contains(PreviewFile))
                                {
                                    PreviewFiles.Add(PreviewFile);
                                }
                            }

                            foreach (string FullFilename in PreviewFiles)
                            {
                                string Filename = Path.GetFileName(FullFilename);
                                // Each preview is copied into the archive folder and listed by
                                // file name in OED_PREVIEW.TXT.
                                File.Copy(FullFilename, Path.Combine(TmpDir, Filename));
                                SW.WriteLine(Filename);
                            }
                        }

                        // nur wenn ZIP-Datei inkl. allen benötigten Files zu packen ist ...
                        if (PackAndGo)
                        {
                            // Each of these settings is a comma-separated list of column names in
                            // OBJEKTE that hold hatch, line type and block names.
                            string KeySchraffur = SCStd.GetUserSettingAsString("FELDER", "SCHRAFFURMUSTER");
                            string KeyLinienTypen = SCStd.GetUserSettingAsString("FELDER", "LINIENTYPEN");
                            string KeyBloecke = SCStd.GetUserSettingAsString("FELDER", "BLOECKE");

                            // The setting texts are placed as column names in the query, so each
                            // must name existing columns or the query fails.
                            DataTable dt = SCObjects.GetDataTable("CODE_NR," + KeySchraffur + "," + KeyLinienTypen + "," + KeyBloecke, Filter, "CODE_NR");

                            // The three list files are written alongside the copied resources and
                            // name every file added to the archive.
                            StreamWriter SW_OED_BLOCKS = new StreamWriter(Path.Combine(TmpDir, "OED_BLOCKS.TXT"));     // OED_BLOCKS.TXT
                            StreamWriter SW_OED_HATCHES = new StreamWriter(Path.Combine(TmpDir, "OED_HATCHES.TXT"));   // OED_HATCHES.TXT
                            StreamWriter SW_OED_LINETYPES = new StreamWriter(Path.Combine(TmpDir, "OED_LINETYPES.TXT")); // OED_LINETYPES.TXT

                            // The same column lists are split again to read each named column per
                            // row.
                            string[] HatchKeys = KeySchraffur.Split(',');
                            string[] LineTypeKeys = KeyLinienTypen.Split(',');
                            string[] BlockKeys = KeyBloecke.Split(',');

                            // Liste aller möglichen Hatch- und LineType-Files
                            List<string> HatchFiles = SCHatch.GetHatchFiles();
                            List<SCHatch> Hatches = new List<SCHatch>();
                            foreach (string HatchFile in HatchFiles)
                            {
                                List<SCHatch> HAT = SCHatch.GetHatchesFromFile(HatchFile);
                                foreach (SCHatch Hatch in HAT)
                                {
                                    Hatches.Add(Hatch);
                                }
                            }
                            // Line type definitions are loaded the same way.
                            List<string> LineTypeFiles = SCLineType.GetLineTypeFiles();
                            List<SCLineType> LineTypes = new List<SCLineType>();
                            foreach (string LineTypeFile in LineTypeFiles)
                            {
                                List<SCLineType> LTP = SCLineType.GetLineTypesFromFile(LineTypeFile);
                                foreach (SCLineType LinType in LTP)
                                {
                                    LineTypes.Add(LinType);
                                }
                            }

                            // jetzt pro Zeile wird der Key für Hatch, Blöcke und LineType bearbeitet
                            foreach (DataRow dr in dt.Rows)
                            {
                                // Blöcke
                                foreach (string BlockKey in BlockKeys)
                                {
                                    // The cast expects text; a NULL in a block column throws and
                                    // ends the export.
                                    string ValBlock = (string)dr[BlockKey];
                                    if (ValBlock.Length > 0)
                                    {
                                        // Block names are stored without extension; the file is
                                        // the name plus .DWG.
                                        ValBlock = ValBlock + ".DWG";
                                        // An empty support path means the block file was not
                                        // found, and the block is skipped.
                                        string SupPath = SCStd.GetSupportPathForFile(ValBlock);
                                        // Checking the target file keeps a block used by many rows
                                        // to one copy and one list entry.
                                        if (SupPath.Length > 0 && !File.Exists(Path.Combine(TmpDir, ValBlock)))
                                        {
                                            File.Copy(Path.Combine(SupPath, ValBlock), Path.Combine(TmpDir, ValBlock));
                                            SW_OED_BLOCKS.WriteLine(ValBlock);
                                        }
                                    }
                                }

                                // Hatch
                                foreach (string HatchKey in HatchKeys)
                                {
                                    // Hatch columns may hold more than the name; only the part
                                    // before the first comma is used.
                                    string HatchName = (string)dr[HatchKey];
                                    if (HatchName.Length > 0)
                                    {
                                        // sollte b auch enthalten sein ...
                                        if (HatchName.IndexOf(",") > 0)
                                        {
                                            // E.g. "ANSI31,2" becomes "ANSI31"; a value starting
                                            // with a comma is left as it is.
                                            HatchName = HatchName.Substring(0, HatchName.IndexOf(","));
                                        }
                                        // Names are compared upper-cased, so the match ignores
                                        // case.
                                        HatchName = HatchName.ToUpper();

                                        // wenn Name im Feld enthalten, dann Datei in Tmp kopieren
                                        SCHatch Hatch = Hatches.Find(SCHatch => SCHatch.Name.ToUpper() == HatchName);
                                        if (Hatch != null)
                                        {
                                            string FullFilename = Hatch.FileName;
                                            string Filename = Path.GetFileName(FullFilename);
                                            // A hatch file already in the folder is neither copied
                                            // nor listed again, even if it holds many used
                                            // patterns.
                                            if (FullFilename.Length > 0 && !File.Exists(Path.Combine(TmpDir, Filename)))
                                            {
                                                System.IO.File.Copy(FullFilename, Path.Combine(TmpDir, Filename));
                                                SW_OED_HATCHES.WriteLine(Filename);
                                            }
                                        }
                                    }
                                }

                                // LinienTypen
                                foreach (string LineTypeKey in LineTypeKeys)
                                {
                                    // Line type columns are read like block columns and must hold
                                    // text.
                                    string LineType = (string)dr[LineTypeKey];
                                    if (LineType.Length > 0)
                                    {
                                        // Compared upper-cased, as with hatches.
                                        LineType = LineType.ToUpper();

                                        SCLineType LNT = LineTypes.Find(SCLTP => SCLTP.Name.ToUpper() == LineType);
                                        if (LNT != null)
                                        {
                                            string FullFilename = LNT.FileName;
                                            // The file name is upper-cased, so the copy in the
                                            // archive and its list entry use upper-case names.
                                            string Filename = Path.GetFileName(FullFilename).ToUpper();

                                            // die Standardlinientypen werden nicht mit geschickt
                                            if (Filename != "ACAD.LIN"
                                                && Filename != "ACADISO.LIN"
                                                && Filename != "DEFAULT.LIN"
                                                && Filename != "ISO.LIN")
                                            {
                                                // A file is copied and listed only once, however
                                                // many rows use its line types.
                                                if (FullFilename.Length > 0 && !File.Exists(Path.Combine(TmpDir, Filename)))
                                                {
                                                    System.IO.File.Copy(FullFilename, Path.Combine(TmpDir, Filename));
                                                    SW_OED_LINETYPES.WriteLine(Filename);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The list files must be closed before zipping, or their content may
                            // not be written yet.
                            SW_OED_BLOCKS.Close();
                            SW_OED_HATCHES.Close();
                            SW_OED_LINETYPES.Close();

                            SW_OED_BLOCKS.Dispose();
                            SW_OED_HATCHES.Dispose();
                            SW_OED_LINETYPES.Dispose();
                            // The helper table is freed before the archive is built.
                            dt.Dispose();
                            dt = null;
                        }

                        // An existing target file is replaced; CreateFromDirectory would fail if
                        // it already existed.
                        if (System.IO.File.Exists(ExportFullFileName))
                        {
                            File.Delete(ExportFullFileName);
                        }
                        // The archive holds the folder's files at its root, with no folder entry
                        // for TmpDir itself.
                        System.IO.Compression.ZipFile.CreateFromDirectory(TmpDir, ExportFullFileName);
                        // Success is judged only by the archive existing afterwards.
                        ExportOK = File.Exists(ExportFullFileName);
                        try
                        {
                            // Deletes the temporary folder with all copied files.
                            Directory.Delete(TmpDir, true);
                        }
                        catch (Exception ex)
                        {
                            // A failure to delete the folder also reports the export as failed,
                            // even though the archive was written.
                            ExportOK = false;
                            SCStd.WriteSCErrorLog(ex, "Fehler beim Löschen des TMP-Verzeichnisses " + TmpDir);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any earlier error, including a missing column or file copy failure, ends the
                    // export as failed; the temporary folder is then left in place.
                    ExportOK = false;
                    SCStd.WriteSCErrorLog(ex, "Fehler beim Objektexport");
                }
            }

            if (ExportOK)
            {
                // Shows a confirmation only on success; failures are shown to no one and appear
                // only in the log.
                MessageBox.Show("Ich habe die Daten in die Datei " + ExportFullFileName + " exportiert.", "Objektexport", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            // True only when the archive exists and the temporary folder was removed.
            return ExportOK;
        }

        /// <summary>
        /// Prüft ob die Signothek beim Start aufgerufen wird ausgeführt wird
        /// </summary>
        /// <returns>true = Ausführung</returns>
        public static bool CheckSignothekAtStartup(int RegValue)
        {
            // True means the registry value was written, not that the Signothek will run.
            bool ReturnVal = false;
            try
            {
                // The key path includes the version from the user setting ALLGEMEIN/VERSION, so
                // each version keeps its own setting.
                string ExtrasKeyPath = @"Software\braraVia\SelraTix\SelraTix" + GetUserSettingAsString("ALLGEMEIN", "VERSION") + @"\Extras";
                // Opened writable under HKEY_CURRENT_USER; created below when absent.
                RegistryKey ExtrasKey = Registry.CurrentUser.OpenSubKey(ExtrasKeyPath, true);
                if (ExtrasKey == null)
                {
                    ExtrasKey = Registry.CurrentUser.CreateSubKey(ExtrasKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                if (ExtrasKey != null)
                {
                    // RegValue is stored as given in CallSignothekAtStart.
                    ExtrasKey.SetValue("CallSignothekAtStart", RegValue);
                    ExtrasKey.Close();
                    // Set only after the write, so a thrown error leaves false.
                    ReturnVal = true;
                }
            }
            catch (Exception ex)
            {
                // Registry errors are logged and reported as false.
                SCStd.WriteSCErrorLog(ex, "Fehler beim Erzeugen des RegKeys CallSignothekAtStart");
            }
            return ReturnVal;
        }

        /// <summary>
        /// Project User Dir from old Version
        /// </summary>
        /// <param name="OldDBKDir">DBK Dir of old Version</param>
        /// <returns>Old Project dir</returns>
        private string GetOldProjectDataDir(string OldDBKDir)
        {
            // Empty when the old SCUsers.db is missing or has no project folder for this user.
            string ReturnVal = string.Empty;
            // Reads the user database of the old version from its DBK directory.
            string OldUsersDB = Path.Combine(OldDBKDir, "SCUsers.db");
            if (File.Exists(OldUsersDB))
            {
                using (SQLiteTable conn = new SQLiteTable(OldUsersDB, "SETTINGS"))
                {
                    // Looks up the PROJEKTE/PROJEKTVERZEICHNIS setting for the user name in
                    // SCStd.UserInfo[1], escaped for the filter.
                    using (DataTable dt = conn.GetDataTable("*", "CATEGORIE='PROJEKTE' AND NAME='PROJEKTVERZEICHNIS' AND USERNAME='" + EscapeSqlValue(SCStd.UserInfo[1]) + "'"))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            // Takes the first matching row's VALUE as the old project folder.
                            ReturnVal = (string)dt.Rows[0]["VALUE"];
                        }
                    }
                }
            }
            // The stored folder path, or an empty string.
            return ReturnVal;
        }

        #region Update Project structure from old version db files

        /// <summary>
        /// Aktualisierung der Projektverzeichnis Datenbank von alter Version auf neue Version
        /// </summary>
        /// <param name="m_OldVersion">Alte Version Nummer</param>
        /// <param name="OldProjectDataDir">Profil in alter Version</param>
        public static void MigrateProjects(int m_OldVersion, string OldProjectDataDir)
        { SCStd.MigrateProjects(m_OldVersion, OldProjectDataDir, 0); }

        #endregion Update Project structure from old version db files
    }

}
