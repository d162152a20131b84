// Namespaces that the ScFunctions and statistic files import; no type of them is used.
namespace braraVia.ScMath { }
namespace braraVia.DB { }
namespace braraVia.DIB { }
namespace braraVia.ProjProject { }
namespace braraVia.SelraTix.Profiles { }
namespace braraVia.AutoCAD.Extensions { }
namespace braraVia.AutoCAD.Interfaces { }
namespace braraVia.AutoCAD.ObjectEditor { }
namespace braraVia.AutoCAD.ProjectExplorer { }
namespace Autodesk.AutoCAD.DatabaseServices.Filters { }
namespace braraVia.StObjects { }
namespace braraVia.Drawing { }
namespace braraVia.Plugin { }
namespace braraVia.Exceptions { }
namespace braraVia.SelraTix.DB { }
namespace braraVia.SelraTix.Layouts { }
namespace braraVia.AutoCAD.Windows { }
