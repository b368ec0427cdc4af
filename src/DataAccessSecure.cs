#region Using Statements

using System;
using System.Collections;
using System.Data;
using System.Xml.Serialization;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.SqlCommand;
using NHibernate.Type;
using NHibernate.Proxy;

using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Filter;

using log4net;
using log4net.Config;

#endregion

namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
    /// <summary>
    /// NHibernate safety wrapper.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    internal sealed class DataAccessSecure : IDataAccessSecureDelegator, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="impl">The unsecured instance.</param>
        internal DataAccessSecure(NHibernateDataAccessImpl impl) 
        {
            // The implementation is kept as given, with no null check. A null argument gives a
            // wrapper whose data-access members fail on their first call, while Dispose and the
            // lifecycle callbacks silently do nothing.
            this.impl = impl;
        }

        #endregion

        #region IDataAccess Members

        /// <summary>
        /// Creates the object.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public object CreateObject(SecurityCredentials credentials, object o)
        {
            // Every data-access member below forwards to the implementation with its arguments
            // unchanged. The wrapper adds no checks, so all argument rules and exceptions come
            // from the implementation.
            return this.impl.CreateObject(credentials, o);
        }

        /// <summary>
        /// Creates the object.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public object CreateObject(DBSession s, object o)
        {
            return this.impl.CreateObject(s, o);
        }

        /// <summary>
        /// Creates and load object.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public object CreateAndLoadObject(SecurityCredentials credentials, object o)
        {
            return this.impl.CreateAndLoadObject(credentials, o);
        }

        /// <summary>
        /// Creates and load object.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public object CreateAndLoadObject(DBSession s, object o)
        {
            return this.impl.CreateAndLoadObject(s, o);
        }

        /// <summary>
        /// Persists the object.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="o">The o.</param>
        public void PersistObject(SecurityCredentials credentials, object o)
        {
            this.impl.PersistObject(credentials, o);
        }

        /// <summary>
        /// Persists the object.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="o">The o.</param>
        public void PersistObject(DBSession s, object o)
        {
            this.impl.PersistObject(s, o);
        }

        /// <summary>
        /// Retrieves the object.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="type">The type.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public object RetrieveObject(SecurityCredentials credentials, Type type, object id)
        {
            return this.impl.RetrieveObject(credentials, type, id);
        }

        /// <summary>
        /// Retrieves the object.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="type">The type.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public object RetrieveObject(DBSession s, Type type, object id)
        {
            return this.impl.RetrieveObject(s, type, id);
        }

        /// <summary>
        /// Retrieves the object with lock identifier if the object is lockable. If the object 
        /// (identified by the id) does not have a lock, or no lockIdentifier has been supplied, 
        /// this method behaves as the standard RetrieveObject.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="type">The type.</param>
        /// <param name="id">The id.</param>
        /// <param name="lockIdentifier">The lock identifier.</param>
        /// <returns></returns>
        public object RetrieveObject(SecurityCredentials credentials, Type type, object id, string lockIdentifier)
        {
            return this.impl.RetrieveObject(credentials, type, id, lockIdentifier);
        }

        /// <summary>
        /// Retrieves the object with lock identifier if the object is lockable. If the object 
        /// (identified by the id) does not have a lock, or no lockIdentifier has been supplied, 
        /// this method behaves as the standard RetrieveObject.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="type">The type.</param>
        /// <param name="id">The id.</param>
        /// <param name="lockIdentifier">The lock identifier.</param>
        /// <returns></returns>
        public object RetrieveObject(DBSession s, Type type, object id, string lockIdentifier)
        {
            return this.impl.RetrieveObject(s, type, id, lockIdentifier);
        }

        /// <summary>
        /// Refreshes the object from the DB (discards persistent state by
        /// reverting the object's state to the DB state). Useful to get 
        /// default values for database-generated fields using triggers. 
        /// </summary>
        /// <param name="s">The DBSession</param>
        /// <param name="o">The object to refresh.</param>
        public void RefreshObject(DBSession s, object o)
        {
            this.impl.RefreshObject(s, o);
        }

        /// <summary>
        /// Unlocks the object identified by the type and id.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="type">The type.</param>
        /// <param name="id">The id.</param>
        public void UnlockObject(SecurityCredentials credentials, Type type, object id)
        {
            this.impl.UnlockObject(credentials, type, id);
        }

        /// <summary>
        /// Unlocks the object identified by the type and id.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="type">The type.</param>
        /// <param name="id">The id.</param>
        public void UnlockObject(DBSession s, Type type, object id)
        {
            this.impl.UnlockObject(s, type, id);
        }

        /// <summary>
        /// Retrieves the objects.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public IList RetrieveObjects(SecurityCredentials credentials, Type type)
        {
            return this.impl.RetrieveObjects(credentials, type);
        }

        /// <summary>
        /// Retrieves the objects.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public IList RetrieveObjects(DBSession s, Type type)
        {
            return this.impl.RetrieveObjects(s, type);
        }

        /// <summary>
        /// Retrieves the objects.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="type">The type.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="orders">The orders.</param>
        /// <returns></returns>
        public IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders)
        {
            return this.impl.RetrieveObjects(credentials, type, parameters, orders);
        }

        /// <summary>
        /// Retrieves the objects.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="type">The type.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="orders">The orders.</param>
        /// <returns></returns>
        public IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders)
        {
            return this.impl.RetrieveObjects(s, type, parameters, orders);
        }

        /// <summary>
        /// Retrieves the objects.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="type">The type.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="orders">The orders.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        public IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize)
        {
            return this.impl.RetrieveObjects(credentials, type, parameters, orders, pageSize);
        }

        /// <summary>
        /// Retrieves the objects.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="type">The type.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="orders">The orders.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        public IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize)
        {
            return this.impl.RetrieveObjects(s, type, parameters, orders, pageSize);
        }

        /// <summary>
        /// Retrieves the objects.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="type">The type.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="orders">The orders.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="pageNum">The page num.</param>
        /// <returns></returns>
        public IList RetrieveObjects(SecurityCredentials credentials, Type type, IList parameters, IList orders, int pageSize, int pageNum)
        {
            return this.impl.RetrieveObjects(credentials, type, parameters, orders, pageSize, pageNum);
        }

        /// <summary>
        /// Retrieves the objects.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="type">The type.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="orders">The orders.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="pageNum">The page num.</param>
        /// <returns></returns>
        public IList RetrieveObjects(DBSession s, Type type, IList parameters, IList orders, int pageSize, int pageNum)
        {
            return this.impl.RetrieveObjects(s, type, parameters, orders, pageSize, pageNum);
        }

        /// <summary>
        /// Retrieves the objects.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="type">The type.</param>
        /// <param name="ids">The ids.</param>
        /// <returns></returns>
        public IList RetrieveObjects(DBSession s, Type type, System.Collections.Generic.List<int> ids)
        {
            return this.impl.RetrieveObjects(s, type, ids);
        }

        /// <summary>
        /// Retrieves the objects.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="type">The type.</param>
        /// <param name="ids">The ids.</param>
        /// <param name="batchSize">Size of the batch.</param>
        /// <returns></returns>
        public IList RetrieveObjects(DBSession s, Type type, System.Collections.Generic.List<int> ids, int batchSize)
        {
            return this.impl.RetrieveObjects(s, type, ids, batchSize);
        }

        /// <summary>
        /// Updates the object.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="o">The o.</param>
        public void UpdateObject(SecurityCredentials credentials, object o)
        {
            this.impl.UpdateObject(credentials, o);
        }

        /// <summary>
        /// Updates the object.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="o">The o.</param>
        public void UpdateObject(DBSession s, object o)
        {
            this.impl.UpdateObject(s, o);
        }

        /// <summary>
        /// Deletes the object.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="o">The o.</param>
        public void DeleteObject(SecurityCredentials credentials, object o)
        {
            this.impl.DeleteObject(credentials, o);
        }

        /// <summary>
        /// Deletes the object.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="o">The o.</param>
        public void DeleteObject(DBSession s, object o)
        {
            this.impl.DeleteObject(s, o);
        }

		/// <summary>
		/// Deletes the objects.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <param name="hql">The HQL.</param>
		public void DeleteObjects(SecurityCredentials credentials, string hql)
		{
			this.impl.DeleteObjects(credentials, hql);
		}

		/// <summary>
		/// Deletes the objects.
		/// </summary>
		/// <param name="s">The s.</param>
		/// <param name="hql">The HQL.</param>
		public void DeleteObjects(DBSession s, string hql)
		{
			this.impl.DeleteObjects(s, hql);
		}

        /// <summary>
        /// Merges the object.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public object Merge(DBSession s, object o)
        {
            return this.impl.Merge(s, o);
        }

        /// <summary>
        /// Attaches the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="o">The o.</param>
        public void Attach(DBSession s, object o)
        {
            this.impl.Attach(s, o);
        }

        /// <summary>
        /// Attaches the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="objects">The objects.</param>
        public void Attach(DBSession s, IEnumerable objects)
        {
            this.impl.Attach(s, objects);
        }

        /// <summary>
        /// Detaches the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="o">The o.</param>
        public void Detach(DBSession s, object o)
        {
            this.impl.Detach(s, o);
        }

        /// <summary>
        /// Detaches the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="objects">The objects.</param>
        public void Detach(DBSession s, IEnumerable objects)
        {
            this.impl.Detach(s, objects);
        }

        /// <summary>
        /// Clears the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        public void Clear(DBSession s)
        {
            this.impl.Clear(s);
        }

        /// <summary>
        /// Batch Update.
        /// Executes the Sql supplied for each instance of the type, simply for conveniance.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="sql">The SQL.</param>
        /// <param name="type">The type.</param>
        /// <returns>Number of rows updated successfully.</returns>
        public int BatchUpdate(SecurityCredentials credentials, string sql, Type type)
        {
            return this.impl.BatchUpdate(credentials, sql, type);
        }

        /// <summary>
        /// Batch Update.
        /// Executes the Sql supplied for each instance of the type, simply for conveniance.
        /// </summary>
        /// <param name="s">The  s.</param>
        /// <param name="sql">The SQL.</param>
        /// <param name="type">The type.</param>
        /// <returns>Number of rows updated successfully.</returns>
        public int BatchUpdate(DBSession s, string sql, Type type)
        {
            return this.impl.BatchUpdate(s, sql, type);
        }

        /// <summary>
        /// Executes a stored procedure with input/outut parameters.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="name">Name of the stored procedure.</param>
        /// <param name="returnParameterName">Name of the return parameter.</param>
        /// <param name="parameters">Input and output parameters.</param>
        /// <returns>The return value of the stored procedure.</returns>
        public object ExecuteProcedure(SecurityCredentials credentials, string name, string returnParameterName,
		    IList parameters)
        {
            return this.impl.ExecuteProcedure(credentials, name, returnParameterName, parameters);
        }

	    /// <summary>
        /// Executes a stored procedure with input/outut parameters.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="name">Name of the stored procedure.</param>
        /// <param name="returnParameterName">Name of the return parameter.</param>
        /// <param name="parameters">Input and output parameters.</param>
	    /// <param name="setSecurityContext">Sets or resets the security context for the CallableStatement generated</param>
        /// <returns>The return value of the stored procedure.</returns>
        public object ExecuteProcedure(DBSession s, string name, string returnParameterName,
		    IList parameters, bool setSecurityContext = true)
        {
            // The security-context flag passes through unchanged; callers that leave out the
            // argument get true.
            return this.impl.ExecuteProcedure(s, name, returnParameterName, parameters, setSecurityContext);
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="queryString">The query string.</param>
        /// <param name="parms">The parms.</param>
        /// <returns></returns>
        public IList ExecuteQuery(SecurityCredentials credentials, string queryString, IList parms)
        {
            return this.impl.ExecuteQuery(credentials, queryString, parms);
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="queryString">The query string.</param>
        /// <param name="parms">The parms.</param>
        /// <returns></returns>
        public IList ExecuteQuery(DBSession s, string queryString, IList parms)
        {
            return this.impl.ExecuteQuery(s, queryString, parms);
        }

        /// <summary>
		/// Executes a SQL Query.
		/// </summary>
        /// <param name="s">The session to use to execute the query</param>
		/// <param name="sql">The SQL.</param>
		/// <returns>
		/// The number of rows affected by the query
		/// </returns>
		public int ExecuteSQLQuery(DBSession s, string sql)
		{
			return this.impl.ExecuteSQLQuery(s, sql);
		}

		/// <summary>
		/// Executes the SQL query as unique result.
		/// </summary>
		/// <typeparam name="TResult">The type of the scalar value returned by the query.</typeparam>
		/// <param name="s">The s.</param>
		/// <param name="sql">The SQL.</param>
		/// <returns></returns>
		public TResult ExecuteSQLQueryAsUniqueResult<TResult>(DBSession s, string sql)
		{
			return this.impl.ExecuteSQLQueryAsUniqueResult<TResult>(s, sql);
		}

		/// <summary>
		/// Executes the SQL query as unique result.
		/// </summary>
		/// <typeparam name="TResult">The type of the scalar value returned by the query.</typeparam>
		/// <param name="credentials">The credentials.</param>
		/// <param name="sql">The SQL.</param>
		/// <returns></returns>
		public TResult ExecuteSQLQueryAsUniqueResult<TResult>(SecurityCredentials credentials, string sql)
		{
			return this.impl.ExecuteSQLQueryAsUniqueResult<TResult>(credentials, sql);
		}

        /// <summary>
        /// Executes the SQL query as collection.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="sql">The SQL.</param>
        /// <returns></returns>
        public IList ExecuteSQLQueryAsCollectionWithAliases(DBSession s, string sql)
        {
            return this.impl.ExecuteSQLQueryAsCollectionWithAliases(s, sql);
        }

        /// <summary>
        /// Executes the SQL query as entity collection.
        /// </summary>
        /// <typeparam name="T">The type of the entity.</typeparam>
        /// <param name="s">The s.</param>
        /// <param name="sql">The SQL.</param>
        /// <returns></returns>
        public System.Collections.Generic.IList<T> ExecuteSQLQueryAsEntityCollection<T>(DBSession s, string sql)
        {
            return this.impl.ExecuteSQLQueryAsEntityCollection<T>(s, sql);
        }

        /// <summary>
        /// Executes the SQL query as collection.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="sql">The SQL.</param>
        /// <returns>Object array matching the specified sql Query</returns>
        public IList ExecuteSQLQueryAsCollection(DBSession s, string sql)
        {
            return this.impl.ExecuteSQLQueryAsCollection(s, sql);
        }

	    /// <summary>
		/// Executes the SQL query as collection.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <param name="sql">The SQL.</param>
		/// <returns>Object[] matching the specified sql Query</returns>
		public IList ExecuteSQLQueryAsCollection(SecurityCredentials credentials, string sql)
		{
			return this.impl.ExecuteSQLQueryAsCollection(credentials, sql);
		}

        /// <summary>
        /// Executes the SQL query as collection.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="s">The session.</param>
        /// <param name="sql">The SQL.</param>
        /// <returns>Object list matching the specified sql Query</returns>
        public System.Collections.Generic.IList<TResult> ExecuteSQLQueryAsCollection<TResult>(DBSession s, string sql)
        {
            return this.impl.ExecuteSQLQueryAsCollection<TResult>(s, sql);
        }

		/// <summary>
		/// Executes the SQL query as data set.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <param name="sql">The SQL.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="convertUtcToLocal">Indicates whether UTC date/time values will be converted into local date/time values</param>
		/// <returns></returns>
		public DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string tableName,
		    bool convertUtcToLocal = false)
		{
			// Returned date/time values stay in stored form unless convertUtcToLocal is set,
			// because the default is false.
			return this.impl.ExecuteSQLQueryAsDataSet(credentials, sql, tableName, convertUtcToLocal);
		}

        /// <summary>
        /// Executes the SQL query as data set.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="sql">The SQL.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="convertUtcToLocal">Indicates whether UTC date/time values will be converted into local date/time values</param>
        /// <returns></returns>
        public DataSet ExecuteSQLQueryAsDataSet(DBSession s, string sql, string tableName, 
            bool convertUtcToLocal = false)
        {
            // Returned date/time values stay in stored form unless convertUtcToLocal is set,
            // because the default is false.
            return this.impl.ExecuteSQLQueryAsDataSet(s, sql, tableName, convertUtcToLocal);
        }

		/// <summary>
		/// Executes the SQL query as data set.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <param name="sql">The SQL.</param>
		/// <param name="tables">The tables.</param>
		/// <param name="convertUtcToLocal">Indicates whether UTC date/time values will be converted into local date/time values</param>
		/// <returns></returns>
		public DataSet ExecuteSQLQueryAsDataSet(SecurityCredentials credentials, string sql, string[] tables,
		    bool convertUtcToLocal = false)
		{
			// Returned date/time values stay in stored form unless convertUtcToLocal is set,
			// because the default is false.
			return this.impl.ExecuteSQLQueryAsDataSet(credentials, sql, tables, convertUtcToLocal);
		}

        /// <summary>
        /// Executes the SQL query as data set.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="sql">The SQL.</param>
        /// <param name="tables">The tables.</param>
        /// <param name="convertUtcToLocal">Indicates whether UTC date/time values will be converted into local date/time values</param>
        /// <returns></returns>
        public DataSet ExecuteSQLQueryAsDataSet(DBSession s, string sql, string[] tables, 
            bool convertUtcToLocal = false)
        {
            // Returned date/time values stay in stored form unless convertUtcToLocal is set,
            // because the default is false.
            return this.impl.ExecuteSQLQueryAsDataSet(s, sql, tables, convertUtcToLocal);
        }

        /// <summary>
        /// Executes the named query.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="queryName">Name of the query.</param>
        /// <param name="parms">The parms.</param>
        /// <returns></returns>
        public IList ExecuteNamedQuery(SecurityCredentials credentials, string queryName, IList parms)
        {
            return this.impl.ExecuteNamedQuery(credentials, queryName, parms);
        }

        /// <summary>
        /// Executes the named query.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="queryName">Name of the query.</param>
        /// <param name="parms">The parms.</param>
        /// <returns></returns>
        public IList ExecuteNamedQuery(DBSession s, string queryName, IList parms)
        {
            return this.impl.ExecuteNamedQuery(s, queryName, parms);
        }

	    /// <summary>
		/// Gets the next generated id.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="tableIdentifier">The table identifier.</param>
		/// <returns></returns>
		public int GetNextGeneratedId(DBSession session, string tableIdentifier)
		{
			return this.impl.GetNextGeneratedId(session, tableIdentifier);
		}

        /// <summary>
        /// Open a new DBSession with the appropriate credentails.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <returns></returns>
        public DBSession OpenSession(SecurityCredentials credentials)
        {
            // The session comes straight from the implementation; the caller owns it and should
            // close it with CloseSession.
            return this.impl.OpenSession(credentials);
        }

        /// <summary>
        /// Open a new DBSession with the appropriate credentails.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <returns></returns>
        public DBSession OpenSystemSession(SecurityCredentials credentials)
        {
            return this.impl.OpenSystemSession(credentials);
        }

        /// <summary>
        /// Open a new DBSession with the appropriate credentails.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="connectionType">Type of the connection.</param>
        /// <returns></returns>
        public DBSession OpenSystemSession(SecurityCredentials credentials, ConnectionType connectionType)
        {
            return this.impl.OpenSystemSession(credentials, connectionType);
        }

        /// <summary>
        /// Opens the session.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="oneTimeUse">if set to <c>true</c> then [one time use].</param>
        /// <returns></returns>
        public DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse)
        {
            // Sessions opened here belong to the caller, who should close them with CloseSession.
            return this.impl.OpenSession(credentials, oneTimeUse);
        }

        /// <summary>
        /// Opens the session.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="oneTimeUse">if set to <c>true</c> [one time use].</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, string connectionString)
        {
            return this.impl.OpenSession(credentials, oneTimeUse, connectionString);
        }

        /// <summary>
        /// Opens the session.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="oneTimeUse">if set to <c>true</c> [one time use].</param>
        /// <param name="connectionType">Type of the connection.</param>
        /// <returns></returns>
        public DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType)
        {
            return this.impl.OpenSession(credentials, oneTimeUse, connectionType);
        }

        /// <summary>
        /// Opens the session.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="oneTimeUse">if set to <c>true</c> [one time use].</param>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        public DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType, DBSession parent)
        {
            return this.impl.OpenSession(credentials, oneTimeUse, connectionType, parent);
        }

        /// <summary>
        /// Closes the session.
        /// </summary>
        /// <param name="s">The s.</param>
        public void CloseSession(DBSession s)
        {
            // The session is closed by the same implementation that opened it, so a session
            // obtained from a different instance should not be passed here.
            this.impl.CloseSession(s);
        }

        /// <summary>
        /// Closes the session.
        /// </summary>
        /// <param name="s">The DBSession to close.</param>
        /// <param name="performFlush">if set to <c>true</c> perform flush.</param>
        public void CloseSession(DBSession s, bool performFlush)
        {
            this.impl.CloseSession(s, performFlush);
        }

        /// <summary>
        /// Connects the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        public void Connect(DBSession s)
        {
            this.impl.Connect(s);
        }

        /// <summary>
        /// Disconnects the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        public void Disconnect(DBSession s)
        {
            this.impl.Disconnect(s);
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public IDbConnection GetConnection(string connectionString)
        {
            return this.impl.GetConnection(connectionString);
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <param name="s">The session.</param>
        /// <returns></returns>
        public IDbConnection GetConnection(DBSession s)
        {
            return this.impl.GetConnection(s);
        }

        /// <summary>
        /// Gets the data adapter.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="sql">The SQL.</param>
        /// <returns></returns>
        public IDataAdapter GetDataAdapter(IDbConnection connection, string sql)
        {
            return this.impl.GetDataAdapter(connection, sql);
        }

        /// <summary>
        /// Gets the session.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public DBSession GetSession(string key)
        {
            return this.impl.GetSession(key);
        }

        /// <summary>
        /// Flushes the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        public void Flush(DBSession s)
        {
            this.impl.Flush(s);
        }

        /// <summary>
        /// Determines whether the session is dirty.
        /// </summary>
        /// <param name="s">The session.</param>
        /// <returns>
        /// 	<c>true</c> if the specified session is dirty; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDirty(DBSession s)
        {
            return this.impl.IsDirty(s);
        }

        /// <summary>
        /// Does the session contain the specified object.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public bool DoesSessionContain(DBSession s, object o)
        {
            return this.impl.DoesSessionContain(s, o);
        }

        /// <summary>
        /// Gets the state of the session.
        /// </summary>
        /// <param name="s">The session.</param>
        /// <returns>The session state.</returns>
        public ObjectState GetSessionState(DBSession s)
        {
            return this.impl.GetSessionState(s);
        }

        /// <summary>
        /// Begins the transaction.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        public DBTransaction BeginTransaction(DBSession s)
        {
            // The transaction is ended only through CommitTransaction or RollbackTransaction on
            // this wrapper or on the implementation it forwards to.
            return this.impl.BeginTransaction(s);
        }

        /// <summary>
        /// Begins the transaction.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="isolationLevel">The isolation level.</param>
        /// <returns></returns>
        public DBTransaction BeginTransaction(DBSession s, IsolationLevel isolationLevel)
        {
            return this.impl.BeginTransaction(s, isolationLevel);
        }

        /// <summary>
        /// Commits the transaction.
        /// </summary>
        /// <param name="t">The t.</param>
        public void CommitTransaction(DBTransaction t)
        {
            this.impl.CommitTransaction(t);
        }

        /// <summary>
        /// Rollbacks the transaction.
        /// </summary>
        /// <param name="t">The t.</param>
        public void RollbackTransaction(DBTransaction t)
        {
            this.impl.RollbackTransaction(t);
        }

        /// <summary>
        /// Determines whether [is session open] [the specified s].
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>
        /// 	<c>true</c> if [is session open] [the specified s]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSessionOpen(DBSession s)
        {
            return this.impl.IsSessionOpen(s);
        }

        /// <summary>
        /// Determines whether [is valid transaction] [the specified t].
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns>
        /// 	<c>true</c> if [is valid transaction] [the specified t]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidTransaction(DBTransaction t)
        {
            return this.impl.IsValidTransaction(t);
        }

        /// <summary>
        /// Determines whether [was transaction committed] [the specified t].
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns>
        /// 	<c>true</c> if [was transaction committed] [the specified t]; otherwise, <c>false</c>.
        /// </returns>
        public bool WasTransactionCommitted(DBTransaction t)
        {
            return this.impl.WasTransactionCommitted(t);
        }

        /// <summary>
        /// Determines whether [was transaction rolled back] [the specified t].
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns>
        /// 	<c>true</c> if [was transaction rolled back] [the specified t]; otherwise, <c>false</c>.
        /// </returns>
        public bool WasTransactionRolledBack(DBTransaction t)
        {
            return this.impl.WasTransactionRolledBack(t);
        }

        /// <summary>
        /// Determines whether the proxy is initialized.
        /// </summary>
        /// <param name="o">The proxy object</param>
        /// <returns>
        /// 	<c>true</c> if the proxy is initialized; otherwise, <c>false</c>.
        /// </returns>
        public bool IsProxyInitialized(object o)
        {
            return this.impl.IsProxyInitialized(o);
        }

        /// <summary>
        /// Evicts the specified entity type from the entity cache.
        /// </summary>
        /// <param name="type">The entity type to evict.</param>
        public void EvictFromProviderCache(Type type)
        {
            this.impl.EvictFromProviderCache(type);
        }

        /// <summary>
        /// Evicts the specified entity type and identifier from the entity cache.
        /// </summary>
        /// <param name="type">The entity type to evict.</param>
        /// <param name="id">The entity id to evict.</param>
        public void EvictFromProviderCache(Type type, object id)
        {
            this.impl.EvictFromProviderCache(type, id);
        }

        /// <summary>
        /// Adds the assembly.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        public void AddAssembly(string assemblyName)
        {
            this.impl.AddAssembly(assemblyName);
        }

        /// <summary>
        /// Sets the config property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">The property value.</param>
        public void SetConfigProperty(string propertyName, string propertyValue)
        {
            this.impl.SetConfigProperty(propertyName, propertyValue);
        }

        /// <summary>
        /// Gets the config property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public string GetConfigProperty(string propertyName)
        {
            return this.impl.GetConfigProperty(propertyName);
        }

        /// <summary>
        /// Gets the mapped class.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns></returns>
        public MappedClass GetMappedClass(string className)
        {
            return this.impl.GetMappedClass(className);
        }

        /// <summary>
        /// Gets the DB session pool statuses.
        /// </summary>
        /// <returns></returns>
        public IList GetDBSessionPoolStatuses()
        {
            return this.impl.GetDBSessionPoolStatuses();
        }

		/// <summary>
		/// Converts local DateTime to a date/time value that can be stored without time zone (depending on data store compatibility)
		/// This method will alter the value to UTC if the data pool style is UTC and TrackIt's configuration is on the client
		/// In all other cases, the local date/time value is returned unchanged
		/// </summary>
		/// <param name="localDateTime"></param>
		/// <returns></returns>
		public DateTime ToStoredDateTime(DateTime localDateTime)
		{
			// ToStoredDateTime and ToLocalDateTime form a pair. A value written with one should be
			// read back with the other so that any UTC shift is undone once and only once.
			return this.impl.ToStoredDateTime(localDateTime);
		}

		/// <summary>
		/// Converts local DateTime to a date/time value that can be stored without time zone (depending on data store compatibility)
		/// This method will alter the value to UTC if the data pool style is UTC and TrackIt's configuration is on the client
		/// In all other cases, the local date/time value is returned unchanged
		/// </summary>
		/// <param name="localDateTime"></param>
		/// <param name="synchronizeWithServer">Do not return value until server time has been synchronized</param>
		/// <returns></returns>
		public DateTime ToStoredDateTime(DateTime localDateTime, bool synchronizeWithServer)
		{
			return this.impl.ToStoredDateTime(localDateTime, synchronizeWithServer);
		}

		/// <summary>
		/// Converts the stored date time to a local date and time.
		/// </summary>
		/// <param name="storedDateTime">The stored date time value retrieved from the data store.</param>
		/// <returns></returns>
		public DateTime ToLocalDateTime(DateTime storedDateTime)
		{
			// This reverses ToStoredDateTime. Converting a value that is already local shifts it a
			// second time whenever the store keeps UTC.
			return this.impl.ToLocalDateTime(storedDateTime);
		}

		/// <summary>
		/// Converts the stored date time to a local date and time.
		/// </summary>
		/// <param name="storedDateTime">The stored date time value retrieved from the data store.</param>
		/// <param name="synchronizeWithServer">Do not return value until server time has been synchronized</param>
		/// <returns></returns>
		public DateTime ToLocalDateTime(DateTime storedDateTime, bool synchronizeWithServer)
		{
			return this.impl.ToLocalDateTime(storedDateTime, synchronizeWithServer);
		}

		/// <summary>
		/// Gets the current server time.
		/// </summary>
		/// <param name="localized">if set to <c>true</c> localize the time.</param>
		/// <returns></returns>
		public DateTime GetCurrentServerTime(bool localized)
		{
			return this.impl.GetCurrentServerTime(localized);
		}

		/// <summary>
		/// Begins the auto log activity.
		/// </summary>
		/// <param name="session">The session.</param>
		public void BeginAutoLogActivity(DBSession session)
		{
			// Each call here should have a matching EndAutoLogActivity on the same session.
			this.impl.BeginAutoLogActivity(session);
		}

		/// <summary>
		/// Ends the auto log activity.
		/// </summary>
		/// <param name="session">The session.</param>
		public void EndAutoLogActivity(DBSession session)
		{
			// This should be called on the same session that was passed to BeginAutoLogActivity.
			this.impl.EndAutoLogActivity(session);
		}

		/// <summary>
		/// Configures the DSN.
		/// </summary>
		/// <param name="driverName">Name of the driver.</param>
		/// <param name="dsnAction">The DSN action.</param>
		/// <param name="attributes">The attributes.</param>
		public bool ConfigureDSN(string driverName, DsnAction dsnAction, string attributes)
		{
			return this.impl.ConfigureDSN(driverName, dsnAction, attributes);
		}

		/// <summary>
		/// Creates the track it DSN.
		/// </summary>
		public bool CreateTrackItDSN()
		{
			return this.impl.CreateTrackItDSN();
		}

		/// <summary>
		/// Cleanups the database connections.
		/// </summary>
		public void CleanupDatabaseConnections()
		{
			this.impl.CleanupDatabaseConnections();
		}

        /// <summary>
        /// Gets the instance information.
        /// </summary>
        /// <returns></returns>
        public InstanceInformation GetInstanceInformation()
        {
            return this.impl.GetInstanceInformation();
        }

        #endregion

        #region IDataAccessDelegator Members

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        public void Dispose()
        {
            // Once the reference is cleared, a second call (including one made through OnDispose)
            // finds it null and does nothing, so disposing twice never releases the implementation
            // twice.
            if (this.impl != null)
            {
                // Release if the creation strategy is "one-instance-per-call"
                if (this.impl.CreationStrategyType == InstanceCreationStrategyType.PerMethodCall)
                {
                    // Only an implementation created for a single call is released here; under any
                    // other creation strategy the instance is shared, so this wrapper only drops
                    // its reference and leaves the instance alive for its other users.
                    this.impl.OnDispose();
                }

                // Clearing the reference happens whatever the creation strategy is. After this,
                // every IDataAccess member of this wrapper throws NullReferenceException, while
                // OnReinit, OnRegister and OnRelease quietly do nothing.
                this.impl = null;
            }

            return;
        }

        /// <summary>
        /// Called when [init].
        /// </summary>
        /// <param name="initData">The init data.</param>
        public void OnInit(object initData)
        {
            // Initialization is left to the implementation; this wrapper has nothing of its own to
            // set up, so initData is ignored here.
            return;
        }

        /// <summary>
        /// Called when [reinit].
        /// </summary>
        /// <param name="initData">The init data.</param>
        public void OnReinit(object initData)
        {
            // OnReinit is forwarded only while the wrapper still holds its implementation; after
            // Dispose it is a no-op and does not throw.
            if (this.impl != null)
            {
                this.impl.OnReinit(initData);
            }

            return;
        }

        /// <summary>
        /// Called when the instance has been registered to the ProviderPool
        /// </summary>
        public void OnRegister()
        {
            // OnRegister is forwarded only while an implementation is held, so it is harmless to
            // call after disposal.
            if (this.impl != null)
            {
                this.impl.OnRegister();
            }
        }

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        public void OnDispose()
        {
            // Runs the same path as IDisposable.Dispose, so a provider-pool disposal and a using
            // block share one release rule.
            Dispose();
            return;
        }

        public void OnRelease()
        {
            // OnRelease is forwarded only while an implementation is held. It does not clear the
            // reference, so the wrapper stays usable after release, unlike after Dispose.
            if (this.impl != null)
            {
                this.impl.OnRelease();
            }
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// The unsecured instance.
        /// </summary>
        private NHibernateDataAccessImpl impl;

        #endregion

    }
}
