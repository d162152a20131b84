using Autodesk.AutoCAD.Runtime;

namespace braraVia
{
	public partial class ScFunctions : IExtensionApplication
	{
		/// <summary>
		/// Logs an error of a Lisp function to SCError.LOG.
		/// </summary>
		private static void WriteLog(string strMessage)
		{
			braraVia.SelraTix.ScError.Add("ScFunctions", strMessage, "Fehler");
		}
	}
}
