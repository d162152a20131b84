/*
 * Connects BricsCAD to the XPlanGML features: on load it prints a message, and it exposes typed
 * commands and a set of LISP functions that read their arguments from a ResultBuffer. Missing
 * arguments mostly fall back to the version and plan type in the drawing's Settings. The functions
 * then call the schema, entity, text, GML and dialog classes, and turn the result into a
 * ResultBuffer, a string, a number or null. Each LISP function first logs its name and raw
 * arguments through WriteLog. The profile/code lookups share GetInformationFromInput and
 * GetDataFromObject, which prompt for an object when only a version or plan type is given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using braraVia.ADO;
using braraVia.AutoCAD;
using braraVia.SelraTix.Database;
using braraVia.SelraTix.XPlanGML;
using braraVia.SelraTix.XPlanGML.City;
using braraVia.SelraTix.XPlanGML.Forms;
using Teigha.Runtime;
using Bricscad.Runtime;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Implements IExtensionApplication, so the host calls Initialize when the assembly loads and
    /// Terminate when it unloads; the static members marked CommandMethod or LispFunction are what
    /// the host offers on the command line and to LISP.
    /// </summary>
    public class ScXPlanGMLExtension : Teigha.Runtime.IExtensionApplication
    {
        #region IExtensionApplication Member

        public void Initialize()
        {
            // Prints the load message to the editor of the active document, with a leading newline
            // so it starts on its own command-line row.
            Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + braraVia.Properties.Version.Name + "-Erweiterung für XPlanGML wird geladen...");
        }

        public void Terminate()
        {
        }

        #endregion IExtensionApplication Member

        #region Allgemeine Makros

        /// <summary>
        /// The Session flag runs the command in application context instead of one document's
        /// context; the executing assembly itself is handed to ScAssembly for registration.
        /// </summary>
        [CommandMethod("ScXPlanGMLRegister", CommandFlags.Session)]
        public static void CmdScDllRegister()
        {
            ScAssembly.DllRegister(System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Counterpart of ScXPlanGMLRegister, passing the same executing assembly to
        /// ScAssembly.DllUnRegister.
        /// </summary>
        [CommandMethod("ScXPlanGMLUnRegister", CommandFlags.Session)]
        public static void CmdScDllUnRegister()
        {
            ScAssembly.DllUnRegister(System.Reflection.Assembly.GetExecutingAssembly());
        }

        #endregion Allgemeine Makros

        #region Macros

        /// <summary>
        /// Records a LISP call for diagnostics: the function name plus the arguments as rendered by
        /// AsString, or a placeholder text when LISP passed no arguments and rb is null.
        /// </summary>
        private static void WriteLog(string strLisp, ResultBuffer rb)
        {
            ScError.AddLisp(strLisp, rb == null ? "<leer>" : rb.AsString());
        }

        /// <summary>
        /// Three command names share this handler, so any of them opens the overview palette.
        /// </summary>
        [CommandMethod("ScXPlanExportObjects")]
        [CommandMethod("XPlanGMLOverview")]
        [CommandMethod("xplanung_export_objects")]
        public static void ScXPlanOverview()
        {
            braraVia.SelraTix.XPlanGML.XOverviewPalette.Show();
        }

        [CommandMethod("ScXPlanExportTable")]
        public static void ScXPlanExportTable()
        {
            // The dialog runs modally and is disposed by the using block; its Version is preset
            // from the drawing's Settings before it is shown.
            using (braraVia.SelraTix.XPlanGML.Forms.ExportTableDialog dlg = new braraVia.SelraTix.XPlanGML.Forms.ExportTableDialog())
            {
                dlg.Version = braraVia.SelraTix.Settings.FromDrawing().Version;
                dlg.ShowDialog();

                // ScObjDataXPlan.Reset runs only when the dialog reports modified relations; an
                // export that changed no relations leaves ScObjDataXPlan as it was.
                if (dlg.RelationsModified)
                    ScObjDataXPlan.Reset();
            }
        }

        [CommandMethod("ScXPlanImportTable")]
        public static void ScXPlanImportTable()
        {
            using (braraVia.SelraTix.XPlanGML.Forms.ImportTableDialog dlg = new braraVia.SelraTix.XPlanGML.Forms.ImportTableDialog())
            {
                dlg.Version = braraVia.SelraTix.Settings.FromDrawing().Version;
                // Import schema 1 is preselected, which is also the default xplangml_import_table
                // uses when no schema id is given.
                dlg.SelectedSchema = new braraVia.SelraTix.XPlanGML.XImportSchema(1);
                dlg.ShowDialog();
            }
        }

        [CommandMethod("ScXPlanImportCities")]
        public static void ScXPlanImportCities()
        {
            // The whole import is delegated to CityRowItems; no arguments or results pass through
            // this command.
            braraVia.SelraTix.XPlanGML.City.CityRowItems.Import();
        }

        [CommandMethod("ScXPlanValidate")]
        public static void ScXPlanValidate()
        {
            // The dialog allows a single .gml file; the extra File.Exists check before validating
            // also covers a path that no longer exists when the dialog closes.
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.AddExtension = true;
                dlg.CheckFileExists = true;
                dlg.Filter = "XPlanGML-Dateien (*.gml)|*.gml";
                dlg.FilterIndex = 0;
                dlg.Multiselect = false;
                dlg.ShowHelp = false;
                dlg.ShowReadOnly = false;
                dlg.Title = "XPlanGML-Datei wählen";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    if (System.IO.File.Exists(dlg.FileName))
                    {
                        // SchemaValidation receives only the file path; how results are reported
                        // is left to Validate.
                        SchemaValidation validation = new SchemaValidation(dlg.FileName);
                        validation.Validate();
                    }
                }
            }
        }

        /// <summary>
        /// Fragt nach einem SelraTix-Objekt und gibt dessen Code zurück
        /// </summary>
        /// <returns></returns>
        private static braraVia.SelraTix.ScCode GetDataFromObject()
        {
            // Prompts for one entity limited to polylines, 2D polylines, points and block
            // references, subclasses included through the true flag; the ScData of the picked
            // object is returned, or null when nothing was picked.
            PromptEntityOptions ptOpts = new PromptEntityOptions("\nWählen Sie ein SelraTix-Objekt: ");
            // AllowNone lets the user press Enter without picking; that gives status None instead
            // of OK, so the method returns null just as on Escape.
            ptOpts.AllowNone = true;
            ptOpts.AllowObjectOnLockedLayer = true;
            ptOpts.SetRejectMessage("Ungültiges Objekt!");

            ptOpts.AddAllowedClass(typeof(Polyline), true);
            ptOpts.AddAllowedClass(typeof(Polyline2d), true);
            ptOpts.AddAllowedClass(typeof(DBPoint), true);
            ptOpts.AddAllowedClass(typeof(BlockReference), true);
            PromptEntityResult ptEnt = braraVia.AutoCAD.Docs.CurrentEd.GetEntity(ptOpts);
            if (ptEnt.Status == PromptStatus.OK && ptEnt.ObjectId != ObjectId.Null)
            {
                return new braraVia.SelraTix.ScObj(ptEnt.ObjectId).ScData;
            }
            return null;
        }

        /// <summary>
        /// Gibt die relevanten Daten aus den übergebenen Argumenten zurück
        /// </summary>
        /// <param name="arrArgs"></param>
        /// <returns></returns>
        private static bool GetInformationFromInput(TypedValue[] arrArgs, Settings oSettings, out double? version, out string profile, out string code, out int? plan)
        {
            // Parses the LISP argument array into profile, code, version and plan type, and
            // returns true only when one of the known type patterns matches. Outputs start as the
            // active profile id, a null code and the drawing's version and plan type, so anything
            // not given keeps that default. Example: ("P1" "C7" 3.2 2) sets all four; ("C7" 3.1)
            // sets code and version and keeps the active profile and plan; a single Double first
            // prompts for an object.
            bool found = false;
            profile = braraVia.SelraTix.ObjectProfiles.ActiveProfileID; //Valid profile as fallback
            code = null;

            //Default-Werte einsetzen, falls noch nichts da ist
            version = oSettings.Version.Release;
            plan = (int)oSettings.PlanType;

            // The array length selects the pattern family: one, two, or three to four arguments;
            // any other length, zero included, returns false.
            if (arrArgs.Length == 1)
            {
                // Nur das ObjectId der Schlüsselzelle angegeben
                if (arrArgs[0].TypeCode == (int)LispDataType.ObjectId)
                {
                    // An ObjectId argument is resolved through ScObj to read the profile and code
                    // stored with that object.
                    ObjectId id = (ObjectId)arrArgs[0].Value;
                    braraVia.SelraTix.ScCode oCode = new braraVia.SelraTix.ScObj(id).ScData;
                    profile = oCode.Prof;
                    code = oCode.Code;

                    found = true;
                }
                // Nur den Code angegeben
                else if (arrArgs[0].TypeCode == (int)LispDataType.Text)
                {
                    code = arrArgs[0].Value.ToString();
                    found = true;
                }
                // Nur die Version angegeben
                else if (arrArgs[0].TypeCode == (int)LispDataType.Double)
                {
                    // A version alone names no object, so the user is prompted; if the prompt is
                    // cancelled found stays false and the caller gets false back.
                    braraVia.SelraTix.ScCode oCode = GetDataFromObject();
                    if (oCode != null)
                    {
                        profile = oCode.Prof;
                        code = oCode.Code;
                        version = braraVia.Common.Convert.ToDouble(arrArgs[0].Value);

                        found = true;
                    }
                }
                // Nur den Plantyp angegeben
                else if (arrArgs[0].TypeCode == (int)LispDataType.Int16 || arrArgs[0].TypeCode == (int)LispDataType.Int32)
                {
                    braraVia.SelraTix.ScCode oCode = GetDataFromObject();
                    if (oCode != null)
                    {
                        profile = oCode.Prof;
                        code = oCode.Code;
                        // Both Int16 and Int32 type codes are accepted for the plan type, since
                        // LISP integers can arrive as short or long values; Convert.ToInt32
                        // handles either.
                        plan = Convert.ToInt32(arrArgs[0].Value);

                        found = true;
                    }
                }
            }
            else if (arrArgs.Length == 2)
            {
                // Code und Prof angegeben
                if (arrArgs[0].TypeCode == (int)LispDataType.Text && arrArgs[1].TypeCode == (int)LispDataType.Text)
                {
                    // With two strings the first is the profile and the second the code, while a
                    // single string, or a string followed by a number, is taken as the code alone
                    // with the active profile.
                    profile = arrArgs[0].Value.ToString();
                    code = arrArgs[1].Value.ToString();
                    found = true;
                }
                // Code und Version angegeben
                else if (arrArgs[0].TypeCode == (int)LispDataType.Text && arrArgs[1].TypeCode == (int)LispDataType.Double)
                {
                    code = arrArgs[0].Value.ToString();
                    version = braraVia.Common.Convert.ToDouble(arrArgs[1].Value);
                    found = true;
                }
                // Code und Plantyp angegeben
                else if (arrArgs[0].TypeCode == (int)LispDataType.Text && (arrArgs[1].TypeCode == (int)LispDataType.Int16 || arrArgs[1].TypeCode == (int)LispDataType.Int32))
                {
                    code = arrArgs[0].Value.ToString();
                    plan = Convert.ToInt32(arrArgs[1].Value);
                    found = true;
                }
                // ObjectId und Plantyp angegeben
                else if (arrArgs[0].TypeCode == (int)LispDataType.ObjectId && (arrArgs[1].TypeCode == (int)LispDataType.Int16 || arrArgs[1].TypeCode == (int)LispDataType.Int32))
                {
                    // The object supplies profile and code and the integer overrides the drawing's
                    // plan type, e.g. (id 2) gives plan type 2.
                    ObjectId id = (ObjectId)arrArgs[0].Value;
                    braraVia.SelraTix.ScCode oCode = (new ScObj(id)).ScData;
                    profile = oCode.Prof;
                    code = oCode.Code;
                    plan = Convert.ToInt32(arrArgs[1].Value);
                    found = true;
                }
                // ObjectId und Version angegeben
                else if (arrArgs[0].TypeCode == (int)LispDataType.ObjectId && arrArgs[1].TypeCode == (int)LispDataType.Double)
                {
                    ObjectId id = (ObjectId)arrArgs[0].Value;
                    braraVia.SelraTix.ScCode oCode = (new ScObj(id)).ScData;
                    profile = oCode.Prof;
                    code = oCode.Code;
                    version = braraVia.Common.Convert.ToDouble(arrArgs[1].Value);
                    found = true;
                }
            }
            else if (arrArgs.Length == 3 || arrArgs.Length == 4)
            {
                // Code, Prof und Version angegeben
                if (arrArgs[0].TypeCode == (int)LispDataType.Text && arrArgs[1].TypeCode == (int)LispDataType.Text && arrArgs[2].TypeCode == (int)LispDataType.Double && (arrArgs.Length == 3 || arrArgs[3].TypeCode == (int)LispDataType.Int16 || arrArgs[3].TypeCode == (int)LispDataType.Int32))
                {
                    profile = arrArgs[0].Value.ToString();
                    code = arrArgs[1].Value.ToString();
                    version = braraVia.Common.Convert.ToDouble(arrArgs[2].Value);
                    if (arrArgs.Length == 4) plan = Convert.ToInt32(arrArgs[3].Value);
                    found = true;
                }
                // ObjectId, Version und Plantyp angegeben
                else if (arrArgs.Length == 3 && arrArgs[0].TypeCode == (int)LispDataType.ObjectId && arrArgs[1].TypeCode == (int)LispDataType.Double && (arrArgs[2].TypeCode == (int)LispDataType.Int32 || arrArgs[2].TypeCode == (int)LispDataType.Int16))
                {
                    ObjectId id = (ObjectId)arrArgs[0].Value;
                    braraVia.SelraTix.ScCode oCode = new ScObj(id).ScData;
                    profile = oCode.Prof;
                    code = oCode.Code;
                    version = braraVia.Common.Convert.ToDouble(arrArgs[1].Value);
                    plan = Convert.ToInt32(arrArgs[2].Value);
                    found = true;
                }
            }

            // found is the only success signal; profile and code may still be null or empty when
            // it is true, which the callers check on their own.
            return found;
        }

        /// <summary>
        /// Prüft, ob die GML/XPlanGML-IDs eindeutig sind
        /// </summary>
        [LispFunction("xplangml_checkids")]
        public static ResultBuffer LispScXPlanGMLCheckIds(ResultBuffer rb)
        {
            // Checks GML id uniqueness for the entities of one schema version, the drawing's
            // version unless the first argument is a number, e.g. (xplangml_checkids 3.1). How
            // results are reported is left to CheckIds; the function returns nil.
            WriteLog("xplangml_checkids", rb);

            SchemaVersion version = braraVia.SelraTix.Settings.FromDrawing().Version; //Settings;
            if (rb != null)
            {
                //Version ist übergeben worden!
                TypedValue[] aVals = rb.AsArray();
                // Only the first element is inspected; integers are accepted too and converted to
                // double, so 3 is looked up as SchemaVersion.Get(3.0).
                if (aVals[0].TypeCode == (int)LispDataType.Int16 || aVals[0].TypeCode == (int)LispDataType.Int32 || aVals[0].TypeCode == (int)LispDataType.Double)
                    version = SchemaVersion.Get(braraVia.Common.Convert.ToDouble(aVals[0].Value));
            }

            XEntities entities = XEntities.Create(version);
            entities.CheckIds();

            return null;
        }

        /// <summary>
        /// Gibt die Attribute einer Feature Klasse zurück, anhand deren vermutet werden kann, ob ein beliebiges Objekt zu dieser Klasse gehört.
        /// </summary>
        [LispFunction("xplangml_getdistinguishable_attribs")]
        public static ResultBuffer LispScXPlanGMLGetDistinguishableAttribs(ResultBuffer rb)
        {
            // Returns the attributes GetDistinguishableAttributes yields for one feature class,
            // one record per attribute. The class is named by a text first argument, or after a
            // leading numeric version by a second argument that is a name (text) or an id
            // (integer). Without arguments, or when no class is found, the result is nil.
            WriteLog("xplangml_getdistinguishable_attribs", rb);

            SchemaVersion version = braraVia.SelraTix.Settings.FromDrawing().Version; //Settings;
            XFeature feature = null;
            if (rb != null)
            {
                //Version ist übergeben worden!
                TypedValue[] aVals = rb.AsArray();
                // Both the version check and the class check look at aVals[0]: a numeric first
                // element selects the version and the class comes from the second, e.g. (3.2 12)
                // looks up class id 12 in version 3.2, while a text first element uses the
                // drawing's version.
                if (aVals[0].TypeCode == (int)LispDataType.Int16 || aVals[0].TypeCode == (int)LispDataType.Int32 || aVals[0].TypeCode == (int)LispDataType.Double)
                    version = SchemaVersion.Get(braraVia.Common.Convert.ToDouble(aVals[0].Value));

                //Name der Klasse angegeben
                if (aVals[0].TypeCode == (int)LispDataType.Text)
                    feature = version.GetFeatureByName(aVals[0].Value.ToString());
                else if (aVals.Length > 1 && aVals[1].TypeCode == (int)LispDataType.Text)
                    feature = version.GetFeatureByName(aVals[1].Value.ToString());
                else if (aVals.Length > 1 && (aVals[1].TypeCode == (int)LispDataType.Int16 || aVals[1].TypeCode == (int)LispDataType.Int32))
                    feature = version.GetFeatureById(Convert.ToInt32(aVals[1].Value));

                if (feature != null)
                {
                    var attrs = feature.GetDistinguishableAttributes();
                    TypedValueCollection coll = new TypedValueCollection();
                    // AsRecord receives null; each attribute becomes one record in the returned
                    // collection.
                    foreach (XFeatureAttribute attr in attrs)
                        coll.AddRecord(attr.AsRecord(null));
                    rb = coll.ToResultBuffer();
                    return rb;
                }
            }
            return null;
        }

        [LispFunction("xplangml_getobjects")]
        public static ResultBuffer LispScXPlanGMLGetObjects(ResultBuffer rb)
        {
            // Lists the XPlanGML entities of one version, optionally limited to a feature class,
            // as lists of (ObjectId attributes id className classId). Arguments follow the layout
            // of xplangml_getdistinguishable_attribs, plus an optional third element T.
            WriteLog("xplangml_getobjects", rb);

            SchemaVersion version = braraVia.SelraTix.Settings.FromDrawing().Version; //Settings;
            XFeature feature = null;
            // onlywithselection starts true and is only passed to OfType, so without a class
            // filter every entity of the version is returned and the flag has no effect.
            bool onlywithselection = true;
            if (rb != null)
            {
                //Version ist übergeben worden!
                TypedValue[] aVals = rb.AsArray();
                if (aVals[0].TypeCode == (int)LispDataType.Int16 || aVals[0].TypeCode == (int)LispDataType.Int32 || aVals[0].TypeCode == (int)LispDataType.Double)
                    version = SchemaVersion.Get(braraVia.Common.Convert.ToDouble(aVals[0].Value));

                //Name der Klasse angegeben
                if (aVals[0].TypeCode == (int)LispDataType.Text)
                    feature = version.GetFeatureByName(aVals[0].Value.ToString());
                else if (aVals.Length > 1 && aVals[1].TypeCode == (int)LispDataType.Text)
                    feature = version.GetFeatureByName(aVals[1].Value.ToString());
                else if (aVals.Length > 1 && (aVals[1].TypeCode == (int)LispDataType.Int16 || aVals[1].TypeCode == (int)LispDataType.Int32))
                    feature = version.GetFeatureById(Convert.ToInt32(aVals[1].Value));

                //Ausgabe der DB-Einträge auch bei leerer Selektion
                if (aVals.Length > 2 && aVals[2].TypeCode == (int)LispDataType.T_atom)
                    onlywithselection = false;
            }

            XEntities entities = XEntities.Create(version);
            IEnumerable<XEntity> results = feature != null ? entities.OfType(feature, onlywithselection) : entities;

            TypedValueCollection coll = new TypedValueCollection();

            // The outer list markers are written even when no entity matches, so the caller gets
            // an empty list instead of a missing return value.
            coll.AddListBegin(); //Rückgabeliste
            foreach (XEntity entity in results)
            {
                coll.AddListBegin();
                coll.Add(entity.ObjectId);
                coll.Add(entity.Attributes);
                coll.Add(entity.Id);
                coll.Add(entity.FeatureClass.Name);
                coll.Add(entity.FeatureClass.Id);
                coll.AddListEnd();
            }
            coll.AddListEnd();

            return coll.ToResultBuffer();
        }

        [LispFunction(("xplangml_gettexts"))]
        public static object LispScXPlanGMLGetTexts(ResultBuffer rb)
        {
            // Reads the text entries of one text type from the drawing, optionally lets the user
            // edit them in XTextDialog, and returns one entry, its display value, or the whole
            // table. Roles are taken by type, not position: the first integer picks 0 = Text or 1
            // = SymbolText, T shows the dialog, the first string is the entry id or "*" for all,
            // and a string together with nil asks for display values. Example: ("*" nil) returns
            // (id . displayValue) pairs.
            WriteLog("xplangml_gettexts", rb);

            XTextEntities xents = null;
            XTextEntity xent = null;
            Settings settings = braraVia.SelraTix.Settings.FromDrawing();
            XTextType texttype = XTextType.Text;
            string selected = null;
            bool returnlist = false;
            bool showdialog = false;

            if (rb != null)
            {
                TypedValueCollection args = new TypedValueCollection(rb);
                // Plantyp angegeben
                if (args.Any(i => i.IsTypeOf(LispDataType.Int16) || i.IsTypeOf(LispDataType.Int32)))
                {
                    // Integers other than 0 and 1 leave texttype at Text.
                    int tv = Convert.ToInt32(args.FirstOrDefault(i => i.IsTypeOf(LispDataType.Int16) || i.IsTypeOf(LispDataType.Int32)).Value);
                    if (tv == 0)
                        texttype = XTextType.Text;
                    else if (tv == 1)
                        texttype = XTextType.SymbolText;
                }
                showdialog = args.Any(i => i.IsTypeOf(LispDataType.T_atom));
                returnlist = args.Any(i => i.IsTypeOf(LispDataType.Text)) && args.Any(i => i.IsTypeOf(LispDataType.Nil));
                if (args.Any(i => i.IsTypeOf(LispDataType.Text)))
                    selected = args.FirstOrDefault(i => i.IsTypeOf(LispDataType.Text)).Value.ToString();
            }

            // The entries are read inside a transaction run by TransactionHelper; xents is
            // captured by the lambda and used after Run returns.
            braraVia.AutoCAD.TransactionHelper.Run(trans =>
                {
                    xents = XTextEntities.ReadFromDwg(braraVia.AutoCAD.Docs.CurrentDb, trans, settings.Version, texttype, settings.PlanType);
                });

            // With the dialog, edited entries are written back only on OK; on cancel the chosen
            // entry is cleared, so the result is nil unless "*" asked for the table as read.
            if (showdialog)
            {
                using (XTextDialog dlg = new XTextDialog())
                {
                    dlg.TextEntities = xents;
                    if (!String.IsNullOrEmpty(selected))
                        dlg.SelectedText = xents.FirstOrDefault(t => t.Entity.Id == selected);
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        xents = dlg.TextEntities;
                        xents.Write();
                        xent = dlg.SelectedText;
                    }
                    else
                        xent = null;
                }
            }
            else
            {
                // Without the dialog an entry is looked up by its Entity.Id; "*" skips the lookup
                // because it stands for the whole table.
                if (!String.IsNullOrEmpty(selected) && selected != "*")
                    xent = xents.FirstOrDefault(t => t.Entity.Id == selected);
            }

            // A single entry with returnlist gives just its display value as a string; otherwise
            // its typed values are returned in a ResultBuffer.
            if (xent != null && selected != "*") //spezielle Zeichenkette als Text gefordert
            {
                if (returnlist)
                    return xent.DisplayValue;
                else
                    return xent.AsTypedValues().ToResultBuffer();
            }
            else if (selected == "*") //komplette Tabelle gefordert
            {
                // For "*", returnlist builds one (id . displayValue) pair per entry; otherwise the
                // typed values of all entries are appended one after another with no list around
                // each entry.
                TypedValueCollection coll = new TypedValueCollection();
                if (returnlist)
                    foreach (XTextEntity x in xents)
                        coll.AddDottedPair(x.Entity.Id, x.DisplayValue);
                else
                    foreach (XTextEntity x in xents)
                        coll.AddRange(x.AsTypedValues());
                    
                return coll.ToResultBuffer();
            }

            return null;
        }

        [LispFunction(("xplangml_getattribs"))]
        public static object LispScXPlanGMLGetAttribs(ResultBuffer rb)
        {
            // Returns OBJ, GUID, XPOBJ and ATTRIBS dotted pairs for one XPlanGML entity, found
            // through the ObjectId or GUID string in the first argument. Any other first argument
            // returns nil at once, as does an entity that cannot be read or has no attribute
            // values.
            WriteLog("xplangml_getattribs", rb);

            if (rb != null)
            {
                // XEntity is used as a nullable value type here, so HasValue tells whether a read
                // succeeded inside the transaction.
                XEntity? xent = null;
                XFeatureAttributeValues values = null;
                TypedValue val = rb.AsArray()[0];

                if (val.IsTypeOf(LispDataType.ObjectId)) //ObjectId gegeben
                {
                    ObjectId nObj = (ObjectId)val.Value;
                    // The attribute values are read inside the same transaction as the entity,
                    // since GetAttributeValues takes that transaction.
                    AutoCAD.TransactionHelper.Run(delegate(Transaction trans)
                        {
                        Settings settings = Settings.FromDrawing();

                        var obj = trans.GetObject(nObj, OpenMode.ForRead);
                        // A DBDictionary id is treated as a non-graphical entity: its owner
                        // dictionary supplies the feature class through the name under which the
                        // id is stored, which is passed to GetFeatureByName.
                        if (obj is DBDictionary)
                        {
                            DBDictionary dictEntry = trans.GetObject(obj.OwnerId, OpenMode.ForRead) as DBDictionary;
                            if (dictEntry != null)
                                xent = XEntity.Read(trans, dictEntry.ObjectId, nObj,
                                    settings.Version, settings.Version.GetFeatureByName(dictEntry.NameAt(nObj)));
                        }
                        else
                        {
                            // Any other object must be an Entity; XEntity.Read then gets only the
                            // entity and the drawing's version, without an explicit feature class.
                            Entity entity = trans.GetObject(nObj, OpenMode.ForRead) as Entity;
                            if (entity != null)
                                xent = XEntity.Read(trans, entity, settings.Version);
                        }

                        if (xent.HasValue)
                            values = xent.Value.GetAttributeValues(trans);
                    });
                }
                else if (val.IsTypeOf(LispDataType.Text)) //GUID gegeben
                {
                    AutoCAD.TransactionHelper.Run(delegate(Transaction trans)
                        {
                            // The GUID lookup uses XEntities.Create without a version argument,
                            // unlike xplangml_getobjects, which passes the chosen version.
                            XEntities entities = XEntities.Create();
                            xent = entities.WithGuid(val.Value.ToString());

                            if (xent.HasValue)
                                values = xent.Value.GetAttributeValues(trans);
                    });
                }
                else //falsche Parameter
                    return null;

                if (xent.HasValue && values != null)
                {
                    //Löscht Attribut-Werte ohne Werte
                    values.RemoveAll(v => v.Values == null || v.Values.Count() == 0);

                    // The result is one list of four dotted pairs; ATTRIBS holds whatever
                    // ToTypedValue builds from the remaining values.
                    TypedValueCollection coll = new TypedValueCollection();
                    coll.AddListBegin();
                    coll.AddDottedPair("OBJ", xent.Value.ObjectId);
                    coll.AddDottedPair("GUID", xent.Value.Id);
                    coll.AddDottedPair("XPOBJ", xent.Value.FeatureClass.Name);
                    coll.AddDottedPair("ATTRIBS", values.ToTypedValue());
                    coll.AddListEnd();
                    return coll.ToResultBuffer();
                }
            }
            return null;
        }

        [LispFunction(("xplangml_overview"))]
        public static ResultBuffer LispScXPlanGMLOverview(ResultBuffer rb)
        {
            // Drives the overview palette, or with T as first argument runs XOverviewDialog and
            // returns the selected items. nil as first argument opens the palette if it is hidden;
            // an ObjectId rereads a visible palette for that object; no argument rereads a visible
            // palette and otherwise does nothing.
            WriteLog("xplangml_overview", rb);

            bool returnlist = false;
            bool showdialog = false;
            ObjectId? selected = null;
            if (rb != null)
            {
                TypedValue[] args = rb.AsArray();
                returnlist = args[0].IsTypeOf(LispDataType.T_atom);
                showdialog = args[0].IsTypeOf(LispDataType.Nil);
                if (args[0].IsTypeOf(LispDataType.ObjectId))
                    selected = (ObjectId)args[0].Value;
            }

            System.Collections.Generic.IEnumerable<XOverviewItem> items;

            // The list path returns nil unless ShowForSelection reports a confirmed selection; the
            // buffer is built inside one transaction, in which each selected item adds its own
            // values.
            if (returnlist) //Rückgabe ist explizit erwünscht
            {
                ResultBuffer retVal = null;
                SchemaVersion version;
                if (XOverviewDialog.ShowForSelection(out version, out items))
                {
                    AutoCAD.TransactionHelper.Run(delegate(Transaction oTrans)
                    {
                        TypedValueCollection coll = new TypedValueCollection();

                        coll.AddListBegin();
                        // ToArray takes the selected items before any AddTo call runs, so AddTo
                        // works on a fixed set of items.
                        foreach (XOverviewItem item in items.Where(i => i.Selected).ToArray())
                        {
                            item.AddTo(oTrans, ref coll);
                        }
                        coll.AddListEnd();

                        retVal = coll.ToResultBuffer();
                    });
                }

                return retVal;
            }
            else
            {
                // A given object only rereads a palette that is already visible; this branch never
                // opens the palette.
                if (selected.HasValue && selected != ObjectId.Null) //Objekt ist übergeben worden
                {
                    if (XOverviewPalette.Visible)
                        XOverviewPalette.ReRead(selected.Value);
                }
                else
                {
                    if (XOverviewPalette.Visible)
                        XOverviewPalette.ReRead();
                    else if (showdialog)
                        XOverviewPalette.Show();
                }

                return null;
            }
        }

        [LispFunction(("xplangml_data_getcase"))]
        public static object LispScXPlanGMLDataGetCase(ResultBuffer rb)
        {
            // Returns PROF, CODE, VALID, FLAECHE, MITSYMB and CASE_ID for a profile/code pair,
            // taken from a picked object when there are no arguments and from
            // GetInformationFromInput otherwise. nil is returned on a cancelled pick, unmatched
            // arguments, a version missing from AvailableVersions, or no case id for that version.
            WriteLog("xplangml_data_getcase", rb);

            double? version = null;
            string profile = null;
            string code = null;
            int? plan = null;
            Settings settings = braraVia.SelraTix.Settings.FromDrawing(braraVia.AutoCAD.Docs.CurrentDb);

            if (rb == null) //Ohne Übergabe der Parameter
            {
                braraVia.SelraTix.ScCode oCode = GetDataFromObject();
                if (oCode != null)
                {
                    profile = oCode.Prof;
                    code = oCode.Code;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                TypedValue[] aVals = rb.AsArray();

                if (!GetInformationFromInput(rb.AsArray(), settings, out version, out profile, out code, out plan))
                    //ungültige Parameter gesetzt - das Programm wird beendet
                    return null;
            }

            // These fallbacks serve the path without arguments, where version and plan are still
            // null; GetInformationFromInput has already filled both.
            if (!version.HasValue) version = settings.Version.Release;
            if (!plan.HasValue) plan = (int)settings.PlanType;

            //Es erfolgte keine Angabe des Profils --> bereits in GetInformationFromInput verarbeitet

            if (!String.IsNullOrEmpty(profile) && !String.IsNullOrEmpty(code) && version.HasValue && SchemaVersion.AvailableVersions.Contains(version.Value))
            {
                // The plan integer is cast straight to PlanType, e.g. 1 becomes (PlanType)1, and
                // the data object is fetched for this profile, code and plan type.
                ScObjDataXPlan oData = ScObjDataXPlan.GetData(profile, code, (PlanType)plan.Value);

                //ID für Version holen
                int? caseId = oData.GetIdForSchema(version.Value);
                if (caseId.HasValue)
                {
                    //~~~ZUWEISUNG VON FLAECHE~~~
                    //  "Fläche" als Aussage ist aus Sicht unserer
                    //  Anwendung nicht wirklich korrekt, da das, was wir 
                    //  eine "Fläche" nennen im Fachmanneinführungstext als 
                    //  polygonales Objekt (Wert 1) bezeichnet wird und eigentlich
                    //  eine Fläche Wert 2 wäre. Aus systemtechnischen Gründen
                    //  wird aber überlegt diesen Wert ggfl. noch so umzudeuten (alt).

                    //natürlich nur Geometrie
                    TypedValueCollection coll = new TypedValueCollection();
                    coll.AddListBegin();
                    coll.AddDottedPair("PROF", profile);
                    coll.AddDottedPair("CODE", code);
                    // VALID and MITSYMB are 1/0 integers rather than LISP T/nil, and FLAECHE is
                    // the integer GeometryTypeReader.ToInt gives for the topology.
                    coll.AddDottedPair("VALID", oData.ValidationState == braraVia.SelraTix.ScDataState.OK ? 1 : 0);
                    coll.AddDottedPair("FLAECHE", GeometryTypeReader.ToInt(oData.Topology));
                    coll.AddDottedPair("MITSYMB", oData.HasSymbol ? 1 : 0);
                    coll.AddDottedPair("CASE_ID", caseId.Value);
                    coll.AddListEnd();
                    return coll.ToResultBuffer();
                }
            }

            return null;
        }

        [LispFunction("xplangml_data_getgtype")]
        public static object LispScXPlanGMLDataGetGtype(ResultBuffer rb)
        {
            // Returns the integer geometry type of one feature class. A Double anywhere in the
            // arguments selects the version, otherwise the drawing's is used; a text names the
            // class and wins over an integer id, e.g. (3.2 7) looks up id 7 in version 3.2.
            // Without arguments or a match the result is nil.
            WriteLog("xplangml_data_getgtype", rb);

            if (rb != null)
            {
                SchemaVersion version = null;
                Settings settings = braraVia.SelraTix.Settings.FromDrawing();

                TypedValueCollection coll = new TypedValueCollection(rb);

                //Version is angegeben...
                if (coll.Any(i => i.IsTypeOf(LispDataType.Double)))
                    version = SchemaVersion.Get((double)coll.FirstOrDefault(i => i.IsTypeOf(LispDataType.Double)).Value);
                // If SchemaVersion.Get gives null for the requested release, the drawing's version
                // is used instead.
                if (version == null)
                    version = settings.Version;

                if (version == null)
                    return null;

                XFeature oFeat = null;
                if (coll.Any(i => i.IsTypeOf(LispDataType.Text))) //angegebener Name ist vor ID auszuwerten
                    oFeat = version.GetFeatureByName(coll.FirstOrDefault(i => i.IsTypeOf(LispDataType.Text)).Value.ToString());
                else if (coll.Any(i => i.IsTypeOf(LispDataType.Int16) || i.IsTypeOf(LispDataType.Int32)))
                    oFeat = version.GetFeatureById(Convert.ToInt32(coll.FirstOrDefault(i => i.IsTypeOf(LispDataType.Int16) || i.IsTypeOf(LispDataType.Int32)).Value));

                if (oFeat != null) return (int)oFeat.GeometryType;
            }
            return null;
        }

        [LispFunction("xplangml_data_getppoattname")]
        public static string LispScXPlanGMLDataGetPPOAttName(ResultBuffer rb)
        {
            // Returns the attribute name GetPPOAttNameForScObject gives for a profile/code pair in
            // one schema version; the pair comes from a picked object when there are no arguments,
            // otherwise from GetInformationFromInput.
            WriteLog("xplangml_data_getppoattname", rb);

            string profile = "";
            string code = "";
            Settings settings = braraVia.SelraTix.Settings.FromDrawing(braraVia.AutoCAD.Docs.CurrentDb);
            double? version = settings.Version.Release;
            int? nPlan = (int)settings.PlanType;

            if (rb == null) //Ohne Übergabe der Parameter
            {
                // The prompt uses the same options as GetDataFromObject: the same allowed classes,
                // and Enter or Escape returns nil.
                PromptEntityOptions ptOpts = new PromptEntityOptions("\nWählen Sie ein SelraTix-Objekt: ");
                ptOpts.AllowNone = true;
                ptOpts.AllowObjectOnLockedLayer = true;
                ptOpts.SetRejectMessage("Ungültiges Objekt!");

                ptOpts.AddAllowedClass(typeof(Polyline), true);
                ptOpts.AddAllowedClass(typeof(Polyline2d), true);
                ptOpts.AddAllowedClass(typeof(DBPoint), true);
                ptOpts.AddAllowedClass(typeof(BlockReference), true);
                PromptEntityResult ptEnt = braraVia.AutoCAD.Docs.CurrentEd.GetEntity(ptOpts); ;
                if (ptEnt.Status == PromptStatus.OK && ptEnt.ObjectId != ObjectId.Null)
                {
                    braraVia.SelraTix.ScCode oCode = (new ScObj(ptEnt.ObjectId)).ScData;
                    profile = oCode.Prof;
                    code = oCode.Code;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                //auf gültige Eingabe prüfen ...
                TypedValue[] aVals = rb.AsArray();

                if (!GetInformationFromInput(rb.AsArray(), settings, out version, out profile, out code, out nPlan))
                    //ungültige Parameter gesetzt - das Programm wird beendet
                    return null;
            }

            // The version must be listed in AvailableVersions before SchemaVersion.Get is called;
            // e.g. 3.2 only passes when that release is available.
            if (profile != "" && code != "" && version.HasValue && SchemaVersion.AvailableVersions.Contains(version.Value))
            {
                return SchemaVersion.Get(version.Value).GetPPOAttNameForScObject(profile, code);
            }
            else
            {
                //Ungültige Parameter gesetzt - das Programm wird beendet
                return null;
            }
        }

        [LispFunction("xplangml_data_reset")]
        public static object LispScXPlanGMLDataReset(ResultBuffer rb)
        {
            // Only a call without arguments resets ScObjDataXPlan; with any argument the call just
            // logs. nil is returned either way.
            WriteLog("xplangml_data_reset", rb);

            //ohne Parameter wird die Konfigurationstabelle neu eingelesen
            if (rb == null) ScObjDataXPlan.Reset();

            return null;
        }

        [LispFunction("xplangml_file_info")]
        public static object LispScXPlanFileInfo(ResultBuffer rb)
        {
            // Expects exactly one non-empty path string and returns (path release planName
            // planType properties), where properties is a list of dotted pairs or nil. A missing
            // file or an unusable plan file gives a message string instead of a list.
            WriteLog("xplangml_file_info", rb);

            if (rb != null)
            {
                TypedValueCollection coll = new TypedValueCollection(rb);
                string sFile;
                // sFile is assigned inside the condition and only after the count and type checks
                // pass, so Value.ToString is only called on a text argument.
                if (coll.Count == 1 && coll[0].IsTypeOf(LispDataType.Text) && !String.IsNullOrEmpty(sFile = coll[0].Value.ToString()))
                {
                    if (!System.IO.File.Exists(sFile))
                        return "Datei existiert nicht!";
                    else
                    {
                        XPlanFileInfo info = XPlanFileInfo.FromFile(sFile);
                        // A file whose plan type is Undefined is handled like an invalid file and
                        // returns info.ErrorMessage.
                        if (!info.IsValid || info.PlanType == PlanType.Undefined)
                        {
                            //Zurückgeben, da die ausgewählte XPlanGML-Datei kein gültiges Format hat
                            return info.ErrorMessage;
                        }

                        // The argument collection is cleared and reused to build the result.
                        coll.Clear();
                        coll.AddListBegin();
                        coll.Add(sFile);
                        coll.Add(info.Schema.Release);
                        coll.Add(info.PlanName);
                        coll.Add((int)info.PlanType);
                        if (info.Properties.Count > 0)
                        {
                            coll.AddListBegin();
                            foreach (var item in info.Properties)
                                coll.AddDottedPair(item.Key, item.Value);
                            coll.AddListEnd();
                        }
                        else
                            coll.AddNil();
                        coll.AddListEnd();
                        return coll.ToResultBuffer();
                    }
                }
            }
            return null;
        }

        [LispFunction("xplangml_geom_asgml")]
        public static object LispScXPlanGMLGeomAsGml(ResultBuffer rb)
        {
            // Builds a GML string for drawing objects or for one point. Arguments are read by type
            // in any order: ObjectIds, alone or in a list, add geometry, a Double picks version
            // 3.1 or 3.2, a point sets the position, strings set the SRS code or name, and up to
            // three integers set geometry type, decimals and precision. Any other argument type
            // throws ArgumentException.
            WriteLog("xplangml_geom_asgml", rb);

            if (rb != null)
            {
                TypedValueCollection coll = new TypedValueCollection(rb);

                //Geometrie
                ObjectIdCollection geoms = new ObjectIdCollection();
                GeometryType gtype;
                // Defaults when not given: precision 3, 2 decimals, version 3.2 and no SRS code or
                // name.
                int nPrec = 3;
                int nDec = 2;
                int nItem = 0;
                double dVer = 3.2;
                gtype = GeometryType.None;
                string srsCode = null;
                string srsName = null;
                string gml = null;
                Point3d pos = Point3d.Origin;

                for (int i = 0; i < coll.Count; i++)
                {
                    TypedValue arg = coll[i];

                    if (arg.IsTypeOf(LispDataType.ObjectId))
                    {
                        //Objekt
                        CheckGeometry((ObjectId)arg.Value, ref geoms, out gtype);
                    }
                    else if (arg.IsTypeOf(LispDataType.Double)) //Version
                    {
                        double ver = (double)arg.Value;
                        // Example: 3.0 and 3.15 give 3.1, while 3.2 and 4.0 give 3.2.
                        if (ver < 3.2)
                            dVer = 3.1;
                        else //alles größer als 3.2 zählt als 3.2 (einzige Versionen, die aktuell zur Verfügung stehen
                            dVer = 3.2;
                    }
                    else if (arg.IsTypeOf(LispDataType.ListBegin)) //LINE, CIRCLE, ARC, POLYLINE
                    {
                        // Steps through the list up to its ListEnd, collecting only the ObjectIds
                        // in it; the outer loop then resumes after that ListEnd.
                        do
                        {
                            i++;
                            arg = coll[i];
                            if (arg.IsTypeOf(LispDataType.ObjectId))
                                CheckGeometry((ObjectId)arg.Value, ref geoms, out gtype);
                        } while (!arg.IsTypeOf(LispDataType.ListEnd));
                    }
                    else if (arg.IsTypeOf(LispDataType.Point3d)) //3D-Point
                    {
                        pos = (Point3d)arg.Value;
                        gtype = GeometryType.Point;
                    }
                    else if (arg.IsTypeOf(LispDataType.Point2d)) //2D-Point
                    {
                        Point2d pos2 = (Point2d)arg.Value;
                        // A 2D point is placed at Z = 0, e.g. (10 20) becomes (10 20 0).
                        pos = new Point3d(pos2.X, pos2.Y, 0);
                        gtype = GeometryType.Point;
                    }
                    else if (arg.IsTypeOf(LispDataType.Text))
                    {
                        string strTxt = arg.Value.ToString().Trim();
                        // Text starting with URN: or EPSG:, in any letter case, is the SRS code;
                        // srsName="..." gives the part after the equals sign without quotes, e.g.
                        // srsName="urn:abc" yields urn:abc; any other text is the SRS name.
                        if (strTxt.ToUpper().StartsWith("URN:") || strTxt.ToUpper().StartsWith("EPSG:"))
                            srsCode = strTxt;
                        else if (strTxt.ToUpper().StartsWith("SRSNAME="))
                            srsCode = strTxt.Split('=')[1].Trim('"');
                        else
                            srsName = strTxt;
                    } //alle Geometrie-Attribute schauen auf int16/int32
                    else if (coll[i].IsTypeOf(LispDataType.Int16) || coll[i].IsTypeOf(LispDataType.Int32))
                    {
                        //die ersten drei Zahlenwerte an definierte Stelle speichern
                        int nVal = Convert.ToInt32(arg.Value);
                        // Integers are counted among integers only: the first is the geometry
                        // type, the second the decimals, the third the precision, and any further
                        // ones are counted but not used. Example: 2 3 4 gives (GeometryType)2,
                        // nDec 3 and nPrec 4.
                        if (nItem == 0)
                            gtype = (GeometryType)nVal;
                        else if (nItem == 1)
                            nDec = nVal;
                        else if (nItem == 2)
                            nPrec = nVal;

                        nItem++;
                    }
                    else
                        throw new ArgumentException("Das Argument ist ungültig: " + (arg.Value == null ? "null" : arg.Value.ToString()) + "!");

                }

                // Objects take precedence: once any ObjectId was collected the point position is
                // not used. Without objects GML is only written for a point type; otherwise the
                // result is nil.
                if (geoms.Count > 0)
                {
                    gml = GMLWriter.Get(geoms, gtype, dVer, srsCode, srsName, nDec, nPrec);
                }
                else
                {
                    if (gtype == GeometryType.Point)
                    {
                        gml = GMLWriter.Get(pos, dVer, srsCode, srsName, nDec, nPrec);
                    }
                }

                return gml;
            }
            return null;
        }

        /// <summary>
        /// Ermittelt den Geometrietyp und gibt diesen aus.
        /// </summary>
        private static void CheckGeometry(ObjectId geom, ref ObjectIdCollection oColl, out GeometryType gtype)
        {
            // Maps the DXF class name of an object to a geometry type and adds the id to the
            // collection passed by ref; DICTIONARY maps to None and is still added. Any other
            // name, such as CIRCLE or ARC, throws ArgumentException, which ends the whole
            // xplangml_geom_asgml call.
            GeometryType oTmp;
            // DxfName is read from the id's ObjectClass, without opening the object in a
            // transaction.
            switch (geom.ObjectClass.DxfName)
            {
                case "DICTIONARY":
                    oTmp = GeometryType.None;
                    break;

                case "POINT":
                case "INSERT":
                case "MTEXT":
                case "TEXT":
                    oTmp = GeometryType.Point;
                    break;

                case "DIMENSION":
                case "LWPOLYLINE":
                case "POLYLINE":
                case "2DPOLYLINE":
                case "LINE":
                    oTmp = GeometryType.Line;
                    break;

                default:
                    throw new ArgumentException("Die Art der Geometrie kann nicht verarbeitet werden: " + geom.ObjectClass.DxfName + "!");
            }

            gtype = oTmp;
            oColl.Add(geom);
        }

        [LispFunction("xplangml_geom_fromgml")]
        public static object LispScXPlanGMLGeomFromGml(ResultBuffer rb)
        {
            // Parses a GML string with GMLReader. With T as second argument the geometry is drawn
            // into model space and the new ids are returned; otherwise a list of the geometry type
            // followed by the point or one sublist per curve is returned. Any other argument
            // shape, or GML the reader marks as invalid, returns nil.
            WriteLog("xplangml_geom_fromgml", rb);

            TypedValueCollection coll = new TypedValueCollection(rb);

            bool autodraw = false;
            if ((coll.Count == 1 && coll[0].IsTypeOf(LispDataType.Text)) ||
                (coll.Count == 2 && coll[0].IsTypeOf(LispDataType.Text) && coll[1].IsTypeOf(LispDataType.T_atom)))
            {
                autodraw = coll.Count == 2 && coll[1].IsTypeOf(LispDataType.T_atom);
                string gml = coll[0].Value.ToString();
                GMLReader reader = new GMLReader(gml);
                if (reader.IsValid)
                {
                    if (autodraw) //Objekte werden vorerst auf ZeichenKoordinatensystem gezeichnet
                    {
                        TypedValueCollection retVal = new TypedValueCollection();
                        TransactionHelper.Run(delegate(Transaction oTrans)
                        {
                            BlockTable oBT = oTrans.GetObject(Docs.CurrentDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord oBTRecord = oTrans.GetObject(oBT[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                            if (reader.GeometryType == GeometryType.Point)
                            {
                                //Punkt wird als Kreis dargestellt
                                Circle cir = new Circle(reader.Position, Vector3d.ZAxis, 5);
                                // The circle has radius 5 in drawing units around reader.Position;
                                // AppendEntity returns its id, which is added to the result before
                                // the circle is registered with the transaction.
                                retVal.Add(oBTRecord.AppendEntity(cir));
                                oTrans.AddNewlyCreatedDBObject(cir, true);
                            }
                            else
                            {
                                // Each curve draws itself through Draw within the same
                                // transaction, and whatever Draw returns is added to the result
                                // list.
                                foreach (PlineSegmentCollection curve in reader.Curves)
                                {
                                    retVal.Add(curve.Draw(oTrans));
                                }
                            }
                        });
                        return retVal.ToResultBuffer();
                    }
                    else
                    {
                        TypedValueCollection retVal = new TypedValueCollection();
                        retVal.AddListBegin();
                        retVal.Add((int)reader.GeometryType);
                        // A point adds its position, lines and surfaces add one sublist per curve,
                        // and other geometry types return only the type integer.
                        if (reader.GeometryType == GeometryType.Point)
                            retVal.Add(reader.Position);
                        if (reader.GeometryType == GeometryType.Line || reader.GeometryType == GeometryType.Surface)
                        {
                            foreach (var curve in reader.Curves)
                            {
                                retVal.AddListBegin();
                                retVal.AddRange(curve.AsList());
                                // Closed curves get one more vertex list holding the end point of
                                // the last segment with bulge 0, using DXF group 10 for the point
                                // and 42 for the bulge, so the closing vertex appears in the list.
                                if (curve.Closed)
                                {
                                    retVal.AddListBegin();
                                    retVal.Add(new TypedValue(10, curve.Last.End)); //Punkt
                                    retVal.Add(new TypedValue(42, 0.0)); //Bulge
                                    retVal.AddListEnd();
                                }
                                retVal.AddListEnd();
                            }
                        }
                        retVal.AddListEnd();
                        rb = retVal.ToResultBuffer();
                        return rb;
                    }
                }
            }
            return null;
        }

        [LispFunction("xplangml_data_displayvalue")]
        public static object LispScXPlanGMLDataDisplayValue(ResultBuffer rb)
        {
            // Expects (version featureClass attributeName value) and returns the display text
            // XFeatureAttribute.GetDisplayValue gives for that value. The version may be a Double
            // or an Int16, e.g. 3 becomes SchemaVersion.Get(3.0).
            WriteLog("xplangml_data_displayvalue", rb);

            if (rb != null)
            {
                TypedValueCollection coll = new TypedValueCollection(rb);
                //es müssen wohl mehrere Werte bei dieser Funktion übergeben werden!
                if ((coll[0].IsTypeOf(LispDataType.Double) || coll[0].IsTypeOf(LispDataType.Int16)) &&
                    coll[1].IsTypeOf(LispDataType.Text) && coll[2].IsTypeOf(LispDataType.Text) && coll[3].IsTypeOf(LispDataType.Text))
                {
                    SchemaVersion version = SchemaVersion.Get(Convert.ToDouble(coll[0].Value));
                    string featclass = coll[1].Value.ToString();
                    string attname = coll[2].Value.ToString();
                    string attval = coll[3].Value.ToString();
                    string strVal = XFeatureAttribute.GetDisplayValue(version, featclass, attname, attval);
                    return strVal;
                }
            }
            return null;
        }

        [LispFunction("xplangml_schema_default")]
        public static object LispScXPlanGMLSchemaDefault(ResultBuffer rb)
        {
            // Returns the AddSchema list for SchemaVersion.Default; any arguments are logged but
            // not read.
            WriteLog("xplangml_schema_default", rb);

            SchemaVersion version = SchemaVersion.Default;
            TypedValueCollection coll = new TypedValueCollection();
            AddSchema(coll, version);
            ResultBuffer retVal = coll.ToResultBuffer();
            return retVal;
        }

        /// <summary>
        /// Appends one list of database file, release, display name, namespace and schema location
        /// for a version, followed by the rows of the qry_PLANS query from that version's SQLite
        /// file; the rows are left out when the query gives no table or no rows.
        /// </summary>
        private static void AddSchema(TypedValueCollection coll, SchemaVersion version)
        {
            coll.AddListBegin(); //Rückgabeliste
            coll.Add(version.DatabaseFile);
            coll.Add(version.Release);
            coll.Add(version.DisplayName);
            coll.Add(version.Namespace);
            coll.Add(version.SchemaLocation);

            string strErrorReading;
            // AddRecords gets false as second argument and places the plan rows inside the same
            // list, after SchemaLocation.
            DataTable oTbl = SQLite.Select(version.DatabaseFile, "select * from qry_PLANS", out strErrorReading);
            if (oTbl != null && oTbl.Rows.Count > 0) coll.AddRecords(oTbl, false);

            coll.AddListEnd();
        }

        [LispFunction("xplangml_schema_list")]
        public static ResultBuffer LispScXPlanGMLSchemaList(ResultBuffer rb)
        {
            // Returns one outer list holding an AddSchema list for each entry in
            // SchemaVersion.Available.
            WriteLog("xplangml_schema_list", rb);

            TypedValueCollection coll = new TypedValueCollection();

            coll.AddListBegin();
            foreach (SchemaVersion version in SchemaVersion.Available)
            {
                AddSchema(coll, version);
            }
            coll.AddListEnd();

            if (coll.Count > 0)
            {
                ResultBuffer retVal = coll.ToResultBuffer();
                return retVal;
            }
            else
                return null;
        }

        [LispFunction("xplangml_export_table")]
        public static void LispScXPlanGMLExportTable(ResultBuffer rb)
        {
            // Opens the export dialog for one version: the drawing's version without arguments,
            // the single numeric argument when one is given; any other arguments leave
            // SchemaVersion.Default. Nothing is returned to LISP.
            WriteLog("xplangml_export_table", rb);
            SchemaVersion version = SchemaVersion.Default;
            if (rb == null)
                version = braraVia.SelraTix.Settings.FromDrawing().Version;
            else
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 1 && (val[0].TypeCode == (int)LispDataType.Int16 || val[0].TypeCode == (int)LispDataType.Int32 || val[0].TypeCode == (int)LispDataType.Double))
                {
                    version = SchemaVersion.Get(braraVia.Common.Convert.ToDouble(val[0].Value));
                }
            }

            using (braraVia.SelraTix.XPlanGML.Forms.ExportTableDialog dlg = new braraVia.SelraTix.XPlanGML.Forms.ExportTableDialog())
            {
                //Default auf die aktuell im Zeichnung eingestellte Version setzen
                dlg.Version = version;
                dlg.ShowDialog();

                if (dlg.RelationsModified)
                    ScObjDataXPlan.Reset();
            }
        }

        [LispFunction("xplangml_import_table")]
        public static ResultBuffer LispScXPlanGMLImportTable(ResultBuffer rb)
        {
            // Opens the import dialog and returns the chosen import schema as a record with ID,
            // NAME and DESC. Without arguments the drawing's version is used; with one or two
            // numbers the first gives the version and the second the schema id, e.g. (3.2 4) opens
            // version 3.2 with schema 4. Schema 1 is preselected otherwise.
            WriteLog("xplangml_import_table", rb);

            SchemaVersion version = SchemaVersion.Default;
            XImportSchema schema = new XImportSchema(1);
            if (rb == null)
                version = braraVia.SelraTix.Settings.FromDrawing().Version;
            else
            {
                TypedValue[] val = rb.AsArray();
                if (val.Length == 1 || val.Length == 2)
                {
                    if (val[0].TypeCode == (int)LispDataType.Int16 || val[0].TypeCode == (int)LispDataType.Int32 || val[0].TypeCode == (int)LispDataType.Double)
                    {
                        version = SchemaVersion.Get(braraVia.Common.Convert.ToDouble(val[0].Value));
                    }
                    if (val.Length == 2 && (val[1].TypeCode == (int)LispDataType.Int16 || val[1].TypeCode == (int)LispDataType.Int32 || val[1].TypeCode == (int)LispDataType.Double))
                    {
                        schema = new XImportSchema(Convert.ToInt32(val[1].Value));
                    }
                }
            }

            using (braraVia.SelraTix.XPlanGML.Forms.ImportTableDialog dlg = new braraVia.SelraTix.XPlanGML.Forms.ImportTableDialog())
            {
                //Default auf die aktuell im Zeichnung eingestellte Version setzen
                dlg.Version = version;
                dlg.SelectedSchema = schema;
                dlg.ShowDialog();
                // The dialog result is not checked; the record reflects whatever SelectedSchema
                // holds once ShowDialog returns.
                schema = dlg.SelectedSchema;

                braraVia.Common.DataRecord record = new braraVia.Common.DataRecord
                    {
                        {"ID", schema.Id},
                        {"NAME", schema.Name},
                        {"DESC", schema.Description}
                    };
                AutoCAD.TypedValueCollection coll = new TypedValueCollection();
                coll.AddRecord(record);
                return coll.ToResultBuffer();
            }
        }

        [LispFunction("xplangml_import_getcase")]
        public static ResultBuffer LispScXPlanGMLImportGetCase(ResultBuffer rb)
        {
            // Finds or creates the XCase for one imported object and returns the XExchange record
            // for it. Arguments are (version schemaId className geometryType (attribute lists
            // ...)); the version must be numeric, and the class must exist in that version and be
            // listed in ObjectsForCases, otherwise nil. Errors while resolving the class or the
            // case are shown in the editor and return nil.
            ResultBuffer retVal = null;

            WriteLog("xplangml_import_getcase", rb);

            SchemaVersion version = null;
            XImportSchema schema = null;
            XFeature feature = null;
            XCaseAttributes atts = new XCaseAttributes();
            GeometryType gtype = GeometryType.None;

            if (rb == null)
                return null;

            TypedValueCollection coll = new TypedValueCollection(rb);

            if (coll.Count > 0 && coll.IsNumber(0))
                version = SchemaVersion.Get(braraVia.Common.Convert.ToDouble(coll[0].Value));
            else
                return null;

            // The schema stays null when GetInt(1) gives no value, and XExchange then receives
            // null for it.
            int? schemaid = coll.GetInt(1);
            if (schemaid != null)
                schema = new XImportSchema(schemaid.Value);

            //GEOXFeatureElementNType
            try
            {
                // XFeature.ByName gets true as third argument; an exception from it is printed to
                // the editor and ends the call with nil.
                if (coll[2].IsTypeOf(LispDataType.Text))
                    feature = XFeature.ByName(version, coll[2].Value.ToString(), true);
            }
            catch (System.Exception ex)
            {
                AutoCAD.Docs.CurrentEd.WriteMessage("\r\n" + ex.Message);
                return null;
            }

            if (feature == null)
                return null; //invalide Daten

            //falls ein Objekt zwar eingelesen werden kann aber nicht im Case definiert ist
            if (!version.ObjectsForCases.Values.Contains(feature.Name))
                return null;

            // gtype stays None unless GetInt(3) gives a value, which ToGeometryType converts.
            int? igeom = coll.GetInt(3);
            if (igeom != null)
                gtype = igeom.Value.ToGeometryType();

            // The first ListBegin in the arguments opens the attribute section; FindIndex returns
            // -1 when there is none, and then no attributes are parsed.
            int idxLst = coll.FindIndex(v => v.IsTypeOf(LispDataType.ListBegin));
            if (idxLst > 0)
            {
                // nList counts the nesting depth, starting at 1 for the list just found, and the
                // loop ends when it drops back to 0.
                int nList = 1;
                string attname = null;
                string attval = null;

                // Trace for (("ns:art" . "1000")): the inner ListBegin gives depth 2, the first
                // text sets the name to art, the second text sets the value, and the DottedPair
                // commits the pair and drops to depth 1; the closing ListEnd brings depth to 0 and
                // ends the loop.
                do
                {
                    idxLst++;
                    TypedValue v = coll[idxLst];

                    if (v.IsTypeOf(LispDataType.ListEnd)
                        || v.IsTypeOf(LispDataType.DottedPair))
                    {
                        // A pair is only stored when name and value are both longer than one
                        // character and the name matches a feature attribute regardless of case,
                        // e.g. art with value 1000 is kept, while a value of 1 is dropped.
                        if (v.IsTypeOf(LispDataType.DottedPair) && attname != null && attname.Length > 1 && attval != null && attval.Length > 1)
                        {
                            XFeatureAttribute fatt = feature.Attributes.FirstOrDefault(a => a.Name.ToUpper() == attname.ToUpper());
                            if (fatt != null)
                                atts.Add(new XCaseAttribute(version, fatt, attval));
                        }

                        nList--;
                        attname = null;
                        attval = null;
                    }
                    else if (v.IsTypeOf(LispDataType.ListBegin))
                    {
                        nList++;
                    }
                    else if (v.IsTypeOf(LispDataType.Text) && nList == 2 && attname == null)
                    {
                        attname = v.Value.ToString();
                        // Only the part after the last colon is kept, e.g. ns:name becomes name.
                        if (attname.Contains(':'))
                            //Namespace abschneiden, falls mit angegeben
                            attname = attname.Split(':').Last();
                    }
                    else if (v.IsTypeOf(LispDataType.Text) && nList == 2 && attname != null && attname.Length > 1 && attval == null)
                    {
                        attval = v.Value.ToString();
                    }
                    else if (v.IsTypeOf(LispDataType.Text) && nList == 4 && attname != null && attname.Length > 1)
                    {
                        if (attval == null)
                        {
                            // At depth 4 the first text opens the value as "(text,". Each further
                            // text is appended to the value.
                            attval = "(" + v.Value.ToString() + ",";
                        }
                        else
                        {
                            attval += v.Value.ToString() + ",";
                        }
                    }
                }
                while (nList > 0);
            }

            try
            {
                //ID aus Datenbank
                XCase xcase = XCase.GetOrCreateFor(version, feature, gtype, atts);
                if (xcase != null && xcase.Id > 0)
                {
                    //ID mit ausschreiben
                    XExchange oEx = new XExchange(version, schema, xcase);

                    TypedValueCollection colll = new TypedValueCollection(oEx.AsRecord());
                    retVal = colll.ToResultBuffer();
                }
            }
            catch (System.Exception ex)
            {
                AutoCAD.Docs.CurrentEd.WriteMessage(ex.Message + "\r\n" + ex.StackTrace);
                // Errors are shown in the editor and stored through ScError; retVal is still null,
                // so the call returns nil.
                ScError.Add("LispScXPlanGMLImportGetCase", ex.Message + "\r\n" + ex.StackTrace, "Meldung");
            }

            return retVal;
        }

        [LispFunction("xplangml_rebuild_inheritance")]
        public static object LispScXPlanGMLRebuildInheritance(ResultBuffer rb)
        {
            // Calls RebuildInheritance on the drawing's version without arguments, or on the
            // version given by a numeric first argument; a non-numeric first argument does
            // nothing. Returns nil.
            WriteLog("xplangml_rebuild_inheritance", rb);

            SchemaVersion version = null;
            if (rb == null)
                version = braraVia.SelraTix.Settings.FromDrawing().Version;
            else
            {
                TypedValueCollection coll = new TypedValueCollection(rb);
                if (coll.Count > 0 && coll.IsNumber(0))
                    version = SchemaVersion.Get(braraVia.Common.Convert.ToDouble(coll[0].Value));
            }
            if (version != null)
                version.RebuildInheritance();
            return null;
        }

        [LispFunction("xplangml_selectcity")]
        public static ResultBuffer LispScXPlanGMLSelectCity(ResultBuffer rb)
        {
            // Only without arguments: shows the city selection dialog and, on OK with a valid
            // city, returns the city's dictionary as a ResultBuffer; in every other case nil.
            WriteLog("xplangml_selectcity", rb);

            if (rb == null)
            {
                using (CityItemSelectionDialog dlg = new CityItemSelectionDialog())
                {
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        CityItem oItem = dlg.SelectedCity;
                        if (oItem.IsValid)
                        {
                            rb = oItem.AsDictionary().CreateResultBuffer();
                            return rb;
                        }
                    }
                }
            }

            return null;
        }

        [LispFunction("xplangml_selectobject")]
        public static ResultBuffer LispScXPlanGMLSelectObject(ResultBuffer rb)
        {
            // Lets the user choose one XPlanGML entity and returns it in the list layout of
            // xplangml_getobjects; arguments are parsed the same way. No match returns nil, and a
            // single match is returned without asking. With several matches the candidates are
            // drawn as transient graphics, a modeless XEntityDialog lists them, and the user
            // chooses either in the dialog or by clicking in the drawing.
            WriteLog("xplangml_selectobject", rb);

            SchemaVersion version = braraVia.SelraTix.Settings.FromDrawing().Version; //Settings;
            XFeature feature = null;
            bool onlywithselection = true;
            if (rb != null)
            {
                //Version ist übergeben worden!
                TypedValue[] aVals = rb.AsArray();
                if (aVals[0].TypeCode == (int)LispDataType.Int16 || aVals[0].TypeCode == (int)LispDataType.Int32 || aVals[0].TypeCode == (int)LispDataType.Double)
                    version = SchemaVersion.Get(braraVia.Common.Convert.ToDouble(aVals[0].Value));

                //Name der Klasse angegeben
                if (aVals[0].TypeCode == (int)LispDataType.Text)
                    feature = version.GetFeatureByName(aVals[0].Value.ToString());
                else if (aVals.Length > 1 && aVals[1].TypeCode == (int)LispDataType.Text)
                    feature = version.GetFeatureByName(aVals[1].Value.ToString());
                else if (aVals.Length > 1 && (aVals[1].TypeCode == (int)LispDataType.Int16 || aVals[1].TypeCode == (int)LispDataType.Int32))
                    feature = version.GetFeatureById(Convert.ToInt32(aVals[1].Value));

                //Ausgabe der DB-Einträge auch bei leerer Selektion (hier wird das anders genutzt)
                if (aVals.Length > 2 && aVals[2].TypeCode == (int)LispDataType.T_atom)
                    onlywithselection = false;
            }

            XEntities entities = XEntities.Create(version);
            IEnumerable<XEntity> results = feature != null ? entities.OfType(feature, onlywithselection) : entities;
            // Count decides the path: 0 returns nil, 1 returns that entity directly, more than one
            // opens the interactive choice.
            if (results.Count() == 0)
                return null;

            XEntity? selected = null;
            if (results.Count() == 1)
                selected = results.First();
            else
            {
                //Dialog mit vorheriger Graphik
                XEntityDialog dlg = new XEntityDialog();
                try
                {
                    // This transaction only serves to open the candidates for display; it is
                    // aborted at the end, so the line weight and color changes made below are not
                    // written to the drawing.
                    using (var trans = Docs.CurrentDb.TransactionManager.StartTransaction())
                    {
                        bool pointSelection = false;

                        //Vorher Graphiken laden und ...
                        List<Entity> graphics = new List<Entity>();
                        foreach (XEntity xent in results)
                        {
                            // Opened for write with erased objects excluded (third argument false)
                            // and forced open on locked layers (fourth argument); LineWeight000
                            // and color 256, which is ByLayer, give every candidate the same plain
                            // look before one is emphasized.
                            Entity ent = trans.GetObject(xent.ObjectId, OpenMode.ForWrite, false, true) as Entity;
                            if (ent != null)
                            {
                                if (!ent.IsWriteEnabled) ent.UpgradeOpen();
                                ent.LineWeight = LineWeight.LineWeight000;
                                ent.ColorIndex = 256;
                                graphics.Add(ent);
                            }
                        }

                        //... Sonderanzeige (zu verwendenem Eingabepunkt) ausgeben
                        Teigha.GraphicsInterface.TransientManager oTM = Teigha.GraphicsInterface.TransientManager.CurrentTransientManager;
                        var oDrawMode = Teigha.GraphicsInterface.TransientDrawingMode.DirectTopmost;
                        var oViews = AutoCAD.View.GetViewportNumbers();
                        double oCurrent = AutoCAD.View.CurrentSize();

                        //Setzen des Fangs und der Linienstärke
                        var osMode = Bricscad.ApplicationServices.Application.GetSystemVariable("OSMODE");
                        Bricscad.ApplicationServices.Application.SetSystemVariable("OSMODE", 0); //nichts fangen
                        Bricscad.ApplicationServices.Application.SetSystemVariable("LWDISPLAY", 1); //Strichstärken einschalten

                        //Graphik-Ausgabe
                        foreach (Entity ent in graphics)
                            oTM.AddTransient(ent, oDrawMode, 128, oViews);

                        Entity oCurrent2d = null;
                        // Runs on every cursor move and picks the candidate under the cursor:
                        // nearest curve point first, ties broken by nearest center, then by
                        // shortest length, then by largest handle. Example: two candidates both 0
                        // away, with centers 5 and 8 away, give the one whose center is 5 away.
                        PointMonitorEventHandler pointMonitor = delegate(object sender, PointMonitorEventArgs e)
                        {
                            try
                            {
                                //erste Szene finden, die von Punkt am nächsten gelegen ist
                                Point3d ptPoint = e.Context.PointComputed ? e.Context.ComputedPoint : e.Context.RawPoint;
                                var ent = graphics.GroupBy(i => AutoCAD.Objects.GetNearestPoint(i,ptPoint).DistanceTo(ptPoint))
                                                    .OrderBy(i => i.Key)
                                                    .First()
                                                    .GroupBy(i => AutoCAD.Objects.GetCenter(i).DistanceTo(ptPoint))
                                                    .OrderBy(i => i.Key)
                                                    .First()
                                                    .GroupBy(i => AutoCAD.Objects.GetLength(i))
                                                    .OrderBy(i => i.Key)
                                                    .First()
                                                    .ToList();
                                // When all three keys tie, sorting by descending handle value puts
                                // the candidate with the largest handle first.
                                if(ent.Count > 1)
                                    ent.Sort((Entity e1, Entity e2) => e2.ObjectId.Handle.Value.CompareTo(e1.ObjectId.Handle.Value));
                                
                                Entity ent2d = ent[0];
                                //Graphik nur neu ausgeben, wenn ein anderes Objekt unter dem Cursor liegt
                                if(oCurrent2d != null && oCurrent2d.ObjectId != ent2d.ObjectId)
                                {
                                    oCurrent2d.LineWeight = LineWeight.LineWeight000;
                                    oCurrent2d.ColorIndex = 256;
                                    oCurrent2d.Unhighlight();
                                    oTM.UpdateTransient(oCurrent2d, oViews);
                                }
                                if (oCurrent2d == null || oCurrent2d.ObjectId != ent2d.ObjectId)
                                {
                                    oCurrent2d = ent2d;
                                    oCurrent2d.LineWeight = LineWeight.LineWeight200;
                                    oTM.UpdateTransient(oCurrent2d, oViews);
                                }

                                // The tooltip names the object class, layer, feature class and
                                // entity id; any exception in the handler is caught, so a failed
                                // lookup only skips this cursor update.
                                XEntity xent = results.First(i => i.ObjectId == oCurrent2d.ObjectId);
                                string strTooltipText = oCurrent2d.ObjectId.ObjectClass.Name + " auf dem Layer " + oCurrent2d.Layer + "\r\n" +
                                    (xent.FeatureClass)?.ToString() + " (" + xent.Id + ")";
                                e.AppendToolTipText(strTooltipText);
                                AutoCAD.Docs.CurrentEd.SetCurrentView(AutoCAD.Docs.CurrentEd.GetCurrentView()); //Zoomen erzwingt scheinbar Update auf dem Bildschirm
                            }
                            catch (System.Exception ex)
                            {
                                string str = ex.Message;
                            }
                        };
                        AutoCAD.Docs.CurrentEd.PointMonitor += pointMonitor;

                        dlg.Items = results;
                        dlg.TopMost = true;
                        // Choosing an item in the dialog emphasizes the same transient as hovering
                        // does and updates the shared oCurrent2d, so the point prompt then returns
                        // the dialog's item.
                        dlg.Highlighted += (object sender, XEntityEventArgs args) =>
                        {
                            if (args.Entity.ObjectId != ObjectId.Null)
                            {
                                var temp = graphics.FirstOrDefault(e => e.ObjectId == args.Entity.ObjectId);
                                if (temp != null)
                                {
                                    //vorheriges Objekt zurücksetzen und das gewählte hervorheben
                                    if (oCurrent2d != null && oCurrent2d.ObjectId != temp.ObjectId)
                                    {
                                        oCurrent2d.LineWeight = LineWeight.LineWeight000;
                                        oCurrent2d.ColorIndex = 256;
                                        oCurrent2d.Unhighlight();
                                        oTM.UpdateTransient(oCurrent2d, oViews);
                                    }
                                    if (oCurrent2d == null || oCurrent2d.ObjectId != temp.ObjectId)
                                    {
                                        oCurrent2d = temp;
                                        oCurrent2d.LineWeight = LineWeight.LineWeight200;
                                        oTM.UpdateTransient(oCurrent2d, oViews);
                                    }
                                }
                            }
                        };
                        // Closing the dialog while the point prompt runs takes the dialog's choice
                        // and sends Escape to end the prompt; pointSelection is cleared before the
                        // code closes the dialog itself, so that close sends no Escape.
                        dlg.FormClosed += (object sender, System.Windows.Forms.FormClosedEventArgs args) =>
                        {
                            if (pointSelection)
                            {
                                if (dlg.SelectedEntity == null)
                                    selected = null;
                                else
                                    selected = dlg.SelectedEntity.Value;
                                //[ESC] aktivieren, wenn das Formular nicht mehr sichtbar ist (beendet den Eingabepunkt)
                                AutoCAD.Docs.CurrentDoc.SendStringToExecute("\x1B", false, false, false);
                            }
                        };
                        dlg.Show();

                        // Focus returns to the drawing window so the point prompt gets mouse input
                        // while the modeless dialog stays open.
                        AutoCAD.AcadApp.SetFocusToAutoCAD();
                        try
                        {
                            pointSelection = true;
                            // OK or None from the prompt takes the candidate under the cursor;
                            // when the Escape sent by a dialog close ends the prompt, the status
                            // is Cancel and selected keeps the dialog's choice.
                            PromptPointResult point = AutoCAD.Docs.CurrentEd.GetPoint("\r\nWählen Sie ein Objekt: ");
                            if ((point.Status == PromptStatus.OK || point.Status == PromptStatus.None) && oCurrent2d != null)
                                selected = results.Where(i => i.ObjectId == oCurrent2d.Id).First();
                            pointSelection = false;
                            dlg.Close();
                        }
                        catch (System.Exception ex)
                        {
                            string strError = ex.Message;
                        }
                        finally
                        {
                            //alle Graphiken wieder löschen
                            foreach (Entity ent in graphics)
                                oTM.EraseTransient(ent, oViews);
                        }

                        //und alles wieder zurück
                        AutoCAD.Docs.CurrentEd.PointMonitor -= pointMonitor;
                        // The point monitor is detached and OSMODE gets its saved value back
                        // before the entities are disposed, so no later cursor move reaches them.
                        Bricscad.ApplicationServices.Application.SetSystemVariable("OSMODE", osMode);
                        oCurrent2d = null;
                        graphics.ForEach(i => i.Dispose());
                        graphics.Clear();

                        trans.Abort();
                    }
                }
                finally
                {
                    if (dlg != null) dlg.Dispose();
                }

            }

            // A chosen entity is returned as (ObjectId attributes id className classId), the same
            // shape as one entry of xplangml_getobjects; nil if nothing was chosen or its ObjectId
            // is null.
            if (selected.HasValue && selected.Value.ObjectId != ObjectId.Null)
            {
                TypedValueCollection coll = new TypedValueCollection();
                coll.AddListBegin();
                coll.Add(selected.Value.ObjectId);
                coll.Add(selected.Value.Attributes);
                coll.Add(selected.Value.Id);
                coll.Add(selected.Value.FeatureClass.Name);
                coll.Add(selected.Value.FeatureClass.Id);
                coll.AddListEnd();
                return coll.ToResultBuffer();
            }

            return null;
        }
    }

    #endregion Macros
}
