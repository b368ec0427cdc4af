namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Error codes of the framework. The other modules declare their codes as
    /// <c>const ErrorCode</c> values in their own static classes, each in its own range:
    /// configuration 100-199, credentials 200-299, security 300-399, data access 1000-1999.
    /// </summary>
    public enum ErrorCode
    {
        ConfigurationError = 1,
        ComponentInitializationError = 2
    }
}
