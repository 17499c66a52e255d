#nullable enable

namespace JewelKit
{
    /// <summary>
    /// Input parameters for ring rail creation.
    /// </summary>
    public sealed class RingRailParameters
    {
        /// <summary>Gets or sets the ring diameter in millimeters.</summary>
        public double DiameterMm { get; set; }

        /// <summary>Gets or sets the size label this diameter was resolved from, if any (e.g. "N").</summary>
        public string? SizeName { get; set; }
    }
}
