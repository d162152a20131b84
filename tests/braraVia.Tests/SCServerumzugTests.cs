/*
 * Builds a throwaway installation in a temp folder, runs SCServerumzug.exe under a driver, and
 * checks that every place naming the data folder now names the new one. The installation has a
 * program bin holding the build's files, old and new data folders, SQLite settings, ini files and
 * a registry key. The driver is compiled from source into bin at run time, then runs the program
 * in its own AppDomain so its timer can reach the program's forms. The theory runs once with and
 * once without the old install.ini.
 */
using System.CodeDom.Compiler;
using System.Data.SQLite;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The server move program on a network installation made here: its data folder \server\daten (a
// UNC-like path, relative to the working folder on Linux), its program folder with bin (as shipped), and the new
// data folder, that also holds the licence data. A driver types the new folder, clicks Start and
// closes the windows.
public class SCServerumzugTests
{
    /// <summary>
    /// Every 500 ms the timer takes the last opened form and prints its type name and title, then
    /// closes any form that isn't Serverumzug. On the first Serverumzug tick it types a[1] and
    /// queues the Start click with BeginInvoke, so the click runs after the tick returns; a later
    /// tick closes the form. ExecuteAssembly runs a[0] on this thread, whose message loop also
    /// drives the timer.
    /// </summary>
    const string Driver = @"using System; using System.Linq; using System.Windows.Forms;
static class D {
  [STAThread] static void Main(string[] a) {
    var t = new Timer { Interval = 500 }; int step = 0;
    t.Tick += (s, e) => {
      var f = Application.OpenForms.Cast<Form>().LastOrDefault(); if (f == null) return;
      Console.WriteLine(""["" + f.GetType().Name + ""] "" + f.Text);
      if (f.GetType().Name != ""Serverumzug"") f.Close();
      else if (step++ == 0) { f.Controls.Find(""hpTextboxNewDataDirValue"", true)[0].Text = a[1]; f.BeginInvoke(new Action(((Button)f.Controls.Find(""buttonStart"", true)[0]).PerformClick)); } else f.Close(); };
    t.Start();
    AppDomain.CurrentDomain.ExecuteAssembly(a[0]);
  } }";

    [Theory]
    [InlineData(true)]
    [InlineData(false)] // no install.ini in the old ClientSetup folder
    public void ServerumzugWritesTheNewDataFolderEverywhere(bool installIni)
    {
        // On Linux a backslash is no separator, so the second part isn't rooted and Path.Combine
        // keeps it inside dir.
        string dir = HostRun.TempDir(), bin = Path.Combine(dir, "prog", "bin"), old = Path.Combine(dir, @"\server\daten"), neu = Path.Combine(dir, "neu");
        // The key carries the temp folder's name, so each run writes its own key and deletes it at
        // the end.
        string key = @"SOFTWARE\braraVia\Serverumzug" + Path.GetFileName(dir);
        foreach (string d in new[] { bin, Path.Combine(dir, "prog", "PRG"), Path.Combine(old, "DBK"), Path.Combine(old, "ClientSetup"), Path.Combine(neu, "DBK"), Path.Combine(neu, "ClientSetup") }) Directory.CreateDirectory(d);
        foreach (string f in Directory.GetFiles(HostRun.Bin))
            if (f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")) File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));
        // version.dat comes from the repository's PRG folder, two levels above data/DBK.
        File.Copy(Path.Combine(SCTestData.RepoDBK, "..", "..", "PRG", "version.dat"), Path.Combine(dir, "prog", "PRG", "version.dat"));
        // This names the old folder in its \server\daten form, the form the program has to
        // replace.
        File.WriteAllText(Path.Combine(bin, "selratix.xml"), @"<SelraTix><Directories><DataDir>\server\daten</DataDir></Directories></SelraTix>");
        foreach (string db in new[] { "SCSys.db", "SCUsers.db" }) File.Copy(Path.Combine(SCTestData.RepoDBK, db), Path.Combine(old, "DBK", db));
        // PROGRAMDIR gets the prog folder (@p), REGISTRYKEY the per-run key (@k), and DATADIRS the
        // subfolders DBK;ClientSetup.
        Sql(Path.Combine(old, "DBK", "SCSys.db"), "insert into SETTINGS (CATEGORIE,NAME,VALUE) values ('VERZEICHNISSE','PROGRAMDIR',@p),('SERVERMOVE','DATADIRS','DBK;ClientSetup'),('ALLGEMEIN','REGISTRYKEY',@k)", Path.Combine(dir, "prog"), key);
        // Without it only the new ClientSetup holds an install.ini, and the assertion on
        // install.ini reads that file in both cases.
        if (installIni) File.WriteAllText(Path.Combine(old, "ClientSetup", "install.ini"), "[Info]\nDataDir=\\server\\daten\nSCLicDir=\\server\\daten\n");
        File.WriteAllText(Path.Combine(neu, "ClientSetup", "install.ini"), "[Info]\nDataDir=\\server\\daten\nSCLicDir=\\server\\daten\n");
        File.WriteAllText(Path.Combine(old, "ClientSetup", "sc24_setup.ini"), "[CustomSetup]\nDataDir=\\server\\daten\nSCLicDir=\\server\\daten\n");
        File.WriteAllText(Path.Combine(neu, "DBK", "VERSION.DAT"), "24.0\n");
        using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(key)) reg.SetValue("DataDir", @"\server\daten");
        var options = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Windows.Forms.dll" }, Path.Combine(bin, "drv.exe")) { GenerateExecutable = true };
        // A compile error would leave no drv.exe to run, so the errors are checked before the run.
        Assert.Empty(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, Driver).Errors);

        // Standard input is empty and the working folder is dir, where the relative \server\daten
        // resolves.
        string output = HostRun.Run(Path.Combine(bin, "drv.exe"), "\"" + Path.Combine(bin, "SCServerumzug.exe") + "\" \"" + neu + "\"", "", dir);

        Assert.Contains("[Serverumzug] Serverumzug 24\n", output);
        // The driver also closed a message box titled Serverumzug after Start.
        Assert.Contains("[MessageBoxForm] Serverumzug", output);
        Assert.Contains("<DataDir>" + neu + "</DataDir>", File.ReadAllText(Path.Combine(bin, "selratix.xml")));
        Assert.Contains("DataDir=" + neu + "\nSCLicDir=" + neu, File.ReadAllText(Path.Combine(neu, "ClientSetup", "install.ini")).Replace("\r", ""));
        Assert.Contains("DataDir=" + neu + "\nSCLicDir=" + neu, File.ReadAllText(Path.Combine(old, "ClientSetup", "sc24_setup.ini")).Replace("\r", ""));
        // The per-user DATADIR for ALLUSERS in the old SCUsers.db must now hold the new folder;
        // this query takes no parameters, so null is passed for both.
        Assert.Equal(neu, Sql(Path.Combine(old, "DBK", "SCUsers.db"), "select VALUE from SETTINGS where CATEGORIE='VERZEICHNISSE' and NAME='DATADIR' and USERNAME='ALLUSERS'", null, null));
        using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(key))
        {
            Assert.Equal(neu, reg.GetValue("DataDir"));
            Assert.Equal(neu, reg.GetValue("SCLic_DataDir"));
        }
        Registry.LocalMachine.DeleteSubKey(key);
    }

    static object Sql(string db, string sql, string p, string k)
    {
        using (var cnn = new SQLiteConnection("Data Source=" + db))
        using (var cmd = new SQLiteCommand(sql, cnn))
        {
            cnn.Open();
            cmd.Parameters.AddWithValue("@p", p);
            cmd.Parameters.AddWithValue("@k", k);
            return cmd.ExecuteScalar();
        }
    }
}
