using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using braraVia.SelraTix;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace braraVia.AutoCAD
{
	public static class Pline
	{
		/// <summary>
		/// Creates a region from a curve (polyline)
		/// </summary>
		/// <param name="oCurve">Polyline or curve</param>
		/// <returns>Region</returns>
		/// <remarks>If curve is not closed returns null</remarks>
		public static Region AsRegion(this Curve oCurve)
		{
			// Only closed curves can bound a region; open ones give null without calling the
			// region builder.
			if (oCurve.Closed == true)
			{
				DBObjectCollection lstCurves = [oCurve];

				try
				{
					// The input collection is replaced by the result; only the first region is
					// returned, so a curve that yields several regions loses the rest.
					lstCurves = Region.CreateFromCurves(lstCurves);

					if (lstCurves.Count > 0) return lstCurves[0] as Region;
				}
				catch (Autodesk.AutoCAD.Runtime.Exception ex)
				{
					string sMsg = ex.Message;
				}
				return null;
			}
			else
				return null;
		}
		/// <summary>
		///  Checks if the <paramref name="oPoint"/> is contained in the polyline.
		/// </summary>
		/// <param name="oCurve"> The polyline to check containment.</param>
		/// <param name="oPoint"> 3D Point to check for containment.</param>
		/// <returns> True if the point is contained in the polyline points, otherwise false.</returns>
		public static bool Contains(this Curve oCurve, Point3d oPoint) => new PlineSegmentCollection(oCurve).Contains(oPoint);
		/// <summary>
		/// Determines whether the current polyline contains another 
		/// polyline.
		/// </summary>
		/// <param name="oOuter">>The first polyline.</param>
		/// <param name="oInner">The second polyline.</param>
		/// <returns> True if the current curve contains the <paramref name="oInner"/> object, otherwise false.</returns>
		public static bool Contains(this Curve oOuter, Curve oInner) => PlineGeometryData.FromCurve(oOuter).Contains(PlineGeometryData.FromCurve(oInner));
		public static bool Contains(this PlineGeometryData oThis, PlineGeometryData oOther) => oThis.Contains(oOther);

		/// <summary>
		/// Creates Polygons from the specified region with overlapping polylines.
		/// </summary>
		/// <param name="region">
		/// The region from which to create the polygons.
		/// </param>
		/// <returns>
		/// An ObjectIdCollection containing the IDs of the created polygons.
		/// </returns>
		public static ObjectIdCollection CreatePolygons(this Region region)
		{
			ObjectIdCollection lstPolylines = new();
			PlineSegmentCollection[] lstSegments = PlineSegmentCollection.FromRegion(region);

			foreach (PlineSegmentCollection oPoly in lstSegments)
				lstPolylines.Add(oPoly.Draw(region.Database.TransactionManager.TopTransaction, region));

			return lstPolylines;
		}
		/// <summary>
		/// Method to get point on curve that is closest to the given point.
		/// </summary>
		/// <param name="nCurve">ObjectId of the curve</param>
		/// <param name="ptPoint">The given point.</param>
		/// <param name="isExtend">Is extend curve</param>
		/// <returns></returns>
		public static Point3d GetClosestPointTo(Transaction _tr, ObjectId nCurve, Point3d ptPoint, bool isExtend)
		{
			Point3d ptRet = Point3d.Origin;

			try
			{
				using Curve curve = _tr.GetObject(nCurve, OpenMode.ForRead) as Curve;

				ptRet = curve.GetClosestPointTo(ptPoint, isExtend);
			}
			catch (System.Exception ex)
			{
				string ss = ex.Message;
				// If the curve cannot be opened or read, the input point itself is returned, so
				// callers always get a point.
				ptRet = ptPoint;
			}

			return ptRet;
		}
		///<summary>
		///Checks the geometrical corretness of the polylines.
		///</summary>
		///<returns>
		///Returns a PlineErrorData.
		///<para>PlineErrorData.ListOfDoubledPoints: A Point3dCollection with all doubled points</para>
		///<para>PlineErrorData.ListOfSelfIntersectionPoints: A Point3dCollection with all self-intersection points</para>
		///<para>PlineErrorData.DoubledPoints: The number of doubled points</para>
		///<para>PlineErrorData.IntersectionPoints: The number of self-intersection points</para>
		///</returns>
		/// <summary>
		/// Checks the geometric correctness of a polyline curve.
		/// </summary>
		/// <param name="oCurve">The polyline curve to check.</param>
		/// <param name="doHighlight">Indicates whether to highlight errors in the curve.</param>
		/// <returns>A PlineErrorData object containing information about geometric errors in the polyline.</returns>
		public static PlineErrorData GetErrors(this Curve oCurve, bool doHighlight = false) => doHighlight == true ? PlineErrorMarkerCollection.Add(oCurve) : new(oCurve);
		/// <summary>
		/// Retrieves and optionally cleans up points from an input polyline.
		/// </summary>
		/// <param name="oCurve">Input polyline curve.</param>
		/// <param name="nArcAngle">Optional parameter: the maximum angle between consecutive points on an arc.</param>
		/// <returns>A collection of Point3d objects representing the cleaned vertices of the polyline.</returns>
		public static Point3dCollection GetPoints(this Curve oCurve, double nArcAngle = 0)
		{
			Point3dCollection lstResult;
			PlineSegmentCollection lstSegments = new(oCurve);

			lstSegments.CleanDoubles();

			// Without bulges the vertices are taken as they are; with bulges the arcs are sampled
			// by the given angle.
			if (lstSegments.HasBulges)
				lstResult = lstSegments.GetSegments(nArcAngle).Vertices;
			else
				lstResult = lstSegments.GetVertices(-1);

			return lstResult;
		}
		/// <summary>
		/// Method to fetch the points of a curve. 
		/// </summary>
		/// <param name="oCurve">A curve as extracted from an open CAD document.</param>
		/// <param name="nArcAngle">The maximum angle between two points of a polyline.</param>
		/// <param name="isClockwise">The desired orientation of the returned points.</param>
		/// <returns></returns>
		public static Point3dCollection GetPoints(this Curve oCurve, double nArcAngle, bool isClockwise)
		{
			Point3dCollection lstResult;
			PlineSegmentCollection lstSegments = new(oCurve);

			// Orientation is set before doubles are removed, so the cleanup works on the point
			// order that is returned.
			if (lstSegments.Clockwise != isClockwise) lstSegments.Reverse();

			lstSegments.CleanDoubles();

			if (lstSegments.HasBulges)
				lstResult = lstSegments.GetSegments(nArcAngle).Vertices;
			else
				lstResult = lstSegments.GetVertices(-1);

			return lstResult;
		}
		/// <summary>
		/// Returns the segmented polyline points.
		/// </summary>
		/// <param name="oCurve"></param>
		/// <param name="nArcAngle">If set, this value overrides Settings.AngleOfArcSegments.</param>
		/// <returns></returns>
		/// <remarks>
		/// <para>Calculates a new set of vertices for a segmented base 
		/// polyline and returns a list of Point3d.</para>
		/// <para>The angle to split the polyline will be used from the 
		/// <b>Settings.AngleOfArcSegments</b> value and calculated to 
		/// radians.</para>
		/// <para>The returned value will not usable for a closed SPLINE, because 
		/// the first and last points are the same.</para>
		/// </remarks>
		public static Point3dCollection GetSegmentedPoints(this Curve oCurve, double nArcAngle)
		{
			var lstResult = new Point3dCollection();
			var lstSegments = new PlineSegmentCollection(oCurve);

			lstSegments.CleanDoubles();

			// An angle of 0 means unset: the drawing setting is used first, then 5 degrees as the
			// last fallback, so the arc split never divides by a zero step.
			if (nArcAngle == 0) nArcAngle = SelraTix.CleanupSettings.FromDwg.AngleOfArcSegments;
			if (nArcAngle == 0) nArcAngle = 5;

			// Degrees to radians, e.g. 5 becomes about 0.0873.
			nArcAngle = nArcAngle / 180 * Math.PI;

			foreach (PlineSegment oSeg in lstSegments)
			{
				if (oSeg.IsArc)
				{
					// Only the start of each arc piece is added; the end is the start of the next
					// segment, so points are not doubled.
					Points.AddRange(lstResult, oSeg.GetSegments(nArcAngle).Select(s => s.Start));
				}
				else
				{
					lstResult.Add(oSeg.Start);
					// A straight segment contributes its start and its midpoint, so each line is
					// split into two halves.
					lstResult.Add(oSeg.Mid);
				}
			}

			// A closed outline gets its first point repeated at the end unless it is already
			// there. An empty segment list would fail on the index access here.
			if (lstSegments.Closed && lstResult[0].DistanceTo(lstResult[lstResult.Count - 1]) > 0)
				lstResult.Add(lstResult[0]);
			else if (!lstSegments.Closed && lstResult.Count > 0)
				lstResult.Add(oCurve.EndPoint);

			return lstResult;
		}
		///<summary>
		/// Inserts a point on a polyline
		///</summary>
		/// <param name="polyline">ObjectId of the polyline to insert the point on. ObjectId.Null, when a selection is made.</param>
		/// <param name="point">Tthe point which is to be inserted onto the polyline. Point cloated to the polyline afterwards.</param>
		public static void InsertOnCurve(this ObjectId polyline, Point3d? point = null)
		{
			if (polyline.IsNull == true)
			{
				PromptEntityOptions peo = new("\r\nPolylinie wählen: ") { AllowObjectOnLockedLayer = false };
				peo.SetRejectMessage("Objekt muss vom Typ Polylinie (LWPOLYLINE) sein");
				peo.AddAllowedClass(typeof(Polyline), true);
				var per = Docs.CurrentEd.GetEntity(peo);
				if (per.Status == PromptStatus.OK) polyline = per.ObjectId;
			}
			if (point.HasValue == false)
			{
				PromptPointResult ppr = Docs.CurrentEd.GetPoint("\r\nPosition für neuen Stützpunkt wählen: ");
				if (ppr.Status == PromptStatus.OK) point = ppr.Value;
			}
			if (!polyline.IsNull && point.HasValue)
			{
				TransactionHelper.Run(delegate (Transaction trans)
				{
					Polyline poly = trans.GetObject(polyline, OpenMode.ForWrite) as Polyline;

					if (poly != null) poly.InsertOnCurve(point.Value);
				});
			}
		}
		/// <summary>
		/// Insert a point on the polyline
		/// </summary>
		/// <param name="poly"></param>
		/// <param name="point"></param>
		public static void InsertOnCurve(this Polyline poly, Point3d point)
		{
			// get closest point on curve, in case the given point was not near the curve
			point = poly.GetClosestPointTo(point, false);
			// the parameter of the point on the curve
			double nParam = poly.GetParameterAtPoint(point);
			// parameter of the previous vertex
			double p1 = Math.Floor(nParam);
			// parameter of the next vertex
			double p2 = Math.Min(poly.EndParam, p1 + 1);
			// distance of the new point from the polyline start
			double distAtNewPoint = poly.GetDistanceAtParameter(nParam);
			// distance of the previous vertex fromt the polyline start
			double distAtP1 = poly.GetDistanceAtParameter(p1);
			// distance of the next vertex from the polyline start
			double distAtP2 = poly.GetDistanceAtParameter(p2);

			// insert a vertex only if the given point is not at an exsisting vertex
			if (p1 == nParam || p1 == p2 || nParam == p2 || Math.Abs(distAtNewPoint - distAtP1) <= 0.0001
				|| Math.Abs(distAtNewPoint - distAtP2) <= 0.0001) return;

			// The new vertex goes after the vertex at floor(param), so the segment it splits is
			// the one starting at index p1; its bulge is the one read and adjusted.
			int nVertexIndex = (int)p1;
			double bulge0 = poly.GetBulgeAt(nVertexIndex);
			double bulge1 = bulge0;

			// For an arc segment the old bulge cannot be kept on both halves: each half spans a
			// smaller angle, so both bulges are recomputed from the arc points at the
			// half-parameters.
			if (bulge0 != 0)
			{ // update the existing bulges and calculate the new one
				double p1a = p1 + (nParam - p1) * 0.5;
				double pa2 = nParam + (p2 - nParam) * 0.5;
				double sign = bulge0 < 0 ? -1 : 1;

				var p1am = poly.GetPointAtParameter(p1a);
				var pa2m = poly.GetPointAtParameter(pa2);
				var ptP1 = poly.GetPointAtParameter(p1);
				var ptP2 = poly.GetPointAtParameter(p2);
				var p1P = Points.Mid(ptP1, point);
				var pP2 = Points.Mid(ptP2, point);

				// Bulge here is taken as sagitta over half-chord: distance from the chord midpoint
				// to the arc midpoint, divided by half the chord length. Example: a half-circle
				// piece with half-chord 1 and sagitta 1 gives bulge 1. The sign of the original
				// bulge keeps the arc direction.
				bulge0 = p1P.DistanceTo(p1am) / ptP1.DistanceTo(p1P) * sign;
				bulge1 = pP2.DistanceTo(pa2m) / ptP2.DistanceTo(pP2) * sign;

				poly.SetBulgeAt(nVertexIndex, bulge0);
			}

			// The added vertex carries bulge1 for the second half; on a straight segment both
			// bulges stay 0 and widths are set to 0.
			poly.AddVertexAt((nVertexIndex + 1), Points.To2d(point), bulge1, 0, 0);
		}
		/// <summary>
		/// Inserts a vertex from a second polyline (optional with a reversed polgyone) onto a polyline.
		/// </summary>
		/// <param name="poly1">First polyine, already selected.</param>
		/// <param name="poly2">Second polyline.</param>
		/// <param name="andReverse">Insert vertex from reversed polyline (recursive method).</param>
		public static void InsertOnCurve(this Polyline poly1, Polyline poly2, bool andReverse = true)
		{
			try
			{
				for (int lCounter = 0; lCounter < poly1.NumberOfVertices; lCounter++)
				{
					// A vertex of poly1 counts as lying on poly2 when it is closer than 0.001
					// drawing units; only such vertices are copied, and the copy itself skips
					// points within 0.0001 of an existing vertex, so repeated runs add nothing
					// twice.
					if (poly1.GetPoint3dAt(lCounter).DistanceTo(poly2.GetClosestPointTo(poly1.GetPoint3dAt(lCounter), false)) < 0.001)
					{
						poly2.InsertOnCurve(poly1.GetPoint3dAt(lCounter));
					}
				}

				// The second pass runs with andReverse false, so the recursion stops after one
				// swap and vertices flow in both directions exactly once.
				if (andReverse) poly2.InsertOnCurve(poly1, false);
			}
			catch (Exception ex)
			{
				string sMsg = ex.Message;
			}
		}
		/// <summary>
		/// Inserts a vertex of the first to all selected polylines
		/// </summary>
		/// <param name="objects"></param>
		/// <remarks>
		/// Be careful!!! This may produce a real heavy load on the database
		/// </remarks>
		public static void InsertOnCurve(this ICollection<ObjectId> objects)
		{
			if (objects.Count > 0)
			{
				TransactionHelper.RunIn(objects.ElementAt(0).Database, (trans) =>
				{
					List<Polyline> lstPolylines = [];

					foreach (ObjectId oId in objects)
					{
						var oPoly = trans.GetObject(oId, OpenMode.ForWrite) as Polyline;
						if (oPoly != null) lstPolylines.Add(oPoly);
					}

					if (lstPolylines.Count > 1)
					{
						// Every ordered pair is processed, and each call also runs the reverse
						// direction, so each pair is handled twice; work grows with the square of
						// the selection size.
						for (int n = 0; n < lstPolylines.Count; n++)
						{
							for (int n1 = 0; n1 < lstPolylines.Count; n1++)
							{
								if (n != n1) lstPolylines[n].InsertOnCurve(lstPolylines[n1]);
							}
						}
					}
				});
			}
		}
		/// <summary>
		/// Selects a polyline to copy vertices onto other polylines
		/// </summary>
		public static void InsertOnCurve()
		{
			ObjectId nPoly1 = ObjectId.Null;
			ObjectId nPoly2 = ObjectId.Null;
			PromptEntityOptions peo = new PromptEntityOptions("\r\nErste Polylinie wählen oder [Auswahlsatz]: <Auswahlsatz> ", "Auswahlsatz")
			{ AllowObjectOnLockedLayer = false, AllowNone = true };

			peo.SetRejectMessage("Objekt muss vom Typ Polylinie sein");
			peo.AddAllowedClass(typeof(Polyline), true);

			PromptEntityResult per = Docs.CurrentEd.GetEntity(peo);

			if (per.Status == PromptStatus.OK)
			{
				nPoly1 = per.ObjectId;
				peo.Message = "\r\nZweite Polylinie wählen: ";
				per = Docs.CurrentEd.GetEntity(peo);
				if (per.Status == PromptStatus.OK)
					nPoly2 = per.ObjectId;
				else
					return;

				TransactionHelper.RunIn(nPoly1.Database, (trans) =>
				{
					Polyline poly1 = trans.GetObject(nPoly1, OpenMode.ForWrite) as Polyline;
					Polyline poly2 = trans.GetObject(nPoly2, OpenMode.ForWrite) as Polyline;

					poly1.InsertOnCurve(poly2);
				});
			}
			else if (per.Status == PromptStatus.None || (per.Status == PromptStatus.Keyword && per.StringResult == "Auswahlsatz"))
			{
				PromptSelectionOptions pso = new() { AllowDuplicates = false, AllowSubSelections = false, MessageForAdding = "Polylinie für Stützpunktidentität auswählen: ", MessageForRemoval = "Polylinie aus der Auswahl entfernen: ", RejectObjectsOnLockedLayers = true, SingleOnly = false, SinglePickInSpace = false };
				TypedValue[] aFilter = [new TypedValue((int)DxfCode.Start, "LWPOLYLINE")];

				PromptSelectionResult res = Docs.CurrentEd.GetSelection(pso, new SelectionFilter(aFilter));

				if (res.Status == PromptStatus.OK && res.Value.Count > 1)
					InsertOnCurve(res.Value.GetObjectIds());
			}
		}
		/// <summary>
		/// Tells you of this line is clockwise
		/// </summary>
		/// <param name="oCurve"></param>
		/// <returns></returns>
		public static bool IsClockwise(Curve oCurve) => new PlineSegmentCollection(oCurve).Clockwise;
		/// <summary>
		/// Returns the number of vertices of a polyline or associated spline.
		/// </summary>
		/// <param name="oEnt"></param>
		/// <returns></returns>
		public static int NumberOfVertices(Curve oEnt)
		{
			var nNum = 0;

			if (oEnt != null)
			{
				Polyline poly = oEnt as Polyline;

				if (poly != null)
					nNum = poly.NumberOfVertices;
				else if (oEnt is Polyline2d)
				{
					Vertex2dType nType;
					Polyline2d o2D = oEnt as Polyline2d;

					// Simple and fit-curve polylines count simple vertices; spline polylines count
					// only control vertices, so generated fit points are not counted.
					if (o2D.PolyType == Poly2dType.SimplePoly || o2D.PolyType == Poly2dType.FitCurvePoly)
						nType = Vertex2dType.SimpleVertex;
					else
						nType = Vertex2dType.SplineControlVertex;

					TransactionHelper.RunIn(oEnt.Database, (_tr) =>
					{
						foreach (object oObj in o2D)
						{
							Vertex2d oVertex;
							ObjectId nID;

							// The iteration may yield ids or vertex objects; ids are opened in the
							// local transaction, and every vertex is disposed after the check.
							if (oObj is ObjectId) {
								nID = (ObjectId)oObj;
								oVertex = _tr.GetObject(nID, OpenMode.ForRead) as Vertex2d;
							}
							else
								oVertex = (Vertex2d)oObj;

							if (oVertex.VertexType == nType)
							{
								nNum++;
							}

							oVertex.Dispose();
							oVertex = null;
						}
					});
				}
				else if (oEnt is Polyline3d)
				{
					Polyline3d o3D = oEnt as Polyline3d;
					// A simple 3D polyline counts simple vertices, any other type counts control
					// vertices.
					Vertex3dType nType = o3D.PolyType == Poly3dType.SimplePoly ? Vertex3dType.SimpleVertex : Vertex3dType.ControlVertex;

					TransactionHelper.RunIn(oEnt.Database, (_tr) =>
					{
						foreach (object oObj in o3D)
						{
							PolylineVertex3d oVertex;
							ObjectId nID;

							if (oObj is ObjectId) {
								nID = (ObjectId)oObj;
								oVertex = _tr.GetObject(nID, OpenMode.ForRead) as PolylineVertex3d;
							}
							else
								oVertex = (PolylineVertex3d)oObj;

							if (oVertex.VertexType == nType)
							{
								nNum++;
							}

							oVertex.Dispose();
							oVertex = null;
						}
					});
				}
			}
			return nNum;
		}
		///<summary>
		/// Selects a curve with a single selection on screen. The given curves are highlighted gradually.
		///</summary>
		///<param name="lstCurves">A list of curves to select from.</param>
		///<param name="sPrompt">The prompt on the console command line. If not specified, the default prompt "Wählen Sie ein Objekt" is shown.</param>
		///<returns>The selected curve or null if nothing was selected.</returns>
		public static Curve SelectOnScreen(IEnumerable<Curve> lstCurves, string sPrompt = "")
		{
			List<PlineSegmentCollection> lstSegs = [];
			Curve oRet = null;
			PlineSegmentCollection oSelect;
			PlineSegmentCollection oSeg;

			foreach (Curve oCurve in lstCurves)
			{
				oSeg = new(oCurve)
				{
					Name = "CAD-Layer: " + oCurve.Layer,
					Tag = oCurve
				};

				lstSegs.Add(oSeg);
			}

			if (sPrompt == null || sPrompt == "") sPrompt = "\nWählen Sie ein Objekt: ";

			oSelect = PlineSegmentCollection.SelectOnScreen(lstSegs, sPrompt);

			if (oSelect != null) oRet = (Curve)oSelect.Tag;

			// The curve references kept in Tag are cleared so the temporary collections do not
			// hold the entities after selection.
			lstSegs.ForEach(oItem => oItem.Tag = null);
			lstSegs.Clear();

			return oRet;
		}
		/// <summary>
		///  Selects a section of a polyline.
		/// </summary>
		/// <param name="oCurve">
		///  A curve representing the polyline to select a section from.
		/// </param>
		/// <returns>
		///  A <see cref="PlineSegmentCollection"/> representing the selected section of the polyline.
		/// </returns>
		/// <remarks>
		///  <para>
		///   The user has to select two points on screen to determine the range
		///   of the polyline section.
		///  </para>
		/// </remarks>
		public static PlineSegmentCollection SelectSection(Curve oCurve)
		{
			PlineSegmentCollection lstSegment = null;

			// The document is locked because the section pick reads from the drawing while
			// prompting the user.
			using (Docs.Get(oCurve.Database).LockDocument())
			{
				var lstSegments = new PlineSegmentCollection(oCurve);
				lstSegment = lstSegments.SelectSection();
			}

			return lstSegment;
		}
		///<summary>
		///Highlights incorrect polylines with point markers.
		///</summary>
		///<param name="oCurve">A curve (polyline) from a CAD drawing.</param>
		///<returns>
		/// Returns a PlineErrorData.
		/// <para>PlineErrorData.ListOfDoubledPoints: A Point3dCollection with all doubled points</para>
		/// <para>PlineErrorData.ListOfSelfIntersectionPoints: A Point3dCollection with all self-intersection points</para>
		/// <para>PlineErrorData.DoubledPoints: The number of doubled points</para>
		/// <para>PlineErrorData.IntersectionPoints: The number of self-intersection points</para>
		/// </returns>
		public static PlineErrorData ShowErrors(Curve oCurve)
		{
			PlineErrorData oData = PlineErrorMarkerCollection.Add(oCurve);

			var nDP = oData.DoubledPoints;
			var nSI = oData.IntersectionPoints;

			if (nDP + nSI == 0)
				Common.MsgBox.ShowInfo("Die gewählte Polylinie hat keine geometrischen Fehler, " + ScProduct.ScUserName + "!", "");
			else if (nSI == 0)
				Docs.CurrentEd.WriteMessage("\nDiese Polylinie hat " + (nDP == 1 ? "einen doppelten Stützpunkt" : nDP.ToString() + " doppelte Stützpunkte") + "\n");
			else if (nDP == 0)
				Docs.CurrentEd.WriteMessage("\nDiese Polylinie überschneidet sich an " + (nSI == 1 ? "einer Stelle" : nSI.ToString() + " Stellen") + " mit sich selbst\n");
			else
				Docs.CurrentEd.WriteMessage("\nDiese Polylinie hat " + (nDP == 1 ? "einen doppelten Stützpunkt" : nDP.ToString() + " doppelte Stützpunkte") + "\n"
				+ "und überschneidet sich an " + (nSI == 1 ? "einer Stelle" : nSI.ToString() + " Stellen") + " mit sich selbst\n");

			return oData;
		}

		/// <summary>
		/// Checks the polygons for geometry errors, writes errors into a file (%filename%_PolygonErrors.err) and shows a notepad of this file.
		/// </summary>
		/// <remarks>
		/// Returns the name of the export file when succeeded, returns NULL when failed.
		/// </remarks>
		public static string ExportPolygonErrors(ObjectIdCollection lstObjects)
		{
			if (lstObjects.Count > 0)
			{
				string sFile = Common.FileSystem.FileNameReplaceExtension(Docs.CurrentFile, "_PolygonErrors.err");

				try
				{
					// FileMode.Create overwrites a report from an earlier run; ReadWrite sharing
					// lets the file stay open in an editor while it is rewritten.
					FileStream file = new(sFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
					StreamWriter oFile = new(file);

					TransactionHelper.Run(delegate (Transaction _tr)
					{
						foreach (ObjectId oId in lstObjects)
						{
							if (Objects.Erased(oId) == false)
							{
								string sType = oId.ObjectClass.Name;
								string sHandle = oId.Handle.Value.ToString("X");

								if (sType == "AcDbPolyline" || sType == "AcDb2dPolyline")
								{
									Curve oCurve = _tr.GetObject(oId, OpenMode.ForWrite) as Curve;
									string sLayer = oCurve.Layer;
									// The first four characters of the class name are dropped, so
									// the line shows the name without the "AcDb" prefix.
									string sKey = sType.Substring(4) + "\t\t" + sLayer + "\t\t";

									// Open and zero-area outlines are reported on their own and
									// are not checked for doubled or crossing points.
									if (oCurve.Closed == false) oFile.WriteLine(sKey + "Polylinie ist nicht geschlossen");
									else if (oCurve.Area == 0) oFile.WriteLine(sKey + "Polylinie hat einen Flächeninhalt von 0.0 m²");
									else
									{
										PlineErrorData oErrors = PlineErrorMarkerCollection.Add(oCurve);

										if (oErrors.HasErrors) oFile.WriteLine(sKey + "Ungültige Geometrie: " + oErrors.IntersectionPoints.ToString() + " Kreuzung(en) " + oErrors.DoubledPoints.ToString() + " doppelte(r) Punkt(e)");
										else
										{
											// Markers are kept only on faulty outlines; a clean
											// one has its marker removed again.
											PlineErrorMarkerCollection.Remove(oCurve);
										}
									}

									oCurve.Dispose();
								}
								else
									oFile.WriteLine("Objekt " + sHandle + " ist keine Polylinie: " + sType);
							}
						}
					});

					// The writer is closed before the editor opens the file so all lines are
					// flushed.
					oFile.Close(); oFile.Dispose();
					file.Close(); file.Dispose();

					Common.Windows.OpenNotepad(sFile);

					return sFile;
				}
				catch
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Unifies a list of Polygons to a list of disjoint Polygons - do not call this method directly, call an overloaded method on List<Polyline>
		/// </summary>
		/// <param name="lstPoly"></param>
		/// <returns>the unified set of Polygons</returns>
		public static PlineSegmentCollection[] UnitePolygons(this IEnumerable<Curve> lstPoly)
		{
			// An empty input gives an empty array rather than null.
			if (lstPoly.Count() == 0) return [];

			List<PlineSegmentCollection> lstUnitedPolylines = [];
			List<KeyValuePair<Curve, Region>> lstPolyRegions = [];

			foreach (Curve oCurve in lstPoly)
			{
				var oRegion = oCurve.AsRegion();

				// Curves that fail to become a region but are closed are still passed through
				// unchanged; open ones are dropped.
				if (oRegion != null)
					lstPolyRegions.Add(new KeyValuePair<Curve, Region>(oCurve, oRegion));
				else if (oCurve.Closed == true)
					lstUnitedPolylines.Add(new PlineSegmentCollection(oCurve));
			}

			if (lstPolyRegions.Count > 0)
			{
				KeyValuePair<Curve, Region> kvpMain = lstPolyRegions[0];

				if (lstPolyRegions.Count == 1)
				{
					lstUnitedPolylines.Add(new PlineSegmentCollection(kvpMain.Key));
				}
				else
				{
					bool bSuccess = false;
					Region oResult = kvpMain.Value;

					for (int lCounter = 1; lCounter < lstPolyRegions.Count; lCounter++)
					{
						try
						{
							// Each region is merged into the first one in turn. A failed merge
							// keeps that curve's own outline in the result, so no input goes
							// missing.
							oResult.BooleanOperation(BooleanOperationType.BoolUnite, lstPolyRegions[lCounter].Value);
							bSuccess = true;
						}
						catch (Exception ex)
						{
							string sMsg = ex.Message;
							lstUnitedPolylines.Add(new PlineSegmentCollection(lstPolyRegions[lCounter].Key));
						}
					}

					// If no merge worked, the first outline is returned as it is instead of being
					// rebuilt from its region.
					if (bSuccess == false)
					{
						lstUnitedPolylines.Add(new PlineSegmentCollection(kvpMain.Key));
					}
					else
					{
						// The merged boundary is read back from the first region, which the loop
						// above changed in place.
						lstUnitedPolylines.AddRange(PlineSegmentCollection.FromRegion(kvpMain.Value));
					}
				}
			}
			return lstUnitedPolylines.ToArray();
		}
	}

	/// <summary>
	/// A structure with error data of a polyline.
	/// </summary>
	public struct PlineErrorData
	{
		private Point3dCollection _Doubled;
		private Point3dCollection _Intersect;
		/// <summary>
		/// The number of doubled points in the polyline.
		/// </summary>
		public int DoubledPoints => _Doubled != null ? _Doubled.Count : 0;
		/// <summary>
		/// The number of intersection points in the polyline.
		/// </summary>
		public int IntersectionPoints => _Intersect != null ? _Intersect.Count : 0;
		/// <summary>
		/// The point collection of the doubled points.
		/// </summary>
		public Point3dCollection ListOfDoubledPoints => _Doubled;
		/// <summary>
		/// The point collection of the doubled points, distincted.
		/// </summary>
		public Point3dCollection ListOfDistinctedDoubledPoints
		{
			get
			{
				// Duplicates are removed by exact point equality, so points that differ by the
				// smallest amount stay separate. A null or empty list gives an empty collection.
				if (_Doubled != null && _Doubled.Count > 0)
				{
					var lstFiltered = new Point3dCollection();
					foreach (Point3d ptDoubled in _Doubled)
						if (!lstFiltered.Contains(ptDoubled))
							lstFiltered.Add(ptDoubled);
					return lstFiltered;
				}
				else return [];
			}
		}
		/// <summary>
		/// The point collection of the self-intersection points.
		/// </summary>
		public Point3dCollection ListOfSelfIntersectionPoints => _Intersect;
		/// <summary>
		/// Is true, if polyline has any get an error. Otherwise false.
		/// </summary>
		public bool HasErrors => NumberOfErrors > 0;
		/// <summary>
		/// The sum of errors in the polyline.
		/// </summary>
		public int NumberOfErrors => DoubledPoints + IntersectionPoints;

		/// <summary>
		/// Both lists come from the segment collection; the counts treat a null list as zero.
		/// </summary>
		public PlineErrorData(Curve oCurve)
		{
			PlineSegmentCollection lstSegments = new(oCurve);

			_Doubled = lstSegments.DoubledPoints;
			_Intersect = lstSegments.SelfIntersects;
		}
		public PlineErrorData(Point3dCollection lstDoubled, Point3dCollection lstSelfIntersect)
		{
			_Doubled = lstDoubled;
			_Intersect = lstSelfIntersect;
		}
	}
}
