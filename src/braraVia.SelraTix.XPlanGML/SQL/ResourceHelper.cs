/*
 * Builds the resource name as this namespace, a dot, the given name and ".sql", and returns that
 * resource text formatted with the given values.
 */
using System;
using braraVia.Resources;


namespace braraVia.SelraTix.XPlanGML.SQL
{
    static class ResourceHelper
    {
        #region Methoden

        internal static String GetSQL(String name, params Object[] values)
        {
            return braraVia.Resources.ResourceHelper.GetString(typeof(ResourceHelper).Namespace + @"." + name + ".sql", values);
        }

        #endregion
    }
}
