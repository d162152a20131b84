using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Bögen, die einen ganzen Kreis beschreiben (GMLWriter).
    /// </summary>
    internal static class ArcExtension
    {
        /// <summary>
        /// Der Bogen schließt sich: Start- und Endpunkt fallen zusammen.
        /// </summary>
        public static bool IsCircle(this Arc arc) => arc.StartPoint.IsEqualTo(arc.EndPoint);

        /// <summary>
        /// Der Kreis, den der Bogen beschreibt.
        /// </summary>
        public static Circle ToCircle(this Arc arc) => new Circle(arc.Center, arc.Normal, arc.Radius);
    }
}
