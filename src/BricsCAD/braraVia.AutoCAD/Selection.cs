using System;
using System.Collections.Generic;
using Bricscad.EditorInput;
using braraVia.AutoCAD;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace braraVia.AutoCAD
{
    /// <summary>Helperclass für die Selektion von DWG-Objekten</summary>
    public static class Selection
    {
        /// <summary>Prüft aufgrund der Abmessungen der Zeichnung einen geeigneten Selektierbereich und selektiert an der angegeben Stelle</summary>
        /// <param name="ptPoint">angenommener Punkt im Modelraum für SelectCrossingWindow</param>
        /// <param name="oFilter">(optional) filter der oberirdischen Methode</param>
        /// <returns>SelektionsSet mit den Objekten im Punkt</returns>
        public static SelectionSet AtPoint(Point3d ptPoint, SelectionFilter oFilter = null)
        {
            // The search window grows from a thousandth to a hundredth of the view size.
            double dSize = View.CurrentSize();

            var ed = Docs.CurrentEd;

            // Backup SysVars
            object oldSnap = SysVar.Get("OSMODE");
            object oldPickStyle = SysVar.Get("PICKSTYLE");
            // Object snap and pick style are turned off so the crossing selection is not affected.
            // They are restored before returning.
            SysVar.Set("OSMODE", 0);
            SysVar.Set("PICKSTYLE", 0);

            double minSize = dSize / 1000.0;
            double maxSize = dSize / 100.0;

            PromptSelectionResult result = null;
            SelectionSet ss = null;

            while (minSize <= maxSize)
            {
                // A square window centred on the point, minSize wide, at the point's Z.
                var wpoint1 = new Point3d(ptPoint.X - minSize * 0.5, ptPoint.Y - minSize * 0.5, ptPoint.Z);
                var wpoint2 = new Point3d(ptPoint.X + minSize * 0.5, ptPoint.Y + minSize * 0.5, ptPoint.Z);

                try
                {
                    if (oFilter != null)
                        result = ed.SelectCrossingWindow(wpoint1, wpoint2, oFilter);
                    else
                        result = ed.SelectCrossingWindow(wpoint1, wpoint2);

                    if (result != null && result.Status == PromptStatus.OK)
                        ss = result.Value;
                }
                catch(Teigha.Runtime.Exception ex)
                {
                    string strError = ex.Message;
                    ss = null;
                    break;
                }

                if (ss != null)
                {
                    break;
                }

                // Grows the window by 1.75 each time. Example: with a view size of 1000, the sizes
                // are 1, 1.75, 3.06, 5.36, 9.38, and the search then stops because 16.4 is over
                // 10.
                minSize *= 1.75;
            }

            SysVar.Set("OSMODE", oldSnap);
            SysVar.Set("PICKSTYLE", oldPickStyle);

            return ss;
        }

        /// <summary>Selektiert alle DW-Objekte innerhalb eines von Punkten definierten Pollygons mittels Filter</summary>
        /// <param name="oFilter">Filter der zutreffen soll</param>
        /// <param name="lPoints">Polygon in welchem die DW-Objekte selektoert werden sollen</param>
        /// <returns>Liste mit den ObjectIds welche unter diese Kriterien zutreffen</returns>
        public static IEnumerable<ObjectId> WindowByFilter(this Point3dCollection points, SelectionFilter filter)
        {
            // Fewer than three points cannot form a polygon, so an empty array is returned.
            if (points == null || points.Count < 3)
                return new ObjectId[0];

            try
            {
                var psr = Docs.CurrentEd.SelectWindowPolygon(points, filter);

                // Cancelled, empty or failed selections all give an empty array, never null.
                if (psr.Status == PromptStatus.OK && psr.Value.Count > 0)
                    return psr.Value.GetObjectIds();
            }
            catch
            {
            }

            return new ObjectId[0];
        }
    }
}
