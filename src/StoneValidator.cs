/*
 * Checks only that stone width, depth and height are each greater than zero, in that order,
 * returning the first failure. There are no upper bounds and Shape is not checked, so any shape
 * value passes.
 */
#nullable enable
namespace JewelKit
{
    public static class StoneValidator
    {
        public static OperationResult<bool> Validate(StoneParameters? p)
        {
            if (p == null)
            {
                return OperationResult<bool>.Fail("Parameters cannot be null.");
            }

            if (p.WidthMm <= 0)
            {
                return OperationResult<bool>.Fail("Stone width must be greater than zero.");
            }

            if (p.DepthMm <= 0)
            {
                return OperationResult<bool>.Fail("Stone depth must be greater than zero.");
            }

            if (p.HeightMm <= 0)
            {
                return OperationResult<bool>.Fail("Stone height must be greater than zero.");
            }

            return OperationResult<bool>.Succeed(true);
        }
    }
}
