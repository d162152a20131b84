/*
 * Holds exchange entries and strips duplicated entries from them before they are written to the
 * export or import table. Each method groups entries by a key joined with underscores, splits the
 * key of each group with more than one member back into parts, and removes every entry matching
 * those parts, so no member of a duplicated group stays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using braraVia.Common;

namespace braraVia.SelraTix.XPlanGML
{
    public class XExchanges : List<XExchange>
    {
        public void RemoveDoublesForExportTable()
        {
            var doubles = this.GroupBy(info => info.Case.Id +"_"+ info.Code.Prof +"_"+ info.Code.Code +"_"+ (string.IsNullOrEmpty(info.Text) ? "":info.Text))
                              .Where(group => group.Count() > 1)
                              .Select(group => group.Key.Split('_')).ToList();

            if (doubles.Count > 0)
            {
                foreach (var match in doubles)
                {
                    RemoveAll(e => (match[0] == e.Case.Id.ToString())
                                    && (match[1] == e.Code.Prof) && (match[2] == e.Code.Code)
                                    && ((match.Length == 2 || string.IsNullOrEmpty(match[3])) && string.IsNullOrEmpty(e.Text)
                                        || (match.Length == 3 || !string.IsNullOrEmpty(match[3])) && !string.IsNullOrEmpty(e.Text)));
                }
            }
        }

        public void RemoveDoublesForImportTable()
        {
            // Here the key is the import schema ID and the case ID, e.g. "2_15", parsed back to
            // the integers 2 and 15.
            var doubles = this.GroupBy(info => info.ImportSchema.Id +"_"+ info.Case.Id)
                              .Where(group => group.Count() > 1)
                              .Select(group => group.Key.Split('_').Select(p => int.Parse(p)).ToArray()).ToList();

            if (doubles.Count > 0)
            {
                foreach (var match in doubles)
                {
                    RemoveAll(e => (match[0] == e.ImportSchema.Id) && (match[1] == e.Case.Id));
                }
            }
        }
    }
}
