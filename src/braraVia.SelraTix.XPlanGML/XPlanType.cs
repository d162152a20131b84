/*
 * Lists the plan kinds, including SPlan and XPlan, as a type separate from PlanType.
 */
using braraVia.ODKR;
using braraVia.SelraTix.XPlanGML;
using braraVia.SelraTix.XPlanGML.Schema;
using System.Data.SQLite;
using System.Windows.Forms;

namespace braraVia.SelraTix
{
    public enum XPlanType
    {
        None,
        FPlan,
        BPlan,
        LPlan,
        RPlan,
        SPlan,
        XPlan,
    }
}
