namespace TrackIt.Core.DataAccess
{
    using System;
    using System.Xml;
    using TrackIt.Core.Configuration;

    /// <summary>
    /// The NHibernate section: what the session factory is built with.
    /// </summary>
    public class NHibernateConfiguration
    {
        public NHibernateConfiguration(ConfigurationSection section)
        {
            Dialect = ConfigurationManager.GetValue(section, "Dialect");
            ConnectionProvider = ConfigurationManager.GetValue(section, "ConnectionProvider");
            DriverClass = ConfigurationManager.GetValue(section, "DriverClass");
            InterceptorClass = ConfigurationManager.GetValue(section, "InterceptorClass");
            ShowSQL = bool.Parse(ConfigurationManager.GetValue(section, "ShowSQL"));
            UseProxyValidator = bool.Parse(ConfigurationManager.GetValue(section, "UseProxyValidator"));
            GenerateStatistics = bool.Parse(ConfigurationManager.GetValue(section, "GenerateStatistics"));
            CacheProvider = ConfigurationManager.GetValue(section, "CacheProvider");
            string cacheExpiration = ConfigurationManager.GetValue(section, "CacheExpiration");
            CacheExpiration = cacheExpiration == null ? 0 : int.Parse(cacheExpiration);
            ConfigurationSection logging = section.GetSubsection("Logging");
            LoggingConfiguration = logging == null ? null : logging.Element;
        }

        public string Dialect { get; }

        /// <summary>
        /// True for the SQL Server dialects.
        /// </summary>
        public bool IsSQLServerDialect
        {
            get { return Dialect != null && Dialect.StartsWith("NHibernate.Dialect.MsSql", StringComparison.Ordinal); }
        }

        public string ConnectionProvider { get; }

        public string DriverClass { get; }

        /// <summary>
        /// Type name of the NHibernate interceptor (an IProviderInterceptor); null for none.
        /// </summary>
        public string InterceptorClass { get; }

        public bool ShowSQL { get; }

        public bool UseProxyValidator { get; }

        public bool GenerateStatistics { get; }

        /// <summary>
        /// Type name of the cache provider; null for no cache.
        /// </summary>
        public string CacheProvider { get; }

        /// <summary>
        /// Cache expiration in seconds.
        /// </summary>
        public int CacheExpiration { get; }

        /// <summary>
        /// The Logging element, whose first child is a log4net element; null when absent.
        /// </summary>
        public XmlNode LoggingConfiguration { get; }
    }
}
