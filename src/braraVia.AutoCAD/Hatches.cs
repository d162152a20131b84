using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

using IO = System.IO;

namespace braraVia.AutoCAD;

/// <summary>
/// Schraffurmuster-Funktionen für den Einsatz in AutoCAD.
/// </summary>
public static class Hatches {

	/// <summary>
	/// Erzeugt eine AutoCAD Schraffur mit einem Volltondesign (<c>SOLID</c>).
	/// </summary>
	/// <param name="oBlock">BlockTableRecord, in dem die Schraffur gezeichnet werden soll.</param>
	/// <param name="oColl">ObjectIdCollection, welche die ObjectIds der Objekte enthaelt, die die Schraffur begrenzt bzw. umrandet.</param>
	/// <param name="oTrans">Bestehende Transaktion als Transaction-Objekt übergeben, in dem die Schraffur erzeugt werden soll. Örtlicher BlockTableRecord, der geändert wird, muß in der gleichen Transaktion geöffnet sein.</param>
	/// <returns>AutoCAD Schraffurobjekt</returns>
	public static Hatch CreateSolid(BlockTableRecord oBlock, ObjectIdCollection oColl, Transaction oTrans) {

		Hatch oHatch = null;

		// Without a transaction nothing is created and null is returned.
		if((oTrans != null)) {

			// Be sure to create the hatch in the same Transaction as
			// the one holding the BlockTableRecord.

			ObjectId nHatch = ObjectId.Null;

			oHatch = new Hatch();
			// The hatch must be added to the block and the transaction before loops are appended,
			// as AppendLoop and associativity need a database-resident hatch.
			oBlock.AppendEntity(oHatch);
			oTrans.AddNewlyCreatedDBObject(oHatch, true);
			oHatch.SetDatabaseDefaults();
			// Create a hatch with the associated polyline
			oHatch.SetHatchPattern(HatchPatternType.PreDefined, "Solid");
			oHatch.Associative = true;
			// The boundary ids become one outermost loop; an empty collection fails here.
			oHatch.AppendLoop(HatchLoopTypes.Outermost, oColl);

			DrawOrderTable oDot = oTrans.GetObject(oBlock.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
			try {
				// Placing the hatch below the first boundary keeps the boundary visible; any
				// failure is ignored and the hatch stays on top.
				oDot.MoveBelow(new ObjectIdCollection() { oHatch.ObjectId }, oColl[0]);
			} catch { }

		}

		return oHatch;

	}
	/// <summary>
	/// Erzeugt eine AutoCAD Schraffur mit einem Volltondesign (<c>SOLID</c>).
	/// </summary>
	/// <param name="oBlock">BlockTableRecord, in dem die Schraffur gezeichnet werden soll.</param>
	/// <param name="oColl">ObjectIdCollection, welche die ObjectIds der Objekte enthaelt, die die Schraffur begrenzt bzw. umrandet.</param>
	/// <returns>ObjectId der AutoCAD Schraffur</returns>
	public static ObjectId CreateSolid(BlockTableRecord oBlock, ObjectIdCollection oColl) {
		ObjectId nHatch = ObjectId.Null;
		TransactionHelper.Run((Transaction _tr) => {
				// Be sure to create the hatch in the same Transaction as
				// the one holding the BlockTableRecord.
				nHatch = CreateSolid(oBlock, oColl, _tr).ObjectId;
		});
		return nHatch;
	}

	// Schraffur
	/// <summary>
	/// Prüft, ob ein gegebenes Schraffurmuster-Datei, z.B. "ACAD.pat" / "ACADISO.pat", dem
	/// aktuell von AutoCAD verwendeten DIN-Vorgabe entspricht. Die DIN-Vorgabe wird aus der Liste der
	/// Pfade, die von AutoCAD durchsucht werden (verwaltet über <c>AcadApp.AcadSearchPaths</c>), verwendet.
	/// </summary>
	/// <param name="strFile">Name der Musterdatei, die überprüft werden soll.</param>
	/// <param name="isIso">Ist die DIN ISO Vorgabe eingestellt?</param>
	/// <returns><c>true</c> wenn die Datei der aktuellen DIN-Vorgabe entspricht</returns>
	public static bool FileMatchesToSetting(string strFile, bool isIso) {
		string strName = IO.Path.GetFileNameWithoutExtension(strFile).ToUpper();
		// Pattern files other than ACAD and ACADISO are always accepted.
		if(strName != "ACAD" && strName != "ACADISO") return true; // Eigene PAT's bzw. unbekannte ebenfalls durchlassen
		if(strName == "ACAD" && !isIso) return true; // ACAd bei Normal
		// A non-short-circuit & on two bools gives the same result as &&.
		if(strName == "ACADISO" & isIso) return true; // ACADisO bei ISO
		return false;

	}
	/// <summary>
	/// Liste der verfügbaren Schraffurmuster-Dateien. Sucht nach Vorkommen in den Verzeichnissen, die
	/// von AutoCAD untersucht werden können.<br/>
	/// In diesem Fall wird aber die <b>DIN-Vorgabe</b> berücksichtigt, d.h. wenn DIN normal
	/// eingestellt ist, werden die <b>ACADISO</b> Schraffurmuster-Dateien ignoriert. Anders herum
	/// wird bei DIN ISO normal die <b>ACAD</b> Musterdatei ignoriert.<br/>
	/// Andere Schraffurmuster, die in den Suchpfaden hinterlegt sind, werden in jedem Fall in der Liste
	/// der verfügbaren Schraffurmuster angezeigt.
	/// </summary>
	public static List<string> HatchFiles {
		get {
			List<string> oRet = new List<string>();
			bool doIso = AcadApp.AcadUsesIsometric;
			foreach (string p in AcadApp.AcadSearchPaths) {
				if(IO.Directory.Exists(p)) {
					try {
						// EnumerateFiles already returns full paths, so Path.Combine leaves them
						// unchanged.
						IEnumerable<string> files = IO.Directory.EnumerateFiles(p, "*.pat", IO.SearchOption.TopDirectoryOnly);
						if(files != null && files.Count() > 0) {
							foreach(var file in files) {
								string strFile = IO.Path.Combine(p, file);
								if(Hatches.FileMatchesToSetting(strFile, doIso)) oRet.Add(strFile);
							}
						}
					} catch { }
				}
			}
			return oRet;
		}
	}
	/// <summary>
	/// Liste der verfügbaren Schraffurmuster-Design-Namen, die sich aus den Dateien, die
	/// über <b>HatchFiles</b> verwaltet werden ergeben.
	/// </summary>
	public static List<HatchPatternName> HatchPatterns {
		get {
			List<HatchPatternName> ret = new List<HatchPatternName>();
			List<string> files = Hatches.HatchFiles;

			ProgressMeter pm = new ProgressMeter();
			// One progress step per file, so the meter reaches its limit after the last file.
			pm.SetLimit(files.Count);
			pm.Start("Ich suche Schraffurmuster...");
			foreach (var file in files) {
				ret.AddRange(HatchPatternName.FromFile(file));
				pm.MeterProgress();
			}
			pm.Stop();
			pm.Dispose();
			pm = null;
			return ret;
		}
	}
}
