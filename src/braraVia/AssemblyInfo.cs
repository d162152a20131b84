using System.Reflection;

// ScDllRegister writes the description into the host's auto-load entry of the plug-in.
[assembly: AssemblyDescription("SelraTix-Funktionsbibliothek")]
