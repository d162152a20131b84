/*
 * Defines the shared vocabularies for XPlanGML features: plan kinds, attribute cardinalities,
 * attribute value types, geometry kinds and text kinds. Several of these enums give extra names to
 * existing values, so differently spelled inputs land on the same member.
 */
namespace braraVia.SelraTix.XPlanGML
{
    public enum PlanType
    {
        None,
        FPlan,
        BPlan,
        LPlan,
        RPlan,
        SoPlan,
        PlanaufstellungKompakt,
        /// <summary>
        /// Undefined, UNDEFINED and Unknown all equal None, which is zero, so an unset PlanType
        /// field already reads as None.
        /// </summary>
        Undefined = None,
        UNDEFINED = None,
        Unknown = None
    }

    /// <summary>
    /// XmlSerializer writes and reads the XmlEnum strings, so MaximalOne appears in XML as "0..1"
    /// and "1..*" is read back as AtLeastOne.
    /// </summary>
    public enum CardinalityType
    {
        [System.Xml.Serialization.XmlEnum("unknown")]
        Unknown,
        [System.Xml.Serialization.XmlEnum("0..1")]
        MaximalOne,
        [System.Xml.Serialization.XmlEnum("1")]
        ExactlyOne,
        [System.Xml.Serialization.XmlEnum("0..*")]
        Arbitrarily,
        [System.Xml.Serialization.XmlEnum("1..*")]
        AtLeastOne
    }

    public enum XFeatureAttributeType
    {
        None,
        Integer,
        Double,
        Angle,
        String,
        Domain,
        Geometry,
        Boolean,
        Date,
        Reference,
        URL,
        Feature,
        Area,
        Length,
        Volume,
        Percentage,
        Duration,
        Unit,
        Measure
    }

    public enum GeometryType
    {
        UnknownOrFolder,
        Polygon,
        LineString,
        Point,
        VariableGeometry,
        /// <summary>
        /// None and Undefined equal UnknownOrFolder, so zero stands for unknown geometry and
        /// folders alike; the other aliases map common spellings onto the three concrete shapes.
        /// </summary>
        None = UnknownOrFolder,
        Undefined = UnknownOrFolder,
        Surface = Polygon,
        Line = LineString,
        Polyline = LineString,
        PointGeom = Point
    }

    public enum XTextType
    {
        Text,
        Justification,
        SymbolText,
        /// <summary>
        /// The German section names fall into two groups: Abschnitt and Textabschnitte become Text,
        /// and the other five become Justification.
        /// </summary>
        Abschnitt = Text,
        Textabschnitte = Text,
        SO_Inhalt = Justification,
        PlanRecht = Justification,
        Begruendung = Justification,
        Begruendungsabschnitte = Justification,
        XPlan_Begruendungstext = Justification
    }
}
