// Stand-in for the CAD host's API (RhinoCommon): the value types every geometry shares
// (points, vectors, planes, intervals, boxes, transforms) and the base of all geometry.
// Exact arithmetic; no CAD kernel.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => X != RhinoMath.UnsetValue && !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z);
        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);

        /// <summary>Affine combination (1 - t)·a + t·b.</summary>
        internal static Point3d Lerp(Point3d a, Point3d b, double t) => a + (b - a) * t;

        public bool Equals(Point3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => FormattableString.Invariant($"{X:0.###},{Y:0.###},{Z:0.###}");
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Scales this vector to length 1 in place; false (and unchanged) for a zero vector.</summary>
        public bool Unitize()
        {
            double len = Length;
            if (len <= RhinoMath.ZeroTolerance) return false;
            X /= len; Y /= len; Z /= len;
            return true;
        }

        /// <summary>Rotates this vector in place by the angle (radians) about the axis (right hand).</summary>
        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            var k = rotationAxis;
            if (!k.Unitize()) return false;
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
            var v = this;
            var r = v * c + CrossProduct(k, v) * s + k * ((k * v) * (1 - c));
            X = r.X; Y = r.Y; Z = r.Z;
            return true;
        }

        /// <summary>The full angle between two vectors, 0 to π radians.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double la = a.Length, lb = b.Length;
            if (la <= RhinoMath.ZeroTolerance || lb <= RhinoMath.ZeroTolerance) return RhinoMath.UnsetValue;
            double cos = (a * b) / (la * lb);
            return Math.Acos(Math.Max(-1, Math.Min(1, cos)));
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3d operator *(Vector3d v, double f) => new Vector3d(v.X * f, v.Y * f, v.Z * f);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static bool operator ==(Vector3d a, Vector3d b) => a.Equals(b);
        public static bool operator !=(Vector3d a, Vector3d b) => !a.Equals(b);

        public bool Equals(Vector3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => FormattableString.Invariant($"{X:0.###},{Y:0.###},{Z:0.###}");
    }

    /// <summary>An origin and three unit axes (right-handed).</summary>
    public struct Plane
    {
        /// <summary>A plane through the origin with the given normal. A normal along ±Z gets world X as its X axis.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            var z = normal;
            z.Unitize();
            var x = Math.Abs(z.Z) > 0.9
                ? Vector3d.CrossProduct(Vector3d.YAxis, z)
                : Vector3d.CrossProduct(Vector3d.ZAxis, z);
            if (Math.Abs(z.Z) > 0.9 && z.Z < 0) x = -x;
            x.Unitize();
            Origin = origin;
            XAxis = x;
            YAxis = Vector3d.CrossProduct(z, x);
            ZAxis = z;
        }

        /// <summary>A plane through the origin spanned by the two axes; Y is made perpendicular to X.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            var x = xDirection;
            x.Unitize();
            var z = Vector3d.CrossProduct(x, yDirection);
            z.Unitize();
            Origin = origin;
            XAxis = x;
            YAxis = Vector3d.CrossProduct(z, x);
            ZAxis = z;
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal => ZAxis;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane WorldYZ => new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);
        public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis);

        public bool IsValid => ZAxis.Length > 0.5;

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        internal Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

        /// <summary>The (u, v) coordinates of the point projected on the plane.</summary>
        public bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            var d = testPoint - Origin;
            s = d * XAxis;
            t = d * YAxis;
            return true;
        }

        /// <summary>Signed distance of a point above the plane.</summary>
        internal double DistanceTo(Point3d p) => (p - Origin) * ZAxis;
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Length => T1 - T0;
        public double Mid => (T0 + T1) / 2;
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

        internal BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (var p in points) Union(p);
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z
                               && Min.IsValid && Max.IsValid;

        public Point3d Center => Point3d.Lerp(Min, Max, 0.5);
        public Vector3d Diagonal => Max - Min;

        /// <summary>Grows this box, in place, to hold the other; an invalid box on either side is ignored.</summary>
        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Union(other.Min);
            Union(other.Max);
        }

        /// <summary>Grows this box, in place, to hold the point.</summary>
        public void Union(Point3d p)
        {
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public override string ToString() => $"[{Min} .. {Max}]";
    }

    /// <summary>A 4×4 affine transform, row-major, acting on column vectors.</summary>
    public struct Transform
    {
        private double[] _m;

        private Transform(double[] m) { _m = m; }

        private double[] M => _m ??= new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public double this[int row, int column] => M[row * 4 + column];

        public static Transform Identity => new Transform(null);

        public static Transform Translation(double dx, double dy, double dz) =>
            new Transform(new double[] { 1, 0, 0, dx, 0, 1, 0, dy, 0, 0, 1, dz, 0, 0, 0, 1 });

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

        /// <summary>Uniform scale about a point.</summary>
        public static Transform Scale(Point3d anchor, double scaleFactor) =>
            Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), scaleFactor, scaleFactor, scaleFactor);

        /// <summary>Scales along the plane's axes about the plane's origin.</summary>
        public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
        {
            // p' = O + Σ s_i · ((p - O)·a_i) a_i
            var axes = new[] { plane.XAxis, plane.YAxis, plane.ZAxis };
            var f = new[] { xScaleFactor, yScaleFactor, zScaleFactor };
            return Linear(plane.Origin, (r, c) =>
            {
                double sum = 0;
                for (int i = 0; i < 3; i++) sum += f[i] * Comp(axes[i], r) * Comp(axes[i], c);
                return sum;
            });
        }

        /// <summary>Reflection in the plane.</summary>
        public static Transform Mirror(Plane mirrorPlane)
        {
            var n = mirrorPlane.ZAxis;
            return Linear(mirrorPlane.Origin, (r, c) => (r == c ? 1 : 0) - 2 * Comp(n, r) * Comp(n, c));
        }

        /// <summary>Rotation by the angle (radians) about the axis through the centre.</summary>
        public static Transform Rotation(double angleRadians, Vector3d axis, Point3d center)
        {
            var cols = new Vector3d[3];
            for (int c = 0; c < 3; c++)
            {
                var e = new Vector3d(c == 0 ? 1 : 0, c == 1 ? 1 : 0, c == 2 ? 1 : 0);
                e.Rotate(angleRadians, axis);
                cols[c] = e;
            }
            return Linear(center, (r, c) => Comp(cols[c], r));
        }

        /// <summary>Maps the world XY plane onto the given plane.</summary>
        internal static Transform PlaneToPlane(Plane target)
        {
            var axes = new[] { target.XAxis, target.YAxis, target.ZAxis };
            var m = new double[16];
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++) m[r * 4 + c] = Comp(axes[c], r);
            }
            m[3] = target.Origin.X; m[7] = target.Origin.Y; m[11] = target.Origin.Z; m[15] = 1;
            return new Transform(m);
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var m = new double[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[r, k] * b[k, c];
                    m[r * 4 + c] = s;
                }
            return new Transform(m);
        }

        internal Point3d Apply(Point3d p) => new Point3d(
            M[0] * p.X + M[1] * p.Y + M[2] * p.Z + M[3],
            M[4] * p.X + M[5] * p.Y + M[6] * p.Z + M[7],
            M[8] * p.X + M[9] * p.Y + M[10] * p.Z + M[11]);

        internal Vector3d Apply(Vector3d v) => new Vector3d(
            M[0] * v.X + M[1] * v.Y + M[2] * v.Z,
            M[4] * v.X + M[5] * v.Y + M[6] * v.Z,
            M[8] * v.X + M[9] * v.Y + M[10] * v.Z);

        /// <summary>The determinant of the linear part; negative for a reflection.</summary>
        internal double Determinant =>
            M[0] * (M[5] * M[10] - M[6] * M[9]) - M[1] * (M[4] * M[10] - M[6] * M[8]) + M[2] * (M[4] * M[9] - M[5] * M[8]);

        /// <summary>A plane carried by the transform (its axes re-orthonormalised).</summary>
        internal Plane Apply(Plane p) => new Plane(Apply(p.Origin), Apply(p.XAxis), Apply(p.YAxis));

        private static double Comp(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;

        private static Transform Linear(Point3d fixedPoint, Func<int, int, double> a)
        {
            var m = new double[16];
            for (int r = 0; r < 3; r++)
            {
                double t = 0;
                for (int c = 0; c < 3; c++)
                {
                    m[r * 4 + c] = a(r, c);
                    t += m[r * 4 + c] * (c == 0 ? fixedPoint.X : c == 1 ? fixedPoint.Y : fixedPoint.Z);
                }
                m[r * 4 + 3] = (r == 0 ? fixedPoint.X : r == 1 ? fixedPoint.Y : fixedPoint.Z) - t;
            }
            m[15] = 1;
            return new Transform(m);
        }
    }

    /// <summary>The base of every geometry object: a box, an in-place transform and a deep copy.</summary>
    public abstract class GeometryBase
    {
        public abstract bool IsValid { get; }

        /// <summary>The box of the object; exact for the stand-in's geometry, so accurate changes nothing.</summary>
        public abstract BoundingBox GetBoundingBox(bool accurate);

        /// <summary>Changes this object in place.</summary>
        public abstract bool Transform(Transform xform);

        /// <summary>A deep copy.</summary>
        public abstract GeometryBase Duplicate();
    }
}

namespace Rhino.Geometry
{
    /// <summary>Every curve is held as, or evaluates to, a chain of points; see ToPoints.</summary>
    public abstract partial class Curve : GeometryBase
    {
        /// <summary>
        /// The curve as a polyline from start to end: the exact vertices of line and polyline
        /// curves, a fine sampling (at least 128 segments a full turn) of arcs and circles, and
        /// the kept dense polyline of any other curve. A closed curve repeats its first point last.
        /// </summary>
        internal abstract List<Point3d> ToPoints();
    }

    /// <summary>An ordered list of points.</summary>
    public partial class Polyline : List<Point3d>
    {
        public Polyline() { }

        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }
    }
}
