/*
 * Reads and writes Visual LISP ldata stored on drawing objects in two ways. The handle-based
 * methods send vlax-ldata expressions through Lisp.VLispExecute. The transaction-based methods
 * open the extension dictionary and decode the VLO-VL record's DXF groups. The SpecialType methods
 * apply both ways to the key "Sondertext".
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

using braraVia.SelraTix;

namespace braraVia.AutoCAD
{
	public static class LData
	{
		/// <summary>
		/// Backslashes are doubled before quotes are escaped, because the backslash added in front
		/// of a quote would otherwise be doubled again. For example, a"b becomes a\"b.
		/// </summary>
		private static String EscapeLisp(String strValue)
		{
			if (strValue == null)
				return null;
			return strValue.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}
		public static String GetString(String strHandle, String strKey)
		{
			String strResult = null;
			// Handle and key are spliced in as LISP string literals. A nil result or a failed COM
			// call arrives as null, and any other result is returned through ToString.
			var result = Lisp.VLispExecute("(vlax-ldata-get (vlax-ename->vla-object (handent \"" + EscapeLisp(strHandle) + "\")) \"" + EscapeLisp(strKey) + "\")");
			if (result != null)
				strResult = result.ToString();
			return strResult;
		}
		public static String SetString(String strHandle, String strKey, String strNewValue)
		{
			String LispString, strResult = null;
			// A null new value deletes the key instead of storing it.
			if (strNewValue == null)
				LispString = "(vlax-ldata-delete (vlax-ename->vla-object (handent \"" + EscapeLisp(strHandle) + "\")) \"" + EscapeLisp(strKey) + "\")";
			else
				LispString = "(vlax-ldata-put (vlax-ename->vla-object (handent \"" + EscapeLisp(strHandle) + "\")) \"" + EscapeLisp(strKey) + "\" \"" + EscapeLisp(strNewValue) + "\")";

			var result = Lisp.VLispExecute(LispString);

			// A string result is returned as is and a true result becomes an empty string;
			// anything else, including false or null, gives null.
			if (result != null && result.GetType() == typeof(string))
				strResult = result.ToString();
			else if (result != null && result.GetType() == typeof(bool) && (bool)result)
				strResult = "";

			return strResult;
		}
		public static String SpecialTypeGet(Transaction _tr, DBObject oObj)
		{
			String strResult = null;
			if (oObj.ExtensionDictionary != ObjectId.Null)
			{
				DBDictionary oDict = _tr.GetObject(oObj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
				if (oDict.Contains("Sondertext"))
				{
					ObjectId oId = (ObjectId)oDict["Sondertext"];
					DBObject oVObject = _tr.GetObject(oId, OpenMode.ForRead);
					if (oVObject.GetRXClass().DxfName == "VLO-VL")
					{
						// Takes the first group-300 value of the record's entity data, or null if
						// there is none.
						strResult = Objects.EntGet(oVObject).AsArray().ToList().Cast<TypedValue>().Where(oVal => ((TypedValue)oVal).TypeCode == 300).Select(oVal => ((TypedValue)oVal).Value.ToString()).FirstOrDefault();
						
						// Drops the first and last character, so the six-character "Text" with its
						// quotes becomes Text. Values of two characters or fewer are kept
						// unchanged.
						if (strResult != null && strResult.Length > 2)
							strResult = strResult.Substring(1, strResult.Length - 2);
					}
					oVObject.Dispose();
				}
				oDict.Dispose();
			}
			return strResult;
		}
		public static String SpecialTypeGet(String strHandle) { return LData.GetString(strHandle, "Sondertext"); }
		public static String SpecialTypeSet(String strHandle, String strNewText = null) { return LData.SetString(strHandle, "Sondertext", strNewText); }

		/// <summary>
		/// Selects the result by the group 91/92 pair: (40,3) gives a Point3d, (27,2) a Point2d,
		/// (1,0) an Int32 parsed from group 300, (12,1) with that exact group-300 text a Double,
		/// and (6,0) or (9,0) the string. Otherwise group 340 is cast to an ObjectId. Any exception
		/// leaves the result null.
		/// </summary>
		public static object GetValue(this DBObject obj, Transaction trans, string key)
		{
			object uResult = null;
			if (obj.ExtensionDictionary != ObjectId.Null)
			{
				try
				{
					DBDictionary oExtDict = trans.GetObject(obj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
					if (oExtDict != null)
					{
						if (oExtDict.Contains(key)) // Bezeichner vorhanden?
						{
							ObjectId oId = oExtDict.GetAt(key);
							if (oId.ObjectClass.DxfName == "VLO-VL")
							{
								DBObject oVObject = trans.GetObject(oId, OpenMode.ForRead);
								var oValues = Objects.EntGet(oVObject);
								if (oValues != null)
								{
									TypedValueCollection tvc = new TypedValueCollection(oValues);

									Int16 nDataType = Convert.ToInt16(tvc.FirstOrDefault(i => i.TypeCode == 91).Value);
									Int16 nSubType = Convert.ToInt16(tvc.FirstOrDefault(i => i.TypeCode == 92).Value);
									String strValue = tvc.FirstOrDefault(i => i.TypeCode == 300).Value.ToString();
									var aCoIs = tvc.FindAll(i => i.TypeCode == 40);
									TypedValue? nObjId = tvc.FirstOrDefault(i => i.TypeCode == 340);

									// The group-40 reals are used in reverse order, so reals 1, 2,
									// 3 give Point3d(3, 2, 1).
									if (nDataType == 40 && nSubType == 3)
										uResult = new Point3d((Double)aCoIs[2].Value, (Double)aCoIs[1].Value, (Double)aCoIs[0].Value);
									else if (nDataType == 27 && nSubType == 2)
										uResult = new Point2d((Double)aCoIs[1].Value, (Double)aCoIs[0].Value);
									else if (nDataType == 1 && nSubType == 0)
										uResult = Int32.Parse(strValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
									else if (nDataType == 12 && nSubType == 1 && strValue == "(&VLO-R . 0)")
										uResult = (Double)aCoIs[0].Value;
									else if ((nDataType == 6 || nDataType == 9) && nSubType == 0)
										uResult = strValue;
									else if (nObjId.HasValue)
										uResult = (ObjectId)nObjId.Value.Value;
								}
							}
						}	
					}
				}
				catch { }
			}
			return uResult;
		}
	}
}
