/*
 * Plugs into AutoCAD Map: when loaded, it writes its product version to the active document's
 * command line, and it registers one command and one LISP function. The command opens a modeless
 * dialog and hands it the plug-in's Application object. The LISP function takes a full drawing
 * path, points a drive alias at that drawing's folder and attaches the drawing to the active Map
 * project through the alias. Errors are logged with SCStd.WriteSCErrorLog rather than shown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using Autodesk.Map.IM.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;

using Autodesk.Gis.Map;
using Autodesk.Gis.Map.Project;

using braraVia.SCManager.CAD;
using SCStandard;


namespace braraVia.SCManager.CAD
{
    public class SCManager4Map : ApplicationPlugIn
    {
        // Initialisierung des Plugins
        public void Initialize()
        {
            // Version des Plugins ermitteln
            Assembly SCMapTopobaseAssembly;
            SCMapTopobaseAssembly = Assembly.GetExecutingAssembly();

            FileVersionInfo FileVersion;
            // The version is read from the file version resource of the loaded assembly's file,
            // and ProductVersion is printed, not the assembly version.
            FileVersion = FileVersionInfo.GetVersionInfo(SCMapTopobaseAssembly.Location);

            Editor ed;
            // Initialize relies on a document being active when the plug-in loads.
            ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ed.WriteMessage("\nIch initialisiere SelraTix-Manager-GIS-Funktionen (Version " + FileVersion.ProductVersion + ")...\n");
        }

        public void Terminate()
        {
        }

        [CommandMethod("SC_Topobase")]
        public void SCTopobase()
        {
            try
            {
                dlgSC_Topobase dlgExportTopobase = new dlgSC_Topobase();
                dlgExportTopobase.StartPosition = FormStartPosition.CenterScreen;
                dlgExportTopobase.Application = Application;
                // ShowModelessDialog returns at once, so the dialog stays open while the user
                // keeps working in the drawing.
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(dlgExportTopobase);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime exceptions are caught and logged; any other exception
                // reaches the caller.
                SCStd.WriteSCErrorLog(ex, "Fehler beim Start von dlgTB");
            }
        }

        [LispFunction("SCManager_AttachDWG")]
        public void SCManager_AttachDWG(ResultBuffer rb)
        {
            // A null argument list, or any count other than exactly one argument, makes the
            // function do nothing.
            if (rb != null)
            {
                TypedValue[] rbArray;
                rbArray = rb.AsArray();
                if (rbArray.Length == 1)
                {
                    string DWGFileName;
                    // The single argument is cast to string, and this cast lies outside the try
                    // block.
                    DWGFileName = (string)rbArray[0].Value;

                    MapApplication mapApp;
                    mapApp = HostMapApplicationServices.Application;


                    ProjectModel mapProject;
                    mapProject = mapApp.ActiveProject;


                    ProjectCollection projectCollection;
                    projectCollection = mapApp.Projects;
                    

                    DrawingSet CADDrawingSet;
                    CADDrawingSet = mapProject.DrawingSet;

                    string DWGPath;
                    // For example, "C:\\Plans\\A1.dwg" gives DWGPath "C:\\Plans" and DWGFile
                    // "A1.dwg".
                    DWGPath = Path.GetDirectoryName(DWGFileName);

                    string DWGFile;
                    DWGFile = Path.GetFileName(DWGFileName);

                    string ALIASNAME;
                    ALIASNAME = SCStd.GetUserSettingAsString("GIS", "ALIASNAME");
                    // An empty user setting falls back to the default alias name "SelraTix".
                    if (ALIASNAME.Length == 0)
                    {
                        ALIASNAME = "SelraTix";
                    }

                    try
                    {
                        Aliases mapAliases;
                        mapAliases = mapApp.Aliases;

                        bool CreateAlias = true;

                        // Alias names are compared case-insensitively through ToUpper; the first
                        // match is retargeted to DWGPath and the search stops.
                        for (int Alias = 0; Alias < mapAliases.AliasesCount; Alias++)
                        {
                            DriveAlias myDriveAlias;
                            myDriveAlias = mapAliases[Alias];

                            if (myDriveAlias.Name.ToUpper() == ALIASNAME.ToUpper())
                            {
                                CreateAlias = false;
                                myDriveAlias.Value = DWGPath;
                                break;
                            }
                        }

                        if (CreateAlias)
                        {
                            // Only when no alias matched is a new one created, so at most one
                            // alias with this name is added per call.
                            mapAliases.AddAlias(ALIASNAME, DWGPath);
                        }

                        AttachedDrawing mapAttachedDrawing;
                        // The path is alias name plus ":\\\\" plus the file name only, so the
                        // drawing must sit in the folder the alias points to; an existing alias is
                        // reused and pointed to the folder of the given drawing.
                        mapAttachedDrawing = CADDrawingSet.AttachDrawing(ALIASNAME + ":\\\\" + DWGFile);
                    }
                    catch (MapException ex)
                    {
                        // Only MapException is caught here; the attach failure is logged and the
                        // function returns normally.
                        SCStd.WriteSCErrorLog(ex, "Fehler beim Zuordnen einer Zeichnung");
                    }
                }
            }
        }
    }
}
