/*
 * Reads the descriptive data of one object, identified by profile and code, from the object
 * database and exposes it read-only. Construction first runs CheckData, which records problems
 * with the profile and code as ScDataState flags and builds the ScCode used for the lookup. It
 * then runs ReadFromDatabase, which fetches the Fields columns through ObjectManager.FieldsGet.
 * While UseList is on, a static cache keyed by the ScCode's Comb value keeps the first instance
 * read for each key. Later instances with the same key copy their data from that cached instance
 * and raise its counter instead of querying again.
 */
using System.Collections.Generic;
using System.Linq;
using braraVia.Common;
using System;

namespace braraVia.SelraTix
{
	public class ScObjData
	{
		#region Membervariablen

		/// <summary>
		/// Built on first access and then shared by all instances.
		/// </summary>
		private static string[] _Fields = null;
		protected bool          _HasSymbol = false;
		protected bool          _IsFolder = false;
		protected bool          _IslandDetection = false;
		protected bool          _IsOverlayObject = false;
		protected bool          _IsValid = false;
		protected string        _Legend1 = "";
		protected string        _Legend2 = "";
		protected string        _Name = "";
		protected GeometryType  _Topology = GeometryType.None;
		protected ScCode        _ScData = null;
		protected ScDataState   _ValidationState = ScDataState.NoScCode;
		/// <summary>
		/// The values stay at 1.0 when the object is not found.
		/// </summary>
		protected double        _Value1 = 1.0;
		protected double        _Value2 = 1.0;
		protected double        _Value3 = 1.0;

		/// <summary>
		/// Shared by every instance; it only gets entries while UseList is true.
		/// </summary>
		private static Dictionary<string, ScObjData> _ReadedData = new Dictionary<string, ScObjData>();
		private static bool                          _UseList = false;

		#endregion

		#region Eigenschaften

		/// <summary>
		/// Array mit den Felde der Objektdatenbank, die gelesen werden.
		/// </summary>
		public static string[] Fields
		{
			get
			{
				if (_Fields == null)
				{
					_Fields = new string[] { "FLAECHE", "TYPUS", "MITSYMB", "UEBERL", "INSEL_KENN", "RECHT", "RECHT2", "WERT1", "WERT2", "WERT3" };
				}
				return _Fields;
			}
		}

		public bool HasSymbol           { get { return _HasSymbol; } }
		public bool IsFolder            { get { return _IsFolder; } }
		public bool IslandDetection     { get { return _IslandDetection; } }
		public bool IsOverlayObject     { get { return _IsOverlayObject; } }
		public bool IsValid             { get { return _IsValid; } }
		public string Legend1           { get { return _Legend1; } }
		public string Legend2           { get { return _Legend2; } }
		public string Name              { get { return _Name; } }
		public static Dictionary<string, ScObjData> ReadedData { get { return _ReadedData; } }
		public ScCode ScData            { get { return _ScData; } }
		public GeometryType Topology    { get { return _Topology; } }

		public static bool UseList
		{
			get { return _UseList; }
			// Any assignment, even of the same value, empties the cache, so data cached earlier is
			// never reused.
			set
			{
				_UseList = value;
				_ReadedData.Clear();
			}
		}

		public ScDataState ValidationState { get { return _ValidationState; } }
		public double Value1             { get { return _Value1; } }
		public double Value2             { get { return _Value2; } }
		public double Value3             { get { return _Value3; } }

		#endregion


		/// <summary>
		/// Lets subclasses create an instance without a database read.
		/// </summary>
		protected ScObjData() { }


		/// <summary>
		/// Reads by the given code's profile and code. It then copies oCode's Count onto the new
		/// ScData, because CheckData builds that ScCode from profile and code only.
		/// </summary>
		public ScObjData(ScCode oCode) : this(oCode.Prof, oCode.Code)
		{ _ScData.Count = oCode.Count; }


		public ScObjData(string strProf, string strCode)
		{
			// CheckData must run first, because it creates _ScData, which ReadFromDatabase needs
			// for the profile, the code and the cache key.
			CheckData(strProf, strCode);
			ReadFromDatabase();
		}


		public virtual DataRecord AsRecord()
		{
			DataRecord record = new DataRecord();

			// ScData is null after the protected constructor, so a subclass using this must set
			// _ScData first.
			record.Add("PROF_ID", ScData.Prof);
			record.Add("CODE",    ScData.Code);
			record.Add("COMB",    ScData.Comb);
			record.Add("COUNT",   ScData.Count);
			// Written back as a number through ToInt, so Point is stored as 3, the same as Block.
			record.Add("FLAECHE", Topology.ToInt());
			record.Add("TYPUS",   Name);
			record.Add("RECHT",   Legend1);
			record.Add("RECHT2",  Legend2);
			record.Add("WERT1",   Value1);
			record.Add("WERT2",   Value2);
			record.Add("WERT3",   Value3);
			return record;
		}


