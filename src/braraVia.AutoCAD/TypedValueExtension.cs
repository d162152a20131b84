using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Interpretation von Lisp-Argumenten (TypedValue-Arrays) und Umwandlung von Werten in TypedValues.
	/// </summary>
	public static class TypedValueExtension
	{
		/// <summary>
		/// Wandelt einen Wert in ein Lisp-TypedValue: null und false werden nil, true wird T.
		/// </summary>
		public static TypedValue ToTypedValue(this object value)
		{
			switch (value)
			{
				case null: case DBNull _: return new TypedValue((int)LispDataType.Nil);
				case TypedValue tv: return tv;
				case bool b: return new TypedValue((int)(b ? LispDataType.T_atom : LispDataType.Nil));
				case string s: return new TypedValue((int)LispDataType.Text, s);
				case short _: case byte _: case sbyte _: return new TypedValue((int)LispDataType.Int16, System.Convert.ToInt16(value));
				case int _: case ushort _: return new TypedValue((int)LispDataType.Int32, System.Convert.ToInt32(value));
				case long l when l >= int.MinValue && l <= int.MaxValue: return new TypedValue((int)LispDataType.Int32, (int)l);
				case Enum _: return new TypedValue((int)LispDataType.Int32, System.Convert.ToInt32(value));
				case IConvertible _ when Common.Convert.IsNumber(value): return new TypedValue((int)LispDataType.Double, System.Convert.ToDouble(value));
				case Point3d _: return new TypedValue((int)LispDataType.Point3d, value);
				case Point2d _: return new TypedValue((int)LispDataType.Point2d, value);
				case ObjectId id: return id.IsNull ? new TypedValue((int)LispDataType.Nil) : new TypedValue((int)LispDataType.ObjectId, id);
				case SelectionSet _: return new TypedValue((int)LispDataType.SelectionSet, value);
				default: return new TypedValue((int)LispDataType.Text, value.ToString());
			}
		}

		public static bool IsTypeOf(this TypedValue tv, LispDataType nType) => tv.TypeCode == (int)nType;

		public static bool IsTypeOf(this TypedValue tv, DxfCode nCode) => tv.TypeCode == (int)nCode;

		public static bool ContainsType(this TypedValue[] arr, LispDataType nType) => arr != null && arr.Any(tv => tv.IsTypeOf(nType));

		public static bool ContainsList(this TypedValue[] arr) => arr.ContainsType(LispDataType.ListBegin);

		/// <summary>
		/// Position des ersten Listenbeginns; -1, wenn es keinen gibt.
		/// </summary>
		public static int IndexOfListBegin(this TypedValue[] arr) => arr == null ? -1 : Array.FindIndex(arr, tv => tv.IsTypeOf(LispDataType.ListBegin));

		/// <summary>
		/// Wert an der Position, wenn er den Typ hat; null sonst.
		/// </summary>
		public static object GetItemValue(this TypedValue[] arr, int nPos, LispDataType uType)
		{
			return arr != null && nPos >= 0 && nPos < arr.Length && arr[nPos].IsTypeOf(uType) ? arr[nPos].Value : null;
		}

		/// <summary>
		/// Werte eines Typs ab nStart: die Elemente einer dort beginnenden Liste oder die folgenden
		/// Einzelwerte, bis ein Wert anderen Typs kommt; null, wenn keiner passt oder die Liste
		/// andere Werte enthält.
		/// </summary>
		public static T[] GetValues<T>(this TypedValue[] arr, LispDataType nType, int nStart = 0)
		{
			return Read(arr, nStart, tv => tv.IsTypeOf(nType), v => (T)v);
		}

		public static double[] GetDoubles(this TypedValue[] arr, int nStart = 0)
		{
			return Read(arr, nStart, tv => tv.IsTypeOf(LispDataType.Double) || tv.IsTypeOf(LispDataType.Int16) || tv.IsTypeOf(LispDataType.Int32), System.Convert.ToDouble);
		}

		public static ObjectId[] GetObjectIds(this TypedValue[] arr, int nStart = 0) => arr.GetValues<ObjectId>(LispDataType.ObjectId, nStart);

		public static string[] GetStrings(this TypedValue[] arr, int nStart = 0) => arr.GetValues<string>(LispDataType.Text, nStart);

		public static Point3d[] GetPoints(this TypedValue[] arr, int nStart = 0)
		{
			return Read(arr, nStart, tv => tv.IsTypeOf(LispDataType.Point3d) || tv.IsTypeOf(LispDataType.Point2d), v => v is Point2d p ? new Point3d(p.X, p.Y, 0) : (Point3d)v);
		}

		/// <summary>
		/// Datensatz aus der Liste von Paaren (SCHLÜSSEL . Wert) an der Position nPos; null, wenn dort keine steht.
		/// </summary>
		public static DataRecord GetRecord(this TypedValue[] arr, int nPos = 0)
		{
			var lst = PairLists(Parse(arr, nPos, 1)).FirstOrDefault();
			return lst == null ? null : ToRecord(lst);
		}

		/// <summary>
		/// Datensätze ab nPos: jede Liste von Paaren, auch in einer umschließenden Liste; null, wenn keine da ist.
		/// </summary>
		public static DataRecords GetRecords(this TypedValue[] arr, int nPos = 0)
		{
			var lst = new DataRecords();
			lst.AddRange(PairLists(Parse(arr, nPos)).Select(ToRecord));
			return lst.Count > 0 ? lst : null;
		}

		/// <summary>
		/// Alle Paare (SCHLÜSSEL . Wert) ab nPos, lose oder in Listen, als ein Datensatz; null, wenn keine da sind.
		/// </summary>
		public static DataRecord GetList(this TypedValue[] arr, int nPos = 0)
		{
			var pairs = Parse(arr, nPos).SelectMany(i => AsPair(i) is DictionaryEntry e ? new List<object> { e } : IsPairList(i) ? (List<object>)i : new List<object>()).ToList();
			return pairs.Count > 0 ? ToRecord(pairs) : null;
		}

		public static Hashtable GetAssociatedList(this TypedValue[] arr, int nPos = 0)
		{
			var lst = PairLists(Parse(arr, nPos, 1)).FirstOrDefault();
			return lst == null ? null : ToHashtable(lst);
		}

		public static List<Hashtable> GetAssociatedLists(this TypedValue[] arr, int nPos = 0)
		{
			return PairLists(Parse(arr, nPos)).Select(ToHashtable).ToList();
		}

		#region Lesen

		private static T[] Read<T>(TypedValue[] arr, int nStart, Func<TypedValue, bool> accept, Func<object, T> convert)
		{
			if (arr == null || nStart < 0 || nStart >= arr.Length) return null;
			int i = nStart;
			bool isList = arr[i].IsTypeOf(LispDataType.ListBegin);
			if (isList) i++;
			var lst = new List<T>();
			for (; i < arr.Length && accept(arr[i]); i++) lst.Add(convert(arr[i].Value));
			if (isList && (i >= arr.Length || !arr[i].IsTypeOf(LispDataType.ListEnd))) return null;
			return lst.Count > 0 ? lst.ToArray() : null;
		}

		/// <summary>
		/// Liest die Elemente ab nStart (höchstens nCount) bis zum Ende oder einem offenen Listenende.
		/// Listen werden List&lt;object&gt;, Paare (a . b) DictionaryEntry, nil null und T true; der
		/// Punkt darf am Ende (wie aus Lisp) oder in der Mitte (wie TypedValueCollection) stehen.
		/// </summary>
		private static List<object> Parse(TypedValue[] arr, int nStart, int nCount = int.MaxValue)
		{
			var lst = new List<object>();
			int i = Math.Max(nStart, 0);
			while (arr != null && i < arr.Length && lst.Count < nCount && !arr[i].IsTypeOf(LispDataType.ListEnd) && !arr[i].IsTypeOf(LispDataType.DottedPair))
				lst.Add(Item(arr, ref i));
			return lst;
		}

		private static object Item(TypedValue[] arr, ref int i)
		{
			TypedValue tv = arr[i++];
			if (tv.IsTypeOf(LispDataType.Nil)) return null;
			if (tv.IsTypeOf(LispDataType.T_atom)) return true;
			if (!tv.IsTypeOf(LispDataType.ListBegin)) return tv.Value;
			var lst = new List<object>();
			bool isDotted = false;
			while (i < arr.Length)
			{
				if (arr[i].IsTypeOf(LispDataType.ListEnd)) { i++; break; }
				if (arr[i].IsTypeOf(LispDataType.DottedPair)) { i++; isDotted = true; if (lst.Count == 1) continue; break; }
				lst.Add(Item(arr, ref i));
			}
			return isDotted && lst.Count == 2 ? new DictionaryEntry(lst[0], lst[1]) : (object)lst;
		}

		/// <summary>
		/// Ein Paar (a . b), oder eine Liste (SCHLÜSSEL Wert ...), deren Werte ein Array werden.
		/// </summary>
		private static object AsPair(object item)
		{
			if (item is DictionaryEntry) return item;
			if (item is List<object> lst && lst.Count > 1 && lst[0] is string) return new DictionaryEntry(lst[0], lst.Skip(1).ToArray());
			return null;
		}

		private static bool IsPairList(object item) => item is List<object> lst && lst.Count > 0 && lst.All(i => AsPair(i) != null);

		private static IEnumerable<List<object>> PairLists(List<object> items)
		{
			foreach (object item in items)
			{
				if (IsPairList(item)) yield return (List<object>)item;
				else if (item is List<object> lst && lst.Count > 0 && lst.All(IsPairList))
					foreach (object i in lst) yield return (List<object>)i;
			}
		}

		private static DataRecord ToRecord(List<object> pairs)
		{
			var rec = new DataRecord();
			foreach (DictionaryEntry e in pairs.Select(AsPair)) rec[e.Key.ToString()] = e.Value;
			return rec;
		}

		private static Hashtable ToHashtable(List<object> pairs)
		{
			var tab = new Hashtable();
			foreach (DictionaryEntry e in pairs.Select(AsPair)) tab[e.Key] = e.Value;
			return tab;
		}

		#endregion
	}
}
