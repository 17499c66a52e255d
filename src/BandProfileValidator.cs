/*
 * Checks band-profile parameters in a fixed order and returns the first failure as an
 * OperationResult<bool>, or Succeed(true) when every check passes, so callers test Success rather
 * than Value.
 */
#nullable enable
namespace JewelKit
{
    public static class BandProfileValidator
    {
        public static OperationResult<bool> Validate(BandProfileParameters? p)
        {
            if (p == null)
            {
                return OperationResult<bool>.Fail("Parameters cannot be null.");
            }

            // The zero-or-negative check runs before the range check, so a value like -2 gets the
            // "greater than zero" message instead of the range message.
            if (p.WidthMm <= 0)
            {
                return OperationResult<bool>.Fail("Profile width must be greater than zero.");
            }

            if (p.WidthMm < 1 || p.WidthMm > 15)
            {
                return OperationResult<bool>.Fail($"Profile width {p.WidthMm:F2} mm is outside the valid range (1–15 mm).");
            }

            if (p.ThicknessMm <= 0)
            {
                return OperationResult<bool>.Fail("Profile thickness must be greater than zero.");
            }

            if (p.ThicknessMm < 0.5 || p.ThicknessMm > 10)
            {
                return OperationResult<bool>.Fail($"Profile thickness {p.ThicknessMm:F2} mm is outside the valid range (0.5–10 mm).");
            }

            return OperationResult<bool>.Succeed(true);
        }
    }
}
