/*
 * Finds the system's default web browser and its icon. It reads the HTTP handler's ProgId from the
 * user's choice key and takes the program path from that class's open command. It then sets Bitmap
 * to the program's icon. Any failure leaves Bitmap null and puts the exception's message into
 * ErrorMessage, so callers check ErrorMessage after calling Determine.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.Win32;

namespace SCStandard
{
    // Ermittelt den Standardbrowser des Systems aus der Registry und dessen Symbol
    public static class DefaultSystemBrowser
    {
        public static Bitmap Bitmap { get; private set; }
        public static string ErrorMessage { get; private set; }

        public static void Determine()
        {
            // Both are reset so that a failed call does not keep the result of an earlier one.
            Bitmap = null; ErrorMessage = null;
            try
            {
                string ProgId = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice", "ProgId", null) as string;
                // Without a user choice the ProgId is null, and the open command of the plain http
                // class is used instead.
                string Command = Registry.GetValue(@"HKEY_CLASSES_ROOT\" + (ProgId ?? "http") + @"\shell\open\command", "", null) as string;
                if (string.IsNullOrEmpty(Command))
                    throw new Exception("Kein Standardbrowser registriert");
                // der Befehl beginnt mit dem Programmpfad, evtl. in Anführungszeichen
                string Path = Command.StartsWith("\"") ? Command.Substring(1, Command.IndexOf('"', 1) - 1) : Command.Split(' ')[0];
                if (!File.Exists(Path))
                    throw new FileNotFoundException("Standardbrowser nicht gefunden", Path);
                Bitmap = Icon.ExtractAssociatedIcon(Path).ToBitmap();
            }
            catch (Exception error)
            {
                ErrorMessage = error.Message;
            }
        }
    }
}
