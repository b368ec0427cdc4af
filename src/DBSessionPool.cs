/*
 * Keeps NHibernate sessions for one data store, each wrapped in a DBSession and registered under a
 * generated key, on top of a connection pool that is built on first use. OpenSession takes a pool
 * connection, or for a child derives an ISession from its parent's. It may run a stored procedure
 * that sets a security context, then records the ISession in _sessions and the wrapper in
 * _sessionWrappers. Connect and Disconnect move a primary session between holding a pool
 * connection and returning it, setting and dropping the security context as they go. CloseSession
 * flushes, disposes children, unregisters the session and closes or returns its connection.
 * Compound changes to the two collections run under _sessionsManagementLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

using ISession=NHibernate.ISession;

namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl {
#region public abstract class DBSessionPool
	//------------------------------------------------------------------------
	// DBSessionPool - abstract pool of DBSession objects
	//------------------------------------------------------------------------
	public abstract class DBSessionPool {

		/// <summary>
		/// Settings for the pool; in BasicDBSessionPool most of them are copied into the connection
		/// pool only when it is first built.
		/// </summary>
		public abstract DBConnectionType Type { get; set;  }
		public abstract string ConnectionString { get; set; }
		public abstract long TimeoutInterval { get; set; }
		public abstract int Capacity { get; set; }
		public abstract string BlockingMode { get; set; }
		public abstract string Dialect { get; set; }
		public abstract NHibernate.ISessionFactory SessionFactory { get; set; }
		public abstract bool EnableSecurityCredentials { get; set; }

		/// <summary>
		/// Internal operations take the DBSession wrapper and find its ISession through the
		/// wrapper's SessionKey.
		/// </summary>
		internal abstract DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType, DBSession parent, string connectionString);
		internal abstract void CloseSession(DBSession s, bool performFlush);
		internal abstract void Connect(DBSession session);
		internal abstract void Disconnect(DBSession session);
		internal abstract void Flush(DBSession session);
		internal abstract bool IsDirty(DBSession session);
		internal abstract bool DoesSessionContain(DBSession session, object o);
		internal abstract bool IsSessionOpen(DBSession s);
		internal abstract ISession GetSession(DBSession s);
		public abstract DBSessionPoolStatus Status();
		/// <summary>
		/// Public lookup by key returns the DBSession wrapper, unlike the internal overload above,
		/// which returns the underlying ISession.
		/// </summary>
		public abstract DBSession GetSession(string key);

		/*==================================================================*/
		/* Connection Management                                            */
		/*==================================================================*/
		internal abstract int CreateNewConnection();
		/// <summary>
		/// Connections are addressed either by an integer id, giving the raw IDbConnection, or by
		/// the DBConnection wrapper that the pool hands out and takes back.
		/// </summary>
		internal abstract IDbConnection GetConnection(int connectionId);
		internal abstract DBConnection GetConnection();
		internal abstract void ReturnConnection(DBConnection connection);
		internal abstract void CloseConnection(int connectionId);

		/// <summary>
		/// Runs the security context stored procedure on a raw connection, inside the given
		/// transaction when one is passed.
		/// </summary>
		internal abstract void SetCredential(IDbConnection connection, DBTransaction transaction, SecurityCredentials credentials, int activityId, int activityTransactionId);
		internal abstract void SetCredential(DBSession session);
		internal abstract void DropCredential(IDbConnection connection, DBTransaction transaction);

    }

