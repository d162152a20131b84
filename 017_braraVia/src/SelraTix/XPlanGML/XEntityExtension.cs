/*
 * Stores XPlanGML attribute data in AutoCAD dictionaries and converts attribute values to
 * typed-value lists. Dictionaries are reached along the fixed path ScXPlanGML, Attribs, the schema
 * release string, then the feature class name. The path starts from either the drawing's named
 * objects dictionary or an object's extension dictionary. Missing levels are created only when
 * createifnotexist is set and otherwise yield null. AddSimpleData and AddComplexData write
 * numbered entries under a shared counter, and GetAttName strips that number off again.
 */
#region Usings

using Teigha.Runtime;
using braraVia.AutoCAD;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using System.Text.RegularExpressions;

#endregion Usings

namespace braraVia.SelraTix.XPlanGML
{
	public static class XEntityExtension
	{
		// Regular expression to analyse the full attribute name
		private const string attnamepattern = @"\d+_(?<attname>([a-zA-Z0-9]+))";

		// Maximum length of a single text value in a result buffer
		private const int maxlen = 500;

		/// <summary>
		/// Writes value as an Xrecord keyed "&lt;id&gt;_&lt;key&gt;" and advances id by one, so
		/// callers sharing id get distinct, ordered keys. An empty key or value writes nothing and
		/// leaves id unchanged.
		/// </summary>
		public static void AddSimpleData(this DBDictionary dic, Transaction trans, string key, string value, ref int id)
		{
			if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
			{
				Xrecord record = new Xrecord();
				ResultBuffer rb;
				// Values shorter than maxlen fit in one group-code-1 entry, while longer ones are
				// cut into maxlen-sized pieces: 1200 characters become 500, 500 and 200, and
				// exactly 500 becomes a single piece.
				if (value.Length < maxlen)
					rb = new ResultBuffer(new TypedValue(1, value));
				else
				{
					List<TypedValue> tvs = new List<TypedValue>();
					do
					{
						string chunkValue;
						if (value.Length <= maxlen)
						{
							chunkValue = value;
							value = string.Empty;
						}
						else
						{
							chunkValue = value.Substring(0, maxlen);
							value = value.Substring(maxlen);
						}
						tvs.Add(new TypedValue(1, chunkValue));
					} while (value.Length > 0);
					rb = new ResultBuffer(tvs.ToArray());
				}
				record.Data = rb;
				string skey = id.ToString() + "_" + key;
				id++;
				dic.SetAt(skey, record);
				// The new Xrecord is registered with the transaction so it is committed or
				// discarded together with it.
				trans.AddNewlyCreatedDBObject(record, true);
			}
		}

		public static void AddComplexData(this DBDictionary dic, Transaction trans, string key, string fclassname, IEnumerable<KeyValuePair<string, string>> values, ref int id)
		{
			if (!string.IsNullOrEmpty(key) && values != null && values.Count() > 0)
			{
				// The sub-dictionary takes one number from the caller's id, while its entries get
				// their own numbering from 1, such as "1_a" and "2_b".
				DBDictionary dc = dic.GetDictionary(trans, id.ToString() + "_" + key, true);
				id++;
				int subid = 1;
				foreach (var value in values)
					dc.AddSimpleData(trans, value.Key, value.Value, ref subid);
				dc.SetKeyXData(fclassname);
			}
		}

