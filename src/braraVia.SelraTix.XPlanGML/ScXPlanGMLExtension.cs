/*
 * Exposes XPlanGML functions to AutoCAD users and AutoLISP: commands open the palettes and
 * dialogs, and Lisp functions return drawing objects, schema data, text entities, case data and
 * GML geometry. Each Lisp function first logs its call through WriteLog. It then takes the schema
 * version from the drawing settings unless a numeric argument overrides it. It decodes the
 * ResultBuffer by Lisp type code and returns nested lists or dotted pairs built with
 * TypedValueCollection, or null (nil) when the arguments match no accepted pattern.
 * GetInformationFromInput holds the argument patterns shared by the data lookups. The
 * ScObjDataXPlan cache is reset after table relations are edited.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using braraVia.SelraTix.XPlanGML.City;
using braraVia.SelraTix.XPlanGML.Forms;
using Docs = braraVia.AutoCAD.Docs;

namespace braraVia.SelraTix.XPlanGML
{
	/// <summary>
	/// AutoCAD calls Initialize when the assembly loads and Terminate when it unloads; the static
	/// methods below are bound through their CommandMethod and LispFunction attributes, not through
	/// this instance.
	/// </summary>
	public class ScXPlanGMLExtension : IExtensionApplication
	{
		#region IExtensionApplication members

		public void Initialize()
		{
			// Writes the load notice to the editor of whichever document is active at load time.
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + Properties.Version.Name + "-Erweiterung für XPlanGML wird geladen...");
		}

		/// <summary>
		/// Nothing is released on unload.
		/// </summary>
		public void Terminate()
		{
		}
		#endregion

		#region CommandMethods

		#region Main

		/// <summary>
		/// NoHistory keeps the register and unregister commands out of the command history; both
		/// pass the executing assembly, so they act on this extension's own DLL.
		/// </summary>
		[CommandMethod("ScXPlanGMLRegister", CommandFlags.NoHistory)]
		public static void CmdScDllRegister()
		{
			ScAssembly.DllRegister(System.Reflection.Assembly.GetExecutingAssembly());
		}

		[CommandMethod("ScXPlanGMLUnRegister", CommandFlags.NoHistory)]
		public static void CmdScDllUnRegister()
		{
			ScAssembly.DllUnRegister(System.Reflection.Assembly.GetExecutingAssembly());
		}
		#endregion

		#region ScXPlan

		/// <summary>
		/// Three command names, one of them in Lisp-style lower case, all open the same overview
		/// palette.
		/// </summary>
		[CommandMethod("ScXPlanExportObjects")]
		[CommandMethod("XPlanGMLOverview")]
		[CommandMethod("xplanung_export_objects")]
		public static void ScXPlanOverview()
		{
			XOverviewPalette.Show();
		}

		[CommandMethod("ScXPlanExportTable")]
		public static void ScXPlanExportTable()
		{
			// The export dialog works on the version stored in the drawing settings.
			using (var oDlg = new ExportTableDialog())
			{
				oDlg.Version = SelraTix.XPlanGML.Settings.FromDrawing().Version;

				oDlg.ShowDialog();

				// When the dialog changed relations, the cached object data is dropped so that
				// later lookups such as xplangml_data_getcase read the new relations.
				if (oDlg.RelationsModified)
					ScObjDataXPlan.Reset();
			}
		}

		[CommandMethod("ScXPlanImportTable")]
		public static void ScXPlanImportTable()
		{
			using (var oDlg = new ImportTableDialog())
			{
				oDlg.Version = SelraTix.XPlanGML.Settings.FromDrawing().Version;
				// The import dialog starts with import schema 1 preselected; the user's choice is
				// not read back here, unlike in xplangml_import_table.
				oDlg.SelectedSchema = new XImportSchema(1);

				oDlg.ShowDialog();
			}
		}

		[CommandMethod("ScXPlanImportCities")]
		public static void ScXPlanImportCities()
		{
			CityRowItems.Import();
		}

		[CommandMethod("ScXPlanValidate")]
		public static void ScXPlanValidate()
		{
			// Lets the user pick exactly one .gml file; CheckFileExists makes the dialog refuse
			// names that do not exist.
			using (var dfi = new System.Windows.Forms.OpenFileDialog())
			{
				dfi.AddExtension = true;
				dfi.CheckFileExists = true;
				dfi.Filter = "XPlanGML-Dateien (*.gml)|*.gml";
				dfi.FilterIndex = 0;
				dfi.Multiselect = false;
				dfi.ShowHelp = false;
				dfi.ShowReadOnly = false;
				dfi.Title = "XPlanGML-Datei wählen";

				if (dfi.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					if (System.IO.File.Exists(dfi.FileName))
					{
						// Validation reports only through ErrorMessage: a null message prints
						// nothing, so a valid file gives no output.
						var oVal = new SchemaValidation(dfi.FileName);
						oVal.Validate();
						if (oVal.ErrorMessage != null)
							Docs.CurrentEd.WriteMessage("\n" + oVal.ErrorMessage);
					}
				}
			}
		}
		#endregion ScXPlan
		#endregion

		#region Lisp-Functions


		#region Helper

		/// <summary>
		/// Prompts for one entity, accepting only the exact classes Polyline, Polyline2d, DBPoint
		/// and BlockReference (the true flag rejects derived classes). It returns the object's
		/// ScData. It returns null when the user cancels or presses Enter (AllowNone), and callers
		/// treat that as an abort.
		/// </summary>
		private static ScCode? GetDataFromObject()
		{
			var peo = new PromptEntityOptions("\nWählen Sie ein SelraTix-Objekt: ") { AllowNone = true, AllowObjectOnLockedLayer = true };
			peo.SetRejectMessage("Ungültiges Objekt!");
			peo.AddAllowedClass(typeof(Polyline), true);
			peo.AddAllowedClass(typeof(Polyline2d), true);
			peo.AddAllowedClass(typeof(DBPoint), true);
			peo.AddAllowedClass(typeof(BlockReference), true);

			var per = Docs.CurrentEd.GetEntity(peo);

			if (per.Status == PromptStatus.OK && per.ObjectId != ObjectId.Null)
				return new ScObj(per.ObjectId).ScData;
			else
				// Action/Funktion abbrechen
				return null;
		}

		private static void WriteLog(string strLisp, ResultBuffer? rb)
		{
			// Records the Lisp function name with its arguments as text, or with "<leer>" when it
			// was called without arguments.
			ScError.AddLisp(strLisp, rb == null ? "<leer>" : rb.AsString());
		}

		/// <summary>
		/// Resolves profile, code, schema version and plan type from 1 to 4 Lisp arguments. All
		/// outputs are first set to defaults: the active profile, no code, the drawing's release
		/// and the drawing's plan type. Each accepted pattern overwrites only the values it carries
		/// and sets the result to true. An unmatched count or type pattern returns false, with the
		/// defaults left in the outputs. Example: (text int) sets code and plan, while profile
		/// stays the active profile and version stays the drawing release.
		/// </summary>
		private static bool GetInformationFromInput(TypedValue[] arrArgs,Settings oSettings, out double? version, out string profile, out string code, out int? plan)
		{
			var rc = false;

			// Defaults
			profile = ObjectProfiles.ActiveProfileID;
			code = null;
			version = oSettings.Version.Release;
			plan = (int)oSettings.PlanType;

			if (arrArgs.Length == 1)
			{
				// A single ObjectId supplies both profile and code from the object's own data.
				if (arrArgs[0].TypeCode == (short)LispDataType.ObjectId)
				{
					var oId = (ObjectId)arrArgs[0].Value;
					var dt = new ScObj(oId).ScData;
					profile = dt.Prof;
					code = dt.Code;
					rc = true;
				}
				else if (arrArgs[0].TypeCode == (short)LispDataType.Text)
				{
					code = ((string)arrArgs[0].Value).ToString();
					rc = true;
				}
				else if (arrArgs[0].TypeCode == (short)LispDataType.Double)
				{
					var dt = GetDataFromObject();
					if (dt != null)
					{
						profile = dt.Prof;
						code = dt.Code;
						version = Common.Convert.ToDouble(arrArgs[0].Value);
						rc = true;
					}
				}
				else if (arrArgs[0].TypeCode == (short)LispDataType.Int16 || arrArgs[0].TypeCode == (short)LispDataType.Int32)
				{
					var dt = GetDataFromObject();
					if (dt != null)
					{
						profile = dt.Prof;
						code = dt.Code;
						version = Common.Convert.ToDouble(arrArgs[0].Value);
						rc = true;
					}
				}
			}
			else if (arrArgs.Length == 2)
			{
				// Two-argument patterns: (text text) gives profile and code, (text double) gives
				// code and version, (text int) gives code and plan, and an ObjectId followed by an
				// int or a double gives plan or version.
				if (arrArgs[0].TypeCode == (short)LispDataType.Text && arrArgs[1].TypeCode == (short)LispDataType.Text)
				{
					profile = ((string)arrArgs[0].Value).ToString();
					code = ((string)arrArgs[1].Value).ToString();
					rc = true;
				}
				else if (arrArgs[0].TypeCode == (short)LispDataType.Text && arrArgs[1].TypeCode == (short)LispDataType.Double)
				{
					code = ((string)arrArgs[0].Value).ToString();
					version = Common.Convert.ToDouble(arrArgs[1].Value);
					rc = true;
				}
				else if (arrArgs[0].TypeCode == (short)LispDataType.Text && (arrArgs[1].TypeCode == (short)LispDataType.Int16 || arrArgs[1].TypeCode == (short)LispDataType.Int32))
				{
					code = ((string)arrArgs[0].Value).ToString();
					plan = System.Convert.ToInt32(arrArgs[1].Value);
					rc = true;
				}
				else if (arrArgs[0].TypeCode == (short)LispDataType.ObjectId && (arrArgs[1].TypeCode == (short)LispDataType.Int16 || arrArgs[1].TypeCode == (short)LispDataType.Int32))
				{
					var oId = (ObjectId)arrArgs[0].Value;
					var dt = new ScObj(oId).ScData;
					profile = dt.Prof;
					code = dt.Code;
					plan = System.Convert.ToInt32(arrArgs[1].Value);
					rc = true;
				}
				else if (arrArgs[0].TypeCode == (short)LispDataType.ObjectId && arrArgs[1].TypeCode == (short)LispDataType.Double)
				{
					var oId = (ObjectId)arrArgs[0].Value;
					var dt = new ScObj(oId).ScData;
					profile = dt.Prof;
					code = dt.Code;
					version = Common.Convert.ToDouble(arrArgs[1].Value);
					rc = true;
				}
			}
			else if (arrArgs.Length == 3 || arrArgs.Length == 4)
			{
				// Matches (profile code version) or (profile code version plan). With three
				// arguments the negated term is true, so arrArgs[3] is never read. With four
				// arguments it is true only for an Int16 fourth value, and otherwise the Int32
				// test decides.
				if (arrArgs[0].TypeCode == (short)LispDataType.Text
					&& arrArgs[1].TypeCode == (short)LispDataType.Text
					&& arrArgs[2].TypeCode == (short)LispDataType.Double
					&& (!(arrArgs.Length != 3 && arrArgs[3].TypeCode != (short)LispDataType.Int16) || arrArgs[3].TypeCode == (short)LispDataType.Int32))
				{
					profile = ((string)arrArgs[0].Value).ToString();
					code = ((string)arrArgs[1].Value).ToString();
					version = Common.Convert.ToDouble(arrArgs[2].Value);
					if (arrArgs.Length == 4)
						plan = System.Convert.ToInt32(arrArgs[3].Value);
					rc = true;
				}
				else if (arrArgs.Length == 3 && arrArgs[0].TypeCode == (short)LispDataType.ObjectId && arrArgs[1].TypeCode == (short)LispDataType.Double && (arrArgs[2].TypeCode == (short)LispDataType.Int16 || arrArgs[2].TypeCode == (short)LispDataType.Int32))
				{
					var oId = (ObjectId)arrArgs[0].Value;
					var dt = new ScObj(oId).ScData;
					profile = dt.Prof;
					code = dt.Code;
					version = Common.Convert.ToDouble(arrArgs[1].Value);
					plan = System.Convert.ToInt32(arrArgs[2].Value);
					rc = true;
				}

			}

			return rc;
		}
		#endregion

		#region Commands

		/// <summary>
		/// Checks the ids of the XPlan entities for one schema version. A numeric first argument
		/// (Int16, Int32 or Double) selects the version through SchemaVersion.Get; anything else
		/// keeps the drawing's version. It always returns nil.
		/// </summary>
		[LispFunction("xplangml_checkids")]
		public static ResultBuffer? LispScXPlanGMLCheckIds(ResultBuffer rb)
		{
			WriteLog("xplangml_checkids", rb);

			var version = Settings.FromDrawing().Version;

			if (rb != null)
			{
				var arrArgs = rb.AsArray();

				if (arrArgs[0].TypeCode == (short)LispDataType.Int16 || arrArgs[0].TypeCode == (short)LispDataType.Int32
					|| arrArgs[0].TypeCode == (short)LispDataType.Double)
					version = SchemaVersion.Get(Common.Convert.ToDouble(arrArgs[0].Value));
			}

			var oEntities = XEntities.Create(version);
			oEntities.CheckIds();

			return null;
		}

		/// <summary>
		/// Accepts (name), (version name) or (version id) and returns one record per
		/// distinguishable attribute of that feature. It returns nil without arguments or when no
		/// feature is found.
		/// </summary>
		[LispFunction("xplangml_getdistinguishable_attribs")]
		public static ResultBuffer? LispScXPlanGMLGetDistinguishableAttribs(ResultBuffer rb)
		{
			WriteLog("xplangml_getdistinguishable_attribs", rb);

			var version = Settings.FromDrawing().Version;
			XFeature? oFeature = null;

            if (rb != null)
            {
				var arrd = rb.AsArray();
                if (arrd[0].TypeCode == (short)LispDataType.Int16 || arrd[0].TypeCode == (short)LispDataType.Int32
                    || arrd[0].TypeCode == (short)LispDataType.Double)
                    version = SchemaVersion.Get(Common.Convert.ToDouble(arrd[0].Value));

                // A text first argument names a feature of the drawing's version; otherwise the
                // second argument gives the feature by name (text) or by id (integer) in the
                // version chosen above.
                if (arrd[0].TypeCode == (short)LispDataType.Text)
                    oFeature = version.GetFeatureByName(((string)arrd[0].Value).ToString());
                else if (arrd.Length > 1 && arrd[1].TypeCode == (short)LispDataType.Text)
                    oFeature = version.GetFeatureByName(((string)arrd[1].Value).ToString());
                else if (arrd.Length > 1 && (arrd[1].TypeCode == (short)LispDataType.Int16 || arrd[1].TypeCode == (short)LispDataType.Int32))
                    oFeature = version.GetFeatureById(System.Convert.ToInt32(arrd[1].Value));

                if (oFeature != null)
				{
					var oAttNames = oFeature.GetDistinguishableAttributes();

					var oResult = new TypedValueCollection();
					foreach (var at in oAttNames)
						oResult.AddRecord(at.AsRecord());

					rb = oResult.ToResultBuffer();
					return rb;
				}
			}

			return null;
		}


		/// <summary>
		/// Lists XPlan entities as an outer list of (ObjectId attributes Id feature-name
		/// feature-id) entries. The arguments follow xplangml_getdistinguishable_attribs, plus an
		/// optional third argument T that also includes features not found in the drawing.
		/// </summary>
		[LispFunction("xplangml_getobjects")]
		public static ResultBuffer? LispScXPlanGMLGetObjects(ResultBuffer rb)
		{
			WriteLog("xplangml_getobjects", rb);

			var version = Settings.FromDrawing().Version;
			XFeature? oFeature = null;
			bool onlyIfInDrawing = true;

            if (rb != null)
            {
				var arrd = rb.AsArray();
                if (arrd[0].TypeCode == (short)LispDataType.Int16 || arrd[0].TypeCode == (short)LispDataType.Int32
                    || arrd[0].TypeCode == (short)LispDataType.Double)
                    version = SchemaVersion.Get(Common.Convert.ToDouble(arrd[0].Value));

                if (arrd[0].TypeCode == (short)LispDataType.Text)
                    oFeature = version.GetFeatureByName(((string)arrd[0].Value).ToString());
                else if (arrd.Length > 1 && arrd[1].TypeCode == (short)LispDataType.Text)
                    oFeature = version.GetFeatureByName(((string)arrd[1].Value).ToString());
                else if (arrd.Length > 1 && (arrd[1].TypeCode == (short)LispDataType.Int16 || arrd[1].TypeCode == (short)LispDataType.Int32))
                    oFeature = version.GetFeatureById(System.Convert.ToInt32(arrd[1].Value));

                if (arrd.Length > 2 && arrd[2].TypeCode == (short)LispDataType.T_atom)
                    onlyIfInDrawing = false;
            }
                
            var oEntities = XEntities.Create(version);

			// Without a resolved feature every entity of the version is listed, and
			// onlyIfInDrawing has no effect.
			var data = oFeature == null ? oEntities : oEntities.OfType(oFeature, onlyIfInDrawing);

			var result = new TypedValueCollection();
			result.AddListBegin();

			foreach (var d in data)
			{
				result.AddListBegin();
				result.Add(d.ObjectId);
				result.Add(d.Attributes);
				result.Add(d.Id);
				result.Add(d.FeatureClass.Name);
				result.Add(d.FeatureClass.Id);
				result.AddListEnd();
			}

			result.AddListEnd();

			return result.ToResultBuffer();
		}

		/// <summary>
		/// Reads the text entities of the drawing and returns one, all, or a dialog choice. The
		/// arguments may come in any order: the first integer picks the text type (0 Text, 1
		/// PlanRecht, other values keep Text), T opens the dialog, the first text selects an entity
		/// by id or "*" for all, and nil together with a text returns only display values.
		/// </summary>
		[LispFunction("xplangml_gettexts")]
		public static object? LispScXPlanGMLGetTexts(ResultBuffer rb)
		{
			WriteLog("xplangml_gettexts", rb);

			XTextEntities? xents = null;
			XTextEntity? selText = null;
			var oSettings = Settings.FromDrawing();

			var texttype = XTextType.Text;
			string? selected = null;
			var forDialog = false;
			var onlyText = false;

			if (rb != null)
			{
				var rbArg = new TypedValueCollection(rb);
				if (rbArg.Any(i => i.IsTypeOf(LispDataType.Int16) || i.IsTypeOf(LispDataType.Int32)))
					setTextType(System.Convert.ToInt32(rbArg.FirstOrDefault(i => i.IsTypeOf(LispDataType.Int16) || i.IsTypeOf(LispDataType.Int32)).Value));

				forDialog = rbArg.Any(i => i.IsTypeOf(LispDataType.T_atom));

				// Display values alone are returned only when a text and nil are both present.
				onlyText = rbArg.Any(i => i.IsTypeOf(LispDataType.Text)) && rbArg.Any(i => i.IsTypeOf(LispDataType.Nil));

				if (rbArg.Any(i => i.IsTypeOf(LispDataType.Text)))
					selected = rbArg.FirstOrDefault(i => i.IsTypeOf(LispDataType.Text)).Value.ToString();
			}

			// The entities are read only after all arguments are parsed, because ReadEntities uses
			// the chosen text type, together with the drawing's version and plan type.
			TransactionHelper.Run(ReadEntities);

			if (forDialog)
			{
				// On OK the edited entities are written back to the drawing and the dialog's
				// selection is used; on cancel nothing is written and nothing is selected.
				using (var oDlg = new XTextDialog())
				{
					oDlg.TextEntities = xents;

					if (!string.IsNullOrEmpty(selected))
						oDlg.SelectedText = xents.FirstOrDefault(t => t.Entity.Id == selected);

					if (oDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						xents = oDlg.TextEntities;

						xents.Write();

						selText = oDlg.SelectedText;
					}
					else
						selText = null;
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(selected) && selected != "*")
					selText = xents.FirstOrDefault(t => t.Entity.Id == selected);
			}

			// With a single selection the result is its display value as a string, or its typed
			// values. With "*" the result covers all entities even after a dialog choice: dotted
			// pairs (id . display value), or the typed values of every entity one after another.
			// Otherwise the result is nil.
			if (selText != null && selected != "*")
			{
				if (onlyText)
					return selText.DisplayValue;

				var result = selText.AsTypedValues();

				return result.ToResultBuffer();
			}
			else if (selected == "*")
			{
				var result = new TypedValueCollection();

				if (onlyText)
					foreach (var a in xents)
						result.AddDottedPair(a.Entity.Id, a.DisplayValue);
				else
					foreach (var a in xents)
						result.AddRange(a.AsTypedValues());

				return result.ToResultBuffer();
			}
			else
				return null;

			// Integers other than 0 and 1 leave the text type at its default, Text.
			void setTextType(int tv)
			{
				if (tv == 0)
					texttype = XTextType.Text;
				else if (tv == 1)
					texttype = XTextType.PlanRecht;
			}

			void ReadEntities(Transaction trans)
			{
				xents = XTextEntities.ReadFromDwg(Docs.CurrentDb, trans, oSettings.Version, texttype, oSettings.PlanType);
			}
		}

		/// <summary>
		/// Returns the attribute values of one XPlan object, given by its ObjectId or by its GUID
		/// text, as an association list with the keys OBJ, GUID, XPOBJ and ATTRIBS.
		/// </summary>
		[LispFunction("xplangml_getattribs")]
		public static object? LispScXPlanGMLGetAttribs(ResultBuffer rb)
		{
			WriteLog("xplangml_getattribs", rb);

			if (rb != null)
			{
				var val = rb.AsArray()[0];

				XEntity? xent = null;
				XFeatureAttributeValues? values = null;

				if (val.IsTypeOf(LispDataType.ObjectId))
				{
					var nObj = (ObjectId)val.Value;

					TransactionHelper.Run((trans) =>
					{
						var oSettings = Settings.FromDrawing();

						var oEnt = trans.GetObject(nObj, OpenMode.ForRead);

						// A DBDictionary is read as a feature entry: its owner dictionary stores
						// it under the feature name, and NameAt recovers that name to find the
						// feature class.
						if (oEnt is DBDictionary)
						{
							var oSymTbl = trans.GetObject(oEnt.OwnerId, OpenMode.ForRead) as DBDictionary;

							if (oSymTbl != null)
								xent = XEntity.Read(trans, oSymTbl.ObjectId, nObj, oSettings.Version, oSettings.Version.GetFeatureByName(oSymTbl.NameAt(nObj)));
						}
						else
						{
							var ent = trans.GetObject(nObj, OpenMode.ForRead) as Entity;

							if (ent != null)
								xent = XEntity.Read(trans, ent, oSettings.Version);
						}

						if (xent.HasValue && xent != null)
							values = xent.Value.GetAttributeValues(trans);
					});
				}
				else if (val.IsTypeOf(LispDataType.Text))
				{
					// A text argument is looked up by GUID in the entity collection that
					// XEntities.Create builds without an explicit version.
					TransactionHelper.Run((trans) =>
					{
						var oColl = XEntities.Create();

						xent = oColl.WithGuid((string)val.Value);

						if (xent.HasValue && xent != null)
							values = xent.Value.GetAttributeValues(trans);
					});
				}
				else
					return null;

				if (xent.HasValue && values != null)
				{
					// Attributes with no values or an empty value list are removed before the list
					// is built, so only filled attributes are returned.
					values.RemoveAll(v => v.Values == null || v.Values.Count() == 0);

					var result = new TypedValueCollection();
					result.AddListBegin();
					result.AddDottedPair("OBJ", xent.Value.ObjectId);
					result.AddDottedPair("GUID", xent.Value.Id);
					result.AddDottedPair("XPOBJ", xent.Value.FeatureClass.Name);
					result.AddDottedPair("ATTRIBS", values.ToTypedValue());
					result.AddListEnd();

					return result.ToResultBuffer();
				}
			}

			return null;
		}

		/// <summary>
		/// T opens the overview dialog for selection and returns the selected items as one list. An
		/// ObjectId refreshes a visible palette for that object. nil refreshes a visible palette or
		/// shows a hidden one.
		/// </summary>
		[LispFunction("xplangml_overview")]
		public static ResultBuffer? LispScXPlanGMLOverview(ResultBuffer rb)
		{
			WriteLog("xplangml_overview", rb);

			var forExport = false;
			var canShow = false;
			ObjectId? oId = null;

			if (rb != null)
			{
				var args = rb.AsArray();

				forExport = args[0].IsTypeOf(LispDataType.T_atom);
				canShow = args[0].IsTypeOf(LispDataType.Nil);
				if (args[0].IsTypeOf(LispDataType.ObjectId))
					oId = (ObjectId)args[0].Value;
			}

			if (forExport)
			{
				if (XOverviewDialog.ShowForSelection(out SchemaVersion? version, out IEnumerable<XOverviewItem>? items))
				{
					ResultBuffer? retVal = null;

					TransactionHelper.Run((oTrans) =>
					{
						var result = new TypedValueCollection();

						result.AddListBegin();

						// Each selected item appends its own entries inside the shared
						// transaction; ToArray fixes the selection before the loop runs.
						foreach (var item in items.Where(i => i.Selected).ToArray())
						{
							item.AddTo(oTrans, ref result);
						}

						result.AddListEnd();

						retVal = result.ToResultBuffer();
					});

					return retVal;
				}

				return null;
			}
			else
			{
				if (oId != null && oId != ObjectId.Null)
				{
					if (XOverviewPalette.Visible)
						XOverviewPalette.ReRead(oId.Value);
				}
				else
				{
					// With no arguments at all canShow stays false, so a hidden palette is
					// refreshed only when visible and never opened.
					if (XOverviewPalette.Visible)
						XOverviewPalette.ReRead();
					else if (canShow)
						XOverviewPalette.Show();
				}

				return null;
			}
		}

		/// <summary>
		/// Returns the case data of an object's profile and code for one schema version. Without
		/// arguments the object is picked; otherwise GetInformationFromInput decodes the arguments
		/// and an unmatched pattern returns nil. The result is an association list with the keys
		/// PROF, CODE, VALID, FLAECHE, MITSYMB and CASE_ID.
		/// </summary>
		[LispFunction("xplangml_data_getcase")]
		public static object? LispScXPlanGMLDataGetCase(ResultBuffer rb)
		{
			WriteLog("xplangml_data_getcase", rb);

			double? version = null;
			string? profile = null;
			string? code = null;
			int? plan = null;
			var settings = Settings.FromDrawing(Docs.CurrentDb);

			if (rb == null)
			{// no arguments, so the object must be selected
				var dt = GetDataFromObject();
				if (dt != null)
				{
					profile = dt.Prof;
					code = dt.Code;
				}
			}
			else
			{

				TypedValue[] arrArgs = rb.AsArray();

				// Error in Funktionsaufruf
				if (!GetInformationFromInput(rb.AsArray(), settings, out version, out profile, out code, out plan))
					return null;
			}

			// Only the no-argument path can reach this point with version still null, so it falls
			// back to the drawing's release.
			if (version == null)
				version = settings.Version.Release;

			// The version must be one of SchemaVersion.AvailableVersions; a pick that was
			// cancelled leaves profile and code empty and ends in nil.
			if (!string.IsNullOrEmpty(profile) && !string.IsNullOrEmpty(code) && version != null
				&& SchemaVersion.AvailableVersions.Contains((double)version))
			{
				// Without a plan argument, the drawing's plan type decides which relation of the
				// profile and code is used.
				var xp = ScObjDataXPlan.GetData(profile, code, (PlanType)(plan ?? (int)settings.PlanType));
				var caseId = xp.GetIdForSchema((double)version);

				if (caseId != null)
				{
					var result = new TypedValueCollection();
					result.AddListBegin();
					result.AddDottedPair("PROF", profile);
					result.AddDottedPair("CODE", code);
					// VALID and MITSYMB are 1 or 0, and FLAECHE is the topology as an integer.
					result.AddDottedPair("VALID", xp.ValidationState == ScDataState.Valid ? 1 : 0);
					result.AddDottedPair("FLAECHE", xp.Topology.ToInt());
					result.AddDottedPair("MITSYMB", xp.HasSymbol ? 1 : 0);
					result.AddDottedPair("CASE_ID", caseId.Value);
					result.AddListEnd();

					return result.ToResultBuffer();
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the geometry type of a feature as an integer. The version comes from the first
		/// Double argument, otherwise from the drawing. The feature comes from the first text
		/// (name) or else the first integer (id). Integers here are feature ids, never versions.
		/// </summary>
		[LispFunction("xplangml_data_getgtype")]
		public static object? LispScXPlanGMLDataGetGtype(ResultBuffer rb)
		{
			WriteLog("xplangml_data_getgtype", rb);

			if (rb != null)
			{
				SchemaVersion? version = null;

				var settings = Settings.FromDrawing();

				var arg = new TypedValueCollection(rb);

				if (arg.Any(i => i.IsTypeOf(LispDataType.Double)))
					version = SchemaVersion.Get((double)arg.FirstOrDefault(i => i.IsTypeOf(LispDataType.Double)).Value);

				if (version == null)
					version = settings.Version;

				if (version == null)
					return null;
				else
				{
					XFeature? oFeature = null;

					if (arg.Any(i => i.IsTypeOf(LispDataType.Text)))
						oFeature = version.GetFeatureByName(((string)arg.FirstOrDefault(i => i.IsTypeOf(LispDataType.Text)).Value).ToString());
					else if (arg.Any(i => i.IsTypeOf(LispDataType.Int16) || i.IsTypeOf(LispDataType.Int32)))
						oFeature = version.GetFeatureById(System.Convert.ToInt32(arg.FirstOrDefault(i => i.IsTypeOf(LispDataType.Int16) || i.IsTypeOf(LispDataType.Int32)).Value));

					if (oFeature != null)
						return (int)oFeature.GeometryType;

					return null;
				}
			}
			else
				return null;
		}

		/// <summary>
		/// Returns the PPO attribute name for an object's profile and code. The object is picked
		/// inline when there are no arguments; otherwise the arguments are read as in
		/// GetInformationFromInput.
		/// </summary>
		[LispFunction("xplangml_data_getppoattname")]
		public static string? LispScXPlanGMLDataGetPPOAttName(ResultBuffer rb)
		{
			WriteLog("xplangml_data_getppoattname", rb);

			// Profile and code start as empty strings, so a cancelled pick fails the check at the
			// end and returns nil.
			var profile = "";
			var code = "";

			var settings = Settings.FromDrawing(Docs.CurrentDb);

			double? version = settings.Version.Release;
			int? plan = (int)settings.PlanType;

			if (rb == null)
			{// no arguments, so the object must be selected

				var peo = new PromptEntityOptions("\nWählen Sie ein SelraTix-Objekt: ") { AllowNone = true, AllowObjectOnLockedLayer = true };
				peo.SetRejectMessage("Ungültiges Objekt!");
				peo.AddAllowedClass(typeof(Polyline), true);
				peo.AddAllowedClass(typeof(Polyline2d), true);
				peo.AddAllowedClass(typeof(DBPoint), true);
				peo.AddAllowedClass(typeof(BlockReference), true);

				var per = Docs.CurrentEd.GetEntity(peo);

				if (per.Status == PromptStatus.OK && per.ObjectId != ObjectId.Null)
				{
					var dt = new ScObj(per.ObjectId).ScData;
					profile = dt.Prof;
					code = dt.Code;
				}
			}
			else
			{
				TypedValue[] arrArgs = rb.AsArray();

				// Error in Funktionsaufruf
				if (!GetInformationFromInput(rb.AsArray(), settings, out version, out profile, out code, out plan))
					return null;
			}

			// The version is checked against AvailableVersions before SchemaVersion.Get resolves
			// it.
			if (profile != "" && code != "" && version != null && SchemaVersion.AvailableVersions.Contains((double)version))
			{
				var scposChemaVersion = SchemaVersion.Get((double)version);

				return scposChemaVersion.GetPPOAttNameForScObject(profile, code);
			}

			return null;
		}

		[LispFunction("xplangml_data_reset")]
		public static object? LispScXPlanGMLDataReset(ResultBuffer rb)
		{
			WriteLog("xplangml_data_reset", rb);

			// The cache is cleared only when the function is called with no arguments; any
			// argument makes the call do nothing, and the result is always nil.
			if (rb == null)
			{
				ScObjDataXPlan.Reset();
			}
			return null;
		}

		/// <summary>
		/// Takes a single file name and returns (name release plan-name plan-type properties).
		/// Properties is a list of dotted pairs, or nil when the file has none. A missing file
		/// returns a message string, and an unreadable file or an unknown plan type returns the
		/// file info's error message.
		/// </summary>
		[LispFunction("xplangml_file_info")]
		public static object? LispScXPlanFileInfo(ResultBuffer rb)
		{
			WriteLog("xplangml_file_info", rb);

			if (rb != null)
			{
				var result = new TypedValueCollection(rb);

				if (result.Count == 1 && result[0].IsTypeOf(LispDataType.Text))
				{
					var fName = ((string)result[0].Value).ToString();
					if (!string.IsNullOrEmpty(fName))
					{
						if (!System.IO.File.Exists(fName))
							return "Datei existiert nicht!";

						var fInfo = XPlanFileInfo.FromFile(fName);

						if (!fInfo.IsValid || fInfo.PlanType == PlanType.Unknown)
							return fInfo.ErrorMessage;

						// The argument collection is cleared and reused to build the result.
						result.Clear();
						result.AddListBegin();
						result.Add(fName);
						result.Add(fInfo.Schema.Release);
						result.Add(fInfo.PlanName);
						result.Add((int)fInfo.PlanType);
						if (fInfo.Properties.Count > 0)
						{
							result.AddListBegin();
							foreach (var kvp in fInfo.Properties)
								result.AddDottedPair(kvp.Key, kvp.Value);
							result.AddListEnd();
						}
						else
							result.AddNil();

						result.AddListEnd();

						return result.ToResultBuffer();
					}
				}

			}
			return null;
		}

		/// <summary>
		/// Writes GML for drawing objects or for a single point. The arguments may come in any
		/// order; defaults are 3 dimensions, srsDimension 2 and precision 3.2. Any argument of
		/// another type throws an ArgumentException that names it.
		/// </summary>
		[LispFunction("xplangml_geom_asgml")]
		public static object? LispScXPlanGMLGeomAsGml(ResultBuffer rb)
		{
			WriteLog("xplangml_geom_asgml", rb);

			if (rb != null)
			{
				var args = new TypedValueCollection(rb);

				ObjectIdCollection geoms = new ObjectIdCollection();

				var dimension = 3;
				var srsDim = 2;
				var targets = 0;
				var precision = 3.2;
				GeometryType gtype = GeometryType.None;
				string? srsName = null;
				string? version = null;
				string? gml = null;
				Point3d position = Point3d.Origin;

				for (var a = 0; a < args.Count; a++)
				{
					var arg = args[a];

					if (arg.IsTypeOf(LispDataType.ObjectId))
						AddObjectId((ObjectId)arg.Value, ref geoms, ref gtype);
					else if (arg.IsTypeOf(LispDataType.Double))
						precision = (double)arg.Value < 3.2 ? 3.1 : 3.2;
					else if (arg.IsTypeOf(LispDataType.ListBegin))
					{
						// lese bis ListEnd
						do
						{
							// Items inside a nested list are read up to its ListEnd, and only
							// ObjectIds among them are kept; the outer loop then steps past the
							// ListEnd.
							a++;
							if (args[a].IsTypeOf(LispDataType.ObjectId))
								AddObjectId((ObjectId)args[a].Value, ref geoms, ref gtype);
						} while (!args[a].IsTypeOf(LispDataType.ListEnd));
					}
					else if (arg.IsTypeOf(LispDataType.Point3d))
					{
						position = (Point3d)arg.Value;
						gtype = GeometryType.Point;
					}
					else if (arg.IsTypeOf(LispDataType.Point2d))
					{
						var p2d = (Point2d)arg.Value;
						position = new Point3d(p2d.X, p2d.Y, 0);
						gtype = GeometryType.Point;
					}
					else if (arg.IsTypeOf(LispDataType.Text))
					{
						var s = ((string)arg.Value).ToString().Trim();

						// A text beginning with URN: or EPSG: is used as srsName unchanged.
						// SRSNAME="EPSG:4326" gives EPSG:4326: the part after the first '=' with
						// its quotes trimmed. Any other text is taken as the version.
						if (s.ToUpper().StartsWith("URN:") || s.ToUpper().StartsWith("EPSG:"))
							srsName = s;
						else
						if (s.ToUpper().StartsWith("SRSNAME="))
							srsName = s.Split('=')[1].Trim('"');
						else
							version = s;
					}
					else if (args[a].IsTypeOf(LispDataType.Int16) || args[a].IsTypeOf(LispDataType.Int32))
					{
						var iVal = System.Convert.ToInt32(arg.Value);
						// Integers are positional: the first is the geometry type, the second
						// srsDim and the third dimension; further integers only raise the counter
						// and change nothing.
						if (targets == 0)
							gtype = (GeometryType)iVal;
						else if (targets == 1)
							srsDim = iVal;
						else if (targets == 2)
							dimension = iVal;

						targets++;
					}
					else
						throw new System.ArgumentException("Das Argument ist ungültig: " + ((arg.Value == null) ? "null" : arg.Value.ToString()) + "!");
				}

				// Collected objects take priority; a point is written only when no objects were
				// given and the geometry type is Point, and otherwise nil is returned.
				if (geoms.Count > 0)
				{
					gml = GMLWriter.Get(geoms, gtype, precision, srsName, version, srsDim, dimension);
				}
				else if (gtype == GeometryType.Point)
				{
					gml = GMLWriter.Get(position, precision, srsName, version, srsDim, dimension);
				}

				return gml;
			}

			return null;
		}

		/// <summary>
		/// (gml) returns a description of the geometry, and (gml T) draws it in model space and
		/// returns the ObjectIds of the new entities. Any other argument pattern, or GML the reader
		/// rejects, returns nil.
		/// </summary>
		[LispFunction("xplangml_geom_fromgml")]
		public static object? LispScXPlanGMLGeomFromGml(ResultBuffer rb)
		{
			WriteLog("xplangml_geom_fromgml", rb);

			var args = new TypedValueCollection(rb);
			var drawGeom = false;

			if (args.Count == 1 && args[0].IsTypeOf(LispDataType.Text))
			{// nur die Geometrie soll ausgelesen werden
			}
			else if (args.Count == 2 && args[0].IsTypeOf(LispDataType.Text) && args[1].IsTypeOf(LispDataType.T_atom))
				// Die Geometrie soll erzeugt werden
				drawGeom = true;
			else
				return null;

			GMLReader reader = new GMLReader(((string)args[0].Value).ToString());

			if (!reader.IsValid)
				return null;

			if (drawGeom)
			{
				var result = new TypedValueCollection();
				TransactionHelper.Run(oTrans =>
				{
					var oBlkTbl = oTrans.GetObject(Docs.CurrentDb.BlockTableId, OpenMode.ForRead) as BlockTable;
					var oBlkRec = oTrans.GetObject(oBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

					if (reader.GeometryType == GeometryType.Point)
					{
						// A point is drawn as a circle of radius 5 around the position, normal to
						// the Z axis, because a point has no curve to draw.
						var circ = new Circle(reader.Position, Vector3d.ZAxis, 5);

						result.Add(oBlkRec.AppendEntity(circ));
						oTrans.AddNewlyCreatedDBObject(circ, true);
					}
					else
					{
						foreach (var cur in reader.Curves)
						{
							result.Add(cur.Draw(oTrans));
						}
					}

				});

				return result.ToResultBuffer();
			}
			else
			{
				var result = new TypedValueCollection();
				result.AddListBegin();

				// The description list starts with the geometry type as an integer, followed by
				// the position for a point or by one sub-list per curve for lines and polygons.
				result.Add((int)reader.GeometryType);
				if (reader.GeometryType == GeometryType.Point)
					result.Add(reader.Position);
				if (reader.GeometryType == GeometryType.Line || reader.GeometryType == GeometryType.Polygon)
				{
					foreach (var cur in reader.Curves)
					{
						result.AddListBegin();
						result.AddRange(cur.AsList());

						// Polygon muss mit dem Startpunkt enden
						if (cur.Closed)
						{
							result.AddListBegin();
							// Group codes 10 and 42 follow the polyline vertex and bulge layout;
							// the extra vertex repeats the last end point with bulge 0, so a
							// closed ring ends on its start.
							result.Add(new TypedValue(10, cur.Last.End));
							result.Add(new TypedValue(42, 0.0));
							result.AddListEnd();
						}

						result.AddListEnd();
					}
				}

				result.AddListEnd();

				rb = result.ToResultBuffer();

				return rb;
			}
		}

		[LispFunction("xplangml_data_displayvalue")]
		public static object? LispScXPlanGMLDataDisplayValue(ResultBuffer rb)
		{
			WriteLog("xplangml_data_displayvalue", rb);

			if (rb != null)
			{
				var result = new TypedValueCollection(rb);

				// Expects (version feature attribute value), where the version is an Int16 or a
				// Double, and returns the attribute's display value for the given raw value.
				if ((result[0].IsTypeOf(LispDataType.Int16) || result[0].IsTypeOf(LispDataType.Double))
					&& result[1].IsTypeOf(LispDataType.Text) && result[2].IsTypeOf(LispDataType.Text) && result[3].IsTypeOf(LispDataType.Text))
				{
					var version = SchemaVersion.Get(Common.Convert.ToDouble(result[0].Value));
					var oName = (string)result[1].Value;
					var attName = (string)result[2].Value;
					var val = (string)result[3].Value;

					var retval = XFeatureAttribute.GetDisplayValue(version, oName, attName, val);

					return retval;
				}
			}

			return null;
		}

		[LispFunction("xplangml_schema_default")]
		public static object? LispScXPlanGMLSchemaDefault(ResultBuffer rb)
		{
			WriteLog("xplangml_schema_default", rb);

			// Returns only the default schema, in the same list layout as one entry of
			// xplangml_schema_list.
			var schema = SchemaVersion.Default;

			var coll = new TypedValueCollection();

			AddSchema(coll, schema);

			var result = coll.ToResultBuffer();

			return result;
		}

		[LispFunction("xplangml_schema_list")]
		public static ResultBuffer? LispScXPlanGMLSchemaList(ResultBuffer rb)
		{
			WriteLog("xplangml_schema_list", rb);

			var coll = new TypedValueCollection();
			coll.AddListBegin();
			// Each available schema becomes one sub-list inside a single outer list.
			foreach (var schema in SchemaVersion.Available)
				AddSchema(coll, schema);
			coll.AddListEnd();

			if (coll.Count > 0)
			{
				var result = coll.ToResultBuffer();

				return result;
			}
			else
				return null;
		}

		/// <summary>
		/// Appends (database-file release display-name namespace schema-location plan-records...)
		/// for one schema version. The plan records are the rows of qry_PLANS, read from the
		/// schema's SQLite file; when the query gives null or no rows, the list ends after the five
		/// fixed values.
		/// </summary>
		private static void AddSchema(TypedValueCollection coll, SchemaVersion version)
		{
			coll.AddListBegin();
			coll.Add(version.DatabaseFile);
			coll.Add(version.Release);
			coll.Add(version.DisplayName);
			coll.Add(version.Namespace);
			coll.Add(version.SchemaLocation);

			var data = ADO.SQLite.Select(version.DatabaseFile, "select * from qry_PLANS", out string errMsg);
			if (data != null && data.Rows.Count > 0)
				coll.AddRecords(data, false);

			coll.AddListEnd();
		}

		[LispFunction("xplangml_export_table")]
		public static void LispScXPlanGMLExportTable(ResultBuffer rb)
		{
			WriteLog("xplangml_export_table", rb);

			// Without arguments the drawing's version is used; a single numeric argument selects
			// that version; any other argument pattern falls back to SchemaVersion.Default, not to
			// the drawing's version.
			var version = SchemaVersion.Default;
			if (rb == null)
				version = Settings.FromDrawing().Version;
			else
			{
				var arg = rb.AsArray();
				if (arg.Length == 1 && (arg[0].IsTypeOf(LispDataType.Double) || arg[0].IsTypeOf(LispDataType.Int16) || arg[0].IsTypeOf(LispDataType.Int32)))
				{
					version = SchemaVersion.Get(Common.Convert.ToDouble(arg[0].Value));
				}
			}

			using (var oDlg = new ExportTableDialog())
			{
				oDlg.Version = version;

				oDlg.ShowDialog();

				// Changed relations invalidate the cached object data, as in the
				// ScXPlanExportTable command.
				if (oDlg.RelationsModified)
					ScObjDataXPlan.Reset();
			}
		}

		[LispFunction("xplangml_import_table")]
		public static ResultBuffer? LispScXPlanGMLImportTable(ResultBuffer rb)
		{
			WriteLog("xplangml_import_table", rb);

			// The version is chosen as in xplangml_export_table, and an optional second numeric
			// argument selects the import schema, which otherwise defaults to id 1.
			var version = SchemaVersion.Default;
			var schema = new XImportSchema(1);
			if (rb == null)
				version = Settings.FromDrawing().Version;
			else
			{
				var arg = rb.AsArray();
				if ((arg.Length == 1 || arg.Length == 2))
				{
					if (arg[0].IsTypeOf(LispDataType.Double) || arg[0].IsTypeOf(LispDataType.Int16) || arg[0].IsTypeOf(LispDataType.Int32))
					{
						version = SchemaVersion.Get(Common.Convert.ToDouble(arg[0].Value));
					}

					if (arg.Length == 2 && (arg[1].IsTypeOf(LispDataType.Double) || arg[1].IsTypeOf(LispDataType.Int16) || arg[1].IsTypeOf(LispDataType.Int32)))
					{
						schema = new XImportSchema(System.Convert.ToInt32(arg[1].Value));
					}
				}
			}

			using (var oDlg = new ImportTableDialog())
			{
				oDlg.Version = version;
				oDlg.SelectedSchema = schema;

				oDlg.ShowDialog();
				// The record of the schema left selected in the dialog (ID, NAME, DESC) is
				// returned whatever the dialog result was.
				schema = oDlg.SelectedSchema;

				var result = new Common.DataRecord()
				{
					{ "ID", schema.Id },
					{ "NAME", schema.Name },
					{ "DESC", schema.Description }
				};

				var rc = new TypedValueCollection();
				rc.AddRecord(result);

				return rc.ToResultBuffer();
			}
		}

		/// <summary>
		/// Finds or creates the case for a feature and its attributes, and returns it as an
		/// exchange record. The arguments are: a version number (required), an optional import
		/// schema id, a feature name, a geometry type integer, and a nested attribute list. Any
		/// missing requirement returns nil.
		/// </summary>
		[LispFunction("xplangml_import_getcase")]
		public static ResultBuffer? LispScXPlanGMLImportGetCase(ResultBuffer rb)
		{
			ResultBuffer? retVal = null;

			WriteLog("xplangml_import_getcase", rb);

			SchemaVersion? version = null;
			XImportSchema? schema = null;
			XFeature? feature = null;
			var atts = new XCaseAttributes();
			var gType = GeometryType.None;

			if (rb == null)
				return null;

			var args = new TypedValueCollection(rb);

			if (args.Count > 0 && args.IsNumber(0))
				version = SchemaVersion.Get(Common.Convert.ToDouble(args[0].Value));
			else
				return null;

			var iSchemaId = args.GetInt(1);
			if (iSchemaId != null)
				schema = new XImportSchema(iSchemaId.Value);

			try
			{
				// Errors raised while resolving the feature name are printed to the editor and end
				// the call with nil.
				if (args[2].IsTypeOf(LispDataType.Text))
					feature = XFeature.ByName(version, ((string)args[2].Value).ToString(), true);
			}
			catch (System.Exception err)
			{
				Docs.CurrentEd.WriteMessage("\r\n" + err.Message);
				return null;
			}

			if (feature == null)
				return null;
			else
			{
				// Only features listed as values of the version's ObjectsForCases can have cases.
				if (!version.ObjectsForCases.Values.Contains(feature.Name))
					return null;

				var iGeomType = args.GetInt(3);
				if (iGeomType != null)
					gType = iGeomType.Value.ToGeometryType();

				// Attribute werden von ( bis )  ausgelesen
				// je Attribut steht der Name mit dem Wert ( rechtsPlan ... Wert ...)
				// bzw. als geschachtelter Wert mit mehreren Namen und dazugehörigen Werten

				var index = args.FindIndex(v => v.IsTypeOf(LispDataType.ListBegin));
				// FindIndex returns -1 when there is no attribute list, and index 0 would be the
				// version itself, so only a list after the first argument is scanned.
				if (index > 0)
				{
					// lvl counts the open parentheses, starting at 1 for the list just found; a
					// ListBegin raises it, and a ListEnd or DottedPair lowers it and clears the
					// pending name and value. Trace: ("xplan:name" . "X") gives ListBegin (lvl 2),
					// the name text (becomes "name"), the value text, then DottedPair, which adds
					// the attribute and returns lvl to 1. The outer ListEnd brings lvl to 0 and
					// ends the loop.
					var lvl = 1;
					string? attname = null;
					string? attval = null;
					do
					{
						index++;
						var arg = args[index];

						if (arg.IsTypeOf(LispDataType.ListEnd) || arg.IsTypeOf(LispDataType.DottedPair))
						{// End eines Wertes
							// An attribute is added only when a dotted pair closes it and both its
							// name and value are longer than one character. Names are matched
							// case-insensitively against the feature's attributes, and unknown
							// names are dropped.
							if (arg.IsTypeOf(LispDataType.DottedPair) && attname != null && attname.Length > 1 && attval != null && attval.Length > 1)
							{   // Attributwert hinzufügen
								var att = feature.Attributes.FirstOrDefault(a => a.Name.ToUpper() == attname.ToUpper());

								if (att != null)
									atts.Add(new XCaseAttribute(version, att, attval));
							}

							lvl--;
							attname = null;
							attval = null;
						}
						else if (arg.IsTypeOf(LispDataType.ListBegin))
							lvl++;
						else if (arg.IsTypeOf(LispDataType.Text) && lvl == 2 && attname == null)
						{
							attname = (string)arg.Value;
							if (attname.Contains(':'))
								attname = attname.Split(':').Last();
						}
						else if (arg.IsTypeOf(LispDataType.Text) && lvl == 2 && attname != null && attname.Length > 1 && attval == null)
						{
							attval = (string)arg.Value;
						}
						else if (arg.IsTypeOf(LispDataType.Text) && lvl == 4 && attname != null && attname.Length > 1)
						{
							if (attval == null)
							{
								// At nesting level 4 the first text opens a composite value as "("
								// + text + ","; every later text at that level is appended to it.
								attval = "(" + (string)arg.Value + ",";
							}
							else
							{
								attval += (string)arg.Value + ",";
							}
						}
					}
					while (lvl > 0);
				}

				try
				{
					var oCase = XCase.GetOrCreateFor(version, feature, gType, atts);

					// Only a case with a positive id counts as found; anything else leaves the
					// result nil.
					if (oCase != null && oCase.Id > 0)
					{

						// The exchange record combines version, import schema and case; the schema
						// is null when no schema id was given.
						var oResult = new XExchange(version, schema, oCase);
						var rc = new TypedValueCollection(oResult.AsRecord());
						retVal = rc.ToResultBuffer();
					}
				}
				catch (System.Exception err1)
				{
					// Failures are shown in the editor with their stack trace and also stored
					// through ScError, and the function then returns nil.
					Docs.CurrentEd.WriteMessage(err1.Message + "\r\n" + err1.StackTrace);
					ScError.Add("LispScXPlanGMLImportGetCase", err1.Message + "\r\n" + err1.StackTrace, "Meldung");
				}

				return retVal;
			}
		}

		[LispFunction("xplangml_rebuild_inheritance")]
		public static object? LispScXPlanGMLRebuildInheritance(ResultBuffer rb)
		{
			WriteLog("xplangml_rebuild_inheritance", rb);

			// Without arguments the drawing's version is rebuilt; with arguments only a numeric
			// first argument selects a version, and anything else leaves version null so nothing
			// is rebuilt.
			SchemaVersion? version = null;
			if (rb == null)
				version = Settings.FromDrawing().Version;
			else
			{
				var args = new TypedValueCollection(rb);

				if (args.Count > 0 && args.IsNumber(0))
					version = SchemaVersion.Get(Common.Convert.ToDouble(args[0].Value));
			}

			if (version != null)
				version.RebuildInheritance();

			return null;
		}
		#endregion

		#region Select
		[LispFunction("xplangml_selectcity")]
		public static ResultBuffer? LispScXPlanGMLSelectCity(ResultBuffer rb)
		{
			WriteLog("xplangml_selectcity", rb);

			// The city dialog opens only for a call without arguments; OK with a valid city
			// returns its fields as a dictionary result buffer.
			if (rb == null)
			{
				using (var dlg = new CityItemSelectionDialog())
				{
					if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						var selectedCity = dlg.SelectedCity;

						if (selectedCity.IsValid)
						{
							rb = selectedCity.AsDictionary().CreateResultBuffer();
							return rb;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Lets the user choose one XPlan entity and returns it in the entry layout of
		/// xplangml_getobjects. The arguments match that function. No candidates return nil, and a
		/// single candidate is returned without asking. Several candidates start an interactive
		/// pick, in which the drawing and a dialog list highlight the same entity.
		/// </summary>
		[LispFunction("xplangml_selectobject")]
		public static ResultBuffer? LispScXPlanGMLSelectObject(ResultBuffer rb)
		{
			WriteLog("xplangml_selectobject", rb);

			var version = Settings.FromDrawing().Version;
			XFeature? oFeature = null;
			bool onlyIfInDrawing = true;

			if (rb != null)
			{
				var args = rb.AsArray();
				if (args[0].IsTypeOf(LispDataType.Int16) || args[0].IsTypeOf(LispDataType.Int32) || args[0].IsTypeOf(LispDataType.Double))
					version = SchemaVersion.Get(Common.Convert.ToDouble(args[0].Value));

				if (args[0].IsTypeOf(LispDataType.Text))
					oFeature = version.GetFeatureByName(((string)args[0].Value).ToString());
				else if (args.Length > 1 && args[1].IsTypeOf(LispDataType.Text))
					oFeature = version.GetFeatureByName(((string)args[1].Value).ToString());
				else if (args.Length > 1 && (args[1].IsTypeOf(LispDataType.Int16) || args[1].IsTypeOf(LispDataType.Int32)))
					oFeature = version.GetFeatureById(System.Convert.ToInt32(args[1].Value));

				if (args.Length > 2 && args[2].IsTypeOf(LispDataType.T_atom))
					onlyIfInDrawing = false;
			}

			var oEntities = XEntities.Create(version);
			var data = oFeature == null ? oEntities : oEntities.OfType(oFeature, onlyIfInDrawing);

			if (data.Count() == 0)
				return null;

			XEntity? feature = null;

			if (data.Count() == 1)
				feature = data.First();
			else
			{
				using (var dlg = new XEntityDialog())
				{
					// The transaction lets the candidates be opened for write and restyled for
					// display; it is aborted at the end, so their line weight and colour changes
					// never reach the drawing.
					using (Transaction oTransaction = Docs.CurrentDb.TransactionManager.StartTransaction())
					{
						Entity? oCurrent = null;
						Autodesk.AutoCAD.GraphicsInterface.TransientManager oTM;
						IntegerCollection oViews;
						int selColor;
						var graphics = new List<Entity>();

						bool pointSelection = false;

						foreach (var d in data)
						{
							// The last flag forces objects on locked layers open too; every
							// candidate starts with line weight 0 and colour 256 (ByLayer) so that
							// only the highlighted one stands out.
							var entity = oTransaction.GetObject(d.ObjectId, OpenMode.ForWrite, false, true) as Entity;
							if (entity != null)
							{
								if (!entity.IsWriteEnabled) entity.UpgradeOpen();

								entity.LineWeight = LineWeight.LineWeight000;
								entity.ColorIndex = 256;

								graphics.Add(entity);
							}
						}

						oTM = Autodesk.AutoCAD.GraphicsInterface.TransientManager.CurrentTransientManager;

						var mode = Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode.DirectTopmost;

						oViews = braraVia.AutoCAD.View.GetViewportNumbers();

						var oSize = braraVia.AutoCAD.View.CurrentSize();

						// OSMODE is saved and set to 0 so the point prompt does not snap, and
						// LWDISPLAY is set to 1 so the heavier highlight line weight shows. A
						// SELECTIONEFFECTCOLOR of 0 is replaced by colour index 1.
						object oSnap = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("OSMODE");
						selColor = System.Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("SELECTIONEFFECTCOLOR"));
						if (selColor == 0)
							selColor = 1;
						Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", 0);
						Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LWDISPLAY", 1);

						// Each candidate is drawn as a DirectTopmost transient in the current
						// viewports, so it stays visible above the drawing while the cursor moves.
						foreach (var ent in graphics)
							oTM.AddTransient(ent, mode, 128, oViews);

						// Restores the previous entity to its base style before the new one gets
						// line weight 2.00 mm and the selection colour; highlighting the same
						// entity again does nothing.
						void Highlight(Entity ent)
						{
							if (oCurrent != null && oCurrent.ObjectId != ent.ObjectId)
							{
								oCurrent.LineWeight = LineWeight.LineWeight000;
								oCurrent.ColorIndex = 256; // BYLAYER
								oCurrent.Unhighlight();
								oTM.UpdateTransient(oCurrent, oViews);
							}

							if (oCurrent == null || oCurrent.ObjectId != ent.ObjectId)
							{
								oCurrent = ent;

								oCurrent.LineWeight = LineWeight.LineWeight200;
								oCurrent.ColorIndex = selColor;
								oTM.UpdateTransient(oCurrent, oViews);

							}
						}

						// ======================== Dialog
						// ============= Mouse
						void iMouseMoved(object sender, Autodesk.AutoCAD.EditorInput.PointMonitorEventArgs e)
						{
							// World Position der Maus
							try
							{
								var ptPoint = e.Context.PointComputed ? e.Context.ComputedPoint : e.Context.RawPoint;

								// Picks the entity under the cursor in stages: the smallest
								// distance from the cursor to the entity, then the smallest
								// distance from the cursor to the entity's centre, then the
								// shortest length. Each stage keeps only the tied group. Any ties
								// left are sorted by descending handle value, so the highest
								// handle wins.
								var oEnts = graphics.GroupBy(i => i.GetNearestPoint(ptPoint).DistanceTo(ptPoint)).OrderBy(i => i.Key).First().
											GroupBy(i => i.GetCenter().DistanceTo(ptPoint)).OrderBy(i => i.Key).First().
											GroupBy(i => i.GetLength()).OrderBy(i => i.Key).First().
											ToList();

								if (oEnts.Count > 1)
								{
									oEnts.Sort((e1, e2) => e2.ObjectId.Handle.Value.CompareTo(e1.ObjectId.Handle.Value));

								}

								var oSel = oEnts[0];

								Highlight(oSel);

								if (oCurrent != null)
								{
									var a = data.First(i => i.ObjectId == oCurrent.Id);

									// The tooltip shows the AutoCAD class and layer of the
									// highlighted entity, then its feature class and Id.
									string msg = oCurrent.ObjectId.ObjectClass.Name + " auf dem Layer " + oCurrent.Layer + "\r\n" + a.FeatureClass?.ToString() + " (" + a.Id + ")";

									e.AppendToolTipText(msg);
								}
							}
							catch (System.Exception err)
							{
								string sErr = err.Message;
							}
						}

						void HighlightOnForm(object sender, XEntityEventArgs args)
						{
							// A row highlighted in the dialog highlights the matching transient
							// entity in the drawing.
							if (args.Entity.ObjectId != ObjectId.Null)
							{
								var oEnt = graphics.FirstOrDefault(e => e.ObjectId == args.Entity.ObjectId);
								if (oEnt != null)
									Highlight(oEnt);
							}
						}

						void FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs args)
						{
							// When the dialog closes while the point prompt is still waiting, the
							// dialog's selection becomes the result and ESC cancels the prompt.
							// pointSelection is already false when the code closes the dialog
							// itself, so the point pick is then kept.
							if (pointSelection)
							{
								if (!dlg.SelectedEntity.HasValue)
									feature = null;
								else
									feature = dlg.SelectedEntity.Value;

								Docs.CurrentDoc.SendStringToExecute("\u001B", false, false, false);
							}
						}

						Docs.CurrentEd.PointMonitor += new Autodesk.AutoCAD.EditorInput.PointMonitorEventHandler(iMouseMoved);

						dlg.Items = data;
						dlg.TopMost = true;
						dlg.Highlighted += HighlightOnForm;
						dlg.FormClosed += FormClosed;
						dlg.Show();

						AcadApp.SetFocusToAutoCAD();

						try
						{
							// Punkt-Selektion starten
							pointSelection = true;

							var oPr = Docs.CurrentEd.GetPoint("\r\nWählen Sie ein Objekt: ");

							// OK or Enter takes the entity highlighted under the cursor; after ESC
							// from FormClosed the status is Cancel, so the dialog's choice is
							// kept.
							if ((oPr.Status == PromptStatus.OK || oPr.Status == PromptStatus.None) && oCurrent != null)
								feature = data.Where(i => i.ObjectId == oCurrent.Id).First();

							// Punkt-Selektion beenden, Form-Highlit ermöglichen
							pointSelection = false;

							dlg.Close();
						}
						catch (System.Exception err)
						{
							string errMsg = err.Message;
						}
						finally
						{
							// The transients are erased in finally so the temporary graphics leave
							// the screen even when the prompt fails.
							foreach (var ent in graphics)
								oTM.EraseTransient(ent, oViews);
						}

						// A new delegate for the same local function within the same scope
						// compares equal, so this removes the handler added earlier.
						Docs.CurrentEd.PointMonitor -= new Autodesk.AutoCAD.EditorInput.PointMonitorEventHandler(iMouseMoved);

						// Only OSMODE is restored to its saved value here.
						Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("OSMODE", oSnap);

						oCurrent = null;

						graphics.ForEach(i => i.Dispose());
						graphics.Clear();

						oTransaction.Abort(); // so the color of the Selected Objects doesn't change
					};
				}
			}

			// The result has the same layout as one entry of xplangml_getobjects: ObjectId,
			// attributes, Id, feature class name and feature class id.
			if (feature != null && feature.HasValue && feature != null && feature.Value.ObjectId != ObjectId.Null)
			{
				var result = new TypedValueCollection();
				result.AddListBegin();
				result.Add(feature.Value.ObjectId);
				result.Add(feature.Value.Attributes);
				result.Add(feature.Value.Id);
				result.Add(feature.Value.FeatureClass.Name);
				result.Add(feature.Value.FeatureClass.Id);
				result.AddListEnd();
				rb = result.ToResultBuffer();

				return rb;
			}
			else
				return null;
		}
		#endregion

		#region internals
		/// <summary>
		/// Maps the object's DXF class to a geometry type and adds its id. DICTIONARY gives None;
		/// POINT, INSERT, TEXT and MTEXT give Point; DIMENSION, LINE and the polyline classes give
		/// Line. Any other class throws an ArgumentException before the id is added. With several
		/// ids the type of the last one remains.
		/// </summary>
		private static void AddObjectId(ObjectId geom, ref ObjectIdCollection geoms, ref GeometryType gtype)
		{
			switch (geom.ObjectClass.DxfName)
			{
				case "DICTIONARY":
					gtype = GeometryType.None;
					break;

				case "POINT":
				case "INSERT":
				case "MTEXT":
				case "TEXT":
					gtype = GeometryType.Point;
					break;

				case "DIMENSION":
				case "LWPOLYLINE":
				case "POLYLINE":
				case "2DPOLYLINE":
				case "LINE":
					gtype = GeometryType.Line;
					break;

				default:
					throw new System.ArgumentException("Die Art der Geometrie kann nicht verarbeitet werden: " + geom.ObjectClass.DxfName + "!");
			}

			geoms.Add(geom);
		}
		#endregion

		#endregion
	}
}
