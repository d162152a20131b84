/*
 * Adds BricsCAD commands and Lisp functions that prompt for drawing objects or read Lisp
 * arguments, hand the work to helper classes, and return results to the user or to Lisp. The
 * commands pick regions, closed polylines or point sources and run geometry helpers inside a
 * transaction. Other commands open folders, start forms, export or import library data, compact
 * the SQLite database and toggle logging flags. Each Lisp function first logs its name and
 * arguments with WriteLog. It then parses the ResultBuffer by position and type code and returns
 * ids, lists, booleans or null. All of this works on the current document and database through
 * Docs, and the two dictionary getters share GetOrCreateDictionary, differing only in its create
 * flag.
 */
namespace braraVia
{
    using AcMd = Bricscad.Runtime;
    using Bricscad.ApplicationServices;
    using Bricscad.EditorInput;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Teigha.Runtime;
    using braraVia.ADO;
    using braraVia.AutoCAD;
    using braraVia.SelraTix;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Application = Bricscad.ApplicationServices.Application;
    using LispDataType = Bricscad.Runtime.LispDataType;
    using Line = Teigha.DatabaseServices.Line;
    using Region = Teigha.DatabaseServices.Region;

    /// <summary>
    /// Eigene Funktionen
    /// </summary>
    public partial class ScFunctions : IExtensionApplication
    {

        #region Commands

        /// <summary>
        /// Einfügen eines Punktes in eine schon bestehende Polylinie
        /// </summary>
        [CommandMethod("ScPlineInsertPoint")]
        public static void CmdPlineInsertPoint()
        {
            // Passes ObjectId.Null and null to InsertOnCurve, while ScVertexIdentity calls the
            // parameterless overload; the two commands differ only in which InsertOnCurve overload
            // they reach.
            Pline.InsertOnCurve(ObjectId.Null, null);
        }

        /// <summary>
        /// Ermittelt die Objekt-Id und Gruppen des angeklickten Punktes einer Polygon- oder Polyline2d
        /// </summary>
        [CommandMethod("ScVertexIdentity")]
        public static void CmdVertexIdentity()
        {
            // Uses the parameterless InsertOnCurve overload, so any prompting and reporting for
            // this command happens inside that method.
            Pline.InsertOnCurve();
        }

        /// <summary>
        /// Lets the user pick one region and passes it to Pline.CreatePolygons within a single
        /// transaction.
        /// </summary>
        [CommandMethod("ScRegionToPoly")]
        public static void CmdRegionToPoly()
        {
            var opt = new PromptEntityOptions("\r\nRegion wählen: ")
            {
                AllowNone = true,
                AllowObjectOnLockedLayer = true,
            };
            // SetRejectMessage has to come before AddAllowedClass; the API throws if a class
            // filter is added without a reject message set first.
            opt.SetRejectMessage("Es können nur Regionen ausgewählt werden!");
            // The second argument true demands an exact match, so only Region objects themselves
            // can be picked and classes derived from Region are rejected.
            opt.AddAllowedClass(typeof(Region), true);
            var res = Docs.CurrentEd.GetEntity(opt);

            // AllowNone is true, so pressing Enter gives PromptStatus.None and leaves here just
            // like a cancel.
            if (res.Status != PromptStatus.OK) return;

            TransactionHelper.Run(trans =>
            {
                using Region oFace = trans.GetObject(res.ObjectId, OpenMode.ForRead) as Region;
                
                Pline.CreatePolygons(oFace);
            });
        }

        /// <summary>
        /// Vereinigt die ausgewählten geschlossenen Polylinien
        /// </summary>
        [CommandMethod("ScUnitePolys")]
        public static void CmdUnitePolys()
        {
            // Duplicates and sub-selections are off and objects on locked layers are rejected, so
            // each picked polyline appears once and can be opened normally.
            var opt = new PromptSelectionOptions
            {
                AllowDuplicates = false,
                AllowSubSelections = false,
                MessageForAdding = "Geschlosse Polylinien auswählen: ",
                MessageForRemoval = "Geschlosse Polylinien aus der Auswahl entfernen: ",
                RejectObjectsOnLockedLayers = true,
                SingleOnly = false,
                SinglePickInSpace = false,
            };
            // The selection filter Filter.AllPolygonsOfModelspace limits which objects the user
            // can add to the set.
            var ssRes = Docs.CurrentEd.GetSelection(opt, new SelectionFilter(Filter.AllPolygonsOfModelspace));

            // At least two objects are required; a single polygon has nothing to unite with, so
            // the command does nothing.
            if ((ssRes.Status == PromptStatus.OK) && (ssRes.Value.Count > 1))
            {
                TransactionHelper.Run(trans =>
                {
                    // The query is lazy, so GetObject runs only when ToArray is called below,
                    // which happens while the transaction is still open.
                    var curves = from o in ssRes.Value.GetObjectIds()
                                 select trans.GetObject(o, OpenMode.ForRead) as Curve;

                    // UnitePolygons returns an array of segment collections, and each collection
                    // is drawn as its own new entity.
                    PlineSegmentCollection[] segCol = Pline.UnitePolygons(curves.ToArray());

                    foreach (var pline in segCol)
                    {
                        pline.Draw();
                    }
                });
            }
        }

