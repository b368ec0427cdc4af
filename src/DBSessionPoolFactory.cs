/*
 * Builds a session pool for either the default or the system database from the general and
 * NHibernate configuration sections. GetDBSessionPool picks the matching pool settings by
 * connection type and parses their timeout and capacity strings with fallbacks. It passes them,
 * with the interceptor class and the security-context flag, to a new BasicDBSessionPool. Both
 * configuration sections are read once, when the class is first used, and every call shares them.
 */
namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
    using System;
    using TrackIt.Framework.ErrorHandling;

    internal static class DBSessionPoolFactory
    {
        /// <summary>
        /// Capacity used for each pool type when its configured capacity string cannot be parsed as
        /// an integer.
        /// </summary>
        private static int DefaultDBSessionPoolCapacityDefaultValue = 20;
        private static int SystemDBSessionPoolCapacityDefaultValue = 5;

        /// <summary>
        /// Holds General Configuration information
        /// </summary>
        private static GeneralConfiguration _generalConfiguration = DataAccess.ConfigurationManager.General;

        /// <summary>
        /// Gets the general configuration.
        /// </summary>
        /// <value>The general configuration.</value>
        private static GeneralConfiguration GeneralConfigurationInfo
        {
            get { return _generalConfiguration; }
        }

        /// <summary>
        /// Holds NHibernate Configuration information
        /// </summary>
        private static NHibernateConfiguration _nhibernateConfiguration = DataAccess.ConfigurationManager.NHibernate;

        /// <summary>
        /// Gets the NHibernate configuration.
        /// </summary>
        /// <value>The NHibernate configuration.</value>
        private static NHibernateConfiguration NHibernateConfigurationInfo
        {
            get { return _nhibernateConfiguration; }
        }

        /// <summary>
        /// Returns a new instance of the DBSessionPool
        /// </summary>
        /// <returns></returns>
        public static DBSessionPool GetDBSessionPool(DBConnectionType type)
        {
            DBSessionPool dbSessionPool = null;
            DBSessionPoolConfiguration dbSessionPoolConfigurationInfo = null;
            
            // The same type test chooses the pool settings here and the default capacity further
            // down, so the two always belong to the same database.
            if (DBConnectionType.DefaultDatabase.Equals(type))
            {
                dbSessionPoolConfigurationInfo = GeneralConfigurationInfo.DefaultDBSessionPool;
            } 
            else if (DBConnectionType.SystemDatabase.Equals(type))
            {
                dbSessionPoolConfigurationInfo = GeneralConfigurationInfo.SystemDBSessionPool;
            }
            
            string connectionString = dbSessionPoolConfigurationInfo.ConnectionString;
            string timeoutInterval = dbSessionPoolConfigurationInfo.ConnectionTimeoutInterval;
            string capacityString = dbSessionPoolConfigurationInfo.ConnectionPoolCapacity;
            string blockMode = dbSessionPoolConfigurationInfo.BlockMode;
            
            // A missing or unparsable timeout, such as an empty string, leaves the interval at -1,
            // while "30000" gives 30000.
            long connectionTimeoutInterval = -1;
            try
            {
                connectionTimeoutInterval = Int64.Parse(timeoutInterval);
            }
            catch { }
            
            // 10 remains only for a type that is neither default nor system. Each of those two
            // gets its own default first, which a parsable configured value then replaces; a
            // system pool with capacity "abc" ends with 5.
            int capacity = 10;
            if (DBConnectionType.DefaultDatabase.Equals(type))
            {
                // set default value
                capacity = DefaultDBSessionPoolCapacityDefaultValue;
            }
            else if (DBConnectionType.SystemDatabase.Equals(type))
            {
                // set default value
                capacity = SystemDBSessionPoolCapacityDefaultValue;
            }
            try
            {
                capacity = int.Parse(capacityString);
            }
            catch { }

            // The block mode string is passed through as configured, while the timeout and
            // capacity are passed as the parsed numbers.
            dbSessionPool = new BasicDBSessionPool(type, connectionString, connectionTimeoutInterval, capacity, blockMode,
                NHibernateConfigurationInfo.InterceptorClass, GeneralConfigurationInfo.AlwaysSetSecurityContext);

            dbSessionPool.EnableSecurityCredentials = GeneralConfigurationInfo.EnableSecurityCredentials;
            return dbSessionPool;
        }
    }
}
