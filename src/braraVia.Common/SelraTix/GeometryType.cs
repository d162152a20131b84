namespace braraVia.SelraTix
{
	/// <summary>
	/// Geometry of a catalogue object (the digit in OBJEKTE.FLAECHE, see GeometryTypeReader) and
	/// of drawing objects. Names of older versions stand beside them with the same value: Poly,
	/// Area, Curve, PpoPoly, GT_POLYGON, POLYGONOBJ and eSurface are Polygon; Line, GT_LINE,
	/// POLYLINEOBJ and eLine are Polyline; Symbol and ePoint are Block; eText is PT; Folder,
	/// Undefined and ts are UndefinedOrFolder; POINTOBJ is Point.
	/// </summary>
	public enum GeometryType
	{
		/// <summary>Filter value: any geometry.</summary>
		ALL = -3,
		/// <summary>Filter value: geometry not known in advance, any is taken.</summary>
		Unknown = -2,
		/// <summary>Not read yet.</summary>
		None = -1,
		UndefinedOrFolder = 0, Folder = 0, Undefined = 0, ts = 0,
		Polygon = 1, Poly = 1, Area = 1, Curve = 1, PpoPoly = 1, GT_POLYGON = 1, POLYGONOBJ = 1, eSurface = 1,
		Polyline = 2, Line = 2, GT_LINE = 2, POLYLINEOBJ = 2, eLine = 2,
		Block = 3, Symbol = 3, ePoint = 3,
		FPO = 4,
		LPO = 5,
		PPO = 6,
		LT = 7,
		PT = 8, eText = 8,
		NS = 9,
		Grid = 1, // the names of 023's overview (XOverviewItem), by the image they show there
		Void = 5,
		Surface = 6,
		SurfaceBorders = 7,
		Intersection = 8,
		Border = 9,
		PointOf = 11, // a point image; no catalogue digit
		/// <summary>Point entity of a drawing; stored like Block.</summary>
		Point = 10, POINTOBJ = 10
	}
}