        /// <summary>
        /// Öffnet das Programmverzeichnis im Explorer
        /// </summary>
        [CommandMethod("ScExplorerPrg")]
        public static void CmdScExplorerPrg()
        {
            // Starts the Windows Explorer with the program folder path as its argument.
            Process.Start("explorer.exe", ScProduct.ScProductPath);
        }
        
        /// <summary>
        /// Öffnet das Datenverzeichnis im Explorer
        /// </summary>
        [CommandMethod("ScExplorerData")]
        public static void CmdScExplorerData()
        {
            Process.Start("explorer.exe", ScProduct.ScProductDataPath);
        }
        
        /// <summary>
        /// Startet den Objektvergleich
        /// </summary>
        [CommandMethod("ScObjCompare")]
        public static void CmdScObjCompare()
        {
            // The wait screen is shown before the comparison form is built and is passed to the
            // form's constructor.
            var wait = Forms.ScWaitScreen.Display(braraVia.Properties.Version.Name + "-Objektvergleich wird gestartet...");
            new Forms.ScObjCompare(wait).Show();
        }

        /// <summary>
        /// Exportiert alle Objekte des SelraTix-Bibliotheksystems in eine Excel-Datei.
        /// </summary>
        [CommandMethod("ScObjExportToExcel")]
        public static void CmdScObjExportToExcel()
        {
            // Select returns null when no profile is chosen, and in that case the export is
            // skipped.
            var result = ObjectProfiles.Select();
            if (result != null) ObjectManager.ExportToExcel(result);
        }

        /// <summary>
        /// Importent eine oder mehrere Vorschaugrafiken in die Datenbank
        /// </summary>
        [CommandMethod("ScObjImportPreviews")]
        public static void CmdScObjImportPreviews()
        {
            ObjectManager.ImportThumbnails();
        }

        /// <summary>
        /// Führt eine Datenbankkomprimierung aus
        /// </summary>
        [CommandMethod("ScDbVacuum")]
        public static void CmdScDbVacuum()
        {
            // The error text returned through the out parameter is discarded; ShowError is then
            // called with the command name and the database.
            SQLite.Vacuum(ObjectManager.Database, out string _);
            ShowError("ScDbVacuum", ObjectManager.Database);
        }

        /// <summary>
        /// Schalten das Protokoll der Datenbankabfragen ein/aus.
        /// Wirkt nach einem Neustart
        /// </summary>
        [CommandMethod("ScDbProtocol")]
        public static void CmdScDbProtocol()
        {
            // The stored flag is read and its negation written back. The message uses the old
            // value, so old true (active) reports "ausgeschalten" and old false reports
            // "eingeschalten".
            bool bTemp = ScError.DbActive;
            ScError.ActivateDb(!bTemp);
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nIch habe das Protokoll für den Datenbankzugriff " + (bTemp ? "ausgeschalten" : "eingeschalten") + ". Die Änderung wird nach einem Neustart von AutoCAD aktiv.\n");

        }

        /// <summary>
        /// Schalten das Protokoll der Lisp-Funktionen ein/aus.
        /// Wirkt nach einem Neustart
        /// </summary>
        [CommandMethod("ScLispProtocol")]
        public static void CmdScLispProtocol()
        {
            // Same toggle as ScDbProtocol, applied to the Lisp logging flag.
            bool bTemp = ScError.LispActive;
            ScError.ActivateLisp(!bTemp);
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nIch habe das Protokoll der Lisp-Funktionen " + (bTemp ? "ausgeschalten" : "eingeschalten") + ". Die Änderung wird nach einem Neustart von AutoCAD aktiv.\n");
        }

