#nullable enable
using System;

namespace JewelKit
{
    /// <summary>
    /// Obsolete enum retained for binary compatibility with downstream consumers.
    /// Use StoneShape instead.
    /// </summary>
    [Obsolete("Use StoneShape instead.")]
    public enum BezelStyle
    {
        /// <summary>Round stone shape.</summary>
        Round = 0,

        /// <summary>Princess stone shape.</summary>
        Princess = 1,

        /// <summary>Pear stone shape.</summary>
        Pear = 2,
    }
}
