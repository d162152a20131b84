using System.Collections.Generic;
using System.Linq;

namespace braraVia.SelraTix
{
	/// <summary>
	/// Codebook: every code once, with the number of times it was added in its counter.
	/// </summary>
	public class ScCodes : List<ScCode>
	{
		/// <summary>
		/// Adds the code, or raises the counter of the equal code already listed.
		/// </summary>
		public new void Add(ScCode oCode)
		{
			ScCode oListed = Find(item => item.Equals(oCode));
			if (oListed == null) base.Add(oCode);
			else oListed.Increase();
		}

		public bool Contains(string strProf, string strCode) { return this.Any(item => item.Prof == strProf && item.Code == strCode); }
	}
}
