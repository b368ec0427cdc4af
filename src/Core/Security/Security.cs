using System;
using TrackIt.Core.Credential;

namespace TrackIt.Core.Security
{
    /// <summary>
    /// Authorisation checks. A plain stand-in for the authorisation service: system sessions
    /// are for components only.
    /// </summary>
    public class Security : IDisposable
    {
        /// <summary>
        /// Lets <see cref="ComponentCredentials"/> through; throws
        /// <see cref="SystemAccessDeniedException"/> for null or any other credentials.
        /// </summary>
        public void AuthorizeSystemAccess(SecurityCredentials credentials)
        {
            if (!(credentials is ComponentCredentials))
            {
                throw new SystemAccessDeniedException(SecurityErrorCode.SystemAccessDenied,
                    credentials == null ? "no credentials" : credentials.GetType().Name);
            }
        }

        public void Dispose()
        {
        }
    }
}
