/*
 * Shows the Windows open and save file dialogs for the current drawing and returns the chosen full
 * path, or null when the user cancels. Both methods take the dialog's default extension, preset
 * file name and start folder from strPath in the same way, and they use the drawing's folder when
 * strPath has no directory. Both add the user data folder to the side bar first. It is followed by
 * the project's folders when Projects finds any for the current drawing, and by the drawing's own
 * folder otherwise.
 */
using System.IO;

using Docs = braraVia.AutoCAD.Docs;

namespace braraVia.SelraTix
{
  using System.Windows.Forms;

  public static class FileBrowser
  {
    /// <summary>
    /// Open also requires that the chosen file and its folder exist, and it allows only one file.
    /// </summary>
    public static string Open (string strTitle, string strPath, string strFilter)
    {
      string strName  = null;

      using (OpenFileDialog oFileDialog  = new OpenFileDialog ())
      {
        ProjectFolders oProjectFolders =  Projects.GetProjectFolders (Projects.ProjectName (Docs.CurrentFile));
        string         strCurrentPath  =  Docs.CurrentDocDir;

        oFileDialog.AddExtension        =  true;
        oFileDialog.AutoUpgradeEnabled  =  true;
        oFileDialog.CheckFileExists     =  true;
        oFileDialog.CheckPathExists     =  true;

        // With strPath "C:\Plans\*.dwg", the default extension becomes ".dwg", no file name is
        // preset because the name part is "*", and the dialog starts in "C:\Plans". With only
        // "plan.pdf", that name is preset and the dialog starts in the drawing's folder.
        if (Path.GetFileName (strPath) != "") oFileDialog.DefaultExt = Path.GetExtension (strPath);

        oFileDialog.DereferenceLinks    =  true;

        if (Path.GetFileName (strPath) != "" && Path.GetFileNameWithoutExtension (strPath) != "*") oFileDialog.FileName = Path.GetFileName (strPath);
        
        oFileDialog.Filter              =  strFilter;
        
        if (Path.GetDirectoryName (strPath) == "") oFileDialog.InitialDirectory = strCurrentPath; else oFileDialog.InitialDirectory = Path.GetDirectoryName (strPath);

        oFileDialog.Multiselect         =  false;
        oFileDialog.ShowHelp            =  false;
        oFileDialog.ShowReadOnly        =  false;
        oFileDialog.SupportMultiDottedExtensions = true;
        oFileDialog.Title               =  strTitle;

        oFileDialog.CustomPlaces.Add (ScProduct.ScUserData);

        // Without project folders, the drawing's folder is offered in place of the six project
        // subfolders.
        if (oProjectFolders.IsEmpty)
          oFileDialog.CustomPlaces.Add (strCurrentPath);
        else
        {
          oFileDialog.CustomPlaces.Add (oProjectFolders.Plot);
          oFileDialog.CustomPlaces.Add (oProjectFolders.JPG_PDF);
          oFileDialog.CustomPlaces.Add (oProjectFolders.Verfahren);
          oFileDialog.CustomPlaces.Add (oProjectFolders.Dokumentation);
          oFileDialog.CustomPlaces.Add (oProjectFolders.Grundlagen);
          oFileDialog.CustomPlaces.Add (oProjectFolders.Zeichnungen);
        }

        // strName stays null unless the dialog closes with OK.
        if (oFileDialog.ShowDialog () == DialogResult.OK) strName = oFileDialog.FileName;
      }

      return strName;
    }

    /// <summary>
    /// Save asks before overwriting an existing file but not before creating a new one. Its path
    /// preset rules are the same as in Open.
    /// </summary>
    public static string Save (string strTitle, string strPath, string strFilter)
    {
      string strName  = null;

      using (SaveFileDialog oFileDialog  = new SaveFileDialog ())
      {
        ProjectFolders oProjectFolders =  Projects.GetProjectFolders (Projects.ProjectName (Docs.CurrentFile));
        string         strCurrentPath  =  Docs.CurrentDocDir;

        oFileDialog.AddExtension        =  true;
        oFileDialog.AutoUpgradeEnabled  =  true;
        oFileDialog.CreatePrompt        =  false;
        oFileDialog.OverwritePrompt     =  true;

        if (Path.GetFileName (strPath) != "") oFileDialog.DefaultExt = Path.GetExtension (strPath);

        oFileDialog.DereferenceLinks    =  true;

        if (Path.GetFileName (strPath) != "" && Path.GetFileNameWithoutExtension (strPath) != "*") oFileDialog.FileName = Path.GetFileName (strPath);
        
        oFileDialog.Filter              =  strFilter;
        
        if (Path.GetDirectoryName (strPath) == "") oFileDialog.InitialDirectory = strCurrentPath; else oFileDialog.InitialDirectory = Path.GetDirectoryName (strPath);

        oFileDialog.ShowHelp            =  false;
        oFileDialog.SupportMultiDottedExtensions = true;
        oFileDialog.Title               =  strTitle;

        oFileDialog.CustomPlaces.Add (ScProduct.ScUserData);

        if (oProjectFolders.IsEmpty)
          oFileDialog.CustomPlaces.Add (strCurrentPath);
        else
        {
          oFileDialog.CustomPlaces.Add (oProjectFolders.Plot);
          oFileDialog.CustomPlaces.Add (oProjectFolders.JPG_PDF);
          oFileDialog.CustomPlaces.Add (oProjectFolders.Verfahren);
          oFileDialog.CustomPlaces.Add (oProjectFolders.Dokumentation);
          oFileDialog.CustomPlaces.Add (oProjectFolders.Grundlagen);
          oFileDialog.CustomPlaces.Add (oProjectFolders.Zeichnungen);
        }

        if (oFileDialog.ShowDialog () == DialogResult.OK) strName = oFileDialog.FileName;
      }

      return strName;
    }
  }
}
