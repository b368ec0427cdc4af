namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// SQL Server's spelling of stored-procedure and parameter names.
    /// </summary>
    public static class DatabaseDialectHelper
    {
        /// <summary>The procedure or function name as SQL Server takes it (unchanged).</summary>
        public static string NormalizeStoredProcedureOrFunctionName(string name)
        {
            return name;
        }

        /// <summary>The parameter name with SQL Server's "@" prefix.</summary>
        public static string NormalizeStoredProcedureParameter(string name)
        {
            return name.StartsWith("@") ? name : "@" + name;
        }
    }
}
