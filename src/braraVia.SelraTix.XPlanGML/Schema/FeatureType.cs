/*
 * Classifies a schema feature type by its name. The public constructor stores the names, adds
 * "Type" to the base type name where needed, and sets Usage, Geometry, IsAbstract and IsOverlay.
 * These come from upper-case suffix and substring tests run in a fixed order, where the first
 * match wins. Each instance takes an Id from a shared static counter and owns its own
 * FeatureAttributes list. AllProperties walks the BaseType link upward and GetChilds walks it
 * downward, so both depend on BaseType being assigned after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace braraVia.SelraTix.XPlanGML.Schema
{
	public class FeatureType : DataType
	{
		#region Constructors

		static FeatureType() { ResetId(); }

		internal static void ResetId()
		{
			_Id = 0;
		}

		/// <summary>
		/// Chained by the public constructor, so every instance gets the next Id and an empty
		/// property list owned by this type.
		/// </summary>
		private FeatureType()
		{
			Id = ++_Id;

			this.Properties = new FeatureAttributes(this);
		}

		#endregion Constructors

		#region Privates

		private static int _Id;

		#endregion Privates

		#region Properties

		public bool IsAbstract { get; set; }

		public string TypeName { get; set; }
		/// <summary>
		/// Text after the last colon, for example "ns:NameType" gives "NameType"; it throws when
		/// TypeName is null.
		/// </summary>
		public string LocalTypeName { get { return TypeName.Split(':').Last(); } }

		public string BaseTypeName { get; set; }
		public string LocalBaseTypeName { get { return BaseTypeName.Split(':').Last(); } }

		public FeatureType BaseType { get; set; }

		public Plan Plan { get; set; }

		public UsageType Usage { get; set; }

		public GeometryType Geometry { get; set; }

		public bool IsOverlay { get; set; }

		public bool IsBaseLayer { get { return Name.ToUpper().EndsWith("_FLAECHENSCHLUSSOBJEKT"); } }

		public FeatureAttributes Properties { get; private set; }

		/// <summary>
		/// Builds a new list on every call, with this type's own properties first and then the base
		/// chain's properties, found recursively.
		/// </summary>
		public FeatureAttributes AllProperties
		{
			get
			{
				FeatureAttributes res = new FeatureAttributes(this);
				res.AddRange(this.Properties);
				if (BaseType != null)
					res.AddRange(BaseType.AllProperties);
				return res;
			}
		}

		/// <summary>
		/// Collects direct children (types whose BaseType is this), then their descendants, and
		/// finally this type itself; Distinct removes repeats. The loop runs over a ToArray copy
		/// because res grows inside it.
		/// </summary>
		public IEnumerable<FeatureType> GetChilds(FeatureTypes ftypes)
		{
			if (ftypes == null) throw new ArgumentNullException("ftypes", "Collection must not be null");
			List<FeatureType> res = new List<FeatureType>(ftypes.Where(f => f.BaseType == this));
			if (res.Count > 0) foreach (FeatureType r in res.ToArray()) res.AddRange(r.GetChilds(ftypes));
			res.Add(this);
			return res.Distinct();
		}

		#endregion Properties

		#region Create

		public FeatureType(string name, string type, string basetype = null, bool isabstract = false) : this()
		{
			Name = name;
			TypeName = type;
			// Appends "Type" to a base name that is not gml-prefixed and lacks the suffix, so
			// "ns:Base" becomes "ns:BaseType"; a null or empty value is kept.
			if (!string.IsNullOrEmpty(basetype) && !basetype.StartsWith(@"gml:") && !basetype.EndsWith(@"Type")) basetype += @"Type";
			BaseTypeName = basetype;
			IsAbstract = isabstract;

			string n = name.ToUpper();
			// The tests run on the upper-cased name in order, so a name matching several rules
			// gets only the first one.
			if (n == @"XP_AbstraktesPraesentationsobjekt".ToUpper()
									|| n == @"XP_Praesentationsobjekt".ToUpper()
									|| n == @"XP_FPO"
									|| n == @"XP_LPO"
									|| n == @"XP_LTO"
									|| n == @"XP_PPO"
									|| n == @"XP_PTO"
									|| n == @"XP_TPO"
									) Usage = UsageType.Decoration;
			else if (n.EndsWith(@"_BEREICH"))
			{
				Usage = UsageType.Section;
				Geometry = GeometryType.Polygon;
			}
			else if (n.EndsWith("_PLAN"))
			{
				if (n.StartsWith(@"XP_")) Usage = UsageType.Featurebase;
				else Usage = UsageType.Plan;
				Geometry = GeometryType.Polygon;
			}
			else if (n.EndsWith("ATTRIBUT") || n.EndsWith("EXTERNEREFERENZ") || n.EndsWith("VERFAHRENSMERKMAL") || n.EndsWith("HOEHENANGABE"))
			{
				Usage = UsageType.Attribut;
			}
			else if (n.EndsWith("XP_BEGRUENDUNGABSCHNITT") || n.EndsWith("_TEXTABSCHNITT")) Usage = UsageType.Text;
			else if (n.Contains("RASTER")) Usage = UsageType.Raster;
			else if (n.EndsWith("_GEOMETRIEOBJEKT") || n.EndsWith("_VARIABLEGEOMETRIE"))
			{
				// Geometry-carrier kinds are forced to abstract even when isabstract is false.
				if (!isabstract) IsAbstract = true;
				Usage = UsageType.Geometry;
				Geometry = GeometryType.VariableGeometry;
			}
			else if (n.EndsWith("_FLAECHENOBJEKT") || n.EndsWith("_FLAECHENSCHLUSSOBJEKT") || n.EndsWith("_FLAECHENGEOMETRIE") || n.Contains("UEBERL"))
			{
				if (!isabstract) IsAbstract = true;
				Usage = UsageType.Geometry;
				Geometry = GeometryType.Polygon;
				// Only names that matched no earlier rule reach this test, so an "UEBERL" name
				// that ends in _BEREICH stays a Section.
				IsOverlay = n.Contains("UEBERL");
			}
			else if (n.EndsWith("_LINIENOBJEKT") || n.EndsWith("_LINIENGEOMETRIE"))
			{
				if (!isabstract) IsAbstract = true;
				Usage = UsageType.Geometry;
				Geometry = GeometryType.LineString;
			}
			else if (n.EndsWith("_PUNKTOBJEKT") || n.EndsWith("_PUNKTGEOMETRIE"))
			{
				if (!isabstract) IsAbstract = true;
				Usage = UsageType.Geometry;
				Geometry = GeometryType.Point;
			}
			else
			{
				// Fallback: abstract or _OBJEKT names become Geometry with Geometry left at its
				// default, and all others become Schedule.
				Usage = (isabstract || n.EndsWith("_OBJEKT")) ? UsageType.Geometry : UsageType.Schedule;
			}
		}

		#endregion Create
	}
}
