using System;
using System.IO;
using System.Reflection;

namespace braraVia.SelraTix.SQL
{
	internal static class ResourceHelper
	{
		/// <summary>
		/// Loads the embedded file "braraVia.SelraTix.SQL.&lt;name&gt;.sql" and replaces {0}, {1},
		/// ... with the text of the matching value; null values leave their placeholder.
		/// </summary>
		internal static string GetSQL(string name, params object[] values)
		{
			string result = null;
			// An unknown resource name gives a null stream, and the StreamReader then throws.
			using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("braraVia.SelraTix.SQL." + name + ".sql"))
			{
				using (TextReader reader = new StreamReader(s))
				{
					result = reader.ReadToEnd();
					reader.Close();
				}
				s.Close();
			}

			if (!String.IsNullOrEmpty(result) && values != null && values.Length > 0)
			{
				for (int i = 0; i < values.Length; i++)
				{
					if (values[i] != null)
						result = result.Replace("{" + i + "}", values[i].ToString());
				}
			}
			return result;
		}
	}
}
