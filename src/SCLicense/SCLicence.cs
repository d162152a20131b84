/*
 * Manages module licences. It builds and reads an XML licence file in the DBK directory, where
 * each module entry is encrypted with a key made from a base constant and the program version. It
 * also checks the stored host ID against the current one, creates demo licences and records
 * per-module usage bits in user settings. GetEncryptionKey supplies the key for file creation,
 * demo creation, reading and the host and demo checks, and GetModuleList loads the module table of
 * scsys.db that both CreateDemo and the cached AllModules use. InitTimer and DeleteTimer manage
 * Windows Forms timers that periodically write a timestamp setting, while registration state and
 * the activation dialog are handled by a COM component located by a ProgID from user settings.
 * Many methods catch exceptions, log them through SCStd and return a default value instead of
 * rethrowing.
 */
using SCStandard;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;

using HPClasses;
using SelveDor;

using Microsoft.Win32;

namespace SCLicense
{
    /// <summary>
    /// Verwaltung von Sublizenzen in SELRATIX
    /// </summary>
    public static class SCLicence
    {
        #region Members

        #region Konstanten

        public const int LicenceNLM = 1;
        public const int LicenceSLM = 0;
        
        /// <summary>
        /// Base part of the encryption key; GetEncryptionKey appends the first two characters of
        /// the program version to it.
        /// </summary>
        private const string Key = "KEY_PLACEHOLDER";

        #endregion

        // Timer für die Aufrechterhaltung der Lizenzschlüssel
        private static Timer m_CADTimer;
        /// <summary>
        /// The timers are kept in static fields so they stay referenced while running and so
        /// DeleteTimer can stop the CAD timer later.
        /// </summary>
        private static Timer m_ManagerTimer;

        // Die SC-Version
        private static string m_SCVersion = String.Empty;

        /// <summary>
        /// Liste der Module
        /// </summary>
        private static List<SCModul> m_AllModules = new List<SCModul>();

        #endregion Members

        #region Properties

        /// <summary>
        /// Liste aller Module
        /// </summary>
        public static List<SCModul> AllModules
        {
            get
            {
                // An empty list counts as not loaded, so if scsys.db has no modules the database
                // is queried again on every access.
                if (m_AllModules.Count == 0)
                {
                    // GetModuleList throws rather than logging if scsys.db cannot be opened or a
                    // row has an unreadable name, so those exceptions reach the caller of this
                    // property.
                    m_AllModules = GetModuleList();
                }

                return m_AllModules;
            }
        }

        #endregion

        /// <summary>
        /// Lizenzschlüssel aus Basiswert und Programmversion
        /// </summary>
        /// <returns></returns>
        public static string GetEncryptionKey()
        {
            // The version is cached in a static field, so SCStd.GetVersion is asked only until it
            // first returns a non-empty value.
            if (m_SCVersion.Length == 0)
            {
                m_SCVersion = SCStd.GetVersion();
            }

            if (m_SCVersion.Length == 0)
            {
                // Fallback when SCStd reports no version: the assembly's major version number as
                // text.
                m_SCVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            }

            // Substring(0, 2) needs at least two characters; a single-digit major version from the
            // fallback would make it throw. For a version text of "24.1", the key is the base
            // constant followed by "24".
            return Key + m_SCVersion.Substring(0, 2);
        }

        #region Timer

        /// <summary>
        /// Timer für SelraTix und SelraTixManager erstellen
        /// </summary>
        /// <param name="Owner"></param>
        public static void InitTimer(string Owner)
        {
            // The comparison is case-insensitive, but the original Owner string is stored in Tag
            // and later becomes the setting name in UpdateLicenceInfo, so "cad" and "CAD" write
            // different settings. Other owner values create no timer.
            if (Owner.ToUpper() == "CAD")
            {
                try
                {
                    m_CADTimer = new Timer();
                    m_CADTimer.Enabled = true;
                    // The interval comes from the TIMERTICK user setting in milliseconds; a
                    // Windows Forms timer rejects values below 1 with an exception, which the
                    // catch below logs.
                    m_CADTimer.Interval
                        = SCStd.GetUserSettingAsInt("LICENCE", "TIMERTICK");
                    // Tick events of a Windows Forms timer run on the UI thread, so
                    // UpdateLicenceInfo is only called while that thread pumps messages.
                    m_CADTimer.Tick += new EventHandler(UpdateLicenceInfo);
                    m_CADTimer.Tag = Owner;
                    m_CADTimer.Start();
                }
                catch (Exception ex)
                {
                    SCStd.WriteSCErrorLog(ex, "Fehler beim Initialisieren des CAD-Lizenztimers");
                }
            }
            else if (Owner.ToUpper() == "MANAGER")
            {
                try
                {
                    m_ManagerTimer = new Timer();
                    m_ManagerTimer.Enabled = true;
                    m_ManagerTimer.Interval
                        = SCStd.GetUserSettingAsInt("LICENCE", "TIMERTICK");
                    // Same handler as the CAD timer; only the Tag differs, and it selects which
                    // setting the tick writes.
                    m_ManagerTimer.Tick += new EventHandler(UpdateLicenceInfo);
                    m_ManagerTimer.Tag = Owner;
                    m_ManagerTimer.Start();
                }
                catch (Exception ex)
                {
                    SCStd.WriteSCErrorLog(ex, "Fehler beim Initialisieren des Manager-Lizenztimers");
                }
            }
        }

