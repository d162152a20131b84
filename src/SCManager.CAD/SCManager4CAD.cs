using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using HPClasses;
using SelveDor;
using SCDialogs;
using SCLicense;
using SCStandard;
using TRANSMITTALLib;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using DataTable = System.Data.DataTable;
using DataColumn = System.Data.DataColumn;
using DataRow = System.Data.DataRow;

namespace braraVia.SCManager.CAD {
    public partial class SCManager4CAD : IExtensionApplication {
        /// <summary>
        /// Set by CheckObjektProfiles once a profile package has been imported; together with a
        /// non-empty missing list it makes that method queue the symbol-update LISP call, after
        /// which the flag is reset to false.
        /// </summary>
        private bool m_NewProfiles = false;
        /// <summary>
        /// Document manager whose DocumentActivated event Initialize subscribes to; the handler
        /// then runs on every switch between open drawings.
        /// </summary>
        private DocumentCollection docMgr = Application.DocumentManager;
        /// <summary>
        /// Holds the document that was current when this instance was created; the methods shown
        /// read the active document afresh through their own locals instead.
        /// </summary>
        private Document doc = Application.DocumentManager.CurrentDocument;
        /// <summary>
        /// Win32 close-window message code, sent by SCManager_HideFlBil to the balance dialog
        /// through the handle that SCManager_ShowFlBil stored.
        /// </summary>
        private static readonly uint WM_CLOSE = 0x0010;
        /// <summary>
        /// Object-management dialog kept between LISP calls so SCManager_StartObjVW can bring the
        /// open window forward instead of building a second one; SCManager_ActivateOV and
        /// SCManager_OVRegen act on it only while it is not null.
        /// </summary>
        private dlgObjectManagment m_dlgOV;
        /// <summary>
        /// Caption read from the dialog right after it is built; SCManager_StartObjVW searches for
        /// a top-level window with this caption to learn whether the cached dialog is still on
        /// screen, since closing the form leaves m_dlgOV set.
        /// </summary>
        private string m_dlgOVCaption;
        /// <summary>
        /// Command-line editor of the document active during Initialize, used for status messages;
        /// InitEditor fills it only when still null.
        /// </summary>
        private Editor m_Editor;
        /// <summary>
        /// Balance table opened by SCManager_CreateDB, written by SCManager_WriteDB and disposed by
        /// SCManager_CloseDB, so a LISP caller must call them in that order for each balance run.
        /// </summary>
        private SQLiteTable m_dbBalance;
        /// <summary>
        /// PROFILE table of the object database, opened by SCManager_CreateDB so SCManager_WriteDB
        /// can look up an overlay profile name per row without reopening the file, and disposed by
        /// SCManager_CloseDB.
        /// </summary>
        private SQLiteTable m_dbProfiles;

        // APPLICATION MGR METHODS
        // Called when the application is initialized
        public void Initialize() {
            // Re-entry guard: while m_Initializing is true a second call only logs, and
            // SCManager_DocumentActivated skips its own profile check so the check that runs
            // further down is not started twice.
            if (m_Initializing) {
                SCStd.WriteSCLog("Initailizing SCManager.DLL already running");
            }
            else {
                m_Initializing = true;
                // The build time shown in the greeting is derived from the assembly version rather
                // than read from the file system.
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                DateTime dtime;
                string strAppname;
                // Build counts whole days past the base date and Revision counts two-second steps
                // within that day, so Revision 30 adds 60 seconds to the date that Build selects.
                System.DateTime dateBase = new System.DateTime(2000, 1, 1);
                dateBase = dateBase.AddDays(version.Build);
                dtime = dateBase.AddSeconds(version.Revision * 2);
                strAppname = string.Empty;
                // Reads the editor of the MDI active document, so a drawing must be open when the
                // extension loads; the same editor is used later by SCManager_ShowProject.
                m_Editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager
                    .MdiActiveDocument.Editor;
                m_Editor.WriteMessage("\nIch initialisiere die SelraTix-Manager-Funktionen (Version " + version + " " +
                                      dtime.ToShortDateString() + ")...\n");
                // The idle handler only unsubscribes itself on the first idle event after loading.
                Application.Idle += Application_Idle;
                SCStd.WriteSCLog("Setze Event");
                // From here on every drawing switch runs SCManager_DocumentActivated, which
                // re-checks object profiles and updates the plot output path.
                docMgr.DocumentActivated += SCManager_DocumentActivated;
                SCStd.WriteSCLog("Event ergänzt");
                // PLATFORMNAME is upper-cased so the MAP and CIVIL tests below ignore case; only
                // those platform variants load the extra version-specific assembly.
                strAppname = SCStd.GetUserSettingAsString("CAD", "PLATFORMNAME").ToUpper();
                if (strAppname.Contains("MAP") || strAppname.Contains("CIVIL")) {
                    var acadVer = (string)Application.GetSystemVariable("ACADVER");
                    // Keeps the first two characters of ACADVER as the release number, so a value
                    // such as "24.1s" yields "24" and the file name SCManager.Map.24.DLL.
                    acadVer = acadVer.Substring(0, 2);
                    // The program directory is upper-cased first so that replacing "PRG" also hits
                    // a lower-case folder name; a directory C:\APP\PRG\ becomes C:\APP\BIN\ before
                    // the assembly name is appended.
                    var strMapDLL = Path.Combine(SCStd.GetPRGDir().ToUpper().Replace("PRG", "BIN"),
                        "SCManager.Map." + acadVer + ".DLL");
                    // FindInProgramDir resolves the final location; if no file exists there the
                    // load is skipped without any message.
                    strMapDLL = SCStd.FindInProgramDir(strMapDLL);
                    if (File.Exists(strMapDLL)) {
                        Assembly asm = Assembly.LoadFrom(strMapDLL);
                        // A loaded assembly whose display string is empty is only logged; loading
                        // errors beyond that are not caught here and would end Initialize.
                        if (asm.ToString().Length == 0) {
                            SCStd.WriteSCLog(strMapDLL + " konnte nicht geladen werden.");
                        }
                    }
                }

                SCStd.WriteSCLog("Initialize() -> Start Prüfung Objektprofile, erst Objektzahl, dann Profilexistenz...");
                // Profile checks run in this order: ProfilesHaveObjects first, then
                // CheckObjektProfiles, which can import missing profile packages and warn when no
                // objects exist at all.
                SCStd.ProfilesHaveObjects();
                SCStd.WriteSCLog("Initialize() -> Prüfung Objektprofile, erst Objektzahl, dann Profilexistenz erledigt");
                CheckObjektProfiles();
                SCStd.WriteSCLog("Initialize() -> Prüfung Objektprofile fertig");

                // Pending SQL update scripts are applied after the profile checks; a failure is
                // logged and initialization still finishes.
                try {
                    SCStd.WriteSCLog("Prüfe erforderliche DB-Updates (*.sql)");
                    SCStd.ChkSQLUpdate();
                    SCStd.WriteSCLog("Prüfung durchgeführt");
                }
                catch (Exception ex) {
                    ex.WriteSCErrorLog("Fehler bei der Überprüfung der Update-Skripte");
                }

                // Clearing the guard lets later drawing activations run their own profile checks.
                m_Initializing = false;
            }
        }

        // Called when the application is closed
        public void Terminate() {
            // Clears the CAD licence user setting and removes the CAD licence timer when the
            // extension unloads; any failure is logged and not rethrown.
            try {
                SCStd.SetUserSetting("LICENCE", "CAD", "");
                SCLicence.DeleteTimer("CAD");
            }
            catch (Exception e) {
                e.WriteSCErrorLog("Fehler beim Entladen der CAD-DLL");
            }
        }

