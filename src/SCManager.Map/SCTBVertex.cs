/*
 * Holds one vertex as a 3D point paired with an Interpretations value, each kept in a private
 * field behind a read-write property.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Map.IM.Graphic;

namespace braraVia.SCManager.CAD
{
    class SCTBVertex
    {

        private Point3d _Point;
        private Interpretations _TBInterpretation;
        public Point3d Point { get => _Point; set => _Point = value; }
        public Interpretations TBInterpretation { get => _TBInterpretation; set => _TBInterpretation = value; }

        /// <summary>
        /// Stores both arguments as given, without checks; either property can be reassigned later.
        /// </summary>
        public SCTBVertex(Point3d oPoint, Interpretations TBInterpretation)
        {
            _Point = oPoint;
            _TBInterpretation = TBInterpretation;
        }

    }
}
