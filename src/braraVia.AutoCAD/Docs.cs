/*
 * Static shortcuts to the AutoCAD document manager. They return the active document, its editor
 * and folder, and the working database, and find documents by database, object or hash code. They
 * also build full file paths from DWGPREFIX and lock a document.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System.Collections;
using System.IO;

namespace braraVia.AutoCAD
{
    public static class Docs
    {
        public static int Count {
            get {
                return Application.DocumentManager.Count;
            }
        }

        public static Database CurrentDb {
            get {
                // The working database can differ from CurrentDoc's database while another
                // database is set as working.
                return HostApplicationServices.WorkingDatabase;
            }
        }

        public static Document CurrentDoc {
            get {
                return Application.DocumentManager.MdiActiveDocument;
            }
        }

        public static string CurrentDocDir {
            get {
                // A drawing name without a folder falls back to DWGPREFIX. A trailing separator is
                // always added, e.g. "C:\Plans\A.dwg" gives "C:\Plans\".
                string result = Path.GetDirectoryName(CurrentDoc.Name);
                if (result == "")
                    result = Application.GetSystemVariable("DWGPREFIX").ToString();
                if (result.Substring(result.Length - 1) != Path.DirectorySeparatorChar.ToString())
                    result += Path.DirectorySeparatorChar;
                return result;
            }
        }

        public static Editor CurrentEd {
            get {
                return CurrentDoc.Editor;
            }
        }

        public static string CurrentFile {
            get {
                return FullName(CurrentDoc.Name);
            }
        }

        public static bool IsLast {
            get {
                // True when exactly one document is open.
                return Count == 1;
            }
        }

        public static Document Get(Database oDb)
        {
            return Application.DocumentManager.GetDocument(oDb);
        }

        public static Document Get(ObjectId nObj)
        {
            // A null id, or an id without a database, returns null.
            if (!nObj.IsNull)
            {
                Database oDb = nObj.Database;
                if (oDb != null)
                    return Get(nObj.Database);
            }
            return null;
        }

        public static Document Get(DBObject oObj)
        {
            if (oObj != null)
            {
                Database oDb = oObj.Database;
                if (oDb != null)
                    return Get(oObj.Database);
            }
            return null;
        }

        /// <summary>
        /// Scans every open document. If several match the hash code, the last one wins, and null
        /// is returned when none match.
        /// </summary>
        public static Document Get(int nHashCode)
        {
            Document result = null;
            IEnumerator enumerator = Application.DocumentManager.GetEnumerator();
            while (enumerator.MoveNext()) {
                if (((Document)enumerator.Current).GetHashCode() == nHashCode)
                    result = (Document)enumerator.Current;
            }
            return result;
        }

        public static string FullName(Document oDoc)
        {
            return FullName(oDoc.Name);
        }

        public static string FullName(string strName)
        {
            // A bare file name gets DWGPREFIX prepended, with a backslash added when missing.
            // Names that already hold a folder pass unchanged.
            if (Path.GetDirectoryName(strName) == "")
            {
                string strDir = Application.GetSystemVariable("DWGPREFIX").ToString();
                if (strDir.Substring(strDir.Length - 1) != "\\")
                    strDir += "\\";
                strName = strDir + strName;
            }
            return strName;
        }

        public static DocumentLock Lock(Database oDb)
        {
            // The returned lock must be disposed to release the document.
            return Get(oDb).LockDocument();
        }
    }
}
