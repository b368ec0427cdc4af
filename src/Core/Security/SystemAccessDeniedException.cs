using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Security
{
    /// <summary>
    /// The credentials may not open a system session.
    /// </summary>
    public class SystemAccessDeniedException : BaseException
    {
        public SystemAccessDeniedException(ErrorCode code, params object[] args)
            : base(code, args)
        {
        }
    }
}
