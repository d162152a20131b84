using System.Runtime.InteropServices;

namespace braraVia.Common
{
    /// <summary>
    /// Position of a window in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowRectangle
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>Left, bottom, right and top.</summary>
        public int[] Size => new[] { Left, Bottom, Right, Top };
    }
}
