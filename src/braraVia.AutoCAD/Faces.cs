/*
 * Builds AutoCAD Face entities from points and derives geometry from them. CreateTriangles
 * triangulates a point set and appends the faces to model space. GetVertices keeps the distinct
 * corners, GetCentroid averages them and GetNormal forms a unit normal from the first three.
 * IsCounterClockwiseTo compares a point offset along that normal with a base point or boundary to
 * decide whether to flip the vertex order. GetMappingInfo pairs the ordered vertices with material
 * coordinates scaled into the 0 to 1 range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using TD = Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
    public static class Faces
    {
        public static IEnumerable<Face> CreateTriangles(this Point3dCollection points)
        {
            return points.Cast<Point3d>().CreateTriangles();
        }

        /// <summary>
        /// Fewer than three points, or a triangulation with no faces, gives null. Otherwise the
        /// faces from Triangulate are appended to model space of Docs.CurrentDb inside
        /// TransactionHelper.Run, and the same face objects are returned.
        /// </summary>
        public static IEnumerable<Face> CreateTriangles(this IEnumerable<Point3d> points)
        {
            if (points != null && points.Count() >= 3)
            {
                var faces = points.Triangulate(false);
                if (faces != null && faces.Count() > 0)
                {
                    // Add faces to drawing
                    TransactionHelper.Run((trans) =>
                    {
                        BlockTable bt = trans.GetObject(Docs.CurrentDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        foreach (Face face in faces)
                        {
                            btr.AppendEntity(face);
                            trans.AddNewlyCreatedDBObject(face, true);
                        }
                    });
                    return faces;
                }
            }
            return null;
        }

        /// <summary>
        /// Averages only the distinct corners, so a triangle stored with a repeated fourth corner
        /// uses three points. For example, (0,0,0), (2,0,0) and (0,2,0) give about (0.667, 0.667,
        /// 0).
        /// </summary>
        public static Point3d GetCentroid(this Face oFace)
        {
            // Get the vertices of the face
            Point3d[] oVertices = oFace.GetVertices().ToArray();

            // Compute the centroid as the average of the points
            return new Point3d(
                oVertices.Average(p => p.X),
                oVertices.Average(p => p.Y),
                oVertices.Average(p => p.Z)
            );
        }

        /// <summary>
        /// Takes the face's vertices in the given order. When the face has a material with a
        /// mapper, it also projects them into the mapper's plane and scales them to the 0 to 1
        /// range. Without a mapper the material point list stays empty.
        /// </summary>
        public static MappingInfo GetMappingInfo(this Face oFace, Point3dCollection oColl)
        {
            List<Point3d> lstPtsLoc = oColl.ToArray().ToList();
            List<Point3d> lstPtsMat = new List<Point3d>();

            string sMtlDef = oFace.Material;
            bool bMtlDef = !string.IsNullOrEmpty(sMtlDef);

            if (bMtlDef && oFace.MaterialMapper != null)
            {
                // Material mapping
                Matrix3d mtx = oFace.MaterialMapper.Transform;

                double nScl = mtx.GetScale();
                Vector3d vt = mtx.Translation;
                CoordinateSystem3d cs = mtx.CoordinateSystem3d;

                // The plane comes from the mapper transform's coordinate system, and WorldToPlane
                // maps world points into its local axes.
                Plane oPlane = new Plane(cs.Origin, cs.Xaxis, cs.Yaxis);
                Matrix3d mtxLoc = Matrix3d.WorldToPlane(oPlane);

                // The mapper origin is added first so the min and max bounds include it; it is
                // dropped again before rescaling.
                lstPtsMat.Add(cs.Origin.TransformBy(mtxLoc));
                lstPtsMat.AddRange(lstPtsLoc.Select(ptP => ptP.TransformBy(mtxLoc)));

                // Calculate dimensions
                double nXMin = lstPtsMat.Min(p => p.X);
                double nYMin = lstPtsMat.Min(p => p.Y);

                double nWdt = (lstPtsMat.Max(p => p.X) - nXMin);
                double nHgt = (lstPtsMat.Max(p => p.Y) - nYMin);

                // Rescale the list without the origin point
                lstPtsMat.RemoveAt(0);
                // Each point becomes (x−minX)/width and (y−minY)/height. For example, an X range
                // of −1 to 3 gives width 4, so x=1 maps to 0.5.
                lstPtsMat = lstPtsMat.Select(ptP => new Point3d((ptP.X - nXMin) / nWdt, (ptP.Y - nYMin) / nHgt, 0d)).ToList();
                // Repeats the first scaled point to close the loop, matching the closed vertex
                // list built below.
                lstPtsMat.Add(lstPtsMat[0]);
            }

            // Target UV polyline
            lstPtsLoc.Add(oColl[0]);

            // Without a material, empty name and source strings are passed and the material id is
            // omitted.
            if (bMtlDef)
            {
                string sMtlSrc = Materials.GetSourceFile(oFace.MaterialId);
                return new MappingInfo(sMtlDef, sMtlSrc, oFace.MaterialId, lstPtsLoc, lstPtsMat);
            }

            else
                return new MappingInfo(string.Empty, string.Empty, lstPtsLoc, lstPtsMat);
        }

        /// <summary>
        /// Orders the vertices against the curve, reversing them when IsCounterClockwiseTo is
        /// false, before building the mapping.
        /// </summary>
        public static MappingInfo GetMappingInfo(this Face oFace, Curve oCurve)
        {
            return oFace.GetMappingInfo(oFace.GetVertices(oCurve));
        }
        /// <summary>
        /// Using the centroid as base makes both test distances equal, so IsCounterClockwiseTo
        /// returns true and the vertices keep their stored order.
        /// </summary>
        public static MappingInfo GetMappingInfo(this Face oFace)
        {
            return oFace.GetMappingInfo(oFace.GetVertices(oFace.GetCentroid()));
        }
        public static MappingInfo GetMappingInfo(this Face oFace, Point3d ptBase)
        {
            return oFace.GetMappingInfo(oFace.GetVertices(ptBase));
        }

        /// <summary>
        /// Needs at least three distinct corners. The result is the unit cross product of the p1→p2
        /// direction and the part of p1→p3 perpendicular to it, so its sign follows the p1, p2, p3
        /// order. For example, (0,0,0), (1,0,0) and (0,1,0) give t=0, T=p1 and a normal of (0,0,1).
        /// </summary>
        public static Vector3d GetNormal(this Face oFace)
        {
            // Get the centroid and vertices of the face
            Point3d oCenter = oFace.GetCentroid();
            Point3dCollection oVertices = oFace.GetVertices();

            Point3d p1, p2, p3;
            p1 = oVertices[0];
            p2 = oVertices[1];
            p3 = oVertices[2];

            var AB = p1.GetVectorTo(p2); // Direction vector from p1 to p2
            double ABdotAB = AB.X * AB.X + AB.Y * AB.Y + AB.Z * AB.Z;

            // When p1 and p2 coincide, no direction can be formed, so the face plane's normal is
            // used instead.
            if (ABdotAB == 0)
                // Fallback to the plane normal if points p1 and p2 are the same
                return oFace.GetPlane().Normal;

            // Compute the projection point of p3 onto line AB
            double ABdotAP = AB.X * (p3.X - p1.X) + AB.Y * (p3.Y - p1.Y) + AB.Z * (p3.Z - p1.Z);
            // t is the parameter of p3's projection onto the line through p1 along AB.
            double t = ABdotAP / ABdotAB;
            var T = p1 + AB * t; // Projection point

            // Calculate vectors for the normal
            var TP3 = T.GetVectorTo(p3); // Vector from point on line AB to p3
            var temp = p1 + TP3;      // Temporary point to calculate normal

            // Normal vectors
            var n1 = AB * (1 / AB.Length);
            var n2 = p1.GetVectorTo(temp) * (1 / p1.GetVectorTo(temp).Length);

            // Cross product to find the normal of the triangle
            return n1.CrossProduct(n2);
        }
        /// <summary>
        /// Starts from corner 0 and adds each of corners 1 to 3 only when it lies at a nonzero
        /// distance from every point already kept. This drops exact duplicates such as the repeated
        /// fourth corner of a triangle.
        /// </summary>
        public static Point3dCollection GetVertices(this Face oFace)
        {
            // Get the face vertices
            List<Point3d> pts = new List<Point3d>();
            pts.Add(oFace.GetVertexAt(0));

            // Identify unique points only
            for (short n = 1; n < 4; n++)
            {
                Point3d ptPoint = oFace.GetVertexAt(n);
                if (pts.All(p => p.DistanceTo(ptPoint) > 0))
                    pts.Add(oFace.GetVertexAt(n));
            }

            // Return collection of vertices
            return new Point3dCollection(pts.ToArray());
        }

        /// <summary>
        /// Reversal swaps the first two points and lists the rest backwards: [a,b,c,d] becomes
        /// [b,a,d,c] and [a,b,c] becomes [b,a,c]. Either way the winding direction flips.
        /// </summary>
        public static Point3dCollection GetVertices(this Face oFace, bool reverse)
        {
            Point3dCollection pts = oFace.GetVertices();
            if (reverse)
            {
                // Reverse cw points
                var ptsLst = pts.ToArray().ToList();
                pts.Clear();
                pts.Add(ptsLst[1]);
                pts.Add(ptsLst[0]);
                for (int n = ptsLst.Count - 1; n > 1; n--)
                    pts.Add(ptsLst[n]);
            }
            return pts;
        }

        public static Point3dCollection GetVertices(this Face oFace, Point3d ptBase)
        {
            // Vertices are flipped when the face is not counterclockwise relative to the base
            // point.
            return oFace.GetVertices(!oFace.IsCounterClockwiseTo(ptBase));
        }

        public static Point3dCollection GetVertices(this Face oFace, Curve oBase)
        {
            return oFace.GetVertices(!oFace.IsCounterClockwiseTo(oBase));
        }
        public static Point3dCollection GetVertices(this Face oFace, PlineSegmentCollection oBase)
        {
            return oFace.GetVertices(!oFace.IsCounterClockwiseTo(oBase));
        }
        /// <summary>
        /// Returns true when the base point is at least as close to centroid−normal as to
        /// centroid+normal, with ties counting as true. For example, with the centroid at the
        /// origin, normal (0,0,1) and base (0,0,−5), the distances are 6 and 4, so the result is
        /// true.
        /// </summary>
        public static bool IsCounterClockwiseTo(this Face oFace, Point3d ptBase)
        {
            // Test point to decide on face direction
            Point3d ptCenter = oFace.GetCentroid();
            Vector3d vN = oFace.GetNormal();
            Point3d ptPosN = ptCenter + vN;
            Point3d ptNegN = ptCenter - vN;
            double nDistP = ptPosN.DistanceTo(ptBase);
            double nDistN = ptNegN.DistanceTo(ptBase);

            return (nDistP >= nDistN);
        }

        public static bool IsCounterClockwiseTo(this Face oFace, Curve oBase)
        {
            // The curve is converted to a PlineSegmentCollection so the boundary test below can be
            // used.
            PlineSegmentCollection pts = new PlineSegmentCollection(oBase);
            return oFace.IsCounterClockwiseTo(pts);
        }
        public static bool IsCounterClockwiseTo(this Face oFace, PlineSegmentCollection oBase)
        {
            // True when the flattened point one normal-length off the centroid is not contained in
            // the boundary.
            return (!oBase.Contains((oFace.GetCentroid() + oFace.GetNormal()).Flatten()));
        }
    }
}
