/*
 * Holds the XPlanGML drawing settings (auto-assign flag, plan type, schema version) and keeps them
 * in the drawing's named objects dictionary under ScDbGlobals/Global. A new instance carries
 * defaults; Read overwrites them with stored values, and Write stores the current values back.
 * FromDrawing combines construction and Read.
 */
using Teigha.DatabaseServices;
using System.Linq;
using braraVia.AutoCAD;

namespace braraVia.SelraTix.XPlanGML
{
	public class Settings
	{
		#region fields

		private bool _AutoAssign;
		private PlanType _PlanType;
		private SchemaVersion _Version;

		#endregion fields

		#region properties

		public bool AutoAssign { get { return _AutoAssign; } }
		public PlanType PlanType { get { return _PlanType; } }
		public SchemaVersion Version { get { return _Version; } }
		#endregion properties

		#region constructors

		public Settings()
		{
			_AutoAssign = true;
			_PlanType = PlanType.BPlan;
			_Version = SchemaVersion.Default;
		}

		#endregion constructors

		#region public methods

		public void Read(Database _db = null)
		{
			// A null database means the current drawing.
			if (_db == null) _db = Docs.CurrentDb;

			TransactionHelper.RunIn(_db, delegate (Transaction _tr)
			{
				DBDictionary dic = _tr.GetObject(_db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
				DBDictionary scdict = ExtDic.GetDictionary(dic, _tr, "ScDbGlobals", true);
				DBDictionary globs = ExtDic.GetDictionary(scdict, _tr, "Global", true);

				// Stored 1 means true; a missing XPLAN_ID reads as 0, so AutoAssign becomes false.
				_AutoAssign = System.Convert.ToInt32(ExtDic.GetFirstValue(_tr, globs, "XPLAN_ID", (short)0)) == 1;

				// A missing XPLAN_ART keeps the current plan type.
				_PlanType = (PlanType)System.Convert.ToInt32(ExtDic.GetFirstValue(_tr, globs, "XPLAN_ART", (short)_PlanType));
				object vVersion = ExtDic.GetFirstValue(_tr, globs, "XPLAN_VER", null);
				if (vVersion != null)
				{
					double newVersion = braraVia.Common.Convert.ToDouble(vVersion);
					// Only versions listed in AvailableVersions are accepted; any other stored
					// value keeps the previous version.
					if (SchemaVersion.AvailableVersions.Contains(newVersion))
						_Version = SchemaVersion.Get(newVersion);
				}
				else Write(_db);

				globs.Dispose();
				scdict.Dispose();
				dic.Dispose();
			});
		}

		public bool Write(Database _db = null)
		{
			if (_db == null) _db = Docs.CurrentDb;
			bool isSuc = false;
			try
			{
				TransactionHelper.RunIn(_db, delegate (Transaction _tr)
				{
					DBDictionary dic = _tr.GetObject(_db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
					DBDictionary scdict = ExtDic.GetDictionary(dic, _tr, "ScDbGlobals", true);
					DBDictionary globs = ExtDic.GetDictionary(scdict, _tr, "Global", true);

					ExtDic.SetFirstValue(globs, _tr, "XPLAN_ID", (short)(_AutoAssign ? 1 : 0));
					ExtDic.SetFirstValue(globs, _tr, "XPLAN_ART", (short)_PlanType);
					// The version is stored by its Release value, which Read converts back to a
					// double.
					ExtDic.SetFirstValue(globs, _tr, "XPLAN_VER", _Version.Release);

					globs.Dispose();
					scdict.Dispose();
					dic.Dispose();
					isSuc = true;
				});
			}
			catch { }
			return isSuc;
		}
		#endregion public methods

		#region static methods

		public static Settings FromDrawing()
		{
			return Settings.FromDrawing(Docs.CurrentDb);
		}

		public static Settings FromDrawing(Database dwgDb)
		{
			Settings settings = new Settings();
			settings.Read(dwgDb);
			return settings;
		}

		#endregion static methods
	}
}
