/*
 * Drives transactions and id generation through DataAccessLocal on the shared component database.
 * Transaction tests pair the session under test with a second session or with the fixture's direct
 * SQL to see what was committed. They also check the handle queries after commit or rollback has
 * dropped the handle. Id tests either seed their own TI_IdGenerator row under a unique key, or
 * read the shared TESTITEM row first and compare relative values, since other tests advance it as
 * well. Sessions are closed without flushing in finally blocks, so cleanup writes nothing pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using NHibernate;
using NHibernate.Dialect;
using NHibernate.Id;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// Transactions through DataAccessLocal (commit, rollback, the handle queries, the begin errors,
    /// raw SQL and procedures enlisted in the session's transaction) and id generation.
    /// </summary>
    [Collection("Component")]
    public class TransactionTests
    {
        private readonly ComponentFixture _fixture;
        private readonly DataAccessLocal _dal;

        public TransactionTests(ComponentFixture fixture)
        {
            _fixture = fixture;
            _dal = fixture.DataAccess;
        }

        private static TestItem NewItem(int amount = 1)
        {
            // The unique name lets CountByName and the fixture's counts match only this test's
            // row.
            return new TestItem { Name = "tx-" + Guid.NewGuid().ToString("N"), Amount = amount, Created = DateTime.UtcNow };
        }

        private int CountByName(DBSession s, string name)
        {
            // Counts the rows the ItemsByName query returns through the given session, so it shows
            // what that session can see.
            return _dal.ExecuteNamedQuery(s, "ItemsByName", new ArrayList { new NamedParameter("name", name) }).Count;
        }

        private object IdRow(string key)
        {
            // Returns null when no row exists for the key.
            return _fixture.Sql("select NextIdValue from TI_IdGenerator where TableName = @k", ("@k", key));
        }

        [Theory]
        [InlineData(null)]
        [InlineData(IsolationLevel.Serializable)]
        public void CommitMakesChangesVisibleToAnotherSession(IsolationLevel? level)
        {
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            DBSession other = _dal.OpenSession(_fixture.Credentials);
            try
            {
                // A null level takes the overload without an isolation level.
                DBTransaction t = level == null ? _dal.BeginTransaction(s) : _dal.BeginTransaction(s, level.Value);
                Assert.Same(t, s.CurrentTransaction);
                Assert.True(_dal.IsValidTransaction(t));
                Assert.False(_dal.WasTransactionCommitted(t));
                TestItem item = NewItem();
                _dal.CreateObject(s, item);
                // Before the commit, the other session's query finds no row for the new item.
                Assert.Equal(0, CountByName(other, item.Name));

                _dal.CommitTransaction(t);

                Assert.Null(s.CurrentTransaction);
                Assert.Equal(1, CountByName(other, item.Name));
                // The handle is dropped on commit: no longer valid but reported as committed, and
                // committing it again fails.
                Assert.False(_dal.IsValidTransaction(t));
                Assert.True(_dal.WasTransactionCommitted(t));
                var e = Assert.ThrowsAny<DataAccessException>(() => _dal.CommitTransaction(t));
                Assert.Equal(DataAccessErrorCode.CommitTransactionError, e.ErrorCode);
            }
            finally
            {
                // Both sessions close without flushing; the committed row stays.
                _dal.CloseSession(other, false);
                _dal.CloseSession(s, false);
            }
        }

        [Fact]
        public void RollbackUndoesEntitiesRawSqlAndProceduresAndTheSessionCanBeginAgain()
        {
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            try
            {
                TestItem kept = NewItem(5);
                // kept is flushed before the transaction begins, so its Amount 5 is the value the
                // rollback must restore.
                _dal.CreateObject(s, kept);
                _dal.Flush(s);
                string principal = "rb-" + Guid.NewGuid().ToString("N");

                DBTransaction t = _dal.BeginTransaction(s);
                TestItem dropped = NewItem();
                _dal.CreateObject(s, dropped);
                _dal.Flush(s);
                // At least two rows change, kept and dropped; rows from other tests may raise the
                // count.
                Assert.True(_dal.ExecuteSQLQuery(s, "update TestItem set Amount = Amount + 1") >= 2);
                // The InOut parameter starts at 0; a positive value afterwards shows the procedure
                // ran inside the transaction.
                var logId = new DBParameter("@DbChangeLogTransactionId", 0, DBParameterType.InOut);
                _dal.ExecuteProcedure(s, "BeginAutoLogActivity", null, new ArrayList
                {
                    logId,
                    new DBParameter("@ActivitySystemResourceId", 3, DBParameterType.In),
                    new DBParameter("@PrincipalName", principal, DBParameterType.In)
                }, true);
                Assert.True(Convert.ToInt32(logId.Value) > 0);
                Assert.False(_dal.WasTransactionRolledBack(t));

                _dal.RollbackTransaction(t);

                Assert.Null(s.CurrentTransaction);
                Assert.False(_dal.IsValidTransaction(t));
                Assert.True(_dal.WasTransactionRolledBack(t));
                Assert.Equal(0L, Convert.ToInt64(_fixture.Sql("select count(*) from TestItem where Name = @n", ("@n", dropped.Name))));
                // Amount is back to 5 instead of 6, so the raw update was undone along with the
                // insert.
                Assert.Equal(5, Convert.ToInt32(_fixture.Sql("select Amount from TestItem where Name = @n", ("@n", kept.Name))));
                Assert.Equal(0L, Convert.ToInt64(_fixture.Sql("select count(*) from TI_DbChangeLogTransaction where PrincipalName = @p", ("@p", principal))));
                // A second rollback of the dropped handle does nothing; the session begins again.
                _dal.RollbackTransaction(t);
                // The rolled-back handle no longer blocks the session from beginning a new
                // transaction.
                DBTransaction again = _dal.BeginTransaction(s);
                Assert.True(_dal.IsValidTransaction(again));
                _dal.RollbackTransaction(again);
            }
            finally
            {
                _dal.CloseSession(s, false);
            }
        }

        [Fact]
        public void BeginRefusesANullBusyOrDisconnectedSession()
        {
            // A null session is refused before any other check.
            var e = Assert.Throws<InvalidSessionStateException>(() => _dal.BeginTransaction(null));
            Assert.Equal(DataAccessErrorCode.NullSessionError, e.ErrorCode);

            DBSession s = _dal.OpenSession(_fixture.Credentials);
            try
            {
                DBTransaction t = _dal.BeginTransaction(s);
                // A second begin while t is open is refused, and t stays the current transaction.
                e = Assert.Throws<InvalidSessionStateException>(() => _dal.BeginTransaction(s, IsolationLevel.ReadCommitted));
                Assert.Equal(DataAccessErrorCode.TransactionInProgressError, e.ErrorCode);
                Assert.Same(t, s.CurrentTransaction);
                _dal.RollbackTransaction(t);

                _dal.Disconnect(s);
                // Once disconnected, the session refuses to begin and no transaction is left set.
                e = Assert.Throws<InvalidSessionStateException>(() => _dal.BeginTransaction(s));
                Assert.Equal(DataAccessErrorCode.SessionDisconnectedError, e.ErrorCode);
                Assert.Null(s.CurrentTransaction);
            }
            finally
            {
                _dal.CloseSession(s, false);
            }
        }

        [Fact]
        public void GetNextGeneratedIdReturnsTheStoredValuePlusOneAndStoresIt()
        {
            string key = "ID-" + Guid.NewGuid().ToString("N");
            // The row is seeded at 41, so the first call returns 41 + 1 = 42 and stores 42; the
            // next returns 43.
            _fixture.Sql("insert into TI_IdGenerator (TableName, NextIdValue) values (@k, 41)", ("@k", key));
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            try
            {
                Assert.Equal(42, _dal.GetNextGeneratedId(s, key));
                Assert.Equal(42, Convert.ToInt32(IdRow(key)));
                Assert.Equal(43, _dal.GetNextGeneratedId(s, key));

                // A key without a row fails and does not create one.
                var e = Assert.ThrowsAny<DataAccessException>(() => _dal.GetNextGeneratedId(s, "NO-" + key));
                Assert.Equal(DataAccessErrorCode.GenerateIdentifierError, e.ErrorCode);
                Assert.Null(IdRow("NO-" + key));
            }
            finally
            {
                _dal.CloseSession(s, false);
            }
        }

        [Fact]
        public void GetNextGeneratedId_ASecondCallerThatReadTheSameValue_DoesNotIssueItAgain()
        {
            string key = "ID-" + Guid.NewGuid().ToString("N");
            _fixture.Sql("insert into TI_IdGenerator (TableName, NextIdValue) values (@k, 41)", ("@k", key));
            DBSession first = _dal.OpenSession(_fixture.Credentials);
            DBSession second = _dal.OpenSession(_fixture.Credentials);
            try
            {
                // first works inside an uncommitted transaction, so its update holds the row until
                // the commit.
                DBTransaction t = _dal.BeginTransaction(first);
                Assert.Equal(42, _dal.GetNextGeneratedId(first, key));
                // The second caller reads 41 and waits for the first caller's uncommitted update.
                Task<int> late = Task.Factory.StartNew(() => _dal.GetNextGeneratedId(second, key), TaskCreationOptions.LongRunning);
                // Still unfinished after 500 ms shows the second caller is blocked behind the
                // first caller's update.
                Assert.False(late.Wait(500));
                _dal.CommitTransaction(t);

                // It finds its value taken, or (had it read after the commit) issues 43: never 42 again.
                int lateId = 42;
                var e = Record.Exception(() => lateId = late.GetAwaiter().GetResult());
                Assert.True(e == null ? lateId == 43 : ((DataAccessException)e).ErrorCode == DataAccessErrorCode.GenerateIdentifierError);
                // If it failed, the stored value stays 42; if it issued 43, the row holds 43.
                Assert.Equal(e == null ? 43 : 42, Convert.ToInt32(IdRow(key)));
            }
            finally
            {
                _dal.CloseSession(first, false);
                _dal.CloseSession(second, false);
            }
        }

        [Fact]
        public void IdGenerator_SchemaStatementsAddTheKeysRowToTheIdTable()
        {
            var dialect = new MsSql2000Dialect();
            string key = "SCHEMA" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            var generator = new IdGenerator();
            // The key is passed as the TableName setting, so the generator works on that key's row
            // of the shared table.
            generator.Configure(NHibernateUtil.Int32, new Dictionary<string, string> { { IdGenerator.TableName, key } }, dialect);

            // The shared id table exists already: only the key's row is added.
            foreach (string sql in generator.SqlCreateStrings(dialect))
            {
                _fixture.Sql(sql);
            }
            // The created row starts at 1, so the first generated id for this key is 2.
            Assert.Equal(1, Convert.ToInt32(IdRow(key)));
            // The drop script is a single statement naming the shared TI_IdGenerator table.
            Assert.Contains("TI_IdGenerator", Assert.Single(generator.SqlDropString(dialect)));
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            try
            {
                Assert.Equal(2, _dal.GetNextGeneratedId(s, key));
            }
            finally
            {
                _dal.CloseSession(s, false);
            }
        }

        [Fact]
        public void IdGenerator_AKeyWithoutRow_FailsAndLeavesItsConnectionFreeForTheNextId()
        {
            var generator = new IdGenerator();
            generator.Configure(NHibernateUtil.Int32, new Dictionary<string, string> { { IdGenerator.TableName, "NO-" + Guid.NewGuid().ToString("N") } }, new MsSql2000Dialect());
            // Generate is called directly, with no session, and fails because the key has no row.
            Assert.Throws<IdentifierGenerationException>(() => generator.Generate(null, null));

            int before = Convert.ToInt32(IdRow("TESTITEM"));
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            try
            {
                // The next mapped id is still the stored value plus one, showing the failed call
                // did not keep the generator's connection busy.
                Assert.Equal(before + 1, (int)_dal.CreateObject(s, NewItem()));
            }
            finally
            {
                _dal.CloseSession(s, false);
            }
        }

        [Fact]
        public void MappedIdsComeFromTheIdGeneratorRowOnAConnectionOfItsOwn()
        {
            // TESTITEM is shared with other tests, so ids are checked relative to the value read
            // here.
            int before = Convert.ToInt32(IdRow("TESTITEM"));
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            try
            {
                DBTransaction t = _dal.BeginTransaction(s);
                int first = (int)_dal.CreateObject(s, NewItem());
                int second = (int)_dal.CreateObject(s, NewItem());
                // The rollback undoes both inserts but not the id counter.
                _dal.RollbackTransaction(t);

                Assert.Equal(before + 1, first);
                Assert.Equal(before + 2, second);
                // The counter was committed on the generator's own connection, so the session's
                // rollback leaves it advanced.
                Assert.Equal(before + 2, Convert.ToInt32(IdRow("TESTITEM")));
            }
            finally
            {
                _dal.CloseSession(s, false);
            }
        }
    }
}
