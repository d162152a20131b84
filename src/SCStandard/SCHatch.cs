using System;
using System.Collections.Generic;
using System.Text;

namespace SCStandard
{
    public class SCHatch
    {
        private string m_Name;
        public string Name 
        {
            get { return m_Name; } 
            set { m_Name = value; } 
        }

        private string m_FileName;
        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        private string m_Comment;
        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }

        // liest alle Schraffuren aus allen Dateien ein
        public static List<SCHatch> ReadHatches()
        {
            List<SCHatch> lHatches = new List<SCHatch>();

            // die obligatorische Schraffur continuous zum Anfang setzen
            SCHatch Hatch = new SCHatch {Name = "continuous", FileName = String.Empty,
                                         Comment = String.Empty};
            lHatches.Add(Hatch);
            Hatch = null;
            
            // Die Dateien mit ihren Pfaden ermitteln
            List<String> lFiles = GetHatchFiles();

            // Files are read in support path order and patterns keep their file order; duplicate
            // names from different files are all kept.
            foreach( String sFile in lFiles )
            {
                // die Schraffuren aus der Datei lesen
                List<SCHatch> lFileHatches = GetHatchesFromFile(sFile);

                // die Schraffuren des Dateiinhalts an die Liste anfügen
                foreach( SCHatch h in lFileHatches )
                {
                    lHatches.Add(h);
                }
            }

            return lHatches;
        }

        // gibt die Pfade inkl. Dateinamen, aller Schraffurdateien zurück
        public static List<String> GetHatchFiles()
        {
            List<String> lFiles = new List<string>();

            // ermittelt die Support-Pfade
            String SupportPaths = SCStd.GetSupportPath();
            // Empty or nonexistent entries from the semicolon-separated list are skipped by the
            // Directory.Exists check below.
            String[] tmp = SupportPaths.Split(new Char[]{';'});
            foreach( String sPath in tmp )
            {
                if( System.IO.Directory.Exists(sPath) ) // wenn Pfad vorhanden = true
                {
                    // The same folder listed twice in the support paths yields its files twice.
                    String[] asFile = System.IO.Directory.GetFiles(sPath, "*.pat"); // alle Schraffurdateien aus dem Ordner ermitteln
                    foreach( String s in asFile )
                    {
                        lFiles.Add(s); 
                    }
                }   
            }
            return lFiles;   
        }

        // gibt die Liste der definierten Schraffuren in der angegebenen Datei zurück
        public static List<SCHatch> GetHatchesFromFile(String HatchFile)
        {
            List<SCHatch> lHatches = new List<SCHatch>();

            // die Datei wird geöffnet
            using (System.IO.FileStream fs = new System.IO.FileStream(HatchFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                // Encoding.Default reads the file in the system ANSI code page, so non-ASCII
                // descriptions decode according to the machine's locale.
                using (System.IO.StreamReader sr = new System.IO.StreamReader(fs, Encoding.Default))
                {
                    // dann wird die datei, Zeile für Zeile zum Teil durchsucht
                    String inputString;
                    while ((inputString = sr.ReadLine()) != null)
                    {
                        // A line counts as a pattern header only when its first character is '*';
                        // empty lines are skipped before Substring so it cannot throw on them.
                        if (inputString != String.Empty && inputString.Substring(0, 1) == "*")
                        {
                            SCHatch Hatch = new SCHatch();
                            // gesuchte Wert gefunden, wird der Wert zwischen Start und Pos. von ",", zu der Variable hinzugefügt.
                            if (inputString.IndexOf(",") > 0)
                            {
                                // The name is the text between the leading '*' and the first
                                // comma, e.g. "*ANSI31, Stahl" gives "ANSI31" with comment
                                // "Stahl".
                                Hatch.Name = inputString.Substring(1, inputString.IndexOf(",") - 1).Trim();
                                Hatch.Comment = inputString.Substring(inputString.IndexOf(",") + 1).Trim();
                            }
                            else
                            {
                                // Without a comma the whole rest of the line becomes the name,
                                // untrimmed, and the comment stays empty.
                                Hatch.Name = inputString.Substring(1);
                                Hatch.Comment = "";
                            }
                            Hatch.FileName = HatchFile;
                            // in der Liste speichern
                            lHatches.Add(Hatch);

                        }// if
                    }// while	
                }// using
            }   // using 
            return lHatches;
        }
    }
}
