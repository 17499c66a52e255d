#nullable enable

namespace JewelKit
{
    /// <summary>
    /// Input parameters for signet ring creation.
    /// </summary>
    public sealed class CreateSignetRingParameters
    {
        /// <summary>Gets or sets the signet face shape.</summary>
        public SignetType SignetType { get; set; }

        /// <summary>Gets or sets the ring diameter in millimeters.</summary>
        public double RingDiameterMm { get; set; } = Constants.DefaultRingDiameterMm;

        /// <summary>Gets or sets the face width in millimeters (typically 12 mm).</summary>
        public double FaceWidthMm { get; set; } = 12;

        /// <summary>Gets or sets the face height in millimeters (typically 10 mm).</summary>
        public double FaceHeightMm { get; set; } = 10;

        /// <summary>Gets or sets the radial offset from ring centerline to face center in mm.</summary>
        public double FaceOffsetMm { get; set; } = 4;

        /// <summary>Gets or sets the bottom offset in millimeters (typically 1.6 mm).</summary>
        public double BottomOffsetMm { get; set; } = 1.6;

        /// <summary>Gets or sets the fillet radius for rectangular signet in millimeters.</summary>
        public double FilletMm { get; set; } = Constants.DefaultFilletMm;
    }
}
