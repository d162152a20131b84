// Stand-in for Topobase, the Map 3D Industry Model (Autodesk.Map.IM): its application and the base of
// its plug-ins. The host loads a plug-in with the drawing's extensions and calls its Initialize and
// Terminate. Part of the Map 3D stand-in in stubs/Map3D.
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Map.IM.Forms
{
    /// <summary>The Topobase application the plug-ins work in.</summary>
    public class Application
    {
        internal static readonly Application Current = new Application();
    }

    public abstract class ApplicationPlugIn : IExtensionApplication
    {
        public Application Application => Application.Current;

        void IExtensionApplication.Initialize() => GetType().GetMethod("Initialize", System.Type.EmptyTypes)?.Invoke(this, null);
        void IExtensionApplication.Terminate() => GetType().GetMethod("Terminate", System.Type.EmptyTypes)?.Invoke(this, null);
    }
}

namespace Autodesk.Map.IM.Graphic
{
    /// <summary>How a shape's segment is drawn from its points.</summary>
    public enum Interpretations { Line, Arc }
}
