// Stand-in for the AutoCAD host's editor (Autodesk.AutoCAD.EditorInput.Editor): messages go to
// standard output, prompts are answered by the host's input lines (Host/CommandLine.cs), and
// selections are made by handle, by window, polygon or fence over the drawing, or by filter.
// Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Host;

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        private ObjectId[] _implied = new ObjectId[0];
        private Point3d _lastPoint;
        private ViewTableRecord _view;

        internal Editor(Document doc) { Document = doc; }
        public Document Document { get; }
        private Database Db => Document.Database;

        public event PointMonitorEventHandler PointMonitor;
        public event SelectionAddedEventHandler SelectionAdded;

        /// <summary>Vectors drawn by DrawVector(s): start, end, colour, highlight; they last until the next regen.</summary>
        public List<(Point3d From, Point3d To, int Color, bool Highlight)> Vectors { get; } = new List<(Point3d, Point3d, int, bool)>();

        public void WriteMessage(string message) => CommandLine.Write(message);
        public void WriteMessage(string message, params object[] parameter) => CommandLine.Write(string.Format(message, parameter));

        #region Prompts
        /// <summary>Reads answers until accept takes one; empty input gives None, end of input or ^C (Esc) Cancel.</summary>
        private PromptResult Ask(PromptOptions opt, string message, bool allowNone, Func<string, bool> accept, string invalid)
        {
            while (true)
            {
                string s = CommandLine.Read(message);
                if (s == null || s == "^C") return new PromptResult(PromptStatus.Cancel, "");
                if (s.Length == 0)
                {
                    if (allowNone) return new PromptResult(PromptStatus.None, "");
                    continue;
                }
                string kw = opt?.MatchKeyword(s);
                if (kw != null) return new PromptResult(PromptStatus.Keyword, kw);
                if (accept(s)) return new PromptResult(PromptStatus.OK, s);
                CommandLine.Write("\n" + invalid);
            }
        }

        /// <summary>x,y[,z] or @dx,dy[,dz] from the base or last point.</summary>
        internal static bool TryParsePoint(string s, Point3d from, out Point3d p)
        {
            p = Point3d.Origin;
            bool rel = s.StartsWith("@");
            var parts = s.TrimStart('@').Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            p = rel ? from + new Vector3d(v[0], v[1], v[2]) : new Point3d(v);
            return true;
        }

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            Point3d p = Point3d.Origin, from = options.UseBasePoint ? options.BasePoint : _lastPoint;
            var r = Ask(options, options.Message, options.AllowNone, s => TryParsePoint(s, from, out p), "Point or option keyword required.");
            if (r.Status != PromptStatus.OK) return new PromptPointResult(r.Status, r.StringResult, Point3d.Origin);
            _lastPoint = p;
            if (PointMonitor != null)
            {
                var e = new PointMonitorEventArgs(new InputPointContext(p, p));
                PointMonitor(this, e);
                if (e.Context.ToolTipText.Length > 0) CommandLine.Write("\n[Tooltip] " + e.Context.ToolTipText);
            }
            return new PromptPointResult(PromptStatus.OK, r.StringResult, p);
        }

        public PromptResult GetString(string message) => Ask(null, message, true, s => true, "");

        public PromptDoubleResult GetDouble(string message)
        {
            double d = 0;
            var r = Ask(null, message, false, s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d), "Requires numeric value.");
            return new PromptDoubleResult(r.Status, r.StringResult, d);
        }

        /// <summary>An entity by handle (hex) or L for the last one made.</summary>
        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));
        /// <summary>
        /// The answer is typed, as a hex handle or L, unlike AutoCAD, where the user picks the
        /// object on screen and no handle is accepted.
        /// </summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            ObjectId id = ObjectId.Null;
            var r = Ask(options, options.Message, options.AllowNone, s =>
            {
                id = Resolve(s);
                if (id.IsNull || !(id.GetObject(OpenMode.ForRead) is Entity e)) return false;
                if (!options.IsAllowed(e)) { CommandLine.Write("\n" + options.RejectMessage); return false; }
                if (!options.AllowObjectOnLockedLayer && IsOnLockedLayer(e)) { CommandLine.Write("\nThe object is on a locked layer."); return false; }
                return true;
            }, "Select an object by its handle or L for the last one.");
            if (r.Status != PromptStatus.OK) return new PromptEntityResult(r.Status, r.StringResult, ObjectId.Null);
            return new PromptEntityResult(PromptStatus.OK, r.StringResult, id);
        }

        /// <summary>An entity of the drawing by handle (hex) or L for the last entity made.</summary>
        internal ObjectId Resolve(string s)
        {
            s = s.Trim();
            if (s.Equals("L", StringComparison.OrdinalIgnoreCase))
                return Entities(false).LastOrDefault()?.ObjectId ?? ObjectId.Null;
            if (long.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h) && Db.TryGetObjectId(new Handle(h), out ObjectId id) && !id.IsErased)
                return id;
            return ObjectId.Null;
        }
        #endregion

        #region Selection
        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions(), null);
        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        /// <summary>
        /// Reads selection lines until an empty one: handles, L (last), ALL, or W/C/WP/CP/F followed by
        /// points (window, crossing, window and crossing polygon, fence). SingleOnly stops after one line.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            var chosen = new List<SelectedObject>();
            while (true)
            {
                string s = CommandLine.Read(options.MessageForAdding);
                if (s == null || s == "^C") return new PromptSelectionResult(PromptStatus.Cancel, null);
                if (s.Length == 0) break;
                var added = new List<SelectedObject>();
                var tok = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string mode = tok[0].ToUpperInvariant();
                var pts = new List<Point3d>();
                foreach (var t in tok.Skip(1)) if (TryParsePoint(t, _lastPoint, out Point3d p)) pts.Add(p);
                if (mode == "ALL") added.AddRange(Candidates(Entities(true), filter).Select(e => Sel(e, SelectionMethod.NonGraphical)));
                else if ((mode == "W" || mode == "C") && pts.Count == 2) added.AddRange(ByArea(Rect(pts[0], pts[1]), mode == "C", filter, SelectionMethod.Window));
                else if ((mode == "WP" || mode == "CP") && pts.Count >= 3) added.AddRange(ByArea(pts, mode == "CP", filter, SelectionMethod.Window));
                else if (mode == "F" && pts.Count >= 2) added.AddRange(ByFence(pts, filter));
                else
                {
                    foreach (var t in tok)
                    {
                        ObjectId id = Resolve(t);
                        if (id.IsNull || !(id.GetObject(OpenMode.ForRead) is Entity e)) { CommandLine.Write("\n*Invalid selection* " + t); continue; }
                        if (Candidates(new[] { e }, filter).Any()) added.Add(Sel(e, SelectionMethod.PickPoint));
                    }
                }
                if (options.RejectObjectsOnLockedLayers)
                {
                    int locked = added.RemoveAll(o => IsOnLockedLayer((Entity)o.ObjectId.GetObject(OpenMode.ForRead)));
                    if (locked > 0) CommandLine.Write("\n" + locked + " were on a locked layer.");
                }
                var set = new SelectionSet(added);
                SelectionAdded?.Invoke(this, new SelectionAddedEventArgs(new SelectionSet(chosen), set));
                int before = chosen.Count;
                foreach (var o in set) if (options.AllowDuplicates || !chosen.Any(c => c.ObjectId == o.ObjectId)) chosen.Add(o);
                CommandLine.Write("\n" + set.Count + " found" + (chosen.Count - before < set.Count ? ", " + (set.Count - chosen.Count + before) + " duplicate" : "") + ", " + chosen.Count + " total");
                if (options.SingleOnly) break;
            }
            return new PromptSelectionResult(new SelectionSet(chosen));
        }

        public PromptSelectionResult SelectAll() => SelectAll(null);
        public PromptSelectionResult SelectAll(SelectionFilter filter) =>
            new PromptSelectionResult(new SelectionSet(Candidates(Entities(true), filter).Select(e => Sel(e, SelectionMethod.NonGraphical))));
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2) => SelectCrossingWindow(pt1, pt2, null);
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2, SelectionFilter filter) =>
            new PromptSelectionResult(new SelectionSet(ByArea(Rect(pt1, pt2), true, filter, SelectionMethod.Crossing)));
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon) => SelectWindowPolygon(polygon, null);
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            new PromptSelectionResult(new SelectionSet(ByArea(polygon.ToList(), false, filter, SelectionMethod.Window)));
        public PromptSelectionResult SelectFence(Point3dCollection fence) => SelectFence(fence, null);
        public PromptSelectionResult SelectFence(Point3dCollection fence, SelectionFilter filter) =>
            new PromptSelectionResult(new SelectionSet(ByFence(fence.ToList(), filter)));

        /// <summary>The pickfirst selection: what SetImpliedSelection (or the last selection before the command) left.</summary>
        public PromptSelectionResult SelectImplied()
        {
            var ids = _implied.Where(i => !i.IsNull && !i.IsErased).ToArray();
            return new PromptSelectionResult(ids.Length > 0 ? PromptStatus.OK : PromptStatus.Error, SelectionSet.FromObjectIds(ids));
        }
        public void SetImpliedSelection(ObjectId[] selectedObjects) => _implied = (selectedObjects ?? new ObjectId[0]).ToArray();

        private static SelectedObject Sel(Entity e, SelectionMethod m) => new SelectedObject(e.ObjectId, m);

        /// <summary>The drawing's entities: those of the current space, or of every layout.</summary>
        internal IEnumerable<Entity> Entities(bool allSpaces)
        {
            ObjectId current = Db.CurrentSpaceId;
            foreach (DBObject o in Db.GetAllObjects())
                if (o is Entity e && !e.IsErased && (e.OwnerId == current || allSpaces && e.OwnerId.GetObject(OpenMode.ForRead) is BlockTableRecord b && b.IsLayout))
                    yield return e;
        }

        private IEnumerable<Entity> Candidates(IEnumerable<Entity> ents, SelectionFilter filter) =>
            filter == null ? ents : ents.Where(e => Filter.Matches(e, filter.GetFilter()));

        private static List<Point3d> Rect(Point3d a, Point3d b) => new List<Point3d>
            { new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), 0), new Point3d(Math.Max(a.X, b.X), Math.Min(a.Y, b.Y), 0),
              new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), 0), new Point3d(Math.Min(a.X, b.X), Math.Max(a.Y, b.Y), 0) };

        /// <summary>Points along the entity in XY: a curve sampled by parameter, a point, else the corners of its extents.</summary>
        internal static List<Point3d> Outline(Entity e)
        {
            var pts = new List<Point3d>();
            try
            {
                if (e is Curve c)
                {
                    double a = c.StartParam, b = c.EndParam;
                    for (int i = 0; i <= 64; i++) pts.Add(c.GetPointAtParameter(a + (b - a) * i / 64));
                }
                else if (e is DBPoint p) pts.Add(p.Position);
                else if (e.Bounds is Extents3d x) pts.AddRange(Rect(x.MinPoint, x.MaxPoint));
            }
            catch (System.Exception) { }
            return pts;
        }

        private static bool Inside(List<Point3d> poly, Point3d p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }

        private static bool Cross(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            double D(Point3d p, Point3d q, Point3d r) => (q.X - p.X) * (r.Y - p.Y) - (q.Y - p.Y) * (r.X - p.X);
            double d1 = D(c, d, a), d2 = D(c, d, b), d3 = D(a, b, c), d4 = D(a, b, d);
            return (d1 * d2 <= 0) && (d3 * d4 <= 0) && !(d1 == 0 && d2 == 0 && d3 == 0 && d4 == 0);
        }

        private static bool Crosses(List<Point3d> path, List<Point3d> lines, bool closed)
        {
            int n = closed ? lines.Count : lines.Count - 1;
            for (int i = 0; i + 1 < path.Count; i++)
                for (int k = 0; k < n; k++)
                    if (Cross(path[i], path[i + 1], lines[k], lines[(k + 1) % lines.Count])) return true;
            return false;
        }

        /// <summary>Window: every outline point inside; crossing: also any point inside or any edge crossed.</summary>
        private IEnumerable<SelectedObject> ByArea(List<Point3d> poly, bool crossing, SelectionFilter filter, SelectionMethod m) =>
            Candidates(Entities(false), filter).Where(e =>
            {
                var o = Outline(e);
                if (o.Count == 0) return false;
                return o.All(p => Inside(poly, p)) || crossing && (o.Any(p => Inside(poly, p)) || Crosses(o, poly, true));
            }).Select(e => Sel(e, m));

        private IEnumerable<SelectedObject> ByFence(List<Point3d> fence, SelectionFilter filter) =>
            Candidates(Entities(false), filter).Where(e => { var o = Outline(e); return o.Count > 1 && Crosses(o, fence, false); })
                .Select(e => Sel(e, SelectionMethod.Fence));

        private static bool IsOnLockedLayer(Entity e) =>
            !e.LayerId.IsNull && e.LayerId.GetObject(OpenMode.ForRead) is LayerTableRecord l && l.IsLocked;
        #endregion

        #region View and display
        public ObjectId ActiveViewportId
        {
            get { var t = (ViewportTable)Db.ViewportTableId.GetObject(OpenMode.ForRead); return t.Has("*Active") ? t["*Active"] : ObjectId.Null; }
        }

        /// <summary>A copy of the current view; at first it shows the drawing's extents.</summary>
        public ViewTableRecord GetCurrentView()
        {
            if (_view == null)
            {
                _view = new ViewTableRecord();
                var pts = Entities(false).SelectMany(e => e.Bounds is Extents3d x ? new[] { x.MinPoint, x.MaxPoint } : new Point3d[0]).ToList();
                if (pts.Count > 0)
                {
                    double x0 = pts.Min(p => p.X), x1 = pts.Max(p => p.X), y0 = pts.Min(p => p.Y), y1 = pts.Max(p => p.Y);
                    _view.CenterPoint = new Point2d((x0 + x1) / 2, (y0 + y1) / 2);
                    _view.Height = Math.Max(y1 - y0, (x1 - x0) * 0.75) * 1.1 + 1e-6;
                    _view.Width = _view.Height / 0.75;
                }
            }
            return new ViewTableRecord { CenterPoint = _view.CenterPoint, Height = _view.Height, Width = _view.Width, ViewDirection = _view.ViewDirection, Target = _view.Target };
        }

        public void SetCurrentView(ViewTableRecord value)
        {
            _view = new ViewTableRecord { CenterPoint = value.CenterPoint, Height = value.Height, Width = value.Width, ViewDirection = value.ViewDirection, Target = value.Target };
            // Each call prints a line to standard output, which AutoCAD does not do when the view
            // is set.
            CommandLine.Write(string.Format(CultureInfo.InvariantCulture, "\n[View] center {0}, height {1:0.####}, width {2:0.####}", value.CenterPoint, value.Height, value.Width));
        }

        public void DrawVector(Point3d from, Point3d to, int color, bool drawHighlighted) => Vectors.Add((from, to, color, drawHighlighted));

        /// <summary>Draws the vectors of a result buffer: colour (Int16, negative for highlighted) followed by point pairs, transformed.</summary>
        public void DrawVectors(ResultBuffer rb, Matrix3d transform)
        {
            int color = 7;
            Point3d? start = null;
            foreach (TypedValue tv in rb)
            {
                if (tv.Value is Point3d || tv.Value is Point2d)
                {
                    Point3d p = tv.Value is Point2d q ? new Point3d(q.X, q.Y, 0) : (Point3d)tv.Value;
                    if (start == null) start = p.TransformBy(transform);
                    else { DrawVector(start.Value, p.TransformBy(transform), Math.Abs(color), color < 0); start = null; }
                }
                else if (tv.Value is short || tv.Value is int) { color = Convert.ToInt32(tv.Value); start = null; }
            }
        }

        /// <summary>A regen clears the drawn vectors.</summary>
        public void Regen() => Vectors.Clear();
        /// <summary>
        /// This stub leaves the body empty, so nothing is repainted, unlike AutoCAD, which
        /// refreshes the display here.
        /// </summary>
        public void UpdateScreen() { }
        /// <summary>
        /// Here the stored view is only dropped, so the next GetCurrentView fits the drawing
        /// extents again; AutoCAD instead reloads the current view from the viewport records in the
        /// database.
        /// </summary>
        public void UpdateTiledViewportsFromDatabase() { _view = null; }
        public void UpdateTiledViewportsInDatabase()
        {
            var v = GetCurrentView();
            ObjectId id = ActiveViewportId;
            if (id.IsNull) return;
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var vp = (ViewportTableRecord)tr.GetObject(id, OpenMode.ForWrite);
                vp.CenterPoint = v.CenterPoint; vp.Height = v.Height; vp.Width = v.Width;
                tr.Commit();
            }
        }
        #endregion
    }

    /// <summary>Evaluates a selection filter (DXF codes with -4 operators) on an entity.</summary>
    internal static class Filter
    {
        internal static bool Matches(Entity e, TypedValue[] values)
        {
            int i = 0;
            return All(e, values, ref i, null);
        }

        // Reads items up to the closing operator; op: AND, OR, XOR, NOT or null for the whole list.
        private static bool All(Entity e, TypedValue[] v, ref int i, string op)
        {
            var results = new List<bool>();
            string relation = null;
            while (i < v.Length)
            {
                TypedValue tv = v[i++];
                if (tv.TypeCode == -4)
                {
                    string s = Convert.ToString(tv.Value).Trim().ToUpperInvariant();
                    if (s.StartsWith("<")) { results.Add(All(e, v, ref i, s.Substring(1))); continue; }
                    if (s.EndsWith(">")) break;
                    relation = s;
                    continue;
                }
                results.Add(One(e, tv, relation));
                relation = null;
            }
            switch (op)
            {
                case "OR": return results.Any(r => r);
                case "XOR": return results.Count(r => r) == 1;
                case "NOT": return !results.All(r => r);
                default: return results.All(r => r);
            }
        }

        private static bool One(Entity e, TypedValue tv, string relation)
        {
            string s = Convert.ToString(tv.Value, CultureInfo.InvariantCulture);
            switch (tv.TypeCode)
            {
                case 0: return Wild(e.GetRXClass().DxfName, s);
                case 8: return Wild(e.Layer, s);
                case 6: return Wild(e.Linetype, s);
                case 2: return e is BlockReference br && Wild(br.Name, s);
                case 62: return Compare(e.ColorIndex, Convert.ToDouble(tv.Value), relation);
                case 67: return Compare(Layout(e) == "Model" ? 0 : 1, Convert.ToDouble(tv.Value), relation);
                case 410: return Wild(Layout(e), s);
                case 100: for (var c = e.GetRXClass(); c != null; c = c.MyParent) if (Wild(c.Name, s)) return true; return false;
                case 70: int flags = e is Polyline3d p3 ? 8 | (p3.Closed ? 1 : 0) : e is Curve cv && (e is Polyline || e is Polyline2d) && cv.Closed ? 1 : 0, v = Convert.ToInt32(tv.Value);
                    return relation == "&=" ? (flags & v) == v : relation == "&" ? (flags & v) != 0 : Compare(flags, v, relation);
                case -3: return true; // XData follows: the 1001 items test its applications
                case 1001: return e.XData != null && e.XData.AsArray().Any(x => x.TypeCode == 1001 && Wild(Convert.ToString(x.Value), s));
                // Any group code not handled above never matches in this stub, unlike AutoCAD,
                // whose selection filters accept many more group codes.
                default: return false;
            }
        }

        private static string Layout(Entity e)
        {
            if (!(e.OwnerId.GetObject(OpenMode.ForRead) is BlockTableRecord b) || !b.IsLayout) return "";
            return ((DatabaseServices.Layout)b.LayoutId.GetObject(OpenMode.ForRead)).LayoutName;
        }

        private static bool Compare(double a, double b, string relation)
        {
            switch (relation)
            {
                case "*": return true;
                case "!=": case "/=": case "<>": return a != b;
                case "<": return a < b;
                case "<=": return a <= b;
                case ">": return a > b;
                case ">=": return a >= b;
                default: return a == b;
            }
        }

        /// <summary>The host's wildcard match: comma-separated patterns with * ? # @ . ~ [...] and ` as escape.</summary>
        internal static bool Wild(string text, string pattern)
        {
            text = text ?? "";
            foreach (string pat in Regex.Split(pattern ?? "", "(?<!`),"))
            {
                bool not = pat.StartsWith("~");
                var rx = new System.Text.StringBuilder("^");
                string p = not ? pat.Substring(1) : pat;
                for (int k = 0; k < p.Length; k++)
                {
                    char ch = p[k];
                    switch (ch)
                    {
                        case '*': rx.Append(".*"); break;
                        case '?': rx.Append('.'); break;
                        case '#': rx.Append("[0-9]"); break;
                        case '@': rx.Append("[A-Za-z]"); break;
                        case '.': rx.Append("[^A-Za-z0-9]"); break;
                        case '`': if (k + 1 < p.Length) rx.Append(Regex.Escape(p[++k].ToString())); break;
                        case '[': int end = p.IndexOf(']', k); if (end < 0) { rx.Append("\\["); break; } rx.Append('[').Append(p.Substring(k + 1, end - k - 1).Replace("~", "^").Replace("\\", "\\\\")).Append(']'); k = end; break;
                        default: rx.Append(Regex.Escape(ch.ToString())); break;
                    }
                }
                if (Regex.IsMatch(text, rx.Append('$').ToString(), RegexOptions.IgnoreCase) != not) return true;
            }
            return false;
        }
    }
}
