namespace TrackIt.Core.Credential
{
    /// <summary>
    /// The credentials of a component or service (rather than of a user); only these may open
    /// system sessions.
    /// </summary>
    public class ComponentCredentials : SecurityCredentials
    {
        public ComponentCredentials(object token)
            : base(token)
        {
        }
    }
}
