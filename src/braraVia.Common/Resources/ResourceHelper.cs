using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace braraVia.Resources
{
    /// <summary>
    /// Embedded text resources (e.g. SQL) of the calling assembly.
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// The text of the calling assembly's embedded resource with the full name, {0}, {1}, ...
        /// replaced by the text of the matching value (null values leave their placeholder);
        /// null when there is no such resource.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string name, params object[] values)
        {
            string result;
            using (Stream s = Assembly.GetCallingAssembly().GetManifestResourceStream(name))
            {
                if (s == null) return null;
                using (StreamReader reader = new StreamReader(s)) result = reader.ReadToEnd();
            }
            for (int i = 0; values != null && i < values.Length; i++)
                if (values[i] != null) result = result.Replace("{" + i + "}", values[i].ToString());
            return result;
        }
    }
}
