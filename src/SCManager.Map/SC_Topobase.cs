/*
 * Adds commands to a drawing host that also runs a map extension: one lists the block references
 * in model space, another overwrites and then prints the object data attached to a picked entity.
 * Initialize reports the assembly version and a date derived from it in the active editor.
 * ListBlocks reads through a single transaction and counts matches. EditOD opens the picked object
 * for write inside a transaction on the active project's database, rewrites each object data field
 * by its type, writes each record back and then reads the same records again to print them.
 */
using System;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Gis.Map;
using Autodesk.Gis.Map.ObjectData;
using Autodesk.Gis.Map.Project;
using Autodesk.Gis.Map.Utilities;

namespace braraVia.SCManager.CAD
{
    /// <summary>
    /// Plug-in class whose command methods are registered through their CommandMethod attributes;
    /// it keeps no per-command state.
    /// </summary>
    public class SC_Topobase : Autodesk.Map.IM.Forms.ApplicationPlugIn
    {
        protected static Autodesk.Map.IM.Forms.Application _Application = null;

        public void Initialize()
        {
            Version CurrVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // The build number counts days and the revision counts two-second steps from the base
            // date, so build 100 with revision 300 gives the base date plus 100 days and 600
            // seconds.
            DateTime CurrDate = (new DateTime(2000, 1, 1)).AddDays(CurrVersion.Build).AddSeconds(CurrVersion.Revision * 2);
            Editor SCEditor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            // Needs an active document, since the editor is taken from it on the line above.
            SCEditor.WriteMessage("\nIch initialisiere die SelraTix-Topobase-Schnittstelle (Version " + (CurrVersion?.ToString()) + " " + CurrDate.ToShortDateString() + ")...\n");
        }
        [CommandMethod("ListBlocks")]
        public static void ListBlocks()
        {
            Editor ed =
            Autodesk.AutoCAD.ApplicationServices.Core.Application.
            DocumentManager.MdiActiveDocument.Editor;

            Autodesk.AutoCAD.DatabaseServices.Database db =
               Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            // Counts block references, not distinct block definitions, so three inserts of one
            // block add 3.
            int n = 0;

            using(Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    //Open the Block table for read 
                    Autodesk.AutoCAD.DatabaseServices.BlockTable bt;
                    // Model space is looked up through the block table by its standard name.
                    bt = (Autodesk.AutoCAD.DatabaseServices.BlockTable)tr.GetObject(db.BlockTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                    //Open the Block table record Model space for read 
                    Autodesk.AutoCAD.DatabaseServices.BlockTableRecord btr;
                    btr = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr.GetObject(bt[Autodesk.AutoCAD.DatabaseServices.BlockTableRecord.ModelSpace],
                                Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                    // Iterating a block table record yields the ObjectIds of the entities it owns;
                    // each one is opened separately below.
                    foreach (ObjectId objId in btr)
                    {
                        using(Autodesk.AutoCAD.DatabaseServices.Entity ent = (Autodesk.AutoCAD.DatabaseServices.Entity)tr.GetObject(objId,
                                                 Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false))
                        {
                            // Compares the exact runtime class name, so entities of classes
                            // derived from block reference that carry their own class name are not
                            // counted.
                            if(ent.GetRXClass().Name.ToString() == "AcDbBlockReference")
                            {
                                Autodesk.AutoCAD.DatabaseServices.BlockReference objBlkRef;
                                objBlkRef = (Autodesk.AutoCAD.DatabaseServices.BlockReference)ent;
                                Autodesk.AutoCAD.DatabaseServices.BlockTableRecord objBlkTabRec;
                                // The reference holds only the id of its definition, so the
                                // definition is opened to read the block name.
                                objBlkTabRec = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr.GetObject(objBlkRef.BlockTableRecord,
                                        Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                                ed.WriteMessage("Name of BlockReference = " + objBlkTabRec.Name + "\n");
                                n++;
                            };
                        }
                    }
                    // Nothing was modified; committing ends the read-only transaction before the
                    // total is printed.
                    tr.Commit();
                    ed.WriteMessage("Total number of Block(s) Count: " + n.ToString());
                }
                catch(System.Exception err)
                {
                    // Any failure in the walk prints the full exception and leaves the total
                    // unprinted.
                    ed.WriteMessage("Unexpected Error: " + err.ToString());
                }
            }
        }

        [CommandMethod("EditOD")]
        public void EditOD()
        {
            PromptEntityResult preEntity = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.GetEntity("select entity which contained object data");
            // A cancelled or failed pick ends the command with nothing changed.
            if(preEntity.Status != PromptStatus.OK)
                return;
            ObjectId id = preEntity.ObjectId;
            Tables tables = null;

            MapApplication mapApplication = Autodesk.Gis.Map.HostMapApplicationServices.Application;
            Autodesk.Gis.Map.Project.ProjectModel projModel = null;
            projModel = mapApplication.ActiveProject;
            Database db = projModel.Database;
            tables = projModel.ODTables;

            DBObject obj;
            Transaction tran = db.TransactionManager.StartTransaction();
            try
            {
            // Opened for write because the object data records below are opened for update.
            obj = tran.GetObject(id, OpenMode.ForWrite);
            Records records = tables.GetObjectRecords((int)0, obj, Autodesk.Gis.Map.Constants.OpenMode.OpenForWrite, false);
            foreach(Autodesk.Gis.Map.ObjectData.Record record in records)
            {
                //modify value
                for(int i = 0; i < record.Count; i++)
                {
                    //MapValue value
                    MapValue value = record[i];
                    // Values are overwritten by type: integers become 1111, reals 1.2, character
                    // fields a fixed string; point fields stay unchanged and any other type only
                    // prints a message.
                    switch(value.Type)
                    {
                        case Autodesk.Gis.Map.Constants.DataType.Integer:
                            value.Assign(1111);
                            break;
                        case Autodesk.Gis.Map.Constants.DataType.Real:
                            value.Assign(1.2);
                            break;
                        case Autodesk.Gis.Map.Constants.DataType.Character:
                            value.Assign("asdk_demo_string");
                            break;
                        case Autodesk.Gis.Map.Constants.DataType.Point:
                            break;
                        default:
                            GetEditor().WriteMessage("\nWrong data type\n");
                            break;
                    }
                }
                // Assigning to the MapValue alone is not stored; UpdateRecord writes the changed
                // record back to the object.
                records.UpdateRecord(record);
            }

            int n = 0;
            // Iterates the same records collection again, so the printed values show the
            // assignments made above.
            foreach(Autodesk.Gis.Map.ObjectData.Record record in records)
            {
                //For print used;
                string sResult = null;

                // Records are numbered from 0 in the order the collection returns them.
                sResult = String.Format("\nRecord {0} : ", n);
                n++;
                GetEditor().WriteMessage(sResult);

                Table myTable = null;
                // Each record names the table it belongs to, which supplies its field definitions.
                myTable = tables[record.TableName];

                int iIntegerValue = 0;
                double dDoubleValue = 0;
                string sStringValue = null;

                for(int i = 0; i < record.Count; i++)
                {
                    Autodesk.Gis.Map.ObjectData.FieldDefinitions myFields = myTable.FieldDefinitions;
                    Autodesk.Gis.Map.ObjectData.FieldDefinition myField = null;
                    // Relies on record values and the table's field definitions sharing the same
                    // index order.
                    myField = myFields[i];
                    String FieldTitle = myField.Name;
                    MapValue value = record[i];
                    switch(value.Type)
                    {
                        case Autodesk.Gis.Map.Constants.DataType.Integer:
                            iIntegerValue = value.Int32Value;
                            sResult = String.Format("--------{0}; ", iIntegerValue);
                            GetEditor().WriteMessage(sResult);
                            break;
                        case Autodesk.Gis.Map.Constants.DataType.Real:
                            dDoubleValue = value.DoubleValue;
                            sResult = String.Format("------{0}; ", dDoubleValue);
                            GetEditor().WriteMessage(sResult);
                            break;
                        case Autodesk.Gis.Map.Constants.DataType.Character:
                            sStringValue = value.StrValue;
                            sResult = String.Format("-------------{0}; ", sStringValue);
                            GetEditor().WriteMessage(sResult);
                            break;
                        case Autodesk.Gis.Map.Constants.DataType.Point:
                            Point3d pt = value.Point;
                            double dX = pt.X;
                            double dY = pt.Y;
                            double dZ = pt.Z;
                            sResult = String.Format("--------------Point({0},{1},{2}); ", dX, dY, dZ);
                            GetEditor().WriteMessage(sResult);
                            break;
                        default:
                            GetEditor().WriteMessage("\nWrong data type\n");
                            break;
                    }
                }
            }

            // If anything above throws, this commit is skipped and disposing the uncommitted
            // transaction in the finally block aborts it, so no field changes are kept.
            tran.Commit();
            }
            finally
            {
                tran.Dispose();
            }
        }

        /// <summary>return a editor</summary>
        /// <returns>The current editor interface.</returns>
        private Editor GetEditor()
        {
            // Resolved on every call, so output goes to whichever document is active at that
            // moment.
            return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        }
    }
}
