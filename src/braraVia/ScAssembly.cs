/*
 * Records an assembly in the current user's registry under AcadApp.AcadKey\Applications\<assembly
 * simple name>, storing its description and file location, and removes that same subkey again;
 * both methods build the path the same way.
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
            // The assembly must carry an AssemblyDescriptionAttribute, since the result is cast
            // and read below without a null check.
            Attribute attEntryPoint = Attribute.GetCustomAttribute(oAssembly, typeof(AssemblyDescriptionAttribute));
            // register the function assembly
            string sApp = AcadApp.AcadKey + "\\Applications\\" + oAssembly.GetName().Name; // app=keyname
            string sDescription = ((AssemblyDescriptionAttribute)attEntryPoint).Description; // description of assembly
            RegistryKey rootKey = Registry.CurrentUser;
            RegistryKey key = rootKey.OpenSubKey(sApp, true);
            // Reusing an existing key means registering again overwrites the values in place
            // rather than failing.
            if (key == null)
                key = rootKey.CreateSubKey(sApp);
            key.SetValue(@"Description", sDescription, RegistryValueKind.String);
            key.SetValue(@"LOADER", oAssembly.Location, RegistryValueKind.String);
            key.SetValue(@"LOADCTRLS", 2, RegistryValueKind.DWord);
            key.SetValue(@"MANAGED", 1, RegistryValueKind.DWord);
            key.Close();
        }

        public static void DllUnRegister(Assembly oAssembly)
        {
            // finds the assembly and remove it from client system
            RegistryKey rootKey = Registry.CurrentUser;
            string sAcadKey = AcadApp.AcadKey;
            string sAppName = oAssembly.GetName().Name;
            // Opened read-only only to test whether the entry exists.
            RegistryKey key = rootKey.OpenSubKey(sAcadKey + "\\Applications\\" + sAppName);
            if (key != null)
            {
                key.Close();
                // DeleteSubKey acts on a child, so the parent Applications key is opened writable.
                key = rootKey.OpenSubKey(sAcadKey + "\\Applications", true);
                try
                {
                    // Any failure here, such as the entry having subkeys, is swallowed, so
                    // unregistering never throws from this call.
                    key.DeleteSubKey(sAppName);
                }
                catch
                {
                }
                key.Close();
            }
        }
    }
}
