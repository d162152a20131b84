/*
 * Registers and unregisters an assembly as an application under the current user's registry key
 * named by AcadApp.AcadKey. DllRegister writes a subkey named after the assembly holding its
 * description, location and load values; DllUnRegister deletes that subkey when it exists.
 */
using System;
using System.Reflection;
using braraVia.AutoCAD;
using Microsoft.Win32;



namespace braraVia
{
internal class ScAssembly
{
	public static void DllRegister(Assembly oAssembly)
	{
		Attribute attribute = Attribute.GetCustomAttribute(
			oAssembly,
			typeof(AssemblyDescriptionAttribute));

		string sRegKey = AcadApp.AcadKey + @"\Applications\" + oAssembly.GetName().Name;
		// The assembly must carry an AssemblyDescriptionAttribute, otherwise attribute is null and
		// reading Description throws.
		string sDescription = ((AssemblyDescriptionAttribute)attribute).Description;

		RegistryKey oHKCU = Registry.CurrentUser;

		// Opening writable and creating only when absent lets repeat registration overwrite the
		// values.
		RegistryKey oRegKey = oHKCU.OpenSubKey(sRegKey, true) ?? oHKCU.CreateSubKey(sRegKey);
		oRegKey.SetValue("Description", sDescription, RegistryValueKind.String);
		oRegKey.SetValue("LOADER", oAssembly.Location);
		oRegKey.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
		oRegKey.SetValue("MANAGED", 1, RegistryValueKind.DWord);

		oRegKey.Close();

	}

	public static void DllUnRegister(Assembly oAssembly)
	{
		RegistryKey oHKCU = Registry.CurrentUser;

		string sRegKey = AcadApp.AcadKey;
		string sAssemblyName = oAssembly.GetName().Name;

		RegistryKey oRegKey = oHKCU.OpenSubKey(sRegKey + @"\Applications\" + sAssemblyName);
		if (oRegKey != null)
		{
			oRegKey.Close();

			// Deleting a subkey needs write access on its parent, so the parent is reopened
			// writable.
			oRegKey = oHKCU.OpenSubKey(sRegKey + @"\Applications", true);

			// Any error from the delete is ignored.
			try { oRegKey.DeleteSubKey(sAssemblyName); } catch { }

			oRegKey.Close();
		}
	}

}

}
