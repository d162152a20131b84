/*
 * Tests the SCStandard library in-process against the shared test data directory. It covers
 * settings lookup, the takeover of projects from an older database, version-date parsing and
 * appending to the log files. The constructor reads SCTestData.DataDir so the directory exists
 * before any SCStd call.
 */
using System;
using System.IO;
using SCStandard;
using SelveDor;
using Xunit;

public class SCStandardTests
{
    /// <summary>
    /// Only the side effect of reading DataDir is wanted; the value is discarded.
    /// </summary>
    public SCStandardTests() { _ = SCTestData.DataDir; }

    [Fact]
    public void UserSettingOverridesSystemDefault()
    {
        // The default goes straight into SCSys.db, so it is not a user setting.
        using (var sys = new SQLiteTable(Path.Combine(SCTestData.DBK, "SCSys.db"), "SETTINGS"))
            sys.Execute("insert into SETTINGS (CATEGORIE,NAME,VALUE) values ('TESTS','FARBE','rot')");

        // The category is given in lower case here and still finds the default.
        Assert.Equal("rot", SCStd.GetUserSettingAsString("tests", "FARBE"));
        Assert.True(SCStd.SetUserSetting("TESTS", "FARBE", "blau"));
        // Setting the value a second time also returns true and replaces the first value.
        Assert.True(SCStd.SetUserSetting("TESTS", "FARBE", "grün"));
        Assert.Equal("grün", SCStd.GetUserSettingAsString("TESTS", "FARBE"));
        // For the user ANDERER, who has no own value, the system default is returned.
        Assert.Equal("rot", SCStd.GetUserSettingAsString("TESTS", "FARBE", "ANDERER"));
        // A missing setting read as an int gives 0.
        Assert.Equal(0, SCStd.GetUserSettingAsInt("TESTS", "FEHLT"));
    }

    // An older version's project that lies in no group stays at the root after the takeover; its
    // drawing follows it, and drawings of no project or of a missing one keep no project.
    [Fact]
    public void MigratedRootProjectStaysAtTheRoot()
    {
        string old = Path.Combine(SCTestData.DataDir, "Alt");
        Directory.CreateDirectory(old);
        File.Copy(Path.Combine(SCTestData.RepoDBK, "SCProjekte.db"), Path.Combine(old, "SCProjekte.db"));
        using (var p = new SQLiteTable(Path.Combine(old, "SCProjekte.db"), "PROJEKTE"))
        {
            p.Execute("insert into PROJEKTE (NAME,PARENT_ID) values ('Altprojekt',0)");
            p.Execute("insert into ZEICHNUNGEN (Z_NAME,PROJEKT_ID) select 'ALT1',ID from PROJEKTE where NAME='Altprojekt'");
            // ALT0 belongs to no project (0) and ALT9 to a project ID that does not exist (99).
            p.Execute("insert into ZEICHNUNGEN (Z_NAME,PROJEKT_ID) values ('ALT0',0),('ALT9',99)");
        }

        SCStd.MigrateProjects(23, old);

        using (var p = new SQLiteTable(Path.Combine(SCTestData.DBK, "SCProjekte.db"), "PROJEKTE"))
        using (var z = new SQLiteTable(Path.Combine(SCTestData.DBK, "SCProjekte.db"), "ZEICHNUNGEN"))
        {
            Assert.Equal("0", p.GetString("PARENT_ID", "NAME='Altprojekt'"));
            Assert.Equal(p.GetString("ID", "NAME='Altprojekt'"), z.GetString("PROJEKT_ID", "Z_NAME='ALT1'"));
            // Both drawings end up with an empty PROJEKT_ID.
            Assert.Equal(2, int.Parse(z.GetString("count(*)", "Z_NAME in ('ALT0','ALT9') and PROJEKT_ID=''")));
        }
    }

    // The date of a version tag is DDMMYY in any culture.
    [Fact]
    public void VersionDateIsReadDayFirst()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // Under en-US a month-first reading would fail; "311210" must give 31 December 2010.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        try { Assert.Equal(new DateTime(2010, 12, 31), new SCVersionInfo("2.00.03 311210").VersionDate); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void LogsAreAppended()
    {
        SCStd.WriteSCLog("Testeintrag 1");
        SCStd.WriteSCErrorLog(new InvalidOperationException("kaputt"), "beim Test");

        Assert.Contains("Testeintrag 1", File.ReadAllText(Path.Combine(SCTestData.DBK, "SC.LOG")));
        string error = File.ReadAllText(Path.Combine(SCTestData.DBK, "SCError.LOG"));
        // The error log line holds the short user name, the exception message and the context, in
        // that order.
        Assert.Contains(SCStd.ShortUserName() + " kaputt beim Test", error);
    }
}
