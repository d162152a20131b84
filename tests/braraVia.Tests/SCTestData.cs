using System;
using System.IO;
using SCStandard;

// The test classes share the DataDir, the programs in bin/ and the first load of SQLite: they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// A DataDir of the tests' own: the databases made by the build from data/DBK/*.sql, copied to a
// temporary folder, and a selratix.xml beside SCStandard.dll that names it.
static class SCTestData
{
    static readonly Lazy<string> dataDir = new Lazy<string>(() =>
    {
        RemoveEarlierRuns();
        string dir = Path.Combine(Path.GetTempPath(), "braraVia.Tests." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "DBK"));
        foreach (string db in new[] { "SCSys.db", "SCUsers.db", "SCObjects.db", "SCProjekte.db", "CRS.db" })
            File.Copy(Path.Combine(RepoDBK, db), Path.Combine(dir, "DBK", db));
        string bin = Path.GetDirectoryName(new Uri(typeof(SCStd).Assembly.CodeBase).LocalPath);
        File.WriteAllText(Path.Combine(bin, "selratix.xml"),
            "<SelraTix><Directories><DataDir>" + dir + "</DataDir></Directories></SelraTix>");
        return dir;
    });

    public static string DataDir => dataDir.Value;

    // The folders that earlier runs left in the temp folder are removed once a run, so they don't pile up;
    // so is Mono's memory of the file dialogs, whose last folder would be one of them.
    static readonly Lazy<bool> removed = new Lazy<bool>(() =>
    {
        File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "mwf_config"));
        DateTime start = System.Diagnostics.Process.GetCurrentProcess().StartTime;
        foreach (string d in Directory.GetDirectories(Path.GetTempPath(), "braraVia.*"))
            if (Directory.GetLastWriteTime(d) < start)
                try { Directory.Delete(d, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        return true;
    });

    public static void RemoveEarlierRuns() => _ = removed.Value;

    public static string DBK => Path.Combine(DataDir, "DBK");

    // data/DBK of the repository, found upwards from the test folder
    public static string RepoDBK
    {
        get
        {
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "data", "DBK", "SCSys.sql")))
                    return Path.Combine(d.FullName, "data", "DBK");
            throw new DirectoryNotFoundException("data/DBK");
        }
    }
}
