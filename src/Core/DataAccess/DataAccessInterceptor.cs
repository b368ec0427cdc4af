using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using TrackIt.Core.Credential;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Sits between the component and its implementation: each operation forwards to
    /// SecureDelegator. A subclass named in the deployment spec overrides single operations to
    /// add its own policy.
    /// </summary>
    public class DataAccessInterceptor
    {
        private SecurityCredentials _credentials;

        /// <summary>Creates an interceptor; OnInit and SecureDelegator complete it.</summary>
        public DataAccessInterceptor()
        {
        }

        /// <summary>The wrapped implementation that every operation is forwarded to.</summary>
        public IDataAccessSecureDelegator SecureDelegator { get; set; }

        /// <summary>The credentials the component was initialised with.</summary>
        protected SecurityCredentials Credentials
        {
            get { return _credentials; }
        }

        /// <summary>Stores the credentials (a SecurityCredentials) the component was initialised with.</summary>
        public virtual void OnInit(object initData)
        {
            _credentials = initData as SecurityCredentials;
        }

        /// <summary>Forwards OnRegister to the delegator.</summary>
        public virtual void OnRegister()
        {
            SecureDelegator.OnRegister();
        }

        /// <summary>Forwards OnDispose to the delegator.</summary>
        public virtual void OnDispose()
        {
            SecureDelegator.OnDispose();
        }

        /// <summary>Forwards OnRelease to the delegator.</summary>
        public virtual void OnRelease()
        {
            SecureDelegator.OnRelease();
        }

        /// <summary>Forwards CreateObject to the delegator.</summary>
        public virtual object CreateObject(SecurityCredentials credentials, object o)
        {
            return SecureDelegator.CreateObject(credentials, o);
        }

        /// <summary>Forwards CreateObject to the delegator.</summary>
        public virtual object CreateObject(DBSession s, object o)
        {
            return SecureDelegator.CreateObject(s, o);
        }

        /// <summary>Forwards CreateAndLoadObject to the delegator.</summary>
        public virtual object CreateAndLoadObject(SecurityCredentials credentials, object o)
        {
            return SecureDelegator.CreateAndLoadObject(credentials, o);
        }

        /// <summary>Forwards CreateAndLoadObject to the delegator.</summary>
        public virtual object CreateAndLoadObject(DBSession s, object o)
        {
            return SecureDelegator.CreateAndLoadObject(s, o);
        }

        /// <summary>Forwards PersistObject to the delegator.</summary>
        public virtual void PersistObject(SecurityCredentials credentials, object o)
        {
            SecureDelegator.PersistObject(credentials, o);
        }

        /// <summary>Forwards PersistObject to the delegator.</summary>
        public virtual void PersistObject(DBSession s, object o)
        {
            SecureDelegator.PersistObject(s, o);
        }

        /// <summary>Forwards RetrieveObject to the delegator.</summary>
        public virtual object RetrieveObject(SecurityCredentials credentials, Type type, object id)
        {
            return SecureDelegator.RetrieveObject(credentials, type, id);
        }

        /// <summary>Forwards RetrieveObject to the delegator.</summary>
        public virtual object RetrieveObject(DBSession s, Type type, object id)
        {
            return SecureDelegator.RetrieveObject(s, type, id);
        }

        /// <summary>Forwards RetrieveObject to the delegator.</summary>
        public virtual object RetrieveObject(SecurityCredentials credentials, Type type, object id, string lockIdentifier)
        {
            return SecureDelegator.RetrieveObject(credentials, type, id, lockIdentifier);
        }

        /// <summary>Forwards RetrieveObject to the delegator.</summary>
        public virtual object RetrieveObject(DBSession s, Type type, object id, string lockIdentifier)
        {
            return SecureDelegator.RetrieveObject(s, type, id, lockIdentifier);
        }

        /// <summary>Forwards RefreshObject to the delegator.</summary>
        public virtual void RefreshObject(DBSession s, object o)
        {
            SecureDelegator.RefreshObject(s, o);
        }

        /// <summary>Forwards UnlockObject to the delegator.</summary>
        public virtual void UnlockObject(SecurityCredentials credentials, Type type, object id)
        {
            SecureDelegator.UnlockObject(credentials, type, id);
        }

        /// <summary>Forwards UnlockObject to the delegator.</summary>
        public virtual void UnlockObject(DBSession s, Type type, object id)
        {
            SecureDelegator.UnlockObject(s, type, id);
        }

        /// <summary>Forwards RetrieveObjects to the delegator.</summary>
        public virtual IList RetrieveObjects(SecurityCredentials credentials, Type type)
        {
            return SecureDelegator.RetrieveObjects(credentials, type);
        }

        /// <summary>Forwards RetrieveObjects to the delegator.</summary>
        public virtual IList RetrieveObjects(DBSession s, Type type)
        {
            return SecureDelegator.RetrieveObjects(s, type);
        }

        /// <summary>Forwards RetrieveObjects to the delegator.</summary>
        public virtual IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders)
        {
            return SecureDelegator.RetrieveObjects(credentials, type, parameters, orders);
        }

        /// <summary>Forwards RetrieveObjects to the delegator.</summary>
        public virtual IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders)
        {
            return SecureDelegator.RetrieveObjects(s, type, parameters, orders);
        }

        /// <summary>Forwards RetrieveObjects to the delegator.</summary>
        public virtual IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize)
        {
            return SecureDelegator.RetrieveObjects(credentials, type, parameters, orders, pageSize);
        }

        /// <summary>Forwards RetrieveObjects to the delegator.</summary>
        public virtual IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize)
        {
            return SecureDelegator.RetrieveObjects(s, type, parameters, orders, pageSize);
        }

        /// <summary>Forwards RetrieveObjects to the delegator.</summary>
        public virtual IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize, int pageNum)
        {
            return SecureDelegator.RetrieveObjects(credentials, type, parameters, orders, pageSize, pageNum);
        }

        /// <summary>Forwards RetrieveObjects to the delegator.</summary>
        public virtual IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize, int pageNum)
        {
            return SecureDelegator.RetrieveObjects(s, type, parameters, orders, pageSize, pageNum);
        }

        /// <summary>Forwards RetrieveObjects to the delegator.</summary>
        public virtual IList RetrieveObjects(DBSession s, Type type, List<int> ids)
        {
            return SecureDelegator.RetrieveObjects(s, type, ids);
        }

        /// <summary>Forwards RetrieveObjects to the delegator.</summary>
        public virtual IList RetrieveObjects(DBSession s, Type type, List<int> ids, int batchSize)
        {
            return SecureDelegator.RetrieveObjects(s, type, ids, batchSize);
        }

        /// <summary>Forwards UpdateObject to the delegator.</summary>
        public virtual void UpdateObject(SecurityCredentials credentials, object o)
        {
            SecureDelegator.UpdateObject(credentials, o);
        }

        /// <summary>Forwards UpdateObject to the delegator.</summary>
        public virtual void UpdateObject(DBSession s, object o)
        {
            SecureDelegator.UpdateObject(s, o);
        }

        /// <summary>Forwards DeleteObject to the delegator.</summary>
        public virtual void DeleteObject(SecurityCredentials credentials, object o)
        {
            SecureDelegator.DeleteObject(credentials, o);
        }

        /// <summary>Forwards DeleteObject to the delegator.</summary>
        public virtual void DeleteObject(DBSession s, object o)
        {
            SecureDelegator.DeleteObject(s, o);
        }

        /// <summary>Forwards DeleteObjects to the delegator.</summary>
        public virtual void DeleteObjects(SecurityCredentials credentials, string hql)
        {
            SecureDelegator.DeleteObjects(credentials, hql);
        }

        /// <summary>Forwards DeleteObjects to the delegator.</summary>
        public virtual void DeleteObjects(DBSession s, string hql)
        {
            SecureDelegator.DeleteObjects(s, hql);
        }

        /// <summary>Forwards Merge to the delegator.</summary>
        public virtual object Merge(DBSession s, object o)
        {
            return SecureDelegator.Merge(s, o);
        }

        /// <summary>Forwards Attach to the delegator.</summary>
        public virtual void Attach(DBSession s, object o)
        {
            SecureDelegator.Attach(s, o);
        }

        /// <summary>Forwards Attach to the delegator.</summary>
        public virtual void Attach(DBSession s, IEnumerable objects)
        {
            SecureDelegator.Attach(s, objects);
        }

        /// <summary>Forwards Detach to the delegator.</summary>
        public virtual void Detach(DBSession s, object o)
        {
            SecureDelegator.Detach(s, o);
        }

        /// <summary>Forwards Detach to the delegator.</summary>
        public virtual void Detach(DBSession s, IEnumerable objects)
        {
            SecureDelegator.Detach(s, objects);
        }

        /// <summary>Forwards Clear to the delegator.</summary>
        public virtual void Clear(DBSession s)
        {
            SecureDelegator.Clear(s);
        }

        /// <summary>Forwards BatchUpdate to the delegator.</summary>
        public virtual int BatchUpdate(SecurityCredentials credentials, string sql, Type type)
        {
            return SecureDelegator.BatchUpdate(credentials, sql, type);
        }

        /// <summary>Forwards BatchUpdate to the delegator.</summary>
        public virtual int BatchUpdate(DBSession s, string sql, Type type)
        {
            return SecureDelegator.BatchUpdate(s, sql, type);
        }

        /// <summary>Forwards ExecuteProcedure to the delegator.</summary>
        public virtual object ExecuteProcedure(SecurityCredentials credentials, string name, string returnParameterName, IList parameters)
        {
            return SecureDelegator.ExecuteProcedure(credentials, name, returnParameterName, parameters);
        }

        /// <summary>Forwards ExecuteProcedure to the delegator.</summary>
        public virtual object ExecuteProcedure(DBSession s, string name, string returnParameterName, IList parameters, bool setSecurityContext = true)
        {
            return SecureDelegator.ExecuteProcedure(s, name, returnParameterName, parameters, setSecurityContext);
        }

        /// <summary>Forwards ExecuteQuery to the delegator.</summary>
        public virtual IList ExecuteQuery(SecurityCredentials credentials, string queryString, IList parms)
        {
            return SecureDelegator.ExecuteQuery(credentials, queryString, parms);
        }

        /// <summary>Forwards ExecuteQuery to the delegator.</summary>
        public virtual IList ExecuteQuery(DBSession s, string queryString, IList parms)
        {
            return SecureDelegator.ExecuteQuery(s, queryString, parms);
        }

        /// <summary>Forwards ExecuteSQLQuery to the delegator.</summary>
        public virtual int ExecuteSQLQuery(DBSession s, string sql)
        {
            return SecureDelegator.ExecuteSQLQuery(s, sql);
        }

        /// <summary>Forwards ExecuteSQLQueryAsUniqueResult to the delegator.</summary>
        public virtual TResult ExecuteSQLQueryAsUniqueResult<TResult>(DBSession s, string sql)
        {
            return SecureDelegator.ExecuteSQLQueryAsUniqueResult<TResult>(s, sql);
        }

        /// <summary>Forwards ExecuteSQLQueryAsUniqueResult to the delegator.</summary>
        public virtual TResult ExecuteSQLQueryAsUniqueResult<TResult>(SecurityCredentials credentials, string sql)
        {
            return SecureDelegator.ExecuteSQLQueryAsUniqueResult<TResult>(credentials, sql);
        }

        /// <summary>Forwards ExecuteSQLQueryAsCollectionWithAliases to the delegator.</summary>
        public virtual IList ExecuteSQLQueryAsCollectionWithAliases(DBSession s, string sql)
        {
            return SecureDelegator.ExecuteSQLQueryAsCollectionWithAliases(s, sql);
        }

        /// <summary>Forwards ExecuteSQLQueryAsEntityCollection to the delegator.</summary>
        public virtual IList<T> ExecuteSQLQueryAsEntityCollection<T>(DBSession s, string sql)
        {
            return SecureDelegator.ExecuteSQLQueryAsEntityCollection<T>(s, sql);
        }

        /// <summary>Forwards ExecuteSQLQueryAsCollection to the delegator.</summary>
        public virtual IList ExecuteSQLQueryAsCollection(DBSession s, string sql)
        {
            return SecureDelegator.ExecuteSQLQueryAsCollection(s, sql);
        }

        /// <summary>Forwards ExecuteSQLQueryAsCollection to the delegator.</summary>
        public virtual IList ExecuteSQLQueryAsCollection(SecurityCredentials credentials, string sql)
        {
            return SecureDelegator.ExecuteSQLQueryAsCollection(credentials, sql);
        }

        /// <summary>Forwards ExecuteSQLQueryAsCollection to the delegator.</summary>
        public virtual IList<TResult> ExecuteSQLQueryAsCollection<TResult>(DBSession s, string sql)
        {
            return SecureDelegator.ExecuteSQLQueryAsCollection<TResult>(s, sql);
        }

        /// <summary>Forwards ExecuteSQLQueryAsDataSet to the delegator.</summary>
        public virtual DataSet ExecuteSQLQueryAsDataSet(DBSession s, string sql, string tableName, bool convertUtcToLocal = false)
        {
            return SecureDelegator.ExecuteSQLQueryAsDataSet(s, sql, tableName, convertUtcToLocal);
        }

        /// <summary>Forwards ExecuteSQLQueryAsDataSet to the delegator.</summary>
        public virtual DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string tableName, bool convertUtcToLocal = false)
        {
            return SecureDelegator.ExecuteSQLQueryAsDataSet(credentials, sql, tableName, convertUtcToLocal);
        }

        /// <summary>Forwards ExecuteSQLQueryAsDataSet to the delegator.</summary>
        public virtual DataSet ExecuteSQLQueryAsDataSet(DBSession s, string sql, string[] tables, bool convertUtcToLocal = false)
        {
            return SecureDelegator.ExecuteSQLQueryAsDataSet(s, sql, tables, convertUtcToLocal);
        }

        /// <summary>Forwards ExecuteSQLQueryAsDataSet to the delegator.</summary>
        public virtual DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string[] tables, bool convertUtcToLocal = false)
        {
            return SecureDelegator.ExecuteSQLQueryAsDataSet(credentials, sql, tables, convertUtcToLocal);
        }

        /// <summary>Forwards ExecuteNamedQuery to the delegator.</summary>
        public virtual IList ExecuteNamedQuery(SecurityCredentials credentials, string queryName, IList parms)
        {
            return SecureDelegator.ExecuteNamedQuery(credentials, queryName, parms);
        }

        /// <summary>Forwards ExecuteNamedQuery to the delegator.</summary>
        public virtual IList ExecuteNamedQuery(DBSession s, string queryName, IList parms)
        {
            return SecureDelegator.ExecuteNamedQuery(s, queryName, parms);
        }

        /// <summary>Forwards GetNextGeneratedId to the delegator.</summary>
        public virtual int GetNextGeneratedId(DBSession session, string tableIdentifier)
        {
            return SecureDelegator.GetNextGeneratedId(session, tableIdentifier);
        }

        /// <summary>Forwards OpenSession to the delegator.</summary>
        public virtual DBSession OpenSession(SecurityCredentials credentials)
        {
            return SecureDelegator.OpenSession(credentials);
        }

        /// <summary>Forwards OpenSystemSession to the delegator.</summary>
        public virtual DBSession OpenSystemSession(SecurityCredentials credentials)
        {
            return SecureDelegator.OpenSystemSession(credentials);
        }

        /// <summary>Forwards OpenSystemSession to the delegator.</summary>
        public virtual DBSession OpenSystemSession(SecurityCredentials credentials, ConnectionType connectionType)
        {
            return SecureDelegator.OpenSystemSession(credentials, connectionType);
        }

        /// <summary>Forwards OpenSession to the delegator.</summary>
        public virtual DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse)
        {
            return SecureDelegator.OpenSession(credentials, oneTimeUse);
        }

        /// <summary>Forwards OpenSession to the delegator.</summary>
        public virtual DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, string connectionString)
        {
            return SecureDelegator.OpenSession(credentials, oneTimeUse, connectionString);
        }

        /// <summary>Forwards OpenSession to the delegator.</summary>
        public virtual DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType)
        {
            return SecureDelegator.OpenSession(credentials, oneTimeUse, connectionType);
        }

        /// <summary>Forwards OpenSession to the delegator.</summary>
        public virtual DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType, DBSession parent)
        {
            return SecureDelegator.OpenSession(credentials, oneTimeUse, connectionType, parent);
        }

        /// <summary>Forwards CloseSession to the delegator.</summary>
        public virtual void CloseSession(DBSession s)
        {
            SecureDelegator.CloseSession(s);
        }

        /// <summary>Forwards CloseSession to the delegator.</summary>
        public virtual void CloseSession(DBSession s, bool performFlush)
        {
            SecureDelegator.CloseSession(s, performFlush);
        }

        /// <summary>Forwards Connect to the delegator.</summary>
        public virtual void Connect(DBSession s)
        {
            SecureDelegator.Connect(s);
        }

        /// <summary>Forwards Disconnect to the delegator.</summary>
        public virtual void Disconnect(DBSession s)
        {
            SecureDelegator.Disconnect(s);
        }

        /// <summary>Forwards GetConnection to the delegator.</summary>
        public virtual IDbConnection GetConnection(string connectionString)
        {
            return SecureDelegator.GetConnection(connectionString);
        }

        /// <summary>Forwards GetConnection to the delegator.</summary>
        public virtual IDbConnection GetConnection(DBSession s)
        {
            return SecureDelegator.GetConnection(s);
        }

        /// <summary>Forwards GetDataAdapter to the delegator.</summary>
        public virtual IDataAdapter GetDataAdapter(IDbConnection connection, string sql)
        {
            return SecureDelegator.GetDataAdapter(connection, sql);
        }

        /// <summary>Forwards GetSession to the delegator.</summary>
        public virtual DBSession GetSession(string key)
        {
            return SecureDelegator.GetSession(key);
        }

        /// <summary>Forwards Flush to the delegator.</summary>
        public virtual void Flush(DBSession s)
        {
            SecureDelegator.Flush(s);
        }

        /// <summary>Forwards IsDirty to the delegator.</summary>
        public virtual bool IsDirty(DBSession s)
        {
            return SecureDelegator.IsDirty(s);
        }

        /// <summary>Forwards DoesSessionContain to the delegator.</summary>
        public virtual bool DoesSessionContain(DBSession s, object o)
        {
            return SecureDelegator.DoesSessionContain(s, o);
        }

        /// <summary>Forwards GetSessionState to the delegator.</summary>
        public virtual ObjectState GetSessionState(DBSession s)
        {
            return SecureDelegator.GetSessionState(s);
        }

        /// <summary>Forwards BeginTransaction to the delegator.</summary>
        public virtual DBTransaction BeginTransaction(DBSession s)
        {
            return SecureDelegator.BeginTransaction(s);
        }

        /// <summary>Forwards BeginTransaction to the delegator.</summary>
        public virtual DBTransaction BeginTransaction(DBSession s, IsolationLevel isolationLevel)
        {
            return SecureDelegator.BeginTransaction(s, isolationLevel);
        }

        /// <summary>Forwards CommitTransaction to the delegator.</summary>
        public virtual void CommitTransaction(DBTransaction t)
        {
            SecureDelegator.CommitTransaction(t);
        }

        /// <summary>Forwards RollbackTransaction to the delegator.</summary>
        public virtual void RollbackTransaction(DBTransaction t)
        {
            SecureDelegator.RollbackTransaction(t);
        }

        /// <summary>Forwards IsSessionOpen to the delegator.</summary>
        public virtual bool IsSessionOpen(DBSession s)
        {
            return SecureDelegator.IsSessionOpen(s);
        }

        /// <summary>Forwards IsValidTransaction to the delegator.</summary>
        public virtual bool IsValidTransaction(DBTransaction t)
        {
            return SecureDelegator.IsValidTransaction(t);
        }

        /// <summary>Forwards WasTransactionCommitted to the delegator.</summary>
        public virtual bool WasTransactionCommitted(DBTransaction t)
        {
            return SecureDelegator.WasTransactionCommitted(t);
        }

        /// <summary>Forwards WasTransactionRolledBack to the delegator.</summary>
        public virtual bool WasTransactionRolledBack(DBTransaction t)
        {
            return SecureDelegator.WasTransactionRolledBack(t);
        }

        /// <summary>Forwards IsProxyInitialized to the delegator.</summary>
        public virtual bool IsProxyInitialized(object o)
        {
            return SecureDelegator.IsProxyInitialized(o);
        }

        /// <summary>Forwards EvictFromProviderCache to the delegator.</summary>
        public virtual void EvictFromProviderCache(Type type)
        {
            SecureDelegator.EvictFromProviderCache(type);
        }

        /// <summary>Forwards EvictFromProviderCache to the delegator.</summary>
        public virtual void EvictFromProviderCache(Type type, object id)
        {
            SecureDelegator.EvictFromProviderCache(type, id);
        }

        /// <summary>Forwards AddAssembly to the delegator.</summary>
        public virtual void AddAssembly(string assemblyName)
        {
            SecureDelegator.AddAssembly(assemblyName);
        }

        /// <summary>Forwards SetConfigProperty to the delegator.</summary>
        public virtual void SetConfigProperty(string propertyName, string propertyValue)
        {
            SecureDelegator.SetConfigProperty(propertyName, propertyValue);
        }

        /// <summary>Forwards GetConfigProperty to the delegator.</summary>
        public virtual string GetConfigProperty(string propertyName)
        {
            return SecureDelegator.GetConfigProperty(propertyName);
        }

        /// <summary>Forwards GetMappedClass to the delegator.</summary>
        public virtual MappedClass GetMappedClass(string className)
        {
            return SecureDelegator.GetMappedClass(className);
        }

        /// <summary>Forwards GetDBSessionPoolStatuses to the delegator.</summary>
        public virtual IList GetDBSessionPoolStatuses()
        {
            return SecureDelegator.GetDBSessionPoolStatuses();
        }

        /// <summary>Forwards ToStoredDateTime to the delegator.</summary>
        public virtual DateTime ToStoredDateTime(DateTime localDateTime)
        {
            return SecureDelegator.ToStoredDateTime(localDateTime);
        }

        /// <summary>Forwards ToStoredDateTime to the delegator.</summary>
        public virtual DateTime ToStoredDateTime(DateTime localDateTime, bool synchronizeWithServer)
        {
            return SecureDelegator.ToStoredDateTime(localDateTime, synchronizeWithServer);
        }

        /// <summary>Forwards ToLocalDateTime to the delegator.</summary>
        public virtual DateTime ToLocalDateTime(DateTime storedDateTime)
        {
            return SecureDelegator.ToLocalDateTime(storedDateTime);
        }

        /// <summary>Forwards ToLocalDateTime to the delegator.</summary>
        public virtual DateTime ToLocalDateTime(DateTime storedDateTime, bool synchronizeWithServer)
        {
            return SecureDelegator.ToLocalDateTime(storedDateTime, synchronizeWithServer);
        }

        /// <summary>Forwards GetCurrentServerTime to the delegator.</summary>
        public virtual DateTime GetCurrentServerTime(bool localized)
        {
            return SecureDelegator.GetCurrentServerTime(localized);
        }

        /// <summary>Forwards BeginAutoLogActivity to the delegator.</summary>
        public virtual void BeginAutoLogActivity(DBSession session)
        {
            SecureDelegator.BeginAutoLogActivity(session);
        }

        /// <summary>Forwards EndAutoLogActivity to the delegator.</summary>
        public virtual void EndAutoLogActivity(DBSession session)
        {
            SecureDelegator.EndAutoLogActivity(session);
        }

        /// <summary>Forwards ConfigureDSN to the delegator.</summary>
        public virtual bool ConfigureDSN(string driverName, DsnAction dsnAction, string attributes)
        {
            return SecureDelegator.ConfigureDSN(driverName, dsnAction, attributes);
        }

        /// <summary>Forwards CreateTrackItDSN to the delegator.</summary>
        public virtual bool CreateTrackItDSN()
        {
            return SecureDelegator.CreateTrackItDSN();
        }

        /// <summary>Forwards CleanupDatabaseConnections to the delegator.</summary>
        public virtual void CleanupDatabaseConnections()
        {
            SecureDelegator.CleanupDatabaseConnections();
        }
    }
}
