using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.AutoCAD;

/// <summary>
/// Diese Klasse beschreibt einen Vektor, d.h. eine Gerade von einem Start- bis zu einem End-Punkt.
/// Die Punkte sind 3d-Points.
/// Primär kommt der GrVector zur Verwendung, wenn die Geraden in AutoCAD gezeichnet werden sollen.
/// Mit der Klasse <b>GrVector</b> ist dies schnell und einfach gemacht:<br/>
/// ..<br/>
/// <c>GrVector goL = new GrVector(1, ptStart, ptEnd);</c><br/>
/// <c>goL.Draw();</c><br/>
/// ..<br/>
/// Es ist allerdings auch nicht schlimm, wenn das ColorIndex überschritten wird,
/// da ungültige Werte ignoriert werden.
/// <br/>
/// Kurze Info hierzu (wenn man die Klasse GrVector nicht verwendet)<br/>
/// ..<br/>
/// <c>Docs.CurrentEd.DrawVector(ptStart, ptEnd, 1, false);</c><br/>
/// ..<br/>
/// Der Vektor wird also im Editor der aktuellen Zeichnung mit Farbe "rot" dargestellt.
/// Er wird nicht hervorgehoben dargestellt.
/// Die Hervorgehobenheit besagt noch nicht, dass der Vektor gefärbt wird, er wird nur als hervorgehoben markiert.
/// Ob er tatsächlich farblich dann auch als hervorgehoben dargestellt wird, hängt von den Einstellungen im AutoCAD ab.
/// </summary>
public class GrVector {

	#region Private Strings

	private int _Color;
	private bool _Highlight;
	private Point3d _Start;
	private Point3d _End;

	#endregion Private Strings

	#region Public Properties

	/// <summary>
	/// Farbe für die Darstellung des Vektors im AutoCAD.<br/>
	/// Farbe muß im Bereich von 0 bis 255 liegen, andere Werte werden ignoriert.<br/>
	/// Durch die Methode <c>Invert</c> kann der Farbwert negiert werden.
	/// </summary>
	public int Color {
		get { return _Color; }
		set {
			// Values outside 0 to 255 leave the previous colour unchanged; on construction that is
			// 0.
			if(value >= 0 && value <= 255) _Color = value;
		}
	}
	/// <summary>
	/// Durch <c>True</c> kann die Hervorhebung des Vektors
	/// (tatsächlich aber nur der AutoCAD Option für die Farbe der Hervorhebung)
	/// durch Anzeige(setzen auf True) bzw. Abschaltung (setzen auf False) der Hervorhebung.
	/// </summary>
	public bool Highlight {
		get { return _Highlight; }
		set { _Highlight = value; }
	}
	/// <summary>
	/// Beschreibt den Startpunkt des Vektors.
	/// </summary>
	public Point3d Start {
		get { return _Start; }
		set { _Start = value; }
	}
	/// <summary>
	/// Beschreibt den Endpunkt des Vektors.
	/// </summary>
	public Point3d End {
		get { return _End; }
		set { _End = value; }
	}

	#endregion Public Properties

	#region Constructor

	private GrVector() { }
	/// <summary>
	/// Erzeugt einen neuen Vektor (Gerade vom Start zum Endpunkt), unter Angabe des Highlight-Flags und der Farbe.
	/// </summary>
	/// <param name="nColor">Farbe. Darf nicht leer sein.</param>
	/// <param name="pStart">Startpunkt des Vektors.</param>
	/// <param name="pEnd">Endpunkt des Vektors.</param>
	/// <param name="doHighlight">Soll der Vektor in AutoCAD angezeigt und hervorgehoben werden?</param>
	public GrVector(int nColor, Point3d pStart, Point3d pEnd, bool doHighlight = true) {
		// Goes through the setter, so an out-of-range colour leaves Color at 0.
		Color = nColor;
		_Highlight = doHighlight;
		_Start = pStart;
		_End = pEnd;
	}

	#endregion Constructor

	#region Public Methods

	/// <summary>
	/// Setzt die Color-Eigenschaft auf den entgegengesetzten Wert.
	/// Kann auch durch das Setzen der <b>Highlight</b>-Eigenschaft auf <c>False</c> erreicht werden.
	/// </summary>
	public void Invert() { _Color *= -1; }
	/// <summary>
	/// Zeichnet die in der GrVector-Instanz beschriebene Gerade.
	/// </summary>
	public void Draw() {
		Docs.CurrentEd.DrawVector(Start, End, Color, Highlight);
	}
	/// <summary>
	/// Zeichnet die in der GrVector-Instanz beschriebene Gerade.
	/// </summary>
	/// <param name="nColor">Color-Darstellungswert. Hat dieser Wert einen von der Color-Eigenschaft abweichenden Wert, dann wird dieser in die Color-Eigenschaft überschrieben.</param>
	/// <param name="doHighlight">Die Highlight-Eigentschaft der Instanz wird mit diesem Wert überschrieben.</param>
	public void Draw(int nColor, bool doHighlight = true) {
		// An invalid nColor is ignored by the setter, but the highlight flag is always
		// overwritten.
		Color = nColor;
		_Highlight = doHighlight;
		Draw();
	}

	#endregion Public Methods

}
/// <summary>
/// Eine Collection von GrVector-Vektoren mit dazugehörigen Arbeits-Methoden.<br/>
/// So ist es beispielsweise möglich, nur beliebige Teilsegmente aus einem GrVector
/// herauszuzeichnen, d.h. rausstellen, daß bestimmte Areale in irgendeiner Art und Weise
/// in AutoCAD zu sehen sind.
/// </summary>
public class GrVectorCollection : List<GrVector> {

	#region Private Strings

