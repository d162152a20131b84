using System.Collections.Generic;
using System.IO;
using System.Linq;
using braraVia.Common;

namespace braraVia.SelraTix
{
	/// <summary>
	/// An object profile: one catalogue of SelraTix objects, a row of the table PROFILE in
	/// SCObjects.db.
	/// </summary>
	public class ObjectProfile
	{
		/// <summary>
		/// Names of layers, compared without case.
		/// </summary>
		public class LayerList : List<string>
		{
			public bool Has(string strName) { return this.Any(item => string.Equals(item, strName, System.StringComparison.OrdinalIgnoreCase)); }
		}

		public string ID { get; private set; }
		public string Name { get; private set; }
		public string Desc { get; private set; }
		public string Leg1 { get; private set; }
		public string Leg2 { get; private set; }
		public string Wert1 { get; private set; }
		public string Wert2 { get; private set; }
		public string Wert3 { get; private set; }

		/// <summary>
		/// Number of objects in the profile.
		/// </summary>
		public int Number { get { return ObjectManager.Read("select count(*) as N from OBJEKTE where UNIQUEID=@p0", ID)[0].GetInt("N"); } }

		/// <summary>
		/// Folder of the preview drawings of the profile's objects (GFK\PREVIEWS\&lt;ID&gt;).
		/// </summary>
		public string PreviewFolder { get { return Path.Combine(ScProduct.GetDir("GFK"), "PREVIEWS", ID); } }

		/// <summary>
		/// Layers that the objects of the profile are drawn on (column LAYER of OBJEKTE).
		/// </summary>
		public LayerList Layers
		{
			get
			{
				LayerList layers = new LayerList();
				if (ObjectProfiles.FieldNames.Contains("LAYER"))
					layers.AddRange(ObjectManager.Read("select distinct LAYER from OBJEKTE where UNIQUEID=@p0 and LAYER<>''", ID).Select(r => r["LAYER"].ToString()));
				return layers;
			}
		}

		internal ObjectProfile(DataRecord rec)
		{
			ID = rec.GetString("UNIQUEID");
			Name = rec.GetString("PNAME");
			Desc = rec.GetString("INFO");
			Leg1 = rec.GetString("LEG1");
			Leg2 = rec.GetString("LEG2");
			Wert1 = rec.GetString("WERT1");
			Wert2 = rec.GetString("WERT2");
			Wert3 = rec.GetString("WERT3");
		}

		internal DataRecord AsRecord()
		{
			return new DataRecord { { "ID", ID }, { "NAME", Name }, { "DESC", Desc }, { "NUMBER", Number }, { "LEG1", Leg1 }, { "LEG2", Leg2 }, { "WERT1", Wert1 }, { "WERT2", Wert2 }, { "WERT3", Wert3 } };
		}

		public override string ToString() { return Name; }
	}
}
