/*
 * Runs the plug-in end to end through acad.exe under mono. Each test gets a new folder holding
 * copied binaries and SQLite databases seeded from SQL scripts. Each test then pipes drawing
 * commands, LISP calls and dialog answers into the process and checks the echoed answers, the
 * written files and the database rows. The constructor must have built that folder before Run is
 * called: Run depends on the binaries in bin and on selratix.xml, which points DataDir at the
 * test's data folder. Sql seeds the databases and can also change them before a run. Area yields
 * the command lines for one tagged square.
 */
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The main plug-in's reports, SQLite functions, object catalogue, profiles and projects,
// through braraVia.dll loaded into the host stand-in, started from its folder as the program is, each
// test on an installation of its own: the program files and a DataDir made from data/DBK.
public class MainPluginReportTests
{
    /// <summary>
    /// Profile id attached as SelraTix_OP xdata to every Area square and expected back from the
    /// profile and catalogue calls. The seeded data lists it, and the inserted 1300 catalogue row
    /// reuses it.
    /// </summary>
    const string Prof = "7DC071B071F1D32E000F";
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temp folder and tests
    /// share no files.
    /// </summary>
    readonly string dir = HostRun.TempDir();
    string Bin => Path.Combine(dir, "bin");
    string DBK => Path.Combine(dir, "data", "DBK");

