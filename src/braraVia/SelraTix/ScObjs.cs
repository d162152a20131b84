using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;

namespace braraVia.SelraTix;

/// <summary>
/// Auflistung von SelraTix-Objekten (<see cref="ScObj"/>)
/// </summary>
public class ScObjs : List<ScObj>
{
  public ScObjs()
    : base() { }

  public ScObjs(IEnumerable<ScObj> objects)
    : base(objects) { }

  /// <summary>
  /// Objekte mit SelraTix-Codierung lesen (aus aktueller Zeichnung)
  /// </summary>
  /// <returns></returns>
  public static ScObjs FromDrawing()
  {
    return FromDrawing(Docs.CurrentDoc, Filter.AllScObjOfModelSpace);
  }

  /// <summary>
  /// Objekte mit SelraTix-Codierung lesen
  /// </summary>
  /// <param name="doc">das zu lesende Dokument</param>
  /// <param name="filter">ein Filter für das Objektauswahl-Set (mit zusätzlichen Einschränkungen gegenüber der Basisklasse)</param>
  /// <returns>eine Liste von SelraTix-Objekten mit ihrem Bezug zur Datenbank</returns>
  public static ScObjs FromDrawing(Document doc, TypedValue[] filter)
  {
    ObjectId[] arrObjects = null;
    PromptSelectionResult objSelSet;
    try
    {
      // Selects from the whole drawing without prompting the user. If the selection fails or finds
      // nothing, the id array stays null and an empty list results.
      objSelSet = doc.Editor.SelectAll(new SelectionFilter(filter));
      if (objSelSet.Status == PromptStatus.OK)
        if (objSelSet.Value.Count > 0)
          arrObjects = objSelSet.Value.GetObjectIds();
    }
    catch (System.Exception ex)
    {
      var failure = ex.Message;
    }

    // Objects whose code could not be resolved are dropped here.
    return new ScObjs(FromObjList(arrObjects).FindAll((oItem) => oItem.IsValid));
  }

  /// <summary>
  /// Liste aller Codes abhängig von Datenbank-Objekten
  /// </summary>
  private ScObjDatas usedCodes;
  public ScObjDatas UsedCodes
  {
    get
    {
      // Built lazily. Entries are added only while the cache is empty and the list holds objects,
      // and each distinct ScData is added once.
      if (usedCodes == null)
        usedCodes = new ScObjDatas();
      if (usedCodes.Count == 0 && Count > 0)
      {
        foreach (var obj in this)
        {
          if (!usedCodes.Any((c) => c.ScData.Equals(obj.ScData)))
            usedCodes.Add(obj);
        }
      }
      return usedCodes;
    }
    private set { usedCodes = value; }
  }

  /// <summary>
  /// Objekte mit SelraTix-Codierung lesen
  /// </summary>
  /// <param name="lstObjects">Liste von Objekt-Ids aus der aktuellen DB</param>
  /// <returns>eine Liste von SelraTix-Objekten mit ihrem Bezug zur Datenbank</returns>
  public static ScObjs FromObjList(IEnumerable<ObjectId> lstObjects)
  {
    var sobjs = new ScObjs();
    // The sequence is enumerated several times (Count twice, then foreach). A lazily built
    // sequence is evaluated again on each pass.
    if (lstObjects != null && lstObjects.Count() > 0)
    {
      // While UseList is true, code data read by the constructors is gathered in ReadedData. That
      // collection becomes UsedCodes below.
      ScObjData.UseList = true;
      using (var pm = new ProgressMeter())
      {
        pm.SetLimit(lstObjects.Count());
        pm.Start("Ich lese die Daten aus der Datenbank...");
        foreach (var id in lstObjects)
        {
          pm.MeterProgress();
          // Each construction opens its own transaction on the object's database.
          sobjs.Add(new ScObj(id));
        }
        pm.Stop();
      }
      // Reset after reading, so later single ScObj constructions do not add to the shared
      // collection.
      ScObjData.UseList = false;
      sobjs.UsedCodes = new ScObjDatas(ScObjData.ReadedData.Values);
      // Both lists are ordered by code with string.CompareTo, which compares by the current
      // culture, not ordinally.
      sobjs.UsedCodes.Sort((o1, o2) => o1.ScData.Code.CompareTo(o2.ScData.Code));
      sobjs.Sort((o1, o2) => o1.ScData.Code.CompareTo(o2.ScData.Code));
    }
    else
    {
      sobjs = new ScObjs();
    }
    return sobjs;
  }

  /// <summary>
  /// Liefert nur die gültigen Objekte
  /// </summary>
  /// <returns>eine Liste der gültigen SelraTix-Objekte</returns>
  public ScObjs GetValidOnly()
  {
    return new ScObjs(FindAll((oItem) => oItem.IsValid));
  }
}