#endregion

    #region public class BasicDBSessionPool: DBSessionPool, IDisposable
	//------------------------------------------------------------------------
	// BasicDBSessionPool is a pool of DBSession objects for 
	//	a specific data store.
	//------------------------------------------------------------------------
    [Serializable]
    public class BasicDBSessionPool: DBSessionPool, IDisposable { 
        /// <summary>
        /// Built lazily by the Pool property and disposed by Dispose; stays null until a session or
        /// connection is first requested.
        /// </summary>
        private GrowableDBConnectionPool _connectionPool;                                                               

        private DBConnectionType _type;
        private string _connectionString;
        private string _dialect;
        private NHibernate.ISessionFactory _sessionFactory;
        private bool disposed = false;
        private int _capacity;

        /// <summary>
        ///     The sessions.
        /// </summary>
        private Hashtable _sessions = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Wrappers paired with the entries of _sessions by SessionKey. The synchronized wrapper
        /// makes single Add and Remove calls thread-safe, but enumeration must still lock SyncRoot.
        /// </summary>
        private ArrayList _sessionWrappers = ArrayList.Synchronized(new ArrayList());

        /// <summary>
        /// _sessionsManagementLock guards multi-step changes to sessions; _poolCreationLock is used
        /// only to build the connection pool once.
        /// </summary>
        private object _sessionsManagementLock = new object();
        private object _poolCreationLock = new object();

        private string _blockMode;
        /// <summary>
        /// The default of -1 is always replaced by the constructor's value.
        /// </summary>
        private long _timeoutInterval = -1;
        private bool _enableSecurityCredentials = true;
        /// <summary>
        /// When true, the security context is set and dropped on every connect and disconnect,
        /// whatever the credential type or the class name cached on the connection.
        /// </summary>
        private bool _alwaysSetSecurityContext = true;
        /// <summary>
        /// Type name of an NHibernate interceptor, loaded again for each opened session; null or
        /// empty means no interceptor.
        /// </summary>
        private string _interceptorClass;
        private GeneralConfiguration _generalConfiguration;


        #region constructor
        /// <summary>
        /// Dialect, SessionFactory and EnableSecurityCredentials are set through properties after
        /// construction. Dialect must be set before the first use of Pool to reach the connection
        /// pool, and SessionFactory before a session without a parent is opened.
        /// </summary>
        public BasicDBSessionPool(DBConnectionType type, string connectionString, long timeoutInterval, int capacity, string blockMode, string interceptorClass, bool alwaysSetSecurityContext)
        {
            _type = type;
            _connectionString = connectionString;
            _timeoutInterval = timeoutInterval;
            _capacity = capacity;
            _blockMode = blockMode;
            _interceptorClass = interceptorClass;
            _alwaysSetSecurityContext = alwaysSetSecurityContext;
        }
        #endregion

       
        /// <summary>
        /// Reads ConfigurationManager.General once and caches the first non-null result; the read
        /// is not locked.
        /// </summary>
        public GeneralConfiguration GeneralConfigurationInfo {
            get {
                if (_generalConfiguration == null) {
                    _generalConfiguration = ConfigurationManager.General;
                }
                return _generalConfiguration;
            }
        }

        #region public properties
        public override DBConnectionType Type{
            get {return _type;}
            set {_type = value;}
        }

        public override string BlockingMode{
            get { return _blockMode; }
            set { _blockMode = value; }
        }

        public override int Capacity {
            get {return _capacity;}
            set {_capacity = value;}
        }

        internal GrowableDBConnectionPool Pool {
			get {
                
                // The connection pool is built once, on first use, from the settings held at that
                // moment; later property changes do not reach it. A block mode other than
                // "Blocking" or "NonBlocking" leaves the pool's default. It is built under its
                // own lock, so threads opening their first sessions share one pool.
                lock (_poolCreationLock) {
                    if (_connectionPool == null){
                        _connectionPool = new GrowableDBConnectionPool();
                        _connectionPool.ConnectionString = _connectionString;
                        _connectionPool.TimeoutInterval = _timeoutInterval;
                        _connectionPool.Type = _type;
                        _connectionPool.Capacity = _capacity;
                        _connectionPool.Dialect = _dialect;

                        // The comparison is exact and case-sensitive, so "blocking" does not match
                        // and leaves the pool's default mode.
                        if (("Blocking").Equals(_blockMode)){
                            _connectionPool.BlockMode = BlockMode.Blocking;
                        }
                        else if (("NonBlocking").Equals(_blockMode)){
                            _connectionPool.BlockMode = BlockMode.NonBlocking;
                        }
                    }
                    return _connectionPool;
                }
            }
        }

        public override string ConnectionString {
            get { return _connectionString; }
            set { _connectionString = value; }
		}
		
        public override long TimeoutInterval {
            get {return _timeoutInterval; }
            set { _timeoutInterval = value; }
        }

        public override string Dialect {
            get {return _dialect;}
            set { _dialect = value; }
        }

        public override NHibernate.ISessionFactory SessionFactory {
            get {
                return _sessionFactory;
            }
            set {
                _sessionFactory = value;
            }
        }

        public override bool EnableSecurityCredentials {
            get { 
                return _enableSecurityCredentials; 
            }
            set { 
                _enableSecurityCredentials = value; 
            }
        }
		#endregion

        #region private
        /// <summary>
        /// The increment is not atomic, but it is only read inside OpenSession while
        /// _sessionsManagementLock is held. The first session gets 1, the next 2, and so on.
        /// </summary>
        private ulong _sessionNumber = 0;
        private ulong NextSessionNumber {
            get { return ++_sessionNumber; }
        }

        /// <summary>
        /// Counts wrappers whose InUse flag is false, locking SyncRoot so a concurrent Add or
        /// Remove cannot break the enumeration.
        /// </summary>
        public int UnusedDBSessionsCount {
            get { 
                int i = 0;
                lock (_sessionWrappers.SyncRoot) {
                    foreach( DBSession session in _sessionWrappers) {
                        if( !session.InUse ) {
                            i++;
                        }
                    }
                }
                return i;
            }
        }
        #endregion

		#region private methods
		/// <summary>
		/// Returns null when no ISession is stored under the wrapper's key, as the Hashtable
		/// indexer does for a missing key. This is the case once CloseSession has removed the entry
		/// and cleared the key.
		/// </summary>
		internal override ISession GetSession(DBSession s) {
		    ISession session;
            lock (_sessionsManagementLock) {
                session = (ISession)_sessions[s.SessionKey];
            }
            return session;
        }
        #endregion

        /// <summary>
        ///     OpenSession
        /// </summary>               
		#region public methods
        internal override DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, ConnectionType connectionType, DBSession parent, string connectionString) {
			// Three paths: a child reuses its parent's ISession context and takes no connection; a
			// one-time session with its own connection string gets a connection for that string;
			// every other session gets one from the default pool.
			if (Log.IsDebugLoggingEnabled) {
				Log.Debug("Opening new DBSession: OneTimeUse = {0}", oneTimeUse);
			}
			DBSession dbSession;
			ISession session = null;
			DBConnection connection = null;

            //we get a connection before locking the session pool so as not to hold the lock and bottleneck resources.
            if (parent == null) {
                // For example, oneTimeUse true with a connection string calls
                // Pool.Get(connectionString), while oneTimeUse true with a null string falls back
                // to Pool.Get().
                if (oneTimeUse && connectionString != null) {
                    connection = this.Pool.Get(connectionString);
                } else {
                    connection = this.Pool.Get();
                }
            }

		    // The lock covers interceptor creation, opening the ISession, the credential procedure
		    // and registration, so concurrent opens run these steps one at a time.
		    lock( _sessionsManagementLock ) {
                try {
                    if (Log.IsDebugLoggingEnabled) {
                        Log.Debug("Creating new DBSession : OneTimeUse = {0}", oneTimeUse);

                    }

                    // A fresh interceptor instance per session. A bad type name throws
                    // ConfigurationException, which the catch below turns into OpenSessionError
                    // after returning the connection.
                    NHibernate.IInterceptor interceptor = this.GetInterceptorInstance();

                    if (parent != null) {
		                // The child ISession is derived from the parent's and copies its flush
		                // mode. The interceptor instance is not passed to it, though it still gets
		                // the wrapper reference further down.
		                ISession parentSession = GetSession(parent);
		                session = parentSession.GetSession(NHibernate.EntityMode.Poco);
			            session.FlushMode = parentSession.FlushMode; 
                    }
                    else {

                        //Form new ISession object
                        IDbConnection rawConnection = Pool.GetConnection(connection);

                        // The security context is set only for connected, reusable sessions when
                        // security is enabled and Type is not Session. It is needed when the
                        // always flag is on, when the credentials are ComponentCredentials, or
                        // when the connection has no credential class name recorded. Null
                        // credentials make SetCredential throw, which ends in OpenSessionError.
                        if (EnableSecurityCredentials && !DBConnectionType.Session.Equals(Type) && (connectionType == ConnectionType.Connected) && !oneTimeUse) {
                            if (_alwaysSetSecurityContext || credentials is ComponentCredentials || connection.CredentialsClassName == null) {
                                SetCredential(rawConnection, null, credentials, 0, 0);
                            }
                        }
                        if (interceptor == null) {
                            // The raw connection must derive from DbConnection; otherwise the cast
                            // throws and the catch wraps it as OpenSessionError.
                            session = _sessionFactory.OpenSession((System.Data.Common.DbConnection)rawConnection);
                        }
                        else {
                            session = _sessionFactory.OpenSession((System.Data.Common.DbConnection)rawConnection, interceptor);//interceptor instance MUST BE IProviderInterceptor
                        }
                        // With FlushMode.Commit NHibernate writes pending changes when a
                        // transaction commits; CloseSession and Flush still flush explicitly.
                        session.FlushMode = NHibernate.FlushMode.Commit;//Flushing of data to the database on transaction commit.
                       
                        // A disconnected session gives its connection back at once. Nulling the
                        // local keeps the catch from returning it a second time and leaves the
                        // wrapper's DBConnection null until Connect takes a new one.
                        if (connectionType == ConnectionType.Disconnected) {
                            session.Disconnect();
                            Pool.Return(connection);
                            connection = null;
                        }
                        else if( EnableSecurityCredentials && !DBConnectionType.Session.Equals(Type) && !oneTimeUse) {
                            if( _alwaysSetSecurityContext || credentials is ComponentCredentials || connection.CredentialsClassName == null ) {
					            SetCredential(rawConnection, null, credentials, 0, 0);
                            }
                        }

                    }

		            // include session ID on key to avoid possible clashes with cached messages
		            string sessionKey = NextSessionNumber + "-" + session.GetHashCode();
		            // Keys look like "7-43942917", sequence number then hash code. Hashtable.Add
		            // throws on a duplicate key, and the sequence number keeps keys distinct
		            // within this pool.
		            _sessions.Add(sessionKey, session);
		            // The command timeout for non-provider commands comes from the general
		            // configuration for every session, child or not.
		            dbSession = new DBSession(parent, sessionKey) { NonProviderCommandTimeout = GeneralConfigurationInfo.DefaultCommandTimeout };

		            // Child wrappers get none of these flags, connection or credentials; their
		            // work goes through the parent's connection.
		            if (parent == null) {
                        //Set flags on main sessions only.
                        dbSession.InUse = true;
			            dbSession.Type = this.Type;
			            dbSession.IsOpen = true;
			            dbSession.DBConnection = connection;
			            dbSession.OneTimeUse = oneTimeUse;
			            dbSession.TimeoutInterval = this._timeoutInterval;
			            dbSession.Credentials = credentials;
			            dbSession.IsConnected = (connectionType == ConnectionType.Connected);
                    }

                    // The cast cannot fail here, because GetInterceptorInstance rejects any type
                    // that is not an IProviderInterceptor.
                    if( interceptor != null ) {
                        ((IProviderInterceptor)interceptor).DBSession = dbSession;
                    }

		            // The wrapper is listed only after every earlier step has succeeded.
		            _sessionWrappers.Add(dbSession);
		            Log.Debug("Opened DBSession: {0} {1}", dbSession.GetHashCode(), ((parent != null) ? ", PARENT: " + parent.GetHashCode() : ""));
                }
                catch (Exception e) {
                    // Release database connection.
                    if (connection != null)
                    {
                        // On any failure the connection, if still held, goes back to the pool and
                        // the ISession is closed before the error is wrapped as OpenSessionError.
                        Pool.Return(connection);
                    }
                    if (session != null)
                    {
                        session.Close();
                    }
			        Log.Error(e); // No need to add additional data to the message of the exception.
			        throw new DataAccessException(e, DataAccessErrorCode.OpenSessionError);
		        }
            }
    		
		    // Set on every path that leaves the lock without throwing.
		    return dbSession;
        }

        /// <summary>
        ///     Close the session.
        /// </summary>                                                           
        internal override void CloseSession(DBSession session, bool performFlush) {
            // Drop-credential failures other than DropCredentialError are held here and thrown
            // only after the connection has been returned and the wrapper removed.
            Exception dropCredentialsException = null;
            // A null or already closed session is ignored, so calling CloseSession twice does
            // nothing the second time.
            if (session == null || !session.IsOpen) {
                Log.Debug("Attempt to Close a null DBSession or DBSession is already closed");
                return;
            }

            try {
                lock( _sessionsManagementLock ) {

                    // Flushing needs a connection, so a disconnected session is reconnected first,
                    // which takes a pool connection and may set credentials; without a flush it
                    // stays disconnected.
                    if (!session.IsConnected && performFlush)
                    {
                        Connect(session);
                    }
                    ISession s = (ISession)_sessions[session.SessionKey];
				    if (Log.IsDebugLoggingEnabled) {
					    Log.Debug("Closing DBSession: {0}", session.GetHashCode());
				    }
				    if (performFlush) {
					    s.Flush();
				    }
                    
				    // For a primary session each child is flushed if asked, disposed and removed
				    // from both collections before the parent ISession is closed. A child closed
				    // on its own is only unregistered below; its ISession is not closed in this
				    // branch.
				    if (!session.IsChild) {
					    Log.Debug("Closing nHibernate session: {0}", session.GetHashCode());
					    session.ChildSessions.ForEach((DBSession childSession) => {
						    Log.Debug(" - child session: {0}", childSession.GetHashCode());
						    ISession childISession = GetSession(childSession);
						    if (childISession != null) {
							    if (performFlush) {
								    childISession.Flush();
							    }
							    childISession.Dispose();
						    }
						    _sessions.Remove(childSession.SessionKey);
						    _sessionWrappers.Remove(childSession);
					    });
					    s.Close();
					    s.Dispose();
				    }

				    // Clearing the key makes later lookups by the old key find nothing, and IsOpen
				    // false makes further Connect, Disconnect, Flush and Close calls return early.
				    _sessions.Remove(session.SessionKey);
                    session.SessionKey = String.Empty;
                    session.IsOpen = false;
                    session.IsConnected = false;

				    // Only a primary session owns a connection: a one-time connection is closed
				    // outright, while any other has its security context dropped before going back
				    // to the pool.
				    if (session.DBConnection != null && !session.IsChild) {
                        IDbConnection rawConnection = Pool.GetConnection(session.DBConnection);
					    // unplug security context since closed connections could be checked back in if closing the session succeeds
                        if( session.OneTimeUse ) {
						    Pool.CloseConnection(session.DBConnection);
					    }
                        else {
                            if (EnableSecurityCredentials && !DBConnectionType.Session.Equals(Type) && !session.OneTimeUse) {
                                if( _alwaysSetSecurityContext || session.Credentials is ComponentCredentials ) {
                                    try {
							            DropCredential(rawConnection, session.CurrentTransaction);
                                    } catch( DataAccessException dae ) {
                                        // DropCredential reports failures of its command as
                                        // DropCredentialError, and these are only logged, so
                                        // closing continues and the connection is still returned.
                                        if ( dae.ErrorCode == DataAccessErrorCode.DropCredentialError ) {
                                            Log.Error(dae);
                                        }
                                        else {
                                            dropCredentialsException = dae;
                                        }
                                    }
                                    catch( Exception e ) {
                                        dropCredentialsException = e;
                                    }

                                    // defeat session reuse in DBSessionPool
                                    session.DBConnection.CredentialsClassName = null;
                                }
                            }
                            Log.Debug("Returning database connection to pool");
						    // The connection is returned even when dropping the context failed.
						    // With CredentialsClassName cleared, the next Connect that tests the
						    // name sets credentials again.
						    Pool.Return(session.DBConnection);
                        }
					}
				    // The wrapper leaves the list last, so Status keeps counting it until the
				    // close has gone through; if an earlier step throws, it stays listed.
				    _sessionWrappers.Remove(session);
                }
		    }
		    catch( NHibernate.StaleObjectStateException soe ) {
                // A version conflict found while flushing becomes StaleObjectException; the lock
                // has already been released by the time it propagates.
                throw new StaleObjectException(soe, DataAccessErrorCode.StaleObjectError );
            }
			// Catch Security Exceptions
		    catch( Exception f ) {
				// Security exception handling
				if( f.InnerException != null ) {					
					// The inner exception is classified as an insert, update or delete security
					// failure and rethrown as the matching type; anything else becomes
					// ProviderException with CloseSessionError.
					SecurityExceptionType et = SecurityExceptionHelper.Instance().GetExceptionType(f.InnerException);
					if( SecurityExceptionType.Insert.Equals(et) ) {
						throw new CreateSecurityException(f, DataAccessErrorCode.CreateSecurityError);
					}
					else if( SecurityExceptionType.Update.Equals(et) ) {
						throw new UpdateSecurityException(f, DataAccessErrorCode.UpdateSecurityError);
					}
					else if( SecurityExceptionType.Delete.Equals(et) ) {
						throw new DeleteSecurityException(f, DataAccessErrorCode.DeleteSecurityError);
					}
				}
                throw new ProviderException(f, DataAccessErrorCode.CloseSessionError);
            }
            // Reached only when the try block completed, so the connection is already back in the
            // pool when the held error is thrown.
            if (dropCredentialsException != null) {
                Log.Error(dropCredentialsException);
                throw dropCredentialsException;
            }
        }	

		/*==================================================================*/
		/*   Session Management                                             */
		/*==================================================================*/
        internal override void Connect(DBSession session) {
            // An unopened session is ignored and an already connected one is left as it is, so
            // repeated Connect calls are harmless.
            lock( _sessionsManagementLock ) {
                if (!session.IsOpen) {
                    Log.Debug("Attempt to Connect a DBSession that is not Open");
                    return;
                }
                DBConnection connection = null;
                try {
                    // Make sure not connected already
                    if (!session.IsConnected) {

                        // Connecting a child means using the persistence manager connection
                        if( session.IsChild ) {
                            // A child reconnects through its own ISession without taking a pool
                            // connection.
                            ISession s = GetSession(session);
                            s.Reconnect();
                        }

                        // Connecting a primary session means using a connection from the pool
                        else {
                            if (Log.IsDebugLoggingEnabled) {
                                Log.Debug("Connecting: {0}", session);
                            }

                            // Unlike OpenSession, the connection is taken while
                            // _sessionsManagementLock is held, so other session operations wait
                            // for Pool.Get.
                            connection = Pool.Get();
                            session.DBConnection = connection;
                            ISession s = GetSession(session);
                            s.Reconnect( (System.Data.Common.DbConnection)Pool.GetConnection( connection ) );

                            if (EnableSecurityCredentials && !DBConnectionType.Session.Equals(Type)) {
                                // ForceSetCredentials also forces the procedure and is cleared in
                                // the finally whether or not it succeeds. SetCredential(session)
                                // skips one-time and Session-typed sessions, yet the credential
                                // class name is still recorded for them.
                                if( _alwaysSetSecurityContext || session.Credentials is ComponentCredentials || connection.CredentialsClassName == null || session.ForceSetCredentials ) {
                                    try {
                                        SetCredential(session);
                                        connection.CredentialsClassName = session.Credentials.GetType().Name;
                                    }
                                    finally {
                                        session.ForceSetCredentials = false;
                                    }
                                }
                            }

                        }

                        // When enabled, a select of a string literal carrying the pool type,
                        // session key and caller stack runs on the session's connection so it
                        // appears in database traces. Single quotes are stripped because the text
                        // sits inside a quoted literal, and any failure is ignored.
                        if( GeneralConfigurationInfo.EmitConnectionDebuggingInfo ) {
                            try {
                                string stackTrace = ErrorUtility.GetCallerStackTrace(10).Replace("'", "");
                                string sql = string.Format( "select 'ConnectDBSession: Type={0}, SessionId={1}, {2}'", _type, session.SessionKey, stackTrace );
                                using (IDbCommand command = Pool.GetConnection(session.DBConnection).CreateCommand()) {
                                    command.CommandText = sql;
                                    command.ExecuteScalar();
                                }
                            }
                            catch( Exception ) {
                                // NOOP
                            }
                        }

                        // Set Connected session state
                        session.IsConnected = true;
                    }
                }
                catch (Exception e) {
                    // Failures on the child path and failures before a connection was taken are
                    // logged and rethrown with nothing to release.
                    Log.Error(e);
                    if (connection != null)
                    {
                        // The session lets go of the connection before it goes back, so a later
                        // Connect or CloseSession never uses or returns it a second time.
                        ISession s = GetSession(session);
                        if (s != null && s.IsConnected) {
                            s.Disconnect();
                        }
                        session.DBConnection = null;
                        Pool.Return(connection);
                    }
                    // The bare throw rethrows the original exception with its stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Children share their parent's connection, so disconnecting one does nothing and leaves
        /// its IsConnected flag unchanged.
        /// </summary>
        internal override void Disconnect( DBSession session ) {
            if( session.IsChild ) {
                return;
            }

            lock( _sessionsManagementLock ) {
                if (!session.IsOpen) {
                    Log.Debug("Attempt to Disconnect a DBSession that is not Open");
                    return;
                }
                if (Log.IsDebugLoggingEnabled)
			    {
  		            Log.Debug("Disconnecting: {0}", session);
			    }

                Exception dropSecCred = null;
                // Order: detach the ISession, mark the wrapper disconnected, drop the security
                // context, emit debug info, then return the connection.
                if( session.IsConnected ) {
                    ISession s = GetSession(session);
                    s.Disconnect();
                    session.IsConnected = false;
                    if (EnableSecurityCredentials && !DBConnectionType.Session.Equals(Type)) {
                        if( _alwaysSetSecurityContext || session.Credentials is ComponentCredentials ) {
				            // The raw connection is still reachable through the wrapper after the
				            // ISession has let go of it, so the context is dropped on the same
				            // connection before it goes back.
				            IDbConnection connection = Pool.GetConnection(session.DBConnection);
				            try {
					            DropCredential(connection, session.CurrentTransaction);
				            }
                            catch( DataAccessException dae ) {
                                if ( dae.ErrorCode == DataAccessErrorCode.DropCredentialError ) {
                                    Log.Error(dae);
                                }
                                else {
                                    dropSecCred = dae;
                                }
                            }
				            catch( Exception e ) {
                                dropSecCred = e;
				            }

                            // defeat session reuse in DBSessionPool
                            session.DBConnection.CredentialsClassName = null;
                        }
                    }

                    // The warning text is added when the caller stack does not pass through
                    // DBSession.Dispose(), flagging disconnects made some other way.
                    if( GeneralConfigurationInfo.EmitConnectionDebuggingInfo ) {
                        try {
                            string stackTrace = ErrorUtility.GetCallerStackTrace(10).Replace( "'", "");
                            string did = "";
                            if( stackTrace.Contains( "DBSession.Dispose()" ) == false ) {
                                did = "WARNING: Not disconnected through dispose!";
                            }
                            string sql = string.Format( "select 'DisconnectDBSession: Type={0}, SessionId={1}, {2} {3}'", _type, session.SessionKey, did, stackTrace );
                            using (IDbCommand command = Pool.GetConnection(session.DBConnection).CreateCommand()) {
                                command.CommandText = sql;
                                command.ExecuteScalar();
                            }
                        }
                        catch( Exception ) {
                            // NOOP
                        }
                    }

				    // Returned even when dropping the context failed; the held error is thrown
				    // only after the wrapper's connection has been cleared.
				    Pool.Return(session.DBConnection);
                    session.DBConnection = null;

                    if( dropSecCred != null ) {
                        Log.Error( dropSecCred );
                        throw dropSecCred;
                    }
                }
            }
        }

        /// <summary>
        /// Runs without _sessionsManagementLock and flushes only this session, not its children.
        /// </summary>
        internal override void Flush(DBSession session) {
            if (!session.IsOpen) {
                Log.Debug("Attempt to Flush a DBSession that is not Open");
                return;
            }
		    if (Log.IsDebugLoggingEnabled) {
			    Log.Debug("Flushing: {0}", session);
		    }
            try {
                // Flush this session only
                ISession s = GetSession(session);
                IDbConnection connection = GetConnection(session.DBConnection.Connection);
                if( s != null ) {
                    s.Flush();
                }
            }
            // Cascade Concurrency Violations
            catch( NHibernate.StaleObjectStateException soe ) {
                throw new StaleObjectException( soe );
            }
            catch( Exception e ) {
				// Security exception handling
				if( e.InnerException != null ) {					
					// Same classification as in CloseSession, but anything unclassified falls back
					// to FlushSessionError.
					SecurityExceptionType et = SecurityExceptionHelper.Instance().GetExceptionType(e.InnerException);
					if( SecurityExceptionType.Insert.Equals(et) ) {
						throw new CreateSecurityException(e, DataAccessErrorCode.CreateSecurityError);
					}
					else if( SecurityExceptionType.Update.Equals(et) ) {
						throw new UpdateSecurityException(e, DataAccessErrorCode.UpdateSecurityError);
					}
					else if( SecurityExceptionType.Delete.Equals(et) ) {
						throw new DeleteSecurityException(e, DataAccessErrorCode.DeleteSecurityError);
					}
				}
                throw new ProviderException(e, DataAccessErrorCode.FlushSessionError);
            }
        }
		/// <summary>
		/// Returns false for a null or closed session. If the key lookup finds no ISession, the
		/// call on null throws, and that error is wrapped with InvalidSessionError like any other.
		/// </summary>
		internal override bool IsDirty(DBSession session){
			bool dirty = false;
			if (session == null ||!session.IsOpen) {
            if (Log.IsDebugLoggingEnabled) {
                Log.Debug("Attempt to call IsDirty() with null DBSession or DBSession instance that is not open");
            }
            return false;
			}
			try
			{
				ISession s = GetSession(session);
				dirty = s.IsDirty();
			}
			catch( Exception e ) {
                throw new ProviderException(e, DataAccessErrorCode.InvalidSessionError);
			}
			return dirty;
		}
		/// <summary>
		/// Asks the ISession whether the object is associated with it; same guard and error
		/// wrapping as IsDirty.
		/// </summary>
		internal override bool DoesSessionContain( DBSession session, Object o){
			bool dirty = false;
			if (session == null ||!session.IsOpen) {
				if (Log.IsDebugLoggingEnabled)
				{
					Log.Debug("Attempt to call IsDirty() with null DBSession or DBSession instance that is not open");
				}
				return false;
			}
			try {
				ISession s = GetSession(session);
				dirty = s.Contains(o);
			}
			catch( Exception e ) {
                throw new ProviderException(e, DataAccessErrorCode.InvalidSessionError);
			}
			return dirty;
		}

        /// <summary>
        /// True only when both the wrapper is flagged open and its ISession is present and open;
        /// reads the synchronized Hashtable without the management lock.
        /// </summary>
        internal override bool IsSessionOpen(DBSession s) {
            bool isOpen = false;
            try {
                // This is a request to open a DBSession that already exists
                if( s != null && s.IsOpen ) {
                    // If it's in the sessions collection
                    ISession session = _sessions[s.SessionKey] as ISession;
                    isOpen = ( session != null && session.IsOpen );
                }
            }
            catch( Exception e ) {
                throw new InvalidSessionException( e, DataAccessErrorCode.InvalidSessionError );
            }
            return isOpen;
        }

        /// <summary>
        /// ContainsKey rules out unknown keys without scanning the list; a null key makes the
        /// Hashtable throw ArgumentNullException.
        /// </summary>
        public override DBSession GetSession(string key) {
            if (_sessions.ContainsKey(key) == false)
                return null;
            // The list is read under its own lock, which its Add and Remove also take.
            lock (_sessionWrappers.SyncRoot) {
                foreach (DBSession session in _sessionWrappers) {
                    if (session.SessionKey == key)
                        return session;
                }
            }
            return null;
        }
        
        /// <summary>
        /// The total and the unused count are read one after the other, so they need not come from
        /// the same moment.
        /// </summary>
        public override DBSessionPoolStatus Status() {
            return new DBSessionPoolStatus(this.Type, this._sessionWrappers.Count, this.UnusedDBSessionsCount);
        }
        #endregion

        #region SetCredential methods
		/*==================================================================*/
		/*   SecurityManager                                                */
		/*==================================================================*/
        internal override void SetCredential(DBSession session) {
			// Does nothing for Session-typed or one-time sessions. Otherwise it runs the procedure
			// on the session's raw connection and then copies the activity ids onto the connection
			// wrapper, which happens only if the procedure succeeded.
			if (Log.IsDebugLoggingEnabled) {
				Log.Debug("SetCredential: {0} on: {1}", session.Credentials, session);
			}

			// unsupported for non-sql
			if( !DBConnectionType.Session.Equals(session.Type) && !session.OneTimeUse ) {
                ISession s = GetSession(session);
                this.SetCredential(this.GetConnection(session.DBConnection.Connection), session.CurrentTransaction, session.Credentials, session.ActivityId, session.ActivityTransactionId);
                session.DBConnection.ActivityId = session.ActivityId;
                session.DBConnection.ActivityTransactionId = session.ActivityTransactionId;
            }
		}

        /// <summary>
        /// Null credentials are rejected before any command is built, outside the catch, so they
        /// surface as SecurityCredentialsException and not as SetCredentialError.
        /// </summary>
        internal override void SetCredential(IDbConnection connection, DBTransaction transaction, SecurityCredentials credentials, int activityId, int activityTransactionId) {
			if (credentials == null) {
                throw new SecurityCredentialsException(DataAccessErrorCode.NullSecurityCredentialsError); 
            }
			if (Log.IsDebugLoggingEnabled) {
				Log.Debug("SetCredential on: {0}", connection);
			}

			IDataReader rd = null;
			try {
                using (IDbCommand command = connection.CreateCommand()) {

				    // enlist transaction with command
                    if (transaction != null) {
                        if (Log.IsDebugLoggingEnabled) {
                            Log.Debug("Enlisting Transaction for SetCredential command");
                        }
                        // Enlisting ties the procedure call to the session's open NHibernate
                        // transaction on the same connection.
                        NHibernate.ITransaction tx = TransactionManager.Instance(SessionManager.Instance()).GetTransaction(transaction);
                        tx.Enlist((System.Data.Common.DbCommand)command);
                    }

                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = DatabaseDialectHelper.NormalizeStoredProcedureOrFunctionName(DataAccessConstants.SetSecurityContextStoredProcedure);
                    command.Parameters.Clear();

                    // set input parameter 
                    IDbDataParameter p = command.CreateParameter();
                    p.ParameterName = DatabaseDialectHelper.NormalizeStoredProcedureParameter(DataAccessConstants.CredentialKeyParameterName);
                    p.Direction = ParameterDirection.Input;
                    p.Value = credentials.Token;
                    command.Parameters.Add(p);

                    IDbDataParameter p1 = command.CreateParameter();
                    // Sent as InputOutput, but the value it returns is not read back here.
                    p1.ParameterName = DatabaseDialectHelper.NormalizeStoredProcedureParameter("DbChangeLogTransactionId");
                    p1.Direction = ParameterDirection.InputOutput;
                    p1.Value = activityTransactionId;
                    command.Parameters.Add(p1);

                    IDbDataParameter p2 = command.CreateParameter();
                    p2.ParameterName = DatabaseDialectHelper.NormalizeStoredProcedureParameter("ActivitySystemResourceId");
                    p2.Direction = ParameterDirection.Input;
                    p2.Value = activityId;
                    command.Parameters.Add(p2);

                    // Execute the command.
                    rd = command.ExecuteReader();
                }          
			}
			catch( Exception e ) {
                Log.Error(ErrorUtility.GetExceptionReport(e));
                throw new DataAccessException(e, DataAccessErrorCode.SetCredentialError );
            }
			finally {
				if( rd != null ) {
					rd.Close();
					rd.Dispose();
				}
			}
		}
		/// <summary>
		/// Takes no parameters. Every failure inside the try is wrapped as DropCredentialError,
		/// which CloseSession and Disconnect log without rethrowing.
		/// </summary>
		internal override void DropCredential(IDbConnection connection, DBTransaction transaction) {
			if (Log.IsDebugLoggingEnabled) {
				Log.Debug("DropCredential for {0}", connection);
			}
			IDataReader rd = null;
			try {
                using (IDbCommand command = connection.CreateCommand()) {

                    // enlist transaction with command
                    if (transaction != null) {
                        if (Log.IsDebugLoggingEnabled) {
                            Log.Debug("Enlisting Transaction for DropCredential command");
                        }
                        NHibernate.ITransaction tx = TransactionManager.Instance(SessionManager.Instance()).GetTransaction(transaction);
                        tx.Enlist((System.Data.Common.DbCommand)command);
                    }
                    string storedProc = DatabaseDialectHelper.NormalizeStoredProcedureOrFunctionName(DataAccessConstants.DropSecurityContextStoredProcedure);

                    command.CommandText = storedProc;
                    command.CommandType = CommandType.StoredProcedure;

                    rd = command.ExecuteReader();
                }
 			}
			catch( Exception ex ) {
                throw new DataAccessException(ex, DataAccessErrorCode.DropCredentialError );
            }
			finally {
				if( rd != null ) {
					rd.Close();
					rd.Dispose();
				}
			}
		}
		#endregion

        #region Connection management
        /*==================================================================*/
        /* Connection Management                                            */
        /*==================================================================*/
        internal override int CreateNewConnection() {
            // Each of these delegates to Pool, so calling one also builds the connection pool if
            // it does not exist yet.
            return Pool.CreateNewConnection();
        }
        internal override IDbConnection GetConnection(int connectionId) {
            return Pool.GetConnection(connectionId);
        }
        internal override DBConnection GetConnection() {
            return Pool.Get();
        }
        internal override void ReturnConnection(DBConnection connection) {
            Pool.Return(connection);
        }
        internal override void CloseConnection(int connectionId) {
            Pool.CloseConnection(connectionId);
        }
		#endregion

        #region Utility methods
        /// <summary>
        /// Type.GetType needs an assembly-qualified name unless the type lives in the calling
        /// assembly or the core library. Activator needs a public parameterless constructor, and
        /// the cast throws if the type is not an IInterceptor.
        /// </summary>
        private NHibernate.IInterceptor GetInterceptorInstance() {
            NHibernate.IInterceptor instance = null;

            if (!(String.IsNullOrEmpty(_interceptorClass))) {
                System.Type t = System.Type.GetType(_interceptorClass);
                if (t == null) {
                    throw new ConfigurationException(ConfigurationErrorCode.ConfigurationBoostrapError, "Cannot load type: " + _interceptorClass );
                }
                instance = (NHibernate.IInterceptor)Activator.CreateInstance(t);
                if (!(instance is IProviderInterceptor)) {
                    throw new ConfigurationException(ConfigurationErrorCode.ConfigurationBoostrapError, "Interceptor is not IProviderInterceptor: " + _interceptorClass);
                }
            }
            return instance;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes only the connection pool, and only if it was built; open sessions are not
        /// closed. A second call does nothing because of the disposed flag.
        /// </summary>
        public void Dispose() {

            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposeManagedResources) {

            if( !this.disposed ) {

                if( disposeManagedResources ) {
                    if( this._connectionPool != null) {
                        this._connectionPool.Dispose();
                    }
                }
                this.disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// The label text differs from the class name; type, connection string and dialect follow
        /// it, joined by colons.
        /// </summary>
        public override String ToString() {
            return "SingletonDBSessionPool: "+Type+":"+ConnectionString+":"+Dialect;
        }
    }
    #endregion
}