    public MainPluginReportTests()
    {
        // DBK is created under data before the databases are seeded, so Sql can open its files
        // there.
        Directory.CreateDirectory(DBK);
        Directory.CreateDirectory(Bin);
        // The SC manager is left out: loaded by the spreadsheet stand-in's lookup, it would open its own dialogs.
        foreach (string f in Directory.GetFiles(HostRun.Bin).Where(f => !Path.GetFileName(f).StartsWith("xunit") && !Path.GetFileName(f).StartsWith("SCManager") && (f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config"))))
            File.Copy(f, Path.Combine(Bin, Path.GetFileName(f)));
        // Each of the four databases is built by running its SQL script through Sql. Opening the
        // connection creates the file in DBK, and the script's result rows are ignored.
        foreach (string db in new[] { "SCObjects", "SCProjekte", "SCSys", "SCUsers" })
            Sql(db + ".db", File.ReadAllText(Path.Combine(SCTestData.RepoDBK, db + ".sql")));
        // DataDir points at the test's data folder. This is why selratix_product_db answers DBK
        // and the explorer command lists that folder.
        File.WriteAllText(Path.Combine(Bin, "selratix.xml"), "<SelraTix><Directories><DataDir>" + Path.Combine(dir, "data") + "</DataDir></Directories></SelraTix>");
    }

    // The lines after saving the new drawing as plan.dwg in the test's folder; the temp folder (spreadsheets) is the test's too.
    string Run(params string[] lines)
    {
        // The working directory is bin, so the process finds the copied files there. Shell execute
        // is off because the standard streams are redirected.
        var psi = new ProcessStartInfo("mono", "acad.exe braraVia.dll") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Bin };
        // TMPDIR keeps temporary output inside the test folder; for example, the Excel CSV that
        // the catalogue test reads lands under dir.
        psi.EnvironmentVariables["TMPDIR"] = dir;
        using (var p = Process.Start(psi))
        {
            // Output is read asynchronously before any input is written. Otherwise a full output
            // pipe could block the process while input is still being sent.
            var output = p.StandardOutput.ReadToEndAsync();
            // Lines are joined with newlines, so an empty string sends a bare Enter, which the
            // open-polyline tests use to end a PLINE.
            p.StandardInput.Write("SAVE " + Path.Combine(dir, "plan.dwg") + "\n" + string.Join("\n", lines) + "\nQUIT\n");
            // Closing standard input tells the process that no more commands follow.
            p.StandardInput.Close();
            // A run that has not exited after 90 seconds is killed; output.Result still yields
            // whatever was read.
            if (!p.WaitForExit(90000)) p.Kill();
            // Carriage returns are removed so expected strings need only \n.
            return output.Result.Replace("\r", "");
        }
    }

    /// <summary>
    /// Returns each result row with its fields joined by |, and the rows joined by newlines. The
    /// result is empty for scripts that return no rows, such as CREATE and INSERT.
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

    // A closed square polyline with the code (and overlay type) of the profile
    static string[] Area(double x, double y, double size, string code, string ueberl = null)
    {
        // Corners run counter-clockwise from (x, y) with side size and are closed by C. For
        // example, Area(10, 10, 20, ...) gives 10,10 30,10 30,30 10,30, an area of 400. The XDATA
        // lines attach the code and the profile id to the new polyline.
        var lines = new System.Collections.Generic.List<string> { $"PLINE {x},{y} {x + size},{y} {x + size},{y + size} {x},{y + size} C", "XDATA L SelraTix_NT " + code, "XDATA L SelraTix_OP " + Prof };
        // The UEBERL xdata is added only when an overlay type is given.
        if (ueberl != null) lines.Add("XDATA L UEBERL " + ueberl);
        return lines.ToArray();
    }


    [Fact]
    public void ReportSubtractsTheIslandAndWritesSummaryAndDxf()
    {
        // The summary database is named after the saved drawing plan, with the suffix
        // _stat_ov.sqlite, in the same folder.
        string db = Path.Combine(dir, "plan_stat_ov.sqlite");
        // A 100x100 square coded 1100 holds a 20x20 square at 10,10. A separate triangle with code
        // 9999 has no catalogue entry.
        string o = Run(Area(0, 0, 100, "1100").Concat(Area(10, 10, 20, "1200")).Concat(new[] { "PLINE 200,0 210,0 210,10 C", "XDATA L SelraTix_NT 9999",
            "(selratix_scanalyse_islands (handent \"22\"))", "(selratix_scanalyse_report_analyse)", "(selratix_scanalyse_report_mapdata)",
            "(selratix_scanalyse_report_summary)", $"(sqlite_select \"{db}\" \"select SC_ID, SC_NAME, NUMBOFENT from Summary\")",
            "(selratix_scanalyse_report_writedxf)", "(selratix_scanalyse_report_islandsobjects)", "LIST" }).ToArray());
        // AREAISL is the outer area less its island: 10000 - 20*20 = 9600.
        Assert.Equal("((\"AREAOBJ\" . 10000.0) (\"AREAISL\" . 9600.0) (\"ISLANDS\" <Entity name: 25>) (\"IGNORED\") (\"EXCLUDE\"))", HostRun.Answer(o, "(selratix_scanalyse_islands (handent \"22\"))"));
        Assert.Contains("((\"HANDLE\" . \"22\") (\"CODE\" . \"1100\") (\"PROF_ID\" . \"" + Prof + "\") (\"AREAOBJ\" . 10000.0) (\"AREA\" . 9600.0))", HostRun.Answer(o, "(selratix_scanalyse_report_mapdata)"));
        // Summary counts entities per code; the unknown code 9999 keeps its id and gets a
        // generated name.
        Assert.Equal("(((\"SC_ID\" . \"1100\") (\"SC_NAME\" . \"Allgemeines Wohngebiet\") (\"NUMBOFENT\" . 1)) ((\"SC_ID\" . \"1200\") (\"SC_NAME\" . \"Mischgebiet\") (\"NUMBOFENT\" . 1)) " +
            "((\"SC_ID\" . \"9999\") (\"SC_NAME\" . \"Unbekanntes Objekt: 9999\") (\"NUMBOFENT\" . 1)))", HostRun.Answer(o, "(sqlite_select \"" + db + "\" \"select SC_ID, SC_NAME, NUMBOFENT from Summary\")"));
        // The DXF holds the invalid object only; the island's copy carries the map data of its outer polygon.
        Assert.Equal("\"" + Path.Combine(dir, "plan.dxf") + "\"", HostRun.Answer(o, "(selratix_scanalyse_report_writedxf)"));
        // Layer 0 (group 8) and x = 200 (group 10) mark the triangle's first vertex in the DXF.
        Assert.Contains("VERTEX\n8\n0\n10\n200\n", File.ReadAllText(Path.Combine(dir, "plan.dxf")).Replace("\r", ""));
        // The island copy is a new entity, 28, which LIST then prints with its handle.
        Assert.Equal("(<Entity name: 28>)", HostRun.Answer(o, "(selratix_scanalyse_report_islandsobjects)"));
        Assert.Contains("Handle = 28\n", o);
        Assert.Contains("(1001 . \"AcMap_E615D161-C9D7-11d3-839F-0060B0FB6B57\") (1071 . 2) (1071 . 1) (1071 . -1)", o);
    }

    [Fact]
    public void OnlyTheOutermostIslandIsSubtractedAndAnEqualAreaIsIgnored()
    {
        // Squares: 100 at the origin, 40 at 10,10 with a 10 square inside it at 20,20, and two
        // equal 10 squares at 60,60 with different codes.
        string o = Run(Area(0, 0, 100, "1100").Concat(Area(10, 10, 40, "1200")).Concat(Area(20, 20, 10, "1200")).Concat(Area(60, 60, 10, "1200")).Concat(Area(60, 60, 10, "1100"))
            .Concat(new[] { "(selratix_scanalyse_report_analyse)", "(selratix_scanalyse_report_validpolygons)" }).ToArray());
        string polygons = HostRun.Answer(o, "(selratix_scanalyse_report_validpolygons)");
        // 10000 less the 40x40 and one 10x10 square; the square inside the 40x40 one and the equal one are not subtracted again.
        Assert.Contains("(\"HANDLE\" . \"22\") (\"AREAOBJ\" . 10000.0) (\"AREA\" . 8300.0) (\"ISLANDS\" . 2) (\"IDENTIC\" . 0)", polygons);
        // The 40x40 square loses only the square inside it: 1600 - 100 = 1500.
        Assert.Contains("(\"HANDLE\" . \"25\") (\"AREAOBJ\" . 1600.0) (\"AREA\" . 1500.0) (\"ISLANDS\" . 1)", polygons);
        // The square that has an identical partner keeps its full 100 and has no islands.
        Assert.Contains("(\"HANDLE\" . \"28\") (\"AREAOBJ\" . 100.0) (\"AREA\" . 100.0) (\"ISLANDS\" . 0) (\"IDENTIC\" . 1)", polygons);
    }

    [Fact]
    public void AnOverlayOfTheSameObjectIsSubtractedAndTheOverlapTableNamesBothPartners()
    {
        // A 1300 catalogue row is inserted under the profile, so both overlap partners have a
        // known code and type.
        Sql("SCObjects.db", $"INSERT INTO OBJEKTE (UNIQUEID,CODE_NR,PARENT_ID,TYPUS,FLAECHE,INSEL_KENN) VALUES ('{Prof}','1300','1000','Gewerbegebiet',1,'0')");
        string ovl = Path.Combine(dir, "plan_ovl.sqlite");
        // The inner square has overlay type 1 and the same code 1300 as the outer one. The overlap
        // list passes overlay 29 between handles 22 and 25 with area -400.
        string o = Run(Area(0, 0, 100, "1300").Concat(Area(10, 10, 20, "1300", "1")).Concat(Area(50, 50, 20, "1200")).Concat(new[] { "(selratix_scanalyse_report_analyse)",
            "(selratix_scanalyse_report_validpolygons)", "(selratix_scanalyse_exportoverlaptable '(((\"OV\" . \"29\") (\"O1\" . \"22\") (\"O2\" . \"25\") (\"AREA\" . -400.0))))",
            $"(sqlite_select \"{ovl}\" \"select AREA, CODE_NR_P1, CODE_NR_P2, TYPUS_P2 from OVL\")" }).ToArray());
        Assert.Contains("(\"HANDLE\" . \"22\") (\"AREAOBJ\" . 10000.0) (\"AREA\" . 9600.0) (\"ISLANDS\" . 1)", HostRun.Answer(o, "(selratix_scanalyse_report_validpolygons)"));
        // The stored overlap area is 400.0 for the -400.0 passed in, and both partners' codes are
        // listed.
        Assert.Equal("(((\"AREA\" . 400.0) (\"CODE_NR_P1\" . \"1300\") (\"CODE_NR_P2\" . \"1300\") (\"TYPUS_P2\" . \"Gewerbegebiet\")))",
            HostRun.Answer(o, $"(sqlite_select \"{ovl}\" \"select AREA, CODE_NR_P1, CODE_NR_P2, TYPUS_P2 from OVL\")"));
    }

    [Fact]
    public void AnIslandOnTheOutlineIsFoundWhicheverWayTheOutlineRuns()
    {
        // Each outline has an island in its corner: the first runs counter-clockwise, the second clockwise.
        string o = Run(Area(0, 0, 100, "1100").Concat(Area(0, 0, 20, "1200")).Concat(new[] { "PLINE 200,0 200,100 300,100 300,0 C", "XDATA L SelraTix_NT 1100",
            "XDATA L SelraTix_OP " + Prof }).Concat(Area(200, 0, 20, "1200")).Concat(new[] { "(selratix_scanalyse_islands (handent \"22\"))", "(selratix_scanalyse_islands (handent \"26\"))" }).ToArray());
        // Both outlines give the same area and island, even though their corner islands share two
        // edges with outlines running in opposite directions.
        Assert.Equal("((\"AREAOBJ\" . 10000.0) (\"AREAISL\" . 9600.0) (\"ISLANDS\" <Entity name: 25>) (\"IGNORED\") (\"EXCLUDE\"))", HostRun.Answer(o, "(selratix_scanalyse_islands (handent \"22\"))"));
        Assert.Equal("((\"AREAOBJ\" . 10000.0) (\"AREAISL\" . 9600.0) (\"ISLANDS\" <Entity name: 27>) (\"IGNORED\") (\"EXCLUDE\"))", HostRun.Answer(o, "(selratix_scanalyse_islands (handent \"26\"))"));
    }

    [Fact]
    public void ASecondRunOfTheIslandObjectsTakesTheMapDataOffTheFirstCopy()
    {
        // islandsobjects runs twice before LIST, so the second call has to deal with the copy made
        // by the first.
        string o = Run(Area(0, 0, 100, "1100").Concat(Area(10, 10, 20, "1200")).Concat(new[] { "(selratix_scanalyse_report_analyse)",
            "(selratix_scanalyse_report_islandsobjects)", "(selratix_scanalyse_report_islandsobjects)", "LIST" }).ToArray());
        // The outline and the new copy (28) carry the map data, the first copy (27) no more.
        Assert.Contains("Handle = 27\n", o);
        // Splitting the output on the xdata tag gives one more piece than there are occurrences,
        // so 2 means the tag occurs exactly twice.
        Assert.Equal(2, o.Split(new[] { "(1001 . \"AcMap_E615D161-C9D7-11d3-839F-0060B0FB6B57\")" }, System.StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void OpenOrUnknownAreasAreInvalidInTheReport()
    {
        // Objects: a closed 10x10 square coded 1100, an open three-point polyline coded 1100, a
        // square with the unknown code 4711, a two-point line coded 2100 and a point coded 3100.
        string o = Run(Area(0, 0, 10, "1100").Concat(new[] { "PLINE 20,0 30,0 30,10", "", "XDATA L SelraTix_NT 1100", "XDATA L SelraTix_OP " + Prof }).Concat(Area(40, 0, 10, "4711"))
            .Concat(new[] { "PLINE 60,0 70,0", "", "XDATA L SelraTix_NT 2100", "XDATA L SelraTix_OP " + Prof, "POINT 80,0", "XDATA L SelraTix_NT 3100", "XDATA L SelraTix_OP " + Prof })
            .Concat(new[] { "(selratix_scanalyse_report_analyse)", "(selratix_scanalyse_report_validobjects)", "(selratix_scanalyse_report_invalidobjects)",
                "(selratix_scanalyse_filterfortopology 7)", "(selratix_scanalyse_filterfortopology 2)", "(selratix_scanalyse_filterfortopology 4)",
                "(selratix_scanalyse_filterfortopology (list (handent \"22\") (handent \"28\")) 4)",
                "(selratix_scanalyse_report_objects (ssget \"X\"))" }).ToArray());
        Assert.Equal("(<Entity name: 22> <Entity name: 27> <Entity name: 28>)", HostRun.Answer(o, "(selratix_scanalyse_report_validobjects)"));
        Assert.Equal("(<Entity name: 25> <Entity name: 26>)", HostRun.Answer(o, "(selratix_scanalyse_report_invalidobjects)"));
        // Bit 1 lines, bit 2 areas, bit 4 point objects of those with a known code (the open area too, by its code).
        Assert.Equal("(<Entity name: 22> <Entity name: 25> <Entity name: 27> <Entity name: 28>)", HostRun.Answer(o, "(selratix_scanalyse_filterfortopology 7)"));
        Assert.Equal("(<Entity name: 22> <Entity name: 25>)", HostRun.Answer(o, "(selratix_scanalyse_filterfortopology 2)"));
        // Mask 4 keeps only the point object.
        Assert.Equal("(<Entity name: 28>)", HostRun.Answer(o, "(selratix_scanalyse_filterfortopology 4)"));
        // The mask may follow an object list.
        Assert.Equal("(<Entity name: 28>)", HostRun.Answer(o, "(selratix_scanalyse_filterfortopology (list (handent \"22\") (handent \"28\")) 4)"));
        // A selection set replaces the report's objects and gives the report's id.
        Assert.Matches("^\"-?[0-9]+\"$", HostRun.Answer(o, "(selratix_scanalyse_report_objects (ssget \"X\"))"));
    }

    [Fact]
    public void SQLiteFunctionsCreateFillQueryAndChangeATable()
    {
        string db = Path.Combine(dir, "m23.db");
        // The first append passes T before the field list, and the second passes none. The update
        // sets AREA to 4.0 where NAME is Wiese, so the sum is 12.5 + 4.0 = 16.5, taken before Wald
        // is deleted.
        string o = Run($"(sqlite_create \"{db}\")", $"(sqlite_execute \"{db}\" \"create table T (ID integer primary key, NAME text, AREA real)\")",
            $"(sqlite_append \"{db}\" \"T\" T '((\"NAME\" . \"Wald\") (\"AREA\" . 12.5)))", $"(sqlite_append \"{db}\" \"T\" '((\"NAME\" . \"Wiese\") (\"AREA\" . 3.0)))",
            $"(sqlite_update \"{db}\" \"T\" \"NAME\" \"Wiese\" '((\"AREA\" . 4.0)))", $"(sqlite_executescalar \"{db}\" \"select sum(AREA) from T\")",
            $"(sqlite_delete \"{db}\" \"T\" \"NAME\" \"Wald\")", $"(sqlite_select \"{db}\" \"select * from T\")", $"(sqlite_fields \"{db}\" \"T\")", $"(sqlite_count \"{db}\" \"T\")");
        Assert.Equal("16.5", HostRun.Answer(o, $"(sqlite_executescalar \"{db}\" \"select sum(AREA) from T\")"));
        // After Wald is deleted only row 2 remains, with its updated area.
        Assert.Equal("(((\"ID\" . 2) (\"NAME\" . \"Wiese\") (\"AREA\" . 4.0)))", HostRun.Answer(o, $"(sqlite_select \"{db}\" \"select * from T\")"));
        Assert.Equal("(\"ID\" \"NAME\" \"AREA\")", HostRun.Answer(o, $"(sqlite_fields \"{db}\" \"T\")"));
        Assert.Equal("1", HostRun.Answer(o, $"(sqlite_count \"{db}\" \"T\")"));
    }

    [Fact]
    public void AnSQLErrorGivesNilAndItsMessage()
    {
        string db = Path.Combine(dir, "m23.db");
        // Querying a missing table makes sqlite_execute answer nil and print a message, while
        // sqlite_error keeps the error text.
        string o = Run($"(sqlite_create \"{db}\")", $"(sqlite_execute \"{db}\" \"select * from NIX\")", "(sqlite_error)");
        Assert.Equal("nil", HostRun.Answer(o, $"(sqlite_execute \"{db}\" \"select * from NIX\")"));
        Assert.Contains("ist ein Fehler aufgetreten: SQL logic error", o);
        // The error text holds two lines, shown with an escaped \n inside the LISP string.
        Assert.Equal("\"SQL logic error\\nno such table: NIX\"", HostRun.Answer(o, "(sqlite_error)"));
    }

    [Fact]
    public void CatalogueEntriesAreAddedPickedAndExportedToExcel()
    {
        // Plain lines such as OK, or a profile name followed by OK, are input for the dialogs
        // opened by the call before them.
        string o = Run("(selratix_objmanager_addorupdate '((\"CODE_NR\" . \"1300\") (\"PARENT_ID\" . \"1000\") (\"TYPUS\" . \"Gewerbegebiet\") (\"FLAECHE\" . 1)))",
            "(selratix_objmanager_rename \"1300\" \"Gewerbe\")", "(selratix_objmanager_getfields \"1300\" '(\"TYPUS\" \"FLAECHE\"))", "(selratix_objmanager_rootitem \"1300\")",
            "(selratix_objmanager_select \"1300\")", "OK", "(selratix_objmanager_exists \"NIX\" \"1100\")", "ScDbVacuum", "ScObjExportToExcel", "Bauleitplanung", "OK");
        // The rename changed TYPUS, so getfields returns the new name together with the inserted
        // FLAECHE.
        Assert.Equal("((\"TYPUS\" . \"Gewerbe\") (\"FLAECHE\" . 1))", HostRun.Answer(o, "(selratix_objmanager_getfields \"1300\" '(\"TYPUS\" \"FLAECHE\"))"));
        Assert.Equal("\"1000\"", HostRun.Answer(o, "(selratix_objmanager_rootitem \"1300\")"));
        Assert.Equal("(\"" + Prof + "\" . \"1300\")", HostRun.Answer(o, "(selratix_objmanager_select \"1300\")"));
        Assert.Equal("nil", HostRun.Answer(o, "(selratix_objmanager_exists \"NIX\" \"1100\")"));
        // The export is written under the TMPDIR folder set in Run.
        string csv = File.ReadAllText(Path.Combine(dir, "Excel", "Mappe1 - Tabelle1.csv"));
        Assert.StartsWith("ID;UNIQUEID;CODE_NR;PARENT_ID;TYPUS;FLAECHE;", csv);
        Assert.Contains(";1300;1000;Gewerbe;1;", csv);
    }

    [Fact]
    public void ProfilesAreListedDescribedAndProtected()
    {
        // A password is set, then login is tried once with a wrong password and once with the
        // right one; each login is followed by the typed text and OK.
        string o = Run("(selratix_objprof_list)", "(selratix_objprof_props)", "(selratix_objprof_currentid \"NIX\")", "(selratix_objprof_password \"geheim\")",
            "(selratix_objprof_login)", "falsch", "OK", "(selratix_objprof_login)", "geheim", "OK", "(selratix_objprof_select)", "Bauleitplanung", "OK");
        Assert.Equal("((\"" + Prof + "\" . \"Bauleitplanung\"))", HostRun.Answer(o, "(selratix_objprof_list)"));
        Assert.StartsWith("((\"NAME\" . \"Bauleitplanung\") (\"ID\" . \"" + Prof + "\") (\"DESC\" . \"Objekte der Bebauungs- und Flächennutzungspläne\") (\"NUMBER\" . 6)", HostRun.Answer(o, "(selratix_objprof_props)"));
        Assert.Equal("nil", HostRun.Answer(o, "(selratix_objprof_currentid \"NIX\")"));
        // Dialog input is echoed with its prompt, then the call's result: nil for the wrong
        // password, T for the right one.
        Assert.Contains("[Kennwort] falsch\n[Kennwort] OK\nnil\n", o);
        Assert.Contains("[Kennwort] geheim\n[Kennwort] OK\nT\n", o);
        Assert.Contains("[Objektprofil wählen] OK\n\"" + Prof + "\"\n", o);
    }

    [Fact]
    public void ProjectFoldersProductSettingsAndTheDataFolder()
    {
        string p = Path.Combine(dir, "Nord");
        // A project named Nord is added before the run, with its drawing and base folders under
        // the test folder.
        Sql("SCProjekte.db", "INSERT INTO PROJEKTE (NAME,Z_PFAD,R_PFAD) VALUES ('Nord','" + Path.Combine(p, "Zeichnungen") + "','" + Path.Combine(p, "Grundlagen") + "')");
        string dwg = Path.Combine(p, "Zeichnungen", "plan.dwg");
        // The drawing path passed to getactive lies inside Nord's Z_PFAD folder.
        string o = Run("(selratix_projects_list)", "(selratix_project_getactive \"" + dwg + "\")", "(selratix_project_folders \"Nord\")", "(selratix_product_db)",
            "(selratix_product_username \"Erika\")", "(selratix_product_username)", "(selratix_signothek_callatstart T)", "(selratix_signothek_callatstart)", "(selratix_signothek_callatstart nil)", "ScExplorerData");
        // Besides Nord, the list holds the project from the seeded script.
        Assert.Equal("(\"Musterstadt\" \"Nord\")", HostRun.Answer(o, "(selratix_projects_list)"));
        Assert.Equal("\"Nord\"", HostRun.Answer(o, "(selratix_project_getactive \"" + dwg + "\")"));
        Assert.StartsWith("((\"Z_PFAD\" . \"" + Path.Combine(p, "Zeichnungen") + "\") (\"R_PFAD\" . \"" + Path.Combine(p, "Grundlagen") + "\")", HostRun.Answer(o, "(selratix_project_folders \"Nord\")"));
        Assert.Equal("\"" + DBK + "\"", HostRun.Answer(o, "(selratix_product_db)"));
        Assert.Equal("\"Erika\"", HostRun.Answer(o, "(selratix_product_username)"));
        // callatstart is read between setting it to T and setting it to nil, so T is expected.
        Assert.Equal("T", HostRun.Answer(o, "(selratix_signothek_callatstart)"));
        // ScExplorerData prints the DataDir from selratix.xml followed by its DBK subfolder.
        Assert.Contains("Explorer: " + Path.Combine(dir, "data") + "\n  [DBK]\n", o);
    }
}
