using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using TrackIt.Core.Credential;
using TrackIt.Framework.Component;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The data-access component's public surface: every operation, property and lifecycle call
    /// that an implementation (DataAccessLocal, NHibernateDataAccessImpl) provides.
    /// </summary>
    public abstract class DataAccess : IDisposable
    {
        /// <summary>The settings, reachable as DataAccess.ConfigurationManager.X.</summary>
        public class ConfigurationManager : global::TrackIt.Core.DataAccess.ConfigurationManager
        {
        }

        /// <summary>The logging category of the data-access component.</summary>
        public static readonly LoggingCategory ServiceLoggingCategory = new LoggingCategory("DataAccess");

        /// <summary>The component's root settings section.</summary>
        public static TrackIt.Core.Configuration.ConfigurationSection Configuration
        {
            get { return global::TrackIt.Core.DataAccess.ConfigurationManager.Root; }
        }

        /// <summary>Creates the instance; OnInit completes it.</summary>
        protected DataAccess()
        {
        }

        /// <summary>The observer told before and after each operation, or null.</summary>
        public abstract AbstractDataAccessObserver Observer { get; set; }

        /// <summary>The host that serves this instance.</summary>
        public abstract string Host { get; set; }

        /// <summary>The port that serves this instance.</summary>
        public abstract int Port { get; set; }

        /// <summary>Describes this component instance.</summary>
        public abstract InstanceInformation GetInstanceInformation();

        /// <summary>Saves a new object and returns its identifier.</summary>
        public abstract object CreateObject(SecurityCredentials credentials, object o);

        /// <summary>Saves a new object and returns its identifier.</summary>
        public abstract object CreateObject(DBSession s, object o);

        /// <summary>Saves a new object and returns it loaded by its new identifier.</summary>
        public abstract object CreateAndLoadObject(SecurityCredentials credentials, object o);

        /// <summary>Saves a new object and returns it loaded by its new identifier.</summary>
        public abstract object CreateAndLoadObject(DBSession s, object o);

        /// <summary>Makes a new object persistent.</summary>
        public abstract void PersistObject(SecurityCredentials credentials, object o);

        /// <summary>Makes a new object persistent.</summary>
        public abstract void PersistObject(DBSession s, object o);

        /// <summary>Loads one object by type and identifier.</summary>
        public abstract object RetrieveObject(SecurityCredentials credentials, Type type, object id);

        /// <summary>Loads one object by type and identifier.</summary>
        public abstract object RetrieveObject(DBSession s, Type type, object id);

        /// <summary>Loads one object by type and identifier.</summary>
        public abstract object RetrieveObject(SecurityCredentials credentials, Type type, object id, string lockIdentifier);

        /// <summary>Loads one object by type and identifier.</summary>
        public abstract object RetrieveObject(DBSession s, Type type, object id, string lockIdentifier);

        /// <summary>Re-reads an object's state from the database.</summary>
        public abstract void RefreshObject(DBSession s, object o);

        /// <summary>Unlocks the object identified by type and identifier.</summary>
        public abstract void UnlockObject(SecurityCredentials credentials, Type type, object id);

        /// <summary>Unlocks the object identified by type and identifier.</summary>
        public abstract void UnlockObject(DBSession s, Type type, object id);

        /// <summary>Loads the objects of a type.</summary>
        public abstract IList RetrieveObjects(SecurityCredentials credentials, Type type);

        /// <summary>Loads the objects of a type.</summary>
        public abstract IList RetrieveObjects(DBSession s, Type type);

        /// <summary>Loads the objects of a type.</summary>
        public abstract IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders);

        /// <summary>Loads the objects of a type.</summary>
        public abstract IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders);

        /// <summary>Loads the objects of a type.</summary>
        public abstract IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize);

        /// <summary>Loads the objects of a type.</summary>
        public abstract IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize);

        /// <summary>Loads the objects of a type.</summary>
        public abstract IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize, int pageNum);

        /// <summary>Loads the objects of a type.</summary>
        public abstract IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize, int pageNum);

        /// <summary>Loads the objects of a type.</summary>
        public abstract IList RetrieveObjects(DBSession s, Type type, List<int> ids);

        /// <summary>Loads the objects of a type.</summary>
        public abstract IList RetrieveObjects(DBSession s, Type type, List<int> ids, int batchSize);

        /// <summary>Updates a persistent object.</summary>
        public abstract void UpdateObject(SecurityCredentials credentials, object o);

        /// <summary>Updates a persistent object.</summary>
        public abstract void UpdateObject(DBSession s, object o);

        /// <summary>Deletes a persistent object.</summary>
        public abstract void DeleteObject(SecurityCredentials credentials, object o);

        /// <summary>Deletes a persistent object.</summary>
        public abstract void DeleteObject(DBSession s, object o);

        /// <summary>Deletes the objects a query selects.</summary>
        public abstract void DeleteObjects(SecurityCredentials credentials, string hql);

        /// <summary>Deletes the objects a query selects.</summary>
        public abstract void DeleteObjects(DBSession s, string hql);

        /// <summary>Copies an object's state onto the persistent object with its identifier.</summary>
        public abstract object Merge(DBSession s, object o);

        /// <summary>Attaches one or more objects to a session.</summary>
        public abstract void Attach(DBSession s, object o);

        /// <summary>Attaches one or more objects to a session.</summary>
        public abstract void Attach(DBSession s, IEnumerable objects);

        /// <summary>Detaches one or more objects from a session.</summary>
        public abstract void Detach(DBSession s, object o);

        /// <summary>Detaches one or more objects from a session.</summary>
        public abstract void Detach(DBSession s, IEnumerable objects);

        /// <summary>Detaches every object a session holds.</summary>
        public abstract void Clear(DBSession s);

        /// <summary>Runs an update statement and returns the number of rows affected.</summary>
        public abstract int BatchUpdate(SecurityCredentials credentials, string sql, Type type);

        /// <summary>Runs an update statement and returns the number of rows affected.</summary>
        public abstract int BatchUpdate(DBSession s, string sql, Type type);

        /// <summary>Runs a stored procedure and returns its return parameter's value.</summary>
        public abstract object ExecuteProcedure(SecurityCredentials credentials, string name, string returnParameterName, IList parameters);

        /// <summary>Runs a stored procedure and returns its return parameter's value.</summary>
        public abstract object ExecuteProcedure(DBSession s, string name, string returnParameterName, IList parameters, bool setSecurityContext = true);

        /// <summary>Runs a query and returns its results.</summary>
        public abstract IList ExecuteQuery(SecurityCredentials credentials, string queryString, IList parms);

        /// <summary>Runs a query and returns its results.</summary>
        public abstract IList ExecuteQuery(DBSession s, string queryString, IList parms);

        /// <summary>Runs a SQL statement and returns the number of rows affected.</summary>
        public abstract int ExecuteSQLQuery(DBSession s, string sql);

        /// <summary>Runs a SQL query that returns a single value.</summary>
        public abstract TResult ExecuteSQLQueryAsUniqueResult<TResult>(DBSession s, string sql);

        /// <summary>Runs a SQL query that returns a single value.</summary>
        public abstract TResult ExecuteSQLQueryAsUniqueResult<TResult>(SecurityCredentials credentials, string sql);

        /// <summary>Runs a SQL query and returns its rows keyed by column alias.</summary>
        public abstract IList ExecuteSQLQueryAsCollectionWithAliases(DBSession s, string sql);

        /// <summary>Runs a SQL query and returns its rows as entities.</summary>
        public abstract IList<T> ExecuteSQLQueryAsEntityCollection<T>(DBSession s, string sql);

        /// <summary>Runs a SQL query and returns its rows.</summary>
        public abstract IList ExecuteSQLQueryAsCollection(DBSession s, string sql);

        /// <summary>Runs a SQL query and returns its rows.</summary>
        public abstract IList ExecuteSQLQueryAsCollection(SecurityCredentials credentials, string sql);

        /// <summary>Runs a SQL query and returns its rows.</summary>
        public abstract IList<TResult> ExecuteSQLQueryAsCollection<TResult>(DBSession s, string sql);

        /// <summary>Runs a SQL query and returns its rows as a DataSet.</summary>
        public abstract DataSet ExecuteSQLQueryAsDataSet(DBSession s, string sql, string tableName, bool convertUtcToLocal = false);

        /// <summary>Runs a SQL query and returns its rows as a DataSet.</summary>
        public abstract DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string tableName, bool convertUtcToLocal = false);

        /// <summary>Runs a SQL query and returns its rows as a DataSet.</summary>
        public abstract DataSet ExecuteSQLQueryAsDataSet(DBSession s, string sql, string[] tables, bool convertUtcToLocal = false);

        /// <summary>Runs a SQL query and returns its rows as a DataSet.</summary>
        public abstract DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string[] tables, bool convertUtcToLocal = false);

        /// <summary>Runs a named query and returns its results.</summary>
        public abstract IList ExecuteNamedQuery(SecurityCredentials credentials, string queryName, IList parms);

        /// <summary>Runs a named query and returns its results.</summary>
        public abstract IList ExecuteNamedQuery(DBSession s, string queryName, IList parms);

        /// <summary>Returns the next identifier for a table.</summary>
        public abstract int GetNextGeneratedId(DBSession session, string tableIdentifier);

        /// <summary>Opens a session for the credentials.</summary>
        public abstract DBSession OpenSession(SecurityCredentials credentials);

        /// <summary>Opens a system session for component credentials.</summary>
        public abstract DBSession OpenSystemSession(SecurityCredentials credentials);

        /// <summary>Opens a system session for component credentials.</summary>
        public abstract DBSession OpenSystemSession(SecurityCredentials credentials, ConnectionType connectionType);

        /// <summary>Opens a session for the credentials.</summary>
        public abstract DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse);

        /// <summary>Opens a session for the credentials.</summary>
        public abstract DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, string connectionString);

        /// <summary>Opens a session for the credentials.</summary>
        public abstract DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType);

        /// <summary>Opens a session for the credentials.</summary>
        public abstract DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType, DBSession parent);

        /// <summary>Closes a session.</summary>
        public abstract void CloseSession(DBSession s);

        /// <summary>Closes a session.</summary>
        public abstract void CloseSession(DBSession s, bool performFlush);

        /// <summary>Connects a session to a database connection.</summary>
        public abstract void Connect(DBSession s);

        /// <summary>Disconnects a session from its database connection.</summary>
        public abstract void Disconnect(DBSession s);

        /// <summary>Returns a database connection.</summary>
        public abstract IDbConnection GetConnection(string connectionString);

        /// <summary>Returns a database connection.</summary>
        public abstract IDbConnection GetConnection(DBSession s);

        /// <summary>Returns a data adapter for a query on a connection.</summary>
        public abstract IDataAdapter GetDataAdapter(IDbConnection connection, string sql);

        /// <summary>Returns the session held under a key.</summary>
        public abstract DBSession GetSession(string key);

        /// <summary>Writes a session's pending changes to the database.</summary>
        public abstract void Flush(DBSession s);

        /// <summary>Tells whether a session holds unsaved changes.</summary>
        public abstract bool IsDirty(DBSession s);

        /// <summary>Tells whether a session holds an object.</summary>
        public abstract bool DoesSessionContain(DBSession s, object o);

        /// <summary>Returns what a session holds.</summary>
        public abstract ObjectState GetSessionState(DBSession s);

        /// <summary>Begins a transaction in a session.</summary>
        public abstract DBTransaction BeginTransaction(DBSession s);

        /// <summary>Begins a transaction in a session.</summary>
        public abstract DBTransaction BeginTransaction(DBSession s, IsolationLevel isolationLevel);

        /// <summary>Commits a transaction.</summary>
        public abstract void CommitTransaction(DBTransaction t);

        /// <summary>Rolls back a transaction.</summary>
        public abstract void RollbackTransaction(DBTransaction t);

        /// <summary>Tells whether a session is open.</summary>
        public abstract bool IsSessionOpen(DBSession s);

        /// <summary>Tells whether a transaction is still usable.</summary>
        public abstract bool IsValidTransaction(DBTransaction t);

        /// <summary>Tells whether a transaction was committed.</summary>
        public abstract bool WasTransactionCommitted(DBTransaction t);

        /// <summary>Tells whether a transaction was rolled back.</summary>
        public abstract bool WasTransactionRolledBack(DBTransaction t);

        /// <summary>Tells whether a lazy proxy has been loaded.</summary>
        public abstract bool IsProxyInitialized(object o);

        /// <summary>Evicts entries from the second-level cache.</summary>
        public abstract void EvictFromProviderCache(Type type);

        /// <summary>Evicts entries from the second-level cache.</summary>
        public abstract void EvictFromProviderCache(Type type, object id);

        /// <summary>Adds an assembly's mappings to the configuration.</summary>
        public abstract void AddAssembly(string assemblyName);

        /// <summary>Sets a configuration property.</summary>
        public abstract void SetConfigProperty(string propertyName, string propertyValue);

        /// <summary>Returns a configuration property.</summary>
        public abstract string GetConfigProperty(string propertyName);

        /// <summary>Describes a mapped class.</summary>
        public abstract MappedClass GetMappedClass(string className);

        /// <summary>Returns the status of each session pool.</summary>
        public abstract IList GetDBSessionPoolStatuses();

        /// <summary>Converts a local date and time to its stored form.</summary>
        public abstract DateTime ToStoredDateTime(DateTime localDateTime);

        /// <summary>Converts a local date and time to its stored form.</summary>
        public abstract DateTime ToStoredDateTime(DateTime localDateTime, bool synchronizeWithServer);

        /// <summary>Converts a stored date and time to local time.</summary>
        public abstract DateTime ToLocalDateTime(DateTime storedDateTime);

        /// <summary>Converts a stored date and time to local time.</summary>
        public abstract DateTime ToLocalDateTime(DateTime storedDateTime, bool synchronizeWithServer);

        /// <summary>Returns the database server's current time.</summary>
        public abstract DateTime GetCurrentServerTime(bool localized);

        /// <summary>Starts automatic activity logging in a session.</summary>
        public abstract void BeginAutoLogActivity(DBSession session);

        /// <summary>Ends automatic activity logging in a session.</summary>
        public abstract void EndAutoLogActivity(DBSession session);

        /// <summary>Adds, changes or removes an ODBC data source.</summary>
        public abstract bool ConfigureDSN(string driverName, DsnAction dsnAction, string attributes);

        /// <summary>Creates the product's ODBC data source.</summary>
        public abstract bool CreateTrackItDSN();

        /// <summary>Disposes the session pools and their database connections.</summary>
        public abstract void CleanupDatabaseConnections();

        /// <summary>Releases this instance.</summary>
        public abstract void Dispose();

        /// <summary>Initialises the instance with its credentials.</summary>
        public abstract void OnInit(object initData);

        /// <summary>Reinitialises a reused instance.</summary>
        public abstract void OnReinit(object initData);

        /// <summary>Called when the instance has been registered.</summary>
        public abstract void OnRegister();

        /// <summary>Called when the instance is disposed.</summary>
        public abstract void OnDispose();

        /// <summary>Called when the instance is taken out of use.</summary>
        public abstract void OnRelease();
    }
}
