/*
 * Checks the connection pool's lending rules directly on small GrowableDBConnectionPool instances
 * and, in the last test, through DataAccessLocal sessions. NewPool builds a transactional pool
 * over the fixture's connection string with a given capacity, block mode and idle timeout. Tests
 * then Get and Return DBConnection handles and inspect the IDbConnection behind each one with
 * GetConnection, along with ConnectionsCount and UnusedConnectionsCount. Each pool is created in a
 * using block and disposed when its test ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// The component's connection pool rules, on a small GrowableDBConnectionPool over the stand-in
    /// (ConnectionBlockingTimeout is 1000 ms in the tests' settings).
    /// </summary>
    [Collection("Component")]
    public class PoolTests
    {
        private readonly ComponentFixture _fixture;

        public PoolTests(ComponentFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// timeoutInterval is the idle expiry in milliseconds. The expiry test passes 200 and sees
        /// the idle connection dropped, and the other tests keep the -1 default.
        /// </summary>
        private static GrowableDBConnectionPool NewPool(int capacity, BlockMode mode, long timeoutInterval = -1)
        {
            return new GrowableDBConnectionPool
            {
                ConnectionString = ComponentFixture.ConnectionString,
                Dialect = "NHibernate.Dialect.MsSql2000Dialect",
                Type = DBConnectionType.Transactional,
                Capacity = capacity,
                BlockMode = mode,
                TimeoutInterval = timeoutInterval
            };
        }

        [Fact]
        public void ReturnedConnectionIsReused_PoolGrowsToCapacity()
        {
            using (GrowableDBConnectionPool pool = NewPool(2, BlockMode.NonBlocking))
            {
                // The first Get opens a connection, so the pool holds one connection, in use.
                DBConnection first = pool.Get();
                Assert.Equal(ConnectionState.Open, pool.GetConnection(first).State);
                pool.Return(first);
                Assert.False(first.InUse);
                // A returned connection is lent again before a new one is opened, so the count
                // stays at 1.
                Assert.Same(first, pool.Get());
                Assert.Equal(1, pool.ConnectionsCount);

                // With the only pooled connection out again, Get opens a second one, which fills
                // the capacity of 2 and leaves none idle.
                DBConnection second = pool.Get();
                Assert.NotSame(first, second);
                Assert.NotSame(pool.GetConnection(first), pool.GetConnection(second));
                Assert.Equal(2, pool.ConnectionsCount);
                Assert.Equal(0, pool.UnusedConnectionsCount);
            }
        }

        [Fact]
        public void NonBlocking_FullPool_FailsAtOnce()
        {
            using (GrowableDBConnectionPool pool = NewPool(1, BlockMode.NonBlocking))
            {
                DBConnection only = pool.Get();
                var watch = Stopwatch.StartNew();
                // NonBlocking mode throws ConnectionPoolFullError at once. The 800 ms bound is
                // below the 1000 ms blocking timeout, so a blocking wait would fail the check.
                var full = Assert.Throws<DBConnectionUnavailableException>(() => pool.Get());
                Assert.Equal(DataAccessErrorCode.ConnectionPoolFullError, full.ErrorCode);
                Assert.InRange(watch.ElapsedMilliseconds, 0, 800);      // no blocking wait
                Assert.Equal(1, pool.ConnectionsCount);

                pool.Return(only);
                // Returning frees the slot, and the same object is lent again.
                Assert.Same(only, pool.Get());
            }
        }

        [Fact]
        public void Blocking_FullPool_TimesOutAfterConnectionBlockingTimeout()
        {
            using (GrowableDBConnectionPool pool = NewPool(1, BlockMode.Blocking))
            {
                pool.Get();
                // ConnectionsCount is still 1 afterwards, so the connection from the
                // connection-string overload is never counted as a pooled one, and handing it back
                // frees nothing.
                pool.Return(pool.Get(ComponentFixture.ConnectionString));      // a one-time connection closed: still full
                var watch = Stopwatch.StartNew();
                var timeout = Assert.Throws<DBConnectionUnavailableException>(() => pool.Get());
                Assert.Equal(DataAccessErrorCode.BlockingModeTimeoutError, timeout.ErrorCode);
                // The throw must come only after the blocking wait. The bound of 900 ms is a
                // little below the 1000 ms timeout.
                Assert.True(watch.ElapsedMilliseconds >= 900);
                Assert.Equal(1, pool.ConnectionsCount);
            }
        }

        [Fact]
        public void Blocking_FullPool_GetsConnectionReturnedWhileWaiting()
        {
            using (GrowableDBConnectionPool pool = NewPool(1, BlockMode.Blocking))
            {
                DBConnection only = pool.Get();
                // A thread-pool task returns the connection 300 ms later while this thread is
                // blocked in Get. Get then receives that same object, and the 200 ms check shows
                // that it waited.
                Task.Delay(300).ContinueWith(_ => pool.Return(only));
                var watch = Stopwatch.StartNew();
                Assert.Same(only, pool.Get());
                Assert.True(watch.ElapsedMilliseconds >= 200);
            }
        }

        [Fact]
        public void IdleConnectionPastTimeout_IsClosedAndDropped()
        {
            // The idle timeout is 200 ms. The loop polls for up to 5 s for the expiry to drop the
            // returned connection.
            using (GrowableDBConnectionPool pool = NewPool(2, BlockMode.NonBlocking, 200))
            {
                DBConnection busy = pool.Get();
                DBConnection idle = pool.Get();
                IDbConnection idleConnection = pool.GetConnection(idle);
                pool.Return(idle);
                var watch = Stopwatch.StartNew();
                while (pool.ConnectionsCount > 1 && watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(50);
                }
                Assert.Equal(1, pool.ConnectionsCount);
                // The expired connection is closed as well as removed, which is why its
                // IDbConnection was captured before Return.
                Assert.Equal(ConnectionState.Closed, idleConnection.State);
                Assert.Equal(ConnectionState.Open, pool.GetConnection(busy).State);   // in use: no timer

                // An expiry whose timer fired just before its connection was taken again leaves it alone.
                pool.GetType().GetMethod("DBConnectionHasExpired", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(pool, new object[] { busy, new DBConnectionExpirationEventArgs(200) });
                // The reflective call hands the in-use busy connection to the private expiry
                // handler, and busy must still be open afterwards.
                Assert.Equal(ConnectionState.Open, pool.GetConnection(busy).State);
            }
        }

        [Fact]
        public void ClosedIdleConnection_IsDroppedInsteadOfReused()
        {
            using (GrowableDBConnectionPool pool = NewPool(1, BlockMode.NonBlocking))
            {
                DBConnection first = pool.Get();
                pool.Return(first);
                // Closes the pooled connection while it sits idle, without telling the pool.
                pool.GetConnection(first).Close();

                // Get checks the state before reuse: the closed connection is removed and a new
                // one opened, so the count stays 1 at capacity 1.
                DBConnection next = pool.Get();
                Assert.NotSame(first, next);
                Assert.Equal(ConnectionState.Open, pool.GetConnection(next).State);
                Assert.Equal(1, pool.ConnectionsCount);
                // GetConnection returns null for a handle the pool no longer holds.
                Assert.Null(pool.GetConnection(first));
            }
        }
    
        [Fact]
        public void FullTransactionalPool_OneTimeSessionClosed_FreesItsPlace()
        {
            DataAccessLocal dal = _fixture.DataAccess;
            var credentials = new TrackIt.Core.Credential.SecurityCredentials("pool-" + Guid.NewGuid().ToString("N"));
            var open = new List<DBSession>();
            try
            {
                // Passing true opens the one-time session. It still takes one of the pool's
                // places, as the reopen after closing it shows.
                DBSession oneTime = dal.OpenSession(credentials, true);
                open.Add(oneTime);
                // Take every other connection of the pool: the next request waits and times out.
                var full = (DBConnectionUnavailableException)null;
                // The cap of 100 ends the loop if the pool never fills. In that case full stays
                // null and the ErrorCode check throws.
                while (full == null && open.Count < 100)
                {
                    try
                    {
                        open.Add(dal.OpenSession(credentials));
                    }
                    catch (DBConnectionUnavailableException e)
                    {
                        full = e;
                    }
                }
                // The application pool blocks, so filling it ends in BlockingModeTimeoutError
                // rather than ConnectionPoolFullError.
                Assert.Equal(DataAccessErrorCode.BlockingModeTimeoutError, full.ErrorCode);

                dal.CloseSession(oneTime, false);                       // its connection is closed, not pooled
                open.Add(dal.OpenSession(credentials));                 // a new connection in the freed place
            }
            finally
            {
                // Releases the sessions into the fixture's shared pool even when an assertion
                // fails.
                open.ForEach(s => dal.CloseSession(s, false));
            }
        }
    }
}
