/*
 * Builds one shared 5.4 schema database on first use and checks the XPlanGML core against it. A
 * lazy initializer copies the repository's XSD files into the test DataDir, runs the schema SQL
 * into a fresh source database and lets SchemaReader read and write the schema, which
 * SchemaVersion.Get then returns. Every test reads schema.Value first, so this build always comes
 * before any lookup. Several tests change that shared database (the inheritance table, the export
 * and import tables) and then check what comes back. Helpers build GML documents, AutoCAD
 * polylines and result buffers for the Lisp geometry call, and turn query results into text for
 * comparison.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia.ADO;
using braraVia.SelraTix;
using braraVia.SelraTix.XPlanGML;
using braraVia.SelraTix.XPlanGML.City;
using braraVia.SelraTix.XPlanGML.Schema;
using Xunit;
using GeometryType = braraVia.SelraTix.XPlanGML.GeometryType;
using LispDataType = Autodesk.AutoCAD.Runtime.LispDataType;

// The XPlanGML core on the small schema of data/: the schema database made by SchemaReader in the
// tests' DataDir, the XSD folder copied beside it.
public class XPlanGMLCoreTests
{
    /// <summary>
    /// The repository folder, taken as the parent of the DBK data folder; the XSD, SQL, code list
    /// and definition paths below all hang off it.
    /// </summary>
    static readonly string Repo = Path.GetDirectoryName(SCTestData.RepoDBK);
    /// <summary>
    /// Lazy, so the copy and the build run once, on the first access from any test, and every test
    /// then shares the resulting SchemaVersion and its database file.
    /// </summary>
    static readonly Lazy<SchemaVersion> schema = new Lazy<SchemaVersion>(() =>
    {
        string schemas = Path.Combine(SCTestData.DataDir, "Schemas");
        foreach (string f in Directory.GetFiles(Path.Combine(Repo, "Schemas"), "*.xsd", SearchOption.AllDirectories))
        {
            // Keeps the path below the repository's Schemas folder, so Schemas/XPlanGML_5.40/a.xsd
            // lands at DataDir/Schemas/XPlanGML_5.40/a.xsd; the +1 drops the leading separator.
            string to = Path.Combine(schemas, f.Substring(Path.Combine(Repo, "Schemas").Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            // Overwrite is on, so a run over a DataDir that already holds the schemas does not
            // fail.
            File.Copy(f, to, true);
        }
        // The reader it returns is not needed; what matters is the schema it writes, which
        // Get(5.4) picks up next.
        BuildSchema(Path.Combine(SCTestData.DBK, "XPlanGML.source.db"));
        return SchemaVersion.Get(5.4);
    });

    /// <summary>
    /// Creates the source database and fills its tables from XPlanGML.sql, then runs the reader's
    /// three steps in order: gather the files reachable from the operations XSD, read them together
    /// with the code lists and definitions, then write the result.
    /// </summary>
    static SchemaReader BuildSchema(string source)
    {
        string err;
        SQLite.Create(source);
        // err is not checked here; a failing script shows up later as wrong results in the schema
        // assertions.
        SQLite.Execute(source, File.ReadAllText(Path.Combine(Repo, "XPlanGML", "XPlanGML.sql")), out err);
        SchemaReader reader = new SchemaReader
        {
            SchemaLocationUrl = Path.Combine(SCTestData.DataDir, "Schemas", "XPlanGML_5.40", "XPlanung-Operationen.xsd"),
            EnumerationsUrl = Path.Combine(Repo, "XPlanGML", "Codelisten"),
            DefinitionsUrl = Path.Combine(Repo, "XPlanGML", "Definitionen"),
            SourceDatabasefile = source,
            ImportCases = true,
        };
        reader.GetSchemaFiles();
        reader.ReadSchema();
        reader.WriteSchema();
        return reader;
    }

    /// <summary>
    /// Joins each row's values with "|" and the rows with newlines, so a whole query compares as
    /// one string and any differing value or row count fails the equality.
    /// </summary>
    static string Rows(string db, string sql) =>
        string.Join("\n", SQLite.SelectWithUpperKeys(db, sql, out string err).Select(r => string.Join("|", r.Values)));

    /// <summary>
    /// A minimal 5.4 plan document with one BP_Plan of the given name and planArt, and one
    /// BP_BaugebietsTeilFlaeche with an empty polygon; the validation test varies only planArt.
    /// </summary>
    static string Gml(string name, string planArt) =>
        "<xplan:XPlanAuszug xmlns:xplan=\"http://www.xplanung.de/xplangml/5/4\" xmlns:gml=\"http://www.opengis.net/gml/3.2\" gml:id=\"A\">" +
        "<gml:featureMember><xplan:BP_Plan gml:id=\"P\"><xplan:name>" + name + "</xplan:name><xplan:planArt>" + planArt + "</xplan:planArt></xplan:BP_Plan></gml:featureMember>" +
        "<gml:featureMember><xplan:BP_BaugebietsTeilFlaeche gml:id=\"F\"><xplan:rechtscharakter>1000</xplan:rechtscharakter><xplan:position><gml:Polygon/></xplan:position>" +
        "<xplan:flaechenschluss>true</xplan:flaechenschluss><xplan:allgArtDerBaulNutzung>1000</xplan:allgArtDerBaulNutzung></xplan:BP_BaugebietsTeilFlaeche></gml:featureMember></xplan:XPlanAuszug>";

    [Fact]
    public void SchemaReaderBuildsTheShippedSchemaDatabase()
    {
        // The first access here may also be the one that builds the schema.
        SchemaVersion v = schema.Value;
        Assert.NotNull(v);
        Assert.Equal("http://www.xplanung.de/xplangml/5/4", v.Namespace);
        XFeature btf = v.GetFeatureByName("BP_BaugebietsTeilFlaeche");
        Assert.Equal(GeometryType.Polygon, btf.GeometryType);
        Assert.Equal("Bebauungsplan", btf.Plan.Name);
        Assert.Equal(GeometryType.LineString, v.GetFeatureByName("BP_Baugrenze").GeometryType);
        // own and inherited attributes, the value list of the code list attached by the definitions
        Assert.True(btf.Attributes["rechtscharakter"].IsMandatory);
        // The instance form resolves the code through the attribute object; the static form takes
        // the feature and attribute names instead.
        Assert.Equal("Allgemeines Wohngebiet", btf.Attributes["detaillierteArtDerBaulNutzung"].GetDisplayValue(v, "2000"));
        Assert.Equal("WohnBauflaeche", XFeatureAttribute.GetDisplayValue(v, "BP_BaugebietsTeilFlaeche", "allgArtDerBaulNutzung", "1000"));
        Assert.NotEmpty(v.Styles);

        // data/DBK/XPlanGML.v5.4.sql is this output as SQL text
        string shipped = Path.Combine(Path.GetTempPath(), "XPlanGML.shipped." + Guid.NewGuid().ToString("N") + ".db");
        SQLite.Create(shipped);
        SQLite.Execute(shipped, File.ReadAllText(Path.Combine(SCTestData.RepoDBK, "XPlanGML.v5.4.sql")), out string err);
        // Sorting every query on its first three columns makes row order irrelevant;
        // DEF_OBJREFS_ALL is limited to three columns before it is compared.
        foreach (string sql in new[] { "select * from DEF_OBJNAME", "select * from DEF_ATTNAME", "select * from DEF_ATTVALUE", "select * from CONV_CASES",
            "select * from CONV_ATTRIBS", "select * from CONV_VERSION", "select OBJ_ID, REF_ID, POS_ID from DEF_OBJREFS_ALL" })
            Assert.Equal(Rows(shipped, sql + " order by 1, 2, 3"), Rows(v.DatabaseFile, sql + " order by 1, 2, 3"));
    }

    [Fact]
    public void ValidationAcceptsAValidPlanAndRejectsAnInvalidOne()
    {
        Assert.NotNull(schema.Value);
        // The two files differ only in planArt: 1000 must pass, and 4711 must be named in the
        // error.
        string valid = Path.Combine(SCTestData.DataDir, "valid.gml"), invalid = Path.Combine(SCTestData.DataDir, "invalid.gml");
        File.WriteAllText(valid, Gml("Test", "1000"));
        File.WriteAllText(invalid, Gml("Test", "4711"));

        SchemaValidation ok = new SchemaValidation(valid);
        ok.Validate();
        Assert.Equal(PlanType.BPlan, ok.Source.PlanType);
        Assert.Null(ok.ErrorMessage);

        SchemaValidation bad = new SchemaValidation(invalid);
        bad.Validate();
        Assert.Contains("4711", bad.ErrorMessage);
        // The plug-in's ScXPlanValidate command run on the same file must print the same message,
        // so the core and the command report alike.
        Assert.Contains(bad.ErrorMessage, XPlanGMLPluginTests.Run("ScXPlanValidate", invalid, "Open"));
    }

    [Fact]
    public void RebuildInheritanceRestoresParentsAndChildren()
    {
        SchemaVersion v = schema.Value;
        // Empties the inheritance table; the next assertion shows that GetParents reads only that
        // table.
        SQLite.Execute(v.DatabaseFile, "delete from DEF_OBJREFS_ALL", out string err);
        Assert.Empty(v.GetParents(v.GetFeatureByName("BP_Baugrenze")));

        v.RebuildInheritance();
        // Sorting the names puts BP_Linienobjekt first and the rest alphabetically, so the check
        // does not depend on the order GetParents returns.
        Assert.Equal(new[] { "BP_Linienobjekt", "BP_Objekt", "XP_Objekt" }, v.GetParents(v.GetFeatureByName("BP_Baugrenze")).Select(f => f.Name).OrderByDescending(n => n.StartsWith("BP_L")).ThenBy(n => n));
        string[] children = v.GetChildren(v.GetFeatureByName("BP_Objekt")).Select(f => f.Name).ToArray();
        Assert.Contains("BP_BaugebietsTeilFlaeche", children);
        Assert.Contains("BP_Baugrenze", children);
        Assert.DoesNotContain("BP_Plan", children);
    }

    [Fact]
    public void ExportTableRowsGoOutAndComeBack()
    {
        SchemaVersion v = schema.Value;
        // Opening the dialog is enough to check that it picks up the shared schema version; it is
        // disposed at once.
        using (var dlg = new braraVia.SelraTix.XPlanGML.Forms.ExportTableDialog())
            Assert.Equal(v, dlg.Version);
        XCase xcase = v.GetCases().First(c => c.Feature.Name == "BP_BaugebietsTeilFlaeche");
        string err = null;
        // Maps profile EXP, code "WA 1" to the BP_BaugebietsTeilFlaeche case; the FPlan lookup
        // below must find nothing, so GetCaseId filters by plan type.
        SQLite.Insert(v.DatabaseFile, "CONV_EXPORT", new string[] { "SC_PROF", "SC_CODE", "CASE_ID" }, new object[] { "EXP", "WA 1", xcase.Id }, ref err);
        Assert.Equal(xcase.Id, v.GetCaseId(new ScCode("EXP", "WA 1"), PlanType.BPlan));
        Assert.Null(v.GetCaseId(new ScCode("EXP", "WA 1"), PlanType.FPlan));

        string file = Path.Combine(SCTestData.DataDir, "export.xml");
        // The filter is a SQL where clause; the rows are deleted afterwards, so the later match
        // can only come from the reimport.
        Assert.True(v.ExportFromExportTable(file, "SC_PROF='EXP'"));
        SQLite.Execute(v.DatabaseFile, "delete from CONV_EXPORT where SC_PROF='EXP'", out err);
        Assert.Null(v.GetCaseId(new ScCode("EXP", "WA 1"), PlanType.BPlan));

        Assert.Single(v.ImportToExportTable(file));
        Assert.Equal(xcase.Id, v.GetCaseId(new ScCode("EXP", "WA 1"), PlanType.BPlan));
    }

    [Fact]
    public void ImportTableRowsGoOutAndComeBack()
    {
        SchemaVersion v = schema.Value;
        using (var dlg = new braraVia.SelraTix.XPlanGML.Forms.ImportTableDialog())
            Assert.Equal(v, dlg.Version);
        // Import schema 1, the same id the inserted row carries in SCHEMA_ID.
        XImportSchema standard = new XImportSchema(1);
        XCase xcase = v.GetCases().First(c => c.Feature.Name == "BP_Baugrenze");
        string err = null;
        SQLite.Insert(v.DatabaseFile, "CONV_IMPORT", new string[] { "SCHEMA_ID", "SC_PROF", "SC_CODE", "SC_TEXT", "CASE_ID" }, new object[] { 1, "IMP", "BG", "Baugrenze", xcase.Id }, ref err);

        string file = Path.Combine(SCTestData.DataDir, "import.xml");
        Assert.True(v.ExportFromImportTable(file, standard, "SC_PROF='IMP'"));
        SQLite.Execute(v.DatabaseFile, "delete from CONV_IMPORT where SC_PROF='IMP'", out err);
        // With its row gone, the exchange for this case has no code.
        Assert.Null(new XExchange(v, standard, xcase).Code);

        Assert.Single(v.ImportToImportTable(file, standard));
        XExchange back = new XExchange(v, standard, xcase);
        Assert.Equal("IMP", back.Code.Prof);
        Assert.Equal("BG", back.Code.Code);
        Assert.Equal("Baugrenze", back.Text);
    }

    /// <summary>
    /// Appends the entity to the current space in its own transaction and commits, so the database
    /// owns it afterwards.
    /// </summary>
    static ObjectId Add(Database db, Entity e)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            ObjectId id = ((BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
            tr.Commit();
            return id;
        }
    }

    /// <summary>
    /// xy holds x,y pairs (a trailing odd value is ignored), and every vertex gets the same bulge.
    /// </summary>
    static ObjectId Pline(Database db, bool closed, double bulge, params double[] xy)
    {
        var p = new Polyline { Closed = closed };
        for (int i = 0; i < xy.Length / 2; i++) p.AddVertexAt(i, new Point2d(xy[2 * i], xy[2 * i + 1]), bulge, 0, 0);
        return Add(db, p);
    }

    /// <summary>xplangml_geom_asgml on objects, a GML version (double) and a geometry type (short).</summary>
    static XElement AsGml(params object[] args)
    {
        // ObjectId and double keep their Lisp types, and anything else is passed as Int16, so
        // callers cast the geometry type to short.
        var rb = new ResultBuffer(args.Select(a => a is ObjectId ? new TypedValue((int)LispDataType.ObjectId, a)
            : a is double ? new TypedValue((int)LispDataType.Double, a) : new TypedValue((int)LispDataType.Int16, a)).ToArray());
        // The gml: prefix is removed, so element names compare as plain local names such as
        // "Polygon".
        return XElement.Parse(((string)ScXPlanGMLExtension.LispScXPlanGMLGeomAsGml(rb)).Replace("gml:", ""));
    }

    /// <summary>
    /// For each exterior or interior ring, the name of its one child; Single throws if a ring holds
    /// more or fewer.
    /// </summary>
    static string[] Rings(XElement gml) =>
        gml.DescendantsAndSelf().Where(e => e.Name == "exterior" || e.Name == "interior").Select(e => e.Elements().Single().Name.LocalName).ToArray();

    [Fact]
    public void SelectionsBecomeValidGmlGeometries()
    {
        Assert.NotNull(schema.Value);
        // A fresh document per test, so entities from other tests do not mix in.
        Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Add("").Database;
        ObjectId dim = Add(db, new AlignedDimension(new Point3d(0, -20, 0), new Point3d(10, -20, 0), new Point3d(5, -18, 0), "", ObjectId.Null));
        Assert.Equal("LineString", AsGml(dim).Name);

        // Two closed 10 x 10 squares, ten units apart, with no overlap.
        ObjectId a = Pline(db, true, 0, 0, 0, 10, 0, 10, 10, 0, 10), b = Pline(db, true, 0, 20, 0, 30, 0, 30, 10, 20, 10);
        // one outline beside an open line is a polygon; rings are linear rings, also in a multi-surface of lines
        XElement polygon = AsGml(a, Pline(db, false, 0, 0, 20, 10, 20));
        Assert.Equal("Polygon", polygon.Name);
        Assert.Equal(new[] { "LinearRing" }, Rings(polygon));
        Assert.Equal(new[] { "LinearRing", "LinearRing" }, Rings(AsGml(a, b)));
        // GML 3.1 writes arcs as straight segments
        Assert.Equal(new[] { "LinearRing" }, Rings(AsGml(Pline(db, true, 0.5, 40, 0, 50, 0, 50, 10), 3.1, (short)GeometryType.Polygon)));
    }

    [Fact]
    public void DeletingOneTextSectionKeepsTheOthers()
    {
        SchemaVersion v = schema.Value;
        Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Add("").Database;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var d = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
            // Walks down one key at a time, so d ends at
            // ScXPlanGML/Attribs/<release>/BP_TextAbschnitt; the two sections "1" and "2" go below
            // it.
            foreach (string key in new[] { "ScXPlanGML", "Attribs", v.ReleaseString, "BP_TextAbschnitt" })
                d = braraVia.AutoCAD.ExtDic.GetDictionary(d, tr, key, true);
            braraVia.AutoCAD.ExtDic.GetDictionary(d, tr, "1", true);
            braraVia.AutoCAD.ExtDic.GetDictionary(d, tr, "2", true);
            tr.Commit();
        }
        // Both sections are found; after deleting the first and committing, a fresh read finds
        // only one.
        XEntities texts = XEntities.Create(db, v);
        Assert.Equal(2, texts.Count);
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            texts[0].Delete(tr);
            tr.Commit();
        }
        Assert.Single(XEntities.Create(db, v));
    }

    [Fact]
    public void MunicipalitiesAreImportedAndRead()
    {
        string file = Path.Combine(SCTestData.DataDir, "gemeinden.txt");
        // A header line plus two semicolon-separated rows; Import returning 2 shows the header is
        // not counted.
        File.WriteAllLines(file, new[] { "GEMEINDE;PLZ;LAND;RGS", "Lindau (Bodensee);88131;Bayern;097760126126", "Kiel;24103;Schleswig-Holstein;010020000000" });
        Assert.Equal(2, CityRowItems.Import(file));
        CityItems cities = new CityItems();
        cities.FillFromDatabase();
        CityItem kiel = cities.Items.Single(c => c.Gemeinde == "Kiel");
        Assert.True(kiel.IsValid);
        Assert.Equal("24103 Kiel", kiel.ToString());
        Assert.Equal("010020000000", kiel.AsDictionary()["RGS"]);
        // One entry per state named in the imported rows.
        Assert.Equal(new[] { "Bayern", "Schleswig-Holstein" }, cities.LandItems);
    }
}
