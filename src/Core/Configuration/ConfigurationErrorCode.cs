using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Error codes of the configuration module.
    /// </summary>
    public static class ConfigurationErrorCode
    {
        public const ErrorCode ConfigurationBoostrapError = (ErrorCode)100;
    }
}
