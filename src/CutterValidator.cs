/*
 * Checks that the cutter length is positive and then lies within 5 to 100 mm inclusive; 5 and 100
 * both pass, while 4.9 fails with the range message and -1 with the positive-length message.
 */
#nullable enable
namespace JewelKit
{
    public static class CutterValidator
    {
        public static OperationResult<bool> Validate(CutterParameters? p)
        {
            if (p == null)
            {
                return OperationResult<bool>.Fail("Parameters cannot be null.");
            }

            if (p.LengthMm <= 0)
            {
                return OperationResult<bool>.Fail("Cutter length must be greater than zero.");
            }

            if (p.LengthMm < 5 || p.LengthMm > 100)
            {
                return OperationResult<bool>.Fail($"Cutter length {p.LengthMm:F1} mm is outside the valid range (5–100 mm).");
            }

            return OperationResult<bool>.Succeed(true);
        }
    }
}
