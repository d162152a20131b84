/*
 * Stores, reads and removes data in AutoCAD dictionaries and Xrecords, always inside a transaction
 * supplied by the caller. Deletion goes from DeleteDictionaryEntry into the two Purge overloads,
 * which call each other: purging a dictionary empties nested dictionaries and Xrecord extension
 * dictionaries before it erases the objects that hold them. The lookup helpers find or create
 * sub-dictionaries by key, starting from the named objects dictionary of Docs.CurrentDb, and do
 * the same for Xrecords. GetFirstValue and SetFirstValue keep one typed value per Xrecord, and
 * FirstValue picks its DXF group code. Many helpers upgrade objects to write mode themselves, so
 * they need an active transaction.
 */
using System.Linq;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD {

  public static class ExtDic {

    #region Private methods

    /// <summary>
    /// Matches the exact runtime type against six types only, so a boxed int 5 becomes an Int32
    /// item, while a long, a float or null gives an empty buffer.
    /// </summary>
    static ResultBuffer FirstValue(object oData) { // Creates a ResultBuffer with the first TypedValue
      ResultBuffer oRes = new ResultBuffer();
      if (oData != null) {
        if (oData.GetType() == typeof(short))
          oRes.Add(new TypedValue((int)DxfCode.Int16, oData));
        else if (oData.GetType() == typeof(int))
          oRes.Add(new TypedValue((int)DxfCode.Int32, oData));
        else if (oData.GetType() == typeof(double))
          oRes.Add(new TypedValue((int)DxfCode.Real, oData));
        else if (oData.GetType() == typeof(string))
          oRes.Add(new TypedValue((int)DxfCode.Text, oData));
        else if (oData.GetType() == typeof(Autodesk.AutoCAD.Geometry.Point3d))
          oRes.Add(new TypedValue((int)DxfCode.XCoordinate, oData));
        else if (oData.GetType() == typeof(ObjectId))
          oRes.Add(new TypedValue((int)DxfCode.SoftPointerId, oData));
      }
      return oRes;
    }

    #endregion

    #region Extensions methods

    /// <summary>
    /// Does nothing when the entity has no extension dictionary; otherwise the entity is upgraded
    /// to write mode before the dictionary is opened.
    /// </summary>
    public static void DeleteDictionaryEntry(this Entity entity, Transaction trans, string dictname) {
      if (entity.ExtensionDictionary != ObjectId.Null) {
        if (!entity.IsWriteEnabled) entity.UpgradeOpen();
        DBDictionary dict = trans.GetObject(entity.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary;
        dict.DeleteDictionaryEntry(trans, dictname);
      }
    }
    /// <summary>
    /// A single key is deleted only when the name is non-empty and not "*"; "*" purges every entry,
    /// and null, empty or unknown names change nothing.
    /// </summary>
    public static void DeleteDictionaryEntry(this DBDictionary dict, Transaction trans, string dictname) {
      if (!string.IsNullOrEmpty(dictname) && dictname != "*") { // Delete only one key
        if (dict.Contains(dictname)) {
          ObjectId oId = dict.GetAt(dictname);
          // Nested content is purged first and the entry is removed from the dictionary before the
          // object is erased, so no erased object stays referenced by key.
          if (oId.ObjectClass.DxfName == "XRECORD") { // DXF=0 XRECORD
            Xrecord oData = (Xrecord)trans.GetObject(oId, OpenMode.ForWrite);
            oData.Purge(trans);
            dict.Remove(oId);
            oData.Erase();
          } else if (oId.ObjectClass.DxfName == "DICTIONARY") { // DXF=0 DICTIONARY
            DBDictionary oData = (DBDictionary)trans.GetObject(oId, OpenMode.ForWrite);
            oData.Purge(trans);
            dict.Remove(oId);
            oData.Erase();
          } else {
            DBObject oData = trans.GetObject(oId, OpenMode.ForWrite);
            dict.Remove(oId);
            oData.Erase();
          }
        }
      } else if (dictname == "*") // Delete all keys
        dict.Purge(trans);
    }

    /// <summary> Purge дериватите и записите в речник </summary>
    public static void Purge(this DBDictionary extDic, Transaction trans) {
      // Empty dictionaries are left alone and are not even upgraded to write mode.
      if (extDic.Count > 0) {
        if (extDic.IsWriteEnabled == false) extDic.UpgradeOpen();
        // Entries are enumerated from a snapshot, so removing them from the dictionary does not
        // affect which entries get visited.
        foreach (DBDictionaryEntry oEntry in extDic.Cast<DBDictionaryEntry>().ToList()) {
          // Null ids are dropped from the dictionary without being opened.
          if (oEntry.Value == ObjectId.Null) {
            extDic.Remove(oEntry.Value);
          } else if (oEntry.Value.ObjectClass.DxfName == "XRECORD") { // DXF=0 XRECORD
            Xrecord oData = (Xrecord)trans.GetObject(oEntry.Value, OpenMode.ForWrite);
            oData.Purge(trans);
            extDic.Remove(oEntry.Value);
            oData.Erase();
          } else if (oEntry.Value.ObjectClass.DxfName == "DICTIONARY") { // DXF=0 DICTIONARY
            DBDictionary oData = (DBDictionary)trans.GetObject(oEntry.Value, OpenMode.ForWrite);
            oData.Purge(trans);
            extDic.Remove(oEntry.Value);
            oData.Erase();
          } else {
            DBObject oData = trans.GetObject(oEntry.Value, OpenMode.ForWrite);
            extDic.Remove(oEntry.Value);
            oData.Erase();
          }
        }
      }
    }

    /// <summary> Purge on extDic with all values </summary>
    public static void Purge(this Xrecord rec, Transaction trans) {
      // Clears only the Xrecord's extension dictionary and leaves its own Data as it is.
      if (rec.ExtensionDictionary != ObjectId.Null) {
        if (!rec.IsWriteEnabled) rec.UpgradeOpen();
        DBDictionary oDic = (DBDictionary)trans.GetObject(rec.ExtensionDictionary, OpenMode.ForWrite);
        oDic.Purge(trans);
        // The extension dictionary is released only once the purge has emptied it, and any failure
        // to release it is swallowed.
        if (oDic.Count == 0) {
          try {
            rec.ReleaseExtensionDictionary();
          } catch { }
        }
      }
    }
    /// <summary>
    /// Returns the key under which the owning dictionary stores this dictionary, or null when the
    /// owner is not a dictionary.
    /// </summary>
    public static string GetName(this DBDictionary oDic) {
      string strName = null;
      using (DBObject oOwner = oDic.OwnerId.GetObject(OpenMode.ForRead)) // Update from Reactor is being processed? 20.01.2010 - `OpenMode.ForRead` when called from a Reactor
        if (oOwner is DBDictionary) strName = ((DBDictionary)(oOwner)).NameAt(oDic.ObjectId);
      return strName;
    }
    public static string GetName(this Xrecord oRec) {
      string strName = null;
      using (DBObject oOwner = oRec.OwnerId.GetObject(OpenMode.ForRead))
        if (oOwner is DBDictionary) strName = ((DBDictionary)(oOwner)).NameAt(oRec.ObjectId);
      return strName;
    }
    /// <summary>
    /// Not an extension method; returns the keys in enumeration order, or an empty array for an
    /// empty dictionary.
    /// </summary>
    public static string[] GetNames(DBDictionary oDic) {
      List<string> list = new List<string>();
      if (oDic.Count > 0) {
        foreach (DBDictionaryEntry oEntry in oDic) list.Add(oEntry.Key);
      }
      return list.ToArray();
    }
    #endregion

    #region Extensions methods
    public static DBDictionary GetDictionary(Transaction _tr, string strKey, bool createIfNotExist = false) {
      // The named objects dictionary is opened for write so that a missing key can be created
      // beneath it.
      var oNOD = _tr.GetObject(Docs.CurrentDb.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
      return GetDictionary(oNOD, _tr, strKey, createIfNotExist);
    }
    public static DBDictionary GetDictionary(this DBDictionary oDic, Transaction _tr, string strKey = null, bool createIfNotExist = false) {
      // With no key, returns the first entry whose id reports IsDictionary, or null if none does.
      if (string.IsNullOrEmpty(strKey)) {
        foreach (DBDictionaryEntry oEntry in oDic) {
          if (oEntry.Value.IsDictionary()) { // Търси се първият речник в миндиета
            return _tr.GetObject(oEntry.Value, OpenMode.ForWrite) as DBDictionary;
          }
        }
      } else {
        if (oDic.Contains(strKey) && oDic.GetAt(strKey) != ObjectId.Null) {
          // An existing key that holds a non-dictionary object yields null, and that object is
          // never replaced, even when createIfNotExist is true.
          if (oDic.GetAt(strKey).ObjectClass.Name == "AcDbDictionary") {
            return _tr.GetObject(oDic.GetAt(strKey), OpenMode.ForWrite) as DBDictionary;
          } else {
            return null;
          }
        } else if (createIfNotExist) {
          if (!oDic.IsWriteEnabled) oDic.UpgradeOpen();
          DBDictionary oDict2 = null;
          try {
            // A key that maps to a null id is removed first so that SetAt can reuse the name.
            if (oDic.Contains(strKey)) 
              if (oDic.GetAt(strKey) == ObjectId.Null) 
                oDic.Remove(strKey);
            oDict2 = new DBDictionary();
            ObjectId oId = oDic.SetAt(strKey, oDict2);
            _tr.AddNewlyCreatedDBObject(oDict2, true);
            return oDict2;
          } catch (System.SystemException ex) {
            string e = ex.Message;
          }
        }
      }
      return null;
    }
    /// <summary>
    /// Not an extension method; creating the dictionary requires oObj to be open for write.
    /// </summary>
    public static ObjectId GetOrCreateExtensionDictionary(DBObject oObj) {
      ObjectId oExtDicId = oObj.ExtensionDictionary;
      if (oExtDicId == ObjectId.Null) {
        oObj.CreateExtensionDictionary();
        oExtDicId = oObj.ExtensionDictionary;
      }
      return oExtDicId;
    }
    public static Xrecord GetXrecord(Transaction _tr, DBDictionary oDic, string strKey) {
      if (oDic.Contains(strKey)) {
        object oVal = oDic[strKey];
        // Returns the Xrecord read-only, or null when the key is missing or holds something other
        // than an Xrecord.
        if (oVal is ObjectId oId && oId != ObjectId.Null && oId.ObjectClass.Name == "AcDbXrecord")
          return _tr.GetObject(oId, OpenMode.ForRead) as Xrecord;
      }
      return null;
    }
    public static Xrecord GetOrCreateXrecord(Transaction _tr, DBDictionary oDic, string strKey) {
      // An existing key with a non-Xrecord value gives null; a missing key gets a new empty
      // Xrecord, which is returned still open for write.
      if (oDic.Contains(strKey)) {
        object oVal = oDic[strKey];
        if (oVal is ObjectId oId && oId != ObjectId.Null && oId.ObjectClass.Name=="AcDbXrecord")
          return _tr.GetObject(oId, OpenMode.ForRead) as Xrecord;
        else return null;
      } else {
        Xrecord oRec = new Xrecord();
        if (!oDic.IsWriteEnabled) oDic.UpgradeOpen();
        try {
          ObjectId oId = oDic.SetAt(strKey, oRec);
          _tr.AddNewlyCreatedDBObject(oRec, true);
        } catch (System.Exception ex) {
          string e = ex.Message;
          oRec = null;
        }
        return oRec;
      }
    }

    public static object GetFirstValue(Transaction _tr, DBDictionary oDic, string strKey, object oDefault = null) {
      object oVal = null;
      // Creates the Xrecord when the key is missing, so reading a key can add it to the
      // dictionary.
      Xrecord oRec = GetOrCreateXrecord(_tr, oDic, strKey);
      if (oRec == null) return oDefault;
      if (oRec.Data != null)
        oVal = oRec.Data.AsArray()[0].Value;
      // A stored value whose type differs from the default counts as missing: a stored int 5 with
      // default 0.0 yields null, then 0.0 is written back and returned.
      if (oDefault != null && oVal != null)
        if (oVal.GetType() != oDefault.GetType())
          oVal = null;
      if (oVal == null) {
        SetFirstValue(oRec, oDefault);
        // The record is disposed on both paths, so callers receive only the value.
        oRec.Dispose(); oRec = null;
        return oDefault;
      } else {
        oRec.Dispose(); oRec = null;
        return oVal;
      }
    }

    /// <summary> Четене на Xrecord като текст. Данни и програмен код. </summary>
    public static string GetText(this Xrecord rec) {
      if (rec.Data == null) return null; else {
        // Only Text items are joined, with no separator, and an Xrecord holding none gives an
        // empty string.
        string[] strS = rec.Data.AsArray().Where(i => i.IsTypeOf(DxfCode.Text)).Select(i => i.Value.ToString()).ToArray();
        return string.Join(string.Empty, strS);
      }
    }

    /// <summary>Връща информацията в Xrecord правилно при един ред или група от редове.
    /// Ако кода е 1 и следващият код е 1(и т.н.) DXF Код да е само първия код - string.
    /// </summary>
    public static object GetValue(this Xrecord rec) {
      if (rec.Data == null) return null;
      else {
        TypedValue[] t = rec.Data.AsArray();
        // Two or more items that are all Text are joined, so "ab","cd","e" gives "abcde"; any
        // other mix, or a single item, returns just the first value.
        if (t.Length > 1 && t.All(i => i.IsTypeOf(DxfCode.Text))) // Code 1
          return string.Join(string.Empty, t.Where(i => i.IsTypeOf(DxfCode.Text)).Select(i => i.Value.ToString()).ToArray());
        else
          return t[0].Value;
      }
    }

    public static void SetFirstValue(Xrecord oRec, object oVal) {
      try {
        if (!oRec.IsWriteEnabled) oRec.UpgradeOpen();
        // Replaces the whole Data with at most one item, and exceptions are swallowed.
        oRec.Data = FirstValue(oVal);
      } catch (System.Exception ex) {
        string e = ex.Message;
      }
    }
    public static void SetFirstValue(this DBDictionary oDic, Transaction _tr, string strKey, object oVal) {
      // The Xrecord is disposed once the value has been written.
      using (Xrecord oRec = GetOrCreateXrecord(_tr, oDic, strKey))
        try {
          if (!oRec.IsWriteEnabled) oRec.UpgradeOpen();
          oRec.Data = FirstValue(oVal);
        } catch (System.Exception ex) {
          string e = ex.Message;
        }
    }
    #endregion

  }
}
