// Stand-in for the AutoCAD host's internal helpers (Autodesk.AutoCAD.Internal), the plot factory and the COM
// application object (Autodesk.AutoCAD.Interop). Part of the host stand-in in stubs/AutoCAD.
using System;
using System.IO;

namespace Autodesk.AutoCAD.Internal
{
    /// <summary>The host's colour themes (COLORTHEME 0 = dark, 1 = light).</summary>
    public enum ColorThemeEnum { BadTheme = -1, Dark = 0, Light = 1, DarkTheme = Dark, LightTheme = Light }

    public static class Utils
    {
        /// <summary>The managed form of the host's acdbEntGet: the object's DXF data (-1 name, 0 type, 5 handle,
        /// 330 owner, 8 layer of an entity, the data of an Xrecord); the stand-in knows no further groups.</summary>
        public static DatabaseServices.ResultBuffer EntGet(DatabaseServices.ObjectId id)
        {
            var o = id.GetObject(DatabaseServices.OpenMode.ForRead);
            var rb = new DatabaseServices.ResultBuffer(new DatabaseServices.TypedValue(-1, id), new DatabaseServices.TypedValue(0, o.GetRXClass().DxfName),
                new DatabaseServices.TypedValue(5, o.Handle.ToString()), new DatabaseServices.TypedValue(330, o.OwnerId));
            if (o is DatabaseServices.Entity e) rb.Add(new DatabaseServices.TypedValue(8, e.Layer));
            if (o is DatabaseServices.Xrecord x && x.Data != null) foreach (var tv in x.Data) rb.Add(tv);
            if (o is DatabaseServices.VlispLData l) foreach (var tv in l.Data) rb.Add(tv);
            return rb;
        }
    }
}

namespace Autodesk.AutoCAD.Interop
{
    /// <summary>The late-bound application object (Application.AcadApplication): its preferences.</summary>
    public class AcadApplication
    {
        public AcadPreferences Preferences { get; } = new AcadPreferences();
    }

    public class AcadPreferences
    {
        public AcadPreferencesFiles Files { get; } = new AcadPreferencesFiles();
    }

    public class AcadPreferencesFiles
    {
        /// <summary>Support search path: the host's own folder, then the folders of the loaded plug-ins.</summary>
        public string SupportPath
        {
            get { return string.Join(";", DatabaseServices.HostApplicationServices.Current.SearchPaths); }
            set
            {
                var paths = DatabaseServices.HostApplicationServices.Current.SearchPaths;
                paths.Clear();
                foreach (string p in (value ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) paths.Add(p);
            }
        }
    }
}

namespace Autodesk.AutoCAD.PlottingServices
{
    public enum ProcessPlotState { NotPlotting = 0, ForegroundPlotting = 1, BackgroundPlotting = 2 }

    /// <summary>The host's plot engine factory; the stand-in never plots.</summary>
    public static class PlotFactory
    {
        public static ProcessPlotState ProcessPlotState => ProcessPlotState.NotPlotting;
    }
}
