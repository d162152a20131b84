/*
 * Builds one attribute of a feature type from an XML schema property element. The constructor
 * reads minOccurs and maxOccurs into a cardinality and maps the type attribute to an attribute
 * type. It then resolves a domain enumeration or a referenced feature type from the collections it
 * is given, and derives the input type from the attribute type. Static name tables, filled once by
 * the type initializer, flag identifier attributes and map some names to a building-site property
 * name. Ids come from a shared static counter that ResetId restarts.
 */
using braraVia.SelraTix.XPlanGML.GMLSF;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace braraVia.SelraTix.XPlanGML.Schema
{
	public class FeatureAttribute : DataType
	{
		#region Constructors

		/// <summary>
		/// Sets the shared counter to zero, so the next attribute built gets Id 1; the static
		/// constructor calls it once.
		/// </summary>
		internal static void ResetId()
		{
			_Id = 0;
		}

		static FeatureAttribute()
		{
			ResetId();

			// Upper-cased names checked against the upper-cased attribute name; a String attribute
			// whose name is listed here gets IsDetailedIdentifier.
			AdditionalIdentProperties = new string[]
				{
					@"ABBAUGUT".ToUpper()
					, @"AUSZUSCHLIESSENDENUTZUNGENKUERZEL".ToUpper()
					, @"BINDUNGKUERZEL".ToUpper()
					, @"DENKMAL".ToUpper()
					, @"EIGENNAME".ToUpper()
					, @"ERFORDERNISREGELUNGKUERZEL".ToUpper()
					, @"MASSNAHMEKUERZEL".ToUpper()
					, @"NAME".ToUpper()
					, @"NUTZUNG".ToUpper()
					, @"NUTZUNGTEXT".ToUpper()
					, @"TEXTLICHEERGAENZUNG".ToUpper()
					, @"THEMA".ToUpper()
					, @"VERTIEFUNG".ToUpper()
					, @"VORBEHALT".ToUpper()
					, @"VORHABEN".ToUpper()
					, @"VORMERKUNG".ToUpper()
					, @"ZUGUNSTENVON".ToUpper()
					, @"ZWECKBESTIMMUNG".ToUpper()

				};

			// Upper-cased names that mark a Domain attribute as IsBaseIdentifier. Several names
			// also appear in the additional list, so which flag applies depends on the type the
			// attribute resolves to.
			IdentProperties = new string[]
				{
					@"ABBAUGUT".ToUpper()
					, @"ACHSENTYP".ToUpper()
					, @"ALLGARTDERBAULNUTZUNG".ToUpper()
					, @"ARTDERFESTLEGUNG".ToUpper()
					, @"BESONDEREARTDERBAULNUTZUNG".ToUpper()
					, @"BESONDEREARTDERFESTLEGUNG".ToUpper()
					, @"BESONDEREZWECKBESTIMMUNG".ToUpper()
					, @"DETAILLIERTEARTDERBAULNUTZUNG".ToUpper()
					, @"DETAILTYP".ToUpper()
					, @"FUNKTION".ToUpper()
					, @"GEBIETSART".ToUpper()
					, @"GEBIETSTYP".ToUpper()
					, @"GEGENSTAND".ToUpper()
					, @"GRUND".ToUpper()
					, @"MASSNAHME".ToUpper()
					, @"NUTZUNGSFORM".ToUpper()
					, @"REGELUNG".ToUpper()
					, @"SONDERNUTZUNG".ToUpper()
					, @"TYP".ToUpper()
					, @"VERTIEFUNG".ToUpper()
					, @"VORBEHALT".ToUpper()
					, @"VORMERKUNG".ToUpper()
					, @"ZIEL".ToUpper()
					, @"ZONE".ToUpper()
					, @"ZWECKBESTIMMUNG".ToUpper()
				};

			// Keys are upper-cased schema attribute names and values the name stored in
			// BuildingSitePropertyName. For example, "GRZmax" becomes the key "GRZMAX" with value
			// "GRZMAX", while "MaxZahlWohnungen" maps to "WOHN". Lookups ignore case only because
			// both sides are upper-cased.
			UrbanMeasurement = new Dictionary<string, string>
									{
										{ @"bauweise".ToUpper(), @"BAUWEISE" }
										,{ @"bebauungsArt".ToUpper(), @"BEBAUUNGSART" }
										,{ @"BM".ToUpper(), @"BM" }
										,{ @"Bmax".ToUpper(), @"BMAX" }
										,{ @"Bmin".ToUpper(), @"BMIN" }
										,{ @"BMmax".ToUpper(), @"BMMAX" }
										,{ @"BMmin".ToUpper(), @"BMMIN" }
										,{ @"BMZ".ToUpper(), @"BMZ" }
										,{ @"BMZmax".ToUpper(), @"BMZMAX" }
										,{ @"BMZmin".ToUpper(), @"BMZMIN" }
										,{ @"BMZ_Ausn".ToUpper(), @"BMZ_AUSN" }
										,{ @"BM_Ausn".ToUpper(), @"BM_AUSN" }
										,{ @"DN".ToUpper(), @"DN" }
										,{ @"DNmax".ToUpper(), @"DNMAX" }
										,{ @"DNmin".ToUpper(), @"DNMIN" }
										,{ @"DNZwingend".ToUpper(), @"DNZWINGEND" }
										,{ @"FHmax".ToUpper(), @"FHMAX" }
										,{ @"FHmin".ToUpper(), @"FHMIN" }
										,{ @"FHzwingend".ToUpper(), @"FHZWINGEND" }
										,{ @"Fmax".ToUpper(), @"FMAX" }
										,{ @"Fmin".ToUpper(), @"FMIN" }
										,{ @"FR".ToUpper(), @"FR" }
										,{ @"GF".ToUpper(), @"GF" }
										,{ @"GFmax".ToUpper(), @"GFMAX" }
										,{ @"GFmin".ToUpper(), @"GFMIN" }
										,{ @"GFZ".ToUpper(), @"GFZ" }
										,{ @"GFZmax".ToUpper(), @"GFZMAX" }
										,{ @"GFZmin".ToUpper(), @"GFZMIN" }
										,{ @"GFZ_Ausn".ToUpper(), @"GFZ_AUSN" }
										,{ @"GF_Ausn".ToUpper(), @"GF_AUSN" }
										,{ @"GR".ToUpper(), @"GR" }
										,{ @"GRmax".ToUpper(), @"GRMAX" }
										,{ @"GRmin".ToUpper(), @"GRMIN" }
										,{ @"GRZ".ToUpper(), @"GRZ" }
										,{ @"GRZmax".ToUpper(), @"GRZMAX" }
										,{ @"GRZmin".ToUpper(), @"GRZMIN" }
										,{ @"GRZ_Ausn".ToUpper(), @"GRZ_AUSN" }
										,{ @"GR_Ausn".ToUpper(), @"GR_AUSN" }
										,{ @"THmax".ToUpper(), @"THMAX" }
										,{ @"THmin".ToUpper(), @"THMIN" }
										,{ @"THzwingend".ToUpper(), @"THZWINGEND" }
										,{ @"Tmax".ToUpper(), @"TMAX" }
										,{ @"Tmin".ToUpper(), @"TMIN" }
										,{ @"MaxZahlWohnungen".ToUpper(), @"WOHN" }
										,{ @"Z".ToUpper(), @"Z" }
										,{ @"Zmax".ToUpper(), @"ZMAX" }
										,{ @"ZU".ToUpper(), @"ZU" }
										,{ @"ZUmax".ToUpper(), @"ZUMAX" }
										,{ @"ZUmin".ToUpper(), @"ZUMIN" }
										,{ @"ZUzwingend".ToUpper(), @"ZUZWINGEND" }
										,{ @"ZU_Ausn".ToUpper(), @"ZU_AUSN" }
										,{ @"Zzwingend".ToUpper(), @"ZZWINGEND" }
										,{ @"Z_Ausn".ToUpper(), @"Z_AUSN" }
										,{ @"Zmin".ToUpper(), @"ZMIN" }
								}			;
		}

		#endregion Constructors

		#region Privates

		/// <summary>
		/// Shared by all instances and incremented before use, so after a reset the Ids run 1, 2, 3
		/// and so on.
		/// </summary>
		private static int _Id;

		private static readonly Dictionary<string, string> UrbanMeasurement;

		private static readonly string[] IdentProperties;

		private static readonly string[] AdditionalIdentProperties;

		#endregion Privates

		#region Properties

		public FeatureType Feature { get; private set; }

		/// <summary>
		/// One-based index in the owning feature's Properties list; it yields 0 when this attribute
		/// is not in that list, because IndexOf returns -1.
		/// </summary>
		public int Position { get { return Feature.Properties.IndexOf(this) + 1; } }

		public bool IsRelation { get; set; }

		public bool IsBaseIdentifier { get; set; }

		public bool IsDetailedIdentifier { get; set; }

		public CardinalityType Cardinality { get; set; }

		public XFeatureAttributeType Type { get; set; }

		public InputType InputType { get; set; }

		public string BuildingSitePropertyName { get; set; }

		public Enumeration Domain { get; set; }

		public DataType ReferenceType { get; set; }

		#endregion Properties

		#region Create

		/// <summary>
		/// Reference types and xplan-prefixed types that are not enumerations must already be
		/// present in features, or the constructor throws. A code-list property may add a new
		/// external entry to enumerations.
		/// </summary>
		public FeatureAttribute(FeatureType ftype, string name, XElement property, FeatureTypes features, Enumerations enumerations)
		{
			Id = ++_Id;
			Feature = ftype;
			Name = name;

			XNamespace xns = property.Name.Namespace;
			XNamespace gns = property.GetNamespaceOfPrefix("gml");

			XAttribute minOccurs = property.Attribute("minOccurs");
			XAttribute maxOccurs = property.Attribute("maxOccurs");
			XAttribute propType = property.Attribute("type");

			// Both counts absent gives ExactlyOne. 0..unbounded gives Arbitrarily. A minOccurs of
			// 1 or absent with unbounded gives AtLeastOne. 0 with a maxOccurs of 1 or absent gives
			// MaximalOne. Anything else throws, for example minOccurs="1" with no maxOccurs, or
			// minOccurs="2".
			if (minOccurs == null && maxOccurs == null) Cardinality = CardinalityType.ExactlyOne;
			else if (minOccurs != null && minOccurs.Value == "0" && maxOccurs != null && maxOccurs.Value == "unbounded") Cardinality = CardinalityType.Arbitrarily;
			else if ((minOccurs != null && minOccurs.Value == "1" || minOccurs == null) && (maxOccurs != null && maxOccurs.Value == "unbounded")) Cardinality = CardinalityType.AtLeastOne;
			else if (minOccurs != null && minOccurs.Value == "0" && (maxOccurs == null || maxOccurs.Value == "1")) Cardinality = CardinalityType.MaximalOne;
			else throw new Exception("Kardinalität nicht erkannt: Objekt " + ftype.Name + "." + name);

			// Checked after cardinality, so a property with both an unknown cardinality and no
			// type reports the cardinality error.
			if (propType == null) throw new Exception("Kein Typ angegeben: Objekt " + ftype.Name + "." + name);

			string attTypeName = propType.Value;

			// Exact, case-sensitive comparison of the type attribute; plain schema names are tried
			// first, then gml-prefixed names.
			if (attTypeName == "string") Type = XFeatureAttributeType.String;
			else if (attTypeName == "boolean")
			{
				Type = XFeatureAttributeType.Boolean;
				this.InputType = InputType.Checkbox;
				// Booleans use the enumeration whose Id is 1 as their domain, or null if no
				// enumeration has that Id.
				Domain = enumerations.Where(e => e.Id == 1).FirstOrDefault();
			}
			else if (attTypeName == "int" || attTypeName == "integer") Type = XFeatureAttributeType.Integer;
			else if (attTypeName == "double") Type = XFeatureAttributeType.Double;
			else if (attTypeName == "date") Type = XFeatureAttributeType.Date;
			else if (attTypeName == "duration") Type = XFeatureAttributeType.Duration;
			else if (attTypeName == "anyURI") Type = XFeatureAttributeType.URL;
			else if (attTypeName == "gml:AngleType") Type = XFeatureAttributeType.Angle;
			else if (attTypeName == "gml:LengthType") Type = XFeatureAttributeType.Length;
			else if (attTypeName == "gml:AreaType") Type = XFeatureAttributeType.Area;
			else if (attTypeName == "gml:VolumeType") Type = XFeatureAttributeType.Volume;
			else if (attTypeName == "gml:ScaleType") Type = XFeatureAttributeType.Percentage;
			else if (attTypeName == "gml:GeometryPropertyType") Type = XFeatureAttributeType.Geometry;
			else if (attTypeName == "gml:CodeType")
			{
				Type = XFeatureAttributeType.Domain;
				// The code list name is the text after the last colon of the first
				// referenzierteCodelist descendant. It is added as an external enumeration only if
				// it is not already there, so a repeated code list is registered once.
				string enm = property.Descendants(property.Name.Namespace + "referenzierteCodelist")?.FirstOrDefault().Value.Split(':').Last();
				if (!enumerations.Contains(enm)) enumerations.Add(Enumeration.CreateExternal(enm));
			}
			else if (attTypeName == "gml:MeasureType") Type = XFeatureAttributeType.Measure;
			else if (attTypeName == "gml:ReferenceType")
			{
				IsRelation = true;
				Type = XFeatureAttributeType.Reference;
				// Follows annotation, appinfo and gml targetElement. The text after the last colon
				// must equal the name of a feature type in features.
				XElement annotation = property.Element(xns + "annotation");
				XElement appinfo = annotation.Element(xns + "appinfo");
				XElement tElem = appinfo.Element(gns + "targetElement");
				string refname = tElem.Value.Split(':').Last();
				ReferenceType = features.Where(f => f.Name == refname).FirstOrDefault();
				if (ReferenceType == null) throw new Exception("Referenztyp nicht gefunden: Objekt " + ftype.Name + "." + Name + @": " + attTypeName + "->" + refname);
			}
			else if (attTypeName.StartsWith("xplan:"))
			{
				// Strips the six-character "xplan:" prefix and a trailing "PropertyType", so
				// "xplan:ABCPropertyType" becomes "ABC".
				attTypeName = attTypeName.Substring(6);
				if (attTypeName.EndsWith("PropertyType")) attTypeName = attTypeName.Substring(0, attTypeName.Length - "PropertyType".Length);

				// An exact name match makes this a Domain attribute; with no match, the name is
				// tried as a feature type below.
				Domain = enumerations.Where(f => f.Name == attTypeName).FirstOrDefault();

				// Appends one line per xplan-typed attribute to a log in the DBK product
				// directory. When no domain matched, it also writes every enumeration to a file
				// named after the current enumeration count, but only if that file does not exist
				// yet.
				using (StreamWriter fout = new StreamWriter(System.IO.Path.Combine(ScProduct.GetDir("DBK"), "FeatureAttribut275.log"), true))
				{
					fout.WriteLine(@"Anzahl Enumerations: " + enumerations.Count.ToString() + " atttypename: " + attTypeName + " Domain: " + ((Domain == null) ? @"null" : Domain.Name));
					if (Domain == null && !File.Exists(System.IO.Path.Combine(ScProduct.GetDir("DBK"), "Enums_" + enumerations.Count.ToString() + ".log")))
					{
						using (StreamWriter fout2 = new StreamWriter(System.IO.Path.Combine(ScProduct.GetDir("DBK"), "Enums_" + enumerations.Count.ToString() + ".log"), true))
						{
							for (int i = 0; i < enumerations.Count; i++)
							{
								fout2.WriteLine(i.ToString("####") + @" " + enumerations[i].ToString());
							}
						}
					}
				}

				// With no matching enumeration the name must be a feature type, which makes this a
				// Feature attribute; otherwise the constructor throws.
				if (Domain == null)
				{
					//besonderer Test
					ReferenceType = features.Where(f => f.Name == attTypeName).FirstOrDefault();
					if (ReferenceType != null)
					{
						Type = XFeatureAttributeType.Feature;
					}
					else
					{
						throw new Exception("Referenztyp nicht gefunden: Objekt " + ftype.Name + "." + Name + @": " + attTypeName);
					}
				}
				else
				{
					Type = XFeatureAttributeType.Domain;
				}
			}
			else throw new Exception("Typ nicht erkannt: Objekt " + ftype.Name + "." + Name + @": " + attTypeName);

			// Derives the input type from the resolved Type. For Boolean this sets Checkbox again,
			// the same value set earlier. Any Type not listed throws, so a new attribute type
			// needs a case here.
			switch (Type)
			{
				case XFeatureAttributeType.Angle:
					this.InputType = InputType.Angle;
					break;

				case XFeatureAttributeType.Double:
				case XFeatureAttributeType.Area:
				case XFeatureAttributeType.Length:
				case XFeatureAttributeType.Volume:
				case XFeatureAttributeType.Percentage:
				case XFeatureAttributeType.Measure:
					this.InputType = InputType.Unit;
					break;

				case XFeatureAttributeType.Date:
				case XFeatureAttributeType.Reference:
				case XFeatureAttributeType.Feature:
					this.InputType = InputType.Ellipsis;
					break;

				case XFeatureAttributeType.Domain:
					this.InputType = InputType.Dropdown;
					break;

				case XFeatureAttributeType.Integer:
					this.InputType = InputType.Integer;
					break;

				case XFeatureAttributeType.String:
				case XFeatureAttributeType.URL:
					this.InputType = InputType.Text;
					break;

				case XFeatureAttributeType.Boolean:
					this.InputType = InputType.Checkbox;
					break;

				case XFeatureAttributeType.Geometry:
				case XFeatureAttributeType.Duration:
					this.InputType = InputType.None;
					break;

				default: throw new Exception("Typ nicht erkannt: " + Type.ToString());
			}

			// These flags are set only after Type is final. The building-site name applies to any
			// type, the base-identifier flag only to Domain and the detailed-identifier flag only
			// to String.
			if (UrbanMeasurement.ContainsKey(name.ToUpper())) BuildingSitePropertyName = UrbanMeasurement[name.ToUpper()];
			if (Type == XFeatureAttributeType.Domain) IsBaseIdentifier = IdentProperties.Contains(name.ToUpper());
			if (Type == XFeatureAttributeType.String) IsDetailedIdentifier = AdditionalIdentProperties.Contains(name.ToUpper());

			// Description comes from the first documentation element of the first annotation;
			// empty text leaves Description unchanged.
			var annotations = property.Elements(xns + "annotation");
			if (annotations != null)
			{
				XElement documentation = annotations.FirstOrDefault();
				if (documentation != null)
				{
					var documentattions = documentation.Elements(xns + "documentation");
					if (documentattions != null)
					{
						XElement res = documentattions.FirstOrDefault();
						if (res != null)
						{
							string descr = res.Value.ToString();
							if (descr.Length > 0)
							{
								this.Description = descr;

							}
						}
					}
				}
			}
		}
		#endregion Create
	}
}
