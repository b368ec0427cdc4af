namespace TrackIt.Core.Credential
{
    /// <summary>
    /// The credentials of a caller; Token is the key the database's security context is set with.
    /// </summary>
    public class SecurityCredentials
    {
        private readonly object _token;

        public SecurityCredentials(object token)
        {
            _token = token;
        }

        public object Token
        {
            get { return _token; }
        }
    }
}
