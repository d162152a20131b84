/*
 * Provides helpers for AutoCAD block definitions and references: counting a block record's
 * entities, resolving the definition behind dynamic block references, finding or creating a named
 * block record, collecting references to one named block, and writing objects or a block out to a
 * new DWG file with a preview. GetReferences and SelectionAdded share static fields: GetReferences
 * fills the target block id and editor before it subscribes the handler to the editor's
 * SelectionAdded event, and clears them afterwards. The Wblock overloads end in one of two
 * variants, one for an ObjectIdCollection and one for a block record id. Each variant builds a new
 * database, zooms to extents, creates a preview and saves. Several methods read Docs.CurrentDb, so
 * they work on the active drawing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
   public static class Blocks
   {
      //
      //******** [private methods] ********
      //
      #region private methods

      [DllImport("acblock.crx", EntryPoint = "acdbMakeDrawingPreview", CallingConvention = CallingConvention.Cdecl)]
      private static extern int acdbMakeDrawingPreview(IntPtr db, [MarshalAs(UnmanagedType.U1)] bool bUnused);

      #endregion

      //
      //******** [public methods] ********
      //
      #region public methods

      /// <summary>
      /// Gibt die Anzahl von Objekten in ein Block zurück
      /// </summary>
      public static Int32 Count(BlockTableRecord oBlock)
      {
         // Walks the record's enumerator once and counts each entry, so an empty block returns 0
         // and the cost grows with the number of entities.
         Int32 iCount = 0;

         BlockTableRecordEnumerator iEnum = oBlock.GetEnumerator();

         while (iEnum.MoveNext())
         {
            iCount++;
         }

         return iCount;
      }

      /// <summary>
      /// Erzeugt eine Vorschau in die Zeichnung.
      /// </summary>
      public static Int32 CreateDrawingPreview(Database oDb, bool isUnused)
      {
         // UnmanagedObject gives the native function the underlying database pointer rather than
         // the managed wrapper.
         return acdbMakeDrawingPreview(oDb.UnmanagedObject, isUnused);
      }

      /// <summary>
      /// Ermittelt den effektiven Namen einer Block-Informationen
      /// </summary>
      public static string GetEffectiveBlockName(BlockReference oBlockRef)
      {
         // A plain reference keeps its own Name; for a dynamic block the reference's own record
         // can differ from the definition, so the name is read from DynamicBlockTableRecord
         // instead.
         string result = oBlockRef.Name;

         if (oBlockRef.IsDynamicBlock)
         {
            var idBlockTableRecord = oBlockRef.DynamicBlockTableRecord;

            // ObjectId.GetObject needs a transaction that is already open, so callers must run
            // this inside one.
            using (var oBlockTableRecord = idBlockTableRecord.GetObject(OpenMode.ForRead) as BlockTableRecord)
            {
               if (oBlockTableRecord != null)
               {
                  result = oBlockTableRecord.Name;
               }
               else
               {
                  // Used when the dynamic definition cannot be opened as a BlockTableRecord.
                  result = "Unbekannt";
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Ermittelt eine effektive BlockTableRecord Id
      /// </summary>
      public static ObjectId GetEffectiveBlockTableRecord(BlockReference oBlockRef)
      {
         ObjectId result = ObjectId.Null;

         // Dynamic references resolve to DynamicBlockTableRecord, so every variation of one
         // dynamic block yields the same id; GetReferences and SelectionAdded compare against this
         // id.
         if (oBlockRef.IsDynamicBlock)
            result = oBlockRef.DynamicBlockTableRecord;
         else
            result = oBlockRef.BlockTableRecord;

         return result;
      }

      /// <summary>
      /// Gibt effektiven BlockTableRecord einer BlockReferenz zurück
      /// </summary>
      public static ObjectId GetEffectiveBlockTableRecord(ObjectId nBlockRef)
      {
         ObjectId result = ObjectId.Null;

         // Ids of other entity types (lines, circles) fail the cast and give ObjectId.Null, which
         // SelectionAdded treats as non-matching; an open transaction is required for GetObject.
         using (var oBlockRef = nBlockRef.GetObject(OpenMode.ForRead) as BlockReference)
         {
            if (oBlockRef != null)
            {
               result = GetEffectiveBlockTableRecord(oBlockRef);
            }
         }

         return result;
      }

      /// <summary>
      /// Gibt einen BlockTableRecord zurück -> bei Bedarf wird eine neuer Block angelegt.
      /// </summary>
      public static ObjectId GetOrCreate(string sName)
      {
         ObjectId nBlock = ObjectId.Null;

         // Only the id is carried out of the lambda, because the record object was opened inside
         // that transaction.
         TransactionHelper.Run((_tr) =>
         {
            var oBlock = GetOrCreate(sName, _tr);
            nBlock = oBlock.ObjectId;
         });

         return nBlock;
      }

      /// <summary>
      /// Gibt einen BlockTableRecord zurück -> bei Bedarf wird eine neuer Block angelegt.
      /// </summary>
      public static BlockTableRecord GetOrCreate(string sName, Transaction oTrans)
      {
         BlockTableRecord oBlock = null;

         // With a null transaction nothing is opened and null is returned.
         if (oTrans != null)
         {
            // Always uses the current drawing, whatever database the transaction belongs to.
            var oDb = Docs.CurrentDb;

            // The table is opened for write up front because the create branch must Add to it.
            var oBlockTable = oTrans.GetObject(oDb.BlockTableId, OpenMode.ForWrite) as BlockTable;

            // Block existiert

            if (oBlockTable.Has(sName))
            {
               // An existing record is also opened for write, so the caller can append entities
               // either way.
               oBlock = oTrans.GetObject(oBlockTable[sName], OpenMode.ForWrite) as BlockTableRecord;
            }

            // Block muss angelegt werden

            else
            {
               // A new record gets the requested name and its origin at 0,0,0 as base point.
               oBlock = new BlockTableRecord();
               oBlock.Name = sName;
               oBlock.Origin = new Point3d(0, 0, 0);

               // Adding to the table comes first so the record receives its id, then the
               // transaction registers it; calling GetOrCreate("X") twice in one transaction
               // creates once and finds it via Has the second time.
               oBlockTable.Add(oBlock);

               oTrans.AddNewlyCreatedDBObject(oBlock, true);
            }
         }

         return oBlock;
      }

      /// <summary>
      /// Gibt die Referenzen eines spezielles Blockes zurück
      /// </summary>
      public static ObjectIdCollection GetReferences(string strPrompt, string strBlockName, bool getAllReferences, TypedValue[] arrFilter)
      {
         // Returns ids of references whose effective block record equals the named block; the
         // collection stays empty if the block is missing, the user cancels or an exception
         // occurs.
         var lstObjects = new ObjectIdCollection();

         var oDb = Docs.CurrentDb;
         var oEd = Docs.CurrentEd;

         var btId = oDb.BlockTableId;

         // The whole search runs in one transaction on the current drawing, which the GetObject
         // calls in GetEffectiveBlockTableRecord depend on.
         TransactionHelper.RunIn(oDb, (_tr) =>
         {
            var oBlockTable = _tr.GetObject(btId, OpenMode.ForRead) as BlockTable;

            // Block existiert

            if (oBlockTable.Has(strBlockName))
            {
               _StaticTransaction = _tr;
               var btrId = oBlockTable[strBlockName];

               // Umwandeln der SelectionFilter Liste

               if (arrFilter == null || arrFilter.Length == 0)
               {
                  // Without a caller filter, selection is limited to INSERT entities, that is
                  // block references; the replacement only affects this call.
                  arrFilter = new TypedValue[] { new TypedValue((int)DxfCode.Start, "INSERT") };
               }

               SelectionFilter selFilter = new SelectionFilter(arrFilter);

               // Alle Objekte auswählen

               if (getAllReferences)
               {
                  try
                  {
                     // SelectAll scans the entire drawing; each hit is then compared by effective
                     // record, so with two references of "A" (one a dynamic variation) and one of
                     // "B", searching "A" returns two ids.
                     PromptSelectionResult selResult = oEd.SelectAll(selFilter);
                     int iCount = 0;

                     // iCount is assigned inside the condition, so the loop only runs for an OK
                     // status with a non-empty set.
                     if (selResult.Status == PromptStatus.OK && selResult.Value != null && (iCount = selResult.Value.Count) > 0)
                     {
                        SelectionSet lstSelection = selResult.Value;

                        for (int i=0; i <iCount; i++)
                        {
                           if (GetEffectiveBlockTableRecord(lstSelection[i].ObjectId) == btrId)
                           {
                              lstObjects.Add(lstSelection[i].ObjectId);
                           }
                        }
                     }
                  }

                  catch (Exception) { }
               }

               // SelectionSet

               else
               {
                  try
                  {
                     PromptSelectionOptions selOptions = new PromptSelectionOptions();
                     // Duplicates and sub-entity picks are disabled, so each reference appears at
                     // most once.
                     selOptions.AllowDuplicates = false;
                     selOptions.AllowSubSelections = false;

                     // A null prompt falls back to a default message that includes the block name.
                     if (strPrompt == null)
                        selOptions.MessageForAdding = "\nBlockreferenzen mit dem Namen \"" + strBlockName + "\" auswählen: ";
                     else
                        selOptions.MessageForAdding = strPrompt;

                     selOptions.MessageForRemoval = "\nBlockreferenzen mit dem Namen \"" + strBlockName + "\" entfernen: ";

                     // Ereignisverarbeitung bei Auswahl

                     _BlockId = btrId;
                     // _BlockId and _Editor must be set before the handler is attached, because
                     // SelectionAdded reads both while the user picks.
                     _Editor = oEd;

                     // The handler removes non-matching objects as they are added; the finally
                     // block detaches it again, which works with a new delegate instance because
                     // delegates with the same method compare equal.
                     oEd.SelectionAdded += new SelectionAddedEventHandler(SelectionAdded);

                     PromptSelectionResult promRes = oEd.GetSelection(selOptions, selFilter);

                     if (promRes.Status == PromptStatus.OK && promRes.Value != null && promRes.Value.Count > 0)
                     {
                        for (int i=0; i < promRes.Value.Count; i++)
                        {
                           ObjectId nObject = promRes.Value[i].ObjectId;

                           // Null ids are skipped so only real objects reach the result.
                           if (nObject != ObjectId.Null)
                           {
                              lstObjects.Add(nObject);
                           }
                        }
                     }

                     // Reset right after the selection so the handler's state does not outlive
                     // this call.
                     _Editor = null;
                     _BlockId = ObjectId.Null;
                  }

                  finally
                  {
                     // Ereignis entfernen

                     oEd.SelectionAdded -= new SelectionAddedEventHandler(SelectionAdded);
                  }
               }

               _StaticTransaction = null;
            }
         });

         return lstObjects;
      }


      /// <summary>
      /// Walks the added objects from the last index to the first so e.Remove(i) cannot shift
      /// entries not yet visited; with four objects where indices 3 and 1 do not match, both are
      /// removed and "2 Objekte ausgefiltert..." is printed.
      /// </summary>
      private static void SelectionAdded(object sender, SelectionAddedEventArgs e)
      {
         if (e.AddedObjects != null && e.AddedObjects.Count > 0)
         {
            int iRemove = 0;
            SelectionSet oAdd = e.AddedObjects;

            // entfernen der nicht übereinstimmenden

            for (int i = (oAdd.Count - 1); i >= 0; i--)
            {
               ObjectId nBtr = GetEffectiveBlockTableRecord(oAdd[i].ObjectId);

               // IsNull covers anything that is not a block reference; a different effective
               // record is removed too.
               if (nBtr.IsNull || nBtr != _BlockId)
               {
                  iRemove++;
                  e.Remove(i);
               }
            }

            // meldung bei entfernung

            if (iRemove > 0)
            {
               // A single removal uses the singular wording, larger counts print the number.
               _Editor.WriteMessage("\n" +
                  ((iRemove == 1) ? "Ein Objekt" : iRemove.ToString() + " Objekte") +
                  " ausgefiltert...");
            }
         }
      }

      private static Transaction _StaticTransaction = null;
      /// <summary>
      /// Holds the block record to match during GetReferences' interactive selection; ObjectId.Null
      /// outside of it.
      /// </summary>
      private static ObjectId _BlockId = ObjectId.Null;
      /// <summary>
      /// Editor used by SelectionAdded for its message; set only while GetReferences waits for the
      /// selection.
      /// </summary>
      private static Editor _Editor = null;

      /// <summary>
      /// Zeichnet Objekt als Block in eine DWG
      /// </summary>
      public static bool Wblock(string strFile, IEnumerable<ObjectId> lstObj, bool showUnusedSpace = false)
      {
         // Uses the world origin as the base point of the written drawing.
         return Wblock(strFile, Point3d.Origin, lstObj, showUnusedSpace);
      }

      /// <summary>
      /// Zeichnet Objekt als Block in eine DWG
      /// </summary>
      public static bool Wblock(string strFile, Point3d ptPoint, IEnumerable<ObjectId> lstObj, bool showUnusedSpace = false)
      {
         // Copies the sequence into an ObjectIdCollection, the type Database.Wblock takes.
         ObjectIdCollection lstObjColl = new ObjectIdCollection();
         foreach (var objId in lstObj)
            lstObjColl.Add(objId);

         return Wblock(strFile, ptPoint, lstObjColl, showUnusedSpace);
      }

      /// <summary>
      /// Zeichnet Objekt als Block in eine DWG
      /// </summary>
      public static bool Wblock(string strFile, ObjectIdCollection lstObj, bool showUnusedSpace = false)
      {
         return Wblock(strFile, Point3d.Origin, lstObj, showUnusedSpace);
      }

      /// <summary>
      /// Zeichnet Objekte als Block in eine DWG
      /// </summary>
      public static bool Wblock(string strFile, Point3d ptPoint, ObjectIdCollection lstObj, bool showUnusedSpace = false)
      {
         bool isSuc = false;

         // An empty collection returns false without touching any database.
         if (lstObj.Count > 0)
         {
            // The source database comes from the first id, so all ids must belong to the same
            // drawing.
            var oDb = lstObj[0].Database;

            try
            {
               // Creates a database with a default drawing that is not tied to an open document.
               using (var oNewDb = new Database(true, false))
               {
                  // ptPoint becomes the base point of the new drawing;
                  // DuplicateRecordCloning.Ignore keeps records already present in the target.
                  oDb.Wblock(oNewDb, lstObj, ptPoint, DuplicateRecordCloning.Ignore);

                  // Zooming runs in a transaction on the new database; the order is zoom, then
                  // preview, then save.
                  TransactionHelper.RunIn(oNewDb, (oTrans) =>
                  {
                     View.ZoomExtents(oNewDb, 1.05);
                  });

                  CreateDrawingPreview(oNewDb, false);
                  oNewDb.SaveAs(strFile, DwgVersion.Newest);
               }

               // Reached only when SaveAs completes; any exception leaves the result false.
               isSuc = true;
            }
            catch { }
         }

         return isSuc;
      }

      /// <summary>
      /// Zeichnet Objekt als Block in eine DWG
      /// </summary>
      public static bool Wblock(string strFile, string strBlock, bool showUnusedSpace = false)
      {
         bool isSuc = false;
         // The block name is looked up in the current drawing only.
         var oDb = Docs.CurrentDb;

         TransactionHelper.RunIn(oDb, (oTrans) =>
         {
            var oBlockTable = oTrans.GetObject(oDb.BlockTableId, OpenMode.ForRead) as BlockTable;

            // An unknown name returns false and writes nothing.
            if (oBlockTable.Has(strBlock))
            {
               isSuc = Wblock(strFile, oBlockTable[strBlock], showUnusedSpace);
            }
         });

         return isSuc;
      }


      /// <summary>
      /// Zeichnet Objekt als Block in eine DWG
      /// </summary>
      public static bool Wblock(string strFile, ObjectId idBlock, bool showUnusedSpace = false)
      {
         bool isSuc = false;

         try
         {
            // Database.Wblock(ObjectId) builds a new database from the contents of the given block
            // definition.
            using (var oNewDb = idBlock.Database.Wblock(idBlock))
            {
               TransactionHelper.RunIn(oNewDb, (oTrans) =>
               {
                  View.ZoomExtents(oNewDb, 1.05);
               });

               CreateDrawingPreview(oNewDb, showUnusedSpace);

               // Saves with the source database's SecurityParameters so those settings carry over
               // to the written file.
               oNewDb.SaveAs(strFile, true, DwgVersion.Newest, idBlock.Database.SecurityParameters);
            }

            isSuc = true;
         }
         catch { }

         return isSuc;
      }

      #endregion
   }
}
