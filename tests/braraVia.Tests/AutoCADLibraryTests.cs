using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using braraVia.Common;
using Xunit;

// braraVia.AutoCAD on the host stand-in: polyline chains with arcs, and Lisp lists of records.
public class AutoCADLibraryTests
{
    [Fact]
    public void PolylineWithArcGivesSegmentsAreaAndOrientation()
    {
        // A 10 x 10 square, drawn counter-clockwise, whose top edge is a half circle bulging outwards.
        var poly = new Polyline { Closed = true };
        poly.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
        poly.AddVertexAt(1, new Point2d(10, 0), 0, 0, 0);
        poly.AddVertexAt(2, new Point2d(10, 10), 1, 0, 0);
        poly.AddVertexAt(3, new Point2d(0, 10), 0, 0, 0);
        var segs = new PlineSegmentCollection(poly);
        Assert.Equal(4, segs.Count);
        Assert.True(segs[2].IsArc);
        Assert.False(segs.Clockwise);
        Assert.Equal(100 + 12.5 * Math.PI, segs.Area, 6);
        segs.Clockwise = true;
        Assert.Equal(100 + 12.5 * Math.PI, segs.Area, 6);
    }

    [Fact]
    public void RecordsComeBackFromTheirResultBuffer()
    {
        var records = new DataRecords { new DataRecord { ["NAME"] = "A", ["COUNT"] = 2 }, new DataRecord { ["NAME"] = "B", ["AREA"] = 1.5 } };
        var coll = new TypedValueCollection();
        coll.AddRecords(records);
        ResultBuffer rb = coll;
        var back = rb.GetRecords();
        Assert.Equal(2, back.Count);
        Assert.Equal(records[0], back[0]);
        Assert.Equal(records[1], back[1]);
    }

    [Fact]
    public void LispDottedPairsAfterTheArgumentsFormOneRecord()
    {
        // (sqlite_update "f.db" "T" ("A" . 1) ("B" . "x")) as the host passes it: the dot closes each pair.
        TypedValue T(LispDataType t, object v = null) => new TypedValue((int)t, v);
        var args = new[] { T(LispDataType.Text, "f.db"), T(LispDataType.Text, "T"),
            T(LispDataType.ListBegin), T(LispDataType.Text, "A"), T(LispDataType.Int16, (short)1), T(LispDataType.DottedPair),
            T(LispDataType.ListBegin), T(LispDataType.Text, "B"), T(LispDataType.Text, "x"), T(LispDataType.DottedPair) };
        var rec = args.GetList(2);
        Assert.Equal(new object[] { (short)1, "x" }, new[] { rec["A"], rec["B"] });
        Assert.Null(args.GetObjectIds(0));
        Assert.Equal(new[] { "f.db", "T" }, args.GetStrings(0));
    }

    [Fact]
    public void ChainOfTwoSegmentsApartHasAGap()
    {
        // The gap lies between the last two segments.
        var apart = new PlineSegmentCollection { new PlineSegment(new Point2d(0, 0), new Point2d(1, 0)), new PlineSegment(new Point2d(5, 0), new Point2d(6, 0)) };
        Assert.True(apart.HasGaps);
        Assert.Equal(2, apart.SplitAtGaps().Length);
    }

    [Fact]
    public void BlockEntitiesLieInModelAndOpenCurvesCentreOnTheirMiddle()
    {
        var db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Add("").Database;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var block = new BlockTableRecord { Name = "B" };
            ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(block);
            tr.AddNewlyCreatedDBObject(block, true);
            var line = new Line(Point3d.Origin, new Point3d(10, 0, 0));
            block.AppendEntity(line);
            tr.AddNewlyCreatedDBObject(line, true);
            Assert.Equal("Model", Objects.DrawnOnLayout(tr, line));
            Assert.Equal(new Point3d(5, 0, 0), line.GetCenter());
            tr.Commit();
        }
    }
}
