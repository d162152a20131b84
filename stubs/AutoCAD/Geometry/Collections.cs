// Stand-in for the AutoCAD host's geometry collections (Autodesk.AutoCAD.Geometry). Part of the host stand-in in stubs/AutoCAD.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.Geometry
{
    public class Point2dCollection : Collection<Point2d>
    {
        public Point2dCollection() { }
        public Point2dCollection(Point2d[] points) { foreach (var p in points) Add(p); }
    }

    public class Point3dCollection : Collection<Point3d>
    {
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) { foreach (var p in points) Add(p); }
    }

    public class IntegerCollection : Collection<int>
    {
        public IntegerCollection() { }
        public IntegerCollection(int[] values) { foreach (var v in values) Add(v); }
    }
}
