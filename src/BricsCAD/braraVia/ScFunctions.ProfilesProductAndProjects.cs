/*
 * Exposes LISP-callable functions, registered through the LispFunction attribute on the partial
 * ScFunctions class, that read and change object profiles, project folders, product paths and
 * settings, a start-up flag and the drawing's coordinate system, and that start a point import
 * tool. Each function receives the LISP argument list as a ResultBuffer, where a null buffer means
 * the call had no arguments. Most of them log the call through WriteLog first, then branch on the
 * number and type codes of the arguments, and return null (nil in LISP) when the arguments fit no
 * branch. List results are built as dotted pairs in a textTypedValue collection between
 * AddListBegin and AddListEnd, then turned into a ResultBuffer. The state they work on lives in
 * static classes such as ObjectProfiles, Projects, ObjectManager and ScProduct.
 */
using Bricscad.Ap;
using Bricscad.EditorInput;
using Bricscad.Runtime;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using braraVia.ADO;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.SelraTix;
using braraVia.Forms;
using braraVia.GIS;
using braraVia.Properties;
using Teigha.Geometry;
using Teigha.Colors;
using System.Collections.Generic;
using System;
using Exception = System.Exception;
using textTypedValue = braraVia.AutoCAD.TypedValueCollection;
using System.Reflection;
using System.Data;
using System.IO;
using System.Linq;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        #region LISP - ScObjManager
        // "Call-Ordner-Vorlage"
        [LispFunction("selratix_objmanager_template")]
        public static ResultBuffer LispScObjManagerTemplate(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_template", rb);
            ProtocolInit();

            // Only a call with no arguments fetches the template; any argument, or a null or empty
            // DataRecord, returns nil.
            if (rb == null)
            {
                DataRecord dr = ObjectManager.GetTemplate();
                ProtocolPrint(rb);
                if (dr != null && dr.Count > 0)
                {
                    return dr.CreateResultBuffer();
                }
            }
            return null;
        }



        // "Datenbankbereinigung"
        [LispFunction("selratix_objmanager_vacuum")]
        public static bool LispScObjManagerVacuum(ResultBuffer rb)
        {
            // Returns true only when ShowError returns true for ObjectManager.Database after the
            // vacuum; a call with arguments, or ShowError returning false, yields false.
            bool result = false;

            if (rb == null)
            {
                // The message Vacuum passes out is not read here; ShowError on the next line
                // decides the result.
                SQLite.Vacuum(ObjectManager.Database, out string msg);
                if (ShowError("selratix_objmanager_vacuum", ObjectManager.Database)) return true;
            }

            return result;
        }
        #endregion

        #region LISP - braraVia_objprof
        // "akt-Objektprofil-ID"
        [LispFunction("selratix_objprof_currentid")]
        public static string LispScObjprofCurrentId(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_currentid", rb);

            object objKey = null;
            // With no arguments this only reports the active profile ID and changes nothing.
            if (rb == null)
            {
                return braraVia.SelraTix.ObjectProfiles.ActiveProfileID;
            }
            else
            {
                // The conditions short-circuit from left to right, so objKey is only read and
                // tested when exactly one argument was passed. The key must be non-empty text that
                // ObjectProfiles.Exists accepts; anything else falls through to nil.
                if (rb.Count() == 1 && (objKey = rb.GetItemValue(0, LispDataType.Text)) != null && objKey.ToString() != "" && ObjectProfiles.Exists(objKey.ToString()))
                {
                    // Activate runs only when the key differs from the active ID, and the ID read
                    // afterwards is returned. For example, ("P1") while "P1" is active makes no
                    // Activate call and returns "P1".
                    if (ObjectProfiles.ActiveProfileID != objKey.ToString()) ObjectProfiles.Activate(objKey.ToString());
                    return braraVia.SelraTix.ObjectProfiles.ActiveProfileID;
                }
            }
            return null;
        }


        // "akt-Objektprofil-Erläuterung"
        [LispFunction("selratix_objprof_desc")]
        public static string LispScObjprofDesc(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_desc", rb);
            if (rb == null)
            {
                return braraVia.SelraTix.ObjectProfiles.ActiveProfile.Desc;
            }
            else if (rb.Count() == 1)
            {
                // GetItemValue is called twice, once to test for a non-text first argument and
                // once to take its text as the key into ObjectProfiles.Installed; a null profile
                // gives nil.
                ObjectProfile op = rb.GetItemValue(0, LispDataType.Text) == null ? null : ObjectProfiles.Installed[rb.GetItemValue(0, LispDataType.Text).ToString()];
                if (op != null) return op.Desc;
            }
            return null;
        }


        // "Prüft ob ein braraVia-Profil vorhanden ist"
        [LispFunction("selratix_objprof_exists")]
        public static bool LispScObjprofExist(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_exists", rb);

            object objKey = rb.GetItemValue(0, LispDataType.Text);
            // Returns true only when there is exactly one argument, it is text, and
            // ObjectProfiles.Exists accepts it.
            return (rb.Count() == 1 && objKey != null && ObjectProfiles.Exists((string)objKey));
        }

        // "akt-Objektprofil-Feldliste"
        [LispFunction("selratix_objprof_fieldlist")]
        public static ResultBuffer LispScObjprofFieldList(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_fieldlist", rb);
            ProtocolInit();

            if (rb == null)
            {
                // The field information comes from ObjectManager and not from the profile list,
                // and it is converted straight into the LISP return value.
                ResultBuffer result = ObjectManager.FieldInfo().CreateResultBuffer();
                ProtocolPrint(rb);
                return result;
            }
            return null;
        }

        // "akt-Objektprofil-Feldnamen"
        [LispFunction("selratix_objprof_fieldnames")]
        public static ResultBuffer LispScObjprofFieldNames(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_fieldnames", rb);
            // Field names are only returned for a call with no arguments; any argument gives nil.
            return (rb == null ? ObjectProfiles.FieldNames.CreateResultBuffer() : null);
        }

        // "liste aller gültigen Objektprofiele"
        [LispFunction("selratix_objprof_list")]
        public static ResultBuffer LispScObjprofList(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_list", rb);

            string[] strSL = null;
            ResultBuffer result;

            if (rb == null)
            {
                // A no-argument call returns one list of (ID . Name) dotted pairs, one pair for
                // each installed profile.
                textTypedValue valList = new textTypedValue();
                valList.AddListBegin();
                // SortByName is called on Installed right before the loop, so the pairs follow the
                // order that call leaves the collection in.
                ObjectProfiles.Installed.SortByName();
                foreach (ObjectProfile nfo in ObjectProfiles.Installed) valList.AddDottedPair(nfo.ID, nfo.Name);
                valList.AddListEnd();
                result = valList.ToResultBuffer();
            }
            else if ((strSL = rb.GetStrings()) != null)
            {
                // With string arguments, empty strings are filtered out before the lookup. For
                // example, ("A" "" "B") asks GetRecordsets for "A" and "B" only.
                result = ObjectProfiles.Installed.GetRecordsets
                    (from sItem in strSL where !string.IsNullOrEmpty(sItem) select sItem).CreateResultBuffer();
            }
            else
            {
                // Reached when rb.GetStrings() returns null.
                result = null;
            }

            return result;
        }

        // "akt-Objektprofil anmelden ODER alle Objektprofile anmelden ODER einzelnes Objektprofil anmelden"
        [LispFunction("selratix_objprof_login")]
        public static bool LispScObjProfLogin(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_login", rb);
            if (rb == null)
                return braraVia.SelraTix.OVPassword.Login();
            return false;
        }

        // "akt-Objektprofil-Name"
        [LispFunction("selratix_objprof_name")]
        public static string LispScObjprofName(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_name", rb);
            if (rb == null)
            {
                return braraVia.SelraTix.ObjectProfiles.ActiveProfileName;
            }
            else if (rb.Count() == 1)
            {
                // Uses the same lookup as the description function: the first argument must be
                // text naming an entry in Installed, otherwise nil.
                ObjectProfile op = rb.GetItemValue(0, LispDataType.Text) == null ? null : braraVia.SelraTix.ObjectProfiles.Installed[rb.GetItemValue(0, LispDataType.Text).ToString()];
                if (op != null) return op.Name;
            }
            return null;
        }

        [LispFunction("selratix_objprof_password")]
        public static string LispScObjprofPassword(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_password", rb);
            // With no arguments the current password from OVPassword.Get is returned.
            if (rb == null)
                return braraVia.SelraTix.OVPassword.Get();
            else
            {
                TypedValue[] args = rb.AsArray();
                // Exactly one argument is accepted: text sets that value, and nil sets an empty
                // string.
                if (args.Length == 1 && (args[0].TypeCode == (int)LispDataType.Text || args[0].TypeCode == (int)LispDataType.Nil))
                {
                    string pwd = args[0].TypeCode == (int)LispDataType.Text ? args[0].Value.ToString() : "";
                    // The value that was set is returned only when Set succeeds, otherwise nil;
                    // (selratix_objprof_password nil) therefore returns "" on success.
                    return (braraVia.SelraTix.OVPassword.Set(pwd) ? pwd : null);
                }
                else if (args.Length == 1 && args[0].TypeCode == (int)LispDataType.T_atom)
                    return braraVia.SelraTix.OVPassword.New();
            }
            return null;
        }

        // "akt-Objektprofil-Pfad"
        [LispFunction("selratix_objprof_previewpath")]
        public static string LispScObjprofPreviewPath(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_previewpath", rb);
            if (rb == null)
            {
                // Without a product data path, or without an active profile, the preview folder is
                // not looked up and nil is returned.
                if (string.IsNullOrEmpty(ScProduct.ScProductDataPath) || ObjectProfiles.ActiveProfile == null)
                    return null;
                else
                    return braraVia.SelraTix.ObjectProfiles.ActiveProfile.PreviewFolder;
            }
            else if (rb.Count() == 1 && ObjectProfiles.Installed.Count > 0)
            {
                ObjectProfile op = rb.GetItemValue(0, LispDataType.Text) == null ? null : braraVia.SelraTix.ObjectProfiles.Installed[rb.GetItemValue(0, LispDataType.Text).ToString()];
                if (op != null)
                    return op.PreviewFolder;
            }

            return null;
        }

        // "akt-Objektprofil-Eigenschaften"
        [LispFunction("selratix_objprof_props")]
        public static ResultBuffer LispScObjprofProperties(ResultBuffer rb)  //objekte und Datenobjekte
        {
            WriteLog("selratix_objprof_props", rb);
            ObjectProfile op = null;

            // With no arguments the active profile is described, and with one text argument the
            // installed profile with that key; more arguments, or a key that finds nothing, leave
            // op null and return nil.
            if (rb == null)
                op = ObjectProfiles.ActiveProfile;
            else if (rb.Count() == 1)
                op = rb.GetItemValue(0, LispDataType.Text) == null ? null : braraVia.SelraTix.ObjectProfiles.Installed[rb.GetItemValue(0, LispDataType.Text).ToString()];

            if (op != null)
            {
                // The result is a single list of nine dotted pairs with fixed keys from NAME
                // through WERT3, in the order added below, so LISP callers can look them up with
                // assoc.
                textTypedValue valList = new textTypedValue();
                valList.AddListBegin();
                valList.AddDottedPair("NAME", op.Name);
                valList.AddDottedPair("ID", op.ID);
                valList.AddDottedPair("DESC", op.Desc);
                valList.AddDottedPair("NUMBER", op.Number);
                valList.AddDottedPair("LEG1", op.Leg1);
                valList.AddDottedPair("LEG2", op.Leg2);
                valList.AddDottedPair("WERT1", op.Wert1);
                valList.AddDottedPair("WERT2", op.Wert2);
                valList.AddDottedPair("WERT3", op.Wert3);
                valList.AddListEnd();
                return valList.ToResultBuffer();
            }
            return null;
        }

        // "Objektprofilliste neu einlesen"
        [LispFunction("selratix_objprof_rebuildlist")]
        public static bool LispScObjprofRebuildList(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_rebuildlist", rb);
            if (rb == null)
            {
                // Rebuild runs only for a call with no arguments, and the function then returns T
                // without checking the outcome of the rebuild.
                braraVia.SelraTix.ObjectProfiles.Installed.Rebuild();
                return true;
            }
            return false;
        }

        // "Objektprofil wählen"
        [LispFunction("selratix_objprof_select")]
        public static string LispScObjprofSelect(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_select", rb);
            ObjectProfile oProfile = null;

            // With no arguments the active profile is passed to Select with false.
            if (rb == null)
                oProfile = ObjectProfiles.Select(ObjectProfiles.ActiveProfile, false);
            else
            {
                TypedValue[] tv = rb.AsArray();
                TypedValue tvID = tv[0];
                // A T first argument passes the active profile to Select with true.
                if (tvID.TypeCode == (int)LispDataType.T_atom)
                    oProfile = ObjectProfiles.Select(ObjectProfiles.ActiveProfile, true);
                else if (tvID.TypeCode == (int)LispDataType.Text)
                {
                    string sKey = tvID.Value.ToString();
                    bool bSelect = false;
                    // An optional second argument sets bSelect only when it is T, and a third
                    // argument makes the call return nil. For example, ("P2" T) looks up "P2" in
                    // Installed and passes it to Select with true.
                    if (tv.Length == 2)
                    {
                        tvID = tv[1];
                        if (tvID.TypeCode == (int)LispDataType.T_atom)
                            bSelect = true;
                    }
                    else if (tv.Length > 2) return null;
                    // The looked-up profile, which may be null if the key is not installed, is
                    // passed to Select, and Select's return value replaces it.
                    oProfile = ObjectProfiles.Installed[sKey];
                    oProfile = ObjectProfiles.Select(oProfile, bSelect);
                }
                else return null;
            }
            // The ID of the profile Select returned is given back, or nil when it returned none.
            return (oProfile == null ? null : oProfile.ID);
        }

        //liefert alle vordefinierten Objektprofile aus Modulverzeichnis
        [LispFunction("selratix_objprof_standardprofile")]
        public static object LispScObjprofStandard(ResultBuffer rb)
        {
            //* selratix_objprof_standardprofile
            //* liefert alle vordefinierten Objektprofile aus Modulverzeichnis
            if (rb == null)
            {
                // With no arguments every entry of StandardProfiles is returned as a (key . value)
                // dotted pair inside one list.
                textTypedValue valList = new textTypedValue();
                valList.AddListBegin();
                foreach (KeyValuePair<string, string> item in ObjectProfiles.StandardProfiles)
                {
                    valList.AddDottedPair(item.Key, item.Value);
                }
                valList.AddListEnd();
                return valList.ToResultBuffer();
            }
            else
            {
                TypedValue[] args = rb.AsArray();
                // A single text argument returns the value stored for that key; an unknown key or
                // any other argument shape returns nil.
                if (args.Length == 1 && args[0].TypeCode == (int)LispDataType.Text)
                {
                    string sKey = args[0].Value.ToString();
                    if (ObjectProfiles.StandardProfiles.ContainsKey(sKey))
                    {
                        return ObjectProfiles.StandardProfiles[sKey];
                    }
                }
            }

            return null;
        }

        #endregion

        #region LISP - braraVia_project

        /// <summary>
        /// Maps the six folder properties of a ProjectFolders object to the fixed keys Z_PFAD
        /// through M_PFAD as a list of dotted pairs. Both the project folders function and the tab
        /// page names function use it, so both return lists with the same keys.
        /// </summary>
        private static TypedValueCollection ProjectFolders(ProjectFolders oFolders)
        {
            TypedValueCollection valList = new TypedValueCollection();
            valList.AddListBegin();
            valList.AddDottedPair("Z_PFAD", oFolders.Zeichnungen);
            valList.AddDottedPair("R_PFAD", oFolders.Grundlagen);
            valList.AddDottedPair("S_PFAD", oFolders.Dokumentation);
            valList.AddDottedPair("T_PFAD", oFolders.Verfahren);
            valList.AddDottedPair("K_PFAD", oFolders.JPG_PDF);
            valList.AddDottedPair("M_PFAD", oFolders.Plot);
            valList.AddListEnd();
            return valList;
        }

        // "Name des aktuellen Projektes"
        [LispFunction("selratix_project_getactive")]
        public static string LispScProjectGetActive(ResultBuffer rb)
        {
            WriteLog("selratix_project_getactive", rb);

            // With no arguments, or with a single argument that is not text, the project name is
            // taken from the current drawing file.
            if (rb == null)
                return (Projects.ProjectName(Docs.CurrentFile));
            else if (rb.Count() == 1)
            {
                // A text argument is passed to Projects.ProjectName as the drawing path in place
                // of the current file.
                object oDrawing = rb.GetItemValue(0, LispDataType.Text);
                if (oDrawing == null)
                    return (Projects.ProjectName(Docs.CurrentFile));
                else
                    return (Projects.ProjectName(oDrawing.ToString()));
            }

            return null;
        }

        // "Liste der Projektnamen liefern, deren Projektordner gefunden werden"
        [LispFunction("selratix_projects_list")]
        public static ResultBuffer LispScProjectsList(ResultBuffer rb)
        {
            WriteLog("selratix_projects_list", rb);

            if (rb == null)
                return Projects.GetProjects().CreateResultBuffer();

            return null;
        }

        // "Alle Unterordner eines Projektordners vom aktuellen Projekt liefern"
        [LispFunction("selratix_project_folders")]
        public static ResultBuffer LispScProjectFolders(ResultBuffer rb)
        {
            WriteLog("selratix_project_folders", rb);

            // Only the first argument is examined for a project name; a non-text first argument
            // leaves sProject null.
            object oProject = rb.GetItemValue(0, LispDataType.Text);
            string sProject = (oProject == null ? null : oProject.ToString());

            // With exactly one non-text argument, such as (selratix_project_folders nil), the
            // folders of the current drawing's project are used.
            if (sProject == null && rb.Count() == 1)
            {
                braraVia.SelraTix.ProjectFolders oFolders = Projects.GetProjectFolders(Projects.ProjectName(Docs.CurrentFile));
                // If those folders come back empty, a ProjectFolders object built from the current
                // file path is used instead.
                if (oFolders.IsEmpty) oFolders = new braraVia.SelraTix.ProjectFolders(Docs.CurrentFile);
                return ProjectFolders(oFolders).ToResultBuffer();
            }
            else if (sProject == null)
                return ProjectFolders(Projects.GetProjectFolders(false)).ToResultBuffer();
            else
                return ProjectFolders(Projects.GetProjectFolders(sProject)).ToResultBuffer();
        }

        //Datenverzeichnispfad, zu übergebenem Pfad mit Feld - "Z_PFAD"
        [LispFunction("selratix_project_datafolder")]
        public static string LispScProjectDataFolder(ResultBuffer rb)
        {
            WriteLog("selratix_project_datafolder", rb);
            // The branch is picked by argument count, and any count above two falls through to
            // nil.
            switch (rb.Count())
            {
                case 0:
                    // Without arguments the data directory is derived from the current drawing
                    // file.
                    return Projects.GetDrawingDataDir(Docs.CurrentFile);

                case 1:
                    object oDrawingsPath = rb.GetItemValue(0, LispDataType.Text);
                    // A non-text single argument also falls back to the current drawing file.
                    return Projects.GetDrawingDataDir((oDrawingsPath == null ? Docs.CurrentFile : oDrawingsPath.ToString()));

                case 2:
                    object oDrawingsPath1 = rb.GetItemValue(0, LispDataType.Text);
                    object oZPath = rb.GetItemValue(1, LispDataType.Text);
                    // With two arguments, the second is passed as a folder key; a non-text second
                    // argument is passed as null.
                    return Projects.GetProjectFolderByDrawingFolder((oDrawingsPath1 == null ? Docs.CurrentFile : oDrawingsPath1.ToString()), (oZPath == null ? null : oZPath.ToString()));
            }

            return null;
        }

        // "Liste der Namen der Prokjetteigenschaften zurückgeben"
        [LispFunction("selratix_project_tabpagenames")]
        public static ResultBuffer LispScProjectTabPageNames(ResultBuffer rb)
        {
            WriteLog("selratix_project_tabpagenames", rb);

            // This returns the same keyed folder list as selratix_project_folders, with the
            // folders resolved using the flag true.
            if (rb == null)
                return ProjectFolders(Projects.GetProjectFolders(true)).ToResultBuffer();
            return null;
        }

        #endregion

        #region LISP - braraVia_product

        [LispFunction("selratix_product_caption")]
        public static void LispScProductCaption(ResultBuffer rb)
        {
            WriteLog("selratix_product_caption", rb);

            // The caption is set only for a call with no arguments. It is Version.Name and
            // Version.MainRelease joined by one space, and the function returns nothing to LISP.
            if (rb == null)
            {
                // Titelzeile setzen
                AcadApp.SetAcadCaption(braraVia.Properties.Version.Name + " " + braraVia.Properties.Version.MainRelease);
            }
        }

        // "Gibt Status Produktdaten auf Netzwerk zurück"
        [LispFunction("selratix_product_dataonnetwork")]
        public static bool LispScProductDataOnNetwork(ResultBuffer rb)
        {
            WriteLog("selratix_product_dataonnetwork", rb);

            TypedValue[] args = null;
            bool bDefaultPath;
            // The path argument is used only when exactly one argument is given and it is text; in
            // every other case the product data path is tested.
            if (rb != null && (args = rb.AsArray()).Length == 1)
                bDefaultPath = args[0].TypeCode != (int)LispDataType.Text;
            else
                bDefaultPath = true;

            string sUNC = bDefaultPath ? ScProduct.ScProductDataPath : args[0].Value.ToString();
            // A string longer than two characters that starts with two backslashes is taken as a
            // UNC path and counts as network without touching the file system.
            bool bNetwork = sUNC.Length > 2 && sUNC.Substring(0, 2) == @"\\"; // UNC path
            if (!bNetwork)
            {
                DirectoryInfo dir = new DirectoryInfo(sUNC);
                string sDrive = dir.Root.FullName;
                // For other paths, the DriveType that DriveInfo reports for the path decides the
                // result, so a drive letter mapped to a network share counts as network.
                bNetwork = new System.IO.DriveInfo(sUNC).DriveType == DriveType.Network;
            }

            return bNetwork;
        }

        // "Liefert aktuellen Pfad für Datenbank"
        [LispFunction("selratix_product_db")]
        public static string LispScProductDb(ResultBuffer rb)
        {
            WriteLog("selratix_product_db", rb);

            // The database path is returned only for a call with no arguments.
            if (rb == null)
                return ScProduct.ScProductDb;

            return null;
        }

        // "Liefert Pfad zur Hilfedatei"
        [LispFunction("selratix_product_help")]
        public static string LispScProductHelp(ResultBuffer rb)
        {
            WriteLog("selratix_product_help", rb);

            // The help file path is returned only for a call with no arguments.
            if (rb == null)
                return ScHelp.ScProductHelp;

            return null;
        }

        //"Welchen Registryeintrag auf Benutzerebene verwendet SelraTix?"
        [LispFunction("selratix_product_hkcu")]
        public static string LispScProductHKCU(ResultBuffer rb)
        {
            WriteLog("selratix_product_hkcu", rb);

            // Arguments are ignored; the product registry key is returned with the
            // HKEY_CURRENT_USER hive name and a backslash in front.
            return "HKEY_CURRENT_USER\\" + braraVia.SelraTix.ScProduct.ScProductReg;
        }

        //"Welchen Registryeintrag auf Rechnerebene verwendet SelraTix?"
        [LispFunction("selratix_product_hklm")]
        public static string LispScProductHKLM(ResultBuffer rb)
        {
            WriteLog("selratix_product_hklm", rb);

            // Same key as the HKCU function, but prefixed with the HKEY_LOCAL_MACHINE hive name.
            return "HKEY_LOCAL_MACHINE\\" + braraVia.SelraTix.ScProduct.ScProductReg;
        }

        // "Liefert Standardpfad oder Produktordner" 
        [LispFunction("selratix_product_inst")]
        public static string LispScProductInst(ResultBuffer rb)
        {
            // hier werden die auf dem Rechner liegenden Verzeichnispfade zurückgegeben...
            WriteLog("selratix_product_inst", rb);

            // The product path is the default; it is replaced only when exactly one text argument
            // is given.
            string sResult = ScProduct.ScProductPath;
            if (rb != null)
            {
                TypedValue[] args = rb.AsArray();
                if (args.Length == 1)
                {
                    TypedValue arg = args[0];
                    if (arg.TypeCode == (int)LispDataType.Text) //string
                        sResult = ScProduct.GetDir(arg.Value.ToString().ToUpper());
                    else return braraVia.SelraTix.ScProduct.ScProductPath;
                }
                else return ScProduct.ScProductPath;
            }

            return sResult;
        }

        // "Name des Produktes"
        [LispFunction("selratix_product_name")]
        public static string LispScProductName(ResultBuffer rb)
        {
            WriteLog("selratix_product_name", rb);

            // Arguments are ignored; the product name from Version is always returned.
            return braraVia.Properties.Version.Name;
        }

        // "Welchen Ordner in der Registry verwendet SelraTix?"
        [LispFunction("selratix_product_reg")]
        public static string LispScProductReg(ResultBuffer rb)
        {
            WriteLog("selratix_product_reg", rb);

            // Arguments are ignored and the registry key is returned without a hive prefix.
            return braraVia.SelraTix.ScProduct.ScProductReg;
        }

        // "Name der Releaseversion des Produktes"
        [LispFunction("selratix_product_rel")]
        public static string LispScProductRelease (ResultBuffer rb)
        {
            WriteLog("selratix_product_rel", rb);

            // Arguments are ignored; Version.MainRelease is returned.
            return braraVia.Properties.Version.MainRelease;
        }

        // "Bestimmt und/oder liefert akt. Username"
        [LispFunction("selratix_product_username")]
        public static string LispScUsername(ResultBuffer rb)
        {
            WriteLog("selratix_product_username", rb);
            // The environment user name is the fallback result when the argument is not usable
            // text.
            string currUser = System.Environment.UserName;
            if (rb == null)
                return ScProduct.ScUserName;

            TypedValue[] args = rb.AsArray();
            TypedValue arg = args[0];

            // Only text that is not blank after trimming is stored. For example, "  mm " saves and
            // returns "mm", while a number or blank text saves nothing and returns the Windows
            // user name.
            if (arg.TypeCode == (int)LispDataType.Text && arg.Value.ToString().Trim().Length > 0)
            {
                currUser = arg.Value.ToString().Trim();

                // in ScProduct.SetSettings ist dann auch Profil anlegen vorhanden
                ScProduct.SetUserSetting("ALLGEMEIN", "USERNAME", currUser);
            }

            return currUser;
        }

        //"Rückgabe der Produktversion"
        [LispFunction("selratix_product_version")]
        public static string LispScProductVersion(ResultBuffer rb)
        {
            WriteLog("selratix_product_version", rb);

            if (rb == null)
                return ScProduct.ScProductVersion;

            return null;
        }

        #endregion
        #region LISP - braraVia_signothek
        //"setze oder liefert den Wert für CallSignothekAtStart - Aufruf der Signothek beim Start von SelraTix"
        [LispFunction("selratix_signothek_callatstart")]
        public static bool LispScSignothekCallAtStart(ResultBuffer rb)
        {
            WriteLog("selratix_signothek_callatstart", rb);

            bool sTF = false;
            if (rb == null)
            {
                // Reading: the flag is true only when the stored value's string form is exactly
                // "1"; a missing value or anything else gives false.
                object oTest = braraVia.SelraTix.ScProduct.ScSubKeyValueGet("Extras", "CallSignothekAtStart");
                if (oTest != null)
                {
                    if (oTest.ToString() == "1")
                        sTF = true;
                }
            }
            else
            {
                string sSetTF = "0";
                TypedValue[] args = rb.AsArray();
                TypedValue arg = args[0];

                // This first test stands apart from the if/else chain below; since a T argument
                // matches none of the later type codes, the "1" it sets survives the chain.
                if (arg.TypeCode == (int)LispDataType.T_atom)
                    sSetTF = "1";

                if (arg.TypeCode == (int)LispDataType.Nil)
                    sSetTF = "0";

                else if (arg.TypeCode == (int)LispDataType.Text && arg.Value.ToString() == "1")
                    sSetTF = "1";
                else if (arg.TypeCode == (int)LispDataType.Text && arg.Value.ToString() == "0")
                    sSetTF = "0";

                else if (arg.TypeCode == (int)LispDataType.Int16 && Convert.ToInt16(arg.Value) == 1)
                    sSetTF = "1";
                else if (arg.TypeCode == (int)LispDataType.Int16 && Convert.ToInt16(arg.Value) == 0)
                    sSetTF = "0";

                if (sSetTF == "1")
                    sTF = true;
                else
                    sTF = false;

                //speichern in Registry z.B \HKEY_CURRENT_USER\Software\SELRATIX\BRX21\Extras
                braraVia.SelraTix.ScProduct.ScSubKeyValueSet("Extras", "CallSignothekAtStart", sSetTF);
            }
            return sTF;
        }
        #endregion

        #region LISP - Autocad Survey

        [LispFunction("autocad_survey_getcrs")]
        public static object LispAcSurveyGetCrs(ResultBuffer rb)
        {
            WriteLog("autocad_survey_getcrs", rb);

            if (rb == null)
            {
                string crs = null, desc = null;
                // GetCrs fills crs and desc through ref parameters and reports success; on failure
                // nil is returned.
                if (AutoCAD.CoordinateSystem.GetCrs(Docs.CurrentDb, ref crs, ref desc))
                {
                    // The original rb is null here, so the variable is reused for the result. Each
                    // string is added only when non-empty, in the order crs then desc, so the list
                    // may hold two, one or no items.
                    rb = new ResultBuffer();
                    if (!string.IsNullOrEmpty(crs))
                        rb.Add(new TypedValue((int)LispDataType.Text, crs));
                    if (!string.IsNullOrEmpty(desc))
                        rb.Add(new TypedValue((int)LispDataType.Text, desc));
                    return rb;
                }

            }
            return null;
        }

        [LispFunction("autocad_survey_getsrs")]
        public static object LispAcSurveyGetSrs(ResultBuffer rb)
        {
            WriteLog("autocad_survey_getsrs", rb);
            if (rb == null)
            {
                string crs = null, desc = null;
                if (!AutoCAD.CoordinateSystem.GetCrs(Docs.CurrentDb, ref crs, ref desc))
                    return null;
                // A non-empty description is used directly as the EPSG code in the returned
                // srsName attribute text, and the database is not queried.
                if (!string.IsNullOrEmpty(desc))
                    return "srsName=\"EPSG:" + desc + "\"";
                if (!string.IsNullOrEmpty(crs))
                {
                    // The CRS code is split at '.', '/', '-' and '_', joined with '%', and wrapped
                    // in '%', and single quotes are doubled for the SQL literal. For example,
                    // "UTM-32N" becomes "%UTM%32N%".
                    var escaped = ("%" + string.Join("%", crs.Split('.', '/', '-', '_')) + "%").Replace("'", "''");
                    var msg = "";
                    // The pattern is matched with LIKE against both the desc and code columns of
                    // qry_crs in CRS.db inside the ScProductDb folder, and only the srs column is
                    // selected.
                    var dt = SQLite.Select(Path.Combine(ScProduct.ScProductDb, "CRS.db"), "select srs from qry_crs where desc like '" + escaped + "' or code like '" + escaped + "'", ref msg);
                    if (dt != null)
                        if (dt.Rows.Count > 0)
                        {
                            // Only the first row's first column is used when several rows match;
                            // no rows, a null table or a null cell give nil.
                            var item = dt.Rows[0][0];
                            if (item != null)
                                return item.ToString();
                        }
                }
            }
            return null;
        }
        #endregion
        #region LISP - SelraTix Survey

        [LispFunction("selratix_survey_importpoints")]
        public static void LispScSurveyImportPoints(ResultBuffer rb)
        {
            WriteLog("selratix_survey_importpoints", rb);
            if (rb == null)
            {
                // The executable is looked up in the directory that GetDir returns for "BIN", and
                // nothing happens if the file does not exist.
                var exe = Path.Combine(ScProduct.GetDir("BIN"), "EG_Imppoints.exe");
                if (File.Exists(exe))
                {
                    // Process.Start returns without waiting for the tool to exit, so WindowToTop
                    // is called right after the launch.
                    System.Diagnostics.Process.Start(exe);
                    Windows.WindowToTop("Punktimport");
                }
            }
        }

        #endregion
    }
}
