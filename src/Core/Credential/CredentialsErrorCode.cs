using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Credential
{
    /// <summary>
    /// Error codes of the credentials module.
    /// </summary>
    public static class CredentialsErrorCode
    {
        public const ErrorCode NoCredentialsInContext = (ErrorCode)200;
    }
}
