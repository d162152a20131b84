/*
 * Wraps one drawing entity that carries SelraTix extended data, reading its profile, code, number
 * and overlay values into fields and exposing them as properties for plotting and polygon
 * handling. An instance is built from raw codes, from an ObjectId opened inside a short
 * transaction, or from an already open entity; the last two run Init, which reads the entity's
 * XData, passes the profile and code to the base class and then decodes the overlay value. Static
 * helpers read single XData values straight from an entity without creating an instance and turn
 * overlay keys into German display texts.
 */
using System;
using System.Linq;
using Bricscad.Ui;

using Teigha.Runtime;
using Bricscad.EditorInput;

using braraVia.AutoCAD;

using Teigha.DatabaseServices;

namespace braraVia.SelraTix
{
    #region SelraTix-Objektklasse
    // Die Objekte, die im Layout geplottet werden kennen wir als SelraTix-Objekt
    public class ScObj : ScObjData
    {
        private string _ObjectName = "";
        private string _Number = "";
        private string _SpecialName = null;
        private int _OvlType = -1;
        private bool _IsExclusion = false;
        private ObjectId _ObjectId = ObjectId.Null;
        #region Erstellen
        public ScObj(string strCode) : this(null, strCode)
        {
        }
        public ScObj(string strProf, string strCode) : base(strProf, strCode)
        {
        }
        public ScObj(ScCode oScCode) : base(oScCode)
        {
        }
        public ScObj(ObjectId nObj)
        {
            // The id is kept even when it is null or invalid; Init is then skipped, so the name
            // stays "", the overlay type stays -1 and the number stays "".
            _ObjectId = nObj;
            if (!nObj.IsNull && nObj.IsValid)
                TransactionHelper.RunIn(nObj.Database, (Transaction _tr) =>
                {
                    using (DBObject oEnt = _tr.GetObject(nObj, OpenMode.ForRead))
                        Init(oEnt);
                });
        }
        public ScObj(Entity oEnt)
        {
            // The ObjectId is taken from the entity itself inside Init.
            Init(oEnt);
        }
        private void Init(DBObject oEnt)
        {
            ResultBuffer rbSc;
            ResultBuffer rbProfile;
            ResultBuffer rbOverlay;
            ResultBuffer rbNumber;
            _ObjectId = oEnt.ObjectId;
            // 1. Merken daten lesen
            rbSc = oEnt.GetXDataForApplication("SelraTix_NT");
            rbProfile = oEnt.GetXDataForApplication("SelraTix_OP");
            rbNumber = oEnt.GetXDataForApplication("SC_NUMMER");
            rbOverlay = oEnt.GetXDataForApplication("UEBERL");
            _ObjectName = oEnt.GetRXClass().Name;
            // The top transaction is passed on; when called from the ObjectId constructor, this is
            // the one opened by RunIn.
            _SpecialName = LData.SpecialTypeGet(oEnt.Database.TransactionManager.TopTransaction, oEnt);
            // A missing profile or code XData reaches CheckData as whatever GetEEDString returns
            // for a null buffer.
            CheckData(EED.GetEEDString(rbProfile), EED.GetEEDString(rbSc));
            ReadFromDatabase();
            // Überlage Information einlesen
            string sOvl = EED.GetEEDString(rbOverlay);
            // The overlay step reads _Topology, so it comes after the base-class calls above, and
            // it only sets values for curve topology; other objects keep _OvlType -1 and both
            // flags false. Example: "3" gives _OvlType 3 with both the overlay and the exclusion
            // flag set, "1" sets only the overlay flag and "2" only the exclusion flag.
            if (_Topology == GeometryType.Curve)
            {
                // Only the single characters "0" to "3" are converted, so any other text leaves
                // _OvlType at -1.
                if (sOvl != null && _OvlAllowed.Contains(sOvl))
                    _OvlType = Common.Convert.ToInt(sOvl);
                _IsOverlayObject = (sOvl != null && (sOvl == "1" || sOvl == "3"));
                _IsExclusion = (sOvl != null && (sOvl == "2" || sOvl == "3"));
            }
            _Number = EED.GetEEDString(rbNumber);
            if (_Number == null)
                _Number = "";
        }
        #endregion
        #region Eigenschaften
        /// <summary>
        /// Overlay values Init accepts as a valid overlay type.
        /// </summary>
        private static string[] _OvlAllowed = new string[] { "0", "1", "2", "3" };
        #endregion
        public static string GetScProf(Entity oEnt)
        {
            return (EED.GetEEDString(oEnt, "SelraTix_OP"));
        }
        public static string GetScCode(Entity oEnt)
        {
            return (EED.GetEEDString(oEnt, "SelraTix_NT"));
        }

