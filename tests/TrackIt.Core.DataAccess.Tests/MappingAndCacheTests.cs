/*
 * Exercises the shared fixture's DataAccessLocal on mapping metadata, configuration properties,
 * lazy proxies and second-level cache eviction, plus the standalone EventTimer. The helpers
 * CreateItem and ReadName each open and close a session of their own. Because of that, two reads
 * of the same item can only share a value through the provider cache, which is what the eviction
 * theory depends on. Rows are named with a fresh Guid because every test in the "Component"
 * collection shares one database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// Mapping metadata, configuration properties, lazy proxies, second-level cache eviction and
    /// the EventTimer helper.
    /// </summary>
    [Collection("Component")]
    public class MappingAndCacheTests
    {
        /// <summary>
        /// Supplied by the "Component" collection, so every test here works against the same
        /// DataAccessLocal and database.
        /// </summary>
        private readonly ComponentFixture _fixture;

        public MappingAndCacheTests(ComponentFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void GetMappedClassDescribesTheMappingOnceAndNullForAnUnmappedName()
        {
            DataAccessLocal dal = _fixture.DataAccess;
            MappedClass mapped = dal.GetMappedClass(typeof(TestItem).FullName);

            Assert.Null(mapped.SchemaName);
            Assert.Equal("TestItem", mapped.TableName);
            Assert.Equal(typeof(TestItem).FullName, mapped.ClassName);
            Assert.Equal("Id", mapped.IdentifierProperty.Name);
            // The identifier property heads the MappedProperties list, as the same instance and
            // not a copy.
            Assert.Same(mapped.IdentifierProperty, mapped.MappedProperties[0]);
            // Name|Type|Columns|Length|IsNullable|IsInsertable|IsUpdatable; a single column without a
            // length in the mapping carries NHibernate's default column length, 255.
            Assert.Equal(new[]
            {
                "Id|Int32|Id|255|False|True|True",
                "Version|Int32|Version|255|False|True|True",
                "Name|String|Name|100|False|True|True",
                "Amount|Int32|Amount|255|True|True|True",
                "Budget|Int32|Budget|255|True|True|True",
                "Created|DateTime|Created|255|True|True|True",
                "LockedBy|String|LockedBy|50|True|True|True",
                "Notes|" + typeof(ICollection<TestNote>).FullName + "(" + typeof(TestItem).FullName + ".Notes)||0|True|True|False",
            }, mapped.MappedProperties.Select(p => string.Join("|", p.Name, p.Type, string.Join(",", p.Columns),
                p.Length, p.IsNullable, p.IsInsertable, p.IsUpdatable)));

            // A second call returns the very same MappedClass, so the description is kept per
            // class name rather than rebuilt.
            Assert.Same(mapped, dal.GetMappedClass(typeof(TestItem).FullName));
            // An unmapped class name gives null rather than an exception.
            Assert.Null(dal.GetMappedClass("TrackIt.Core.DataAccess.Tests.NotMapped"));
        }

        [Fact]
        public void ConfigPropertiesSetBeforeTheConfigurationIsBuiltReachItAndAreSetOncePerInit()
        {
            DataAccessLocal dal = _fixture.DataAccess;
            // The configuration NHibernate was actually built from; the asserts show the values
            // set in OnInit arrived there.
            NHibernate.Cfg.Configuration built = SessionManager.Instance().Configuration;

            // OnInit sets the settings' values through SetConfigProperty before it builds the configuration.
            Assert.Equal("NHibernate.Cache.HashtableCacheProvider, NHibernate", dal.GetConfigProperty("cache.provider_class"));
            Assert.Equal("NHibernate.Cache.HashtableCacheProvider, NHibernate", built.GetProperty("cache.provider_class"));
            Assert.Equal("30", built.GetProperty("command_timeout"));

            // A Guid-based name is unset at first and can't clash with any other test's property.
            string name = "tests." + Guid.NewGuid().ToString("N");
            Assert.Null(dal.GetConfigProperty(name));
            dal.SetConfigProperty(name, "on");
            Assert.Equal("on", dal.GetConfigProperty(name));
            // A property can be set only once per init: the second set fails with an
            // ArgumentException wrapped in DataAccessException and leaves "on" in place.
            var e = Assert.Throws<DataAccessException>(() => dal.SetConfigProperty(name, "off"));
            Assert.IsType<ArgumentException>(e.InnerException);
            Assert.Equal("on", dal.GetConfigProperty(name));

            // AddAssembly only records the name: nothing loads it now.
            dal.AddAssembly("No.Such.Assembly." + name);
            // Mapping lookups still work after a bogus assembly name is recorded, which shows
            // nothing tried to load it.
            Assert.NotNull(dal.GetMappedClass(typeof(TestItem).FullName));
        }

        [Fact]
        public void IsProxyInitializedIsFalseForNullAndAnUntouchedProxyAndTrueOnceLoaded()
        {
            DataAccessLocal dal = _fixture.DataAccess;
            // The item is committed in a session of its own, so its row exists before the raw SQL
            // insert below refers to it.
            object id = CreateItem("proxy-" + Guid.NewGuid().ToString("N"));
            DBSession s = dal.OpenSession(_fixture.Credentials);
            try
            {
                // RetrieveObject hands back a loaded object; the note's item is a lazy proxy.
                object noteId = dal.GetNextGeneratedId(s, "TESTNOTE");
                _fixture.Sql("insert into TestNote (Id, Text, ItemId) values (@id, 'proxy', @item)", ("@id", noteId), ("@item", id));
                var proxy = ((TestNote)dal.RetrieveObject(s, typeof(TestNote), noteId)).Item;
                // Null counts as not initialized and does not throw.
                Assert.False(dal.IsProxyInitialized(null));
                Assert.False(dal.IsProxyInitialized(proxy));
                // Reading Name loads the proxy, so the next check sees it initialized.
                Assert.StartsWith("proxy-", proxy.Name);
                Assert.True(dal.IsProxyInitialized(proxy));
            }
            finally
            {
                dal.CloseSession(s);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnEvictedEntityIsReadFromTheDatabaseAgain(bool byId)
        {
            DataAccessLocal dal = _fixture.DataAccess;
            string name = "cache-" + Guid.NewGuid().ToString("N");
            object id = CreateItem(name);
            // This first read puts the item in the second-level cache.
            Assert.Equal(name, ReadName(id));

            // Changes the row behind NHibernate's back, so only a database read can see the new
            // name.
            _fixture.Sql("update TestItem set Name = @name where Id = @id", ("@name", name + "-changed"), ("@id", id));
            // Still the old name, although ReadName uses a new session: the value comes from the
            // provider cache.
            Assert.Equal(name, ReadName(id));

            if (byId)
            {
                // Evicts only this item's cache entry.
                dal.EvictFromProviderCache(typeof(TestItem), id);
            }
            else
            {
                // Evicts every cached TestItem.
                dal.EvictFromProviderCache(typeof(TestItem));
            }
            Assert.Equal(name + "-changed", ReadName(id));
        }

        [Fact]
        public void EventTimerExpiresAfterItsIntervalAndStaysExpired()
        {
            using (var timer = new EventTimer(200))
            {
                Stopwatch watch = Stopwatch.StartNew();
                Assert.False(timer.IsExpired);
                // Polls, capped at 5 s, so a timer that never fires fails the assert below instead
                // of hanging the run.
                while (!timer.IsExpired && watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(5);
                }
                // The 150 ms lower bound leaves room for timer slack under the 200 ms interval.
                Assert.InRange(watch.ElapsedMilliseconds, 150, 5000);
                // Expiry is sticky: it still holds 500 ms later.
                Thread.Sleep(500);
                Assert.True(timer.IsExpired);
            }
        }

        [Fact]
        public void DisposedEventTimerNeverExpires()
        {
            var timer = new EventTimer(100);
            // Disposed before its 100 ms interval elapses, so it never reaches the expired state.
            timer.Dispose();
            Thread.Sleep(400);
            Assert.False(timer.IsExpired);
        }

        private object CreateItem(string name)
        {
            DataAccessLocal dal = _fixture.DataAccess;
            DBSession s = dal.OpenSession(_fixture.Credentials);
            object id = dal.CreateObject(s, new TestItem { Name = name, Created = DateTime.UtcNow });
            // The row must be in the database once this returns, since callers update it with raw
            // SQL.
            dal.CloseSession(s, true);
            return id;
        }

        private string ReadName(object id)
        {
            DataAccessLocal dal = _fixture.DataAccess;
            DBSession s = dal.OpenSession(_fixture.Credentials);
            try
            {
                // A new session per read keeps the first-level cache out of play between reads.
                return ((TestItem)dal.RetrieveObject(s, typeof(TestItem), id)).Name;
            }
            finally
            {
                dal.CloseSession(s);
            }
        }
    }
}