        private void ImportProfile(string ImportFile) {
            // Imports one profile package (a zip): the file is copied into a fresh temp folder and
            // extracted there, so the source archive is never modified.
            string tmpDir = SCStd.CreateTmpDir();
            string tmpFile = Path.Combine(tmpDir, Path.GetFileName(ImportFile));
            File.Copy(ImportFile, tmpFile, true);
            ZipFile.ExtractToDirectory(tmpFile, tmpDir);
            // OED_OBJECTS.XML holds the object rows; before anything is written, every child
            // element of its first OBJEKTE element must name a field that the local OBJEKTE table
            // has, otherwise the import stops with a warning.
            string objectsXMLFile = Path.Combine(tmpDir, "OED_OBJECTS.XML");
            if (File.Exists(objectsXMLFile)) {
                // The field list is fetched from the object database and upper-cased so it can be
                // compared with the upper-cased element names below.
                string fldList =
                    SQLiteTable.GetFieldList(Path.Combine(SCStd.GetDBKDir(), "SCObjects.db"), "OBJEKTE", false);
                fldList = fldList.ToUpper();
                XmlDocument xDoc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the package XML are
                // not loaded while parsing.
                xDoc.XmlResolver = null;
                xDoc.Load(objectsXMLFile);
                XmlNodeList nl = xDoc.GetElementsByTagName("OBJEKTE");
                if (nl.Count > 0) {
                    foreach (XmlNode xNode in nl[0].ChildNodes) {
                        string fld = xNode.Name.ToUpper();
                        if (!fldList.Contains(fld)) {
                            MessageBox.Show(
                                "Die Importdatei ist aktueller als Ihre SelraTix-Version. Es existiert mind. ein Feld, das nicht Bestandteil der Objektdatenbank ist (" +
                                fld + ")." + Environment.NewLine +
                                "Bitte überprüfen Sie, ob ein Servicepack für Ihre Version verfügbar ist." +
                                Environment.NewLine + "Ich kann das Profil nicht importieren!",
                                "Objektprofil-Import",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // Stops before any profile row, object row or support file is written,
                            // so a refused package leaves the databases untouched.
                            return;
                        }
                    }
                }
            }

            string sID = string.Empty;
            string sName = string.Empty;
            // OED_ID.TXT carries the profile ID the package was exported with; its line breaks are
            // stripped, and without the file a fresh unique ID is created.
            string strTempFile = Path.Combine(tmpDir, "OED_ID.TXT");
            // The profile name is the package file name without extension, so Plan.oedx imports as
            // Plan.
            sName = Path.GetFileNameWithoutExtension(ImportFile);
            if (File.Exists(strTempFile)) {
                sID = File.ReadAllText(strTempFile, Encoding.Default);
                if (sID.Contains(Environment.NewLine)) {
                    sID = sID.Replace(Environment.NewLine, "");
                }
            }
            else {
                sID = SCStd.CreateUniqueID();
            }

            // On an ID clash the user decides: Yes deletes the existing PROFILE row and reuses the
            // ID, No gives the imported profile a new ID.
            if (SCStd.ProfileExists(sID)) {
                if (MessageBox.Show(
                        "Die Kennung des Objektprofils ist bereits vorhanden." + Environment.NewLine +
                        "Soll ich das Objektprofil " + SCStd.GetProfileName(sID) + " ersetzen" + Environment.NewLine +
                        "(wenn Sie <Nein> wählen, erhält das importierte Objektprofil eine neue Kennung)?",
                        "Objektprofil importieren",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    using (SQLiteTable dbProfiles = new SQLiteTable(SCStd.GetDBKDir() + "SCObjects.db", "PROFILE")) {
                        dbProfiles.Execute("delete from profile where UNIQUEID='" + SqlText(sID) + "'");
                    }
                }
                else {
                    sID = SCStd.CreateUniqueID();
                }
            }

            // Name clashes are solved by appending the first free number: with Plan and Plan1
            // present, the import is named Plan2.
            if (SCStd.ProfileNameExists(sName)) {
                int i = 1;
                while (SCStd.ProfileNameExists(sName + i.ToString())) {
                    i++;
                }

                sName += i.ToString();
            }

            string sLeg1 = string.Empty;
            string sLeg2 = string.Empty;
            string sWert1 = string.Empty;
            string sWert2 = string.Empty;
            string sWert3 = string.Empty;
            string sVis1 = string.Empty;
            string sVis2 = string.Empty;
            string sDesc = string.Empty;
            // OED_INFO.TXT lists KEY=value lines; the key test ignores case, the prefix is cut off
            // as written, and a later line for the same key overrides an earlier one, so
            // BESCHREIBUNG=Basis yields the description Basis.
            strTempFile = Path.Combine(tmpDir, "OED_INFO.TXT");
            if (File.Exists(strTempFile)) {
                string[] sInfos = File.ReadAllLines(strTempFile, Encoding.Default);
                foreach (string sInfo in sInfos) {
                    if (sInfo.ToUpper().Contains("LEG1")) {
                        sLeg1 = sInfo.Replace("LEG1=", "");
                    }

                    if (sInfo.ToUpper().Contains("LEG2")) {
                        sLeg2 = sInfo.Replace("LEG2=", "");
                    }

                    if (sInfo.ToUpper().Contains("WERT1")) {
                        sWert1 = sInfo.Replace("WERT1=", "");
                    }

                    if (sInfo.ToUpper().Contains("WERT2")) {
                        sWert2 = sInfo.Replace("WERT2=", "");
                    }

                    if (sInfo.ToUpper().Contains("WERT3")) {
                        sWert3 = sInfo.Replace("WERT3=", "");
                    }

                    if (sInfo.ToUpper().Contains("VISUALISIERUNG1")) {
                        sVis1 = sInfo.Replace("VISUALISIERUNG1=", "");
                    }

                    if (sInfo.ToUpper().Contains("VISUALISIERUNG2")) {
                        sVis2 = sInfo.Replace("VISUALISIERUNG2=", "");
                    }

                    if (sInfo.ToUpper().Contains("BESCHREIBUNG")) {
                        sDesc = sInfo.Replace("BESCHREIBUNG=", "");
                    }
                }
            }

            // The profile row is created before files and objects are copied so the objects
            // inserted later find their profile.
            SCStd.ProfileCreate(sID, sName, sDesc, sLeg1, sLeg2, sWert1, sWert2, sWert3, sVis1, sVis2);

            // The support path is split on ';' and the first entries ending in PAT, LIN and GFK,
            // compared without case, are taken as hatch, linetype and block folders.
            string[] arrPaths = SCStd.GetSelraTixSupportPath().Split(';');
            // Pfade ermitteln
            var patDir = arrPaths.FirstOrDefault(s => s.ToUpper().EndsWith("PAT"));
            // When no entry matches, the variable stays null and Directory.Exists(null) returns
            // false, so that kind of file is simply not copied.
            var linDir = arrPaths.FirstOrDefault(s => s.ToUpper().EndsWith("LIN"));
            var blkDir = arrPaths.FirstOrDefault(s => s.ToUpper().EndsWith("GFK"));

            // OED_BLOCKS.TXT names one block file per line, relative to the temp folder.
            strTempFile = Path.Combine(tmpDir, "OED_BLOCKS.TXT");
            if (File.Exists(strTempFile)) {
                if (Directory.Exists(blkDir)) {
                    string[] arrBlocks = File.ReadAllLines(strTempFile);
                    foreach (string CopyFile in arrBlocks) {
                        try {
                            // Both the source and the target path must stay inside their folder
                            // after resolving, so a listed name with .. segments or a rooted path
                            // is skipped instead of copied.
                            if (!IsInDirectory(tmpDir, Path.Combine(tmpDir, CopyFile)) ||
                                !IsInDirectory(blkDir, Path.Combine(blkDir, CopyFile))) {
                                continue;
                            }

                            // Block files are copied with true as the last argument; each failure
                            // is logged and the loop moves on to the next file.
                            SCStd.CopyFile(Path.Combine(tmpDir, CopyFile), Path.Combine(blkDir, CopyFile), true);
                        }
                        catch (Exception ex) {
                            ex.WriteSCErrorLog("Fehler beim Kopieren von Block: " + CopyFile);
                        }
                    }
                }
            }

            // Hatch pattern files listed in OED_HATCHES.TXT are copied into the PAT folder with
            // the same containment checks and per-file error logging as the blocks.
            strTempFile = Path.Combine(tmpDir, "OED_HATCHES.TXT");
            if (File.Exists(strTempFile)) {
                if (Directory.Exists(patDir)) {
                    string[] arrHatches = File.ReadAllLines(strTempFile);
                    foreach (string CopyFile in arrHatches) {
                        try {
                            if (!IsInDirectory(tmpDir, Path.Combine(tmpDir, CopyFile)) ||
                                !IsInDirectory(patDir, Path.Combine(patDir, CopyFile))) {
                                continue;
                            }

                            SCStd.CopyFile(Path.Combine(tmpDir, CopyFile), Path.Combine(patDir, CopyFile), true);
                        }
                        catch (Exception ex) {
                            ex.WriteSCErrorLog("Fehler beim Kopieren von Schraffurmusterdatei: " + CopyFile);
                        }
                    }
                }
            }

            // Linetype files listed in OED_LINETYPES.TXT go to the LIN folder under the same rules
            // as blocks and hatches.
            strTempFile = Path.Combine(tmpDir, "OED_LINETYPES.TXT");
            if (File.Exists(strTempFile)) {
                if (Directory.Exists(linDir)) {
                    string[] arrLinetypes = File.ReadAllLines(strTempFile);
                    foreach (string CopyFile in arrLinetypes) {
                        try {
                            if (!IsInDirectory(tmpDir, Path.Combine(tmpDir, CopyFile)) ||
                                !IsInDirectory(linDir, Path.Combine(linDir, CopyFile))) {
                                continue;
                            }

                            SCStd.CopyFile(Path.Combine(tmpDir, CopyFile), Path.Combine(linDir, CopyFile), true);
                        }
                        catch (Exception ex) {
                            ex.WriteSCErrorLog("Fehler beim Kopieren von Linientypdatei: " + CopyFile);
                        }
                    }
                }
            }

            // Preview drawings live in one folder per profile ID under GFK\PREVIEWS in the data
            // directory, created here if absent.
            string pvDir = Path.Combine(SCStd.GetDataDir(), "GFK\\PREVIEWS", sID);
            if (!Directory.Exists(pvDir)) {
                Directory.CreateDirectory(pvDir);
            }

            strTempFile = Path.Combine(tmpDir, "OED_PREVIEW.TXT");
            if (File.Exists(strTempFile) && Directory.Exists(pvDir)) {
                string[] arrPreviews = File.ReadAllLines(strTempFile, Encoding.Default);
                foreach (string CopyFile in arrPreviews) {
                    // Preview names are upper-cased and get .DWG when missing, so plan1 becomes
                    // PLAN1.DWG in both source and target.
                    string strFile = CopyFile.ToUpper();
                    if (!strFile.EndsWith(".DWG")) {
                        strFile += ".DWG";
                    }

                    try {
                        if (!IsInDirectory(tmpDir, Path.Combine(tmpDir, strFile)) ||
                            !IsInDirectory(pvDir, Path.Combine(pvDir, strFile))) {
                            continue;
                        }

                        // Unlike blocks, hatches and linetypes, previews are copied with false as
                        // the last argument.
                        SCStd.CopyFile(Path.Combine(tmpDir, strFile), Path.Combine(pvDir, strFile), false);
                    }
                    catch (Exception ex) {
                        ex.WriteSCErrorLog("Fehler beim Kopieren von Vorschaudatei: " + strFile);
                    }
                }
            }

            // Daten einlesen
            if (File.Exists(Path.Combine(tmpDir, "OED_OBJECTS.XML"))) {
                // Objects are written through a direct SQLite connection so each row can use a
                // parameterized INSERT; the begin and end statements wrap the rows of every table
                // in one transaction.
                System.Data.SQLite.SQLiteConnection scon = new System.Data.SQLite.SQLiteConnection();
                scon.ConnectionString =
                    "Data Source=" + SQLiteTable.ChkDBFileName(Path.Combine(SCStd.GetDBKDir(), "SCObjects.db"));
                scon.Open();
                System.Data.SQLite.SQLiteCommand com = new System.Data.SQLite.SQLiteCommand(scon);
                DataSet dsXML = new DataSet();
                // InferSchema makes ReadXml build one DataTable per repeated element; every
                // resulting table is inserted into OBJEKTE.
                dsXML.ReadXml(Path.Combine(tmpDir, "OED_OBJECTS.XML"), XmlReadMode.InferSchema);
                System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("begin", scon);
                cmd.ExecuteNonQuery();

                foreach (DataTable tbl in dsXML.Tables) {
                    string insString = "INSERT into OBJEKTE (";
                    string parString = "";
                    // The parameter array has one slot fewer than the columns because the ID
                    // column is left out; the row's own ID is not imported.
                    var arrParameter = new string[tbl.Rows[0].ItemArray.Length - 1];
                    int ii = 0;
                    // Builds the column and parameter lists from the column names: columns ID,
                    // CODE_NR and NAME give INSERT into OBJEKTE (CODE_NR, NAME) VALUES (@CODE_NR,
                    // @NAME) after the trailing comma and space are cut off.
                    foreach (DataColumn dc in tbl.Columns) {
                        if (dc.ColumnName != "ID") {
                            insString = insString + dc.ColumnName + ", ";
                            parString = parString + "@" + dc.ColumnName + ", ";
                            arrParameter[ii] = "@" + dc.ColumnName;
                            ii++;
                        }
                    }

                    // Both lists end with ", " after the loop; removing the last two characters
                    // closes them correctly.
                    parString = parString.Substring(0, parString.Length - 2);
                    insString = insString.Substring(0, insString.Length - 2) + ") VALUES (" + parString + ")";
                    com.CommandText = insString;
                    int rowCount = tbl.Rows.Count;
                    ProgressMeter pm = new ProgressMeter();
                    pm.Start("Ich importiere " + rowCount.ToString() + " Objekte...");
                    // The meter runs from 0 to 100 and is advanced once each time the share of
                    // processed rows has grown by more than one percent.
                    pm.SetLimit(100);
                    int i = 0;
                    float fPct = 0;
                    Cursor bakCursor = Cursor.Current;
                    foreach (DataRow dr in tbl.Rows) {
                        int fldOffset = 0;
                        i++;
                        // With 250 rows each row adds 0.4 percent, so the meter steps at row 3
                        // (1.2), then at row 6 (2.4 minus 1.2 is more than 1) and so on.
                        if (((float)i / (float)rowCount) * 100 - fPct > 1) {
                            pm.MeterProgress();
                            fPct = ((float)i / (float)rowCount) * 100;
                        }

                        // DoEvents lets the window process pending messages during a long import
                        // so the wait cursor and meter stay visible.
                        Cursor.Current = Cursors.WaitCursor;
                        System.Windows.Forms.Application.DoEvents();
                        // fldOffset shifts the parameter index once the ID column has been passed:
                        // for columns ID, CODE_NR, UNIQUEID, index 1 maps to @CODE_NR and index 2
                        // to @UNIQUEID.
                        for (int jj = 0; jj < dr.ItemArray.Length; jj++) {
                            if (tbl.Columns[jj].Caption.ToUpper() == "ID") {
                                fldOffset = 1;
                                jj++;
                            }

                            if (tbl.Columns[jj].Caption.ToUpper() == "UNIQUEID") {
                                // The exported profile ID in each row is replaced by the ID chosen
                                // above, so the objects belong to the imported or replaced
                                // profile.
                                com.Parameters.AddWithValue(arrParameter[jj - fldOffset], sID);
                            }
                            else {
                                com.Parameters.AddWithValue(arrParameter[jj - fldOffset],
                                    dr.ItemArray[jj] ?? DBNull.Value);
                            }
                        }

                        // A failing row is logged and skipped; the other rows of the table are
                        // still inserted.
                        try {
                            com.ExecuteNonQuery();
                        }
                        catch (Exception ex) {
                            ex.WriteSCErrorLog("Fehler beim Import");
                        }
                    }

                    try {
                        // Objects whose parent equals their own code number are turned into
                        // top-level objects by setting the parent to ten zeros, limited to this
                        // profile.
                        com.CommandText = "update objekte set parent_id='0000000000' where uniqueid='" + SqlText(sID) +
                                          "' and parent_id=code_nr";
                        com.ExecuteNonQuery();
                    }
                    catch (Exception ex) {
                        ex.WriteSCErrorLog("Fehler beim Setzen der ParentID <> CODE_NR");
                    }

                    // The meter is stopped and the saved cursor restored once per imported table.
                    pm.Stop();
                    Cursor.Current = bakCursor;
                }

                // Ends the transaction opened before the table loop.
                cmd = new System.Data.SQLite.SQLiteCommand("end", scon);
                cmd.ExecuteNonQuery();
            }

            // The temp folder, with the archive copy and extracted files, is deleted only after
            // all copies and inserts have run.
            if (Directory.Exists(tmpDir)) {
                Directory.Delete(tmpDir, true);
            }

            // Runs the offset-value check for the imported profile as the last step.
            SCStd.CheckVersatzValues(sID);
        }

        private void Application_Idle(object sender, EventArgs e) {
            // Runs once: the handler removes itself on the first idle event and does nothing else.
            Application.Idle -= Application_Idle;
        }

        private void SCManager_DocumentActivated(object sender, DocumentCollectionEventArgs e) {
            // Fires on every drawing switch; two independent try blocks mean a failed profile
            // check still lets the plot path update run.
            SCStd.WriteSCLog("SCManager_DocumentActivated...");
            try {
                // Skipped during Initialize, which runs the same profile check itself.
                if (!m_Initializing) {
                    SCStd.WriteSCLog("SCManager_DocumentActivated -> Start Prüfung Objektprofile...");
                    CheckObjektProfiles();
                    SCStd.WriteSCLog("SCManager_DocumentActivated -> Prüfung Objektprofile fertig");
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler bei der Überprüfung der Objektprofile nach DocumentActivation im CAD");
            }

            try {
                string strUserProfile = SCStd.GetUserSettingAsString("CAD", "CADUSERPROFILE");
                string strCurrentProject = SCStd.GetUserSettingAsString("PROJEKTMAPPE", "AKTIVESPROJEKT");
                // Without an active project the plot output path is left as it is.
                if (strCurrentProject.Length == 0) {
                    return;
                }

                string strProjectDir = string.Empty;
                // The project's K_PFAD directory is looked up by name, compared in upper case on
                // both sides.
                using (SQLiteTable dbProject = new SQLiteTable(Path.Combine(SCStd.GetDBKDir(), "SCProjekte.db"), "PROJEKTE")) {
                    strProjectDir = dbProject.GetString("K_PFAD", "UPPER(NAME)='" + SqlText(strCurrentProject.ToUpper()) + "'");
                }

                if (strProjectDir.Length > 0 && Directory.Exists(strProjectDir)) {
                    string vPlotDir = string.Empty;
                    // The setting ACADPLOTOUTPATH holds the name of the system variable to change;
                    // it is written only when its current value differs from the project
                    // directory, compared in upper case.
                    string strKey = SCStd.GetUserSettingAsString("CAD", "ACADPLOTOUTPATH");
                    vPlotDir = Application.GetSystemVariable(strKey).ToString().ToUpper();
                    if (strProjectDir.ToUpper() != vPlotDir) {
                        Application.SetSystemVariable(strKey, strProjectDir);
                    }
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler beim Wechsel von Zeichnungen im CAD");
            }
        }

        private void CheckObjektProfiles() {
            try {
                // Checks the object database in the DBK folder, then asks which profiles are
                // missing; each entry carries the profile name after its first '|'.
                SCStd.CheckSCObjetcsDB(SCStd.GetDBKDir());
                string[] arrProfiles = SCStd.GetMissingProfiles();
                if (arrProfiles.Length > 0) {
                    int i = arrProfiles.Length;
                    string strPname = string.Empty;
                    foreach (string sID in arrProfiles) {
                        // The text after the first '|' is listed; an entry without '|' gives
                        // IndexOf -1, so the whole entry is shown.
                        strPname += "    " + sID.Substring(sID.IndexOf("|") + 1) + Environment.NewLine;
                    }

                    // One notice lists all missing profiles before any import starts, with
                    // singular or plural wording chosen from the count.
                    MessageBox.Show(
                        "Folgende" + (i > 1 ? "" : "s") + "Objektprofil" + (i > 1 ? "e fehlen" : " fehlt") + ":" +
                        Environment.NewLine + strPname +
                        "Ich importiere diese" + (i > 1 ? "" : "s") + " jetzt." + Environment.NewLine +
                        "Je nach Hardwarevoraussetzungen und Umfang kann dies mehrere Minuten dauern.",
                        "Objektprofil" + (i > 1 ? "e" : "") + " importieren",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // Each missing profile is looked up as DBK\PROFILE\<name>.oedx, so an entry ending
                // in "|Plan" loads Plan.oedx; absent packages are skipped without a message.
                foreach (string sid in arrProfiles) {
                    Cursor bakCursor = Cursor.Current;
                    try {
                        Cursor.Current = Cursors.WaitCursor;
                        string strProfile = sid.Substring(sid.IndexOf("|") + 1);
                        string strImportFile = Path.Combine(SCStd.GetDBKDir(), "PROFILE", strProfile + ".oedx");
                        if (File.Exists(strImportFile)) {
                            ImportProfile(Path.Combine(SCStd.GetDBKDir(), "PROFILE", strProfile + ".oedx"));
                            // Marks that at least one package was imported so the symbol update
                            // below runs.
                            m_NewProfiles = true;
                        }

                        Cursor.Current = bakCursor;
                    }
                    catch (Exception ex) {
                        ex.WriteSCErrorLog("Fehler beim Import von " + sid);
                    }
                    finally {
                        Cursor.Current = bakCursor;
                    }
                }

                // Queues the LISP symbol-update call when profiles were missing or newly imported;
                // ExecuteCADCommand sends it to the active document rather than running it at
                // once.
                if (arrProfiles.Length > 0 || m_NewProfiles) {
                    ExecuteCADCommand("(34:SYMB_UPDATE nil) ");
                    m_NewProfiles = false;
                }

                // Counts objects over all profiles via "*" and warns when there are none.
                if (SCStd.GetObjectCount("*") == 0) {
                    MessageBox.Show(
                        "Ich habe Objektprofile gefunden, diese enthalten aber keine Objekte!" + Environment.NewLine +
                        "Bitte überprüfen Sie im SelraTix-Manager Ihre Objektprofile und importieren Sie diese neu.",
                        "Objektprofile",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler bei der Überprüfung der Objektprofile im CAD");
            }
        }

        [LispFunction("SCManager_Copy")]
        public object SCManager_Copy(ResultBuffer rb) {
            // Copies one text argument to the clipboard with each '|' turned into a line break;
            // returns 0 only when the clipboard call throws and 1 otherwise, also for null or
            // unmatched arguments.
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                try {
                    if (args.Length == 1 && args[0].TypeCode == (int)LispDataType.Text) {
                        string strName = args[0].Value.ToString();
                        strName = strName.Replace("|", Environment.NewLine);
                        Clipboard.SetText(strName);
                    }
                }
                catch (Exception ex) {
                    ex.WriteSCErrorLog("Fehler beim Schreiben in die Zwischenablage");
                    return 0;
                }
            }

            return 1;
        }

        [LispFunction("SCManager_GetTBVersion")]
        public string SCManager_GetTBVersion(ResultBuffer rb) {
            // Returns a fixed version string for LISP callers.
            return "*2009*";
        }

        [LispFunction("SCManager_GetProjectInfo")]
        public string SCManager_GetProjectInfo(ResultBuffer rb) {
            // Maps a folder keyword to its PROJEKTE column (PLANUNG to Z_PFAD, GRUNDLAGEN to
            // R_PFAD, DOKUMENTATION to S_PFAD, VERFAHREN to T_PFAD, JPG_PDF to K_PFAD, PLOT to
            // M_PFAD) and returns that column for the named project.
            string ret = string.Empty;
            try {
                TypedValue[] args = rb.AsArray();
                if (args.Length == 2) {
                    string projektName = args[0].Value.ToString().ToUpper();
                    string Feld = args[1].Value.ToString().ToUpper();
                    string FeldName = string.Empty;
                    // An unknown keyword leaves FieldName empty and the lookup still runs with it;
                    // any exception is logged and an empty string returned.
                    if (Feld == "PLANUNG") {
                        FeldName = "Z_PFAD";
                    }
                    else if (Feld == "GRUNDLAGEN") {
                        FeldName = "R_PFAD";
                    }
                    else if (Feld == "DOKUMENTATION") {
                        FeldName = "S_PFAD";
                    }
                    else if (Feld == "VERFAHREN") {
                        FeldName = "T_PFAD";
                    }
                    else if (Feld == "JPG_PDF") {
                        FeldName = "K_PFAD";
                    }
                    else if (Feld == "PLOT") {
                        FeldName = "M_PFAD";
                    }

                    // The database directory is joined by plain concatenation, so GetProjectDBDir
                    // has to end with a separator.
                    using (SQLiteTable db =
                           new SQLiteTable(SCStd.GetProjectDBDir() + "SCProjekte.db", "PROJEKTE")) {
                        ret = db.GetString(FeldName, "UPPER(NAME)='" + SqlText(projektName) + "'");
                    }
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler beim Ermitteln der Projektinformation");
            }

            return ret;
        }

        [LispFunction("SCManager_GetActiveProject")]
        public string SCManager_GetActiveProject(ResultBuffer rb) {
            // Returns the active-project name from the user settings; empty when none is set.
            return SCStd.GetUserSettingAsString("PROJEKTMAPPE", "AKTIVESPROJEKT");
        }

        [LispFunction("SCManager_ReloadMenu")]
        public void SCManager_ReloadMenu(ResultBuffer rb) {
            // Reloads every menu of the host application.
            Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
        }

        [LispFunction("SCManager_CreateEmail")]
        public object SCManager_CreateEmail(ResultBuffer rb) {
            // Expects recipient, subject and body; subject and body are percent-encoded, so "Plan
            // A" becomes Plan%20A in the mailto link.
            bool bRet = false;
            TypedValue[] args = rb.AsArray();
            if (args.Length == 3) {
                string strReceipt = args[0].Value.ToString();
                string strSubject = args[1].Value.ToString();
                string strBody = args[2].Value.ToString();
                string strLink = "mailto:" + strReceipt + "?subject=" + Uri.EscapeDataString(strSubject) + "&body=" +
                                 Uri.EscapeDataString(strBody);
                try {
                    // The mailto link is started as a process so the system's mail handler opens a
                    // draft; true is returned only when starting did not throw.
                    Process p = new Process();
                    p.StartInfo.FileName = strLink;
                    p.Start();
                    bRet = true;
                }
                catch (Exception ex) {
                    ex.WriteSCErrorLog("Fehler beim Erzeugen der E-Mail: " + strLink);
                }
            }

            return bRet;
        }

        [LispFunction("SCManager_GetName")]
        public object SCManager_GetName(ResultBuffer rb) {
            string strName = string.Empty;
            // Returns the DESCRIPTION value from the general settings.
            strName = SCStd.GetUserSettingAsString("ALLGEMEIN", "DESCRIPTION");
            return strName;
        }

        [LispFunction("SCManager_GetCaption")]
        public object SCManager_GetCaption(ResultBuffer rb) {
            string strName = string.Empty;
            // Builds the window caption from the installed package name.
            strName = "SelraTix " + SCStd.GetInstalledPackage() + " Manager";
            return strName;
        }

        [LispFunction("SCManager_GetCurrentLanguage")]
        public object SCManager_GetCurrentLanguage(ResultBuffer rb) {
            string strName = string.Empty;
            // Falls back to Deutsch when no language is configured.
            strName = SCStd.GetUserSettingAsString("ALLGEMEIN", "SPRACHE");
            if (strName.Length == 0) {
                strName = "Deutsch";
            }

            return strName;
        }

        [LispFunction("SCManager_ShowMessage")]
        public object SCManager_ShowMessage(ResultBuffer rb) {
            // Shows a message box chosen by a flag and text; returns true only when exactly two
            // arguments were passed.
            bool bRet = false;
            TypedValue[] args = rb.AsArray();
            MessageBoxIcon icon = MessageBoxIcon.None;
            if (args.Length == 2) {
                string msgFlag = args[0].Value.ToString().ToUpper();
                string msgText = args[1].Value.ToString();
                string caption = "";
                // INFO, WARNING and ERROR choose icon and caption, SCNT_INFO keeps an empty
                // caption and no icon, and any other flag shows an info caption without icon.
                switch (msgFlag) {
                    case "INFO":
                        caption = "SelraTix Info";
                        icon = MessageBoxIcon.Asterisk;
                        break;
                    case "WARNING":
                        icon = MessageBoxIcon.Warning;
                        caption = "SelraTix Hinweis";
                        break;
                    case "ERROR":
                        icon = MessageBoxIcon.Error;
                        caption = "SelraTix Fehler";
                        break;
                    case "SCNT_INFO":
                        break;
                    default:
                        icon = MessageBoxIcon.None;
                        caption = "SelraTix Info";
                        break;
                }

                // '|' in the text marks line breaks.
                msgText = msgText.Replace("|", Environment.NewLine);
                MessageBox.Show(msgText, caption, MessageBoxButtons.OK, icon);
                bRet = true;
            }

            return bRet;
        }

        [LispFunction("SCManager_CallSignothekAtStart")]
        public object SCManager_CallSignothekAtStart(ResultBuffer rb) {
            int iCall = 0;
            // Returns the configured start flag as an integer.
            iCall = SCStd.GetUserSettingAsInt("CAD", "CALLSIGNOTHEKATSTART");
            return iCall;
        }

        [LispFunction("SCManager_GetSCUserName")]
        public object SCManager_GetSCUserName(ResultBuffer rb) {
            string strName = SCStd.GetUserSettingAsString("ALLGEMEIN", "USERNAME");
            if (strName.Length == 0) {
                strName = WindowsIdentity.GetCurrent().Name;
                if (strName.Contains(@"\")) {
                    strName = strName.Substring(strName.LastIndexOf(@"\") + 1);
                }
            }

            return strName;
        }

        [LispFunction("SCManager_Showfile")]
        public int SCManager_Showfile(ResultBuffer rb) {
            // Opens an existing file with its associated program and returns 1; a missing file or
            // other argument count returns 0.
            int rc = 0;
            TypedValue[] args = rb.AsArray();
            if (args.Length == 1) {
                string strFile = args[0].Value.ToString();
                if (File.Exists(strFile)) {
                    Process.Start(strFile);
                    rc = 1;
                }
            }

            return rc;
        }

        [LispFunction("SCManager_FileCreate")]
        public bool SCManager_FileCreate(ResultBuffer rb) {
            // Creates or truncates the file and returns whether it exists afterwards.
            TypedValue[] args = rb.AsArray();
            if (args.Length == 1) {
                string strFile = args[0].Value.ToString();
                File.Create(strFile).Dispose();
                return File.Exists(strFile);
            }

            return false;
        }

        [LispFunction("SCManager_FileWriteLine")]
        public bool SCManager_FileWriteLine(ResultBuffer rb) {
            // Appends one line to the file, creating it first when needed; write errors are logged
            // and the result only reports whether the file exists.
            TypedValue[] args = rb.AsArray();
            if (args.Length == 2) {
                string strFile = args[0].Value.ToString();
                string strLine = args[1].Value.ToString();
                if (!File.Exists(strFile)) {
                    File.Create(strFile).Dispose();
                }

                try {
                    using (StreamWriter sw = new StreamWriter(strFile, true)) {
                        sw.WriteLine(strLine);
                    }
                }
                catch (Exception ex) {
                    ex.WriteSCErrorLog("Fehler beim Schreiben von " + strLine + " in " + strFile);
                }

                return File.Exists(strFile);
            }

            return false;
        }

        [LispFunction("SCManager_ShowGesetz")]
        public int SCManager_ShowGesetz(ResultBuffer rb) {
            // Looks up a law link in LINKS_GESETZE by the upper-cased key and opens it; LBO_BERLIN
            // is read under the shorter key LBO_BERL, and the return value is always 0.
            TypedValue[] args = rb.AsArray();
            if (args.Length == 1) {
                string strFile = args[0].Value.ToString();
                strFile = strFile.ToUpper();
                if (strFile == "LBO_BERLIN") {
                    strFile = "LBO_BERL";
                }

                string strLink = SCStd.GetUserSettingAsString("LINKS_GESETZE", strFile);
                if (strLink.Length > 0) {
                    Process.Start(strLink);
                }
            }

            return 0;
        }

        [LispFunction("SCManager_ShowProxySettings")]
        public void SCManager_ShowProxySettings(ResultBuffer rb) {
            // Shows the proxy settings dialog modally in the middle of the screen.
            dlgProxySettings ps = new dlgProxySettings(false);
            ps.StartPosition = FormStartPosition.CenterScreen;
            ps.ShowDialog();
        }

        [LispFunction("SCManager_StartObjVW")]
        public void SCManager_StartObjVW(ResultBuffer rb) {
            // Two arguments mean profile ID and symbol, one argument means symbol only; with no
            // arguments both stay empty.
            string sID = string.Empty;
            string sSymb = string.Empty;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length == 2) {
                    sID = args[0].Value.ToString();
                    sSymb = args[1].Value.ToString();
                }
                else if (args.Length == 1) {
                    sSymb = args[0].Value.ToString();
                }
            }

            try {
                // When no top-level window with the remembered caption exists, the cached dialog
                // counts as closed and is dropped.
                IntPtr hWnd = FindWindow(null, m_dlgOVCaption);
                if (hWnd == IntPtr.Zero) {
                    m_dlgOV = null;
                }

                // An open dialog is restored, switched to the requested profile and symbol, and
                // activated; no new dialog is built.
                if (m_dlgOV != null) {
                    m_dlgOV.WindowState = FormWindowState.Normal;
                    if (sID.Length > 0) {
                        m_dlgOV.SelectObjectProfile(sID);
                    }

                    m_dlgOV.SelectObjectinTree(sSymb);
                    m_dlgOV.Activate();
                    return;
                }

                // The caption is saved right after construction so later calls can find this
                // window.
                m_dlgOV = new dlgObjectManagment();
                m_dlgOVCaption = m_dlgOV.Text;
                if (sSymb.Length > 0) {
                    if (sID.Length > 0) {
                        m_dlgOV.SelectObjectProfile(sID);
                    }

                    m_dlgOV.SelectObjectinTree(sSymb);
                }

                // Shown modeless so the drawing stays usable while the dialog is open.
                m_dlgOV.CADBase = "ACAD";
                m_dlgOV.RunsInCAD = true;
                m_dlgOV.MaximizeBox = true;
                m_dlgOV.MinimizeBox = true;
                m_dlgOV.BringToFront();
                m_dlgOV.Show();
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler beim Anzeigen der Objektverwaltung aus CAD");
            }
        }

        [LispFunction("SCManager_ActivateOV")]
        public void SCManager_ActivateOV(ResultBuffer rb) {
            // Brings the cached dialog forward; nothing happens when none has been created.
            if (m_dlgOV != null) {
                m_dlgOV.BringToFront();
                m_dlgOV.Show();
            }
        }

        [LispFunction("SCManager_OVRegen")]
        public void SCManager_OVRegen(ResultBuffer rb) {
            // Reloads the cached dialog's data; a dialog with an empty caption is dropped instead.
            if (m_dlgOV != null && m_dlgOV.Text != "") {
                m_dlgOV.InitData();
            }
            else {
                m_dlgOV = null;
            }
        }

        [LispFunction("SCManager_CreateDB")]
        public void SCManager_CreateDB(ResultBuffer rb) {
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 0) {
                    // Checks the BILANZWERTE table in the project database against the system
                    // database before the balance run writes to it.
                    SQLiteTable.ChkTable(Path.Combine(SCStd.GetDBKDir(), "SCSys.db"),
                        Path.Combine(SCStd.GetDBKDir(), "SCProjekte.db"), "BILANZWERTE");
                    // The drawing name is upper-cased and a .DWG ending removed, so plan.dwg is
                    // stored as PLAN.
                    string zName = args[0].Value.ToString().ToUpper();
                    if (zName.EndsWith(".DWG")) {
                        zName = zName.Substring(0, zName.Length - 4);
                    }

                    // Maps the balance code to the stored type: FL to 1, LI to 2, PU and ME both
                    // to 3.
                    List<KeyValuePair<string, string>> l = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string>("FL", "1"),
                        new KeyValuePair<string, string>("LI", "2"),
                        new KeyValuePair<string, string>("PU", "3"),
                        new KeyValuePair<string, string>("ME", "3")
                    };

                    string BalanceType = args[1].Value.ToString().ToUpper();
                    // First throws for a code not in the list, and since this runs outside any try
                    // the whole call fails before any table is touched; a second argument is
                    // required.
                    m_BalanceType = l.First(c => c.Key == BalanceType).Value;
                    string strProject = string.Empty;
                    int projektID = 0;
                    // Without an active project the project ID stays 0.
                    strProject = SCStd.GetUserSettingAsString("PROJEKTMAPPE", "AKTIVESPROJEKT");
                    if (strProject.Length > 0) {
                        using (SQLiteTable db = new SQLiteTable(SCStd.GetProjectDBDir() + "SCProjekte.db", "PROJEKTE")) {
                            projektID = Convert.ToInt32(db.GetValue("ID", "NAME='" + SqlText(strProject) + "'").ToString());
                        }
                    }

                    m_ProjectID = projektID.ToString();

                    try {
                        using (SQLiteTable db = new SQLiteTable(SCStd.GetProjectDBDir() + "SCProjekte.db", "ZEICHNUNGEN")) {
                            // Finds the drawing row of this project; when missing, a row with the
                            // current date and time is inserted and its ID read back.
                            m_DrawingID = db.GetString("ID",
                                "PROJEKT_ID=" + projektID.ToString() + " AND Z_NAME='" + SqlText(zName) + "'");
                            if (m_DrawingID == string.Empty || m_DrawingID == "0") {
                                string strInsert = "INSERT INTO ZEICHNUNGEN (Z_NAME,PROJEKT_ID,DATUM_BEARBEITET,UHRZEIT_BEARBEITET) values ('" +
                                                   SqlText(zName) + "','" +
                                                   projektID.ToString() + "','" + DateTime.Now.ToShortDateString() +
                                                   "','" +
                                                   DateTime.Now.ToShortTimeString() + "')";
                                db.Execute(strInsert);
                                m_DrawingID = db
                                    .GetValue("ID",
                                        "PROJEKT_ID=" + projektID.ToString() + " AND Z_NAME='" + SqlText(zName) + "'")
                                    .ToString();
                            }
                        }

                        // Keeps the balance table open for SCManager_WriteDB and first deletes
                        // this drawing's old rows of the same type, so a rerun replaces the
                        // previous balance.
                        m_dbBalance = new SQLiteTable(SCStd.GetProjectDBDir() + "SCProjekte.db", "BILANZWERTE");
                        m_dbBalance.Execute("delete from BILANZWERTE WHERE PROJEKT_ID=" + projektID.ToString() +
                                            " and ZEICHNUNG_ID=" +
                                            m_DrawingID + " AND ART='" + m_BalanceType + "'");
                    }
                    catch (Exception ex) {
                        ex.WriteSCErrorLog("Fehler beim Erstellen der Bilanz");
                    }

                    // Opened outside the try, so it is set even when the balance setup failed.
                    m_dbProfiles = new SQLiteTable(SCStd.GetDBKDir() + "SCObjects.db", "PROFILE");
                }
            }
        }

        [LispFunction("SCManager_WriteDB")]
        public void SCManager_WriteDB(ResultBuffer rb) {
            // Inserts one balance row from 22 positional arguments and an optional 23rd;
            // SCManager_CreateDB must have run first, since the IDs, the type and both open tables
            // come from it.
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                SCStd.WriteSCLog("writedb " + args.Length.ToString());
                if (args.Length > 0) {
                    try {
                        // Each position holding nil becomes an empty string or 0; fewer than 22
                        // arguments throws inside the try and is only logged.
                        string Code = args[0].Value == null ? "" : args[0].Value.ToString();
                        string Name = args[1].Value == null ? "" : args[1].Value.ToString();
                        double Flaeche = args[2].Value == null ? 0 : Convert.ToDouble(args[2].Value.ToString());
                        string symbName = args[3].Value == null ? "" : args[3].Value.ToString();
                        string Profile = args[4].Value == null ? "" : args[4].Value.ToString();
                        string Status = args[5].Value == null ? "" : args[5].Value.ToString();
                        int Anzahl = args[6].Value == null ? 0 : Convert.ToInt32(args[6].Value.ToString());
                        double Wert1 = args[7].Value == null ? 0 : Convert.ToDouble(args[7].Value.ToString());
                        double Wert2 = args[8].Value == null ? 0 : Convert.ToDouble(args[8].Value.ToString());
                        double Wert3 = args[9].Value == null ? 0 : Convert.ToDouble(args[9].Value.ToString());
                        string ObjektID = args[10].Value == null ? "" : args[10].Value.ToString();
                        double grf = args[11].Value == null ? 0 : Convert.ToDouble(args[11].Value.ToString());
                        double bgf = args[12].Value == null ? 0 : Convert.ToDouble(args[12].Value.ToString());
                        string nutzung1 = args[13].Value == null ? "" : args[13].Value.ToString();
                        string nutzung2 = args[14].Value == null ? "" : args[14].Value.ToString();
                        string nutzung3 = args[15].Value == null ? "" : args[15].Value.ToString();
                        string nutzung4 = args[16].Value == null ? "" : args[16].Value.ToString();
                        string nutzung5 = args[17].Value == null ? "" : args[17].Value.ToString();
                        string nutzung6 = args[18].Value == null ? "" : args[18].Value.ToString();
                        string nutzung7 = args[19].Value == null ? "" : args[19].Value.ToString();
                        double umfang = args[20].Value == null ? 0 : Convert.ToDouble(args[20].Value.ToString());
                        int lfdNum = args[21].Value == null ? 0 : Convert.ToInt32(args[21].Value.ToString());
                        int lfdNum2 = 0;
                        if (args.Length > 22) {
                            lfdNum2 = args[22].Value == null ? 0 : Convert.ToInt32(args[22].Value.ToString());
                        }

                        string strOverlayProfile = string.Empty;
                        try {
                            // The overlay profile name is looked up by the object ID; any failure
                            // leaves it empty.
                            strOverlayProfile = (string)m_dbProfiles.GetValue("PNAME", "UNIQUEID='" + SqlText(ObjektID) + "'");
                        }
                        catch {
                            strOverlayProfile = string.Empty;
                        }

                        // Text values are quoted in the template and numbers are not; the balance
                        // type from SCManager_CreateDB is inserted unquoted as a number.
                        string strInsString =
                            "insert into bilanzwerte (PROJEKT_ID, ZEICHNUNG_ID, ANZAHL, ART, BEZEICHNUNG, BGF, CODE_NR, FLAECHE, GRF, LFD_NUM, LFD_NUM2, NUTZUNG1, NUTZUNG2, NUTZUNG3, NUTZUNG4, NUTZUNG5, NUTZUNG6, NUTZUNG7, OBJ_ID, STATUS, UMFANG, UNIQUEID, WERT1, WERT2, WERT3,PROFILENAME,UEBERLAGERUNG) values ( {0},{1},{2},{3},'{4}',{5},'{6}',{7},{8},{9},{10},'{11}','{12}','{13}','{14}','{15}','{16}','{17}','{18}','{19}',{20},'{21}',{22},{23},{24},'{25}',{26} )";
                        // Numbers are formatted with the en-US culture so the decimal separator is
                        // a point, with up to six decimals: 12.5 stays 12.5 and one third becomes
                        // 0.333333.
                        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
                        strInsString = string.Format(strInsString, m_ProjectID, m_DrawingID, Anzahl.ToString(),
                            m_BalanceType, SqlText(Name),
                            bgf.ToString("0.######", ci), SqlText(Code), Flaeche.ToString("0.######", ci),
                            grf.ToString("0.######", ci), lfdNum.ToString(), lfdNum.ToString(),
                            SqlText(nutzung1), SqlText(nutzung2), SqlText(nutzung3), SqlText(nutzung4),
                            SqlText(nutzung5), SqlText(nutzung6), SqlText(nutzung7), SqlText(symbName), SqlText(Status),
                            umfang.ToString("0.######", ci),
                            SqlText(ObjektID), Wert1.ToString("0.######", ci), Wert2.ToString("0.######", ci),
                            Wert3.ToString("0.######", ci), SqlText(strOverlayProfile), lfdNum2);
                        // The finished statement is logged before it runs.
                        SCStd.WriteSCLog(strInsString);
                        m_dbBalance.Execute(strInsString);
                    }
                    catch (Exception ex) {
                        ex.WriteSCErrorLog("Fehler beim Schreiben der Bilanzdaten");
                    }
                }
            }
        }

        [LispFunction("SCManager_CloseDB")]
        public void SCManager_CloseDB(ResultBuffer rb) {
            // Disposes the balance and profile tables opened by SCManager_CreateDB; each is
            // checked for null first, so calling it without a prior CreateDB does nothing.
            if (m_dbBalance != null) {
                m_dbBalance.Dispose();
            }

            if (m_dbProfiles != null) {
                m_dbProfiles.Dispose();
            }
        }

        [LispFunction("SCManager_HideFlBil")]
        public void SCManager_HideFlBil(ResultBuffer rb) {
            // Sends a close message to the balance dialog and forgets its handle; without a stored
            // handle nothing happens.
            if (m_BalanceHandle != IntPtr.Zero) {
                SendMessage(m_BalanceHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                m_BalanceHandle = IntPtr.Zero;
            }
        }

        [LispFunction("SCManager_ShowFlBil")]
        public void SCManager_ShowFlBil(ResultBuffer rb) {
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 0) {
                    // Resolves the active project's ID and the drawing ID, the latter compared in
                    // upper case, then shows the balance dialog when either was found.
                    string zName = args[0].Value.ToString();
                    string strProject = string.Empty;
                    int projektID = 0;
                    strProject = SCStd.GetUserSettingAsString("PROJEKTMAPPE", "AKTIVESPROJEKT");
                    if (strProject.Length > 0) {
                        using (SQLiteTable db = new SQLiteTable(SCStd.GetProjectDBDir() + "SCProjekte.db", "PROJEKTE")) {
                            projektID = Convert.ToInt32(db.GetString("ID", "NAME='" + SqlText(strProject) + "'"));
                        }
                    }

                    string zID;
                    using (SQLiteTable db = new SQLiteTable(SCStd.GetProjectDBDir() + "SCProjekte.db", "ZEICHNUNGEN")) {
                        zID = db.GetString("ID",
                            "PROJEKT_ID=" + projektID.ToString() + " AND upper(Z_NAME)='" + SqlText(zName.ToUpper()) + "'");
                    }

                    if (projektID > 0 || zID.Length > 0) {
                        int vMajor = 0;
                        bool ForceIE = true;
                        vMajor = Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Major;
                        // Releases with a major version below 25 pass true as the third dialog
                        // argument.
                        ForceIE = vMajor < 25;
                        dlgBalance dialog =
                            new dlgBalance(projektID.ToString(), zID, ForceIE);
                        // The handle is read before Show and kept for SCManager_HideFlBil.
                        m_BalanceHandle = dialog.Handle;
                        dialog.Show();
                    }
                }
            }
        }

        [LispFunction("SCManager_ShowProject")]
        public void SCManager_ShowProject(ResultBuffer rb) {
            // Takes the project name and optional drawing name from the arguments; without
            // arguments the active project of the project explorer settings is used.
            string strProjektName = string.Empty;
            string zName = string.Empty;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 0) {
                    strProjektName = args[0].Value.ToString();
                    if (args.Length > 1) {
                        zName = args[1].Value.ToString();
                    }
                }
            }
            else {
                strProjektName = SCStd.GetUserSettingAsString("PROJEKTEXPLORER", "AKTIVESPROJEKT");
            }

            if (strProjektName.Length > 0) {
                // For an unknown project with a drawing name, a project is first searched by the
                // drawing's directory; when none is found a new project is created under the given
                // name, otherwise the found name is used.
                if (!SCStd.ProjectExists(strProjektName) & zName != string.Empty) {
                    string strFromDirectory = SCStd.GetProjectFromDirectory(zName);
                    if (strFromDirectory == string.Empty)
                        SCStd.ProjectCreate(strProjektName, zName);
                    else
                        strProjektName = strFromDirectory;
                }
            }

            // Shows the project dialog only if the project now exists; otherwise a hint goes to
            // the command line when an editor is known.
            if (SCStd.ProjectExists(strProjektName)) {
                dlgProject prj = new dlgProject(strProjektName, "0");
                prj.Show();
            }
            else {
                if (m_Editor != null) {
                    m_Editor.WriteMessage("\nBitte geben Sie einen gültigen Projektnamen an.\n");
                }
            }
        }

        [LispFunction("SCManager_GetSystemInfo")]
        public object SCManager_GetSystemInfo(ResultBuffer rb) {
            // Answers system queries: LAUFWERK, AKTIVES-PROJEKT, any keyword containing PFAD, and
            // REG; other keywords return an empty string.
            string ret = string.Empty;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 0) {
                    string strType = args[0].Value.ToString().ToUpper();
                    if (strType == "LAUFWERK") {
                        // Returns the drive letter of the current directory, or UNC-Pfad when the
                        // directory starts with a backslash such as \\server\share.
                        ret = Environment.CurrentDirectory;
                        if (ret.StartsWith(@"\")) {
                            ret = "UNC-Pfad";
                        }
                        else {
                            ret = ret.Substring(0, 1);
                        }
                    }
                    else if (strType == "AKTIVES-PROJEKT") {
                        ret = SCStd.GetUserSettingAsString("PROJEKTMAPPE", "AKTIVESPROJEKT");
                    }
                    else if (strType.Contains("PFAD")) {
                        // A PFAD keyword names a folder beside DBK: GFK-PFAD turns C:\APP\DBK\
                        // into C:\APP\GFK\, while PRG-PFAD returns the program directory.
                        strType = strType.Replace("-PFAD", "");
                        if (strType == "PRG") {
                            ret = SCStd.GetPRGDir();
                        }
                        else {
                            // Upper-cased on Windows only: a case-sensitive file system finds the data folder only in its own case.
                            string dbkDir = SCStd.GetDBKDir();
                            if (Path.DirectorySeparatorChar == '\\') dbkDir = dbkDir.ToUpper();
                            ret = dbkDir.Replace("DBK", strType);
                        }
                    }
                    else if (strType == "REG") {
                        // Returns the configured registry key.
                        ret = SCStd.GetUserSettingAsString("ALLGEMEIN", "REGISTRYKEY");
                    }
                }
            }

            return ret;
        }

        [LispFunction("SCManager_SetActiveProfileByID")]
        public object SCManager_SetActiveProfileByID(ResultBuffer rb) {
            // Stores the upper-cased ID as the current object profile only if such a profile
            // exists; returns 1 then and 0 otherwise.
            string sProfileID = string.Empty;
            int ret = 0;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 0) {
                    sProfileID = args[0].Value.ToString().ToUpper();
                    if (SCStd.ProfileExists(sProfileID)) {
                        SCStd.SetUserSetting("OBJEKTVERWALTUNG", "AKTUELLESPROFIL", sProfileID);
                        ret = 1;
                    }
                }
            }

