using System;

namespace braraVia.SelraTix.XPlanGML.Schema
{
  /// <summary>Eventargument des Schemareaderevents</summary>
  public class SchemaReaderEventArgs : EventArgs
  {
    /// <summary>Gets the Message.</summary>
    public string Message { get; private set; }

    /// <summary>Initialisiert eine Instanz der SchemaReaderEventArgs Klasse.</summary>
    /// <param name="message">Message</param>
    public SchemaReaderEventArgs(string message)
    {
      // Stored without checks, so null passes through; nothing else in the class sets it
      // afterwards.
      Message = message;
    }
  }
}
