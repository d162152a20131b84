// Namespaces that SCStd.OfficeModulesAndExport.cs imports; no type of them is used.
namespace HPGlobal { }
namespace SC.Resources { }
namespace SCMANAGER { }
