using System.Collections.Generic;

namespace braraVia.Common
{
    /// <summary>
    /// A list of data records, e.g. the rows of a query.
    /// </summary>
    public class DataRecords : List<DataRecord>
    {
        /// <summary>
        /// Adds a record of the fields with the value at the same position.
        /// </summary>
        public void Add(string[] keys, object[] values)
        {
            Add(new DataRecord(keys, values));
        }
    }
}
