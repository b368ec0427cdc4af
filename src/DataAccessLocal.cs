/*
 * Wraps a data access implementation for use inside the same process. Every public data operation
 * runs the same sequence: trace entry, an optional observer pre-hook, one call on the interceptor,
 * an optional observer post-hook, and trace exit. Any exception that is not a BaseException is
 * converted into a DataAccessException. OnInit must run before any operation, because it stores
 * the credentials and builds the interceptor, which reaches the implementation through a
 * DataAccessSecure proxy obtained via a creation strategy. The strategy, the implementation class
 * name and the cached instance information are static, shared by all wrappers and set up once
 * under one static lock. OnDispose, reached through Dispose or the finalizer, drops the
 * interceptor and observer.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;

using TrackIt.Utility.Common;
using TrackIt.Utility.Filter;
using Logging = TrackIt.Utility.Common.Logging;

using TrackIt.Core.Credential;
using TrackIt.Core.Configuration;

namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
    /// <summary>
    ///		Provide the local instance access to the Dao functions.
    ///		This class is NOT thread-safe.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    public sealed class DataAccessLocal : DataAccess
    {
        // Lock used to synchronize access when creating implementation instance.
        static private object ObjectLock = new object();

        // Implementation class name
        static private string ImplementationClassName;

        // Default Instance Information, make sure to use GetInstanceInformation() to get always up-to-date value
        static private InstanceInformation InstanceInfo;

        // Strategy instance to be used to create implementation instance 
        static private IInstanceCreationStrategy CreationStrategy;

        // Flag to determine if CreationStrategy has already been initialized
        static private bool IsCreationStrategyInitialized;

        // Flag to determine if the Dispose method is called or not
        private bool isDisposed = false;

        // The security credentials of the user using the data access layer
        private SecurityCredentials _credentials = null;

        // A data access interceptor instance that will deletage to an internal instance
        private DataAccessInterceptor _interceptor = null;

        // Observer instance
		private AbstractDataAccessObserver _observer = null;

        // Indicator to log Release Exception (true = not yet logged, false = logged)
        static bool logOnReleaseError = true;

        // Indicator to log Dispose Exception (true = not yet logged, false = logged)
        static bool logOnDisposeError = true;

        // Runtime version of the implementation class
        private string _implementationAssemblyVersion = null;

        /// <summary>
        /// <see>AbstractDataAccess.Observer</see>
        /// </summary>
        public override AbstractDataAccessObserver Observer
        {
            // Plain storage with no checks. A null observer makes every operation below skip both
            // of its hooks, and OnDispose sets it back to null.
            get { return _observer; }
            // Each wrapper has its own observer, even though wrappers share the static creation
            // strategy and possibly the same implementation object behind their interceptors.
            set { _observer = value; }
        }

        /// <summary>
        /// <see>AbstractDataAccess.Host</see>
        /// </summary>
        public override string Host
        {
            // A local instance reports the machine it runs on, read fresh from the environment on
            // each get; the setter below discards any value.
            get { return System.Environment.MachineName; }

            /* This operationg does nothing */
            set { /* Do nothing */ }
        }

        /// <summary>
        /// <see>AbstractDataAccess.Port</see>
        /// </summary>
        public override int Port
        {
            // Always -1 for the local wrapper; a value assigned through the empty setter below is
            // ignored, so a later get still returns -1.
            get { return -1; }

            /* This operationg does nothing */
            set { /* Do nothing */ }
        }

        /// <summary>
        /// <see>IComponentInstance.GetInstanceInformation</see>
        /// </summary>
        public override InstanceInformation GetInstanceInformation()
        {
            // The cached information holds for the whole process once an implementation instance
            // has given it its ImplementationClassName; until then it is built again.
            if (InstanceInfo == null || InstanceInfo.ImplementationClassName == null)
            {
                // Apart from the implementation class name, the Local instance type and this
                // wrapper's assembly version, every value passed in is fixed text. The class name
                // is only filled in by the first strategy set-up in GetImplementationInstance.
                InstanceInfo = new TrackIt.Framework.Component.InstanceInformation(
                    "N/A", "DataAccess", "Component", "N/A", "localhost", "N/A", "N/A",
                    ImplementationClassName, TrackIt.Framework.Component.ComponentInstanceType.Local.ToString(),
                    ImplementationAssemblyVersion);
            }

            // The same static object is returned to every wrapper and every caller, by reference
            // and without a copy.
            return InstanceInfo;
        }

        /// <summary>
        /// Gets ImplementationAssemblyVersion.
        /// </summary>
        private string ImplementationAssemblyVersion
        {
            get
            {
                // Computed once per wrapper on first read and then reused. A null answer from the
                // lookup is not remembered, so the lookup would simply run again on the next read.
                if (_implementationAssemblyVersion == null)
                {
                    // The lookup is given this wrapper instance, not the implementation instance
                    // created through the strategy.
                    _implementationAssemblyVersion = TrackIt.Utility.Common.SystemUtility.GetAssemblyVersionAsString(this);
                }

                // Feeds GetInstanceInformation, which is the only reader of this property.
                return _implementationAssemblyVersion;
            }
        }

        /// <summary>
        ///		Default Constructor
        /// </summary>
        public DataAccessLocal()
            : base()
        {
            // No operation. This is only a phase one initialization.
        }

        /// <summary>
        ///		Destructor
        /// </summary>
        /// <remarks>
        ///		NEVER remove this destructor because it performs an essential Garbage
        ///		Collection encapsulation. Method will be inovked when an owner releases
        ///		all references to it.
        /// </remarks>
        ~DataAccessLocal()
        {
            // Runs on the finalizer thread only for wrappers whose Dispose was never called,
            // because Dispose suppresses finalization. It still reaches OnDispose, which takes the
            // shared static lock and calls into the interceptor from that thread.
            Dispose(false);
        }

        /// <summary>
        ///		<see>AbstractDataAccess.CreateObject</see>
        /// </summary>
        public override object CreateObject(
            SecurityCredentials credentials,
            object o)
        {
            // Declared outside the try so the return after the handlers can use it. Any path that
            // reaches that return has assigned it, because every failure leaves the method by a
            // throw.
            object result;

            // Everything from trace entry to trace exit sits in one try. A failure in the
            // observer, the interceptor or the logging calls is therefore handled by the same two
            // catch blocks below.
            try
            {
                // TraceIn returns the stopwatch that TraceOut later consumes. When any later step
                // throws, TraceOut is never reached, so a failed call leaves an entry trace with
                // no matching exit.
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                // The observer is optional; with none set, the call goes straight to the
                // interceptor with no hooks at all.
                if (Observer != null)
                {
                    // The pre-hook runs before the interceptor with the same credentials and
                    // object. An exception here stops the call before anything is created, and it
                    // is passed on or wrapped like any other failure.
                    Observer.PreCreateObject(credentials, o);
                }

                // _interceptor is set only by OnInit and cleared by OnDispose. A call before
                // OnInit or after OnDispose raises a NullReferenceException, which the general
                // catch turns into a DataAccessException.
                result = _interceptor.CreateObject(credentials, o);

                // The property is read again rather than kept from the first check, so an observer
                // assigned or cleared during the interceptor call decides whether the post-hook
                // runs.
                if (Observer != null)
                {
                    // The post-hook receives the inputs, not the created object, and it runs only
                    // when the interceptor returned normally.
                    Observer.PostCreateObject(credentials, o);
                }

                // Reached only on success; it closes the timing started by TraceIn.
                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            // The interceptor's result is returned unchanged; no null check or copy is made here.
            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.CreateObject</see>
        /// </summary>
        public override object CreateObject(
            DBSession s,
            object o)
        {
            object result;

            // Same sequence as the credential overload, but the caller supplies an already opened
            // session. This wrapper neither opens nor closes s.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    // The hooks receive the session in place of credentials, so an observer can
                    // tell the overloads apart only by argument type.
                    Observer.PreCreateObject(s, o);
                }

                // A null session is passed through unchanged; any check on it happens below this
                // wrapper.
                result = _interceptor.CreateObject(s, o);

                if (Observer != null)
                {
                    Observer.PostCreateObject(s, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            // Returned as produced by the interceptor working within the caller's session.
            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.CreateAndLoadObject</see>
        /// </summary>
        public override object CreateAndLoadObject(
            SecurityCredentials credentials,
            object o)
        {
            object result;

            // Mirrors CreateObject but forwards to CreateAndLoadObject. Observers therefore get
            // the separate create-and-load hooks rather than the plain create hooks.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreCreateAndLoadObject(credentials, o);
                }

                // If the interceptor throws a BaseException, the caller sees that exact exception.
                // Any other exception reaches the caller wrapped in a DataAccessException.
                result = _interceptor.CreateAndLoadObject(credentials, o);

                if (Observer != null)
                {
                    Observer.PostCreateAndLoadObject(credentials, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            // The loaded object is handed back exactly as the interceptor returned it.
            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.CreateAndLoadObject</see>
        /// </summary>
        public override object CreateAndLoadObject(
            DBSession s,
            object o)
        {
            object result;

            // Session variant of create-and-load, with the same hook order and error handling.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreCreateAndLoadObject(s, o);
                }

                // The session is used, not owned. Whatever state the interceptor leaves in s stays
                // there after this call returns.
                result = _interceptor.CreateAndLoadObject(s, o);

                if (Observer != null)
                {
                    Observer.PostCreateAndLoadObject(s, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.PersistObject</see>
        /// </summary>
        public override void PersistObject(
            SecurityCredentials credentials,
            object o)
        {
            // With no result to carry, the method ends after trace exit. A failed persist produces
            // a pre-hook call with no matching post-hook.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PrePersistObject(credentials, o);
                }

                // The object is handed on exactly as given. This wrapper does not inspect it, copy
                // it or keep a reference to it.
                _interceptor.PersistObject(credentials, o);

                if (Observer != null)
                {
                    Observer.PostPersistObject(credentials, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.PersistObject</see>
        /// </summary>
        public override void PersistObject(
            DBSession s,
            object o)
        {
            // Session variant of PersistObject, with the same hooks, trace pair and exception
            // handling.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PrePersistObject(s, o);
                }

                // Runs within the caller's session; the session is not flushed or closed here.
                _interceptor.PersistObject(s, o);

                if (Observer != null)
                {
                    Observer.PostPersistObject(s, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObject</see>
        /// </summary>
        public override object RetrieveObject(
            SecurityCredentials credentials,
            Type type,
            object id)
        {
            object result;

            // Lookup by type and identifier; both go unchanged to the pre-hook, the interceptor
            // and the post-hook, in that order.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObject(credentials, type, id);
                }

                // This wrapper adds no not-found check. Whatever the interceptor returns for an
                // unknown id is what the caller gets.
                result = _interceptor.RetrieveObject(credentials, type, id);

                if (Observer != null)
                {
                    Observer.PostRetrieveObject(credentials, type, id);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            // The value may be null or any object the interceptor chose; it is not cast or checked
            // here.
            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObject</see>
        /// </summary>
        public override object RetrieveObject(
            DBSession s,
            Type type,
            object id)
        {
            object result;

            // Session overload of the lookup; the object comes from the interceptor working within
            // the caller's session.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObject(s, type, id);
                }

                // The type and id are not validated here, so a null type or id reaches the
                // interceptor unchanged.
                result = _interceptor.RetrieveObject(s, type, id);

                if (Observer != null)
                {
                    Observer.PostRetrieveObject(s, type, id);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObject</see>
        /// </summary>
        public override object RetrieveObject(
            SecurityCredentials credentials,
            Type type,
            object id,
            string lockIdentifier)
        {
            object result;

            // Adds a lock identifier to the lookup and forwards it to both hooks and the
            // interceptor. UnlockObject in this class takes the same type and id, but no lock
            // identifier.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObject(credentials, type, id, lockIdentifier);
                }

                // The lock identifier is not checked here; a null or empty string reaches the
                // interceptor as given.
                result = _interceptor.RetrieveObject(credentials, type, id, lockIdentifier);

                if (Observer != null)
                {
                    Observer.PostRetrieveObject(credentials, type, id, lockIdentifier);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            // The retrieved object is returned as the interceptor produced it, with no extra
            // bookkeeping of the lock in this wrapper.
            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObject</see>
        /// </summary>
        public override object RetrieveObject(
            DBSession s,
            Type type,
            object id,
            string lockIdentifier)
        {
            object result;

            // Session version of the locking lookup, with the same forwarding of the lock
            // identifier.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObject(s, type, id, lockIdentifier);
                }

                // The session and lock identifier travel together to the interceptor. This wrapper
                // records neither, so it keeps no lock state of its own.
                result = _interceptor.RetrieveObject(s, type, id, lockIdentifier);

                if (Observer != null)
                {
                    Observer.PostRetrieveObject(s, type, id, lockIdentifier);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RefreshObject</see>
        /// </summary>
        public override void RefreshObject(
            DBSession s,
            object o)
        {
            // Only a session form exists here. The object and session go unchanged to the observer
            // and the interceptor, and nothing is returned.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRefreshObject(s, o);
                }

                // Because nothing is returned, any effect of the refresh shows only through o or s
                // themselves.
                _interceptor.RefreshObject(s, o);

                if (Observer != null)
                {
                    Observer.PostRefreshObject(s, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.UnlockObject</see>
        /// </summary>
        public override void UnlockObject(
            SecurityCredentials credentials,
            Type type,
            object id)
        {
            // Takes type and id but no lock identifier, unlike the locking RetrieveObject
            // overloads above.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreUnlockObject(credentials, type, id);
                }

                // A failure to unlock reaches the caller as an exception; the post-hook is then
                // skipped.
                _interceptor.UnlockObject(credentials, type, id);

                if (Observer != null)
                {
                    Observer.PostUnlockObject(credentials, type, id);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.UnlockObject</see>
        /// </summary>
        public override void UnlockObject(
            DBSession s,
            Type type,
            object id)
        {
            // Session variant of UnlockObject; the hooks receive s in place of credentials.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreUnlockObject(s, type, id);
                }

                // Runs within the caller's session and leaves that session open.
                _interceptor.UnlockObject(s, type, id);

                if (Observer != null)
                {
                    Observer.PostUnlockObject(s, type, id);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObjects</see>
        /// </summary>
        public override IList RetrieveObjects(
            SecurityCredentials credentials,
            Type type)
        {
            IList result;

            // Fetches a list of one type with no filter, order or paging. The list the interceptor
            // returns goes back unchanged.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObjects(credentials, type);
                }

                // The type alone decides what is requested here; a null type is passed on without
                // a check.
                result = _interceptor.RetrieveObjects(credentials, type);

                if (Observer != null)
                {
                    Observer.PostRetrieveObjects(credentials, type);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            // An empty or null list is returned as given; no substitute list is made here.
            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObjects</see>
        /// </summary>
        public override IList RetrieveObjects(
            DBSession s,
            Type type)
        {
            IList result;

            // Session variant of the unfiltered list retrieval.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObjects(s, type);
                }

                // The list comes from the interceptor working in the caller's session; the session
                // is not closed afterwards.
                result = _interceptor.RetrieveObjects(s, type);

                if (Observer != null)
                {
                    Observer.PostRetrieveObjects(s, type);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObjects</see>
        /// </summary>
        public override IList RetrieveObjects(
            SecurityCredentials credentials,
            Type type,
            IList parameters,
            IList orders)
        {
            IList result;

            // The parameter and order lists are reference types, so the same list objects reach
            // both hooks and the interceptor. Any change a pre-hook makes to them changes what the
            // interceptor sees.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);
                if (Observer != null)
                {
                    Observer.PreRetrieveObjects(credentials, type, parameters, orders);
                }

                // Null or empty lists are passed on as they are; any meaning for them is decided
                // below this wrapper.
                result = _interceptor.RetrieveObjects(credentials, type, parameters, orders);

                if (Observer != null)
                {
                    Observer.PostRetrieveObjects(credentials, type, parameters, orders);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            // The filtered result is returned unchanged.
            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObjects</see>
        /// </summary>
        public override IList RetrieveObjects(
            DBSession s,
            Type type,
            IList parameters,
            IList orders)
        {
            IList result;

            // Session variant of the filtered retrieval. The same list references go to the
            // pre-hook, the interceptor and the post-hook, in that order.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObjects(s, type, parameters, orders);
                }

                // The lists are not copied before the call, so the post-hook sees them as they are
                // after the interceptor returns.
                result = _interceptor.RetrieveObjects(s, type, parameters, orders);

                if (Observer != null)
                {
                    Observer.PostRetrieveObjects(s, type, parameters, orders);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObjects</see>
        /// </summary>
        public override IList RetrieveObjects(
            SecurityCredentials credentials,
            Type type,
            IList parameters,
            IList orders,
            int pageSize)
        {
            IList result;

            // pageSize is passed on without range checks; a zero or negative size reaches the
            // hooks and the interceptor exactly as given.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObjects(credentials, type, parameters, orders, pageSize);
                }

                // The size travels with the filter and order lists in one call; this wrapper does
                // not split or repeat requests.
                result = _interceptor.RetrieveObjects(credentials, type, parameters, orders, pageSize);

                if (Observer != null)
                {
                    Observer.PostRetrieveObjects(credentials, type, parameters, orders, pageSize);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObjects</see>
        /// </summary>
        public override IList RetrieveObjects(
            DBSession s,
            Type type,
            IList parameters,
            IList orders,
            int pageSize)
        {
            IList result;

            // Session variant of the sized retrieval; the size is forwarded unchanged.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObjects(s, type, parameters, orders, pageSize);
                }

                // Runs within the caller's session, which stays open after the call.
                result = _interceptor.RetrieveObjects(s, type, parameters, orders, pageSize);

                if (Observer != null)
                {
                    Observer.PostRetrieveObjects(s, type, parameters, orders, pageSize);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObjects</see>
        /// </summary>
        public override IList RetrieveObjects(
            SecurityCredentials credentials,
            Type type,
            IList parameters,
            IList orders,
            int pageSize,
            int pageNum)
        {
            IList result;

            // Both paging numbers are forwarded without checks. Whether page 0 or page 1 means the
            // first page is decided by the interceptor, not here.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObjects(credentials, type, parameters, orders, pageSize, pageNum);
                }

                // The page is fetched in one interceptor call; no paging arithmetic is done in
                // this wrapper.
                result = _interceptor.RetrieveObjects(credentials, type, parameters, orders, pageSize, pageNum);

                if (Observer != null)
                {
                    Observer.PostRetrieveObjects(credentials, type, parameters, orders, pageSize, pageNum);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObjects</see>
        /// </summary>
        public override IList RetrieveObjects(
            DBSession s,
            Type type,
            IList parameters,
            IList orders,
            int pageSize,
            int pageNum)
        {
            IList result;

            // Session variant of the paged retrieval; pageSize and pageNum are forwarded
            // unchanged.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObjects(s, type, parameters, orders, pageSize, pageNum);
                }

                // The result list comes from the caller's session and is returned as is.
                result = _interceptor.RetrieveObjects(s, type, parameters, orders, pageSize, pageNum);

                if (Observer != null)
                {
                    Observer.PostRetrieveObjects(s, type, parameters, orders, pageSize, pageNum);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObjects</see>
        /// </summary>
        public override IList RetrieveObjects(
            DBSession s,
            Type type,
            List<int> ids)
        {
            IList result;

            // Retrieval by a list of integer ids, available here only in session form. The
            // List<int> reaches the hooks and the interceptor by reference, so an empty list is
            // passed on rather than short-circuited.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObjects(s, type, ids);
                }

                // No check for duplicate or missing ids is made here; the interceptor receives the
                // list exactly as supplied.
                result = _interceptor.RetrieveObjects(s, type, ids);

                if (Observer != null)
                {
                    Observer.PostRetrieveObjects(s, type, ids);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RetrieveObjects</see>
        /// </summary>
        public override IList RetrieveObjects(
            DBSession s,
            Type type,
            List<int> ids,
            int batchSize)
        {
            IList result;

            // Adds a batch size to the id lookup. Neither the list nor the size is checked here,
            // so a batch size of 0 reaches the interceptor as given.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRetrieveObjects(s, type, ids, batchSize);
                }

                // One interceptor call handles the whole list; any splitting into batches happens
                // below this wrapper.
                result = _interceptor.RetrieveObjects(s, type, ids, batchSize);

                if (Observer != null)
                {
                    Observer.PostRetrieveObjects(s, type, ids, batchSize);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

		/// <summary>
		///		<see>AbstractDataAccess.UpdateObject</see>
		/// </summary>
		public override void UpdateObject(
            SecurityCredentials credentials, 
            object o)
		{
			// Update follows the persist pattern, with its own pre- and post-update hooks; nothing
			// is returned.
			try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreUpdateObject(credentials, o);
                }

				// The object goes to the interceptor unchanged. This wrapper neither copies it nor
				// compares it with a stored version.
				_interceptor.UpdateObject(credentials, o);

                if (Observer != null)
                {
                    Observer.PostUpdateObject(credentials, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
			}
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
		}
	
		/// <summary>
		///		<see>AbstractDataAccess.UpdateObject</see>
		/// </summary>
		public override void UpdateObject(
            DBSession s, 
            object o)
		{
            // Session variant of UpdateObject with identical hook and error handling.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreUpdateObject(s, o);
                }

                // The update runs in the caller's session, which is neither flushed nor closed
                // here.
                _interceptor.UpdateObject(s, o);

                if (Observer != null)
                {
                    Observer.PostUpdateObject(s, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

		/// <summary>
		///		<see>AbstractDataAccess.DeleteObject</see>
		/// </summary>
		public override void DeleteObject(
            SecurityCredentials credentials, 
            object o)
        {
            // Deletes one object. If the interceptor fails, the post-hook is skipped, so an
            // observer sees no post-delete call for a failed delete.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreDeleteObject(credentials, o);
                }

                // The object is forwarded as given; this wrapper does not check that it was loaded
                // or attached before.
                _interceptor.DeleteObject(credentials, o);

                if (Observer != null)
                {
                    Observer.PostDeleteObject(credentials, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }
	
		/// <summary>
		///		<see>AbstractDataAccess.DeleteObject</see>
		/// </summary>
		public override void DeleteObject(
            DBSession s,
            object o)
		{
            // Session variant of DeleteObject.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreDeleteObject(s, o);
                }

                // The delete happens within the caller's session and leaves that session open.
                _interceptor.DeleteObject(s, o);

                if (Observer != null)
                {
                    Observer.PostDeleteObject(s, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

		/// <summary>
		///		<see>AbstractDataAccess.DeleteObjects</see>
		/// </summary>
		public override void DeleteObjects(
            SecurityCredentials credentials, 
            string hql)
		{
            // Deletes by a query string rather than by object. The string is passed on as written,
            // with no parsing, escaping or check done here.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreDeleteObjects(credentials, hql);
                }

                // Returns nothing, so how many objects were removed is not reported by this
                // overload.
                _interceptor.DeleteObjects(credentials, hql);

                if (Observer != null)
                {
                    Observer.PostDeleteObjects(credentials, hql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

		/// <summary>
		///		<see>AbstractDataAccess.DeleteObjects</see>
		/// </summary>
		public override void DeleteObjects(
            DBSession s,
            string hql)
		{
            // Session variant of the query-based delete; the query text reaches the hooks and the
            // interceptor unchanged.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreDeleteObjects(s, hql);
                }

                // Runs within the caller's session, which stays open afterwards.
                _interceptor.DeleteObjects(s, hql);

                if (Observer != null)
                {
                    Observer.PostDeleteObjects(s, hql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

		/// <summary>
		///		<see>AbstractDataAccess.Merge</see>
		/// </summary>
		public override object Merge(
            DBSession s, 
            object o)
		{
            // Declared before the try so the interceptor's merge result can be returned after the
            // handlers.
            object result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreMerge(s, o);
                }

                // The interceptor's result is kept, not the argument o, so callers receive
                // whatever object the merge produced.
                result = _interceptor.Merge(s, o);

                if (Observer != null)
                {
                    Observer.PostMerge(s, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            // Returned unchanged; o itself is not replaced or altered by this wrapper.
            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.Attach</see>
        /// </summary>
        public override void Attach(
            DBSession s,
            object o)
        {
            // Attaches a single object to the caller's session through the interceptor.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreAttach(s, o);
                }

                // A null object is passed on without a check.
                _interceptor.Attach(s, o);

                if (Observer != null)
                {
                    Observer.PostAttach(s, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.Attach</see>
        /// </summary>
        public override void Attach(
            DBSession s,
            IEnumerable objects)
        {
            // Collection overload. The enumerable is handed on as is and is not walked here, so a
            // lazy sequence is first enumerated by the observer or the interceptor, and each of
            // them may enumerate it separately.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreAttach(s, objects);
                }

                // The same enumerable reference goes to the interceptor that the pre-hook saw.
                _interceptor.Attach(s, objects);

                if (Observer != null)
                {
                    Observer.PostAttach(s, objects);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.Detach</see>
        /// </summary>
        public override void Detach(
            DBSession s,
            object o)
        {
            // Detaches a single object from the caller's session; nothing is returned.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreDetach(s, o);
                }

                // The object is forwarded unchanged, and this wrapper does not check whether the
                // session held it.
                _interceptor.Detach(s, o);

                if (Observer != null)
                {
                    Observer.PostDetach(s, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.Detach</see>
        /// </summary>
        public override void Detach(
            DBSession s,
            IEnumerable objects)
        {
            // Collection overload of Detach. As with Attach, the enumerable is forwarded without
            // being walked here.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreDetach(s, objects);
                }

                // The interceptor receives the same enumerable reference the pre-hook saw.
                _interceptor.Detach(s, objects);

                if (Observer != null)
                {
                    Observer.PostDetach(s, objects);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.Clear</see>
        /// </summary>
        public override void Clear(
            DBSession s)
        {
            // Takes only the session, so both hooks receive nothing but s.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreClear(s);
                }

                // Whatever the interceptor clears, the session object stays open and usable by the
                // caller afterwards unless the interceptor closes it.
                _interceptor.Clear(s);

                if (Observer != null)
                {
                    Observer.PostClear(s);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

		/// <summary>
		///		<see>AbstractDataAccess.BatchUpdate</see>
		/// </summary>		
		public override int BatchUpdate(
            SecurityCredentials credentials, 
            string sql, 
            Type type)
		{
            // The int result is declared before the try so the final return can read it; it holds
            // the interceptor's value unchanged.
            int result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreBatchUpdate(credentials, sql, type);
                }

                // The SQL text and type go through unchanged; this wrapper builds and checks no
                // SQL.
                result = _interceptor.BatchUpdate(credentials, sql, type);

                if (Observer != null)
                {
                    Observer.PostBatchUpdate(credentials, sql, type);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            // An error never appears as a special count here; it surfaces as an exception instead.
            return result;
        }
	
		/// <summary>
		///		<see>AbstractDataAccess.BatchUpdate</see>
		/// </summary>
		public override int BatchUpdate(
            DBSession s, 
            string sql, 
            Type type)
		{
            // Session variant of BatchUpdate with the same forwarding of the SQL text and type.
            int result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreBatchUpdate(s, sql, type);
                }

                // Runs within the caller's session, which stays open afterwards.
                result = _interceptor.BatchUpdate(s, sql, type);

                if (Observer != null)
                {
                    Observer.PostBatchUpdate(s, sql, type);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

		/// <summary>
		///		<see>AbstractDataAccess.ExecuteProcedure</see>
		/// </summary>
		public override object ExecuteProcedure(
            SecurityCredentials credentials,
            string name, 
            string returnParameterName, 
            IList parameters)
		{
            // The procedure name, the return parameter name and the parameter list are all
            // forwarded unchanged. The value returned is the interceptor's result.
            object result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteProcedure(credentials, name, returnParameterName, parameters);
                }

                // The parameter list reaches the interceptor by reference, the same list the
                // pre-hook saw.
                result = _interceptor.ExecuteProcedure(credentials, name, returnParameterName, parameters);

                if (Observer != null)
                {
                    Observer.PostExecuteProcedure(credentials, name, returnParameterName, parameters);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }
	
		/// <summary>
		///		<see>AbstractDataAccess.ExecuteProcedure</see>
		/// </summary>
		public override object ExecuteProcedure(
            DBSession s, 
            string name, 
            string returnParameterName, 
            IList parameters,
            bool setSecurityContext = true)
		{
            // The default of true applies only when the call is made through a DataAccessLocal
            // reference. C# takes optional-parameter defaults from the declared type at the call
            // site, so a call through a base reference uses that declaration's default.
            object result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    // The flag also reaches the observer, so an observer sees whether a security
                    // context was requested for this call.
                    Observer.PreExecuteProcedure(s, name, returnParameterName, parameters, setSecurityContext);
                }

                // The same flag value goes to the interceptor, which decides what it does with it.
                result = _interceptor.ExecuteProcedure(s, name, returnParameterName, parameters, setSecurityContext);

                if (Observer != null)
                {
                    Observer.PostExecuteProcedure(s, name, returnParameterName, parameters, setSecurityContext);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
            
            // The procedure's result is returned exactly as the interceptor produced it.
            return result;
        }

		/// <summary>
		///		<see>AbstractDataAccess.ExecuteQuery</see>
		/// </summary>
		public override IList ExecuteQuery(
            SecurityCredentials credentials, 
            string queryString, 
            IList parms)
		{
            // The query string and parameter list go unchanged to the hooks and the interceptor,
            // and the result list is returned as given.
            IList result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteQuery(credentials, queryString, parms);
                }

                // No query text is built or altered here; parms is forwarded as the same list
                // reference.
                result = _interceptor.ExecuteQuery(credentials, queryString, parms);

                if (Observer != null)
                {
                    Observer.PostExecuteQuery(credentials, queryString, parms);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
		}
	
		/// <summary>
		///		<see>AbstractDataAccess.ExecuteQuery</see>
		/// </summary>
		public override IList ExecuteQuery(
            DBSession s, 
            string queryString, 
            IList parms)
		{
            // Session variant of ExecuteQuery.
            IList result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteQuery(s, queryString, parms);
                }

                // Runs within the caller's session, which stays open afterwards.
                result = _interceptor.ExecuteQuery(s, queryString, parms);

                if (Observer != null)
                {
                    Observer.PostExecuteQuery(s, queryString, parms);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQuery</see>
        /// </summary>
        public override int ExecuteSQLQuery(
            DBSession s,
            string sql)
        {
            // Returns the int from the interceptor unchanged; only a session form exists here.
            int result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteSQLQuery(s, sql);
                }

                // The SQL text is forwarded as written; no parameters are involved in this
                // overload.
                result = _interceptor.ExecuteSQLQuery(s, sql);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQuery(s, sql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsUniqueResult</see>
        /// </summary>
        public override TResult ExecuteSQLQueryAsUniqueResult<TResult>(
            DBSession s,
            string sql)
        {
            // A generic local. It is always assigned by the interceptor call before the return,
            // because every failure leaves by a throw.
            TResult result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    // The type argument is given explicitly, so the pre-hook, the interceptor and
                    // the post-hook all work with the same TResult the caller chose.
                    Observer.PreExecuteSQLQueryAsUniqueResult<TResult>(s, sql);
                }

                // Any conversion of the single value to TResult happens in the interceptor; no
                // cast is made here.
                result = _interceptor.ExecuteSQLQueryAsUniqueResult<TResult>(s, sql);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsUniqueResult<TResult>(s, sql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsUniqueResult</see>
        /// </summary>
        public override TResult ExecuteSQLQueryAsUniqueResult<TResult>(
            SecurityCredentials credentials,
            string sql)
        {
            // Credential variant of the unique-result query, with the same generic forwarding.
            TResult result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteSQLQueryAsUniqueResult<TResult>(credentials, sql);
                }

                // The caller's credentials go straight to the interceptor; no session is opened or
                // closed by this wrapper.
                result = _interceptor.ExecuteSQLQueryAsUniqueResult<TResult>(credentials, sql);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsUniqueResult<TResult>(credentials, sql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsCollectionWithAliases</see>
        /// </summary>
        public override IList ExecuteSQLQueryAsCollectionWithAliases(
            DBSession s,
            string sql)
        {
            // The result list is the interceptor's output for the raw SQL, returned without
            // change.
            IList result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteSQLQueryAsCollectionWithAliases(s, sql);
                }

                // Session form only; the SQL goes unchanged to the hooks and the interceptor.
                result = _interceptor.ExecuteSQLQueryAsCollectionWithAliases(s, sql);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsCollectionWithAliases(s, sql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsEntityCollection</see>
        /// </summary>
        public override IList<T> ExecuteSQLQueryAsEntityCollection<T>(
            DBSession s,
            string sql)
        {
            // Generic local for the typed list; it is assigned before the return on every
            // successful path.
            IList<T> result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteSQLQueryAsEntityCollection<T>(s, sql);
                }

                // The entity type T is passed explicitly to the interceptor and both hooks, so all
                // three agree on the element type.
                result = _interceptor.ExecuteSQLQueryAsEntityCollection<T>(s, sql);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsEntityCollection<T>(s, sql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsCollection</see>
        /// </summary>
        public override IList ExecuteSQLQueryAsCollection(
            DBSession s,
            string sql)
        {
            // Session form of the untyped collection query.
            IList result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteSQLQueryAsCollection(s, sql);
                }

                // The list comes back from the interceptor as is; no rows are copied or converted
                // here.
                result = _interceptor.ExecuteSQLQueryAsCollection(s, sql);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsCollection(s, sql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsCollection</see>
        /// </summary>
        public override IList ExecuteSQLQueryAsCollection(
            SecurityCredentials credentials,
            string sql)
        {
            // Credential form of the untyped collection query; no session is handled by this
            // wrapper.
            IList result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteSQLQueryAsCollection(credentials, sql);
                }

                // The credentials and SQL go unchanged to the interceptor.
                result = _interceptor.ExecuteSQLQueryAsCollection(credentials, sql);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsCollection(credentials, sql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsCollection</see>
        /// </summary>
        public override IList<TResult> ExecuteSQLQueryAsCollection<TResult>(
            DBSession s,
            string sql)
        {
            // Generic collection variant; TResult is forwarded explicitly to the hooks and the
            // interceptor.
            IList<TResult> result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteSQLQueryAsCollection<TResult>(s, sql);
                }

                // Element conversion to TResult is left to the interceptor.
                result = _interceptor.ExecuteSQLQueryAsCollection<TResult>(s, sql);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsCollection<TResult>(s, sql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsDataSet</see>
        /// </summary>
        public override DataSet ExecuteSQLQueryAsDataSet(
            DBSession s,
            string sql,
            string tableName,
            bool convertUtcToLocal = false)
        {
            // The default of false for convertUtcToLocal applies only to calls made through a
            // DataAccessLocal reference. Calls through a base reference take that declaration's
            // default.
            DataSet result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    // The conversion flag also reaches the observer along with the table name.
                    Observer.PreExecuteSQLQueryAsDataSet(s, sql, tableName, convertUtcToLocal);
                }

                // The DataSet comes from the interceptor and is returned without modification.
                result = _interceptor.ExecuteSQLQueryAsDataSet(s, sql, tableName, convertUtcToLocal);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsDataSet(s, sql, tableName, convertUtcToLocal);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsDataSet</see>
        /// </summary>
        public override DataSet ExecuteSQLQueryAsDataSet(
            SecurityCredentials credentials,
            string sql,
            string tableName,
            bool convertUtcToLocal = false)
        {
            // Credential variant of the single-table DataSet query, with the same
            // convertUtcToLocal default rule.
            DataSet result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteSQLQueryAsDataSet(credentials, sql, tableName, convertUtcToLocal);
                }

                // No session is opened or closed here; the credentials go straight to the
                // interceptor.
                result = _interceptor.ExecuteSQLQueryAsDataSet(credentials, sql, tableName, convertUtcToLocal);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsDataSet(credentials, sql, tableName, convertUtcToLocal);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsDataSet</see>
        /// </summary>
        public override DataSet ExecuteSQLQueryAsDataSet(
            DBSession s,
            string sql,
            string[] tables,
            bool convertUtcToLocal = false)
        {
            // Multi-table session variant. The array of table names is passed by reference, so the
            // same array reaches both hooks and the interceptor.
            DataSet result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteSQLQueryAsDataSet(s, sql, tables, convertUtcToLocal);
                }

                // A null or empty table array is forwarded without a check.
                result = _interceptor.ExecuteSQLQueryAsDataSet(s, sql, tables, convertUtcToLocal);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsDataSet(s, sql, tables, convertUtcToLocal);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ExecuteSQLQueryAsDataSet</see>
        /// </summary>
        public override DataSet ExecuteSQLQueryAsDataSet(
            SecurityCredentials credentials,
            string sql,
            string[] tables,
            bool convertUtcToLocal = false)
        {
            // Credential variant of the multi-table DataSet query.
            DataSet result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteSQLQueryAsDataSet(credentials, sql, tables, convertUtcToLocal);
                }

                // The same table array and flag go to the interceptor that the pre-hook saw.
                result = _interceptor.ExecuteSQLQueryAsDataSet(credentials, sql, tables, convertUtcToLocal);

                if (Observer != null)
                {
                    Observer.PostExecuteSQLQueryAsDataSet(credentials, sql, tables, convertUtcToLocal);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
		///		<see>AbstractDataAccess.ExecuteNamedQuery</see>
		/// </summary>
		public override IList ExecuteNamedQuery(
            SecurityCredentials credentials,
            string queryName,
            IList parms)
		{
            // Runs a query by name. The name and parameter list go unchanged to the hooks and the
            // interceptor.
            IList result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteNamedQuery(credentials, queryName, parms);
                }

                // An unknown name is not detected here; any error comes from the interceptor and
                // is passed on or wrapped.
                result = _interceptor.ExecuteNamedQuery(credentials, queryName, parms);

                if (Observer != null)
                {
                    Observer.PostExecuteNamedQuery(credentials, queryName, parms);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
		///		<see>AbstractDataAccess.ExecuteNamedQuery</see>
		/// </summary>
		public override IList ExecuteNamedQuery(
            DBSession s,
            string queryName, 
            IList parms)
		{
            // Session variant of ExecuteNamedQuery.
            IList result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreExecuteNamedQuery(s, queryName, parms);
                }

                // Runs within the caller's session, which stays open afterwards.
                result = _interceptor.ExecuteNamedQuery(s, queryName, parms);

                if (Observer != null)
                {
                    Observer.PostExecuteNamedQuery(s, queryName, parms);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

		/// <summary>
		///		<see>AbstractDataAccess.GetNextGeneratedId</see>
		/// </summary>
		public override int GetNextGeneratedId(
            DBSession session, 
            string tableIdentifier)
		{
            // The next id comes straight from the interceptor for the given table identifier; this
            // wrapper adds no caching or counting of its own.
            int result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetNextGeneratedId(session, tableIdentifier);
                }

                // Each call goes to the interceptor, so two calls produce two separate requests
                // for an id.
                result = _interceptor.GetNextGeneratedId(session, tableIdentifier);

                if (Observer != null)
                {
                    Observer.PostGetNextGeneratedId(session, tableIdentifier);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }
	
		/// <summary>
		///		<see>AbstractDataAccess.OpenSession</see>
		/// </summary>
		public override DBSession OpenSession(
            SecurityCredentials credentials)
		{
            // Opens a session through the interceptor and hands it back. The wrapper keeps no
            // reference to it, so closing it with CloseSession is up to the caller.
            DBSession result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreOpenSession(credentials);
                }

                // The caller's credentials are passed as given, not the ones stored by OnInit.
                result = _interceptor.OpenSession(credentials);

                if (Observer != null)
                {
                    Observer.PostOpenSession(credentials);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.OpenSystemSession</see>
        /// </summary>
        public override DBSession OpenSystemSession(
            SecurityCredentials credentials)
        {
            // Opens a session through the interceptor's system-session path for the given
            // credentials, again without this wrapper keeping a reference.
            DBSession result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreOpenSystemSession(credentials);
                }

                // The returned session belongs to the caller; nothing here tracks or closes it.
                result = _interceptor.OpenSystemSession(credentials);

                if (Observer != null)
                {
                    Observer.PostOpenSystemSession(credentials);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.OpenSystemSession</see>
        /// </summary>
        public override DBSession OpenSystemSession(
            SecurityCredentials credentials, 
            ConnectionType connectionType)
        {
            // Adds a connection type to the system-session request, forwarded unchanged to both
            // hooks and the interceptor.
            DBSession result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreOpenSystemSession(credentials, connectionType);
                }

                // The connection type is not checked here; the interceptor decides how it is used.
                result = _interceptor.OpenSystemSession(credentials, connectionType);

                if (Observer != null)
                {
                    Observer.PostOpenSystemSession(credentials, connectionType);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.OpenSession</see>
        /// </summary>
        public override DBSession OpenSession(
            SecurityCredentials credentials,
            bool oneTimeUse)
        {
            // Adds the one-time-use flag, forwarded unchanged; what one-time use means is decided
            // by the interceptor.
            DBSession result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreOpenSession(credentials, oneTimeUse);
                }

                // The session is returned to the caller; this wrapper does not remember whether it
                // was opened for one-time use.
                result = _interceptor.OpenSession(credentials, oneTimeUse);

                if (Observer != null)
                {
                    Observer.PostOpenSession(credentials, oneTimeUse);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.OpenSession</see>
        /// </summary>
        public override DBSession OpenSession(
            SecurityCredentials credentials,
            bool oneTimeUse, 
            string connectionString)
        {
            // The connection string goes to the pre-hook and post-hook as well as the interceptor,
            // so any observer sees it in full.
            DBSession result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreOpenSession(credentials, oneTimeUse, connectionString);
                }

                // No part of the connection string is parsed or checked here.
                result = _interceptor.OpenSession(credentials, oneTimeUse, connectionString);

                if (Observer != null)
                {
                    Observer.PostOpenSession(credentials, oneTimeUse, connectionString);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.OpenSession</see>
        /// </summary>
        public override DBSession OpenSession(
            SecurityCredentials credentials,
            bool oneTimeUse,
            ConnectionType connectionType)
        {
            // Combines the one-time-use flag with a connection type; both reach the hooks and the
            // interceptor unchanged.
            DBSession result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreOpenSession(credentials, oneTimeUse, connectionType);
                }

                // The session comes back as the interceptor created it.
                result = _interceptor.OpenSession(credentials, oneTimeUse, connectionType);

                if (Observer != null)
                {
                    Observer.PostOpenSession(credentials, oneTimeUse, connectionType);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.OpenSession</see>
        /// </summary>
        public override DBSession OpenSession(
            SecurityCredentials credentials,
            bool oneTimeUse,
            ConnectionType connectionType,
            DBSession parent)
        {
            // Adds a parent session, passed by reference to the hooks and the interceptor; a null
            // parent is forwarded without a check.
            DBSession result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreOpenSession(credentials, oneTimeUse, connectionType, parent);
                }

                // Any link between the new session and the parent is made by the interceptor, not
                // by this wrapper.
                result = _interceptor.OpenSession(credentials, oneTimeUse, connectionType, parent);

                if (Observer != null)
                {
                    Observer.PostOpenSession(credentials, oneTimeUse, connectionType, parent);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.CloseSession</see>
        /// </summary>
        public override void CloseSession(
            DBSession s)
        {
            // Closes a session through the interceptor, with the same hooks and error handling as
            // the calls that opened it.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreCloseSession(s);
                }

                // A failed close is passed on or wrapped; the post-hook is then skipped and s is
                // left as the interceptor left it.
                _interceptor.CloseSession(s);

                if (Observer != null)
                {
                    Observer.PostCloseSession(s);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.CloseSession</see>
        /// </summary>
        public override void CloseSession(
            DBSession s,
            bool performFlush)
        {
            // Adds a flag that chooses whether the close flushes first, forwarded unchanged.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreCloseSession(s, performFlush);
                }

                // The flag value reaches the interceptor exactly as the pre-hook saw it.
                _interceptor.CloseSession(s, performFlush);

                if (Observer != null)
                {
                    Observer.PostCloseSession(s, performFlush);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.Connect</see>
        /// </summary>
        public override void Connect(
            DBSession s)
        {
            // Connects the given session through the interceptor; nothing is returned.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreConnect(s);
                }

                // The session object itself is reused; this wrapper creates no new session here.
                _interceptor.Connect(s);

                if (Observer != null)
                {
                    Observer.PostConnect(s);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.Disconnect</see>
        /// </summary>
        public override void Disconnect(
            DBSession s)
        {
            // Disconnects the given session; the session object stays with the caller afterwards.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreDisconnect(s);
                }

                // A failure surfaces as an exception, with the post-hook skipped.
                _interceptor.Disconnect(s);

                if (Observer != null)
                {
                    Observer.PostDisconnect(s);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.GetConnection</see>
        /// </summary>
        public override IDbConnection GetConnection(
            string connectionString)
        {
            // Obtains a raw connection for a connection string. The connection is returned to the
            // caller, and this wrapper neither opens, closes nor tracks it.
            IDbConnection result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetConnection(connectionString);
                }

                // The connection string goes unchanged to the interceptor and to both hooks.
                result = _interceptor.GetConnection(connectionString);

                if (Observer != null)
                {
                    Observer.PostGetConnection(connectionString);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.GetConnection</see>
        /// </summary>
        public override IDbConnection GetConnection(
            DBSession s)
        {
            // Obtains the connection behind a session; the session is passed in and not closed.
            IDbConnection result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetConnection(s);
                }

                // The IDbConnection is returned as given by the interceptor.
                result = _interceptor.GetConnection(s);

                if (Observer != null)
                {
                    Observer.PostGetConnection(s);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.GetDataAdapter</see>
        /// </summary>
        public override IDataAdapter GetDataAdapter(
            IDbConnection connection,
            string sql)
        {
            // Builds an adapter for a connection and SQL text through the interceptor. Both
            // arguments pass through unchanged.
            IDataAdapter result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetDataAdapter(connection, sql);
                }

                // The adapter is returned to the caller, and this wrapper keeps no reference to
                // it.
                result = _interceptor.GetDataAdapter(connection, sql);

                if (Observer != null)
                {
                    Observer.PostGetDataAdapter(connection, sql);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }
	
		/// <summary>
		///		<see>AbstractDataAccess.GetSession</see>
		/// </summary>
        public override DBSession GetSession(
            string key)
		{
            // Looks up a session by key through the interceptor. What happens for an unknown key
            // is decided there, and the result is returned as is.
            DBSession result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetSession(key);
                }

                // The key string is not checked here; a null key reaches the interceptor
                // unchanged.
                result = _interceptor.GetSession(key);

                if (Observer != null)
                {
                    Observer.PostGetSession(key);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.Flush</see>
        /// </summary>
        public override void Flush(
            DBSession s)
        {
            // Flushes the given session through the interceptor; nothing is returned.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreFlush(s);
                }

                // The session remains open after the flush, since this wrapper adds no close.
                _interceptor.Flush(s);

                if (Observer != null)
                {
                    Observer.PostFlush(s);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.IsDirty</see>
        /// </summary>
        public override bool IsDirty(
            DBSession s)
        {
            // An error during the check surfaces as an exception, never as a false result.
            bool result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreIsDirty(s);
                }

                // The dirty state is whatever the interceptor reports for s.
                result = _interceptor.IsDirty(s);

                if (Observer != null)
                {
                    Observer.PostIsDirty(s);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.DoesSessionContain</see>
        /// </summary>
        public override bool DoesSessionContain(
            DBSession s,
            object o)
        {
            // Reports whether s holds o. A failure raises an exception rather than returning
            // false.
            bool result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreDoesSessionContain(s, o);
                }

                // Both the session and the object pass through unchanged.
                result = _interceptor.DoesSessionContain(s, o);

                if (Observer != null)
                {
                    Observer.PostDoesSessionContain(s, o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.GetSessionState</see>
        /// </summary>
        public override ObjectState GetSessionState(
            DBSession s)
        {
            // The ObjectState comes from the interceptor for the given session and is returned
            // unchanged.
            ObjectState result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetSessionState(s);
                }

                // No state is cached here, so each call asks the interceptor again.
                result = _interceptor.GetSessionState(s);

                if (Observer != null)
                {
                    Observer.PostGetSessionState(s);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.BeginTransaction</see>
        /// </summary>
        public override DBTransaction BeginTransaction(
            DBSession s)
        {
            // Starts a transaction on the session. The returned DBTransaction is what
            // CommitTransaction, RollbackTransaction and the transaction checks below expect.
            DBTransaction result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreBeginTransaction(s);
                }

                // This wrapper keeps no reference to the transaction, so ending it is up to the
                // caller.
                result = _interceptor.BeginTransaction(s);

                if (Observer != null)
                {
                    Observer.PostBeginTransaction(s);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.BeginTransaction</see>
        /// </summary>
        public override DBTransaction BeginTransaction(
            DBSession s,
            IsolationLevel isolationLevel)
        {
            // Adds an isolation level from System.Data, forwarded unchanged to both hooks and the
            // interceptor.
            DBTransaction result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreBeginTransaction(s, isolationLevel);
                }

                // The requested level is not checked here.
                result = _interceptor.BeginTransaction(s, isolationLevel);

                if (Observer != null)
                {
                    Observer.PostBeginTransaction(s, isolationLevel);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.CommitTransaction</see>
        /// </summary>
        public override void CommitTransaction(
            DBTransaction t)
        {
            // Commits through the interceptor. A failure is passed on or wrapped, and
            // PostCommitTransaction is then not called.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreCommitTransaction(t);
                }

                // The transaction object is forwarded as given, including a null one.
                _interceptor.CommitTransaction(t);

                if (Observer != null)
                {
                    Observer.PostCommitTransaction(t);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.RollbackTransaction</see>
        /// </summary>
        public override void RollbackTransaction(
            DBTransaction t)
        {
            // Rolls back through the interceptor with the same hook pattern as the commit.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreRollbackTransaction(t);
                }

                // A failed rollback reaches the caller as an exception.
                _interceptor.RollbackTransaction(t);

                if (Observer != null)
                {
                    Observer.PostRollbackTransaction(t);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.IsSessionOpen</see>
        /// </summary>
        public override bool IsSessionOpen(
            DBSession s)
        {
            // An error during the check surfaces as an exception, never as a false answer.
            bool result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreIsSessionOpen(s);
                }

                // The open state is whatever the interceptor reports for s.
                result = _interceptor.IsSessionOpen(s);

                if (Observer != null)
                {
                    Observer.PostIsSessionOpen(s);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.IsValidTransaction</see>
        /// </summary>
        public override bool IsValidTransaction(
            DBTransaction t)
        {
            // Asks the interceptor whether t is usable; a failure throws rather than returning
            // false.
            bool result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreIsValidTransaction(t);
                }

                // The transaction object passes through unchanged.
                result = _interceptor.IsValidTransaction(t);

                if (Observer != null)
                {
                    Observer.PostIsValidTransaction(t);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.WasTransactionCommitted</see>
        /// </summary>
        public override bool WasTransactionCommitted(
            DBTransaction t)
        {
            // Reports the committed state from the interceptor; errors throw rather than yield
            // false.
            bool result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreWasTransactionCommitted(t);
                }

                // No transaction state is kept in this wrapper; each call asks again.
                result = _interceptor.WasTransactionCommitted(t);

                if (Observer != null)
                {
                    Observer.PostWasTransactionCommitted(t);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.WasTransactionRolledBack</see>
        /// </summary>
        public override bool WasTransactionRolledBack(
            DBTransaction t)
        {
            // Reports the rolled-back state from the interceptor; errors throw rather than yield
            // false.
            bool result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreWasTransactionRolledBack(t);
                }

                // The answer is returned exactly as the interceptor gives it.
                result = _interceptor.WasTransactionRolledBack(t);

                if (Observer != null)
                {
                    Observer.PostWasTransactionRolledBack(t);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.IsProxyInitialized</see>
        /// </summary>
        public override bool IsProxyInitialized(
            object o)
        {
            // Takes only the object, with no session or credentials. The answer comes from the
            // interceptor, and a failure throws.
            bool result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreIsProxyInitialized(o);
                }

                // The object is forwarded without a null check.
                result = _interceptor.IsProxyInitialized(o);

                if (Observer != null)
                {
                    Observer.PostIsProxyInitialized(o);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.EvictFromProviderCache</see>
        /// </summary>
        public override void EvictFromProviderCache(
            Type type)
        {
            // Evicts all cached entries for a type through the interceptor; nothing is returned.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreEvictFromProviderCache(type);
                }

                // Needs no session; the type alone is forwarded.
                _interceptor.EvictFromProviderCache(type);

                if (Observer != null)
                {
                    Observer.PostEvictFromProviderCache(type);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.EvictFromProviderCache</see>
        /// </summary>
        public override void EvictFromProviderCache(
            Type type,
            object id)
        {
            // Evicts a single type and id pair through the interceptor.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreEvictFromProviderCache(type, id);
                }

                // The id is forwarded unchanged and is not checked here.
                _interceptor.EvictFromProviderCache(type, id);

                if (Observer != null)
                {
                    Observer.PostEvictFromProviderCache(type, id);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.AddAssembly</see>
        /// </summary>
        public override void AddAssembly(
            string assemblyName)
        {
            // Registers an assembly by name through the interceptor. The name is forwarded as
            // given and not resolved here.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreAddAssembly(assemblyName);
                }

                // Any error in loading the assembly is passed on or wrapped in a
                // DataAccessException.
                _interceptor.AddAssembly(assemblyName);

                if (Observer != null)
                {
                    Observer.PostAddAssembly(assemblyName);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.SetConfigProperty</see>
        /// </summary>
        public override void SetConfigProperty(
            string propertyName,
            string propertyValue)
        {
            // Sets a configuration property through the interceptor; the name and value are
            // forwarded unchanged.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreSetConfigProperty(propertyName, propertyValue);
                }

                // No property names or values are checked here.
                _interceptor.SetConfigProperty(propertyName, propertyValue);

                if (Observer != null)
                {
                    Observer.PostSetConfigProperty(propertyName, propertyValue);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.GetConfigProperty</see>
        /// </summary>
        public override string GetConfigProperty(
            string propertyName)
        {
            // Reads a configuration property through the interceptor; an unknown name yields
            // whatever the interceptor returns.
            string result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetConfigProperty(propertyName);
                }

                // The value is not cached here, so each call asks again.
                result = _interceptor.GetConfigProperty(propertyName);

                if (Observer != null)
                {
                    Observer.PostGetConfigProperty(propertyName);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.GetMappedClass</see>
        /// </summary>
        public override MappedClass GetMappedClass(
            string className)
        {
            // Looks up mapping information for a class name through the interceptor; the result is
            // returned as is.
            MappedClass result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetMappedClass(className);
                }

                // The class name is forwarded without resolution or a check.
                result = _interceptor.GetMappedClass(className);

                if (Observer != null)
                {
                    Observer.PostGetMappedClass(className);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.GetDBSessionPoolStatuses</see>
        /// </summary>
        public override IList GetDBSessionPoolStatuses()
        {
            // Takes no arguments, so both hooks are called with none.
            IList result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetDBSessionPoolStatuses();
                }

                // The status list comes from the interceptor and is returned unchanged.
                result = _interceptor.GetDBSessionPoolStatuses();

                if (Observer != null)
                {
                    Observer.PostGetDBSessionPoolStatuses();
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

		/// <summary>
		/// <see>AbstractDataAccess.ToStoredDateTime</see> 
		/// </summary>
		public override DateTime ToStoredDateTime(
            DateTime localDateTime)
		{
            // DateTime is a value type, so the result is a separate value. This wrapper does not
            // inspect or change its Kind.
            DateTime result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreToStoredDateTime(localDateTime);
                }

                // Any conversion is done entirely by the interceptor.
                result = _interceptor.ToStoredDateTime(localDateTime);

                if (Observer != null)
                {
                    Observer.PostToStoredDateTime(localDateTime);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

		/// <summary>
		/// <see>AbstractDataAccess.ToStoredDateTime</see> 
		/// </summary>
        public override DateTime ToStoredDateTime(
            DateTime localDateTime,
            bool synchronizeWithServer)
		{
            // Adds a flag for synchronizing with the server, forwarded unchanged to the hooks and
            // the interceptor.
            DateTime result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreToStoredDateTime(localDateTime, synchronizeWithServer);
                }

                // The converted value is returned as the interceptor produced it.
                result = _interceptor.ToStoredDateTime(localDateTime, synchronizeWithServer);

                if (Observer != null)
                {
                    Observer.PostToStoredDateTime(localDateTime, synchronizeWithServer);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

		/// <summary>
		/// <see>AbstractDataAccess.ToLocalDateTime</see> 
		/// </summary>
        public override DateTime ToLocalDateTime(
            DateTime storedDateTime)
		{
            // Converts a stored time through the interceptor; the input's Kind is neither checked
            // nor set here.
            DateTime result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreToLocalDateTime(storedDateTime);
                }

                // The result is returned without further adjustment.
                result = _interceptor.ToLocalDateTime(storedDateTime);

                if (Observer != null)
                {
                    Observer.PostToLocalDateTime(storedDateTime);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

		/// <summary>
		/// <see>AbstractDataAccess.ToLocalDateTime</see> 
		/// </summary>
        public override DateTime ToLocalDateTime(
            DateTime storedDateTime,
            bool synchronizeWithServer)
		{
            // Adds the server-synchronization flag to the conversion, forwarded unchanged.
            DateTime result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreToLocalDateTime(storedDateTime, synchronizeWithServer);
                }

                // The interceptor alone decides the conversion for both flag values.
                result = _interceptor.ToLocalDateTime(storedDateTime, synchronizeWithServer);

                if (Observer != null)
                {
                    Observer.PostToLocalDateTime(storedDateTime, synchronizeWithServer);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

		/// <summary>
        ///		<see>AbstractDataAccess.GetCurrentServerTime</see>
		/// </summary>
        public override DateTime GetCurrentServerTime(
            bool localized)
		{
            // Gets the server time through the interceptor; the localized flag is forwarded
            // unchanged to the hooks and the interceptor.
            DateTime result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetCurrentServerTime(localized);
                }

                // No time is cached here, so each call asks again.
                result = _interceptor.GetCurrentServerTime(localized);

                if (Observer != null)
                {
                    Observer.PostGetCurrentServerTime(localized);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

		/// <summary>
		///		<see>AbstractDataAccess.BeginAutoLogActivity</see>
		/// </summary>
        public override void BeginAutoLogActivity(
            DBSession session)
		{
            // Starts automatic activity logging on the session through the interceptor. The
            // matching call is EndAutoLogActivity with the same session.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreBeginAutoLogActivity(session);
                }

                // The session is forwarded as given and is not closed.
                _interceptor.BeginAutoLogActivity(session);

                if (Observer != null)
                {
                    Observer.PostBeginAutoLogActivity(session);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

		/// <summary>
		///		<see>AbstractDataAccess.EndAutoLogActivity</see>
		/// </summary>
        public override void EndAutoLogActivity(
            DBSession session)
		{
            // Ends automatic activity logging on the session through the interceptor.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreEndAutoLogActivity(session);
                }

                // If the interceptor throws, the post-hook is skipped and the caller sees the
                // exception.
                _interceptor.EndAutoLogActivity(session);

                if (Observer != null)
                {
                    Observer.PostEndAutoLogActivity(session);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see>AbstractDataAccess.ConfigureDSN</see>
        /// </summary>
        public override bool ConfigureDSN(
            string driverName,
            DsnAction dsnAction,
            string attributes)
        {
            // Forwards the driver name, DSN action and attribute string unchanged. The boolean
            // result is the interceptor's answer.
            bool result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreConfigureDSN(driverName, dsnAction, attributes);
                }

                // An error surfaces as an exception rather than as a false result.
                result = _interceptor.ConfigureDSN(driverName, dsnAction, attributes);

                if (Observer != null)
                {
                    Observer.PostConfigureDSN(driverName, dsnAction, attributes);
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.CreateTrackItDSN</see>
        /// </summary>
        public override bool CreateTrackItDSN()
        {
            // Takes no arguments; both hooks are called with none, and the result comes straight
            // from the interceptor.
            bool result;

            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreCreateTrackItDSN();
                }

                // The boolean from the interceptor is returned unchanged.
                result = _interceptor.CreateTrackItDSN();

                if (Observer != null)
                {
                    Observer.PostCreateTrackItDSN();
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }

            return result;
        }

        /// <summary>
        ///		<see>AbstractDataAccess.CleanupDatabaseConnections</see>
        /// </summary>
        public override void CleanupDatabaseConnections()
        {
            // Takes no arguments and returns nothing. Both hooks and the interceptor are called
            // with none.
            try
            {
                Stopwatch stopWatch = Logging.Log.TraceIn(ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreCleanupDatabaseConnections();
                }

                // Any cleanup is done by the interceptor; this wrapper tracks no connections of
                // its own.
                _interceptor.CleanupDatabaseConnections();

                if (Observer != null)
                {
                    Observer.PostCleanupDatabaseConnections();
                }

                Logging.Log.TraceOut(ServiceLoggingCategory, stopWatch);
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

        /// <summary>
        ///		<see cref="AbstractDataAccess.Dispose"/>
        /// </summary>
        public override void Dispose()
        {
            // OnDispose catches its own exceptions, so GC.SuppressFinalize on the next line is
            // reached even when the interceptor fails to dispose.
            Dispose(true);
            // Keeps the finalizer from running for this wrapper; isDisposed would already turn
            // that second run into a no-op.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Disposes the object
        /// </summary>
        /// <param name="disposeManagedResources">
        ///     True if the objects supressfinalize method should be called, otherwise, false.
        /// </param>
        private void Dispose(bool disposeManagedResources)
        {
            // Makes repeated Dispose calls, or a Dispose followed by finalization, run OnDispose
            // only once per wrapper.
            if (!isDisposed)
            {
                // OnDispose is public and can also be called directly. Such direct calls do not
                // set isDisposed, so a later Dispose still runs it again.
                OnDispose();
                // Set after OnDispose returns. Since OnDispose catches its exceptions, the flag is
                // set even when interceptor cleanup failed.
                isDisposed = true;
            }
        }

        /// <summary>
        /// This function is called to initialize the behavior of the class instance
        /// and it will only be invoked once by the instance. For any sub-sequence
        /// service requests for this instance, OnReinit will be invoked instead.
        /// </summary>
        /// <param name="initData">
        ///     OnInit is a method that subclasses use to initialize themselves to
        ///     a clean and consistent state.
        /// </param>
        public override void OnInit(
            object initData)
        {
            // The cast happens before the try, so init data of another type throws
            // InvalidCastException without being wrapped. A null is accepted and stored as null
            // credentials, which are later passed to the implementation and interceptor
            // initializers.
            _credentials = (SecurityCredentials)initData;

            // Set-up order: get the implementation through the shared strategy, wrap it in a
            // DataAccessSecure proxy, take an interceptor from InterceptorHelper, initialize the
            // interceptor with the stored credentials, and only then give it the proxy as
            // SecureDelegator. Non-BaseException failures become a DataAccessException with
            // ComponentInitializationError and the class name, which is always DataAccessLocal
            // because the class is sealed.
            try
            {
                /* Initialize an instance of our internal implementation class. */
                InitializeInterceptorInstance();
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a proper exception
                throw new DataAccessException(e,
                    ErrorCode.ComponentInitializationError,
                    new object[] {
						GetType().Name
					});
            }
        }

        /// <summary>
        /// This function defines the client's intention of re-using a component instance's
        /// and to give the subclasses a chance to reset itself when it is being reused by 
        /// subsequent service requests.
        /// </summary>
        /// <param name="initData">
        ///     OnReinit is a method that sub-classes use to prepare themselves for reuse
        ///     by additional clients.
        /// </param>
        public override void OnReinit(
            object initData)
        {
            // Acts only when the strategy is already set up and is a
            // SingletonInstanceCreationStrategy. With any other strategy, or before the first
            // strategy set-up in the process, the call does nothing.
            if (IsCreationStrategyInitialized
             && CreationStrategy is SingletonInstanceCreationStrategy)
            {
                // The shared static lock keeps this from overlapping the strategy set-up and any
                // wrapper's OnRegister, OnDispose or OnRelease, which all take the same lock.
                lock (ObjectLock)
                {
                    // Asks the strategy again using the class name recorded at set-up. There is no
                    // try here, so a failed cast or lookup reaches the caller unwrapped.
                    NHibernateDataAccessImpl innerInstance = 
                        (NHibernateDataAccessImpl)CreationStrategy.GetInstance(ImplementationClassName);

                    // Reinitializes the implementation with the credentials this wrapper stored in
                    // OnInit; null if OnInit never ran on this wrapper.
                    innerInstance.OnReinit(_credentials);
                }
            }
        }

        /// <summary>
        /// This method initializes interceptor instance for this class.
        /// </summary>
        private void InitializeInterceptorInstance()
        {
            // Get an instance of our implementation class.
            NHibernateDataAccessImpl modelInstance = GetImplementationInstance();

            // Create a proxy instance for our IModel implementation object 
            // to be use by Interceptors to call methods in the actual implementation
            // instance.
            IDataAccessSecureDelegator proxy =
                new DataAccessSecure(modelInstance);

            // Get an instance of our interceptor object.
            _interceptor = InterceptorHelper.GetInterceptorInstance();

            // Initialize our interceptor instance.
            _interceptor.OnInit(_credentials);

            // Now plugin the proxy instance to our interceptor instance so that 
            // our interceptor can access the actual implementation.
            _interceptor.SecureDelegator = proxy;
        }

        /// <summary>
        /// Gets an instance of our actual implementation class.
        /// </summary>
        private NHibernateDataAccessImpl GetImplementationInstance()
        {
            // innerInstance stays null unless this call is the one that ran the singleton set-up.
            // strategyType, the one the embedded configuration file gives, is stamped on every
            // returned instance.
            NHibernateDataAccessImpl innerInstance = null;
            // Read on every call, outside the lock, even though only the first set-up uses it to
            // choose the strategy class. For an enum value named X, that set-up reads the
            // framework parameter XInstanceCreationStrategy and its Class attribute.
            InstanceCreationStrategyType strategyType
                = ConfigurationManager.DeploymentSpec.InstanceCreationStrategy;

            // Perform lazy initialization of our Component Creation Strategy.
            if (!IsCreationStrategyInitialized)
            {
                // Synchronize access to our strategy initialization.
                lock (ObjectLock)
                {
                    // Make sure that the creation strategy object is still not initialized
                    // so that the first thread that has the lock will be the only one to
                    // set it up. Otherwise, if we have 2 or more states that are not maintained
                    // by the singleton, we might end up having more than one singleton object.
                    if (!IsCreationStrategyInitialized)
                    {
                        // Determine the class of our implementation class
                        // as specified in our embedded configuration file.
                        ImplementationClassName
                            = ConfigurationManager.DeploymentSpec.ImplementationClass;

                        // Get the RAMP framework configuration section.
                        ConfigurationSection rampFrameworkConfigurationSection =
                            RampComponentConfiguration.GetComponentFrameworkConfigurationSection();

                        // Get the class of the strategy object to be used as specified
                        // in our RAMP framework configuration file.
                        string strategyClass =
                            rampFrameworkConfigurationSection.GetParameter(
                            Enum.GetName(typeof(InstanceCreationStrategyType), strategyType)
                            + "InstanceCreationStrategy").GetAttribute("Class").Value;

                        // Determine the proper type based on class obtained from above.
                        Type type = Type.GetType(strategyClass);

                        // Create an instance of our creation strategy object.
                        CreationStrategy = (IInstanceCreationStrategy)System.Activator.CreateInstance(type);

                        // Log the creation strategy object to be used.
                        Logging.Log.Debug(ServiceLoggingCategory,
                            "Using " + CreationStrategy + " to obtain instance of NHibernateDataAccessImpl");
                    }

                    // If CreationStrategy is still null throw an exception
                    if (CreationStrategy == null)
                    {
                        // The throw happens inside the lock before IsCreationStrategyInitialized
                        // is set, so the flag stays false and the next call repeats the whole
                        // set-up. An unknown class name fails earlier: Type.GetType returns null,
                        // Activator.CreateInstance then throws ArgumentNullException, and the flag
                        // is left false in that case too.
                        throw new DataAccessException(ErrorCode.ComponentInitializationError, new object[] { "DataAccess Strategy" });
                    }
                    // If the strategy object is a singleton let it create
                    // an instance of our class.
                    else if (CreationStrategy is SingletonInstanceCreationStrategy)
                    {
                        // Get an instance of our implementation class.
                        innerInstance = (NHibernateDataAccessImpl)
                            CreationStrategy.GetInstance(ImplementationClassName);

                        // Initialize our implementation class instance
                        innerInstance.OnInit(_credentials);
                    }

                    // Set the init flag so that we will no longer go through this.
                    IsCreationStrategyInitialized = true;
                }
            }

			// Create a new instance of our implementation class
			// if our inner instance is not yet instantiated.
			if (innerInstance == null)
			{
				// Get an instance of our implementation class.
				innerInstance = (NHibernateDataAccessImpl)
					CreationStrategy.GetInstance(ImplementationClassName);

				// Check if we need to initialize every time we create
				// a new instance of our implementation class
				if (CreationStrategy is AlwaysCreateInstanceCreationStrategy)
				{
					// Initialize our implementation class instance
					innerInstance.OnInit(_credentials);
				}
			}
			
            // Set the strategy used in creating this instance.
            innerInstance.CreationStrategyType = strategyType;

            // Traced cases: the first call with a singleton strategy returns the instance created
            // and initialized under the lock. Later calls skip that block and ask the strategy
            // again below. OnInit is called on that path only when the strategy is an
            // AlwaysCreateInstanceCreationStrategy. Every returned instance carries the strategy
            // type read from the deployment spec.
            return innerInstance;
        }

        /// <summary>
        /// This method is called when the controller calls the component framework's
        /// register method. Sub-classes that must initialize one time process should
        /// override this method to carry out theirs.
        /// </summary>
        public override void OnRegister()
        {
            // Unlike the data operations, this has no trace or observer hooks. It runs the
            // interceptor's registration while holding the shared static lock.
            try
            {
                lock (ObjectLock)
                {
                    // Requires OnInit first; a null interceptor ends in a DataAccessException
                    // wrapping the NullReferenceException.
                    _interceptor.OnRegister();
                }
            }
            catch (BaseException)
            {
                // Pass through any BaseException
                throw;
            }
            catch (Exception e)
            {
                // Wrap any other exception into a DataAccessException
                throw new DataAccessException(e);
            }
        }

		/// <summary>
		/// This method allow the clean up of object still held when end of request is invoked
        /// on this class instance. Typically, an object that is allocated during this life cycle
        /// between service requests has to be release here.
		/// OnDispose is part of the interface that allows for clean up of resources and state
        /// between service requests. This is so that pooling of Rich-Client objects can occur.
		/// </summary>
        public override void OnDispose()
        {
            // Unlike the data operations, this never rethrows. An exception from the interceptor
            // is at most logged, and the references are cleared in every case by the finally
            // block.
            try
            {
                // Takes the same static lock as strategy set-up, OnReinit, OnRegister and
                // OnRelease, so interceptor teardown never overlaps those calls from any wrapper.
                lock (ObjectLock)
                {
                    // The null check lets this run before OnInit, or again after the finally below
                    // has already cleared the field.
                    if (_interceptor != null)
                    {
                        // A failure here skips resetting the flag below and goes to the catch.
                        _interceptor.OnDispose();
                    }

                    // A successful dispose re-arms the warning. The flag is static and shared by
                    // all wrappers: two wrappers failing one after another log one warning, but a
                    // success in between makes the second failure log again.
                    logOnDisposeError = true;
                }
            }
			catch ( Exception e )
			{
                // Log this exception if not previously logged.
                if (logOnDisposeError == true)
                {
                    // Only the exception message is logged, not the exception type or stack trace.
                    Logging.Log.Warn(ServiceLoggingCategory,
                        "Problems disposing Local Wrapper. Details: " + e.Message);

                    // Silences further dispose warnings from any wrapper until a dispose succeeds.
                    logOnDisposeError = false;
                }
			}
			finally
			{
                // Simplify access by freeing the reference back to the memory manager.
                _interceptor = null;

                // Also we need to release our observer instance 
                // if we have some so that we can rid of any reference
                // to that instance.
                Observer = null;
			}
        }

        /// <summary>
        /// This method allow the clean up of object still held when this class instance
        /// is being taken out of action. Typically, this result from the client calling
        /// the release method of the controller.
        /// OnRelease is part of the interface that allows for clean up of resources and state
        /// when an implementation class is being removed from action.
        /// </summary>
		public override void OnRelease()
		{
            // There is no finally here, so unlike OnDispose the interceptor and observer stay
            // referenced after a release. A failure is swallowed and logged at most once until a
            // release succeeds.
            try
            {
                // Shares the static lock with OnDispose, OnRegister, OnReinit and strategy set-up.
                lock (ObjectLock)
                {

                    // The null check lets a release run before OnInit or after OnDispose without
                    // calling into a missing interceptor.
                    if (_interceptor != null)
                    {
                        // A failure here skips resetting the flag below and goes to the catch.
                        _interceptor.OnRelease();
                    }

                    // A successful release re-arms the warning for every wrapper, since the flag
                    // is static.
                    logOnReleaseError = true;
                }
            }
            catch (Exception e)
            {
                // Log this exception if not previously logged.
                if ( logOnReleaseError == true )
                {
                    // Only the message is logged; the exception itself is not rethrown, so callers
                    // of OnRelease never see it.
                    Logging.Log.Warn(ServiceLoggingCategory,
                        "Problems releasing Local Wrapper. Details: " + e.Message);

                    // Silences further release warnings from all wrappers until a release
                    // succeeds.
                    logOnReleaseError = false;
                }
            }
		}
	}
}
