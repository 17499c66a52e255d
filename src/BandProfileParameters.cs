#nullable enable

namespace JewelKit
{
    /// <summary>
    /// Input parameters for profile generation.
    /// </summary>
    public sealed class BandProfileParameters
    {
        /// <summary>Gets or sets the profile type.</summary>
        public ProfileType ProfileType { get; set; }

        /// <summary>Gets or sets the profile width in millimeters (1–15 mm valid range).</summary>
        public double WidthMm { get; set; } = Constants.DefaultWidthMm;

        /// <summary>Gets or sets the profile thickness in millimeters (0.5–10 mm valid range).</summary>
        public double ThicknessMm { get; set; } = Constants.DefaultThicknessMm;

        /// <summary>Gets or sets a value indicating whether to create only the bottom half of the profile.</summary>
        public bool IsBottom { get; set; }
    }
}
