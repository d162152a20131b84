// Namespaces that the using lines of 011, 019 and 023 name and that hold nothing their files call.
namespace braraVia.IO { }
namespace braraVia.ODKR { }
namespace braraVia.XPlan.Schema { }
namespace braraVia.SelraTix.XPlanGML.GMLSF { }
namespace ScReferenceData { }
namespace braraVia.Common.CommonMsg { }
namespace braraVia.Drawing { }
namespace braraVia.Util { }
