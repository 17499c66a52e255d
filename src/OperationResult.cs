#nullable enable

namespace JewelKit
{
    /// <summary>
    /// Generic result type for validation and generation operations.
    /// </summary>
    public sealed class OperationResult<T>
    {
        /// <summary>Gets a value indicating whether the operation succeeded.</summary>
        public bool Success { get; }

        /// <summary>Gets the result message.</summary>
        public string Message { get; }

        /// <summary>Gets the result value (null if Success is false).</summary>
        public T? Value { get; }

        /// <summary>
        /// Message is never null, so callers can print it without a check; a failed result carries
        /// default(T) as its value.
        /// </summary>
        private OperationResult(bool success, string? message, T? value)
        {
            Success = success;
            Message = message ?? string.Empty;
            Value = value;
        }

        /// <summary>Creates a successful result.</summary>
        public static OperationResult<T> Succeed(T value, string? message = null)
        {
            return new OperationResult<T>(true, message, value);
        }

        /// <summary>Creates a failed result.</summary>
        public static OperationResult<T> Fail(string message)
        {
            // For value types such as bool the failed Value is default, for example false, not
            // null, so callers must test Success first.
            return new OperationResult<T>(false, message, default);
        }
    }
}
