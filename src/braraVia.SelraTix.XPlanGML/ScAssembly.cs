/*
 * Writes and removes a per-user registry entry for the given assembly under AcadApp.AcadKey's
 * Applications key, holding its description, file location and loader flags.
 */
using Microsoft.Win32;

using braraVia.AutoCAD;

using System;
using System.Reflection;

namespace braraVia;

internal class ScAssembly
{
	public static void DllRegister(Assembly oAssembly)
	{
		// The assembly must carry an AssemblyDescriptionAttribute, or reading Description below
		// throws.
		AssemblyDescriptionAttribute _Description = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(oAssembly, typeof(AssemblyDescriptionAttribute));
		string strAppKey = AcadApp.AcadKey + @"\Applications\" + oAssembly.GetName().Name;
		string strDescription = _Description.Description;
		RegistryKey oRegUser = Registry.CurrentUser;

		// The key is opened writable so an existing entry's values are overwritten.
		RegistryKey oRegClassKey = oRegUser.OpenSubKey(strAppKey, true);

		if (oRegClassKey == null) oRegClassKey = oRegUser.CreateSubKey(strAppKey);
		oRegClassKey.SetValue("Description", strDescription, RegistryValueKind.String);
		oRegClassKey.SetValue("LOADER", oAssembly.Location);
		oRegClassKey.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
		oRegClassKey.SetValue("MANAGED", 1, RegistryValueKind.DWord);
		oRegClassKey.Close();
	}

	public static void DllUnRegister(Assembly oAssembly)
	{
		RegistryKey oRegUser = Registry.CurrentUser;
		string strAppKeyName = AcadApp.AcadKey;
		string strAppName = oAssembly.GetName().Name;

		RegistryKey oRegAppKey = oRegUser.OpenSubKey(strAppKeyName + @"\Applications\" + strAppName);

		if (oRegAppKey != null)
		{
			// This handle only proves the entry exists; deletion needs the parent opened writable.
			oRegAppKey.Close();
			RegistryKey oRegKey = oRegUser.OpenSubKey(strAppKeyName + @"\Applications", true);
			// Any deletion failure is ignored, so unregistering does not throw here.
			try { oRegKey.DeleteSubKey(strAppName); } catch { }
			oRegKey.Close();
		}
	}
}
