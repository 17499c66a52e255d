#nullable enable
using System;
using Rhino.Geometry;

namespace JewelKit
{
    /// <summary>
    /// Result of analyzing a gem stone geometry.
    /// </summary>
    public sealed class GemAnalysisResult
    {
        /// <summary>Gets or sets the GUID of the source object.</summary>
        public System.Guid SourceObjectId { get; set; }

        /// <summary>Gets or sets the detected stone shape (StoneShape.Undefined if detection fails).</summary>
        public StoneShape DetectedShape { get; set; }

        /// <summary>Gets or sets the model width in model units.</summary>
        public double WidthModel { get; set; }

        /// <summary>Gets or sets the model depth in model units.</summary>
        public double DepthModel { get; set; }

        /// <summary>Gets or sets the model height in model units.</summary>
        public double HeightModel { get; set; }

        /// <summary>Gets or sets the bounding box of the geometry.</summary>
        public BoundingBox BoundingBox { get; set; }

        /// <summary>Gets or sets the center point of the geometry.</summary>
        public Point3d CenterPoint { get; set; }

        /// <summary>Gets or sets the top Z coordinate.</summary>
        public double TopZ { get; set; }

        /// <summary>Gets or sets the bottom Z coordinate.</summary>
        public double BottomZ { get; set; }
    }
}
