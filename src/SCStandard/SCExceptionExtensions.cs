using System;

namespace SCStandard
{
    public static class SCExceptionExtensions
    {
        //Trägt den Fehler im SCError LOG ein (siehe SCStd.WriteSCErrorLog)
        public static void WriteSCErrorLog(this Exception ex, string InfoText)
        {
            SCStd.WriteSCErrorLog(ex, InfoText);
        }
    }
}
