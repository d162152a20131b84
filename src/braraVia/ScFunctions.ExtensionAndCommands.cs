/*
 * Exposes an AutoCAD extension with a Lisp function that writes text to a file and commands that
 * show or remove polyline error markers. The Lisp function logs each call through ScError, checks
 * the result buffer's shape and passes the file name, mode and texts to FileSystem.WriteTextFile.
 * Initialize wires CleanupSettings to the drawing settings and prints load messages with the
 * number of installed object profiles. The marker commands work on the current document.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using braraVia.AutoCAD;
using braraVia.AutoCAD.Extensions;
using braraVia.AutoCAD.Interfaces;
using braraVia.AutoCAD.ObjectEditor;
using braraVia.AutoCAD.ProjectExplorer;
using braraVia.Common;
using braraVia.SelraTix;
using System;
using System.Collections.Generic;

using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        #region Properties

        /// <summary> Programmstart-Zeitpunkt </summary>
        private static DateTime _Start = DateTime.Now;

        /// <summary> Gibt an, ob Protokoll ausgegeben werden muss </summary>
        private static bool _PrintProtocol = SelraTix.ScError.DbActive;

        #endregion

        #region programmatic accessible methods (lisp functions) 

        /// <summary>
        /// Returns false instead of throwing for every malformed call, so Lisp callers only ever
        /// get true or false.
        /// </summary>
        [LispFunction("windows_writetextfile")]
        public static bool LispScWindowsWriteTextFile(ResultBuffer rb)
        {
            // Logging comes before any check, so rejected calls are recorded too.
            WriteLog("windows_writetextfile", rb);
            if (rb == null)
                return false;

            TypedValue[] arr = rb.AsArray();
            // Needs at least a file name, a mode and a text or list.
            if (arr.Length < 3)
                return false;
            // The third item may be a single text or the start of a Lisp list.
            if (arr[0].TypeCode != (int)LispDataType.Text ||
                arr[1].TypeCode != (int)LispDataType.Int16 ||
                (arr[2].TypeCode != (int)LispDataType.Text &&
                 arr[2].TypeCode != (int)LispDataType.ListBegin))
                return false;

            var fileName = arr[0].Value.ToString();
            var writeMode = Common.Convert.ToInt(arr[1].Value);
            string[] texts = null;

            // Modes outside 0 to 4 fall back to 0; for example 7 or -1 both become 0.
            if (writeMode < 0 || writeMode > 4)
                writeMode = 0;

            // The single-text path applies only when exactly three items arrive; a text third item
            // followed by more items goes to the else branch.
            if (arr.Length == 3 && arr[2].TypeCode == (int)LispDataType.Text)
            {
                var texts2 = new List<string>() { arr[2].Value.ToString() };
                return FileSystem.WriteTextFile(fileName, writeMode, texts2);
            }

            else
            {
                // Items from index 2 on go to GetStrings, and a null or empty result makes the
                // call return false.
                if ((texts = arr.GetStrings(2)) != null && texts.Length > 0)
                    return FileSystem.WriteTextFile(fileName, writeMode, texts);

                return false;
            }
        }

        #endregion

        #region Implementation of IExtensionApplication

        /// <summary> Methode für den .NET Bundle-Support </summary>
        public void Initialize()
        {
            // The lambda reads Docs.CurrentDb each time it runs, so settings come from whichever
            // drawing is current then, not the one active at load.
            CleanupSettings.ReadFromDwg = keys => GlobalSettingUtils.Read(Docs.CurrentDb, keys);
            Docs.CurrentEd.WriteMessage("\n" + Properties.Version.Name + "-Funktionsbibliothek wird geladen...");

            Docs.CurrentEd.WriteMessage("\nIch überprüfe die Datenbanken...");
            Docs.CurrentEd.WriteMessage("\nEs stehen " + ObjectProfiles.Installed.Count.ToString() + " Objektprofile zur Verfügung...");
        }

        /// <summary> Methode für den .NET Bundle-Support </summary>
        public void Terminate() { }

        #endregion

        #region Log writing

        private static void WriteLog(string strLisp, ResultBuffer rb)
        {
            // A null buffer is logged as "<leer>" because there is no buffer to turn into a
            // string.
            ScError.AddLisp(strLisp, rb == null ? "<leer>" : rb.AsString());
        }

        #endregion

        #region .NET support methods

        /// <summary>
        /// Clears both the polyline error markers and the transient selection markers.
        /// </summary>
        [CommandMethod("ScRemoveMarker")]
        public static void CmdScRemoveMarker()
        {
            // remove all error markers as well as polyline selection markers
            braraVia.AutoCAD.PlineErrorMarkerCollection.RemoveAll(Docs.CurrentDoc, true);
            AutoCAD.TransientMarkers.Remove(Docs.CurrentDoc);
        }

        [CommandMethod("ScShowPolylineErrors")]
        public static void CmdScShowPolylineErrors()
        {
            var opt = new PromptEntityOptions("\nMarkieren Sie die zu überprüfende Polylinie: ");
            // With AllowNone, pressing Enter returns a non-OK status and the command ends without
            // doing anything.
            opt.AllowNone = true;
            opt.SetRejectMessage("\nIn dieser Auswahl sind nur Polylinien zulässig!");
            // The true argument makes these exact-class matches, so only lightweight polylines and
            // 2D polylines are accepted.
            opt.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline), true);
            opt.AddAllowedClass(typeof(Polyline2d), true);

            var oRes = Docs.CurrentEd.GetEntity(opt);
            if (oRes.Status == PromptStatus.OK && oRes.ObjectId != ObjectId.Null)
            {
                TransactionHelper.Run((_tr) =>
                {
                    try
                    {
                        // Anything that is not a Curve yields null and is skipped.
                        var oCrv = _tr.GetObject(oRes.ObjectId, OpenMode.ForRead) as Curve;
                        if (oCrv != null)
                        {
                            AutoCAD.Pline.ShowErrors(oCrv);
                            oCrv.Dispose();
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception exx)
                    {
                        var strMessage = exx.Message;
                        return;
                    }
                });
            }
        }

        [CommandMethod("ScShowNoPolylineErrors")]
        public static void CmdScShowNoPolylineErrors()
        {
            // Unlike ScRemoveMarker, this leaves the transient markers in place.
            braraVia.AutoCAD.PlineErrorMarkerCollection.RemoveAll(Docs.CurrentDoc, true);
        }


        [CommandMethod("TestSelraTix")]
        public static void TestSelraTix() 
        { 
        }

        #endregion

        #region Delegates

        private delegate void MethodInvoker1();

        private delegate void MethodInvoker2(int nPos);

        #endregion
    }
}