            return ret;
        }

        [LispFunction("SCManager_OVQuery")]
        public ResultBuffer SCManager_OVQuery(ResultBuffer rb) {
            // Returns one LISP list per object row with the requested fields in the order given;
            // errors are logged and the buffer is returned as far as filled.
            ResultBuffer rbOut = new ResultBuffer();
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 0) {
                    try {
                        string strFields = (string)args[0].Value;
                        string strWhere = string.Empty;
                        string strCurrentProfile = SCStd.GetUserSettingAsString("OBJEKTVERWALTUNG",
                            "AKTUELLESPROFIL");
                        if (args.Length > 1) {
                            // The optional second argument is added as a filter after the current
                            // profile's ID.
                            strWhere = "UNIQUEID='" + SqlText(strCurrentProfile) + "' AND " + (string)args[1].Value;
                        }

                        using (SQLiteTable db = new SQLiteTable(SCStd.GetDBKDir() + "SCObjects.db", "OBJEKTE")) {
                            string sFieldList = strFields;
                            // CODE_NR is added to the selected fields when missing, so the column
                            // passed as third argument to GetData is always part of the result.
                            if (!sFieldList.Contains("CODE_NR")) {
                                sFieldList += ",CODE_NR";
                            }

                            using (DataSet ds = db.GetData(sFieldList, strWhere, "CODE_NR")) {
                                if (ds.Tables[0].Rows.Count > 0) {
                                    // Field names are split on commas and used as given, so "NAME,
                                    // CODE_NR" looks up a column " CODE_NR" and fails.
                                    string[] fields = strFields.Split(',');
                                    string[] fieldTypes = new string[fields.Length];
                                    for (int ii = 0; ii < fields.Length; ii++) {
                                        fieldTypes[ii] = ds.Tables[0].Columns[fields[ii]].DataType.Name.ToUpper();
                                    }

                                    // Maps the .NET column type to the LISP type; Int64 and
                                    // Boolean columns go out as Int32, and an unknown type falls
                                    // back to the enum's default value.
                                    Dictionary<string, LispDataType> dicObjectSpaceType =
                                        new Dictionary<string, LispDataType> {
                                            { "STRING", LispDataType.Text },
                                            { "INT64", LispDataType.Int32 },
                                            { "BOOLEAN", LispDataType.Int32 },
                                            { "DOUBLE", LispDataType.Double }
                                        };
                                    foreach (DataRow dr in ds.Tables[0].Rows) {
                                        // Each row is framed by ListBegin and ListEnd, so two
                                        // fields give (value1 value2) per row.
                                        rbOut.Add(new TypedValue((int)LispDataType.ListBegin));
                                        for (int ii = 0; ii < fields.Length; ii++) {
                                            LispDataType caType;
                                            dicObjectSpaceType.TryGetValue(fieldTypes[ii], out caType);
                                            rbOut.Add(new TypedValue((int)caType, dr[fields[ii]]));
                                        }

                                        rbOut.Add(new TypedValue((int)LispDataType.ListEnd));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        ex.WriteSCErrorLog("Fehler bei OVQuery");
                    }
                }
            }

            return rbOut;
        }

        [LispFunction("SCManager_FieldGet")]
        public object SCManager_FieldGet(ResultBuffer rb) {
            // Returns one field of the current profile's object with the given code number,
            // converted by column type; no row or an unknown type returns null.
            object retVal = null;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length == 2) {
                    try {
                        string strField = (string)args[0].Value;
                        string strCode = (string)args[1].Value;
                        string strCurrentProfile =
                            SCStd.GetUserSettingAsString("OBJEKTVERWALTUNG", "AKTUELLESPROFIL");
                        using (SQLiteTable db = new SQLiteTable(SCStd.GetDBKDir() + "SCObjects.db", "OBJEKTE")) {
                            using (DataSet ds = db.GetData(strField,
                                       "UNIQUEID='" + SqlText(strCurrentProfile) + "' AND CODE_NR='" + SqlText(strCode) + "'")) {
                                if (ds.Tables[0].Rows.Count > 0) {
                                    string fieldType = ds.Tables[0].Columns[strField].DataType.Name.ToUpper();
                                    object fieldValue = ds.Tables[0].Rows[0][strField];
                                    switch (fieldType) {
                                        case "STRING":
                                            retVal = fieldValue;
                                            break;
                                        case "INT64":
                                            retVal = Convert.ToInt32(fieldValue.ToString());
                                            break;
                                        case "BOOLEAN":
                                            // Boolean values come back as 0 for false and 1
                                            // otherwise.
                                            retVal = fieldValue.ToString().ToLower() == "false" ? 0 : 1;
                                            break;
                                        case "DOUBLE":
                                            retVal = Convert.ToDouble(fieldValue.ToString());
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        ex.WriteSCErrorLog("Fehler bei OVQuery");
                    }
                }
            }

            return retVal;
        }

        [LispFunction("SCManager_GetSetting")]
        public object SCManager_GetSetting(ResultBuffer rb) {
            // Reads a user setting; a non-empty third argument is passed as default to the
            // default-aware reader.
            object retVal = null;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 1) {
                    try {
                        string iniSection = (string)args[0].Value;
                        string iniKey = (string)args[1].Value;
                        string defVal = string.Empty;
                        if (args.Length == 3) {
                            defVal = (string)args[2].Value;
                        }

                        if (defVal.Length > 0) {
                            retVal = SCStd.GetDefaultUserSettingAsString(iniSection, iniKey, defVal);
                        }
                        else {
                            retVal = SCStd.GetUserSettingAsString(iniSection, iniKey);
                        }
                    }
                    catch (Exception ex) {
                        ex.WriteSCErrorLog("Fehler beim Auslesen von UserSettings");
                    }
                }
            }

            return retVal;
        }

        [LispFunction("SCManager_SetUserSetting")]
        public object SCManager_SetUserSetting(ResultBuffer rb) {
            // Writes a user setting from section, key and value; the result is null in every case.
            object retVal = null;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length == 3) {
                    try {
                        string iniSection = (string)args[0].Value;
                        string iniKey = (string)args[1].Value;
                        string iniVal = (string)args[2].Value;
                        SCStd.SetUserSetting(iniSection, iniKey, iniVal);
                    }
                    catch (Exception ex) {
                        ex.WriteSCErrorLog("Fehler beim Schreiben von UserSettings");
                    }
                }
            }

            return retVal;
        }

