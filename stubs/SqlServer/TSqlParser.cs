// Stand-in for SQL Server: splits T-SQL into tokens and statements (only the forms the stand-in runs).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace TrackIt.Stubs.SqlServer
{
    internal enum TokKind { Word, Var, SysVar, Str, Num, Hex, Sym, Ident }

    /// <summary>One T-SQL token; Str holds the unquoted text, Ident a [bracketed] or "quoted" name.</summary>
    internal sealed record Tok(TokKind Kind, string Text, int Pos = 0)
    {
        public string Upper => Kind == TokKind.Word ? Text.ToUpperInvariant() : null;

        public bool Is(string word) => Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);

        public bool IsSym(string s) => Kind == TokKind.Sym && Text == s;

        /// <summary>A word or quoted name equal to the given name.</summary>
        public bool IsName(string name) => (Kind == TokKind.Word || Kind == TokKind.Ident) && string.Equals(Text, name, StringComparison.OrdinalIgnoreCase);
    }

    internal abstract record Stmt;

    /// <summary>Any statement handed to SQLite after translation.</summary>
    internal sealed record SqlStmt(List<Tok> Toks) : Stmt;

    internal sealed record DeclareStmt(List<(string Name, SqlType Type, List<Tok> Init)> Vars) : Stmt;

    /// <summary>SET @x = expr, or SELECT @x = expr, ... [FROM ...].</summary>
    internal sealed record AssignStmt(List<(string Name, List<Tok> Expr)> Items, List<Tok> Rest) : Stmt;

    /// <summary>IF cond stmt [ELSE stmt]; WHILE cond stmt when Loop.</summary>
    internal sealed record IfStmt(List<Tok> Cond, Stmt Then, Stmt Else, bool Loop) : Stmt;

    internal sealed record BlockStmt(List<Stmt> Body) : Stmt;

    internal sealed record ReturnStmt(List<Tok> Expr) : Stmt;

    /// <summary>CREATE [OR ALTER] / ALTER / DROP PROCEDURE.</summary>
    internal sealed record ProcDefStmt(string Name, string Source, bool Replace, bool Drop, bool IfExists) : Stmt;

    internal sealed record TranStmt(string Verb) : Stmt;

    /// <summary>SET options, PRINT, USE: only SET NOCOUNT has an effect.</summary>
    internal sealed record OptionStmt(List<Tok> Toks) : Stmt;

    /// <summary>A stored procedure as kept by the stand-in.</summary>
    internal sealed record ProcDef(string Name, List<(string Name, SqlType Type, List<Tok> Default, bool Output)> Params, List<Stmt> Body);

    /// <summary>Tokenizer and statement parser.</summary>
    internal sealed class TSqlParser
    {
        private static readonly HashSet<string> StatementWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "DECLARE", "IF", "ELSE", "RETURN", "EXEC", "EXECUTE", "PRINT", "WHILE", "CREATE", "DROP", "ALTER",
            "TRUNCATE", "BEGIN", "COMMIT", "ROLLBACK", "END", "USE", "INSERT", "UPDATE", "DELETE", "SET", "SELECT",
        };

        private readonly List<Tok> _t;
        private readonly string _src;
        private int _p;

        public TSqlParser(string src)
        {
            _src = src;
            _t = Tokenize(src);
        }

        /// <summary>Splits a script at lines holding only GO.</summary>
        public static IEnumerable<string> SplitGo(string text)
        {
            // A line such as GO 5 is not a separator here, unlike sqlcmd and SQL Server Management
            // Studio, where a count after GO runs the batch that many times.
            foreach (var part in Regex.Split(text, @"^[ \t]*GO[ \t]*;?[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (part.Trim().Length > 0)
                {
                    yield return part;
                }
            }
        }

        public static List<Tok> Tokenize(string s)
        {
            var list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '-' && At(s, i + 1) == '-')
                {
                    while (i < s.Length && s[i] != '\n')
                    {
                        i++;
                    }
                }
                else if (c == '/' && At(s, i + 1) == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && At(s, i + 1) == '\''))
                {
                    i = c == '\'' ? i + 1 : i + 2;
                    var sb = new StringBuilder();
                    while (i < s.Length && (s[i] != '\'' || At(s, i + 1) == '\''))
                    {
                        sb.Append(s[i]);
                        i += s[i] == '\'' ? 2 : 1;
                    }
                    if (i >= s.Length)
                    {
                        throw new SqlServerError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    }
                    i++;
                    list.Add(new Tok(TokKind.Str, sb.ToString(), start));
                }
                else if (c == '[' || c == '"')
                {
                    // Double-quoted text is always read as a name here, whatever SET
                    // QUOTED_IDENTIFIER says. SQL Server reads it as a string literal when that
                    // option is OFF. An unclosed bracket or quote here runs to the end of the text
                    // without an error, whereas SQL Server rejects the batch.
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (i < s.Length && (s[i] != close || At(s, i + 1) == close))
                    {
                        sb.Append(s[i]);
                        i += s[i] == close ? 2 : 1;
                    }
                    i++;
                    list.Add(new Tok(TokKind.Ident, sb.ToString(), start));
                }
                else if (c == '0' && (At(s, i + 1) == 'x' || At(s, i + 1) == 'X'))
                {
                    i += 2;
                    while (i < s.Length && Uri.IsHexDigit(s[i]))
                    {
                        i++;
                    }
                    list.Add(new Tok(TokKind.Hex, s.Substring(start + 2, i - start - 2), start));
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                    {
                        i++;
                    }
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(At(s, i + 1)) || ((At(s, i + 1) == '-' || At(s, i + 1) == '+') && char.IsDigit(At(s, i + 2)))))
                    {
                        i += 2;
                        while (i < s.Length && char.IsDigit(s[i]))
                        {
                            i++;
                        }
                    }
                    list.Add(new Tok(TokKind.Num, s.Substring(start, i - start), start));
                }
                else if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
                {
                    var kind = c == '@' ? (At(s, i + 1) == '@' ? TokKind.SysVar : TokKind.Var) : TokKind.Word;
                    i += kind == TokKind.SysVar ? 2 : 1;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$'))
                    {
                        i++;
                    }
                    list.Add(new Tok(kind, s.Substring(start, i - start), start));
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                    int n = two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||" || two == "==" ? 2 : 1;
                    list.Add(new Tok(TokKind.Sym, s.Substring(i, n), start));
                    i += n;
                }
            }
            return list;
        }

        private static char At(string s, int i) => i < s.Length ? s[i] : '\0';

        public List<Stmt> ParseBatch()
        {
            var list = ParseBlock(false);
            return list;
        }

        /// <summary>Parses CREATE [OR ALTER] PROCEDURE name params AS body.</summary>
        public ProcDef ParseProc()
        {
            while (!Skip("PROC") && !Skip("PROCEDURE"))
            {
                _p++;
            }
            string procName = ReadName();
            var parameters = new List<(string, SqlType, List<Tok>, bool)>();
            bool paren = Skip("(");
            while (Peek().Kind == TokKind.Var)
            {
                string name = Next().Text;
                Skip("AS");
                var type = ReadType();
                List<Tok> dflt = null;
                bool output = false;
                while (!AtEnd && !Peek().IsSym(",") && !Peek().IsSym(")") && !Peek().Is("AS") && !Peek().Is("WITH"))
                {
                    var t = Next();
                    output |= t.Is("OUT") || t.Is("OUTPUT");
                    if (t.IsSym("="))
                    {
                        dflt = new List<Tok>();
                        while (!AtEnd && !Peek().IsSym(",") && !Peek().IsSym(")") && !Peek().Is("AS") && !Peek().Is("OUT") && !Peek().Is("OUTPUT") && !Peek().Is("READONLY"))
                        {
                            dflt.Add(Next());
                        }
                    }
                }
                parameters.Add((name, type, dflt, output));
                Skip(",");
            }
            if (paren)
            {
                Skip(")");
            }
            // Anything between the parameter list and AS is stepped over unread, so options such
            // as WITH RECOMPILE have no effect here. SQL Server applies them.
            while (!AtEnd && !Peek().Is("AS"))
            {
                _p++;
            }
            Expect("AS");
            return new ProcDef(procName, parameters, ParseBlock(false));
        }

        /// <summary>Steps over the next token when it is the given word or symbol.</summary>
        private bool Skip(string wordOrSym)
        {
            bool match = Peek().Is(wordOrSym) || Peek().IsSym(wordOrSym);
            _p += match ? 1 : 0;
            return match;
        }

        private bool AtEnd => _p >= _t.Count;

        private Tok Peek(int ahead = 0) => _p + ahead < _t.Count ? _t[_p + ahead] : new Tok(TokKind.Sym, "", _src.Length);

        private Tok Next()
        {
            var t = Peek();
            _p++;
            return t;
        }

        private void Expect(string word)
        {
            if (!Peek().Is(word))
            {
                throw Syntax();
            }
            _p++;
        }

        private SqlServerError Syntax()
        {
            var t = Peek();
            return new SqlServerError(102, AtEnd ? "Incorrect syntax near the end of the batch." : $"Incorrect syntax near '{t.Text}'.");
        }

        private List<Stmt> ParseBlock(bool untilEnd)
        {
            var list = new List<Stmt>();
            while (true)
            {
                if (AtEnd)
                {
                    if (untilEnd)
                    {
                        throw Syntax();
                    }
                    return list;
                }
                if (Peek().IsSym(";"))
                {
                    _p++;
                    continue;
                }
                if (untilEnd && Peek().Is("END"))
                {
                    _p++;
                    return list;
                }
                list.Add(ParseStatement());
            }
        }

        private Stmt ParseStatement()
        {
            var t = Peek();
            string w = t.Upper;
            switch (w)
            {
                case "BEGIN":
                    _p++;
                    if (Skip("TRAN") || Skip("TRANSACTION"))
                    {
                        SkipTranName();
                        return new TranStmt("BEGIN");
                    }
                    return new BlockStmt(ParseBlock(true));
                case "COMMIT":
                case "ROLLBACK":
                    _p++;
                    _ = Skip("TRAN") || Skip("TRANSACTION") || Skip("WORK");
                    SkipTranName();
                    return new TranStmt(w);
                case "IF":
                case "WHILE":
                    _p++;
                    var cond = ReadUntilBoundary(w, false);
                    var then = ParseStatement();
                    while (Skip(";"))
                    {
                    }
                    return new IfStmt(cond, then, w == "IF" && Skip("ELSE") ? ParseStatement() : null, w == "WHILE");
                case "RETURN":
                    _p++;
                    return new ReturnStmt(IsBoundary(Peek(), null, null) || Peek().IsSym(";") ? new List<Tok>() : ReadUntilBoundary("RETURN", false));
                case "DECLARE":
                    _p++;
                    var vars = new List<(string, SqlType, List<Tok>)>();
                    do
                    {
                        if (Peek().Kind != TokKind.Var)
                        {
                            throw Syntax();
                        }
                        string name = Next().Text;
                        Skip("AS");
                        var type = ReadType();
                        vars.Add((name, type, Skip("=") ? ReadUntilBoundary("DECLARE", true) : null));
                    }
                    while (Skip(","));
                    return new DeclareStmt(vars);
                case "SET":
                case "SELECT":
                    if (Peek(1).Kind == TokKind.Var && Peek(2).IsSym("="))
                    {
                        _p++;
                        var items = new List<(string, List<Tok>)>();
                        do
                        {
                            string name = Next().Text;
                            _p++;
                            items.Add((name, ReadUntilBoundary(w, w == "SELECT", w == "SELECT")));
                        }
                        while (w == "SELECT" && Skip(","));
                        bool rest = w == "SELECT" && (Peek().Is("FROM") || Peek().Is("WHERE"));
                        return new AssignStmt(items, rest ? ReadUntilBoundary("SELECT", false) : new List<Tok>());
                    }
                    if (w == "SET" && Peek(1).Kind == TokKind.Word)
                    {
                        return new OptionStmt(ReadUntilBoundary(null, false));
                    }
                    break;
                case "PRINT":
                case "USE":
                    return new OptionStmt(ReadUntilBoundary(null, false));
                case "CREATE":
                case "ALTER":
                    int at = _p;
                    bool orAlter = Peek(1).Is("OR") && Peek(2).Is("ALTER");
                    var kw = Peek(orAlter ? 3 : 1);
                    if (kw.Is("PROC") || kw.Is("PROCEDURE"))
                    {
                        _p += orAlter ? 4 : 2;
                        // Statements that come before CREATE or ALTER PROCEDURE in the same batch
                        // are accepted here. SQL Server rejects such a batch, because the
                        // procedure definition must be its first statement.
                        var def = new ProcDefStmt(ReadName(), _src.Substring(_t[at].Pos), orAlter || w == "ALTER", false, false);
                        _p = _t.Count;
                        return def;
                    }
                    break;
                case "DROP":
                    if (Peek(1).Is("PROC") || Peek(1).Is("PROCEDURE"))
                    {
                        _p += 2;
                        bool ifExists = Peek().Is("IF") && Peek(1).Is("EXISTS");
                        _p += ifExists ? 2 : 0;
                        // Only one name is read. A list such as DROP PROCEDURE a, b gives a syntax
                        // error here at the comma, while SQL Server drops every procedure in the
                        // list.
                        return new ProcDefStmt(ReadName(), null, false, true, ifExists);
                    }
                    break;
            }
            if (t.Kind != TokKind.Word && !t.IsSym("("))
            {
                throw Syntax();
            }
            _p++;
            var toks = new List<Tok> { t };
            toks.AddRange(ReadUntilBoundary(w, false));
            return new SqlStmt(toks);
        }

        private void SkipTranName()
        {
            if (Peek().Kind == TokKind.Word && !StatementWords.Contains(Peek().Text) || Peek().Kind == TokKind.Var)
            {
                _p++;
            }
        }

        /// <summary>Reads a possibly qualified name and returns its last part (schemas such as dbo are dropped).</summary>
        private string ReadName()
        {
            // Only the last part of the name is kept, so dbo.p and other.p name the same procedure
            // here. In SQL Server the schema tells them apart.
            string name = Next().Text;
            while (Peek().IsSym("."))
            {
                _p++;
                name = Next().Text;
            }
            return name;
        }

        /// <summary>Reads a type such as int, nvarchar(50), decimal(18, 2) or varchar(max).</summary>
        private SqlType ReadType()
        {
            var sb = new StringBuilder(Next().Text);
            if (Peek().IsSym("("))
            {
                while (!AtEnd && !Peek().IsSym(")"))
                {
                    sb.Append(Next().Text);
                }
                sb.Append(Next().Text);
            }
            return SqlType.FromName(sb.ToString()) ?? throw new SqlServerError(2715, $"Column, parameter, or variable: cannot find data type {sb}.");
        }

        /// <summary>
        /// Reads the rest of a statement: up to ';' (consumed), the end, or a word that starts a new statement
        /// at nesting depth 0. With stopAtComma a top-level comma ends it too; inSelectList stops at FROM/WHERE.
        /// </summary>
        private List<Tok> ReadUntilBoundary(string first, bool stopAtComma, bool inSelectList = false)
        {
            var list = new List<Tok>();
            int depth = 0, caseDepth = 0;
            bool sawSelect = false, sawValues = false, sawSet = false;
            Tok prev = null;
            while (!AtEnd)
            {
                var t = Peek();
                if (depth == 0 && t.IsSym(";"))
                {
                    break;
                }
                if (depth == 0 && caseDepth == 0 && list.Count + (first == null ? 0 : 1) > 0)
                {
                    if ((stopAtComma && t.IsSym(",")) || (inSelectList && (t.Is("FROM") || t.Is("WHERE"))))
                    {
                        break;
                    }
                    if (t.Is("SELECT") && (first == "INSERT" || first == "WITH") && !sawSelect && !sawValues)
                    {
                        sawSelect = true;
                    }
                    else if (t.Is("SET") && first == "UPDATE" && !sawSet)
                    {
                        sawSet = true;
                    }
                    else if (IsBoundary(t, first, prev))
                    {
                        break;
                    }
                }
                if (t.Is("VALUES"))
                {
                    sawValues = true;
                }
                if (t.IsSym("("))
                {
                    depth++;
                }
                else if (t.IsSym(")"))
                {
                    depth--;
                }
                else if (t.Is("CASE"))
                {
                    caseDepth++;
                }
                else if (t.Is("END") && caseDepth > 0)
                {
                    caseDepth--;
                }
                list.Add(t);
                prev = t;
                _p++;
            }
            return list;
        }

        /// <summary>Whether a word at depth 0 starts a new statement, given the first word of the current one.</summary>
        private static bool IsBoundary(Tok t, string first, Tok prev)
        {
            if (t.Kind != TokKind.Word || !StatementWords.Contains(t.Text))
            {
                return false;
            }
            string w = t.Upper;
            string p = prev?.Upper ?? prev?.Text;
            switch (w)
            {
                case "INSERT":
                case "UPDATE":
                case "DELETE":
                    return p != "ON" && p != "FOR" && p != "AFTER" && p != "OF" && p != ",";
                case "SET":
                    return p != "DELETE" && p != "UPDATE";
                case "SELECT":
                    return p != "UNION" && p != "ALL" && p != "EXCEPT" && p != "INTERSECT" && p != "AS";
                default:
                    return true;
            }
        }
    }
}
