/*
 * Provides extension methods that store and find XPlanGML attribute data in drawing dictionaries
 * and turn attribute values into typed-value lists. AddSimpleData and AddComplexData write
 * numbered Xrecords and sub-dictionaries, using a counter the caller passes by ref; GetAttName
 * strips that number prefix again. Lookups follow the path ScXPlanGML, Attribs, the schema release
 * string, then the feature class name. The path can start from the named objects dictionary, from
 * an object's extension dictionary or from a given dictionary. Missing levels are created only
 * when createifnotexist is true.
 */
using braraVia.AutoCAD;
using Teigha.DatabaseServices;
using CE = braraVia.AutoCAD.ExtDic;

namespace braraVia.SelraTix.XPlanGML;
//========================================================================
// Extension methods for XEntity and XFeatureAttributeValue
//========================================================================

public static class XEntityExtension
{
	/// <summary>
	/// Captures the alphanumeric name after digits and an underscore, so "12_Gemeinde" yields
	/// "Gemeinde"; the match is unanchored and stops at the first non-alphanumeric character, so
	/// "3_plan_name" yields "plan".
	/// </summary>
	const string attnamepattern = @"\d+_(?<attname>([a-zA-Z0-9]+))";

	#region IO to AutoCAD drawing file
	//------------------------------------------------------------------------
	// Adds simple or complex extension record to dictionary
	//------------------------------------------------------------------------
	public static void AddSimpleData(this DBDictionary dic, Transaction trans, string key, string value, ref int id)
	{
		// An empty key or value writes nothing and leaves id unchanged.
		if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(value))
		{
			var xrec = new Xrecord();
			ResultBuffer rb;
			// Short values go into a single text entry with group code 1.
			if (value.Length < 500)
				rb = new ResultBuffer(new TypedValue(1, value));
			else
			{
				// Long values are split into 500-character text entries, so 1200 characters give
				// entries of 500, 500 and 200; a value of exactly 500 comes here but ends up as
				// one entry.
				var parts = new List<TypedValue>();
				do
				{
					string tmp;
					if (value.Length > 500)
					{
						tmp = value.Substring(0, 500);
						value = value.Substring(500);
					}
					else
					{
						tmp = value;
						value = string.Empty;
					}
					parts.Add(new TypedValue((int)DxfCode.Text, tmp));
				} while (value.Length > 0);
				rb = new ResultBuffer(parts.ToArray());
			}
			xrec.Data = rb;
			// The entry name is the counter plus the key, so id 4 and key "name" give "4_name";
			// the prefix keeps repeated keys distinct and records the write order.
			var attname = string.Format("{0}_{1}", id, key);
			// Because id is passed by ref, successive calls on one dictionary get consecutive
			// prefixes.
			id += 1;
			// SetAt needs dic open for write; the new Xrecord is then registered with the
			// transaction so it is committed with it.
			dic.SetAt(attname, xrec);
			trans.AddNewlyCreatedDBObject(xrec, true);
		}
	}

	public static void AddComplexData(this DBDictionary dic, Transaction trans, string key,
		string fclassname,
		IEnumerable<KeyValuePair<string, string>> values, ref int id)
	{
		// Null or empty values write nothing and do not use up an id.
		if (!String.IsNullOrEmpty(key) && values != null && values.Count() > 0)
		{
			// The sub-dictionary takes the same counter-prefixed name as a simple entry would, and
			// is created if missing.
			var def = dic.GetDictionary(trans, string.Format("{0}_{1}", id, key), true)!;
			id += 1;
			// Entries inside the sub-dictionary are numbered from 1, independent of the outer
			// counter.
			var id1 = 1;
			foreach (var v in values)
				def.AddSimpleData(trans, v.Key, v.Value, ref id1);
			// The feature class name is kept as XData on the sub-dictionary, not as one of its
			// entries.
			def.SetKeyXData(fclassname);
		}
	}

	//--------------------------------------------------------------
	// Adds Key-Xrecord to Dictionary
	//--------------------------------------------------------------
	public static void SetKeyXData(this DBObject obj, string key)
	{
		var rb = new ResultBuffer();
		// The XData holds the application name "SelraTix_XP", followed by the key as one ASCII
		// string.
		rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SelraTix_XP"));
		rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, key));
		obj.XData = rb;
	}

	public static string? GetAttName(this string value)
	{
		var m = System.Text.RegularExpressions.Regex.Match(value, attnamepattern);
		// Returns null when the value contains no digits-underscore-name part.
		if (m != null && m.Success)
			return m.Groups["attname"].Value;
		return null;
	}

	//--------------------------------------------------------------
	// Gets Extension Dictionary for Feature Objects
	// creates if needed
	//--------------------------------------------------------------
	public static DBDictionary? GetFeatureClassDictionary(this DBDictionary dic, Transaction trans, SchemaVersion schema, string? fclassname = null, bool createifnotexist = false)
	{
		// Returns null when a schema level is missing and createifnotexist is false.
		var schemadic = dic.GetSchemaDictionary(trans, schema: schema, createifnotexist: createifnotexist);
		return schemadic?.GetDictionary(trans, fclassname, createifnotexist: createifnotexist);
	}
	//--------------------------------------------------------------
	// Gets Extension Dictionary for Feature Objects
	// creates if needed
	//--------------------------------------------------------------
	public static DBDictionary? GetFeatureClassDictionary(this Database db, Transaction trans, SchemaVersion schema, string fclassname, bool createifnotexist = false)
	{
		// The path starts at the drawing's named objects dictionary, so these entries are
		// drawing-wide rather than per object.
		var nod = trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
		return nod.GetFeatureClassDictionary(trans, schema: schema, fclassname: fclassname, createifnotexist: createifnotexist);
	}

	//--------------------------------------------------------------
	// initializes Extension Dictionary for Feature Objects
	// creates if needed
	//--------------------------------------------------------------
	private static DBDictionary? InitializeExtensionDictionary(this ObjectId nobj, Transaction trans, SchemaVersion schema, bool createifnotexist = false)
	{
		// Opens the object for write only when it may need to create an extension dictionary,
		// because creating one needs a writable object.
		var obj = trans.GetObject(nobj, (createifnotexist ? OpenMode.ForWrite : OpenMode.ForRead))!;
		// If the object has no extension dictionary and creation is off, the caller gets null.
		if (obj.ExtensionDictionary == ObjectId.Null && !createifnotexist)
			return null;

		if (obj.ExtensionDictionary == ObjectId.Null)
			obj.CreateExtensionDictionary();

		return trans.GetObject(obj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
	}

	//--------------------------------------------------------------
	// Gets Extension Dictionary for Feature Objects
	// creates if needed
	//--------------------------------------------------------------
	public static DBDictionary? GetFeatureClassDictionary(this ObjectId nobj, Transaction trans, SchemaVersion schema, string? fclassname = null, bool createifnotexist = false)
	{
		// This variant follows the same schema and feature class path, starting at the object's
		// extension dictionary.
		var dic = nobj.InitializeExtensionDictionary(trans, schema: schema, createifnotexist: createifnotexist);
		return dic?.GetFeatureClassDictionary(trans, schema: schema, fclassname: fclassname, createifnotexist: createifnotexist);
	}

	//--------------------------------------------------------------
	// Gets Extension Dictionary for Plan Object attributes (Schema)
	// creates if needed
	//--------------------------------------------------------------
	public static DBDictionary? GetSchemaDictionary(this DBDictionary dic, Transaction trans, SchemaVersion schema, bool createifnotexist = false)
	{
		// The path is ScXPlanGML, then Attribs, then the schema's release string; each level is
		// created only when createifnotexist is true.
		var wzdic = braraVia.AutoCAD.ExtDic.GetDictionary(dic, trans, key: "ScXPlanGML", createifnotexist: createifnotexist)!;
		if (wzdic is not null)
		{
			var attributesdic = braraVia.AutoCAD.ExtDic.GetDictionary(wzdic, trans, key: "Attribs", createifnotexist: createifnotexist)!;
			if (attributesdic is not null)
			{
				var retval = braraVia.AutoCAD.ExtDic.GetDictionary(attributesdic, trans, key: schema.ReleaseString, createifnotexist: createifnotexist);
				return retval;
			}
		}
		// Reached when the first or second level is missing and was not created.
		return null;
	}

	//--------------------------------------------------------------
	// Gets Extension Dictionary for Plan Object attributes (Schema)
	// creates if needed
	//--------------------------------------------------------------
	public static DBDictionary? GetSchemaDictionary(this ObjectId nobj, Transaction trans, SchemaVersion schema, bool createifnotexist = false)
	{
		// Same path starting at an object's extension dictionary; returns null if the object has
		// none and creation is off.
		var dic = nobj.InitializeExtensionDictionary(trans, schema: schema, createifnotexist: createifnotexist);
		return dic?.GetSchemaDictionary(trans, schema: schema, createifnotexist: createifnotexist);
	}
	#endregion

	#region ToTypedValue extensions for Values
	// generates a list of TypedValues for XFeature
	public static TypedValueCollection ToTypedValue(this XFeatureAttributeValues values)
	{
		var retval = new TypedValueCollection();

		// An empty value set gives an empty collection, without even the feature class name.
		if (values.Count > 0)
		{
			// The feature class name, when present, comes first, ahead of the attributes.
			if (values.FeatureClass != null)
				retval.Add(values.FeatureClass.Name);

			foreach (var value in values)
				retval.AddRange(value.ToTypedValue());
		}
		return retval;
	}

	// generates a list of TypedValues for XFeatureAttributeValue
	public static TypedValue[] ToTypedValue(this XFeatureAttributeValue att)
	{
		var retval = new TypedValueCollection();

		// Each value becomes a dotted pair keyed by the attribute name, so an attribute with
		// several values gives repeated pairs under the same name.
		foreach (var it in att.Values)
		{
			// Nested value sets are converted recursively, so the pair holds the nested list,
			// including that set's own feature class name.
			if (it is XFeatureAttributeValues vals)
				retval.AddDottedPair(att.Attribut.Name, vals.ToTypedValue());
			else
				retval.AddDottedPair(att.Attribut.Name, it);
		}

		return (TypedValue[])retval;
	}
	#endregion
}
