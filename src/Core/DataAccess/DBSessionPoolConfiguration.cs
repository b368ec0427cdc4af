namespace TrackIt.Core.DataAccess
{
    using TrackIt.Core.Configuration;

    /// <summary>
    /// One session pool's settings, kept as the file's strings (DBSessionPoolFactory parses them).
    /// </summary>
    public class DBSessionPoolConfiguration
    {
        public DBSessionPoolConfiguration(ConfigurationSection section)
        {
            ConnectionString = ConfigurationManager.GetValue(section, "ConnectionString");
            ConnectionTimeoutInterval = ConfigurationManager.GetValue(section, "ConnectionTimeoutInterval");
            ConnectionPoolCapacity = ConfigurationManager.GetValue(section, "ConnectionPoolCapacity");
            BlockMode = ConfigurationManager.GetValue(section, "BlockMode");
        }

        public string ConnectionString { get; }

        /// <summary>
        /// Idle time (ms) after which a pooled connection is closed.
        /// </summary>
        public string ConnectionTimeoutInterval { get; }

        public string ConnectionPoolCapacity { get; }

        /// <summary>
        /// "Blocking" or "NonBlocking".
        /// </summary>
        public string BlockMode { get; }
    }
}
