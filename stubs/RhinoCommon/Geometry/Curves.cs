// Stand-in for the CAD host's API (RhinoCommon): the curve classes and what the plug-in does with curves
// (offset, fillet, join, rebuild, circle test). Lines, arcs, circles and polylines are exact; every other
// curve is kept as a dense polyline.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum CurveOffsetCornerStyle
    {
        Sharp = 1,
        Round = 2,
    }

    public enum CurveKnotStyle
    {
        Uniform = 0,
    }

    public abstract partial class Curve
    {
        /// <summary>Start and end closer than this make a curve closed.</summary>
        internal const double CloseTolerance = 1e-8;

        /// <summary>The tolerance of the "exact" tests (planarity, circle without a tolerance).</summary>
        private const double ExactTolerance = 1e-9;

        public override bool IsValid
        {
            get
            {
                var points = ToPoints();
                return points.Count >= 2 && points.All(p => p.IsValid) && PolylineLength(points) > 0;
            }
        }

        /// <summary>True when the curve ends where it starts (and has at least three distinct points).</summary>
        public bool IsClosed
        {
            get
            {
                var points = ToPoints();
                return points.Count >= 4 && points[0].DistanceTo(points[points.Count - 1]) <= CloseTolerance;
            }
        }

        public Point3d PointAtStart => ToPoints()[0];

        public Point3d PointAtEnd
        {
            get
            {
                var points = ToPoints();
                return points[points.Count - 1];
            }
        }

        /// <summary>The point at the given fraction (0 to 1) of the curve's length.</summary>
        public virtual Point3d PointAtNormalizedLength(double length)
        {
            var points = ToPoints();
            return PointAtLength(points, CumulativeLengths(points), length * PolylineLength(points));
        }

        internal virtual double GetLength() => PolylineLength(ToPoints());

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(ToPoints());

        /// <summary>The box of the curve measured in the plane's coordinates (X, Y along its axes, Z along its normal).</summary>
        public BoundingBox GetBoundingBox(Plane plane) => new BoundingBox(ToPoints().Select(p => ToPlane(plane, p)));

        public bool IsPlanar() => IsPlanar(ExactTolerance);

        /// <summary>True when every point of the curve lies within the tolerance of one plane (a straight curve counts).</summary>
        public bool IsPlanar(double tolerance)
        {
            var points = ToPoints();
            if (!FitPlane(points, out var plane)) return true;
            return points.All(p => Math.Abs(plane.DistanceTo(p)) <= tolerance);
        }

        public Curve DuplicateCurve() => (Curve)Duplicate();

        /// <summary>The curve as a dense point curve.</summary>
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(ToPoints());

        /// <summary>
        /// Closes the curve in place when the gap between its ends is at most the tolerance;
        /// true when the curve is closed afterwards (also when it already was).
        /// </summary>
        public bool MakeClosed(double tolerance)
        {
            if (IsClosed) return true;
            if (PointAtStart.DistanceTo(PointAtEnd) > tolerance) return false;
            return CloseGap();
        }

        /// <summary>Closes a gap already known to be small; false when this kind of curve cannot be closed.</summary>
        internal virtual bool CloseGap() => false;

        /// <summary>True (and the circle) when the curve is exactly a circle.</summary>
        public bool TryGetCircle(out Circle circle) => FitCircle(0, out circle);

        /// <summary>
        /// True (and the circle) when the curve is a circle within the tolerance: a closed curve
        /// whose points all lie on one circle, going once round it in steps of at most 22.5°.
        /// </summary>
        public bool TryGetCircle(out Circle circle, double tolerance) => FitCircle(tolerance, out circle);

        internal virtual bool FitCircle(double tolerance, out Circle circle)
        {
            circle = Circle.Unset;
            if (!IsClosed) return false;

            var points = WithoutRepeats(ToPoints());
            points.RemoveAt(points.Count - 1);
            int n = points.Count;
            if (n < 16) return false;

            var arc = new Arc(points[0], points[n / 3], points[2 * n / 3]);
            if (!arc.IsValid) return false;

            var plane = arc.Plane;
            double r = arc.Radius;
            double tol = Math.Max(tolerance, ExactTolerance * (1 + r));
            double maxStep = 2 * Math.PI / 16 + 1e-9;
            double previous = 0;
            for (int i = 1; i <= n; i++)
            {
                var p = i < n ? points[i] : points[0];
                plane.ClosestParameter(p, out double u, out double v);
                double radial = Math.Sqrt(u * u + v * v) - r;
                double height = plane.DistanceTo(p);
                if (Math.Sqrt(radial * radial + height * height) > tol) return false;

                double angle = i < n ? Math.Atan2(v, u) : 2 * Math.PI;
                if (angle < 0) angle += 2 * Math.PI;
                double step = angle - previous;
                if (step <= 0 || step > maxStep) return false;
                previous = angle;
            }

            circle = new Circle(plane, r);
            return true;
        }

        /// <summary>
        /// Offsets a closed curve in the plane: a positive distance moves it outward (away from
        /// the region it encloses), a negative one inward, whatever its orientation. Each point
        /// keeps its height above the plane. Loops where the offset would cross itself are cut off.
        /// Null for an open or degenerate curve.
        /// </summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            if (!IsClosed) return null;
            var points = WithoutRepeats(ToPoints());
            points.RemoveAt(points.Count - 1);
            points = WithoutBacktracks(points, Math.Abs(distance));
            int n = points.Count;
            if (n < 3) return null;

            var local = points.Select(p => ToPlane(plane, p)).ToList();
            double area = 0;
            for (int i = 0; i < n; i++)
            {
                var a = local[i];
                var b = local[(i + 1) % n];
                area += a.X * b.Y - b.X * a.Y;
            }
            if (Math.Abs(area) <= RhinoMath.ZeroTolerance) return null;
            double orientation = Math.Sign(area);

            // Outward unit normal of each edge i (from point i to point i + 1).
            var normals = new Vector3d[n];
            var directions = new Vector3d[n];
            for (int i = 0; i < n; i++)
            {
                var e = local[(i + 1) % n] - local[i];
                e.Z = 0;
                e.Unitize();
                directions[i] = e;
                normals[i] = new Vector3d(e.Y, -e.X, 0) * orientation;
            }

            // Vertices of a dense curve (turning by about one sampling step) keep a plain mitre.
            double minRoundTurn = 2 * (2 * Math.PI / Arc.SegmentsPerTurn);
            var result = new List<Point3d>();
            for (int i = 0; i < n; i++)
            {
                var p = local[i];
                var n1 = normals[(i + n - 1) % n];
                var n2 = normals[i];
                double turn = Vector3d.VectorAngle(n1, n2);
                double cross = directions[(i + n - 1) % n].X * directions[i].Y - directions[(i + n - 1) % n].Y * directions[i].X;
                bool opensGap = cross * orientation * distance > 0;

                if (cornerStyle == CurveOffsetCornerStyle.Round && opensGap && turn > minRoundTurn)
                {
                    double a1 = Math.Atan2(n1.Y, n1.X);
                    double sweep = Math.Atan2(n1.X * n2.Y - n1.Y * n2.X, n1 * n2);
                    int count = Arc.SegmentCount(sweep);
                    for (int k = 0; k <= count; k++)
                    {
                        double a = a1 + sweep * k / count;
                        result.Add(p + new Vector3d(Math.Cos(a), Math.Sin(a), 0) * distance);
                    }
                }
                else
                {
                    double c = n1 * n2;
                    if (1 + c < 1e-9)
                    {
                        result.Add(p + n1 * distance);
                        result.Add(p + n2 * distance);
                    }
                    else
                    {
                        result.Add(p + (n1 + n2) * (distance / (1 + c)));
                    }
                }
            }
            result = WithoutLoops(result);
            result.Add(result[0]);

            var offset = result.Select(q => plane.PointAt(q.X, q.Y, q.Z));
            return new Curve[] { new NurbsCurve(offset) };
        }

        /// <summary>
        /// A smooth dense curve that keeps the end points: the curve resampled at equal lengths
        /// to the point count, then interpolated. Null for an invalid curve.
        /// </summary>
        public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents)
        {
            if (!IsValid || pointCount < 2) return null;
            bool closed = IsClosed;
            var samples = ResampleByLength(closed ? pointCount : pointCount - 1);
            return new NurbsCurve(Interpolate(samples, closed, 4));
        }

        /// <summary>
        /// Chains the curves end to end (reversing pieces where needed) into as few curves as
        /// possible. A chain whose ends meet within the tolerance is closed. A curve that joins
        /// nothing comes back as a copy; a joined chain is a polyline curve.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            var curves = inputCurves.Where(c => c != null && c.IsValid).ToList();
            var pieces = curves.Select(c => c.ToPoints()).ToList();
            var used = new bool[pieces.Count];
            var result = new List<Curve>();

            for (int i = 0; i < pieces.Count; i++)
            {
                if (used[i]) continue;
                used[i] = true;
                var chain = new List<Point3d>(pieces[i]);
                int joined = 1;
                if (!Meets(chain, joinTolerance))
                {
                    joined += Grow(chain, pieces, used, joinTolerance);
                    if (!Meets(chain, joinTolerance))
                    {
                        chain.Reverse();
                        joined += Grow(chain, pieces, used, joinTolerance);
                        chain.Reverse();
                    }
                }

                if (joined == 1)
                {
                    result.Add(curves[i].DuplicateCurve());
                    continue;
                }
                if (Meets(chain, joinTolerance)) chain[chain.Count - 1] = chain[0];
                result.Add(new PolylineCurve(chain));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Rounds every corner that turns by more than the angle tolerance with an arc of the
        /// radius, tangent to the neighbouring segments. Null when a corner is reversed or the
        /// arcs would not fit between the corners.
        /// </summary>
        public static Curve CreateFilletCornersCurve(Curve curve, double radius, double tolerance, double angleTolerance)
        {
            if (curve == null || !curve.IsValid || radius <= 0) return null;
            bool closed = curve.IsClosed;
            var points = WithoutRepeats(curve.ToPoints());
            if (closed && points.Count < 4) return null;
            if (points.Count < 3) return curve.ToNurbsCurve();

            // Turn angle at each vertex; for a closed curve vertex 0 is a vertex like any other.
            int distinct = closed ? points.Count - 1 : points.Count;
            double minTurn = Math.Max(angleTolerance, 1e-9);
            var turns = new double[distinct];
            for (int i = closed ? 0 : 1; i < (closed ? distinct : distinct - 1); i++)
            {
                var before = points[i] - points[i == 0 ? distinct - 1 : i - 1];
                var after = points[i + 1] - points[i];
                turns[i] = Vector3d.VectorAngle(before, after);
                if (turns[i] > Math.PI - 1e-6) return null;
            }
            var cornerIndices = Enumerable.Range(0, distinct).Where(i => turns[i] > minTurn).ToList();
            if (cornerIndices.Count == 0) return new NurbsCurve(points);

            // A closed curve is restarted at its first corner, which then sits at both ends.
            var path = points;
            var corners = new List<(int index, double cut)>();
            int first = cornerIndices[0];
            if (closed)
            {
                path = points.Skip(first).Take(distinct - first).Concat(points.Take(first + 1)).ToList();
                corners = cornerIndices.Select(i => ((i - first + distinct) % distinct, radius * Math.Tan(turns[i] / 2))).ToList();
            }
            else
            {
                corners = cornerIndices.Select(i => (i, radius * Math.Tan(turns[i] / 2))).ToList();
            }

            var lengths = CumulativeLengths(path);
            double total = lengths[lengths.Count - 1];
            double endCut = closed ? corners[0].cut : 0;
            var inner = closed ? corners.Skip(1).ToList() : corners;

            // Every arc must fit between its neighbours.
            double reached = endCut;
            foreach (var (index, cut) in inner)
            {
                if (lengths[index] - cut < reached - tolerance) return null;
                reached = lengths[index] + cut;
            }
            if (total - endCut < reached - tolerance) return null;

            var result = new List<Point3d> { closed ? PointAtLength(path, lengths, endCut) : path[0] };
            reached = endCut;
            foreach (var (index, cut) in inner)
            {
                AddVertices(result, path, lengths, reached, lengths[index] - cut);
                AddFillet(result, path, lengths, lengths[index] - cut, lengths[index] + cut);
                reached = lengths[index] + cut;
            }
            AddVertices(result, path, lengths, reached, total - endCut);
            if (closed)
            {
                AddFillet(result, path, lengths, total - endCut, total + endCut);
                result[result.Count - 1] = result[0];
            }
            else
            {
                result.Add(path[path.Count - 1]);
            }
            return new NurbsCurve(result);
        }

        /// <summary>A smooth dense curve through the points, from the first to the last.</summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots)
        {
            var list = WithoutRepeats(points.ToList());
            if (list.Count < 2) return null;
            return new NurbsCurve(list.Count == 2 ? list : Interpolate(list, false, 32));
        }

        /// <summary>The curve resampled at equal lengths: segments + 1 points, keeping both ends (repeated for a closed curve).</summary>
        internal List<Point3d> ResampleByLength(int segments)
        {
            var points = ToPoints();
            var lengths = CumulativeLengths(points);
            double total = lengths[lengths.Count - 1];
            var result = new List<Point3d>(segments + 1) { points[0] };
            for (int i = 1; i < segments; i++) result.Add(PointAtLength(points, lengths, total * i / segments));
            result.Add(points[points.Count - 1]);
            return result;
        }

        /// <summary>A plane through the points' centroid with the polygon (Newell) normal; false for straight point sets.</summary>
        internal static bool FitPlane(IList<Point3d> points, out Plane plane)
        {
            plane = default;
            if (points.Count < 3) return false;
            double x = 0, y = 0, z = 0;
            foreach (var p in points) { x += p.X; y += p.Y; z += p.Z; }
            var centre = new Point3d(x / points.Count, y / points.Count, z / points.Count);

            var normal = Vector3d.Zero;
            double extent = 0;
            for (int i = 0; i < points.Count; i++)
            {
                var a = points[i] - centre;
                var b = points[(i + 1) % points.Count] - centre;
                normal += Vector3d.CrossProduct(a, b);
                extent = Math.Max(extent, a.Length);
            }
            if (normal.Length <= 1e-12 * Math.Max(extent * extent, 1e-300)) return false;
            plane = new Plane(centre, normal);
            return true;
        }

        internal static double PolylineLength(IList<Point3d> points)
        {
            double length = 0;
            for (int i = 1; i < points.Count; i++) length += points[i].DistanceTo(points[i - 1]);
            return length;
        }

        internal static List<double> CumulativeLengths(IList<Point3d> points)
        {
            var lengths = new List<double>(points.Count) { 0 };
            for (int i = 1; i < points.Count; i++) lengths.Add(lengths[i - 1] + points[i].DistanceTo(points[i - 1]));
            return lengths;
        }

        internal static Point3d PointAtLength(IList<Point3d> points, IList<double> lengths, double length)
        {
            int i = SegmentAt(lengths, length);
            double span = lengths[i + 1] - lengths[i];
            double t = span > 0 ? (length - lengths[i]) / span : 0;
            return Point3d.Lerp(points[i], points[i + 1], Math.Max(0, Math.Min(1, t)));
        }

        /// <summary>The index of the segment that holds the length (the earlier one at a vertex).</summary>
        private static int SegmentAt(IList<double> lengths, double length)
        {
            int i = 0;
            while (i < lengths.Count - 2 && lengths[i + 1] < length) i++;
            return i;
        }

        /// <summary>
        /// A closed ring of points (no repeated end) without the spikes where it turns back on
        /// itself next to an edge shorter than the length, as small loops of an earlier offset do.
        /// </summary>
        private static List<Point3d> WithoutBacktracks(List<Point3d> points, double length)
        {
            for (int i = 0; i < points.Count && points.Count > 3; i++)
            {
                var e1 = points[i] - points[(i + points.Count - 1) % points.Count];
                var e2 = points[(i + 1) % points.Count] - points[i];
                if (e1 * e2 >= -0.9 * e1.Length * e2.Length || Math.Min(e1.Length, e2.Length) >= length) continue;
                points.RemoveAt(i);
                i = Math.Max(-1, i - 2);
            }
            return points;
        }

        /// <summary>
        /// A closed ring of points (no repeated end) with its loops cut off: where two edges cross,
        /// the shorter way round between them is replaced by the crossing point.
        /// </summary>
        private static List<Point3d> WithoutLoops(List<Point3d> points)
        {
            for (int i = 0; i < points.Count; i++)
            {
                int n = points.Count;
                for (int k = 2; k <= n / 2; k++)
                {
                    int j = (i + k) % n;
                    Vector3d r = points[(i + 1) % n] - points[i], s = points[(j + 1) % n] - points[j], q = points[j] - points[i];
                    double cross = r.X * s.Y - r.Y * s.X;
                    double t = (q.X * s.Y - q.Y * s.X) / cross, u = (q.X * r.Y - q.Y * r.X) / cross;
                    if (!(t > 0 && t < 1 && u > 0 && u < 1)) continue;
                    var crossing = points[i] + r * t;
                    if (i + k < n) points.RemoveRange(i + 1, k);
                    else
                    {
                        points.RemoveRange(i + 1, n - i - 1);
                        points.RemoveRange(0, j + 1);
                        i -= j + 1;
                    }
                    points.Insert(i + 1, crossing);
                    i--;
                    break;
                }
            }
            return points;
        }

        /// <summary>The points with consecutive repeats removed.</summary>
        internal static List<Point3d> WithoutRepeats(IList<Point3d> points)
        {
            var result = new List<Point3d>(points.Count);
            foreach (var p in points)
            {
                if (result.Count == 0 || p.DistanceTo(result[result.Count - 1]) > ExactTolerance) result.Add(p);
            }
            if (points.Count > 0 && result.Count > 1 && points[points.Count - 1] == points[0]) result[result.Count - 1] = points[0];
            return result;
        }

        private static Point3d ToPlane(Plane plane, Point3d p)
        {
            plane.ClosestParameter(p, out double u, out double v);
            return new Point3d(u, v, plane.DistanceTo(p));
        }

        private static bool Meets(List<Point3d> chain, double tolerance) =>
            chain.Count >= 4 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tolerance;

        /// <summary>Appends the nearest free piece to the chain's end until none is in reach or the chain meets itself.</summary>
        private static int Grow(List<Point3d> chain, List<List<Point3d>> pieces, bool[] used, double tolerance)
        {
            int added = 0;
            while (!Meets(chain, tolerance))
            {
                var end = chain[chain.Count - 1];
                int best = -1;
                bool reverse = false;
                double bestDistance = tolerance;
                for (int j = 0; j < pieces.Count; j++)
                {
                    if (used[j]) continue;
                    double toStart = end.DistanceTo(pieces[j][0]);
                    double toEnd = end.DistanceTo(pieces[j][pieces[j].Count - 1]);
                    if (toStart <= bestDistance) { best = j; reverse = false; bestDistance = toStart; }
                    if (toEnd <= bestDistance) { best = j; reverse = true; bestDistance = toEnd; }
                }
                if (best < 0) break;

                used[best] = true;
                added++;
                var piece = new List<Point3d>(pieces[best]);
                if (reverse) piece.Reverse();
                chain.AddRange(piece.Skip(1));
            }
            return added;
        }

        /// <summary>Adds the path's vertices that lie strictly between the two lengths.</summary>
        private static void AddVertices(List<Point3d> result, List<Point3d> path, List<double> lengths, double from, double to)
        {
            for (int i = 0; i < path.Count; i++)
            {
                if (lengths[i] > from + ExactTolerance && lengths[i] < to - ExactTolerance) result.Add(path[i]);
            }
        }

        /// <summary>Adds the arc that leaves the path at one length along its direction there and ends at the other.</summary>
        private static void AddFillet(List<Point3d> result, List<Point3d> path, List<double> lengths, double from, double to)
        {
            double total = lengths[lengths.Count - 1];
            var start = PointAtLength(path, lengths, from);
            var end = PointAtLength(path, lengths, to > total ? to - total : to);
            int segment = SegmentAt(lengths, from);
            var tangent = path[segment + 1] - path[segment];

            if (result[result.Count - 1].DistanceTo(start) > ExactTolerance) result.Add(start);
            var arc = new Arc(start, tangent, end);
            if (arc.IsValid) result.AddRange(arc.Sample().Skip(1));
            else result.Add(end);
        }

        /// <summary>Catmull-Rom interpolation through the points with the given number of steps per span.</summary>
        private static List<Point3d> Interpolate(List<Point3d> points, bool closed, int steps)
        {
            int count = closed ? points.Count - 1 : points.Count;
            Point3d At(int i)
            {
                if (closed) return points[((i % count) + count) % count];
                if (i < 0) return points[0] + (points[0] - points[1]);
                if (i >= count) return points[count - 1] + (points[count - 1] - points[count - 2]);
                return points[i];
            }

            int spans = closed ? count : count - 1;
            var result = new List<Point3d>(spans * steps + 1);
            for (int s = 0; s < spans; s++)
            {
                Point3d p0 = At(s - 1), p1 = At(s), p2 = At(s + 1), p3 = At(s + 2);
                var m1 = (p2 - p0) * 0.5;
                var m2 = (p3 - p1) * 0.5;
                for (int k = 0; k < steps; k++)
                {
                    double t = (double)k / steps, t2 = t * t, t3 = t2 * t;
                    result.Add(p1 + (p2 - p1) * (3 * t2 - 2 * t3) + m1 * (t3 - 2 * t2 + t) + m2 * (t3 - t2));
                }
            }
            result.Add(closed ? result[0] : points[count - 1]);
            return result;
        }
    }

    /// <summary>A free-form curve, kept as a dense polyline.</summary>
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points)
        {
            Points = new List<Point3d>(points);
            SnapClosed(Points);
        }

        internal List<Point3d> Points { get; }

        internal override List<Point3d> ToPoints() => new List<Point3d>(Points);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Points.Count; i++) Points[i] = xform.Apply(Points[i]);
            return true;
        }

        public override GeometryBase Duplicate() => new NurbsCurve(Points);

        internal override bool CloseGap()
        {
            if (Points.Count < 4) return false;
            Points[Points.Count - 1] = Points[0];
            return true;
        }

        /// <summary>Makes a list whose ends are closer than the close tolerance repeat its first point exactly.</summary>
        internal static void SnapClosed(List<Point3d> points)
        {
            if (points.Count >= 4 && points[0].DistanceTo(points[points.Count - 1]) <= CloseTolerance)
                points[points.Count - 1] = points[0];
        }
    }

    /// <summary>A polyline, evaluated exactly through its points.</summary>
    public class PolylineCurve : Curve
    {
        public PolylineCurve(Polyline polyline) : this((IEnumerable<Point3d>)polyline) { }

        internal PolylineCurve(IEnumerable<Point3d> points)
        {
            Points = new List<Point3d>(points);
            NurbsCurve.SnapClosed(Points);
        }

        internal List<Point3d> Points { get; }

        internal override List<Point3d> ToPoints() => new List<Point3d>(Points);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Points.Count; i++) Points[i] = xform.Apply(Points[i]);
            return true;
        }

        public override GeometryBase Duplicate() => new PolylineCurve((IEnumerable<Point3d>)Points);

        internal override bool CloseGap()
        {
            if (Points.Count < 4) return false;
            Points[Points.Count - 1] = Points[0];
            return true;
        }
    }

    /// <summary>A straight segment.</summary>
    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }

        public LineCurve(Line line) { Line = line; }

        internal Line Line { get; private set; }

        internal override List<Point3d> ToPoints() => new List<Point3d> { Line.From, Line.To };

        public override bool Transform(Transform xform)
        {
            Line = new Line(xform.Apply(Line.From), xform.Apply(Line.To));
            return true;
        }

        public override GeometryBase Duplicate() => new LineCurve(Line);
    }

    /// <summary>An arc or a whole circle, evaluated exactly (sampled at 256 segments a full turn).</summary>
    public class ArcCurve : Curve
    {
        public ArcCurve(Arc arc) { Arc = arc; }

        public ArcCurve(Circle circle) { Arc = new Arc(circle); }

        internal Arc Arc { get; private set; }

        public override bool IsValid => Arc.IsValid;

        internal override List<Point3d> ToPoints() => Arc.Sample();

        public override Point3d PointAtNormalizedLength(double length) => Arc.PointAt(Arc.Angle * length);

        internal override double GetLength() => Arc.Radius * Arc.Angle;

        /// <summary>Exact for motions, mirrors and uniform scales (which keep an arc an arc).</summary>
        public override bool Transform(Transform xform)
        {
            var arc = Arc;
            arc.Radius *= xform.Apply(arc.Plane.XAxis).Length;
            arc.Plane = xform.Apply(arc.Plane);
            Arc = arc;
            return true;
        }

        public override GeometryBase Duplicate() => new ArcCurve(Arc);

        internal override bool FitCircle(double tolerance, out Circle circle)
        {
            circle = Circle.Unset;
            if (!Arc.IsValid || !Arc.IsCircle) return false;
            circle = new Circle(Arc.Plane, Arc.Radius);
            return true;
        }
    }

    /// <summary>A chain of curve segments.</summary>
    public class PolyCurve : Curve
    {
        private readonly List<Curve> _segments = new List<Curve>();

        public PolyCurve() { }

        internal IReadOnlyList<Curve> Segments => _segments;

        /// <summary>Adds a copy of the curve as the next segment.</summary>
        public bool Append(Curve curve)
        {
            if (curve == null) return false;
            _segments.Add(curve.DuplicateCurve());
            return true;
        }

        /// <summary>Replaces nested poly curves by their segments.</summary>
        public bool RemoveNesting()
        {
            if (!_segments.Any(s => s is PolyCurve)) return false;
            var flat = new List<Curve>();
            foreach (var segment in _segments)
            {
                if (segment is PolyCurve nested)
                {
                    nested.RemoveNesting();
                    flat.AddRange(nested._segments);
                }
                else
                {
                    flat.Add(segment);
                }
            }
            _segments.Clear();
            _segments.AddRange(flat);
            return true;
        }

        public override bool IsValid => _segments.Count > 0 && _segments.All(s => s.IsValid);

        /// <summary>The segments' points one after the other (a shared joint appears once).</summary>
        internal override List<Point3d> ToPoints()
        {
            var points = new List<Point3d>();
            foreach (var segment in _segments)
            {
                var part = segment.ToPoints();
                bool joins = points.Count > 0 && points[points.Count - 1].DistanceTo(part[0]) <= CloseTolerance;
                points.AddRange(joins ? part.Skip(1) : part);
            }
            NurbsCurve.SnapClosed(points);
            return points;
        }

        public override Point3d PointAtNormalizedLength(double length)
        {
            var lengths = _segments.Select(s => s.GetLength()).ToList();
            double target = length * lengths.Sum();
            for (int i = 0; i < _segments.Count; i++)
            {
                if (target <= lengths[i] || i == _segments.Count - 1)
                    return _segments[i].PointAtNormalizedLength(lengths[i] > 0 ? Math.Min(1, target / lengths[i]) : 0);
                target -= lengths[i];
            }
            return Point3d.Unset;
        }

        internal override double GetLength() => _segments.Sum(s => s.GetLength());

        public override bool Transform(Transform xform)
        {
            foreach (var segment in _segments) segment.Transform(xform);
            return true;
        }

        public override GeometryBase Duplicate()
        {
            var copy = new PolyCurve();
            foreach (var segment in _segments) copy.Append(segment);
            return copy;
        }

        /// <summary>Closes a small gap with a short straight segment.</summary>
        internal override bool CloseGap()
        {
            if (_segments.Count == 0) return false;
            _segments.Add(new LineCurve(PointAtEnd, PointAtStart));
            return true;
        }
    }

    public partial class Polyline
    {
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(this);
    }
}
