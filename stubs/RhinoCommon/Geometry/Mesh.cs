// Stand-in for the CAD host's API (RhinoCommon): Mesh, a polygon mesh kept as triangles, and the
// meshing settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A triangle mesh. IsClosed means every edge is shared by two triangles.</summary>
    public class Mesh : GeometryBase
    {
        public Mesh()
            : this(new Triangles())
        {
        }

        internal Mesh(Triangles triangles)
        {
            Tris = triangles;
        }

        internal Triangles Tris { get; }

        /// <summary>False for an empty mesh.</summary>
        public override bool IsValid => Tris.IsValid;

        public bool IsClosed => Tris.IsClosed;

        public override BoundingBox GetBoundingBox(bool accurate) => Tris.BoundingBox;

        public override bool Transform(Transform xform)
        {
            Tris.Transform(xform);
            return true;
        }

        public override GeometryBase Duplicate() => DuplicateMesh();

        public Mesh DuplicateMesh() => new Mesh(Tris.Copy());

        /// <summary>Adds the other mesh's vertices and triangles to this one (nothing is welded).</summary>
        public void Append(Mesh other)
        {
            if (other != null) Tris.Append(other.Tris);
        }

        /// <summary>
        /// The outline of the vertices projected on the plane: their convex hull as one closed
        /// polyline lying in the plane (anticlockwise about its normal). Empty for an empty mesh.
        /// </summary>
        public Polyline[] GetOutlines(Plane plane)
        {
            if (!IsValid) return Array.Empty<Polyline>();
            var pts = Tris.Vertices.Select(v =>
            {
                plane.ClosestParameter(v, out double x, out double y);
                return (X: x, Y: y);
            }).Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (pts.Count < 3) return Array.Empty<Polyline>();

            // Monotone chain: lower hull, then upper hull.
            double Cross((double X, double Y) o, (double X, double Y) a, (double X, double Y) b) =>
                (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
            var hull = new List<(double X, double Y)>();
            for (int pass = 0; pass < 2; pass++)
            {
                int floor = hull.Count;
                foreach (var p in pass == 0 ? pts : Enumerable.Reverse(pts))
                {
                    while (hull.Count >= floor + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            if (hull.Count < 3) return Array.Empty<Polyline>();

            var outline = new Polyline(hull.Select(h => plane.PointAt(h.X, h.Y)));
            outline.Add(outline[0]);
            return new[] { outline };
        }

        /// <summary>
        /// The Brep's triangles as a mesh. The stand-in keeps no faces, so the whole Brep is one
        /// piece: an array of one mesh, or empty for an invalid Brep.
        /// </summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null || !brep.IsValid) return Array.Empty<Mesh>();
            return new[] { new Mesh(brep.Tris.Copy()) };
        }
    }

    /// <summary>Meshing settings; the stand-in keeps them but meshes from the triangles it already has.</summary>
    public class MeshingParameters
    {
        public double Tolerance { get; set; }
        public double MinimumEdgeLength { get; set; }
        public double MaximumEdgeLength { get; set; }
        public double RelativeTolerance { get; set; }
    }
}
