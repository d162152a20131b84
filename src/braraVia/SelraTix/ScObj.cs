using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.AutoCAD;

namespace braraVia.SelraTix;

/// <summary>
/// Dynamische Objektklasse für SelraTix-Objekte
/// </summary>
/// <remarks>
/// Diese Klasse kann für Codes aus lokalen (nicht eingebundenen) Profilen verwendet werden.
/// Beim Einlesen aus der Datenbank werden die nicht vorhandenen Codes automatisch durch die aktuelle Datenbank ersetzt.
/// </remarks>
public partial class ScObj : ScObjData
{
  private string _ObjectName = "";

  private string _Number = "";

  private string _SpecialName = null;

  private int _OvlType = -1;

  private bool _IsExclusion = false;

  private ObjectId _ObjectId = ObjectId.Null;

  private static string[] _OvlAllowed = { "0", "1", "2", "3" };

  /// <summary>
  /// Codeklasse für ein SelraTix Objekt erstellen.
  /// Das Profil wird aus der Datenbank aus den ExtendedData ermittelt.
  /// </summary>
  /// <param name="strCode">Code als String</param>
  public ScObj(string strCode)
    : this(null, strCode) { }

  /// <summary>
  /// Codeklasse für SelraTix Objekte erstellen.
  /// </summary>
  /// <param name="strProf">Profil</param>
  /// <param name="strCode">Code als String</param>
  public ScObj(string strProf, string strCode)
    : base(strProf, strCode) { }

  /// <summary>
  /// Codeklasse für SelraTix Objekte erstellen.
  /// </summary>
  /// <param name="oScCode">SelraTix-Code (<see cref="ScCode"/>)</param>
  public ScObj(ScCode oScCode)
    : base(oScCode) { }

  /// <summary>
  /// SelraTix-Objekt aus der Datenbank lesen.
  /// </summary>
  /// <param name="nObj">ObjectId eines SelraTix-Objekts</param>
  public ScObj(ObjectId nObj)
  {
    // Kept even when the id is null or invalid. In that case no data is read and the fields keep
    // their start values.
    _ObjectId = nObj;
    if (!nObj.IsNull && nObj.IsValid)
      TransactionHelper.RunIn(
        nObj.Database,
        (_tr) =>
        {
          using var oObj = _tr.GetObject(nObj, OpenMode.ForRead);
          Init(oObj);
        }
      );
  }

  /// <summary>
  /// SelraTix-Objekt aus einem geöffneten Objekt lesen.
  /// </summary>
  /// <param name="oEnt">SelraTix-Objekt</param>
  public ScObj(Entity oEnt)
  {
    // The entity stays owned by the caller. It is only read, not disposed.
    Init(oEnt);
  }

  /// <summary>
  /// Liest den StadCAD-Code aus der Datenbank
  /// </summary>
  /// <param name="oEnt">SelraTix-Objekt</param>
  /// <returns>StadCAD-Code als String</returns>
  public static string GetScCode(Entity oEnt)
  {
    return EED.GetEEDString(oEnt, "SelraTix_NT");
  }

  /// <summary>
  /// Liest das SelraTix-Profil aus der Datenbank
  /// </summary>
  /// <param name="oEnt">SelraTix-Objekt</param>
  /// <returns>das SelraTix-Profil</returns>
  public static string GetScProf(Entity oEnt)
  {
    return EED.GetEEDString(oEnt, "SelraTix_OP");
  }

  /// <summary>
  /// Liest den SelraTix-Code aus der Datenbank und verwendet dabei das aktive Profil.
  /// </summary>
  /// <param name="nObject">ObjectId eines SelraTix-Objekts</param>
  /// <returns>StadCAD-Code als <see cref="ScCode"/></returns>
  public static ScCode GetScCode(ObjectId nObject)
  {
    if (!nObject.IsNull && nObject.IsValid)
    {
      ResultBuffer rbCode = null;
      ResultBuffer rbProf = null;
      TransactionHelper.RunIn(
        nObject.Database,
        (_tr) =>
        {
          // The object is opened even when erased (last argument true), so codes of erased objects
          // can still be read.
          using var oObj = _tr.GetObject(nObject, OpenMode.ForRead, false, true);
          rbCode = oObj.GetXDataForApplication("SelraTix_NT");
          rbProf = oObj.GetXDataForApplication("SelraTix_OP");
        }
      );
      // A missing code becomes "" and not null. A missing profile falls back to the active
      // profile.
      var strCode = EED.GetEEDString(rbCode);
      var strProf =
        EED.GetEEDString(rbProf) == null ? ObjectProfiles.ActiveProfileID : EED.GetEEDString(rbProf);
      return new ScCode(strProf, strCode == null ? "" : strCode);
    }
    // A null or invalid id gives null, not an empty code.
    return null;
  }

