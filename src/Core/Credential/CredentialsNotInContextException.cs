using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Credential
{
    /// <summary>
    /// The current thread has no credentials stored.
    /// </summary>
    public class CredentialsNotInContextException : BaseException
    {
        public CredentialsNotInContextException(ErrorCode code)
            : base(code)
        {
        }
    }
}
