/*
 * Computes the net area of a closed curve by subtracting the areas of smaller polygons that lie
 * inside it. The curve constructors capture the top transaction and the settings, then GetIslands
 * reads the curve's profile and code. Only when the object data marks the curve as an area does it
 * gather candidates through GetInnerPolygons, rank each one with Islands.IsIslandOf into island,
 * exclude and identic lists, prune nested islands and sum what remains. GetInnerPolygons picks
 * candidates by a plain window, by a window around an outline shifted by an offset factor (built
 * in HPVersetz), or by window plus fence. The other constructors only store the values they are
 * given.
 */
using Bricscad.EditorInput;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.SelraTix;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Bricscad.ApplicationServices;

namespace braraVia.Analyse
{
    public class IslandData
    {
        /// <summary>
        /// Area enclosed by the outer curve, taken from Curve.Area in GetIslands or passed in
        /// directly.
        /// </summary>
        double _AreaGeometry;
        /// <summary>
        /// Sum of the island areas kept after nesting is pruned; stays zero unless the data check
        /// passes and at least one island survives.
        /// </summary>
        double _AreaIslands;
        string _Code;
        string _Profile;
        /// <summary>
        /// Read from the INSEL_KENN field and handed to IsIslandOf, where the value 1 switches to
        /// the overlay-type table.
        /// </summary>
        int _IslandType;
        /// <summary>
        /// Candidates ranked 2 or higher that are still outermost after RemoveNested.
        /// </summary>
        ObjectIdCollection _Islands;
        /// <summary>
        /// Candidates ranked 0 by IsIslandOf, i.e. not smaller than the outer area after rounding.
        /// </summary>
        ObjectIdCollection _Identic;
        /// <summary>
        /// Candidates ranked 3 or higher.
        /// </summary>
        ObjectIdCollection _Exclude;
        bool _ValidData;
        /// <summary>
        /// Set as soon as the curve is closed with positive area, even if the data check later
        /// fails.
        /// </summary>
        bool _ValidTopology;
        IslandSettings _Settings;
        /// <summary>
        /// One filter shared by every selection in this class, built once in the static
        /// constructor.
        /// </summary>
        static readonly SelectionFilter _Filter;
        /// <summary>
        /// Top transaction of the curve's database at construction time; only RemoveNested uses it,
        /// to build PolygonArea objects.
        /// </summary>
        Transaction _Trans;

        public double AreaIslands { get { return _AreaIslands; } }
        public double AreaGeometry { get { return _AreaGeometry; } }
        /// <summary>
        /// For example, an outer area of 100 with islands totalling 30 gives 70.
        /// </summary>
        public double Area { get { return AreaGeometry - AreaIslands; } }
        public int IslandType { get { return _IslandType; } }
        public ObjectIdCollection Islands { get { return _Islands; } }
        public ObjectIdCollection Identic { get { return _Identic; } }
        public ObjectIdCollection Exclude { get { return _Exclude; } }
        public bool ValidData { get { return _ValidData; } }
        public bool ValidTopology { get { return _ValidTopology; } }

        static IslandData()
        {
            _Filter = new SelectionFilter(Filter.AllScPolygonsOfModelspace);
        }

        /// <summary>
        /// Every other constructor chains here, so the three collections are never null before
        /// Clear or GetIslands add to them.
        /// </summary>
        private IslandData()
        {
            _Islands = new ObjectIdCollection();
            _Identic = new ObjectIdCollection();
            _Exclude = new ObjectIdCollection();
        }

        /// <summary>
        /// Runs the whole search during construction, using the settings stored in the curve's
        /// database, so the object is complete on return.
        /// </summary>
        public IslandData(Curve oCurve) : this()
        {
            _Trans = oCurve.Database.TransactionManager.TopTransaction;
            _Settings = IslandSettings.FromDatabase(oCurve.Database);
            GetIslands(oCurve);
        }

        /// <summary>
        /// Same as above, but the caller's settings choose the selection method and segmentation
        /// angle.
        /// </summary>
        public IslandData(Curve oCurve, IslandSettings oSettings) : this()
        {
            _Trans = oCurve.Database.TransactionManager.TopTransaction;
            _Settings = oSettings;
            GetIslands(oCurve);
        }

