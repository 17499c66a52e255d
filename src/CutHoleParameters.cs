#nullable enable
using System;

namespace JewelKit
{
    /// <summary>
    /// Input parameters for cutting a hole in a ring solid with a cutter solid.
    /// </summary>
    public sealed class CutHoleParameters
    {
        /// <summary>Gets or sets the GUID of the ring solid to cut.</summary>
        public Guid RingId { get; set; }

        /// <summary>Gets or sets the GUID of the cutter solid.</summary>
        public Guid CutterId { get; set; }
    }
}
