/*
 * Runs the plug-in end to end on a fresh temporary installation for each test. The constructor
 * builds that installation. Each test then drives the host process through a script written to its
 * standard input, and checks the echoed output and the SQLite databases and files left behind. Run
 * wraps a script with the leading OK and the closing QUIT, Host starts the process and feeds it,
 * and Sql both seeds and queries the databases under DBK. Setup with Sql must come before a run
 * and checks after it, because Host returns only once the process has exited or been killed.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The SC manager plug-in (SCManager.CAD.dll) loaded into the host stand-in (acad.exe), started as the
// program is, each test on an installation of its own: the program files and a DataDir made from data/DBK.
// The first start imports the missing standard profile (Landschaftsplanung.oedx), so scripts begin with OK.
public class SCManagerCADTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test gets its own temporary directory and
    /// installation.
    /// </summary>
    readonly string dir = HostRun.TempDir();
    /// <summary>
    /// Holds the .db files, the PROFILE folder and the SC.LOG and SCError.LOG files that the tests
    /// read back.
    /// </summary>
    string DBK => Path.Combine(dir, "data", "DBK");

    public SCManagerCADTests()
    {
        // Creating PROFILE also creates data and data/DBK on the way.
        Directory.CreateDirectory(Path.Combine(DBK, "PROFILE"));
        Directory.CreateDirectory(Path.Combine(dir, "bin"));
        // Makes a flat copy of only the .dll, .exe and .config files from the test output folder,
        // skipping every file whose name starts with xunit.
        foreach (string f in Directory.GetFiles(HostRun.Bin).Where(f => !Path.GetFileName(f).StartsWith("xunit") && (f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config"))))
            File.Copy(f, Path.Combine(dir, "bin", Path.GetFileName(f)));
        // Each database is built by running its SQL script from the repository through Sql;
        // opening a missing SQLite file creates it, and a script without a select returns "".
        foreach (string db in new[] { "SCObjects", "SCProjekte", "SCSys", "SCUsers", "XPlanGML.v5.4" })
            Sql(db + ".db", File.ReadAllText(Path.Combine(SCTestData.RepoDBK, db + ".sql")));
        // Placing the profile in PROFILE is what the first start imports.
        File.Copy(Path.Combine(SCTestData.RepoDBK, "PROFILE", "Landschaftsplanung.oedx"), Path.Combine(DBK, "PROFILE", "Landschaftsplanung.oedx"));
        // The settings file next to the binaries points DataDir at this installation's data
        // folder, so the plug-in reads these databases and not the ones in the repository.
        File.WriteAllText(Path.Combine(dir, "bin", "selratix.xml"), "<SelraTix><Directories><DataDir>" + Path.Combine(dir, "data") + "</DataDir></Directories></SelraTix>");
        Directory.CreateDirectory(Path.Combine(dir, "PRG"));
        // GetSystemInfo "PRG-PFAD" later reports this PRG folder.
        File.Copy(Path.Combine(SCTestData.RepoDBK, "..", "..", "PRG", "version.dat"), Path.Combine(dir, "PRG", "version.dat"));
    }

    /// <summary>
    /// For example, Run("A", "B") sends "OK\nA\nB\nQUIT\n"; the first OK answers the message shown
    /// at start.
    /// </summary>
    string Run(params string[] lines) => Host("OK\n" + string.Join("\n", lines) + "\nQUIT\n");

    // The start command with the script (later: given 3 s after the rest); the support path (ACAD) holds GFK, PAT and LIN.
    string Host(string script, string later = "")
    {
        // mono runs acad.exe with the plug-in path as its argument; both paths are quoted so
        // spaces in the temp path survive.
        var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "bin", "acad.exe") + "\" \"" + Path.Combine(dir, "bin", "SCManager.CAD.dll") + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir };
        // Gives, for example, ".../data/GFK/;.../data/PAT/;.../data/LIN/", each with a trailing
        // separator.
        psi.EnvironmentVariables["ACAD"] = string.Join(";", new[] { "GFK", "PAT", "LIN" }.Select(d => Path.Combine(dir, "data", d) + Path.DirectorySeparatorChar));
        using (var p = Process.Start(psi))
        {
            // Output is read asynchronously before any input is written. Otherwise the host could
            // block on a full output pipe while the test is still writing.
            var output = p.StandardOutput.ReadToEndAsync();
            p.StandardInput.Write(script);
            p.StandardInput.Flush();
            // The 3 s pause happens only when there is later input; writing an empty later string
            // does nothing.
            if (later.Length > 0) System.Threading.Thread.Sleep(3000);
            p.StandardInput.Write(later);
            // Closing standard input gives the host end of input after the script.
            p.StandardInput.Close();
            // After 90 s the host is killed; output.Result still returns whatever was read until
            // the pipe closed.
            if (!p.WaitForExit(90000)) p.Kill();
            return output.Result;
        }
    }

    /// <summary>
    /// Opens a new connection for each call and runs every statement in sql. Rows come back as
    /// lines with columns joined by '|', for example "5000|Grünflächen\n5100|Parkanlage", and ""
    /// when there are no rows.
    /// </summary>
    string Sql(string db, string sql)
    {
        using (var c = new SQLiteConnection("Data Source=" + Path.Combine(DBK, db)))
        {
            c.Open();
            using (var r = new SQLiteCommand(sql, c).ExecuteReader())
            {
                var rows = new System.Collections.Generic.List<string>();
                while (r.Read()) rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r[i].ToString())));
                return string.Join("\n", rows);
            }
        }
    }

    [Fact]
    public void StartImportsMissingStandardProfileRunsUpdateScriptsAndStops()
    {
        // The start runs an update_<database>.sql file found in DBK against that database; the
        // check below reads its result in SCProjekte.db.
        File.WriteAllText(Path.Combine(DBK, "update_SCProjekte.sql"), "UPDATE PROJEKTE SET INFO='aktualisiert' WHERE NAME='Musterstadt';\n");
        // the update's result box comes when the start is done: it is answered after the rest
        string o = Host("OK\n", "OK\n(SCManager_GetCurrentLanguage)\nQUIT\n");
        Assert.Contains("[Objektprofil importieren] OK", o);
        Assert.Contains("[Datenbankprüfung] OK", o);
        // The profile imported at start supplies these five objects under the standard profile ID.
        Assert.Equal("5000|Grünflächen\n5100|Parkanlage\n5200|Wald\n5300|Hecke\n5400|Einzelbaum",
            Sql("SCObjects.db", "select CODE_NR,TYPUS from OBJEKTE where UNIQUEID='5A2E9C41B7D04F18A3C6' order by CODE_NR"));
        Assert.Equal("aktualisiert", Sql("SCProjekte.db", "select INFO from PROJEKTE where NAME='Musterstadt'"));
        // Starting does not write a CAD licence value into SCUsers.db.
        Assert.Equal("", Sql("SCUsers.db", "select VALUE from SETTINGS where CATEGORIE='LICENCE' and NAME='CAD'"));
        // The whole output is passed as the message, so a failure shows what the host printed.
        Assert.True(o.Contains("\"Deutsch\""), o);
    }

    [Fact]
    public void ExportedProfileIsReadBackByTheImport()
    {
        string oedx = Path.Combine(DBK, "PROFILE", "Bauleitplanung.oedx");
        // two objects share one preview drawing (in the folder as the export names it)
        Directory.CreateDirectory(Path.Combine(dir, "data", "GFK\\PREVIEWS", "7DC071B071F1D32E000F"));
        File.WriteAllText(Path.Combine(dir, "data", "GFK\\PREVIEWS", "7DC071B071F1D32E000F", "WOHNEN.DWG"), "");
        // Both objects get the same PREVIEW name, so the export holds one drawing for two objects.
        Sql("SCObjects.db", "update OBJEKTE set PREVIEW='WOHNEN' where UNIQUEID='7DC071B071F1D32E000F' and CODE_NR in ('1100','1200')");
        // Opens object management on the profile at code 1100, presses Exportieren..., answers the
        // save dialog with the path and Save, then confirms with OK.
        string o = Run("(SCManager_StartObjVW \"7DC071B071F1D32E000F\" \"1100\")", "Exportieren...", oedx, "Save", "OK");
        Assert.True(File.Exists(oedx), o);
        // Removing the objects and the profile row makes the next start see the profile as missing
        // and import Bauleitplanung.oedx from PROFILE.
        Sql("SCObjects.db", "delete from OBJEKTE where UNIQUEID='7DC071B071F1D32E000F'; delete from PROFILE where UNIQUEID='7DC071B071F1D32E000F'");
        // Together with Run's leading OK, this sends OK twice.
        Run("OK");
        Assert.Equal("Bauleitplanung", Sql("SCObjects.db", "select PNAME from PROFILE where UNIQUEID='7DC071B071F1D32E000F'"));
        // The parent codes show the tree was rebuilt: 1100 and 1200 under 1000, 2100 under 2000,
        // and 1000, 2000 and 3100 at the root.
        Assert.Equal("1000|0|Art der baulichen Nutzung\n1100|1000|Allgemeines Wohngebiet\n1200|1000|Mischgebiet\n2000|0|Verkehrsflächen\n2100|2000|Straßenbegrenzungslinie\n3100|0|Baum, zu erhalten",
            Sql("SCObjects.db", "select CODE_NR,PARENT_ID,TYPUS from OBJEKTE where UNIQUEID='7DC071B071F1D32E000F' order by CODE_NR"));
    }

    [Fact]
    public void ObjectManagementAnswersFromTheCurrentProfile()
    {
        // The circle carries the standard profile ID as extended data, which is what
        // GetUsedProfiles reports. Switching to an unknown ID fails, and the queries that follow
        // run against 7DC071B071F1D32E000F.
        string o = Run("CIRCLE 5,5 2", "XDATA L SelraTix_OP 5A2E9C41B7D04F18A3C6", "(SCManager_GetUsedProfiles)",
            "(SCManager_SetActiveProfileByID \"UNBEKANNT\")", "(SCManager_SetActiveProfileByID \"7DC071B071F1D32E000F\")",
            "(SCManager_OVQuery \"CODE_NR,TYPUS\" \"FLAECHE=1\")", "(SCManager_FieldGet \"XPL54ID\" \"1200\")");
        Assert.Contains("(SCManager_GetUsedProfiles)\n(\"5A2E9C41B7D04F18A3C6\")\n", o);
        // An unknown profile ID is answered with 0.
        Assert.Contains("(SCManager_SetActiveProfileByID \"UNBEKANNT\")\n0\n", o);
        // Two columns and one condition come back as a list of pairs in the profile's CODE_NR
        // order.
        Assert.Contains("(SCManager_OVQuery \"CODE_NR,TYPUS\" \"FLAECHE=1\")\n((\"1100\" \"Allgemeines Wohngebiet\") (\"1200\" \"Mischgebiet\"))\n", o);
        Assert.Contains("(SCManager_FieldGet \"XPL54ID\" \"1200\")\n1\n", o);
    }

    [Fact]
    public void BalanceValuesOfADrawingAreWrittenAndAWrongKindIsRefused()
    {
        // Sets the active project, opens a balance of kind FL for Plan1.dwg, writes one value and
        // closes it, then shows and hides the balance for PLAN1. Last comes a second CreateDB with
        // the kind XY.
        string o = Run("(SCManager_SetUserSetting \"PROJEKTMAPPE\" \"AKTIVESPROJEKT\" \"Musterstadt\")", "(SCManager_CreateDB \"Plan1.dwg\" \"FL\")",
            "(SCManager_WriteDB \"1100\" \"WA\" 1250.5 \"BP_WA\" \"\" \"Planung\" 1 1 1 1 \"7DC071B071F1D32E000F\" 0 0 \"\" \"\" \"\" \"\" \"\" \"\" \"\" 145.2 1)",
            "(SCManager_CloseDB)", "(SCManager_ShowFlBil \"PLAN1\")", "(SCManager_HideFlBil)", "(SCManager_CreateDB \"Plan1.dwg\" \"XY\")");
        // The drawing is stored as PLAN1, upper case and without extension. The arguments 1250.5
        // and 145.2 land in FLAECHE and UMFANG, and the profile name is looked up from the ID
        // 7DC071B071F1D32E000F.
        Assert.Equal("1|1100|WA|1250.5|145.2|Bauleitplanung", Sql("SCProjekte.db",
            "select b.ART,b.CODE_NR,b.BEZEICHNUNG,b.FLAECHE,b.UMFANG,b.PROFILENAME from BILANZWERTE b join ZEICHNUNGEN z on z.ID=b.ZEICHNUNG_ID where z.Z_NAME='PLAN1'"));
        // The unknown kind XY surfaces as the LINQ message of First finding no match; it is
        // printed and not thrown out of the host.
        Assert.Contains("(SCManager_CreateDB \"Plan1.dwg\" \"XY\")\n; error: Sequence contains no matching element", o);
    }

    [Fact]
    public void ArchivedProjectIsRestoredWithItsFiles()
    {
        string p = Path.Combine(dir, "Nord");
        // The inserted paths follow this order: Z_PFAD is Zeichnungen, R_PFAD is Grundlagen, and
        // so on up to M_PFAD, Plot.
        string[] f = { "Zeichnungen", "Grundlagen", "Dokumentation", "Verfahren", "JPG_PDF", "Plot" };
        foreach (string s in f) Directory.CreateDirectory(Path.Combine(p, s));
        Sql("SCProjekte.db", "insert into PROJEKTE (NAME,Z_PFAD,R_PFAD,S_PFAD,T_PFAD,K_PFAD,M_PFAD) values ('Nord','" + string.Join("','", f.Select(s => Path.Combine(p, s))) + "')");
        string zip = Path.Combine(dir, "Nord.zip");
        // The preview sits under the folder of the profile that the drawing's circle uses, so
        // archiving has a preview to carry.
        string preview = Path.Combine(dir, "data", "GFK", "PREVIEWS", "7DC071B071F1D32E000F", "WA.dwg");
        Directory.CreateDirectory(Path.GetDirectoryName(preview));
        File.WriteAllText(preview, "");
        // Saves Kataster.dwg in Grundlagen and Plan1.dwg, with the profile's extended data, in
        // Zeichnungen. It then reopens Kataster.dwg, asks for the GRUNDLAGEN path, and archives
        // the project to the zip through the save dialog.
        string o = Run("LINE 0,0 9,0", "", "SAVE " + Path.Combine(p, "Grundlagen", "Kataster.dwg"), "TEXT 0,5", "", "../Grundlagen/Kataster.dwg",
            "CIRCLE 5,5 2", "XDATA L SelraTix_OP 7DC071B071F1D32E000F",
            "SAVE " + Path.Combine(p, "Zeichnungen", "Plan1.dwg"), "OPEN " + Path.Combine(p, "Grundlagen", "Kataster.dwg"), "(SCManager_GetProjectInfo \"Nord\" \"GRUNDLAGEN\")",
            "(SCManager_ProjectArchiv \"Nord\")", "Archivieren...", zip, "Save", "OK");
        // GRUNDLAGEN is answered with the R_PFAD folder.
        Assert.True(o.Contains("(SCManager_GetProjectInfo \"Nord\" \"GRUNDLAGEN\")\n\"" + Path.Combine(p, "Grundlagen") + "\"\n") && File.Exists(zip), o);
        // Deleting the folders, the project row and the preview means the restore alone must bring
        // all three back.
        Directory.Delete(p, true);
        Sql("SCProjekte.db", "delete from PROJEKTE where NAME='Nord'");
        File.Delete(preview);
        // the archived profile overwrites the one in the list: it stays, with its ID and its preview
        o = Run("SC_ProjectRestore", zip, "Open", "Yes", "(SCManager_GetProjectInfo \"Nord\" \"PLANUNG\")", "(SCManager_GetSystemInfo \"PRG-PFAD\")", "(SCManager_GetSystemInfo \"GFK-PFAD\")");
        // The same output check is done after the second restore below.
        Assert.True(o.Contains("Projektwiederherstellung abgeschlossen"), o);
        Assert.True(File.Exists(Path.Combine(p, "Zeichnungen", "Plan1.dwg")) && File.Exists(Path.Combine(p, "Grundlagen", "Kataster.dwg")), o);
        // PLANUNG is answered with Z_PFAD, the Zeichnungen folder.
        Assert.Contains("(SCManager_GetProjectInfo \"Nord\" \"PLANUNG\")\n\"" + Path.Combine(p, "Zeichnungen") + "\"\n", o);
        Assert.Equal("Bauleitplanung", Sql("SCObjects.db", "select PNAME from PROFILE where UNIQUEID='7DC071B071F1D32E000F'"));
        Assert.True(File.Exists(preview), o);
        // Both system paths end with a directory separator.
        Assert.Contains("(SCManager_GetSystemInfo \"PRG-PFAD\")\n\"" + Path.Combine(dir, "PRG") + Path.DirectorySeparatorChar + "\"\n", o);
        Assert.Contains("(SCManager_GetSystemInfo \"GFK-PFAD\")\n\"" + Path.Combine(dir, "data", "GFK") + Path.DirectorySeparatorChar + "\"\n", o);
        // a second restore goes into the existing project, whose files are there already; the profile is kept
        o = Run("SC_ProjectRestore", zip, "Open", "Yes", "No");
        Assert.True(o.Contains("Projektwiederherstellung abgeschlossen"), o);
        Assert.Equal("Bauleitplanung", Sql("SCObjects.db", "select PNAME from PROFILE where UNIQUEID='7DC071B071F1D32E000F'"));
    }

    // A project name with a drawing folder that no project has: the project is made under that name.
    [Fact]
    public void ShownUnknownProjectIsMadeForItsDrawingFolder()
    {
        // The folder is named Sued while the project is named Süd; the name comes from the
        // argument and not from the folder.
        string z = Path.Combine(dir, "Sued", "Zeichnungen");
        Run("(SCManager_ShowProject \"Süd\" \"" + z + "\")");
        Assert.Equal(z, Sql("SCProjekte.db", "select Z_PFAD from PROJEKTE where NAME='Süd'"));
        // No project with an empty name is left behind.
        Assert.Equal("", Sql("SCProjekte.db", "select ID from PROJEKTE where NAME=''"));
    }

    [Fact]
    public void LispHelpersKeepSettingsFilesAndSecrets()
    {
        string file = Path.Combine(dir, "notiz.txt"), dwg = Path.Combine(dir, "a.dwg");
        // The first run only saves a drawing, so the second run has a file to open.
        Run("SAVE " + dwg);
        string o = Run("OPEN " + dwg, "(SCManager_CloseBaseDrawing)", "(SCManager_GetSetting \"ALLGEMEIN\" \"FEHLT\" \"Vorgabe\")", "(SCManager_FileWriteLine \"" + file + "\" \"eins\")",
            "(SCManager_FileWriteLine \"" + file + "\" \"zwei\")", "(SCManager_ReadFile \"" + file + "\")",
            "(setq c (SCManager_EnCrypt \"Geheim\"))", "(SCManager_DeCrypt c)", "(SCManager_DeCrypt \"kein Base64\")");
        Assert.Contains("\"FEHLT\" \"Vorgabe\")\n\"Vorgabe\"\n", o);
        // The two lines written are read back joined, each followed by one space.
        Assert.Contains("(SCManager_ReadFile \"" + file + "\")\n\"eins zwei \"\n", o);
        Assert.Contains("(SCManager_DeCrypt c)\n\"Geheim\"\n", o);
        // Input that is not Base64 gives an empty string, not an error.
        Assert.Contains("(SCManager_DeCrypt \"kein Base64\")\n\"\"\n", o);
        // Opening a.dwg followed by CloseBaseDrawing closes the unsaved DRAWING1.DWG without
        // saving; SC.LOG records it.
        Assert.Contains("Zeichnung DRAWING1.DWG -> CloseAndDiscard", File.ReadAllText(Path.Combine(DBK, "SC.LOG")));
    }

    [Fact]
    public void CodeListsAreImportedAndTheImportTableIsFilledOnce()
    {
        string cl = Path.Combine(dir, "BP_DetailArtDerBaulNutzung");
        Directory.CreateDirectory(cl);
        // The index's entry carries the code list folder path as its id, so the import reads local
        // files.
        File.WriteAllText(Path.Combine(dir, "index.xml"), "<l><de.xleitstelle.xplanung id=\"" + cl + "\"/></l>");
        // The codes are the last part of each id, after the slash: 1000, 2000 and 9999.
        File.WriteAllText(Path.Combine(cl, "BP_DetailArtDerBaulNutzung.de.xml"), "<c><value id=\"x/1000\"><label>Reines Wohngebiet</label></value>" +
            "<value id=\"x/2000\"><label>WA neu</label></value><value id=\"x/9999\"><label>Sonstiges</label></value></c>");
        // Points CODELISTEN_URL at the local index file. Each import is confirmed with OK, the
        // second one for an unknown version. The table update runs twice for the same profile.
        string o = Run("(SCManager_SetUserSetting \"XPLAN\" \"CODELISTEN_URL\" \"" + Path.Combine(dir, "index.xml") + "\")",
            "(SCManager_XPlanImportCodeList \"5.4\")", "OK", "(SCManager_XPlanImportCodeList \"9.9\")", "OK",
            "(SCManager_XPlanUpdateImportTable \"5.4\" \"7DC071B071F1D32E000F\")", "(SCManager_XPlanUpdateImportTable \"5.4\" \"7DC071B071F1D32E000F\")");
        Assert.Contains("(SCManager_XPlanImportCodeList \"5.4\")\n[XPlan-Codelisten importieren] OK\nT\n", o);
        // For version 9.9 the import still shows the OK message but returns nil, against T for
        // 5.4.
        Assert.Contains("(SCManager_XPlanImportCodeList \"9.9\")\n[XPlan-Codelisten importieren] OK\nnil\n", o);
        Assert.Equal("1000|Reines Wohngebiet\n2000|WA neu\n9999|Sonstiges", Sql("XPlanGML.v5.4.db", "select ATT_VALUE,ATT_DESC from DEF_ATTVALUE where ATT_LIST=2 order by ATT_VALUE"));
        // Two updates still leave one row per code, so a repeated update does not add rows.
        Assert.Equal("1|1100|1\n1|1200|1", Sql("XPlanGML.v5.4.db", "select SCHEMA_ID,SC_CODE,CASE_ID from CONV_IMPORT order by SC_CODE"));
    }

    [Fact]
    public void TheLicenceServerRefusesAndNothingIsRegistered()
    {
        // Binding to port 0 gets a free port from the system; it is released at once so the
        // licence server can listen on it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "bin", "LicenceServer.exe") + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
        try
        {
            // The serial number is stored for every user before the host starts.
            Sql("SCUsers.db", "insert into SETTINGS (CATEGORIE,NAME,VALUE,USERNAME) values ('ALLGEMEIN','SERIENNUMMER','2412345678','ALLUSERS')");
            // Waits for the server to start listening before the host sends its request.
            System.Threading.Thread.Sleep(1500);
            string o = Run("(SCManager_SetUserSetting \"LICENCE\" \"URL_REQUEST\" \"http://127.0.0.1:" + port + "/licence_request?\")",
                "(SCManager_OnlineRegistration)", "Start...", "OK", "(SCManager_IsRegistered)", "(SCManager_CheckHostName)");
            // The registration shows its messages and returns nil.
            Assert.Contains("[Registrierung des Arbeitsplatzes] Start...\n[Arbeitsplatzregistierung] OK\nnil\n", o);
            // After the refusal the workplace still reports "0".
            Assert.Contains("(SCManager_IsRegistered)\n\"0\"\n", o);
            // The request file is written into DBK.
            Assert.True(File.Exists(Path.Combine(DBK, "request_2400-45678.lic")), o);
        }
        finally { server.Kill(); }
        // Reading the server's output after Kill returns what it printed, including the request
        // line with hostid and version=24.0.
        Assert.Matches("GET /licence_request\\?hostid=.*&version=24\\.0", server.StandardOutput.ReadToEnd());
    }
}
