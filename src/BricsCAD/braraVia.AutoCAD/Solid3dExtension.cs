/*
 * Reads the geometry of a 3D solid through its boundary representation. GetSubentityPath addresses
 * the whole solid, and GetBoundaryRepresentationPath builds a Brep from that path. The edge, face
 * and vertex queries each build and dispose their own Brep, copying results into a list before it
 * is released. A Brep failure yields null instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.BoundaryRepresentation;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace braraVia.AutoCAD
{
    public static class Solid3dExtension
    {
        public static Brep GetBoundaryRepresentationPath(this Solid3d oSolid)
        {
            try
            {
                var oBrepFsp = GetSubentityPath(oSolid);   //FullSubscribedPath
                var brSolid = new Brep(oBrepFsp);
                return brSolid;
            }
            catch (Teigha.BoundaryRepresentation.Exception ex)
            {
                string strErr = ex.Message;
            }

            return null;
        }

        public static IEnumerable<Curve3d> GetEdges(this Solid3d oSolid)
        {
            var lstEdges = new List<Curve3d>();

            using (var brep = oSolid.GetBoundaryRepresentationPath())
            {
                // Keeps only edges that have both a start and an end point, and of those only
                // curves that unwrap to a native Curve3d.
                lstEdges.AddRange(brep.Edges.Where(edge => edge.Curve.HasEndPoint && edge.Curve.HasStartPoint)
                                            .Select(edge => edge.Curve)
                                            .Cast<ExternalCurve3d>()
                                            .Where(curve => curve.IsNativeCurve)
                                            .Select(curve => curve.NativeCurve));
            }

            return lstEdges;
        }

        public static FullSubentityPath GetSubentityPath(this Solid3d oSolid)
        {
            var id = new ObjectId[] { oSolid.ObjectId };
            // A Null subentity type with a zero index refers to the solid as a whole, not to a
            // single face or edge.
            var asi = new SubentityId(SubentityType.Null, IntPtr.Zero);
            return new FullSubentityPath(id, asi);
        }

        public static IEnumerable<Point3dCollection> GetSurfaces(this Solid3d oSolid)
        {
            var lstFaces = new List<Point3dCollection>();

            using (var brep = oSolid.GetBoundaryRepresentationPath())
                foreach (var fcs in brep.Faces.Select(face => face.Loops))
                    using (var fax = fcs.GetEnumerator())
                        while (fax.MoveNext())
                        {
                            var loop = fax.Current;
                            // Adds one collection per loop, not per face: a face with a hole adds
                            // two, one for its outer loop and one for its inner loop.
                            lstFaces.Add(new Point3dCollection(loop.Vertices.Select(vert => vert.Point).ToArray()));
                        }

            return lstFaces;
        }

        public static IEnumerable<Point3d> GetVertices(this Solid3d oSolid)
        {
            var lstVerts = new List<Point3d>();

            using (var brep = oSolid.GetBoundaryRepresentationPath())
                lstVerts.AddRange(brep.Vertices.Select(v => v.Point));

            return lstVerts;
        }
    }
}
