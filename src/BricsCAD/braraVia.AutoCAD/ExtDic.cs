/*
 * Reads, writes and removes named data kept in DBDictionary objects and Xrecords through a
 * caller's Teigha transaction. A value is stored as the first item of an Xrecord's result buffer
 * under a key. GetOrCreateXrecord finds or adds that record, FirstValue turns a CLR value into a
 * TypedValue, and GetFirstValue and SetFirstValue read and write through them. Deletion goes
 * through DeleteDictionaryEntry and the two Purge overloads, which recurse into child dictionaries
 * and Xrecord extension dictionaries so nested objects are erased before their owners. Methods
 * that change an object upgrade it to write mode themselves when it is open for read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using TD = Teigha.DatabaseServices;

namespace braraVia.AutoCAD
{
    public static class ExtDic
    {
        /// <summary>
        /// Picks the DXF code by exact runtime type: short, int, double, string, Point3d and
        /// ObjectId map to Int16, Int32, Real, Text, XCoordinate and SoftPointerId. For example 2.5
        /// becomes one Real value. A null or any other type, such as a float or a long, gives an
        /// empty buffer, so assigning it clears the record's data.
        /// </summary>
        private static ResultBuffer FirstValue(object oData)
        {
            var rb = new ResultBuffer();
            if (oData != null)
            {
                if (oData.GetType() == typeof(short))
                    rb.Add(new TypedValue((int)DxfCode.Int16, oData));
                else if (oData.GetType() == typeof(int))
                    rb.Add(new TypedValue((int)DxfCode.Int32, oData));
                else if (oData.GetType() == typeof(double))
                    rb.Add(new TypedValue((int)DxfCode.Real, oData));
                else if (oData.GetType() == typeof(string))
                    rb.Add(new TypedValue((int)DxfCode.Text, oData));
                else if (oData.GetType() == typeof(Teigha.Geometry.Point3d))
                    rb.Add(new TypedValue((int)DxfCode.XCoordinate, oData));
                else if (oData.GetType() == typeof(ObjectId))
                    rb.Add(new TypedValue((int)DxfCode.SoftPointerId, oData));
            }
            return rb;
        }

        /// <summary>
        /// Removes one named entry, or every entry when the name is "*", from the entity's
        /// extension dictionary. An entity without an extension dictionary is left untouched.
        /// </summary>
        public static void DeleteDictionaryEntry(this Entity entity, Transaction trans, string dictname)
        {
            if (entity.ExtensionDictionary != ObjectId.Null)
            {
                if (!entity.IsWriteEnabled) entity.UpgradeOpen();
                var extDic = trans.GetObject(entity.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary;
                DeleteDictionaryEntry(extDic, trans, dictname);
            }
        }
        public static void DeleteDictionaryEntry(this DBDictionary dict, Transaction trans, string dictname)
        {
            // A non-empty name other than "*" removes that key if present, "*" purges the whole
            // dictionary, and a null or empty name does nothing.
            if (!string.IsNullOrEmpty(dictname) && dictname != "*")
            {
                if (dict.Contains(dictname))
                {
                    ObjectId id = dict.GetAt(dictname);
                    // The DXF class name of the entry sets how deep to clear. An Xrecord first
                    // purges its own extension dictionary and a child dictionary is purged
                    // recursively. Anything else is only unlinked and erased.
                    if (id.ObjectClass.DxfName == "XRECORD")
                    {
                        Xrecord recXRec = trans.GetObject(id, OpenMode.ForWrite) as Xrecord;
                        recXRec.Purge(trans);
                        // Nested content is purged before the entry is unlinked from its owner and
                        // then erased.
                        dict.Remove(id);
                        recXRec.Erase();
                    }
                    else if (id.ObjectClass.DxfName == "DICTIONARY")
                    {
                        DBDictionary dictchild = trans.GetObject(id, OpenMode.ForWrite) as DBDictionary;
                        dictchild.Purge(trans);
                        dict.Remove(id);
                        dictchild.Erase();
                    }
                    else
                    {
                        DBObject recXRec = trans.GetObject(id, OpenMode.ForWrite);
                        dict.Remove(id);
                        recXRec.Erase();
                    }
                }
            }
            else if (dictname == "*")
                dict.Purge(trans);
        }
        /// <summary>
        /// Empties the dictionary entry by entry, recursing so that nested dictionaries and Xrecord
        /// extension dictionaries are erased too. An already empty dictionary is not upgraded or
        /// touched.
        /// </summary>
        public static void Purge(this DBDictionary extDic, Transaction trans)
        {
            if (extDic.Count > 0)
            {
                if (!extDic.IsWriteEnabled) extDic.UpgradeOpen();
                // Entries are copied into a list first because Remove changes the dictionary while
                // the loop walks it.
                foreach (DBDictionaryEntry oEntry in extDic.Cast<DBDictionaryEntry>().ToList())
                {
                    // A null id has no object to open, so the entry is only removed.
                    if (oEntry.Value == ObjectId.Null)
                    {
                        extDic.Remove(oEntry.Value);
                    }
                    else if (oEntry.Value.ObjectClass.DxfName == "XRECORD")
                    {
                        Xrecord recXRec = trans.GetObject(oEntry.Value, OpenMode.ForWrite) as Xrecord;
                        recXRec.Purge(trans);
                        extDic.Remove(oEntry.Value);
                        recXRec.Erase();
                    }
                    else if (oEntry.Value.ObjectClass.DxfName == "DICTIONARY")
                    {
                        DBDictionary dictchild = trans.GetObject(oEntry.Value, OpenMode.ForWrite) as DBDictionary;
                        dictchild.Purge(trans);
                        extDic.Remove(oEntry.Value);
                        dictchild.Erase();
                    }
                    else
                    {
                        DBObject recXRec = trans.GetObject(oEntry.Value, OpenMode.ForWrite);
                        extDic.Remove(oEntry.Value);
                        recXRec.Erase();
                    }
                }
            }
        }
        /// <summary>
        /// Purges the record's extension dictionary and, once that is empty, detaches it from the
        /// record. A record with no extension dictionary is left as it is.
        /// </summary>
        public static void Purge(this Xrecord rec, Transaction trans)
        {
            if (rec.ExtensionDictionary != ObjectId.Null)
            {
                if (!rec.IsWriteEnabled) rec.UpgradeOpen();
                DBDictionary extDic = trans.GetObject(rec.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary;
                extDic.Purge(trans);
                if (extDic.Count == 0)
                {
                    // Any exception from releasing the dictionary is caught, and the record then
                    // keeps its emptied dictionary.
                    try
                    {
                        rec.ReleaseExtensionDictionary();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Opens the owner for read and returns the key under which this dictionary is stored.
        /// Returns null when the owner is not a DBDictionary.
        /// </summary>
        public static string GetName(this DBDictionary oDic)
        {
            string strDicName = null;
            using (var oParent = oDic.OwnerId.GetObject(OpenMode.ForRead))
            {
                if (oParent is DBDictionary)
                    strDicName = (oParent as DBDictionary).NameAt(oDic.ObjectId);
                oParent.Dispose();
            }
            return strDicName;
        }
        /// <summary>
        /// Same lookup for an Xrecord: its key in the owning dictionary, or null when the owner is
        /// not a DBDictionary.
        /// </summary>
        public static string GetName(this Xrecord oRec)
        {
            string strDicName = null;
            using (var oParent = oRec.OwnerId.GetObject(OpenMode.ForRead))
            {
                if (oParent is DBDictionary)
                    strDicName = (oParent as DBDictionary).NameAt(oRec.ObjectId);
                oParent.Dispose();
            }
            return strDicName;
        }
        /// <summary>
        /// Returns the keys in the dictionary's enumeration order. An empty dictionary gives an
        /// empty array.
        /// </summary>
        public static string[] GetNames(DBDictionary oDic)
        {
            List<string> lstKeys = new List<string>();
            if (oDic.Count > 0)
            {
                foreach (DBDictionaryEntry oEnt in oDic)
                    lstKeys.Add(oEnt.Key);
            }
            return lstKeys.ToArray();
        }
        /// <summary>
        /// Works on the named objects dictionary of Docs.CurrentDb. That dictionary is opened for
        /// write so a child can be created under it.
        /// </summary>
        public static DBDictionary GetDictionary(Transaction _tr, string strKey, bool createIfNotExist = false)
        {
            DBDictionary nod = _tr.GetObject(Docs.CurrentDb.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
            return nod.GetDictionary(_tr, strKey, createIfNotExist);
        }
        /// <summary>
        /// With no key, returns the first entry that IsDictionary accepts, opened for write. With a
        /// key, returns the child only when its class is AcDbDictionary, and null when the key
        /// holds another kind of object. A new child is made only when createIfNotExist is set and
        /// the key is absent or maps to a null id.
        /// </summary>
        public static DBDictionary GetDictionary(this DBDictionary oDic, Transaction _tr, string strKey = null, bool createIfNotExist = false)
        {
            if (string.IsNullOrEmpty(strKey))
            {
                foreach (DBDictionaryEntry oEntry in oDic)
                {
                    if (oEntry.Value.IsDictionary())
                        return _tr.GetObject(oEntry.Value, OpenMode.ForWrite) as DBDictionary;
                }
            }
            else
            {
                // Inside this branch strKey is already known to be non-empty.
                if (string.IsNullOrEmpty(strKey)) return null;

                if (oDic.Contains(strKey) && oDic.GetAt(strKey) != ObjectId.Null)
                {
                    if (oDic.GetAt(strKey).ObjectClass.Name == "AcDbDictionary")
                        return _tr.GetObject(oDic.GetAt(strKey), OpenMode.ForWrite) as DBDictionary;
                    else
                        return null;
                }
                else
                {
                    if (createIfNotExist)
                    {
                        if (!oDic.IsWriteEnabled) oDic.UpgradeOpen();
                        DBDictionary oDicNew = null;
                        try
                        {
                            // A key mapping to a null id is removed first so that SetAt can store
                            // the new dictionary under it.
                            if (oDic.Contains(strKey) && oDic.GetAt(strKey) == ObjectId.Null) oDic.Remove(strKey);
                            oDicNew = new DBDictionary();
                            var oID = oDic.SetAt(strKey, oDicNew);
                            // Registers the new dictionary with the transaction so it is committed
                            // or rolled back with it.
                            _tr.AddNewlyCreatedDBObject(oDicNew, true);
                            return oDicNew;
                        }
                        catch (System.SystemException ex)
                        {
                            // A failure is caught here, and the method then falls through to
                            // return null.
                            string sErr = ex.Message;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the existing extension dictionary id, or creates one first. The object is used
        /// in whatever open mode the caller gave it and is not upgraded here.
        /// </summary>
        public static ObjectId GetOrCreateExtensionDictionary(DBObject oObj)
        {
            var oExtId = oObj.ExtensionDictionary;
            if (oExtId == ObjectId.Null)
            {
                oObj.CreateExtensionDictionary();
                oExtId = oObj.ExtensionDictionary;
            }
            return oExtId;
        }

        /// <summary>
        /// Returns the record opened for read, or null when the key is missing, maps to a null id
        /// or holds an object whose class is not AcDbXrecord.
        /// </summary>
        public static Xrecord GetXrecord(Transaction _tr, DBDictionary oDic, string strKey)
        {
            ObjectId oId;
            // The assignment inside the condition captures the id for the later class test and
            // GetObject call.
            if (oDic.Contains(strKey) && oDic[strKey] is ObjectId && (oId = (ObjectId)oDic[strKey]) != ObjectId.Null && oId.ObjectClass.Name == "AcDbXrecord")
                return _tr.GetObject(oId, OpenMode.ForRead) as Xrecord;
            return null;
        }
        /// <summary>
        /// Lookup matches GetXrecord, but a missing key gets a new empty Xrecord added to the
        /// dictionary and the transaction. A key that holds a non-Xrecord gives null and is not
        /// replaced.
        /// </summary>
        public static Xrecord GetOrCreateXrecord(Transaction _tr, DBDictionary oDic, string strKey)
        {
            ObjectId oId;
            if (oDic.Contains(strKey))
            {
                if (oDic[strKey] is ObjectId && (oId = (ObjectId)oDic[strKey]) != ObjectId.Null && oId.ObjectClass.Name == "AcDbXrecord")
                    return _tr.GetObject(oId, OpenMode.ForRead) as Xrecord;
                else
                    return null;
            }
            else
            {
                Xrecord oRec = new Xrecord();
                if (!oDic.IsWriteEnabled) oDic.UpgradeOpen();
                try
                {
                    oId = oDic.SetAt(strKey, oRec);
                    _tr.AddNewlyCreatedDBObject(oRec, true);
                }
                catch (Exception ex)
                {
                    // If SetAt or registration throws, the message is dropped and null is
                    // returned.
                    string sErr = ex.Message;
                    oRec = null;
                }
                return oRec;
            }
        }
        /// <summary>
        /// Returns the first stored value, creating the record if needed. A new or empty record, or
        /// a stored type that differs from the default's type, writes the default back and returns
        /// it. For example, a stored Int32 5 with default 0 returns 5. A stored "a" with default 0
        /// is rewritten to Int32 0 and returns 0. A key holding a non-Xrecord returns the default
        /// without writing.
        /// </summary>
        public static object GetFirstValue(Transaction _tr, DBDictionary oDic, string strKey, object oDefault = null)
        {
            object oVal = null;
            Xrecord oRec = GetOrCreateXrecord(_tr, oDic, strKey);
            if (oRec == null)
                return oDefault;
            if (oRec.Data != null)
                oVal = oRec.Data.AsArray()[0].Value;
            // The type comparison only applies when a default is given. With a null default, any
            // stored value is returned as it is.
            if (oDefault != null && oVal != null)
                if (oVal.GetType() != oDefault.GetType())
                    oVal = null;
            if (oVal == null)
            {
                // With a null default, FirstValue yields an empty buffer, so the record's data is
                // cleared.
                SetFirstValue(oRec, oDefault);
                oRec.Dispose();
                oRec = null;
                return oDefault;
            }
            else
            {
                oRec.Dispose();
                oRec = null;
                return oVal;
            }

        }

        /// <summary>
        /// Joins the text of every Text-coded value in order and skips other codes. Returns null
        /// when the record has no data.
        /// </summary>
        public static string GetText(this Xrecord rec)
        {
            if (rec.Data == null)
                return null;
            return string.Join(string.Empty, (from TypedValue i in rec.Data.AsArray() where i.IsTypeOf(DxfCode.Text) select i.Value.ToString()).ToArray());
        }
        /// <summary>
        /// Two or more values that are all Text are joined into one string. Otherwise the first
        /// value's raw object is returned, so [Text "ab", Int32 3] gives "ab" and ["ab","cd"] gives
        /// "abcd".
        /// </summary>
        public static object GetValue(this Xrecord rec)
        {
            if (rec.Data == null)
                return null;
            var array = rec.Data.AsArray();
            if (array.Length > 1 && array.All(i => i.IsTypeOf(DxfCode.Text)))
                return string.Join(string.Empty, (from TypedValue i in array where i.IsTypeOf(DxfCode.Text) select i.Value.ToString()).ToArray());
            else
                return array[0].Value;
        }

        /// <summary>
        /// Replaces the record's whole data with the single value from FirstValue. Any exception is
        /// caught and the write is skipped.
        /// </summary>
        public static void SetFirstValue(Xrecord oRec, object oVal)
        {
            try
            {
                if (!oRec.IsWriteEnabled) oRec.UpgradeOpen();
                oRec.Data = FirstValue(oVal);
            }
            catch (Exception ex)
            {
                string sErr = ex.Message;
            }
        }
        /// <summary>
        /// Finds or creates the Xrecord under the key, writes the single value to it and disposes
        /// the record when the using block ends.
        /// </summary>
        public static void SetFirstValue(this DBDictionary oDic, Transaction _tr, string strKey, object oVal)
        {
            using (Xrecord oRec = GetOrCreateXrecord(_tr, oDic, strKey))
            {
                try
                {
                    if (!oRec.IsWriteEnabled) oRec.UpgradeOpen();
                    oRec.Data = FirstValue(oVal);
                }
                catch (Exception ex)
                {
                    string sErr = ex.Message;
                }
            }
        }
    }
}
