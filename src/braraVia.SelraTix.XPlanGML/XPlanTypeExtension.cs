/*
 * Maps each XPlanType to the XPlanGML class names of its plan and its area and to a field-name
 * suffix; any value not listed in a switch yields null.
 */
using braraVia.SelraTix.XPlanGML;

namespace braraVia.SelraTix
{
    public static class XPlanTypeExtension
    {
        public static string GetPlanClassName(this XPlanType plantype)
        {
            switch (plantype)
            {
                case XPlanType.BPlan: return "BP_Plan";
                case XPlanType.FPlan: return "FP_Plan";
                case XPlanType.LPlan: return "LP_Plan";
                case XPlanType.RPlan: return "RP_Plan";
                // SPlan maps to the SO prefix, not SP.
                case XPlanType.SPlan: return "SO_Plan";
                case XPlanType.XPlan: return "XP_Plan";
            }
            return null;
        }

        public static string GetSectionClassName(this XPlanType plantype)
        {
            switch (plantype)
            {
                case XPlanType.BPlan: return "BP_Bereich";
                case XPlanType.FPlan: return "FP_Bereich";
                case XPlanType.LPlan: return "LP_Bereich";
                case XPlanType.RPlan: return "RP_Bereich";
                case XPlanType.SPlan: return "SO_Bereich";
                case XPlanType.XPlan: return "XP_Bereich";
            }
            return null;
        }

        /// <summary>
        /// BPlan gets no suffix; the other types get an underscore plus the first two letters of
        /// their plan class name, e.g. FPlan gives "_FP" and SPlan gives "_SO".
        /// </summary>
        public static string GetFieldExtension(this XPlanType plantype)
        {
            switch (plantype)
            {
                case XPlanType.BPlan: 
                    return string.Empty;
                case XPlanType.FPlan:
                case XPlanType.LPlan:
                case XPlanType.RPlan:
                case XPlanType.SPlan:
                case XPlanType.XPlan: 
                    // GetPlanClassName returns a name for each of these types, so Substring never
                    // sees null here.
                    return "_" + GetPlanClassName(plantype).Substring(0,2);
            }
            return null;
        }
    }
}
