// Stand-in for the CAD host's API (RhinoCommon): boxes, cylinders, tori, the two-rail sweep,
// volume measurement and the loft and pipe enums; every solid is built as triangles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum LoftType
    {
        Normal = 0,
        Straight = 3,
    }

    public enum PipeCapMode
    {
        None = 0,
        Flat = 1,
    }

    /// <summary>A box given by a plane and three intervals along its axes.</summary>
    public struct Box
    {
        private readonly Plane _plane;
        private readonly Interval _x, _y, _z;

        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            _plane = basePlane;
            _x = xSize;
            _y = ySize;
            _z = zSize;
        }

        /// <summary>The world-aligned box of a bounding box.</summary>
        public Box(BoundingBox bbox)
            : this(Plane.WorldXY, new Interval(bbox.Min.X, bbox.Max.X), new Interval(bbox.Min.Y, bbox.Max.Y), new Interval(bbox.Min.Z, bbox.Max.Z))
        {
        }

        public bool IsValid => _plane.IsValid && _x.Length > 0 && _y.Length > 0 && _z.Length > 0;

        /// <summary>The closed box (12 triangles), or null for a flat or invalid box.</summary>
        public Brep ToBrep()
        {
            if (!IsValid) return null;
            var t = new Triangles();
            for (int k = 0; k < 8; k++)
            {
                t.AddVertex(_plane.PointAt((k & 1) == 0 ? _x.T0 : _x.T1, (k & 2) == 0 ? _y.T0 : _y.T1, (k & 4) == 0 ? _z.T0 : _z.T1));
            }
            int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            foreach (var q in quads)
            {
                t.AddFace(q[0], q[1], q[2]);
                t.AddFace(q[0], q[2], q[3]);
            }
            t.Orient();
            return new Brep(t);
        }
    }

    /// <summary>A cylinder standing on a circle, running along the circle's normal by the height.</summary>
    public struct Cylinder
    {
        private readonly Circle _circle;
        private readonly double _height;

        public Cylinder(Circle baseCircle, double height)
        {
            _circle = baseCircle;
            _height = height;
        }

        /// <summary>The side (128 facets) and the chosen end caps; null for a zero radius or height.</summary>
        public Brep ToBrep(bool capBottom, bool capTop)
        {
            double r = _circle.Radius;
            if (!(r > 0) || _height == 0) return null;
            var plane = _circle.Plane;
            var center = _circle.Center;
            var up = plane.ZAxis * _height;
            const int segments = 128;
            var bottom = Enumerable.Range(0, segments)
                .Select(i => center + plane.XAxis * (r * Math.Cos(2 * Math.PI * i / segments)) + plane.YAxis * (r * Math.Sin(2 * Math.PI * i / segments)))
                .ToList();
            var top = bottom.Select(p => p + up).ToList();

            var t = Triangles.FromRings(new List<List<Point3d>> { bottom, top }, true, false);
            if (capBottom) t.Append(Disc(bottom));
            if (capTop) t.Append(Disc(top));
            t.Weld(1e-9);
            t.Orient();
            return new Brep(t);
        }

        private static Triangles Disc(List<Point3d> loop)
        {
            var t = new Triangles();
            foreach (var p in loop) t.AddVertex(p);
            foreach (var f in Triangles.Triangulate(loop)) t.AddFace(f.A, f.B, f.C);
            return t;
        }
    }

    /// <summary>A ring torus about the plane's Z axis.</summary>
    public struct Torus
    {
        private readonly Plane _plane;
        private readonly double _major, _minor;

        public Torus(Plane basePlane, double majorRadius, double minorRadius)
        {
            _plane = basePlane;
            _major = majorRadius;
            _minor = minorRadius;
        }

        /// <summary>The torus as a surface of revolution (128 × 48 facets), or null for bad radii.</summary>
        public RevSurface ToRevSurface()
        {
            if (!(_major > 0) || !(_minor > 0) || !_plane.IsValid) return null;
            const int around = 128, across = 48;
            var plane = _plane;
            double major = _major, minor = _minor;
            var rings = new List<List<Point3d>>();
            for (int i = 0; i < around; i++)
            {
                double u = 2 * Math.PI * i / around;
                var radial = plane.XAxis * Math.Cos(u) + plane.YAxis * Math.Sin(u);
                var c = plane.Origin + radial * major;
                rings.Add(Enumerable.Range(0, across)
                    .Select(j => c + radial * (minor * Math.Cos(2 * Math.PI * j / across)) + plane.ZAxis * (minor * Math.Sin(2 * Math.PI * j / across)))
                    .ToList());
            }
            var t = Triangles.FromRings(rings, true, true);
            t.Orient();
            return new RevSurface(t);
        }
    }

    /// <summary>A surface of revolution, kept as triangles.</summary>
    public class RevSurface
    {
        private readonly Triangles _tris;

        internal RevSurface(Triangles triangles)
        {
            _tris = triangles;
        }

        public Brep ToBrep() => _tris.Faces.Count > 0 ? new Brep(_tris.Copy()) : null;
    }

    /// <summary>
    /// Two-rail sweep. At each station the section lies across the chord between the rails: its
    /// width follows the chord, its height is kept (MaintainHeight) or scaled with the chord.
    /// Sections are blended from one to the next in the order they lie along the rails.
    /// </summary>
    public class SweepTwoRail
    {
        public bool MaintainHeight { get; set; }

        /// <summary>One open Brep (the ends are left for capping), or an empty array.</summary>
        public Brep[] PerformSweep(Curve rail1, Curve rail2, IEnumerable<Curve> crossSections)
        {
            if (rail1 == null || rail2 == null || crossSections == null) return Array.Empty<Brep>();
            var a = new List<Point3d>(rail1.ToPoints() ?? new List<Point3d>());
            var b = new List<Point3d>(rail2.ToPoints() ?? new List<Point3d>());
            if (a.Count < 2 || b.Count < 2) return Array.Empty<Brep>();
            if (a[0].DistanceTo(b[0]) + a[a.Count - 1].DistanceTo(b[b.Count - 1]) > a[0].DistanceTo(b[b.Count - 1]) + a[a.Count - 1].DistanceTo(b[0]))
                b.Reverse();

            // Stations: the same normalised arc length on both rails.
            var u = Triangles.ArcParams(a, false).Concat(Triangles.ArcParams(b, false))
                .Concat(Enumerable.Range(0, 65).Select(k => k / 64.0)).OrderBy(x => x).ToList();
            var stations = new List<double>();
            foreach (double x in u)
            {
                if (stations.Count == 0 || x - stations[stations.Count - 1] > 1e-9) stations.Add(x);
            }
            var left = Triangles.Resample(a, false, stations);
            var right = Triangles.Resample(b, false, stations);
            int n = stations.Count;
            var xAxis = new Vector3d[n];
            var width = new double[n];
            var travel = new Vector3d[n];
            for (int k = 0; k < n; k++)
            {
                var chord = right[k] - left[k];
                width[k] = chord.Length;
                if (!chord.Unitize()) return Array.Empty<Brep>();
                xAxis[k] = chord;
            }
            for (int k = 0; k < n; k++)
            {
                var m0 = Point3d.Lerp(left[Math.Max(0, k - 1)], right[Math.Max(0, k - 1)], 0.5);
                var m1 = Point3d.Lerp(left[Math.Min(n - 1, k + 1)], right[Math.Min(n - 1, k + 1)], 0.5);
                travel[k] = m1 - m0;
            }

            var placed = new List<(int Station, Vector3d Y, List<Point3d> Local)>();
            bool closed = true;
            foreach (var c in crossSections)
            {
                if (c == null) continue;
                var pts = Triangles.Chain(c, out bool isClosed);
                if (pts.Count < 2) continue;
                closed &= isClosed;
                int k = Enumerable.Range(0, n).OrderBy(i => pts.Min(p => p.DistanceTo(left[i])) + pts.Min(p => p.DistanceTo(right[i]))).First();
                var y = Vector3d.CrossProduct(Triangles.LoopNormal(pts), xAxis[k]);
                if (!y.Unitize())
                {
                    y = Vector3d.CrossProduct(travel[k], xAxis[k]);
                    y.Unitize();
                }
                if (Vector3d.CrossProduct(xAxis[k], y) * travel[k] < 0) y = -y;
                var normal = Vector3d.CrossProduct(xAxis[k], y);
                var origin = left[k];
                double w = width[k];
                var local = pts.Select(p => new Point3d((p - origin) * xAxis[k] / w, (p - origin) * y, (p - origin) * normal)).ToList();
                placed.Add((k, y, local));
            }
            if (placed.Count == 0) return Array.Empty<Brep>();
            placed = placed.OrderBy(p => p.Station).ToList();
            var sections = Brep.MatchSections(placed.Select(p => p.Local).ToList(), closed);
            var positions = placed.Select(p => stations[p.Station]).ToList();

            var rings = new List<List<Point3d>>();
            for (int k = 0; k < n; k++)
            {
                var (i, j, w) = Brep.Bracket(positions, stations[k], 0);
                var yb = placed[i].Y * (1 - w) + placed[j].Y * w;
                var y = yb - xAxis[k] * (yb * xAxis[k]);
                if (!y.Unitize()) y = placed[i].Y;
                var normal = Vector3d.CrossProduct(xAxis[k], y);
                double sectionWidth = width[placed[i].Station] * (1 - w) + width[placed[j].Station] * w;
                double heightScale = MaintainHeight || sectionWidth <= 0 ? 1.0 : width[k] / sectionWidth;
                var origin = left[k];
                double chord = width[k];
                rings.Add(sections[i].Select((l0, m) =>
                {
                    var l = Point3d.Lerp(l0, sections[j][m], w);
                    return origin + xAxis[k] * (l.X * chord) + y * (l.Y * heightScale) + normal * l.Z;
                }).ToList());
            }
            var t = Triangles.FromRings(rings, closed, false);
            t.Orient();
            return t.Faces.Count > 0 ? new[] { new Brep(t) } : Array.Empty<Brep>();
        }
    }

    /// <summary>The volume of a closed Brep or Mesh, from its triangles (model units³).</summary>
    public class VolumeMassProperties
    {
        private VolumeMassProperties(double volume)
        {
            Volume = volume;
        }

        public double Volume { get; }

        /// <summary>Null unless the Brep is valid and closed.</summary>
        public static VolumeMassProperties Compute(Brep brep) => From(brep?.Tris);

        /// <summary>Null unless the Mesh is valid and closed.</summary>
        public static VolumeMassProperties Compute(Mesh mesh) => From(mesh?.Tris);

        private static VolumeMassProperties From(Triangles t) =>
            t != null && t.IsValid && t.IsClosed ? new VolumeMassProperties(Math.Abs(t.SignedVolume)) : null;
    }
}
