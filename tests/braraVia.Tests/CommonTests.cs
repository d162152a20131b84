using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using braraVia.ADO;
using braraVia.Common;
using Xunit;

public class CommonTests
{
    static string NewFile(string ext) => Path.Combine(Path.GetTempPath(), "Common." + System.Guid.NewGuid().ToString("N") + ext);

    [Fact]
    public void SQLiteInsertSelectUpdateRoundTrip()
    {
        string db = NewFile(".db"), err = null;
        Assert.True(SQLite.Create(db));
        SQLite.Execute(db, "create table T (ID integer primary key autoincrement, Name text, Val real)", out err);
        Assert.Null(err);
        // Values go in as parameters, so a quote needs no escaping.
        Assert.Equal(1, SQLite.Insert(db, "T", new DataRecord(new[] { "Name", "Val" }, new object[] { "O'Brien", 1.5 }), ref err));
        DataRecords recs = new DataRecords();
        recs.Add(new[] { "Name" }, new object[] { "b" });
        recs.Add(new[] { "Name" }, new object[] { "c" });
        IEnumerable<int> ids = null;
        Assert.Equal(2, SQLite.Insert(db, "T", recs, ref err, ref ids));
        Assert.Equal(new[] { 2, 3 }, ids);
        Assert.Equal(1, SQLite.Update(db, "T", "ID", 2, "Val", 7.0, ref err));
        Assert.Equal(1, SQLite.Delete(db, "T", "Name", "c", ref err));

        DataRecords rows = SQLite.SelectWithUpperKeys(db, "select ID, Name, Val from T order by ID", out err);
        Assert.Equal(2, rows.Count);
        Assert.Equal("O'Brien", rows[0].GetString("NAME"));
        Assert.Equal(7.0, rows[1]["VAL"]);
        Assert.Equal(1L, SQLite.ExecuteScalar(db, "select count(*) from T where Name=?", ref err, "b"));
        Assert.Equal(new[] { "ID", "Name", "Val" }, SQLite.GetFieldNames(db, "T", ref err));
        Assert.False(SQLite.HasErrors);
    }

    [Fact]
    public void SQLiteReportsErrorsAndCreatesNoFileOnRead()
    {
        string db = NewFile(".db"), err;
        Assert.Null(SQLite.Select(db, "select 1", out err));
        Assert.False(File.Exists(db));
        Assert.True(SQLite.HasErrors);
        Assert.Equal(err, SQLite.LastError);
        Assert.Empty(SQLite.SelectWithUpperKeys(db, "select 1", out err));

        SQLite.Create(db);
        Assert.True(SQLite.AddToPool(db));
        Assert.Equal(-1, SQLite.Execute(db, "insert into Missing values (1)", out err));
        Assert.Contains("Missing", err);
        Assert.Equal(1L, SQLite.ExecuteScalar(db, "select 1", out err));
        Assert.False(SQLite.HasErrors);
        SQLite.RemoveFromPool(db);
        Assert.False(SQLite.ConnectionOpened(db));
    }

    [Fact]
    public void TextFileModesAppendInsertAndRefuse()
    {
        string file = NewFile(".txt");
        Assert.True(FileSystem.WriteTextFile(file, 0, new[] { "a", "b" }));
        Assert.True(FileSystem.WriteTextFile(file, 2, new[] { "first" }));
        Assert.True(FileSystem.WriteTextFile(file, 0, new[] { "last" }));
        Assert.Equal(new[] { "a", "b" }, FileSystem.ReadTextFile(file, 1, 2));
        Assert.False(FileSystem.WriteTextFile(file, 4, new[] { "x" }));
        Assert.True(FileSystem.WriteTextFile(file, 1, new[] { "new" }));
        Assert.Equal(new[] { "new" }, FileSystem.ReadTextFile(file));
    }

    // Hands a key press to the box as the keyboard would; answers whether the box refused it.
    class KeyedIntegerTextbox : braraVia.Controls.IntegerTextbox
    {
        public bool Refuses(Keys key) { var e = new KeyEventArgs(key); OnKeyDown(e); return e.SuppressKeyPress; }
    }

    [Fact]
    public void IntegerTextboxTakesDigitsOfTheKeypad()
    {
        using (var box = new KeyedIntegerTextbox())
        {
            Assert.False(box.Refuses(Keys.NumPad7));
            Assert.False(box.Refuses(Keys.D7));
            Assert.True(box.Refuses(Keys.A));
        }
    }
}
