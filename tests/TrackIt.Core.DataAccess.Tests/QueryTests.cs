/*
 * Runs DataAccessLocal's query methods against three TestItem rows that each test instance writes
 * under its own random name prefix, so rows from other tests are filtered out. The constructor
 * inserts the rows, the first one with two notes, in one session and closes it with true. Each
 * test then opens a session or passes credentials, runs one kind of query and compares the results
 * through Names, which keeps only this prefix's items and reduces them to their suffixes. Filter
 * maps a kind name to one FilterParameter, so a single theory covers every filter type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NHibernate;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Filter;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// Criteria, HQL, named, SQL, DataSet and stored-procedure queries through DataAccessLocal, on
    /// three rows each test writes: Name prefix+"a" (Amount 1, Budget 5), prefix+"B" (2, 2, LockedBy
    /// "x") and prefix+"c" (3, 1).
    /// </summary>
    [Collection("Component")]
    public class QueryTests
    {
        /// <summary>
        /// A fixed Created value with no Kind, so the DataSet test can predict both the raw value
        /// and the value converted from UTC to local time.
        /// </summary>
        private static readonly DateTime StoredCreated = new DateTime(2021, 6, 1, 12, 30, 0);
        private readonly ComponentFixture _fixture;
        private readonly DataAccessLocal _dal;
        /// <summary>
        /// "q" plus 12 hex digits. Every query adds a Name like prefix% filter, so only this
        /// instance's rows count.
        /// </summary>
        private readonly string _p = "q" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly List<int> _ids = new List<int>();

        public QueryTests(ComponentFixture fixture)
        {
            _fixture = fixture;
            _dal = fixture.DataAccess;
            DBSession s = _dal.OpenSession(fixture.Credentials);
            // Each tuple is suffix, Amount, Budget and LockedBy. The upper-case B is what lets
            // Like and InsensitiveLike differ.
            foreach (var (suffix, amount, budget, lockedBy) in new[] { ("a", 1, 5, (string)null), ("B", 2, 2, "x"), ("c", 3, 1, null) })
            {
                var item = new TestItem { Name = _p + suffix, Amount = amount, Budget = budget, Created = StoredCreated, LockedBy = lockedBy };
                if (suffix == "a")
                {
                    item.Notes.Add(new TestNote { Text = "n1", Item = item });
                    item.Notes.Add(new TestNote { Text = "n2", Item = item });
                }
                // CreateObject returns the new identifier, kept in insertion order so tests can
                // pick rows by index 0, 1 or 2.
                _ids.Add((int)_dal.CreateObject(s, item));
            }
            _dal.CloseSession(s, true);
        }

        /// <summary>The suffixes of the test's items among the results, in result order.</summary>
        private string Names(IEnumerable items)
        {
            // Every result must cast to TestItem. Rows with another prefix are skipped and the
            // rest are joined as suffixes, such as "a,B", or an empty string when there are none.
            return string.Join(",", items.Cast<TestItem>().Where(i => i.Name.StartsWith(_p)).Select(i => i.Name.Substring(_p.Length)));
        }

        private FilterParameter Filter(string kind)
        {
            var eq1 = new EqualParameter("Amount", 1);
            var eq3 = new EqualParameter("Amount", 3);
            switch (kind)
            {
                case "Equal": return new EqualParameter("Amount", 2);
                case "GreaterThan": return new GreaterThanParameter("Amount", 1);
                case "GreaterThanEqual": return new GreaterThanEqualParameter("Amount", 2);
                case "LessThan": return new LessThanParameter("Amount", 2);
                case "LessThanEqual": return new LessThanEqualParameter("Amount", 2);
                case "Between": return new BetweenParameter("Amount", 2, 3);
                case "Like": return new LikeParameter("Name", _p + "%c");
                // The pattern is the upper-cased prefix plus "b", so it matches the row named
                // prefix+"B" only if case is ignored.
                case "InsensitiveLike": return new InsensitiveLikeParameter("Name", _p.ToUpperInvariant() + "b");
                case "In": return new InParameter("Amount", new[] { 1, 3 });
                case "IsNull": return new FilterParameter(ParameterType.IsNull, "LockedBy");
                case "IsNotNull": return new FilterParameter(ParameterType.IsNotNull, "LockedBy");
                // Compares two columns of the same row: only B has Amount equal to Budget (2 and
                // 2).
                case "EqualProperty": return new EqualPropertyParameter("Amount", "Budget");
                // Amount below Budget holds only for a (1 < 5). Adding equality in the next case
                // also brings in B.
                case "LessThanProperty": return new LessThanPropertyParameter("Amount", "Budget");
                case "LessThanEqualProperty": return new LessThanEqualPropertyParameter("Amount", "Budget");
                // Every key must match: Amount 3 together with Budget 1 selects c alone.
                case "AllEqual": return new AllEqualParameter(new Hashtable { { "Amount", 3 }, { "Budget", 1 } });
                // Amount > 1 and Budget < 2: B fails on its Budget of 2, which leaves c.
                case "And": return new AndParameter(new GreaterThanParameter("Amount", 1), new LessThanParameter("Budget", 2));
                case "Or": return new OrParameter(eq1, eq3);
                case "Not": return new NotParameter(new EqualParameter("Amount", 2));
                // Amount >= 2 and Budget <= 2 gives B (2, 2) and c (3, 1).
                case "Conjunction": return new FilterParameter(ParameterType.Conjunction, new ArrayList { new GreaterThanEqualParameter("Amount", 2), new LessThanEqualParameter("Budget", 2) });
                case "Disjunction": return new FilterParameter(ParameterType.Disjunction, new ArrayList { eq1, new EqualParameter("Budget", 2) });
                // The expected results require an empty conjunction to match every row and an
                // empty disjunction to match none.
                case "EmptyConjunction": return new FilterParameter(ParameterType.Conjunction, new ArrayList());
                case "EmptyDisjunction": return new FilterParameter(ParameterType.Disjunction, new ArrayList());
                // Any other kind, here "Sql", becomes a raw SQL restriction in which {alias}
                // stands for the entity's table alias.
                default: return new SqlParameter("{alias}.Amount = 3");
            }
        }

        [Theory]
        [InlineData("Equal", "B")]
        [InlineData("GreaterThan", "B,c")]
        [InlineData("GreaterThanEqual", "B,c")]
        [InlineData("LessThan", "a")]
        [InlineData("LessThanEqual", "a,B")]
        [InlineData("Between", "B,c")]
        [InlineData("Like", "c")]
        [InlineData("InsensitiveLike", "B")]
        [InlineData("In", "a,c")]
        [InlineData("IsNull", "a,c")]
        [InlineData("IsNotNull", "B")]
        [InlineData("EqualProperty", "B")]
        [InlineData("LessThanProperty", "a")]
        [InlineData("LessThanEqualProperty", "a,B")]
        [InlineData("AllEqual", "c")]
        [InlineData("And", "c")]
        [InlineData("Or", "a,c")]
        [InlineData("Not", "a,c")]
        [InlineData("Conjunction", "B,c")]
        [InlineData("Disjunction", "a,B")]
        [InlineData("EmptyConjunction", "a,B,c")]
        [InlineData("EmptyDisjunction", "")]
        [InlineData("Sql", "c")]
        public void RetrieveObjectsFiltersByEveryKind(string kind, string expected)
        {
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            // Both filters in the list must hold. Ordering by Amount fixes the suffix order, and
            // every entity must come back bound to the session passed in.
            IList found = _dal.RetrieveObjects(s, typeof(TestItem),
                new ArrayList { new LikeParameter("Name", _p + "%"), Filter(kind) }, new ArrayList { new Order("Amount", "Ascending") });
            Assert.Equal(expected, Names(found));
            Assert.All(found.Cast<TestItem>(), i => Assert.Same(s, i.Session));
            _dal.CloseSession(s, false);
        }

        [Theory]
        [InlineData("Ascending", "a,B,c")]
        [InlineData("ascending", "c,B,a")]
        public void RetrieveObjectsOrdersAscendingOnlyForAscending(string direction, string expected)
        {
            // Only the exact string "Ascending" sorts ascending. Lower-case "ascending" gives
            // c,B,a, which is descending.
            IList found = _dal.RetrieveObjects(_fixture.Credentials, typeof(TestItem),
                new ArrayList { new LikeParameter("Name", _p + "%") }, new ArrayList { new Order("Amount", direction) });
            Assert.Equal(expected, Names(found));
        }

        [Theory]
        [InlineData(2, -1, "a,B")]
        [InlineData(2, 1, "a,B")]
        [InlineData(2, 2, "c")]
        [InlineData(-1, -1, "a,B,c")]
        public void RetrieveObjectsPagesWithOneBasedPageNumbers(int pageSize, int pageNum, string expected)
        {
            // Page numbers start at 1: size 2, page 2 skips a and B and yields c. Page -1 behaves
            // like page 1, and a size of -1 returns every row.
            IList found = _dal.RetrieveObjects(_fixture.Credentials, typeof(TestItem),
                new ArrayList { new LikeParameter("Name", _p + "%") }, new ArrayList { new Order("Amount", "Ascending") }, pageSize, pageNum);
            Assert.Equal(expected, Names(found));
        }

        [Theory]
        [InlineData(2, new[] { 0, 1, 2 }, "a,B,c")]
        [InlineData(0, new[] { 0, 0 }, "a")]
        [InlineData(1, new[] { 0, 0 }, "a,a")]
        public void RetrieveObjectsByIdsRunsOneQueryPerBatch(int batchSize, int[] which, string expected)
        {
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            List<int> ids = which.Select(i => _ids[i]).ToList();
            // A batchSize of 0 picks the overload without a batch size. The duplicate ids {0, 0}
            // give a once there, but twice with batch size 1, where each one-id batch is queried
            // separately.
            IList found = batchSize == 0 ? _dal.RetrieveObjects(s, typeof(TestItem), ids) : _dal.RetrieveObjects(s, typeof(TestItem), ids, batchSize);
            // The names are sorted ignoring case, so the check does not depend on the order of the
            // ids.
            Assert.Equal(expected, string.Join(",", Names(found).Split(',').OrderBy(n => n.ToLowerInvariant())));
            _dal.CloseSession(s, false);
        }

        [Fact]
        public void RetrieveObjectsRejectsAnUnknownFilterKind()
        {
            // Casting 99 to ParameterType gives a kind that no filter case handles.
            var e = Assert.ThrowsAny<DataAccessException>(() => _dal.RetrieveObjects(_fixture.Credentials, typeof(TestItem),
                new ArrayList { new FilterParameter((ParameterType)99, "Name") }, new ArrayList()));
            // The code comes back inside the UnknownDataAccessError that RetrieveObjects wraps it in.
            Assert.Contains(DataAccessErrorCode.InvalidParameterTypeForFilterParameter, new[] { e, e.InnerException }.OfType<BaseException>().Select(b => b.ErrorCode));
        }

        [Theory]
        [InlineData("scalar", "a")]
        [InlineData("list", "a,c")]
        [InlineData("typed", "B")]
        public void ExecuteQueryBindsNamedParameters(string kind, string expected)
        {
            // "list" binds an int list into in (:v), "scalar" binds a string with no explicit
            // type, and "typed" passes NHibernateUtil.String as the type.
            string hql = kind == "list" ? "from TestItem i where i.Name like :p and i.Amount in (:v) order by i.Amount" : "from TestItem i where i.Name like :p and i.Name = :v";
            object value = kind == "list" ? new List<int> { 1, 3 } : (object)(_p + (kind == "scalar" ? "a" : "B"));
            var parms = new ArrayList { new NamedParameter("p", _p + "%"), new NamedParameter("v", value, kind == "typed" ? NHibernateUtil.String : null) };
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            IList found = _dal.ExecuteQuery(s, hql, parms);
            Assert.Equal(expected, Names(found));
            Assert.All(found.Cast<TestItem>(), i => Assert.Same(s, i.Session));
            _dal.CloseSession(s, false);
        }

        [Fact]
        public void ExecuteNamedQueryRunsMappedQueriesAndFetchQueriesComeBackDistinct()
        {
            Assert.Equal("B", Names(_dal.ExecuteNamedQuery(_fixture.Credentials, "ItemsByName", new ArrayList { new NamedParameter("name", _p + "B") })));
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            // A null parameter list runs the query unparameterised. Although the query loads each
            // item's notes, a comes back once, with both of its notes.
            IList all = _dal.ExecuteNamedQuery(s, "ItemsWithNotes", null);
            Assert.Equal("a,B,c", Names(all));
            Assert.Equal(2, all.Cast<TestItem>().Single(i => i.Name == _p + "a").Notes.Count);
            _dal.CloseSession(s, false);
        }

        [Fact]
        public void DeleteObjectsAndBatchUpdateChangeTheMatchingRows()
        {
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            // The HQL bulk update returns the number of affected rows, 3 for this prefix.
            // DeleteObjects then removes a and B, whose Amount is below 3.
            Assert.Equal(3, _dal.BatchUpdate(s, "update TestItem set Budget = 9 where Name like '" + _p + "%'", typeof(TestItem)));
            _dal.DeleteObjects(s, "from TestItem i where i.Name like '" + _p + "%' and i.Amount < 3");
            _dal.CloseSession(s, true);
            // Read with direct SQL after CloseSession(true), so the changes must have reached the
            // database. substr starting just past the prefix leaves the suffix.
            Assert.Equal("c", _fixture.Sql("select substr(Name, " + (_p.Length + 1) + ") from TestItem where Name like @p", ("@p", _p + "%")));
            Assert.Equal(9, Convert.ToInt32(_fixture.Sql("select Budget from TestItem where Name = @n", ("@n", _p + "c"))));
        }

        [Fact]
        public void ExecuteSQLQueryVariantsReturnRowsCountsValuesAndEntities()
        {
            string where = " from TestItem where Name like '" + _p + "%' ";
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            // The native update returns 2 (B and c), which is why the later entity load sees
            // Budgets 5, 7 and 7.
            Assert.Equal(2, _dal.ExecuteSQLQuery(s, "update TestItem set Budget = 7 where Name like '" + _p + "%' and Amount > 1"));
            Assert.Equal(3, _dal.ExecuteSQLQueryAsUniqueResult<int>(s, "select count(*)" + where));
            // Untyped rows come back as object arrays in select-list order, and row 2 is c with
            // its updated Budget.
            var rows = _dal.ExecuteSQLQueryAsCollection(s, "select Name, Budget" + where + "order by Amount").Cast<object[]>().ToList();
            Assert.Equal(new object[] { _p + "c", 7 }, rows[2]);
            Assert.Equal(new[] { _p + "a", _p + "B", _p + "c" }, _dal.ExecuteSQLQueryAsCollection<string>(s, "select Name" + where + "order by Amount"));
            // With aliases, each row is a dictionary keyed by the column alias.
            var map = (IDictionary)_dal.ExecuteSQLQueryAsCollectionWithAliases(s, "select Name as N, Amount as A" + where + "and Amount = 2")[0];
            Assert.Equal(_p + "B", map["N"]);
            Assert.Equal(2, map["A"]);
            IList<TestItem> items = _dal.ExecuteSQLQueryAsEntityCollection<TestItem>(s, "select *" + where + "order by Amount");
            Assert.Equal(new[] { 5, 7, 7 }, items.Select(i => i.Budget));
            // Entities loaded through native SQL are attached to the session that ran the query.
            Assert.True(_dal.DoesSessionContain(s, items[0]));
            _dal.CloseSession(s, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExecuteSQLQueryAsDataSetFillsNamedTablesAndConvertsUtc(bool toLocal)
        {
            string where = " from TestItem where Name like '" + _p + "%' order by Amount";
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            // The single-table overload names its one table. The second call runs two statements
            // in one batch and names the result tables in order.
            DataSet one = _dal.ExecuteSQLQueryAsDataSet(s, "select Name, Created" + where, "Items", toLocal);
            DataSet two = _dal.ExecuteSQLQueryAsDataSet(s, "select Name" + where + "; select Amount, Created" + where, new[] { "Names", "Amounts" }, toLocal);
            _dal.CloseSession(s, false);
            Assert.Equal(_p + "B", one.Tables["Items"].Rows[1]["Name"]);
            var created = (DateTime)one.Tables["Items"].Rows[1]["Created"];
            // With toLocal, the stored value is read as UTC and converted to local time with Local
            // kind. Without it, the value comes back unchanged with Unspecified kind.
            Assert.Equal(toLocal ? DateTime.SpecifyKind(StoredCreated, DateTimeKind.Utc).ToLocalTime() : StoredCreated, created);
            Assert.Equal(toLocal ? DateTimeKind.Local : DateTimeKind.Unspecified, created.Kind);
            // Ordered by name length ("Names" has 5 letters, "Amounts" 7), so the check does not
            // depend on the order of the DataSet's tables.
            Assert.Equal(new[] { "Names", "Amounts" }, two.Tables.Cast<DataTable>().Select(t => t.TableName).OrderBy(n => n.Length));
            Assert.Equal(3, two.Tables["Amounts"].Rows[2]["Amount"]);
            Assert.Equal(_p + "c", two.Tables["Names"].Rows[2]["Name"]);
        }

        [Fact]
        public void ExecuteSQLQueryOnAClosedSessionGivesDBSessionWasClosedError()
        {
            DBSession s = _dal.OpenSession(_fixture.Credentials);
            _dal.CloseSession(s, false);
            // Using a closed session gives a DBSessionException carrying DBSessionWasClosedError.
            var e = Assert.Throws<DBSessionException>(() => _dal.ExecuteSQLQuery(s, "select 1"));
            Assert.Equal(DataAccessErrorCode.DBSessionWasClosedError, e.ErrorCode);
        }

        [Fact]
        public void ExecuteProcedureReturnsRowsAndFillsOutInOutAndReturnParameters()
        {
            var count = new DBParameter("@Count", 0, DBParameterType.Out);
            var total = new DBParameter("@Total", 10, DBParameterType.InOut);
            var ret = new DBParameter("@RETURN_VALUE", 0, DBParameterType.Return);
            var parms = new ArrayList { new DBParameter("@Pattern", _p + "%", DBParameterType.In), count, total, ret };
            // The procedure's result rows come back as object arrays, and the Out, InOut and
            // Return values are written back into the DBParameter objects passed in.
            var rows = ((IList)_dal.ExecuteProcedure(_fixture.Credentials, "QueryTestsItems", null, parms)).Cast<object[]>().ToList();
            Assert.Equal(new[] { _p + "a", _p + "B", _p + "c" }, rows.Select(r => (string)r[0]));
            Assert.Equal(2, rows[1][1]);
            Assert.Equal(3, count.Value);
            Assert.Equal(13, total.Value);
            Assert.Equal(103, ret.Value);
        }
    }
}
