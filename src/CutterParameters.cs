#nullable enable

namespace JewelKit
{
    /// <summary>
    /// Input parameters for cutter creation.
    /// </summary>
    public sealed class CutterParameters
    {
        /// <summary>Gets or sets the cutter length in millimeters (valid range 5–100 mm).</summary>
        public double LengthMm { get; set; } = Constants.DefaultCutterLengthMm;
    }
}
