/*
 * Runs the XPlanGML plug-in end to end in a separate process. A lazily built folder holds a copy
 * of the test binaries, the repository's .db files and XSD schemas, and a selratix.xml that points
 * DataDir at that copied data. Run starts acad.exe under mono there with the plug-in, feeds the
 * script lines on standard input and returns all the output. Drawing builds DWG files with
 * SelraTix and XPlan XData, extension-dictionary attribute records, texts and global settings. Its
 * Save returns the OPEN line that loads the file as the script's first line. Answer cuts one
 * command's reply out of the output for the assertions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Microsoft.Win32;
using Xunit;

// The XPlanGML plug-in in the host stand-in: acad.exe runs it on a script, in a copy of the program
// whose DataDir is a copy of data/ (the shipped schema and object databases), on drawings and .gml
// files made here.
public class XPlanGMLPluginTests
{
    const string Profile = "7DC071B071F1D32E000F";   // data/DBK/SCObjects.sql: code 1100 is an area (FLAECHE 1)

    static readonly Lazy<string> bin = new Lazy<string>(() =>
    {
        // A GUID in the folder name gives each run its own copy, so the copies below never need to
        // overwrite anything.
        string dir = Path.Combine(Path.GetTempPath(), "braraVia.XPlanGML." + Guid.NewGuid().ToString("N")), data = Path.Combine(dir, "data");
        Directory.CreateDirectory(Path.Combine(data, "DBK"));
        // Copies everything from the test output folder, including acad.exe and the plug-in dll
        // that Run starts from here.
        foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        foreach (string f in Directory.GetFiles(SCTestData.RepoDBK, "*.db"))
            File.Copy(f, Path.Combine(data, "DBK", Path.GetFileName(f)));
        string schemas = Path.Combine(Path.GetDirectoryName(SCTestData.RepoDBK), "Schemas");
        foreach (string f in Directory.GetFiles(schemas, "*.xsd", SearchOption.AllDirectories))
        {
            string to = Path.Combine(data, "Schemas", f.Substring(schemas.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        // The settings file beside the program makes the commands read and change the copied
        // databases, not the repository's.
        File.WriteAllText(Path.Combine(dir, "selratix.xml"), "<SelraTix><Directories><DataDir>" + data + "</DataDir></Directories></SelraTix>");
        return dir;
    });

    /// <summary>
    /// Drawings and .gml files are saved here as well, so a script can name them by file name
    /// alone, as with "plan.gml".
    /// </summary>
    static string InBin(string name) => Path.Combine(bin.Value, name);

    /// <summary>Output of the program's start with the plug-in on the script's lines.</summary>
    internal static string Run(params string[] lines)
    {
        // The working directory is the copied folder, so acad.exe finds the plug-in dll and
        // selratix.xml there.
        var psi = new ProcessStartInfo("mono", "acad.exe braraVia.SelraTix.XPlanGML.dll")
        {
            WorkingDirectory = bin.Value, UseShellExecute = false, RedirectStandardInput = true,
            RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8,
        };
        using (Process p = Process.Start(psi))
        {
            // Closing input after the last line ends the script, which lets the process finish so
            // that ReadToEnd returns.
            p.StandardInput.Write(string.Join("\n", lines) + "\n");
            p.StandardInput.Close();
            // Output is read to the end before waiting, so a full output pipe cannot stall the
            // process.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    /// <summary>The last line printed after the input line that starts with the command: its answer.</summary>
    static string Answer(string output, string command) =>
        output.Split('\n').SkipWhile(l => !l.StartsWith("Command: " + command)).Skip(1).TakeWhile(l => !l.StartsWith("Command:")).Last(l => l.Trim().Length > 0).Trim();

    // ------ the drawings: SelraTix objects (profile and code in XData), XPlan objects (XData of the
    // schema, attributes in ScXPlanGML/Attribs/5.40/<feature> of the extension dictionary), texts
    // and settings in the named objects dictionary ------

    class Drawing
    {
        /// <summary>
        /// A new, empty default drawing that is not opened as a document.
        /// </summary>
        readonly Database db = new Database(true, true);
        /// <summary>
        /// The transaction of the running Edit; Open, Add, Dic and Records use it, so they are only
        /// valid inside an Edit.
        /// </summary>
        Transaction tr;

        /// <summary>
        /// The application names are registered first, because AutoCAD accepts XData only under a
        /// registered application name.
        /// </summary>
        public Drawing() { Edit(() => { foreach (string n in new[] { "SelraTix_NT", "SelraTix_OP", "SelraTix_XP", "SELRATIX_XP5_4" }) Add((RegAppTable)Open(db.RegAppTableId), new RegAppTableRecord { Name = n }); }); }

        DBObject Open(ObjectId id) => tr.GetObject(id, OpenMode.ForWrite);
        void Add(SymbolTable t, SymbolTableRecord r) { t.Add(r); tr.AddNewlyCreatedDBObject(r, true); }
        void Edit(Action a) { using (tr = db.TransactionManager.StartTransaction()) { a(); tr.Commit(); } }

        /// <summary>
        /// Walks down the key path below owner, creating and adding to the transaction each
        /// dictionary that is missing, and returns the last one opened for write.
        /// </summary>
        DBDictionary Dic(ObjectId owner, params string[] path)
        {
            var d = (DBDictionary)Open(owner);
            foreach (string key in path)
            {
                if (!d.Contains(key)) { var n = new DBDictionary(); d.SetAt(key, n); tr.AddNewlyCreatedDBObject(n, true); }
                d = (DBDictionary)Open(d.GetAt(key));
            }
            return d;
        }

        /// <summary>
        /// Tags the dictionary with SelraTix_XP XData and the gml id, then reads values as
        /// name/value pairs. The keys are position_name, so
        /// ("rechtscharakter","1000","allgArtDerBaulNutzung","1000") gives 1_rechtscharakter and
        /// 2_allgArtDerBaulNutzung, each an Xrecord with the value as group-1 text.
        /// </summary>
        void Records(DBDictionary d, string gmlid, params string[] values)
        {
            d.XData = new ResultBuffer(new TypedValue(1001, "SelraTix_XP"), new TypedValue(1000, gmlid));
            for (int i = 0; i < values.Length; i += 2)
            {
                var x = new Xrecord { Data = new ResultBuffer(new TypedValue(1, values[i + 1])) };
                d.SetAt(i / 2 + 1 + "_" + values[i], x);
                tr.AddNewlyCreatedDBObject(x, true);
            }
        }

        /// <summary>A polyline through the points; with a code it is a SelraTix object of that code.</summary>
        public ObjectId Pline(bool closed, string code, params double[] xy)
        {
            ObjectId id = ObjectId.Null;
            Edit(() =>
            {
                var p = new Polyline { Closed = closed };
                for (int i = 0; i < xy.Length / 2; i++) p.AddVertexAt(i, new Point2d(xy[2 * i], xy[2 * i + 1]), 0, 0, 0);
                id = ((BlockTableRecord)Open(db.CurrentSpaceId)).AppendEntity(p);
                tr.AddNewlyCreatedDBObject(p, true);
                // A coded polyline carries the code under SelraTix_NT and the fixed profile under
                // SelraTix_OP; with a null code it stays a plain polyline.
                if (code != null)
                    p.XData = new ResultBuffer(new TypedValue(1001, "SelraTix_NT"), new TypedValue(1000, code), new TypedValue(1001, "SelraTix_OP"), new TypedValue(1000, Profile));
            });
            return id;
        }

        /// <summary>
        /// Marks the entity with the 5.4 XData and gml id, and puts its attribute records under
        /// ScXPlanGML/Attribs/5.40/&lt;feature&gt; in its extension dictionary.
        /// </summary>
        public void XPlan(ObjectId id, string feature, string gmlid, params string[] values) => Edit(() =>
        {
            DBObject e = Open(id);
            e.XData = new ResultBuffer(new TypedValue(1001, "SELRATIX_XP5_4"), new TypedValue(1000, gmlid));
            e.CreateExtensionDictionary();
            Records(Dic(e.ExtensionDictionary, "ScXPlanGML", "Attribs", "5.40", feature), gmlid, values);
        });

        /// <summary>
        /// Texts go into the named objects dictionary, under section "1" of their feature.
        /// </summary>
        public void Text(string feature, string gmlid, params string[] values) =>
            Edit(() => Records(Dic(db.NamedObjectsDictionaryId, "ScXPlanGML", "Attribs", "5.40", feature, "1"), gmlid, values));

        /// <summary>
        /// The plan type is stored as a group-70 short in XPLAN_ART under ScDbGlobals/Global.
        /// </summary>
        public void PlanType(short plan) => Edit(() =>
        {
            var x = new Xrecord { Data = new ResultBuffer(new TypedValue(70, plan)) };
            Dic(db.NamedObjectsDictionaryId, "ScDbGlobals", "Global").SetAt("XPLAN_ART", x);
            tr.AddNewlyCreatedDBObject(x, true);
        });

        /// <summary>
        /// Returns the script line that opens the saved copy, ready to be passed first to Run.
        /// </summary>
        public string Save(string name) { db.SaveAs(InBin(name), DwgVersion.Current); return "OPEN " + InBin(name); }
    }

    /// <summary>An area of code 1100 (100 x 100) as BP_BaugebietsTeilFlaeche with a hole (20 x 20) of the same code.</summary>
    static Drawing AreaWithHole(out ObjectId area)
    {
        // Only the outer square gets XPlan data; the inner square with the same code is what the
        // export is expected to turn into the hole.
        var d = new Drawing();
        area = d.Pline(true, "1100", 0, 0, 100, 0, 100, 100, 0, 100);
        d.Pline(true, "1100", 20, 20, 40, 20, 40, 40, 20, 40);
        d.XPlan(area, "BP_BaugebietsTeilFlaeche", "GML_A", "rechtscharakter", "1000", "allgArtDerBaulNutzung", "1000");
        return d;
    }

    [Fact]
    public void RegisterWritesTheAutoloadEntryAndUnregisterRemovesIt()
    {
        // Searches each release and product subkey under the current user's AutoCAD key for the
        // plug-in's Applications entry and returns the first one found. It returns null when there
        // is none, or when the AutoCAD key itself is missing.
        RegistryKey Entry() => Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\AutoCAD")?.GetSubKeyNames()
            .SelectMany(r => Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\AutoCAD\" + r).GetSubKeyNames().Select(p => @"Software\Autodesk\AutoCAD\" + r + @"\" + p))
            .Select(k => Registry.CurrentUser.OpenSubKey(k + @"\Applications\braraVia.SelraTix.XPlanGML")).FirstOrDefault(k => k != null);

        Run("ScXPlanGMLRegister");
        using (RegistryKey key = Entry())
        {
            Assert.Equal(InBin("braraVia.SelraTix.XPlanGML.dll"), key.GetValue("LOADER"));
            Assert.Equal(2, key.GetValue("LOADCTRLS"));
        }
        Run("ScXPlanGMLUnRegister");
        Assert.Null(Entry());
    }

    [Fact]
    public void OverviewListsXPlanAndSelraTixObjectsForExport()
    {
        string open = AreaWithHole(out ObjectId area).Save("overview.dwg");
        // the dialog reads the drawing in the background: lines that name no button let half a second pass each before OK
        string answer = Answer(Run(open, "(xplangml_overview T)", "-", "-", "-", "-", "OK", "(xplangml_data_reset)"), "(xplangml_overview T)");
        Assert.Contains("Allgemeines Wohngebiet", answer);
        // The bounding box spans the outer square, from 0,0 to 100,100.
        Assert.Contains("(\"CLASS\" (15 . \"BP_BaugebietsTeilFlaeche\")) (\"BOUND\" (0.0 0.0 0.0) (100.0 100.0 0.0))", answer);
    }

    [Fact]
    public void PolygonWithAHoleIsExportedAndReadBackToTheSameArea()
    {
        string open = AreaWithHole(out ObjectId area).Save("hole.dwg");
        string output = Run(open, "(xplangml_geom_asgml (handent \"" + area.Handle + "\") 1)", "(xplangml_data_getgtype 5.4 15)");
        Assert.Equal("1", Answer(output, "(xplangml_data_getgtype"));   // feature 15 is BP_BaugebietsTeilFlaeche, a polygon
        string gml = Answer(output, "(xplangml_geom_asgml");
        XElement polygon = XElement.Parse(Regex.Unescape(gml.Trim('"')).Replace("gml:", ""));
        // The hole's ring as a posList with three decimals, its first point repeated at the end:
        // five points, ten numbers.
        Assert.Equal("20.000 20.000 20.000 40.000 40.000 40.000 40.000 20.000 20.000 20.000", polygon.Element("interior").Value);

        // each ring read back as a polygon of its own and drawn
        string Ring(string ring) => "\"<gml:Polygon><gml:exterior><gml:LinearRing><gml:posList>" + polygon.Element(ring).Value + "</gml:posList></gml:LinearRing></gml:exterior></gml:Polygon>\"";
        // Two separate runs are avoided; both rings are drawn in one session, so LIST prints their
        // areas in order.
        string list = Run("(xplangml_geom_fromgml " + Ring("exterior") + " T)", "(xplangml_geom_fromgml " + Ring("interior") + " T)", "LIST");
        double[] areas = Regex.Matches(list, @"area ([\d.]+)").Cast<Match>().Select(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        // The outer area is 10000 and the hole's is 400, so the difference must be 9600.
        Assert.Equal(100 * 100 - 20 * 20, areas[0] - areas[1]);
    }

    [Fact]
    public void CheckIdsGivesADuplicateIdANewOne()
    {
        Drawing d = AreaWithHole(out ObjectId area);
        // A second object, a line as BP_Baugrenze, reuses the gml id GML_A.
        d.XPlan(d.Pline(false, null, 0, 120, 100, 120), "BP_Baugrenze", "GML_A", "rechtscharakter", "1000");
        string output = Run(d.Save("ids.dwg"), "(xplangml_checkids)", "(xplangml_getobjects)");
        // Collects every quoted string starting with GML_ in the object list.
        var ids = Regex.Matches(Answer(output, "(xplangml_getobjects)"), "\"(GML_[^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        // After the check the two objects have distinct ids, and one of them keeps GML_A.
        Assert.Equal(2, ids.Distinct().Count());
        Assert.Contains("GML_A", ids);
    }

    [Fact]
    public void FileInfoReadsAPlanFileAndRefusesAnUnknownRelease()
    {
        string plan = "<xplan:XPlanAuszug xmlns:xplan=\"http://www.xplanung.de/xplangml/5/4\" xmlns:gml=\"http://www.opengis.net/gml/3.2\" gml:id=\"A\"><gml:featureMember>" +
            "<xplan:BP_Plan gml:id=\"P\"><xplan:name>Am Bach</xplan:name><xplan:planArt>1000</xplan:planArt></xplan:BP_Plan></gml:featureMember></xplan:XPlanAuszug>";
        File.WriteAllText(InBin("plan.gml"), plan);
        // The same plan under another namespace must be refused with the message below.
        File.WriteAllText(InBin("old.gml"), plan.Replace("xplangml/5/4", "xplangml/4/1"));
        string output = Run("(xplangml_file_info \"plan.gml\")", "(xplangml_file_info \"old.gml\")",
            "(xplangml_import_getcase 5.4 1 \"BP_BaugebietsTeilFlaeche\" 1 '((\"rechtscharakter\" \"1000\" . T)))");
        Assert.Equal("(\"plan.gml\" 5.4 \"BP_Plan\" 2 ((\"name\" . \"Am Bach\") (\"planArt\" . \"BPlan\")))", Answer(output, "(xplangml_file_info \"plan.gml\")"));
        Assert.Equal("\"Kann die Planart nicht ermittelt oder es ist kein Planobjekt dabei!\"", Answer(output, "(xplangml_file_info \"old.gml\")"));
        Assert.Contains("\"BP_BaugebietsTeilFlaeche\"", Answer(output, "(xplangml_import_getcase"));
    }

    [Fact]
    public void TextsOfThePlanTypeSavedInTheDrawingAreRead()
    {
        var d = new Drawing();
        d.PlanType(2);   // BPlan: the texts are BP_TextAbschnitt
        d.Text("BP_TextAbschnitt", "GML_T1", "schluessel", "§ 1", "text", "Nur Wohngebäude");
        string output = Run(d.Save("texts.dwg"), "(xplangml_gettexts \"*\" nil)", "(xplangml_gettexts T)", "OK", "(xplangml_data_reset)");
        // The key and the text come back joined as "schluessel: text".
        Assert.Equal("(\"GML_T1\" . \"§ 1: Nur Wohngebäude\")", Answer(output, "(xplangml_gettexts \"*\" nil)"));
        Assert.Contains("\"Nur Wohngebäude\"", output.Substring(output.IndexOf("(xplangml_gettexts T)")));
    }

    [Fact]
    public void ANewTextAfterKeyFourNineGetsKeyFiveZero()
    {
        var d = new Drawing();
        d.PlanType(2);
        d.Text("BP_TextAbschnitt", "GML_T1", "schluessel", "§ 4.9", "text", "Nur Wohngebäude");
        // "Neu..." adds a text in the dialog and "OK" closes it; the new entry then shows key 5.0
        // with no text.
        string output = Run(d.Save("newkey.dwg"), "(xplangml_gettexts T)", "Neu...", "OK", "(xplangml_gettexts \"*\" nil)", "(xplangml_data_reset)");
        Assert.Contains("\"§ 5.0: \"", Answer(output, "(xplangml_gettexts \"*\""));
    }

    [Fact]
    public void PickingShowsTheObjectUnderTheCursorAndReturnsIt()
    {
        Drawing d = AreaWithHole(out ObjectId area);
        ObjectId line = d.Pline(false, null, 0, 120, 100, 120);
        d.XPlan(line, "BP_Baugrenze", "GML_B", "rechtscharakter", "1000");
        // The pick point is two units below the line at y = 120 and outside the area, so only the
        // line can be picked.
        string output = Run(d.Save("pick.dwg"), "(xplangml_selectobject)", "50,118");
        Assert.Contains("BP_Baugrenze (GML_B)", output);
        Assert.Contains("\"GML_B\" \"BP_Baugrenze\"", output);
    }

    [Fact]
    public void SettingsAreWrittenIntoANewDrawing()
    {
        // No drawing is opened, so the command runs in the new drawing and SAVE writes the
        // settings it created there.
        Run("(xplangml_checkids)", "SAVE " + InBin("settings.dwg"));
        // An empty database without defaults, as needed before ReadDwgFile.
        var db = new Database(false, true);
        db.ReadDwgFile(InBin("settings.dwg"), FileShare.Read, true, "");
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var global = (DBDictionary)tr.GetObject(((DBDictionary)tr.GetObject(((DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead)).GetAt("ScDbGlobals"), OpenMode.ForRead)).GetAt("Global"), OpenMode.ForRead);
            // The first typed value of the setting's Xrecord, compared below with its boxed type
            // (double or short).
            object Value(string key) => ((Xrecord)tr.GetObject(global.GetAt(key), OpenMode.ForRead)).Data.AsArray()[0].Value;
            Assert.Equal(5.4, Value("XPLAN_VER"));
            Assert.Equal((short)6, Value("XPLAN_ART"));
            Assert.Equal((short)0, Value("XPLAN_ID"));
        }
    }

    [Fact]
    public void EntryPointsOfTheSchemaTablesAndMunicipalitiesAnswer()
    {
        // The lines after each command answer its dialog, naming the buttons to press; "Yes"
        // confirms deleting the copied schema.
        string output = Run("(xplangml_schema_list)", "(xplangml_export_table 5.4)", "Schließen", "(xplangml_import_table 5.4 1)", "pbCopy", "OK", "pbDelete", "Yes", "Schließen",
            "(xplangml_selectcity)", "Abbrechen", "(xplangml_rebuild_inheritance)");
        Assert.Contains("\"XPlanGML 5.40\" \"http://www.xplanung.de/xplangml/5/4\"", Answer(output, "(xplangml_schema_list)"));
        Assert.Contains("[XPlanGML-Export - Konvertierungsschema für den Export] Schließen", output);
        // the copy deleted, the first schema is selected and returned
        Assert.Equal("((\"ID\" . 1) (\"NAME\" . \"Standard\") (\"DESC\" . \"Standardschema für den Import\"))", Answer(output, "(xplangml_import_table"));
        // Cancelling the city selection returns nil.
        Assert.Equal("nil", Answer(output, "(xplangml_selectcity)"));
        Assert.Equal("nil", Answer(output, "(xplangml_rebuild_inheritance)"));
    }
}
