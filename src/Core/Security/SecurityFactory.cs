namespace TrackIt.Core.Security
{
    /// <summary>
    /// Hands out <see cref="Security"/> instances.
    /// </summary>
    public static class SecurityFactory
    {
        public static Security GetInstance()
        {
            return new Security();
        }
    }
}
