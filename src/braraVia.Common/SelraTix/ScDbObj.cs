/*
 * Holds one object-database entry: its code (through ScCode), name, parent code, geometry type and
 * an icon index derived from that type. The constructors take the type as an untyped value,
 * convert it to an int and then pass it through GeometryTypeReader.Get, so unknown values become
 * UndefinedOrFolder with icon 0. An entry whose parent equals its own code is attached to the
 * first root instead.
 */
using System;
using braraVia.Common;

namespace braraVia.SelraTix
{
	public class ScDbObj: ScCode
	{
		#region Membervariable

		private string   _Parent    = "";
		private string   _Name      = "";
		private GeometryType _Type =  GeometryType.None;
		private int      _Icon = -1;

		#endregion

		#region Eigenschaften

		/// <summary>
		/// False when Parent is null; otherwise it is whether ObjectManager treats the parent code
		/// as a root.
		/// </summary>
		public bool AtRoot
		{
			get { return _Parent != null && ObjectManager.IsRoot(_Parent); }
		}

		public string Parent
		{
			get { return _Parent; }
			set { _Parent = value; }
		}

		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		public GeometryType Type
		{
			set { _Type = value; }
			get { return _Type; }
		}

		public int Icon
		{
			get { return _Icon; }
			set { _Icon = value; }
		}

		#endregion

		public ScDbObj(): base(string.Empty)
		{ }


		public ScDbObj(string strCode, string strName, string strParent, object oType): base(strCode)
		{
			_Name   = strName;
			_Parent = strParent;
			_Type   = GeometryTypeReader.Get(braraVia.Common.Convert.ToInt(oType));
			// Example: code "10" with parent "10" gets RootList[0] as its parent, so an entry is
			// never its own parent.
			if (_Parent == Code) _Parent = ObjectManager.RootList[0];

			switch (_Type)
			{
				case GeometryType.Polygon:  _Icon = 2;  break;
				case GeometryType.Polyline: _Icon = 3;  break;
				case GeometryType.Block:    _Icon = 4;  break;
				case GeometryType.FPO:      _Icon = 5;  break;
				case GeometryType.LPO:      Icon = 6;   break;
				case GeometryType.PPO:      Icon = 7;   break;
				case GeometryType.LT:       _Icon = 8;  break;
				case GeometryType.PT:       _Icon = 9;  break;
				case GeometryType.NS:       _Icon = 10; break;
				default:                    _Icon = 0;  break;
			}
		}


		public ScDbObj(string strProf, string strCode, string strName, string strParent, object oType): base(strProf, strCode)
		{
			_Name   = strName;
			_Parent = strParent;
			_Type   = GeometryTypeReader.Get(braraVia.Common.Convert.ToInt(oType));
			if (_Parent == Code) _Parent = ObjectManager.RootList[0];

			// This overload assigns icons only to polygon, polyline and block; FPO through NS and
			// all other types get 0.
			switch (_Type)
			{
				case GeometryType.Polygon:  _Icon = 2;  break;
				case GeometryType.Polyline: _Icon = 3;  break;
				case GeometryType.Block:    _Icon = 4;  break;
				default:                    _Icon = 0;  break;
			}
		}


		public ScDbObj(string strProf, string strCode, string strName, string strParent, object oType, int level): this(strProf, strCode, strName, strParent, oType)
		{
			// Count is the counter inherited from ScCode, here set to the given level.
			Count = level;
		}


		/// <summary>
		/// Gives for example "ScDbObj 1201 Name", and leaves out the name part when Name is empty.
		/// </summary>
		public override string ToString() { return this.GetType().Name + " " + Code + (Name != "" ? " " + Name : ""); }
	}
}
