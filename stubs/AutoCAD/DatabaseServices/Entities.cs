// Stand-in for the AutoCAD host's other entities (Autodesk.AutoCAD.DatabaseServices): points, texts,
// block references with attributes, hatches, regions, 3d solids (as plain faces), 3d faces and
// dimensions. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2, TextAlign = 3, TextMid = 4, TextFit = 5 }
    public enum TextVerticalMode { TextBase = 0, TextBottom = 1, TextVerticalMid = 2, TextTop = 3 }
    public enum HatchLoopTypes { Default = 0, External = 1, Polyline = 2, Derived = 4, Textbox = 8, Outermost = 16 }
    public enum HatchPatternType { UserDefined = 0, PreDefined = 1, CustomDefined = 2 }
    public enum BooleanOperationType { BoolUnite = 0, BoolIntersect = 1, BoolSubtract = 2 }

    public class DBPoint : Entity
    {
        public DBPoint() { }
        public DBPoint(Point3d position) { Position = position; }
        public Point3d Position { get; set; }
        internal override IEnumerable<Point3d> ExtentPoints() => new[] { Position };
        public override void TransformBy(Matrix3d m) { base.TransformBy(m); Position = Position.TransformBy(m); }
    }

    /// <summary>A single line text; its extents take each character as 0.8 of the height wide (no font metrics here).</summary>
    public class DBText : Entity
    {
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public string TextString { get; set; } = "";
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public double Thickness { get; set; }
        public TextHorizontalMode HorizontalMode { get; set; }
        public TextVerticalMode VerticalMode { get; set; }
        public bool IsDefaultAlignment => HorizontalMode == TextHorizontalMode.TextLeft && VerticalMode == TextVerticalMode.TextBase;
        internal override IEnumerable<Point3d> ExtentPoints()
        {
            double w = 0.8 * Height * TextString.Length;
            var x = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0); var y = new Vector3d(-x.Y, x.X, 0);
            return new[] { Position, Position + x * w, Position + y * Height, Position + x * w + y * Height };
        }
        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            var x = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0).TransformBy(m);
            Height *= m.GetScale(); Rotation = Math.Atan2(x.Y, x.X);
            Position = Position.TransformBy(m); AlignmentPoint = AlignmentPoint.TransformBy(m);
        }
    }

    public class AttributeReference : DBText { }

    /// <summary>A multi-line text; Text is Contents without its formatting codes.</summary>
    public class MText : Entity
    {
        public Point3d Location { get; set; }
        public string Contents { get; set; } = "";
        public string Text => Regex.Replace(Regex.Replace(Regex.Replace(Contents, @"\\P", "\n"), @"\\[A-Za-z][^;\\{}]*;|\\[A-Za-z]", ""), @"[{}]", "");
        public double TextHeight { get; set; } = 2.5;
        internal override IEnumerable<Point3d> ExtentPoints()
        {
            var lines = Text.Split('\n');
            double w = lines.Max(l => l.Length) * 0.8 * TextHeight, h = lines.Length * TextHeight * 1.667;
            return new[] { Location, Location + new Vector3d(w, -h, 0) };
        }
        public override void TransformBy(Matrix3d m) { base.TransformBy(m); TextHeight *= m.GetScale(); Location = Location.TransformBy(m); }
    }

    public class AttributeCollection : IEnumerable
    {
        readonly BlockReference _owner;
        internal AttributeCollection(BlockReference owner) { _owner = owner; }
        public int Count => _owner.Attributes.Count;
        public ObjectId this[int index] => _owner.Attributes[index].ObjectId;
        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            _owner.AssertWrite();
            _owner.Attributes.Add(attribute);
            return _owner.ObjectId.IsNull ? ObjectId.Null : _owner.Database.Add(attribute, _owner.ObjectId);
        }
        public IEnumerator GetEnumerator() => _owner.Attributes.Select(a => a.ObjectId.IsNull ? (object)a : a.ObjectId).ToList().GetEnumerator();
    }

    /// <summary>An insert of a block: position, scales, rotation about the normal, and its attributes.</summary>
    public class BlockReference : Entity
    {
        internal List<AttributeReference> Attributes = new List<AttributeReference>();
        internal BlockReference() { }
        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; BlockTableRecord = blockTableRecord; }
        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; set; }
        /// <summary>
        /// In this stub, DynamicBlockTableRecord gives back BlockTableRecord and IsDynamicBlock is
        /// always false. In AutoCAD, a reference to a dynamic block reports true, and its dynamic
        /// definition can differ from the anonymous record it points to.
        /// </summary>
        public ObjectId DynamicBlockTableRecord => BlockTableRecord;
        public bool IsDynamicBlock => false;
        public string Name => (BlockTableRecord.Obj as BlockTableRecord)?.Name ?? "";
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public double Rotation { get; set; }
        public AttributeCollection AttributeCollection => new AttributeCollection(this);
        internal override IEnumerable<DBObject> SubObjects() => Attributes;
        Matrix3d BlockTransform
        {
            get
            {
                var btr = BlockTableRecord.Obj as BlockTableRecord;
                var s = ScaleFactors; var o = btr?.Origin ?? Point3d.Origin;
                var scale = new Matrix3d(new double[] { s.X, 0, 0, 0, 0, s.Y, 0, 0, 0, 0, s.Z, 0, 0, 0, 0, 1 });
                return Matrix3d.Displacement(Position.GetAsVector()) * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin) * scale * Matrix3d.Displacement(Point3d.Origin - o);
            }
        }
        internal override IEnumerable<Point3d> ExtentPoints()
        {
            var btr = BlockTableRecord.Obj as BlockTableRecord;
            var pts = btr == null ? new List<Point3d>() : btr.Cast<ObjectId>().Select(i => i.Obj).OfType<Entity>().SelectMany(e => e.ExtentPoints()).Select(p => p.TransformBy(BlockTransform)).ToList();
            return pts.Count == 0 ? new[] { Position } : pts.Concat(Attributes.SelectMany(a => a.ExtentPoints()));
        }
        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            var x = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0).TransformBy(m);
            double f = m.GetScale();
            Position = Position.TransformBy(m); Rotation = Math.Atan2(x.Y, x.X);
            ScaleFactors = new Scale3d(ScaleFactors.X * f, ScaleFactors.Y * f, ScaleFactors.Z * f);
            foreach (var a in Attributes) a.TransformBy(m);
        }
        protected override void CopyLists() => Attributes = new List<AttributeReference>(Attributes);
        public override object Clone() { var c = (BlockReference)base.Clone(); c.Attributes = Attributes.Select(a => (AttributeReference)a.Clone()).ToList(); return c; }
    }

    public class BulgeVertex
    {
        public BulgeVertex(Point2d vertex, double bulge) { Vertex = vertex; Bulge = bulge; }
        public Point2d Vertex { get; set; }
        public double Bulge { get; set; }
    }
    public class BulgeVertexCollection : List<BulgeVertex> { }

    /// <summary>A hatch: its pattern and boundary loops (copied from the boundary curves); the area is that of the outer loops less the inner ones.</summary>
    public class Hatch : Entity
    {
        List<(HatchLoopTypes Type, List<Curve3d> Pieces)> _loops = new List<(HatchLoopTypes, List<Curve3d>)>();
        public string PatternName { get; private set; } = "SOLID";
        public HatchPatternType PatternType { get; private set; } = HatchPatternType.PreDefined;
        public bool Associative { get; set; }
        public void SetHatchPattern(HatchPatternType patType, string patName) { AssertWrite(); PatternType = patType; PatternName = patName; }
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection dbObjIds)
        {
            AssertWrite();
            _loops.Add((loopType, dbObjIds.Cast<ObjectId>().SelectMany(i => ((Entity)i.Obj).Pieces()).ToList()));
        }
        /// <summary>A loop of boundary entities that are not in the drawing; their zero-length pieces draw nothing and are left out.</summary>
        public void AppendLoop(HatchLoopTypes loopType, IEnumerable<Entity> entities) { AssertWrite(); _loops.Add((loopType, entities.SelectMany(e => e.Pieces()).Where(p => !(p is LineSegment3d l && l.Length == 0)).ToList())); }
        /// <summary>The host computes the pattern lines; the stand-in checks that each loop closes.</summary>
        public void EvaluateHatch(bool underEstimateNumLines)
        {
            foreach (var l in _loops)
                if (l.Pieces.Count == 0 || !l.Pieces[0].StartPoint.IsEqualTo(l.Pieces[l.Pieces.Count - 1].EndPoint, new Tolerance(1e-6, 1e-6)) && l.Pieces.Count > 1 && !(l.Pieces.Count == 1 && l.Pieces[0] is CircularArc3d))
                    throw Err.Of(ErrorStatus.InvalidInput);
        }
        public double Area => _loops.Sum(l => (l.Type & (HatchLoopTypes.External | HatchLoopTypes.Outermost)) != 0 || _loops.Count == 1 ? LoopArea(l.Pieces) : -LoopArea(l.Pieces));
        internal static double LoopArea(List<Curve3d> pieces) => new PieceCurve(pieces).Area;
        internal override IEnumerable<Point3d> ExtentPoints() => new PieceCurve(_loops.SelectMany(l => l.Pieces).ToList()).ExtentPoints();
        internal List<List<Curve3d>> Loops => _loops.Select(l => l.Pieces).ToList();
        protected override void CopyLists() => _loops = new List<(HatchLoopTypes, List<Curve3d>)>(_loops);
    }

    /// <summary>A loose chain of pieces, so that Curve's maths serve hatches and regions.</summary>
    internal class PieceCurve : Curve
    {
        readonly List<Curve3d> _p;
        internal PieceCurve(List<Curve3d> pieces) { _p = pieces; }
        internal override List<Curve3d> Pieces() => _p;
        public override Vector3d Normal => _p.OfType<CircularArc3d>().Select(a => a.Normal * Math.Sign(a.Normal.Z == 0 ? 1 : a.Normal.Z)).FirstOrDefault() is Vector3d n && n.Length > 0 ? n : Vector3d.ZAxis;
    }

    /// <summary>A plane area bounded by closed loops of lines and arcs.</summary>
    public class Region : Entity
    {
        List<List<Curve3d>> _loops = new List<List<Curve3d>>();
        internal List<List<Curve3d>> Loops => _loops;
        public double Area => _loops.Sum(Hatch.LoopArea);
        /// <summary>One region for each closed curve of the collection.</summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curveSegments)
        {
            var res = new DBObjectCollection();
            foreach (var c in curveSegments.OfType<Curve>())
            {
                var p = c.Pieces();
                // Here each curve must close on itself to make a region, and open curves are
                // skipped one by one. AutoCAD also joins separate open curves that together close
                // a loop into one region.
                if (p.Count == 0 || !(c.Closed || p[0].StartPoint.IsEqualTo(p[p.Count - 1].EndPoint))) continue;
                var r = new Region();
                r._loops.Add(p);
                r.Layer = c.Layer;
                res.Add(r);
            }
            if (res.Count == 0) throw Err.Of(ErrorStatus.InvalidInput);
            return res;
        }
        /// <summary>Unites with the other region where their outlines do not cross (apart, or one within the other); crossing
        /// outlines need a modeler and fail as the host fails on bad input. The other region is left empty.</summary>
        public void BooleanOperation(BooleanOperationType operation, Region otherRegion)
        {
            AssertWrite();
            // Only BoolUnite works in this stub, and intersect and subtract throw
            // NotImplementedYet. AutoCAD performs all three operations.
            if (operation != BooleanOperationType.BoolUnite) throw Err.Of(ErrorStatus.NotImplementedYet);
            foreach (var other in otherRegion._loops)
            {
                var a = new PieceCurve(_loops.SelectMany(l => l).ToList()); var b = new PieceCurve(other);
                var pts = new Point3dCollection();
                a.IntersectWith(b, Intersect.OnBothOperands, pts, IntPtr.Zero, IntPtr.Zero);
                if (pts.Count > 0) throw Err.Of(ErrorStatus.GeneralModelingFailure);
                if (_loops.Any(l => Inside(l, other[0].StartPoint))) continue;
                _loops.RemoveAll(l => Inside(other, l[0].StartPoint));
                _loops.Add(other);
            }
            otherRegion._loops = new List<List<Curve3d>>();
        }
        /// <summary>Whether the point lies within the loop (ray crossing over the loop drawn as fine chords, in the XY plane).</summary>
        static bool Inside(List<Curve3d> loop, Point3d p)
        {
            var pts = loop.SelectMany(c => c is CircularArc3d ? c.GetSamplePoints(33).Select(s => s.Point).Take(32) : new[] { c.StartPoint }).ToList();
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
                if ((pts[i].Y > p.Y) != (pts[j].Y > p.Y) && p.X < (pts[j].X - pts[i].X) * (p.Y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X) inside = !inside;
            return inside;
        }
        internal override List<Curve3d> Pieces() => _loops.SelectMany(l => l).ToList();
        internal override IEnumerable<Point3d> ExtentPoints() => new PieceCurve(Pieces()).ExtentPoints();
        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            _loops = _loops.Select(l => l.Select(c => c is CircularArc3d a
                ? (Curve3d)new CircularArc3d(c.StartPoint.TransformBy(m), a.Eval((a.StartAngle + a.EndAngle) / 2).TransformBy(m), c.EndPoint.TransformBy(m))
                : new LineSegment3d(c.StartPoint.TransformBy(m), c.EndPoint.TransformBy(m))).ToList()).ToList();
        }
        protected override void CopyLists() => _loops = _loops.Select(l => new List<Curve3d>(l)).ToList();
    }

    /// <summary>A 3d solid kept as plain planar faces (vertex loops), without a modeler.</summary>
    public class Solid3d : Entity
    {
        List<Point3d[]> _faces = new List<Point3d[]>();
        internal List<Point3d[]> Faces => _faces;
        public Solid3d() { }
        public void CreateBox(double xLen, double yLen, double zLen)
        {
            AssertWrite();
            double x = xLen / 2, y = yLen / 2, z = zLen / 2;
            Func<double, double, double, Point3d> P = (a, b, c) => new Point3d(a * x, b * y, c * z);
            _faces = new List<Point3d[]>
            {
                new[] { P(-1, -1, -1), P(-1, 1, -1), P(1, 1, -1), P(1, -1, -1) }, new[] { P(-1, -1, 1), P(1, -1, 1), P(1, 1, 1), P(-1, 1, 1) },
                new[] { P(-1, -1, -1), P(1, -1, -1), P(1, -1, 1), P(-1, -1, 1) }, new[] { P(1, -1, -1), P(1, 1, -1), P(1, 1, 1), P(1, -1, 1) },
                new[] { P(1, 1, -1), P(-1, 1, -1), P(-1, 1, 1), P(1, 1, 1) }, new[] { P(-1, 1, -1), P(-1, -1, -1), P(-1, -1, 1), P(-1, 1, 1) },
            };
        }
        internal override IEnumerable<Point3d> ExtentPoints() => _faces.SelectMany(f => f);
        public override void TransformBy(Matrix3d m) { base.TransformBy(m); _faces = _faces.Select(f => f.Select(p => p.TransformBy(m)).ToArray()).ToList(); }
        protected override void CopyLists() => _faces = new List<Point3d[]>(_faces);
    }

    /// <summary>A 3d face of three or four corners (a triangle repeats its third corner).</summary>
    public class Face : Entity
    {
        Point3d[] _v = new Point3d[4];
        bool[] _vis = { true, true, true, true };
        public Face() { }
        public Face(Point3d pt0, Point3d pt1, Point3d pt2, Point3d pt3, bool e0vis, bool e1vis, bool e2vis, bool e3vis)
        { _v = new[] { pt0, pt1, pt2, pt3 }; _vis = new[] { e0vis, e1vis, e2vis, e3vis }; }
        public Point3d GetVertexAt(short index) => _v[index];
        public Point3d GetVertexAt(int index) => _v[index];
        internal override IEnumerable<Point3d> ExtentPoints() => _v;
        public override void TransformBy(Matrix3d m) { base.TransformBy(m); _v = _v.Select(p => p.TransformBy(m)).ToArray(); }
        protected override void CopyLists() { _v = (Point3d[])_v.Clone(); _vis = (bool[])_vis.Clone(); }
    }

    public abstract class Dimension : Entity
    {
        public Point3d TextPosition { get; set; }
    }

    /// <summary>A linear dimension measured along the line between its two extension line points.</summary>
    public class AlignedDimension : Dimension
    {
        public AlignedDimension() { }
        /// <summary>
        /// This stub ignores dimText and dimStyle. AutoCAD's constructor sets the dimension's text
        /// override and its dimension style from them.
        /// </summary>
        public AlignedDimension(Point3d xLine1Point, Point3d xLine2Point, Point3d dimLinePoint, string dimText, ObjectId dimStyle)
        { XLine1Point = xLine1Point; XLine2Point = xLine2Point; DimLinePoint = dimLinePoint; TextPosition = dimLinePoint; }
        public Point3d XLine1Point { get; set; }
        public Point3d XLine2Point { get; set; }
        public Point3d DimLinePoint { get; set; }
        internal override IEnumerable<Point3d> ExtentPoints() => new[] { XLine1Point, XLine2Point, DimLinePoint, TextPosition };
        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            XLine1Point = XLine1Point.TransformBy(m); XLine2Point = XLine2Point.TransformBy(m); DimLinePoint = DimLinePoint.TransformBy(m); TextPosition = TextPosition.TransformBy(m);
        }
    }

    /// <summary>A linear dimension measured along the direction of its rotation.</summary>
    public class RotatedDimension : AlignedDimension
    {
        public RotatedDimension() { }
        public RotatedDimension(double rotation, Point3d xLine1Point, Point3d xLine2Point, Point3d dimLinePoint, string dimText, ObjectId dimStyle)
            : base(xLine1Point, xLine2Point, dimLinePoint, dimText, dimStyle) { Rotation = rotation; }
        public double Rotation { get; set; }
    }
}
