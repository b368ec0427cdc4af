namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
    using System.Data;
    using System.Data.SqlClient;
    using NHibernate;

    using TrackIt.Utility.Common.Logging;
    using TrackIt.Framework.ErrorHandling;
    using TrackIt.Framework.Component;
    using TrackIt.Core.DataAccess;
    using TrackIt.Utility.Common;


    /// <summary>
    /// Factory class to produce data adapters for the configured dialect
    /// </summary>
    internal static class DataAdapterFactory
    {
        /// <summary>
        /// Gets the instance of the nhibernate configuration that is
        /// obtained via the DataAccess.ConfigurationManager
        /// </summary>
        private static NHibernateConfiguration _nhibernateConfigurationInfo;

        /// <summary>
        /// Read from DataAccess.ConfigurationManager on first use and cached afterwards. The null
        /// check is unsynchronised, so two threads can both read it, but both store the same
        /// configuration object.
        /// </summary>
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
        /// Gets the data adapter.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="sql">The SQL.</param>
        /// <returns></returns>
        public static IDataAdapter GetDataAdapter(IDbConnection connection, string sql)
        {
            IDataAdapter dataAdapter = null;

            // SQL Server is the only dialect handled. Any other configuration logs an error and
            // throws ConfigurationError, so this method never returns null.
            if (NHibernateConfigurationInfo.IsSQLServerDialect)
            {
                // The cast assumes the caller passes a SqlConnection. Any other IDbConnection
                // makes the cast throw InvalidCastException here.
                dataAdapter = new SqlDataAdapter(sql, (SqlConnection)connection);
            }
            else
            {
                // ERROR
                Log.Error("ERROR: Could not determine dialect when attempting to create a new data adapter.");
                throw new DataAccessException(ErrorCode.ConfigurationError);
            }

            return dataAdapter;
        }
    }
}
