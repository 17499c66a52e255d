#nullable enable
using Rhino.Geometry;

namespace JewelKit
{
    /// <summary>
    /// Input parameters for gem import (metadata stamping only).
    /// </summary>
    public sealed class GemImportParameters
    {
        /// <summary>Gets or sets the stone shape.</summary>
        public StoneShape Shape { get; set; }

        /// <summary>Gets or sets the stone diameter in millimeters.</summary>
        public double DiameterMm { get; set; } = 5.0;

        /// <summary>Gets or sets the stone placement location.</summary>
        public Point3d Location { get; set; } = Point3d.Origin;
    }
}
