// Stand-in for the CAD host's API (RhinoCommon): units, tolerances and angle helpers.
using System;

namespace Rhino
{
    public enum UnitSystem
    {
        None = 0,
        Microns = 1,
        Millimeters = 2,
        Centimeters = 3,
        Meters = 4,
        Inches = 8,
        Feet = 9,
    }

    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public const double ZeroTolerance = 1.0e-12;
        /// <summary>Same meaning as ZeroTolerance: below this a length counts as zero.</summary>
        public const double ZeroEpsilon = ZeroTolerance;

        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        /// <summary>The factor that turns a length in <paramref name="from"/> into <paramref name="to"/> (25.4 for inch→mm).</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to) => MetresPer(from) / MetresPer(to);

        private static double MetresPer(UnitSystem u) => u switch
        {
            UnitSystem.Microns => 1e-6,
            UnitSystem.Millimeters => 1e-3,
            UnitSystem.Centimeters => 1e-2,
            UnitSystem.Meters => 1.0,
            UnitSystem.Inches => 0.0254,
            UnitSystem.Feet => 0.3048,
            _ => 1.0,
        };
    }
}