  /// <summary>
  /// Gibt den anzuwendenden Offsetwert abhängig von Schlüssel und Ausrichtung zurück.
  /// </summary>
  /// <param name="oCurve">Polylinie als Curve</param>
  /// <returns>+/-1</returns>
  public static int GetOffsetDir(Curve oCurve)
  {
    // Start value only. Both branches below overwrite it, so the result is always +1 or -1.
    var nSign = 0;
    var nKey = GetOvlType(oCurve);
    var bCW = Pline.IsClockwise(oCurve);
    // Types 2 and 3 reverse the sign. Types -1, 0 and 1 share one rule: for example, a clockwise
    // overlay (1) gives +1 and a clockwise exclusion area (3) gives -1.
    if (nKey > 1) // Ausschluss, absolute Insel
      nSign = bCW ? -1 : 1;
    else
      nSign = bCW ? 1 : -1;
    return nSign;
  }

  /// <summary>
  /// Liefert den Überlagerungstyp aus den Erweiterten Daten
  /// </summary>
  /// <param name="oEnt">Polylinie/Fläche, die die Erweiterten Daten enthält</param>
  /// <returns>eine Zahl (0..3)</returns>
  public static int GetOvlType(Entity oEnt)
  {
    var nKey = 0;
    var strdata = EED.GetEEDString(oEnt, "UEBERL");
    if (!(strdata == null && strdata == "") || strdata.Length == 1)
      switch (strdata)
      {
        case "1":
          nKey = 1;
          break;
        case "2":
          nKey = 2;
          break;
        case "3":
          nKey = 3;
          break;
        default:
          nKey = 0;
          break;
      }
    else
      nKey = -1;
    return nKey;
  }

  public static string GetOvlText(int nKey)
  {
    switch (nKey)
    {
      // -1 stands for a polygon without an UEBERL entry. It is shown as the default island.
      case -1:
        return "Insel (Standard)";
      case 0:
        return "Insel";
      case 1:
        return "Überlagerung";
      case 2:
        return "Absolute Insel";
      case 3:
        return "Ausschlussfläche";
      default:
        return "";
    }
  }

  public static string GetOvlText(string sKey)
  {
    var nKey = -2;
    try
    {
      // A null string converts to 0 and is shown as "Insel". Non-numeric text, and numbers outside
      // -1..3, give "".
      nKey = Convert.ToInt32(sKey);
      return GetOvlText(nKey);
    }
    catch
    {
      return "";
    }
  }

  /// <summary>
  /// Ermittelt, ob ein Code im angegebenen Objekt vorhanden ist.
  /// </summary>
  /// <param name="oEnt">Objekt, das geprüft werden soll</param>
  /// <returns>true, wenn ein Code vorhanden ist, sonst false</returns>
  public static bool HasCode(Entity oEnt)
  {
    return EED.HasEED(oEnt, "SelraTix_NT");
  }

  /// <summary>
  /// Kann das Objekt direkt angelegt werden (Insert oder Point)?
  /// </summary>
  /// <remarks>Die Methode prüft auch das Handling des Objekts</remarks>
  public bool IsValidSymbolOrPPO
  {
    get
    {
      if (_Topology == GeometryType.Symbol && IsSymbol)
        return true;
      return (IsForPresentation);
    }
  }

  /// <summary>
  /// Kann das Objekt direkt angelegt werden (Insert oder Point)?
  /// </summary>
  /// <remarks>Die Methode prüft nicht das Handling des Objekts</remarks>
  public bool IsValidSymbol
  {
    get { return ((_Topology == GeometryType.Symbol) && IsSymbol); }
  }

  /// <summary>
  /// Liefert den eindeutigen <see cref="Handle"/> für das Objekt als Zeichenfolge im 16er-Zahlensystem
  /// </summary>
  public string Handle
  {
    // Uppercase hex without a prefix, for example a handle of 255 gives "FF". A null ObjectId
    // gives the handle of a null id.
    get { return _ObjectId.Handle.Value.ToString("X"); }
  }

  /// <summary>
  /// Ist das ausgewählte SelraTix-Objekt ein AutoCAD-Block?
  /// </summary>
  public bool IsBlock
  {
    get { return ObjectName == "AcDbBlockReference"; }
  }

  /// <summary>
  /// Ist das ausgewählte SelraTix-Objekt ein AutoCAD-Punkt?
  /// </summary>
  public bool IsPoint
  {
    get { return ObjectName == "AcDbPoint"; }
  }

  /// <summary>
  /// Ist das ausgewählte SelraTix-Objekt eine AutoCAD-Polylinie?
  /// </summary>
  public bool IsPolyline
  {
    get { return ObjectName == "AcDbPolyline" || ObjectName == "AcDb2dPolyline"; }
  }

  /// <summary>
  /// Ist das ausgewählte SelraTix-Objekt ein Symbol (Block oder Punkt)?
  /// </summary>
  public bool IsSymbol
  {
    get { return IsBlock || IsPoint; }
  }

  /// <summary>
  /// Liefert den aus der AutoCAD-Datenbank stammenden <see cref="DisplayName"/>
  /// </summary>
  public string DisplayName
  {
    // Falls back to the code name when there is no special type.
    get { return (string.IsNullOrEmpty(_SpecialName)) ? Name : _SpecialName; }
  }

  /// <summary>
  /// Liefert einen Wert, ob es sich um einen Ausschluss handelt
  /// </summary>
  public bool IsExclusion
  {
    get { return _IsExclusion; }
  }

