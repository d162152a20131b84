/*
 * Calls ObjectManager, ScObjData and ScCode against the catalogue of one profile in the tests'
 * DataDir and checks their results. The append test adds codes 4000 and 4100 and removes them
 * again, ending with the catalogue's list of six codes.
 */
using System.IO;
using System.Linq;
using braraVia.Common;
using braraVia.SelraTix;
using Xunit;

// The SelraTix core classes on the shipped object catalogue (data/DBK/SCObjects.sql, made into
// SCObjects.db by the build), copied into the tests' own DataDir.
public class SelraTixCoreTests
{
    /// <summary>
    /// The profile whose catalogue entries the tests read; a bare ScCode falls back to it.
    /// </summary>
    const string Prof = "7DC071B071F1D32E000F";
    public SelraTixCoreTests() { _ = SCTestData.DataDir; }

    [Fact]
    public void QueryTreeListsEachCategoryBeforeItsEntriesWithTheirDepth()
    {
        var tree = ObjectManager.QueryTree(Prof);
        // Each entry is shown as code and depth. 1000, 2000 and 3100 sit at depth 0 and their
        // entries at 1; codes starting with 4 are left out of the comparison.
        Assert.Equal(new[] { "1000:0", "1100:1", "1200:1", "2000:0", "2100:1", "3100:0" }, tree.Where(o => !o.Code.StartsWith("4")).Select(o => o.Code + ":" + o.Count));
        Assert.Equal("1000", ObjectManager.RootOf(Prof, "1200"));
    }

    [Fact]
    public void FieldsGetLeavesOutUnknownFieldsAndTellsMissingObjects()
    {
        // Field names are matched case-insensitively and come back upper-case. NO_SUCH_FIELD is
        // dropped rather than failing the call, and the profile is given as null.
        var rec = ObjectManager.FieldsGet(null, "1100", new[] { "flaeche", "NO_SUCH_FIELD", "INSEL_KENN" }, false);
        Assert.Equal(new[] { "FLAECHE", "INSEL_KENN" }, rec.Keys);
        // For an unknown code the last argument chooses the result: true gives null, false an
        // empty record.
        Assert.Null(ObjectManager.FieldsGet(Prof, "9999", new[] { "FLAECHE" }, true));
        Assert.Empty(ObjectManager.FieldsGet(Prof, "9999", new[] { "FLAECHE" }, false));
    }

    [Fact]
    public void ScObjDataReadsTheCatalogueAndFlagsUnknownCodes()
    {
        var data = new ScObjData(Prof, "1100");
        Assert.True(data.IsValid);
        Assert.Equal(GeometryType.Polygon, data.Topology);
        Assert.True(data.IslandDetection);
        // The flag is masked out, so other bits set for the unknown code don't affect the check.
        Assert.Equal(ScDataState.ObjectNotFound, new ScObjData(Prof, "9999").ValidationState & ScDataState.ObjectNotFound);
        // An unknown profile sets both flags and nothing else, although 1100 exists under the real
        // profile.
        Assert.Equal(ScDataState.ProfileNotFound | ScDataState.ObjectNotFound, new ScObjData("NOPROFILE", "1100").ValidationState);
    }

    [Fact]
    public void AppendOrUpdateInsertsThenUpdatesAndDeleteCategoryTakesTheEntriesBelow()
    {
        Assert.True(ObjectManager.AppendOrUpdate(Prof, new DataRecord { { "CODE_NR", "4000" }, { "PARENT_ID", "0" }, { "TYPUS", "Grünflächen" } }));
        Assert.True(ObjectManager.AppendOrUpdate(Prof, new DataRecord { { "CODE_NR", "4100" }, { "PARENT_ID", "4000" }, { "TYPUS", "Parkanlage" }, { "FLAECHE", 1 } }));
        // The lower-case code_nr still finds the 4100 row, and only TYPUS changes; PARENT_ID stays
        // 4000.
        Assert.True(ObjectManager.AppendOrUpdate(Prof, new DataRecord { { "code_nr", "4100" }, { "TYPUS", "Park" } }));
        Assert.Equal("Park", ObjectManager.FieldGet(Prof, "4100", "typus"));
        Assert.Equal("4000", ObjectManager.RootOf(Prof, "4100"));
        // The next free code after 4100 is 4101.
        Assert.Equal("4101", ObjectManager.GetNewCode(Prof, "4100"));
        // Deleting 4000 also removes 4100 below it, and a second delete finds nothing and returns
        // false.
        Assert.True(ObjectManager.DeleteCategory(Prof, "4000"));
        Assert.Equal(new[] { "1000", "1100", "1200", "2000", "2100", "3100" }, ObjectManager.List(Prof));
        Assert.False(ObjectManager.DeleteCategory(Prof, "4000"));
    }

    [Fact]
    public void ScCodeParsesCombinedCodesAndTheCodebookCountsDoubles()
    {
        // The part before # is the profile and the rest is the code.
        var code = new ScCode("P1#4601");
        Assert.Equal("P1", code.Prof);
        Assert.Equal("4601", code.Code);
        Assert.Equal(Prof, new ScCode("4601").Prof);
        // P1/4601 is added twice, once directly and once through code, so the book keeps two
        // entries and the first counts 2.
        var book = new ScCodes { new ScCode("P1", "4601"), new ScCode("P2", "4601"), code };
        Assert.Equal(2, book.Count);
        Assert.Equal(2, book[0].Count);
    }
}
