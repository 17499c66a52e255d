// Stand-in for the CAD host's API (RhinoCommon): the exact shape values (circle, arc, ellipse, line, rectangle) and the text dot.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>A circle in a plane: centre at the plane origin, parameter t an angle from the plane's X axis.</summary>
    public struct Circle
    {
        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        /// <summary>The plane's axes with its origin moved to the centre.</summary>
        public Circle(Plane plane, Point3d center, double radius)
        {
            plane.Origin = center;
            Plane = plane;
            Radius = radius;
        }

        public static Circle Unset => new Circle(new Plane(Point3d.Unset, Vector3d.ZAxis), RhinoMath.UnsetValue);

        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Point3d Center => Plane.Origin;
        public Vector3d Normal => Plane.ZAxis;
        public bool IsValid => Radius > 0 && !double.IsInfinity(Radius) && Plane.IsValid && Center.IsValid;

        /// <summary>The point at angle t (radians); t = 0 lies on the plane's X axis.</summary>
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new Arc(this).Sample());
    }

    /// <summary>
    /// A circular arc: centre at the plane origin, starting on the plane's X axis and turning
    /// counter-clockwise about the plane normal by Angle radians.
    /// </summary>
    public struct Arc
    {
        internal Arc(Circle circle)
        {
            Plane = circle.Plane;
            Radius = circle.Radius;
            Angle = 2 * Math.PI;
        }

        /// <summary>The arc from the start point through the interior point to the end point.</summary>
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
        {
            this = default;
            var a = startPoint - endPoint;
            var b = pointOnInterior - endPoint;
            var axb = Vector3d.CrossProduct(a, b);
            double la = a.Length, lb = b.Length, n2 = axb * axb;
            if (la <= RhinoMath.ZeroTolerance || lb <= RhinoMath.ZeroTolerance || Math.Sqrt(n2) <= 1e-10 * la * lb)
                return;

            var center = endPoint + Vector3d.CrossProduct(b * (a * a) - a * (b * b), axb) * (1.0 / (2 * n2));
            var normal = Vector3d.CrossProduct(pointOnInterior - startPoint, endPoint - pointOnInterior);
            var x = startPoint - center;
            Radius = x.Length;
            Plane = new Plane(center, x, Vector3d.CrossProduct(normal, x));
            Angle = AngleOf(endPoint);
        }

        /// <summary>The arc that leaves the start point along the tangent and ends at the end point.</summary>
        public Arc(Point3d pointA, Vector3d tangentA, Point3d pointB)
        {
            this = default;
            var t = tangentA;
            var chord = pointB - pointA;
            var normal = Vector3d.CrossProduct(t, chord);
            if (!t.Unitize() || !normal.Unitize())
                return;

            var inward = Vector3d.CrossProduct(normal, t);
            double toward = chord * inward;
            if (toward <= 1e-10 * chord.Length)
                return;

            Radius = (chord * chord) / (2 * toward);
            var center = pointA + inward * Radius;
            Plane = new Plane(center, -inward, t);
            Angle = AngleOf(pointB);
        }

        public bool IsValid => Radius > 0 && !double.IsInfinity(Radius) && Angle > 0 && Plane.IsValid;

        internal Plane Plane { get; set; }
        internal double Radius { get; set; }
        /// <summary>The sweep in radians, up to 2π.</summary>
        internal double Angle { get; set; }

        internal bool IsCircle => Math.Abs(Angle - 2 * Math.PI) <= 1e-12;

        internal Point3d PointAt(double angle) => Plane.PointAt(Radius * Math.Cos(angle), Radius * Math.Sin(angle));

        /// <summary>At least 256 segments a full turn, so each sampled vertex turns by under 1.5°.</summary>
        internal static int SegmentCount(double angle) =>
            Math.Max(1, (int)Math.Ceiling(Math.Abs(angle) * SegmentsPerTurn / (2 * Math.PI) - 1e-9));

        internal const int SegmentsPerTurn = 256;

        /// <summary>Points from start to end; a full circle repeats its first point last.</summary>
        internal List<Point3d> Sample()
        {
            int n = SegmentCount(Angle);
            var points = new List<Point3d>(n + 1);
            for (int i = 0; i <= n; i++) points.Add(PointAt(Angle * i / n));
            if (IsCircle) points[n] = points[0];
            return points;
        }

        /// <summary>The angle of a point about the plane normal, in (0, 2π].</summary>
        private double AngleOf(Point3d p)
        {
            Plane.ClosestParameter(p, out double u, out double v);
            double angle = Math.Atan2(v, u);
            if (angle <= 1e-12) angle += 2 * Math.PI;
            return angle;
        }
    }

    /// <summary>An ellipse in a plane with its first radius along the plane's X axis.</summary>
    public struct Ellipse
    {
        public Ellipse(Plane plane, double radius1, double radius2)
        {
            Plane = plane;
            Radius1 = radius1;
            Radius2 = radius2;
        }

        internal Plane Plane { get; set; }
        internal double Radius1 { get; set; }
        internal double Radius2 { get; set; }

        /// <summary>A dense closed polyline starting on the plane's X axis.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            int n = Arc.SegmentsPerTurn;
            var points = new List<Point3d>(n + 1);
            for (int i = 0; i < n; i++)
            {
                double t = 2 * Math.PI * i / n;
                points.Add(Plane.PointAt(Radius1 * Math.Cos(t), Radius2 * Math.Sin(t)));
            }
            points.Add(points[0]);
            return new NurbsCurve(points);
        }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        internal Point3d From { get; set; }
        internal Point3d To { get; set; }
    }

    /// <summary>A rectangle in a plane, spanning the two intervals along the plane's X and Y axes.</summary>
    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, Interval width, Interval height)
        {
            Plane = plane;
            X = width;
            Y = height;
        }

        internal Plane Plane { get; set; }
        internal Interval X { get; set; }
        internal Interval Y { get; set; }

        /// <summary>The closed outline (x0,y0) → (x1,y0) → (x1,y1) → (x0,y1) → (x0,y0).</summary>
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[]
        {
            Plane.PointAt(X.T0, Y.T0),
            Plane.PointAt(X.T1, Y.T0),
            Plane.PointAt(X.T1, Y.T1),
            Plane.PointAt(X.T0, Y.T1),
            Plane.PointAt(X.T0, Y.T0),
        });
    }

    /// <summary>A text label pinned to a point.</summary>
    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location)
        {
            Text = text;
            Point = location;
        }

        public string Text { get; set; }
        public Point3d Point { get; set; }

        public override bool IsValid => Point.IsValid;

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);

        public override bool Transform(Transform xform)
        {
            Point = xform.Apply(Point);
            return true;
        }

        public override GeometryBase Duplicate() => new TextDot(Text, Point);
    }
}
