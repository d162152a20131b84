// Stand-in for Windows Explorer (explorer.exe): "explorer <folder>" shows the folder, here as the
// list of its subfolders and files on standard output; a missing folder is reported.
using System;
using System.IO;
using System.Linq;

static class Explorer
{
    static int Main(string[] args)
    {
        string dir = args.Length > 0 ? string.Join(" ", args).Trim('"') : Environment.CurrentDirectory;
        if (!Directory.Exists(dir))
        {
            Console.WriteLine("Explorer: " + dir + " not found");
            return 1;
        }
        Console.WriteLine("Explorer: " + Path.GetFullPath(dir));
        foreach (string d in Directory.GetDirectories(dir).OrderBy(d => d)) Console.WriteLine("  [" + Path.GetFileName(d) + "]");
        foreach (string f in Directory.GetFiles(dir).OrderBy(f => f)) Console.WriteLine("  " + Path.GetFileName(f));
        return 0;
    }
}