        #endregion

        /// <summary>
        /// Pfad einschließlich Name der aktuellen Lizenzdatei
        /// </summary>
        /// <returns></returns>
        public static string GetFullLicFileName()
        {
            string licfile = SCStd.GetUserSettingAsString("LICENCE", "FILENAME");

            // An empty FILENAME setting falls back to SELRATIX.LIC in the DBK directory.
            if (licfile.Length == 0)
            {
                // Path.Combine below returns the setting unchanged if FILENAME already holds an
                // absolute path, so the DBK directory is only prepended to relative names.
                licfile = "SELRATIX.LIC";
            }

            return Path.Combine(SCStd.GetDBKDir(), licfile);
        }

        /// <summary>
        /// Lisp-Lizenzdateien (.LF) per Activx erstellen
        /// </summary>
        /// <returns></returns>
        public static bool CreateLispLicFile()
        {
            bool err = false;

            try
            {
                string lispifolderpgid = "SKCl.LFile.1";

                string[] lfs
                    = Directory.GetFiles(SCStd.GetDBKDir(), "*.lf");

                // Late binding through the COM ProgID; if the component is not registered the type
                // is null and no .lf file is processed.
                Type lispfile = Type.GetTypeFromProgID(lispifolderpgid);

                if (lispfile != null)
                {
                    object lispobject = Activator.CreateInstance(lispfile);

                    if (lispobject != null)
                    {
                        foreach (string lfname in lfs)
                        {
                            // Each file is opened by first setting the open flags and then the
                            // file name through reflection, reusing one argument array for both
                            // property sets.
                            object[] oo = new object[1] { (int)0x8 };
                            lispobject.GetType().InvokeMember("LFOpenFlags",
                                                        System.Reflection.BindingFlags.SetProperty, null,
                                                        lispobject, oo);

                            oo[0] = lfname;
                            lispobject.GetType().InvokeMember("LFName",
                                                        System.Reflection.BindingFlags.SetProperty, null,
                                                        lispobject, oo);

                            oo[0] = null;
                            object isopen = lispobject.GetType().InvokeMember("IsLFOpen",
                                                            System.Reflection.BindingFlags.GetProperty, null,
                                                            lispobject, null);

                            // Only files the component reports as open are read; the user count
                            // and hard expiry are read from those files.
                            if ((bool)isopen)
                            {
                                object UsersAllowed = lispobject.GetType().InvokeMember("UsersAllowed",
                                                            System.Reflection.BindingFlags.GetProperty, null,
                                                            lispobject, null);
                                object ExpireDateHard = lispobject.GetType().InvokeMember("ExpireDateHard",
                                                            System.Reflection.BindingFlags.GetProperty, null,
                                                            lispobject, null);

                                DateTime expire;

                                if (ExpireDateHard != null)
                                {
                                    // When the component returns no hard expiry, the fixed
                                    // far-future date on the else branch is used instead.
                                    expire = Convert.ToDateTime(ExpireDateHard);
                                }
                                else
                                {
                                    expire = Convert.ToDateTime(("31.12.2123"));
                                }

                                int users = 0;
                                // A user count that does not parse as an integer leaves users at
                                // 0.
                                Int32.TryParse(UsersAllowed.ToString(), out users);

                                string ed = Math.Round(expire.ToOADate() + 2415018.5, 0).ToString();
                            }
                        }

                        lispobject = null;
                    }
                }
            }
            catch (Exception ex)
            {
                err = false;
                SCStd.WriteSCErrorLog(ex, "Fehler beim Schreiben der Lisp-Lizenzdatei");
            }

            return err;
        }

