#nullable enable
using System;
using Rhino.Geometry;

namespace JewelKit
{
    /// <summary>
    /// Geometric footprint of a gem and its derived properties.
    /// 
    /// Geometric interpretation:
    /// - Width/Depth: separate X/Y dimensions allowing non-square (e.g. elongated) footprints
    /// - MajorExtent/MinorExtent: lengths of major (larger) and minor (smaller) footprint axes
    /// - AspectRatio: measure of elongation; 1 = circular/square, >1 = elongated
    /// - CanonicalRadius: half of the XY plane extent (50% of MajorExtent)
    /// </summary>
    internal sealed class GemFootprint
    {
        /// <summary>Bounding box containing the gem geometry.</summary>
        public BoundingBox BoundingBox { get; }

        /// <summary>Geometric center of the bounding box.</summary>
        public Point3d Center { get; }

        /// <summary>Width of the bounding box (X dimension).</summary>
        public double Width { get; }

        /// <summary>Depth of the bounding box (Y dimension).</summary>
        public double Depth { get; }

        /// <summary>Height of the bounding box (Z dimension).</summary>
        public double Height { get; }

        /// <summary>Length of the major axis (the larger of Width or Depth).</summary>
        public double MajorExtent { get; }

        /// <summary>Length of the minor axis (the smaller of Width or Depth).</summary>
        public double MinorExtent { get; }

        /// <summary>Canonical XY-plane radius (half of MajorExtent).</summary>
        public double CanonicalRadius { get; }

        /// <summary>Aspect ratio: MajorExtent / MinorExtent. Always >= 1.0.</summary>
        public double AspectRatio { get; }

        /// <summary>
        /// The bbox must already be valid; an empty or invalid box gives meaningless or negative
        /// extents, since no check is made here.
        /// </summary>
        private GemFootprint(BoundingBox bbox)
        {
            BoundingBox = bbox;
            Center = bbox.Center;
            Width = bbox.Max.X - bbox.Min.X;
            Depth = bbox.Max.Y - bbox.Min.Y;
            Height = bbox.Max.Z - bbox.Min.Z;
            // Example: a 6 x 4 mm footprint gives MajorExtent 6, MinorExtent 4, CanonicalRadius 3
            // and AspectRatio 1.5.
            MajorExtent = Math.Max(Width, Depth);
            MinorExtent = Math.Min(Width, Depth);
            CanonicalRadius = MajorExtent / 2.0;
            // A zero minor extent, as with a flat or degenerate box, would divide by zero, so the
            // ratio falls back to 1.0 and reads as round.
            AspectRatio = MinorExtent > 0.0 ? MajorExtent / MinorExtent : 1.0;
        }

        /// <summary>
        /// Create a footprint from a bounding box.
        /// No fallback defaults — caller must validate bbox validity first.
        /// </summary>
        public static GemFootprint FromBoundingBox(BoundingBox bbox)
        {
            return new GemFootprint(bbox);
        }

    }
}