        [LispFunction("SCManager_GetUsedProfiles")]
        public List<string> SCManager_GetUsedProfiles(ResultBuffer rb) {
            List<string> lstProfiles = new List<string>();

            // select all objects in current space
            Database db = HostApplicationServices.WorkingDatabase;
            // Collects the distinct profile IDs stored in the extended data of all entities that
            // carry the profile application's XData.
            Editor ed;
            Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;
            ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // The filter keeps only entities that have XData registered under this application
            // name.
            TypedValue[] tvs = new TypedValue[] {
                new TypedValue((int)DxfCode.XDataStart),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_OP")
            };
            SelectionFilter sf = new SelectionFilter(tvs);
            PromptSelectionResult psr = ed.SelectAll(sf);
            if (psr.Status == PromptStatus.OK) {
                SelectionSet ss = psr.Value;
                using (Transaction tr = tm.StartTransaction()) {
                    foreach (ObjectId id in ss.GetObjectIds()) {
                        Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        ResultBuffer xD = ent.GetXDataForApplication("SelraTix_OP");
                        if (xD != null) {
                            TypedValue[] args = xD.AsArray();
                            if (args.Length > 1) {
                                // Index 0 of the XData is the application name, so the profile ID
                                // is the first data item after it.
                                string strUID = (string)args[1].Value;
                                if (!lstProfiles.Contains(strUID)) {
                                    lstProfiles.Add(strUID);
                                }
                            }
                        }

                        ent.Dispose();
                    }
                }
            }

            return lstProfiles;
        }

