using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TrackIt.Core.Credential;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A caller's handle to one pooled NHibernate session; the session itself stays in its pool
    /// under SessionKey.
    /// </summary>
    public class DBSession : IDisposable
    {
        private readonly DBSession _parent;
        private readonly List<DBSession> _childSessions = new List<DBSession>();

        /// <summary>
        /// Creates the handle; a child (parent not null) registers itself with its parent.
        /// </summary>
        public DBSession(DBSession parent, string sessionKey)
        {
            _parent = parent;
            SessionKey = sessionKey;
            if (parent != null)
            {
                parent.ChildSessions.Add(this);
            }
        }

        /// <summary>
        /// The initialised implementation that OpenNew, Connect and Dispose go through; it sets
        /// itself here in OnInit.
        /// </summary>
        internal static DataAccess Implementation { get; set; }

        /// <summary>
        /// Opens a new session for the credentials (transactional pool, ReadCommitted).
        /// </summary>
        public static DBSession OpenNew(SecurityCredentials credentials)
        {
            return Implementation.OpenSession(credentials);
        }

        /// <summary>
        /// Connects this session and returns it, for <c>using (s = s.Connect())</c>.
        /// </summary>
        public DBSession Connect()
        {
            Implementation.Connect(this);
            return this;
        }

        /// <summary>
        /// Disconnects the session; it stays open until CloseSession. Not inlined, so that it
        /// shows in the stack trace the pool checks on disconnect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Implementation.Disconnect(this);
        }

        /// <summary>The key of the NHibernate session in its pool; empty once closed.</summary>
        public string SessionKey { get; set; }

        /// <summary>True for a child session opened on a parent's connection.</summary>
        public bool IsChild
        {
            get { return _parent != null; }
        }

        /// <summary>The children opened on this session.</summary>
        public List<DBSession> ChildSessions
        {
            get { return _childSessions; }
        }

        /// <summary>The command timeout (s) of commands sent outside NHibernate.</summary>
        public int NonProviderCommandTimeout { get; set; }

        /// <summary>True while the pool has handed the session out.</summary>
        public bool InUse { get; set; }

        /// <summary>The pool the session belongs to.</summary>
        public DBConnectionType Type { get; set; }

        /// <summary>False once the session is closed.</summary>
        public bool IsOpen { get; set; }

        /// <summary>True while the session is bound to a connection.</summary>
        public bool IsConnected { get; set; }

        /// <summary>The pooled connection while connected; null for a child or when disconnected.</summary>
        public DBConnection DBConnection { get; set; }

        /// <summary>True for a session meant for a single activity; its connection is not pooled.</summary>
        public bool OneTimeUse { get; set; }

        /// <summary>The pool's connection idle expiry (ms) when the session was opened.</summary>
        public long TimeoutInterval { get; set; }

        /// <summary>The credentials the session was opened for.</summary>
        public SecurityCredentials Credentials { get; set; }

        /// <summary>The transaction in progress, or null.</summary>
        public DBTransaction CurrentTransaction { get; set; }

        /// <summary>Forces the security context to be set on the next Connect (cleared there).</summary>
        public bool ForceSetCredentials { get; set; }

        /// <summary>The audit activity (ActivitySystemResourceId).</summary>
        public int ActivityId { get; set; }

        /// <summary>The audit transaction (DbChangeLogTransactionId).</summary>
        public int ActivityTransactionId { get; set; }

        /// <summary>The optional principal name sent with BeginAutoLogActivity.</summary>
        public string AutoLogPrincipalName { get; set; }

        /// <summary>Whether queries of this session use NHibernate's query cache.</summary>
        public bool UseProviderCachingForQueries { get; set; }

        public override string ToString()
        {
            return "DBSession[" + SessionKey + ", " + Type + (IsChild ? ", child" : "")
                + (IsOpen ? ", open" : ", closed") + (IsConnected ? ", connected" : ", disconnected")
                + (InUse ? ", in use" : "") + "]";
        }
    }
}
