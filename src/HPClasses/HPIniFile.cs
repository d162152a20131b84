/*
 * Keeps an INI file's lines in memory from construction on, and answers Read and Write through
 * Find. Find locates a key inside a section and also reports the line just after that section's
 * last non-empty entry. Each Write changes the list and then rewrites the whole file, so changes
 * that others make to the file after construction are overwritten. Section and key names are
 * compared without regard to case.
 */
namespace HPClasses
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    // Liest und schreibt Schlüssel einer INI-Datei ([Section] / Key=Value), ohne Groß-/Kleinschreibung
    public class HPIniFile : IDisposable
    {
        private readonly string m_Path;
        private List<string> m_Lines;

        public HPIniFile(string IniPath)
        {
            // The full path is fixed once, so a later change of the working directory cannot point
            // a relative path at another file.
            m_Path = Path.GetFullPath(IniPath);
            // A missing file starts as an empty list, and the first Write creates it.
            m_Lines = File.Exists(m_Path) ? new List<string>(File.ReadAllLines(m_Path, Encoding.Default)) : new List<string>();
        }

        // Liefert den Wert oder "" wenn Sektion oder Schlüssel fehlen
        public string Read(string Key, string Section)
        {
            int i = Find(Key, Section, out _);
            // The value is everything after the first '=', trimmed, so a line 'Key = a=b' reads as
            // 'a=b'.
            return i < 0 ? "" : m_Lines[i].Substring(m_Lines[i].IndexOf('=') + 1).Trim();
        }

        public void Write(string Key, string Value, string Section)
        {
            // Example: for the lines [A], x=1, an empty line and [B], writing z into A finds no
            // key and gets end 2. So z=... goes right after x=1 and before the blank line. An
            // existing key line is replaced whole and takes the key's spelling as passed in.
            int i = Find(Key, Section, out int end);
            if (i >= 0)
                m_Lines[i] = Key + "=" + Value;
            else if (end >= 0)
                m_Lines.Insert(end, Key + "=" + Value);
            else
                m_Lines.AddRange(new[] { "[" + Section + "]", Key + "=" + Value });
            File.WriteAllLines(m_Path, m_Lines, Encoding.Default);
        }

        // Zeile des Schlüssels; end ist das Ende der Sektion (-1 ohne Sektion)
        private int Find(string Key, string Section, out int end)
        {
            end = -1;
            bool inSection = false;
            for (int i = 0; i < m_Lines.Count; i++)
            {
                string line = m_Lines[i].Trim();
                if (line.StartsWith("["))
                {
                    // Only the first section with the name is searched, because the next header
                    // ends the loop.
                    if (inSection) break;
                    inSection = string.Equals(line.Trim('[', ']').Trim(), Section, StringComparison.OrdinalIgnoreCase);
                    if (inSection) end = i + 1;
                }
                else if (inSection)
                {
                    // end follows the last non-empty line, so an inserted key lands before any
                    // blank lines that separate sections.
                    if (line.Length > 0) end = i + 1;
                    int eq = line.IndexOf('=');
                    // eq > 0 skips lines without a key part, such as '=x'.
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }
            return -1;
        }

        public void Dispose()
        {
            m_Lines = null;
        }
    }
}
