/*
 * Part of the static AcadApp class: constants for the ByLayer and ByProfile linetype names and the
 * ByLayer lineweight, a name lookup of the current drawing's linetypes, and forwarders to
 * AutoCAD's Application for the document manager and system variables.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
	public static partial class AcadApp
	{
		public const string CLINETYPE_BYLAYER = "ByLayer";
		public const string CLINETYPE_BYPROFILE = "ByProfile";
		public const int CLINEWEIGHT_BYLAYER = (int)LineWeight.ByLayer;

		/// <summary>
		/// Die Linientypen der aktuellen Zeichnung nach Namen; ByProfile ist ObjectId.Null, solange die Zeichnung keinen solchen hat.
		/// </summary>
		public static Dictionary<string, ObjectId> CLinetypes
		{
			get
			{
				// The case-insensitive dictionary is pre-seeded with ByProfile as ObjectId.Null,
				// so a linetype record of that name in the drawing overwrites the entry.
				var lst = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase) { [CLINETYPE_BYPROFILE] = ObjectId.Null };
				Database oDb = Docs.CurrentDb;
				TransactionHelper.RunIn(oDb, tr =>
				{
					// The records are read inside the transaction that TransactionHelper.RunIn
					// supplies, and each get builds a new dictionary, so it reflects the drawing
					// at that moment.
					foreach (ObjectId id in (LinetypeTable)tr.GetObject(oDb.LinetypeTableId, OpenMode.ForRead))
						lst[((LinetypeTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name] = id;
				});
				return lst;
			}
		}

		public static DocumentCollection DocumentManager => Application.DocumentManager;

		public static object GetSystemVariable(string strName) => Application.GetSystemVariable(strName);

		public static void SetSystemVariable(string strName, object oValue) => Application.SetSystemVariable(strName, oValue);
	}
}
