using System;
using System.IO;

namespace braraVia.SelraTix
{
	/// <summary>
	/// Log of errors (SCError.LOG) and of the called Lisp functions (SCLisp.LOG) in the database
	/// folder of the product.
	/// </summary>
	/// <remarks>
	/// Whether database queries and Lisp calls are logged is stored in the registry key Protocol of
	/// the product. The Lisp log follows the value read at start, so a change works after a
	/// restart.
	/// </remarks>
	public static class ScError
	{
		private static readonly bool _LispLog = LispActive;

		/// <summary>
		/// Is the protocol of database queries switched on?
		/// </summary>
		public static bool DbActive { get { return IsActive("DbProtocol"); } }

		/// <summary>
		/// Is the protocol of Lisp calls switched on?
		/// </summary>
		public static bool LispActive { get { return IsActive("LispProtocol"); } }

		public static void ActivateDb(bool bActive) { ScProduct.ScSubKeyValueSet("Protocol", "DbProtocol", bActive ? 1 : 0); }

		public static void ActivateLisp(bool bActive) { ScProduct.ScSubKeyValueSet("Protocol", "LispProtocol", bActive ? 1 : 0); }

		/// <summary>
		/// Appends an error to SCError.LOG: time, user, the method, the kind (e.g. "Meldung",
		/// "Fehler") and the message.
		/// </summary>
		public static void Add(string strMethod, string strMessage, string strType)
		{
			Write("SCError.LOG", strType + " in " + strMethod + ": " + strMessage);
		}

		/// <summary>
		/// Appends a Lisp call with its arguments to SCLisp.LOG, if that protocol was on at start.
		/// </summary>
		public static void AddLisp(string strLisp, string strArgs)
		{
			if (_LispLog) Write("SCLisp.LOG", "(" + strLisp + " " + strArgs + ")");
		}

		private static bool IsActive(string strName)
		{
			object value = ScProduct.ScSubKeyValueGet("Protocol", strName);
			return value != null && value.ToString() == "1";
		}

		// A log that cannot be written (no data directory, no rights) must not break the caller.
		private static void Write(string strFile, string strLine)
		{
			try
			{
				string dir = ScProduct.ScProductDb;
				if (dir.Length == 0 || !Directory.Exists(dir)) return;
				File.AppendAllText(Path.Combine(dir, strFile), DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + " " + ScProduct.ScUserName + " " + strLine + Environment.NewLine);
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
		}
	}
}
