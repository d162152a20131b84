/*
 * Static helpers that read and write the program's settings, check the installation and prepare
 * the CAD platform. Setting lookups first try the per-user SCUsers.db and then fall back to the
 * shared SCSys.db, both in the directory from GetDBKDir. Most other methods here build on
 * GetUserSettingAsString or GetUserSettingsAsList. One-time migrations (upper-case user names,
 * Versatz defaults) record that they are done as ALLUSERS flags, so later calls return early. Many
 * methods log exceptions through WriteSCErrorLog and return a default (true, 0, an empty string or
 * list) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Data;
using HPClasses;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Security.Principal;
using System.Diagnostics;
using System.Management;
using SelveDor;

namespace SCStandard
{
    public partial class SCStd
    {
        /// <summary>
        /// Returns false only when the database directory is on a network drive, both version.dat
        /// files exist and their numeric versions differ. A local directory, a missing file or any
        /// exception leaves the result true. Each file is read through GetVersion and is expected
        /// as "&lt;number&gt; &lt;six digits&gt;"; the digits are shown as three dot-separated
        /// pairs, so "123456" becomes "12.34.56".
        /// </summary>
        public static bool ChkVersion()
        {
            // Prüft, ob die Versionsnummern SERVER und Client übereinstimmen
            bool xChk = true;
            string r_PathName = GetDBKDir();
            string r_Driveletter = r_PathName.Substring(0, 2);

            string xLocalFileName = Path.Combine(GetPRGDir(), "version.dat");
            string xExternalFileName = Path.Combine(GetDBKDir(), "version.dat");

            try
            {
                // The comparison runs only for a network database directory; otherwise xChk keeps
                // its initial true.
                if (HPGeneral.GetPathDriveType(r_PathName) == DriveType.Network)
                {

                    if ((File.Exists(xLocalFileName)) &&
                        (File.Exists(xExternalFileName)))
                    {
                        string xLocalVersion = GetVersion(xLocalFileName);
                        string xExternalVersion = GetVersion(xExternalFileName);

                        // A version string without a space, or with a second part shorter than six
                        // characters, makes the indexing below throw; the catch logs it and the
                        // result stays true.
                        string[] xts1 = xLocalVersion.Split(' ');
                        string[] xts2 = xExternalVersion.Split(' ');

                        double xs1;
                        // The dot is swapped for a comma before TryParse, which uses the current
                        // culture. So "8.51" is read as 8.51 only where the comma is the decimal
                        // separator; a failed parse leaves 0.
                        double.TryParse(xts1[0].Replace(".", ","), out xs1);
                        string xds1 = xts1[1].Substring(0, 2) + "." + xts1[1].Substring(2, 2) + "." + xts1[1].Substring(4, 2);
                        double xs2;
                        double.TryParse(xts2[0].Replace(".", ","), out xs2);
                        string xds2 = xts2[1].Substring(0, 2) + "." + xts2[1].Substring(2, 2) + "." + xts2[1].Substring(4, 2);

                        // Scaling by 10000 compares up to four decimal places. Client 8.51 against
                        // server 8.50 gives a difference of about 100, which is positive, so the
                        // client-newer warning is shown.
                        double xDiff = xs1 * 10000 - xs2 * 10000;

                        if (xDiff == 0)
                        {
                            xChk = true;
                        }
                        else if (xDiff > 0)
                        {
                            MessageBox.Show("Auf dem Client ist eine aktuellere Version (" + xts1[0] + " vom " + xds1 + ") installiert, als auf dem Server (" + xts2[0] + " vom " + xds2 + ")" + Environment.NewLine + "Bitte installieren Sie das Servicepack auch auf dem Server",
                                "Versionsprüfung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            xChk = false;
                        }
                        else
                        {
                            MessageBox.Show("Auf dem Server ist eine aktuellere Version (" + xts2[0] + " vom " + xds2 + ") installiert, als auf dem Client (" + xts1[0] + " vom " + xds1 + ")" + Environment.NewLine + "Bitte installieren Sie das Servicepack auch auf dem Client",
                                "Versionsprüfung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            xChk = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler bei der Versionsprüfung");
            }
            return xChk;
        }

        /// <summary>
        /// Derives the type from the sixth serial character (index 5): an odd digit gives 0, an
        /// even digit or a non-digit (TryParse yields 0) gives 1. For '7': 7 % 2 = 1, 1 - 1 = 0, so
        /// 0. For '4': 0 - 1 = -1, and Abs gives 1. A serial shorter than six characters throws in
        /// Substring, is logged, and the method returns 0.
        /// </summary>
        public static int GetLicenceType()
        {
            // Fragt die aktuelle Lizenz ab => 0 = NEU / 1 = ALT
            int Licence = 0;
            try
            {
                string xserial = GetSerialNumber();
                string xsl = xserial.Substring(5, 1);
                int xl = 0;
                Int32.TryParse(xsl, out xl);
                int xlt = Math.Abs((xl % 2) - 1);
                Licence = xlt;
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Ermitteln des Lizenztyps");
            }
            return Licence;
        }

        /// <summary>
        /// Tries the ALLUSERS setting ALLGEMEIN/SERIENNUMMER first. Only when that is empty does it
        /// read the "Serial" value from the HKLM subkey named by setting ALLGEMEIN/REGISTRYKEY, in
        /// the 64-bit registry view. The result is never null.
        /// </summary>
        public static string GetSerialNumber()
        {
            // Liefert die SerialNumber
            string serial = string.Empty;

            serial = GetUserSettingAsString("ALLGEMEIN", "SERIENNUMMER", "ALLUSERS");

            if (serial.Length == 0)
            {
                string xhka = GetUserSettingAsString("ALLGEMEIN", "REGISTRYKEY");
                try
                {
                    using (RegistryKey hkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        try
                        {
                            // OpenSubKey returns null for a missing subkey, so GetValue then
                            // throws and the inner catch logs it with the key name. A value that
                            // is not a string fails the cast the same way. In both cases serial
                            // stays empty.
                            using (RegistryKey pkey = hkey.OpenSubKey(xhka))
                            {
                                serial = (string)pkey.GetValue("Serial");
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteSCErrorLog(ex, "Fehler beim Lesen der Registry " + xhka);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteSCErrorLog(ex, "Fehler beim Öffnen der Registry HKLM");
                }
            }
            // GetValue returns null when the value name is absent. Normalising to empty here keeps
            // the Length and Substring calls of callers from failing on null.
            if (serial == null) serial = string.Empty;

            return serial;
        }

        /// <summary>
        /// A numeric prefix below 24, or a non-numeric one, gives an empty string. For "2501-ABCDE"
        /// the prefix 25 is at least 24, so the result is "25" + "00-" + "ABCDE" = "2500-ABCDE".
        /// Nothing is caught here: a serial shorter than two characters, or shorter than ten with a
        /// prefix of 24 or more, throws ArgumentOutOfRangeException to the caller.
        /// </summary>
        public static string GetMainSerial()
        {
            // Bildet die Hauptseriennummer aus den ersten zwei Stellen + "00-" und fünf Stellen ab Position 5
            string xsr = GetSerialNumber();
            string xrs = string.Empty;
            int xp = 0;
            int.TryParse(xsr.Substring(0, 2), out xp);
            if (xp >= 24)
            {
                xrs = xsr.Substring(0, 2) + "00-" + xsr.Substring(5, 5);
            }
            return xrs;
        }

        /// <summary>
        /// The ALLUSERS setting is always written. The registry copy is written only for
        /// administrators, in the HKLM subkey named by ALLGEMEIN/REGISTRYKEY, opened writable in
        /// the 32-bit view. A missing subkey leaves pkey null; the resulting exception is logged.
        /// </summary>
        public static void WriteSerialNumber(string Serial)
        {
            SetUserSetting("ALLGEMEIN", "SERIENNUMMER", Serial, "ALLUSERS");
            if (IsAdministrator())
            {
                string xhka = GetUserSettingAsString("ALLGEMEIN", "REGISTRYKEY");
                try
                {
                    using (RegistryKey hka = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        try
                        {
                            using (RegistryKey pkey = hka.OpenSubKey(xhka, true))
                            {
                                pkey.SetValue("Serial", (object)Serial);
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteSCErrorLog(ex, "Fehler beim Schreiben der Registry " + xhka);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteSCErrorLog(ex, "Fehler beim Öffnen der Registry HKLM");
                }
            }
        }

        /// <summary>
        /// True when the current Windows identity belongs to the built-in Administrators role.
        /// </summary>
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Any CADBase that contains "ACAD" in any letter case selects the ACADEXENAME setting.
        /// Every other value, including an empty one, selects BRICSCADEXENAME. A null CADBase
        /// throws in ToUpper.
        /// </summary>
        public static string GetCADStartCommand(string CADBase)
        {
            string xcmd = string.Empty;

            string xcadexi = CADBase.ToUpper();
            if (xcadexi.Contains("ACAD"))
            {
                xcmd += GetUserSettingAsString("CAD", "ACADEXENAME");
            }
            else
            {
                xcmd += GetUserSettingAsString("CAD", "BRICSCADEXENAME");
            }
            return xcmd;
        }

        /// <summary>
        /// The CAD/PRODUCT setting decides which executable-name setting is used: BricsCAD if it
        /// contains BRICSCAD, otherwise AutoCAD.
        /// </summary>
        public static bool CadIsRunning()
        {
            bool chk = false;
            string xplt = GetUserSettingAsString("CAD", "PRODUCT").ToUpper();
            if (xplt.Contains("BRICSCAD"))
            {
                xplt = GetUserSettingAsString("CAD", "BRICSCADEXENAME");
            }
            else
            {
                xplt = GetUserSettingAsString("CAD", "ACADEXENAME");
            }
            // GetProcessesByName expects a process name without extension, so "bricscad.exe"
            // becomes "BRICSCAD" here.
            xplt = xplt.ToUpper().Replace(".EXE", "");
            chk = Process.GetProcessesByName(xplt).Length != 0;
            return chk;
        }

        /// <summary>
        /// The platform counts as unconfigured when CAD/PRODUCT is empty, or the PROGRAMMSTART file
        /// is missing, or the CAD profile's support-path registry value lacks one of the
        /// SUPPORTPFAD entries. In that case the method starts the platform manager tool and blocks
        /// the calling thread until the settings become valid or the tool exits.
        /// </summary>
        public static void ChkCADPlatform()
        {
            bool xnoini = false;
            string xplt = GetUserSettingAsString("CAD", "PRODUCT");
            string xprg = GetUserSettingAsString("CAD", "PROGRAMMSTART");

            xnoini = (xplt == String.Empty) || (!File.Exists(xprg));
            if (!xnoini)
            {
                // Supportpfade im CAD-Profil prüfen
                string xupr = GetUserSettingAsString("CAD", "CADUSERPROFILE");
                // The registry path is PROFILE_REGISTRYKEY\CADUSERPROFILE. A case-sensitive match
                // of BRICSYS or AUTODESK in it picks which subkey and value-name settings point to
                // the support paths. With neither match the key stays as built and the value name
                // stays empty, which GetValue reads as the key's default value.
                string xreg = GetUserSettingAsString("CAD", "PROFILE_REGISTRYKEY") + @"\" + xupr;
                string xrvl = string.Empty;
                if (xreg.Contains("BRICSYS"))
                {
                    xreg = xreg + @"\" + GetUserSettingAsString("CAD", "BRICSCADREGISTRYKEY4SUPPORT");
                    xrvl = GetUserSettingAsString("CAD", "BRICSCADREGISTRYVALUENAME4SUPPORT");
                }
                else if (xreg.Contains("AUTODESK"))
                {
                    xreg = xreg + @"\" + GetUserSettingAsString("CAD", "ACADREGISTRYKEY4SUPPORT");
                    xrvl = GetUserSettingAsString("CAD", "ACADREGISTRYVALUENAME4SUPPORT");
                }
                try
                {
                    RegistryKey pkey = Registry.CurrentUser.OpenSubKey(xreg);
                    // If the profile key does not exist, the support-path check is skipped and
                    // xnoini stays false, so the platform is treated as configured.
                    if (pkey != null)
                    {
                        string val = (string)pkey.GetValue(xrvl);
                        pkey.Close();
                        string[] xsp = GetUserSettingsAsList("SUPPORTPFAD");
                        string xdtd = GetDataDir();
                        string xpgd = GetProgramDir();
                        // A missing value gives null and ToUpper throws; the catch logs it and
                        // xnoini keeps its false value.
                        val = val.ToUpper();
                        foreach (string s in xsp)
                        {
                            // Each entry may contain <datadir> and <programdir>, which are
                            // expanded before a case-insensitive substring test against the
                            // registry value. Entries containing DEBUG are ignored. The first
                            // entry that is not found ends the loop with xnoini true.
                            string s1 = s.Replace("<datadir>", xdtd).Replace("<programdir>", xpgd).ToUpper();
                            if (s1.Contains("DEBUG")) continue;
                            xnoini = !val.Contains(s1);
                            if (xnoini) break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteSCErrorLog(ex, "Fehler beim Auslesen der Registry");
                }
            }
            if (xnoini)
            {
                // Logging and the message happen whenever the platform is unconfigured, even if
                // the manager tool below cannot be found.
                WriteSCLog("Plattformmanager nicht konfiguriert - Plattform >" + xplt + "< ProgramFile >" + xprg + "<");

                MessageBox.Show("Die CAD-Plattform ist noch nicht korrekt konfiguriert!" + Environment.NewLine +
                                "Ich starte den CAD-Plattformmanager", "CAD-Plattform", MessageBoxButtons.OK, MessageBoxIcon.Information);
                string xpfm = GetUserSettingAsString("ALLGEMEIN", "CADMANAGER");
                // 07.04.2020 Das Toll muss sich jetzt im Bin-Verzeichnis befindet
                string xPMPath = Path.Combine(GetProgramDir(), "BIN");
                string xpfn = Path.Combine(xPMPath, xpfm);
                // If the tool file does not exist, nothing is started and the method returns with
                // the configuration still missing.
                if (File.Exists(xpfn))
                {
                    // Process.Start can return null when no new process is started. The loop then
                    // ends only once PRODUCT and PROGRAMMSTART become valid.
                    Process xpm = Process.Start(xpfn);
                    // This blocks the calling thread, polling every 2 seconds, until the product
                    // and start program are set or the manager has been closed.
                    while (xnoini && (xpm == null || !xpm.HasExited))
                    {
                        System.Threading.Thread.Sleep(2000);
                        xplt = GetUserSettingAsString("CAD", "PRODUCT");
                        xprg = GetUserSettingAsString("CAD", "PROGRAMMSTART");
                        // Only PRODUCT and PROGRAMMSTART are re-checked here; the support paths
                        // are not tested again inside the loop.
                        xnoini = (xplt == String.Empty) || (!File.Exists(xprg));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the ALLUSERS PROJEKTMAPPE_NAMEN rows from SCUsers.db in name order. The personal
        /// list is used only if it has exactly six entries; otherwise the SCSys.db list is
        /// returned, whatever its length. A user database with five rows therefore yields the
        /// system names.
        /// </summary>
        public static List<string> GetTabPageNames()
        {
            // Holt die 6 Namen der Testbrauseiten
            List<string> xmn = new List<string>();
            string xdbi;
            string xdbs = Path.Combine(GetDBKDir(), "SCUsers.db");
            // Every SQLiteConnection built in this file prepares its path the same way:
            // SQLiteChkUNCFileName first, then SQLiteTable.ChkDBFileName in the connection string.
            xdbs = SQLiteChkUNCFileName(xdbs);
            xdbi = Path.Combine(GetDBKDir(), "SCSys.db");
            xdbi = SQLiteChkUNCFileName(xdbi);
            //--- Personalisiertes Menu ---
            using (SQLiteConnection cnn = new SQLiteConnection("Data Source=" + SQLiteTable.ChkDBFileName(xdbs)))
            {
                cnn.Open();
                SQLiteCommand cmd = new SQLiteCommand(cnn);
                // Username ist in V8 immer ALLUSERS
                cmd.CommandText = "select value from settings where categorie='PROJEKTMAPPE_NAMEN' and USERNAME='ALLUSERS' order by name";
                SQLiteDataReader res = cmd.ExecuteReader();
                while (res.Read())
                {
                    xmn.Add((string)res["VALUE"]);
                }
                res.Close();
                cnn.Close();
                res = null;
            }
            //--- Prüfung --- 
            if (xmn.Count == 6)
            {
                return xmn;
            }
            else
            {
                xmn.Clear();
                using (SQLiteConnection cni = new SQLiteConnection("Data Source=" + SQLiteTable.ChkDBFileName(xdbi)))
                {
                    cni.Open();
                    SQLiteCommand cmi = new SQLiteCommand(cni);
                    // The system query has no username filter, so every PROJEKTMAPPE_NAMEN row in
                    // SCSys.db is returned.
                    cmi.CommandText = "select value from settings where categorie='PROJEKTMAPPE_NAMEN' order by name";
                    SQLiteDataReader ref2 = cmi.ExecuteReader();
                    while (ref2.Read())
                    {
                        xmn.Add((string)ref2["VALUE"]);
                    }
                    ref2.Close();
                    cni.Close();
                    ref2 = null;
                }
                return xmn;
            }
        }

        /// <summary>
        /// Starts from the PROJEKTMAPPE_DATEITYPEN list, which GetUserSettingsAsList already backs
        /// with its system fallback. It then overlays the current user's rows from SCUsers.db and
        /// finally turns every separator character into ';'.
        /// </summary>
        public static List<string> GetTabPageExtensions()
        {
            // Holt die 8 extensions der Tabpage Datenprüfung
            List<string> list = new List<string>();
            List<string> mExt = new List<string>();
            string xus = ShortUserName();
            string mdbs = Path.Combine(GetDBKDir(), "SCUsers.db");
            //--- Systemvorgabe ---
            {
                string[] mEx = GetUserSettingsAsList("PROJEKTMAPPE_DATEITYPEN");
                foreach (string st in mEx)
                {
                    mExt.Add(st);
                }
            }
            //--- Systemsetings laden ---
            string xsp = GetUserSettingAsString("SYSTEM", "EXTENSION_TOKENS");
            // Each character of EXTENSION_TOKENS is a separator on its own; the default ",#|"
            // means comma, hash and pipe. With it, "dwg,dxf|pdf" becomes "dwg;dxf;pdf".
            if (xsp.Length == 0) xsp = ",#|";
            int np = xsp.Length;

            //--- Personalisierte Dateinamen
            mdbs = SQLiteChkUNCFileName(mdbs);
            using (SQLiteConnection cnn = new SQLiteConnection(@"Data Source=" + SQLiteTable.ChkDBFileName(mdbs)))
            {
                cnn.Open();
                SQLiteCommand cmd = new SQLiteCommand(cnn);
                cmd.CommandText = "select name,value from settings where categorie='PROJEKTMAPPE_DATEITYPEN' and username=@username order by name";
                // This uses ShortUserName() without an argument, unlike the settings lookups that
                // pass true. Stored rows must match that exact form of the name.
                cmd.Parameters.AddWithValue("@username", xus);
                SQLiteDataReader res = cmd.ExecuteReader();
                while (res.Read())
                {
                    // NAME holds a zero-based index into the default list, and the row's value
                    // replaces the entry at that position. A non-numeric NAME throws
                    // FormatException and an index at or beyond the count throws
                    // ArgumentOutOfRangeException; neither is caught. A personal row can therefore
                    // change an existing slot but never add one.
                    int ruh = Convert.ToInt32(res["NAME"].ToString());
                    string mst = (string)res["VALUE"];
                    mExt[ruh] = mst;
                }
                res.Close();

                foreach (string key in mExt)
                {
                    string keyp = key;
                    for (int i = 0; i < np; i++)
                    {
                        keyp = keyp.Replace(xsp.Substring(i, 1), ";");
                    }
                    list.Add(keyp);
                }
                cnn.Close();
                res = null;
            }
            return list;
        }

        /// <summary>
        /// Reads FELDER/PROJEKTVERZEICHNISSE from SCSys.db only, without the per-user layer. If
        /// several rows match, the last one read wins; if none match, the result is empty.
        /// </summary>
        public static string GetProjectDirectoryFields()
        {
            // Standardfelder für ProjektverzeichnisFelder holen
            string xpf = string.Empty;
            string xdbs = Path.Combine(GetDBKDir(), "SCSys.db");
            xdbs = SQLiteChkUNCFileName(xdbs);
            //--- Systemsetings laden ---
            SQLiteConnection cnn = new SQLiteConnection(@"Data Source=" + SQLiteTable.ChkDBFileName(xdbs));
            cnn.Open();
            SQLiteCommand cmd = new SQLiteCommand(cnn);
            cmd.CommandText = "select value from settings where categorie='FELDER' and name='PROJEKTVERZEICHNISSE'";
            SQLiteDataReader res = cmd.ExecuteReader();
            while (res.Read())
            {
                xpf = (string)res["VALUE"];
            }
            res.Close();
            cnn.Close();
            cmd.Dispose();
            cmd = null;
            res = null;
            cnn = null;
            return xpf;
        }

        /// <summary>
        /// Default is returned whenever the two-level lookup yields an empty string, including a
        /// setting that exists but is stored empty.
        /// </summary>
        public static string GetDefaultUserSettingAsString(string cCategorie, string cName, string Default)
        {
            string value = GetUserSettingAsString(cCategorie, cName, ShortUserName(true));
            if (value.Length > 0)
            {
                return value;
            }
            else
            {
                return Default;
            }
        }

        /// <summary>
        /// Looks up the setting for the current user, in the ShortUserName(true) form.
        /// </summary>
        public static string GetUserSettingAsString(string cCategorie, string cName)
        {
            return GetUserSettingAsString(cCategorie, cName, ShortUserName(true));
        }

        /// <summary>
        /// SCUsers.db is tried first: category compared case-insensitively, name exactly, username
        /// upper-cased. If that gives nothing, SCSys.db is tried by category and name, both
        /// case-insensitive, ignoring the user. If SCUsers.db does not exist, the result is empty
        /// and SCSys.db is not consulted. For ("cad", "PRODUCT", "user1") the first query uses
        /// categorie CAD, name PRODUCT and username USER1.
        /// </summary>
        public static string GetUserSettingAsString(string cCategorie, string cName, string cUsername)
        {
            string value = string.Empty;
            string r_SCUsers = Path.Combine(GetDBKDir(), "SCUsers.db");

            if (File.Exists(r_SCUsers))
            {
                r_SCUsers = SQLiteChkUNCFileName(r_SCUsers);
                SQLiteConnection cnn = new SQLiteConnection(@"Data Source=" + SQLiteTable.ChkDBFileName(r_SCUsers));
                cnn.Open();
                // Upper-casing the argument lets mixed-case callers find rows whose usernames
                // SetUpperUserNameinSettings has converted to upper case.
                cUsername = cUsername.ToUpper();
                if (cnn.State == ConnectionState.Open)
                {
                    SQLiteCommand cmd = new SQLiteCommand(cnn);
                    cmd.CommandText = "select value from settings where upper(categorie)=@categorie and name=@name and username=@username";
                    cmd.Parameters.AddWithValue("@categorie", cCategorie.ToUpper());
                    cmd.Parameters.AddWithValue("@name", cName);
                    cmd.Parameters.AddWithValue("@username", cUsername);
                    SQLiteCommand scm = cmd;
                    SQLiteDataReader scr = scm.ExecuteReader();
                    // If several rows match, only the first one read is used.
                    if (scr.HasRows)
                    {
                        scr.Read();
                        // A NULL VALUE column throws on this cast, and the exception is not caught
                        // here.
                        value = (string)scr["VALUE"];
                    }
                    scr.Close();
                    cnn.Close();
                    scr = null;
                }
                cnn = null;
                // if missing return global
                if (value.Length == 0)
                {
                    r_SCUsers = Path.Combine(GetDBKDir(), "SCSys.db");
                    r_SCUsers = SQLiteChkUNCFileName(r_SCUsers);
                    cnn = new SQLiteConnection(@"Data Source=" + SQLiteTable.ChkDBFileName(r_SCUsers));
                    cnn.Open();
                    if (cnn.State == ConnectionState.Open)
                    {
                        SQLiteCommand scm2 = new SQLiteCommand(cnn)
                        {
                            CommandText = "select value from settings where upper(categorie)=@categorie and upper(name)=@name"
                        };
                        scm2.Parameters.AddWithValue("@categorie", cCategorie.ToUpper());
                        scm2.Parameters.AddWithValue("@name", cName.ToUpper());
                        SQLiteCommand scm = scm2;
                        SQLiteDataReader scr = scm.ExecuteReader();
                        if (scr.HasRows)
                        {
                            scr.Read();
                            //get values from Sys_DB
                            value = (string)scr["VALUE"];
                        }
                        scr.Close();
                        cnn.Close();
                        scr = null;
                    }
                    cnn = null;
                }
            }
            return value;
        }

        /// <summary>
        /// An empty setting maps to 0. Non-numeric text makes Convert.ToInt32 throw
        /// FormatException, which is not caught.
        /// </summary>
        public static int GetUserSettingAsInt(string cCategorie, string cName)
        {
            string value = GetUserSettingAsString(cCategorie, cName);
            if (value.Length == 0)
            {
                value = "0";
            }
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Unlike the rest of the class, this is an instance method. It is true only for exactly 1,
        /// so values such as 2 or -1 give false, and unparsable text throws.
        /// </summary>
        public bool GetUserSettingAsBool(string cCategorie, string cName)
        {
            int value = GetUserSettingAsInt(cCategorie, cName);
            return value == 1;
        }

        /// <summary>
        /// Uses the current user in the ShortUserName(true) form.
        /// </summary>
        public static string[] GetUserSettingsAsList(string cCategorie)
        {
            return GetUserSettingsAsList(cCategorie, ShortUserName(true));
        }

        /// <summary>
        /// Runs two queries: a count to size the array, then the values in name order. The username
        /// is compared as given, not upper-cased. If the user has no rows, all SCSys.db rows of the
        /// category are used instead, ordered by their position column. The result is an empty
        /// array rather than null when nothing matches.
        /// </summary>
        public static string[] GetUserSettingsAsList(string cCategorie, string UserName)
        {
            string[] stlist = new string[0];
            string username = UserName;
            int cnt = 0;
            string r_SCUsers = Path.Combine(GetDBKDir(), "SCUsers.db");
            r_SCUsers = SQLiteChkUNCFileName(r_SCUsers);
            SQLiteConnection cnn = new SQLiteConnection(@"Data Source=" + SQLiteTable.ChkDBFileName(r_SCUsers));
            cnn.Open();
            if (cnn.State == ConnectionState.Open)
            {
                SQLiteCommand cmd = new SQLiteCommand(cnn);
                cmd.CommandText = "select count(*) as count from settings where upper(categorie)=@categorie and username=@username";
                cmd.Parameters.AddWithValue("@categorie", cCategorie.ToUpper());
                cmd.Parameters.AddWithValue("@username", username);
                SQLiteCommand com = cmd;
                SQLiteDataReader rdr = com.ExecuteReader();
                rdr.Read();
                cnt = Convert.ToInt32(rdr["COUNT"]);
                rdr.Close();
                if (cnt > 0)
                {
                    stlist = new string[cnt];
                    int i = 0;
                    com.CommandText = "select value,name from settings where upper(categorie)=@categorie and username=@username order by name";
                    rdr = com.ExecuteReader();
                    while (rdr.Read())
                    {
                        stlist[i++] = (string)rdr["VALUE"];
                    }
                    rdr.Close();
                    com.Dispose();
                    com = null;
                }
                rdr.Dispose();
                cnn.Close();
                cnn.Dispose();
                rdr = null;
                cnn = null;
            }
            cnn = null;
            // The fallback runs only when the user list is empty; a partial user list is never
            // merged with the system list.
            if (stlist.Length == 0)
            {
                string r_SysSettings = Path.Combine(GetDBKDir(), "SCSys.db");
                r_SysSettings = SQLiteChkUNCFileName(r_SysSettings);
                cnn = new SQLiteConnection(@"Data Source=" + SQLiteTable.ChkDBFileName(r_SysSettings));
                cnn.Open();
                if (cnn.State == ConnectionState.Open)
                {
                    SQLiteCommand cmd = new SQLiteCommand(cnn);
                    cmd.CommandText = "select count(*) as count from settings where upper(categorie)=@categorie";
                    cmd.Parameters.AddWithValue("@categorie", cCategorie.ToUpper());
                    SQLiteCommand com = cmd;
                    SQLiteDataReader rdr = com.ExecuteReader();
                    rdr.Read();
                    cnt = Convert.ToInt32(rdr["COUNT"]);
                    rdr.Close();
                    if (cnt > 0)
                    {
                        stlist = new string[cnt];
                        int i = 0;
                        com.CommandText = "select value,name,position from settings where upper(categorie)=@categorie order by position";
                        rdr = com.ExecuteReader();
                        while (rdr.Read())
                        {
                            stlist[i++] = (string)rdr["VALUE"];
                        }
                        rdr.Close();
                        com.Dispose();
                        com = null;
                    }
                    rdr.Dispose();
                    cnn.Close();
                    cnn.Dispose();
                    rdr = null;
                    cnn = null;
                }
                cnn = null;
            }
            return stlist;
        }

        /// <summary>
        /// One-time migration guarded by the ALLUSERS flag CAPITALNAME = "2". Rows are read highest
        /// ID first. The first row for each upper-cased category+name+user key is kept and its
        /// username rewritten in upper case; later, lower-ID rows with the same key are deleted.
        /// With id 7 (CAD, PRODUCT, "user1") and id 3 (CAD, PRODUCT, "USER1"), row 7 is kept as
        /// USER1 and row 3 is deleted. On an exception the error is logged, false is returned and
        /// the flag is not set, so the next call runs again.
        /// </summary>
        public static bool SetUpperUserNameinSettings()
        {
            // Grossschreibung der Usernamen und Entfernen doppelter Einträge
            if (GetUserSettingAsString("ALLGEMEIN", "CAPITALNAME", "ALLUSERS") == "2") return true;
            try
            {
                using (SQLiteTable mdConn = new SQLiteTable(Path.Combine(GetDBKDir(), "SCUsers.db"), "SETTINGS"))
                {
                    DataTable st = mdConn.GetDataTable("*", "", "ID DESC");
                    List<string> xsettings = new List<string>();

                    foreach (DataRow r in st.Rows)
                    {
                        string xcat = (string)r["CATEGORIE"];
                        string xnam = (string)r["NAME"];
                        string xusr = ((string)r["USERNAME"]).ToUpper();

                        string xckey = xcat.ToUpper() + xnam.ToUpper() + xusr.ToUpper();
                        bool xType;
                        int xid;
                        // A row whose ID is not an integer is never deleted or updated, but it
                        // still registers its key, so a later duplicate with an integer ID is
                        // deleted.
                        xType = int.TryParse(r["ID"].ToString(), out xid);

                        if (xsettings.Contains(xckey) & xType)
                        {
                            mdConn.Execute("delete from settings where id=" + xid.ToString());
                        }
                        else
                        {
                            xsettings.Add(xckey);
                            // Single quotes in the username are doubled so the SQL string literal
                            // stays intact.
                            if (xType == true) mdConn.Execute("update settings set username='" + xusr.Replace("'", "''") + "' where id=" + xid.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Ändern der Usernamen auf Grossschreibung");
                return false;
            }
            // The flag is written only after the whole loop has finished without an exception.
            SetUserSetting("ALLGEMEIN", "CAPITALNAME", "2", "ALLUSERS");
            return true;
        }

        /// <summary>
        /// Turns the underscore-joined ACADVERSIONS and BRICSCADVERSIONS settings into SQL IN
        /// lists. It returns the NAME of every CADNAMES row whose VERSION is in either list,
        /// ordered by company, then version. On an exception it logs and returns the names
        /// collected so far.
        /// </summary>
        public static List<string> ValidPlatforms()
        {
            // Namen der freigegebenen CAD-Plattformen bereitstellen
            List<string> xccn = new List<string>();
            try
            {
                string xacv = GetUserSettingAsString("CAD", "ACADVERSIONS");
                string xbcv = GetUserSettingAsString("CAD", "BRICSCADVERSIONS");

                xacv = xacv.Replace("'", "''");
                xbcv = xbcv.Replace("'", "''");
                // For AutoCAD, "_R" becomes a separator and any other underscore is dropped, so
                // "R24_R25" becomes "R24,R25" and then "'R24','R25'".
                xacv = xacv.Replace("_R", ",R");
                xacv = xacv.Replace("_", "");
                xacv = "'" + xacv.Replace(",", "','") + "'";
                // For BricsCAD every underscore is a separator, so "V23_V24" becomes
                // "'V23','V24'". An empty setting gives "''", which matches only an empty VERSION.
                xbcv = xbcv.Replace("_", ",");
                xbcv = "'" + xbcv.Replace(",", "','") + "'";
                using (SQLiteTable cdc = new SQLiteTable(Path.Combine(GetDBKDir(), "SCSys.db"), "CADNAMES"))
                {
                    DataTable dt = cdc.GetDataTable("NAME,VERSION,COMPANY",
                                                   "VERSION IN (" + xacv + ") OR VERSION in (" + xbcv + ")",
                                                   "COMPANY,VERSION");
                    foreach (DataRow r in dt.Rows)
                    {
                        xccn.Add(r["NAME"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Ermitteln der unterstützten CAD-Plattformen");
            }
            return xccn;
        }

        /// <summary>
        /// Finds the Win32_MappedLogicalDisk entry whose caption starts with MappedDrive and takes
        /// the host from its ProviderName. A UNC path "\\server\share" splits on backslashes into
        /// "", "", "server", "share", and index 2 is the host. Only the first match is used; no
        /// mapping or any error gives an empty string.
        /// </summary>
        public static string GetNetworkHostName(string MappedDrive)
        {
            string hostname = string.Empty;
            try
            {
                // Single quotes are backslash-escaped for the WQL string literal. A null drive is
                // formatted as an empty string, so the pattern becomes '%' and matches any mapped
                // drive.
                string xdrive = MappedDrive == null ? null : MappedDrive.Replace("'", "\\'");
                ManagementObjectSearcher mos = new ManagementObjectSearcher(@"root\CIMV2",
                                               string.Format("SELECT * FROM Win32_MappedLogicalDisk where caption like '{0}%'", xdrive));
                ManagementObjectCollection mc = mos.Get();
                if (mc.Count > 0)
                {
                    foreach (ManagementObject mo in mc)
                    {
                        hostname = mo["ProviderName"].ToString();
                        hostname = hostname.Split('\\')[2];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Ermitteln des Hostnames im Netzwerk");
            }
            return hostname;
        }

        /// <summary>
        /// For the OBJEKTE row whose UNIQUEID equals ProfileID, zero values in RSFP1VSZ and
        /// RSFP3VSZ become 1; other values are left as they are. It also sets the VERSATZVALUES
        /// flag to "1", after which the parameterless overload skips its table-wide pass.
        /// </summary>
        public static void CheckVersatzValues(string ProfileID)
        {
            try
            {
                using (SQLiteTable xsc = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects.db"), "OBJEKTE"))
                {
                    // A null ProfileID becomes an empty string, and single quotes are doubled for
                    // the SQL literal.
                    string xpid = (ProfileID ?? string.Empty).Replace("'", "''");
                    string[] xcols = {"RSFP1VSZ","RSFP3VSZ"};
                    foreach (string xcol in xcols)
                    {
                        xsc.Execute("update objekte set " + xcol + "=1 where " + xcol + "=0 and UNIQUEID='" + xpid + "'");
                    }
                    SetUserSetting("ALLGEMEIN", "VERSATZVALUES", "1", "ALLUSERS");
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Setzen der Versatz-Standarwerte für " + ProfileID);
            }
        }

        /// <summary>
        /// Table-wide version of the update above, guarded by the ALLUSERS flag VERSATZVALUES.
        /// </summary>
        public static void CheckVersatzValues()
        {
            // Versatzwerte 0 --> 1
            // Setzt alle Objekte auf Versatz = 1 (sicherheitshalber Upgrade von 7.84 auf 7.85 via SQL

            if (GetUserSettingAsString("ALLGEMEIN", "VERSATZVALUES", "ALLUSERS") == "1") return;
            try
            {
                using (SQLiteTable xsc = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects.db"), "OBJEKTE"))
                {
                    string[] xcols = {"RSFP1VSZ","RSFP3VSZ"};
                    foreach (string xcol in xcols)
                    {
                        xsc.Execute("update objekte set " + xcol + "=1 where " + xcol + "=0");
                    }
                    // The flag is set only if both column updates ran without an exception; on
                    // failure the next call tries again.
                    SetUserSetting("ALLGEMEIN", "VERSATZVALUES", "1", "ALLUSERS");
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Setzen der Versatz-Standarwerte");
            }
        }

        /// <summary>
        /// Every listed XPlan column whose value is exactly one apostrophe (written '''' inside the
        /// SQL literal) becomes an empty string. All updates run in one begin...end transaction.
        /// There is no flag, so this runs on each call, but once the values are cleared it changes
        /// nothing.
        /// </summary>
        public static void CheckXPlanValues()
        {
            // '-Zeichenfehler 

            try
            {
                using (SQLiteTable xsc = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects.db"), "OBJEKTE"))
                {
                    string xsql = "begin;" + Environment.NewLine +
                                  "update objekte set XPL4TEMPLATE='' where XPL4TEMPLATE='''';" + Environment.NewLine +
                                  "update objekte set XPL4TEMPLATE_FP='' where XPL4TEMPLATE_FP='''';" + Environment.NewLine +
                                  "update objekte set XPL5TEMPLATE='' where XPL5TEMPLATE='''';" + Environment.NewLine +
                                  "update objekte set XPL5TEMPLATE_FP='' where XPL5TEMPLATE_FP='''';" + Environment.NewLine +
                                  "update objekte set XPL51TEMPLATE='' where XPL51TEMPLATE='''';" + Environment.NewLine +
                                  "update objekte set XPL51TEMPLATE_FP='' where XPL51TEMPLATE_FP='''';" + Environment.NewLine +
                                  "update objekte set XPL52TEMPLATE='' where XPL52TEMPLATE='''';" + Environment.NewLine +
                                  "update objekte set XPL52TEMPLATE_FP='' where XPL52TEMPLATE_FP='''';" + Environment.NewLine +
                                  "update objekte set XPL53TEMPLATE='' where XPL53TEMPLATE='''';" + Environment.NewLine +
                                  "update objekte set XPL53TEMPLATE_FP='' where XPL53TEMPLATE_FP='''';" + Environment.NewLine +
                                  "update objekte set XPL54TEMPLATE='' where XPL54TEMPLATE='''';" + Environment.NewLine +
                                  "update objekte set XPL54TEMPLATE_FP='' where XPL54TEMPLATE_FP='''';" + Environment.NewLine +
                                  "update objekte set XPL60DESC='' where XPL60DESC='''';" + Environment.NewLine +
                                  "update objekte set XPL60DESC_FP='' where XPL60DESC_FP='''';" + Environment.NewLine +
                                  "update objekte set XPL60NAME='' where XPL60NAME='''';" + Environment.NewLine +
                                  "update objekte set XPL60NAME_FP='' where XPL60NAME_FP='''';" + Environment.NewLine +
                                  "update objekte set XPL60TEMPLATE='' where XPL60TEMPLATE='''';" + Environment.NewLine +
                                  "update objekte set XPL60TEMPLATE_FP='' where XPL60TEMPLATE_FP='''';" + Environment.NewLine +
                                  "end;";
                    xsc.Execute(xsql);
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Update der XPlan-Spalten (Hochkomma");
            }
        }

        /// <summary>
        /// Formats the integer with ToString and stores it through the string overload.
        /// </summary>
        public static bool SetUserSetting(string Categorie, string Name, int NewValue)
        {
            return SetUserSetting(Categorie, Name, NewValue.ToString());
        }

        /// <summary>
        /// Stores the value for the current user in the ShortUserName() form, without an argument,
        /// through the four-argument overload. Global values elsewhere in this file pass "ALLUSERS"
        /// explicitly instead.
        /// </summary>
        public static bool SetUserSetting(string Categorie, string Name, string NewValue)
        {
            return SetUserSetting(Categorie, Name, NewValue, ShortUserName());
        }
    }
}
