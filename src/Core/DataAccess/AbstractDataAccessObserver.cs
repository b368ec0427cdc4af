using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using TrackIt.Core.Credential;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Told before and after each operation, with the operation's arguments. Every method is a
    /// no-op; a concrete observer overrides what it needs.
    /// </summary>
    public abstract class AbstractDataAccessObserver
    {
        /// <summary>Called before CreateObject.</summary>
        public virtual void PreCreateObject(SecurityCredentials credentials, object o)
        {
        }

        /// <summary>Called after CreateObject.</summary>
        public virtual void PostCreateObject(SecurityCredentials credentials, object o)
        {
        }

        /// <summary>Called before CreateObject.</summary>
        public virtual void PreCreateObject(DBSession s, object o)
        {
        }

        /// <summary>Called after CreateObject.</summary>
        public virtual void PostCreateObject(DBSession s, object o)
        {
        }

        /// <summary>Called before CreateAndLoadObject.</summary>
        public virtual void PreCreateAndLoadObject(SecurityCredentials credentials, object o)
        {
        }

        /// <summary>Called after CreateAndLoadObject.</summary>
        public virtual void PostCreateAndLoadObject(SecurityCredentials credentials, object o)
        {
        }

        /// <summary>Called before CreateAndLoadObject.</summary>
        public virtual void PreCreateAndLoadObject(DBSession s, object o)
        {
        }

        /// <summary>Called after CreateAndLoadObject.</summary>
        public virtual void PostCreateAndLoadObject(DBSession s, object o)
        {
        }

        /// <summary>Called before PersistObject.</summary>
        public virtual void PrePersistObject(SecurityCredentials credentials, object o)
        {
        }

        /// <summary>Called after PersistObject.</summary>
        public virtual void PostPersistObject(SecurityCredentials credentials, object o)
        {
        }

        /// <summary>Called before PersistObject.</summary>
        public virtual void PrePersistObject(DBSession s, object o)
        {
        }

        /// <summary>Called after PersistObject.</summary>
        public virtual void PostPersistObject(DBSession s, object o)
        {
        }

        /// <summary>Called before RetrieveObject.</summary>
        public virtual void PreRetrieveObject(SecurityCredentials credentials, Type type, object id)
        {
        }

        /// <summary>Called after RetrieveObject.</summary>
        public virtual void PostRetrieveObject(SecurityCredentials credentials, Type type, object id)
        {
        }

        /// <summary>Called before RetrieveObject.</summary>
        public virtual void PreRetrieveObject(DBSession s, Type type, object id)
        {
        }

        /// <summary>Called after RetrieveObject.</summary>
        public virtual void PostRetrieveObject(DBSession s, Type type, object id)
        {
        }

        /// <summary>Called before RetrieveObject.</summary>
        public virtual void PreRetrieveObject(SecurityCredentials credentials, Type type, object id, string lockIdentifier)
        {
        }

        /// <summary>Called after RetrieveObject.</summary>
        public virtual void PostRetrieveObject(SecurityCredentials credentials, Type type, object id, string lockIdentifier)
        {
        }

        /// <summary>Called before RetrieveObject.</summary>
        public virtual void PreRetrieveObject(DBSession s, Type type, object id, string lockIdentifier)
        {
        }

        /// <summary>Called after RetrieveObject.</summary>
        public virtual void PostRetrieveObject(DBSession s, Type type, object id, string lockIdentifier)
        {
        }

        /// <summary>Called before RefreshObject.</summary>
        public virtual void PreRefreshObject(DBSession s, object o)
        {
        }

        /// <summary>Called after RefreshObject.</summary>
        public virtual void PostRefreshObject(DBSession s, object o)
        {
        }

        /// <summary>Called before UnlockObject.</summary>
        public virtual void PreUnlockObject(SecurityCredentials credentials, Type type, object id)
        {
        }

        /// <summary>Called after UnlockObject.</summary>
        public virtual void PostUnlockObject(SecurityCredentials credentials, Type type, object id)
        {
        }

        /// <summary>Called before UnlockObject.</summary>
        public virtual void PreUnlockObject(DBSession s, Type type, object id)
        {
        }

        /// <summary>Called after UnlockObject.</summary>
        public virtual void PostUnlockObject(DBSession s, Type type, object id)
        {
        }

        /// <summary>Called before RetrieveObjects.</summary>
        public virtual void PreRetrieveObjects(SecurityCredentials credentials, Type type)
        {
        }

        /// <summary>Called after RetrieveObjects.</summary>
        public virtual void PostRetrieveObjects(SecurityCredentials credentials, Type type)
        {
        }

        /// <summary>Called before RetrieveObjects.</summary>
        public virtual void PreRetrieveObjects(DBSession s, Type type)
        {
        }

        /// <summary>Called after RetrieveObjects.</summary>
        public virtual void PostRetrieveObjects(DBSession s, Type type)
        {
        }

        /// <summary>Called before RetrieveObjects.</summary>
        public virtual void PreRetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders)
        {
        }

        /// <summary>Called after RetrieveObjects.</summary>
        public virtual void PostRetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders)
        {
        }

        /// <summary>Called before RetrieveObjects.</summary>
        public virtual void PreRetrieveObjects(DBSession s, Type type, IList parameters, IList orders)
        {
        }

        /// <summary>Called after RetrieveObjects.</summary>
        public virtual void PostRetrieveObjects(DBSession s, Type type, IList parameters, IList orders)
        {
        }

        /// <summary>Called before RetrieveObjects.</summary>
        public virtual void PreRetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize)
        {
        }

        /// <summary>Called after RetrieveObjects.</summary>
        public virtual void PostRetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize)
        {
        }

        /// <summary>Called before RetrieveObjects.</summary>
        public virtual void PreRetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize)
        {
        }

        /// <summary>Called after RetrieveObjects.</summary>
        public virtual void PostRetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize)
        {
        }

        /// <summary>Called before RetrieveObjects.</summary>
        public virtual void PreRetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize, int pageNum)
        {
        }

        /// <summary>Called after RetrieveObjects.</summary>
        public virtual void PostRetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize, int pageNum)
        {
        }

        /// <summary>Called before RetrieveObjects.</summary>
        public virtual void PreRetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize, int pageNum)
        {
        }

        /// <summary>Called after RetrieveObjects.</summary>
        public virtual void PostRetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize, int pageNum)
        {
        }

        /// <summary>Called before RetrieveObjects.</summary>
        public virtual void PreRetrieveObjects(DBSession s, Type type, List<int> ids)
        {
        }

        /// <summary>Called after RetrieveObjects.</summary>
        public virtual void PostRetrieveObjects(DBSession s, Type type, List<int> ids)
        {
        }

        /// <summary>Called before RetrieveObjects.</summary>
        public virtual void PreRetrieveObjects(DBSession s, Type type, List<int> ids, int batchSize)
        {
        }

        /// <summary>Called after RetrieveObjects.</summary>
        public virtual void PostRetrieveObjects(DBSession s, Type type, List<int> ids, int batchSize)
        {
        }

        /// <summary>Called before UpdateObject.</summary>
        public virtual void PreUpdateObject(SecurityCredentials credentials, object o)
        {
        }

        /// <summary>Called after UpdateObject.</summary>
        public virtual void PostUpdateObject(SecurityCredentials credentials, object o)
        {
        }

        /// <summary>Called before UpdateObject.</summary>
        public virtual void PreUpdateObject(DBSession s, object o)
        {
        }

        /// <summary>Called after UpdateObject.</summary>
        public virtual void PostUpdateObject(DBSession s, object o)
        {
        }

        /// <summary>Called before DeleteObject.</summary>
        public virtual void PreDeleteObject(SecurityCredentials credentials, object o)
        {
        }

        /// <summary>Called after DeleteObject.</summary>
        public virtual void PostDeleteObject(SecurityCredentials credentials, object o)
        {
        }

        /// <summary>Called before DeleteObject.</summary>
        public virtual void PreDeleteObject(DBSession s, object o)
        {
        }

        /// <summary>Called after DeleteObject.</summary>
        public virtual void PostDeleteObject(DBSession s, object o)
        {
        }

        /// <summary>Called before DeleteObjects.</summary>
        public virtual void PreDeleteObjects(SecurityCredentials credentials, string hql)
        {
        }

        /// <summary>Called after DeleteObjects.</summary>
        public virtual void PostDeleteObjects(SecurityCredentials credentials, string hql)
        {
        }

        /// <summary>Called before DeleteObjects.</summary>
        public virtual void PreDeleteObjects(DBSession s, string hql)
        {
        }

        /// <summary>Called after DeleteObjects.</summary>
        public virtual void PostDeleteObjects(DBSession s, string hql)
        {
        }

        /// <summary>Called before Merge.</summary>
        public virtual void PreMerge(DBSession s, object o)
        {
        }

        /// <summary>Called after Merge.</summary>
        public virtual void PostMerge(DBSession s, object o)
        {
        }

        /// <summary>Called before Attach.</summary>
        public virtual void PreAttach(DBSession s, object o)
        {
        }

        /// <summary>Called after Attach.</summary>
        public virtual void PostAttach(DBSession s, object o)
        {
        }

        /// <summary>Called before Attach.</summary>
        public virtual void PreAttach(DBSession s, IEnumerable objects)
        {
        }

        /// <summary>Called after Attach.</summary>
        public virtual void PostAttach(DBSession s, IEnumerable objects)
        {
        }

        /// <summary>Called before Detach.</summary>
        public virtual void PreDetach(DBSession s, object o)
        {
        }

        /// <summary>Called after Detach.</summary>
        public virtual void PostDetach(DBSession s, object o)
        {
        }

        /// <summary>Called before Detach.</summary>
        public virtual void PreDetach(DBSession s, IEnumerable objects)
        {
        }

        /// <summary>Called after Detach.</summary>
        public virtual void PostDetach(DBSession s, IEnumerable objects)
        {
        }

        /// <summary>Called before Clear.</summary>
        public virtual void PreClear(DBSession s)
        {
        }

        /// <summary>Called after Clear.</summary>
        public virtual void PostClear(DBSession s)
        {
        }

        /// <summary>Called before BatchUpdate.</summary>
        public virtual void PreBatchUpdate(SecurityCredentials credentials, string sql, Type type)
        {
        }

        /// <summary>Called after BatchUpdate.</summary>
        public virtual void PostBatchUpdate(SecurityCredentials credentials, string sql, Type type)
        {
        }

        /// <summary>Called before BatchUpdate.</summary>
        public virtual void PreBatchUpdate(DBSession s, string sql, Type type)
        {
        }

        /// <summary>Called after BatchUpdate.</summary>
        public virtual void PostBatchUpdate(DBSession s, string sql, Type type)
        {
        }

        /// <summary>Called before ExecuteProcedure.</summary>
        public virtual void PreExecuteProcedure(SecurityCredentials credentials, string name, string returnParameterName, IList parameters)
        {
        }

        /// <summary>Called after ExecuteProcedure.</summary>
        public virtual void PostExecuteProcedure(SecurityCredentials credentials, string name, string returnParameterName, IList parameters)
        {
        }

        /// <summary>Called before ExecuteProcedure.</summary>
        public virtual void PreExecuteProcedure(DBSession s, string name, string returnParameterName, IList parameters, bool setSecurityContext)
        {
        }

        /// <summary>Called after ExecuteProcedure.</summary>
        public virtual void PostExecuteProcedure(DBSession s, string name, string returnParameterName, IList parameters, bool setSecurityContext)
        {
        }

        /// <summary>Called before ExecuteQuery.</summary>
        public virtual void PreExecuteQuery(SecurityCredentials credentials, string queryString, IList parms)
        {
        }

        /// <summary>Called after ExecuteQuery.</summary>
        public virtual void PostExecuteQuery(SecurityCredentials credentials, string queryString, IList parms)
        {
        }

        /// <summary>Called before ExecuteQuery.</summary>
        public virtual void PreExecuteQuery(DBSession s, string queryString, IList parms)
        {
        }

        /// <summary>Called after ExecuteQuery.</summary>
        public virtual void PostExecuteQuery(DBSession s, string queryString, IList parms)
        {
        }

        /// <summary>Called before ExecuteSQLQuery.</summary>
        public virtual void PreExecuteSQLQuery(DBSession s, string sql)
        {
        }

        /// <summary>Called after ExecuteSQLQuery.</summary>
        public virtual void PostExecuteSQLQuery(DBSession s, string sql)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsUniqueResult.</summary>
        public virtual void PreExecuteSQLQueryAsUniqueResult<TResult>(DBSession s, string sql)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsUniqueResult.</summary>
        public virtual void PostExecuteSQLQueryAsUniqueResult<TResult>(DBSession s, string sql)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsUniqueResult.</summary>
        public virtual void PreExecuteSQLQueryAsUniqueResult<TResult>(SecurityCredentials credentials, string sql)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsUniqueResult.</summary>
        public virtual void PostExecuteSQLQueryAsUniqueResult<TResult>(SecurityCredentials credentials, string sql)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsCollectionWithAliases.</summary>
        public virtual void PreExecuteSQLQueryAsCollectionWithAliases(DBSession s, string sql)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsCollectionWithAliases.</summary>
        public virtual void PostExecuteSQLQueryAsCollectionWithAliases(DBSession s, string sql)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsEntityCollection.</summary>
        public virtual void PreExecuteSQLQueryAsEntityCollection<T>(DBSession s, string sql)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsEntityCollection.</summary>
        public virtual void PostExecuteSQLQueryAsEntityCollection<T>(DBSession s, string sql)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsCollection.</summary>
        public virtual void PreExecuteSQLQueryAsCollection(DBSession s, string sql)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsCollection.</summary>
        public virtual void PostExecuteSQLQueryAsCollection(DBSession s, string sql)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsCollection.</summary>
        public virtual void PreExecuteSQLQueryAsCollection(SecurityCredentials credentials, string sql)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsCollection.</summary>
        public virtual void PostExecuteSQLQueryAsCollection(SecurityCredentials credentials, string sql)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsCollection.</summary>
        public virtual void PreExecuteSQLQueryAsCollection<TResult>(DBSession s, string sql)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsCollection.</summary>
        public virtual void PostExecuteSQLQueryAsCollection<TResult>(DBSession s, string sql)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsDataSet.</summary>
        public virtual void PreExecuteSQLQueryAsDataSet(DBSession s, string sql, string tableName, bool convertUtcToLocal)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsDataSet.</summary>
        public virtual void PostExecuteSQLQueryAsDataSet(DBSession s, string sql, string tableName, bool convertUtcToLocal)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsDataSet.</summary>
        public virtual void PreExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string tableName, bool convertUtcToLocal)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsDataSet.</summary>
        public virtual void PostExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string tableName, bool convertUtcToLocal)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsDataSet.</summary>
        public virtual void PreExecuteSQLQueryAsDataSet(DBSession s, string sql, string[] tables, bool convertUtcToLocal)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsDataSet.</summary>
        public virtual void PostExecuteSQLQueryAsDataSet(DBSession s, string sql, string[] tables, bool convertUtcToLocal)
        {
        }

        /// <summary>Called before ExecuteSQLQueryAsDataSet.</summary>
        public virtual void PreExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string[] tables, bool convertUtcToLocal)
        {
        }

        /// <summary>Called after ExecuteSQLQueryAsDataSet.</summary>
        public virtual void PostExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string[] tables, bool convertUtcToLocal)
        {
        }

        /// <summary>Called before ExecuteNamedQuery.</summary>
        public virtual void PreExecuteNamedQuery(SecurityCredentials credentials, string queryName, IList parms)
        {
        }

        /// <summary>Called after ExecuteNamedQuery.</summary>
        public virtual void PostExecuteNamedQuery(SecurityCredentials credentials, string queryName, IList parms)
        {
        }

        /// <summary>Called before ExecuteNamedQuery.</summary>
        public virtual void PreExecuteNamedQuery(DBSession s, string queryName, IList parms)
        {
        }

        /// <summary>Called after ExecuteNamedQuery.</summary>
        public virtual void PostExecuteNamedQuery(DBSession s, string queryName, IList parms)
        {
        }

        /// <summary>Called before GetNextGeneratedId.</summary>
        public virtual void PreGetNextGeneratedId(DBSession session, string tableIdentifier)
        {
        }

        /// <summary>Called after GetNextGeneratedId.</summary>
        public virtual void PostGetNextGeneratedId(DBSession session, string tableIdentifier)
        {
        }

        /// <summary>Called before OpenSession.</summary>
        public virtual void PreOpenSession(SecurityCredentials credentials)
        {
        }

        /// <summary>Called after OpenSession.</summary>
        public virtual void PostOpenSession(SecurityCredentials credentials)
        {
        }

        /// <summary>Called before OpenSystemSession.</summary>
        public virtual void PreOpenSystemSession(SecurityCredentials credentials)
        {
        }

        /// <summary>Called after OpenSystemSession.</summary>
        public virtual void PostOpenSystemSession(SecurityCredentials credentials)
        {
        }

        /// <summary>Called before OpenSystemSession.</summary>
        public virtual void PreOpenSystemSession(SecurityCredentials credentials, ConnectionType connectionType)
        {
        }

        /// <summary>Called after OpenSystemSession.</summary>
        public virtual void PostOpenSystemSession(SecurityCredentials credentials, ConnectionType connectionType)
        {
        }

        /// <summary>Called before OpenSession.</summary>
        public virtual void PreOpenSession(SecurityCredentials credentials, bool oneTimeUse)
        {
        }

        /// <summary>Called after OpenSession.</summary>
        public virtual void PostOpenSession(SecurityCredentials credentials, bool oneTimeUse)
        {
        }

        /// <summary>Called before OpenSession.</summary>
        public virtual void PreOpenSession(SecurityCredentials credentials, bool oneTimeUse, string connectionString)
        {
        }

        /// <summary>Called after OpenSession.</summary>
        public virtual void PostOpenSession(SecurityCredentials credentials, bool oneTimeUse, string connectionString)
        {
        }

        /// <summary>Called before OpenSession.</summary>
        public virtual void PreOpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType)
        {
        }

        /// <summary>Called after OpenSession.</summary>
        public virtual void PostOpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType)
        {
        }

        /// <summary>Called before OpenSession.</summary>
        public virtual void PreOpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType, DBSession parent)
        {
        }

        /// <summary>Called after OpenSession.</summary>
        public virtual void PostOpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType, DBSession parent)
        {
        }

        /// <summary>Called before CloseSession.</summary>
        public virtual void PreCloseSession(DBSession s)
        {
        }

        /// <summary>Called after CloseSession.</summary>
        public virtual void PostCloseSession(DBSession s)
        {
        }

        /// <summary>Called before CloseSession.</summary>
        public virtual void PreCloseSession(DBSession s, bool performFlush)
        {
        }

        /// <summary>Called after CloseSession.</summary>
        public virtual void PostCloseSession(DBSession s, bool performFlush)
        {
        }

        /// <summary>Called before Connect.</summary>
        public virtual void PreConnect(DBSession s)
        {
        }

        /// <summary>Called after Connect.</summary>
        public virtual void PostConnect(DBSession s)
        {
        }

        /// <summary>Called before Disconnect.</summary>
        public virtual void PreDisconnect(DBSession s)
        {
        }

        /// <summary>Called after Disconnect.</summary>
        public virtual void PostDisconnect(DBSession s)
        {
        }

        /// <summary>Called before GetConnection.</summary>
        public virtual void PreGetConnection(string connectionString)
        {
        }

        /// <summary>Called after GetConnection.</summary>
        public virtual void PostGetConnection(string connectionString)
        {
        }

        /// <summary>Called before GetConnection.</summary>
        public virtual void PreGetConnection(DBSession s)
        {
        }

        /// <summary>Called after GetConnection.</summary>
        public virtual void PostGetConnection(DBSession s)
        {
        }

        /// <summary>Called before GetDataAdapter.</summary>
        public virtual void PreGetDataAdapter(IDbConnection connection, string sql)
        {
        }

        /// <summary>Called after GetDataAdapter.</summary>
        public virtual void PostGetDataAdapter(IDbConnection connection, string sql)
        {
        }

        /// <summary>Called before GetSession.</summary>
        public virtual void PreGetSession(string key)
        {
        }

        /// <summary>Called after GetSession.</summary>
        public virtual void PostGetSession(string key)
        {
        }

        /// <summary>Called before Flush.</summary>
        public virtual void PreFlush(DBSession s)
        {
        }

        /// <summary>Called after Flush.</summary>
        public virtual void PostFlush(DBSession s)
        {
        }

        /// <summary>Called before IsDirty.</summary>
        public virtual void PreIsDirty(DBSession s)
        {
        }

        /// <summary>Called after IsDirty.</summary>
        public virtual void PostIsDirty(DBSession s)
        {
        }

        /// <summary>Called before DoesSessionContain.</summary>
        public virtual void PreDoesSessionContain(DBSession s, object o)
        {
        }

        /// <summary>Called after DoesSessionContain.</summary>
        public virtual void PostDoesSessionContain(DBSession s, object o)
        {
        }

        /// <summary>Called before GetSessionState.</summary>
        public virtual void PreGetSessionState(DBSession s)
        {
        }

        /// <summary>Called after GetSessionState.</summary>
        public virtual void PostGetSessionState(DBSession s)
        {
        }

        /// <summary>Called before BeginTransaction.</summary>
        public virtual void PreBeginTransaction(DBSession s)
        {
        }

        /// <summary>Called after BeginTransaction.</summary>
        public virtual void PostBeginTransaction(DBSession s)
        {
        }

        /// <summary>Called before BeginTransaction.</summary>
        public virtual void PreBeginTransaction(DBSession s, IsolationLevel isolationLevel)
        {
        }

        /// <summary>Called after BeginTransaction.</summary>
        public virtual void PostBeginTransaction(DBSession s, IsolationLevel isolationLevel)
        {
        }

        /// <summary>Called before CommitTransaction.</summary>
        public virtual void PreCommitTransaction(DBTransaction t)
        {
        }

        /// <summary>Called after CommitTransaction.</summary>
        public virtual void PostCommitTransaction(DBTransaction t)
        {
        }

        /// <summary>Called before RollbackTransaction.</summary>
        public virtual void PreRollbackTransaction(DBTransaction t)
        {
        }

        /// <summary>Called after RollbackTransaction.</summary>
        public virtual void PostRollbackTransaction(DBTransaction t)
        {
        }

        /// <summary>Called before IsSessionOpen.</summary>
        public virtual void PreIsSessionOpen(DBSession s)
        {
        }

        /// <summary>Called after IsSessionOpen.</summary>
        public virtual void PostIsSessionOpen(DBSession s)
        {
        }

        /// <summary>Called before IsValidTransaction.</summary>
        public virtual void PreIsValidTransaction(DBTransaction t)
        {
        }

        /// <summary>Called after IsValidTransaction.</summary>
        public virtual void PostIsValidTransaction(DBTransaction t)
        {
        }

        /// <summary>Called before WasTransactionCommitted.</summary>
        public virtual void PreWasTransactionCommitted(DBTransaction t)
        {
        }

        /// <summary>Called after WasTransactionCommitted.</summary>
        public virtual void PostWasTransactionCommitted(DBTransaction t)
        {
        }

        /// <summary>Called before WasTransactionRolledBack.</summary>
        public virtual void PreWasTransactionRolledBack(DBTransaction t)
        {
        }

        /// <summary>Called after WasTransactionRolledBack.</summary>
        public virtual void PostWasTransactionRolledBack(DBTransaction t)
        {
        }

        /// <summary>Called before IsProxyInitialized.</summary>
        public virtual void PreIsProxyInitialized(object o)
        {
        }

        /// <summary>Called after IsProxyInitialized.</summary>
        public virtual void PostIsProxyInitialized(object o)
        {
        }

        /// <summary>Called before EvictFromProviderCache.</summary>
        public virtual void PreEvictFromProviderCache(Type type)
        {
        }

        /// <summary>Called after EvictFromProviderCache.</summary>
        public virtual void PostEvictFromProviderCache(Type type)
        {
        }

        /// <summary>Called before EvictFromProviderCache.</summary>
        public virtual void PreEvictFromProviderCache(Type type, object id)
        {
        }

        /// <summary>Called after EvictFromProviderCache.</summary>
        public virtual void PostEvictFromProviderCache(Type type, object id)
        {
        }

        /// <summary>Called before AddAssembly.</summary>
        public virtual void PreAddAssembly(string assemblyName)
        {
        }

        /// <summary>Called after AddAssembly.</summary>
        public virtual void PostAddAssembly(string assemblyName)
        {
        }

        /// <summary>Called before SetConfigProperty.</summary>
        public virtual void PreSetConfigProperty(string propertyName, string propertyValue)
        {
        }

        /// <summary>Called after SetConfigProperty.</summary>
        public virtual void PostSetConfigProperty(string propertyName, string propertyValue)
        {
        }

        /// <summary>Called before GetConfigProperty.</summary>
        public virtual void PreGetConfigProperty(string propertyName)
        {
        }

        /// <summary>Called after GetConfigProperty.</summary>
        public virtual void PostGetConfigProperty(string propertyName)
        {
        }

        /// <summary>Called before GetMappedClass.</summary>
        public virtual void PreGetMappedClass(string className)
        {
        }

        /// <summary>Called after GetMappedClass.</summary>
        public virtual void PostGetMappedClass(string className)
        {
        }

        /// <summary>Called before GetDBSessionPoolStatuses.</summary>
        public virtual void PreGetDBSessionPoolStatuses()
        {
        }

        /// <summary>Called after GetDBSessionPoolStatuses.</summary>
        public virtual void PostGetDBSessionPoolStatuses()
        {
        }

        /// <summary>Called before ToStoredDateTime.</summary>
        public virtual void PreToStoredDateTime(DateTime localDateTime)
        {
        }

        /// <summary>Called after ToStoredDateTime.</summary>
        public virtual void PostToStoredDateTime(DateTime localDateTime)
        {
        }

        /// <summary>Called before ToStoredDateTime.</summary>
        public virtual void PreToStoredDateTime(DateTime localDateTime, bool synchronizeWithServer)
        {
        }

        /// <summary>Called after ToStoredDateTime.</summary>
        public virtual void PostToStoredDateTime(DateTime localDateTime, bool synchronizeWithServer)
        {
        }

        /// <summary>Called before ToLocalDateTime.</summary>
        public virtual void PreToLocalDateTime(DateTime storedDateTime)
        {
        }

        /// <summary>Called after ToLocalDateTime.</summary>
        public virtual void PostToLocalDateTime(DateTime storedDateTime)
        {
        }

        /// <summary>Called before ToLocalDateTime.</summary>
        public virtual void PreToLocalDateTime(DateTime storedDateTime, bool synchronizeWithServer)
        {
        }

        /// <summary>Called after ToLocalDateTime.</summary>
        public virtual void PostToLocalDateTime(DateTime storedDateTime, bool synchronizeWithServer)
        {
        }

        /// <summary>Called before GetCurrentServerTime.</summary>
        public virtual void PreGetCurrentServerTime(bool localized)
        {
        }

        /// <summary>Called after GetCurrentServerTime.</summary>
        public virtual void PostGetCurrentServerTime(bool localized)
        {
        }

        /// <summary>Called before BeginAutoLogActivity.</summary>
        public virtual void PreBeginAutoLogActivity(DBSession session)
        {
        }

        /// <summary>Called after BeginAutoLogActivity.</summary>
        public virtual void PostBeginAutoLogActivity(DBSession session)
        {
        }

        /// <summary>Called before EndAutoLogActivity.</summary>
        public virtual void PreEndAutoLogActivity(DBSession session)
        {
        }

        /// <summary>Called after EndAutoLogActivity.</summary>
        public virtual void PostEndAutoLogActivity(DBSession session)
        {
        }

        /// <summary>Called before ConfigureDSN.</summary>
        public virtual void PreConfigureDSN(string driverName, DsnAction dsnAction, string attributes)
        {
        }

        /// <summary>Called after ConfigureDSN.</summary>
        public virtual void PostConfigureDSN(string driverName, DsnAction dsnAction, string attributes)
        {
        }

        /// <summary>Called before CreateTrackItDSN.</summary>
        public virtual void PreCreateTrackItDSN()
        {
        }

        /// <summary>Called after CreateTrackItDSN.</summary>
        public virtual void PostCreateTrackItDSN()
        {
        }

        /// <summary>Called before CleanupDatabaseConnections.</summary>
        public virtual void PreCleanupDatabaseConnections()
        {
        }

        /// <summary>Called after CleanupDatabaseConnections.</summary>
        public virtual void PostCleanupDatabaseConnections()
        {
        }
    }
}
