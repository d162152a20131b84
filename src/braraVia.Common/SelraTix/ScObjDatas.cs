/*
 * A list of ScObjData that converts to DataRecords, one record per item in list order, through
 * each item's virtual AsRecord.
 */
using System.Collections.Generic;
using System.Linq;

namespace braraVia.SelraTix
{
	public class ScObjDatas: List<ScObjData>
	{
		#region Konstruktoren

		public ScObjDatas() { }

		public ScObjDatas(IEnumerable<ScObjData> lstData)
		{
			// lstData must not be null. It is enumerated once to count and again to add.
			if (lstData.Count() > 0) AddRange(lstData);
		}

		#endregion


		public braraVia.Common.DataRecords AsRecords()
		{
			braraVia.Common.DataRecords records = new braraVia.Common.DataRecords();
			if (this.Count > 0) records.AddRange(this.Select(oItem => oItem.AsRecord()));
			return records;
		}

	}
}
