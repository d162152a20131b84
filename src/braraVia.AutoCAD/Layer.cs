using System;
using Autodesk.AutoCAD.DatabaseServices;

using Tci = braraVia.Common;

namespace braraVia.AutoCAD;

/// <summary>
/// Beinhaltet verschiedene Methoden zum Arbeiten mit AutoCAD <b>Layer</b>n,
/// d.h. native bzw. originale Layer, und deren Eigenschaften innerhalb AutoCAD.
/// </summary>
public static class Layer {

	/// <summary>
	/// An/Aus-Status der Layer-Objekts <b>CLayer</b> bzw. des gegebenen AutoCAD-Layers direkt ausgeben/setzen.
	/// </summary>
	/// <param name="oObj">ObjectId des AutoCAD-Objekts, welches sich auf einem Layer befindet.</param>
	/// <param name="strLayer">Name des auszugebenden / zu setzenden Layers.</param>
	/// <returns>Flag, ob Objekt auf dem gegebenen Layer liegt.</returns>
	public static string DrawnOnLayer(ObjectId oObj, string strLayer = null) {
		string strRetLayer = null;
		TransactionHelper.Run((Transaction _tr) => {
			Entity oEnt = _tr.GetObject(oObj, OpenMode.ForRead) as Entity;
			if(strLayer != null) {
				// Layer setzen
				if(DrawnOnLayer(_tr, oEnt, strLayer)) strRetLayer = strLayer;
			} else {
				// Layer abrufen
				strRetLayer = oEnt.Layer;
			}
			oEnt.Dispose();
		});
		return strRetLayer;
	}
	/// <summary>
	/// An/Aus-Status der Layer-Objekts <b>CLayer</b> setzen.
	/// </summary>
	/// <param name="_tr">Transaktion</param>
	/// <param name="oEnt">AutoCAD-Objekt-Objekt</param>
	/// <param name="strLayer">Name des zu setzenden Layers.</param>
	/// <returns>Flag, ob Objekt auf dem gegebenen Layer liegt.</returns>
	public static bool DrawnOnLayer(Transaction _tr, Entity oEnt, string strLayer) {
		// Layer names are compared without regard to case, so an entity already on the layer
		// returns true at once.
		if(oEnt.Layer.ToUpper() != strLayer.ToUpper()) {
			ObjectId nLayer = oEnt.LayerId;
			bool isDrawn = false;
			// Objekt freigeben
			bool isLocked = UnLock(nLayer);
			// Objekt öffnen
			bool doDown = !oEnt.IsWriteEnabled;
			try {
				if(doDown) oEnt.UpgradeOpen();
				oEnt.Layer = strLayer;
				isDrawn = true;
			} catch(Exception ex) {
				string rr = ex.Message;
			} finally {
				// Only an entity that was upgraded here is downgraded again.
				if(doDown && oEnt.IsWriteEnabled) oEnt.DowngradeOpen();
				// Falls temporär freigegeben, dann wieder ausschalten
				if(isLocked) {
					LayerTableRecord ltr = _tr.GetObject(nLayer, OpenMode.ForWrite) as LayerTableRecord;
					ltr.IsLocked = true;
					ltr.Dispose();
				}
			}
			return isDrawn;
		} else
			return true;
	}
	/// <summary>
	/// Den aktuellen Benutzer-Layer zurücksetzen.
	/// </summary>
	public static void Init() {
		TransactionHelper.Run((Transaction _tr) => {
			LayerTableRecord ltr = _tr.GetObject(Docs.CurrentDb.Clayer, OpenMode.ForWrite) as LayerTableRecord;
			Init(ltr);
			ltr.Dispose();
		});
	}
	/// <summary>
	/// Setzt den Layer mit dem Namen <c>sLayer</c> zurück bzw. legt ihn an.
	/// </summary>
	/// <param name="sLayer">Name des Layers.</param>
	public static ObjectId Init(string sLayer) {
		ObjectId nLayer = ObjectId.Null;
		TransactionHelper.Run((Transaction _tr) => {
			nLayer = InitLayer(_tr, sLayer);
		});
		return nLayer;
	}
	/// <summary>
	/// Stellt den aktuellen layer in einem AutoCAD (.dwg) Projektzeichnungslayer ein.
	/// </summary>
	/// <param name="trans">Eine gültige AutoCAD-Editorransaktion, innerhalb der gearbeitet wird.</param>
	/// <param name="sLayer">Name des Layers.</param>
	/// <returns>Die ObjectId des Layers</returns>
	public static ObjectId InitLayer(this Transaction trans, string sLayer) {
		ObjectId nLayer = ObjectId.Null;
		LayerTable lt = trans.GetObject(Docs.CurrentDb.LayerTableId, OpenMode.ForWrite) as LayerTable;
		// Projektlayer schon vorhanden?!
		LayerTableRecord ltr;
		if(lt.Has(sLayer)) {
			nLayer = lt[sLayer];
			ltr = trans.GetObject(nLayer, OpenMode.ForWrite) as LayerTableRecord;
		} else {
			ltr = new LayerTableRecord();
			ltr.Name = sLayer;
			// Add the new layerTableRecord to the layer table.
			nLayer = lt.Add(ltr);
			trans.AddNewlyCreatedDBObject(ltr, true);
		}
		// Both existing and new layers are thawed, unlocked, turned on and made current.
		Init(ltr);
		return nLayer;
	}
	/// <summary>
	/// Setzt den als aktuellen Layer definierten Layer auf den Status "Sichtbar" und öffnet ihn.
	/// </summary>
	public static void Init(ObjectId nLayer) {
		TransactionHelper.Run((Transaction _tr) => {
			LayerTableRecord ltr = _tr.GetObject(nLayer, OpenMode.ForWrite) as LayerTableRecord;
			Init(ltr);
			ltr.Dispose();
		});
	}
	/// <summary>
	/// Setzt den aktuellen Layer auf einen Zustand der es erlaubt auf diesem Layer
	/// Zeichenoperationen durchzuführen.
	/// </summary>
	/// <param name="oLayer">LayerTableRecord-Objekt im Open-Mode.ForWrite-Zustand.</param>
	public static void Init(LayerTableRecord oLayer) {
		ObjectId myLayer = oLayer.ObjectId;
		bool isCLayer = oLayer.Database.Clayer == myLayer;
		// The current layer cannot be frozen, so freezing is only cleared on other layers.
		if(!isCLayer && oLayer.IsFrozen) oLayer.IsFrozen = false;
		if(oLayer.IsLocked) oLayer.IsLocked = false;
		if(oLayer.IsOff) oLayer.IsOff = false;
		if(!isCLayer) oLayer.Database.Clayer = myLayer;
	}
	/// <summary>
	/// Gibt eine ObjectIdCollection mit allen einem in der aktuellen Zeichnung bekannten Layer zurück
	/// </summary>
	/// <param name="_db">Datenbank der Zeichnung</param>
	/// <param name="_tr">Transaktion</param>
	/// <returns>ObjectIdCollection mit den Layer-IDs</returns>
	public static ObjectIdCollection ListOf(Database _db, Transaction _tr) {
		ObjectIdCollection ret = new ObjectIdCollection();
		LayerTable lt = _tr.GetObject(_db.LayerTableId, OpenMode.ForRead) as LayerTable;
		foreach (ObjectId nLayer in lt) {
			LayerTableRecord ltr = _tr.GetObject(nLayer, OpenMode.ForRead) as LayerTableRecord;
			// Layers from external references are left out.
			if(!ltr.IsDependent) ret.Add(nLayer);
			ltr.Dispose();
		}
		return ret;
	}
	/// <summary>
	/// Ruft den AutoCAD Layer-Manager auf. Ist ein Layer bei Aufruf ausgewählt, bevor der Manager aufgerufen
	/// wird, dann wird dieser Layer gesetzt. Nach Schließen des Managers ist der zuvor selektierte Layer wieder
	/// gesetzt.
	/// </summary>
	/// <param name="strSelected">Eine eigenständige Layer-Auswahl.</param>
	/// <param name="doKeepActive">Soll der im Dialog ausgewählte Layer als neuer aktiver Layer bestehen bleiben? Andernfalls kehrt man zum aktuell gewesenen zurück</param>
	/// <returns>Name des ausgewählten Layers im Dialog</returns>
	public static string Manager(string strSelected = null, bool doKeepActive = false) {
		string strRet = null;
		try {
			ObjectId oCurLayer = Docs.CurrentDb.Clayer;
			// LAYERDLGMODE is set to 0 for the classic dialog and restored afterwards only when it
			// was changed.
			if(strSelected != null) SysVar.Set(nameof(SysVar.Values.CLAYER), strSelected);
			int nLayerDlgModeOld = Tci.Convert.ToInt(SysVar.Get(nameof(SysVar.Values.LAYERDLGMODE)));
			// auf 0 einstellen
			if(nLayerDlgModeOld != 0) SysVar.Set(nameof(SysVar.Values.LAYERDLGMODE), 0);
			Lisp.StartCmd("_CLASSICLAYER", true);
			if(nLayerDlgModeOld != 0) SysVar.Set(nameof(SysVar.Values.LAYERDLGMODE), nLayerDlgModeOld);
			// DIASTAT 1 means the dialog was closed with OK; otherwise null is returned.
			if((short)SysVar.Get(nameof(SysVar.Values.DIASTAT)) == 1) strRet = SysVar.Get(nameof(SysVar.Values.CLAYER)).ToString();
			// The previous current layer is restored unless it was erased in the dialog.
			if(!doKeepActive && !Objects.Erased(oCurLayer)) Docs.CurrentDb.Clayer = oCurLayer;
		} catch(Autodesk.AutoCAD.Runtime.Exception ex) {
			string tt = ex.Message;
		}
		return strRet;
	}
	/// <summary>
	/// Unlocks the layer in its own transaction and returns whether it was locked, so the caller
	/// knows to lock it again.
	/// </summary>
	public static bool UnLock(ObjectId LayerId) {
		bool isRet = false;
		TransactionHelper.Run((Transaction _tr) => {
			LayerTableRecord lr = _tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;
			isRet = lr.IsLocked;
			if(isRet) {
				lr.UpgradeOpen();
				lr.IsLocked = false;
			}
			lr.Dispose();
		});
		return isRet;
	}
}
