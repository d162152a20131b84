using System.Xml.Linq;
using braraVia.AutoCAD;

namespace braraVia.SelraTix.XPlanGML
{
    internal partial class GMLWriter
    {
        /// <summary>
        /// Schreibt ein gml:Polygon aus der Außenkontur und den fertigen Inselringen (GetIsland).
        /// </summary>
        private void AddPolygon(PlineSegmentCollection outer, XElement[] islands)
        {
            Document.Root.Add(new XElement(gml + "Polygon", Coordsys, GmlId, GetComment(outer.Source), GetRing(outer, true), islands));
        }
    }
}
