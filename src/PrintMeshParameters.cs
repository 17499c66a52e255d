#nullable enable
using System;

namespace JewelKit
{
    /// <summary>
    /// Input parameters for printable mesh creation.
    /// </summary>
    public sealed class PrintMeshParameters
    {
        /// <summary>Gets or sets the source object GUID.</summary>
        public Guid SourceObjectId { get; set; }

        /// <summary>Gets or sets the offset distance in millimeters.</summary>
        public double OffsetMm { get; set; } = Constants.DefaultMeshOffsetMm;
    }
}
