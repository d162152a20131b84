/*
 * Builds a Delaunay triangulation from AutoCAD points with NetTopologySuite and returns each
 * triangle as a three-sided Face. Triangulate copies the points, keeping Z, into a coordinate list
 * and gets the triangles from the builder, and ToFace converts each one. With asBoundary set, it
 * then drops each triangle whose flattened centroid is not enclosed by the flattened input points.
 */
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD {


    /// <summary>
    /// Extends point collections by a Delaunay triangulation into drawing faces.
    /// </summary>
    public static class TriangulationExtension {

        private static Point3d ToPoint(Coordinate coord){
            return new Point3d(coord.X, coord.Y, coord.Z);
        }


        private static Face ToFace(Geometry geom) {
            Coordinate[] coordinates = geom.Coordinates;
            // A Face has four corners, so repeating the third corner makes it a triangle.
            Face id = new Face(ToPoint(coordinates[0]), ToPoint(coordinates[1]), ToPoint(coordinates[2]), ToPoint(coordinates[2]), true, true, true, true);
            id.SetDatabaseDefaults();
            return id;
        }


        public static IEnumerable<Face> Triangulate(this IEnumerable<Point3d> points, bool asBoundary=false) {
            GeometryFactory factory = new GeometryFactory();
            DelaunayTriangulationBuilder builder = new DelaunayTriangulationBuilder();

            // create CoordinateList
            var coords = new CoordinateList();
            foreach(var p in points) {
                var coord = new CoordinateZ(p.X, p.Y, p.Z);
                // Passing false skips a coordinate equal to the one just added.
                coords.Add(coord, false);
            }

            builder.SetSites(coords);
            GeometryCollection triangles = builder.GetTriangles(factory);
            List<Face> dbTriangles = new List<Face>();
            foreach(Geometry geom in triangles) {
                var face = ToFace(geom);
                dbTriangles.Add(face);
            }
            if(dbTriangles.Count > 0 & asBoundary) {
                var flatPoints = points.Select(p => p.Flatten());

                // Walking backwards lets RemoveAt delete a triangle without shifting the indices
                // still to be visited.
                for(int X = dbTriangles.Count - 1; X >= 0; X--) {
                    var centralPoint = dbTriangles[X].GetCentroid().Flatten();

                    Point3d middlePoint = centralPoint;
                    if(!flatPoints.Encloses(middlePoint)) dbTriangles.RemoveAt(X);
                }
            }
            return dbTriangles;
        }
    }


}
