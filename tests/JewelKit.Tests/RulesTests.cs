/*
 * Checks the rules without a host: each validator's boundary values and exact messages, and the
 * ring size service's lookups and ordering. Parameter objects are built inline and passed to
 * static Validate methods, whose result exposes Success and Message. Bezel and signet objects are
 * changed one field at a time and validated again, so each message is traced to a single rule.
 */
using System.Linq;
using Xunit;

namespace JewelKit.Tests
{
    /// <summary>The rules the jobs rest on: validators' limits and the ring size tables.</summary>
    public class RulesTests
    {
        [Fact]
        public void ValidatorsAcceptTheirLimitsAndRefuseBeyond()
        {
            // The limits are inclusive: 10 and 25 pass and 25.1 fails with the range message. A
            // diameter of 0 gets the zero message, so that rule is reported before the range.
            Assert.True(RingRailValidator.Validate(new RingRailParameters { DiameterMm = 10 }).Success);
            Assert.True(RingRailValidator.Validate(new RingRailParameters { DiameterMm = 25 }).Success);
            Assert.Equal("Ring diameter 25.1 mm is outside the valid range (10–25 mm).",
                RingRailValidator.Validate(new RingRailParameters { DiameterMm = 25.1 }).Message);
            Assert.Equal("Ring diameter must be greater than zero.",
                RingRailValidator.Validate(new RingRailParameters { DiameterMm = 0 }).Message);

            // Width 15 and thickness 0.5 pass. A width of 0.99 or a thickness of 10.01 each fail
            // while the other value is valid.
            Assert.True(BandProfileValidator.Validate(new BandProfileParameters { WidthMm = 15, ThicknessMm = 0.5 }).Success);
            Assert.False(BandProfileValidator.Validate(new BandProfileParameters { WidthMm = 0.99, ThicknessMm = 1 }).Success);
            Assert.False(BandProfileValidator.Validate(new BandProfileParameters { WidthMm = 2, ThicknessMm = 10.01 }).Success);

            // A 5 mm length passes and 100.5 mm is refused.
            Assert.True(CutterValidator.Validate(new CutterParameters { LengthMm = 5 }).Success);
            Assert.False(CutterValidator.Validate(new CutterParameters { LengthMm = 100.5 }).Success);

            // With wall 0.2, a gap of -0.19 passes and -0.2 gets the collapse message. With wall
            // 0.6, a gap of -0.31 is still refused, so a further limit applies beyond the wall
            // comparison.
            var bezel = new BezelParameters { GemId = System.Guid.NewGuid(), WallMm = 0.2, GapMm = -0.19 };
            Assert.True(BezelValidator.Validate(bezel).Success);
            bezel.GapMm = -0.2;
            Assert.Equal("Gap magnitude cannot exceed wall thickness — bezel inner diameter would collapse.", BezelValidator.Validate(bezel).Message);
            bezel.WallMm = 0.6;
            bezel.GapMm = -0.31;
            Assert.False(BezelValidator.Validate(bezel).Success);
            // With the gap back at 0, turning auto-height off makes a zero manual height the only
            // failing value.
            bezel.GapMm = 0;
            bezel.UseAutoHeight = false;
            bezel.ManualHeightMm = 0;
            Assert.Equal("Manual height must be greater than zero when auto-height is disabled.", BezelValidator.Validate(bezel).Message);

            // The crest has no face height, so only the other types need one.
            var signet = new SignetGuidesParameters
            { SignetType = SignetType.Crest, BottomOffsetMm = 1, FaceWidthMm = 10, FaceHeightMm = 0, FaceOffsetMm = 4 };
            Assert.True(SignetGuidesValidator.Validate(signet).Success);
            signet.SignetType = SignetType.Oval;
            Assert.Equal("Face height must be greater than zero.", SignetGuidesValidator.Validate(signet).Message);

            // A negative offset is refused even with a source id set.
            Assert.Equal("Offset distance cannot be negative.",
                PrintMeshValidator.Validate(new PrintMeshParameters { SourceObjectId = System.Guid.NewGuid(), OffsetMm = -1 }).Message);
        }

        [Fact]
        public void RingSizeTablesLookUpAndOrderBySize()
        {
            var sizes = RingSizeService.Instance;
            // Lookup ignores case: "h 1/2" finds 15.1 mm in the AU/UK table. A letter size asked
            // of the US table, or an empty string, returns false.
            Assert.True(sizes.TryGetDiameter(RingSizeSystem.AuUk, "h 1/2", out double d));
            Assert.Equal(15.1, d);
            Assert.False(sizes.TryGetDiameter(RingSizeSystem.Us, "H", out _));
            Assert.False(sizes.TryGetDiameter(RingSizeSystem.Jp, "", out _));

            // Sizes are ordered by diameter, so half sizes fall between whole letters. Index 14 is
            // H in AU/UK, US 6.5 in the US table and JP 15 in the Japanese one.
            var ordered = sizes.GetOrderedSizes(RingSizeSystem.AuUk);
            Assert.Equal(new[] { "A", "A 1/2", "B" }, ordered.Take(3).Select(p => p.Key));
            Assert.Equal("H", ordered[14].Key);
            Assert.Equal("US 6.5", sizes.GetOrderedSizes(RingSizeSystem.Us)[14].Key);
            Assert.Equal("JP 15", sizes.GetOrderedSizes(RingSizeSystem.Jp)[14].Key);
        }
    }
}
