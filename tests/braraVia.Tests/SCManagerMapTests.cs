using System.IO;
using System.Linq;
using braraVia.SCManager.CAD;
using SCStandard;
using Xunit;

// The Map 3D part (SCManager.Map.24.dll) in the host stand-in with the Map 3D stand-in.
public class SCManagerMapTests
{
    const string Map = "SCManager.Map.24.dll";

    // On Map 3D the SC manager loads the Map part by itself (OK answers its first start's profile import).
    [Fact]
    public void ListBlocksCountsTheBlockReferencesOfModelSpace()
    {
        _ = SCTestData.DataDir;
        SCStd.SetUserSetting("CAD", "PLATFORMNAME", "AutoCAD Map 3D");
        string output;
        // The empty lines end the LINE and BLOCK prompts, and L takes the last line into B1.
        // PLATFORMNAME is reset in finally, so a failing run leaves no Map 3D setting behind for
        // later tests.
        try { output = HostRun.Acad("OK\nLINE 0,0 10,0\n\nBLOCK B1 0,0 L\n\nINSERT B1 5,5\nINSERT B1 7,7\nCIRCLE 1,1 2\nListBlocks\n", "SCManager.CAD.dll"); }
        finally { SCStd.SetUserSetting("CAD", "PLATFORMNAME", ""); }

        // The two INSERTs give two B1 lines; the circle is no block reference and adds none.
        Assert.Equal(2, output.Split('\n').Count(l => l == "Name of BlockReference = B1"));
        Assert.Contains("Total number of Block(s) Count: 2", output);
    }

    [Fact]
    public void EditODOverwritesTheObjectDataOfThePickedEntity()
    {
        // L picks the last entity each time. The first EditOD gets a line with no object data; the
        // second gets the circle, which has a four-column Parcels table and a record whose Centre
        // is (1 2 0).
        string output = HostRun.Acad("LINE 0,0 5,0\n\nEditOD\nL\nCIRCLE 1,1 2\n" +
            "(ade_oddefinetab '((\"tablename\" . \"Parcels\") (\"columns\" ((\"colname\" . \"Nr\") (\"coltype\" . \"integer\")) ((\"colname\" . \"Area\") (\"coltype\" . \"real\")) ((\"colname\" . \"Owner\") (\"coltype\" . \"character\")) ((\"colname\" . \"Centre\") (\"coltype\" . \"point\")))))\n" +
            "(ade_odaddrecord (entlast) \"Parcels\")\n(ade_odsetfield (entlast) \"Parcels\" \"Centre\" 0 '(1 2 0))\nEditOD\nL\nLIST\n", Map);

        Assert.Contains("Record 0 : --------1111; ------1.2; -------------asdk_demo_string; --------------Point(1,2,0); ", output);
        // Only one line of the whole output may name record 0, so the second EditOD overwrote the
        // record instead of adding one.
        Assert.Equal(1, output.Split('\n').Count(l => l.Contains("Record 0")));
        // 1001 names the application and 1002 opens and closes the group; 1071, 1040, 1000 and
        // 1010 carry the integer, real, string and point.
        Assert.Contains("XData: (1001 . \"Parcels\") (1002 . \"{\") (1071 . 1111) (1040 . 1.2) (1000 . \"asdk_demo_string\") (1010 . (1.0 2.0 0.0)) (1002 . \"}\")", output);
    }

    [Fact]
    public void AttachDWGAttachesTheDrawingThroughTheSelraTixAlias()
    {
        string dir = HostRun.TempDir();
        File.WriteAllText(Path.Combine(dir, "a.dwg"), "");

        string output = HostRun.Acad("(SCManager_AttachDWG \"" + dir + "/a.dwg\")\n(SCManager_AttachDWG \"" + dir + "/fehlt.dwg\")\n(ade_aliasgetlist)\n(ade_dslist)\n", Map);

        Assert.Contains("\n(\"SelraTix\" . \"" + dir + "\")\n", output);
        // The literal holds four backslashes, as the output prints them between the alias and the
        // file name.
        Assert.Contains("\n\"SelraTix:\\\\\\\\a.dwg\"\n", output);
        // fehlt.dwg is never written, so its attach is logged to SCError.LOG in the tests' DBK.
        Assert.Contains("Fehler beim Zuordnen einer Zeichnung", File.ReadAllText(Path.Combine(SCTestData.DBK, "SCError.LOG")));
    }

    // A drawing of another folder later in the session: the alias follows it there.
    [Fact]
    public void AttachDWGOfASecondFolderPointsTheAliasThere()
    {
        string dir = HostRun.TempDir(), dir2 = Path.Combine(dir, "zwei");
        Directory.CreateDirectory(dir2);
        File.WriteAllText(Path.Combine(dir, "a.dwg"), "");
        File.WriteAllText(Path.Combine(dir2, "b.dwg"), "");

        string output = HostRun.Acad("(SCManager_AttachDWG \"" + dir + "/a.dwg\")\n(SCManager_AttachDWG \"" + dir2 + "/b.dwg\")\n(ade_aliasgetlist)\n(ade_dslist)\n", Map);

        // The second attach, from another folder, repoints the SelraTix alias at dir2.
        Assert.Contains("\n(\"SelraTix\" . \"" + dir2 + "\")\n", output);
        Assert.Contains("\"SelraTix:\\\\\\\\b.dwg\"", output);
    }

    [Fact]
    public void SCTopobaseShowsTheTopobaseWindowInThePlugInsApplication()
    {
        // The plug-in runs inside this process, so its dialog is among this process's open forms.
        // Single fails on none or several, and Close keeps the dialog from lingering into later
        // tests.
        var plugIn = new SCManager4Map();
        plugIn.SCTopobase();

        var dlg = System.Windows.Forms.Application.OpenForms.OfType<dlgSC_Topobase>().Single();
        Assert.Same(plugIn.Application, dlg.Application);
        Assert.NotNull(dlg.Application);
        dlg.Close();
    }
}