        /// <summary>
        /// Erstellen eines 3D-Faces auf Basis von Punkten in der Zeichnung.
        /// </summary>
        [CommandMethod("ScTinCreate", CommandFlags.UsePickSet)]
        public static void CmdScTinCreate()
        {
            //First try to get any pre-selection
            var oRes = Docs.CurrentEd.SelectImplied();
            // CommandFlags.UsePickSet lets SelectImplied return objects selected before the
            // command started. The user is prompted only when that fails or is empty.
            if (oRes.Status != PromptStatus.OK || oRes.Value.Count == 0)
            {
                //If there is no pre-selection then make one:
                var opt = new PromptSelectionOptions
                {
                    AllowDuplicates = false,
                    AllowSubSelections = false,
                    MessageForAdding = "Wählen Sie Punkte, Texte, Blöcke oder Polylinien als Datenquelle aus: ",
                    MessageForRemoval = "Entfernen Sie Punkte, Texte, Blöcke oder Polylinien aus der aktuellen Auswahl: ",
                    RejectObjectsFromNonCurrentSpace = true,
                    SingleOnly = false,
                    SinglePickInSpace = false,
                };

                // Objects must lie in the layout named Model and have one of the listed DXF types.
                // The wildcard *POLYLINE matches POLYLINE as well as LWPOLYLINE.
                var oFilter = new SelectionFilter(new[]
                {
                    //Filterkriterien definieren
                    new TypedValue((int)DxfCode.LayoutName, "Model"),
                    new TypedValue((int)DxfCode.Start, "POINT,TEXT,INSERT,LINE,ARC,*POLYLINE,CIRCLE")
                });

                oRes = Docs.CurrentEd.GetSelection(opt, oFilter);
            }

            // A failed or empty selection from either source ends the command without opening a
            // transaction.
            if ((oRes.Status == PromptStatus.OK) && (oRes.Value.Count > 0))
            {
                // Collects the points from all selected objects in one collection, so the
                // triangulation runs once over the whole input.
                var pts = new Point3dCollection();

                TransactionHelper.Run(trans =>
                {
                    Entity oEnt;
                    foreach (var id in oRes.Value.GetObjectIds())
                    {
                        // The as-cast yields null for anything that is not an Entity, and such ids
                        // are skipped.
                        oEnt = trans.GetObject(id, OpenMode.ForRead) as Entity;
                        if (oEnt != null)
                        {
                            // GetPoints decides which points each object type contributes; null or
                            // empty results are ignored.
                            var pc = oEnt.GetPoints(trans);
                            if (pc != null && pc.Count > 0)
                                pts.AddRange(pc);
                        }
                    }

                    // A triangle needs at least three points, so with fewer nothing is created and
                    // no layer or group is touched.
                    if (pts != null && pts.Count > 2)
                    {
                        // The current layer is saved here and restored at the end, so any layer
                        // switch made while creating the faces does not outlast the command.
                        var oCurLayerId = Docs.CurrentDb.Clayer;

                        var sLayer = "3d-Tin";
                        // Prepares the layer "3d-Tin" in this transaction before the triangles are
                        // created.
                        Layer.InitLayer(trans, sLayer);

                        // The returned faces must already be in the database, because their
                        // ObjectIds are collected next.
                        var triangles = Faces.CreateTriangles(pts);

                        //Liste der ID's der ezeugten Faces erzeugen
                        var ids = new ObjectIdCollection(triangles.Select(f => f.ObjectId).ToArray());

                        // All generated faces are bound into one group so they can be picked as a
                        // unit.
                        Groups.CreateGroup(trans, ids);

                        Docs.CurrentDb.Clayer = oCurLayerId;
                    }
                });
            }
        } // ScTinCreate()


        #region Lisp

        /// <summary>
        /// Liest die Blöcke aus der Zeichnung auf Basis des aktuellen Zeichenreihenfolge-Wörterbuchs
        /// </summary>
        /// <param name="rb">Liste der eingaben
        /// (Kommt von BlockTableRecord mit dem Wörterbuch für AutoCAD-Legenden bzw. von einem einzelnen BlockTable)</param>
        [LispFunction("autocad_blocks_getsortentstable")]
        public static object LispScAutoCADBlocksGetSortentsTable(ResultBuffer rb)
        {
            // Logs the call before any argument checks, so rejected calls are also recorded.
            WriteLog("autocad_blocks_getsortentstable", rb);

            // Stays ObjectId.Null when no block is found, and this leads to a null return.
            var oBtrId = ObjectId.Null;

