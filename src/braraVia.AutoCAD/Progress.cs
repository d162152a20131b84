using Autodesk.AutoCAD.Runtime;
namespace braraVia.AutoCAD
{
	/// <summary>
	/// Statische Klasse zur Verwaltung des Fortschrittsbalkens.
	/// </summary>
	public static class Progress
	{
		private static ProgressMeter _PM;
		/// <summary>
		/// Ist ein Fortschrittsbalken aktiv?
		/// </summary>
		public static bool Active
		{
			get
			{
				return _PM!=null&&!_PM.IsDisposed;
			}
		}
		/// <summary>
		/// Startet den Prozess eines Fortschrittsbalkens.
		/// </summary>
		/// <param name="strPrompt">optionaler Textprompt neben dem Fortschrittsbalken (null oder string.Empty zum Verbergen).</param>
		/// <param name="intMax">Anzahl zu bearbeitender Einheiten (z.B. Anzahl von Schichten).</param>
		public static void Start(string strPrompt,int intMax)
		{
			// Reuses a meter that is still open, so a second Start resets the limit on the running
			// bar instead of opening another.
			if(!Progress.Active)
				_PM=new ProgressMeter();
			//Limitierung setzen
			_PM.SetLimit(intMax);
			//Starten
			if(strPrompt==null)
				_PM.Start();
			else
				_PM.Start(strPrompt);
		}
		/// <summary>
		/// Setzt den Zähler des Fortschrittsbalkens einen Schritt nach vorne.
		/// </summary>
		/// <returns>false, falls kein Fortschrittsbalken aktiv ist; true sonst.</returns>
		public static bool Continue()
		{
			bool active=Progress.Active;
			if(active)
				_PM.MeterProgress();
			return active;
		}
		/// <summary>
		/// Schließt das Fenster des Fortschrittsbalkens.
		/// </summary>
		public static void Stop()
		{
			if(Active)
			{
				// The field is cleared after disposal so Active reports false and a later Start
				// creates a fresh meter.
				_PM.Stop();
				_PM.Dispose();
				_PM=null;
			}
		}
	}
}