        /// <summary>
        /// Wraps two known areas without searching; both validity flags stay false and Area is
        /// AreaOuter minus AreaInner.
        /// </summary>
        public IslandData(double AreaOuter, double AreaInner) : this()
        {
            _AreaGeometry = AreaOuter;
            _AreaIslands = AreaInner;
            _Code = null;
            _Profile = null;
            _IslandType = 0;
            _ValidTopology = false;
            _ValidData = false;
        }

        /// <summary>
        /// Rebuilds a fully known state; the passed collections are stored by reference and replace
        /// the empty ones from the private constructor.
        /// </summary>
        public IslandData(double nAreaGeometry, double nAreaIslands, string sCode, string sProfile,
                         int nIslandType, ObjectIdCollection oIslands, ObjectIdCollection oIdentic, ObjectIdCollection oExclude,
                         bool lValidData, bool lValidTopology) : this()
        {
            _AreaGeometry = nAreaGeometry;
            _AreaIslands = nAreaIslands;
            _Code = sCode;
            _Profile = sProfile;
            _IslandType = nIslandType;
            _Islands = oIslands;
            _Identic = oIdentic;
            _Exclude = oExclude;
            _ValidTopology = lValidTopology;
            _ValidData = lValidData;
        }

        /// <summary>
        /// GetIslands calls this first, so any failed check leaves zero areas, empty lists and both
        /// flags false.
        /// </summary>
        public void Clear()
        {
            _AreaGeometry = 0;
            _AreaIslands = 0;
            _Code = null;
            _Profile = null;
            _IslandType = 0;
            _ValidTopology = false;
            _ValidData = false;
            _Islands.Clear();
            _Exclude.Clear();
            _Identic.Clear();
        }

