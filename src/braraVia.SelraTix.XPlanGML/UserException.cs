namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Fehler, dessen Meldung sich an den Anwender richtet (z. B. eine unpassende Auswahl für GMLWriter).
    /// </summary>
    public class UserException : System.Exception
    {
        public UserException(string message) : base(message) { }
    }
}
