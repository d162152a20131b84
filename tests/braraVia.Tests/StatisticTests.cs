/*
 * The constructor runs for each test. It builds the drawing, saves it, reopens it, sets the
 * statistic switches, shows the palette and activates palette 1. The tests reach the palette's
 * private fields and handlers by reflection through Field, Overview and Click, and read the list
 * views by column index. The export tests then read the sheet, text file or SQLite database that
 * each overview button writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia.Analyse;
using braraVia.Forms;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

// The statistic palette (008, 027) on a drawing made here: two residential areas (one of them a
// bow tie), a mixed area lying inside the first as its island, and a road line. The palette is
// opened as its command opens it; the exports are its overview's buttons, whose closing message
// boxes are answered "No". They run alone: the palette follows the active drawing of the host.
[CollectionDefinition("Statistic", DisableParallelization = true)] public class StatisticCollection { }

/// <summary>
/// The collection's definition disables parallel runs for these tests.
/// </summary>
[Collection("Statistic")]
public class StatisticTests
{
    /// <summary>
    /// The profile written into each polyline's SelraTix_OP XData.
    /// </summary>
    const string Prof = "7DC071B071F1D32E000F";
    readonly Document doc;
    readonly string wa, mi, bowTie, road;

    public StatisticTests()
    {
        _ = SCTestData.DataDir;
        MSExcel.Application.Register();
        OpenOffice.ServiceManager.Register();
        doc = Application.DocumentManager.Add("");
        // Both application names are registered before any XData uses them, as a drawing requires.
        braraVia.AutoCAD.EED.RegApp(doc, "SelraTix_OP");
        braraVia.AutoCAD.EED.RegApp(doc, "SelraTix_NT");
        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
            // Add makes vertex i/2 at (xy[i], xy[i+1]) with zero bulge and width. It returns the
            // handle as upper-case hex, the text the details list shows in column 1.
            string Add(string code, bool closed, params double[] xy)
            {
                var pl = new Polyline { Closed = closed };
                for (int i = 0; i < xy.Length; i += 2) pl.AddVertexAt(i / 2, new Point2d(xy[i], xy[i + 1]), 0, 0, 0);
                ms.AppendEntity(pl);
                tr.AddNewlyCreatedDBObject(pl, true);
                // The SelraTix_OP group carries the profile, and the SelraTix_NT group carries the
                // object code.
                pl.XData = new ResultBuffer(new TypedValue(1001, "SelraTix_OP"), new TypedValue(1000, Prof), new TypedValue(1001, "SelraTix_NT"), new TypedValue(1000, code));
                return pl.Handle.Value.ToString("X");
            }
            // wa is 100 by 50, area 5000. mi is the square from (10,10) to (30,30), area 400,
            // inside wa. bowTie's edges from (200,0) to (250,50) and from (250,0) to (200,50)
            // cross each other. road is an open line of length 100.
            wa = Add("1100", true, 0, 0, 100, 0, 100, 50, 0, 50);
            mi = Add("1200", true, 10, 10, 30, 10, 30, 30, 10, 30);
            bowTie = Add("1100", true, 200, 0, 250, 50, 250, 0, 200, 50);
            road = Add("2100", false, 0, 100, 100, 100);
            tr.Commit();
        }
        // Saved and opened again, so that the drawing and the files exported beside it lie in a folder of the test's own.
        string file = Path.Combine(HostRun.TempDir(), "plan.dwg");
        doc.Database.SaveAs(file, DwgVersion.Current);
        // doc is reassigned to the reopened document, the one the palette is shown for.
        doc = Application.DocumentManager.Open(file);
        Statistic.ReadErrors = true;
        braraVia.SelraTix.ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticLastFilter", 0);
        Islands.ReadIslandsSet(true);
        StatisticPalette.Show(doc);
        // _Palette is private and static, so it is read by reflection before its palette 1 is
        // activated.
        Field<Autodesk.AutoCAD.Windows.PaletteSet>(typeof(StatisticPalette), "_Palette").Activate(1);
    }

    /// <summary>
    /// Given a Type, Field reads that type's static field; otherwise it reads an instance field of
    /// o's runtime type. Only non-public fields are searched, so a public name gives a null
    /// FieldInfo and throws.
    /// </summary>
    static T Field<T>(object o, string name) =>
        (T)(o as Type ?? o.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(o is Type ? null : o);

    /// <summary>
    /// Overview is read again on each use, so it follows whatever overview the palette holds now.
    /// </summary>
    static object Overview => Field<object>(typeof(StatisticPalette), "_OverView");

    // Clicks an overview button, answering each message box it shows with "No".
    static void Click(string handler)
    {
        // The Windows Forms timer ticks on the UI thread, and a modal box's own message loop keeps
        // it ticking, so the tick can answer the box the handler shows. Only modal forms are
        // closed, so the palette stays open.
        var timer = new Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { f.DialogResult = DialogResult.No; f.Close(); }
        };
        timer.Start();
        // The handler gets the null sender and empty arguments of a plain click. The finally block
        // stops the timer even when Invoke throws.
        try { Overview.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Overview, new object[] { null, EventArgs.Empty }); }
        finally { timer.Dispose(); }
    }

    // Exports to a spreadsheet stand-in and reads the sheet it wrote.
    static string Export(string handler, string folder)
    {
        string dir = Path.Combine(Path.GetTempPath(), folder);
        // The folder is removed first, so Single only finds the sheet this export wrote.
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Click(handler);
        return File.ReadAllText(Directory.GetFiles(dir, "* - Übersicht.csv").Single());
    }

    [Fact]
    public void PaletteCountsAndMeasuresTheObjectsAndReportsTheInvalidPolygon()
    {
        // Item text is the object code, and sub-item 3 is the count.
        var rows = Field<ListView>(Overview, "lstOverview").Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.SubItems[3].Text);
        Assert.Equal("2", rows["1100"]);
        Assert.Equal("1", rows["1200"]);
        Assert.Equal("1", rows["2100"]);

        object detailsTab = Field<object>(typeof(StatisticPalette), "_Details");
        // Rows are keyed by sub-item 1, the handle, so wa, mi, bowTie and road index them.
        var details = Field<ListView>(detailsTab, "lstObjectList").Items.Cast<ListViewItem>()
            .ToDictionary(i => i.SubItems[1].Text, i => i.SubItems);
        Assert.Equal(4, details.Count);
        // ToString uses the current culture, matching the separator the palette prints.
        Assert.Equal(5000.0.ToString("0.000"), details[wa][7].Text);
        // 5000 minus mi's 400 gives 4600, and column 20 names mi as wa's island.
        Assert.Equal(4600.0.ToString("0.000"), details[wa][17].Text);
        Assert.Equal(mi, details[wa][20].Text);
        Assert.Equal(400.0.ToString("0.000"), details[mi][7].Text);
        // The road has no area; its length of 100 is in column 6.
        Assert.Equal(100.0.ToString("0.000"), details[road][6].Text);
        Assert.Equal("gültig", details[wa][10].Text);
        // Only the crossing bow tie is reported with an error in column 10.
        Assert.Equal("1 Fehler", details[bowTie][10].Text);
        var errors = StatisticPalette.CurrentStatistic.Objects.GetAreaDefinitionErrors(StatisticPalette.CurrentStatistic.Objects.First(o => o.Geometry.Handle == bowTie).Geometry.ObjectId);
        Assert.Contains(errors, e => e.Title == "Ungültiges Polygon");

        // Ansicht: "Geometrische Fehler markieren" on the bow tie, then "Fehlermarkierungen ausblenden".
        Field<ListView>(detailsTab, "lstObjectList").Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == bowTie).Selected = true;
        void Menu(string handler) => detailsTab.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(detailsTab, new object[] { null, EventArgs.Empty });
        Menu("mnuViewError_Click");
        Assert.True(braraVia.AutoCAD.TransientMarkers.HasMarkers(doc));
        Menu("mnuViewNoError_Click");
        Assert.False(braraVia.AutoCAD.TransientMarkers.HasMarkers(doc));
        // The current space must also hold no DBText, so the markers left nothing behind in the
        // drawing.
        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            Assert.DoesNotContain(((BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead)).Cast<ObjectId>(), id => tr.GetObject(id, OpenMode.ForRead) is DBText);
    }

    [Fact]
    public void OverlayKeyReachesTheSelectedObjectAfterAnErasedOne()
    {
        object detailsTab = Field<object>(typeof(StatisticPalette), "_Details");
        var list = Field<ListView>(detailsTab, "lstObjectList");
        // Only mi and road are selected. SelectedItems keeps list order, so erased is the first of
        // the two.
        foreach (ListViewItem i in list.Items) i.Selected = i.SubItems[1].Text == mi || i.SubItems[1].Text == road;
        ObjectId Id(string handle) => StatisticPalette.CurrentStatistic.Objects.First(o => o.Geometry.Handle == handle).Geometry.ObjectId;
        ObjectId erased = Id(list.SelectedItems[0].SubItems[1].Text), kept = Id(list.SelectedItems[1].SubItems[1].Text);
        using (doc.LockDocument())
        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
        {
            tr.GetObject(erased, OpenMode.ForWrite).Erase();
            tr.Commit();
        }
        // SetOvlKey(1) runs on a selection that includes the erased object and must still write
        // UEBERL into the kept one's XData.
        detailsTab.GetType().GetMethod("SetOvlKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(detailsTab, new object[] { 1 });
        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            Assert.Contains(tr.GetObject(kept, OpenMode.ForRead).XData.AsArray(), v => v.Value as string == "UEBERL");
    }

    [Fact]
    public void OverviewGoesToExcel()
    {
        string csv = Export("pbExcel_Click", "Excel");
        // Columns are separated by semicolons: group, code, geometry, count and name.
        Assert.Contains("Anzahl der SelraTix-Objekte: 4", csv);
        Assert.Contains("Bauleitplanung;1100;Fläche;2;Allgemeines Wohngebiet", csv);
        Assert.Contains("Bauleitplanung;2100;Linie;1;Straßenbegrenzungslinie", csv);
    }

    [Fact]
    public void OverviewGoesToCalc()
    {
        string csv = Export("pbOCalc_Click", "OOCalc");
        Assert.Contains("Bauleitplanung;1200;Fläche;1;Mischgebiet", csv);
    }

    [Fact]
    public void OverviewGoesToATextFile()
    {
        Click("pbText_Click");
        // The text export lies beside the drawing under its name with .txt, with tabs between the
        // columns.
        string text = File.ReadAllText(Path.ChangeExtension(doc.Name, ".txt"));
        Assert.Contains("Bauleitplanung\t1100\tFläche\t2\tAllgemeines Wohngebiet", text);
    }

    [Fact]
    public void OverviewGoesToADatabaseBesideTheDrawing()
    {
        Click("pbdBase_Click");
        // The database lies beside the drawing as <name>_stat_ov.sqlite, and the count comes back
        // from SQLite as Int64, hence 2L.
        string db = Path.Combine(Path.GetDirectoryName(doc.Name), Path.GetFileNameWithoutExtension(doc.Name) + "_stat_ov.sqlite");
        using (var con = new System.Data.SQLite.SQLiteConnection("Data Source=" + db))
        using (var cmd = new System.Data.SQLite.SQLiteCommand("select NUMBOFENT from Summary where SC_ID='1100'", con.OpenAndReturn()))
            Assert.Equal(2L, Convert.ToInt64(cmd.ExecuteScalar()));
        Assert.StartsWith("<", File.ReadAllText(doc.Name).TrimStart());
    }
}
