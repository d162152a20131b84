/*
 * Holds the attribute name/value pairs of one case and keeps their CaseId in line with an owning
 * XCase. Setting Parent copies the parent's current Id into every item. The Add overloads drop
 * entries whose name or value is null or empty. Items can also be read from a data reader, with
 * exact duplicates skipped.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Abbildung der Liste der besonderen Attribute eines Falls
    /// </summary>
    public class XCaseAttributes : List<XCaseAttribute>
    {
        private XCase parent = null;
        public XCase Parent
        {
            get { return parent; }
            // Attributes hold a copy of the id, so setting a parent rewrites their CaseId. A later
            // change of the parent's Id is not seen until UpdateCaseId runs again.
            set
            {
                parent = value;
                UpdateCaseId();
            }
        }

        public XCaseAttributes()
        {
        }

        public XCaseAttributes(XCase parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Columns are read by position: 0 is the case id, 1 the name and 2 the value. A row equal
        /// in all three to an earlier row is skipped, and this comparison is case-sensitive.
        /// </summary>
        public XCaseAttributes(SQLiteDataReader oReader)
        {
            while (oReader.Read())
            {
                int caseid = oReader.GetInt32(0);
                string name = oReader.GetString(1);
                string value = oReader.GetString(2);

                //Doppelte vermeiden!
                if (!this.Any(x => x.CaseId == caseid && x.Name == name && x.Value == value))
                    Add(caseid, name, value);
            }
        }

        public XCaseAttributes(IEnumerable<XCaseAttribute> items)
            : base(items)
        {
        }

        public void Add(string name, string value)
        {
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
            {
                // Without a parent, the attribute keeps CaseId 0, the int default.
                if (parent == null)
                    base.Add(new XCaseAttribute(name, value));
                else
                    base.Add(new XCaseAttribute(parent.Id, name, value));
            }
        }

        public void Add(int case_id, string name, string value)
        {
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
                base.Add(new XCaseAttribute(case_id, name, value));
        }

        public void AddRange(IEnumerable<XCaseAttribute> atts)
        {
            if (atts != null && atts.Count() > 0)
            {
                foreach (var att in atts)
                {
                    // Unlike the reader constructor, this check ignores case in the name but not
                    // in the value, and ignores CaseId. Items added here also skip the empty
                    // name/value filter of Add.
                    if (!this.Any(a => a.Name.ToUpper() == att.Name.ToUpper() && a.Value == att.Value))
                        base.Add(att);
                }
            }
        }

        /// <summary>
        /// Leerwerte aus der Liste entfernen
        /// </summary>
        public void RemoveEmptyValues()
        {
            this.RemoveAll(p => string.IsNullOrEmpty(p.Value));
        }

        /// <summary>
        /// CaseId in den Attributen aktualisieren;
        /// </summary>
        public void UpdateCaseId()
        {
            if (parent != null && Count > 0)
            {
                foreach (XCaseAttribute xatt in this)
                {
                    xatt.CaseId = parent.Id;
                }
            }
        }
    }
}