            if (rb != null)
            {
                var arrVal = rb.AsArray();
                // Accepted inputs are exactly one ObjectId, used as is, or exactly one text,
                // looked up as a block name. Any other argument shape returns null, and no
                // argument at all means the current space.
                if (arrVal.Length == 1 && arrVal[0].TypeCode == (short)LispDataType.ObjectId) oBtrId = (ObjectId)arrVal[0].Value;
                else // parameter ist der Name des Blockes
                if (arrVal.Length == 1 && arrVal[0].TypeCode == (short)LispDataType.Text)
                {
                    var sName = arrVal[0].Value.ToString();

                    using (var oTrans = TransactionHelper.Create())
                    {
                        var oBTab = oTrans.GetObject(Docs.CurrentDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                        // Has is checked first because the BlockTable indexer throws for a name
                        // that does not exist.
                        if (oBTab.Has(sName)) oBtrId = oBTab[sName];
                        oTrans.Commit();
                    }
                }
                else return null;
            }
            else oBtrId = Docs.CurrentDb.CurrentSpaceId;

            // Ist der Block gefunden worden, dann die Id des Zeichenreihenfolge-Wörterbuchs ermitteln
            if (oBtrId != ObjectId.Null)
            {
                var oSortentsDicId = ObjectId.Null;

                try
                {
                    using (var oTrans = TransactionHelper.Create())
                    {
                        // Any exception while opening the record or reading DrawOrderTableId is
                        // caught, which leaves the id null and makes the function return null.
                        var oBtr = oTrans.GetObject(oBtrId, OpenMode.ForWrite) as BlockTableRecord;
                        oSortentsDicId = oBtr.DrawOrderTableId;
                        oTrans.Commit();
                    }
                }
                catch (System.Exception ex)
                {
                    var msg = ex.Message;
                }

                // Gefundene Id zurück geben, wenn sie initialisiert ist
                if (oSortentsDicId != ObjectId.Null) return oSortentsDicId;
            }

            // Reached when no block was found or the record has no draw-order table id.
            return null;
        }

