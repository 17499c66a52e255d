/*
 * Checks signet-guide parameters and returns the first failing rule. Two rules depend on
 * SignetType: face height is ignored for Crest, and the fillet is checked only for Rectangle.
 */
#nullable enable
namespace JewelKit
{
    public static class SignetGuidesValidator
    {
        public static OperationResult<bool> Validate(SignetGuidesParameters? p)
        {
            if (p == null)
            {
                return OperationResult<bool>.Fail("Parameters cannot be null.");
            }

            if (p.BottomOffsetMm <= 0)
            {
                return OperationResult<bool>.Fail("Bottom offset must be greater than zero.");
            }

            if (p.FaceWidthMm <= 0)
            {
                return OperationResult<bool>.Fail("Face width must be greater than zero.");
            }

            // Height is only required for non-crest faces.
            if (p.SignetType != SignetType.Crest && p.FaceHeightMm <= 0)
            {
                return OperationResult<bool>.Fail("Face height must be greater than zero.");
            }

            if (p.FaceOffsetMm <= 0)
            {
                return OperationResult<bool>.Fail("Face offset must be greater than zero.");
            }

            // A fillet of zero passes. For other signet types, even a negative fillet is accepted,
            // because this check does not run.
            if (p.SignetType == SignetType.Rectangle && p.FilletMm < 0)
            {
                return OperationResult<bool>.Fail("Fillet radius cannot be negative.");
            }

            return OperationResult<bool>.Succeed(true);
        }
    }
}