        public static ScCode GetScCode(ObjectId nObject)
        {
            // A null or invalid id gives null rather than an empty code.
            if (!nObject.IsNull && nObject.IsValid)
            {
                ResultBuffer rbCode = null;
                ResultBuffer rbProf = null;
                TransactionHelper.RunIn(nObject.Database, (Transaction _tr) =>
                {
                    // Opened without erased objects but forcibly even on a locked layer, and only
                    // to copy the two XData buffers out.
                    using (DBObject oEnt = _tr.GetObject(nObject, OpenMode.ForRead, false, true))
                    {
                        rbCode = oEnt.GetXDataForApplication("SelraTix_NT");
                        rbProf = oEnt.GetXDataForApplication("SelraTix_OP");
                    }
                });
                string sCode = EED.GetEEDString(rbCode);
                string sProf = EED.GetEEDString(rbProf);
                // An object without profile XData is assigned to the currently active profile, and
                // a missing code becomes "".
                if (sProf == null)
                    sProf = ObjectProfiles.ActiveProfileID;
                return new ScCode(sProf, sCode == null ? "" : sCode);
            }
            else
                return null;
        }
        /// <summary>
        /// Liefert von einer Kurve die Erzeugungsrichtung für einen OffsetCurve
        /// </summary>
        /// <param name="oCurve">zu prüfende Kurve</param>
        /// <returns>-1 oder +1 für die Richtung zur Offset-Erzeugung</returns>
        public static int GetOffsetDir(Curve oCurve)
        {
            int nResult = 0;
            Int32 nOvlType = GetOvlType(oCurve);
            bool bIsClockwise = Pline.IsClockwise(oCurve);
            // Types 2 and 3 reverse the direction used for 0 and 1. Example: a clockwise curve
            // gives +1 for type 1 and -1 for type 3.
            if (nOvlType > 1)
                nResult = (bIsClockwise ? -1 : 1);
            else
                nResult = (bIsClockwise ? 1 : -1);
            return nResult;
        }

        public static Int32 GetOvlType(Entity oEnt)
        {
            Int32 nResult = 0;
            string sOvl = EED.GetEEDString(oEnt, "UEBERL");
            if (sOvl != null || sOvl != "" || sOvl.Length == 1)
                switch (sOvl)
                {
                    case "1":
                        nResult = 1;
                        break;
                    case "2":
                        nResult = 2;
                        break;
                    case "3":
                        nResult = 3;
                        break;
                    default:
                        nResult = 0;
                        break;
                }
            else
                nResult = -1;
            return nResult;
        }

        public static string GetOvlText(Int32 nKey)
        {
            switch (nKey)
            {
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
            }
            return "";
        }

        public static string GetOvlText(string sKey)
        {
            // Input that cannot be converted to a number gives "", as does a number outside -1 to
            // 3 through the integer overload.
            int nKey = -2;
            try
            {
                nKey = System.Convert.ToInt32(sKey);
                return GetOvlText(nKey);
            }
            catch
            {
                return "";
            }
        }
        public static bool HasCode(Entity oEnt)
        {
            return EED.HasEED(oEnt, "SelraTix_NT");
        }
        #region Eigenschaften
        public string DisplayName
        {
            // Falls back to the base-class Name when no special type name was found or it is
            // empty.
            get { return (_SpecialName == null || _SpecialName == "" ? Name : _SpecialName); }
        }
        public string Handle
        {
            get
            {
                // Hexadecimal, as handles are shown in the CAD system; a handle value of 255 gives
                // "FF".
                return _ObjectId.Handle.Value.ToString("X");
            }
        }
        public bool IsBlock
        {
            get
            {
                return (ObjectName == "AcDbBlockReference");
            }
        }
        public bool IsExclusion
        {
            get { return _IsExclusion; }
        }
        public bool IsHatch
        {
            get
            {
                return (ObjectName == "AcDbHatch");
            }
        }
        public bool IsForPresentation
        {
            // A block reference whose code has curve topology and a symbol, shown as a
            // presentation object.
            get { return (IsBlock && (Topology == GeometryType.Curve) && HasSymbol); }
        }

        public bool IsPoint
        {
            get
            {
                return (ObjectName == "AcDbPoint");
            }
        }
        public bool IsPolyline
        {
            get
            {
                // Covers both lightweight and old-style 2D polylines.
                return (ObjectName == "AcDbPolyline" || ObjectName == "AcDb2dPolyline");
            }
        }
        public bool IsSymbol
        {
            get { return IsBlock || IsPoint; }
        }

        public bool IsValidSymbolOrPPO
        {
            // Either a block or point under a symbol-type code, or a presentation block.
            get { return (Topology == GeometryType.Symbol && IsSymbol) || IsForPresentation; }
        }
        public bool IsValidSymbol
        {
            get { return (Topology == GeometryType.Symbol && IsSymbol); }
        }
        public string Number
        {
            get { return (_Number == null ? "" : _Number); }
        }
        public ObjectId ObjectId
        {
            get
            {
                return (_ObjectId);
            }
        }
        public string ObjectName
        {
            get
            {
                return _ObjectName;
            }
        }
        public bool OvlSubtractFromIsland
        {
            get
            {
                // True for island-like curves: unset (-1), island (0) and absolute island (2);
                // overlay (1) and exclusion (3) are left out.
                return (Topology == GeometryType.Curve && (_OvlType == -1 || _OvlType == 0 || _OvlType == 2));
            }
        }
        public bool OvlSubtractFromOverlay
        {
            get
            {
                // True for types 1, 2 and 3, so an absolute island counts both for islands and
                // overlays.
                return (Topology == GeometryType.Curve && (_OvlType > 0));
            }
        }
        public int OvlType
        {
            get { return _OvlType; }
        }
        public PolygonType? PolygonType
        {
            get
            {
                // The unset value -1 and any other number give null, so callers must handle a
                // missing polygon type.
                switch (_OvlType)
                {
                    case 0:
                        return braraVia.SelraTix.PolygonType.Island;
                    case 1:
                        return braraVia.SelraTix.PolygonType.Overlay;
                    case 2:
                        return braraVia.SelraTix.PolygonType.AbsoluteIsland;
                    case 3:
                        return braraVia.SelraTix.PolygonType.ExclusionArea;
                    default:
                        return null;
                }
            }
        }
        public string SpecialName
        {
            get { return _SpecialName; }
        }
        #endregion
        public override string ToString()
        {
            return (DisplayName);
        }
    }
    #endregion
}
