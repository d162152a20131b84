/*
 * Registers AutoCAD commands and AutoLISP functions as static members of a partial class that
 * implements IExtensionApplication. The commands get entities or selections from the editor, open
 * them in transactions run by TransactionHelper, and pass the work to helpers such as Pline,
 * Faces, Blocks and ObjectManager. Each Lisp function logs its call with WriteLog, reads its
 * arguments by position and type code, and returns nil or false when the arguments match none of
 * its accepted forms. The dictionary and block functions open the current database in short
 * transactions and hand ObjectIds back to Lisp.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using Autodesk.AutoCAD.Internal;
using braraVia.Forms;
using braraVia.SelraTix;
using System.Windows.Media;
using Color = Autodesk.AutoCAD.Colors.Color;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CommandClass(typeof(braraVia.ScFunctions))]

namespace braraVia
{
	public partial class ScFunctions : IExtensionApplication
	{
		#region Befehle

		[CommandMethod("AcThemeShowColors")]
		public static void CmdAcThemeShowColors()
		{
			// Runs the theme color display through its Lisp entry point, passing null as the
			// argument buffer.
			LispScAutoCADThemeShowColors(null);
		}

		[CommandMethod("ScPlineInsertPoint")]
		public static void CmdPlineInsertPoint()
		{
			// Calls Pline.InsertOnCurve with ObjectId.Null and null instead of a chosen curve;
			// ScVertexIdentity below calls the parameterless overload instead.
			Pline.InsertOnCurve(ObjectId.Null, null);
		}

		[CommandMethod("ScVertexIdentity")]
		public static void CmdVertexIdentity()
		{
			Pline.InsertOnCurve();
		}

		[CommandMethod("ScRegionToPoly")]
		public static void CmdRegionToPoly()
		{
			// AllowNone lets the user press Enter without picking. That gives a non-OK status, and
			// the command then ends below. Objects on locked layers may still be picked because
			// the region is only opened for read.
			var opts = new PromptEntityOptions("\r\nRegion wählen: ")
			{
				AllowNone = true, AllowObjectOnLockedLayer = true,
			};
			opts.SetRejectMessage("Es können nur Regionen ausgewählt werden!");
			// Passing true asks for an exact class match, so only Region entities are accepted;
			// any other pick shows the reject message and prompts again.
			opts.AddAllowedClass(typeof(Region), true);

			var res = Docs.CurrentEd.GetEntity(opts);

			if (res.Status != PromptStatus.OK) return;
			TransactionHelper.Run(delegate(Transaction trans)
			{
				// The using block disposes the region once Pline.CreatePolygons returns, while the
				// transaction is still running.
				using (var oRegion = trans.GetObject(res.ObjectId, OpenMode.ForRead) as Region)
				{
					Pline.CreatePolygons(oRegion);
				}
			});
		}




		[CommandMethod("ScUnitePolys")]
		public static void CmdUnitePolys()
		{
			// Objects on locked layers are left out of the selection, and an object picked twice
			// is counted only once.
			var opts = new PromptSelectionOptions
			{
				AllowDuplicates = false,
				AllowSubSelections = false,
				MessageForAdding = "Geschlosse Polylinien auswählen: ",
				MessageForRemoval = "Geschlosse Polylinien aus der Auswahl entfernen: ",
				RejectObjectsOnLockedLayers = true,
				SingleOnly = false,
				SinglePickInSpace = false
			};
			var filter = new SelectionFilter(Filter.AllPolygonsOfModelspace);
			var ssRes = Docs.CurrentEd.GetSelection(opts, filter);
			// At least two closed polylines are needed to unite anything. A single pick or a
			// cancelled prompt does nothing.
			if (ssRes.Status == PromptStatus.OK && ssRes.Value.Count > 1)
			{
				TransactionHelper.Run(delegate(Transaction trans)
				{
					// Alle gewählte Polys einsammeln
					var regions = ssRes.Value.GetObjectIds().Select(o => trans.GetObject(o, OpenMode.ForRead) as Curve).ToArray();
					// Each selected id is opened for read and cast with as Curve, so an object
					// that is not a curve becomes a null entry in the array given to
					// Pline.UnitePolygons.
					var unitedPolys = Pline.UnitePolygons(regions);
					// Each united outline comes back as a PlineSegmentCollection, and Draw is
					// called on it inside the same transaction that read the source curves.
					foreach (PlineSegmentCollection unitePoly in unitedPolys)
					{
						unitePoly.Draw();
					}
				});
			}
		}

		[CommandMethod("ScExplorerPrg")]
		public static void CmdScExplorerPrg()
		{
			// Opens Windows Explorer on the folder held in ScProduct.ScProductPath; the data
			// command below does the same with ScProductDataPath.
			Process.Start("explorer.exe", ScProduct.ScProductPath);
		}

		[CommandMethod("ScExplorerData")]
		public static void CmdScExplorerData()
		{
			Process.Start("explorer.exe", ScProduct.ScProductDataPath);
		}
		
		[CommandMethod("ScObjCompare")]
		public static void CmdScObjCompare()
		{
			// The wait screen is created first and passed to the comparison window's constructor
			// before the window is shown.
			var ws = ScWaitScreen.Display(Properties.Version.Name + "-Objektvergleich wird gestartet...");

			var objComapre = new ScObjCompare(ws);
			objComapre.Show();
		}

		[CommandMethod("ScObjExportToExcel")]
		public static void CmdScObjExportToExcel()
		{
			var profile = ObjectProfiles.Select();
			// A null profile skips the export.
			if (profile != null) ObjectManager.ExportToExcel(profile);
		}

		[CommandMethod("ScObjImportPreviews")]
		public static void CmdScObjImportPreviews()
		{
			ObjectManager.ImportThumbnails();
		}

		[CommandMethod("ScDbVacuum")]
		public static void CmdScDbVacuum()
		{
			string errMsg;
			// Vacuum runs on the ObjectManager database, and ShowError is then called with the
			// command name and that same database.
			ADO.SQLite.Vacuum(ObjectManager.Database, out errMsg);
			ShowError("ScDbVacuum", ObjectManager.Database);
		}

		[CommandMethod("ScDbProtocol")]
		public static void CmdScDbProtocol()
		{
			// The state is read once, before the toggle, so the message reports the change. When
			// logging was on, it is switched off and the message says "ausgeschalten".
			var isActive = ScError.DbActive;
			ScError.ActivateDb(!isActive);
			Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nIch habe das Protokoll für den Datenbankzugriff " + (isActive ? "ausgeschalten" : "eingeschalten") + ". Die Änderung wird nach einem Neustart von AutoCAD aktiv.\n");
		}
		
		[CommandMethod("ScLispProtocol")]
		public static void CmdScLispProtocol()
		{
			// Same toggle pattern as ScDbProtocol, applied to the Lisp-function log flag.
			var isActive = ScError.LispActive;
			ScError.ActivateLisp(!isActive);
			Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nIch habe das Protokoll der Lisp-Funktionen " + (isActive ? "ausgeschalten" : "eingeschalten") + ". Die Änderung wird nach einem Neustart von AutoCAD aktiv.\n");
		}

		[CommandMethod("ScSysvarManage")]
		public void CmdScSysvarManage()
		{
			var form = new SysVarDbManager();
			// The manager is shown modeless, so the drawing stays usable while it is open.
			Application.ShowModelessWindow(form);
		}

		/// <summary>
		/// [ScTinCreate]
		/// </summary>
		[CommandMethod("ScTinCreate", CommandFlags.UsePickSet)]
		public static void CmdScTinCreate()
		{
			// With CommandFlags.UsePickSet, objects selected before the command starts are used
			// directly. The user is prompted only when that set is missing or empty.
			var oRes = AutoCAD.Docs.CurrentEd.SelectImplied();
			if (oRes.Status != PromptStatus.OK || oRes.Value.Count == 0)
			{
				var opts = new PromptSelectionOptions
				{
					AllowDuplicates = false,
					AllowSubSelections = false,
					MessageForAdding = "Wählen Sie Punkte, Texte, Blöcke oder Polylinien als Datenquelle aus: ",
					MessageForRemoval = "Entfernen Sie Punkte, Texte, Blöcke oder Polylinien aus der aktuellen Auswahl: ",
					RejectObjectsFromNonCurrentSpace = true,
					SingleOnly = false,
					SinglePickInSpace = false
				};
				// The filter keeps only model space entities of the listed DXF types, and the
				// wildcard *POLYLINE matches both POLYLINE and LWPOLYLINE. A preselected set is
				// not passed through this filter, so it may hold other entity types.
				var filter = new SelectionFilter(new[] 
					{
						new TypedValue((int) DxfCode.LayoutName, "Model"),
						new TypedValue((int) DxfCode.Start, "POINT,TEXT,INSERT,LINE,ARC,*POLYLINE,CIRCLE")
					});
				oRes = AutoCAD.Docs.CurrentEd.GetSelection(opts, filter);
			}
			if (oRes.Status == PromptStatus.OK && oRes.Value.Count > 0)
			{
				// Vertices of all selected entities are collected into one collection, which is
				// triangulated as a whole.
				var points = new Point3dCollection();
				TransactionHelper.Run(delegate(Transaction trans)
				{
					foreach (var oid in oRes.Value.GetObjectIds())
					{
						var oEnt = trans.GetObject(oid, OpenMode.ForRead) as Entity;
						if (oEnt != null)
						{
							// Entities for which Objects.GetPoints yields null or no points are
							// skipped.
							var pts = Objects.GetPoints(oEnt, trans);
							if (pts != null && pts.Count > 0) Points.AddRange(points, pts);
						}
					}
					// A triangulation needs at least three points. With two or fewer, nothing is
					// created and the current layer is not touched.
					if (points != null && points.Count > 2)
					{
						// The current layer is saved before Layer.InitLayer and restored after the
						// group is made, so the drawing's current layer is the same after the
						// command as before.
						var currLayer = Docs.CurrentDb.Clayer;
						Layer.InitLayer(trans, "3d-Tin");
                        var faces = Faces.CreateTriangles(points);
						// Faces.CreateTriangles returns the created faces, and their ids go into
						// one group so the TIN can be selected as a single unit.
						var outId = new ObjectIdCollection(faces.Select(f => f.ObjectId).ToArray());
						Groups.CreateGroup(trans, outId);
						Docs.CurrentDb.Clayer = currLayer;
					}
				});
			}
		}


        #endregion


        #region Lisp Implementation

        /// <summary>
        /// [autocad_blocks_getsortentstable]
        /// </summary>
        [LispFunction("autocad_blocks_getsortentstable")]
        public static object LispScAutoCADBlocksGetSortentsTable(ResultBuffer rb)
        {
            WriteLog("autocad_blocks_getsortentstable", rb);
            var blockId = ObjectId.Null;
            if (rb != null)
            {
                // Exactly one argument is accepted. An ObjectId is used directly as the block
                // record, and a text is looked up as a block name in the block table; any other
                // argument list returns nil.
                var results = rb.AsArray();
                if (results.Length == 1 && results[0].TypeCode == (short)LispDataType.ObjectId) blockId = (ObjectId)results[0].Value;
                else if (results.Length == 1 && results[0].TypeCode == (short)LispDataType.Text)
                {
                    var blockName = results[0].Value.ToString();
                    using (var trans = TransactionHelper.Create())
                    {
                        var blocks = trans.GetObject(Docs.CurrentDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                        // An unknown block name leaves blockId null, and the function then returns
                        // nil.
                        if (blocks.Has(blockName)) blockId = blocks[blockName];
                        trans.Commit();
                    }
                }
                else return null;
            }
            else blockId = Docs.CurrentDb.CurrentSpaceId;

            // Called without arguments, blockId is the current space, so the draw order table of
            // model or paper space is returned.
            if (blockId != ObjectId.Null)
            {
                var outID = ObjectId.Null;
                // Any exception while opening the block or reading its draw order table id leaves
                // outID null, so Lisp receives nil instead of an error.
                try
                {
                    using (var trans = TransactionHelper.Create())
                    {
                        var block = trans.GetObject(blockId, OpenMode.ForWrite) as BlockTableRecord;
                        outID = block.DrawOrderTableId;
                        trans.Commit();
                    }

                }
                catch (System.Exception exp)
                {
                    string s = exp.Message;
                }
                // Returned as an ObjectId, which Lisp receives as the entity name of the draw
                // order table.
                if (outID != ObjectId.Null) return outID;
            }
            return null;
        }

        /// <summary>
        /// [autocad_blocks_selectreferences]
        /// Auswahlset mit Blockreferenen, die über die Objekdaten zugeordnet sind.
        /// </summary>
        [LispFunction("autocad_blocks_selectreferences")]
        public static ResultBuffer LispScAutoCADBlocksSelectReferences(ResultBuffer rb)
        {
            WriteLog("autocad_blocks_selectreferences", rb);
            if (rb == null) return null;
            // oRB stays null when no references are found, and Lisp then sees nil.
            ResultBuffer oRB = null;
            var outIds = new ObjectIdCollection();
            var result = rb.AsArray();
            // dvalues stays null unless a filter list follows the key and flag arguments, and is
            // passed on as null in that case.
            TypedValue[] dvalues = null;
            var iLen = result.Length;
            var argFilterIndex = 0;
            string argRecordKey = null;
            string argTableKey = null;
            var bKeyIsName = false;
            var bWithEmbeddedBlocks = false;
            // Type codes used below: Text for keys, T_atom and Nil for the embedded-blocks flag,
            // and ListBegin for the start of a filter list.
            var iTypeValue = (short)LispDataType.Text;
            var iTypeNameValue = (short)LispDataType.T_atom;
            var iTypeNil = (short)LispDataType.Nil;
            var iTypeList = (short)LispDataType.ListBegin;
            // Two argument shapes are told apart. A record key followed by a flag or a list fills
            // only argRecordKey. Two leading texts give a table key and a record key and set
            // bKeyIsName; for example ("TAB" "K" nil) sets argTableKey to "TAB" and argRecordKey
            // to "K".
            if ((iLen == 1 && result[0].TypeCode == iTypeValue) || (iLen > 1 && (result[1].TypeCode == iTypeNil || result[1].TypeCode == iTypeNameValue))
              || (iLen > 1 && result[1].TypeCode == iTypeList)) argRecordKey = result[0].Value.ToString();
            else if (iLen > 1 && result[0].TypeCode == iTypeValue && result[1].TypeCode == iTypeValue)
            {
                bKeyIsName = true;
                argTableKey = result[0].Value.ToString();
                argRecordKey = result[1].Value.ToString();
            }
            else return null;
            // The flag follows the key or keys: T includes embedded blocks and nil excludes them.
            // When a list follows the keys directly, embedded blocks are excluded. Any other shape
            // returns nil, and that includes a record key with nothing after it.
            if (iLen > 1 && !bKeyIsName && (result[1].TypeCode == iTypeNil || result[1].TypeCode == iTypeNameValue))
                bWithEmbeddedBlocks = result[1].TypeCode == iTypeNameValue;
            else if (bKeyIsName && iLen > 2 && (result[2].TypeCode == iTypeNil || result[2].TypeCode == iTypeNameValue))
                bWithEmbeddedBlocks = result[2].TypeCode == iTypeNameValue;
            else if ((!bKeyIsName && iLen > 1 && result[1].TypeCode == iTypeList) || (bKeyIsName && iLen > 2 && result[2].TypeCode == iTypeList))
                bWithEmbeddedBlocks = false;
            else return null;

            // argFilterIndex is the slot of the list that follows the flag, or the flag slot
            // itself when it is nil and no list follows. For example, ("K" T (...)) gives 2 and
            // ("K" nil) gives 1 with no filter. A T flag with no list after it returns nil.
            if (!bKeyIsName && iLen > 1 && (result[1].TypeCode == iTypeList || (result[1].TypeCode == iTypeNil && !(iLen > 2 && result[2].TypeCode == iTypeList)))) argFilterIndex = 1;
            else if (!bKeyIsName && iLen > 2 && (result[2].TypeCode == iTypeList || result[2].TypeCode == iTypeNil)) argFilterIndex = 2;
            else if (bKeyIsName && iLen > 2 && (result[2].TypeCode == iTypeList || (result[2].TypeCode == iTypeNil && !(iLen > 3 && result[3].TypeCode == iTypeList)))) argFilterIndex = 2;
            else if (bKeyIsName && iLen > 3 && (result[3].TypeCode == iTypeList || result[3].TypeCode == iTypeNil)) argFilterIndex = 3;
            else return null;
            if (result[argFilterIndex].TypeCode == iTypeList)
            {
                // The filter list is taken to run to the end of the buffer. If the buffer is too
                // short for the length arithmetic, the array creation throws and the function
                // returns nil.
                try
                {
                    // The list begin at argFilterIndex and the last buffer element, read as the
                    // list end, are left out. For ("K" (a b)) the buffer holds K, ListBegin, a, b,
                    // ListEnd; argFilterIndex is 1, the array length is 5-3=2, and indices 2 and 3
                    // are copied.
                    dvalues = new TypedValue[result.Length - (argFilterIndex + 2)];
                    iLen = result.Length - 1;
                    for (var i = (argFilterIndex + 1); i < iLen; i++)
                    {
                        var rs = result[i];
                        dvalues[i - argFilterIndex - 1] = rs;
                    }
                }
                catch { return null; }
            }
            // argTableKey is null in the one-key form, and Blocks.GetReferences receives it that
            // way.
            outIds = Blocks.GetReferences(argTableKey, argRecordKey, bWithEmbeddedBlocks, dvalues);
            if (outIds.Count > 0)
            {
                oRB = new ResultBuffer();
                // Each reference id is added as an entity name, giving a flat buffer that Lisp
                // reads as a list.
                foreach (ObjectId oid in outIds) oRB.Add(new TypedValue((int)LispDataType.ObjectId, oid));
            }
            return oRB;
        }

        /// <summary>
        /// [autocad_blocks_wblock]
        /// Definition eines WBlockS
        /// </summary>
        /// <param name="rb">Filename[string] InsertionPoint[3d-Point](optional) SelectionSet[list of Objectids] Erase[Boolean]</param>
        [LispFunction("autocad_blocks_wblock")]
        public static bool LispScAutoCADBlocksWblock(ResultBuffer rb)
        {
            WriteLog("autocad_blocks_wblock", rb);
            if (rb != null)
            {
                var results = rb.AsArray();
                var strfilename = string.Empty;
                // The first argument must be the file name as text; otherwise the call returns
                // false without writing anything.
                if (results[0].TypeCode == (int)LispDataType.Text) strfilename = results[0].Value.ToString();
                else return false;
                // With exactly two arguments, the second is either a text passed on to
                // Blocks.Wblock as a selection set identifier or a selection set whose object ids
                // are passed. In both cases false is the last argument.
                if (results.Length == 2)
                {
                    var ssId = string.Empty;
                    if (results[1].TypeCode == (int)LispDataType.Text) ssId = results[1].Value.ToString();
                    else if (results[1].TypeCode == (int)LispDataType.SelectionSet)
                    {
                        var ssfrom = (SelectionSet)results[1].Value;
                        if (!string.IsNullOrEmpty(strfilename)) return Blocks.Wblock(strfilename, ssfrom.GetObjectIds(), false);
                        return false;
                    }
                    else return false;
                    if (!string.IsNullOrEmpty(strfilename) && !string.IsNullOrEmpty(ssId)) return Blocks.Wblock(strfilename, ssId, false);
                    return false;
                }
                else if (results.Length > 2)
                {
                    // Defaults used when no point or flag is given: the origin as insertion point
                    // and no erasing.
                    var inspt = Point3d.Origin;
                    IEnumerable<ObjectId> ids = null;
                    var errase = false;
                    // All slots after the filename are scanned for the point, selection set and erase flag,
                    // in any order; a list in one of them is read as the object ids and ends the
                    // scan.
                    for (var i = 1; i < results.Length; i++)
                    {
                        if (results[i].TypeCode == (int)LispDataType.SelectionSet)
                        {
                            var ssfrom = (SelectionSet)results[i].Value;
                            ids = ssfrom.GetObjectIds();
                            continue;
                        }
                        if (results[i].TypeCode == (int)LispDataType.Point2d)
                        {
                            var inspt2d = (Point2d)results[i].Value;
                            // A 2D point is lifted to Z = 0.
                            inspt = new Point3d(inspt2d.X, inspt2d.Y, 0);
                            continue;
                        }
                        if (results[i].TypeCode == (int)LispDataType.Point3d)
                        {
                            inspt = (Point3d)results[i].Value;
                            continue;
                        }
                        if (results[i].TypeCode == (int)LispDataType.Nil || results[i].TypeCode == (int)LispDataType.T_atom)
                        {
                            // A nil or T argument sets the erase flag, and the last one scanned
                            // wins.
                            errase = results[i].TypeCode == (int)LispDataType.T_atom;
                            continue;
                        }
                        if (results[i].TypeCode == (int)LispDataType.ListBegin)
                        {
                            // A list always wins over a selection set: if the set comes first, the
                            // list overwrites its ids; if the list comes first, the set is never
                            // reached.
                            ids = results.GetObjectIds(i);
                            break;
                        }
                    }
                    // Without ids, or with an empty file name, nothing is written and false is
                    // returned.
                    if (ids != null && !string.IsNullOrEmpty(strfilename))
                    {
                        return Blocks.Wblock(strfilename, inspt, ids, errase);
                    }
                    return false;
                }
            }
            return false;
        }

        [LispFunction("selratix_contextmenu_show")]
        public static bool LispScContextMenuShow(ResultBuffer rb)
        {
            WriteLog("selratix_contextmenu_show", rb);
            var items = rb.GetStrings(0);

            if (items != null && items.Length > 0)
            {
                // Empty strings are dropped before the menu is shown. The function still returns
                // true when strings were passed, even if all of them were empty.
                items = items.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();
                KeywordContextMenu.ShowCurrent(items);
                return true;
            }
            return false;
        }

        [LispFunction("selratix_contextmenu_isvisible")]
        public static bool LispScContextMenuIsVisible(ResultBuffer rb)
        {
            WriteLog("selratix_contextmenu_isvisible", rb);
            return KeywordContextMenu.IsCurrentVisible;
        }

        [LispFunction("selratix_contextmenu_close")]
        public static bool LispScContextMenuClose(ResultBuffer rb)
        {
            WriteLog("selratix_contextmenu_close", rb);
            // Returns true whatever CloseCurrent did, so Lisp cannot tell whether a menu was open.
            KeywordContextMenu.CloseCurrent();
            return true;
        }

        /// <summary>
        /// Sucht ein Dictionary in der Dictionaryhierarchie per Dictionaryname und Stammdictionary (oder root) oder liefert dieses in der Datenbank Names Dictionary ohne Parameter
        /// </summary>
        static object GetOrCreateDictionary(ResultBuffer rb, bool createIfNotExist = false)
        {
            object oVal = null;
            try
            {
                // The lock covers every branch, including the early return of the named objects
                // dictionary id when rb is null; the branches below may create dictionaries or
                // open a parent for write.
                using (Docs.CurrentDoc.LockDocument())
                {
                    if (rb == null) return Docs.CurrentDb.NamedObjectsDictionaryId;
                    string strKey = "";
                    var db = Docs.CurrentDb;
                    var arrValues = rb.AsArray();
                    // With one text argument, ExtDic.GetDictionary resolves the key, passing
                    // createIfNotExist through.
                    if (arrValues.Length == 1 && arrValues[0].TypeCode == (int)LispDataType.Text)
                    {
                        strKey = arrValues[0].Value.ToString();
                        TransactionHelper.RunIn(db, delegate(Transaction oTrans)
                        {
                            var oDic = ExtDic.GetDictionary(oTrans, strKey, createIfNotExist);
                            if (oDic != null) oVal = oDic.ObjectId;
                        });
                    }
                    else if (arrValues.Length == 2 && arrValues[1].TypeCode == (int)LispDataType.Text)
                    {
                        // With two arguments, the second is the child key, and the first names the
                        // parent either by text or by dictionary id.
                        strKey = arrValues[1].Value.ToString();
                        if (arrValues[0].TypeCode == (int)LispDataType.Text)
                        {
                            var strParent = arrValues[0].Value.ToString();
                            TransactionHelper.RunIn(db, delegate(Transaction oTrans)
                            {
                                var oParDic = ExtDic.GetDictionary(oTrans, strParent, createIfNotExist);
                                if (oParDic != null)
                                {
                                    // An existing entry's id is returned directly. Only a missing
                                    // key goes through ExtDic.GetDictionary on the parent with the
                                    // create flag.
                                    if (oParDic.Contains(strKey)) oVal = oParDic[strKey];
                                    else
                                    {
                                        var oDic = ExtDic.GetDictionary(oParDic, oTrans, strKey, createIfNotExist);
                                        if (oDic != null) oVal = oDic.ObjectId;
                                    }
                                }
                            });
                        }
                        else if (arrValues[0].TypeCode == (int)LispDataType.ObjectId)
                        {
                            var nObj = (ObjectId)arrValues[0].Value;
                            // The id must refer to an object whose runtime class is
                            // AcDbDictionary; any other id leaves the result null.
                            if (nObj.ObjectClass.Name == "AcDbDictionary")
                            {
                                TransactionHelper.RunIn(db, delegate(Transaction oTrans)
                                {
                                    var oParDic = oTrans.GetObject(nObj, OpenMode.ForWrite) as DBDictionary;
                                    if (oParDic != null)
                                    {
                                        if (oParDic.Contains(strKey)) oVal = oParDic[strKey];
                                        else
                                        {
                                            var oDic = ExtDic.GetDictionary(oParDic, oTrans, strKey, createIfNotExist);
                                            if (oDic != null) oVal = oDic.ObjectId;
                                        }
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch (System.Exception exp)
            {
                // Exceptions are logged instead of thrown, so the caller gets whatever oVal held
                // at that point, normally null.
                WriteLog("Fehler beim Erzeugen eines Dictionaries: " + exp.Message);
            }
            // Returns an ObjectId boxed as object, or null when nothing was found or created.
            return oVal;
        }

        /// <summary>
        /// Liefert eine Liste der Schlüsselnamen eines Dictionaries
        /// </summary>
        [LispFunction("autocad_dict_list")]
        public static object LispScDictList(ResultBuffer rb)
        {
            WriteLog("autocad_dict_list", rb);
            var nDic = ObjectId.Null;
            // Without arguments, the keys of the named objects dictionary are listed.
            if (rb == null) nDic = Docs.CurrentDb.NamedObjectsDictionaryId;
            else
            {
                var arrValues = rb.AsArray();
                // Only with ObjectId
                if (arrValues.Length == 1 && arrValues[0].IsTypeOf(LispDataType.ObjectId))
                {
                    nDic = (ObjectId) arrValues[0].Value;
                    // The DXF class name check rejects ids of objects that are not dictionaries.
                    if (nDic.ObjectClass.DxfName != "DICTIONARY") return null;
                }
                else if (arrValues.Length == 1 && arrValues[0].IsTypeOf(LispDataType.Text))
                {
                    TransactionHelper.RunIn(Docs.CurrentDb, delegate(Transaction trans)
                    {
                        // A text key is resolved with the create option set to true, the same
                        // option GetOrCreateDictionary passes as createIfNotExist.
                        using (var dbDic = ExtDic.GetDictionary(trans, arrValues[0].Value.ToString(), true))
                        {
                            nDic = dbDic.ObjectId;
                        }
                    });
                    if (nDic.ObjectClass.DxfName != "DICTIONARY") return null;

                }
                else return null;
            }
            if (nDic != ObjectId.Null)
            {
                string[] names = null;
                TransactionHelper.RunIn(Docs.CurrentDb, delegate(Transaction trans)
                {
                    var dbDic = trans.GetObject(nDic, OpenMode.ForRead) as DBDictionary;
                    if (dbDic != null) names = ExtDic.GetNames(dbDic);
                });

                var typs = new TypedValueCollection();
                // The names are wrapped between a list begin and a list end so Lisp receives one
                // list; for example, names "A" and "B" give ("A" "B").
                typs.AddListBegin();
                foreach (var name in names) typs.Add(name);
                typs.AddListEnd();
                rb = typs.ToResultBuffer();
                return rb;
            }
            return null;
		}

        #endregion
    }
}