  /// <summary>
  /// Ist das ausgewählte SelraTix-Objekt ein AutoCAD-Hatch?
  /// </summary>
  public bool IsHatch
  {
    get { return ObjectName == "AcDbHatch"; }
  }

  /// <summary>
  /// Liefert einen Wert, ob es sich um einen Blockcode mit Bildbeschreibung (PPO) handelt
  /// </summary>
  [Browsable(false)]
  public bool IsForPresentation
  {
    // A PPO needs all three conditions: a block reference, polygon topology, and a code that
    // defines a symbol.
    get { return IsBlock && _Topology == GeometryType.PpoPoly && HasSymbol; }
  }

  /// <summary>
  /// Liefert die Nummer aus den Erweiterten Daten
  /// </summary>
  public string Number
  {
    get { return _Number == null ? "" : _Number; }
  }

  /// <summary>
  /// Liefert die ObjectId des Objekts
  /// </summary>
  public ObjectId ObjectId
  {
    get { return _ObjectId; }
  }

  /// <summary>
  /// Liefert den Klassennamen des AutoCAD-Objekts
  /// </summary>
  public string ObjectName
  {
    get { return _ObjectName; }
  }

  /// <summary>
  /// Wird das Objekt von einer Insel abgezogen?
  /// </summary>
  public bool OvlSubtractFromIsland
  {
    get
    {
      // Islands (-1, 0) and absolute islands (2) are subtracted from islands. Type 2 is also
      // subtracted from overlays, so it counts for both.
      return _Topology == GeometryType.PpoPoly
        && ((_OvlType == -1 || _OvlType == 0) || _OvlType == 2);
    }
  }

  /// <summary>
  /// Wird das Objekt von einer Überlagerung abgezogen?
  /// </summary>
  public bool OvlSubtractFromOverlay
  {
    // Types 1, 2 and 3 are subtracted from overlays. The default -1 and 0 are not.
    get { return _Topology == GeometryType.PpoPoly && _OvlType >= 1; }
  }

  /// <summary>
  /// Liefert den Überlagerungstyp
  /// </summary>
  public int OvlType
  {
    get { return _OvlType; }
  }

  /// <summary>
  /// Liefert den Flächentyp abhängig vom Überlagerungstyp
  /// </summary>
  public PolygonType? PolygonType
  {
    get
    {
      // The default -1 maps to null, even though GetOvlText reports it as an island.
      switch (_OvlType)
      {
        case 0:
          return SelraTix.PolygonType.Island;
        case 1:
          return SelraTix.PolygonType.Overlay;
        case 2:
          return SelraTix.PolygonType.AbsoluteIsland;
        case 3:
          return SelraTix.PolygonType.Exclusion;
        default:
          return null;
      }
    }
  }

  /// <summary>
  /// Liefert den Sondertyp des Objekts
  /// </summary>
  public string SpecialName
  {
    get { return _SpecialName; }
  }

  public override string ToString()
  {
    return DisplayName;
  }

  // Siehe Constructoren
  private void Init(DBObject oEnt)
  {
    var rbCode = default(ResultBuffer);
    var rbProf = default(ResultBuffer);
    var rbNummer = default(ResultBuffer);
    var rbUeberl = default(ResultBuffer);
    _ObjectId = oEnt.ObjectId;
    rbCode = oEnt.GetXDataForApplication("SelraTix_NT");
    rbProf = oEnt.GetXDataForApplication("SelraTix_OP");
    rbNummer = oEnt.GetXDataForApplication("SC_NUMMER");
    rbUeberl = oEnt.GetXDataForApplication("UEBERL");
    // The runtime class name is the value IsBlock, IsPoint, IsPolyline and IsHatch compare
    // against.
    _ObjectName = oEnt.GetRXClass().Name;
    _SpecialName = LData.SpecialTypeGet(
      oEnt.Database.TransactionManager.TopTransaction,
      oEnt
    );
    // _Topology is tested below, so it must be set by these two calls before the overlay type is
    // read.
    CheckData(EED.GetEEDString(rbProf), EED.GetEEDString(rbCode));
    ReadFromDatabase();
    var strOvl = EED.GetEEDString(rbUeberl);
    if (_Topology == GeometryType.PpoPoly)
    {
      // Only "0".."3" are taken over. Any other value, and every non-polygon object, keeps
      // _OvlType at -1.
      if ((strOvl != null) && _OvlAllowed.Contains(strOvl))
        _OvlType = Common.Convert.ToInt(strOvl);
      // Flags by value: "1" gives overlay only, "2" gives exclusion only, "3" gives both, and "0"
      // gives neither.
      _IsOverlayObject = (strOvl != null) && (strOvl == "1" || strOvl == "3"); // Überlagerung bzw. Ausschlussfläche
      _IsExclusion = (strOvl != null) && (strOvl == "2" || strOvl == "3"); // Insel bzw. Ausschlussfläche
    }
    // Stored as "" when the object has no SC_NUMMER entry, so Number never returns null.
    _Number = EED.GetEEDString(rbNummer);
    if (_Number == null)
      _Number = "";
  }
}
