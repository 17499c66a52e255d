#nullable enable
using System;

namespace JewelKit
{
    /// <summary>
    /// Input parameters for prong setting creation.
    /// </summary>
    public sealed class ProngParameters
    {
        /// <summary>Gets or sets the GUID of the gem RhinoObject to use as the prong-setting template.</summary>
        public Guid GemId { get; set; }

        /// <summary>Gets or sets the stone shape.</summary>
        public StoneShape Shape { get; set; }

        /// <summary>Gets or sets the number of prongs (valid range 2–8).</summary>
        public int ProngCount { get; set; } = Constants.DefaultProngCount;

        /// <summary>Gets or sets the prong diameter in millimeters (valid range 0.3–2.0 mm).</summary>
        public double ProngDiameterMm { get; set; } = Constants.DefaultProngDiameterMm;

        /// <summary>Gets or sets the prong height in millimeters (valid range 1–8 mm).</summary>
        public double ProngHeightMm { get; set; } = Constants.DefaultProngHeightMm;

        /// <summary>Gets or sets the gap in millimeters (must not be negative).</summary>
        public double GapMm { get; set; } = Constants.DefaultProngGapMm;

        /// <summary>Gets or sets the tilt angle in degrees.</summary>
        public double TiltAngleDegrees { get; set; } = Constants.DefaultProngTiltDegrees;
    }
}
