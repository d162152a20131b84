using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Linq;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Stellt XPlanGML-Konfiguration der Zeichnung für die Verwendung im AddIn bereit
    /// </summary>
    public class Settings
    {
        #region Properties

        private bool _AutoAssign;
        /// <summary>
        /// Wert für Kennzeichnung der automatischen ID-Zuweisung von FPS.
        /// </summary>
        public bool AutoAssign
        {
            get { return _AutoAssign; }
        }

        private PlanType _PlanType;
        /// <summary>
        /// XPlanGML-Plantyp
        /// </summary>
        public PlanType PlanType
        {
            get { return _PlanType; }
        }

        private SchemaVersion _Version = SchemaVersion.Default;
        /// <summary>
        /// XPlanGML-Schemaversion
        /// </summary>
        public SchemaVersion Version
        {
            get { return _Version; }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="Settings"/> Klasse.
        /// </summary>
        public Settings()
        {
            _AutoAssign = true;
            _PlanType = braraVia.SelraTix.XPlanGML.PlanType.PlanaufstellungKompakt;
        }
        /// <summary>
        /// Liest Einstellung aus der Zeichnung.
        /// </summary>
        /// <param name="_db">Zeichnungsdatenbank</param>
        public void Read(Database _db = null)
        {
            if (_db == null) _db = braraVia.AutoCAD.Docs.CurrentDb;
            braraVia.AutoCAD.TransactionHelper.RunIn(_db, delegate(Autodesk.AutoCAD.DatabaseServices.Transaction _tr)
            {
            DBDictionary dicGlobal = (DBDictionary)_tr.GetObject(_db.NamedObjectsDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
            var scInfoRec = braraVia.AutoCAD.ExtDic.GetDictionary(dicGlobal, _tr, "ScDbGlobals", true);
            DBDictionary dic = braraVia.AutoCAD.ExtDic.GetDictionary(scInfoRec, _tr, "Global", true);
            // Only a stored value of 1 turns automatic ID assignment on. A missing entry defaults
            // to 0 and so turns it off.
            _AutoAssign = Convert.ToInt32(braraVia.AutoCAD.ExtDic.GetFirstValue(_tr, dic, "XPLAN_ID", (short)0)) == 1;
            // When the entry is missing, the plan type keeps its current value, which after
            // construction is PlanaufstellungKompakt.
            _PlanType = (braraVia.SelraTix.XPlanGML.PlanType)Convert.ToInt32(braraVia.AutoCAD.ExtDic.GetFirstValue(_tr, dic, "XPLAN_ART", (short)_PlanType));
            double vraw = _Version.Release;
            object rw = braraVia.AutoCAD.ExtDic.GetFirstValue(_tr, dic, "XPLAN_VER", null);
            if (rw != null)
            {
                double vXP = braraVia.Common.Convert.ToDouble(rw);
                // A stored version that is not in AvailableVersions is ignored, and the default
                // version stays in place.
                if (SchemaVersion.AvailableVersions.Contains(vXP)) _Version = SchemaVersion.Get(vXP);
            }
            else Write(_db); //aktuelle Schemaversion persistent setzen.
            }
            );
        }
        /// <summary>
        /// Schreibt XPlanGML-Konfiguration in die Zeichnung.
        /// </summary>
        /// <param name="_db">Zeichnungsdatenbank</param>
        public bool Write(Database _db = null)
        {
            if (_db == null) _db = braraVia.AutoCAD.Docs.CurrentDb;
            bool isSuc = false;
            try
            {
            braraVia.AutoCAD.TransactionHelper.RunIn(_db, delegate(Autodesk.AutoCAD.DatabaseServices.Transaction _tr)
            {
            DBDictionary dicGlobal = (DBDictionary)_tr.GetObject(_db.NamedObjectsDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
            var scInfoRec = braraVia.AutoCAD.ExtDic.GetDictionary(dicGlobal, _tr, "ScDbGlobals", true);
            DBDictionary dic = braraVia.AutoCAD.ExtDic.GetDictionary(scInfoRec, _tr, "Global", true);

            braraVia.AutoCAD.ExtDic.SetFirstValue(dic, _tr, "XPLAN_ID", (short)(AutoAssign? 1: 0));
            braraVia.AutoCAD.ExtDic.SetFirstValue(dic, _tr, "XPLAN_ART", (short)PlanType);
            // The release is stored as a double (ExtDic keeps no float). When it is read back, it has to
            // match an entry in AvailableVersions exactly.
            braraVia.AutoCAD.ExtDic.SetFirstValue(dic, _tr, "XPLAN_VER", Version.Release);
            isSuc = true;
            }
            );
            }
            catch { }
            return isSuc;
        }
        #endregion
        #region Factory
        /// <summary>
        /// Ermittelt die XPlanGML-Konfiguration der aktuellen Zeichnung
        /// </summary>
        /// <returns>XPlanGML-Konfiguration der aktuellen Zeichnung</returns>
        public static Settings FromDrawing()
        {
            return FromDrawing(braraVia.AutoCAD.Docs.CurrentDb);
        }
        /// <summary>
        /// Ermittelt die XPlanGML-Konfiguration einer Zeichnung
        /// </summary>
        /// <param name="dwgDb">Zeichnungsdatenbank</param>
        /// <returns>XPlanGML-Konfiguration der Zeichnung</returns>
        public static Settings FromDrawing(Database dwgDb)
        {
            Settings cfg = new Settings();
            cfg.Read(dwgDb);
            return cfg;
        }

        #endregion
    }
}
