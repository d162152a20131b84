/*
 * A list of ScDbObj entries that can be searched by profile and code, by parent, or by code
 * prefix, and that can generate the next free code. Prefix lookups drop trailing zeros from the
 * given part and keep entries where one code is a case-insensitive prefix of the other; the
 * results are sorted by code. GetFirst, GetLast and GetCategory read from the space-padded, sorted
 * code list and trim the padding off again. GetNext uses GetCategory and Contains to find the
 * first unused numbered code under a prefix. Fill loads the list through ObjectManager.Query for a
 * profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using braraVia.Common;

namespace braraVia.SelraTix
{
	public class ScDbObjs: List<ScDbObj>
	{
		#region Membervariable

		private int _MaxCodeLength = 0;

		#endregion

		#region Eigenschaften

		/// <summary>
		/// Needs an exact, case-sensitive match on both profile and code; returns null when none
		/// matches.
		/// </summary>
		public ScDbObj this[string prof, string code] { get { return this.FirstOrDefault(item => item.Prof == prof && item.Code == code); } }

		public bool Empty { get { return Count == 0; } }

		public ScDbObjs ItemsAtRoot
		{
			get
			{
				ScDbObjs l = new ScDbObjs();
				// Returns a new list, but the entries in it are the same instances as in this
				// list.
				if (Queryable) l.AddRange(FindAll(oItem => oItem.AtRoot));
				return l;
			}
		}

		public int MaxCodeLength
		{
			get
			{
				// Recomputed on every read; gives 0 for an empty list.
				_MaxCodeLength = 0;
				if (Queryable) _MaxCodeLength = this.Max(oItem => oItem.Code.Length);
				return _MaxCodeLength;
			}
		}

		public bool Queryable { get { return Count > 0; } }

		#endregion


		public List<string> AsList()
		{
			if (Queryable)
				return this.Select(oItem => oItem.Code).ToList();
			else
				return new List<string>();
		}

		public List<string> AsList(bool doZeroFill)
		{
			List<string> l;

			if (Queryable)
			{
				int nLen = MaxCodeLength;
				char cVal = doZeroFill ? '0' : ' ';
				// Padding every code to the longest length makes all entries equal in length
				// before sorting. For example, codes "1" and "123" become "100" and "123" with
				// zero fill, or "1  " and "123" without it.
				l = this.Select(oItem => oItem.Code.PadRight(nLen, cVal)).ToList();
				l.Sort();
			}
			else
				l = new List<string>();
			return l;
		}


		public ScDbObjs Clone()
		{
			ScDbObjs clone = new ScDbObjs();
			// Shallow copy: the new list holds the same ScDbObj instances.
			if (Queryable)
				clone.AddRange(this);
			return clone;
		}


		public bool Contains(string strCode)
		{
			// A null or empty code is never contained. The comparison is case-sensitive, unlike
			// the one in GetItems and GetSimilar.
			return (strCode != null && strCode != "") && Queryable && this.Any(oObj => oObj.Code == strCode);
		}


		/// <summary>
		/// obj must not be null.
		/// </summary>
		public bool Contains(ScCode obj) { return Contains(obj.Prof, obj.Code); }


		public bool Contains(string prof, string code) { return this.Any(item => item.Prof == prof && item.Code == code); }


		public void CopyFrom(IEnumerable<ScDbObj> lstObjects)
		{
			// The list is always cleared first, so a null or empty source leaves it empty.
			Clear();
			if (lstObjects != null && lstObjects.Count() > 0)
				AddRange(lstObjects);
		}


		public void Fill(string strProf)
		{
			ObjectProfile oProf;
			// A null, empty or uninstalled profile name falls back to the active profile.
			if (strProf != null && strProf != "" && ObjectProfiles.Exists(strProf))
				oProf = ObjectProfiles.Installed[strProf];
			else
				oProf = ObjectProfiles.ActiveProfile;
			Fill(oProf);
		}


		public void Fill(ObjectProfile oProf)
		{
			ObjectManager.Query(this, oProf);
		}


		public string GetCategory(string strPartOfCode)
		{
			string strCodeLevel = null;
			if (Queryable)
			{
				// Takes the first code similar to the given part, or else the first code of the
				// whole list; the result is null only when the list is empty.
				strCodeLevel = GetFirst(strPartOfCode);
				if (strCodeLevel == null) strCodeLevel = GetFirst();
			}
			return strCodeLevel;
		}


		public string GetFirst()
		{
			if (Queryable)
				return this.AsList(false).First().TrimEnd();
			else
				return null;
		}


		public string GetFirst(string strPartOfCode)
		{
			List<string> lstCodeLevel;
			if (strPartOfCode != null && strPartOfCode != "" && (lstCodeLevel = GetSimilar(strPartOfCode).AsList(false)).Count > 0)
				return lstCodeLevel.First().TrimEnd();
			else
				return null;
		}


		public ScDbObjs GetItems(string strParent)
		{
			ScDbObjs list = new ScDbObjs();

			// The parent match ignores case; a null parent on either side never matches.
			if (Queryable) list.AddRange(this.Cast<ScDbObj>().Where(oObj => IsEqual(oObj.Parent, strParent)));
			return list;
		}


		public string GetNext(string strPartOfCode)
		{
			string nextCode = null;
			if (!string.IsNullOrEmpty(strPartOfCode))
			{
				string strLevel   = GetCategory(strPartOfCode);
				// Example: part "1200" with category "1201" gives strUseCode "12" and p = 2. The
				// candidates are then "1201", "1202" and so on, and the first one not in the list
				// is returned.
				string strUseCode = strPartOfCode.TrimEnd(new char[] { '0' });

				// GetCategory returns null on an empty list; the given part then sets the length.
				int p = (strLevel ?? strPartOfCode).Length - strUseCode.Length;
				int i = 1;

				do
				{
					// When the category is no longer than the trimmed part (p <= 0), the counter
					// is appended without padding.
					if (p > 0)
						nextCode = strUseCode + i.ToString().PadLeft(p, '0');
					else
						nextCode = strUseCode + i.ToString();
					i++;
				} while (Contains(nextCode));
			}
			return nextCode;
		}


		public string GetLast()
		{
			if (Queryable)
			{
				return this.AsList(false).Last().TrimEnd();
			}
			return null;
		}


		public string GetLast(string strPartOfCode)
		{
			List<string> lstCodeLevel;
			if (strPartOfCode != null && strPartOfCode != "" && (lstCodeLevel = GetSimilar(strPartOfCode).AsList(false)).Count > 0)
				return lstCodeLevel.Last().TrimEnd();
			else
				return null;
		}


		public ScDbObjs GetSimilar(string strPartOfCode)
		{
			ScDbObjs list = new ScDbObjs();

			if (strPartOfCode != null && strPartOfCode != "" && Queryable)
			{
				// Trailing zeros are dropped, so "1200" is searched as "12" and matches codes such
				// as "12", "1201" or "1".
				strPartOfCode = strPartOfCode.TrimEnd(new char[] { '0' });
				list.AddRange(this.Cast<ScDbObj>().Where(oObj => IsSimilar(oObj.Code, strPartOfCode)));
				list.Sort(SortItem);
			}
			return list;
		}


		private static bool IsEqual(string strA, string strB)
		{
			if (strA != null && strB != null)
				return strA.ToUpper() == strB.ToUpper();
			return false;
		}


		private static bool IsSimilar(string strA, string strB)
		{
			if (strA != null && strB != null)
			{
				int l;
				if (strA.Length < strB.Length)
					l = strA.Length;
				else
					l = strB.Length;
				// Compares only the shorter length, so the result is true when either string is a
				// prefix of the other, ignoring case; an empty string matches everything.
				return strA.ToUpper().Substring(0, l) == strB.ToUpper().Substring(0, l);
			}
			return false;
		}


		/// <summary>
		/// Orders entries with string.CompareTo on Code, so codes must not be null.
		/// </summary>
		private static int SortItem(ScDbObj oA, ScDbObj oB) { return oA.Code.CompareTo(oB.Code); }

	}
}
