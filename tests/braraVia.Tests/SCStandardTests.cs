using System;
using System.IO;
using SCStandard;
using SelveDor;
using Xunit;

public class SCStandardTests
{
    public SCStandardTests() { _ = SCTestData.DataDir; }

    [Fact]
    public void UserSettingOverridesSystemDefault()
    {
        using (var sys = new JALVOVO(Path.Combine(SCTestData.DBK, "SCSys.db"), "SETTINGS"))
            sys.Execute("insert into SETTINGS (CATEGORIE,NAME,VALUE) values ('TESTS','FARBE','rot')");

        Assert.Equal("rot", SCStd.GetUserSettingAsString("tests", "FARBE"));
        Assert.True(SCStd.SetUserSetting("TESTS", "FARBE", "blau"));
        Assert.True(SCStd.SetUserSetting("TESTS", "FARBE", "grün"));
        Assert.Equal("grün", SCStd.GetUserSettingAsString("TESTS", "FARBE"));
        Assert.Equal("rot", SCStd.GetUserSettingAsString("TESTS", "FARBE", "ANDERER"));
        Assert.Equal(0, SCStd.GetUserSettingAsInt("TESTS", "FEHLT"));
    }

    [Fact]
    public void LogsAreAppended()
    {
        SCStd.WriteSCLog("Testeintrag 1");
        SCStd.WriteSCErrorLog(new InvalidOperationException("kaputt"), "beim Test");

        Assert.Contains("Testeintrag 1", File.ReadAllText(Path.Combine(SCTestData.DBK, "SC.LOG")));
        string error = File.ReadAllText(Path.Combine(SCTestData.DBK, "SCError.LOG"));
        Assert.Contains(SCStd.ShortUserName() + " kaputt beim Test", error);
    }
}
