using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using TrackIt.Core.Credential;
using TrackIt.Framework.Component;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// What DataAccessInterceptor forwards to: every operation of the component plus its
    /// lifecycle calls (Dispose comes from IDisposable), as the secure wrapper of the
    /// implementation provides them.
    /// </summary>
    public interface IDataAccessSecureDelegator : IDisposable
    {
        /// <summary>Saves a new object and returns its identifier.</summary>
        object CreateObject(SecurityCredentials credentials, object o);

        /// <summary>Saves a new object and returns its identifier.</summary>
        object CreateObject(DBSession s, object o);

        /// <summary>Saves a new object and returns it loaded by its new identifier.</summary>
        object CreateAndLoadObject(SecurityCredentials credentials, object o);

        /// <summary>Saves a new object and returns it loaded by its new identifier.</summary>
        object CreateAndLoadObject(DBSession s, object o);

        /// <summary>Makes a new object persistent.</summary>
        void PersistObject(SecurityCredentials credentials, object o);

        /// <summary>Makes a new object persistent.</summary>
        void PersistObject(DBSession s, object o);

        /// <summary>Loads one object by type and identifier.</summary>
        object RetrieveObject(SecurityCredentials credentials, Type type, object id);

        /// <summary>Loads one object by type and identifier.</summary>
        object RetrieveObject(DBSession s, Type type, object id);

        /// <summary>Loads one object by type and identifier.</summary>
        object RetrieveObject(SecurityCredentials credentials, Type type, object id, string lockIdentifier);

        /// <summary>Loads one object by type and identifier.</summary>
        object RetrieveObject(DBSession s, Type type, object id, string lockIdentifier);

        /// <summary>Re-reads an object's state from the database.</summary>
        void RefreshObject(DBSession s, object o);

        /// <summary>Unlocks the object identified by type and identifier.</summary>
        void UnlockObject(SecurityCredentials credentials, Type type, object id);

        /// <summary>Unlocks the object identified by type and identifier.</summary>
        void UnlockObject(DBSession s, Type type, object id);

        /// <summary>Loads the objects of a type.</summary>
        IList RetrieveObjects(SecurityCredentials credentials, Type type);

        /// <summary>Loads the objects of a type.</summary>
        IList RetrieveObjects(DBSession s, Type type);

        /// <summary>Loads the objects of a type.</summary>
        IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders);

        /// <summary>Loads the objects of a type.</summary>
        IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders);

        /// <summary>Loads the objects of a type.</summary>
        IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize);

        /// <summary>Loads the objects of a type.</summary>
        IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize);

        /// <summary>Loads the objects of a type.</summary>
        IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize, int pageNum);

        /// <summary>Loads the objects of a type.</summary>
        IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize, int pageNum);

        /// <summary>Loads the objects of a type.</summary>
        IList RetrieveObjects(DBSession s, Type type, List<int> ids);

        /// <summary>Loads the objects of a type.</summary>
        IList RetrieveObjects(DBSession s, Type type, List<int> ids, int batchSize);

        /// <summary>Updates a persistent object.</summary>
        void UpdateObject(SecurityCredentials credentials, object o);

        /// <summary>Updates a persistent object.</summary>
        void UpdateObject(DBSession s, object o);

        /// <summary>Deletes a persistent object.</summary>
        void DeleteObject(SecurityCredentials credentials, object o);

        /// <summary>Deletes a persistent object.</summary>
        void DeleteObject(DBSession s, object o);

        /// <summary>Deletes the objects a query selects.</summary>
        void DeleteObjects(SecurityCredentials credentials, string hql);

        /// <summary>Deletes the objects a query selects.</summary>
        void DeleteObjects(DBSession s, string hql);

        /// <summary>Copies an object's state onto the persistent object with its identifier.</summary>
        object Merge(DBSession s, object o);

        /// <summary>Attaches one or more objects to a session.</summary>
        void Attach(DBSession s, object o);

        /// <summary>Attaches one or more objects to a session.</summary>
        void Attach(DBSession s, IEnumerable objects);

        /// <summary>Detaches one or more objects from a session.</summary>
        void Detach(DBSession s, object o);

        /// <summary>Detaches one or more objects from a session.</summary>
        void Detach(DBSession s, IEnumerable objects);

        /// <summary>Detaches every object a session holds.</summary>
        void Clear(DBSession s);

        /// <summary>Runs an update statement and returns the number of rows affected.</summary>
        int BatchUpdate(SecurityCredentials credentials, string sql, Type type);

        /// <summary>Runs an update statement and returns the number of rows affected.</summary>
        int BatchUpdate(DBSession s, string sql, Type type);

        /// <summary>Runs a stored procedure and returns its return parameter's value.</summary>
        object ExecuteProcedure(SecurityCredentials credentials, string name, string returnParameterName, IList parameters);

        /// <summary>Runs a stored procedure and returns its return parameter's value.</summary>
        object ExecuteProcedure(DBSession s, string name, string returnParameterName, IList parameters, bool setSecurityContext = true);

        /// <summary>Runs a query and returns its results.</summary>
        IList ExecuteQuery(SecurityCredentials credentials, string queryString, IList parms);

        /// <summary>Runs a query and returns its results.</summary>
        IList ExecuteQuery(DBSession s, string queryString, IList parms);

        /// <summary>Runs a SQL statement and returns the number of rows affected.</summary>
        int ExecuteSQLQuery(DBSession s, string sql);

        /// <summary>Runs a SQL query that returns a single value.</summary>
        TResult ExecuteSQLQueryAsUniqueResult<TResult>(DBSession s, string sql);

        /// <summary>Runs a SQL query that returns a single value.</summary>
        TResult ExecuteSQLQueryAsUniqueResult<TResult>(SecurityCredentials credentials, string sql);

        /// <summary>Runs a SQL query and returns its rows keyed by column alias.</summary>
        IList ExecuteSQLQueryAsCollectionWithAliases(DBSession s, string sql);

        /// <summary>Runs a SQL query and returns its rows as entities.</summary>
        IList<T> ExecuteSQLQueryAsEntityCollection<T>(DBSession s, string sql);

        /// <summary>Runs a SQL query and returns its rows.</summary>
        IList ExecuteSQLQueryAsCollection(DBSession s, string sql);

        /// <summary>Runs a SQL query and returns its rows.</summary>
        IList ExecuteSQLQueryAsCollection(SecurityCredentials credentials, string sql);

        /// <summary>Runs a SQL query and returns its rows.</summary>
        IList<TResult> ExecuteSQLQueryAsCollection<TResult>(DBSession s, string sql);

        /// <summary>Runs a SQL query and returns its rows as a DataSet.</summary>
        DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string tableName, bool convertUtcToLocal = false);

        /// <summary>Runs a SQL query and returns its rows as a DataSet.</summary>
        DataSet ExecuteSQLQueryAsDataSet(DBSession s, string sql, string tableName, bool convertUtcToLocal = false);

        /// <summary>Runs a SQL query and returns its rows as a DataSet.</summary>
        DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string[] tables, bool convertUtcToLocal = false);

        /// <summary>Runs a SQL query and returns its rows as a DataSet.</summary>
        DataSet ExecuteSQLQueryAsDataSet(DBSession s, string sql, string[] tables, bool convertUtcToLocal = false);

        /// <summary>Runs a named query and returns its results.</summary>
        IList ExecuteNamedQuery(SecurityCredentials credentials, string queryName, IList parms);

        /// <summary>Runs a named query and returns its results.</summary>
        IList ExecuteNamedQuery(DBSession s, string queryName, IList parms);

        /// <summary>Returns the next identifier for a table.</summary>
        int GetNextGeneratedId(DBSession session, string tableIdentifier);

        /// <summary>Opens a session for the credentials.</summary>
        DBSession OpenSession(SecurityCredentials credentials);

        /// <summary>Opens a system session for component credentials.</summary>
        DBSession OpenSystemSession(SecurityCredentials credentials);

        /// <summary>Opens a system session for component credentials.</summary>
        DBSession OpenSystemSession(SecurityCredentials credentials, ConnectionType connectionType);

        /// <summary>Opens a session for the credentials.</summary>
        DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse);

        /// <summary>Opens a session for the credentials.</summary>
        DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, string connectionString);

        /// <summary>Opens a session for the credentials.</summary>
        DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType);

        /// <summary>Opens a session for the credentials.</summary>
        DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType, DBSession parent);

        /// <summary>Closes a session.</summary>
        void CloseSession(DBSession s);

        /// <summary>Closes a session.</summary>
        void CloseSession(DBSession s, bool performFlush);

        /// <summary>Connects a session to a database connection.</summary>
        void Connect(DBSession s);

        /// <summary>Disconnects a session from its database connection.</summary>
        void Disconnect(DBSession s);

        /// <summary>Returns a database connection.</summary>
        IDbConnection GetConnection(string connectionString);

        /// <summary>Returns a database connection.</summary>
        IDbConnection GetConnection(DBSession s);

        /// <summary>Returns a data adapter for a query on a connection.</summary>
        IDataAdapter GetDataAdapter(IDbConnection connection, string sql);

        /// <summary>Returns the session held under a key.</summary>
        DBSession GetSession(string key);

        /// <summary>Writes a session's pending changes to the database.</summary>
        void Flush(DBSession s);

        /// <summary>Tells whether a session holds unsaved changes.</summary>
        bool IsDirty(DBSession s);

        /// <summary>Tells whether a session holds an object.</summary>
        bool DoesSessionContain(DBSession s, object o);

        /// <summary>Returns what a session holds.</summary>
        ObjectState GetSessionState(DBSession s);

        /// <summary>Begins a transaction in a session.</summary>
        DBTransaction BeginTransaction(DBSession s);

        /// <summary>Begins a transaction in a session.</summary>
        DBTransaction BeginTransaction(DBSession s, IsolationLevel isolationLevel);

        /// <summary>Commits a transaction.</summary>
        void CommitTransaction(DBTransaction t);

        /// <summary>Rolls back a transaction.</summary>
        void RollbackTransaction(DBTransaction t);

        /// <summary>Tells whether a session is open.</summary>
        bool IsSessionOpen(DBSession s);

        /// <summary>Tells whether a transaction is still usable.</summary>
        bool IsValidTransaction(DBTransaction t);

        /// <summary>Tells whether a transaction was committed.</summary>
        bool WasTransactionCommitted(DBTransaction t);

        /// <summary>Tells whether a transaction was rolled back.</summary>
        bool WasTransactionRolledBack(DBTransaction t);

        /// <summary>Tells whether a lazy proxy has been loaded.</summary>
        bool IsProxyInitialized(object o);

        /// <summary>Evicts entries from the second-level cache.</summary>
        void EvictFromProviderCache(Type type);

        /// <summary>Evicts entries from the second-level cache.</summary>
        void EvictFromProviderCache(Type type, object id);

        /// <summary>Adds an assembly's mappings to the configuration.</summary>
        void AddAssembly(string assemblyName);

        /// <summary>Sets a configuration property.</summary>
        void SetConfigProperty(string propertyName, string propertyValue);

        /// <summary>Returns a configuration property.</summary>
        string GetConfigProperty(string propertyName);

        /// <summary>Describes a mapped class.</summary>
        MappedClass GetMappedClass(string className);

        /// <summary>Returns the status of each session pool.</summary>
        IList GetDBSessionPoolStatuses();

        /// <summary>Converts a local date and time to its stored form.</summary>
        DateTime ToStoredDateTime(DateTime localDateTime);

        /// <summary>Converts a local date and time to its stored form.</summary>
        DateTime ToStoredDateTime(DateTime localDateTime, bool synchronizeWithServer);

        /// <summary>Converts a stored date and time to local time.</summary>
        DateTime ToLocalDateTime(DateTime storedDateTime);

        /// <summary>Converts a stored date and time to local time.</summary>
        DateTime ToLocalDateTime(DateTime storedDateTime, bool synchronizeWithServer);

        /// <summary>Returns the database server's current time.</summary>
        DateTime GetCurrentServerTime(bool localized);

        /// <summary>Starts automatic activity logging in a session.</summary>
        void BeginAutoLogActivity(DBSession session);

        /// <summary>Ends automatic activity logging in a session.</summary>
        void EndAutoLogActivity(DBSession session);

        /// <summary>Adds, changes or removes an ODBC data source.</summary>
        bool ConfigureDSN(string driverName, DsnAction dsnAction, string attributes);

        /// <summary>Creates the product's ODBC data source.</summary>
        bool CreateTrackItDSN();

        /// <summary>Disposes the session pools and their database connections.</summary>
        void CleanupDatabaseConnections();

        /// <summary>Describes this component instance.</summary>
        InstanceInformation GetInstanceInformation();

        /// <summary>Initialises the instance with its credentials.</summary>
        void OnInit(object initData);

        /// <summary>Reinitialises a reused instance.</summary>
        void OnReinit(object initData);

        /// <summary>Called when the instance has been registered.</summary>
        void OnRegister();

        /// <summary>Called when the instance is disposed.</summary>
        void OnDispose();

        /// <summary>Called when the instance is taken out of use.</summary>
        void OnRelease();
    }
}