        /// <summary>
        /// Erzeugt die Lizenzdatei
        /// </summary>
        /// <param name="Hostname"></param>
        public static string CreateLicenceFile(string Serial, string HostName)
        {
            // The path is resolved before the try block so it can be returned and logged even if
            // writing fails.
            string fullfile = GetFullLicFileName();

            try
            {
                // Format Datum zwingend auf de-DE
                CultureInfo ci = new CultureInfo("de-DE");

                // Lizenzschlüssel aus Programmversion und Basiswert
                string ekey = GetEncryptionKey();

                // Lizenzdatei erzeugen
                XmlDocument basedoc = new XmlDocument();

                // XML Deklaration <?xml version="1.0" encoding="UTF-8" ?>
                XmlNode decl
                    = basedoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                // The document starts with empty Info and Licences sections; Licences is filled
                // later, for example by CreateDemo, which reloads this file.
                basedoc.LoadXml("<SelraTix><Info></Info><Licences></Licences></SelraTix>");

                // InsertBefore puts the XML declaration in front of the root element, because
                // LoadXml replaced the document contents after the declaration node was created.
                XmlNode root = basedoc.InsertBefore(decl, basedoc.DocumentElement);

                // Section Info
                XmlNode info = basedoc.SelectSingleNode("SelraTix/Info");

                XmlElement created = basedoc.CreateElement("Created");
                // The creation date uses the current culture's short date format, not the de-DE
                // culture created above.
                created.InnerText = DateTime.Now.ToString("d");
                info.AppendChild(created);

                // Host verschlüsselt
                created = basedoc.CreateElement("Host");
                // Only the host is encrypted, with the plain version key; the serial number below
                // is stored as plain text.
                created.InnerText = HPGeneral.Encrypt(HostName, ekey);
                info.AppendChild(created);

                // Seriennnummer
                created = basedoc.CreateElement("Serial");
                created.InnerText = Serial;
                info.AppendChild(created);

                // Datei speichern, Pfad aus User.xml bzw. Default
                basedoc.Save(fullfile);
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, " Fehler beim Erzeugen der Lizenzdatei " + fullfile);
            }

            // The path is returned whether or not the save succeeded; callers must check the file
            // themselves.
            return fullfile;
        }