        /// <summary>
        /// Both outputs start empty, so a method not listed below or a failure inside a case
        /// returns no candidates.
        /// </summary>
        public static void GetInnerPolygons(Curve oCurve, IslandSettings settings, out Point3dCollection lstPoints, out IEnumerable<ObjectId> lstIslands)
        {
            lstPoints = new Point3dCollection();
            lstIslands = new ObjectId[] { };

            switch (settings.Method)
            {
                case IslandSettingsType.UsingWindow:
                    // The selection below works on screen, so the curve is brought into view
                    // first.
                    View.EnsureVisible(oCurve);
                    // The window is the curve's outline broken into points, with arcs split
                    // according to AngleForSegmentation.
                    lstIslands = Selection.WindowByFilter(Pline.GetPoints(oCurve, settings.AngleForSegmentation), _Filter);
                    break;
                case IslandSettingsType.UsingOffset:
                    try
                    {
                        var p = Pline.GetPoints(oCurve, settings.AngleForSegmentation).ToArray().ToList();
                        // The shift distance comes from this user setting, with 0.002 used when it
                        // is missing or empty; text that fails to parse makes TryParse set factVsz
                        // to 0, leaving the outline unshifted.
                        string strFactVsz = ScProduct.GetUserSettingAsString("CAD", "VERSATZFAKTOR");
                        var factVsz = 0.002;
                        if (strFactVsz != null && strFactVsz.Length > 0)
                        {
                            var ok = double.TryParse(strFactVsz, out factVsz);
                        }

                        // Clockwise outlines shift to the left of each edge and others to the
                        // right, so both move to the same side relative to the interior.
                        if (Pline.IsClockwise(oCurve) == true)
                        {
                            lstPoints = HPVersetz(p, factVsz, true);
                        }
                        else
                        {
                            lstPoints = HPVersetz(p, factVsz, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        string sErr = ex.Message;
                    }
                    lstIslands = Selection.WindowByFilter(lstPoints, _Filter);
                    
                    break;
                case IslandSettingsType.UsingFence:
                    try
                    {
                        // Ids found inside the polygon are gathered first, so the fence pass below
                        // can skip them.
                        var lstInter = new List<ObjectId>();
                        lstPoints = Pline.GetPoints(oCurve, settings.AngleForSegmentation);
                        View.EnsureVisible(oCurve);
                        PromptSelectionResult SelRes2 = Docs.CurrentEd.SelectWindowPolygon(lstPoints, _Filter);
                        if (SelRes2.Status == Bricscad.EditorInput.PromptStatus.OK)
                        {
                            if(SelRes2.Value.Count>0) lstInter.AddRange(SelRes2.Value.GetObjectIds());
                        }

                        // Segment collection of the outer curve, used for the containment test.
                        var polyArea = new PlineSegmentCollection(oCurve);

                        // The fence finds polygons that cross the outline itself.
                        PromptSelectionResult SelRes = Docs.CurrentEd.SelectFence(lstPoints, _Filter);
                        if (SelRes.Status == Bricscad.EditorInput.PromptStatus.OK)
                        {
                            if (SelRes.Value.Count>0)
                            {
                                bool isValid;
                                foreach (var id in SelRes.Value.GetObjectIds())
                                {
                                    // Skips the outer curve and any id the window already found.
                                    if (id != oCurve.ObjectId && !lstInter.Contains(id))
                                    {
                                        isValid = true;
                                        // Each segmentation point of the outer curve is checked
                                        // against polyArea; the first point outside rejects the
                                        // id.
                                        foreach (Point3d item in Pline.GetPoints(oCurve, settings.AngleForSegmentation))
                                        {
                                            if (polyArea.Contains(item) == false)
                                            {
                                                isValid = false;
                                                break;
                                            }
                                        }
                                        if (isValid) lstInter.Add(id);
                                    }
                                }
                            }
                        }
                        // Reached only if nothing threw; an exception leaves the initial empty
                        // array.
                        lstIslands = lstInter;
                    }
                    catch
                    {

                    }

                    break;
            }
        }

        /// <summary>
        /// Fills every field for oCurve; open curves and zero or negative areas end with the
        /// cleared state.
        /// </summary>
        private void GetIslands(Curve oCurve)
        {
            DataRecord data = null;
            Clear();
            if (oCurve != null)
            {
                if (oCurve.Closed)
                {
                    _AreaGeometry = oCurve.Area;
                    if (_AreaGeometry > 0)
                    {
                        _ValidTopology = true;
                        _Profile = ScObj.GetScProf(oCurve);
                        _Code = ScObj.GetScCode(oCurve);
                        // Falls back to the active profile when the curve has none.
                        if (_Profile == null || _Profile == "") _Profile = ObjectProfiles.ActiveProfileID;
                        // Needs a non-empty profile and code and a record holding exactly the two
                        // requested fields with FLAECHE equal to "1"; otherwise ValidData stays
                        // false and no islands are searched.
                        if (_Profile != null && _Profile != "" && _Code != null && _Code != "" && (data = ObjectManager.FieldsGet(_Profile, _Code, new string[] { "INSEL_KENN", "FLAECHE" }, false)) != null && data.Count == 2 && data.ContainsKey("FLAECHE") && data["FLAECHE"] != null && data["FLAECHE"].ToString() == "1")
                        {
                            _IslandType = Common.Convert.ToInt(data["INSEL_KENN"]);
                            _ValidData = true;
                            IEnumerable<ObjectId> lstIslands;
                            Point3dCollection lstPoints;
                            GetInnerPolygons(oCurve, _Settings, out lstPoints, out lstIslands);
                            if (lstIslands != null && lstIslands.Count() > 0)
                            {
                                // Keeps each island's area by id, so the sum after pruning does
                                // not reopen any object.
                                var dicArea = new PolygonAreaCollection();
                                _AreaIslands = 0;

                                foreach (ObjectId oId in lstIslands)
                                {
                                    // Selections can return the outer curve itself, which must not
                                    // count as its own island.
                                    if (oId != oCurve.ObjectId)
                                    {
                                        // Candidates that are not curves are skipped.
                                        var oIsland = oId.GetObject(OpenMode.ForRead) as Curve;
                                        if (oIsland == null)
                                        {
                                            continue;
                                        }
                                        using (oIsland)
                                        {
                                            // Rank 0 goes to Identic; 3 and 4 go to Islands and
                                            // Exclude; 2 goes to Islands only; 1, -1 and -2 are
                                            // dropped. For example, a candidate of area 120 inside
                                            // an outer area of 100 ranks 0 and is not subtracted.
                                            int iCompare = braraVia.Analyse.Islands.IsIslandOf(_Profile, _Code, _AreaGeometry, _IslandType, oIsland);
                                            if (iCompare == 0)
                                            {
                                                _Identic.Add(oId);
                                            }
                                            else
                                            {
                                                if (iCompare >= 3)
                                                {
                                                    _Islands.Add(oId);
                                                    _Exclude.Add(oId);
                                                    dicArea.Add(oId, oIsland.Area);
                                                }
                                                else
                                                {
                                                    if (iCompare > 1)
                                                    {
                                                        _Islands.Add(oId);
                                                        dicArea.Add(oId, oIsland.Area);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                                // Pruning is only meaningful with at least two islands.
                                if (_Islands.Count > 1)
                                {
                                    RemoveNested();
                                }

                                if (_Islands.Count > 0)
                                {
                                    if (_Islands.Count == 1)
                                    {
                                        Docs.CurrentEd.WriteMessage("\nEine Insel gefunden\n");
                                    }
                                    else
                                    {
                                        if (_Islands.Count > 1)
                                        {
                                            Docs.CurrentEd.WriteMessage("\n" + _Islands.Count.ToString() + " Inseln gefunden\n");
                                        }
                                    }

                                    foreach (ObjectId id in _Islands)
                                    {
                                        // Only ids kept by RemoveNested are summed; islands of 20
                                        // and 10, with a 5 inside the 20, give 30, not 35.
                                        _AreaIslands += dicArea[id].Area;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the outermost islands. Each island's outline serves as a window that lists
        /// the polygons inside it. Working from the largest area down, any remaining island inside
        /// a kept one is dropped along with everything inside that island.
        /// </summary>
        private void RemoveNested()
        {
            if (_Islands.Count > 1)
            {
                var dicIslands = new Dictionary<PolygonArea, IEnumerable<ObjectId>>();
                foreach (ObjectId oId in _Islands)
                {
                    var polyArea = new PolygonArea(oId, _Trans);
                    dicIslands.Add(polyArea, Selection.WindowByFilter(polyArea.Points, _Filter));
                }
                // Sorting by descending area puts a container before anything it holds, because a
                // polygon inside another is smaller.
                var lstBiggestOnly = dicIslands.OrderByDescending(i => i.Key.Area).ToList();
                var lstTemp = new List<KeyValuePair<PolygonArea, IEnumerable<ObjectId>>>();
                do
                {
                    var item = lstBiggestOnly[0];
                    lstTemp.Add(item);
                    lstBiggestOnly.RemoveAt(0);
                    foreach (var compare in lstBiggestOnly.ToArray())
                    {
                        // The ToArray snapshot can still hold entries already removed in this pass
                        // through another entry's contents; those are skipped.
                        if (!lstBiggestOnly.Select(i => i.Key.Polygon).Contains(compare.Key.Polygon)) continue;
                        if (item.Value.Contains(compare.Key.Polygon))
                        {
                            // Everything nested inside compare is removed too, even when item's
                            // own window did not list it.
                            foreach (ObjectId id in compare.Value)
                            {
                                for (int i = lstBiggestOnly.Count - 1; i >= 0; i--)
                                    if (lstBiggestOnly[i].Key.Polygon == id) lstBiggestOnly.RemoveAt(i);
                            }
                            // If compare was already removed through its own window list, Remove
                            // returns false and changes nothing.
                            lstBiggestOnly.Remove(compare);
                        }
                    }
                } while (lstBiggestOnly.Count > 0);
                // Islands is rebuilt from the kept entries in descending-area order.
                _Islands.Clear();
                lstTemp.ForEach(i => _Islands.Add(i.Key.Polygon));
            }
        }

        /// <summary>
        /// Maps Atan2's range (-π, π] onto [0, 2π); from (0,0) to (0,-1) gives -π/2, returned as
        /// 3π/2.
        /// </summary>
        private static double AbsAngle(Point2d p1, Point2d p2)
        {
            var angle = Angle(p1, p2);
            return angle < 0 ? angle + (2 * Math.PI) : angle; // Quadranten Beachtung
        }

        /// <summary>
        /// SCHNITT VON DREIEFKSSCHENKEL 
        /// DREIECKS SCHENKEL AUF 4 PKTE VERLÄNGERT 
        /// </summary>
        /// <param name="pktLst"></param>
        /// <param name="factVsz"></param>
        /// <param name="negativ"></param>
        /// <returns></returns>
        private static Point3dCollection HPVersetz(List<Point3d> pktLst, double factVsz, bool negativ)
        {
            // Builds the shifted outline: each edge moves sideways by factVsz, consecutive shifted
            // edges are extended until they meet, and the meeting points become the new vertices.
            var angleList = new List<double>();
            var pointList = new List<Point3d>();
            var list = new List<Point3d>();

            // Points closer together than factVsz would give very short edges with unstable
            // angles, so they are thinned out first. An empty list makes Last() below throw.
            pktLst = PktLstBereinigen(pktLst, factVsz);
            double sp;

            // angleList[i] is the direction of edge i→i+1; the closing edge last→first is added
            // after the loop, so n points give n angles.
            for (int i = 0; i < pktLst.Count - 1; i++)
            {
                sp = AbsAngle(new Point2d(pktLst[i].X, pktLst[i].Y), new Point2d(pktLst[i + 1].X, pktLst[i + 1].Y));
                angleList.Add(sp);
            }//(Polygon Rundungsfehler) Winkel von erstem und letztem Punkt
            sp = AbsAngle(new Point2d(pktLst.Last().X, pktLst.Last().Y), new Point2d(pktLst.First().X, pktLst.First().Y));
            angleList.Add(sp);

            // Each edge adds its shifted start and end, so n edges give 2n points. Edge
            // (0,0)→(10,0) has angle 0; with negativ false and factVsz 0.002 the direction is
            // -π/2, giving (0,-0.002) and (10,-0.002).
            for (int i = 0; i < pktLst.Count; i++)
            {
                // e.g. Angle = 3.14 (180 deg);invert = 1.57; direction = invert - 1.57;
                sp = angleList[i];
                // HP (ON / INSIDE PT)
                var ap2 = Polar(new Point2d(pktLst[i].X, pktLst[i].Y), negativ ? (sp + (Math.PI / 2)) : (sp - (Math.PI / 2)), factVsz);  //#1 ON PT
                pointList.Add(new Point3d(ap2.X, ap2.Y, 0));
                // POINT POINT
                if (i < pktLst.Count - 1)
                {
                    ap2 = Polar(new Point2d(pktLst[i + 1].X, pktLst[i + 1].Y), negativ ? (sp + (Math.PI / 2)) : (sp - (Math.PI / 2)), factVsz); //#2 ON PT
                }
                // The closing edge ends at the first point.
                if (i == pktLst.Count - 1)
                {
                    ap2 = Polar(new Point2d(pktLst[0].X, pktLst[0].Y), negativ ? (sp + (Math.PI / 2)) : (sp - (Math.PI / 2)), factVsz);  //#2 ON PT
                }
                pointList.Add(new Point3d(ap2.X, ap2.Y, 0));
            }

            // After the reversal, each pair (i, i+1) still belongs to one edge, now with the end
            // point first.
            pointList.Reverse(); // Punktlist kombinieren / Umdrehen

            var points = new Point3dCollection();
            Polyline pLine1, pLine2;
            // Consecutive shifted edges are intersected as infinite lines (ExtendBoth) to find the
            // shifted corner; i runs 0, 2, …, 2n-4, giving n-1 corners. Parallel edges have no
            // intersection, so the second point of the first edge is used instead.
            for (int i = 0; i < pointList.Count - 3; i += 2)
            {
                pLine1 = new Polyline();
                pLine2 = new Polyline();
                pLine1.AddVertexAt(0, new Point2d(pointList[i].X, pointList[i].Y), 0, 0, 0);
                pLine1.AddVertexAt(1, new Point2d(pointList[i + 1].X, pointList[i + 1].Y), 0, 0, 0);
                pLine2.AddVertexAt(0, new Point2d(pointList[i + 2].X, pointList[i + 2].Y), 0, 0, 0);
                pLine2.AddVertexAt(1, new Point2d(pointList[i + 3].X, pointList[i + 3].Y), 0, 0, 0);

                points = new Point3dCollection();
                try
                {
                    // If the helper throws, Polyline.IntersectWith is used directly.
                    Objects.IntersectWith(pLine1, pLine2, Intersect.ExtendBoth, points);
                }
                catch
                {
                    pLine1.IntersectWith(pLine2, Intersect.ExtendBoth, points, IntPtr.Zero, IntPtr.Zero);
                }
                if (points.Count > 0)
                {
                    list.Add(points[0]);
                }
                else
                {
                    list.Add(pointList[i + 1]);
                }
            }

            // The corners are turned back into forward order before the last corner is appended.
            list.Reverse();// Überschuss Verlängert Liste wird umgedreht
            // The closing corner joins the last shifted edge (the final pair of pointList) with
            // the first pair.
            pLine1 = new Polyline();
            pLine1.AddVertexAt(0, new Point2d(pointList[pointList.Count - 2].X, pointList[pointList.Count - 2].Y), 0, 0, 0);
            pLine1.AddVertexAt(1, new Point2d(pointList[pointList.Count - 1].X, pointList[pointList.Count - 1].Y), 0, 0, 0);
            pLine2 = new Polyline();
            pLine2.AddVertexAt(0, new Point2d(pointList[0].X, pointList[0].Y), 0, 0, 0);
            pLine2.AddVertexAt(1, new Point2d(pointList[1].X, pointList[1].Y), 0, 0, 0);

            points = new Point3dCollection();
            try
            {
                Objects.IntersectWith(pLine1, pLine2, Intersect.ExtendBoth, points);
            }
            catch
            {
                pLine1.IntersectWith(pLine2, Intersect.ExtendBoth, points, IntPtr.Zero, IntPtr.Zero);
            }

            if (points.Count > 0)
            {
                list.Add(points[0]);
            }
            else
            {
                list.Add(pointList[1]);
            }
            pLine1.Dispose();
            pLine2.Dispose();
            // Clockwise input gets one more reversal of the point order.
            if (negativ)
            {
                list.Reverse();
            }

            var pointsList = new Point3dCollection();
            foreach (var item in list)
            {
                pointsList.Add(item);
            }
            return pointsList;
        }

        /// <summary>
        /// Bereinigt Punkliste vor der Versetzung, wenn Punkte zu nah liegen 
        /// </summary>
        /// <param name="pktLst"></param>
        /// <param name="factVsz"></param>
        /// <returns></returns>
        private static List<Point3d> PktLstBereinigen(List<Point3d> pktLst, double factVsz)
        {
            // Keeps the first point, then skips ahead from each following point while it lies
            // within |factVsz| of the last kept point, measured in XY only. The last input point
            // is always kept, even when close. With 0.002, (0,0),(0.001,0),(5,0) becomes
            // (0,0),(5,0).
            var pList = new List<Point3d>();
            int i = 0;

            if (pktLst.Count == 0) return pList;

            var oldPoint = pktLst[i];
            pList.Add(oldPoint);
            i = 1;
            for (; i < pktLst.Count; i++)
            {
                var actPoint = pktLst[i];
                var nDistance = Distance(oldPoint, actPoint);
                while (i < pktLst.Count - 1 && nDistance < Math.Abs(factVsz))
                {
                    i++;
                    actPoint = pktLst[i];
                    nDistance = Distance(oldPoint, actPoint);
                }
                pList.Add(actPoint);
                oldPoint = actPoint;

            }
            return pList;
        }

        /// <summary>
        /// Liefert Schnittpunkt von Schenker (Dreieck)
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        public static Point3d? GetIntersection(Polyline line1, Polyline line2)
        {
            var points = new Point3dCollection();
            // OnBothOperands counts only crossings within both segments, unlike the ExtendBoth
            // used in HPVersetz; null is returned when there are none.
            line1.IntersectWith(line2, Intersect.OnBothOperands, points, IntPtr.Zero, IntPtr.Zero);

            if (points.Count > 0)
            {
                return points[0];
            }
            return null;
        }

        private static double Angle(Point2d p1, Point2d p2)
        {
            // Result lies in (-π, π] and is measured from the positive X axis.
            return Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
        }

        private static Point2d Polar(Point2d p, double angle, double distance)
        {
            // Point reached from p by moving distance along angle, in radians.
            return new Point2d(p.X + distance * Math.Cos(angle), p.Y + distance * Math.Sin(angle));
        }

        private static double Distance(Point3d p1, Point3d p2)
        {
            // Planar distance; Z is ignored.
            return Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
        }
    }
}