        [LispFunction("SCManager_GetSN")]
        public string SCManager_GetSN(ResultBuffer rb) {
            // Returns the main serial number.
            string sn = string.Empty;
            sn = SCStd.GetMainSerial();
            return sn;
        }

        [LispFunction("SCManager_GetUserInfo")]
        public string SCManager_GetUserInfo(ResultBuffer rb) {
            string retVal = string.Empty;
            // Reads one key from LICENCE.INF in the licence data folder; the two support keys are
            // read with REGISTRIERUNGSINFO as second argument, every other key with USER.
            try {
                if (rb != null) {
                    TypedValue[] args = rb.AsArray();
                    if (args.Length > 0) {
                        var key = args[0].Value.ToString().ToUpper();
                        var infFile = Path.Combine(SCStd.GetSCLicDataDir(), "DBK", "LICENCE.INF");
                        if (File.Exists(infFile)) {
                            using (HPIniFile hpIni = new HPIniFile(infFile)) {
                                if (key == "SUPPORTHAENDLER" || key == "SUPPORTMAIL") {
                                    retVal = hpIni.Read(key, "REGISTRIERUNGSINFO");
                                }
                                else {
                                    retVal = hpIni.Read(key, "USER");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler in GetUserInfo");
            }

            return retVal;
        }

        [LispFunction("SCManager_GetAssemblies")]
        public ResultBuffer SCManager_GetAssemblies(ResultBuffer rb) {
            // Writes every loaded assembly to assemblies.log in the DBK folder and returns a list
            // of (module . version) pairs.
            Assembly[] AssembliesColl = AppDomain.CurrentDomain.GetAssemblies();
            ResultBuffer retVal = new ResultBuffer();
            using (StreamWriter sw = new StreamWriter(
                       new FileStream(Path.Combine(SCStd.GetDBKDir(), "assemblies.log"), FileMode.Create,
                           FileAccess.Write, FileShare.None))) {
                foreach (Assembly item in AssembliesColl) {
                    string Module = item.ManifestModule.Name;
                    string FullName = item.FullName;
                    sw.WriteLine(Module + " " + FullName);
                    if (FullName.Contains("Version=")) {
                        FullName = FullName.Substring(FullName.IndexOf("Version=") + "Version=".Length);
                        FullName = FullName.Remove(FullName.IndexOf(','));
                    }
                    else {
                        FullName = "";
                    }

                    retVal.Add(new TypedValue((int)LispDataType.ListBegin));
                    retVal.Add(new TypedValue((int)LispDataType.Text, Module));
                    retVal.Add(new TypedValue((int)LispDataType.Text, FullName));
                    // Closing with DottedPair turns each pair into a dotted LISP pair.
                    retVal.Add(new TypedValue((int)LispDataType.DottedPair));
                }

                sw.Flush();
                sw.Close();
            }

            return retVal;
        }

        [LispFunction("SCManager_GetVisualisierungstypen")]
        public string SCManager_GetVisualisierungsTypen(ResultBuffer rb) {
            // R#S#T#U#V#W
            string typen = "";
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length == 1) {
                    // Joins the names with '#', so three names A, B and C give A#B#C; any other
                    // argument count returns an empty string.
                    string[] arrTypen = SCStd.GetVisualizationNames(args[0].Value.ToString());
                    typen = String.Join("#", arrTypen);
                }
            }

            return typen;
        }

        [LispFunction("SCManager_DownloadFileContent")]
        public string SCManager_DownloadFileContent(ResultBuffer rb) {
            // Returns the downloaded text of the given file or an empty string; errors are logged.
            string strContents = string.Empty;
            string strFile = string.Empty;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                try {
                    if (args.Length == 1 && args[0].Value != null) {
                        strFile = args[0].Value.ToString();
                        strContents = SCStd.DownloadFileContent(strFile);
                    }
                }
                catch (Exception ex) {
                    ex.WriteSCErrorLog("Fehler beim Lesen der Datei " + strFile);
                }
            }

            return strContents;
        }

        [LispFunction("SCManager_UploadLicFile")]
        public bool SCManager_UploadLicFile(ResultBuffer rb) {
            // Uploads an existing licence file with the upload key; false when the file is missing
            // or the call throws.
            bool result = false;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                try {
                    if (args.Length == 2) {
                        string strLicFile = args[0].Value.ToString();
                        string strLicUploadKey = args[1].Value.ToString();
                        if (File.Exists(strLicFile)) {
                            result = SCStd.UploadLicFile(strLicFile, strLicUploadKey);
                        }
                    }
                }
                catch (Exception ex) {
                    ex.WriteSCErrorLog("Fehler beim Upload der Datei ");
                }
            }

            return result;
        }

        [LispFunction("SCManager_ReadFile")]
        public string SCManager_ReadFile(ResultBuffer rb) {
            // Reads a whole text file and turns every line break into a space, so the result is
            // one line; a missing file or error yields an empty string.
            string strResult = string.Empty;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                try {
                    if (args.Length == 1) {
                        string strFile = args[0].Value.ToString();
                        if (File.Exists(strFile)) {
                            strResult = File.ReadAllText(strFile);
                        }
                    }
                }
                catch (Exception ex) {
                    ex.WriteSCErrorLog("Fehler beim Lesen der Datei ");
                }
            }

            strResult = strResult.Replace(Environment.NewLine, " ");
            return strResult;
        }

        [LispFunction("SCManager_WriteFile")]
        public bool SCManager_WriteFile(ResultBuffer rb) {
            // Writes text to a file, asking first when it exists; the result is whether the file
            // exists afterwards, so declining to overwrite still returns true.
            string strFile = string.Empty;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                try {
                    if (args.Length == 2) {
                        strFile = args[0].Value.ToString();
                        if (!File.Exists(strFile) || MessageBox.Show(
                                "Die Datei " + strFile + " existiert bereits, soll ich sie überschreiben?",
                                "Datei erzeugen", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) == DialogResult.Yes) {
                            string strText = args[1].Value.ToString();
                            StreamWriter sw = new StreamWriter(strFile, false);
                            // Line breaks are written in the platform's own form.
                            sw.Write(strText.Replace("\r\n", Environment.NewLine));
                            sw.Flush();
                            sw.Close();
                        }
                    }
                }
                catch (Exception ex) {
                    ex.WriteSCErrorLog("Fehler beim Lesen der Datei ");
                }
            }

