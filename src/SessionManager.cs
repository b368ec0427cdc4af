/*
 * Holds the process-wide NHibernate session factory and a table of DBSessionPool objects keyed by
 * DBConnectionType, and forwards DBSession operations to the pool registered for the session's
 * Type. Setup runs in order: SetConfiguration, then BuildSessionFactory, then AddDBSessionPool for
 * each connection type, because each pool is handed the factory that exists when it is added.
 * Callers reach the single instance through Instance(), while the factory is static and so built
 * once for the process. Class mappings looked up by name are cached after the first hit, and
 * Dispose disposes the registered pools.
 */
namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl {
    using System;
    using System.Collections;
    using System.Data;
    using System.Diagnostics;

    using NHibernate;
    using NHibernate.Cfg;
    using NHibernate.Engine;
    using NHibernate.Mapping;

    using TrackIt.Framework.ErrorHandling;
    using TrackIt.Utility.Common;
    using TrackIt.Utility.Common.Logging;

    using SecurityCredentials = TrackIt.Core.Credential.SecurityCredentials;

    public class SessionManager : IDisposable {
        private bool disposed;

        /// <summary>
        /// Static, so it outlives the instance and is built only once; later SetConfiguration calls
        /// do not rebuild it. Both EvictFromProviderCache overloads dereference it, so
        /// BuildSessionFactory must have run before them.
        /// </summary>
        private static ISessionFactory _sessionFactory = null;
        private static SessionManager _instance = null;
        
        private Configuration _configuration;

        // synchronized hashtables for persistent class mappings cache 
        private Hashtable _persistentClasses = Hashtable.Synchronized(new Hashtable());

        // synchronized hashtable for session pool by type
        private Hashtable _dbSessionPools = Hashtable.Synchronized(new Hashtable());
        private object _dbSessionPoolsManagementLock = new object();
        private static object _instanceLock = new object();
        private static object _sessionFactoryLock = new object();

        private SessionManager() {
        }

        public static SessionManager Instance() {
            // Double-checked, so the lock is taken only while the instance is still missing; the
            // inner check stops two racing threads from each creating one.
            if (_instance == null) {
                lock (_instanceLock) {
                    if (_instance == null) {
                        _instance = new SessionManager();
                    }
                }
            }
            return _instance;
        }

        public Configuration Configuration {
            get {
                return _configuration;
            }
        }

        public void SetConfiguration(Configuration cfg) {
            _configuration = cfg;
        }

        public void BuildSessionFactory() {
            if (_sessionFactory == null) {
                lock (_sessionFactoryLock) {
                    if (_sessionFactory == null) {
                        // Uses whatever configuration SetConfiguration stored; if this is called
                        // before it, _configuration is null and this line throws
                        // NullReferenceException.
                        _sessionFactory = _configuration.BuildSessionFactory();
                    }
                }
            }
        }

        public bool IsSessionFactoryBuilt {
            get { 
                return _sessionFactory != null;
            }
        }

        internal void AddDBSessionPool(DBSessionPool pool) {
            lock (_dbSessionPoolsManagementLock) {
                NHibernateConfiguration nhibernateConfiguration = ConfigurationManager.NHibernate;

                // The pool gets the dialect from the NHibernate configuration and the factory as
                // it stands now; a pool added before BuildSessionFactory gets a null factory and
                // keeps it.
                pool.Dialect = nhibernateConfiguration.Dialect;
                pool.SessionFactory = _sessionFactory;

                if (Log.IsDebugLoggingEnabled) {
                    Log.Debug("Adding DBSessionPool: " + pool);
                }
                // Registering a second pool for the same Type replaces the first in the table, so
                // the earlier pool is no longer reached by Dispose.
                if (_dbSessionPools.ContainsKey(pool.Type)) {
                    _dbSessionPools[pool.Type] = pool;
                } else {
                    _dbSessionPools.Add(pool.Type, pool);
                }
            }
        }

        internal DBSessionPool GetPool(DBConnectionType type) {
            DBSessionPool pool;

            // Reads under the same lock as AddDBSessionPool, so a lookup never interleaves with a
            // replacement. A type with no pool yields null from the Hashtable indexer, so the
            // forwarding methods below need a pool registered for the type beforehand.
            lock (_dbSessionPoolsManagementLock) {
                pool = (DBSessionPool)_dbSessionPools[type];
            }

            return pool;
        }

        public DBSession OpenSession(SecurityCredentials credentials, bool oneTimeUse, DBConnectionType type, ConnectionType connectionType, DBSession parent, string connectionString) {
            DBSessionPool pool = GetPool(type);
            DBSession s = pool.OpenSession(credentials, oneTimeUse, connectionType, parent, connectionString);
            return s;
        }

        public void CloseSession(DBSession s, bool performFlush) {
            // Closing a null session is a no-op, so callers can close without checking first.
            if (s == null) {
                return;
            }

            DBSessionPool pool = GetPool(s.Type);
            pool.CloseSession(s, performFlush);
        }

        public void Connect(DBSession s) {
            DBSessionPool pool = GetPool(s.Type);
            pool.Connect(s);
        }

        public void Disconnect(DBSession s) {
            // The disconnect still goes ahead when a transaction is open; the condition is only
            // logged together with the caller's stack.
            if (s.CurrentTransaction != null) {
                Log.Error("Disconnecting a DBSession while transaction is in progress. Details: {0}", ErrorUtility.GetCallerStackTrace(10));
            }
            DBSessionPool pool = GetPool(s.Type);
            pool.Disconnect(s);
        }

        public void Flush(DBSession s) {
            DBSessionPool pool = GetPool(s.Type);
            pool.Flush(s);
        }

        public bool IsDirty(DBSession s) {
            DBSessionPool pool = GetPool(s.Type);
            return pool.IsDirty(s);
        }

        public bool DoesSessionContain(DBSession s, object o) {
            DBSessionPool pool = GetPool(s.Type);
            return pool.DoesSessionContain(s, o);
        }

        public ISession GetSession(DBSession s) {
            // Unlike IsSessionOpen, a null session is an error here and is reported as
            // InvalidSessionException rather than a NullReferenceException.
            if (s == null) {
                throw new InvalidSessionException(DataAccessErrorCode.NullSessionError);
            }
            DBSessionPool pool = GetPool(s.Type);
            return pool.GetSession(s);
        }

        public ObjectState GetSessionState(DBSession s) {
            DBSessionPool pool = GetPool(s.Type);
            // Wraps the pool's NHibernate ISession in a new ObjectState on each call.
            return new ObjectState(pool.GetSession(s));
        }

        public bool IsSessionOpen(DBSession s) {
            if (s == null) {
                return false;
            }
            DBSessionPool pool = GetPool(s.Type);
            return pool.IsSessionOpen(s);
        }

        /// <summary>
        /// Gets the mapping for this class from the configuration
        /// </summary>
        /// <param name="className">Name of the class to retrieve the mapping for</param>
        /// <returns>A cached copy of the class mapping</returns>
        public PersistentClass GetMappedClass(string className) {
            PersistentClass pclass = null;

            // Only hits are cached, so a name with no mapping is scanned again on every call and
            // returns null.
            pclass = (PersistentClass)_persistentClasses[className];
            if (pclass == null) {
                // find the class mapping
                foreach (PersistentClass c in _configuration.ClassMappings) {
                    // Compares the full type name ordinally and case-sensitively, so a name such
                    // as MyApp.Order must equal MappedClass.FullName exactly.
                    if (c.MappedClass.FullName.Equals(className)) {
                        pclass = c;
                        // Two threads missing at once both store the same mapping; the second
                        // replaces the first instead of failing on the duplicate key.
                        _persistentClasses[className] = c;
                        break;
                    }
                }
            }

            return pclass;
        }

        internal void EvictFromProviderCache(Type type) {
            if (Log.IsInfoLoggingEnabled) {
                Log.Info("Evicting all instances from 2nd-level cache: " + type.ToString());
            }
            _sessionFactory.Evict(type);
        }

        internal void EvictFromProviderCache(Type type, object id) {
            if (Log.IsInfoLoggingEnabled) {
                Log.Info("Evicting instance from 2nd-level cache: " + type.ToString() + ":" + id);
            }
            _sessionFactory.Evict(type, id);
        }

        /// <remarks>this searches first the default connection pool, then the read only one</remarks>
        internal DBSession GetSession(string key) {
            DBSession s = null;

            // search default pool
            DBSessionPool pool = GetPool(DBConnectionType.Default);
            // Both the Default and ReadOnly pools must be registered. A session found in Default
            // is returned even if ReadOnly holds the same key.
            s = pool.GetSession(key);
            if (s != null) {
                return s;
            }

            // search read_only pool
            pool = GetPool(DBConnectionType.ReadOnly);
            s = pool.GetSession(key);
            if (s != null) {
                return s;
            }

            return null;
        }

        internal int CreateNewConnection(DBConnectionType type) {
            // The connection methods forward to the pool for the given type with no further
            // checks.
            return GetPool(type).CreateNewConnection();
        }

        internal IDbConnection GetConnection(DBConnectionType type, int connectionId) {
            return GetPool(type).GetConnection(connectionId);
        }

        internal DBConnection GetConnection(DBConnectionType type) {
            return GetPool(type).GetConnection();
        }

        internal void ReturnConnection(DBConnectionType type, DBConnection connection) {
            GetPool(type).ReturnConnection(connection);
        }

        internal void CloseConnection(DBConnectionType type, int connectionId) {
            GetPool(type).CloseConnection(connectionId);
        }

        internal void SetCredential(DBSession session, DBTransaction transaction, SecurityCredentials credentials) {
            // Only sessions of Default type get their credential set; for any other type the call
            // does nothing.
            if (session.Type.Equals(DBConnectionType.Default)) {
                DBSessionPool pool = GetPool(session.Type);
                pool.SetCredential(session);
            }
        }

        #region IDisposable Members

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposeManagedResources) {
            // The disposed flag turns repeated Dispose calls into no-ops; the pool table and the
            // static factory are left as they are.
            if (!disposed) {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposeManagedResources) {
                    // Dispose all db session pools
                    foreach (BasicDBSessionPool pool in _dbSessionPools.Values) {
                        // Each registered pool must be a BasicDBSessionPool, because the foreach
                        // casts every value to that type and throws InvalidCastException
                        // otherwise.
                        pool.Dispose();
                    }
                }
                disposed = true;
            }
        }
    #endregion
	}
}
