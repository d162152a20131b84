/*
 * Checks SQLiteTable in a fresh folder per test holding a copy of the repository's SCSys.db. The
 * tests create a database, build a table from the structure SCSys describes, rebuild an existing
 * table, and run an update script. Each test makes its own folder, so none depends on another's
 * files.
 */
using System.Collections.Generic;
using System.IO;
using SelveDor;
using Xunit;

public class SelveDorTests
{
    static string NewDBK()
    {
        string dir = Path.Combine(Path.GetTempPath(), "SelveDor." + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.Copy(Path.Combine(SCTestData.RepoDBK, "SCSys.db"), Path.Combine(dir, "SCSys.db"));
        return dir;
    }

    [Fact]
    public void TableIsBuiltFromSCSysAndFilled()
    {
        string dir = NewDBK();
        // The database is named without .db. ChkDataBase creates it, and ChkTable builds PROFILE
        // there from the SCSys structure.
        string db = Path.Combine(dir, "SCObjects");
        Assert.True(SQLiteTable.ChkDataBase(db));
        SQLiteTable.ChkTable(Path.Combine(dir, "SCSys"), db, "PROFILE");

        using (var t = new SQLiteTable(db, "PROFILE"))
        {
            // Execute returns the number of rows changed, 1 for this insert. The parameters are
            // passed as name and value pairs.
            Assert.Equal(1, t.Execute("insert into PROFILE (UNIQUEID,PNAME) values (@id,@name)",
                new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("@id", "P1"), new KeyValuePair<string, object>("@name", "Straße") }));
            Assert.Equal("Straße", t.GetString("PNAME", "UNIQUEID='P1'"));
            // INFO was never set, and GetString gives an empty string for it.
            Assert.Equal("", t.GetString("INFO", "UNIQUEID='P1'"));
            Assert.True(t.Exists("UNIQUEID", "P1", true));
            Assert.False(t.Exists("UNIQUEID", "P2", true));
        }
        // With true, GetStructure yields name and type pairs, and UNIQUEID is TEXT.
        Assert.Contains(new[] { "UNIQUEID", "TEXT" }, SQLiteTable.GetStructure(db, "PROFILE", true));
    }

    // A column since dropped (NAME) whose name is part of a kept one (PNAME): the rows are copied over.
    [Fact]
    public void RebuiltTableKeepsItsRowsWhenADroppedColumnNameIsPartOfAnother()
    {
        string dir = NewDBK();
        string db = Path.Combine(dir, "SCObjects");
        Assert.True(SQLiteTable.ChkDataBase(db));
        using (var t = new SQLiteTable(db, "PROFILE"))
        {
            // The table is made by hand with a NAME column that the SCSys structure lacks.
            t.Execute("create table PROFILE (ID INTEGER PRIMARY KEY AUTOINCREMENT, UNIQUEID TEXT, PNAME TEXT, NAME TEXT)");
            t.Execute("insert into PROFILE (UNIQUEID,PNAME,NAME) values ('P1','Straße','alt')");
        }

        SQLiteTable.ChkTable(Path.Combine(dir, "SCSys"), db, "PROFILE");

        using (var t = new SQLiteTable(db, "PROFILE"))
            Assert.Equal("Straße", t.GetString("PNAME", "UNIQUEID='P1'"));
    }

    [Fact]
    public void UpdateScriptRunsOnceAndIsRenamed()
    {
        string dir = NewDBK();
        string script = Path.Combine(dir, "update_SCSys.sql");
        // The script starts with a SQL comment line, then one insert.
        File.WriteAllLines(script, new[] { "-- neue Einstellung", "insert into SETTINGS (CATEGORIE,NAME,VALUE) values ('TEST','A','1');" });

        // The script's name, update_SCSys.sql, names the database it runs against, and the result
        // lists the databases that were updated.
        string updated = SQLiteTable.UpdateSQLDb(dir, "");

        Assert.False(File.Exists(script));
        // The script is kept under a new name containing .Run_, exactly one such file.
        Assert.Single(Directory.GetFiles(dir, "*.Run_*"));
        Assert.Contains("SCSys", updated, System.StringComparison.OrdinalIgnoreCase);
        using (var t = new SQLiteTable(Path.Combine(dir, "SCSys.db"), "SETTINGS"))
            Assert.Equal("1", t.GetString("VALUE", "CATEGORIE='TEST' and NAME='A'"));
    }
}
