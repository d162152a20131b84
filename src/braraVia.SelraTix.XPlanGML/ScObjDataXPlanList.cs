/*
 * Keeps a list of ScObjDataXPlan entries keyed by the triple of Prof, Code and plan type, and
 * hands out one entry per triple: GetOrCreate looks the triple up through Contains and the indexer
 * and appends a new entry only when none matches.
 */
using System.Collections.Generic;
using System.Linq;

using braraVia.SelraTix.XPlanGML;

namespace braraVia.SelraTix.XPlanGML
{
	internal class ScObjDataXPlanList
	{ 
		List<ScObjDataXPlan> items;
		
		public IEnumerable<ScObjDataXPlan> Items {
			get {
				return items;
			}
		}
		
		/// <summary>
        /// Konstruktor.
        /// </summary>
		public ScObjDataXPlanList()
		{
			this.items = new List<ScObjDataXPlan>();
		}
		
		/// <summary>
		/// Returns the first entry whose Prof, Code and Plan all equal the arguments, or null when
		/// none does.
		/// </summary>
		public ScObjDataXPlan this [string prof, string code, PlanType plan] {
			get {
                return items.FirstOrDefault(x => x.ScData.Prof == prof && x.ScData.Code == code && x.Plan == plan);
			}
		}
		
		public void Clear()
		{
			items.Clear();
		}
		
		public bool Contains(string prof, string code, PlanType plan)
		{
            return (items.Count > 0) && items.Any(x => x.ScData.Prof == prof && x.ScData.Code == code && x.Plan == plan);
		}
		
		public bool Contains(ScCode scobj, PlanType plan)
		{
			return Contains(scobj.Prof, scobj.Code, plan);
		}
		
		/// <summary>
		/// Entries added only through this method stay unique per triple.
		/// </summary>
		public ScObjDataXPlan GetOrCreate(string prof, string code, PlanType plan)
		{
            if (Contains(prof, code, plan))
                return this[prof, code, plan];
            else
            {
                ScObjDataXPlan newitem = new ScObjDataXPlan(prof, code, plan);
                items.Add(newitem);
                return newitem;
            }
		}
	}
}
