using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.SelraTix;

/// <summary>
/// Global settings kept in the drawing: one Xrecord per key in the dictionary SELRATIX_SETTINGS of
/// the named objects dictionary, holding a double, an int or a text.
/// </summary>
public static class GlobalSettingUtils
{
  public const string DictionaryName = "SELRATIX_SETTINGS";

  /// <summary>
  /// Reads the given keys; keys the drawing lacks are left out of the result.
  /// </summary>
  public static Dictionary<string, object> Read(Database db, IEnumerable<string> keys)
  {
    var values = new Dictionary<string, object>();
    using (var tr = db.TransactionManager.StartTransaction())
    {
      var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
      if (nod.Contains(DictionaryName))
      {
        var dict = (DBDictionary)tr.GetObject(nod.GetAt(DictionaryName), OpenMode.ForRead);
        foreach (string key in keys)
          if (dict.Contains(key) && tr.GetObject(dict.GetAt(key), OpenMode.ForRead) is Xrecord rec && rec.Data != null)
            values[key] = rec.Data.AsArray()[0].Value;
      }
      tr.Commit();
    }
    return values;
  }

  /// <summary>
  /// Writes the values, creating the dictionary and the records where missing.
  /// </summary>
  public static void Write(Database db, IDictionary<string, object> values)
  {
    using (var tr = db.TransactionManager.StartTransaction())
    {
      var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
      DBDictionary dict;
      if (nod.Contains(DictionaryName)) dict = (DBDictionary)tr.GetObject(nod.GetAt(DictionaryName), OpenMode.ForWrite);
      else
      {
        dict = new DBDictionary();
        nod.SetAt(DictionaryName, dict);
        tr.AddNewlyCreatedDBObject(dict, true);
      }
      foreach (var item in values)
      {
        Xrecord rec;
        if (dict.Contains(item.Key)) rec = (Xrecord)tr.GetObject(dict.GetAt(item.Key), OpenMode.ForWrite);
        else
        {
          rec = new Xrecord();
          dict.SetAt(item.Key, rec);
          tr.AddNewlyCreatedDBObject(rec, true);
        }
        rec.Data = new ResultBuffer(item.Value is double ? new TypedValue((int)DxfCode.Real, item.Value)
          : item.Value is int ? new TypedValue((int)DxfCode.Int32, item.Value)
          : new TypedValue((int)DxfCode.Text, item.Value?.ToString() ?? ""));
      }
      tr.Commit();
    }
  }
}
