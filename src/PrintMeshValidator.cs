/*
 * Checks a print-mesh request: a source object must be named and the offset must not be negative,
 * so an offset of exactly zero is accepted and no upper bound is applied.
 */
#nullable enable
namespace JewelKit
{
    public static class PrintMeshValidator
    {
        public static OperationResult<bool> Validate(PrintMeshParameters? p)
        {
            if (p == null)
            {
                return OperationResult<bool>.Fail("Parameters cannot be null.");
            }

            if (p.SourceObjectId == System.Guid.Empty)
            {
                return OperationResult<bool>.Fail("No source object specified.");
            }

            if (p.OffsetMm < 0)
            {
                return OperationResult<bool>.Fail("Offset distance cannot be negative.");
            }

            return OperationResult<bool>.Succeed(true);
        }
    }
}
