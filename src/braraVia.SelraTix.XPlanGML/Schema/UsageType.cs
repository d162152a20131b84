/*
 * Lists the roles a schema element can play, from decoration to geometry.
 */
namespace braraVia.SelraTix.XPlanGML.Schema
{
	public enum UsageType
    {
        None,
        Decoration,
        Section,
        Plan,
        Attribut,
        Text,
        Feature,
        Raster,
        Geometry,
        Featurebase,
        /// <summary>
        /// Schedule takes Feature's value, so the two compare equal and a stored value cannot tell
        /// them apart.
        /// </summary>
        Schedule = Feature
    }
}
