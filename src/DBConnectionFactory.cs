namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using TrackIt.Core.DataAccess;
    using TrackIt.Framework.ErrorHandling;
    using TrackIt.Utility.Common.Logging;

    /// <summary>
    /// Factory class to produce sql server database connections
    /// </summary>
    internal static class DBConnectionFactory
    {
        /// <summary>
        /// Gets the instance of the nhibernate configuration that is
        /// obtained via the DataAccess.ConfigurationManager
        /// </summary>
        private static NHibernateConfiguration _nhibernateConfigurationInfo;

        private static NHibernateConfiguration NHibernateConfigurationInfo
        {
            get
            {
                if (_nhibernateConfigurationInfo == null)
                {
                    _nhibernateConfigurationInfo = DataAccess.ConfigurationManager.NHibernate;
                }

                return _nhibernateConfigurationInfo;
            }
        }

        /// <summary>
        /// Gets the DB connection.
        /// </summary>
        /// <returns></returns>
        public static IDbConnection GetDBConnection(string connectionString)
        {
            IDbConnection dbConnection = null;

            // The dialect comes from the NHibernate configuration. This overload returns the
            // connection unopened.
            if (NHibernateConfigurationInfo.IsSQLServerDialect)
            {
                dbConnection = new SqlConnection(connectionString);
            }
            else
            {
                // ERROR
                Log.Error("ERROR: Could not determine dialect when attempting to create a new database connection.");
                throw new DataAccessException(ErrorCode.ConfigurationError);
            }

            return dbConnection;
        }

        /// <summary>
        /// Gets the DBConnection of the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public static IDbConnection GetDBConnection(string type, string connectionString)
        {
            IDbConnection dbConnection = null;

            // Only this exact dialect name is accepted. Any other value, including a newer SQL
            // Server dialect name, throws ConfigurationError.
            if ("NHibernate.Dialect.MsSql2000Dialect".Equals(type))
            {
                dbConnection = new SqlConnection(connectionString);
            }
            else
            {
                // ERROR
                Log.Error("ERROR: Could not determine dialect when attempting to create a new database connection.");
                throw new DataAccessException(ErrorCode.ConfigurationError);
            }
            // Connections from this overload are always opened before they are returned. The pool
            // relies on that when it checks connection State.
            dbConnection.Open();
            return dbConnection;
        }
    }
}