		protected void CheckData(string strProf, string strCode)
		{
			// Code problems replace CorrectData, and profile problems are then OR-ed on. Example:
			// code "" with profile null gives EmptyCodeString | NoScProf, and the active profile
			// ID is used for the ScCode.
			_ValidationState = ScDataState.CorrectData;
			if (strCode == null)
			{
				_ValidationState = ScDataState.NoScCode;
				strCode = "";
			}
			else if (strCode == "")
				_ValidationState = ScDataState.EmptyCodeString;

			if (strProf == null)
			{
				_ValidationState = ValidationState | ScDataState.NoScProf;
				strProf = ObjectProfiles.ActiveProfileID;
			}
			else if (strProf == "")
			{
				_ValidationState = ValidationState | ScDataState.EmptyProfString;
				strProf = ObjectProfiles.ActiveProfileID;
			}
			else if (!ObjectProfiles.Exists(strProf))
				_ValidationState = ValidationState | ScDataState.ProfileNotFound;
			_ScData = new ScCode(strProf, strCode);
		}


		/// <summary>
		/// Copies only the database values; _ScData and _ValidationState stay those of this
		/// instance.
		/// </summary>
		protected void CopyFrom(ScObjData oSource)
		{
			_IsFolder        = oSource._IsFolder;
			_IslandDetection = oSource._IslandDetection;
			_IsOverlayObject = oSource._IsOverlayObject;
			_IsValid         = oSource._IsValid;
			_Name            = oSource._Name;
			_Topology        = oSource._Topology;
			_HasSymbol       = oSource._HasSymbol;
			_Legend1         = oSource._Legend1;
			_Legend2         = oSource._Legend2;
			_Value1          = oSource._Value1;
			_Value2          = oSource._Value2;
			_Value3          = oSource._Value3;
		}


		protected virtual void ReadFromDatabase()
		{
			ReadFromDatabase(Fields);
		}


		protected virtual DataRecord ReadFromDatabase(string[] arrFields)
		{
			DataRecord record = null;

			string strComb = ScData.Comb;
			// On a cache hit there is no query and the returned record is null. The counter raised
			// belongs to the cached instance, not to this one.
			if (_UseList && _ReadedData.ContainsKey(strComb))
			{
				ScObjData oData = _ReadedData[strComb];
				CopyFrom(oData);
				oData.ScData.Increase();
			}
			else
			{
				record = ObjectManager.FieldsGet(_ScData.Prof, _ScData.Code, arrFields, true);
				if (record != null)
				{
					// The OR keeps any flags CheckData set, such as ProfileNotFound.
					_ValidationState = ValidationState | ScDataState.CorrectData;
					_IsValid         = true;
					_Topology        = GeometryTypeReader.Get(braraVia.Common.Convert.ToInt(record["FLAECHE"]));
					// Flag columns count as set only for the text "1".
					_HasSymbol       = braraVia.Common.Convert.ToString(record["MITSYMB"], false) == "1";
					_Legend1         = braraVia.Common.Convert.ToString(record["RECHT"], false);
					_Legend2         = braraVia.Common.Convert.ToString(record["RECHT2"], false);
					_Value1          = braraVia.Common.Convert.ToDouble(record["WERT1"]);
					_Value2          = braraVia.Common.Convert.ToDouble(record["WERT2"]);
					_Value3          = braraVia.Common.Convert.ToDouble(record["WERT3"]);
					// A folder record has geometry code 0, which Get reads as Folder.
					_IsFolder        = _Topology == GeometryType.Folder;
					_Name            = record["TYPUS"].ToString();
					_IslandDetection = record["INSEL_KENN"].ToString() == "1";
					_IsOverlayObject = record["UEBERL"].ToString() == "1";
				}
				else
				{
					_ValidationState = ValidationState | ScDataState.ObjectNotFound;
					_IsValid = false;
				}

				// The instance is cached whether or not the object was found, so a missing object
				// is also served from the cache afterwards.
				if (_UseList && !_ReadedData.ContainsKey(ScData.Comb)) _ReadedData.Add(ScData.Comb, this);
			}
			return record;
		}

	}
}
