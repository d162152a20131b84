using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SCStandard
{
    /// <summary>
    /// Klasse für die Linientypen einer DXF-Datei. Siehe auch
    /// http://www.autodesk.com/techpubs/autocad/acad2000/dxf/tables_section.htm
    /// </summary>
    public class SCLineType
    {
        private string m_Name;
        private string m_FileName;
        private string m_Comment;

        /// <summary>
        /// Name des Linientyps.
        /// </summary>
        public string Name
        {
            set
            {
                m_Name = value;
            }
            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// Dateiname des Linientyps, in dem der Linientyps gespeichert ist.
        /// </summary>
        public string FileName
        {
            set
            {
                m_FileName = value;
            }
            get
            {
                return m_FileName;
            }
        }

        /// <summary>
        /// Kommentar zum Linientyp.
        /// </summary>
        public string Comment
        {
            set
            {
                m_Comment = value;
            }
            get
            {
                return m_Comment;
            }
        }

        /// <summary>
        /// Ließt die Linientypen aus allen verfügbaren Dateien ein.
        /// </summary>
        /// <returns>Liste aller Linientypen</returns>
        public static List<SCLineType> ReadLineTypes()
        {
            List<SCLineType> LineTypes = new List<SCLineType>();

            // der erste Linientyp ist durchgezogen; nur mit G kompatibel
            // eine in der .lin im letztem Dateistand nicht enthaltene Linienart.
            SCLineType Type1 = new SCLineType { Name = "continuous", FileName = string.Empty, Comment =  string.Empty };
            // "continuous" is always entry 0, with empty FileName and Comment, because it is not
            // read from any file. If a .lin file also defines it, the name appears twice, since
            // duplicates are not removed.
            LineTypes.Add(Type1);
            Type1 = null;

            // alle Linientypendateien einsammeln


            List<string> Files = GetLineTypeFiles();

            // The result follows support path order, then the file order from GetFiles. An I/O
            // error in any file propagates and ends the whole read.
            foreach (string FileName in Files)
            {
                List<SCLineType> NewLines = GetLineTypesFromFile(FileName);
                foreach (SCLineType Line in NewLines)
                {
                    LineTypes.Add(Line);
                }
            }

            return LineTypes;
        }

        /// <summary>
        /// Gibt die Namen der Linientypendateien zurück.
        /// </summary>
        /// <returns>Liste der gefundenen .lin Dateien</returns>
        public static List<string> GetLineTypeFiles()
        {
            List<string> Files = new List<string>();
            string SCSuppPath = SCStd.GetSupportPath();

            // The support path is a semicolon-separated list. Empty entries and missing folders
            // are skipped by the Exists check, since Directory.Exists returns false for them.
            string[] Paths = SCSuppPath.Split(';');
            foreach (string Path in Paths)
            {
                if (Directory.Exists(Path))
                {
                    string[] CurrentFiles = Directory.GetFiles(Path, "*.lin");
                    foreach (string CurrentFile in CurrentFiles)
                    {
                        Files.Add(CurrentFile);
                    }
                }
            }

            return Files;
        }

        /// <summary>
        /// Gibt die Linientypen aus einer einzelnen Datei zurück.
        /// </summary>
        /// <param name="LineTypeFile">Pfad der Linientypendatei</param>
        /// <returns>Liste der Linientypen der Datei</returns>
        public static List<SCLineType> GetLineTypesFromFile(string LineTypeFile)
        {
            List<SCLineType> LineTypes = new List<SCLineType>();

            // FileShare.ReadWrite allows reading a file that another process holds open for
            // writing. Encoding.Default is the system ANSI code page on .NET Framework.
            using (FileStream FS = new FileStream(LineTypeFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader SR = new StreamReader(FS, Encoding.Default))
                {
                    string StrLine = string.Empty;
                    while ((StrLine = SR.ReadLine()) != null)
                    {
                        // Only header lines of the form "*NAME,description" count; all other lines
                        // are skipped. The empty check must come before Substring(0, 1), or blank
                        // lines would throw. A "*" in any column but the first is not recognised.
                        if (StrLine != string.Empty && StrLine.Substring(0, 1) == "*" && StrLine.Contains(","))
                        {
                            // The split is at the first comma, so commas later in the line stay in
                            // Comment. For example, "*DASHED, Dashed __ __" gives Name "DASHED"
                            // and Comment "Dashed __ __".
                            SCLineType LineType = new SCLineType() { Name = StrLine.Substring(1, StrLine.IndexOf(",") - 1).Trim() };
                            LineType.Comment = StrLine.Substring(StrLine.IndexOf(",") + 1).Trim();
                            LineType.FileName = LineTypeFile;
                            LineTypes.Add(LineType);
                        }
                    }
                }
            }

            return LineTypes;
        }
    }
}
