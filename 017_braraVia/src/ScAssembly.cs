using System;
using System.Reflection;
using System.ComponentModel;

using Microsoft.Win32;

namespace braraVia
{
    /// <summary>
    /// Collection of methods to register and unregister AutoCAD applications
    /// </summary>
    internal class ScAssembly
    {
        /// <summary>
        /// Write to Windows Registry that our AutoCAD Application is stored here
        /// </summary>
        /// <param name="oAssembly"></param>
        public static void DllRegister(Assembly oAssembly)
        {
            // We get assembly description attribute  and store it to registry.
            // This text shows up in AutoCAD when user type NETLOAD
            Attribute xAssDescriptionAttribute;

            xAssDescriptionAttribute = Attribute.GetCustomAttribute(oAssembly, typeof(AssemblyDescriptionAttribute));

            // The key sits under the per-user CAD profile key, one subkey per assembly simple
            // name, so registering twice overwrites the same entry.
            string sKey = AutoCAD.AcadApp.AcadKey + @"\Applications\" + oAssembly.GetName().Name;
            // Throws if the assembly carries no AssemblyDescriptionAttribute, because the lookup
            // above then returns null.
            string sDescription = ((AssemblyDescriptionAttribute)xAssDescriptionAttribute).Description;

            RegistryKey oCurrentUser = Registry.CurrentUser;

            RegistryKey oCompiledApp = oCurrentUser.OpenSubKey(sKey, true);

            if (oCompiledApp == null)
            {
                oCompiledApp = oCurrentUser.CreateSubKey(sKey);
            }

            oCompiledApp.SetValue("Description",
                                    sDescription,
                                    RegistryValueKind.String);

            oCompiledApp.SetValue("LOADER",
                                    oAssembly.Location);

            // LOADCTRLS 0x02 asks the CAD program to load the add-in on demand rather than at
            // startup.
            oCompiledApp.SetValue("LOADCTRLS",
                                    0x02,
                                    RegistryValueKind.DWord);

            // MANAGED 1 marks the loader as a .NET assembly, not an ObjectARX module.
            oCompiledApp.SetValue("MANAGED",
                                    0x01,
                                    RegistryValueKind.DWord);

            oCompiledApp.Close();
        }

        /// <summary>
        /// Remove from Windows Registry that our AutoCAD Application is stored here
        /// </summary>
        /// <param name="oAssembly"></param>
        public static void DllUnRegister(Assembly oAssembly)
        {
            RegistryKey oCurrentUser = Registry.CurrentUser;

            string sMainKey = AutoCAD.AcadApp.AcadKey;
            string sKeyToDelete = oAssembly.GetName().Name;

            RegistryKey oApplication = oCurrentUser.OpenSubKey(sMainKey + @"\Applications\" + sKeyToDelete);

            if (oApplication != null)
            {
                // The first handle is read-only and only proves the entry exists; deletion needs
                // the writable parent key.
                oApplication.Close();

                oApplication = oCurrentUser.OpenSubKey(sMainKey + @"\Applications", true);

                try
                {
                    // Fails if the entry has child keys; any failure is swallowed so unregistering
                    // never throws here.
                    oApplication.DeleteSubKey(sKeyToDelete);
                }
                catch
                { }

                oApplication.Close();
            }
        }

    }
}
