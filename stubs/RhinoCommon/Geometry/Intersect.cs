// Stand-in for the CAD host's API (RhinoCommon): curve/line intersection and its results.
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        /// <summary>
        /// The points where the curve comes within the tolerance of the line segment, in curve
        /// order, each once. Segments parallel to the line give no event of their own (their ends
        /// are found on the neighbouring segments). Null for a missing curve.
        /// </summary>
        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance)
        {
            if (curve == null) return null;
            var points = curve.ToPoints();
            var events = new List<IntersectionEvent>();
            for (int i = 0; i + 1 < points.Count; i++)
            {
                if (!Closest(points[i], points[i + 1], line.From, line.To, out var onCurve, out var onLine)) continue;
                if (onCurve.DistanceTo(onLine) > tolerance) continue;
                if (events.Count > 0 && events[events.Count - 1].PointA.DistanceTo(onCurve) <= tolerance) continue;
                events.Add(new IntersectionEvent { IsPoint = true, PointA = onCurve });
            }
            if (curve.IsClosed && events.Count > 1 && events[0].PointA.DistanceTo(events[events.Count - 1].PointA) <= tolerance)
                events.RemoveAt(events.Count - 1);
            return new CurveIntersections(events);
        }

        /// <summary>The closest points of two segments; false when they are parallel or one is a point.</summary>
        private static bool Closest(Point3d a, Point3d b, Point3d p, Point3d q, out Point3d onFirst, out Point3d onSecond)
        {
            onFirst = a;
            onSecond = p;
            var d1 = b - a;
            var d2 = q - p;
            var r = a - p;
            double aa = d1 * d1, ee = d2 * d2, ab = d1 * d2, ar = d1 * r, er = d2 * r;
            double denominator = aa * ee - ab * ab;
            if (aa <= RhinoMath.ZeroTolerance || ee <= RhinoMath.ZeroTolerance || denominator <= 1e-12 * aa * ee)
                return false;

            double s = Clamp((ab * er - ar * ee) / denominator);
            double t = (ab * s + er) / ee;
            if (t < 0) { t = 0; s = Clamp(-ar / aa); }
            else if (t > 1) { t = 1; s = Clamp((ab - ar) / aa); }
            onFirst = a + d1 * s;
            onSecond = p + d2 * t;
            return true;
        }

        private static double Clamp(double x) => x < 0 ? 0 : x > 1 ? 1 : x;
    }

    /// <summary>The events of an intersection, in order.</summary>
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> _events;

        internal CurveIntersections(List<IntersectionEvent> events) { _events = events; }

        public int Count => _events.Count;

        public IEnumerator<IntersectionEvent> GetEnumerator() => _events.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class IntersectionEvent
    {
        /// <summary>True for a crossing point (false would be an overlap).</summary>
        public bool IsPoint { get; internal set; }

        /// <summary>The point on the curve.</summary>
        public Point3d PointA { get; internal set; }
    }
}
