using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD;

/// <summary>
/// Vereinfachte Methoden für Zeichnungsbefehle innerhalb der AutoCAD Zeichnungsebene.<br/>
/// Die Methoden öffnen einfach den Edtior und zeichnen Polylinien ODER Vektoren (returns <b>GrVectorCollection</b>).
/// </summary>
public static class GrDraw {

	/// <summary>
	/// Zeichnet einen Vektor in der AutoCAD Zeichnungsebene.
	/// </summary>
	/// <param name="ptPoint1">Start-Punkt</param>
	/// <param name="ptPoint2">End-Punkt</param>
	/// <param name="nColor">Farbe</param>
	/// <param name="doHighlight">Vektor durch AutoCAD hervorheben?</param>
	public static void Line(Point3d ptPoint1, Point3d ptPoint2, int nColor = 7, bool doHighlight = true) {
		(new GrVector(nColor, ptPoint1, ptPoint2, doHighlight)).Draw();
	}
	/// <summary>
	/// Zeichnet ein Vektor in der AutoCAD Zeichnungsebene.
	/// </summary>
	/// <param name="oSeg">Segment bzw. Vektor</param>
	/// <param name="nColor">Farbe</param>
	/// <param name="doHighlight">Vektor durch AutoCAD hervorheben?</param>
	public static void Line(PlineSegment oSeg, int nColor=7, bool doHighlight = true) {
		// Only the end points are used, so an arc segment is drawn as its chord.
		Line(oSeg.Start, oSeg.End, nColor, doHighlight);
	}
	/// <summary>
	/// Zeichnet eine Polylinie (polyline), die sich aus Vektoren zusammensetzt, welche
	/// wiederum aus einer Punkte-Collection generiert wurden.
	/// </summary>
	/// <param name="oPoints">Punkte</param>
	/// <param name="isClosed">Ist die Polylinie geschlossen?</param>
	/// <param name="nColor">Farbe</param>
	/// <param name="doHighlight">Vektoren durch AutoCAD hervorheben?</param>
	public static GrVectorCollection Polyline(Point3dCollection oPoints, bool isClosed=false, int nColor=7, bool doHighlight = true) {
		GrVectorCollection oSegs = new GrVectorCollection(nColor, oPoints, isClosed, doHighlight);
		oSegs.Draw();
		return oSegs;
	}
	/// <summary>
	/// Zeichnet eine Polylinie bzw. Vektoren in der AutoCAD Zeichnungsebene herum.
	/// </summary>
	/// <param name="oSegs">Polylinien-Segmente</param>
	/// <param name="nColor">Farbe</param>
	/// <param name="doHighlight">Vektoren durch AutoCAD hervorheben?</param>
	public static GrVectorCollection Polyline(PlineSegmentCollection oSegs, int nColor = 1, bool doHighlight = true) {
		GrVectorCollection oNewSegs = new GrVectorCollection(nColor, oSegs, doHighlight);
		oNewSegs.Draw();
		return oNewSegs;
	}
	/// <summary>
	/// Zeichnet eine Polylinie bzw. Vektoren in der AutoCAD Zeichnungsebene herum.
	/// </summary>
	/// <param name="oPoly">Polylinie bzw. Kurve, deren Segmente gezeichnet werden sollen</param>
	/// <param name="nColor">Farbe</param>
	/// <param name="doHighlight">Vektoren durch AutoCAD hervorheben?</param>
	public static GrVectorCollection Polyline(Curve oPoly, int nColor = 1, bool doHighlight = true) {
		GrVectorCollection oSegs;
		oSegs = new GrVectorCollection(
			nColor, Pline.GetPoints(oPoly, 0),
			oPoly.Closed, doHighlight
		);
		oSegs.Draw();
		return oSegs;
	}
	/// <summary>
	/// Zeichnet ein Kreuz ein einem Punkt.
	/// </summary>
	/// <param name="ptPoint">Punkt, an dem ein Kreuz gezeichnet werden soll</param>
	/// <param name="nColor">Farbe des Kreuzes</param>
	/// <param name="nSize">Größenfaktor relativ zur aktuellen Fensterhöhe</param>
	public static void ShowCross(Point2d ptPoint, int nColor = 1, double nSize = 1) {
		// The 2d point is lifted to elevation 0.
		ShowCross(Points.To3d(ptPoint, 0), nColor, nSize);
	}
	/// <param name="ptPoint">Punkt, an dem ein Kreuz gezeichnet werden soll</param>
	/// <param name="nColor">Farbe des Kreuzes</param>
	/// <param name="nSize">Größenfaktor relativ zur aktuellen Fensterhöhe</param>
	public static void ShowCross(Point3d ptPoint, int nColor = 1, double nSize = 1) {
		GrVectorCollection gvCross = new GrVectorCollection();
		// The size is negated so AddCross reads it as a factor of the view height; a size of 0
		// gives the default length instead.
		gvCross.AddCross(ptPoint, nColor, nSize * -1);
		gvCross.Draw();
	}

}
