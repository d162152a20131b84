namespace HPClasses
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    public class HPDirectory
    {
        /// <summary>
        /// Erzeugt einen eindeutigen Namen für ein (temörares) Verzeichnis im Temp-Verzeichnis
        /// des Betriebssystems
        /// </summary>
        /// <returns>Verzeichnisname inkl abschließendem Backslash</returns>
        public static String CreateNewTempDirName()
        {
            // The name comes from the current date and time in digits only, and a new GUID keeps two
            // calls within the same second apart.
            String cTempDir = "IXVEVO" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");

            cTempDir = Path.GetTempPath() + cTempDir + @"\";

            return cTempDir;

        }

        /// <summary>
        /// Erzeugt ein eindeutiges, neues (temporäres) Verzeichnis im Temp-Verzeichnis
        /// des Betriebssystems
        /// </summary>
        /// <returns>Verzeichnisname inkl abschließendem Backslash</returns>
        public static String CreateNewTempDir()
        {
            String cTempDir = CreateNewTempDirName();

            // The name is new on every call, so the folder made here is empty.
            if (Directory.CreateDirectory(cTempDir).Exists)
            {
                return cTempDir;
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Ergaenzt einen Pfad mit einem Backslash in dem Fall, dass dieser fehlt
        /// </summary>
        /// <param name="Path">Das um ein Backslash zu ergaenzende, ggf auch wieder zurückgegebene Verzeichnis
        /// </param>
        public static String CompletePath(String Path)
        {
            // Do not modify this without first discussing it,
            // Search other occurrences of this snippet
            // there are multiple "implementations"!
            if (!Path.EndsWith("\\"))
            {
                Path += "\\";
            }
            return Path;
        }

        public static String GetFolder(String Message)
        {
            return GetFolder(Message, String.Empty);
        }

        public static String GetFolder(String Message, String BaseDir)
        {

            var oFbDlg = new FolderBrowserDialog()
            {
                RootFolder = System.Environment.SpecialFolder.MyComputer,
                ShowNewFolderButton = true,
                Description = Message,
            };

            // An empty BaseDir leaves the dialog at its default selection.
            if (BaseDir != String.Empty)
            {
                oFbDlg.SelectedPath = BaseDir;
            }

            // Cancel returns an empty string, even when BaseDir was given.
            String strPath = oFbDlg.ShowDialog() == DialogResult.OK ? oFbDlg.SelectedPath : String.Empty;

            // Only a non-empty path gets a trailing backslash, so an empty string still means
            // nothing was chosen.
            if (strPath != String.Empty)
            {
                strPath = HPDirectory.CompletePath(strPath);
            }

            oFbDlg = null;

            return strPath;
        }

        /// <summary>
        /// Prueft ob Schreibrechte in einem Verzeichnis vorhanden sind
        /// </summary>
        public static Boolean HasWritePermission(String tempfilepath)
        {
            return HasWritePermission(tempfilepath, false);

        }

        /// <summary>
        /// Prueft ob Schreibrechte in einem Verzeichnis vorhanden sind
        /// </summary>
        public static Boolean HasWritePermission(String tempfilepath, Boolean ShowMessage)
            // Throws no Exceptions.
        {
            try
            {
                // Attempt to create and delete a test file in the folder. 
                // This will raise an exception if the path is read only, missing or not accessible. 
                string testfile = Path.Combine(tempfilepath, Path.GetRandomFileName());
                // A test file with a random name avoids colliding with existing files. Checking
                // ACLs would not show sharing or read-only media effects.
                FileStream fs = File.Create(testfile);

                fs.Close();
                // If the delete fails, the catch still returns false even though the create
                // worked, and the test file stays behind.
                File.Delete(testfile);
            }
            catch (DirectoryNotFoundException)
            {
                if (ShowMessage)
                {
                    // The text says the program will now end, but this method only returns false.
                    // Ending the program is left to the caller.
                    MessageBox.Show("Das Verzeichnis " + tempfilepath + " existiert nicht!" + Environment.NewLine +
                        "Dies ist für eine fehlerfreie Programmausführung zwingend erforderlich." + Environment.NewLine +
                        "Das Programm wird jetzt beendet",
                        "Fehlendes Verzeichnis", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return false;
            }
            catch (UnauthorizedAccessException)
            {
                if (ShowMessage)
                {
                    MessageBox.Show("Sie haben keine Schreibrechte für das Verzeichnis " + tempfilepath + "!" + Environment.NewLine +
                        "Diese sind für eine fehlerfreie Programmausführung zwingend erforderlich." + Environment.NewLine +
                        "Das Programm wird jetzt beendet",
                        "Fehlende Schreibrechte", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return false;
            }
            catch (Exception ex)
            {
                if (ShowMessage)
                {
                    MessageBox.Show("Bei der Prüfung des Verzeichnisses " + tempfilepath + " ist ein Fehler aufgetreten (" + ex.Message + ")!" + Environment.NewLine +
                        "Das Programm wird jetzt beendet",
                        "Verzeichnisprüfung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return false;
            }

            return true;

        }
    }
}
