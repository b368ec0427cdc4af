/*
 * Drives DataAccessLocal through its lifecycle as a caller would, mostly on the instance shared by
 * the "Component" collection fixture. Any test that sets state on that instance puts it back in a
 * finally block, and shared property keys get a GUID suffix so tests stay apart. Settings that
 * static state reads only once are tested through FreshCopy. FreshCopy loads this assembly and the
 * component again into their own load context and points AppContext.BaseDirectory at a temporary
 * folder holding an edited settings file. Private members such as _interceptor, impl and
 * CreationStrategyType are read through reflection and dynamic, because the copy's types cannot be
 * cast to this context's types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Xml.Linq;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// The component's lifecycle as a calling program drives it (OnInit, OnRegister, OnReinit, OnRelease,
    /// OnDispose, Dispose, the finalizer), the caller's observer, the wrapping rule, instance information and
    /// connection clean-up. What static state fixes for the process (creation strategy, interceptor class,
    /// settings already read) is tested on a fresh copy of the component, loaded with a settings file of its own.
    /// </summary>
    [Collection("Component")]
    public class LifecycleTests
    {
        /// <summary>
        /// The '+' marks a nested type. Written into a settings file, this name makes the fresh
        /// copy build NamedInterceptor from its own load of this assembly, so that interceptor has
        /// its own static Disposals.
        /// </summary>
        private const string NamedInterceptorClass =
            "TrackIt.Core.DataAccess.Tests.LifecycleTests+NamedInterceptor, TrackIt.Core.DataAccess.Tests";

        private readonly ComponentFixture _fixture;

        public LifecycleTests(ComponentFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void OnInit_JoinsTheSharedImplementationThroughTheDefaultInterceptor()
        {
            XDocument settings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "DataAccess.config"));
            var dal = new DataAccessLocal();
            dal.OnInit(new ComponentCredentials("lifecycle"));
            dal.OnRegister();

            Assert.Equal(typeof(DataAccessInterceptor), InterceptorOf(dal).GetType());
            Assert.Equal(Value(settings, "NHibernate/Dialect"), dal.GetConfigProperty("dialect"));
            Assert.Equal(Value(settings, "ConnectionInformation/Default/ConnectionString"), dal.GetConfigProperty("connection.connection_string"));
            // The property is set through the new instance and read back through the fixture's
            // instance. The assertion therefore holds only if both reach the same implementation.
            string key = "lifecycle." + Guid.NewGuid().ToString("N");
            dal.SetConfigProperty(key, "shared");
            Assert.Equal("shared", _fixture.DataAccess.GetConfigProperty(key));
            string name = "lifecycle-" + Guid.NewGuid().ToString("N");
            object id = dal.CreateObject(_fixture.Credentials, new TestItem { Name = name, Created = DateTime.UtcNow });
            // The row is read on a separate connection that bypasses the component, so the insert
            // must be visible outside the component's own session.
            Assert.Equal(name, _fixture.Sql("select Name from TestItem where Id = @id", ("@id", id)));

            dal.OnRelease();
            Assert.NotNull(dal.GetConfigProperty("dialect"));
            dal.Observer = new RecordingObserver();
            // Dispose is called twice, and the test expects no exception and the observer cleared.
            dal.Dispose();
            dal.Dispose();
            Assert.Null(dal.Observer);
            // After disposal the test expects DataAccessException wrapping a
            // NullReferenceException, while the shared implementation keeps answering through the
            // fixture's instance.
            Assert.IsType<NullReferenceException>(Assert.Throws<DataAccessException>(() => dal.GetConfigProperty("dialect")).InnerException);
            Assert.Equal(Value(settings, "NHibernate/Dialect"), _fixture.DataAccess.GetConfigProperty("dialect"));
            Assert.IsType<NullReferenceException>(Assert.Throws<DataAccessException>(() => new DataAccessLocal().OnRegister()).InnerException);
        }

        [Fact]
        public void OnReinit_ReinitialisesTheSharedImplementationFromTheSettings()
        {
            string key = "lifecycle." + Guid.NewGuid().ToString("N");
            _fixture.DataAccess.SetConfigProperty(key, "before");
            var dal = new DataAccessLocal();
            dal.OnInit(new ComponentCredentials("reinit"));

            // OnReinit gets a string instead of credentials. The test still expects the shared
            // implementation to be rebuilt from the settings, which drops the "before" key for
            // every instance, the fixture's included.
            dal.OnReinit("not credentials");

            Assert.Null(_fixture.DataAccess.GetConfigProperty(key));
            Assert.Equal("NHibernate.Dialect.MsSql2000Dialect", _fixture.DataAccess.GetConfigProperty("dialect"));
            Assert.Equal(1, _fixture.DataAccess.ExecuteSQLQueryAsUniqueResult<int>(_fixture.Credentials, "select 1"));
        }

        [Fact]
        public void CleanupDatabaseConnections_ClosesThePoolsConnections()
        {
            DataAccessLocal dal = _fixture.DataAccess;
            // One session is opened with false and one with the default argument. Because
            // PooledConnection has already closed both sessions, connections still Open after that
            // are the ones held by the pool.
            IDbConnection transactional = PooledConnection(dal.OpenSession(_fixture.Credentials, false));
            IDbConnection report = PooledConnection(dal.OpenSession(_fixture.Credentials));
            Assert.Equal(ConnectionState.Open, transactional.State);
            Assert.Equal(ConnectionState.Open, report.State);

            dal.CleanupDatabaseConnections();

            Assert.Equal(ConnectionState.Closed, transactional.State);
            Assert.Equal(ConnectionState.Closed, report.State);
            // After clean-up the pool gives out a different, open connection object.
            IDbConnection next = PooledConnection(dal.OpenSession(_fixture.Credentials, false));
            Assert.NotSame(transactional, next);
            Assert.Equal(ConnectionState.Open, next.State);
        }

        [Fact]
        public void Observer_IsToldBeforeAndAfterEachOperation()
        {
            var observer = new RecordingObserver();
            var item = new TestItem { Name = "observed-" + Guid.NewGuid().ToString("N"), Created = DateTime.UtcNow };
            // The observer is set on the shared instance and removed in finally, so later tests on
            // the fixture are not recorded.
            _fixture.DataAccess.Observer = observer;
            try
            {
                _fixture.DataAccess.CreateObject(_fixture.Credentials, item);
                _fixture.DataAccess.GetConfigProperty("dialect");
            }
            finally
            {
                _fixture.DataAccess.Observer = null;
            }

            // The Pre call sees Id 0 and the Post call sees the key generated by the insert. For
            // example, "PreCreateObject 0" is followed by "PostCreateObject 42" when the insert
            // assigns 42.
            Assert.Equal(new[] { "PreCreateObject 0", "PostCreateObject " + item.Id, "PreGetConfigProperty dialect", "PostGetConfigProperty dialect" }, observer.Calls);
            Assert.NotEqual(0, item.Id);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Operation_PassesFrameworkExceptionsAndWrapsOthers(bool framework)
        {
            Exception thrown = framework
                ? new FrameworkException(new Exception("cause"), ErrorCode.ConfigurationError)
                : new InvalidOperationException("not the framework's");
            _fixture.DataAccess.Observer = new RecordingObserver { Throw = thrown };
            try
            {
                Exception caught = Assert.ThrowsAny<Exception>(() => _fixture.DataAccess.GetConfigProperty("dialect"));
                // A FrameworkException must arrive unchanged. Any other exception must arrive as
                // the InnerException of a DataAccessException, and in both cases it is the very
                // object thrown.
                Assert.Same(thrown, framework ? caught : Assert.IsType<DataAccessException>(caught).InnerException);
            }
            finally
            {
                _fixture.DataAccess.Observer = null;
            }
        }

        [Fact]
        public void InstanceInformation_HostAndPort_DescribeTheLocalComponent()
        {
            DataAccessLocal dal = _fixture.DataAccess;
            InstanceInformation info = dal.GetInstanceInformation();

            Assert.Equal(
                new[] { "N/A", "DataAccess", "Component", "N/A", "localhost", "N/A", "N/A",
                    "TrackIt.Core.DataAccess.NHibernateDataAccessImpl.NHibernateDataAccessImpl, TrackIt.Core.DataAccess",
                    "Local", typeof(DataAccessLocal).Assembly.GetName().Version.ToString() },
                new[] { info.ApplicationName, info.ComponentName, info.ComponentType, info.InstanceName, info.HostName,
                    info.ProcessId, info.Endpoint, info.ImplementationClassName, info.InstanceType, info.Version });
            // A separately constructed instance returns the same InstanceInformation object, so
            // the information is held once rather than per instance.
            Assert.Same(info, new DataAccessLocal().GetInstanceInformation());
            dal.Host = "elsewhere";
            dal.Port = 1433;
            // The setters have no visible effect: Host still reads the machine name and Port reads
            // -1.
            Assert.Equal(Environment.MachineName, dal.Host);
            Assert.Equal(-1, dal.Port);
        }

        [Theory]
        [InlineData("Singleton", null, null, null)]
        [InlineData("PerMethodCall", NamedInterceptorClass, "NHibernate.Dialect.MsSql2005Dialect", "Data Source=127.0.0.1,14399;Encrypt=false")]
        public void FreshCopy_FollowsItsSettingsFile(string strategy, string interceptor, string dialect, string connectionString)
        {
            // The shipped file is edited in memory. A null row value keeps the shipped setting,
            // and a missing interceptor becomes an empty attribute rather than a removed one.
            XDocument settings = ShippedSettings();
            SetValue(settings, "DeploymentSpec/InstanceCreationStrategy", strategy);
            SetValue(settings, "DeploymentSpec/InterceptorClass", interceptor ?? "");
            SetValue(settings, "NHibernate/Dialect", dialect ?? Value(settings, "NHibernate/Dialect"));
            SetValue(settings, "ConnectionInformation/Default/ConnectionString", connectionString ?? Value(settings, "ConnectionInformation/Default/ConnectionString"));

            using (var copy = new FreshCopy(settings))
            {
                // dynamic is needed because these objects are of the copy's DataAccessLocal type,
                // which is a different Type from this context's.
                dynamic first = copy.NewDataAccess();
                dynamic second = copy.NewDataAccess();

                // Types are compared by FullName, because the copy's NamedInterceptor is not the
                // same Type object as this context's.
                Assert.Equal(interceptor == null ? typeof(DataAccessInterceptor).FullName : typeof(NamedInterceptor).FullName, InterceptorOf(first).GetType().FullName);
                Assert.Equal(Value(settings, "NHibernate/Dialect"), (string)second.GetConfigProperty("dialect"));
                Assert.Equal(Value(settings, "ConnectionInformation/Default/ConnectionString"), (string)second.GetConfigProperty("connection.connection_string"));
                first.SetConfigProperty("probe", "first");
                // With Singleton both instances share one implementation, so the probe set through
                // the first is seen by the second. With PerMethodCall the second instance gives
                // null.
                Assert.Equal(strategy == "Singleton" ? "first" : null, (string)second.GetConfigProperty("probe"));
                Assert.Equal(strategy, CreationStrategyOf(second));
            }
        }

        [Fact]
        public void Disposal_NeverThrowsToTheCaller_NorOnTheFinalizerThread()
        {
            XDocument settings = ShippedSettings();
            SetValue(settings, "DeploymentSpec/InterceptorClass", NamedInterceptorClass);
            using (var copy = new FreshCopy(settings))
            {
                dynamic dal = copy.NewDataAccess();
                // The counter is read from the copy's type, because this context's
                // NamedInterceptor.Disposals is a separate static field.
                FieldInfo disposals = InterceptorOf(dal).GetType().GetField(nameof(NamedInterceptor.Disposals));

                // OnRelease reaches an interceptor that throws, so the call passing, with the
                // instance still usable afterwards, shows the failure is kept from the caller.
                dal.OnRelease();
                Assert.NotNull((string)dal.GetConfigProperty("dialect"));
                dal.Dispose();
                dal.Dispose();
                // The count stays at 1 after two Dispose calls, so the second call does not reach
                // the interceptor again.
                Assert.Equal(1, (int)disposals.GetValue(null));
                DropInitialisedInstance(copy);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The second disposal comes from the finalizer of the dropped instance. Its
                // interceptor throws there too, and the test run survives that only if the
                // exception never leaves the finalizer thread.
                Assert.Equal(2, (int)disposals.GetValue(null));
            }
        }

        /// <summary>
        /// NoInlining keeps the created instance confined to this frame, so no caller local can
        /// keep it reachable when GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DropInitialisedInstance(FreshCopy copy)
        {
            copy.NewDataAccess();
        }

        /// <summary>Connects the session, takes its pooled connection and closes the session (the connection goes back to the pool).</summary>
        private IDbConnection PooledConnection(DBSession s)
        {
            s.Connect();
            IDbConnection connection = _fixture.DataAccess.GetConnection(s);
            // The connection is captured before the session closes, so the caller can still check
            // its state after the connection is back in the pool.
            _fixture.DataAccess.CloseSession(s, false);
            return connection;
        }

        private static object InterceptorOf(object dal)
        {
            return dal.GetType().GetField("_interceptor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dal);
        }

        /// <summary>The creation strategy stamped on the implementation behind a DataAccessLocal.</summary>
        private static string CreationStrategyOf(object dal)
        {
            // SecureDelegator is read dynamically as a property, impl as a private field. The
            // ToString result of CreationStrategyType must match the strategy text in the settings
            // file, such as "Singleton".
            object secure = ((dynamic)InterceptorOf(dal)).SecureDelegator;
            object implementation = secure.GetType().GetField("impl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(secure);
            return implementation.GetType().GetProperty("CreationStrategyType").GetValue(implementation).ToString();
        }

        private static XElement Element(XDocument settings, string path)
        {
            // Paths start below Root/DataAccess. "NHibernate/Dialect", for example, reaches
            // Root/DataAccess/NHibernate/Dialect. A missing step throws NullReferenceException at
            // the next Element call.
            XElement e = settings.Root.Element("DataAccess");
            foreach (string name in path.Split('/'))
            {
                e = e.Element(name);
            }
            return e;
        }

        private static string Value(XDocument settings, string path)
        {
            // The explicit string cast of an XAttribute gives null when there is no Value
            // attribute.
            return (string)Element(settings, path).Attribute("Value");
        }

        private static void SetValue(XDocument settings, string path, string value)
        {
            Element(settings, path).SetAttributeValue("Value", value);
        }

        /// <summary>The settings file the component ships (src/DataAccess.config).</summary>
        private static XDocument ShippedSettings()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "src", "DataAccess.config")))
            {
                // BaseDirectory ends with a separator, and GetDirectoryName would then return the
                // same folder. Trimming first makes each pass climb one level. If
                // src/DataAccess.config is never found, the root's parent is null and Path.Combine
                // throws.
                dir = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(dir));
            }
            return XDocument.Load(Path.Combine(dir, "src", "DataAccess.config"));
        }

        /// <summary>
        /// A second copy of the component and of this assembly in a load context of their own (fresh static
        /// state), reading the given settings: the application's base directory points at a folder holding them
        /// until disposed.
        /// </summary>
        private sealed class FreshCopy : AssemblyLoadContext, IDisposable
        {
            private const string BaseDirectoryKey = "APP_CONTEXT_BASE_DIRECTORY";
            private readonly string _bin = AppContext.BaseDirectory;
            /// <summary>
            /// These initialisers run before the constructor body, so _bin and _previous capture
            /// the real base directory before it is redirected.
            /// </summary>
            private readonly object _previous = AppContext.GetData(BaseDirectoryKey);
            private readonly string _folder = Path.Combine(Path.GetTempPath(), "trackit-fresh-" + Guid.NewGuid().ToString("N"));
            private readonly Assembly _component;

            public FreshCopy(XDocument settings)
            {
                Directory.CreateDirectory(_folder);
                settings.Save(Path.Combine(_folder, "DataAccess.config"));
                // AppContext.BaseDirectory reads this key, so the copy's component finds the
                // edited DataAccess.config. The trailing separator keeps the usual form of that
                // directory.
                AppContext.SetData(BaseDirectoryKey, _folder + Path.DirectorySeparatorChar);
                // This call goes through Load below, which loads the component again from the bin
                // folder, giving it fresh static state.
                _component = LoadFromAssemblyName(typeof(DataAccessLocal).Assembly.GetName());
            }

            /// <summary>A new DataAccessLocal of this copy, initialised with component credentials.</summary>
            public object NewDataAccess()
            {
                dynamic dal = Activator.CreateInstance(_component.GetType(typeof(DataAccessLocal).FullName));
                dal.OnInit(Activator.CreateInstance(_component.GetType(typeof(ComponentCredentials).FullName), "fresh"));
                return dal;
            }

            protected override Assembly Load(AssemblyName name)
            {
                bool ours = name.Name == typeof(DataAccessLocal).Assembly.GetName().Name || name.Name == GetType().Assembly.GetName().Name;
                // Returning null leaves every other assembly to the default context, so only the
                // component and this test assembly are duplicated.
                return ours ? LoadFromAssemblyPath(Path.Combine(_bin, name.Name + ".dll")) : null;
            }

            public void Dispose()
            {
                // Restoring the key points AppContext.BaseDirectory back at the bin folder for
                // later tests. The copy's assemblies stay loaded, since this context is not
                // collectible.
                AppContext.SetData(BaseDirectoryKey, _previous);
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>The caller's interceptor, named in a settings file: counts disposals and fails on them and on release.</summary>
        public class NamedInterceptor : DataAccessInterceptor
        {
            public static int Disposals;

            public override void OnDispose()
            {
                // Interlocked is used because one of the increments happens on the finalizer
                // thread. The count is taken before the throw, so a failing disposal is still
                // counted.
                System.Threading.Interlocked.Increment(ref Disposals);
                throw new InvalidOperationException("the interceptor's disposal fails");
            }

            public override void OnRelease()
            {
                throw new InvalidOperationException("the interceptor's release fails");
            }
        }

        /// <summary>The caller's observer: records its calls, and throws Throw from each Pre call when set.</summary>
        private sealed class RecordingObserver : AbstractDataAccessObserver
        {
            public readonly List<string> Calls = new List<string>();

            public Exception Throw { get; set; }

            public override void PreCreateObject(SecurityCredentials credentials, object o)
            {
                Calls.Add("PreCreateObject " + ((TestItem)o).Id);
            }

            public override void PostCreateObject(SecurityCredentials credentials, object o)
            {
                Calls.Add("PostCreateObject " + ((TestItem)o).Id);
            }

            public override void PreGetConfigProperty(string propertyName)
            {
                Calls.Add("PreGetConfigProperty " + propertyName);
                // The call is recorded before throwing, so a failed operation still shows its Pre
                // call.
                if (Throw != null)
                {
                    throw Throw;
                }
            }

            public override void PostGetConfigProperty(string propertyName)
            {
                Calls.Add("PostGetConfigProperty " + propertyName);
            }
        }
    }
}
