// Stand-in for the AutoCAD host's graphics interface (Autodesk.AutoCAD.GraphicsInterface): drawables,
// transient graphics (recorded in a list, not drawn) and material mapping values.
// Part of the host stand-in in stubs/AutoCAD.
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>Anything the host can draw; database objects derive from it.</summary>
    public abstract class Drawable : RXObject { }

    public enum TransientDrawingMode { DirectShortTerm = 0, Highlight = 1, DirectTopmost = 2, Main = 3, Contrast = 4, Sprite = 5 }

    /// <summary>Keeps the transients that are shown; nothing is drawn.</summary>
    public class TransientManager
    {
        public static TransientManager CurrentTransientManager { get; } = new TransientManager();
        /// <summary>Each shown transient with its mode and the viewports it is shown in.</summary>
        public List<(Drawable Drawable, TransientDrawingMode Mode, int SubDrawingMode, int Updates)> Transients { get; } = new List<(Drawable, TransientDrawingMode, int, int)>();
        /// <summary>
        /// The viewport numbers are ignored in this stub, unlike AutoCAD, which shows the transient
        /// only in the listed viewports; here nothing is drawn, the drawable goes into Transients
        /// once, and a second add of the same drawable gives false.
        /// </summary>
        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            if (drawable == null || Transients.Exists(t => t.Drawable == drawable)) return false;
            Transients.Add((drawable, mode, subDrawingMode, 0));
            return true;
        }
        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers) => Transients.RemoveAll(t => t.Drawable == drawable) > 0;
        public void UpdateTransient(Drawable drawable, IntegerCollection viewportNumbers)
        {
            int i = Transients.FindIndex(t => t.Drawable == drawable);
            // Nothing is redrawn in this stub, unlike AutoCAD, which redraws the transient; the
            // call only raises its Updates count and ignores the viewport numbers.
            if (i >= 0) Transients[i] = (drawable, Transients[i].Mode, Transients[i].SubDrawingMode, Transients[i].Updates + 1);
        }
    }

    public enum Projection { Planar = 1, Box = 2, Cylinder = 3, Sphere = 4 }
    public enum Tiling { InheritTiling = 0, Tile = 1, Crop = 2, Clamp = 3, Mirror = 4 }
    public enum AutoTransform { InheritAutoTransform = 0, None = 1, Object = 2, Model = 4 }
    public enum Source { Scene = 0, File = 1, Procedural = 2 }

    /// <summary>How a material is laid onto an object.</summary>
    public class Mapper
    {
        public Mapper() : this(Projection.Planar, Tiling.Tile, Tiling.Tile, AutoTransform.None, Matrix3d.Identity) { }
        public Mapper(Projection projection, Tiling uTiling, Tiling vTiling, AutoTransform autoTransform, Matrix3d transform)
        { Projection = projection; UTiling = uTiling; VTiling = vTiling; AutoTransform = autoTransform; Transform = transform; }
        public Projection Projection { get; }
        public Tiling UTiling { get; }
        public Tiling VTiling { get; }
        public AutoTransform AutoTransform { get; }
        public Matrix3d Transform { get; }
    }

    public class MaterialTexture { }
    /// <summary>A texture read from an image file.</summary>
    public class ImageFileTexture : MaterialTexture { public string SourceFileName { get; set; } = ""; }

    public class MaterialColor
    {
        public MaterialColor() { }
        public MaterialColor(Colors.Color color) { Color = color; }
        public Colors.Color Color { get; }
    }

    public class MaterialMap
    {
        public MaterialMap() : this(Source.Scene, null, 1.0, new Mapper()) { }
        public MaterialMap(Source source, MaterialTexture texture, double blendFactor, Mapper mapper)
        { Source = source; Texture = texture; BlendFactor = blendFactor; Mapper = mapper; }
        public Source Source { get; }
        public MaterialTexture Texture { get; }
        public double BlendFactor { get; }
        public Mapper Mapper { get; }
    }

    public class MaterialDiffuseComponent
    {
        public MaterialDiffuseComponent() : this(new MaterialColor(), new MaterialMap()) { }
        public MaterialDiffuseComponent(MaterialColor color, MaterialMap map) { Color = color; Map = map; }
        public MaterialColor Color { get; }
        public MaterialMap Map { get; }
    }
}
