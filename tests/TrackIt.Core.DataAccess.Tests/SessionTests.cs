/*
 * Exercises DataAccessLocal sessions against a real SQL Server database shared through the
 * "Component" fixture. Each test opens sessions with fresh per-call credentials. It then checks
 * the results two ways: through the data access layer, and through the fixture's direct SQL, which
 * reads written rows and the TI_SecurityContext row keyed by a connection's @@SPID. The fixture's
 * pools persist between tests, so pool counts are read before a step and compared after it rather
 * than against fixed numbers. Tests that might leave a connection held on a failed assertion close
 * their sessions in finally blocks.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Collections.Generic;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using TrackIt.Core.Security;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// Sessions through DataAccessLocal: the OpenSession forms, system sessions, close, connect and
    /// disconnect with the security context, the session queries, connections and adapters.
    /// </summary>
    [Collection("Component")]
    public class SessionTests
    {
        private readonly ComponentFixture _fixture;
        private readonly DataAccessLocal _dal;

        public SessionTests(ComponentFixture fixture)
        {
            _fixture = fixture;
            // Every test uses the fixture's single DataAccessLocal, so its pools and pooled
            // connections carry over from test to test.
            _dal = fixture.DataAccess;
        }

        private static SecurityCredentials User()
        {
            // A new GUID per call gives each test its own credential key, so context rows left by
            // other sessions can never match the one checked here.
            return new SecurityCredentials("user-" + Guid.NewGuid().ToString("N"));
        }

        private static TestItem NewItem()
        {
            // The unique name lets NameOf and the fixture's counts find exactly this row among
            // rows earlier tests left in TestItem.
            return new TestItem { Name = "session-" + Guid.NewGuid().ToString("N"), Amount = 1, Created = DateTime.UtcNow };
        }

        private object NameOf(TestItem item)
        {
            // Runs on the fixture's own connection, so it sees only rows already written by a
            // flush or a flushing close; the tests expect null when the row is not there yet.
            return _fixture.Sql("select Name from TestItem where Name = @name", ("@name", item.Name));
        }

        /// <summary>The stand-in's session id (@@SPID) of a connection.</summary>
        private static int Spid(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                // Runs on the given connection itself, so the value identifies that connection's
                // server session; tests use it to look up the context row and to tell whether two
                // sessions share one connection.
                command.CommandText = "select @@SPID";
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>The credential key SetSecurityContext recorded for a connection, or null.</summary>
        private object Context(int spid)
        {
            // A row here means the context was set on that connection and not yet dropped; tests
            // expect null after Disconnect, CloseSession or a one-time or system session.
            return _fixture.Sql("select CredentialKey from TI_SecurityContext where Spid = @spid", ("@spid", spid));
        }

        [Fact]
        public void OpenSession_ConnectsWithSecurityContext_DisconnectReturnsConnectionAndDropsIt()
        {
            SecurityCredentials user = User();
            // The default form opens a connected session on the transactional pool with its
            // security context already set.
            DBSession s = _dal.OpenSession(user);
            Assert.True(_dal.IsSessionOpen(s));
            Assert.Equal(DBConnectionType.Transactional, s.Type);
            Assert.True(s.IsConnected);
            IDbConnection connection = _dal.GetConnection(s);
            Assert.IsType<SqlConnection>(connection);
            Assert.Equal(ConnectionState.Open, connection.State);
            int spid = Spid(connection);
            Assert.Equal(user.Token, Context(spid));

            // Captured before Disconnect, because Disconnect clears s.DBConnection and the pooled
            // wrapper is still needed to check InUse.
            DBConnection pooled = s.DBConnection;
            _dal.Disconnect(s);
            Assert.Null(_dal.GetConnection(s));
            Assert.Null(s.DBConnection);
            Assert.False(pooled.InUse);                                 // back in the pool, still open
            Assert.Equal(ConnectionState.Open, connection.State);
            Assert.Null(Context(spid));                                 // DropSecurityContext ran
            Assert.True(_dal.IsSessionOpen(s));

            // Connect may take a different pooled connection, so the SPID is read afresh rather
            // than reusing spid.
            _dal.Connect(s);
            IDbConnection again = _dal.GetConnection(s);
            Assert.Equal(user.Token, Context(Spid(again)));
            _dal.CloseSession(s);
            Assert.False(_dal.IsSessionOpen(s));
            // again is the raw connection; CloseSession hands it back to the pool open and drops
            // its context row.
            Assert.Equal(ConnectionState.Open, again.State);            // pooled, not closed
            Assert.Null(Context(Spid(again)));
        }

        [Fact]
        public void OpenSession_OneTimeUse_ClosesItsConnectionAndSetsNoContext()
        {
            // The second argument asks for a one-time connection, which is closed on CloseSession
            // instead of being pooled.
            DBSession s = _dal.OpenSession(User(), true);
            Assert.True(s.OneTimeUse);
            IDbConnection connection = _dal.GetConnection(s);
            // One-time sessions get no SetSecurityContext call, so no context row exists for this
            // SPID.
            Assert.Null(Context(Spid(connection)));
            _dal.CloseSession(s);
            Assert.Equal(ConnectionState.Closed, connection.State);
        }

        [Fact]
        public void OpenSession_WithConnectionString_UsesOneTimeConnectionOnThatString()
        {
            // The extra Application Name makes the session's connection recognisable by its
            // connection string.
            string connectionString = ComponentFixture.ConnectionString + ";Application Name=t8-own-string";
            DBSession s = _dal.OpenSession(User(), true, connectionString);
            IDbConnection connection = _dal.GetConnection(s);
            Assert.Contains("t8-own-string", connection.ConnectionString);
            Assert.True(s.DBConnection.OneTimeUse);
            TestItem item = NewItem();
            _dal.CreateObject(s, item);
            // CloseSession flushes by default, so the pending create is written before the
            // connection is closed and the fixture then finds the row.
            _dal.CloseSession(s);
            Assert.Equal(item.Name, NameOf(item));
            Assert.Equal(ConnectionState.Closed, connection.State);
        }

        [Fact]
        public void OpenSession_Disconnected_TakesConnectionOnlyOnConnect()
        {
            SecurityCredentials user = User();
            // A Disconnected session is registered as open but holds no connection until Connect,
            // which also sets the context then.
            DBSession s = _dal.OpenSession(user, false, ConnectionType.Disconnected);
            Assert.True(_dal.IsSessionOpen(s));
            Assert.False(s.IsConnected);
            Assert.Null(_dal.GetConnection(s));
            _dal.Connect(s);
            Assert.Equal(user.Token, Context(Spid(_dal.GetConnection(s))));
            _dal.CloseSession(s);
        }

        [Fact]
        public void Connect_FailingToSetTheContext_GivesItsConnectionBackOnce()
        {
            // Credentials without a token: the security procedure refuses them after Connect took a connection.
            DBSession failed = _dal.OpenSession(new SecurityCredentials(null), false, ConnectionType.Disconnected);
            // Connect takes a pooled connection first and fails afterwards, in setting the
            // context.
            var e = Assert.ThrowsAny<DataAccessException>(() => _dal.Connect(failed));
            Assert.Equal(DataAccessErrorCode.SetCredentialError, e.ErrorCode);
            // holder takes a connection. If the failed Connect and then CloseSession each returned
            // the same connection, the pool would list it twice and could hand it to both holder
            // and next.
            DBSession holder = _dal.OpenSession(User());
            DBSession next = null;
            try
            {
                _dal.CloseSession(failed, false);
                next = _dal.OpenSession(User());
                Assert.NotSame(_dal.GetConnection(holder), _dal.GetConnection(next));
            }
            finally
            {
                // Cleanup closes without flushing, so nothing pending is written.
                _dal.CloseSession(holder, false);
                if (next != null)
                {
                    _dal.CloseSession(next, false);
                }
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpenSession_WithParent_ChildWorkReachesDatabaseWithParent(bool flush)
        {
            SecurityCredentials user = User();
            // Index 0 is the transactional pool; its session count before the parent opens is
            // compared after the parent closes.
            int sessions = ((DBSessionPoolStatus)_dal.GetDBSessionPoolStatuses()[0]).SessionCount;
            DBSession parent = _dal.OpenSession(user);
            DBSession child = _dal.OpenSession(user, false, ConnectionType.Connected, parent);
            Assert.True(child.IsChild);
            Assert.Contains(child, parent.ChildSessions);
            // The child holds no connection of its own; its SQL runs on the parent's connection,
            // shown by the matching @@SPID.
            Assert.Null(child.DBConnection);
            Assert.Equal(Spid(_dal.GetConnection(parent)), _dal.ExecuteSQLQueryAsUniqueResult<int>(child, "select @@SPID"));

            TestItem item = NewItem();
            _dal.CreateObject(child, item);
            // Nothing is flushed yet, so the fixture does not see the child's create.
            Assert.Null(NameOf(item));
            // Closing the parent decides the child's pending work too: flush true writes the row,
            // flush false drops it.
            _dal.CloseSession(parent, flush);
            Assert.Equal(flush ? item.Name : null, NameOf(item));
            Assert.Null(_dal.GetSession(child.SessionKey));            // the child left the pool with its parent
            // The count back at its starting value shows the child left the pool with the parent,
            // not just the parent alone.
            Assert.Equal(sessions, ((DBSessionPoolStatus)_dal.GetDBSessionPoolStatuses()[0]).SessionCount);
        }

        [Fact]
        public void OpenSystemSession_ComponentCredentials_OnReportPoolWithoutContext()
        {
            IList before = _dal.GetDBSessionPoolStatuses();
            // The fixture's own credentials are the ones a system session accepts.
            DBSession s = _dal.OpenSystemSession(_fixture.Credentials);
            Assert.Equal(DBConnectionType.Report, s.Type);
            // Index 1 is the report pool, which gains exactly this one session.
            Assert.Equal(((DBSessionPoolStatus)before[1]).SessionCount + 1, ((DBSessionPoolStatus)_dal.GetDBSessionPoolStatuses()[1]).SessionCount);
            // System sessions set no security context on their connection.
            Assert.Null(Context(Spid(_dal.GetConnection(s))));
            Assert.Same(s, _dal.GetSession(s.SessionKey));              // found in the report pool
            _dal.CloseSession(s);
        }

        [Fact]
        public void OpenSystemSession_OtherCredentials_RefusedBeforeAConnectionIsTaken()
        {
            // Fill the report pool: a further connection would wait ConnectionBlockingTimeout and fail.
            var open = new List<DBSession>();
            try
            {
                DBConnectionUnavailableException full = null;
                var watch = Stopwatch.StartNew();
                // The cap of 50 ends the loop if the pool never fills; full then stays null and
                // the next assertion fails.
                while (full == null && open.Count < 50)
                {
                    // Restarted before each attempt, so after the loop the watch times only the
                    // failing attempt; at least 900 ms shows it blocked before failing rather than
                    // failing at once.
                    watch.Restart();
                    try
                    {
                        open.Add(_dal.OpenSystemSession(_fixture.Credentials, ConnectionType.Connected));
                    }
                    catch (DBConnectionUnavailableException e)
                    {
                        full = e;
                    }
                }
                Assert.NotNull(full);
                Assert.Equal(DataAccessErrorCode.BlockingModeTimeoutError, full.ErrorCode);
                Assert.True(watch.ElapsedMilliseconds >= 900);

                int sessions = ((DBSessionPoolStatus)_dal.GetDBSessionPoolStatuses()[1]).SessionCount;
                // Refused at once: asking the full pool first would time out instead.
                Assert.Throws<SystemAccessDeniedException>(() => _dal.OpenSystemSession(User()));
                // Null credentials are refused even with a Disconnected type, which would take no
                // connection anyway.
                Assert.Throws<SystemAccessDeniedException>(() => _dal.OpenSystemSession(null, ConnectionType.Disconnected));
                // The unchanged count shows the refused calls added no session to the report pool.
                Assert.Equal(sessions, ((DBSessionPoolStatus)_dal.GetDBSessionPoolStatuses()[1]).SessionCount);
            }
            finally
            {
                // Closing without flushing gives every held report connection back, so later tests
                // find the pool free.
                open.ForEach(s => _dal.CloseSession(s, false));
            }
        }

        [Theory]
        [InlineData(false, true, true)]
        [InlineData(false, false, false)]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        public void CloseSession_WritesPendingChangesOnlyWhenFlushing(bool disconnectFirst, bool flush, bool written)
        {
            DBSession s = _dal.OpenSession(User());
            TestItem item = NewItem();
            _dal.CreateObject(s, item);
            if (disconnectFirst)
            {
                // The pending create survives Disconnect: with flush true the close still writes
                // it.
                _dal.Disconnect(s);
            }
            _dal.CloseSession(s, flush);
            Assert.False(_dal.IsSessionOpen(s));
            Assert.Equal(written ? item.Name : null, NameOf(item));
        }

        [Fact]
        public void UsingConnect_OnDBSessionOpenNew_DisconnectsAtEndAndKeepsSessionOpen()
        {
            SecurityCredentials user = User();
            TestItem item = NewItem();
            DBSession s = DBSession.OpenNew(user);
            int spid;
            // The session returned by Connect is disposable; leaving the using block disconnects
            // it and drops the context, but keeps the session open.
            using (s = s.Connect())
            {
                spid = Spid(_dal.GetConnection(s));
                Assert.Equal(user.Token, Context(spid));
                _dal.CreateObject(s, item);
            }
            Assert.False(s.IsConnected);
            Assert.Null(_dal.GetConnection(s));
            Assert.Null(Context(spid));
            Assert.True(_dal.IsSessionOpen(s));
            // The close flushes the create made while the session was connected.
            _dal.CloseSession(s);
            Assert.Equal(item.Name, NameOf(item));
        }

        [Fact]
        public void SessionQueries_FlushIsDirtyContainsStateAndGetSession()
        {
            DBSession s = _dal.OpenSession(User());
            Assert.Same(s, _dal.GetSession(s.SessionKey));
            Assert.False(_dal.IsDirty(s));
            TestItem item = NewItem();
            object id = _dal.CreateObject(s, item);
            Assert.True(_dal.IsDirty(s));
            Assert.True(_dal.DoesSessionContain(s, item));
            Assert.False(_dal.DoesSessionContain(s, NewItem()));
            ObjectState state = _dal.GetSessionState(s);
            Assert.Equal(1, state.EntityCount);
            // EntityKeys are strings holding the entity name and id; for example, id 7 gives a key
            // containing "TestItem#7".
            Assert.Contains(state.EntityKeys, k => k.Contains("TestItem#" + id));

            _dal.Flush(s);
            Assert.False(_dal.IsDirty(s));
            Assert.Equal(item.Name, NameOf(item));

            string key = s.SessionKey;
            _dal.CloseSession(s, false);
            Assert.Null(_dal.GetSession(key));
            Assert.False(_dal.IsSessionOpen(s));
            // After the close, these queries answer false or null for the closed session, and for
            // a null session, instead of throwing.
            Assert.False(_dal.IsDirty(s));
            Assert.False(_dal.DoesSessionContain(s, item));
            Assert.False(_dal.IsSessionOpen(null));
        }

        [Fact]
        public void GetConnectionAndDataAdapter_UnopenedConnectionAndFilledDataSet()
        {
            // The string form builds a connection that is not yet opened, on exactly the given
            // string, and takes nothing from a pool.
            IDbConnection unopened = _dal.GetConnection(ComponentFixture.ConnectionString);
            Assert.IsType<SqlConnection>(unopened);
            Assert.Equal(ConnectionState.Closed, unopened.State);
            Assert.Equal(ComponentFixture.ConnectionString, unopened.ConnectionString);

            TestItem item = NewItem();
            DBSession s = _dal.OpenSession(User());
            _dal.CreateObject(s, item);
            // The flush is needed because the adapter's SQL does not go through the session, so
            // the row must already be in the database.
            _dal.Flush(s);
            IDataAdapter adapter = _dal.GetDataAdapter(_dal.GetConnection(s), "select Id, Name from TestItem where Name = @name");
            // The @name parameter is added after creation through SqlDataAdapter's SelectCommand.
            Assert.IsType<SqlDataAdapter>(adapter).SelectCommand.Parameters.AddWithValue("@name", item.Name);
            var data = new DataSet();
            // The unique name makes Fill return exactly one row.
            Assert.Equal(1, adapter.Fill(data));
            Assert.Equal(item.Name, data.Tables[0].Rows[0]["Name"]);
            _dal.CloseSession(s);
        }

        [Fact]
        public void GetDBSessionPoolStatuses_TransactionalThenReport_CountingOpenSessions()
        {
            IList before = _dal.GetDBSessionPoolStatuses();
            // There are exactly two pools, in a fixed order: transactional, then report.
            Assert.Equal(2, before.Count);
            Assert.Equal(DBConnectionType.Transactional, ((DBSessionPoolStatus)before[0]).Type);
            Assert.Equal(DBConnectionType.Report, ((DBSessionPoolStatus)before[1]).Type);
            int count = ((DBSessionPoolStatus)before[0]).SessionCount;

            DBSession s = _dal.OpenSession(User());
            Assert.Equal(count + 1, ((DBSessionPoolStatus)_dal.GetDBSessionPoolStatuses()[0]).SessionCount);
            _dal.CloseSession(s);
            Assert.Equal(count, ((DBSessionPoolStatus)_dal.GetDBSessionPoolStatuses()[0]).SessionCount);
        }
    }
}