	/// <summary>
	/// Identity transform, so the vectors are drawn in the coordinates given.
	/// </summary>
	private static Matrix3d _Matrix = new Matrix3d(
		new double[] {
			 1,  0,  0,  0, // ex
			 0,  1,  0,  0, // ey
			 0,  0,  1,  0, // ez
			 0,  0,  0,  1  // T
		}
	);
	private static Matrix3d Matrix { get { return _Matrix; } }
	/// <summary>
	/// One fiftieth of the current view height, e.g. a view 100 units high gives 2.
	/// </summary>
	private static double CurrentHeight { get { return Docs.CurrentEd.GetCurrentView().Height / 50; } }
	private static double GetLength(double nSize) { return Math.Abs(CurrentHeight * nSize); }

	#endregion Private Strings

	#region Constructors

	/// <summary>
	/// Erzeugt eine neue Collection von GrVector-Objekten.
	/// </summary>
	public GrVectorCollection() {
	}
	/// <summary>
	/// Erzeugt eine neue Collection von GrVector-Objekten anhand einer Gruppe
	/// von Punkten, die normalerweise von einer Polylinie stammen.
	/// </summary>
	/// <param name="nColor">Farbe</param>
	/// <param name="oPoints">Punkte-Collection</param>
	/// <param name="isClosed">Flag, ob Linie geschlossen ist.</param>
	/// <param name="doHighlight">Flag, ob das Segment hervorgehoben werden soll.</param>
	public GrVectorCollection(int nColor, Point3dCollection oPoints, bool isClosed=false, bool doHighlight = true) {
		// n points give n-1 segments; fewer than two points give none.
		for (int i = 0; i < oPoints.Count-1; i++)
			Add(new GrVector(nColor, oPoints[i], oPoints[i+1], doHighlight));
		// The closing segment runs from the last point back to the first; with an empty point
		// collection this index is out of range.
		if(isClosed)
			Add(new GrVector(nColor, oPoints[oPoints.Count-1], oPoints[0], doHighlight));
	}
	/// <summary>
	/// Erzeuge ein neues GrVectorCollection-Objekt mittels eines <b>PlineSegmentCollection</b>.
	/// </summary>
	/// <param name="nColor">Farbe</param>
	/// <param name="oSegs">Liste von Geraden</param>
	/// <param name="doHighlight">Flag, ob das Segment hervorgehoben werden soll.</param>
	public GrVectorCollection(int nColor, PlineSegmentCollection oSegs, bool doHighlight = true) {
		for (int i = 0; i < oSegs.Count; i++)
			Add(new GrVector(nColor, oSegs[i].Start, oSegs[i].End, doHighlight));
	}

	#endregion Constructors

	#region Public Methods

	/// <summary>
	/// Erzeuge ein Kreuz zu einer Gruppe an Vektoren.
	/// </summary>
	/// <param name="ptPoint">Punkt, zu dem ein Kreuz erzeugt werden soll.</param>
	/// <param name="nColor">Farbe der Darstellung. Werte außerhalb von 1 bis 255 ergeben Farbe 1</param>
	/// <param name="nLen">Distanz der Kreuzungspunkte von der Mitte. Bei 0 Standardwert (CurrentHeight), bei negativ wird der Wert mit der Fensterhöhe multipliziert (da ohne Dimension)</param>
	public void AddCross(Point3d ptPoint, int nColor = 1, double nLen = 0) {
		// Colour 0 is also mapped to 1 here, unlike the GrVector setter.
		if (nColor < 1 || nColor > 255) nColor = 1;
		if (nLen == 0) {
			nLen = CurrentHeight;
		} else if(nLen < 0) {
			// Pro 50 der Fensterhöhe eine Einheit, wenn die Eingabe < 0
			nLen = GetLength(nLen * -1);
		}
		// Two diagonals through the point; each starts at 95% of nLen on one side and ends at full
		// nLen on the other, e.g. nLen 2 runs from 1.9 units at 225° to 2 units at 45°.
		Add(new GrVector(nColor, Points.Polar(ptPoint,5*Math.PI/4,(nLen*0.95)), Points.Polar(ptPoint,Math.PI/4,nLen), false));
		Add(new GrVector(nColor, Points.Polar(ptPoint,3*Math.PI/4,(nLen*0.95)), Points.Polar(ptPoint,7*Math.PI/4,nLen), false));
	}
	/// <summary>
	/// Zeichnet die Vektoren/Linien der <b>GrVectorCollection</b>.
	/// </summary>
	public void Draw() {
		// An empty collection sends nothing to the editor.
		if(this.Count > 0) {
			ResultBuffer rb = new ResultBuffer();
			foreach (GrVector oVector in this) {
				// A negative colour code marks the vector as highlighted, so the sign carries the
				// flag and the magnitude the colour.
				rb.Add(new TypedValue((int)LispDataType.Int16, oVector.Highlight ? (oVector.Color * -1) : oVector.Color));
				rb.Add(oVector.Start.ToTypedValue());
				rb.Add(oVector.End.ToTypedValue());
			}
			Docs.CurrentEd.DrawVectors(rb, Matrix);
		}
	}
	/// <summary>
	/// Zeichnet die Vektoren/Linien der <b>GrVectorCollection</b> mit der Farbe <b>nColor</b>
	/// </summary>
	/// <param name="nColor">Farbe</param>
	public void Draw(int nColor) {
		// -1 inverts every vector; other out-of-range values keep the current colours.
		if (nColor >= 0 && nColor < 256)
			ForEach(gvl => gvl.Color = nColor);
		else if (nColor == -1)
			ForEach(gvl => gvl.Invert());
		Draw();
	}
	#endregion Public Methods

}
