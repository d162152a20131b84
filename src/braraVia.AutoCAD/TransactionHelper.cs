using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Arbeit in einer Transaktion.
	/// </summary>
	public delegate void TransactionHandler(Transaction tr);

	/// <summary>
	/// Führt Arbeit in einer Transaktion aus, die danach bestätigt wird; eine Ausnahme bricht sie ab.
	/// </summary>
	public static class TransactionHelper
	{
		private static int _Started;

		/// <summary>
		/// true, solange eine hier gestartete Transaktion bestätigt wird.
		/// </summary>
		public static bool CommittingInProgress { get; private set; }

		/// <summary>
		/// true, solange eine hier gestartete Transaktion läuft.
		/// </summary>
		public static bool TransactionStarted => _Started > 0;

		/// <summary>
		/// Startet eine Transaktion in der aktuellen Zeichnung; der Aufrufer bestätigt und schließt sie.
		/// </summary>
		public static Transaction Create()
		{
			return Docs.CurrentDb.TransactionManager.StartTransaction();
		}

		public static void Run(TransactionHandler handler)
		{
			RunIn(Docs.CurrentDb, handler);
		}

		public static void RunIn(Database db, TransactionHandler handler)
		{
			_Started++;
			try
			{
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					handler(tr);
					CommittingInProgress = true;
					try { tr.Commit(); }
					finally { CommittingInProgress = false; }
				}
			}
			finally { _Started--; }
		}
	}
}
