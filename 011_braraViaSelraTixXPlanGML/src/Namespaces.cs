// Namespaces that 011's using lines name and that hold nothing the XPlanGML core calls.
namespace braraVia.IO { }
namespace braraVia.ODKR { }
namespace braraVia.XPlan.Schema { }
namespace braraVia.SelraTix.Common { }
namespace braraVia.SelraTix.Database { }
namespace braraVia.SelraTix.XPlanGML.GMLSF { }
namespace ScReferenceData { }