        /// <summary>
        /// Liefert die Objekt-Ids der Referenzen eines definierten Zeichnungsdatenbankkomponentenmittels eines Filters
        /// </summary>
        [LispFunction("autocad_blocks_selectreferences")]
        public static ResultBuffer LispScAutoCADBlocksSelectReferences(ResultBuffer rb)
        {
            WriteLog("autocad_blocks_selectreferences", rb);

            // Without arguments there is no block name, so nothing is searched.
            if (rb == null) return null;

            ResultBuffer rbResult = null;
            var objIds = new ObjectIdCollection();

            var oParams = rb.AsArray();
            TypedValue[] oFilters = null;

            int argct = oParams.Length;
            int nPosFilterName = 0;
            string attdefName = null;
            string blockName = null;
            bool bHasBlockName = false;
            bool bIdlBlocks = false;

            // Nach Block oder Blocktemplatenamen und nach der Vordefinition der Blockeigenschaften MUSS ein Filter vorhanden sein!
            short sShName = (short)LispDataType.Text,
                sSSet = (short)LispDataType.T_atom,
                sIdLoop = (short)LispDataType.Nil,
                sFilter = (short)LispDataType.ListBegin;

            // Eingaberuntersuchung
            if ((argct == 1 && oParams[0].TypeCode == sShName) ||
                (argct > 1 && (oParams[1].TypeCode == sSSet || oParams[1].TypeCode == sIdLoop || oParams[1].TypeCode == sFilter))) // Der Grundparameter ist nur ein String
                blockName = oParams[0].Value.ToString();
            else if (argct > 1 && oParams[0].TypeCode == sShName && oParams[1].TypeCode == sShName) // Es sind Name des Blockes mit Attributen gegeben
            {
                bHasBlockName = true;
                attdefName = oParams[0].Value.ToString();
                blockName = oParams[1].Value.ToString();
            }
            else return null; // Der obligatorische Name eines Blocks oder Blocktemplates ist nicht vorhanden!

            // Ist der optionale Parameter vorhanden, der die Endlosschleife bei Referenzen und Blockdefinitionen angibt?
            if (argct > 1 && !bHasBlockName &&
                (oParams[1].TypeCode == sIdLoop || oParams[1].TypeCode == sSSet)) bIdlBlocks = oParams[1].TypeCode == sSSet; // Parameter ist fest definiert! - Exakt der 2. Wert!
            else if (argct > 2 && bHasBlockName &&
                (oParams[2].TypeCode == sIdLoop || oParams[2].TypeCode == sSSet)) bIdlBlocks = oParams[2].TypeCode == sSSet;
            else if ((!bHasBlockName && argct > 1 && oParams[1].TypeCode == sFilter) ||
                    (bHasBlockName && argct > 2 && oParams[2].TypeCode == sFilter)) bIdlBlocks = false;
            else return null; // Das Flag - ob nach Endlosreferenzen gesucht wird ist nicht definiert!

            // Finds where the filter list starts. For ("Blk" T (...)), position 1 is T, so the
            // second branch picks 2. For ("Blk" nil), position 1 holds nil with no list after it,
            // so it is 1 and no filter is built.
            if (!bHasBlockName && argct > 1 && (oParams[1].TypeCode == sFilter || (oParams[1].TypeCode == sIdLoop && !(argct > 2 && oParams[2].TypeCode == sFilter)))) nPosFilterName = 1;
            else if (!bHasBlockName && argct > 2 && (oParams[2].TypeCode == sFilter || oParams[2].TypeCode == sIdLoop)) nPosFilterName = 2;
            else if (bHasBlockName && argct > 2 && (oParams[2].TypeCode == sFilter || (oParams[2].TypeCode == sIdLoop && !(argct > 3 && oParams[3].TypeCode == sFilter)))) nPosFilterName = 2;
            else if (bHasBlockName && argct > 3 && (oParams[3].TypeCode == sFilter || oParams[3].TypeCode == sIdLoop)) nPosFilterName = 3;
            else return null; // Der obligatorische Name es Filters ist nicht vorhanden!

            if (oParams[nPosFilterName].TypeCode == sFilter) // Sind Filterdefinitionen anhängig
            {
                // Filterdetails ermitteln
                try
                {
                    // The array leaves out everything up to the ListBegin and the final element,
                    // which is taken to be the ListEnd. Example: 6 items with ListBegin at 1 give
                    // 6 - 3 = 3 filter values copied from indexes 2 to 4. A negative size throws
                    // and is caught below.
                    oFilters = new TypedValue[oParams.Length - (nPosFilterName + 2)]; // -2, weil nun die Liste endet!
                    argct = oParams.Length - 1;
                    for (int args = nPosFilterName + 1; args < argct; args++)
                    {
                        var tv = oParams[args];
                        oFilters[args - nPosFilterName - 1] = tv;
                    }
                }
                catch
                {
                    return null; // Der Filter ist fehlerhaft
                }
            }

            // attdefName and oFilters may be null here, for example with no attribute name or with
            // nil at the filter position.
            objIds = Blocks.GetReferences(attdefName, blockName, bIdlBlocks, oFilters);


            // Gibt es Elemente im Objektsatz, dann muss eine Resultebuffer mit ihnen befüllt werden
            // Wenn nicht wird ein NULL zurück gegeben
            if (objIds.Count > 0)
            {
                // Each id is returned as a separate ObjectId item, so Lisp receives a flat list of
                // entity names.
                rbResult = new ResultBuffer();
                foreach (ObjectId oId in objIds) rbResult.Add(new TypedValue((int)LispDataType.ObjectId, oId));
            }

            return rbResult;
        }

