/*
 * Checks bezel parameters one rule at a time and returns on the first rule broken, so the message
 * always names a single problem; only Succeed(true) means every rule held.
 */
#nullable enable
namespace JewelKit
{
    public static class BezelValidator
    {
        public static OperationResult<bool> Validate(BezelParameters? p)
        {
            if (p == null)
            {
                return OperationResult<bool>.Fail("Parameters cannot be null.");
            }

            if (p.GemId == System.Guid.Empty)
            {
                return OperationResult<bool>.Fail("No gem object specified.");
            }

            if (p.WallMm <= 0)
            {
                return OperationResult<bool>.Fail("Wall thickness must be greater than zero.");
            }

            if (p.WallMm < Constants.DefaultBezelWallMinMm || p.WallMm > Constants.DefaultBezelWallMaxMm)
            {
                return OperationResult<bool>.Fail($"Wall thickness {p.WallMm:F2} mm is outside the valid range (0.2–3.0 mm).");
            }

            // Gap may be negative (interference fit) but not beyond -0.3 mm.
            if (p.GapMm < Constants.BezelGapMinMm)
            {
                return OperationResult<bool>.Fail($"Gap {p.GapMm:F2} mm is below the minimum ({Constants.BezelGapMinMm} mm).");
            }

            // Gap magnitude cannot exceed wall thickness (bezel inner diameter must remain positive).
            if (p.WallMm + p.GapMm <= 0)
            {
                return OperationResult<bool>.Fail("Gap magnitude cannot exceed wall thickness — bezel inner diameter would collapse.");
            }

            if (p.TopOffsetMm < 0)
            {
                return OperationResult<bool>.Fail("Top offset cannot be negative.");
            }

            if (p.BottomOffsetMm < 0)
            {
                return OperationResult<bool>.Fail("Bottom offset cannot be negative.");
            }

            // The range is open at zero and closed at one: 1.0 is accepted, but 0 and anything
            // above 1.0 are not.
            if (p.TaperFactor <= 0 || p.TaperFactor > 1.0)
            {
                return OperationResult<bool>.Fail($"Taper factor {p.TaperFactor:F2} must be between 0 (exclusive) and 1 (inclusive).");
            }

            // ManualHeightMm is checked only when auto-height is off; with UseAutoHeight true, any
            // value passes, including zero.
            if (!p.UseAutoHeight && p.ManualHeightMm <= 0)
            {
                return OperationResult<bool>.Fail("Manual height must be greater than zero when auto-height is disabled.");
            }

            return OperationResult<bool>.Succeed(true);
        }
    }
}
