/*
 * Picks the DataAccessInterceptor class for data access and returns a new instance of it on every
 * call. The class name is read from the deployment configuration once per process, under a lock
 * with a double check, and the resolved Type is kept in static fields. An empty or null name
 * leaves the Type null, so each call then builds the base DataAccessInterceptor. Errors during the
 * lookup surface as DataAccessException unless they already are a BaseException.
 */
namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl {
    using System;
    using System.Diagnostics;

    using TrackIt.Framework.ErrorHandling;
    using TrackIt.Utility.Common;

    [DebuggerNonUserCode]
    internal static class InterceptorHelper {
        /// <summary>
        /// Holds the resolved configured type. It stays null when no name is configured or the
        /// lookup failed, and a null value selects the base class below.
        /// </summary>
        private static Type _interceptorClassReflectedType;
        private static bool _interceptorClassInitialized;
        private static object _interceptorCreationLock = new object();

        public static DataAccessInterceptor GetInterceptorInstance() {
            if (!_interceptorClassInitialized) {
                lock (_interceptorCreationLock) {
                    if (!_interceptorClassInitialized) {
                        // The flag is set once the lookup has ended, so calls arriving meanwhile
                        // wait for the configured type; if resolving it throws, later calls skip
                        // the lookup and return the default interceptor instead of retrying.
                        try {
                            string interceptorClassName = null;
                            interceptorClassName = ConfigurationManager.DeploymentSpec.InterceptorClass;

                            if (ValueUtility.IsNotEmptyOrNullString(interceptorClassName)) {
                                // Type.GetType needs an assembly-qualified name unless the type
                                // lives in the calling assembly or mscorlib; without one it
                                // returns null and the throw below runs.
                                _interceptorClassReflectedType = Type.GetType(interceptorClassName);
                                if (_interceptorClassReflectedType == null) {
                                    throw new DataAccessException(ErrorCode.ComponentInitializationError, "Service Interceptor type: " + interceptorClassName);
                                }
                            }
                        } catch (BaseException) {
                            throw;
                        } catch (Exception ex) {
                            throw new DataAccessException(ex, ErrorCode.ComponentInitializationError, "Service Interceptor");
                        } finally {
                            _interceptorClassInitialized = true;
                        }
                    }
                }
            }

            DataAccessInterceptor interceptor = null;
            if (_interceptorClassReflectedType != null) {
                // Needs a public parameterless constructor; a configured type not derived from
                // DataAccessInterceptor fails at the cast with InvalidCastException.
                interceptor = (DataAccessInterceptor)Activator.CreateInstance(_interceptorClassReflectedType);
            } else {
                interceptor = new DataAccessInterceptor();
            }

            return interceptor;
        }
    }
}
