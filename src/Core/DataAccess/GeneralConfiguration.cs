namespace TrackIt.Core.DataAccess
{
    using TrackIt.Core.Configuration;

    /// <summary>
    /// The General section: pools, timeouts and security-context switches.
    /// </summary>
    public class GeneralConfiguration
    {
        public GeneralConfiguration(ConfigurationSection section)
        {
            AlwaysSetSecurityContext = bool.Parse(ConfigurationManager.GetValue(section, "AlwaysSetSecurityContext"));
            Assemblies = ConfigurationManager.GetValue(section, "Assemblies") ?? string.Empty;
            ConnectionBlockingTimeout = int.Parse(ConfigurationManager.GetValue(section, "ConnectionBlockingTimeout"));
            DefaultCommandTimeout = int.Parse(ConfigurationManager.GetValue(section, "DefaultCommandTimeout"));
            DefaultDBSessionPool = new DBSessionPoolConfiguration(section.GetSubsection("DefaultDBSessionPool"));
            SystemDBSessionPool = new DBSessionPoolConfiguration(section.GetSubsection("SystemDBSessionPool"));
            // The file separates the ODBC attributes with ';' (XML cannot carry NUL); SQLConfigDataSource
            // wants each attribute ended by NUL and the list ended by one more, which the marshaller adds.
            string dsnAttributes = ConfigurationManager.GetValue(section, "DsnAttributes");
            DsnAttributes = dsnAttributes == null ? null : dsnAttributes.Replace(';', '\0') + "\0";
            EmitConnectionDebuggingInfo = bool.Parse(ConfigurationManager.GetValue(section, "EmitConnectionDebuggingInfo"));
            EnableSecurityCredentials = bool.Parse(ConfigurationManager.GetValue(section, "EnableSecurityCredentials"));
            SQLInClauseBatchSize = int.Parse(ConfigurationManager.GetValue(section, "SQLInClauseBatchSize"));
        }

        public bool AlwaysSetSecurityContext { get; }

        /// <summary>
        /// Comma-separated names of the assemblies holding mappings.
        /// </summary>
        public string Assemblies { get; }

        /// <summary>
        /// How long (ms) a blocking pool waits for a free connection.
        /// </summary>
        public int ConnectionBlockingTimeout { get; }

        /// <summary>
        /// Command timeout in seconds.
        /// </summary>
        public int DefaultCommandTimeout { get; }

        public DBSessionPoolConfiguration DefaultDBSessionPool { get; }

        public DBSessionPoolConfiguration SystemDBSessionPool { get; }

        /// <summary>
        /// The ODBC attribute list: "key=value" entries, each ended by NUL.
        /// </summary>
        public string DsnAttributes { get; }

        public bool EmitConnectionDebuggingInfo { get; }

        public bool EnableSecurityCredentials { get; }

        /// <summary>
        /// How many ids one IN clause holds when objects are retrieved by id list.
        /// </summary>
        public int SQLInClauseBatchSize { get; }
    }
}
