using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;
using Xunit;

public class AutoCADGeometryTests
{
    static Polyline Poly(params double[] xy)
    {
        var p = new Polyline();
        for (int i = 0; i < xy.Length; i += 2) p.AddVertexAt(i / 2, new Point2d(xy[i], xy[i + 1]), 0, 0, 0);
        p.Closed = true;
        return p;
    }

    [Fact]
    public void PlineGeometryDataContainsOnlyWhatStaysInsideTheOutline()
    {
        // An L: the square 0..10 without its upper right quarter.
        var outer = PlineGeometryData.FromCurve(Poly(0, 0, 10, 0, 10, 5, 5, 5, 5, 10, 0, 10));
        Assert.Equal(75, outer.Area, 6);
        Assert.True(outer.Contains(PlineGeometryData.FromCurve(Poly(1, 1, 4, 1, 4, 9, 1, 9))));
        // Equal outlines and outlines touching the border count as contained.
        Assert.True(outer.Contains(outer));
        Assert.True(outer.Contains(PlineGeometryData.FromCurve(Poly(0, 0, 10, 0, 10, 5, 0, 5))));
        // All vertices of this one lie inside the L, yet one edge cuts across the missing quarter.
        Assert.False(outer.Contains(PlineGeometryData.FromCurve(Poly(1, 1, 9, 4, 4, 9))));
        Assert.False(PlineGeometryData.FromCurve(Poly(1, 1, 4, 1, 4, 9, 1, 9)).Contains(outer));
    }

    [Fact]
    public void PlineErrorMarkersFollowTheCurveAndGoWithRemoveAll()
    {
        Document doc = Application.DocumentManager.Add("");
        ObjectId id;
        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
            // A bow tie: its edges cross once at (5,5).
            id = ms.AppendEntity(Poly(0, 0, 10, 10, 10, 0, 0, 10));
            tr.Commit();
        }
        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
        {
            var curve = (Curve)tr.GetObject(id, OpenMode.ForRead);
            PlineErrorData data = PlineErrorMarkerCollection.Add(curve);
            Assert.Equal(1, data.IntersectionPoints);
            ObjectId cross = doc.Database.GetOrCreateErrorCross();
            Assert.True(TransientMarkers.HasMarkers(cross));
            long own = TransientMarkers.Add(new Point3d(20, 0, 0), Symbols.GetOrCreateFlag(doc.Database), 1, 0, 3, false, "own");
            Assert.True(own > 0);
            PlineErrorMarkerCollection.RemoveAll(doc, true);
            Assert.False(TransientMarkers.HasMarkers(cross));
            // Other markers stay until they are removed themselves.
            Assert.True(TransientMarkers.SetColor(doc, own, 1));
            TransientMarkers.Remove(doc, "own");
            Assert.False(TransientMarkers.HasMarkers(doc));
            tr.Commit();
        }
    }

    [Fact]
    public void FaceNormalFollowsTheTurnOfItsCorners()
    {
        // Counter-clockwise triangles with a right and an obtuse angle at their first corner.
        Assert.Equal(Vector3d.ZAxis, new Face(new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(0, 3, 0), new Point3d(0, 3, 0), true, true, true, true).GetNormal());
        Assert.Equal(Vector3d.ZAxis, new Face(new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(-2, 3, 0), new Point3d(-2, 3, 0), true, true, true, true).GetNormal());
    }

    [Fact]
    public void PointInPolygonKeepsTheDecimals()
    {
        var square = new Point2dCollection(new[] { new Point2d(0, 0), new Point2d(0.5, 0), new Point2d(0.5, 0.5), new Point2d(0, 0.5) });
        Assert.True(Points.Contains(square, new Point2d(0.25, 0.25)));
        Assert.False(Points.Contains(square, new Point2d(0.25, 0.75)));
    }
}
