using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Globalization;
using System.Linq;

namespace braraVia.AutoCAD;
public static class Groups {

	/// <summary>
	/// Erzeugt eine neue AutoCAD-Gruppe, die die ObjectIds der ObjectIdCollection beinhaltet.
	/// </summary>
	/// <param name="trans">Transaktion, in der die Gruppe erzeugt und beschrieben werden soll.</param>
	/// <param name="objects">ObjectIdCollection, der die einzelnen Group-Objekt angefügt werden sollen.</param>
	/// <returns>Die ObjectId der zu erstellenden AutoCAD-Gruppe</returns>
	public static ObjectId CreateGroup(this Transaction trans, ObjectIdCollection objects) {
		DBDictionary dd = trans.GetObject(Docs.CurrentDb.GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
		string name = CreateGroupName(dd);
		// Every new group gets the description "Tin" and is selectable.
		Group g = new Group("Tin", true);
		g.Append(objects);
		ObjectId ret = dd.SetAt(name, g);
		// The group is added to the dictionary before it joins the transaction.
		trans.AddNewlyCreatedDBObject(g, true);
		return ret;
	}
	/// <summary>
	/// Erzeugt einen noch nicht verwendeten Gruppenname innerhalb einer DBDictionary.
	/// </summary>
	/// <param name="groups">Der DBDictionary-Container, der die Querverweise mit der Gruppe besitzt.</param>
	public static string CreateGroupName(this DBDictionary groups) {
		string ret = null;
		string[] names = GetGroupNames(groups);
		// The fixed seed gives the same order of candidates on every call, so a taken name is
		// skipped until a free one appears.
		Random r = new Random(17);
		do {
			// Names are numbers from 0 to 10 with nine decimals in invariant culture, e.g.
			// "3.141592654".
			ret = (r.NextDouble() * 10).ToString("F9", CultureInfo.InvariantCulture);
		} while(names.Contains(ret));
		return ret;
	}
	/// <summary>
	/// Ermittelt alle Namen der AutoCAD-Gruppen.
	/// </summary>
	/// <param name="trans">Transaktion, in der das Gruppenverzeichnis gelesen wird.</param>
	/// <returns>AutoCAD-Gruppenname</returns>
	public static string[] GetGroupNames(this Transaction trans) {
		DBDictionary dbDic = trans.GetObject(Docs.CurrentDb.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
		return GetGroupNames(dbDic);
	}
	/// <summary>
	/// Ermittelt alle Namen der AutoCAD-Gruppen.
	/// </summary>
	/// <param name="groups">Der DBDictionary-Container, der die Querverweise mit der Gruppe besitzt.</param>
	/// <returns>AutoCAD-Gruppenname</returns>
	public static string[] GetGroupNames(this DBDictionary groups) {
		var lstNames = new System.Collections.Generic.List<string>();
		if(groups.Count > 0) {
			foreach (DBDictionaryEntry e in groups)
				lstNames.Add(groups.NameAt(e.Value));
		}
		return lstNames.ToArray();
	}

}
