using braraVia.AutoCAD;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Db = Autodesk.AutoCAD.DatabaseServices;
using Geo = Autodesk.AutoCAD.Geometry;
using Runtime = Autodesk.AutoCAD.Runtime;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Reads and interprets GML geometries with Linq
    /// </summary>
    internal class GMLReader
    {
        /// <summary>
        /// XML node containing the GML
        /// </summary>
        public XElement XmlGeometry { get; private set; }

        /// <summary>
        /// The type of the geometry
        /// </summary>
        public GeometryType GeometryType { get; private set; }

        /// <summary>
        /// The GML namespace
        /// </summary>
        const String url = "http://www.opengis.net/gml/3.2";

        /// <summary>
        /// Reader Settings for parse
        /// </summary>
        static XmlReaderSettings Settings;

        /// <summary>
        /// Represents the read geometry as a collection of points in Cad format
        /// </summary>
        private List<PlineSegmentCollection> curves;

        /// <summary>
        /// Srs Name of the geometry
        /// </summary>
        public String SrsName { get; private set; }

        /// <summary>
        /// Global Id attribute of the geometry
        /// </summary>
        public String GmlId { get; private set; }

        /// <summary>
        /// Read geometry or single content is valid
        /// </summary>
        public Boolean IsValid { get; private set; }

        /// <summary>
        /// 2 oder 3 dimensional geometry
        /// </summary>
        public Int32 Dimension { get; private set; }

        /// <summary>
        /// Position (Point geometry only)
        /// </summary>
        public Geo.Point3d Position
        {
            get;
            private set;
        }


        public IEnumerable<PlineSegmentCollection> Curves
        {
            get { return curves; }
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the machine locale is.
        /// </summary>
        static readonly NumberStyles NumberStyle = NumberStyles.Number; 
        static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        static GMLReader()
        {
            XmlNameTable nameTable = new NameTable();
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(nameTable);
            // The gml prefix is registered once, statically, for all readers.
            namespaceManager.AddNamespace("gml", url);
            Settings = new XmlReaderSettings { NameTable = namespaceManager.NameTable };
        }

        private GMLReader()
        {
            // Curves is never null, even when nothing was read.
            curves = new List<PlineSegmentCollection>();
        }

        /// <summary>
        /// Reads the geometry from a parent element
        /// </summary>
        /// <param name="xml">XML node containing the geometry</param>
        public GMLReader(XElement xml)
            : this()
        {
            XmlGeometry = xml;
            // Read the geometry
            ReadGeometry();
        }

        /// <summary>
        /// Opens a string containing XML a parses the fist child element
        /// </summary>
        /// <param name="xml">String containing XML</param>
        public GMLReader(String xml)
            : this()
        {
            // The fragment is wrapped in an element that declares the gml prefix, so input using
            // gml: names parses without its own namespace declaration. Only the first child
            // element of the wrapper is read as the geometry.
            xml = String.Format( "<position xmlns:gml=\"{0}\">{1}</position>", url, xml);
            using (StringReader sr = new StringReader(xml))
            {
                using (XmlReader r =  XmlReader.Create(sr,Settings))
                {
                    XElement xnode = XElement.Parse(xml);
                    if (xnode != null && !String.IsNullOrEmpty(xnode.Name.LocalName) && xnode.HasElements)
                    {
                        XmlGeometry = xnode.Elements().First();
                        ReadGeometry();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of dimension out of srsDimension attribute. Either 2 or 3.
        /// </summary>
        /// <param name="pos">XML node, which may have srsDimension attribute</param>
        /// <returns>2 oder 3</returns>
        private int GetDimension(XElement pos)
        {
            XAttribute dim = pos.Attribute("srsDimension");
            // Only the literal value "3" selects 3D. A missing attribute or any other value means
            // 2D.
            if (dim != null && dim.Value == "3")
                return 3;
            return 2;
        }

        /// <summary>
        /// Reads and splits a list of 2 or 3 dimensional coordinates into single points
        /// </summary>
        /// <param name="curveSegment">XML node, which contains the coordinates</param>
        /// <returns>List of points</returns>
        private Geo.Point3dCollection ParsePoints( XElement curveSegment)
        {
            Geo.Point3dCollection points = new Geo.Point3dCollection();
            // Only direct children are read, in document order, and the points from several
            // elements are appended into one collection.
            var elements = curveSegment.Elements().Where(i => (i.Name.LocalName == "pos" ||
                i.Name.LocalName == "posList" || i.Name.LocalName == "lowerCorner" || i.Name.LocalName == "upperCorner"));
            foreach (XElement element in elements)
            {
                // Read values
                Double[] val = ReadCoords(element.Value);
                // Check of data consitency
                if (val.Length % Dimension > 0)
                    throw new Exception("Die Dimension " + Dimension.ToString() + " passt nicht zur angegebenen Zahl der Koordinatenwerte: " + XmlGeometry.ToString());
                
                // Each step takes Dimension values. For example, 6 values with dimension 3 give
                // the points (v0,v1,v2) and (v3,v4,v5).
                Int32 i = 0;
                do
                {
                    if (Dimension == 2)
                        points.Add(new Geo.Point3d(val[i], val[i + 1], 0d));
                    else points.Add(new Geo.Point3d(val[i], val[i + 1], val[i + 2]));
                    i += Dimension;              // Skip to the next point
                }
                while (i <= val.Length - Dimension);
            }
            return points;
        }

        /// <summary>
        /// Identifies the geometry originating in a GML polygon, which is an array of line segments
        /// </summary>
        /// <param name="curveSegment">a GML polygon, shell or curve element</param>
        /// <returns>A list of line segments</returns>
        private PlineSegmentCollection ReadGeometry(XElement curveSegment)
        {
            PlineSegmentCollection resultList = new PlineSegmentCollection();
            XElement element;

            // Only the exterior boundary is read, so interior rings (holes) are not part of the
            // result.
            if (curveSegment.Name.LocalName == "Polygon")
            {
                element = curveSegment.Element(curveSegment.Name.Namespace + "exterior");
                if (element != null)
                {
                    // The exterior's first child may be a LinearRing or a Ring. Either way the
                    // result is marked closed.
                    var localResultList = ReadGeometry(element.Elements().First());
                    localResultList.Closed = true;
                    resultList.AddRange(localResultList);
                }
            }

            else if (curveSegment.Name.LocalName == "Ring")
            {
                // A Ring is the concatenation of its curveMember curves, in order, and is always
                // closed.
                var elements = curveSegment.Elements(curveSegment.Name.Namespace + "curveMember");
                foreach (XElement segment in elements)
                {
                    PlineSegmentCollection partialList = ReadGeometry(segment.Elements().First());
                    resultList.AddRange(partialList);
                }
                resultList.Closed = true;
            }

            else if (curveSegment.Name.LocalName == "Curve")
            {
                var elements = curveSegment.Element(curveSegment.Name.Namespace + "segments").Elements();
                foreach (XElement segment in elements)
                    resultList.AddRange(ReadGeometry(segment));
            }

            else if (curveSegment.Name.LocalName == "Envelope" || curveSegment.Name.LocalName == "LinearRing" ||
             curveSegment.Name.LocalName == "LineString" || curveSegment.Name.LocalName == "LineStringSegment")
            {
                // An Envelope gives just its two corners, lowerCorner then upperCorner.
                resultList.AddRange(ParsePoints(curveSegment));
            }

            else if (curveSegment.Name.LocalName == "ArcString")
            {
                var points = ParsePoints(curveSegment);
                // An ArcString of 2n+1 points holds n arcs, and neighbouring arcs share an end
                // point. For example, 5 points give 2 arcs: p0 to p2 through p1, and p2 to p4
                // through p3. With an even count the trailing point is ignored, and fewer than 3
                // points give no segment.
                Int32 num = (points.Count - 1) / 2;
                for (int i = 0; i < num; i++)
                {
                    // The third argument is the GML middle point of the arc, which lies between
                    // the start and end points in the list.
                    PlineSegment ps = new PlineSegment(points[i * 2], points[i * 2 + 2], points[i * 2 + 1], 0);
                    resultList.Add(ps);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Takes the content value a text node and identifies the coordinates in it
        /// </summary>
        /// <param name="value">text node content value</param>
        /// <returns>An array of double values</returns>
        private Double[] ReadCoords(String value)
        {
            // Matches optionally negative decimal numbers only. A leading '+' is dropped, and an
            // exponent such as "1.5e3" yields the two values 1.5 and 3, which shifts every later
            // coordinate. If parsing throws, an empty array is returned instead.
            MatchCollection mc = Regex.Matches(value, @"((\-)?(\d)+(\.\d*)?)", RegexOptions.Multiline); 
            Double[] var = null;
            try
            {
                var = ( from _m in mc.OfType<Match>() where _m.Success select double.Parse(_m.Value, NumberStyle, Culture)).ToArray<double>();
            }
            catch (Exception)
            {
            }
            return var ?? new double[0];
        }

        /// <summary>
        /// Identifies and reads the geometry in an already read GML
        /// </summary>
        private void ReadGeometry()
        {
            // Read the srsName, if any
            XAttribute attr = XmlGeometry.Attribute("srsName");
            // If the attribute is absent, SrsName stays null.
            if (attr != null) SrsName = attr.Value;

            // Read the dimension
            Dimension = GetDimension(XmlGeometry);

            // Read the gml:id attribute, which should ideally be there
            attr = XmlGeometry.Attribute(XmlGeometry.Name.Namespace + "id");
            // The id is looked up in the geometry's own namespace, so gml:id is found for GML
            // elements.
            if (attr != null) GmlId = attr.Value;

            // For any other element name nothing is read. IsValid stays false and GeometryType
            // keeps its default.
            switch (XmlGeometry.Name.LocalName)
            {
                case "Point":
                    ReadPoint();
                    break;
                case "Envelope":
                case "Curve":
                case "MultiCurve":
                case "LineString":
                    ReadLine();
                    break;
                case "MultiSurface":
                case "Polygon":
                    ReadPolygon();
                    break;
            }
        }

        /// <summary>
        /// Reads a point geometry of a GML
        /// </summary>
        private void ReadPoint()
        {
            GeometryType = GeometryType.Point;
            // The first pos anywhere below the element is used, in the same namespace as the
            // geometry element.
            XElement pos = XmlGeometry.Descendants(XmlGeometry.Name.Namespace + "pos").FirstOrDefault();
            if (pos != null)
            {
                Double[] val = ReadCoords(pos.Value);
                // A single value leaves the point invalid. With more than three values, the values
                // beyond the third are ignored.
                if (val.Length == 2)
                {
                    Position = new Geo.Point3d(val[0], val[1], 0d);
                    IsValid = true;
                }
                else if (val.Length >= 3)
                {
                    Position = new Geo.Point3d(val[0], val[1], val[2]);
                    IsValid = true;
                }
            }
        }

        /// <summary>
        /// Reads a curve geometry of a GML
        /// </summary>
        private void ReadLine()
        {
            GeometryType = GeometryType.Line;
            // Check if it's a MultiCurve. If it is a MultiCurve, there has to be a curveMembers element.
            if (XmlGeometry.Name.LocalName == "MultiCurve")
            {
                XElement curveMembers = XmlGeometry.Element(XmlGeometry.Name.Namespace + "curveMembers");
                // If there is no curveMembers element (just for safety), iterate the XmlGeometry directly
                if (curveMembers == null)
                    curveMembers = XmlGeometry;

                // There may be 1..n curveMember elements, where we need to look
                foreach (XElement curveMember in curveMembers.Elements())
                {
                    // A member may be wrapped in a curveMember element or appear directly. Only
                    // the first child of a wrapper is read.
                    if (curveMember.Name.LocalName == "curveMember")
                        curves.Add(ReadGeometry(curveMember.Elements().First()));
                    else
                        curves.Add(ReadGeometry(curveMember));
                }
            }
            else
            {
                PlineSegmentCollection pl = ReadGeometry(XmlGeometry);
                // A curve with gaps is split into separate collections, so one GML line can
                // produce several entries in Curves.
                if (pl.HasGaps)
                    curves.AddRange(pl.SplitAtGaps());
                else
                    curves.Add(pl);
            }
            // Validity looks only at the last collection. Earlier members may be empty while the
            // geometry is still reported valid.
            IsValid = curves.Count > 0 && curves.Last().Count > 0;
        }

        /// <summary>
        /// Reads a surface geometry of a GML
        /// </summary>
        private void ReadPolygon()
        {
            GeometryType = GeometryType.Polygon;

            // Check if it is a Multi Surface element. If it is, there has to be a "surfaceMembers" child element
            if (XmlGeometry.Name.LocalName == "MultiSurface")
            {
                // Get the "surfaceMembers" element
                XElement surfaceMembers = XmlGeometry.Element(XmlGeometry.Name.Namespace + "surfaceMembers");
                // If there is no such element, we can just iterate the XmlGeometry
                if (surfaceMembers == null)
                    surfaceMembers = XmlGeometry;

                // Iterate all members
                foreach (XElement surfaceMember in surfaceMembers.Elements())
                {
                    // A member may be wrapped in a surfaceMember element or appear directly. Only
                    // the first child of a wrapper is read.
                    if (surfaceMember.Name.LocalName == "surfaceMember")
                        curves.Add(ReadGeometry(surfaceMember.Elements().First()));
                    else
                        curves.Add(ReadGeometry(surfaceMember));
                }
            }
            // .. otherwise read it as a single polygon
            else
                curves.Add(ReadGeometry(XmlGeometry));
            IsValid = curves.Count > 0 && curves.Last().Count > 0;
        }
    }
}
