using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Woraus eine PlineSegmentCollection erzeugt wurde.
	/// </summary>
	public enum PlineSegmentSourceType
	{
		None,
		FromPolyline,
		From2dPolyline,
		From3dPolyline,
		FromLine,
		FromArc,
		FromCircle,
		FromEllipse,
		FromSpline,
		FromDimension,
		FromPointList
	}

	/// <summary>
	/// Ein Punkt auf einem Segment einer PlineSegmentCollection.
	/// </summary>
	public struct PointOnSegment3d
	{
		public PointOnSegment3d(PointOnCurve3d oCurve, PlineSegment oSegment)
		{
			Curve = oCurve;
			Segment = oSegment;
			// Polyline parameter: the segment's Id plus the share of the segment up to the point
			// (0 at its start, 1 at its end), so points on later segments have larger values.
			double nPos = oCurve.Parameter;
			if (oCurve.Curve is CircularArc3d oArc && oArc.EndAngle > oArc.StartAngle)
				nPos = (nPos - oArc.StartAngle) / (oArc.EndAngle - oArc.StartAngle);
			Parameter = oSegment.Id + nPos;
		}
		/// <summary>
		/// Der Punkt auf der Kurve des Segments.
		/// </summary>
		public PointOnCurve3d Curve { get; }
		/// <summary>
		/// Parameter auf der Polylinie: Id des Segments plus Anteil 0..1 auf dem Segment.
		/// </summary>
		public double Parameter { get; }
		public PlineSegment Segment { get; }
	}
}