        /// <summary>
        /// Anlegen einer Demoversion
        /// </summary>
        /// <param name="FullLicFile">Name der Lizenzdatei inkl. Pfad</param>
        public static void CreateDemo(string FullLicFile)
        {
            try
            {
                // Demoperiode 30 Tage (hex: 1E)
                int startDemo = 0x1E;

                // Lizenzschlüssel aus Programmversion und Basiswert
                string ekey = GetEncryptionKey();

                // Format Datum zwingend auf de-DE
                CultureInfo ci = new CultureInfo("de-DE");

                // CREATED and HOST are read from the ALLUSERS scope, the same scope that
                // CheckHostName and CheckDemo read.
                string Created = SCStd.GetUserSettingAsString("LICENCE", "CREATED", "ALLUSERS");
                string Host = SCStd.GetUserSettingAsString("LICENCE", "HOST", "ALLUSERS");

                // When CREATED is empty, startDemo keeps its initial 30. A hex value such as "1E"
                // also gives 30, while "0" or text that is not hex makes TryParse set it to 0.
                if (Created.Length > 0)
                {
                    // Erstellungsdatum im String als Hilfsmittel zur Berechnung
                    Int32.TryParse(Created, NumberStyles.HexNumber, ci, out startDemo);
                }

                // A missing licence file is first created with the current serial number and the
                // stored HOST value, so the Load below has a file to read.
                if (!File.Exists(FullLicFile))
                {
                    CreateLicenceFile(SCStd.GetSerialNumber(), Host);
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(FullLicFile);

                // Modullizenzen
                XmlNode demo = doc.SelectSingleNode("SelraTix/Licences");

                // Parsed with the de-DE culture so the day-month order of the literal is fixed
                // regardless of system settings.
                DateTime start = Convert.ToDateTime("01.01.1900", ci);
                // Each demo licence expires 30 days from now, independent of the stored CREATED
                // value.
                DateTime end = DateTime.Now.AddDays(30);

                int days = 0;

                if (startDemo > 0)
                {
                    // Wenn RegKey schon vorhanden, dann wiederholt die Demoperiode starten
                    days = startDemo;
                }
                else
                {
                    // Only reached when startDemo is 0. This is the whole-day span from the fixed
                    // start date to the demo end, stored as hex with "X". A span of 45000 days
                    // would be written as "AFC8".
                    days = (end - start).Days;
                    SCStd.SetUserSetting("LICENCE", "CREATED", days.ToString("X"), "ALLUSERS");
                }

                List<SCModul> Modules = GetModuleList();

                XmlNode licences = doc.SelectSingleNode("SelraTix/Licences");

                string Version = SCStd.GetUserSettingAsString("ALLGEMEIN", "VERSION");

                foreach (SCModul m in Modules)
                {
                    string demoinfo = string.Empty;

                    //Format:<Modulnummer>|<Typ>|[<Ablaufdatum>]|[<maxZugänge>]|[<Beschreibung>]|[<Unique ID>]
                    demoinfo = m.ID.ToString("D5") + "|001|" + end.ToString("d") + "|0|Demoversion|" + Guid.NewGuid().ToString();

                    XmlNode n = doc.CreateElement("ModuleLicence");

                    // Attribut für die Modulnummer, Info aus DB
                    XmlAttribute id = doc.CreateAttribute("ID");
                    // The five-digit ID attribute doubles as part of the encryption key, so
                    // ReadLicenceFile needs this exact text to decrypt the entry.
                    id.Value = m.ID.ToString("D5");
                    n.Attributes.Append(id);

                    // Schlüssel aus Programmversion und Modulnummer
                    n.InnerText = HPGeneral.Encrypt(demoinfo, ekey + id.Value);

                    // Entries are appended, so calling CreateDemo again on the same file adds a
                    // second set of ModuleLicence nodes.
                    licences.AppendChild(n);
                }

                doc.Save(FullLicFile);
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Erzeugen der Demoversion " + FullLicFile);
            }
        }

        /// <summary>
        /// Liefert die Liste der Module.
        /// Die BIT-Nummern entsprechen den korrespondierenden Bits in der Registry
        /// </summary>
        /// <returns>std:List<SCModul></returns>
        public static List<SCModul> GetModuleList()
        {
            List<SCModul> ModulList = new List<SCModul>();

            // Sublizenzen aus scsys.db
            SQLiteConnection cndb = new SQLiteConnection("Data Source="
                + Path.Combine(SCStd.GetDBKDir(), "scsys.db"));

            cndb.Open();

            if (cndb.State == ConnectionState.Open)
            {
                // Rows are ordered by the pos column, so list order follows that column rather
                // than the BIT value.
                string sqltext = "select * from modules order by pos";

                SQLiteCommand cmdMod = new SQLiteCommand(sqltext, cndb);
                SQLiteDataReader readMod = cmdMod.ExecuteReader();

                while (readMod.Read())
                {
                    // BIT-Nummer, Referenz auf die Arbeitsregistry
                    int bit = Convert.ToInt32(readMod["BIT"]);

                    // A NULL name makes the cast throw; because nothing here catches it, the
                    // exception propagates to the caller.
                    SCModul modul = new SCModul((string)readMod["name"]);
                    // The module ID is the BIT column, which CreateDemo formats with five digits
                    // for the licence entry ID.
                    modul.ID = bit;

                    ModulList.Add(modul);
                }

                readMod.Close();
                cndb.Close();
            }

            return ModulList;
        }

        /// <summary>
        // Lesen der Sublizenzinformationen 
        /// </summary>
        /// <returns>Liste der Modulinfos (je Modul die durch '|' getrennten Felder)</returns>
        public static List<string[]> ReadLicenceFile()
        {
            List<string[]> list = new List<string[]>();

            try
            {
                // Unlike GetFullLicFileName, there is no default name here. An empty FILENAME
                // setting combines to the DBK directory itself, File.Exists returns false for a
                // directory, and the result is an empty list.
                string fullfilename
                    = SCStd.GetUserSettingAsString("LICENCE", "FILENAME");

                fullfilename
                    = Path.Combine(SCStd.GetDBKDir(), fullfilename);

                if (File.Exists(fullfilename))
                {
                    string ekey = GetEncryptionKey();

                    XmlDocument doc = new XmlDocument();
                    doc.Load(fullfilename);

                    // Modullizenzen
                    XmlNode licences
                        = doc.SelectSingleNode("SelraTix/Licences");

                    if (licences != null)
                    {
                        XmlNodeList licenceslist
                            = licences.SelectNodes("ModuleLicence");

                        foreach (XmlNode node in licenceslist)
                        {
                            string encrypted = node.InnerText;
                            // An entry without an ID attribute throws here; the catch then returns
                            // only the entries collected before it.
                            string modulenr = node.Attributes["ID"].Value;
                            string readed = HPGeneral.Decrypt(encrypted, ekey + modulenr);

                            // Split follows the field order written by CreateDemo: module number,
                            // type, expiry date, maximum users, description and unique ID. An
                            // empty expiry or user field still yields an empty string at its
                            // position.
                            string[] modulinfo = readed.Split(new char[] { '|' });

                            list.Add(modulinfo);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Auslesen der Lizenzinfos");
            }

            return list;
        }
        
        /// <summary>
        /// Vergleicht den in der Lizenzdatei gespeicherten Hostname mit dem aktuellen Computernamen
        /// </summary>
        /// <returns></returns>
        public static bool CheckHostName()
        {
            bool ok = false;

            try
            {
                // Hostname in Lizenzdatei
                string rh = SCStd.GetUserSettingAsString("LICENCE", "HOST", "ALLUSERS");
                // The stored host is decrypted with the same version key used to encrypt it, so a
                // change of the first two version characters alters the key.
                string rhostname = HPGeneral.Decrypt(rh, GetEncryptionKey());

                // Hostname aktuell
                ok = (rhostname.ToUpper() == GetHostName().ToUpper());
                                
                if (!ok)
                {
                    string text = "Das Programm wurde auf einem neuen Rechner installiert!";

                    DialogResult result
                        = MessageBox.Show(text, "Lizenzmanager", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // The current host is stored upper-cased and encrypted, so the next call
                    // compares against this machine and succeeds.
                    SCStd.SetUserSetting("LICENCE", "HOST", HPGeneral.Encrypt(GetHostName().ToUpper(), GetEncryptionKey()), "ALLUSERS");
                    CreateLicenceFile(SCStd.GetSerialNumber(), rh);
                } 
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Vergleich des Hostnamen");
            }

            // The method still returns false on the call that detected and recorded the new host;
            // an exception before the comparison also leaves it false.
            return ok;
        }

        /// <summary>
        /// Liest in der Lizenzdatei das Erstellungsdatum und vergleicht es mit dem in den
        /// Benutzereinstellungen gespeicherten Erstellungsdatum
        /// </summary>
        /// <returns></returns>
        public static bool CheckDemo()
        {
            bool ok = true;

            try
            {
                // Datum in den Benutzereinstellungen und in der Lizenzdatei sind gleich

                string regcreated = SCStd.GetUserSettingAsString("LICENCE", "CREATED", "ALLUSERS");

                // CREATED is decrypted here, while CreateDemo writes it as a plain hex day count;
                // both sides are then parsed as dates below.
                string rErstellung
                    = HPGeneral.Decrypt(regcreated, GetEncryptionKey());

                // Datum aus Lizenzdatei verschlüsselt
                string lErstellung;

                string fullLicFile = GetFullLicFileName();
                // The path is XPath-built from the arguments, which must not contain '/' or
                // quotes. The SelraTixLizenz/Module root differs from the SelraTix root that
                // CreateLicenceFile writes, so on those files the value is empty.
                lErstellung = HPGeneral.Decrypt(GetLicInfoFromLicFile("DEMO", "GRUNDMODUL", "Ablauf"), GetEncryptionKey());

                // Both strings are parsed with the current culture. Any exception in decrypting or
                // parsing leaves ok at its initial true, so only a successful comparison can
                // return false.
                ok = (Convert.ToDateTime(rErstellung) == Convert.ToDateTime(lErstellung));
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Ermitteln der Demo-Daten");
            }

            return ok;
        }

        /// <summary>
        /// Ermittelt  aus der Lizenzdatei die Infos für Demo und labore
        /// </summary>
        /// <param name="LicMode">DEMO | LIC</param>
        /// <param name="Module">MODUL</param>
        /// <param name="Attribute">Ablauf | USERS</param>
        /// <returns>der Wert</returns>
        public static string GetLicInfoFromLicFile(string LicMode, string Module, string Attribute)
        {
            // Info zur Rückgabe
            string lInfo = string.Empty;

            try
            {
                // Each call loads the licence file again; callers that need several values read it
                // several times.
                string fullLicFile = GetFullLicFileName();

                if (File.Exists(fullLicFile))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fullLicFile);

                    XmlNode gerErstellung
                        = doc.SelectSingleNode("SelraTixLizenz/Module/" + LicMode + "/" + Module);

                    if (gerErstellung != null)
                    {
                        // A matching node without the requested attribute throws a
                        // NullReferenceException, which is caught so an empty string is returned.
                        lInfo = gerErstellung.Attributes[Attribute].Value.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Auslesen der Lizenzinfo " + LicMode + " " + Module + " " + Attribute);
            }

            return lInfo;
        }

        /// <summary>
        /// Hält Zugang aufrecht, Eintrag mit Zeitstempel aktualisieren
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public static void UpdateLicenceInfo(object source, EventArgs e)
        {
            // The Tag set in InitTimer selects the setting name, so the CAD and manager timers
            // keep separate timestamps. The long time string holds only the time of day, not the
            // date.
            SCStd.SetUserSetting("LICENCE", ((Timer)source).Tag.ToString(), DateTime.Now.ToLongTimeString());
        }

        #region Eine CAD-Sitzung

        /// <summary>
        /// SelraTix/Manager: Timer entfernen
        /// </summary>
        /// <param name="Owner"></param>
        public static void DeleteTimer(string Owner)
        {
            try
            {
                // Only the CAD owner is handled here; a timer started for any other owner keeps
                // running.
                if (Owner.ToUpper() == "CAD")
                {
                    // The timer is only stopped while it exists and is enabled; afterwards the
                    // field is null, so a second call does nothing and InitTimer must create a new
                    // timer.
                    if (m_CADTimer != null && m_CADTimer.Enabled)
                    {
                        // Dialog zum Rückgeben von Sublizenzen nicht mehr nötig
                        SCStd.WriteSCLog("Stoppe CADTimer");
                        SCStd.SetUserSetting("TEST", "TEST", "");

                        m_CADTimer.Stop();

                        m_CADTimer = null;
                    }
                }
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Entfernen des " + Owner + "-Timers");
            }
        }



        #endregion

        #region Dialog zum Neuerstellen der Lizenzen

        /// <summary>
        /// Zeigt den Dialog
        /// </summary>
        /// <returns></returns>
        public static DialogResult ShowNewLicenceDialog()
        {
            dlgLicence24 RefreshDlg = new dlgLicence24();
            RefreshDlg.StartPosition = FormStartPosition.CenterScreen;
            // ShowDialog blocks until the dialog closes and returns how it was closed.
            DialogResult result = RefreshDlg.ShowDialog();

            return result;
        }

        #region neue Routinen

        /// <summary>
        /// Liest Hostnamen aus Registry
        /// Wird vom dlgLicence24 aufgerufen, 
        /// -> Übernahme in SCLicense womit die Info für ManagerCAD nutzbar wird
        /// </summary>
        /// <returns>Computerid</returns>
        public static string GetHostName()
        {
            // The overload without arguments reads the new-style value from HKLM.
            return GetHostName(false);
        }

        /// <summary>
        /// Hostnamen immer aus Registry lesen,
        /// Wenn nicht OldMode (IsOldMode()), dann den umgestellten
        /// lt. User.xml umstellen, ob der SELRATIX-AktivierungsDLG angezeigt wird
        /// </summary>
        /// <param name="OldID"></param>
        /// <returns></returns>
        public static string GetHostName(bool OldID)
        {
            string hostname = string.Empty;

            try
            {
                // GetHostName() ersetzt die Bereitstellung des CoDeSys-Keys aus der Registry per PCode
                // Es leitet wahlweise einen Schlüssel aus der in der ManagerCAD.Licence.1 gespeicherten Rechner-ID
                // oder aus dem per ManagerCAD generierten Schlüssel ab.

                string hklm
                    = SCStd.GetUserSettingAsString("ALLGEMEIN", "LICENCEREGHIVE");

                string valname = string.Empty;

                try
                {
                    RegistryKey reghive;

                    if (OldID)
                    {
                        reghive
                            = Registry.CurrentUser.OpenSubKey(hklm, false);

                        valname
                            = SCStd.GetUserSettingAsString("ALLGEMEIN", "LICENCEREGKEY");
                    }
                    else
                    {
                        reghive
                            = Registry.LocalMachine.OpenSubKey(hklm, false);

                        valname
                            = SCStd.GetUserSettingAsString("ALLGEMEIN", "LICENCEREGKEY24");
                    }

                    if (reghive != null)
                    {
                        // The value is only read when its name is listed, so a missing value is
                        // logged instead of calling ToString on null.
                        if (reghive.GetValueNames().Contains(valname))
                        {
                            hostname = reghive.GetValue(valname).ToString();

                            SCStd.WriteSCLog("GetHostName: RechnerID aus " + hklm + ": " + hostname);                           
                        }
                        else
                        {
                            SCStd.WriteSCLog("GetHostName: Registrywert " + valname + " in " + hklm + " nicht vorhanden");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Registry errors are caught and logged here, so the setting-based fallbacks
                    // below still run.
                    SCStd.WriteSCErrorLog(ex, "Fehler beim Ermitteln der CoputerID aus " + hklm + " " + valname);                    
                }                
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Ermitteln des Hostnames");
            }

            // Fallback order: registry value, then the HOSTNAME setting in ALLUSERS, then a newly
            // generated name.
            if (hostname.Length == 0)
            {
                hostname = SCStd.GetUserSettingAsString("LICENCE", "HOSTNAME", "ALLUSERS");

                if (hostname.Length == 0)
                {
                    // The generated name is "SC" followed by the eight digits of year, month and
                    // day. It is stored so later calls return the same value, and USEHOST records
                    // that it came from the program.
                    hostname = "SC" + DateTime.Now.ToString("yyyyMMdd");
                    SCStd.SetUserSetting("LICENCE", "HOSTNAME", hostname, "ALLUSERS");
                    SCStd.SetUserSetting("LICENCE", "USEHOST", "SELRATIX");
                }
            }

            return hostname;
        }

        /// <summary>
        /// Ersetz den von SelraTixManager übergebenen per Prozedur an COM-GetLicIDFromPCode
        /// Wird von SC_IDLE aufgerufen (derzeit aber inhaltlich inaktiv)
        /// </summary>
        public static void SCLic()
        {
        }

        /// <summary>
        /// Es wird abgefragt, ob für das Modul eine Modullizenz vorhanden ist
        /// </summary>
        /// <param name="Module"></param>
        /// <returns></returns>
        public static bool IsRegistered(string Module)
        {
            bool registered = false;

            // Ab 20.07.2012 nicht über opendoor.dll, sondern über ActiveX-Dokument
            // Rückgabe ist 
            ///GetRegisteredState(<System.String>) As <System.Int32>

            try
            {
                string actvex
                    = SCStd.GetUserSettingAsString("LICENCE", "LICENCEMANAGER_ACTVEXNAME");

                // The ProgID comes from the LICENCEMANAGER_ACTVEXNAME setting. An empty or missing
                // setting leaves the module unregistered, either because no type is found or
                // because the lookup throws and is logged.
                Type licMan = Type.GetTypeFromProgID(actvex);

                if (licMan != null)
                {
                    object managerActvexObject = Activator.CreateInstance(licMan);

                    if (managerActvexObject != null)
                    {
                        object[] oo = new object[1] { Module };

                        string regRetStr = string.Empty;

                        // Late-bound call on the COM object with the module name as its single
                        // argument; the result is compared as text.
                        regRetStr
                            = managerActvexObject.GetType().InvokeMember("GetRegisteredState",
                                                    System.Reflection.BindingFlags.InvokeMethod, null,
                                                    managerActvexObject, oo).ToString();

                        // Ist Modul registriert?
                        registered = (regRetStr == "1");

                        managerActvexObject = null;
                    }
                }
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Ermitteln des Registrierungsstatus für Modul " + Module);
            }

            return registered;
        }

        /// <summary>
        /// Aufruf des Dialoges zum Eingeben des Aktivierungscodes
        /// </summary>
        public static void ShowRegistrationWindow()
        {
            try
            {
                string actvex
                    = SCStd.GetUserSettingAsString("LICENCE", "LICENCEMANAGER_ACTVEXNAME");
                
                Type licMan = Type.GetTypeFromProgID(actvex);

                if (licMan != null)
                {
                    object mActObject = Activator.CreateInstance(licMan);

                    if (mActObject != null)
                    {
                        object[] oo = null;

                        // Aufruf des SelraTix-Registrierungsdialoges im Manager-ActiveX-Dokument
                        mActObject.GetType().InvokeMember("ShowRegistrationWindow",
                                                    System.Reflection.BindingFlags.InvokeMethod, null,
                                                    mActObject, oo);
                        
                        mActObject = null;

                        // SelraTix Lizensierung in den Vordergrund holen

                        IntPtr icadmain = IntPtr.Zero;
                        // All processes are scanned and every main window whose title contains the
                        // text is made topmost; SWP_NOMOVE and SWP_NOSIZE keep its position and
                        // size.
                        foreach (Process p in Process.GetProcesses())
                        {
                            if (p.MainWindowTitle.Contains("SelraTix Lizensierung"))
                            {
                                icadmain = p.MainWindowHandle;

                                bool fw;

                                fw = HPWin32API.SetWindowPos(icadmain, HPWin32API.HWND_TOPMOST, 0, 0, 0, 0,
                                                                HPWin32API.SWP_NOMOVE | HPWin32API.SWP_NOSIZE | HPWin32API.SWP_SHOWWINDOW);
                            }

                        }
                    }

                    licMan = null;
                }
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Aufruf des Registrierungsdialogs");
            }
        }

        /// <summary>
        /// Gibt true zurück, wenn in charon.db der Eintrag virgin (styx=128) den Wert FALLBACK hat
        /// </summary>
        /// <returns></returns>
        public static bool IsOldMode()
        {
            // false: normaler RechnerID-Key
            // true:  Fallback-Berechnung des Key
            bool oldmode = false;

            try
            {
                // The using block disposes the table wrapper even when GetValue throws.
                using (SQLiteTable masterdb = new SQLiteTable(Path.Combine(SCStd.GetDBKDir(), "charon.db"), "acheron"))
                {
                    if (masterdb.GetValue("virgin", "styx=128") != null)
                    {
                        string valstr = masterdb.GetValue("virgin", "styx=128").ToString();

                        // The comparison ignores case, so "fallback" also selects the old mode; a
                        // missing value or any exception leaves false.
                        oldmode = (valstr.ToUpper() == "FALLBACK");
                    }
                }
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Ermitteln der Lizenzierungsart");
            }

            return oldmode;
        }

        /// <summary>
        /// Reads six two-digit decimal groups from the first twelve characters and joins their hex
        /// forms with '-'. Example: "010203041516" gives "1-2-3-4-F-10". Shorter input makes
        /// Substring throw.
        /// </summary>
        private static string Date2Hex(string DateHeute)
        {
            string hexdate = string.Empty;

            int j = 0;

            while (j < 12)
            {
                hexdate
                    = hexdate + (Convert.ToInt32(DateHeute.Substring(j, 2))).ToString("X0") + "-";

                j = j + 2;
            }

            // Removes the trailing '-' left by the loop.
            hexdate = hexdate.Substring(0, hexdate.Length - 1);
            return hexdate;
        }

        #endregion

        #endregion

        #region Methoden für Modullizenzdurchsetzung
        /// <summary>
        /// Schreibt Modullizenz je nach Nutzer (Manager oder CAD) in die Benutzereinstellungen
        /// </summary>
        /// <param name="Module"></param>
        /// <param name="Source"></param>
        public static void WriteLicenseToDB(int Module, LicenseUser Source)
        {
            try
            {
                // Hat der Lizenzmanager den Namen im User.xml 
                int modulelic = SCStd.GetUserSettingAsInt("Licence", Module.ToString("00000"));

                // The bit is only added when it is not already set, so the addition acts like a
                // bitwise OR. Example: 1 (Manager) plus CAD (2) gives 3, and adding CAD again
                // leaves 3.
                if ((modulelic & (int)Source) == 0)
                {
                    SCStd.SetUserSetting("Licence", Module.ToString("00000"), modulelic + (int)Source);
                }
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Schreiben der Lizenz für Modul " + Module.ToString() + " von " + Source.ToString());
            }
        }

        /// <summary>
        /// Löscht die Einträge der Modullizenzen in den Benutzereinstellungen
        /// </summary>
        /// <param name="Module"></param>
        /// <param name="Source"></param>
        public static void RemoveLicenseFromDB(int Module, LicenseUser Source)
        {
            try
            {
                int modulelic = SCStd.GetUserSettingAsInt("Licence", Module.ToString("00000"));

                // The bit is only subtracted when it is set, so the value never goes negative.
                // Example: 3 minus Manager (1) gives 2, and removing Manager again leaves 2.
                if ((modulelic & (int)Source) > 0)
                {
                    SCStd.SetUserSetting("Licence", Module.ToString("00000"), modulelic - (int)Source);
                }
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Fehler beim Entfernen der Lizenz für Modul " + Module.ToString() + " von " + Source.ToString());
            }
        }

        #endregion
    }
}
