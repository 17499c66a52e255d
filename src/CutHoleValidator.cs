/*
 * Checks that a cut request names both a ring solid and a cutter and that they are different
 * objects, returning the first failure found.
 */
#nullable enable
namespace JewelKit
{
    public static class CutHoleValidator
    {
        public static OperationResult<bool> Validate(CutHoleParameters? p)
        {
            if (p == null)
            {
                return OperationResult<bool>.Fail("Parameters cannot be null.");
            }

            if (p.RingId == System.Guid.Empty)
            {
                return OperationResult<bool>.Fail("No ring solid specified.");
            }

            if (p.CutterId == System.Guid.Empty)
            {
                return OperationResult<bool>.Fail("No cutter object specified.");
            }

            // Runs after both empty checks, so two empty ids report the missing ring rather than
            // the same-object case.
            if (p.RingId == p.CutterId)
            {
                return OperationResult<bool>.Fail("Ring and cutter cannot be the same object.");
            }

            return OperationResult<bool>.Succeed(true);
        }
    }
}
