using System;
using ads = Bricscad.ApplicationServices;
using eds = Bricscad.EditorInput;
using gms = Bricscad.Geometry;
using Oda = Teigha;

namespace braraVia.AutoCAD
{
    /// <summary>
    /// Instanzierung von Dokumenten.
    /// </summary>
    public static class Docs
    {
        /// <summary>
        /// Anzahl Dokumente.
        /// </summary>
		public static int Count { get { return ads.Application.DocumentManager.Count; } }

        /// <summary>
        /// Aktuelle Zeichnungsdatenbank.
        /// </summary>
        public static Oda.DatabaseServices.Database CurrentDb { get { return Oda.DatabaseServices.HostApplicationServices.WorkingDatabase; } }

        /// <summary>
        /// Aktuelles Zeichnungsdokument.
        /// </summary>
        public static ads.Document CurrentDoc { get { return ads.Application.DocumentManager.MdiActiveDocument; } }

        /// <summary>
        /// Pfad zur aktuellen Zeichnung (mit Slash am Ende).
        /// </summary>
        public static string CurrentDocDir
        {
            get
            {
                string strDocDir = System.IO.Path.GetDirectoryName(CurrentDoc.Name);
                // An unsaved or bare document name has no directory, so the DWGPREFIX system
                // variable is used instead.
                if (strDocDir == "")
                    strDocDir = ads.Application.GetSystemVariable("DWGPREFIX").ToString();

                // Guarantees exactly one trailing backslash; an empty string here would throw in
                // Substring.
                if (strDocDir.Substring(strDocDir.Length - 1) != @"\")
                    strDocDir += @"\";
                return strDocDir;
            }
        }

        /// <summary>
        /// Editorfenster.
        /// </summary>
        public static eds.Editor CurrentEd { get { return CurrentDoc.Editor; } }

        /// <summary>
        /// Pfad- und Dateiname.
        /// </summary>
        public static string CurrentFile { get { return FullName(CurrentDoc.Name); } }

        /// <summary>
        /// Analog DocManager.CurrentDocument.LockDocument.
        /// </summary>
        /// <param name="oDb"></param>
        /// <returns></returns>
        public static ads.DocumentLock Lock(Oda.DatabaseServices.Database oDb)
        {
            // The returned lock must be disposed by the caller to release the document.
            return Docs.Get(oDb).LockDocument();
        }

        /// <summary>
        /// Analog DocManager.
        /// </summary>
        public static bool IsLast { get { return Count == 1; } }

        /// <summary>
        /// Zugriff auf Document Manager.
        /// </summary>
        /// <param name="oDb"></param>
        /// <returns></returns>
        public static ads.Document Get(Oda.DatabaseServices.Database oDb)
        {
            // Resolves through the GetDocument extension below, which scans all open documents.
            return ads.Application.DocumentManager.GetDocument(oDb);
        }

        /// <summary>
        /// Zugriff auf Document Manager.
        /// </summary>
        /// <param name="oDb"></param>
        /// <returns></returns>
        public static ads.Document Get(Oda.DatabaseServices.ObjectId nObj)
        {
            if (nObj != Oda.DatabaseServices.ObjectId.Null)
            {
                Oda.DatabaseServices.Database oDb;
                if ((oDb = nObj.Database) != null)
                    return Get(nObj.Database);
            }
            return null;
        }

        /// <summary>
        /// Zugriff auf Document Manager.
        /// </summary>
        /// <param name="oDb"></param>
        /// <returns></returns>
        public static ads.Document Get(Oda.DatabaseServices.DBObject oObj)
        {
            Oda.DatabaseServices.Database oDb;
            if (oObj != null && (oDb = oObj.Database) != null)
                return Get(oObj.Database);
            return null;
        }

        /// <summary>
        /// Zugriff auf Document Manager.
        /// </summary>
        /// <param name="oDb"></param>
        /// <returns></returns>
        public static ads.Document Get(int nHashCode)
        {
            ads.Document oDoc = null;
            System.Collections.IEnumerator Docs = ads.Application.DocumentManager.GetEnumerator();
            while (Docs.MoveNext())
            {
                // The loop keeps going after a match, so with equal hash codes the last matching
                // document wins.
                if (Docs.Current.GetHashCode() == nHashCode)
                    oDoc = (ads.Document)Docs.Current;
            }
            return oDoc;
        }

        /// <summary>
        /// Erweiterung der DocumentCollection des DocumentManagers.
        /// </summary>
        /// <param name="oDb"></param>
        /// <returns></returns>
        public static ads.Document GetDocument(this ads.DocumentCollection coll, Oda.DatabaseServices.Database oDb)
        {
            // Iterates the application's document manager, not the passed collection, so the
            // result is the same whatever collection is used.
            foreach (ads.Document oDoc in ads.Application.DocumentManager)
            {
                // Returns null when the database belongs to no open document, for example one read
                // from file in the background.
                if (oDoc.Database.Equals(oDb))
                    return oDoc;
            }
            return null;
        }

        /// <summary>
        /// Ergänzung des Pfad- und Dateinamens, falls kein Verzeichnis mit übergeben wird.
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string FullName(ads.Document oDoc)
        {
            return FullName(oDoc.Name);
        }

        /// <summary>
        /// Ergänzung des Pfad- und Dateinamens, falls kein Verzeichnis mit übergeben wird.
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string FullName(string strName)
        {
            // Only a bare file name gets DWGPREFIX prepended; a name with any directory is
            // returned unchanged. Example: "a.dwg" with prefix "C:\x" becomes "C:\x\a.dwg".
            if (System.IO.Path.GetDirectoryName(strName) == "")
            {
                string strDir = ads.Application.GetSystemVariable("DWGPREFIX").ToString();
                if (strDir.Substring(strDir.Length - 1) != @"\")
                    strDir += @"\";
                strName = strDir + strName;
            }
            return strName;
        }
    }
}
