/*
 * Checks prong-setting parameters in order (gem id, count, diameter, height, gap, then shape) and
 * returns the first failure, so a pear stone with a bad prong count reports the count error first.
 */
#nullable enable
namespace JewelKit
{
    public static class ProngValidator
    {
        public static OperationResult<bool> Validate(ProngParameters? p)
        {
            if (p == null)
            {
                return OperationResult<bool>.Fail("Parameters cannot be null.");
            }

            if (p.GemId == System.Guid.Empty)
            {
                return OperationResult<bool>.Fail("No gem object specified.");
            }

            // The count bounds are inclusive: 2 and 8 pass, while 1 and 9 fail.
            if (p.ProngCount < 2 || p.ProngCount > 8)
            {
                return OperationResult<bool>.Fail($"Prong count {p.ProngCount} is outside the valid range (2–8).");
            }

            if (p.ProngDiameterMm <= 0)
            {
                return OperationResult<bool>.Fail("Prong diameter must be greater than zero.");
            }

            if (p.ProngDiameterMm < 0.3 || p.ProngDiameterMm > 2.0)
            {
                return OperationResult<bool>.Fail($"Prong diameter {p.ProngDiameterMm:F2} mm is outside the valid range (0.3–2.0 mm).");
            }

            if (p.ProngHeightMm <= 0)
            {
                return OperationResult<bool>.Fail("Prong height must be greater than zero.");
            }

            if (p.ProngHeightMm < 1.0 || p.ProngHeightMm > 8.0)
            {
                return OperationResult<bool>.Fail($"Prong height {p.ProngHeightMm:F1} mm is outside the valid range (1.0–8.0 mm).");
            }

            // The gap has only a lower bound, so zero and any positive value pass.
            if (p.GapMm < 0)
            {
                return OperationResult<bool>.Fail("Gap cannot be negative.");
            }

            // Pear guard — reject Pear unconditionally at the entry validator.
            if (p.Shape == StoneShape.Pear)
            {
                return OperationResult<bool>.Fail("Pear-shaped stones are not supported for prong settings. Asymmetric footprints require shape-specific geometry not yet implemented.");
            }

            // Accept the default shape, Princess and Emerald. Reject any other shape values.
            if (p.Shape != default(StoneShape) && p.Shape != StoneShape.Princess && p.Shape != StoneShape.Emerald)
            {
                // Reached for any shape other than the enum's zero value, Princess and Emerald;
                // Pear never gets here, because its own check above returns first with a more
                // specific message.
                return OperationResult<bool>.Fail($"Stone shape '{p.Shape}' is not supported for prong settings.");
            }

            // TiltAngleDegrees is not checked, so any tilt value passes.
            return OperationResult<bool>.Succeed(true);
        }
    }
}
