#nullable enable

namespace JewelKit
{
    /// <summary>
    /// Input parameters for stone creation.
    /// </summary>
    public sealed class StoneParameters
    {
        /// <summary>Gets or sets the stone shape.</summary>
        public StoneShape Shape { get; set; }

        /// <summary>Gets or sets the stone width in millimeters.</summary>
        public double WidthMm { get; set; }

        /// <summary>Gets or sets the stone depth in millimeters.</summary>
        public double DepthMm { get; set; }

        /// <summary>Gets or sets the stone height in millimeters.</summary>
        public double HeightMm { get; set; }
    }
}
