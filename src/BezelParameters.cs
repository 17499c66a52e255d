#nullable enable
using System;

namespace JewelKit
{
    /// <summary>
    /// Input parameters for bezel creation.
    /// </summary>
    public sealed class BezelParameters
    {
        /// <summary>Gets or sets the GUID of the gem RhinoObject to use as the bezel mold template.</summary>
        public Guid GemId { get; set; }

        /// <summary>Gets or sets the gem shape (dispatches gem-mold construction).</summary>
        public StoneShape Shape { get; set; }

        /// <summary>Gets or sets the bezel wall thickness in mm.</summary>
        public double WallMm { get; set; } = Constants.DefaultBezelWallMm;

        /// <summary>Gets or sets the clearance between the gem and the bezel void in mm (positive annulus, or negative interference).</summary>
        public double GapMm { get; set; } = Constants.DefaultBezelGapMm;

        /// <summary>Gets or sets the auto-height margin added above the gem's top Z in mm.</summary>
        public double TopOffsetMm { get; set; } = Constants.DefaultBezelTopOffsetMm;

        /// <summary>Gets or sets the auto-height margin added below the gem's bottom Z in mm.</summary>
        public double BottomOffsetMm { get; set; } = Constants.DefaultBezelBottomOffsetMm;

        /// <summary>Gets or sets the taper factor for tapered round bezels (0–1).</summary>
        public double TaperFactor { get; set; } = Constants.DefaultBezelTaperFactor;

        /// <summary>Gets or sets a value indicating whether the bezel height is auto-computed from the gem.</summary>
        public bool UseAutoHeight { get; set; } = true;

        /// <summary>Gets or sets the manual bezel height when UseAutoHeight is false.</summary>
        public double ManualHeightMm { get; set; }
    }
}
