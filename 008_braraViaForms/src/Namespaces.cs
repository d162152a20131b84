// Namespaces that the statistic files import; no type of them is used.
namespace braraVia.StObjects { }
namespace braraVia.Drawing { }
namespace braraVia.Plugin { }
namespace braraVia.Exceptions { }
namespace braraVia.SelraTix.DB { }
namespace braraVia.SelraTix.Layouts { }
namespace braraVia.AutoCAD.Windows { }
