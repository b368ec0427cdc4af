/*
 * Compares DataAccessLocal's clock conversions and current server time with the database's own
 * GETUTCDATE(), within a two-second tolerance, and checks that BeginAutoLogActivity and
 * EndAutoLogActivity start and finish a row in TI_DbChangeLogTransaction. ServerUtcNow and LogRow
 * read the database through the fixture's direct SQL, so the checks do not depend on the
 * component's own reads. Near makes the tolerant comparison and reports both times when it fails.
 */
using System;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// Server time and the stored/local conversions, measured against the stand-in's GETUTCDATE(),
    /// and the auto-log activity (change-log transactions) through DataAccessLocal.
    /// </summary>
    [Collection("Component")]
    public class ServerTimeAndAuditTests
    {
        /// <summary>
        /// Allows for the query round trip between reading local time and reading the server's
        /// time.
        /// </summary>
        private static readonly TimeSpan Tolerance = TimeSpan.FromSeconds(2);

        private readonly ComponentFixture _fixture;
        private readonly DataAccessLocal _dal;

        public ServerTimeAndAuditTests(ComponentFixture fixture)
        {
            _fixture = fixture;
            _dal = fixture.DataAccess;
        }

        private DateTime ServerUtcNow()
        {
            // Marks the result as Utc so it can be compared with the component's Utc values and
            // converted with ToLocalTime.
            return DateTime.SpecifyKind((DateTime)_fixture.Sql("select GETUTCDATE()"), DateTimeKind.Utc);
        }

        private object LogRow(string column, int id)
        {
            return _fixture.Sql("select " + column + " from TI_DbChangeLogTransaction where DbChangeLogTransactionId = @id", ("@id", id));
        }

        private static void Near(DateTime expected, DateTime actual)
        {
            // Duration makes the difference absolute, so early and late results are treated alike.
            Assert.True((actual - expected).Duration() < Tolerance, "expected about " + expected.ToString("o") + ", got " + actual.ToString("o"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StoredAndLocalTimesAreInversesCarryingTheServerOffset(bool synchronize)
        {
            DateTime local = DateTime.Now;
            DateTime stored = synchronize ? _dal.ToStoredDateTime(local, true) : _dal.ToStoredDateTime(local);
            Assert.Equal(DateTimeKind.Utc, stored.Kind);
            // The server's clock at the moment local was read.
            Near(ServerUtcNow() - (DateTime.Now - local), stored);
            // The offset is a fixed shift: a time an hour earlier is stored an hour earlier.
            Assert.Equal(stored.AddHours(-1), _dal.ToStoredDateTime(local.AddHours(-1)));

            // The round trip is exact only without synchronize. With it, back need only be near
            // local, but a further round trip with false must reproduce back exactly.
            DateTime back = synchronize ? _dal.ToLocalDateTime(stored, true) : _dal.ToLocalDateTime(stored);
            Assert.Equal(DateTimeKind.Local, back.Kind);
            if (synchronize)
            {
                Near(local, back);
                Assert.Equal(back, _dal.ToLocalDateTime(_dal.ToStoredDateTime(back, false), false));
            }
            else
            {
                Assert.Equal(local, back);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GetCurrentServerTimeFollowsTheServerClock(bool localized)
        {
            // localized selects Local kind and local time; otherwise the result is UTC with Utc
            // kind.
            DateTime now = _dal.GetCurrentServerTime(localized);
            DateTime server = ServerUtcNow();
            Assert.Equal(localized ? DateTimeKind.Local : DateTimeKind.Utc, now.Kind);
            Near(localized ? server.ToLocalTime() : server, now);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("alice")]
        public void BeginAutoLogActivityStartsAChangeLogTransactionAndEndEndsIt(string principal)
        {
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            try
            {
                // Begin copies ActivityId into ActivitySystemResourceId and the principal into
                // PrincipalName; a null principal is stored as NULL.
                s.ActivityId = 7;
                s.AutoLogPrincipalName = principal;
                _dal.BeginAutoLogActivity(s);

                int id = s.ActivityTransactionId;
                // Begin stores the new row's id on the session, and EndTime stays null until End
                // runs.
                Assert.True(id > 0);
                Assert.Equal(7, Convert.ToInt32(LogRow("ActivitySystemResourceId", id)));
                Assert.Equal(principal, LogRow("PrincipalName", id));
                Assert.Null(LogRow("EndTime", id));
                // A session that already has a change-log transaction keeps it.
                _dal.BeginAutoLogActivity(s);
                Assert.Equal(id, s.ActivityTransactionId);
                // No row with a greater id shows that the second Begin inserted nothing.
                Assert.Equal(0L, Convert.ToInt64(_fixture.Sql("select count(*) from TI_DbChangeLogTransaction where DbChangeLogTransactionId > @id", ("@id", id))));

                _dal.EndAutoLogActivity(s);
                Assert.NotNull(LogRow("EndTime", id));
            }
            finally
            {
                _dal.CloseSession(s, false);
            }
        }

        [Fact]
        public void BeginAutoLogActivityLeavesAReportSessionAlone()
        {
            string principal = "report-" + Guid.NewGuid().ToString("N");
            // OpenSystemSession gives a Report-type session. Begin writes no row for it and leaves
            // ActivityTransactionId at 0.
            DBSession s = _dal.OpenSystemSession(_fixture.Credentials);
            try
            {
                Assert.Equal(DBConnectionType.Report, s.Type);
                s.ActivityId = 7;
                s.AutoLogPrincipalName = principal;
                _dal.BeginAutoLogActivity(s);
                Assert.Equal(0, s.ActivityTransactionId);
                Assert.Equal(0L, Convert.ToInt64(_fixture.Sql("select count(*) from TI_DbChangeLogTransaction where PrincipalName = @p", ("@p", principal))));
            }
            finally
            {
                _dal.CloseSession(s, false);
            }
        }

        [Fact]
        public void AutoLogFailuresComeBackAsTheirErrors()
        {
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            _dal.CloseSession(s, false);

            // On a closed session, each call throws a DataAccessException with its own code, so
            // Begin and End failures can be told apart.
            var e = Assert.ThrowsAny<DataAccessException>(() => _dal.BeginAutoLogActivity(s));
            Assert.Equal(DataAccessErrorCode.BeginAutoLogActivityError, e.ErrorCode);
            e = Assert.ThrowsAny<DataAccessException>(() => _dal.EndAutoLogActivity(s));
            Assert.Equal(DataAccessErrorCode.EndAutoLogActivityError, e.ErrorCode);
        }
    }
}
