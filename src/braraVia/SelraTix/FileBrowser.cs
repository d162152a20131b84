using braraVia.AutoCAD;

using System.IO;
using System.Windows.Forms;

namespace braraVia.SelraTix
{
   /// <summary>
   /// Eigene Instanz des Windows-Dateibrowsers um direkt auf den DWG-Projektordner und das Stammverzeichnis von SelraTix zugreifen zu können.
   /// </summary>
   public static class FileBrowser
   {
      /// <summary>
      /// Windows-Dateibrowser zum Öffnen einer Dokumentendatei auf der der Dateiablage von SelraTix.
      /// </summary>
      /// <param name="strTitle">Titel des Browser-Dialog</param>
      /// <param name="strPath">Anfangsverzeichnis bzw. -datei; bei Pfadangabe mit Dateimaske wird der Pfad als Anfangsverzeichnis genutzt</param>
      /// <param name="strFilter">Dateischema wie z.B. BMP or PNG or JPG or PDF  (|*.BMP||*.PNG||*.JPG||*.PDF)"</param>
      public static string Open(string strTitle, string strPath, string strFilter)
      {
         string sRet = null;
         using OpenFileDialog oDlg = new();
         // An empty project gives IsEmpty, and then only the folder of the current drawing is
         // offered as a shortcut.
         ProjectFolders oProj = Projects.GetProjectFolders(Projects.ProjectName(Docs.CurrentFile));
         string sCurDir = Docs.CurrentDocDir;

         oDlg.AddExtension = true;
         oDlg.AutoUpgradeEnabled = true;
         oDlg.CheckFileExists = true;
         oDlg.CheckPathExists = true;
         // When strPath holds a file name, its extension becomes the default, so a name typed
         // without an extension gets one added.
         if (Path.GetFileName(strPath) != "") oDlg.DefaultExt = Path.GetExtension(strPath);
         oDlg.DereferenceLinks = true;
         // A name mask such as "*.pdf" is not copied into the name box; only its directory and
         // extension are used.
         if ((Path.GetFileName(strPath) != "") && (Path.GetFileNameWithoutExtension(strPath) != "*")) oDlg.FileName = Path.GetFileName(strPath);
         oDlg.Filter = strFilter;
         // With no directory part, the dialog starts in the folder of the current drawing.
         if (Path.GetDirectoryName(strPath) == "") oDlg.InitialDirectory= sCurDir;
         else oDlg.InitialDirectory = Path.GetDirectoryName(strPath);
         oDlg.Multiselect = false;
         oDlg.ShowHelp = false;
         oDlg.ShowReadOnly = false;
         oDlg.SupportMultiDottedExtensions = true;
         oDlg.Title = strTitle;
         // The SelraTix user data folder is always offered as a shortcut, whether or not a project
         // is found.
         oDlg.CustomPlaces.Add(ScProduct.ScUserData);
         if (oProj.IsEmpty) oDlg.CustomPlaces.Add(sCurDir);
         else
         {
            oDlg.CustomPlaces.Add(oProj.Plot);
            oDlg.CustomPlaces.Add(oProj.JPG_PDF);
            oDlg.CustomPlaces.Add(oProj.Verfahren);
            oDlg.CustomPlaces.Add(oProj.Dokumentation);
            oDlg.CustomPlaces.Add(oProj.Grundlagen);
            oDlg.CustomPlaces.Add(oProj.Zeichnungen);
         }
         DialogResult oRes = oDlg.ShowDialog();
         // Cancel returns null, and callers must handle that case.
         if (oRes == DialogResult.OK) sRet = oDlg.FileName;
         return sRet;
      }

      /// <summary>
      /// Windows-Dateibrowser zum Speichern einer Dokumentendatei im Projektordner.
      /// </summary>
      /// <param name="strTitle">Titel des Browser-Dialog</param>
      /// <param name="strPath">Anfangsverzeichnis bzw. -datei; bei Pfadangabe mit Dateimaske wird der Pfad als Anfangsverzeichnis genutzt</param>
      /// <param name="strFilter">Dateischema wie z.B. BMP or PNG or JPG or PDF  (|*.BMP||*.PNG||*.JPG||*.PDF)"</param>
      public static string Save(string strTitle, string strPath, string strFilter)
      {
         string sRet = null;
         using (SaveFileDialog oDlg = new())
         {
            ProjectFolders oProj = Projects.GetProjectFolders(Projects.ProjectName(Docs.CurrentFile));
            string sCurDir = Docs.CurrentDocDir;

            oDlg.AddExtension = true;
            oDlg.AutoUpgradeEnabled = true;
            oDlg.CreatePrompt = false;
            // Because this is a save dialog, an existing file is only overwritten after the user
            // confirms. The path does not have to exist yet, which is why CheckFileExists is not
            // set.
            oDlg.OverwritePrompt = true;
            if (Path.GetFileName(strPath) != "") oDlg.DefaultExt = Path.GetExtension(strPath);
            oDlg.DereferenceLinks = true;
            if ((Path.GetFileName(strPath) != "") && (Path.GetFileNameWithoutExtension(strPath) != "*")) oDlg.FileName = Path.GetFileName(strPath);
            oDlg.Filter = strFilter;
            if (Path.GetDirectoryName(strPath) == "") oDlg.InitialDirectory = sCurDir;
            else oDlg.InitialDirectory = Path.GetDirectoryName(strPath);
            oDlg.ShowHelp = false;
            oDlg.SupportMultiDottedExtensions = true;
            oDlg.Title = strTitle;
            oDlg.CustomPlaces.Add(ScProduct.ScUserData);
            // The same shortcut order as in Open is used, so both dialogs show the project folders
            // the same way.
            if (oProj.IsEmpty) oDlg.CustomPlaces.Add(sCurDir);
            else
            {
               oDlg.CustomPlaces.Add(oProj.Plot);
               oDlg.CustomPlaces.Add(oProj.JPG_PDF);
               oDlg.CustomPlaces.Add(oProj.Verfahren);
               oDlg.CustomPlaces.Add(oProj.Dokumentation);
               oDlg.CustomPlaces.Add(oProj.Grundlagen);
               oDlg.CustomPlaces.Add(oProj.Zeichnungen);
            }
            DialogResult oRes = oDlg.ShowDialog();
            if (oRes == DialogResult.OK) sRet = oDlg.FileName;
         }
         return sRet;
      }
   }
}