		public static void SetKeyXData(this DBObject obj, string key)
		{
			ResultBuffer xdata = new ResultBuffer();
			// The extended data starts with the "SelraTix_XP" application name group, followed by
			// the key string.
			xdata.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_XP"));
			xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, key));
			obj.XData = xdata;
		}

		public static string GetAttName(this string value)
		{
			// The pattern is not anchored, so the first digits-underscore-alphanumerics run
			// anywhere in the string matches. For example, "12_Name" gives "Name", "ab1_x" gives
			// "x", and "Name" gives null.
			Match match = Regex.Match(value, attnamepattern);
			if (match != null && match.Success)
				return match.Groups["attname"].Value;
			else
				return null;
		}

		public static DBDictionary GetFeatureClassDictionary(this DBDictionary dic, Transaction trans, SchemaVersion schema, string fclassname = null, bool createifnotexist = false)
		{
			DBDictionary dc = dic.GetSchemaDictionary(trans, schema, createifnotexist);
			return dc?.GetDictionary(trans, fclassname, createifnotexist);
		}

		public static DBDictionary GetFeatureClassDictionary(this Database db, Transaction trans, SchemaVersion schema, string fclassname, bool createifnotexist = false)
		{
			DBDictionary namedObjectDictionary = trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as Teigha.DatabaseServices.DBDictionary;
			return GetFeatureClassDictionary(namedObjectDictionary, trans, schema, fclassname, createifnotexist);
		}

		private static DBDictionary InitializeExtensionDictionary(this ObjectId nobj, Transaction trans, SchemaVersion schema, bool createifnotexist = false)
		{
			// The object is opened for write only when an extension dictionary may have to be
			// created, because creating one needs write access.
			DBObject obj = trans.GetObject(nobj, createifnotexist ? OpenMode.ForWrite : OpenMode.ForRead);
			if (obj.ExtensionDictionary == ObjectId.Null)
				if (createifnotexist)
					obj.CreateExtensionDictionary();
				else
					return null;
			DBDictionary dic = trans.GetObject(obj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
			return dic;
		}

		public static DBDictionary GetFeatureClassDictionary(this ObjectId nobj, Transaction trans, SchemaVersion schema, string fclassname = null, bool createifnotexist = false)
		{
			DBDictionary dic = InitializeExtensionDictionary(nobj, trans, schema, createifnotexist);
			// A missing extension dictionary and a missing level below it both yield null.
			return dic != null ? dic.GetFeatureClassDictionary(trans, schema, fclassname, createifnotexist) : null;
		}

		public static DBDictionary GetSchemaDictionary(this DBDictionary dic, Transaction trans, SchemaVersion schema, bool createifnotexist = false)
		{
			//Get or create ScXPlanGML dictionary
			DBDictionary xpdic = dic.GetDictionary(trans, "ScXPlanGML", createifnotexist);
			if (xpdic != null)
			{
				//Get or create Attribs dictionary
				DBDictionary attribdic = xpdic.GetDictionary(trans, "Attribs", createifnotexist);
				if (attribdic != null)
				{
					//Get or create dictionary for the schema version
					DBDictionary xpverdic = attribdic.GetDictionary(trans, schema.ReleaseString, createifnotexist);
					return xpverdic;
				}
			}
			return null;
		}

		public static DBDictionary GetSchemaDictionary(this ObjectId nobj, Transaction trans, SchemaVersion schema, bool createifnotexist = false)
		{
			DBDictionary dic = InitializeExtensionDictionary(nobj, trans, schema, createifnotexist);
			return dic != null ? dic.GetSchemaDictionary(trans, schema, createifnotexist) : null;
		}

		public static TypedValueCollection ToTypedValue(this XFeatureAttributeValues values)
		{
			TypedValueCollection result = new TypedValueCollection();
			// An empty collection yields an empty result even if a feature class is set; otherwise
			// the class name comes first, followed by each attribute's pairs.
			if (values.Count > 0)
			{
				if (values.FeatureClass != null)
					result.Add(values.FeatureClass.Name);
				foreach (XFeatureAttributeValue val in values)
					result.AddRange(val.ToTypedValue());
			}
			return result;
		}

		public static TypedValue[] ToTypedValue(this XFeatureAttributeValue att)
		{
			// If values are xfeatures, add them as extra dictionaries
			TypedValueCollection result = new TypedValueCollection();
			// Each value becomes one dotted pair named after the attribute, so a multi-valued
			// attribute repeats the name, and nested feature values are converted recursively.
			foreach (object value in att.Values)
			{
				XFeatureAttributeValues cvalues = value as XFeatureAttributeValues;
				if (cvalues != null)
					result.AddDottedPair(att.Attribut.Name, cvalues.ToTypedValue());
				else
					result.AddDottedPair(att.Attribut.Name, value);
			}
			return (TypedValue[])result;
		}
	}
}
