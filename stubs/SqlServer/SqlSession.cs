// Stand-in for SQL Server: runs the T-SQL a client sends on its own SQLite connection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>An error as SQL Server reports it: number, class, state, message.</summary>
    internal sealed class SqlServerError : Exception
    {
        public SqlServerError(int number, string message, byte errorClass = 16, byte state = 1)
            : base(message)
        {
            Number = number;
            Class = errorClass;
            State = state;
        }

        public int Number { get; }

        public byte Class { get; }

        public byte State { get; }

        /// <summary>Maps SQLite and conversion failures to the SQL Server errors a client expects.</summary>
        public static SqlServerError From(Exception e)
        {
            if (e is SqlServerError s)
            {
                return s;
            }
            if (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return new SqlServerError(245, "Conversion failed: " + e.Message);
            }
            if (!(e is SqliteException q))
            {
                return new SqlServerError(50000, e.Message);
            }
            // The message keeps SQLite's detail text, taken between the first and last quote, in
            // place of the object, index and key names SQL Server would print.
            string m = q.Message;
            int a = m.IndexOf('\''), b = m.LastIndexOf('\'');
            string detail = a >= 0 && b > a ? m.Substring(a + 1, b - a - 1) : m;
            string tail = detail.Contains(':') ? detail.Substring(detail.IndexOf(':') + 1).Trim() : detail;
            switch (q.SqliteExtendedErrorCode)
            {
                case 1555: return new SqlServerError(2627, $"Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object ({detail}).", 14);
                case 2067: return new SqlServerError(2601, $"Cannot insert duplicate key row in object with unique index ({detail}).", 14);
                case 1299: return new SqlServerError(515, $"Cannot insert the value NULL into column '{tail}'; column does not allow nulls ({detail}).");
            }
            switch (q.SqliteErrorCode)
            {
                case 5: case 6: return new SqlServerError(1222, "Lock request time out period exceeded. (" + detail + ")");
                case 19: return new SqlServerError(547, $"The statement conflicted with a constraint ({detail}).");
            }
            if (detail.StartsWith("no such table", StringComparison.Ordinal))
            {
                return new SqlServerError(208, $"Invalid object name '{tail}'.");
            }
            if (detail.StartsWith("no such column", StringComparison.Ordinal))
            {
                return new SqlServerError(207, $"Invalid column name '{tail}'.");
            }
            if (detail.Contains("syntax error") || detail.Contains("incomplete input"))
            {
                return new SqlServerError(102, $"Incorrect syntax ({detail}).", 15);
            }
            if (detail.Contains("already exists"))
            {
                return new SqlServerError(2714, $"There is already an object with that name in the database ({detail}).");
            }
            return new SqlServerError(50000, detail);
        }
    }

    internal abstract record Outcome;

    internal sealed record ResultSet(List<(string Name, SqlType Type)> Columns, List<object[]> Rows) : Outcome;

    /// <summary>The end of one statement: DONE (batch) or DONEINPROC (RPC).</summary>
    internal sealed record DoneOutcome(ushort CurCmd, long Count, bool HasCount) : Outcome;

    /// <summary>A transaction begun (ENVCHANGE 8), committed (9) or rolled back (10) by T-SQL.</summary>
    internal sealed record TranOutcome(byte EnvType, long Id) : Outcome;

    internal sealed class Variable
    {
        public SqlType Type;
        public object Value;
    }

    /// <summary>An RPC parameter; Output parameters get their final value and type back.</summary>
    internal sealed class RpcParam
    {
        public string Name;
        public bool Output;
        public bool Default;
        public SqlType Type;
        public object Value;
    }

    /// <summary>One client connection's state: its SQLite connection, its transaction, SET NOCOUNT and @@ROWCOUNT.</summary>
    internal sealed class SqlSession : IDisposable
    {
        public const string ProcTable = "__standin_procedures";
        private const string UtcNow = "(strftime('%Y-%m-%d %H:%M:%f','now'))";
        private const string LocalNow = "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))";
        private static readonly Dictionary<string, string> Functions = new Dictionary<string, string>
        {
            ["GETUTCDATE"] = UtcNow, ["SYSUTCDATETIME"] = UtcNow, ["GETDATE"] = LocalNow, ["SYSDATETIME"] = LocalNow,
            ["SCOPE_IDENTITY"] = "last_insert_rowid()", ["NEWID"] = "randomblob(16)",
        };
        /// <summary>
        /// LEN becomes LENGTH, which also counts the trailing spaces that SQL Server's LEN leaves
        /// out.
        /// </summary>
        private static readonly Dictionary<string, string> Renamed = new Dictionary<string, string> { ["ISNULL"] = "IFNULL", ["LEN"] = "LENGTH" };
        private static readonly ConcurrentDictionary<string, ProcDef> ProcCache = new ConcurrentDictionary<string, ProcDef>();
        private static readonly Regex DatePattern = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d{1,7})?$");
        private static readonly Regex PlainName = new Regex(@"^[\p{L}_#][\p{L}\p{N}_@#$ ]*$");
        private static readonly HashSet<string> LockHints = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "UPDLOCK", "XLOCK", "HOLDLOCK", "TABLOCKX", "SERIALIZABLE" };
        private static long s_tranIds;
        private readonly SqliteConnection _db;
        private bool _tranOpen;
        private bool _noCount;
        private long _tranId;
        private long _rowCount;

        public SqlSession(string dbPath, int spid)
        {
            Spid = spid;
            _db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbPath, Pooling = false, DefaultTimeout = 30 }.ToString());
            _db.Open();
            // A lock that stays busy for 10 seconds fails, and From maps that failure to error
            // 1222, whereas SQL Server by default waits without limit.
            NonQuery("PRAGMA busy_timeout = 10000");

            // The catalog SqlClient's GetSchema("DataTypes") reads: the stand-in holds no CLR or table types.
            NonQuery("ATTACH DATABASE ':memory:' AS sys");
            NonQuery("CREATE TABLE sys.types (name nvarchar(128), is_nullable bit, max_length smallint, is_table_type bit)");
            NonQuery("CREATE TABLE sys.assemblies (assembly_id int, name nvarchar(128))");
            NonQuery("CREATE TABLE sys.assembly_types (assembly_id int, assembly_class nvarchar(128), is_nullable bit, is_fixed_length bit, max_length smallint)");
            // ASSEMBLYPROPERTY returns null for every assembly and property, and the sys tables
            // above start empty.
            _db.CreateFunction("ASSEMBLYPROPERTY", (string assembly, string property) => (string)null);
        }

        public int Spid { get; }

        /// <summary>Switches the file to WAL and creates the table that keeps stored procedures.</summary>
        public void Setup()
        {
            NonQuery("PRAGMA journal_mode = WAL");
            NonQuery($"CREATE TABLE IF NOT EXISTS {ProcTable} (name TEXT PRIMARY KEY COLLATE NOCASE, source TEXT NOT NULL)");
        }

        public void Dispose() => _db.Dispose();

        /// <summary>Runs a T-SQL batch (GO lines split it further); outcomes are added as statements finish.</summary>
        public void RunBatch(string text, Dictionary<string, Variable> vars, List<Outcome> outs)
        {
            try
            {
                foreach (var part in TSqlParser.SplitGo(text))
                {
                    var scope = vars ?? NewScope();
                    foreach (var stmt in new TSqlParser(part).ParseBatch())
                    {
                        if (Exec(stmt, scope, outs) != null)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw SqlServerError.From(e);
            }
        }

        /// <summary>sp_executesql: the first parameter is the statement, the named ones its variables.</summary>
        public void ExecuteSql(List<RpcParam> args, List<Outcome> outs)
        {
            var vars = NewScope();
            foreach (var a in args.Skip(1).Where(a => !string.IsNullOrEmpty(a.Name)))
            {
                vars[a.Name] = new Variable { Type = a.Type, Value = a.Value };
            }
            RunBatch(Convert.ToString(args[0].Value), vars, outs);
            foreach (var a in args.Where(a => a.Output && vars.ContainsKey(a.Name)))
            {
                a.Value = vars[a.Name].Value;
            }
        }

        /// <summary>Runs a stored procedure kept by the stand-in and returns its status.</summary>
        public int CallProcedure(string name, List<RpcParam> args, List<Outcome> outs)
        {
            try
            {
                string key = name.Split('.').Last().Trim().Trim('[', ']', '"');
                string source = null;
                using (var cmd = _db.CreateCommand())
                {
                    cmd.CommandText = $"SELECT source FROM {ProcTable} WHERE name = @n";
                    cmd.Parameters.AddWithValue("@n", key);
                    source = cmd.ExecuteScalar() as string;
                }
                if (source == null)
                {
                    throw new SqlServerError(2812, $"Could not find stored procedure '{name}'.");
                }
                var def = ProcCache.GetOrAdd(source, s => new TSqlParser(s).ParseProc());
                var bound = new RpcParam[def.Params.Count];
                for (int i = 0; i < args.Count; i++)
                {
                    // An unnamed argument binds by its own position among all the arguments, even
                    // after named ones. SQL Server rejects a positional argument that follows a
                    // named one.
                    int at = string.IsNullOrEmpty(args[i].Name) ? i : def.Params.FindIndex(p => string.Equals(p.Name, args[i].Name, StringComparison.OrdinalIgnoreCase));
                    if (at < 0 || at >= def.Params.Count)
                    {
                        throw new SqlServerError(8145, $"{args[i].Name} is not a parameter for procedure {def.Name}.");
                    }
                    if (args[i].Output && !def.Params[at].Output)
                    {
                        throw new SqlServerError(8162, $"The formal parameter \"{def.Params[at].Name}\" was not declared as an OUTPUT parameter, but the actual parameter passed in requested output.");
                    }
                    bound[at] = args[i];
                }
                var vars = NewScope();
                for (int i = 0; i < def.Params.Count; i++)
                {
                    var p = def.Params[i];
                    object value;
                    if (bound[i] != null && !bound[i].Default)
                    {
                        value = bound[i].Value;
                    }
                    else if (p.Default != null)
                    {
                        value = Scalar(p.Default, NewScope());
                    }
                    else
                    {
                        throw new SqlServerError(201, $"Procedure or function '{def.Name}' expects parameter '{p.Name}', which was not supplied.");
                    }
                    vars[p.Name] = new Variable { Type = p.Type, Value = p.Type.Coerce(value) };
                }
                int status = 0;
                foreach (var stmt in def.Body)
                {
                    int? r = Exec(stmt, vars, outs);
                    if (r != null)
                    {
                        status = r.Value;
                        break;
                    }
                }
                for (int i = 0; i < def.Params.Count; i++)
                {
                    if (bound[i] != null && bound[i].Output)
                    {
                        bound[i].Type = def.Params[i].Type;
                        bound[i].Value = vars[def.Params[i].Name].Value;
                    }
                }
                return status;
            }
            catch (Exception e)
            {
                throw SqlServerError.From(e);
            }
        }

        /// <summary>
        /// Opens a transaction. SQLite's own transaction starts at the first write (BEGIN IMMEDIATE), so reads
        /// before it see the latest commits, as under SQL Server's read committed.
        /// </summary>
        public long BeginTransaction()
        {
            // A nested BEGIN TRANSACTION changes nothing and returns the same id, and a single
            // COMMIT ends the transaction. SQL Server counts the nesting in @@TRANCOUNT and
            // commits only at the outermost COMMIT.
            if (!_tranOpen)
            {
                _tranOpen = true;
                _tranId = Interlocked.Increment(ref s_tranIds);
            }
            return _tranId;
        }

        public long Commit() => EndTransaction("COMMIT", 3902);

        public long Rollback() => EndTransaction("ROLLBACK", 3903);

        /// <summary>The reset a pooled connection asks for: any open transaction is rolled back.</summary>
        public void Reset()
        {
            if (_tranOpen)
            {
                EndTransaction("ROLLBACK", 3903);
            }
            _noCount = false;
        }

        /// <summary>Stops the statement running on this session (a client's attention).</summary>
        public void Interrupt() => SQLitePCL.raw.sqlite3_interrupt(_db.Handle);

        private bool InSqliteTransaction => SQLitePCL.raw.sqlite3_get_autocommit(_db.Handle) == 0;

        private long EndTransaction(string verb, int error)
        {
            if (!_tranOpen)
            {
                throw new SqlServerError(error, $"The {verb} TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            }
            _tranOpen = false;
            if (InSqliteTransaction)
            {
                NonQuery(verb);
            }
            return _tranId;
        }

        private void EnsureWriteTransaction()
        {
            if (_tranOpen && !InSqliteTransaction)
            {
                // BEGIN IMMEDIATE takes SQLite's write lock on the whole database file, so one
                // session's write or lock hint blocks every other session's writes until it ends,
                // where SQL Server locks rows or pages.
                NonQuery("BEGIN IMMEDIATE");
            }
        }

        private static Dictionary<string, Variable> NewScope() => new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);

        private int NonQuery(string sql, params (string Name, object Value)[] args)
        {
            using var cmd = _db.CreateCommand();
            cmd.CommandText = sql;
            foreach (var a in args)
            {
                cmd.Parameters.AddWithValue(a.Name, a.Value);
            }
            return cmd.ExecuteNonQuery();
        }

        /// <summary>Runs one statement; returns a RETURN status to stop the batch or procedure.</summary>
        private int? Exec(Stmt s, Dictionary<string, Variable> vars, List<Outcome> outs)
        {
            switch (s)
            {
                case SqlStmt q:
                    RunSql(q.Toks, vars, outs);
                    return null;
                case DeclareStmt d:
                    foreach (var v in d.Vars)
                    {
                        vars[v.Name] = new Variable { Type = v.Type, Value = v.Init == null ? DBNull.Value : v.Type.Coerce(Scalar(v.Init, vars)) };
                    }
                    return null;
                case AssignStmt a:
                    Assign(a, vars);
                    return null;
                case IfStmt i:
                    while (Truth(i.Cond, vars))
                    {
                        int? r = Exec(i.Then, vars, outs);
                        if (r != null || !i.Loop)
                        {
                            return r;
                        }
                    }
                    return i.Loop || i.Else == null ? null : Exec(i.Else, vars, outs);
                case BlockStmt b:
                    foreach (var x in b.Body)
                    {
                        int? r = Exec(x, vars, outs);
                        if (r != null)
                        {
                            return r;
                        }
                    }
                    return null;
                case ReturnStmt r:
                    return r.Expr.Count == 0 ? 0 : new SqlType(SqlKind.Int).Coerce(Scalar(r.Expr, vars)) is int n ? n : 0;
                case ProcDefStmt p:
                    DefineProcedure(p);
                    return null;
                case TranStmt t:
                    outs.Add(t.Verb == "BEGIN" ? new TranOutcome(8, BeginTransaction()) : t.Verb == "COMMIT" ? new TranOutcome(9, Commit()) : new TranOutcome(10, Rollback()));
                    return null;
                case OptionStmt o:
                    // Only SET NOCOUNT has an effect; every other SET option is accepted and
                    // ignored.
                    if (o.Toks.Count >= 3 && o.Toks[0].Is("SET") && o.Toks[1].Is("NOCOUNT"))
                    {
                        _noCount = o.Toks[2].Is("ON");
                    }
                    return null;
                default:
                    throw new SqlServerError(50000, "Unsupported statement.");
            }
        }

        private static void SetVar(Dictionary<string, Variable> vars, string name, object value)
        {
            if (!vars.TryGetValue(name, out var v))
            {
                throw new SqlServerError(137, $"Must declare the scalar variable \"{name}\".", 15);
            }
            v.Value = v.Type.Coerce(value);
        }

        private void DefineProcedure(ProcDefStmt p)
        {
            EnsureWriteTransaction();
            if (p.Drop)
            {
                if (NonQuery($"DELETE FROM {ProcTable} WHERE name = @n", ("@n", p.Name)) == 0 && !p.IfExists)
                {
                    throw new SqlServerError(3701, $"Cannot drop the procedure '{p.Name}', because it does not exist or you do not have permission.", 11);
                }
                return;
            }
            ProcCache.GetOrAdd(p.Source, s => new TSqlParser(s).ParseProc());
            if (!p.Replace && NonQuery($"UPDATE {ProcTable} SET source = source WHERE name = @n", ("@n", p.Name)) > 0)
            {
                throw new SqlServerError(2714, $"There is already an object named '{p.Name}' in the database.");
            }
            NonQuery($"INSERT OR REPLACE INTO {ProcTable} (name, source) VALUES (@n, @s)", ("@n", p.Name), ("@s", p.Source));
        }

        private static List<Tok> Wrap(string before, List<Tok> toks, string after = null)
        {
            var list = TSqlParser.Tokenize(before);
            list.AddRange(toks);
            if (after != null)
            {
                list.AddRange(TSqlParser.Tokenize(after));
            }
            return list;
        }

        private List<object[]> Query(List<Tok> toks, Dictionary<string, Variable> vars)
        {
            using var cmd = _db.CreateCommand();
            cmd.CommandText = Translate(toks, vars, cmd, out _);
            using var rd = cmd.ExecuteReader();
            var rows = new List<object[]>();
            while (rd.Read())
            {
                var row = new object[rd.FieldCount];
                rd.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        private object Scalar(List<Tok> expr, Dictionary<string, Variable> vars)
        {
            var rows = Query(Wrap("SELECT", expr), vars);
            return rows.Count == 0 ? DBNull.Value : rows[0][0];
        }

        private bool Truth(List<Tok> cond, Dictionary<string, Variable> vars) =>
            Scalar(Wrap("CASE WHEN", cond, "THEN 1 ELSE 0 END"), vars) is long n && n == 1;

        /// <summary>SET @x = e, or SELECT @x = e, ... [FROM ...]: the last row's values are assigned.</summary>
        private void Assign(AssignStmt a, Dictionary<string, Variable> vars)
        {
            var toks = TSqlParser.Tokenize("SELECT");
            foreach (var item in a.Items)
            {
                if (toks.Count > 1)
                {
                    toks.Add(new Tok(TokKind.Sym, ","));
                }
                toks.AddRange(item.Expr);
            }
            toks.AddRange(a.Rest);
            var rows = Query(toks, vars);
            if (rows.Count > 0)
            {
                for (int i = 0; i < a.Items.Count; i++)
                {
                    SetVar(vars, a.Items[i].Name, rows[rows.Count - 1][i]);
                }
            }
            _rowCount = rows.Count;
        }

        /// <summary>Runs a statement that SQLite executes: a query gives a result set, DML a row count.</summary>
        private void RunSql(List<Tok> toks, Dictionary<string, Variable> vars, List<Outcome> outs)
        {
            string first = toks[0].Upper;
            if (first == "TRUNCATE")
            {
                // TRUNCATE TABLE runs as DELETE FROM, so an AUTOINCREMENT table keeps its
                // sqlite_sequence entry and new ids continue after the last one, where SQL Server
                // resets the identity to its seed.
                toks = Wrap("DELETE FROM", toks.Skip(2).ToList());
                first = "DELETE";
            }
            using var cmd = _db.CreateCommand();
            cmd.CommandText = Translate(toks, vars, cmd, out var info);
            bool dml = first == "INSERT" || first == "UPDATE" || first == "DELETE";
            if (dml || info.LockHint || first == "CREATE" || first == "DROP" || first == "ALTER")
            {
                EnsureWriteTransaction();
            }
            using (var rd = cmd.ExecuteReader())
            {
                if (rd.FieldCount > 0)
                {
                    var rs = Materialize(rd);
                    outs.Add(rs);
                    _rowCount = rs.Rows.Count;
                    outs.Add(new DoneOutcome(0xC1, _rowCount, !_noCount));
                    return;
                }
                _rowCount = dml ? Math.Max(rd.RecordsAffected, 0) : 0;
                ushort curCmd = first == "INSERT" ? (ushort)0xC3 : first == "DELETE" ? (ushort)0xC4 : first == "UPDATE" ? (ushort)0xC5 : (ushort)0;
                outs.Add(new DoneOutcome(curCmd, _rowCount, dml && !_noCount));
            }
            if (info.SeedTable != null)
            {
                NonQuery("INSERT INTO sqlite_sequence (name, seq) VALUES (@n, @s)", ("@n", info.SeedTable), ("@s", info.Seed - 1));
            }
        }

        /// <summary>Reads a result; column types come from declared column types, else from the values.</summary>
        private static ResultSet Materialize(SqliteDataReader rd)
        {
            int n = rd.FieldCount;
            var decl = new string[n];
            var rs = new ResultSet(new List<(string, SqlType)>(), new List<object[]>());
            while (rd.Read())
            {
                if (rs.Rows.Count == 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        decl[i] = rd.GetDataTypeName(i);
                    }
                }
                var row = new object[n];
                rd.GetValues(row);
                rs.Rows.Add(row);
            }
            for (int i = 0; i < n; i++)
            {
                decl[i] ??= rd.GetDataTypeName(i);
                var type = ColumnType(decl[i], rs.Rows, i);
                var values = new object[rs.Rows.Count];
                try
                {
                    for (int r = 0; r < values.Length; r++)
                    {
                        values[r] = type.Coerce(rs.Rows[r][i]);
                    }
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    type = ValueType(rs.Rows, i);
                    for (int r = 0; r < values.Length; r++)
                    {
                        values[r] = type.Coerce(rs.Rows[r][i]);
                    }
                }
                for (int r = 0; r < values.Length; r++)
                {
                    rs.Rows[r][i] = values[r];
                }
                string name = rd.GetName(i);
                rs.Columns.Add((PlainName.IsMatch(name) ? name : "", type));
            }
            return rs;
        }

        private static SqlType ColumnType(string decl, List<object[]> rows, int i)
        {
            bool storageClass = decl == null || new[] { "INTEGER", "REAL", "TEXT", "BLOB" }.Contains(decl, StringComparer.OrdinalIgnoreCase);
            var t = storageClass ? null : SqlType.FromName(decl);
            if (t == null)
            {
                return ValueType(rows, i);
            }
            var values = rows.Select(r => r[i]).Where(v => !(v is DBNull)).ToList();
            // SQLite stores any value in any column, so a declared int column holding values
            // outside the int range is reported as bigint, and long strings or blobs switch the
            // type to its max form.
            if (t.Kind == SqlKind.Int && values.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue)))
            {
                t.Kind = SqlKind.BigInt;
            }
            t.Max |= values.Any(v => v is string s && s.Length > 4000 || v is byte[] b && b.Length > 8000);
            if (t.Kind == SqlKind.Decimal)
            {
                // The decimal scale comes from the values read, capped at 18, rather than from the
                // declared scale SQL Server reports. Values that are not long or double count as
                // scale 4.
                t.Scale = (byte)Math.Min(18, values.Select(v => v is long || v is double ? (decimal.GetBits(Convert.ToDecimal(v))[3] >> 16) & 0xFF : 4).DefaultIfEmpty(0).Max());
            }
            return t;
        }

        private static SqlType ValueType(List<object[]> rows, int i)
        {
            // With no declared type, the type is guessed from the values. A column with no
            // non-null values is reported as int, and strings that all look like 'yyyy-MM-dd
            // HH:mm:ss' are reported as datetime.
            var values = rows.Select(r => r[i]).Where(v => !(v is DBNull)).ToList();
            if (values.Count == 0 || values.All(v => v is long))
            {
                return new SqlType(values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? SqlKind.Int : SqlKind.BigInt);
            }
            if (values.All(v => v is long || v is double))
            {
                return new SqlType(SqlKind.Float);
            }
            if (values.All(v => v is byte[]))
            {
                return new SqlType(SqlKind.VarBinary, values.Any(v => ((byte[])v).Length > 8000));
            }
            if (values.All(v => v is string s && DatePattern.IsMatch(s)))
            {
                return new SqlType(SqlKind.DateTime);
            }
            return new SqlType(SqlKind.NVarChar, values.Any(v => Convert.ToString(v).Length > 4000));
        }

        private sealed class TranslateInfo
        {
            public bool LockHint;
            public string SeedTable;
            public long Seed = 1;
        }

        /// <summary>Turns T-SQL tokens into SQLite SQL, binding the variables used as parameters.</summary>
        private string Translate(List<Tok> src, Dictionary<string, Variable> vars, SqliteCommand cmd, out TranslateInfo info)
        {
            info = new TranslateInfo();
            var t = Rewrite(src, info);
            var sb = new StringBuilder();
            var bound = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var limits = new List<(int Depth, string Limit)>();
            int depth = 0;
            string lastWord = null;
            Tok prev = null;

            string Render(Tok k)
            {
                switch (k.Kind)
                {
                    case TokKind.Str: return "'" + k.Text.Replace("'", "''") + "'";
                    case TokKind.Ident: return "\"" + k.Text.Replace("\"", "\"\"") + "\"";
                    case TokKind.Hex: return "X'" + (k.Text.Length % 2 == 1 ? "0" : "") + k.Text + "'";
                    case TokKind.Sym: return k.Text == "==" ? "=" : k.Text;
                    // #temp names become ordinary tables in the shared database file. Unlike SQL
                    // Server's tempdb tables, they are visible to every session and outlive the
                    // connection.
                    case TokKind.Word: return k.Text.StartsWith("#") ? "\"" + k.Text + "\"" : k.Text;
                    case TokKind.Var:
                        if (!vars.TryGetValue(k.Text, out var v))
                        {
                            throw new SqlServerError(137, $"Must declare the scalar variable \"{k.Text}\".", 15);
                        }
                        if (!bound.TryGetValue(k.Text, out var pn))
                        {
                            pn = "@v" + bound.Count;
                            bound[k.Text] = pn;
                            cmd.Parameters.AddWithValue(pn, SqlType.ToSqlite(v.Value));
                        }
                        return pn;
                    case TokKind.SysVar:
                        switch (k.Text.ToUpperInvariant())
                        {
                            case "@@SPID": return Spid.ToString();
                            case "@@IDENTITY": return "last_insert_rowid()";
                            case "@@ROWCOUNT": return _rowCount.ToString();
                            case "@@TRANCOUNT": return _tranOpen ? "1" : "0";
                            // @@ERROR is always 0 here, unlike SQL Server, where it holds the
                            // number of the last statement's error.
                            case "@@ERROR": return "0";
                            case "@@VERSION": return "'SQL Server stand-in on SQLite " + _db.ServerVersion + "'";
                            default: throw new SqlServerError(137, $"Must declare the scalar variable \"{k.Text}\".", 15);
                        }
                    default: return k.Text;
                }
            }

            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                string u = k.Upper;
                bool call = i + 1 < t.Count && t[i + 1].IsSym("(");
                bool emptyCall = call && i + 2 < t.Count && t[i + 2].IsSym(")");
                string text;
                // TOP n becomes LIMIT n, appended where its parenthesis depth closes; modifiers
                // such as PERCENT or WITH TIES get no special handling.
                if (u == "TOP" && (lastWord == "SELECT" || lastWord == "DISTINCT" || lastWord == "ALL") && i + 1 < t.Count)
                {
                    if (call)
                    {
                        int close = Match(t, i + 1);
                        limits.Add((depth, string.Join(" ", t.GetRange(i + 2, close - i - 2).Select(Render))));
                        i = close;
                    }
                    else
                    {
                        limits.Add((depth, Render(t[++i])));
                    }
                    lastWord = "TOP";
                    continue;
                }
                if (call && u == "OBJECT_ID" && i + 2 < t.Count && t[i + 2].Kind == TokKind.Str)
                {
                    string pn = "@o" + i;
                    cmd.Parameters.AddWithValue(pn, t[i + 2].Text.Split('.').Last().Trim('[', ']'));
                    // OBJECT_ID gives a table's rowid in sqlite_master or a procedure's negated
                    // rowid, not a SQL Server object id. Only null versus not-null carries over,
                    // and other object kinds, such as indexes, are not found.
                    text = $"(SELECT rowid FROM sqlite_master WHERE type IN ('table', 'view') AND name = {pn} COLLATE NOCASE"
                        + $" UNION ALL SELECT -rowid FROM {ProcTable} WHERE name = {pn} LIMIT 1)";
                    i = Match(t, i + 1);
                }
                else if (emptyCall && Functions.TryGetValue(u ?? "", out text))
                {
                    i += 2;
                }
                else if (!call || !Renamed.TryGetValue(u ?? "", out text))
                {
                    text = Render(k);
                }
                if (k.IsSym(")"))
                {
                    FlushLimits(sb, limits, depth);
                    depth--;
                }
                if (sb.Length > 0 && !(prev != null && prev.IsSym(".")) && !k.IsSym("."))
                {
                    sb.Append(' ');
                }
                sb.Append(text);
                if (k.IsSym("("))
                {
                    depth++;
                }
                if (k.Kind == TokKind.Word)
                {
                    lastWord = u;
                }
                prev = k;
            }
            FlushLimits(sb, limits, 0);
            return sb.ToString();
        }

        private static void FlushLimits(StringBuilder sb, List<(int Depth, string Limit)> limits, int depth)
        {
            for (int j = limits.Count - 1; j >= 0; j--)
            {
                if (limits[j].Depth == depth)
                {
                    sb.Append(" LIMIT ").Append(limits[j].Limit);
                    limits.RemoveAt(j);
                }
            }
        }

        private static int Match(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsSym("("))
                {
                    depth++;
                }
                else if (t[i].IsSym(")") && --depth == 0)
                {
                    return i;
                }
            }
            throw new SqlServerError(102, "Incorrect syntax near '('.", 15);
        }

        /// <summary>
        /// Token rewrites SQLite needs: drops the dbo schema, table hints WITH (...), CLUSTERED and ON [PRIMARY];
        /// type(max) becomes type_max; an IDENTITY column becomes INTEGER PRIMARY KEY AUTOINCREMENT.
        /// </summary>
        private static List<Tok> Rewrite(List<Tok> src, TranslateInfo info)
        {
            var t = new List<Tok>();
            bool create = src[0].Is("CREATE") || src[0].Is("ALTER");
            for (int i = 0; i < src.Count; i++)
            {
                var k = src[i];
                Tok next = i + 1 < src.Count ? src[i + 1] : null;
                if (k.IsName("dbo") && next != null && next.IsSym("."))
                {
                    i++;
                    continue;
                }
                if (k.Kind == TokKind.Word && next != null && next.IsSym("(") && i + 3 < src.Count && src[i + 2].Is("max") && src[i + 3].IsSym(")"))
                {
                    t.Add(new Tok(TokKind.Word, k.Text + "_max", k.Pos));
                    i += 3;
                    continue;
                }
                if (k.Is("WITH") && next != null && next.IsSym("("))
                {
                    int close = Match(src, i + 1);
                    // Table hints are removed. UPDLOCK, XLOCK, HOLDLOCK, TABLOCKX and SERIALIZABLE
                    // act only by starting the write transaction, and hints such as NOLOCK or
                    // READPAST change nothing.
                    info.LockHint |= src.Skip(i + 2).Take(close - i - 2).Any(h => h.Kind == TokKind.Word && LockHints.Contains(h.Text));
                    i = close;
                    continue;
                }
                if (k.Is("CLUSTERED") || k.Is("NONCLUSTERED"))
                {
                    continue;
                }
                if (create && (k.Is("ON") || k.Is("TEXTIMAGE_ON")) && next != null && next.IsName("PRIMARY") && !(i + 2 < src.Count && src[i + 2].Is("KEY")))
                {
                    i++;
                    continue;
                }
                t.Add(k);
            }
            if (create && t.Count > 3 && t[1].Is("TABLE"))
            {
                RewriteCreateTable(t, info);
            }
            return t;
        }

        /// <summary>CREATE TABLE: string columns compare case-insensitively, as under the default collation; IDENTITY.</summary>
        private static void RewriteCreateTable(List<Tok> t, TranslateInfo info)
        {
            int open = t.FindIndex(x => x.IsSym("("));
            if (open < 0)
            {
                return;
            }
            int close = Match(t, open);
            var defs = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            for (int i = open + 1; i < close; i++)
            {
                depth += t[i].IsSym("(") ? 1 : t[i].IsSym(")") ? -1 : 0;
                if (depth == 0 && t[i].IsSym(","))
                {
                    defs.Add(new List<Tok>());
                }
                else
                {
                    defs[defs.Count - 1].Add(t[i]);
                }
            }
            foreach (var d in defs.Where(d => d.Count > 1 && !d.Any(x => x.Is("COLLATE")) && SqlType.FromName(d[1].Text)?.Kind == SqlKind.NVarChar))
            {
                // SQLite's NOCASE folds only ASCII letters, so non-ASCII text compares
                // case-sensitively, unlike SQL Server's case-insensitive default collations.
                d.InsertRange(d.Count > 2 && d[2].IsSym("(") ? Match(d, 2) + 1 : 2, TSqlParser.Tokenize("COLLATE NOCASE"));
            }
            int col = defs.FindIndex(d => d.Any(x => x.Is("IDENTITY")));
            if (col >= 0)
            {
                RewriteIdentityColumn(defs, col, info);
            }
            info.SeedTable = info.Seed != 1 ? t[2].Text : null;
            var rebuilt = t.Take(open + 1).ToList();
            for (int i = 0; i < defs.Count; i++)
            {
                if (i > 0)
                {
                    rebuilt.Add(new Tok(TokKind.Sym, ","));
                }
                rebuilt.AddRange(defs[i]);
            }
            rebuilt.AddRange(t.Skip(close));
            t.Clear();
            t.AddRange(rebuilt);
        }

        /// <summary>An IDENTITY column becomes INTEGER PRIMARY KEY AUTOINCREMENT; a table-level key on it is dropped.</summary>
        private static void RewriteIdentityColumn(List<List<Tok>> defs, int col, TranslateInfo info)
        {
            var def = defs[col];
            var nd = new List<Tok> { def[0] };
            // The declared type is replaced by INTEGER, so result sets report the column as int
            // while its values fit in int, even if it was declared bigint.
            nd.AddRange(TSqlParser.Tokenize("INTEGER PRIMARY KEY AUTOINCREMENT"));
            int j = def.Count > 2 && def[2].IsSym("(") ? Match(def, 2) + 1 : 2;
            for (; j < def.Count; j++)
            {
                if (def[j].Is("IDENTITY"))
                {
                    if (j + 1 < def.Count && def[j + 1].IsSym("("))
                    {
                        int c = Match(def, j + 1);
                        // Only the seed is read and the increment after the comma is ignored, so
                        // IDENTITY(1, 2) still steps by 1 here.
                        var seed = string.Concat(def.Skip(j + 2).TakeWhile(x => !x.IsSym(",") && !x.IsSym(")")).Select(x => x.Text));
                        info.Seed = long.Parse(seed);
                        j = c;
                    }
                    continue;
                }
                if (def[j].Is("PRIMARY") && j + 1 < def.Count && def[j + 1].Is("KEY"))
                {
                    j++;
                    continue;
                }
                nd.Add(def[j]);
            }
            defs[col] = nd;
            defs.RemoveAll(d =>
            {
                int p = d.FindIndex(x => x.Is("PRIMARY"));
                return p >= 0 && (p == 0 || d[0].Is("CONSTRAINT")) && d.Count(x => x.Kind == TokKind.Word || x.Kind == TokKind.Ident) == (p == 0 ? 3 : 5)
                    && d.Any(x => x.IsName(def[0].Text) && !ReferenceEquals(x, d[0]));
            });
        }
    }
}
