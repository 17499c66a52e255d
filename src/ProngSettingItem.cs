#nullable enable
using System;
using Rhino.Geometry;

namespace JewelKit
{
    /// <summary>
    /// Immutable item: geometry + per-prong metadata (single prong only).
    /// </summary>
    public sealed class ProngSettingItem
    {
        /// <summary>Geometry of the prong or stone.</summary>
        public Brep Geometry { get; }

        /// <summary>Metadata string describing the item (e.g., "Prong_Index", "Stone_Snapped").</summary>
        public string Metadata { get; }

        /// <summary>Zero-based index of the prong (or -1 for gem stone template).</summary>
        public int Index { get; }

        /// <summary>Constructs an immutable result item.</summary>
        public ProngSettingItem(Brep geometry, string metadata, int index)
        {
            // The Brep is stored by reference, so the item is only as immutable as the geometry
            // passed in.
            Geometry = geometry;
            Metadata = metadata;
            // Index is -1 for the gem stone template entry and zero-based for each prong.
            Index = index;
        }
    }
}
