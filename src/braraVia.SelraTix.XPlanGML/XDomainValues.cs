/*
 * Loads the values of one named code list from a schema version's SQLite database. Either
 * constructor looks up the missing half of ID and name in def_attlist, then ReadFromDatabase fills
 * the list by domain name, so an ID that has no name row yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using braraVia.ADO;
using braraVia.Common;
using braraVia.SelraTix.XPlanGML.SQL;
using Convert = System.Convert;

namespace braraVia.SelraTix.XPlanGML
{
    public class XDomainValues : List<XDomainValue>
    {
        public SchemaVersion Schema { get; private set; }

        public int DomainId { get; private set; }

        public string DomainName { get; private set; }

        /// <summary>
        /// Returns the first value equal to key, or the default struct (ID 0, null Value) when none
        /// matches, which callers can tell apart by its null Value.
        /// </summary>
        public XDomainValue this[string key]
        {
            get
            {
                if (this.Any(d => d.Value == key)) return this.First(d => d.Value == key);
                else return default(XDomainValue);
            }
        }

        public XDomainValues(SchemaVersion schema, string domainname)
        {
            this.Schema = schema;
            this.DomainName = domainname;

            string error;
            // Domaenen-Id holen:
            object value = SQLite.ExecuteScalar(schema.DatabaseFile, string.Format("select id from def_attlist where name='{0}'", (domainname ?? string.Empty).Replace("'", "''")), out error);
            if (value != null)
                DomainId = Convert.ToInt32(value);

            ReadFromDatabase();
        }

        public XDomainValues(SchemaVersion schema, int domainid)
        {
            this.Schema = schema;
            DomainId = domainid;

            string error;
            // Domaenen-Name holen:
            object value = SQLite.ExecuteScalar(schema.DatabaseFile, string.Format("select name from def_attlist where id={0}", domainid), out error);
            if (value != null)
                DomainName = value.ToString();

            ReadFromDatabase();
        }

        void ReadFromDatabase()
        {
            // Clearing first means a reload cannot leave duplicates behind.
            this.Clear();

            string error;
            DataRecords table = SQLite.SelectWithUpperKeys(Schema.DatabaseFile, SQL.ResourceHelper.GetSQL("GetDomainValues", DomainName), out error);
            if ((table != null) && (table.Count > 0))
            {
                foreach (var rec in table)
                    this.Add(new XDomainValue(Convert.ToInt32(rec["ID"]), rec["ATT_VALUE"].ToString(), rec["ATT_DESC"].ToString()));
            }
        }

        /// <summary>
        /// Descriptions and Values are lazy projections, so they reflect the list's content at the
        /// time they are enumerated.
        /// </summary>
        public IEnumerable<string> Descriptions
        {
            get
            {
                return this.Select(d => d.Description);
            }
        }

        public IEnumerable<string> Values
        {
            get
            {
                return this.Select(d => d.Value);
            }
        }
    }
}
