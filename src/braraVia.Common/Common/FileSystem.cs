using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace braraVia.Common
{
    /// <summary>
    /// File and path helpers.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>The path with a trailing backslash.</summary>
        public static string EndWithBackslash(string path)
        {
            return path.EndsWith("\\") || path.EndsWith("/") ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>The folder of a file, ending with a backslash ("" without a folder).</summary>
        public static string DirectoryOf(string file)
        {
            int pos = file.LastIndexOfAny(new[] { '\\', '/' });
            return pos < 0 ? "" : EndWithBackslash(file.Substring(0, pos));
        }

        /// <summary>The file description from the file's version information; "" when it has none.</summary>
        public static string FileDescription(string file)
        {
            return FileVersionInfo.GetVersionInfo(file).FileDescription ?? "";
        }

        /// <summary>The file name with its extension replaced by the given ending, e.g. (".txt" or "_Errors.err").</summary>
        public static string FileNameReplaceExtension(this string file, string extension)
        {
            return file.Substring(0, file.Length - Path.GetExtension(file).Length) + extension;
        }

        /// <summary>
        /// The lines of a text file after skipping the first ones; at most maxLines lines (0: all).
        /// </summary>
        public static List<string> ReadTextFile(string file, int skip = 0, int maxLines = 0)
        {
            IEnumerable<string> lines = File.ReadLines(file, Encoding.Default).Skip(skip);
            return (maxLines > 0 ? lines.Take(maxLines) : lines).ToList();
        }

        /// <summary>
        /// Writes the lines into a text file. Mode 0: appended at the end (the file is created if
        /// needed), 1: a new file replaces the old one, 2: inserted at the beginning, 3: inserted in
        /// the middle, 4: only into a new file (false when the file exists).
        /// </summary>
        public static bool WriteTextFile(string file, int mode, IEnumerable<string> texts)
        {
            try
            {
                bool exists = File.Exists(file);
                if (mode == 4 && exists) return false;
                List<string> lines = exists && mode != 1 && mode != 4 ? File.ReadAllLines(file, Encoding.Default).ToList() : new List<string>();
                int pos = mode == 2 ? 0 : mode == 3 ? lines.Count / 2 : lines.Count;
                lines.InsertRange(pos, texts);
                File.WriteAllLines(file, lines, Encoding.Default);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
