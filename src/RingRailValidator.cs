/*
 * Checks that a ring-rail diameter is positive and then within 10 to 25 mm inclusive; SizeName is
 * not checked. Every diameter in the RingSizeService tables, from 12.1 to 22.67, falls inside this
 * range.
 */
#nullable enable
namespace JewelKit
{
    public static class RingRailValidator
    {
        public static OperationResult<bool> Validate(RingRailParameters? p)
        {
            if (p == null)
            {
                return OperationResult<bool>.Fail("Parameters cannot be null.");
            }

            if (p.DiameterMm <= 0)
            {
                return OperationResult<bool>.Fail("Ring diameter must be greater than zero.");
            }

            if (p.DiameterMm < 10 || p.DiameterMm > 25)
            {
                return OperationResult<bool>.Fail($"Ring diameter {p.DiameterMm:F1} mm is outside the valid range (10–25 mm).");
            }

            return OperationResult<bool>.Succeed(true);
        }
    }
}
