/*
 * Computes the net area of a closed outline by subtracting the areas of the polygons found inside
 * it. A constructor that takes a curve reads the top transaction and the island settings, then
 * runs GetIslands. GetIslands checks the outline's profile and code fields and collects candidate
 * polygons through GetInnerPolygons, by window, offset window or fence selection. It then sorts
 * each candidate by the code Islands.IsIslandOf returns. RemoveNested keeps only the outermost
 * islands, and their areas are summed into AreaIslands. The remaining static helpers build the
 * offset outline used by the offset selection method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.Common;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
namespace braraVia.Analyse
{
	public class IslandData
	{
		/// <summary>
		/// Area of the outline itself; it stays zero unless the curve is closed.
		/// </summary>
		double _AreaGeometry;
		/// <summary>
		/// Sum of the areas of the islands left after RemoveNested.
		/// </summary>
		double _AreaIslands;
		string _Code;
		string _Profile;
		/// <summary>
		/// Value of the INSEL_KENN field, passed on to Islands.IsIslandOf to classify each
		/// candidate.
		/// </summary>
		int _IslandType;
		ObjectIdCollection _Islands;
		/// <summary>
		/// Candidates whose rounded area is at least the outline's area (code 0); they are recorded
		/// but never subtracted.
		/// </summary>
		ObjectIdCollection _Identic;
		/// <summary>
		/// Islands classified as code 3, 4 or 5; each is also added to _Islands.
		/// </summary>
		ObjectIdCollection _Exclude;
		/// <summary>
		/// True only when the outline's FLAECHE field reads "1" and both requested fields are
		/// present; the island search runs only then.
		/// </summary>
		bool _ValidData;
		/// <summary>
		/// True only after GetIslands finds a closed curve with positive area.
		/// </summary>
		bool _ValidTopology;

		IslandSettings _Settings;
		/// <summary>
		/// Built once by the static constructor and shared by every selection made here.
		/// </summary>
		static readonly SelectionFilter _Filter;
		/// <summary>
		/// Top transaction of the curve's database at construction; RemoveNested hands it to
		/// PolygonArea.
		/// </summary>
		Transaction _Trans;
		
		public double AreaIslands {get => _AreaIslands;}
		public double AreaGeometry {get => _AreaGeometry;}
		/// <summary>
		/// Net area; for example, an outline of 100 with islands totalling 30 gives 70.
		/// </summary>
		public double Area {get => AreaGeometry - AreaIslands;}
		public int IslandType {get => _IslandType;}
		public ObjectIdCollection Islands {get => _Islands;}
		public ObjectIdCollection Identic {get => _Identic;}
		public ObjectIdCollection Exclude {get => _Exclude;}
		public bool ValidData {get => _ValidData;}
		public bool ValidTopology {get => _ValidTopology;}
		static IslandData()
		{
			_Filter = new SelectionFilter(braraVia.SelraTix.Filter.AllScPolygonsOfModelspace);
		}

		private IslandData()
		{
			// Empty but non-null collections, so Clear and the adds in GetIslands can work on
			// them.
			_Islands = new ObjectIdCollection();
			_Identic = new ObjectIdCollection();
			_Exclude = new ObjectIdCollection();
		}

		public IslandData(Curve oCurve) : this()
		{
			// ObjectId.GetObject in GetIslands opens objects through the top transaction, so the
			// caller must have one running before constructing.
			_Trans = oCurve.Database.TransactionManager.TopTransaction;
			_Settings = IslandSettings.FromDatabase(oCurve.Database);

			GetIslands(oCurve);
		}

		public IslandData(Curve oCurve, IslandSettings oSettings) : this()
		{
			_Trans = oCurve.Database.TransactionManager.TopTransaction;
			_Settings = oSettings;

			GetIslands(oCurve);
		}

		/// <summary>
		/// Builds a result from known areas only; both validity flags stay false and the
		/// collections stay empty.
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

		public IslandData(double nAreaGeometry,
								double nAreaIslands,
								string sCode,
								string sProfile,
								int nIslandType,
								ObjectIdCollection oIslands,
								ObjectIdCollection oIdentic,
								ObjectIdCollection oExclude,
								bool lValidData,
								bool lValidTopology) : this()
		{
			_AreaGeometry = nAreaGeometry;
			_AreaIslands = nAreaIslands;
			_Code = sCode;
			_Profile = sProfile;
			_IslandType = nIslandType;
			// The caller's collections are kept by reference, so Clear empties them too.
			_Islands = oIslands;
			_Identic = oIdentic;
			_Exclude = oExclude;
			_ValidTopology = lValidTopology;
			_ValidData = lValidData;
		}

		/// <summary>
		/// Collections are emptied in place rather than replaced, so references already handed out
		/// by Islands, Identic or Exclude see the change.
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
		/// Fills lstIslands with the ids of polygons the chosen method finds around oCurve.
		/// lstPoints stays empty for the window method, for an unmatched method, and when the
		/// offset branch fails.
		/// </summary>
		public static void GetInnerPolygons(Curve oCurve, IslandSettings settings, out Point3dCollection lstPoints, out IEnumerable<ObjectId> lstIslands)
		{
			lstPoints = new Point3dCollection();
			lstIslands = new ObjectId[0];

			switch (settings.Method)
			{
				case IslandSettingsType.UsingWindow:
					// Brings the outline into view before selecting, since editor window
					// selections work on what is shown on screen.
					braraVia.AutoCAD.View.EnsureVisible(oCurve);
					lstIslands = braraVia.AutoCAD.Selection.WindowByFilter(braraVia.AutoCAD.Pline.GetPoints(oCurve, settings.AngleForSegmentation), _Filter);
					break;

				case IslandSettingsType.UsingOffset:
					try
					{
						List<Point3d> points = braraVia.AutoCAD.Points.ToArray(braraVia.AutoCAD.Pline.GetPoints(oCurve, settings.AngleForSegmentation)).ToList();
						string verstzString = braraVia.SelraTix.ScProduct.GetUserSettingAsString("CAD", "VERSATZFAKTOR");
						// Default offset distance, replaced by the VERSATZFAKTOR user setting when
						// that setting is non-empty.
						double factor = 0.002;
						if (verstzString != null && verstzString.Length > 0)
						{
							double.TryParse(verstzString, out factor);
						}
						// Offsets the segmented outline by factor; the winding decides which side,
						// see HPVersetz.
						lstPoints = HPVersetz(points, factor, braraVia.AutoCAD.Pline.IsClockwise(oCurve));
					}
					catch (Exception)
					{
					}

					// Runs even if the offset failed, with whatever lstPoints holds at that point.
					lstIslands = braraVia.AutoCAD.Selection.WindowByFilter(lstPoints, _Filter);
					break;

				case IslandSettingsType.UsingFence:
					try
					{
						List<ObjectId> lst2 = new List<ObjectId>();
						lstPoints = braraVia.AutoCAD.Pline.GetPoints(oCurve, settings.AngleForSegmentation);
						
						braraVia.AutoCAD.View.EnsureVisible(oCurve);
						// The first pass collects everything inside the outline.
						PromptSelectionResult res = braraVia.AutoCAD.Docs.CurrentEd.SelectWindowPolygon(lstPoints, _Filter);
						if (res.Status == PromptStatus.OK && res.Value.Count > 0)
							lst2.AddRange(res.Value.GetObjectIds());
						
						braraVia.AutoCAD.PlineSegmentCollection collMain = new braraVia.AutoCAD.PlineSegmentCollection(oCurve);

						// The second pass picks up polygons the fence crosses. One is added only
						// if it is neither the outline nor already found, and every point of the
						// outline lies on collMain.
						res = braraVia.AutoCAD.Docs.CurrentEd.SelectFence(lstPoints, _Filter);
						if (res.Status == PromptStatus.OK && res.Value.Count > 0)
						{
							bool lAdd = false;
							foreach (ObjectId oId in res.Value.GetObjectIds())
							{
								if (oId != oCurve.ObjectId && !lst2.Contains(oId))
								{
									lAdd = true;
									foreach (Point3d p in braraVia.AutoCAD.Pline.GetPoints(oCurve, settings.AngleForSegmentation))
									{
										if (!collMain.Contains(p))
										{
											lAdd = false;
											break;
										}
									}
									if (lAdd) lst2.Add(oId);
								}
							}
						}
						lstIslands = lst2;
					}
					catch { }
					break;
			}
		}

		/// <summary>
		/// Clear runs first, so each early exit leaves a reset instance. An open or zero-area curve
		/// ends with both flags false, and a non-area object ends with only ValidTopology true.
		/// </summary>
		void GetIslands(Curve oCurve)
		{
			Clear();
			
			if (oCurve != null)
			{
				// get area
				if (oCurve.Closed)
				{
					_AreaGeometry = oCurve.Area;
					if (_AreaGeometry > 0)
					{
						_ValidTopology = true;
						_Profile = braraVia.SelraTix.ScObj.GetScProf(oCurve);
						_Code = braraVia.SelraTix.ScObj.GetScCode(oCurve);
						// Without its own profile, the outline falls back to the active profile.
						if (_Profile == null || _Profile == "")
							_Profile = braraVia.SelraTix.ObjectProfiles.ActiveProfileID;

						// getting fields 
						DataRecord fields;
						bool isFlaeche;
						if (_Profile != null && _Profile != "" && _Code != null && _Code != "")
						{
							fields = braraVia.SelraTix.ObjectManager.FieldsGet(_Profile, _Code, new string[] { "INSEL_KENN", "FLAECHE" }, false);
							// The outline counts as an area object only if both requested fields
							// came back and FLAECHE reads "1".
							isFlaeche = fields != null && fields.Count == 2 && fields.ContainsKey("FLAECHE") && fields["FLAECHE"] != null &&
								fields["FLAECHE"].ToString() == "1";
						}
						else
						{
							fields = null;
							isFlaeche = false;
						}

						// is a polygon?
						if (isFlaeche)
						{
							// get islandtype
							_IslandType = braraVia.Common.Convert.ToInt(fields["INSEL_KENN"]);

							_ValidData = true;

							// get inner polygons
							Point3dCollection lstPoints;
							IEnumerable<ObjectId> lstAreaIDs;
							GetInnerPolygons(oCurve, _Settings, out lstPoints, out lstAreaIDs);
							if (lstAreaIDs != null && lstAreaIDs.Count() > 0)
							{
								braraVia.AutoCAD.PolygonAreaCollection lstPolyAreas = new braraVia.AutoCAD.PolygonAreaCollection();
								_AreaIslands = 0;

								// get candidates for islands
								foreach (ObjectId oId in lstAreaIDs)
								{
									// The selection can return the outline itself, which must not
									// count as its own island.
									if (oId != oCurve.ObjectId)
									{
										Curve cur = oId.GetObject(OpenMode.ForRead) as Curve;
										if (cur == null)
											continue;
										using (cur)
										{
											// Codes 1, -1 and -2 match no case and leave the
											// candidate unrecorded.
											switch (braraVia.Analyse.Islands.IsIslandOf(_Profile, _Code, _AreaGeometry, _IslandType, cur))
											{
												case 0:
													_Identic.Add(oId);
													break;

												case 3:
												case 4:
												case 5:
													_Islands.Add(oId);
													_Exclude.Add(oId);
													lstPolyAreas.Add(oId, cur.Area);
													break;

												case 2:
													_Islands.Add(oId);
													lstPolyAreas.Add(oId, cur.Area);
													break;
											}
										}
									}
								} // foreach (ObjectId oId in lstAreaIDs)
								// Nested islands are dropped before summing, because an outer
								// island's area already includes the islands inside it and
								// subtracting both would count them twice.
								if (_Islands.Count > 1) RemoveNested();
								if (_Islands.Count > 0)
								{
									if (_Islands.Count == 1)
										braraVia.AutoCAD.Docs.CurrentEd.WriteMessage("\nEine Insel gefunden\n");
									else if (_Islands.Count > 1)
										braraVia.AutoCAD.Docs.CurrentEd.WriteMessage(string.Format("\n{0} Inseln gefunden\n", _Islands.Count.ToString()));
									// RemoveNested only removes ids, so every remaining id still
									// has an entry in lstPolyAreas.
									foreach (ObjectId oId in _Islands) _AreaIslands += lstPolyAreas[oId].Area;
								}
							} // if (lstAreaIDs.Count() > 0)
						}
					}
				}
			}
		}

		/// <summary>
		/// Keeps only the islands that lie in no larger island's window. Example: A (area 10) holds
		/// B (4), which holds C (1), and D (3) lies apart. Sorted A, B, D, C, taking A removes B
		/// and everything in B's window, which is C. D is taken next, so A and D remain.
		/// </summary>
		void RemoveNested()
		{
			// Diese Prozedur ermittelt, ob die innerhalb des äußeren Polygon liegenden Inseln wiederum Inseln oder Grabung aufweisen
			// Danach entfernt diese Prozedur alle inneren Objekte und somit auch deren Flächen
			if (_Islands.Count > 1)
			{
				// ermitteln in welcher Reihenfolge zu prüfen ist, from out to inner
				Dictionary<braraVia.AutoCAD.PolygonArea, IEnumerable<ObjectId>> lstPAinWA = new Dictionary<braraVia.AutoCAD.PolygonArea, IEnumerable<ObjectId>>();
				foreach (ObjectId oid in _Islands)
				{
					braraVia.AutoCAD.PolygonArea pa = new braraVia.AutoCAD.PolygonArea(oid, _Trans);
					lstPAinWA.Add(pa, braraVia.AutoCAD.Selection.WindowByFilter(pa.Points, _Filter));
				}
				// Largest first, so an outer island is processed before anything that fits inside
				// it.
				List<KeyValuePair<braraVia.AutoCAD.PolygonArea, IEnumerable<ObjectId>>> lstPolyAreasInWindowArea = lstPAinWA.OrderByDescending(i => i.Key.Area).ToList();
				List<KeyValuePair<braraVia.AutoCAD.PolygonArea, IEnumerable<ObjectId>>> result = new List<KeyValuePair<braraVia.AutoCAD.PolygonArea, IEnumerable<ObjectId>>>();

				do
				{
					KeyValuePair<braraVia.AutoCAD.PolygonArea, IEnumerable<ObjectId>> outerone = lstPolyAreasInWindowArea[0];
					result.Add(outerone);
					lstPolyAreasInWindowArea.RemoveAt(0);
					// Iterates a snapshot because entries are removed from the list inside the
					// loop.
					foreach (KeyValuePair<braraVia.AutoCAD.PolygonArea, IEnumerable<ObjectId>> ci in lstPolyAreasInWindowArea.ToArray())
					{
						// bereits entfernte Einträge überspringen
						if (!lstPolyAreasInWindowArea.Select(i => i.Key.Polygon).Contains(ci.Key.Polygon))
							continue;

						if (outerone.Value.Contains(ci.Key.Polygon))
						{
							foreach (ObjectId oId in ci.Value)
							{
								for (int j = lstPolyAreasInWindowArea.Count - 1; j >= 0; j--)
									if (lstPolyAreasInWindowArea[j].Key.Polygon == oId)
										lstPolyAreasInWindowArea.RemoveAt(j);
							}
							lstPolyAreasInWindowArea.Remove(ci);
						}
					}
				} while (lstPolyAreasInWindowArea.Count > 0);

				// entferne alle inneren "Inseln", die innerhalb einer (indirekten) Insel liegen
				_Islands.Clear();
				result.ForEach(i => _Islands.Add(i.Key.Polygon));
			}
		}

		/// <summary>
		/// Atan2 gives (-π, π]; negatives are shifted into [0, 2π). For example, a step straight
		/// down gives -π/2 and becomes 3π/2.
		/// </summary>
		static double AbsAngle(Point2d p1, Point2d p2)
		{
			double result = Angle(p1, p2);
			return result < 0.0 ? result + Math.PI * 2.0 : result;
		}

		/// <summary>
		/// Offsets a closed point list by factVsz. Every edge, including the closing one from the
		/// last to the first point, is moved sideways by that distance: to the left when negativ,
		/// to the right otherwise. Neighbouring moved edges are then intersected as infinite lines
		/// to give the new corners.
		/// </summary>
		static Point3dCollection HPVersetz(List<Point3d> pktLst, double factVsz, bool negativ)
		{
			List<double> lstWinkel = new List<double>();
			List<Point3d> tmpLst = new List<Point3d>();
			List<Point3d> vrstzLst = new List<Point3d>();
			pktLst = PktLstBereinigen(pktLst, factVsz);
			// One angle per edge; edge i runs from point i to point i+1.
			for (int i = 0; i < pktLst.Count - 1; i++)
			{
				double winkel = AbsAngle(new Point2d(pktLst[i].X, pktLst[i].Y), new Point2d(pktLst[i + 1].X, pktLst[i + 1].Y));
				lstWinkel.Add(winkel);
			}
			double winkel2 = AbsAngle(new Point2d(pktLst.Last().X, pktLst.Last().Y), new Point2d(pktLst.First().X, pktLst.First().Y));
			lstWinkel.Add(winkel2);
			// tmpLst takes two points per edge, its moved start and its moved end, so it ends up
			// with 2n entries for n points.
			for (int i = 0; i < pktLst.Count; i++)
			{
				double winkel = lstWinkel[i];
				Point2d np = Polar(new Point2d(pktLst[i].X, pktLst[i].Y), negativ ? winkel + Math.PI / 2 : winkel - Math.PI / 2, factVsz);
				tmpLst.Add(new Point3d(np.X, np.Y, 0.0));
				if (i < pktLst.Count - 1)
				{
					np = Polar(new Point2d(pktLst[i + 1].X, pktLst[i + 1].Y), negativ ? winkel + Math.PI / 2 : winkel - Math.PI / 2, factVsz);
				}
				if (i == pktLst.Count - 1)
				{
					np = Polar(new Point2d(pktLst[0].X, pktLst[0].Y), negativ ? winkel + Math.PI / 2 : winkel - Math.PI / 2, factVsz);
				}
				tmpLst.Add(new Point3d(np.X, np.Y, 0.0));
			}
			// Corners are built over the reversed list; vrstzLst is reversed afterwards to match.
			tmpLst.Reverse();
			Point3dCollection collection = new Point3dCollection();
			Point3d pktalt = default(Point3d);
			// Each step intersects two consecutive moved edges extended to lines. Parallel edges
			// give no point, so the end of the first moved edge is used instead, and a corner
			// equal to the previous one is skipped.
			for (int i = 0; i < tmpLst.Count - 3; i += 2)
			{
				Polyline line1 = new Polyline();
				Polyline line2 = new Polyline();
				line1.AddVertexAt(0, new Point2d(tmpLst[i].X, tmpLst[i].Y), 0.0, 0.0, 0.0);
				line1.AddVertexAt(1, new Point2d(tmpLst[i + 1].X, tmpLst[i + 1].Y), 0.0, 0.0, 0.0);
				line2.AddVertexAt(0, new Point2d(tmpLst[i + 2].X, tmpLst[i + 2].Y), 0.0, 0.0, 0.0);
				line2.AddVertexAt(1, new Point2d(tmpLst[i + 3].X, tmpLst[i + 3].Y), 0.0, 0.0, 0.0);
				collection = new Point3dCollection();
				try
				{
					// If the library helper throws, the IntersectWith overload of the polyline is
					// tried directly.
					braraVia.AutoCAD.Objects.IntersectWith(line1, line2, Intersect.ExtendBoth, collection);
				}
				catch
				{
					line1.IntersectWith(line2, Intersect.ExtendBoth, collection, IntPtr.Zero, IntPtr.Zero);
				}


				Point3d pkt;
				if (collection.Count > 0)
				{
					pkt = collection[0];
				}
				else
				{
					pkt = tmpLst[i + 1];
				}
				if (pktalt != pkt)
				{
					vrstzLst.Add(pkt);
				}
				pktalt = pkt;
			}
			vrstzLst.Reverse();
			// The corner between the last and the first moved edge is not produced by the loop and
			// is added here.
			Polyline l1 = new Polyline();
			l1.AddVertexAt(0, new Point2d(tmpLst[tmpLst.Count - 2].X, tmpLst[tmpLst.Count - 2].Y), 0.0, 0.0, 0.0);
			l1.AddVertexAt(1, new Point2d(tmpLst[tmpLst.Count - 1].X, tmpLst[tmpLst.Count - 1].Y), 0.0, 0.0, 0.0);
			Polyline l2 = new Polyline();
			l2.AddVertexAt(0, new Point2d(tmpLst[0].X, tmpLst[0].Y), 0.0, 0.0, 0.0);
			l2.AddVertexAt(1, new Point2d(tmpLst[1].X, tmpLst[1].Y), 0.0, 0.0, 0.0);
			collection = new Point3dCollection();
			try
			{
				braraVia.AutoCAD.Objects.IntersectWith(l1, l2, Intersect.ExtendBoth, collection);
			}
			catch
			{
				l1.IntersectWith(l2, Intersect.ExtendBoth, collection, IntPtr.Zero, IntPtr.Zero);
			}
			if (collection.Count > 0)
			{
				vrstzLst.Add(collection[0]);
			}
			else
			{
				vrstzLst.Add(tmpLst[1]);
			}
			l1.Dispose();
			l2.Dispose();
			if (negativ)
			{
				vrstzLst.Reverse();
			}
			Point3dCollection result = new Point3dCollection();
			foreach (Point3d p in vrstzLst)
			{
				result.Add(p);
			}
			return result;
		}

		/// <summary>
		/// Thins the list so that successive kept points are at least |factVsz| apart. For example,
		/// with 0.002 the points 0, 0.001 and 0.005 on a line keep 0 and 0.005. The last point is
		/// always kept, even if it is closer.
		/// </summary>
		static List<Point3d> PktLstBereinigen(List<Point3d> pktLst, double factVsz)
		{
			List<Point3d> ret = new List<Point3d>();
			int i = 0;
			if (pktLst.Count == 0)
				return ret;
			Point3d p1 = pktLst[i];
			ret.Add(p1);
			i = 1;
			for (; i < pktLst.Count; i++)
			{
				Point3d p2 = pktLst[i];
				double zws = Distance(p1, p2);
				while (i < pktLst.Count - 1 && zws < Math.Abs(factVsz))
				{
					++i;
					p2 = pktLst[i];
					zws = Distance(p1, p2);
				}
				ret.Add(p2);
				p1 = p2;
			}
			return ret;
		}

		/// <summary>
		/// OnBothOperands reports only points lying on both segments, unlike the extended
		/// intersections above; returns null when the segments do not meet.
		/// </summary>
		public static Point3d? GetIntersection(Polyline line1, Polyline line2)
		{
			Point3dCollection intersectPointCol = new Point3dCollection();
			line1.IntersectWith(line2, Intersect.OnBothOperands, intersectPointCol, IntPtr.Zero, IntPtr.Zero);
			if (intersectPointCol.Count > 0)
			{
				return intersectPointCol[0];
			}
			else return null;
		}

		static double Angle(Point2d p1, Point2d p2)
		{
			return Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
		}

		static Point2d Polar(Point2d p, double angle, double distance)
		{
			return new Point2d(p.X + distance * Math.Cos(angle), p.Y + distance * Math.Sin(angle));
		}

		/// <summary>
		/// Planar distance; Z is ignored.
		/// </summary>
		static double Distance(Point3d p1, Point3d p2)
		{
			return Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
		}
	}
}
