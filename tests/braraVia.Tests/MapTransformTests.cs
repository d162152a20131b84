using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Runs a program of the tests' bin under Mono with its standard input; the selratix.xml there names
// the tests' DataDir.
static class HostRun
{
    public static string Bin => Path.GetDirectoryName(new Uri(typeof(HostRun).Assembly.CodeBase).LocalPath);

    // later: input given 3 s after the rest, when the dialog has read its files
    public static string Run(string exe, string args, string input, string cwd = null, string later = "")
    {
        _ = SCTestData.DataDir;
        var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = cwd ?? Bin };
        using (var p = Process.Start(psi))
        {
            var output = p.StandardOutput.ReadToEndAsync(); var err = p.StandardError.ReadToEndAsync();
            try
            {
                p.StandardInput.Write(input);
                p.StandardInput.Flush();
                if (later.Length > 0) System.Threading.Thread.Sleep(3000);
                p.StandardInput.Write(later);
                p.StandardInput.Close();
            }
            catch (IOException) { }
            if (!p.WaitForExit(90000)) p.Kill();
            return output.Result.Replace("\r", "") + err.Result;
        }
    }

    // The host stand-in with the plug-ins, reading the script
    public static string Acad(string script, params string[] plugins) =>
        Run(Path.Combine(Bin, "acad.exe"), string.Join(" ", plugins.Select(p => "\"" + Path.Combine(Bin, p) + "\"")), script);

    // The main plug-in typing the lines in a new drawing, saved in the folder first; returns the output.
    public static string MainPlugin(string work, params string[] lines) =>
        Run(Path.Combine(Bin, "acad.exe"), "\"" + Path.Combine(Bin, "braraVia.dll") + "\"",
            "SAVE " + Path.Combine(work, "test.dwg") + "\n" + string.Join("\n", lines) + "\n", work);

    // What the command line printed last before its next prompt, after the given input line.
    public static string Answer(string output, string input)
    {
        var lines = output.Split('\n').ToList();
        int i = lines.FindIndex(l => l.EndsWith(": " + input));
        Assert.True(i >= 0, "no input " + input + " in:\n" + output);
        return lines[lines.FindIndex(i + 1, l => l.StartsWith("Command:")) - 1];
    }

    public static string TempDir()
    {
        SCTestData.RemoveEarlierRuns();
        string dir = Path.Combine(Path.GetTempPath(), "braraVia.Tests." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}

public class MapTransformTests
{
    public MapTransformTests() { _ = SCTestData.DataDir; }

    [Fact]
    public void AffinTransDialogPairsThePointFilesByIdIntoVectors()
    {
        string dir = HostRun.TempDir();
        string source = Path.Combine(dir, "quelle.txt"), target = Path.Combine(dir, "ziel.txt");
        File.WriteAllText(source, "1 100 200\n2,110,200\n3;110;210;5\n4\t100\t210\nkeine Koordinate\n5 0 0\n");
        File.WriteAllText(target, "1 1100 2200\n2 1110 2200\n3 1110 2210 5\n4 1100 2213\n6 9 9\n");
        braraVia.SelraTix.ScProduct.ScSubKeyValueSet("Transformation", "SourceCS", source);
        braraVia.SelraTix.ScProduct.ScSubKeyValueSet("Transformation", "DestCS", target);

        string output = HostRun.Run(Path.Combine(HostRun.Bin, "acad.exe"), Path.Combine(HostRun.Bin, "braraVia.AutoCADMap.Transform.dll"), "ScAffinTrans\n", later: "OK\n");

        Assert.Contains("\n2 (110,200,0) -> 2 (1110,2200,0): 2236.068\n", output);
        Assert.Contains("\n3 (110,210,5) -> 3 (1110,2210,5): 2236.068\n", output);
        Assert.Contains("\n4 (100,210,0) -> 4 (1100,2213,0): 2238.752\n", output);
        Assert.Contains("\n4 Transformationsvektoren\n", output);
    }
}
