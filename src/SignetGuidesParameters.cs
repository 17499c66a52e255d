#nullable enable

namespace JewelKit
{
    /// <summary>
    /// Input parameters for signet guides (crest guides and shaped rails).
    /// </summary>
    public sealed class SignetGuidesParameters
    {
        /// <summary>Gets or sets the signet face shape.</summary>
        public SignetType SignetType { get; set; }

        /// <summary>Gets or sets the bottom offset in millimeters.</summary>
        public double BottomOffsetMm { get; set; } = 1.6;

        /// <summary>Gets or sets the face width in millimeters.</summary>
        public double FaceWidthMm { get; set; } = 12.0;

        /// <summary>Gets or sets the face height in millimeters.</summary>
        public double FaceHeightMm { get; set; } = 10.0;

        /// <summary>Gets or sets the face offset in millimeters.</summary>
        public double FaceOffsetMm { get; set; } = 4.0;

        /// <summary>Gets or sets the fillet radius in millimeters (rectangular guides only).</summary>
        public double FilletMm { get; set; } = Constants.DefaultFilletMm;
    }
}
