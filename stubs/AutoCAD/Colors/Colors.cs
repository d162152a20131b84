// Stand-in for the AutoCAD host's colour types (Autodesk.AutoCAD.Colors). Part of the host stand-in in stubs/AutoCAD.
using System;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod : short { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, ByPen = 196, Foreground = 197, LayerOff = 198, LayerFrozen = 199, None = 200, ByProfile = 201 }

    /// <summary>A colour: by layer, by block, an ACI index 1..255 or a true colour.</summary>
    public sealed class Color
    {
        private Color(ColorMethod method, short index, byte r, byte g, byte b) { ColorMethod = method; ColorIndex = index; Red = r; Green = g; Blue = b; }
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;
        public static Color FromColorIndex(ColorMethod method, short index) =>
            index == 256 || method == ColorMethod.ByLayer ? new Color(ColorMethod.ByLayer, 256, 0, 0, 0)
            : index == 0 || method == ColorMethod.ByBlock ? new Color(ColorMethod.ByBlock, 0, 0, 0, 0)
            : new Color(ColorMethod.ByAci, index, 0, 0, 0);
        public static Color FromRgb(byte r, byte g, byte b) => new Color(ColorMethod.ByColor, -1, r, g, b);
        public static Color FromColor(System.Drawing.Color c) => FromRgb(c.R, c.G, c.B);
        public override string ToString() => IsByLayer ? "BYLAYER" : IsByBlock ? "BYBLOCK" : IsByAci ? ColorIndex.ToString() : $"{Red},{Green},{Blue}";
        public override bool Equals(object o) => o is Color c && c.ColorMethod == ColorMethod && c.ColorIndex == ColorIndex && c.Red == Red && c.Green == Green && c.Blue == Blue;
        public override int GetHashCode() => ((int)ColorMethod << 24) ^ ColorIndex ^ (Red << 16) ^ (Green << 8) ^ Blue;
    }

    public enum TransparencyMethod { ByLayer = 0, ByBlock = 1, ByAlpha = 2, ErrorValue = 3 }

    public struct Transparency
    {
        private readonly TransparencyMethod? _method;
        public Transparency(TransparencyMethod method) { _method = method; Alpha = 255; }
        public Transparency(byte alpha) { _method = TransparencyMethod.ByAlpha; Alpha = alpha; }
        /// <summary>The default value is "by layer".</summary>
        public TransparencyMethod TransparencyMethod => _method ?? TransparencyMethod.ByLayer;
        public byte Alpha { get; }
        public bool IsByLayer => TransparencyMethod == TransparencyMethod.ByLayer;
        public bool IsByBlock => TransparencyMethod == TransparencyMethod.ByBlock;
        public bool IsByAlpha => TransparencyMethod == TransparencyMethod.ByAlpha;
        public bool IsByProfile => false;
        public static Transparency Opaque => new Transparency((byte)255);
        public static bool operator ==(Transparency a, Transparency b) => a.TransparencyMethod == b.TransparencyMethod && (!a.IsByAlpha || a.Alpha == b.Alpha);
        public static bool operator !=(Transparency a, Transparency b) => !(a == b);
        public override bool Equals(object o) => o is Transparency t && t == this;
        public override int GetHashCode() => ((int)TransparencyMethod << 8) | (IsByAlpha ? Alpha : 0);
        public override string ToString() => IsByAlpha ? Alpha.ToString() : TransparencyMethod.ToString();
    }
}
