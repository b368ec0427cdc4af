namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
    using System;
    using System.Data;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using NHibernate;
    using TrackIt.Utility.Common;
    using TrackIt.Utility.Common.Logging;
    
    /// <summary>
    /// The GrowableDBConnectionPool class is an implementation of a pool of Database connections.
    /// The pool will continue to grow unless a maximum capacity is reached (thus, being Growable).
    /// Whenever a consumer requests a connection, the GrowableDBConnectionPool will first check
    /// if any available connections exist.  If no connections exist, it will simply create
    /// a new connection and provide that to the consumer.  If the GrowableDBConnectionPool
    /// has already created the maximum number of connections, then the consumer (blocking)
    /// will sleep until a connection is returned or return (non-blocking) and state that no
    /// connections are currently available for use
    /// </summary>
    [Serializable]
    public class GrowableDBConnectionPool : IDisposable
    {
        // Private WorkHorse object. Hashtable that contains the actual database connections
        private Hashtable _connections = Hashtable.Synchronized( new Hashtable() );
        // ArrayList that contains the wrappers around the actual database connections
        private ArrayList _dbConnectionWrappers = ArrayList.Synchronized( new ArrayList() );
        
        // Locking object for connection management
        private Object _connectionManagementLock = new Object();
        /// <summary>
        /// False means every wrapper is in use and the pool has reached Capacity. Blocking callers
        /// poll this flag, and non-blocking callers fail fast on it without taking the lock.
        /// </summary>
        private bool _connectionCanBeObtained = true;

        private int _capacity;
        /// <summary>
        /// Never assigned here, so it stays 0. An expired connection is closed whenever the pool
        /// holds at least one connection.
        /// </summary>
        private int _minimumCapacity;
        private DBConnectionType _type;
        private string _connectionString;
        private BlockMode _blockMode = BlockMode.Blocking;
        /// <summary>
        /// -1 is handed to each pooled DBConnection as its idle expiry in milliseconds. The factory
        /// also leaves it at -1 when the configured value does not parse.
        /// </summary>
        private long _timeoutInterval = -1;
        /// <summary>
        /// This is the polling step for blocking waits. Each sleep adds this amount to the elapsed
        /// total compared against ConnectionBlockingTimeout.
        /// </summary>
        private int _millisecondsToSleepOnLock = 100;

        private string _dialect;
        private bool disposed = false;

        /// <summary>
        /// Holds General Configuration information
        /// </summary>
        private GeneralConfiguration _generalConfiguration;

        /// <summary>
        /// Gets the general configuration.
        /// </summary>
        /// <value>The general configuration.</value>
        public GeneralConfiguration GeneralConfigurationInfo
        {
            get
            {
                if (_generalConfiguration == null)
                {
                    _generalConfiguration = DataAccess.ConfigurationManager.General;
                }

                return _generalConfiguration;
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public DBConnectionType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Gets or sets the capacity of the pool.  This represents the maximum number of database connections
        /// that will be available when the pool is fully loaded.
        /// </summary>
        /// <value>The capacity.</value>
        public int Capacity
        {
            get { return _capacity; }
            set { _capacity = value; }
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString 
        { 
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Gets or sets the timeout interval.
        /// </summary>
        /// <value>The timeout interval.</value>
        public long TimeoutInterval
        {
            get { return _timeoutInterval; }
            set { _timeoutInterval = value; }
        }

        /// <summary>
        /// Gets or sets the dialect.
        /// </summary>
        /// <value>The dialect.</value>
        public string Dialect
        {
            get { return _dialect; }
            set { _dialect = value; }
        }
        
        /// <summary>
        /// Gets or sets the block mode.
        /// </summary>
        /// <value>The block mode.</value>
        public BlockMode BlockMode
        {
            get { return _blockMode; }
            set { _blockMode = value; }
        }

        /// <summary>
        /// Gets the total number of connections instantiated within the pool.
        /// </summary>
        /// <value>The connections count.</value>
        public int ConnectionsCount
        {
            get
            {
                // Counts wrappers, both in use and idle, including one-time connections made for a
                // custom connection string. Those also count toward Capacity.
                return _dbConnectionWrappers.Count;
            }
        }

        /// <summary>
        /// Gets the unused connections count.
        /// </summary>
        /// <value>The unused connections count.</value>
        public int UnusedConnectionsCount
        {
            get
            {
                int unusedConnectionsCount = 0;
                foreach (DBConnection dbConnection in _dbConnectionWrappers)
                {
                    if (dbConnection.InUse == false)
                    {
                        unusedConnectionsCount++;
                    }
                }

                return unusedConnectionsCount;
            }
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public IDbConnection GetConnection(DBConnection c)
        {
            lock (_connectionManagementLock)
            {
                // Connections are keyed by the id stored in DBConnection.Connection, which is the
                // hash code of the underlying IDbConnection.
                IDbConnection dbConnection = (IDbConnection)_connections[c.Connection];
                return dbConnection;
            }
        }

        /// <summary>
        /// Gets the database connection with the default blocking mode setting.  The default blocking
        /// mode is provided via the app.config file
        /// </summary>
        /// <returns></returns>
        public DBConnection Get()
        {
            return Get(_blockMode, null);
        }

        /// <summary>
        /// Gets the database connection that will use the connection string specified.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public DBConnection Get(string connectionString)
        {
            return Get(_blockMode, connectionString);
        }

        /// <summary>
        /// Gets the database connection with the specified blocking mode.
        /// </summary>
        /// <param name="blockMode">The block mode.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public DBConnection Get(BlockMode blockMode, string connectionString)
        {
            DBConnection dbConnection = null;
            
            // A custom connection string bypasses the pool. It applies no capacity check and
            // ignores the block mode, and takes the lock only to add its wrapper. The connection
            // is marked one-time so Return closes it instead of reusing it.
            if (connectionString != null)
            {
                int id = CreateNewConnection(connectionString);
                dbConnection = new DBConnection(id);
                dbConnection.InUse = true;
                dbConnection.Type = Type;
                dbConnection.TimeoutInterval = _timeoutInterval;
                dbConnection.OneTimeUse = true;
                dbConnection.ConnectionString = connectionString;
                lock (_connectionManagementLock)
                {
                    _dbConnectionWrappers.Add(dbConnection);
                }
                if (GeneralConfigurationInfo.EmitConnectionDebuggingInfo)
                {
                    // The debug SELECT only labels the connection in server-side traces. Any
                    // failure is swallowed so diagnostics cannot break getting a connection.
                    try 
                    {
                        string debugMessage = String.Format("select 'CreateCustomConnection: Type={0}, ConnectionId={1}'", _type, id);
                        IDbCommand command = GetConnection(dbConnection).CreateCommand();
                        using (command)
                        {
                            command.CommandText = debugMessage;
                            command.ExecuteScalar();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                
                if (Log.IsDebugLoggingEnabled) Log.Debug("Created Custom DBConnection:" + dbConnection.GetHashCode());
                
                return dbConnection;
            }

            // Non-blocking callers are rejected here, before the lock, when the pool is already
            // known to be full.
            if ((_connectionCanBeObtained == false) && (!BlockMode.Blocking.Equals(blockMode)))
            {
                if (Log.IsDebugLoggingEnabled) Log.Debug("Cannot obtain connection and BlockMode is NonBlocking");
                throw new DBConnectionUnavailableException(DataAccessErrorCode.ConnectionPoolFullError);
            }
            
            double blockingTimeExceeded = 0;
            
            try
            {                
                do
                {
                    // The elapsed time is estimated from the sleep count, not measured. Lock waits
                    // and the time spent creating connections are not counted toward the timeout.
                    if (_connectionCanBeObtained == false)
                    {
                        blockingTimeExceeded += _millisecondsToSleepOnLock;
                        SystemUtility.Sleep(_millisecondsToSleepOnLock);
                    }
                    else
                    {
                        // Connection can be obtained
                        bool reusedConnection = false;
                        lock (_connectionManagementLock)
                        {
                            // Make sure that the connection can be obtained
                            if (_connectionCanBeObtained == false) continue;
                            
                            List<DBConnection> closedConnections = new List<DBConnection>();
                            
                            // Look for free connections
                            foreach (DBConnection DBConnection in _dbConnectionWrappers)
                            {
                                if (DBConnection.InUse == false)
                                {
                                    IDbConnection actualDBConnection = _connections[DBConnection.Connection] as IDbConnection;
                                    // An idle wrapper whose connection is no longer Open, or
                                    // whose id is missing from _connections, is dropped rather
                                    // than handed out.
                                    if (actualDBConnection == null || actualDBConnection.State != ConnectionState.Open)
                                    {
                                        // remove this closed connection from the list and try again
                                        closedConnections.Add(DBConnection);
                                        continue;
                                    }

                                    DBConnection.MarkAsInUse();
                                    if (Log.IsDebugLoggingEnabled) Log.Debug("Reusing DBConnection:" + DBConnection.GetHashCode() + ":" + StatusString());
                                    dbConnection = DBConnection;
                                    reusedConnection = true;
                                    break;
                                }
                            }

                            // remove the closed connections from the dbConnectionWrappers list
                            foreach (var closedDBConnection in closedConnections)
                            {
                                // Removal happens after the scan, because the foreach cannot
                                // modify _dbConnectionWrappers while it enumerates it. Its idle
                                // timer is stopped and the closed IDbConnection disposed.
                                closedDBConnection.StopExpirationTimer();
                                GetConnection(closedDBConnection)?.Dispose();
                                _connections.Remove(closedDBConnection.Connection);
                                _dbConnectionWrappers.Remove(closedDBConnection);
                            }

                            bool unUsedConnectionFound = false;
                            foreach (DBConnection DBConnection in _dbConnectionWrappers)
                            {
                                if (DBConnection.InUse == false)
                                {
                                    unUsedConnectionFound = true;
                                    break;
                                }
                            }

                            // Recomputes the flag after reuse and cleanup. For example, with
                            // Capacity 10, 10 wrappers all in use gives false, while removing one
                            // closed wrapper gives true again.
                            if (unUsedConnectionFound || _dbConnectionWrappers.Count < Capacity)
                            {
                                _connectionCanBeObtained = true;
                            }
                            else
                            {
                                _connectionCanBeObtained = false;
                            }
                            
                            // Did we already find a connection?
                            if (reusedConnection == true)
                            {
                                break;
                            }
                            else
                            {
                                // Create new connection, unless the pool is full: then a
                                // blocking caller waits for a returned connection.
                                if (_dbConnectionWrappers.Count >= Capacity)
                                {
                                    if (!BlockMode.Blocking.Equals(blockMode))
                                    {
                                        if (Log.IsDebugLoggingEnabled) Log.Debug("Pool is at maximum capacity - Cannot create new connection and BlockMode is NonBlocking");
                                        throw new DBConnectionUnavailableException(DataAccessErrorCode.ConnectionPoolFullError);
                                    }
                                    continue;
                                }                                

                                // DBConnectionFactory opens the new connection before it is
                                // stored, so the id refers to an open connection. If opening
                                // fails, a DataAccessException with GetConnectionError is thrown.
                                int id = CreateNewConnection();
                                dbConnection = new DBConnection(id);
                                dbConnection.InUse = true;
                                dbConnection.Type = Type;
                                dbConnection.OneTimeUse = false;
                                dbConnection.TimeoutInterval = _timeoutInterval;
                                // Only pooled connections subscribe to expiry. One-time
                                // connections are closed on Return instead.
                                SubscribeToConnectionExpirationEvent(dbConnection);

                                _dbConnectionWrappers.Add(dbConnection);

                                if (GeneralConfigurationInfo.EmitConnectionDebuggingInfo)
                                {
                                    try 
                                    {
                                        string debugMessage = String.Format("select 'CreateConnection: Type={0}, ConnectionId={1}', {2} connection(s) now in pool", _type, id, _dbConnectionWrappers.Count);
                                        IDbCommand command = GetConnection(dbConnection).CreateCommand();
                                        using (command)
                                        {
                                            command.CommandText = debugMessage;
                                            command.ExecuteScalar();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                
                                if (_dbConnectionWrappers.Count >= Capacity)
                                {
                                    // Max capacity reached.
                                    _connectionCanBeObtained = false;
                                }
                                if (Log.IsDebugLoggingEnabled) Log.Debug("No free DBConnections.  Created DBConnection:" + dbConnection.GetHashCode() + " " + StatusString());
                                break;
                            }
                        }
                    }
                
                // Only do while true if:
                //      BlockMode is blocking
                //      We don't currently have a connection
                //      We haven't met or exceeded our wait timeout
                // Continue on if a connection isn't found and you're allowed to block until a connection is free...
                } while (blockingTimeExceeded < GeneralConfigurationInfo.ConnectionBlockingTimeout);
                
                // Reached only when the loop ran out of time. A successful get always leaves the
                // loop through break.
                if (blockingTimeExceeded >= GeneralConfigurationInfo.ConnectionBlockingTimeout)
                {
                    // ERROR: 
                    Log.Error("ERROR: Timer expired when attempting to obtain connection in Blocking mode.  Cannot get database connection.");
                    throw new DBConnectionUnavailableException(DataAccessErrorCode.BlockingModeTimeoutError);
                }
            }
            catch (Exception ex)
            {
               
                if (ex is DBConnectionUnavailableException)
                {
                    // Pool-full and timeout exceptions pass through unchanged. Every other failure
                    // is wrapped as GetConnectionError.
                    throw ex;
                }

                throw new DataAccessException(ex, DataAccessErrorCode.GetConnectionError);
            }

            return dbConnection;
        }

        /// <summary>
        /// Returns the connection to the pool.  At the point at which the connection is returned to the pool, it will 
        /// become the property of the pool to use until its subsequent request with a get command from DBConnectionManagement
        /// </summary>
        /// <param name="c"></param>
        public void Return(DBConnection c)
        {
            if (c == null)
            {
                Log.Debug("Attempt to return a null DBConnection to pool");
                return;
            }

            try
            {
                lock (_connectionManagementLock)
                {
                    // One-time connections are closed and removed. Pooled ones are marked idle and
                    // re-open the pool for waiting callers.
                    if (c.OneTimeUse)
                    {
                        CloseConnection(c);
                    }
                    else
                    {
                        c.MarkAsNotInUse();
                        _connectionCanBeObtained = true;
                        if (Log.IsDebugLoggingEnabled) Log.Debug("Returned DBConnection:" + c.GetHashCode() + ":" + StatusString());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DataAccessException(ex, DataAccessErrorCode.ReturnConnectionError);
            }
        }

        /// <summary>
        /// Used by the Timer out mechanism to subscribe to the connection expiration event
        /// </summary>
        /// <param name="dbConnection">Database connection to subscribe to</param>
        public void SubscribeToConnectionExpirationEvent(DBConnection dbConnection)
        {
            dbConnection.ExpirationEvent += new DBConnection.ConnectionExpirationEventHandler(DBConnectionHasExpired);
        }

        /// <summary>
        /// This method is called as part of the DBConnection expiration event
        /// </summary>
        /// <param name="eventObject">eventObject will be the DBConnection that is calling this method</param>
        /// <param name="eventArgs">eventArgs will be the DBTimeoutInterval</param>
        internal void DBConnectionHasExpired(object eventObject, DBConnectionExpirationEventArgs eventArgs)
        {
            // Runs on the expiry timer's thread, so it takes the same lock as Get and Return,
            // keeping the wrapper list consistent.
            lock (_connectionManagementLock)
            {
                DBConnection dbConnection = eventObject as DBConnection;
                dbConnection.StopExpirationTimer();
                // A connection taken again while this handler waited for the lock stays.
                if (ConnectionsCount > _minimumCapacity && !dbConnection.InUse)
                {
                    if (Log.IsInfoLoggingEnabled)
                    {
                        Log.Info(DataAccess.ServiceLoggingCategory,
                            "DBConnection:" + dbConnection.GetHashCode()
                            + " Expired ({0}ms).  Closing: {1}",
                            dbConnection.TimeoutInterval,
                            dbConnection.Connection);
                    }
                    CloseConnection(dbConnection.Connection);
                    _dbConnectionWrappers.Remove(dbConnection);
                }
            }
        }

        /// <summary>
        /// Creates a new connection and places it into the _Connections hashtable
        /// </summary>
        /// <returns>Value of the new connection</returns>
        internal int CreateNewConnection()
        {
            return CreateNewConnection(null);
        }

        /// <summary>
        /// Creates a new connection and places it into the _Connections hashtable
        /// </summary>
        /// <returns>Value of the new connection</returns>
        internal int CreateNewConnection(string connectionString)
        {            
            if (Log.IsDebugLoggingEnabled) Log.Debug("Creating Database connection of Type: " + Type);
            string connString = ConnectionString;
            if (connectionString != null)
            {
                connString = connectionString;
            }

            IDbConnection dbConn = DBConnectionFactory.GetDBConnection(Dialect, connString);
            // The object's hash code serves as the pool key. Hashtable.Add throws
            // ArgumentException on a duplicate key, so two live connections with equal hash codes
            // cannot both be stored.
            int connectionId = dbConn.GetHashCode();
            _connections.Add(connectionId, dbConn);
            
            if (Log.IsDebugLoggingEnabled) Log.Debug("Connection created:" + StatusString());
            
            return connectionId;
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <param name="connectionId">The connection id.</param>
        /// <returns></returns>
        internal IDbConnection GetConnection(int connectionId)
        {
            return (IDbConnection)_connections[connectionId];
        }

        /// <summary>
        /// Closes the Database connection
        /// </summary>
        /// <param name="dbConnection"></param>
        internal void CloseConnection(DBConnection dbConnection)
        {
            try
            {
                CloseConnection(dbConnection.Connection);
            }
            catch (Exception ex)
            {
                Log.Error(ErrorUtility.GetExceptionReport(ex));
                throw ex;
            }
            finally
            {
                // Runs even when closing throws, so a failing connection never stays in the
                // wrapper list. The lock keeps the removal out of a Get's scan of the list.
                lock (_connectionManagementLock)
                {
                    _dbConnectionWrappers.Remove(dbConnection);
                    _connectionCanBeObtained = true;
                }
            }
        }

        internal void CloseConnection(int connectionId)
        {
            IDbConnection conn = (IDbConnection)_connections[connectionId];
            if (GeneralConfigurationInfo.EmitConnectionDebuggingInfo)
            {
                try 
                {
                    // The count is reduced by one because the wrapper is removed only after this
                    // method returns.
                    string debugMessage = String.Format("select 'CloseConnection: Type={0}, ConnectionId={1}', {2} connection(s) left in pool", _type, connectionId, _dbConnectionWrappers.Count - 1);
                    IDbCommand command = conn.CreateCommand();
                    using (command)
                    {
                        command.CommandText = debugMessage;
                        command.ExecuteScalar();
                    }
                }
                catch (Exception)
                {
                }
            }
            try
            {                
                conn.Close();
                conn.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error(ErrorUtility.GetExceptionReport(ex));
                throw ex;
            }
            finally
            {
                // Removal sits in finally, so the table entry is dropped even when Close or
                // Dispose throws.
                _connections.Remove(connectionId);
            }
        }
        #region IDisposable Implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposeManagedResources)
        {
            if (disposed == false)
            {
                if (disposeManagedResources)
                {
                    Log.Info(DataAccess.ServiceLoggingCategory, "Closing {0} database connection(s) in {1} GrowableDBConnectionPool", _connections.Count, _type);

                    // Close any database connections the DBPool may be managing
                    foreach (int key in _connections.Keys)
                    {
                        var dbConnection = _connections[key] as IDbConnection;
                        if (dbConnection != null)
                        {
                            try
                            {
                                Log.Info(DataAccess.ServiceLoggingCategory, "-- Closing connection {0}", key);

                                // only try to close the connection if it's not closed
                                if (dbConnection.State != ConnectionState.Closed)
                                {
                                    dbConnection.Close();
                                }

                                dbConnection.Dispose();
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    Log.Error(ex);
                                }
                                catch (Exception) { }
                            }
                        }
                    }

                    // Clear out the connection pooling for any open connections
                    try
                    {
                        if (DataAccess.ConfigurationManager.NHibernate.IsSQLServerDialect)
                        {
                            // Closing SqlConnections returns them to ADO.NET's own pool.
                            // ClearAllPools discards those physical connections too, affecting
                            // every SqlConnection in the process.
                            SqlConnection.ClearAllPools();
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            Log.Error(ex);
                        }
                        catch (Exception) { }
                    }
                }

                disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// To be used for debugging purposes
        /// </summary>
        /// <returns>A string representation of the database connection pool stats</returns>
        private string StatusString()
        {
            return "Pool Status:"
                + Type + ": " + ConnectionsCount
                + " connection(s) (" + UnusedConnectionsCount + " unused)";
        }

        /// <summary>
        /// To be used for debugging purposes
        /// </summary>
        /// <returns>A string representation of the database connection pool information</returns>
        public override string ToString()
        {
            return "GrowableDBConnectionPool: " + Type + ":" + ConnectionString + ":" + Dialect;
        }
    }
}
