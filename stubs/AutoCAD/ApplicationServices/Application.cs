// Stand-in for the AutoCAD host's application layer (Autodesk.AutoCAD.ApplicationServices and .Core):
// the application with its system variables, the document manager, documents and their locks.
// Part of the host stand-in in stubs/AutoCAD; the host's command line (Host/) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>The host application: its drawings and system variables.</summary>
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        /// <summary>
        /// A fixed version here, unlike AutoCAD, which reports the release that is running.
        /// </summary>
        public static Version Version => new Version(24, 3);

        /// <summary>Raised each time the host waits for input.</summary>
        public static event EventHandler Idle;
        internal static void OnIdle() => Idle?.Invoke(null, EventArgs.Empty);

        // The host's own variables with their defaults; the drawing's are computed from the active document.
        private static readonly Dictionary<string, object> _vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["ACADVER"] = "24.3s (LMS Tech)", ["PRODUCT"] = "AutoCAD", ["PLATFORM"] = Environment.OSVersion.ToString(),
            ["COLORTHEME"] = (short)0, ["OSMODE"] = (short)4133, ["SELECTIONEFFECTCOLOR"] = (short)0, ["LWDISPLAY"] = (short)0,
            ["MAKEUSREV"] = (short)0, ["CMDECHO"] = (short)1, ["FILEDIA"] = (short)1, ["CMDDIA"] = (short)1, ["PICKFIRST"] = (short)1,
            ["PICKADD"] = (short)2, ["ORTHOMODE"] = (short)0, ["SNAPMODE"] = (short)0, ["TILEMODE"] = (short)1, ["CVPORT"] = (short)2,
            ["CECOLOR"] = "BYLAYER", ["CELTYPE"] = "BYLAYER", ["CELWEIGHT"] = -1, ["TEXTSIZE"] = 2.5, ["LUNITS"] = (short)2,
            ["LUPREC"] = (short)4, ["AUPREC"] = (short)0, ["ANGBASE"] = 0.0, ["ANGDIR"] = (short)0, ["PDMODE"] = (short)0,
            ["PDSIZE"] = 0.0, ["PLINEWID"] = 0.0, ["ELEVATION"] = 0.0, ["THICKNESS"] = 0.0, ["LTSCALE"] = 1.0,
            ["MEASUREMENT"] = (short)1, ["ATTREQ"] = (short)1, ["ATTDIA"] = (short)0, ["EXPERT"] = (short)0,
            ["LOGINNAME"] = Environment.UserName, ["DATE"] = 0.0, ["CDATE"] = 0.0, ["SCREENSIZE"] = new Point2d(1600, 900),
            ["VIEWSIZE"] = 100.0, ["VIEWCTR"] = new Point3d(0, 0, 0), ["USERI1"] = (short)0, ["USERR1"] = 0.0, ["USERS1"] = "",
            ["PICKSTYLE"] = (short)1, ["LAYERDLGMODE"] = (short)1, ["DIASTAT"] = (short)1, ["CPROFILE"] = "<<Unnamed Profile>>",
        };

        public static object GetSystemVariable(string name)
        {
            Document doc = DocumentManager.MdiActiveDocument;
            switch ((name ?? "").ToUpperInvariant())
            {
                case "DWGNAME": return doc == null ? "" : Path.GetFileName(doc.Name);
                case "DWGPREFIX": return doc == null ? "" : Path.GetDirectoryName(Path.GetFullPath(doc.Name)) + Path.DirectorySeparatorChar;
                case "DWGTITLED": return (short)(doc != null && File.Exists(doc.Name) ? 1 : 0);
                case "CLAYER": return doc == null ? "0" : ((SymbolTableRecord)doc.Database.Clayer.GetObject(OpenMode.ForRead)).Name;
                case "INSUNITS": return (short)(doc?.Database.Insunits ?? 0);
                case "DATE":
                // CDATE gives the same value as DATE here, unlike AutoCAD, whose CDATE is the
                // calendar date and time as a YYYYMMDD.HHMMSS number.
                case "CDATE": return DateTime.Now.ToOADate() + 2415018.5;
                case "ACADPREFIX": return string.Join(";", HostApplicationServices.Current.SearchPaths);
            }
            lock (_vars)
                if (_vars.TryGetValue(name ?? "", out object v)) return v;
            throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput: unknown system variable " + name);
        }

        /// <summary>Sets a variable, converting the value to the variable's type; read-only or unknown names throw.</summary>
        public static void SetSystemVariable(string name, object value)
        {
            string key = (name ?? "").ToUpperInvariant();
            Document doc = DocumentManager.MdiActiveDocument;
            if (key == "CLAYER" && doc != null)
            {
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var lt = (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForRead);
                    if (!lt.Has(Convert.ToString(value))) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                    doc.Database.Clayer = lt[Convert.ToString(value)];
                    tr.Commit();
                }
                return;
            }
            if (key == "INSUNITS" && doc != null) { doc.Database.Insunits = (UnitsValue)Convert.ToInt32(value); return; }
            if (key == "ACADVER" || key == "PRODUCT" || key == "PLATFORM" || key == "LOGINNAME" || key.StartsWith("DWG") || key == "DATE" || key == "CDATE")
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput: " + name + " is read-only");
            lock (_vars)
            {
                if (!_vars.TryGetValue(key, out object old)) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput: unknown system variable " + name);
                try { _vars[key] = old is Point2d || old is Point3d ? value : Convert.ChangeType(value, old.GetType(), System.Globalization.CultureInfo.InvariantCulture); }
                catch (System.Exception) { throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput: " + value + " for " + name); }
            }
        }

        public static void ShowModelessWindow(System.Windows.Window window) => window.Show();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    using CoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

    /// <summary>The host application with its user interface: main window, status bar, dialogs.</summary>
    public static class Application
    {
        public static DocumentCollection DocumentManager => CoreApp.DocumentManager;
        public static object GetSystemVariable(string name) => CoreApp.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => CoreApp.SetSystemVariable(name, value);
        public static Version Version => CoreApp.Version;
        public static event EventHandler Idle { add { CoreApp.Idle += value; } remove { CoreApp.Idle -= value; } }
        public static object AcadApplication { get; } = new Interop.AcadApplication();

        private static Windows.Window _main;
        /// <summary>The host's main window, a form that owns the dialogs, shown as the host shows it.</summary>
        public static Windows.Window MainWindow => _main ?? (_main = new Windows.Window(new System.Windows.Forms.Form { Text = "AutoCAD", ShowInTaskbar = false, Visible = true }));
        public static Windows.StatusBar StatusBar { get; } = new Windows.StatusBar();

        /// <summary>Menus come from the loaded CUI files; the stand-in has none, so it says so.</summary>
        public static void ReloadAllMenus() => DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\nMenus reloaded.");
        /// <summary>
        /// Shows the form with no owner here, whereas AutoCAD makes its main window the owner of a
        /// modeless dialog.
        /// </summary>
        public static void ShowModelessDialog(System.Windows.Forms.Form form) => form.Show();
        /// <summary>Shows a modal dialog; script lines click its buttons (Host/CommandLine.cs).</summary>
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form form) => form.ShowDialog();
        public static void ShowModelessWindow(System.Windows.Window window) => CoreApp.ShowModelessWindow(window);
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);
    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
        public string GlobalCommandName { get; }
    }

    public delegate void DocumentBeginCloseEventHandler(object sender, DocumentBeginCloseEventArgs e);
    public class DocumentBeginCloseEventArgs : EventArgs
    {
        internal bool Vetoed;
        public void Veto() => Vetoed = true;
    }

    /// <summary>The open drawings; one of them is active.</summary>
    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _docs = new List<Document>();
        private Document _active;
        private int _untitled;

        public event DocumentCollectionEventHandler DocumentActivated;

        public int Count => _docs.Count;
        public Document MdiActiveDocument
        {
            get => _active;
            set
            {
                if (value == _active) return;
                if (value != null && !_docs.Contains(value)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                _active = value;
                HostApplicationServices.WorkingDatabase = value?.Database;
                if (value != null) DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }
        public Document CurrentDocument { get => MdiActiveDocument; set => MdiActiveDocument = value; }
        public IEnumerator GetEnumerator() => _docs.ToList().GetEnumerator();
        public Document GetDocument(Database db) => _docs.FirstOrDefault(d => d.Database == db);

        /// <summary>A new, untitled drawing, made active; as in the host, its name has no folder.</summary>
        public Document Add(string templateFileName)
        {
            var db = new Database(true, false);
            if (!string.IsNullOrEmpty(templateFileName) && File.Exists(templateFileName)) db.ReadDwgFile(templateFileName, FileShare.Read, true, "");
            return AddDocument(new Document(db, "Drawing" + (++_untitled) + ".dwg"));
        }

        /// <summary>Opens a drawing file written by the stand-in (Database.SaveAs) and makes it active.</summary>
        public Document Open(string fileName) => Open(fileName, false);
        public Document Open(string fileName, bool forReadOnly)
        {
            string full = Path.GetFullPath(fileName);
            Document open = _docs.FirstOrDefault(d => string.Equals(d.Name, full, StringComparison.OrdinalIgnoreCase));
            if (open != null) { MdiActiveDocument = open; return open; }
            if (!File.Exists(full)) throw new Runtime.Exception(ErrorStatus.InvalidFileName, "eFileNotFound: " + fileName);
            var db = new Database(false, false);
            db.ReadDwgFile(full, FileShare.Read, true, "");
            return AddDocument(new Document(db, full));
        }

        private Document AddDocument(Document doc)
        {
            _docs.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Close(Document doc)
        {
            if (!_docs.Contains(doc)) return;
            _docs.Remove(doc);
            if (_active == doc) { _active = null; MdiActiveDocument = _docs.LastOrDefault(); }
            doc.Database.Dispose();
        }
    }

    /// <summary>An open drawing: its database, editor, locks, Lisp symbols and command events.</summary>
    public class Document
    {
        private int _locks;
        private readonly Dictionary<string, object> _lispSymbols = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal Document(Database db, string name)
        {
            Database = db;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; internal set; }
        public bool IsActive => DocumentManager.MdiActiveDocument == this;
        internal int LockCount => _locks;
        private static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public event DocumentBeginCloseEventHandler BeginDocumentClose;
        public event CommandEventHandler CommandWillStart;
        internal void OnCommandWillStart(string name) => CommandWillStart?.Invoke(this, new CommandEventArgs(name));

        public DocumentLock LockDocument() => new DocumentLock(this);
        internal void Lock(int delta) => _locks += delta;

        /// <summary>Closes the drawing without saving, unless a BeginDocumentClose handler vetoes it.</summary>
        public void CloseAndDiscard()
        {
            var e = new DocumentBeginCloseEventArgs();
            BeginDocumentClose?.Invoke(this, e);
            if (!e.Vetoed) DocumentManager.Close(this);
        }

        /// <summary>Queues the text as typed input; the host runs it when the current command is done.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            if (activate) DocumentManager.MdiActiveDocument = this;
            Host.CommandLine.Queue(command, echoCommand);
        }

        public object GetLispSymbol(string name) => _lispSymbols.TryGetValue(name, out object v) ? v : null;
        public void SetLispSymbol(string name, object value) { if (value == null) _lispSymbols.Remove(name); else _lispSymbols[name] = value; }
    }

    /// <summary>Holds the document locked for writing until disposed.</summary>
    public class DocumentLock : IDisposable
    {
        private Document _doc;
        internal DocumentLock(Document doc) { _doc = doc; doc.Lock(1); }
        public void Dispose() { _doc?.Lock(-1); _doc = null; }
    }
}
