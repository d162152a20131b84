// Stand-in for the host's file-transmittal service (eTransmit, the TRANSMITTALLib interop of the AcETransmit
// type library): only the members SCManager.CAD calls. A drawing added is read as the host stand-in's drawing
// file (XML); its dependents are the files its objects name (any text value that names an existing file,
// absolute or beside the drawing), and dependent drawings are examined the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace TRANSMITTALLib
{
    public enum AddFileReturnVal { eFileAdded = 0, eFileNotAdded = 1 }

    public interface TransmittalOperation
    {
        AddFileReturnVal addDrawingFile(string fileName, out TransmittalFile file);
        TransmittalFilesGraph graphInterfacePtr();
    }

    /// <summary>The service's creatable class (CLSID of the transmittal operation).</summary>
    [Guid("A994CA23-17EB-4C43-8345-EDEE893F2186")]
    public class TransmittalOperationClass : TransmittalOperation
    {
        readonly TransmittalFilesGraph _graph = new TransmittalFilesGraph();

        public AddFileReturnVal addDrawingFile(string fileName, out TransmittalFile file)
        {
            file = null;
            if (!File.Exists(fileName)) return AddFileReturnVal.eFileNotAdded;
            try { XDocument.Load(fileName); } catch (Exception) { return AddFileReturnVal.eFileNotAdded; }
            file = _graph.Add(Path.GetFullPath(fileName));
            if (file == null) return AddFileReturnVal.eFileNotAdded;
            if (_graph.Root == null) _graph.Root = file;
            return AddFileReturnVal.eFileAdded;
        }

        public TransmittalFilesGraph graphInterfacePtr() => _graph;
    }

    /// <summary>The files of the transmittal and how they depend on each other.</summary>
    public class TransmittalFilesGraph
    {
        readonly Dictionary<string, TransmittalFile> _files = new Dictionary<string, TransmittalFile>(StringComparer.OrdinalIgnoreCase);
        internal TransmittalFile Root;

        public TransmittalFile getRoot() => Root;

        /// <summary>The file of that path; null when the graph holds it already (each file is listed once).</summary>
        internal TransmittalFile Add(string path)
        {
            if (_files.ContainsKey(path)) return null;
            return _files[path] = new TransmittalFile(this, path);
        }
    }

    public class TransmittalFile
    {
        readonly TransmittalFilesGraph _graph;
        List<TransmittalFile> _deps;

        internal TransmittalFile(TransmittalFilesGraph graph, string path) { _graph = graph; sourcePath = path; }

        public string sourcePath { get; }
        public int numberOfDependents => Dependents.Count;
        public TransmittalFile getDependent(int index) => Dependents[index];

        List<TransmittalFile> Dependents
        {
            get
            {
                if (_deps != null) return _deps;
                _deps = new List<TransmittalFile>();
                XDocument doc;
                try { doc = XDocument.Load(sourcePath); } catch (Exception) { return _deps; }
                string dir = Path.GetDirectoryName(sourcePath);
                foreach (string v in doc.Descendants().Where(e => !e.HasElements).Select(e => e.Value.Trim()).Distinct())
                {
                    if (v.Length < 3 || v.IndexOfAny(Path.GetInvalidPathChars()) >= 0) continue;
                    string p = Path.Combine(dir, v.Replace('\\', Path.DirectorySeparatorChar));
                    TransmittalFile dep = File.Exists(p) ? _graph.Add(Path.GetFullPath(p)) : null;
                    if (dep != null) _deps.Add(dep);
                }
                return _deps;
            }
        }
    }
}
