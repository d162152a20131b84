// Stand-in for the AutoCAD host's own commands that make input and show output: LINE, PLINE,
// CIRCLE, POINT, TEXT, MTEXT, BLOCK, INSERT, REGION, BOX, XDATA, LAYER, LIST, SAVE, OPEN and NETLOAD. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using CoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.Host
{
    internal static class HostCommands
    {
        private static Document Doc => CoreApp.DocumentManager.MdiActiveDocument;
        private static Editor Ed => Doc.Editor;

        internal static Action Find(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "LINE": return Line;
                case "PLINE": return PLine;
                case "CIRCLE": return Circle;
                case "POINT": return Point;
                case "TEXT": return Text;
                case "MTEXT": return MultilineText;
                case "BLOCK": return Block;
                case "INSERT": return Insert;
                case "REGION": return Region;
                case "BOX": return Box;
                case "XDATA": return XData;
                case "LAYER": return Layer;
                case "LIST": return List;
                case "SAVE": case "SAVEAS": return Save;
                case "OPEN": return Open;
                case "NETLOAD": return () => { var r = Ed.GetString("\nAssembly file name: "); if (r.Status == PromptStatus.OK) Program.NetLoad(r.StringResult); };
                default: return null;
            }
        }

        /// <summary>Adds the entity to the current space on the current layer.</summary>
        private static void Append(Entity e)
        {
            Database db = Doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                e.SetDatabaseDefaults(db);
                space.AppendEntity(e);
                tr.AddNewlyCreatedDBObject(e, true);
                tr.Commit();
            }
        }

        private static void Line()
        {
            var first = Ed.GetPoint("\nSpecify first point: ");
            if (first.Status != PromptStatus.OK) return;
            Point3d start = first.Value, prev = first.Value;
            int n = 0;
            while (true)
            {
                // Unlike AutoCAD's LINE, Undo removes nothing in this stub: it only reports that
                // there is nothing to undo, where AutoCAD takes back the last segment.
                var o = new PromptPointOptions("\nSpecify next point or [" + (n >= 2 ? "Close/" : "") + "Undo]: ", n >= 2 ? "Close Undo" : "Undo") { UseBasePoint = true, BasePoint = prev, AllowNone = true };
                var r = Ed.GetPoint(o);
                if (r.Status == PromptStatus.Keyword && r.StringResult == "Close") { Append(new Line(prev, start)); return; }
                if (r.Status == PromptStatus.Keyword) { Ed.WriteMessage("\nNothing to undo."); continue; }
                if (r.Status != PromptStatus.OK) return;
                Append(new Line(prev, r.Value));
                prev = r.Value;
                n++;
            }
        }

        /// <summary>Points make line segments; A asks for a bulge that makes the next segment an arc; C closes.</summary>
        private static void PLine()
        {
            var first = Ed.GetPoint("\nSpecify start point: ");
            if (first.Status != PromptStatus.OK) return;
            var pl = new Polyline();
            pl.AddVertexAt(0, new Point2d(first.Value.X, first.Value.Y), 0, 0, 0);
            double bulge = 0;
            while (true)
            {
                // Unlike AutoCAD's PLINE, which also offers Halfwidth, Length, Undo and Width,
                // only Arc, Close and Line are offered here.
                var o = new PromptPointOptions("\nSpecify next point or [Arc/Close/Line]: ", "Arc Close Line") { UseBasePoint = true, BasePoint = pl.GetPoint3dAt(pl.NumberOfVertices - 1), AllowNone = true };
                var r = Ed.GetPoint(o);
                if (r.Status == PromptStatus.Keyword)
                {
                    if (r.StringResult == "Close") { pl.SetBulgeAt(pl.NumberOfVertices - 1, bulge); pl.Closed = true; break; }
                    if (r.StringResult == "Line") { bulge = 0; continue; }
                    // Arc asks for a bulge in this stub, unlike AutoCAD, whose Arc mode asks for
                    // the arc's endpoint and stays in arc mode until Line; here the bulge goes
                    // back to 0 after the next point, so only one segment is an arc.
                    var b = Ed.GetDouble("\nSpecify bulge of the arc segment: ");
                    if (b.Status == PromptStatus.OK) bulge = b.Value;
                    continue;
                }
                if (r.Status != PromptStatus.OK) break;
                pl.SetBulgeAt(pl.NumberOfVertices - 1, bulge);
                pl.AddVertexAt(pl.NumberOfVertices, new Point2d(r.Value.X, r.Value.Y), 0, 0, 0);
                bulge = 0;
            }
            if (pl.NumberOfVertices > 1) Append(pl);
        }

        private static void Circle()
        {
            // Only a center and a radius are asked in this stub; AutoCAD's CIRCLE also offers 3P,
            // 2P, Ttr and a Diameter option.
            var c = Ed.GetPoint("\nSpecify center point for circle: ");
            if (c.Status != PromptStatus.OK) return;
            var r = Ed.GetDouble("\nSpecify radius of circle: ");
            if (r.Status == PromptStatus.OK) Append(new Circle(c.Value, Vector3d.ZAxis, r.Value));
        }

        private static void Point()
        {
            var p = Ed.GetPoint("\nSpecify a point: ");
            if (p.Status == PromptStatus.OK) Append(new DBPoint(p.Value));
        }

        private static void Text()
        {
            var p = Ed.GetPoint("\nSpecify start point of text: ");
            if (p.Status != PromptStatus.OK) return;
            double height = Convert.ToDouble(CoreApp.GetSystemVariable("TEXTSIZE"));
            // Unlike AutoCAD's TEXT, no rotation angle is asked and the text gets no justification
            // option; a height that does not parse ends the command here, where AutoCAD asks
            // again.
            var h = Ed.GetString("\nSpecify height <" + height.ToString(CultureInfo.InvariantCulture) + ">: ");
            if (h.Status == PromptStatus.OK && !double.TryParse(h.StringResult, NumberStyles.Float, CultureInfo.InvariantCulture, out height)) return;
            var s = Ed.GetString("\nEnter text: ");
            if (s.Status == PromptStatus.OK) Append(new DBText { Position = p.Value, Height = height, TextString = s.StringResult });
        }

        /// <summary>The command line form of MTEXT: insertion point and contents with their format codes (\P a new paragraph).</summary>
        private static void MultilineText()
        {
            // AutoCAD's command-line MTEXT then asks for the opposite corner of the text box, with
            // options; this stub takes the contents right after the insertion point.
            var p = Ed.GetPoint("\nSpecify insertion point: ");
            if (p.Status != PromptStatus.OK) return;
            var s = Ed.GetString("\nEnter text: ");
            if (s.Status == PromptStatus.OK) Append(new MText { Location = p.Value, Contents = s.StringResult });
        }

        /// <summary>The command line form of BLOCK: the selected entities become the block's, relative to its base point.</summary>
        private static void Block()
        {
            var n = Ed.GetString("\nEnter block name: ");
            if (n.Status != PromptStatus.OK || n.StringResult.Length == 0) return;
            var p = Ed.GetPoint("\nSpecify insertion base point: ");
            if (p.Status != PromptStatus.OK) return;
            var sel = Ed.GetSelection();
            if (sel.Status != PromptStatus.OK) return;
            Database db = Doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                if (bt.Has(n.StringResult)) { Ed.WriteMessage("\nBlock \"" + n.StringResult + "\" already exists."); return; }
                var btr = new BlockTableRecord { Name = n.StringResult };
                bt.Add(btr);
                tr.AddNewlyCreatedDBObject(btr, true);
                foreach (ObjectId id in sel.Value.GetObjectIds())
                {
                    var e = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                    var c = (Entity)e.Clone();
                    c.TransformBy(Matrix3d.Displacement(Point3d.Origin - p.Value));
                    btr.AppendEntity(c);
                    tr.AddNewlyCreatedDBObject(c, true);
                    e.Erase();
                }
                tr.Commit();
            }
        }

        /// <summary>The command line form of INSERT: a reference to a block of the drawing.</summary>
        private static void Insert()
        {
            var n = Ed.GetString("\nEnter block name: ");
            if (n.Status != PromptStatus.OK) return;
            ObjectId block;
            using (Transaction tr = Doc.Database.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(Doc.Database.BlockTableId, OpenMode.ForRead);
                if (!bt.Has(n.StringResult)) { Ed.WriteMessage("\nBlock \"" + n.StringResult + "\" not found."); return; }
                block = bt[n.StringResult];
            }
            var p = Ed.GetPoint("\nSpecify insertion point: ");
            if (p.Status == PromptStatus.OK) Append(new BlockReference(p.Value, block));
        }

        /// <summary>The command line form of REGION: each selected closed curve becomes a region in its place.</summary>
        private static void Region()
        {
            var sel = Ed.GetSelection();
            if (sel.Status != PromptStatus.OK) return;
            var curves = new DBObjectCollection();
            using (Transaction tr = Doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in sel.Value.GetObjectIds()) if (tr.GetObject(id, OpenMode.ForWrite) is Curve c && c.Closed) curves.Add(c);
                var space = (BlockTableRecord)tr.GetObject(Doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                if (curves.Count > 0) foreach (Entity r in DatabaseServices.Region.CreateFromCurves(curves)) { space.AppendEntity(r); tr.AddNewlyCreatedDBObject(r, true); }
                foreach (Curve c in curves) c.Erase();
                tr.Commit();
            }
            Ed.WriteMessage("\n" + curves.Count + " Region" + (curves.Count == 1 ? "" : "s") + " created.");
        }

        /// <summary>The command line form of BOX: a 3d solid from its first corner, its lengths and its height.</summary>
        private static void Box()
        {
            var p = Ed.GetPoint("\nSpecify first corner: ");
            if (p.Status != PromptStatus.OK) return;
            // Unlike AutoCAD's BOX, which asks for the other corner or offers Cube and Length,
            // this stub asks length, width and height in turn.
            var l = new[] { "length", "width", "height" }.Select(n => Ed.GetDouble("\nSpecify " + n + ": ")).ToArray();
            if (l.Any(r => r.Status != PromptStatus.OK)) return;
            var box = new Solid3d();
            box.CreateBox(l[0].Value, l[1].Value, l[2].Value);
            box.TransformBy(Matrix3d.Displacement(p.Value + new Vector3d(l[0].Value, l[1].Value, l[2].Value) / 2 - Point3d.Origin));
            Append(box);
        }

        /// <summary>The command line form of XDATA (Express Tools): a text of an application, registered if new, on an entity.</summary>
        private static void XData()
        {
            // Any object by its handle (the named objects dictionary too), an entity also by L.
            var e = Ed.GetString("\nSelect object: ");
            ObjectId id = e.Status == PromptStatus.OK ? Ed.Resolve(e.StringResult) : ObjectId.Null;
            if (id.IsNull) return;
            var app = Ed.GetString("\nEnter application name: ");
            if (app.Status != PromptStatus.OK || app.StringResult.Length == 0) return;
            var text = Ed.GetString("\nEnter string value: ");
            if (text.Status != PromptStatus.OK) return;
            Database db = Doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead);
                if (!rat.Has(app.StringResult))
                {
                    rat.UpgradeOpen();
                    var rec = new RegAppTableRecord { Name = app.StringResult };
                    rat.Add(rec);
                    tr.AddNewlyCreatedDBObject(rec, true);
                }
                tr.GetObject(id, OpenMode.ForWrite).XData = new ResultBuffer(new TypedValue(1001, app.StringResult), new TypedValue(1000, text.StringResult));
                tr.Commit();
            }
        }

        /// <summary>The command line form of LAYER: ? lists, Make/Set/New/ON/OFF/Lock/Unlock/Color change layers.</summary>
        private static void Layer()
        {
            Database db = Doc.Database;
            var opt = new PromptPointOptions("") { AllowNone = true };
            opt.SetMessageAndKeywords("\nEnter an option [?/Make/Set/New/ON/OFF/Color/Lock/Unlock]: ", "? Make Set New ON OFF Color Lock Unlock");
            while (true)
            {
                var k = Ed.GetPoint(opt);
                if (k.Status != PromptStatus.Keyword) return;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    if (k.StringResult == "?")
                    {
                        foreach (ObjectId id in lt)
                        {
                            var l = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
                            Ed.WriteMessage("\n\"" + l.Name + "\"  " + (l.IsOff ? "Off" : "On") + "  " + (l.IsLocked ? "Locked" : "Unlocked") + "  Color " + l.Color
                                + "  Transparency " + (100 - (int)Math.Ceiling(l.Transparency.Alpha * 100 / 255.0)) + (id == db.Clayer ? "  (current)" : ""));
                        }
                        // The layer filters below the root, nested ones indented, with their expressions.
                        Action<LayerManager.LayerFilter, string> tree = null;
                        tree = (f, indent) => { foreach (var n in f.NestedFilters) { Ed.WriteMessage("\n" + indent + "Filter \"" + n.Name + "\"  " + n.FilterExpression); tree(n, indent + "  "); } };
                        tree(db.LayerFilters.Root, "");
                        tr.Commit();
                        continue;
                    }
                    short color = 7;
                    if (k.StringResult == "Color")
                    {
                        var c = Ed.GetString("\nEnter color number (1-255): ");
                        if (!short.TryParse(c.StringResult, out color) || color < 1 || color > 255) { Ed.WriteMessage("\nInvalid color."); continue; }
                    }
                    var names = Ed.GetString("\nEnter name list of layer(s): ");
                    if (names.Status != PromptStatus.OK) return;
                    foreach (string name in names.StringResult.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0))
                    {
                        bool make = k.StringResult == "Make" || k.StringResult == "New";
                        if (!lt.Has(name))
                        {
                            if (!make) { Ed.WriteMessage("\nCannot find layer \"" + name + "\"."); continue; }
                            lt.UpgradeOpen();
                            var rec = new LayerTableRecord { Name = name };
                            lt.Add(rec);
                            tr.AddNewlyCreatedDBObject(rec, true);
                        }
                        var l = (LayerTableRecord)tr.GetObject(lt[name], OpenMode.ForWrite);
                        switch (k.StringResult)
                        {
                            case "Make": case "Set": db.Clayer = l.ObjectId; break;
                            case "ON": l.IsOff = false; break;
                            case "OFF": l.IsOff = true; break;
                            case "Lock": l.IsLocked = true; break;
                            case "Unlock": l.IsLocked = false; break;
                            case "Color": l.Color = Color.FromColorIndex(ColorMethod.ByAci, color); break;
                        }
                    }
                    tr.Commit();
                }
            }
        }

        private static string F(double d) => d.ToString("0.0000", CultureInfo.InvariantCulture);
        private static string P(Point3d p) => "X=" + F(p.X) + "  Y=" + F(p.Y) + "  Z=" + F(p.Z);

        /// <summary>Every entity of the drawing with its handle, type, layer, geometry, length/area and XData.</summary>
        private static void List()
        {
            // No objects are asked for in this stub, unlike AutoCAD's LIST, which lists only the
            // selected objects.
            Database db = Doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                int n = 0;
                foreach (Entity e in Ed.Entities(true))
                {
                    n++;
                    var s = new List<string> { e.GetRXClass().DxfName + "  Layer: \"" + e.Layer + "\"  Handle = " + e.Handle };
                    switch (e)
                    {
                        case Line l: s.Add("from point, " + P(l.StartPoint)); s.Add("to point, " + P(l.EndPoint)); break;
                        case Circle c: s.Add("center point, " + P(c.Center)); s.Add("radius " + F(c.Radius)); break;
                        case Arc a: s.Add("center point, " + P(a.Center)); s.Add("radius " + F(a.Radius)); break;
                        case Polyline pl:
                            s.Add(pl.Closed ? "Closed" : "Open");
                            for (int i = 0; i < pl.NumberOfVertices; i++)
                                s.Add("at point " + P(pl.GetPoint3dAt(i)) + (pl.GetBulgeAt(i) != 0 ? "  bulge " + F(pl.GetBulgeAt(i)) : ""));
                            break;
                        case DBPoint pt: s.Add("at point " + P(pt.Position)); break;
                        case DBText t: s.Add("text \"" + t.TextString + "\"  height " + F(t.Height)); s.Add("start point " + P(t.Position)); break;
                        case BlockReference br: s.Add("block \"" + br.Name + "\"  at point " + P(br.Position)); break;
                    }
                    if (e is Curve cu)
                    {
                        try { s.Add("length " + F(cu.GetDistanceAtParameter(cu.EndParam))); } catch (System.Exception) { }
                        if (cu.Closed || cu is Circle) try { s.Add("area " + F(cu.Area)); } catch (System.Exception) { }
                    }
                    else if (e.Bounds is Extents3d x) s.Add("extents " + P(x.MinPoint) + " to " + P(x.MaxPoint));
                    if (e.XData != null) s.Add("XData: " + string.Join(" ", e.XData.AsArray().Select(v => "(" + v.TypeCode + " . " + Lisp.Print(v.Value) + ")")));
                    Ed.WriteMessage("\n" + string.Join("\n    ", s));
                }
                Ed.WriteMessage("\n" + n + " entities.");
                tr.Commit();
            }
        }

        private static void Save()
        {
            // SAVEAS asks for no file format in this stub, unlike AutoCAD's command-line SAVEAS;
            // the drawing is always written as DwgVersion.Current.
            var r = Ed.GetString("\nEnter file name <" + Doc.Name + ">: ");
            if (r.Status == PromptStatus.Cancel) return;
            string name = r.StringResult.Length > 0 ? r.StringResult : Doc.Name;
            Doc.Database.SaveAs(name, DwgVersion.Current);
            Doc.Name = Doc.Database.Filename;
            Ed.WriteMessage("\nSaved " + Doc.Name);
        }

        private static void Open()
        {
            var r = Ed.GetString("\nEnter name of drawing to open: ");
            if (r.Status != PromptStatus.OK || r.StringResult.Length == 0) return;
            try { CoreApp.DocumentManager.Open(r.StringResult); Ed.WriteMessage("\nOpened " + Doc.Name); }
            catch (Runtime.Exception e) { Ed.WriteMessage("\n" + e.Message); }
        }
    }
}
