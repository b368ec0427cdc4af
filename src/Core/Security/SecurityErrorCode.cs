using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Security
{
    /// <summary>
    /// Error codes of the security module.
    /// </summary>
    public static class SecurityErrorCode
    {
        public const ErrorCode SystemAccessDenied = (ErrorCode)300;
    }
}