        /// <summary>
        /// Schreibt einen AutoCAD Block in eine eigene Zeichnung
        /// </summary>
        [LispFunction("autocad_blocks_wblock")]
        public static bool LispScAutoCADBlocksWblock(ResultBuffer rb)
        {
            WriteLog("autocad_blocks_wblock", rb);

            // Beisp.: (autocad_blocks_wblock "${Pfad der DWG der zu speichernden Blockdef}" "${Name des Blockes der gespeichert werden soll}")
            // Beisp.: (autocad_blocks_wblock "${Pfad der DWG der zu speichernden Blockdef}" ${Auswahlsatz aus dem Blockdefs gespeichert werden sollen})
            // Beisp.: (autocad_blocks_wblock "${Pfad der DWG der zu speichernden Blockdef}" ${Auswahlsatz aus dem Blockdefs gespeichert werden sollen} top_left_point tTeil)
            if (rb != null)
            {
                var oParams = rb.AsArray();
                string dwgfile = string.Empty;

                // The first argument must be the target drawing path as text; otherwise the call
                // fails at once.
                if (oParams[0].TypeCode == (short)LispDataType.Text) dwgfile = oParams[0].Value.ToString();
                else return false;

                // With exactly two arguments, the second is either a block name or a selection
                // set, and both are written with the flag false and no base point.
                if (oParams.Length == 2) // Min Parameter
                {
                    var blockTemplate = string.Empty;

                    if (oParams[1].TypeCode == (short)LispDataType.Text) blockTemplate = oParams[1].Value.ToString();
                    else if (oParams[1].TypeCode == (short)LispDataType.SelectionSet)
                    {
                        var ss = (SelectionSet)oParams[1].Value;
                        return !string.IsNullOrEmpty(dwgfile) ? Blocks.Wblock(dwgfile, ss.GetObjectIds(), false) : false;
                    }
                    else return false;

                    // An empty path or block name returns false without calling Wblock.
                    return !string.IsNullOrEmpty(dwgfile) && !string.IsNullOrEmpty(blockTemplate)
                        ? Blocks.Wblock(dwgfile, blockTemplate, false)
                        : false;
                }

                // With three or more arguments, a base point and the T/nil flag may also be given.
                // The point defaults to the origin and the flag to false.
                if (oParams.Length > 2) // Parameter mit einem Gesamtblockelement
                {
                    // z.B.: (autocad_blocks_wblock "${path to wblock dwg}" ${selection set of block components} top_lef_point tTeil ${} ${} ${} ${} )
                    Point3d oPt = Point3d.Origin;
                    // Stays null unless a selection set or list supplies ids. A later selection
                    // set overwrites an earlier one.
                    IEnumerable<ObjectId> objIds = null;

                    bool idl = false;

                    // All positions after the file name are inspected, so a selection set, a point and a
                    // T/nil flag can come in any order there. A list at one of these positions
                    // supplies the object ids from that point on, and the scan stops.
                    for (int args = 1; args < oParams.Length; args++)
                    {
                        if (oParams[args].TypeCode == (short)LispDataType.SelectionSet)
                        {
                            var ss = (SelectionSet)oParams[args].Value;
                            objIds = ss.GetObjectIds();
                        }
                        else if (oParams[args].TypeCode == (short)LispDataType.Point2d)
                        {
                            var pt2d = (Point2d)oParams[args].Value;
                            oPt = new Point3d(pt2d.X, pt2d.Y, 0.0);
                        }
                        else if (oParams[args].TypeCode == (short)LispDataType.Point3d)
                        {
                            oPt = (Point3d)oParams[args].Value;
                        }
                        else if (oParams[args].TypeCode == (short)LispDataType.Nil || oParams[args].TypeCode == (short)LispDataType.T_atom)
                        {
                            idl = oParams[args].TypeCode == (short)LispDataType.T_atom;
                        }
                        else if (oParams[args].TypeCode == (short)LispDataType.ListBegin)
                        {
                            // Reads the object ids from the list that starts at this position. Any
                            // arguments after the list are not inspected.
                            objIds = TypedValueExtension.GetObjectIds(oParams, args);
                            break;
                        }
                    }

                    // Without any object ids or without a path, nothing is written and the result
                    // is false.
                    if (objIds != null && !string.IsNullOrEmpty(dwgfile))
                    {
                        return Blocks.Wblock(dwgfile, oPt, objIds, idl);
                    }
                    else return false;
                }
            }

            // Reached when rb is null or has exactly one argument.
            return false;
        }

