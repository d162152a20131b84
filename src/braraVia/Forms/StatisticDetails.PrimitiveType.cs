/*
 * Applies the type text in strNewText to the geometry of each listed statistic object inside the
 * caller's transaction, advancing the progress bar per row and refreshing the row on success.
 */
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.Analyse;

namespace braraVia.Forms
{
    public partial class StatisticDetails : UserControl
    {
        /// <summary>
        /// Must be set before ChangePrimitiveType runs; it is passed unchanged to SetTypus.
        /// </summary>
        public string strNewText;

        public void ChangePrimitiveType(Transaction _tr)
        {
            foreach (ListViewItem item in this.oColl)
            {
                object oId;
                // Advances for every row, including rows that are skipped.
                this.ic.pgProgress.Value++;
                if (((oId = this.ic.GetObject(item)) != null) && this.ic.Current.Objects[(ObjectId)oId] is ScStatisticObj statisticObj)
                {
                    if (_tr.GetObject(statisticObj.Geometry.ObjectId, OpenMode.ForRead) is Entity entity)
                    {
                        if (statisticObj.Geometry.SetTypus(_tr, entity, this.strNewText))
                        {
                            // Column 5 is refreshed only when SetTypus reports a change.
                            item.SubItems[5].Text = statisticObj.Geometry.SpecialTypus;
                        }
                        entity.Dispose();
                    }
                }
            }
        }
    }
}
