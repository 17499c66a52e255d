// Stand-in for the CAD host's API (RhinoCommon): the triangle set that holds every Brep and Mesh,
// with the helpers that build triangles from point chains (strips, rings, polygons).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Vertices and triangles (index triples). Closed means every edge is shared by exactly two
    /// triangles. Orient() makes neighbouring triangles agree, and a closed set face outward.
    /// </summary>
    internal sealed class Triangles
    {
        internal List<Point3d> Vertices { get; } = new List<Point3d>();
        internal List<(int A, int B, int C)> Faces { get; } = new List<(int A, int B, int C)>();

        internal int AddVertex(Point3d p)
        {
            Vertices.Add(p);
            return Vertices.Count - 1;
        }

        /// <summary>Adds a triangle; one that repeats an index is dropped (a flat one is kept, it closes edges).</summary>
        internal void AddFace(int a, int b, int c)
        {
            if (a == b || b == c || a == c) return;
            Faces.Add((a, b, c));
        }

        internal Triangles Copy()
        {
            var t = new Triangles();
            t.Vertices.AddRange(Vertices);
            t.Faces.AddRange(Faces);
            return t;
        }

        internal void Append(Triangles other)
        {
            int offset = Vertices.Count;
            Vertices.AddRange(other.Vertices);
            foreach (var f in other.Faces) Faces.Add((f.A + offset, f.B + offset, f.C + offset));
        }

        internal bool IsValid => Faces.Count > 0 && Vertices.All(p => p.IsValid);

        internal BoundingBox BoundingBox => Faces.Count == 0 ? BoundingBox.Empty : new BoundingBox(Vertices);

        /// <summary>Moves the vertices; a mirroring transform also flips the triangles so they keep facing out.</summary>
        internal void Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices[i] = xform.Apply(Vertices[i]);
            if (xform.Determinant < 0) Flip();
        }

        internal void Flip()
        {
            for (int i = 0; i < Faces.Count; i++) Faces[i] = (Faces[i].A, Faces[i].C, Faces[i].B);
        }

        /// <summary>Merges vertices closer than the tolerance, drops triangles that collapse and unused vertices.</summary>
        internal void Weld(double tolerance)
        {
            double cell = Math.Max(tolerance, 1e-12);
            var kept = new List<Point3d>();
            var grid = new Dictionary<(long, long, long), List<int>>();
            var map = new int[Vertices.Count];
            for (int i = 0; i < Vertices.Count; i++)
            {
                var p = Vertices[i];
                long cx = (long)Math.Floor(p.X / cell), cy = (long)Math.Floor(p.Y / cell), cz = (long)Math.Floor(p.Z / cell);
                int found = -1;
                double nearest = double.MaxValue;
                for (long dx = -1; dx <= 1; dx++)
                    for (long dy = -1; dy <= 1; dy++)
                        for (long dz = -1; dz <= 1; dz++)
                        {
                            if (!grid.TryGetValue((cx + dx, cy + dy, cz + dz), out var list)) continue;
                            foreach (int k in list)
                            {
                                double d = kept[k].DistanceTo(p);
                                if (d <= tolerance && d < nearest) { found = k; nearest = d; }
                            }
                        }
                if (found < 0)
                {
                    found = kept.Count;
                    kept.Add(p);
                    if (!grid.TryGetValue((cx, cy, cz), out var list)) grid[(cx, cy, cz)] = list = new List<int>();
                    list.Add(found);
                }
                map[i] = found;
            }

            var faces = Faces.Select(f => (map[f.A], map[f.B], map[f.C])).ToList();
            Faces.Clear();
            foreach (var f in faces) AddFace(f.Item1, f.Item2, f.Item3);
            Vertices.Clear();
            Vertices.AddRange(kept);
            Compact();
        }

        /// <summary>Removes vertices no triangle uses.</summary>
        internal void Compact()
        {
            var map = Enumerable.Repeat(-1, Vertices.Count).ToArray();
            var kept = new List<Point3d>();
            int Use(int i)
            {
                if (map[i] < 0) { map[i] = kept.Count; kept.Add(Vertices[i]); }
                return map[i];
            }
            for (int i = 0; i < Faces.Count; i++)
            {
                var f = Faces[i];
                Faces[i] = (Use(f.A), Use(f.B), Use(f.C));
            }
            Vertices.Clear();
            Vertices.AddRange(kept);
        }

        private static (int, int) Key(int u, int v) => u < v ? (u, v) : (v, u);

        private static IEnumerable<(int U, int V)> Edges((int A, int B, int C) f)
        {
            yield return (f.A, f.B);
            yield return (f.B, f.C);
            yield return (f.C, f.A);
        }

        private Dictionary<(int, int), List<int>> EdgeFaces()
        {
            var d = new Dictionary<(int, int), List<int>>();
            for (int i = 0; i < Faces.Count; i++)
            {
                foreach (var (u, v) in Edges(Faces[i]))
                {
                    var key = Key(u, v);
                    if (!d.TryGetValue(key, out var list)) d[key] = list = new List<int>(2);
                    list.Add(i);
                }
            }
            return d;
        }

        /// <summary>True when there are triangles and every edge is shared by exactly two of them.</summary>
        internal bool IsClosed => Faces.Count > 0 && EdgeFaces().Values.All(l => l.Count == 2);

        /// <summary>The volume enclosed, positive when the triangles face outward.</summary>
        internal double SignedVolume => SignedVolumeOf(Enumerable.Range(0, Faces.Count));

        private double SignedVolumeOf(IEnumerable<int> faces)
        {
            var c = BoundingBox.IsValid ? BoundingBox.Center : Point3d.Origin;
            double sum = 0;
            foreach (int i in faces)
            {
                var f = Faces[i];
                var a = Vertices[f.A] - c;
                var b = Vertices[f.B] - c;
                var d = Vertices[f.C] - c;
                sum += a * Vector3d.CrossProduct(b, d);
            }
            return sum / 6.0;
        }

        /// <summary>
        /// Turns triangles so that neighbours run their shared edge in opposite directions; each
        /// closed piece then faces outward (positive volume).
        /// </summary>
        internal void Orient()
        {
            var edgeFaces = EdgeFaces();
            var visited = new bool[Faces.Count];
            for (int seed = 0; seed < Faces.Count; seed++)
            {
                if (visited[seed]) continue;
                var piece = new List<int> { seed };
                var queue = new Queue<int>();
                queue.Enqueue(seed);
                visited[seed] = true;
                bool closed = true;
                while (queue.Count > 0)
                {
                    int f = queue.Dequeue();
                    foreach (var (u, v) in Edges(Faces[f]))
                    {
                        var list = edgeFaces[Key(u, v)];
                        if (list.Count != 2) { closed = false; continue; }
                        int g = list[0] == f ? list[1] : list[0];
                        if (visited[g]) continue;
                        if (Edges(Faces[g]).Contains((u, v))) Faces[g] = (Faces[g].A, Faces[g].C, Faces[g].B);
                        visited[g] = true;
                        piece.Add(g);
                        queue.Enqueue(g);
                    }
                }
                if (closed && SignedVolumeOf(piece) < 0)
                {
                    foreach (int i in piece) Faces[i] = (Faces[i].A, Faces[i].C, Faces[i].B);
                }
            }
        }

        /// <summary>The chains of edges used by one triangle only, each as a loop of vertex indices running as its triangle does.</summary>
        internal List<List<int>> BoundaryLoops()
        {
            var edgeFaces = EdgeFaces();
            var next = new Dictionary<int, List<int>>();
            var order = new List<int>();
            foreach (var f in Faces)
            {
                foreach (var (u, v) in Edges(f))
                {
                    if (edgeFaces[Key(u, v)].Count != 1) continue;
                    if (!next.TryGetValue(u, out var list)) { next[u] = list = new List<int>(); order.Add(u); }
                    list.Add(v);
                }
            }

            var loops = new List<List<int>>();
            foreach (int start in order)
            {
                while (next[start].Count > 0)
                {
                    var loop = new List<int> { start };
                    int cur = start;
                    bool closed = false;
                    while (next.TryGetValue(cur, out var outs) && outs.Count > 0)
                    {
                        int v = outs[outs.Count - 1];
                        outs.RemoveAt(outs.Count - 1);
                        if (v == start) { closed = true; break; }
                        loop.Add(v);
                        cur = v;
                    }
                    if (closed && loop.Count >= 3) loops.Add(loop);
                }
            }
            return loops;
        }

        /// <summary>The pieces connected through shared vertices, in the order of their first triangle.</summary>
        internal List<Triangles> Components()
        {
            var parent = Enumerable.Range(0, Vertices.Count).ToArray();
            int Find(int i)
            {
                while (parent[i] != i) i = parent[i] = parent[parent[i]];
                return i;
            }
            foreach (var f in Faces)
            {
                parent[Find(f.B)] = Find(f.A);
                parent[Find(f.C)] = Find(f.A);
            }

            var byRoot = new Dictionary<int, Triangles>();
            var pieces = new List<Triangles>();
            foreach (var f in Faces)
            {
                int root = Find(f.A);
                if (!byRoot.TryGetValue(root, out var t))
                {
                    byRoot[root] = t = new Triangles();
                    pieces.Add(t);
                }
                t.Faces.Add(f);
            }
            foreach (var t in pieces)
            {
                t.Vertices.AddRange(Vertices);
                t.Compact();
            }
            return pieces;
        }

        /// <summary>True when every vertex lies within the tolerance of one plane; the plane's normal follows the triangles.</summary>
        internal bool IsPlanar(double tolerance, out Plane plane)
        {
            plane = default;
            var n = Vector3d.Zero;
            foreach (var f in Faces)
            {
                n += Vector3d.CrossProduct(Vertices[f.B] - Vertices[f.A], Vertices[f.C] - Vertices[f.A]);
            }
            if (!n.Unitize()) return false;
            plane = new Plane(Centroid(Vertices), n);
            var p = plane;
            return Vertices.All(v => Math.Abs(p.DistanceTo(v)) <= tolerance);
        }

        // ── helpers on point chains ──

        internal static Point3d Centroid(IList<Point3d> pts)
        {
            double x = 0, y = 0, z = 0;
            foreach (var p in pts) { x += p.X; y += p.Y; z += p.Z; }
            int n = Math.Max(1, pts.Count);
            return new Point3d(x / n, y / n, z / n);
        }

        /// <summary>The area normal of a closed loop (Newell); its length is twice the area, zero for a degenerate loop.</summary>
        internal static Vector3d LoopNormal(IList<Point3d> loop)
        {
            var c = loop.Count > 0 ? loop[0] : Point3d.Origin;
            var n = Vector3d.Zero;
            for (int i = 0; i < loop.Count; i++)
            {
                n += Vector3d.CrossProduct(loop[i] - c, loop[(i + 1) % loop.Count] - c);
            }
            return n;
        }

        /// <summary>True when the loop lies within the tolerance of its best plane (normal along the loop's winding).</summary>
        internal static bool IsPlanarLoop(IList<Point3d> loop, double tolerance, out Plane plane)
        {
            plane = default;
            var n = LoopNormal(loop);
            if (loop.Count < 3 || !n.Unitize()) return false;
            plane = new Plane(Centroid(loop), n);
            var p = plane;
            return loop.All(v => Math.Abs(p.DistanceTo(v)) <= tolerance);
        }

        /// <summary>
        /// A curve's points as a chain: a closed curve loses its repeated last point.
        /// </summary>
        internal static List<Point3d> Chain(Curve curve, out bool closed)
        {
            var pts = new List<Point3d>(curve.ToPoints() ?? new List<Point3d>());
            closed = curve.IsClosed;
            if (closed && pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-9 * (1 + Size(pts)))
                pts.RemoveAt(pts.Count - 1);
            return pts;
        }

        private static double Size(IList<Point3d> pts) => pts.Count == 0 ? 0 : new BoundingBox(pts).Diagonal.Length;

        /// <summary>Normalised arc length at each point (0 at the first); a closed chain reaches 1 back at its start.</summary>
        internal static double[] ArcParams(IList<Point3d> pts, bool closed)
        {
            int n = pts.Count;
            var t = new double[n];
            double total = 0;
            for (int i = 1; i < n; i++)
            {
                total += pts[i].DistanceTo(pts[i - 1]);
                t[i] = total;
            }
            if (closed && n > 0) total += pts[n - 1].DistanceTo(pts[0]);
            int segments = closed ? n : n - 1;
            for (int i = 0; i < n; i++) t[i] = total > 0 ? t[i] / total : (segments > 0 ? (double)i / segments : 0);
            return t;
        }

        /// <summary>The points of a chain at the given normalised arc lengths (ascending, in [0, 1]).</summary>
        internal static List<Point3d> Resample(IList<Point3d> pts, bool closed, IList<double> at)
        {
            var t = ArcParams(pts, closed);
            int n = pts.Count;
            var result = new List<Point3d>(at.Count);
            int seg = 0;
            foreach (double s in at)
            {
                int segments = closed ? n : n - 1;
                while (seg < segments - 1 && (seg + 1 < n ? t[seg + 1] : 1.0) < s) seg++;
                double t0 = t[seg], t1 = seg + 1 < n ? t[seg + 1] : 1.0;
                var p0 = pts[seg];
                var p1 = pts[(seg + 1) % n];
                double w = t1 > t0 ? Math.Max(0, Math.Min(1, (s - t0) / (t1 - t0))) : 0;
                result.Add(n == 1 ? p0 : Point3d.Lerp(p0, p1, w));
            }
            return result;
        }

        /// <summary>
        /// Joins two chains of vertices with a strip of triangles, walking both by normalised arc
        /// length so every vertex of both is used. Runs a→b as the "up" side; closed chains wrap.
        /// </summary>
        internal void Zip(IList<int> a, IList<int> b, bool closed)
        {
            var ta = ArcParams(a.Select(i => Vertices[i]).ToList(), closed);
            var tb = ArcParams(b.Select(i => Vertices[i]).ToList(), closed);
            int na = closed ? a.Count : a.Count - 1;
            int nb = closed ? b.Count : b.Count - 1;
            double NextA(int i) => i + 1 < a.Count ? ta[i + 1] : 1.0;
            double NextB(int j) => j + 1 < b.Count ? tb[j + 1] : 1.0;
            int ia = 0, jb = 0;
            while (ia < na || jb < nb)
            {
                bool stepA = jb >= nb || (ia < na && NextA(ia) <= NextB(jb));
                int ai = a[ia % a.Count], bj = b[jb % b.Count];
                if (stepA)
                {
                    AddFace(ai, a[(ia + 1) % a.Count], bj);
                    ia++;
                }
                else
                {
                    AddFace(ai, b[(jb + 1) % b.Count], bj);
                    jb++;
                }
            }
        }

        /// <summary>
        /// A surface through rings of equal size: each ring to the next by quads (two triangles);
        /// ringClosed joins each ring's last point to its first, wrap joins the last ring to the first.
        /// </summary>
        internal static Triangles FromRings(IList<List<Point3d>> rings, bool ringClosed, bool wrap)
        {
            var t = new Triangles();
            if (rings.Count < 2) return t;
            int m = rings[0].Count;
            var index = new List<int[]>();
            foreach (var ring in rings) index.Add(ring.Select(t.AddVertex).ToArray());
            int count = wrap ? rings.Count : rings.Count - 1;
            int across = ringClosed ? m : m - 1;
            for (int k = 0; k < count; k++)
            {
                var r0 = index[k];
                var r1 = index[(k + 1) % rings.Count];
                for (int i = 0; i < across; i++)
                {
                    int a = r0[i], b = r0[(i + 1) % m], c = r1[(i + 1) % m], d = r1[i];
                    t.AddFace(a, b, c);
                    t.AddFace(a, c, d);
                }
            }
            t.Weld(1e-9);
            return t;
        }

        /// <summary>
        /// Triangulates a simple planar loop by ear clipping, using only its own points; the triangles
        /// (indices into the loop) wind as the loop does. Empty for a degenerate loop.
        /// </summary>
        internal static List<(int A, int B, int C)> Triangulate(IList<Point3d> loop)
        {
            var result = new List<(int A, int B, int C)>();
            int n = loop.Count;
            var normal = LoopNormal(loop);
            if (n < 3 || !normal.Unitize()) return result;
            var plane = new Plane(loop[0], normal);
            var u = new double[n];
            var v = new double[n];
            double size = 0;
            for (int i = 0; i < n; i++)
            {
                plane.ClosestParameter(loop[i], out u[i], out v[i]);
                size = Math.Max(size, Math.Abs(u[i]) + Math.Abs(v[i]));
            }
            double eps = 1e-12 * size * size;
            double Cross(int a, int b, int c) => (u[b] - u[a]) * (v[c] - v[a]) - (v[b] - v[a]) * (u[c] - u[a]);

            var idx = Enumerable.Range(0, n).ToList();
            int k = 0, misses = 0;
            while (idx.Count > 3)
            {
                int m = idx.Count;
                k %= m;
                int i0 = idx[(k + m - 1) % m], i1 = idx[k], i2 = idx[(k + 1) % m];
                bool ear = Cross(i0, i1, i2) > eps;
                if (ear)
                {
                    foreach (int j in idx)
                    {
                        if (j == i0 || j == i1 || j == i2) continue;
                        if (SamePoint(j, i0) || SamePoint(j, i1) || SamePoint(j, i2)) continue;
                        if (Cross(i0, i1, j) >= -eps && Cross(i1, i2, j) >= -eps && Cross(i2, i0, j) >= -eps)
                        {
                            ear = false;
                            break;
                        }
                    }
                }
                // After a full round with no proper ear, a straight (collinear) corner is clipped
                // as a flat triangle; after two rounds the rest is fanned.
                if (!ear && misses >= m && Math.Abs(Cross(i0, i1, i2)) <= eps) ear = true;
                if (ear)
                {
                    result.Add((i0, i1, i2));
                    idx.RemoveAt(k);
                    misses = 0;
                    continue;
                }
                k++;
                if (++misses > 2 * m) break;
            }
            for (int j = 1; j + 1 < idx.Count; j++) result.Add((idx[0], idx[j], idx[j + 1]));
            return result;

            bool SamePoint(int a, int b) => Math.Abs(u[a] - u[b]) + Math.Abs(v[a] - v[b]) <= 1e-12 * (1 + size);
        }
    }
}
