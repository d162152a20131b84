// Stand-in for AutoCAD Map 3D's managed API (Autodesk.Gis.Map): the Map application, its drive aliases
// (kept for the session) and one project per drawing with the drawing set of attached drawings, kept
// in the drawing's named objects dictionary. Part of the Map 3D stand-in in stubs/Map3D.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Gis.Map.ObjectData;
using Autodesk.Gis.Map.Project;
using CoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.Gis.Map
{
    public static class HostMapApplicationServices
    {
        public static MapApplication Application { get; } = new MapApplication();
    }

    public class MapApplication
    {
        public Aliases Aliases { get; } = new Aliases();
        public ProjectCollection Projects { get; } = new ProjectCollection();

        /// <summary>The project of the active drawing.</summary>
        public ProjectModel ActiveProject
        {
            get
            {
                Database db = CoreApp.DocumentManager.MdiActiveDocument?.Database ?? HostApplicationServices.WorkingDatabase;
                ProjectModel p = Projects.FirstOrDefault(m => m.Database == db);
                if (p == null) Projects.Add(p = new ProjectModel(db));
                return p;
            }
        }
    }

    public class MapException : System.Exception
    {
        public MapException(string message) : base(message) { }
    }
}

namespace Autodesk.Gis.Map.Constants
{
    public enum DataType { UnknownType = 0, Integer = 1, Real = 2, Character = 3, Point = 4 }
    public enum OpenMode { OpenForRead = 0, OpenForWrite = 1 }
}

namespace Autodesk.Gis.Map.Project
{
    public class ProjectCollection : List<ProjectModel> { }

    public class ProjectModel
    {
        internal ProjectModel(Database db)
        {
            Database = db;
            DrawingSet = new DrawingSet(db);
            ODTables = new Tables(db);
        }
        public Database Database { get; }
        public DrawingSet DrawingSet { get; }
        public Tables ODTables { get; }
    }

    /// <summary>A drive alias: a name that stands for a folder in paths such as ALIAS:\file.dwg.</summary>
    public class DriveAlias
    {
        internal DriveAlias(string name, string value) { Name = name; Value = value; }
        public string Name { get; }
        public string Value { get; set; }
    }

    public class Aliases
    {
        private readonly List<DriveAlias> _aliases = new List<DriveAlias>();
        public int AliasesCount => _aliases.Count;
        public DriveAlias this[int index] => _aliases[index];

        public DriveAlias AddAlias(string name, string path)
        {
            if (_aliases.Any(a => a.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) throw new MapException("Drive alias " + name + " exists already.");
            if (!Directory.Exists(path)) throw new MapException("Folder " + path + " not found.");
            _aliases.Add(new DriveAlias(name, path));
            return _aliases[_aliases.Count - 1];
        }

        /// <summary>The file an alias path names; an unknown alias throws.</summary>
        internal string Resolve(string aliasPath)
        {
            int colon = aliasPath.IndexOf(':');
            DriveAlias alias = colon < 1 ? null : _aliases.FirstOrDefault(a => a.Name.Equals(aliasPath.Substring(0, colon), StringComparison.OrdinalIgnoreCase));
            if (alias == null) throw new MapException("No drive alias in " + aliasPath + ".");
            return Path.Combine(alias.Value, aliasPath.Substring(colon + 1).TrimStart('\\', '/').Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    public class AttachedDrawing
    {
        /// <summary>
        /// This stub's AttachedDrawing has no members, so nothing about the attached drawing can be
        /// read back from what AttachDrawing returns, unlike the Map 3D class it imitates.
        /// </summary>
        internal AttachedDrawing() { }
    }

    /// <summary>The drawings attached to a project, kept as an Xrecord MAP_DRAWINGSET of alias paths in the drawing.</summary>
    public class DrawingSet
    {
        internal const string Key = "MAP_DRAWINGSET";
        private readonly Database _db;
        internal DrawingSet(Database db) { _db = db; }

        public AttachedDrawing AttachDrawing(string aliasPath)
        {
            string file = HostMapApplicationServices.Application.Aliases.Resolve(aliasPath);
            if (!File.Exists(file)) throw new MapException("Drawing " + aliasPath + " (" + file + ") not found.");
            using (Transaction tr = _db.TransactionManager.StartTransaction())
            {
                var nod = (DBDictionary)tr.GetObject(_db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                Xrecord set = nod.Contains(Key) ? (Xrecord)tr.GetObject(nod.GetAt(Key), OpenMode.ForWrite) : new Xrecord();
                var paths = (set.Data?.AsArray() ?? new TypedValue[0]).ToList();
                if (paths.Any(p => HostMapApplicationServices.Application.Aliases.Resolve((string)p.Value) == file)) throw new MapException("Drawing " + aliasPath + " is attached already.");
                paths.Add(new TypedValue((int)DxfCode.Text, aliasPath));
                set.Data = new ResultBuffer(paths.ToArray());
                if (set.ObjectId.IsNull) { nod.SetAt(Key, set); tr.AddNewlyCreatedDBObject(set, true); }
                tr.Commit();
            }
            return new AttachedDrawing();
        }
    }
}
