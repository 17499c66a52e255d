#nullable enable
using System;

namespace JewelKit
{
    /// <summary>
    /// Input parameters for weight calculation.
    /// </summary>
    public sealed class WeightCalculationParameters
    {
        /// <summary>Gets or sets the GUID of the object to analyze.</summary>
        public Guid ObjectId { get; set; }

        /// <summary>Gets or sets the material name (e.g., "18K Yellow Gold").</summary>
        public string? MaterialName { get; set; }

        /// <summary>Gets or sets the material density in grams per cubic centimeter.</summary>
        public double DensityGPerCm3 { get; set; }
    }
}