            return File.Exists(strFile);
        }

        [LispFunction("SCManager_EnCrypt")]
        public string SCManager_EnCrypt(ResultBuffer rb) {
            // Encrypts the argument with a key fixed in the code; SCManager_DeCrypt uses the same
            // key bytes, so its output reverses this one.
            string retVal = string.Empty;
            try {
                if (rb != null) {
                    TypedValue[] args = rb.AsArray();
                    if (args.Length == 1) {
                        string plainText = args[0].Value.ToString();
                        byte[] key = Encoding.ASCII.GetBytes("ENCRYPTION_KEY_PLACEHOLDER_32BYT");
                        IEncryptionServices Action = new EncryptionServices();
                        retVal = Action.EncryptString(plainText, key);
                    }
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler beim Verschlüsseln");
            }

            return retVal;
        }

        [LispFunction("SCManager_DeCrypt")]
        public string SCManager_DeCrypt(ResultBuffer rb) {
            // Decrypts with the same fixed key as SCManager_EnCrypt; any error is logged and an
            // empty string returned.
            string retVal = string.Empty;
            try {
                if (rb != null) {
                    TypedValue[] args = rb.AsArray();
                    if (args.Length == 1) {
                        string cipherText = args[0].Value.ToString();
                        byte[] key = Encoding.ASCII.GetBytes("ENCRYPTION_KEY_PLACEHOLDER_32BYT");
                        IEncryptionServices Action = new EncryptionServices();
                        retVal = Action.DecryptString(cipherText, key);
                    }
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler beim Entschlüsseln");
            }

            return retVal;
        }

        [LispFunction("SCManager_CloseBaseDrawing")]
        public void SCManager_CloseBaseDrawing(ResultBuffer rb) {
            // Closes the default empty drawing that the host opens at start, named Zeichnung1 or
            // Drawing1 with or without extension, when it holds fewer than two entities.
            try {
                DocumentCollection mgr = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
                foreach (Document doc in mgr) {
                    SCStd.WriteSCLog("Zeichnung " + doc.Name.ToUpper() + " offen");
                    if (doc.Name.ToUpper() == "ZEICHNUNG1.DWG" || doc.Name.ToUpper() == "DRAWING1.DWG" ||
                        doc.Name.ToUpper() == "ZEICHNUNG1" || doc.Name.ToUpper() == "DRAWING1") {
                        SCStd.WriteSCLog("Zeichnung " + doc.Name.ToUpper() + " soll geschlossen werden");
                        // Each candidate is made active first so its editor can select all
                        // entities; an empty selection counts as zero.
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = doc;
                        PromptSelectionResult lstSelect = doc.Editor.SelectAll();
                        SCStd.WriteSCLog("Zeichnung " + doc.Name.ToUpper() + "beinhaltet " +
                                         (lstSelect.Value?.Count ?? 0).ToString() + " Elemente");
                        if ((lstSelect.Value?.Count ?? 0) < 2) {
                            SCStd.WriteSCLog("Zeichnung " + doc.Name.ToUpper() + " -> CloseAndDiscard");
                            // Closed without saving, so any content in it is dropped.
                            doc.CloseAndDiscard();
                        }
                    }
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler beim Schließen von Zeichnung1");
            }
        }

        [LispFunction("SCManager_XPlanImportCodeList")]
        public bool SCManager_XPlanImportCodeList(ResultBuffer rb) {
            // Brings the XPlan code-list values of one version into the local XPlan database and
            // writes a protocol to CodeListImport_V<version>.txt in the DBK folder.
            bool isRes = false;
            try {
                if (rb != null) {
                    TypedValue[] args = rb.AsArray();
                    if (args != null && args.Length > 0 && args[0].Value != null) {
                        string versXPlan = args[0].Value.ToString();
                        // The version picks the database file, so 5.3 means XPlanGML.v5.3.db in
                        // the DBK folder; a missing file stops with a warning.
                        string strxPlanDB = Path.Combine(SCStd.GetDBKDir(), "XPlanGML.v" + versXPlan + ".db");
                        if (!File.Exists(strxPlanDB)) {
                            MessageBox.Show(
                                "Ich habe die XPlan-Datenbank (" + strxPlanDB + ") nicht gefunden.",
                                "XPlan-Codelisten importieren",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }

                        SQLiteTable dbAttribList = new SQLiteTable(strxPlanDB, "DEF_ATTLIST");
                        SQLiteTable dbAttrib = new SQLiteTable(strxPlanDB, "DEF_ATTVALUE");
                        using (StreamWriter sw = new StreamWriter(
                                   Path.Combine(SCStd.GetDBKDir(), "CodeListImport_V" + versXPlan + ".txt"), false)) {
                            sw.WriteLine("Suche Codelisten für XPlan Version " + versXPlan + "(" + strxPlanDB + ")");
                            string strCodelistenUrl =
                                SCStd.GetUserSettingAsString("XPLAN", "CODELISTEN_URL");
                            // The list of all code lists comes from the CODELISTEN_URL setting, or
                            // a fixed registry address when the setting is empty.
                            if (strCodelistenUrl.Length == 0) {
                                strCodelistenUrl =
                                    "https://registry.gdi-de.org/codelist/de.xleitstelle.xplanung/de.xleitstelle.xplanung.de.xml";
                            }

                            sw.WriteLine("Lese Liste aller Codelisten aus " + strCodelistenUrl);
                            XmlNodeList lCodes;
                            Cursor bakCursor = Cursor.Current;
                            // If the list cannot be loaded, the error goes to the protocol file
                            // and the method returns false.
                            try {
                                Cursor.Current = Cursors.WaitCursor;
                                XmlDocument xdoc = new XmlDocument();
                                xdoc.XmlResolver = null;
                                sw.WriteLine("Lade XML-Datei " + strCodelistenUrl);
                                xdoc.Load(strCodelistenUrl);
                                sw.WriteLine("XML-Datei " + strCodelistenUrl +
                                             " eingelesen, lese alle Nodes für de.xleitstelle.xplanung");
                                lCodes = xdoc.GetElementsByTagName("de.xleitstelle.xplanung");
                                sw.WriteLine(lCodes.Count + " Codelisten unter de.xleitstelle.xplanung gefunden");
                            }
                            catch (Exception exXml) {
                                sw.WriteLine("Fehler " + exXml.Message + " beim Einlesen von " + strCodelistenUrl);
                                Cursor.Current = bakCursor;
                                return false;
                            }
                            finally {
                                Cursor.Current = bakCursor;
                            }

                            int newAtts = 0;
                            int atts = 0;
                            int edAtts = 0;
                            if (lCodes != null && lCodes.Count > 0) {
                                foreach (XmlNode xNode in lCodes) {
                                    try {
                                        Cursor.Current = Cursors.WaitCursor;
                                        sw.WriteLine("Analysiere " + xNode.Name);
                                        if (xNode.Attributes != null && xNode.Attributes.Count > 0) {
                                            // The first attribute of each entry is the code-list
                                            // URL; its last segment is the list code, so a URL
                                            // ending /XP_Art loads /XP_Art/XP_Art.de.xml.
                                            string sCodeUrl = xNode.Attributes[0].Value;
                                            sw.WriteLine("Suche CodeListUrl: " + sCodeUrl);
                                            string clCode = sCodeUrl.Substring(sCodeUrl.LastIndexOf("/") + 1);
                                            string xmlCodelist = sCodeUrl + "/" + clCode + ".de.xml";
                                            sw.WriteLine("Verwende XML-Datei für Codeliste: " + xmlCodelist);
                                            try {
                                                XmlDocument xCodelist = new XmlDocument();
                                                xCodelist.XmlResolver = null;
                                                xCodelist.Load(xmlCodelist);
                                                XmlNodeList vals = xCodelist.GetElementsByTagName("value");
                                                // The list code must exist as NAME in DEF_ATTLIST;
                                                // otherwise the list is skipped.
                                                string sDEFATTLISTID =
                                                    dbAttribList.GetString("ID", "NAME='" + SqlText(clCode) + "'");
                                                sw.WriteLine("Attributlisten-ID für " + clCode +
                                                             " aus XPlan-DB: " + sDEFATTLISTID);
                                                string sInsert =
                                                    "insert into DEF_ATTVALUE (ATT_LIST,ATT_VALUE,ATT_DESC) values ('{0}','{1}','{2}')";
                                                string sEdit =
                                                    "update DEF_ATTVALUE set ATT_DESC='{0}' where ATT_LIST='{1}' and ATT_VALUE='{2}'";
                                                if (sDEFATTLISTID.Length > 0 && vals != null && vals.Count > 0) {
                                                    foreach (XmlNode valNode in vals) {
                                                        if (valNode.Attributes != null &&
                                                            valNode.Attributes.Count > 0) {
                                                            // Each value's code is the last segment of its URL;
                                                            // the German label becomes the description.
                                                            string sCodeValUrl = valNode.Attributes[0].Value;
                                                            string sCodeVal = sCodeValUrl
                                                                .Substring(sCodeValUrl.LastIndexOf("/") + 1);
                                                            string sLabel = string.Empty;
                                                            if (valNode["label"] != null) {
                                                                sLabel = valNode["label"].InnerText;
                                                                sw.WriteLine("Eintrag 'label' in " + valNode.Name +
                                                                             " gefunden");
                                                            }
                                                            else {
                                                                sw.WriteLine("Eintrag 'label' in " + valNode.Name +
                                                                             " nicht gefunden");
                                                            }

                                                            // An existing value with the same description is
                                                            // only counted, one with another description is
                                                            // updated, and a missing one is inserted and counted
                                                            // by the rows Execute reports.
                                                            if (dbAttrib.GetString("ATT_LIST",
                                                                    "ATT_LIST='" + SqlText(sDEFATTLISTID) + "' and ATT_VALUE='" +
                                                                    SqlText(sCodeVal) + "'").Length > 0) {
                                                                string sDesc = dbAttrib.GetString("ATT_DESC",
                                                                    "ATT_LIST='" + SqlText(sDEFATTLISTID) +
                                                                    "' and ATT_VALUE='" +
                                                                    SqlText(sCodeVal) + "'");
                                                                if (sDesc == sLabel) {
                                                                    sw.WriteLine("Attributeintrag für Listen-ID " +
                                                                                 sDEFATTLISTID + ", ATT_VALUE " +
                                                                                 sCodeVal +
                                                                                 ", ATT_DESC " + sLabel +
                                                                                 " schon vorhanden");
                                                                    atts++;
                                                                }
                                                                else {
                                                                    dbAttrib.Execute(String.Format(sEdit, SqlText(sLabel),
                                                                        SqlText(sDEFATTLISTID), SqlText(sCodeVal)));
                                                                    sw.WriteLine("Attributeintrag für Listen-ID " +
                                                                                 sDEFATTLISTID + ", ATT_VALUE " +
                                                                                 sCodeVal + ", ATT_DESC " + sLabel +
                                                                                 " wird geändert (Beschreibung war " +
                                                                                 sDesc + ")");
                                                                    edAtts++;
                                                                }
                                                            }
                                                            else {
                                                                sw.WriteLine("Attributeintrag für Listen-ID " +
                                                                             sDEFATTLISTID + ", ATT_VALUE " +
                                                                             sCodeVal +
                                                                             ", ATT_DESC " + sLabel + " wird ergänzt");
                                                                newAtts += dbAttrib.Execute(String.Format(sInsert,
                                                                    SqlText(sDEFATTLISTID), SqlText(sCodeVal), SqlText(sLabel)));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception exCode) {
                                                // Errors of one code list are written to the
                                                // protocol and the next list is processed.
                                                sw.WriteLine("Fehler " + exCode.Message + " bei der Analyse von " +
                                                             xmlCodelist);
                                            }
                                        }
                                    }
                                    catch (Exception exCodelist) {
                                        sw.WriteLine("Fehler " + exCodelist.Message + " bei der Analyse von " +
                                                     xNode.Name);
                                    }
                                    finally {
                                        Cursor.Current = bakCursor;
                                    }
                                }

                                // The summary appears only when the list contained entries; isRes
                                // becomes true in that case alone.
                                MessageBox.Show("Ich habe " + newAtts + " Attribut" + (newAtts == 1 ? "" : "e") +
                                                " ergänzt." +
                                                Environment.NewLine + "Ich habe " + edAtts + " Attribut" +
                                                (edAtts == 1 ? "" : "e") +
                                                " geändert." + Environment.NewLine + atts + " Attribut" +
                                                (atts == 1 ? " war" : "e waren") + " bereits in der Datenbank vorhanden.",
                                    "XPlan-Codelisten importieren",
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                                isRes = true;
                            }
                        }
                    }
                }
                else {
                    // Without a version argument the user is told which values are expected.
                    MessageBox.Show(
                        "Keine XPlan-Version übergeben!" + Environment.NewLine +
                        "Bitte geben Sie die Versionsnummer (z.B. 5.2,5.3 oder 6) als Parameter mit.",
                        "XPlan-Codelisten importieren",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler beim Einlesen der XPlan-Codelisten");
            }

            return isRes;
        }

        [LispFunction("SCManager_XPlanUpdateImportTable")]
        public void SCManager_XPlanUpdateImportTable(ResultBuffer rb) {
            try {
                if (rb != null) {
                    TypedValue[] args = rb.AsArray();
                    // Fills CONV_IMPORT in the XPlan database with the objects of one profile that
                    // carry an XPlan ID for the given version.
                    if (args != null && args.Length > 1 && args[0].Value != null && args[1].Value != null) {
                        string versXPlan = args[0].Value.ToString();
                        string strUID = args[1].Value.ToString();
                        string strxPlanDB = Path.Combine(SCStd.GetDBKDir(), "XPlanGML.v" + versXPlan + ".db");
                        string strObjDB = Path.Combine(SCStd.GetDBKDir(), "SCObjects.db");
                        if (!File.Exists(strxPlanDB)) {
                            MessageBox.Show("Ich habe die XPlan-Datenbank (" + strxPlanDB + ") nicht gefunden.",
                                "XPlan-Importtabelle erstellen",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        SQLiteTable dbObjects = new SQLiteTable(strObjDB, "OBJEKTE");
                        // The ID column is named from the version without points, so 5.3 reads
                        // XPL53ID, and only objects with a value above 0 are taken.
                        string s = "XPL" + versXPlan.Replace(".", "") + "ID";
                        var dt = dbObjects.GetDataTable(s + ",CODE_NR", s + ">0 and UNIQUEID='" + SqlText(strUID) + "'");
                        if (dt.Rows.Count > 0) {
                            string strInsert =
                                "insert into CONV_IMPORT (SCHEMA_ID,SC_PROF,SC_CODE,CASE_ID) values ({0},'{1}','{2}',{3})";
                            SQLiteTable dbImport = new SQLiteTable(strxPlanDB, "CONV_IMPORT");
                            int i = 0;
                            string sSI = "1";
                            foreach (DataRow dr in dt.Rows) {
                                string strCase = DBNull.Value.Equals(dr[s]) ? "" : dr[s].ToString();
                                string strCode = DBNull.Value.Equals(dr["CODE_NR"]) ? "" : dr["CODE_NR"].ToString();
                                if (strCase.Length > 0 && strCode.Length > 0) {
                                    object o = dbImport.GetValue("CASE_ID",
                                        "SCHEMA_ID=" + sSI + " AND SC_PROF='" + SqlText(strUID) + "' AND SC_CODE='" + SqlText(strCode) + "'");
                                    // A row is inserted only when no CASE_ID exists yet for this
                                    // schema, profile and code, so repeated calls add no
                                    // duplicates.
                                    if (!(o != null && o.ToString().Length > 0)) {
                                        i += dbImport.Execute(string.Format(strInsert, sSI, SqlText(strUID), SqlText(strCode), strCase));
                                    }
                                }
                            }

                            dbImport.Dispose();
                        }

                        // The second pass reads the column with the _FP suffix and writes it under
                        // schema 2 instead of 1.
                        s = "XPL" + versXPlan.Replace(".", "") + "ID_FP";
                        dt = dbObjects.GetDataTable(s + ",CODE_NR", s + ">0 and UNIQUEID='" + SqlText(strUID) + "'");
                        if (dt.Rows.Count > 0) {
                            string strInsert =
                                "insert into CONV_IMPORT (SCHEMA_ID,SC_PROF,SC_CODE,CASE_ID) values ({0},'{1}','{2}',{3})";
                            SQLiteTable dbImport = new SQLiteTable(strxPlanDB, "CONV_IMPORT");
                            int i = 0;
                            string sSI = "2";
                            foreach (DataRow dr in dt.Rows) {
                                string strCase = DBNull.Value.Equals(dr[s]) ? "" : dr[s].ToString();
                                string strCode = DBNull.Value.Equals(dr["CODE_NR"]) ? "" : dr["CODE_NR"].ToString();
                                if (strCase.Length > 0 && strCode.Length > 0) {
                                    object o = dbImport.GetValue("CASE_ID",
                                        "SCHEMA_ID=" + sSI + " AND SC_PROF='" + SqlText(strUID) + "' AND SC_CODE='" + SqlText(strCode) + "'");
                                    if (!(o != null && o.ToString().Length > 0)) {
                                        i += dbImport.Execute(string.Format(strInsert, sSI, SqlText(strUID), SqlText(strCode), strCase));
                                    }
                                }
                            }

                            dbImport.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler beim Erzeugen der XPlan-Importfunktionen");
            }
        }

        [LispFunction("SCManager_SelectXPlanGMLObject")]
        public int SCManager_SelectXPlanGMLObject(ResultBuffer rb) {
            // Opens the XPlan object selection for a version and preselected ID and returns the
            // chosen ID; a null buffer returns 0.
            string sVers = "";
            int iSelID = 0;
            if (rb != null) {
                if (rb.AsArray().Length > 0) {
                    sVers = rb.AsArray()[0].Value.ToString();
                    // Version 6.0 is passed on as 6.
                    if (sVers == "6.0") {
                        sVers = "6";
                    }
                }

                if (rb.AsArray().Length > 1) {
                    iSelID = Convert.ToInt32(rb.AsArray()[1].Value.ToString());
                }
            }
            else {
                return 0;
            }

            var dlgXP = new dlgObjectManagement_XPlanung(sVers, iSelID);
            dlgXP.ShowDialog();
            // The dialog's XPlanID is returned as int after the modal dialog closes.
            iSelID = (int)dlgXP.XPlanID;
            return iSelID;
        }

        [LispFunction("SCManager_SetDialogScaling")]
        public void SCManager_SetDialogScaling(ResultBuffer rb) {
            // Stores the first argument as the dialog scaling setting.
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 0) {
                    string sVar = args[0].Value.ToString();
                    SCStd.SetUserSetting("CAD", "SCALINGENABLED", sVar);
                }
            }
        }

        [LispFunction("SCManager_IsRegistered")]
        public string SCManager_IsRegistered(ResultBuffer rb) {
            // Returns 1 only when the registration status in LICENCE.INF reads REGISTERED in any
            // case; an empty value or an error gives 0.
            var sVar = "0";
            try {
                HPIniFile iniFile = new HPIniFile(Path.Combine(SCStd.GetDBKDir(), "LICENCE.INF"));
                string sRegState = iniFile.Read("STATUS", "REGISTRIERUNG");
                if (sRegState.Length == 0) {
                    sVar = "0";
                }
                else {
                    sVar = sRegState.ToUpper() == "REGISTERED" ? "1" : "0";
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler beim Ermitteln des Registrierungsstatus");
            }

            return sVar;
        }

        [LispFunction("SCManager_Is_Licensed_Module")]
        public bool SCManager_Is_Licensed_Module(ResultBuffer rb) {
            bool iVar = false;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 0) {
                    string _val = args[0].Value.ToString();
                    iVar = true;
                }
            }

            return iVar;
        }

        [LispFunction("SCManager_getlicences")]
        public bool SCManager_getlicences(ResultBuffer rb) {
            return true;
        }

        [LispFunction("SCManager_GetNeededModuleList")]
        public bool SCManager_GetNeededModuleList(ResultBuffer rb) {
            return true;
        }

        [LispFunction("SCManager_GetModulesForPackage")]
        public bool SCManager_GetModulesForPackage(ResultBuffer rb) {
            return true;
        }

        [LispFunction("SCManager_GetPackages")]
        public bool SCManager_GetPackages(ResultBuffer rb) {
            return true;
        }

        [LispFunction("SCManager_is_licensed_modulelist aModules")]
        public bool SCManager_is_licensed_modulelist(ResultBuffer rb) {
            return true;
        }

        [LispFunction("SCManager_GetComputerNumber")]
        public string SCManager_GetComputerNumber(ResultBuffer rb) {
            // Returns the host name from the licence module; an argument of "1" passes true,
            // anything else false, and no arguments call the parameterless form.
            string sVar = string.Empty;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 0) {
                    string _val = args[0].Value.ToString();
                    sVar = SCLicence.GetHostName((_val == "1" ? true : false));
                }
            }
            else {
                sVar = SCLicence.GetHostName();
            }

            return sVar;
        }

        [LispFunction("SCManager_ShowLicenceUserList")]
        public void SCManager_ShowLicenceUserList(ResultBuffer rb) {
            // Shows the licence user list modally, or modeless when the first argument is anything
            // other than "1".
            bool isDialog = true;
            if (rb != null) {
                TypedValue[] args = rb.AsArray();
                if (args.Length > 0) {
                    string strValue = Convert.ToString(args[0].Value);
                    isDialog = strValue == "1";
                }
            }

            dlgUserlist userList = new dlgUserlist();
            if (isDialog) {
                userList.ShowDialog();
            }
            else {
                userList.Show();
            }
        }

        [LispFunction("SCManager_ShowLicenceRegistration")]
        public void SCManager_ShowLicenceRegistration(ResultBuffer rb) {
            SCLicence.ShowRegistrationWindow();
        }

        [LispFunction("SCManager_CheckHostName")]
        public void SCManager_CheckHostName(ResultBuffer rb) {
            SCLicence.GetLicInfoFromLicFile("DEMO", "00001", "User");
            SCLicence.GetLicInfoFromLicFile("DEMO", "00001", "Ablauf");
            SCLicence.CheckHostName();
        }

        [LispFunction("SCManager_OnlineRegistration")]
        public void SCManager_OnlineRegistration(ResultBuffer rb) {
            // Opens the proxy settings when the new-licence dialog returns Yes.
            if (SCLicence.ShowNewLicenceDialog() == DialogResult.Yes) {
                SCManager_ShowProxySettings(null);
            }
        }

        public static void ExecuteCADCommand(string Command) {
            // Queues a command or LISP expression on the active document; without an active
            // document nothing is sent.
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            try {
                // A trailing space acts as Enter at the command line, so the expression is
                // submitted once it reaches the prompt.
                if (!Command.EndsWith(" ")) {
                    Command += " ";
                }

                if (doc != null) {
                    // SendStringToExecute runs the string after the current command returns,
                    // without activating the document and with echo on, so the caller continues
                    // before the command has run.
                    doc.SendStringToExecute(Command, false, false, true);
                }
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler bei Ausführen von " + Command + " in CAD");
            }

            doc = null;
            ed = null;
        }

        private void InitEditor() {
            // Fills m_Editor from the active document only when it is still unset.
            if (m_Editor == null) {
                m_Editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument
                    .Editor;
            }
        }

        // ProjectArchiv
        [LispFunction("SCManager_ProjectArchiv")]
        public ResultBuffer SCManager_ProjectArchiv(ResultBuffer Name) {
            // Accepts exactly one text argument, the project name, and opens the archive dialog
            // for it; the result is always null.
            if (Name == null) {
                return null;
            }

            string sProjektName;
            TypedValue[] args = Name.AsArray();
            if (args.Length == 1 && args[0].TypeCode == (int)LispDataType.Text) {
                sProjektName = args[0].Value.ToString();
            }
            else {
                return null;
            }

            SCManager_OpenArchivDialog(sProjektName);
            return null;
        }

        [CommandMethod("SC_ProjectRestore")]
        public void SC_ProjectRestore() {
            // Restores a project from an archive zip chosen by the user, logging each step to
            // ArchivRestore.xml in the DBK folder.
            Dictionary<string, string> colDir = new Dictionary<string, string>();
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter = "Archiv-Dateien (*.zip)|*.zip";
            if (ofd.ShowDialog() == DialogResult.OK) {
                string strArchiveName = ofd.FileName;
                if (File.Exists(strArchiveName)) {
                    Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument
                        .Editor;
                    ed.WriteMessage("Archivdatei: " + strArchiveName + "\n");
                    System.Windows.Forms.Application.DoEvents();
                    // The temp folder name is SCArchiv followed by year, two-digit month, day,
                    // hour, minute and second, so each run extracts into its own folder.
                    string strTempPath = Path.GetTempPath() + "SCArchiv" + DateTime.Today.Year +
                                         DateTime.Today.Month.ToString().PadLeft(2, '0') +
                                         DateTime.Today.Day.ToString().PadLeft(2, '0') +
                                         DateTime.Now.Hour.ToString().PadLeft(2, '0') +
                                         DateTime.Now.Minute.ToString().PadLeft(2, '0') +
                                         DateTime.Now.Second.ToString().PadLeft(2, '0') + Path.DirectorySeparatorChar;
                    // The log file is created new on each run.
                    using (XmlWriter xml = XmlWriter.Create(Path.Combine(SCStd.GetDBKDir(), "ArchivRestore.xml"))) {
                        try {
                            xml.WriteStartDocument();
                            xml.WriteStartElement("Projektwiederherstellung");
                            xml.WriteStartElement("Archivinfo");
                            xml.WriteElementString("ArchiveName", strArchiveName);
                            xml.WriteElementString("TempPath", strTempPath);
                            xml.WriteEndElement();
                            Directory.CreateDirectory(strTempPath);
                            var za = ZipFile.OpenRead(strArchiveName);
                            ed.WriteMessage("Ich extrahiere " + za.Entries.Count.ToString() +
                                            " Dateien aus dem Projektarchiv...\n");
                            za.ExtractToDirectory(strTempPath);
                            ed.WriteMessage("Ich analysiere die Archivdateien...\n");
                            System.Windows.Forms.Application.DoEvents();
                            // ArchivInfo.xml describes the archive; without it nothing is
                            // restored.
                            if (!File.Exists(strTempPath + "ArchivInfo.xml")) {
                                ed.WriteMessage("\n");
                                MessageBox.Show("Ich habe keine Archivinformationen gefunden!" + Environment.NewLine +
                                                "Ich kann das Projekt nicht wiederherstellen!",
                                    "Projektwiederherstellung",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }

                            XDocument xInfoDoc = XDocument.Load(strTempPath + "ArchivInfo.xml");
                            xml.WriteStartElement("ProjectData");
                            IEnumerable<XElement> items = from el in xInfoDoc.Descendants("ProjectInfo").Elements("Name")
                                select el;
                            // The first ProjectInfo/Name element names the project; when none
                            // exists First throws and the outer catch writes the error to the log.
                            string projektName = items.First().Value;
                            xml.WriteElementString("ProjectName", projektName);
                            bool toProject = false;
                            using (SQLiteTable db = new SQLiteTable(Path.Combine(SCStd.GetProjectDBDir(), "SCProjekte.db"),
                                       "PROJEKTE")) {
                                // If the project exists, No stops the restore and Yes merges into
                                // it, so its directories are used instead of the archive's.
                                if (db.Exists("NAME", projektName)) {
                                    if (MessageBox.Show("Ich habe das Projekt " + projektName +
                                                        " bereits in der Projektliste gefunden.\n Soll ich die Daten in das bestehende Projekt integrieren?",
                                            "Projektimport",
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) {
                                        xml.WriteElementString("RestoreInfo",
                                            "Daten werden nicht in existierendes Projekt " + projektName +
                                            " integriert. Vorgang abgebrochen");
                                        xml.WriteEndElement();
                                        xml.WriteEndDocument();
                                        return;
                                    }
                                    else {
                                        xml.WriteElementString("RestoreInfo",
                                            "Daten werden in existierendes Projekt " + projektName +
                                            " integriert.");
                                        toProject = true;
                                    }
                                }

                                // Each ProjectDirectories entry names a tab, its folder and the
                                // PROJEKTE column; colDir maps that column to the target folder,
                                // and a repeated column name makes Add throw.
                                items = from el in xInfoDoc.Descendants("ProjectInfo").Elements("ProjectDirectories")
                                    select el;
                                List<string[]> fileItems = new List<string[]>();
                                foreach (XElement item in items) {
                                    XElement el = item.Element("TabName");
                                    string tabName = el.Value;
                                    el = item.Element("TabDirectory");
                                    string tabDir = el.Value;
                                    el = item.Element("DBFieldName");
                                    string tabTitle = el.Value;
                                    if (toProject) {
                                        string projektDir = (string)db.GetValue(tabTitle, "NAME='" + SqlText(projektName) + "'");
                                        fileItems.Add(new[] { tabTitle, projektDir });
                                        colDir.Add(tabTitle, projektDir);
                                    }
                                    else {
                                        fileItems.Add(new[] { tabTitle, tabDir });
                                        colDir.Add(tabTitle, tabDir);
                                    }
                                }

                                if (!toProject) {
                                    // Projekt anlegen
                                    string insProject =
                                        "insert into projekte (NAME,BEARBEITER,BEARB_NAME,ERZEUGER,ERZ_NAME,K_PFAD,M_PFAD,R_PFAD,S_PFAD,T_PFAD,Z_PFAD) values ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}')";
                                    // Creating a new project needs all six folder columns in
                                    // colDir, since each is read with Value.ToString().
                                    string kPath = colDir.FirstOrDefault(x => x.Key == "K_PFAD").Value.ToString();
                                    xml.WriteStartElement("ProjectCreate");
                                    try {
                                        int i = db.Execute(String.Format(insProject, SqlText(projektName),
                                            SqlText(Environment.MachineName),
                                            SqlText(Environment.UserName), SqlText(Environment.MachineName),
                                            SqlText(Environment.UserName),
                                            SqlText(colDir.FirstOrDefault(x => x.Key == "K_PFAD").Value.ToString()),
                                            SqlText(colDir.FirstOrDefault(x => x.Key == "M_PFAD").Value.ToString()),
                                            SqlText(colDir.FirstOrDefault(x => x.Key == "R_PFAD").Value.ToString()),
                                            SqlText(colDir.FirstOrDefault(x => x.Key == "S_PFAD").Value.ToString()),
                                            SqlText(colDir.FirstOrDefault(x => x.Key == "T_PFAD").Value.ToString()),
                                            SqlText(colDir.FirstOrDefault(x => x.Key == "Z_PFAD").Value.ToString())));
                                    }
                                    catch (Exception ex) {
                                        ex.WriteSCErrorLog(
                                            "Fehler bei Projektwiederherstellung - Einfügen eines neuen Projektes");
                                    }

                                    xml.WriteElementString("NAME", projektName);
                                    xml.WriteElementString("BEARBEITER", Environment.MachineName);
                                    xml.WriteElementString("BEARB_NAME", Environment.UserName);
                                    xml.WriteElementString("ERZEUGER", Environment.MachineName);
                                    xml.WriteElementString("ERZ_NAME", Environment.UserName);
                                    foreach (string[] curDir in fileItems) {
                                        xml.WriteElementString(curDir[0], curDir[1].ToString());
                                    }

                                    xml.WriteEndElement();
                                }

                                xml.WriteEndElement();
                            }

                            // Dateien der Projektverzeichnisse kopieren
                            xml.WriteStartElement("ProjectFiles");
                            // Each archived file has a name and a path; a Location element, when
                            // present, replaces the path.
                            items = from el in xInfoDoc.Descendants("Files").Elements("File") select el;
                            List<string[]> copyList = new List<string[]>();
                            foreach (XElement item in items) {
                                XElement el = item.Element("FileName");
                                string fName = el.Value;
                                el = item.Element("PathName");
                                string path = el.Value;
                                if (item.Element("Location") != null) {
                                    el = item.Element("Location");
                                    path = el.Value;
                                }

                                el = item.Element("FullFileName");
                                string sfName = el.Value;
                                copyList.Add(new[] { fName, path, sfName });
                            }

                            foreach (string[] CopyFile in copyList) {
                                string[] project;
                                // A path naming one of the six folder columns is replaced by its
                                // target folder from colDir; any other path is used as a folder as
                                // given.
                                if (@"K_PFAD S_PFAD R_PFAD M_PFAD Z_PFAD T_PFAD".Contains(CopyFile[1])) {
                                    project = new[] {
                                        colDir.FirstOrDefault(x => x.Key == CopyFile[1]).Key.ToString(),
                                        colDir.FirstOrDefault(x => x.Key == CopyFile[1]).Value.ToString()
                                    };
                                }
                                else {
                                    project = new[] { "", CopyFile[1] };
                                }

                                // Verzeichnis erzeugen
                                if (!Directory.Exists(project[1])) {
                                    // Target folders are created when missing.
                                    xml.WriteElementString("Directory", "Erzeuge " + project[1]);
                                    Directory.CreateDirectory(project[1]);
                                }

                                // A file is copied only when the target has no file of that name
                                // and both paths stay within their folders; existing files are
                                // never overwritten.
                                if (Directory.Exists(project[1]) && !File.Exists(Path.Combine(project[1], CopyFile[0])) &&
                                    IsInDirectory(strTempPath, Path.Combine(strTempPath, CopyFile[0])) &&
                                    IsInDirectory(project[1], Path.Combine(project[1], CopyFile[0]))) {
                                    xml.WriteStartElement("ProjectFile");
                                    xml.WriteElementString("FileName", CopyFile[0]);
                                    xml.WriteElementString("SourceDirectory", strTempPath);
                                    xml.WriteElementString("TargetDirectory", project[1]);
                                    File.Copy(Path.Combine(strTempPath, CopyFile[0]),
                                        Path.Combine(project[1], CopyFile[0]));
                                    xml.WriteEndElement();
                                }
                            }

                            xml.WriteEndElement();
                            xml.WriteStartElement("Objectprofiles");
                            // Each archived profile has name, ID, table and description, plus
                            // lists of preview, block, hatch and linetype files tagged with the
                            // profile's archive ID.
                            items = from el in xInfoDoc.Descendants("ObjectProfiles").Elements("Profile")
                                select el;
                            List<string[]> profiles = new List<string[]>();
                            List<string[]> previewFiles = new List<string[]>();
                            List<string[]> blockFiles = new List<string[]>();
                            List<string[]> hatchFiles = new List<string[]>();
                            List<string[]> linetypeFiles = new List<string[]>();
                            foreach (XElement item in items) {
                                XElement el = item.Element("Name");
                                string profileName = el.Value;
                                el = item.Element("ID");
                                string profileID = el.Value;
                                el = item.Element("Table");
                                string profileTable = el.Value;
                                el = item.Element("Description");
                                string profileDesc = el.Value;
                                profiles.Add(new[] { profileName, profileID, profileDesc, profileTable });
                                foreach (XElement el1 in from el2 in item.Descendants("PreviewFiles").Elements("PreviewFile")
                                             select el2) {
                                    previewFiles.Add(new[] { profileID, el1.Element("PreviewFileName").Value });
                                }

                                foreach (XElement el2 in from el2 in item.Descendants("Blocks").Elements("Block") select el2
                                        ) {
                                    blockFiles.Add(new[] {
                                        profileID,
                                        el2.Element("BlockFileName").Value,
                                        el2.Element("BlockSubPath").Value
                                    });
                                }

                                foreach (XElement el3 in from el2 in item.Descendants("Hatches").Elements("Hatch")
                                             select el2) {
                                    hatchFiles.Add(new[] { profileID, el3.Element("HatchFileName").Value });
                                }

                                foreach (XElement el3 in from el2 in item.Descendants("Linetypes").Elements("Linetype")
                                             select el2) {
                                    linetypeFiles.Add(new[] { profileID, el3.Element("LinetypeFileName").Value });
                                }
                            }

                            using (SQLiteTable db = new SQLiteTable(
                                       Path.Combine(SCStd.GetDBKDir(), "SCObjects.db"), "PROFILE")) {
                                using (SQLiteTable dbObjects = new SQLiteTable(
                                           Path.Combine(SCStd.GetDBKDir(), "SCObjects.db"), "OBJEKTE")) {
                                    foreach (string[] profile in profiles) {
                                        bool importProfile = true;
                                        bool overwriteProfile = false;
                                        xml.WriteStartElement("ObjectProfile");
                                        xml.WriteElementString("ObjectProfileName", profile[0]);
                                        xml.WriteElementString("ObjectProfileID", profile[1]);
                                        // An existing profile ID leads to a question: Yes deletes
                                        // the PROFILE row and restores under the same ID, No skips
                                        // the profile.
                                        if (db.Exists("UNIQUEID", profile[1])) {
                                            xml.WriteElementString("ObjectProfileCheck",
                                                profile[0] + "(ID: " + profile[1] + ") existiert bereits");
                                            if (MessageBox.Show(
                                                    "Ich habe ein Objektprofil mit der Kennung " + profile[1] + " (" +
                                                    profile[0] + ") in der Liste der vorhandenen Objektprofile gefunden." +
                                                    Environment.NewLine + "Soll ich das existierende Obektprofil überschreiben?",
                                                    "Projektwiederherstellung", MessageBoxButtons.YesNo,
                                                    MessageBoxIcon.Question) == DialogResult.Yes) {
                                                db.Execute("delete from profile where uniqueid='" + SqlText(profile[1]) + "'");
                                                overwriteProfile = true;
                                            }
                                            else {
                                                importProfile = false;
                                            }
                                        }

                                        if (importProfile) {
                                            xml.WriteStartElement("ObjectProfileCreation");
                                            // An overwritten profile comes back under its own ID, so its objects stay with it.
                                            string profileID = overwriteProfile ? profile[1] : SCStd.CreateUniqueID();
                                            try {
                                                string insProfile =
                                                    "insert into profile (UNIQUEID,PNAME,INFO) values ('{0}','{1}','{2}')";
                                                db.Execute(string.Format(insProfile, SqlText(profileID), SqlText(profile[0]), SqlText(profile[2])));
                                                xml.WriteElementString("UNIQEID", profileID);
                                                xml.WriteElementString("NAME", profile[0]);
                                                xml.WriteElementString("INFO", profile[2]);
                                            }
                                            catch (Exception ex) {
                                                ex.WriteSCErrorLog("Fehler beim Anlegen eines neuen Profils bei der Projektwiederherstellung");
                                            }

                                            // The preview folder uses the ID the profile is
                                            // restored under, which differs from the archive ID
                                            // for a new profile.
                                            string previewDir = Path.Combine(SCStd.GetDataDir(), "GFK", "PREVIEWS", profileID);
                                            if (!Directory.Exists(previewDir)) {
                                                Directory.CreateDirectory(previewDir);
                                            }

                                            if (Directory.Exists(previewDir)) {
                                                xml.WriteStartElement("PreviewFiles");
                                                xml.WriteElementString("Count", previewFiles.Count.ToString());
                                                // All archived previews are walked, but only those
                                                // tagged with this profile's archive ID and not yet
                                                // present are copied; the others are logged as
                                                // existing.
                                                foreach (string[] preFile in previewFiles) {
                                                    if (!IsInDirectory(strTempPath, Path.Combine(strTempPath, preFile[1])) ||
                                                        !IsInDirectory(previewDir, Path.Combine(previewDir, preFile[1]))) {
                                                        continue;
                                                    }

                                                    xml.WriteStartElement("PreviewFile");
                                                    xml.WriteElementString("PreviewFileName", preFile[1]);
                                                    xml.WriteElementString("SourceDirectory", strTempPath);
                                                    xml.WriteElementString("TargetDirectory", previewDir);
                                                    string previewFileName = Path.Combine(previewDir, preFile[1]);
                                                    if (profile[1] == preFile[0] && !File.Exists(previewFileName)) {
                                                        xml.WriteElementString("AlreadyExists", "No");
                                                        File.Copy(Path.Combine(strTempPath, preFile[1]),
                                                            previewFileName);
                                                    }
                                                    else {
                                                        xml.WriteElementString("AlreadyExists", "Ja");
                                                    }

                                                    xml.WriteEndElement();
                                                }

                                                xml.WriteEndElement();
                                            }

                                            xml.WriteEndElement();
                                        }

                                        xml.WriteEndElement();
                                    }
                                }
                            }

                            // Pfade ermitteln
                            List<string> supportPaths = GetAcadSupportPath();
                            // Bloecke
                            xml.WriteStartElement("BlockFiles");
                            // Support folders are found by their trailing GFK, PAT or LIN segment,
                            // so the entries must end with a separator; when none matches, Find
                            // returns null and CreateDirectory throws into the outer catch.
                            string strDir = supportPaths.Find(s => s.ToUpper().EndsWith(Path.DirectorySeparatorChar + "GFK" + Path.DirectorySeparatorChar));
                            if (!Directory.Exists(strDir)) {
                                Directory.CreateDirectory(strDir);
                            }

                            if (Directory.Exists(strDir)) {
                                xml.WriteElementString("Count", blockFiles.Count.ToString());
                                foreach (string[] curFile in blockFiles) {
                                    string curDir = strDir;
                                    // A block sub path inside the GFK folder is appended and
                                    // created; if creating fails the file goes to the GFK folder
                                    // itself.
                                    if (curFile[2].Length > 0 && IsInDirectory(strDir, strDir + curFile[2])) {
                                        curDir = curDir + curFile[2];
                                        if (!Directory.Exists(curDir)) {
                                            Directory.CreateDirectory(curDir);
                                            if (!Directory.Exists(curDir)) {
                                                curDir = strDir;
                                            }
                                        }
                                    }

                                    if (!IsInDirectory(strTempPath, Path.Combine(strTempPath, curFile[1])) ||
                                        !IsInDirectory(curDir, Path.Combine(curDir, curFile[1]))) {
                                        continue;
                                    }

                                    xml.WriteStartElement("BlockFile");
                                    xml.WriteElementString("BlockFileName", curFile[1]);
                                    xml.WriteElementString("SourceDirectory", strTempPath);
                                    xml.WriteElementString("TargetDirectory", curDir);
                                    // Blocks already present are logged and kept; only missing
                                    // ones are copied.
                                    if (!File.Exists(curDir + curFile[1])) {
                                        xml.WriteElementString("AlreadyExists", "Nein");
                                        File.Copy(Path.Combine(strTempPath, curFile[1]), Path.Combine(curDir, curFile[1]));
                                    }
                                    else {
                                        xml.WriteElementString("AlreadyExists", "Ja");
                                    }

                                    xml.WriteEndElement();
                                }
                            }

                            xml.WriteEndElement();
                            // Schraffuren
                            xml.WriteStartElement("HatchFiles");
                            // Hatch pattern files go to the PAT support folder, with the same
                            // containment checks and no overwriting.
                            strDir = supportPaths.Find(s => s.ToUpper().EndsWith(Path.DirectorySeparatorChar + "PAT" + Path.DirectorySeparatorChar));
                            if (!Directory.Exists(strDir)) {
                                Directory.CreateDirectory(strDir);
                            }

                            if (Directory.Exists(strDir)) {
                                xml.WriteElementString("Count", hatchFiles.Count.ToString());
                                foreach (string[] curFile in hatchFiles) {
                                    if (!IsInDirectory(strTempPath, Path.Combine(strTempPath, curFile[1])) ||
                                        !IsInDirectory(strDir, Path.Combine(strDir, curFile[1]))) {
                                        continue;
                                    }

                                    xml.WriteStartElement("HatchFile");
                                    xml.WriteElementString("HatchFileName", curFile[1]);
                                    xml.WriteElementString("SourceDirectory", strTempPath);
                                    xml.WriteElementString("TargetDirectory", strDir);
                                    if (!File.Exists(strDir + curFile[1])) {
                                        xml.WriteElementString("AlreadyExists", "Nein");
                                        File.Copy(Path.Combine(strTempPath, curFile[1]), Path.Combine(strDir, curFile[1]));
                                    }
                                    else {
                                        xml.WriteElementString("AlreadyExists", "Ja");
                                    }

                                    xml.WriteEndElement();
                                }
                            }

                            xml.WriteEndElement();
                            // Linientypen
                            xml.WriteStartElement("LineTypeFiles");
                            // Linetype files go to the LIN support folder under the same rules as
                            // hatches.
                            strDir = supportPaths.Find(s => s.ToUpper().EndsWith(Path.DirectorySeparatorChar + "LIN" + Path.DirectorySeparatorChar));
                            if (!Directory.Exists(strDir)) {
                                Directory.CreateDirectory(strDir);
                            }

                            if (Directory.Exists(strDir)) {
                                xml.WriteElementString("Count", linetypeFiles.Count.ToString());
                                foreach (string[] curFile in linetypeFiles) {
                                    if (!IsInDirectory(strTempPath, Path.Combine(strTempPath, curFile[1])) ||
                                        !IsInDirectory(strDir, Path.Combine(strDir, curFile[1]))) {
                                        continue;
                                    }

                                    xml.WriteStartElement("LineTypeFile");
                                    xml.WriteElementString("LineTypeFileName", curFile[1]);
                                    xml.WriteElementString("SourceDirectory", strTempPath);
                                    xml.WriteElementString("TargetDirectory", strDir);
                                    if (!File.Exists(strDir + curFile[1])) {
                                        xml.WriteElementString("AlreadyExists", "Nein");
                                        File.Copy(Path.Combine(strTempPath, curFile[1]), Path.Combine(strDir, curFile[1]));
                                    }
                                    else {
                                        xml.WriteElementString("AlreadyExists", "Ja");
                                    }

                                    xml.WriteEndElement();
                                }
                            }

                            // Closes the linetype list and the remaining open elements, then the
                            // document.
                            xml.WriteEndElement();
                            xml.WriteEndElement();
                            ed.WriteMessage("Projektwiederherstellung abgeschlossen\n");
                            System.Windows.Forms.Application.DoEvents();
                            xml.WriteEndElement();
                            xml.WriteEndDocument();
                        }
                        catch (Exception ex) {
                            // Any error ends the restore, writing message, source and stack trace
                            // into the log before the document is closed.
                            xml.WriteStartElement("Error");
                            xml.WriteElementString("ErrorMessage", ex.Message);
                            xml.WriteElementString("ErrorSource", ex.Source);
                            xml.WriteElementString("ErrorStackTrace", ex.StackTrace);
                            xml.WriteEndElement();
                            xml.WriteEndDocument();
                            ed.WriteMessage("Projektwiederherstellung abgebrochen\n");
                        }
                    }
                }
            }
        }

        // ProjektArchiv Ende

        public List<string> GetAcadSupportPath() {
            // Reads the support path through late-bound COM calls on the application's
            // Preferences.Files object and splits it at ';'; on error the list stays empty.
            List<string> arrPath = new List<string>();
            try {
                object app = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                object prf = app.GetType()
                    .InvokeMember("Preferences", BindingFlags.GetProperty, null, app, null);
                object fld = prf.GetType()
                    .InvokeMember("Files", BindingFlags.GetProperty, null, prf, null);
                string curPath = (string)fld.GetType()
                    .InvokeMember("SupportPath", BindingFlags.GetProperty, null, fld, null);
                arrPath = new List<string>(curPath.Split(';'));
            }
            catch (Exception ex) {
                ex.WriteSCErrorLog("Fehler beim Auslesen des AutoCAD-Supportpfades");
            }

            return arrPath;
        }

        public void SCManager_OpenArchivDialog(string ProjectName) {
            // Fills the archive dialog with support paths, hatches, linetypes, the six project
            // folders with their files, and the cross references and profiles of each drawing
            // found.
            dlgProjektarchivierung arcDlg = new dlgProjektarchivierung();
            arcDlg.SupportPath = GetAcadSupportPath();
            // Schraffuren
            List<string[]> lstItems = new List<string[]>();
            // Each hatch of each hatch file becomes a pair of name and file name.
            List<string> arrFiles = SCHatch.GetHatchFiles();
            foreach (string fName in arrFiles) {
                List<SCHatch> hatches = SCHatch.GetHatchesFromFile(fName);
                foreach (SCHatch hatch in hatches) {
                    lstItems.Add(new[] { hatch.Name, hatch.FileName });
                }
            }

            arcDlg.Hatches = lstItems;
            // Linientypen
            List<string[]> lstLin = new List<string[]>();
            List<string> arrLinFiles = SCLineType.GetLineTypeFiles();
            foreach (string fName in arrLinFiles) {
                List<SCLineType> ltTypes = SCLineType.GetLineTypesFromFile(fName);
                foreach (SCLineType ltype in ltTypes) {
                    lstLin.Add(new[] { ltype.Name, ltype.FileName });
                }
            }

            arcDlg.Linetypes = lstLin;
            arcDlg.AddRootNode(ProjectName);
            // Six tabs: names come from PROJEKTMAPPE_NAMEN keys 01 to 06, folder columns from the
            // comma list FELDER/PROJEKTVERZEICHNISSE, which must name at least six columns, and
            // file masks from PROJEKTMAPPE_DATEITYPEN.
            string[] projektVerzeichnisse = new string[6];
            string[] feldNamen = SCStd.GetUserSettingAsString("FELDER", "PROJEKTVERZEICHNISSE").Split(',');
            string[] feldInhalte = new string[6];
            using (SQLiteTable db = new SQLiteTable(Path.Combine(SCStd.GetProjectDBDir(), "SCProjekte.db"), "PROJEKTE")) {
                for (int i = 0; i <= 5; i++) {
                    projektVerzeichnisse[i] = SCStd.GetUserSettingAsString("PROJEKTMAPPE_NAMEN", (i + 1).ToString("D2"));
                    feldInhalte[i] = (string)db.GetValue(feldNamen[i], "NAME='" + SqlText(ProjectName) + "'");
                    arcDlg.AddTabNode(projektVerzeichnisse[i], feldInhalte[i], feldNamen[i]);
                    var fileTypes = SCStd.GetUserSettingAsString("PROJEKTMAPPE_DATEITYPEN", (i + 1).ToString("D2"));
                    if (Directory.Exists(feldInhalte[i])) {
                        // The mask is a single search pattern such as *.dwg; a missing folder just
                        // shows an empty tab.
                        var files = Directory.GetFiles(feldInhalte[i], fileTypes);
                        foreach (string fileName in files) {
                            // File nodes carry the path and the folder column joined by '#'.
                            arcDlg.AddFileNode(projektVerzeichnisse[i], fileName + "#" + feldNamen[i]);
                            if (fileName.ToUpper().EndsWith(".DWG")) {
                                // Every drawing is opened by SCManager_GetXRefs to read its
                                // references and profiles, so a large folder takes a while.
                                var lstCAD = SCManager_GetXRefs(fileName);
                                if (lstCAD.Count > 0) {
                                    foreach (var objCAD in lstCAD) {
                                        if (objCAD[2] == "objectprofile") {
                                            arcDlg.AddFileNode(objCAD[0], objCAD[1], true, objCAD[3]);
                                        }
                                        else {
                                            arcDlg.AddFileNode(objCAD[0], objCAD[1]);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    arcDlg.ExpandAllNodes();
                }
            }

            // Hands over the profile names that SCManager_GetXRefs added to m_UsedProfiles.
            arcDlg.UsedProfiles = m_UsedProfiles;
            arcDlg.ShowDialog();
        }

        public List<string[]> SCManager_GetXRefs(string FileName) {
            // Opens the drawing, walks its reference graph and returns rows of parent path, child
            // path, kind and extra text for the archive dialog.
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            TransmittalOperation obj =
                (TransmittalOperation)Activator.CreateInstance(
                    typeof(TransmittalOperationClass));
            string fName = FileName;
            List<string[]> lstSC = new List<string[]>();
            ed.WriteMessage("Ich analysiere die Datei " + fName + "\n");
            try {
                Document doc =
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.Open(FileName);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CurrentDocument = doc;
                TransmittalFile fromProject;
                // Walks the graph breadth first from the root, adding every dependent to the
                // queue.
                if (obj.addDrawingFile(fName, out fromProject) == AddFileReturnVal.eFileAdded) {
                    TransmittalFilesGraph graph = obj.graphInterfacePtr();
                    TransmittalFile rootFile = graph.getRoot();
                    List<TransmittalFile> workingFiles = new List<TransmittalFile>();
                    workingFiles.Add(rootFile);
                    while (workingFiles.Count > 0) {
                        fromProject = workingFiles[0];
                        workingFiles.RemoveAt(0);
                        int dependentsCount = fromProject.numberOfDependents;
                        for (int ii = 0; ii < dependentsCount; ii++) {
                            TransmittalFile dependent = fromProject.getDependent(ii);
                            workingFiles.Add(dependent);
                            // Only links whose parent has a path that differs from the child's are
                            // recorded, as kind file.
                            if (fromProject.sourcePath.Length > 0 && fromProject.sourcePath != dependent.sourcePath) {
                                string xrefPath = dependent.sourcePath;
                                if (!xrefPath.Contains(@"\")) {
                                    xrefPath = SCStd.GetSupportPathForFile(xrefPath) + xrefPath;
                                }

                                lstSC.Add(new[] { fromProject.sourcePath, dependent.sourcePath, "file", "" });
                            }
                        }
                    }
                }

                // The profile scan runs after the opened drawing has become the current document;
                // unknown IDs are shown with a note and not added to m_UsedProfiles.
                List<string> lstProfiles = SCManager_GetUsedProfiles(null);
                using (SQLiteTable dbProfile =
                       new SQLiteTable(Path.Combine(SCStd.GetDBKDir(), "SCObjects.db"), "PROFILE")) {
                    foreach (string strID in lstProfiles) {
                        string strName = (string)dbProfile.GetValue("PNAME", "UNIQUEID='" + SqlText(strID) + "'");
                        if (strName == null || strName.Length == 0) {
                            strName = strID + " (ID nicht in der Liste der Objektprofile gefunden)";
                        }
                        else {
                            if (!m_UsedProfiles.Contains(strName)) {
                                m_UsedProfiles.Add(strName);
                            }
                        }

                        lstSC.Add(new[] { FileName, strName, "objectprofile", strName });
                    }
                }

                // The drawing is closed without saving; any exception is swallowed and the rows
                // gathered so far are returned.
                doc.CloseAndDiscard();
            }
            catch {
            }

            return lstSC;
        }

        [LispFunction("SCManager_LockDocument")]
        public void SCManager_LockDocument(ResultBuffer rb) {
            Document doc;
            // Locks the active document and keeps the lock until SCManager_UnLockDocument disposes
            // it.
            doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            m_docLock = doc.LockDocument();
        }

        [LispFunction("SCManager_UnLockDocument")]
        public void SCManager_UnLockDocument(ResultBuffer rb) {
            // Releases and forgets the lock; without a lock nothing happens.
            if (m_docLock != null) {
                m_docLock.Dispose();
                m_docLock = null;
            }
        }

        private static string SqlText(string value) {
            // Doubles single quotes so text fits inside a SQL literal, so it's becomes it''s; null
            // stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        private static bool IsInDirectory(string baseDir, string path) {
            // Resolves both paths and compares the result with the base plus a separator, ignoring
            // case: for base C:\tmp, C:\tmp\a.dwg passes while C:\tmp\..\a.dwg and C:\tmp2\a.dwg
            // fail.
            string basePath = Path.GetFullPath(baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True only while Initialize runs; it blocks a second Initialize and the profile check in
        /// SCManager_DocumentActivated.
        /// </summary>
        private bool m_Initializing = false;
        /// <summary>
        /// Drawing row ID set by SCManager_CreateDB and written into every balance row by
        /// SCManager_WriteDB.
        /// </summary>
        private string m_DrawingID = string.Empty;
        /// <summary>
        /// Project ID as text, "0" when no project was active during SCManager_CreateDB.
        /// </summary>
        private string m_ProjectID = string.Empty;
        /// <summary>
        /// Window handle of the balance dialog from SCManager_ShowFlBil, reset to zero by
        /// SCManager_HideFlBil.
        /// </summary>
        private IntPtr m_BalanceHandle = IntPtr.Zero;
        /// <summary>
        /// Stored balance type, 1, 2 or 3, used both to delete old rows and in every new row.
        /// </summary>
        private string m_BalanceType = string.Empty;

        /// <summary>
        /// Document lock held between the lock and unlock LISP calls.
        /// </summary>
        private DocumentLock m_docLock = null;
        /// <summary>
        /// Profile names collected by SCManager_GetXRefs, each name once, and handed to the archive
        /// dialog.
        /// </summary>
        private readonly List<string> m_UsedProfiles = new List<string>();
    }
}
