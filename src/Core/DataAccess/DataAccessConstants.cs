namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Names of the database objects the component calls.
    /// </summary>
    public static class DataAccessConstants
    {
        public const string SetSecurityContextStoredProcedure = "SetSecurityContext";
        public const string DropSecurityContextStoredProcedure = "DropSecurityContext";
        public const string BeginAutoLogActivityStoredProcedure = "BeginAutoLogActivity";
        public const string EndAutoLogActivityStoredProcedure = "EndAutoLogActivity";

        /// <summary>The SetSecurityContext parameter that takes the credentials' token.</summary>
        public const string CredentialKeyParameterName = "CredentialKey";
    }
}
