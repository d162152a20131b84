using System;
using System.Collections.Generic;

namespace braraVia.Common
{
    /// <summary>
    /// A data record: field name -> value, e.g. one row of a table.
    /// </summary>
    public class DataRecord : Dictionary<string, object>
    {
        public DataRecord() { }

        /// <summary>
        /// Record of the fields with the value at the same position; missing values are null.
        /// </summary>
        public DataRecord(string[] keys, object[] values)
        {
            for (int i = 0; i < keys.Length; i++)
                Add(keys[i], values != null && i < values.Length ? values[i] : null);
        }

        /// <summary>
        /// True when the field is missing or holds null or DBNull.
        /// </summary>
        public bool IsNull(string key)
        {
            return !TryGetValue(key, out object value) || value == null || value is DBNull;
        }

        /// <summary>
        /// Field as text; "" when it is missing or null.
        /// </summary>
        public string GetString(string key)
        {
            return IsNull(key) ? "" : Convert.ToString(this[key]);
        }

        /// <summary>
        /// Field as integer; 0 when it is missing, null or not a number.
        /// </summary>
        public int GetInt(string key)
        {
            return IsNull(key) ? 0 : Convert.ToInt(this[key]);
        }

        /// <summary>
        /// Field as boolean: true for true, a number other than 0, "true", "T", "J" or "Y".
        /// </summary>
        public bool GetBoolean(string key)
        {
            if (IsNull(key)) return false;
            object value = this[key];
            if (value is bool b) return b;
            if (Convert.IsNumber(value)) return Convert.ToDouble(value) != 0;
            string s = value.ToString().Trim().ToUpper();
            return s == "TRUE" || s == "T" || s == "J" || s == "Y" || (s.Length > 0 && Convert.ToDouble(s) != 0);
        }
    }
}
