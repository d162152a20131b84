using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System.Data;
using braraVia.AutoCAD;
using braraVia.ADO;
using braraVia.Common;
using braraVia.Forms;
using braraVia.SelraTix;
using Convert = System.Convert;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        /// <summary>
        /// Selection of objects.
        /// </summary>
        /// <param name="rb">no arguments will be ignored, 1 string argument type object list.</param>
        /// <returns>2 strings as dotted pair for selected object (layerName, dataKey) or NIL</returns>
        [LispFunction("selratix_objmanager_select")]
        public static ResultBuffer LispScObjManagerSelect(ResultBuffer rb)
        {
            ScFunctions.WriteLog("selratix_objmanager_select", rb);

            string activeProfileId = null, dataKey = null;
            // No list selects in the active profile with no data key; one string is a data key in
            // the active profile; two strings are profile id and data key. Any other count leaves
            // the profile id null, and NIL is returned.
            string[] sa = rb.GetStrings(0);
            if(sa == null)
                activeProfileId = ObjectProfiles.ActiveProfileID;
            else if(sa.Length == 1)
            {
                activeProfileId = ObjectProfiles.ActiveProfileID;
                dataKey = sa[0];
            }
            else if(sa.Length == 2)
            {
                activeProfileId = sa[0];
                dataKey = sa[1];
            }

            if(activeProfileId != null)
            {
                string[] objSelected = ObjectManager.SelectObject(activeProfileId, dataKey, GeometryType.ALL).ToArray();
                // Only a result of exactly two strings (layer name, data key) becomes a dotted
                // pair; any other count, including an empty result after a cancelled selection,
                // gives NIL.
                if(objSelected.Length == 2)
                {
                    var t = new TypedValueCollection();
                    t.AddDottedPair(objSelected[0], objSelected[1]);
                    return t.ToResultBuffer();
                }
                else
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Return data record template.
        /// </summary>
        /// <param name="rb">NIL, no arguments</param>
        /// <returns>List of dotted pairs of fieldname / fieldvalue of the data templet.</returns>
        [LispFunction("selratix_objmanager_template")]
        public static ResultBuffer LispScObjManagerTemplate(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_template", rb);
            // ProtocolInit runs before the argument check, so it is called even when arguments
            // make the function return NIL; ProtocolPrint runs only on the no-argument path.
            ProtocolInit();
            if(rb == null)
            {
                var dr = ObjectManager.GetTemplate();
                ProtocolPrint(rb);
                // An empty template gives NIL rather than an empty list.
                return (dr != null && dr.Count > 0) ? dr.CreateResultBuffer() : null;
            }
            return null;
        }

        /// <summary>
        /// Vacuum ScObjectManager database.
        /// </summary>
        /// <param name="rb">NIL, no arguments.</param>
        /// <returns>T or NIL.</returns>
        [LispFunction("selratix_objmanager_vacuum")]
        public static bool LispScObjManagerVacuum(ResultBuffer rb)
        {
            bool ret = false;
            if(rb == null)
            {
                // The message from Vacuum is not used; T is returned only when ShowError returns
                // true for the database.
                SQLite.Vacuum(ObjectManager.Database, out string s);
                if(ShowError("selratix_objmanager_vacuum", ObjectManager.Database))
                    return true;
            }
            return ret;
        }

        /// <summary>
        /// Get/set active profile - overview level.
        /// </summary>
        /// <param name="rb">(string) profile ID</param>
        /// <returns>Current profile ID</returns>
        [LispFunction("selratix_objprof_currentid")]
        public static string LispScObjprofCurrentId(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_currentid", rb);
            object id;
            if(rb == null)
            {
                return ObjectProfiles.ActiveProfileID;
            }
            else
            {
                // The profile is switched only for one non-empty text argument naming an existing
                // profile, and Activate runs only when the id differs from the active one. Any
                // other argument returns NIL, not the current id.
                if(rb.Count() == 1 && (id = rb.GetItemValue(0, LispDataType.Text)) != null && id.ToString() != "" && ObjectProfiles.Exists(id.ToString()))
                {
                    if(ObjectProfiles.ActiveProfileID != id.ToString())
                        ObjectProfiles.Activate(id.ToString());

                    return ObjectProfiles.ActiveProfileID;
                }
            }
            return null;
        }

        /// <summary>
        /// Get/set profile description - overview level.
        /// </summary>
        /// <param name="rb">(string) profile id.</param>
        /// <returns>Profile description.</returns>
        [LispFunction("selratix_objprof_desc")]
        public static string LispScObjprofDesc(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_desc", rb);
            ObjectProfile op;
            if(rb == null)
            {
                return ObjectProfiles.ActiveProfile.Desc;
            }
            else if(rb.Count() == 1)
            {
                op = rb.GetItemValue(0, LispDataType.Text) == null ? null : ObjectProfiles.Installed[rb.GetItemValue(0, LispDataType.Text).ToString()];
                // An id that is not installed yields null from the indexer and NIL here.
                return op != null ? op.Desc : null;
            }
            return null;
        }

        /// <summary>
        /// Returns profile existence indicator.
        /// </summary>
        /// <param name="rb">profile id</param>
        /// <returns>T or NIL</returns>
        [LispFunction("selratix_objprof_exists")]
        public static bool LispScObjprofExist(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_exists", rb);
            object id = rb.GetItemValue(0, LispDataType.Text);
            // More than one argument gives NIL even when the first names an existing profile.
            return rb.Count() == 1 && id != null && ObjectProfiles.Exists((string)id);
        }

        /// <summary>
        /// Return field name information about active profile.
        /// </summary>
        /// <param name="rb">NIL(no argument)</param>
        /// <returns>List of dotted pairs</returns>
        [LispFunction("selratix_objprof_fieldlist")]
        public static ResultBuffer LispScObjprofFieldList(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_fieldlist", rb);
            ProtocolInit();
            if(rb == null)
            {
                ResultBuffer ret = ObjectManager.FieldInfo().CreateResultBuffer();
                ProtocolPrint(rb);
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Return field names for active profile.
        /// </summary>
        /// <param name="rb">NIL</param>
        /// <returns>List of field names</returns>
        [LispFunction("selratix_objprof_fieldnames")]
        public static ResultBuffer LispScObjprofFieldNames(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_fieldnames", rb);
            return rb == null ? ObjectProfiles.FieldNames.CreateResultBuffer() : null;
        }

        /// <summary>
        /// Provides profile information - overview level.
        /// </summary>
        /// <param name="rb">List of profile ids or NIL</param>
        /// <returns>Full info as multiple lists for each profiles or list as dotted pairs (id, name, desc) for each profile listed in ProfilesInstalled.ini.</returns>
        [LispFunction("selratix_objprof_list")]
        public static ResultBuffer LispScObjprofList(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_list", rb);
            string[] names = null;
            TypedValueCollection t;

            if(rb == null)
            {
                t = new TypedValueCollection();
                t.AddListBegin();
                // SortByName is called on the shared installed list and its result is not used, so
                // any reordering applies to that list for later callers too.
                ObjectProfiles.Installed.SortByName();
                foreach(var op in ObjectProfiles.Installed)
                    t.AddDottedPair(op.ID, op.Name);
                t.AddListEnd();
                return t.ToResultBuffer();
            }
            else if((names = rb.GetStrings(0)) != null)
                return ObjectProfiles.Installed.GetRecordsets(names.Where(sItem => !string.IsNullOrEmpty(sItem))).CreateResultBuffer();

            return null;
        }

        /// <summary>
        /// Call login process of an profile.
        /// </summary>
        /// <param name="rb"></param>
        /// <returns>True if success</returns>
        [LispFunction("selratix_objprof_login")]
        public static bool LispScObjProfLogin(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_login", rb);
            // Any argument returns NIL without starting the login.
            return rb == null ? OVPassword.Login() : false;
        }

        /// <summary>
        /// Get/set profile name - overview level.
        /// </summary>
        /// <param name="rb">profile id</param>
        /// <returns>Profile name</returns>
        [LispFunction("selratix_objprof_name")]
        public static string LispScObjprofName(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_name", rb);
            ObjectProfile op;
            if(rb == null)
            {
                return ObjectProfiles.ActiveProfileName;
            }
            else if(rb.Count() == 1)
            {
                op = rb.GetItemValue(0, LispDataType.Text) == null ? null : ObjectProfiles.Installed[rb.GetItemValue(0, LispDataType.Text).ToString()];
                return op != null ? op.Name : null;
            }
            return null;
        }

        /// <summary>
        /// Get/Set profile password - do not use in lsp-files!
        /// </summary>
        /// <param name="rb">Profile password or NIL or T (opens new dialog to define a password)</param>
        /// <returns></returns>
        [LispFunction("selratix_objprof_password")]
        public static string LispScObjprofPassword(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_password", rb);
            if(rb == null)
                return OVPassword.Get();
            else
            {
                TypedValue[] tva = rb.AsArray();
                // Exactly one argument, either text or NIL. NIL is passed to Set as an empty
                // string, so on success the function returns "" rather than NIL.
                if(tva.Length == 1 && (tva[0].TypeCode == (short)LispDataType.Text || tva[0].TypeCode == (short)LispDataType.Nil)) //text oder nil
                {
                    string newpw = tva[0].TypeCode == (short)LispDataType.Text ? tva[0].Value.ToString() : "";
                    return OVPassword.Set(newpw) ? newpw : null;
                }
                else if(tva.Length == 1 && tva[0].TypeCode == (short)LispDataType.T) //T
                    return OVPassword.New();
            }
            return null;
        }

        /// <summary>
        /// Get/set over all preview path of an profile - overview level.
        /// </summary>
        /// <param name="rb">profile id</param>
        /// <returns>Full path for profile related preview sketches.</returns>
        [LispFunction("selratix_objprof_previewpath")]
        public static string LispScObjprofPreviewPath(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_previewpath", rb);
            if(rb == null)
            {
                // NIL when the product data path is empty or no profile is active.
                return string.IsNullOrEmpty(ScProduct.ScProductDataPath) || ObjectProfiles.ActiveProfile==null ? null : ObjectProfiles.ActiveProfile.PreviewFolder;
            }
            else if(rb.Count() == 1 && ObjectProfiles.Installed.Count > 0)
            {
                ObjectProfile op = rb.GetItemValue(0, LispDataType.Text) == null ? null : ObjectProfiles.Installed[rb.GetItemValue(0, LispDataType.Text).ToString()];
                return op != null ? op.PreviewFolder : null;
            }
            return null;
        }

        /// <summary>
        /// Get/set selected profile properties - overview level.
        /// </summary>
        /// <param name="rb">NIL or profile id</param>
        /// <returns>Informations of the selected profile as dotted pairs.</returns>
        [LispFunction("selratix_objprof_props")]
        public static ResultBuffer LispScObjprofProperties(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_props", rb);
            ObjectProfile op = null;
            if(rb == null)
                op = ObjectProfiles.ActiveProfile;
            else if(rb.Count() == 1)
                op = rb.GetItemValue(0, LispDataType.Text) == null ? null : ObjectProfiles.Installed[rb.GetItemValue(0, LispDataType.Text).ToString()];
            // An unknown id, no active profile or more than one argument all lead to NIL here.
            if(op != null)
            {
                TypedValueCollection tvc = new TypedValueCollection();
                // The key names are fixed strings that Lisp callers look up with assoc, so
                // renaming one changes the result for those callers.
                tvc.AddListBegin();
                tvc.AddDottedPair("NAME", op.Name);
                tvc.AddDottedPair("ID", op.ID);
                tvc.AddDottedPair("DESC", op.Desc);
                tvc.AddDottedPair("NUMBER", op.Number);
                tvc.AddDottedPair("LEG1", op.Leg1);
                tvc.AddDottedPair("LEG2", op.Leg2);
                tvc.AddDottedPair("WERT1", op.Wert1);
                tvc.AddDottedPair("WERT2", op.Wert2);
                tvc.AddDottedPair("WERT3", op.Wert3);
                tvc.AddListEnd();
                return tvc.ToResultBuffer();
            }
            else
                return null;
        }

        /// <summary>
        /// Rebuild the list of installed profiles.
        /// </summary>
        /// <param name="rb">NIL</param>
        /// <returns>T or NIL</returns>
        [LispFunction("selratix_objprof_rebuildlist")]
        public static bool LispScObjprofRebuildList(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_rebuildlist", rb);
            if(rb == null)
            {
                // T is returned once Rebuild returns; there is no other result.
                ObjectProfiles.Installed.Rebuild();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Select profile - overview level.
        /// </summary>
        /// <param name="rb">profile id</param>
        /// <returns>profile id</returns>
        [LispFunction("selratix_objprof_select")]
        public static string LispScObjprofSelect(ResultBuffer rb)
        {
            WriteLog("selratix_objprof_select", rb);
            ObjectProfile op = null;
            // Without arguments the selection starts from the active profile with update off; a
            // lone T starts from the active profile with update on.
            if(rb == null)
                op = ObjectProfiles.Select(ObjectProfiles.ActiveProfile, false);
            else
            {
                TypedValue[] tva = rb.AsArray();
                var tv = tva[0];
                if(tv.TypeCode == (short)LispDataType.T)
                    op = ObjectProfiles.Select(ObjectProfiles.ActiveProfile, true);
                else if(tv.TypeCode == (short)LispDataType.Text)
                {
                    var vId = tv.Value.ToString();
                    bool update = false;
                    // An optional second argument of T sets the update flag; any other second
                    // value leaves it false, and more than two arguments return NIL.
                    if(tva.Length == 2)
                    {
                        tv = tva[1];
                        if(tv.TypeCode == (short)LispDataType.T) update = true;
                    }
                    else if (tva.Length > 2) return null;
                    // An unknown id yields null from the indexer, and that null is still passed on
                    // to Select.
                    op = ObjectProfiles.Installed[vId];
                    op = ObjectProfiles.Select(op, update);
                }
                else
                    return null;
            }
            // The id of the profile Select returned, or NIL if it returned none.
            return op == null ? null : op.ID;
        }

        /// <summary>
        /// Present standard profile list
        /// </summary>
        /// <param name="rb">key or NIL</param>
        /// <returns>see param rb</returns>
        [LispFunction("selratix_objprof_standardprofile")]
        public static object LispScObjprofStandard(ResultBuffer rb)
        {
            if(rb == null)
            {
                TypedValueCollection tvc = new TypedValueCollection();
                tvc.AddListBegin();
                foreach(var stdp in ObjectProfiles.StandardProfiles)
                    tvc.AddDottedPair(stdp.Key, stdp.Value);
                tvc.AddListEnd();
                return tvc.ToResultBuffer();
            }
            else
            {
                var tva = rb.AsArray();
                // One text key returns its value, and a key not in StandardProfiles returns NIL.
                // Without arguments all entries are listed as (key . value) pairs.
                if(tva.Length == 1 && tva[0].TypeCode == (short)LispDataType.Text)
                {
                    var key = tva[0].Value.ToString();
                    if(ObjectProfiles.StandardProfiles.ContainsKey(key))
                        return ObjectProfiles.StandardProfiles[key];
                }
                return null;
            }
        }

        /// <summary>
        /// Convert project folder object to result buffer.
        /// </summary>
        /// <param name="oFolders">Object containing folder paths data</param>
        /// <returns>List(as dotted pair)</returns>
        private static TypedValueCollection ProjectFolders(ProjectFolders oFolders)
        {
            TypedValueCollection tvc = new TypedValueCollection();
            // The *_PFAD keys are the names Lisp callers use to pick a folder from the list.
            tvc.AddListBegin();
            tvc.AddDottedPair("Z_PFAD", oFolders.Zeichnungen);
            tvc.AddDottedPair("R_PFAD", oFolders.Grundlagen);
            tvc.AddDottedPair("S_PFAD", oFolders.Dokumentation);
            tvc.AddDottedPair("T_PFAD", oFolders.Verfahren);
            tvc.AddDottedPair("K_PFAD", oFolders.JPG_PDF);
            tvc.AddDottedPair("M_PFAD", oFolders.Plot);
            tvc.AddListEnd();
            return tvc;
        }

        /// <summary>
        /// Get active project name.
        /// </summary>
        /// <param name="rb">Full dwg.path or NIL(no args.)</param>
        /// <returns>Project name</returns>
        [LispFunction("selratix_project_getactive")]
        public static string LispScProjectGetActive(ResultBuffer rb)
        {
            WriteLog("selratix_project_getactive", rb);
            if(rb == null)
                return Projects.ProjectName(Docs.CurrentFile);
            else if(rb.Count() == 1)
            {
                var v = rb.GetItemValue(0, LispDataType.Text);
                // A NIL argument falls back to the current drawing, the same as calling without
                // arguments.
                if(v == null)
                    return Projects.ProjectName(Docs.CurrentFile);
                else
                    return Projects.ProjectName(v.ToString());
            }
            return null;
        }

        /// <summary>
        /// Get all projects.
        /// </summary>
        /// <param name="rb">NIL(no args.)</param>
        /// <returns>List of projects</returns>
        [LispFunction("selratix_projects_list")]
        public static ResultBuffer LispScProjectsList(ResultBuffer rb)
        {
            WriteLog("selratix_projects_list", rb);
            return rb == null ? Projects.GetProjects().CreateResultBuffer() : null;
        }

        /// <summary>
        /// Get/set projects folders.
        /// </summary>
        /// <param name="rb">segment key</param>
        /// <returns>Folders/ a single folder</returns>
        [LispFunction("selratix_project_folders")]
        public static ResultBuffer LispScProjectFolders(ResultBuffer rb)
        {
            WriteLog("selratix_project_folders", rb);
            var v = rb.GetItemValue(0, LispDataType.Text);
            string name = v == null ? null : v.ToString();
            // A single argument that is not text, such as NIL, uses the project of the current
            // drawing. If that project has no folders, they are derived from the drawing file path
            // instead.
            if(name == null && rb.Count() == 1)//dwg-path
            {
                ProjectFolders po = Projects.GetProjectFolders(Projects.ProjectName(Docs.CurrentFile));
                if(po.IsEmpty)
                    po = new ProjectFolders(Docs.CurrentFile);
                return ProjectFolders(po).ToResultBuffer();
            }
            else if(name == null)
                return ProjectFolders(Projects.GetProjectFolders(false)).ToResultBuffer();
            else
                return ProjectFolders(Projects.GetProjectFolders(name)).ToResultBuffer();
        }

        /// <summary>
        /// Get project data folder information.
        /// </summary>
        /// <param name="rb">
        /// NIL       - uses current dwg-path and project name<para/>
        /// dwg-path  - uses dwg path and project name<para/>
        /// dwg-path, projectname</param>
        /// <returns>Selected folder name</returns>
        [LispFunction("selratix_project_datafolder")]
        public static string LispScProjectDataFolder(ResultBuffer rb)
        {
            WriteLog("selratix_project_datafolder", rb);

            // The dispatch goes by argument count; three or more arguments return NIL.
            switch(rb.Count())
            {
                case 0: return Projects.GetDrawingDataDir(Docs.CurrentFile);
                case 1:
                    var dwgFolder = rb.GetItemValue(0, LispDataType.Text);
                    return Projects.GetDrawingDataDir(dwgFolder == null ? Docs.CurrentFile : dwgFolder.ToString());
                case 2:
                    // In the two-argument form the first argument is read as the project name,
                    // falling back to the current drawing file when it is NIL, and the second as
                    // the drawing folder.
                    var projectName = rb.GetItemValue(0, LispDataType.Text);
                    var dwgFolder1 = rb.GetItemValue(1, LispDataType.Text);
                    return Projects.GetProjectFolderByDrawingFolder(projectName == null ? Docs.CurrentFile : projectName.ToString(), dwgFolder1 == null ? null : dwgFolder1.ToString());
            }
            return null;
        }

        /// <summary>
        /// Get all project folders with folder name.
        /// </summary>
        /// <param name="rb">NIL</param>
        /// <returns>List (as dotted pair) of all folders with their folder name</returns>
        [LispFunction("selratix_project_tabpagenames")]
        public static ResultBuffer LispScProjectTabPageNames(ResultBuffer rb)
        {
            WriteLog("selratix_project_tabpagenames", rb);
            return rb == null ? ProjectFolders(Projects.GetProjectFolders(true)).ToResultBuffer() : null;
        }

        /// <summary>
        /// Call function to set Autocad caption.
        /// </summary>
        /// <param name="rb">NIL</param>
        [LispFunction("selratix_product_caption")]
        public static void LispScProductCaption(ResultBuffer rb)
        {
            WriteLog("selratix_product_caption", rb);
            if(rb == null)
                AcadApp.SetAcadCaption(braraVia.Properties.Version.Name + " " + braraVia.Properties.Version.MainRelease);
        }

        /// <summary>
        /// Check if data are stored in network folder. (Assumption: data connection based on UNC exists, only applied before login, sets also username if not already set)
        /// </summary>
        /// <param name="rb">NIL or folder name</param>
        /// <returns>T or NIL</returns>
        [LispFunction("selratix_product_dataonnetwork")]
        public static bool LispScProductDataOnNetwork(ResultBuffer rb)
        {
            WriteLog("selratix_product_dataonnetwork", rb);
            TypedValue[] tva;
            string path;
            // No argument, more than one argument or a non-text argument all fall back to the
            // product data path.
            if(rb == null || (tva = rb.AsArray()).Length != 1 || tva[0].TypeCode != (short)LispDataType.Text)
                path = ScProduct.ScProductDataPath;
            else
                path = tva[0].Value.ToString();
            // A path starting with two backslashes is taken as UNC and counts as network without
            // asking the drive. The length check means a bare "\\\\" does not count.
            bool isOnNetwork = path.Length > 2 && path.Substring(0, 2) == "\\\\";
            if(!isOnNetwork)
            {
                var dir = new DirectoryInfo(path);
                var root = dir.Root.FullName;
                // Mapped drive letters are detected through the drive type of the path's root; UNC
                // paths are settled before this point.
                var drive = new DriveInfo(path);
                isOnNetwork = drive.DriveType == DriveType.Network;
            }
            return isOnNetwork;
        }

        /// <summary>
        /// Get path to product database.
        /// </summary>
        /// <param name="rb">NIL</param>
        /// <returns></returns>
        [LispFunction("selratix_product_db")]
        public static string LispScProductDb(ResultBuffer rb)
        {
            WriteLog("selratix_product_db", rb);
            return rb == null ? ScProduct.ScProductDb : null;
        }

        /// <summary>
        /// Call help function of product.
        /// </summary>
        /// <param name="rb">NIL or string (isn't implemented yet!)</param>
        ///<returns>path to help file</returns>
        [LispFunction("selratix_product_help")]
        public static string LispScProductHelp(ResultBuffer rb)
        {
            WriteLog("selratix_product_help", rb);
            return rb == null ? ScHelp.ScProductHelp : null;
        }

        /// <summary>
        /// Get registry path under HKEY_CURRENT_USER
        /// </summary>
        /// <param name="rb"></param>
        /// <returns></returns>
        [LispFunction("selratix_product_hkcu")]
        public static string LispScProductHKCU(ResultBuffer rb)
        {
            WriteLog("selratix_product_hkcu", rb);
            // Arguments are ignored; selratix_product_hklm uses the same registry path under the
            // other hive.
            return "HKEY_CURRENT_USER\\" + ScProduct.ScProductReg;
        }

        /// <summary>
        /// Get registry path under HKEY_LOCAL_MACHINE
        /// </summary>
        /// <param name="rb"></param>
        /// <returns></returns>
        [LispFunction("selratix_product_hklm")]
        public static string LispScProductHKLM(ResultBuffer rb)
        {
            WriteLog("selratix_product_hklm", rb);
            return "HKEY_LOCAL_MACHINE\\" + ScProduct.ScProductReg;
        }

        /// <summary>
        /// Get/set/clear install path.
        /// </summary>
        /// <param name="rb"> NIL or nothing for set/clear</param>
        /// <returns>Product installation path</returns>
        [LispFunction("selratix_product_inst")]
        public static string LispScProductInst(ResultBuffer rb)
        {
            WriteLog("selratix_product_inst", rb);
            string path = ScProduct.ScProductPath;
            if(rb != null)
            {
                var tva = rb.AsArray();
                if(tva.Length == 1)
                {
                    var tv = tva[0];
                    if(tv.TypeCode == (short)LispDataType.Text)
                        path = ScProduct.GetDir(((string)tv.Value).ToUpper());
                    else
                        return ScProduct.ScProductPath;
                }
                else
                    return ScProduct.ScProductPath;
            }
            return path;
        }

        /// <summary>
        /// Get product name.
        /// </summary>
        /// <param name="rb">NIL</param>
        /// <returns>Name of product (must match the product registry key)</returns>
        [LispFunction("selratix_product_name")]
        public static string LispScProductName(ResultBuffer rb)
        {
            WriteLog("selratix_product_name", rb);
            return braraVia.Properties.Version.Name;
        }

        /// <summary>
        /// Get registry name of the product.
        /// </summary>
        /// <param name="rb"></param>
        /// <returns></returns>
        [LispFunction("selratix_product_reg")]
        public static string LispScProductReg(ResultBuffer rb)
        {
            WriteLog("selratix_product_reg", rb);
            return ScProduct.ScProductReg;
        }

        /// <summary>
        /// Get running product version.
        /// </summary>
        /// <param name="rb"></param>
        /// <returns>Version number/letter</returns>
        [LispFunction("selratix_product_rel")]
        public static string LispScProductRelease(ResultBuffer rb)
        {
            WriteLog("selratix_product_rel", rb);
            return braraVia.Properties.Version.MainRelease;
        }

        /// <summary>
        /// Get/set user name.
        /// </summary>
        /// <param name="rb">name or NIL</param>
        /// <returns>User name</returns>
        [LispFunction("selratix_product_username")]
        public static string LispScUsername(ResultBuffer rb)
        {
            WriteLog("selratix_product_username", rb);
            // This default is returned when the argument is not non-blank text, and it is not
            // stored in that case. Without arguments the stored ScUserName is returned instead.
            string username = Environment.UserName;
            if (rb == null)
                return ScProduct.ScUserName;
            else
            {
                var tva = rb.AsArray();
                var tv = tva[0];
                if(tv.TypeCode == (short)LispDataType.Text && ((string)tv.Value).Trim().Length > 0)
                {
                    // Surrounding blanks are trimmed before storing, so "  Meier " is saved and
                    // returned as "Meier".
                    username = ((string)tv.Value).Trim();
                    ScProduct.SetUserSetting("ALLGEMEIN", "USERNAME", username);
                }
                return username;
            }
        }

        /// <summary>
        /// Get full product version number.
        /// </summary>
        /// <param name="rb"></param>
        /// <returns></returns>
        [LispFunction("selratix_product_version")]
        public static string LispScProductVersion(ResultBuffer rb)
        {
            WriteLog("selratix_product_version", rb);
            return rb == null ? ScProduct.ScProductVersion : null;
        }

        /// <summary>
        /// Get/set signoteketsstart setting.
        /// </summary>
        /// <param name="rb">T, 1 or NIL</param>
        /// <returns>T or 1 if activated.</returns>
        [LispFunction("selratix_signothek_callatstart")]
        public static bool LispScSignothekCallAtStart(ResultBuffer rb)
        {
            WriteLog("selratix_signothek_callatstart", rb);
            bool ret = false;
            if(rb == null)
            {
                object o = ScProduct.ScSubKeyValueGet("Extras", "CallSignothekAtStart");
                // Only a stored value whose text is exactly "1" counts as active; a missing value
                // or any other text reads as NIL.
                if(o != null && o.ToString() == "1")
                    ret = true;
            }
            else
            {
                // Every call with an argument writes the setting. T, text "1" and integer 1 store
                // "1"; NIL, text "0", integer 0 and any other value store "0", so an unrecognised
                // argument switches the start-up call off.
                string newActive = "0";
                var tva = rb.AsArray();
                var tv = tva[0];
                // This check is a separate if, not part of the chain below, but none of the later
                // branches match T, so a T argument keeps "1".
                if(tv.TypeCode == (short)LispDataType.T) newActive = "1";
                if(tv.TypeCode == (short)LispDataType.Nil) newActive = "0";
                else if(tv.TypeCode == (short)LispDataType.Text && tv.Value.ToString() == "1") newActive = "1";
                else if(tv.TypeCode == (short)LispDataType.Text && tv.Value.ToString() == "0") newActive = "0";
                else if(tv.TypeCode == (short)LispDataType.Integer && Convert.ToInt16(tv.Value) == 1) newActive = "1";
                else if(tv.TypeCode == (short)LispDataType.Integer && Convert.ToInt16(tv.Value) == 0) newActive = "0";
                // The return value follows what was written, so (selratix_signothek_callatstart
                // "1") returns T and (selratix_signothek_callatstart 5) returns NIL.
                if(newActive == "1") ret = true; else ret = false;
                ScProduct.ScSubKeyValueSet("Extras", "CallSignothekAtStart", newActive);
            }
            return ret;
        }
    }
}
