using System;

namespace braraVia.SelraTix
{
	/// <summary>
	/// Code of a SelraTix object within its object profile, with a counter (e.g. how often it was
	/// found or read, or its level in a tree).
	/// </summary>
	public class ScCode : IComparable<ScCode>
	{
		/// <summary>
		/// Separates profile and code in <see cref="Comb"/>.
		/// </summary>
		public const char Separator = '#';

		public string Code { get; private set; }

		public string Prof { get; private set; }

		public int Count { get; set; } = 1;

		/// <summary>
		/// Profile and code in one string, e.g. "2#4601"; the key of an object across profiles.
		/// </summary>
		public string Comb { get { return GetComb(Prof, Code); } }

		/// <summary>
		/// Name of the profile, or its id when the profile is not installed.
		/// </summary>
		public string ProfName
		{
			get
			{
				ObjectProfile oProf = ObjectProfiles.Installed[Prof];
				return oProf == null ? Prof : oProf.Name;
			}
		}

		/// <summary>
		/// Reads a code, or a combined "profile#code"; a code alone belongs to the active profile.
		/// </summary>
		public ScCode(string strCode)
		{
			int pos = strCode == null ? -1 : strCode.IndexOf(Separator);
			if (pos < 0)
			{
				Prof = ObjectProfiles.ActiveProfileID;
				Code = strCode ?? "";
			}
			else
			{
				Prof = strCode.Substring(0, pos);
				Code = strCode.Substring(pos + 1);
			}
		}

		public ScCode(string strProf, string strCode)
		{
			Prof = strProf ?? "";
			Code = strCode ?? "";
		}

		public static string GetComb(string strProf, string strCode) { return strProf + Separator + strCode; }

		public void Increase() { Count++; }

		public int CompareTo(ScCode other) { return other == null ? 1 : string.CompareOrdinal(Comb, other.Comb); }

		/// <summary>
		/// Codes are equal when profile and code are; the counter does not count.
		/// </summary>
		public override bool Equals(object obj)
		{
			ScCode other = obj as ScCode;
			return other != null && other.Prof == Prof && other.Code == Code;
		}

		public override int GetHashCode() { return Comb.GetHashCode(); }

		public override string ToString() { return Comb; }
	}
}
