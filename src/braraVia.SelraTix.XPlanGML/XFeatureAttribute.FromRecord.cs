using braraVia.Common;

namespace braraVia.SelraTix.XPlanGML
{
    public partial class XFeatureAttribute
    {
        /// <summary>
        /// An attribute of the feature class from a row of DEF_ATTNAME, with the columns that
        /// AsRecord writes (ID, ATT_NAME, ATT_DESC, ATT_SBN, ATT_CARD, ATT_ISSONDER, ATT_ISIDENT,
        /// ATT_ISREL, ATT_POS, REFOBJ_ID, REFOBJ_NAME, ATT_TYPE, ATT_LIST).
        /// </summary>
        public XFeatureAttribute(XFeature obj, DataRecord rec)
            : this(rec.GetInt("ID"), rec.GetString("ATT_NAME"), rec.GetString("ATT_DESC"), rec.GetString("ATT_SBN"),
                  rec.GetInt("ATT_CARD").ToCardinality(), rec.GetBoolean("ATT_ISSONDER"), rec.GetBoolean("ATT_ISIDENT"),
                  rec.GetBoolean("ATT_ISREL"), rec.GetInt("ATT_POS"), rec.GetInt("REFOBJ_ID"), rec.GetString("REFOBJ_NAME"),
                  rec.GetInt("ATT_TYPE").ToAttributeType(), obj, rec.IsNull("ATT_LIST") ? (int?)null : rec.GetInt("ATT_LIST"))
        {
        }
    }
}
