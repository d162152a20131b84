/*
 * Loads the conversion cases of a schema version from its SQLite database and adds new ones. The
 * constructor reads the case attributes first, then the cases, and attaches to each case the
 * attributes with its ID; an optional condition case narrows both queries to the matching case
 * IDs. GetOrCreateCaseLike returns an equal case already in the list or writes a new one with its
 * attribute conditions to CONV_CASES and CONV_ATTRIBS and adds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using braraVia.ADO;
using braraVia.Common;
using braraVia.SelraTix.XPlanGML.SQL;

namespace braraVia.SelraTix.XPlanGML
{
    public class XCases : List<XCase>
    {
        public SchemaVersion Version { get; private set; }

        public XCases(SchemaVersion version, XCase condition = null)
        {
            this.Version = version;
            string error;
            XCaseAttributes atts = new XCaseAttributes();

            string ids = null;
            string sql = null;
            // The condition's feature ID, geometry type and attribute count pick the candidate
            // case IDs; when none come back the constructor returns early and the list stays
            // empty.
            if (condition != null)
            {
                // Fallzuordnungen von angegebener Fallbedingung und FOKO holen:
                sql = SQL.ResourceHelper.GetSQL("GetCasesForCase", condition.Feature.Id, (int)condition.GeometryType, condition.Attributes.Count);
                object[] values = ADO.SQLite.Values(version.DatabaseFile, sql, out error);
                if ((values == null) || (values.Length  == 0))
                    return;
                // The IDs are joined as a comma list, e.g. 3, 7 and 9 become "3,7,9", for the IN
                // clauses below.
                ids = string.Join(",", values);
            }

            // Fallattributszuordnungen für gegebene Fallzuordnungen holen:
            sql = SQL.ResourceHelper.GetSQL("GetCaseAtts");
            if (!string.IsNullOrEmpty(ids)) sql += " where CASE_ID in (" + ids + ")";
                
            DataRecords data = SQLite.SelectWithUpperKeys(version.DatabaseFile, sql, out error);
            foreach (var rec in data)
                atts.Add(rec.GetInt("CASE_ID"), rec.GetString("ATT_NAME"), rec.GetString("ATT_VALUE"));

            // Fallzuordnungen holen:
            sql = SQL.ResourceHelper.GetSQL("GetCases");
            if (!string.IsNullOrEmpty(ids)) sql += " where ID in (" + ids +")";
                
            data = SQLite.SelectWithUpperKeys(version.DatabaseFile, sql, out error);
            foreach (var rec in data)
            {
                int objid = rec.GetInt("OBJ_ID");
                XCase xcase = new XCase(rec.GetInt("ID"), rec.GetString("OBJ_DESC"), rec.GetInt("OBJ_TOPOL").ToGeometryType(),
                    version.GetFeatureById(objid), null);

                // Matching by CaseId ties each attribute row to its case regardless of the order
                // the rows come back in.
                var caseatts = atts.Where(a => a.CaseId == xcase.Id).ToArray();
                xcase.Attributes.AddRange(caseatts);

                this.Add(xcase);

                // Übernommene Attributwerte löschen, damit die Liste nicht für jeden Fall in voller Länge bearbeitet wird:
                foreach (var oneatt in caseatts)
                    atts.Remove(oneatt);
            }
        }

        public XCase GetOrCreateCaseLike(XCase newcase)
        {
            string error = null;
            // Candidates must share feature ID and geometry type; a candidate then matches only
            // with the same attribute count and every new attribute found with equal name and
            // value, so {A=1} matches {A=1} but not {A=1, B=2}.
            XCase[] cases = this.Where(c => (c.Feature.Id == newcase.Feature.Id) && (c.GeometryType == newcase.GeometryType)).ToArray();
            if (cases.Length > 0)
            {
                foreach(var scase in cases)
                {
                    // Finden des Falls mit der gleichen Anzahl von Attributen und den gleichen Attributen:
                    if ((scase.Attributes.Count == newcase.Attributes.Count) && 
                        newcase.Attributes.All(i => scase.Attributes.Any(c => (c.Name == i.Name) && (c.Value == i.Value))))
                        return scase;
                }
            }

            // Überprüfen, ob die benötigten Attributnamen im Fachmodell vorhanden sind:
            string[] attnames = newcase.Feature.Attributes.Select(a => a.Name.ToUpper()).ToArray();
            // Names are compared upper-cased against the feature's attributes; if any case
            // attribute is unknown to the feature, nothing is written and null is returned.
            if (newcase.Attributes.All(xca => attnames.Contains(xca.Name.ToUpper())))
            {
                DataRecord rec = new DataRecord();
                rec.Add("OBJ_ID", newcase.Feature.Id);
                rec.Add("OBJ_TOPOL", (int)newcase.GeometryType);
                rec.Add("OBJ_DESC", newcase.Name);
                // Optional columns are written only for positive IDs, so a zero leaves them out of
                // the record.
                if (newcase.PPOAttId > 0) rec.Add("OBJ_PPOATTID", newcase.PPOAttId);
                if (newcase.StyleSheetId > 0) rec.Add("OBJ_PPOSTYLE", newcase.StyleSheetId);
                if (newcase.GroupId > 0) rec.Add("PARENT_ID", newcase.GroupId);

                int caseid = SQLite.Insert(Version.DatabaseFile, "CONV_CASES", rec, ref error);
                // Only a positive ID from the insert counts as success; otherwise the method falls
                // through to return null.
                if (caseid > 0)
                {
                    // Wenn Fall ein oder mehrere Attribute enthält, ebenfalls Attributbedingungen in die Datenbank schreiben:
                    if (newcase.Attributes.Count > 0)
                    {
                        foreach (var att in newcase.Attributes)
                        {
                            // The record is reused for each attribute row, so it is cleared of the
                            // case columns first.
                            rec.Clear();
                            rec.Add("ATT_ID", newcase.Feature.Attributes[att.Name].Id);
                            rec.Add("CASE_ID", caseid); 
                            rec.Add("ATT_VALID", att.ValueId); 
                            rec.Add("ATT_VALUE", att.Value);

                            SQLite.Insert(Version.DatabaseFile, "CONV_ATTRIBS", rec, ref error);
                        }
                    }

                    // The new case takes the ID returned by the insert before it joins the list.
                    newcase.Id = caseid;
                    Add(newcase);
                    return newcase;
                }
            }
                
            return null;
        }
    }
}