        /// <summary>
        /// Erzeugt ein Kontextmenü
        /// </summary>
        /// <remarks>
        /// Übergabeparameter bitte vom Typ Text!
        /// </remarks>
        /// <param name="rb">
        ///     Diese Funktioniert akzeptiert Übergabelisten vom Typ:
        ///     Abc;Text1
        /// </param>
        [LispFunction("selratix_contextmenu_show")]
        public static bool LispScContextMenuShow(ResultBuffer rb)
        {
            WriteLog("selratix_contextmenu_show", rb);
            // GetStrings supplies the menu texts. A null or empty result returns false and shows
            // no menu.
            var menu = rb.GetStrings();

            if (menu != null && menu.Length > 0)
            {
                // Empty strings are removed only after the length check, so a list made only of
                // empty strings still shows a menu with no entries and returns true.
                menu = menu.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();
                KeywordContextMenu.ShowCurrent(menu);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Prüft ob ein Kontextmenü sichtbar ist
        /// </summary>
        [LispFunction("selratix_contextmenu_isvisible")]
        public static bool LispScContextMenuIsVisible(ResultBuffer rb)
        {
            WriteLog("selratix_contextmenu_isvisible", rb);
            // Reports the visibility state held by KeywordContextMenu for its current menu.
            return KeywordContextMenu.IsCurrentVisible;
        }

        /// <summary>
        /// Schliessen des letzten Kontextmenüs
        /// </summary>
        [LispFunction("selratix_contextmenu_close")]
        public static bool LispScContextMenuClose(ResultBuffer rb)
        {
            WriteLog("selratix_contextmenu_close", rb);
            // Returns true whether or not a menu was open.
            KeywordContextMenu.CloseCurrent();
            return true;
        }

        #region Dictionaries
        #region Extended-DWG Dictioniary (EDD)
        /// <summary>
        /// Shared by autocad_dict_get and autocad_dict_getorcreate. It returns a dictionary id, the
        /// id of an existing entry, or null; createIfNotExist decides whether missing dictionaries
        /// are created.
        /// </summary>
        private static object? GetOrCreateDictionary(ResultBuffer? rb, bool createIfNotExist = false)
        {
            object? oVal = null;

            try
            {
                // The document lock covers every branch, including the early return, and is
                // released when the using block ends.
                using (Docs.CurrentDoc.LockDocument())
                {
                    // Without arguments the named objects dictionary is returned and nothing is
                    // looked up or created.
                    if (rb == null) return Docs.CurrentDb.NamedObjectsDictionaryId;

                    var strKey = "";
                    var db = Docs.CurrentDb;
                    var arrVal = rb.AsArray();

                    // One text argument names the dictionary to fetch, or to create when the flag
                    // is set.
                    if (arrVal.Length == 1 && arrVal[0].TypeCode == (int)LispDataType.Text)
                    {
                        strKey = arrVal[0].Value.ToString();
                        TransactionHelper.RunIn(db, oTrans =>
                        {
                            var oDic = oTrans.GetDictionary(strKey, createIfNotExist);
                            if (oDic != null) oVal = oDic.ObjectId;
                        });
                    }
                    else if (arrVal.Length == 2 && arrVal[1].TypeCode == (int)LispDataType.Text)
                    {
                        strKey = arrVal[1].Value.ToString();
                        if (arrVal[0].TypeCode == (int)LispDataType.Text)
                        {
                            var strParent = arrVal[0].Value.ToString();
                            TransactionHelper.RunIn(db, oTrans =>
                            {
                                var oDic = oTrans.GetDictionary(strParent, createIfNotExist);
                                if (oDic != null)
                                {
                                    // An existing key returns its entry id whatever the entry's
                                    // type, so an Xrecord id can come back as well. Only a missing
                                    // key goes through GetDictionary, which may create it.
                                    if (oDic.Contains(strKey)) oVal = oDic.GetAt(strKey);
                                    else
                                    {
                                        var oDic2 = oDic.GetDictionary(oTrans, strKey, createIfNotExist);
                                        if (oDic2 != null) oVal = oDic2.ObjectId;
                                    }
                                }
                            });
                        }
                        else if (arrVal[0].TypeCode == (int)LispDataType.ObjectId)
                        {
                            var nObj = (ObjectId)arrVal[0].Value;
                            // The class name is checked before opening, so a non-dictionary id
                            // returns null instead of failing in GetObject.
                            if (nObj.ObjectClass.Name == "AcDbDictionary")
                            {
                                TransactionHelper.RunIn(db, oTrans =>
                                {
                                    if (oTrans.GetObject(nObj, OpenMode.ForWrite) is DBDictionary oDic)
                                    {
                                        if (oDic.Contains(strKey)) oVal = oDic.GetAt(strKey);
                                        else
                                        {
                                            var oDic2 = oDic.GetDictionary(oTrans, strKey, createIfNotExist);
                                            if (oDic2 != null) oVal = oDic2.ObjectId;
                                        }
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged with no arguments, and the function then returns whatever oVal
                // held, normally null.
                WriteLog("Fehler beim Erzeugen eines Dictionaries: " + ex.Message, null);
            }
            return oVal;
        }

        /// <summary>
        /// Liste der Wörterbücher im der Zeichnung Holen
        /// </summary>
        [LispFunction("autocad_dict_list")]
        public static object? LispScDictList(ResultBuffer rb)
        {
            WriteLog("autocad_dict_list", rb);
            var nDic = ObjectId.Null;
            // Without arguments the entries of the named objects dictionary are listed.
            if (rb == null) nDic = Docs.CurrentDb.NamedObjectsDictionaryId;
            else
            {
                var arrValues = rb.AsArray();

                if (arrValues.Length == 1 && arrValues[0].IsTypeOf(LispDataType.ObjectId))
                {
                    // Ist der EntityName des Wörterbuchs angegeben
                    nDic = (ObjectId)arrValues[0].Value;
                    // An entity name that is not a dictionary returns null.
                    if (nDic.ObjectClass.DxfName != "DICTIONARY") return null;
                }
                else if (arrValues.Length == 1 && arrValues[0].IsTypeOf(LispDataType.Text))
                {
                    // Ist der Name des Wörterbuchs angegeben
                    TransactionHelper.RunIn(Docs.CurrentDb, trans =>
                    {
                        // The dictionary is fetched with create set to true, so listing a missing
                        // name creates an empty dictionary of that name.
                        using var o = trans.GetDictionary(arrValues[0].Value.ToString(), true);
                        nDic = o.ObjectId;
                    });

                    if (nDic.ObjectClass.DxfName != "DICTIONARY") return null;
                }
                else return null;
            }

            if (nDic != ObjectId.Null)
            {
                string[]? names = null;
                TransactionHelper.RunIn(Docs.CurrentDb, trans =>
                {
                    var oDict = trans.GetObject(nDic, OpenMode.ForRead) as DBDictionary;
                    if (oDict != null) names = oDict.GetNames();
                });

                var oTvc = new TypedValueCollection();
                // The names are wrapped in ListBegin and ListEnd so Lisp receives one list. A
                // dictionary with entries A and B yields a two-element list, and an empty
                // dictionary yields an empty list.
                oTvc.AddListBegin();
                #pragma warning disable CS8602
                foreach (var name in names) oTvc.Add(name!);
                #pragma warning restore CS8602
                oTvc.AddListEnd();

                rb = oTvc.ToResultBuffer();
                return rb;
            }

            return null;
        }

        /// <summary>
        /// Den Objektschlüssel holen wenn das Wörterbuch schon existiert
        /// </summary>
        [LispFunction("autocad_dict_get")]
        public static object? LispScDictGet(ResultBuffer rb)
        {
            WriteLog("autocad_dict_get", rb);
            // The create flag stays false, so missing dictionaries are not created and null is
            // returned for them.
            return GetOrCreateDictionary(rb);
        }

        /// <summary>
        /// Ein Wörterbuch holen oder erzeugen
        /// </summary>
        [LispFunction("autocad_dict_getorcreate")]
        public static object? LispScDictGetOrCreate(ResultBuffer rb)
        {
            WriteLog("autocad_dict_getorcreate", rb);
            // Same lookup as autocad_dict_get, except missing dictionaries along the path are
            // created.
            return GetOrCreateDictionary(rb, true);
        }

        /// <summary>
        /// Löscht den Wörterbucheintrag eines Objekts
        /// </summary>
        [LispFunction("autocad_dict_delete")]
        public static object? LispScDictDelete(ResultBuffer rb)
        {
            WriteLog("autocad_dict_delete", rb);
            if (rb != null)
            {
                ObjectId? obj = null;
                string? dictname = null;

                // The first value must be the target entity name. The optional second text value
                // names the dictionary entry to delete and stays null when absent.
                var oVals = new TypedValueCollection(rb);
                if (oVals[0].IsTypeOf(LispDataType.ObjectId)) obj = (ObjectId)oVals[0].Value;
                if (oVals.Count > 1 && oVals[1].IsTypeOf(LispDataType.Text)) dictname = oVals[1].Value.ToString();

                if (obj != null)
                {
                    TransactionHelper.Run(trans =>
                    {
                        // Branches on the target's DXF class. An Xrecord is purged as a whole; for
                        // a dictionary or an entity, the entry named by dictname is deleted from
                        // it.
                        switch (obj.Value.ObjectClass.DxfName)
                        {
                            case "XRECORD":
                                if (trans.GetObject(obj.Value, OpenMode.ForWrite) is Xrecord ds) ds.Purge(trans);
                                break;
                            case "DICTIONARY":
                                if (trans.GetObject(obj.Value, OpenMode.ForWrite) is DBDictionary oDic) oDic.DeleteDictionaryEntry(trans, dictname);
                                break;
                            default:
                                if (trans.GetObject(obj.Value, OpenMode.ForWrite) is Entity oEnt) oEnt.DeleteDictionaryEntry(trans, dictname);
                                break;
                        }
                    });
                }
            }

            // Always returns null, whether or not anything was deleted.
            return null;
        }
        #endregion

        #region Layer

        /// <summary>
        /// Erzeugt die vordefinierten Filter
        /// </summary>
        [LispFunction("autocad_layer_createfilters")]
        public static object? LispScAutoCADLayerCreateFilters(ResultBuffer rb)
        {
            WriteLog("autocad_layer_createfilters", rb);

            // Passes the return value of CreateFilters straight back to Lisp; the argument list is
            // only logged.
            return LayerFilterDefinitons.CreateFilters();
        }

        #endregion

        #endregion

        #endregion

        #endregion
    }
}
