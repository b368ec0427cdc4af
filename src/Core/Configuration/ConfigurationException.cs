using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// The configuration names something that cannot be loaded or used.
    /// </summary>
    public class ConfigurationException : BaseException
    {
        public ConfigurationException(ErrorCode code, params object[] args)
            : base(code, args)
        {
        }
    }
}
