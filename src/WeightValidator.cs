/*
 * Checks that a weight request names an object, a material and a positive density, returning the
 * first failure.
 */
#nullable enable
namespace JewelKit
{
    public static class WeightValidator
    {
        public static OperationResult<bool> Validate(WeightCalculationParameters? p)
        {
            if (p == null)
            {
                return OperationResult<bool>.Fail("Parameters cannot be null.");
            }

            if (p.ObjectId == System.Guid.Empty)
            {
                return OperationResult<bool>.Fail("No solid object specified.");
            }

            // IsNullOrWhiteSpace rejects null and empty names, and also blank names such as "   ".
            if (string.IsNullOrWhiteSpace(p.MaterialName))
            {
                return OperationResult<bool>.Fail("Material name is required.");
            }

            // A density of exactly zero fails here as well.
            if (p.DensityGPerCm3 <= 0)
            {
                return OperationResult<bool>.Fail("Material density must be greater than zero.");
            }

            return OperationResult<bool>.Succeed(true);
        }
    }
}
