/*
 * Holds three ring-size tables (AU/UK, US and JP), each mapping a size label to an inner diameter
 * in millimetres, built once when the singleton is first used. Lookups go through GetTable, which
 * falls back to the AU/UK table for any system without a table, so TryGetDiameter and
 * GetOrderedSizes share that fallback. Labels match without regard to case.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;

namespace JewelKit
{
    /// <summary>
    /// Singleton service holding ring size conversion tables (AU/UK, US, JP).
    /// </summary>
    public sealed class RingSizeService
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance on the first access of Instance,
        /// and only once, even if several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<RingSizeService> _instance = new(() => new RingSizeService());

        /// <summary>Gets the singleton instance.</summary>
        public static RingSizeService Instance => _instance.Value;

        private readonly Dictionary<RingSizeSystem, Dictionary<string, double>> _tables;

        private RingSizeService()
        {
            _tables = new Dictionary<RingSizeSystem, Dictionary<string, double>>
            {
                { RingSizeSystem.AuUk, BuildAuUkTable() },
                { RingSizeSystem.Us, BuildUsTable() },
                { RingSizeSystem.Jp, BuildJpTable() }
            };
        }

        /// <summary>
        /// Get the size->diameter lookup dictionary for the given system.
        /// </summary>
        public Dictionary<string, double> GetTable(RingSizeSystem system)
        {
            // Returns the shared dictionary itself, not a copy, so any change a caller makes to it
            // affects all later lookups.
            return _tables.TryGetValue(system, out var table) ? table : _tables[RingSizeSystem.AuUk];
        }

        /// <summary>
        /// Get all sizes sorted by diameter (ascending) for dropdown population.
        /// </summary>
        public IReadOnlyList<KeyValuePair<string, double>> GetOrderedSizes(RingSizeSystem system)
        {
            var table = GetTable(system);
            // Sorting by diameter interleaves half sizes with whole ones, so the AU/UK list starts
            // A 12.1, A 1/2 12.3, B 12.5.
            return table.OrderBy(p => p.Value).ToList();
        }

        /// <summary>
        /// Try to resolve a size label to its diameter.
        /// </summary>
        public bool TryGetDiameter(RingSizeSystem system, string sizeLabel, out double diameterMm)
        {
            // The out value must be assigned before the early return, so a null or empty label
            // yields false with 0.0.
            diameterMm = 0.0;
            if (string.IsNullOrEmpty(sizeLabel)) return false;
            var table = GetTable(system);
            // On a miss, TryGetValue also sets diameterMm to 0.0. Labels must match the table keys
            // in full, so in the US table "us 7" finds 17.32 but "7" alone does not.
            return table.TryGetValue(sizeLabel, out diameterMm);
        }

        /// <summary>
        /// Keys ignore case, so "n" and "N" both resolve to 17.3; half sizes are separate keys with
        /// the literal text " 1/2", as in "N 1/2" for 17.5.
        /// </summary>
        private static Dictionary<string, double> BuildAuUkTable() => new(StringComparer.OrdinalIgnoreCase)
        {
            { "A", 12.1 }, { "B", 12.5 }, { "C", 12.9 }, { "D", 13.3 }, { "E", 13.7 }, { "F", 14.1 }, { "G", 14.5 }, { "H", 14.9 }, { "I", 15.3 }, { "J", 15.7 },
            { "K", 16.1 }, { "L", 16.5 }, { "M", 16.9 }, { "N", 17.3 }, { "O", 17.7 }, { "P", 18.1 }, { "Q", 18.5 }, { "R", 18.9 }, { "S", 19.4 }, { "T", 19.8 }, { "U", 20.2 }, { "V", 20.6 }, { "W", 21.0 }, { "X", 21.4 }, { "Y", 21.8 }, { "Z", 22.2 },
            { "A 1/2", 12.3 }, { "B 1/2", 12.7 }, { "C 1/2", 13.1 }, { "D 1/2", 13.5 }, { "E 1/2", 13.9 }, { "F 1/2", 14.3 }, { "G 1/2", 14.7 }, { "H 1/2", 15.1 }, { "I 1/2", 15.5 }, { "J 1/2", 15.9 },
            { "K 1/2", 16.3 }, { "L 1/2", 16.7 }, { "M 1/2", 17.1 }, { "N 1/2", 17.5 }, { "O 1/2", 17.9 }, { "P 1/2", 18.3 }, { "Q 1/2", 18.7 }, { "R 1/2", 19.2 }, { "S 1/2", 19.6 }, { "T 1/2", 20.0 }, { "U 1/2", 20.4 }, { "V 1/2", 20.8 }, { "W 1/2", 21.2 }, { "X 1/2", 21.6 }, { "Y 1/2", 22.0 }, { "Z 1/2", 22.4 }
        };

        private static Dictionary<string, double> BuildUsTable() => new(StringComparer.OrdinalIgnoreCase)
        {
            { "US 3", 14.07 }, { "US 3.25", 14.27 }, { "US 3.5", 14.48 }, { "US 3.75", 14.68 }, { "US 4", 14.88 }, { "US 4.25", 15.09 }, { "US 4.5", 15.29 }, { "US 4.75", 15.49 }, { "US 5", 15.70 }, { "US 5.25", 15.90 },
            { "US 5.5", 16.10 }, { "US 5.75", 16.31 }, { "US 6", 16.51 }, { "US 6.25", 16.71 }, { "US 6.5", 16.92 }, { "US 6.75", 17.12 }, { "US 7", 17.32 }, { "US 7.25", 17.53 }, { "US 7.5", 17.73 }, { "US 7.75", 17.93 },
            { "US 8", 18.14 }, { "US 8.25", 18.34 }, { "US 8.5", 18.54 }, { "US 8.75", 18.75 }, { "US 9", 18.95 }, { "US 9.25", 19.15 }, { "US 9.5", 19.35 }, { "US 9.75", 19.56 }, { "US 10", 19.76 }, { "US 10.25", 19.96 },
            { "US 10.5", 20.17 }, { "US 10.75", 20.37 }, { "US 11", 20.57 }, { "US 11.25", 20.78 }, { "US 11.5", 20.98 }, { "US 11.75", 21.18 }, { "US 12", 21.39 }, { "US 12.25", 21.59 }, { "US 12.5", 21.79 }, { "US 12.75", 22.00 }, { "US 13", 22.20 }
        };

        /// <summary>
        /// Keys carry the "JP " prefix; for example, "JP 13" resolves to 17.00.
        /// </summary>
        private static Dictionary<string, double> BuildJpTable() => new(StringComparer.OrdinalIgnoreCase)
        {
            { "JP 1", 13.00 }, { "JP 2", 13.33 }, { "JP 3", 13.67 }, { "JP 4", 14.00 }, { "JP 5", 14.33 }, { "JP 6", 14.67 }, { "JP 7", 15.00 }, { "JP 8", 15.33 }, { "JP 9", 15.67 }, { "JP 10", 16.00 },
            { "JP 11", 16.33 }, { "JP 12", 16.67 }, { "JP 13", 17.00 }, { "JP 14", 17.33 }, { "JP 15", 17.67 }, { "JP 16", 18.00 }, { "JP 17", 18.33 }, { "JP 18", 18.67 }, { "JP 19", 19.00 }, { "JP 20", 19.33 },
            { "JP 21", 19.67 }, { "JP 22", 20.00 }, { "JP 23", 20.33 }, { "JP 24", 20.67 }, { "JP 25", 21.00 }, { "JP 26", 21.33 }, { "JP 27", 21.67 }, { "JP 28", 22.00 }, { "JP 29", 22.33 }, { "JP 30", 22.67 }
        };
    }
}
