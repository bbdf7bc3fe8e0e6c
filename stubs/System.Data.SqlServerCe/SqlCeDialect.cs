// Stand-in for the SQL CE 4 provider (System.Data.SqlServerCe), which no registry serves, working over SQLite
// (Mono.Data.Sqlite); written from its callers. This file turns the SQL CE dialect that the given SQL and
// NHibernate's SQL CE dialects use into SQLite, leaving string literals, quoted names and comments alone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        private enum TokenKind { Space, Str, Quoted, Word, Number, Param, Sym }

        private sealed class Token
        {
            public TokenKind Kind;
            public string Text;
            public string Post = "";
        }

        /// <summary>
        /// GETDATE() and GETUTCDATE() become text of the form YYYY-MM-DD HH:MM:SS.SSS from the
        /// local and the UTC clock, where SQL CE returns a datetime value.
        /// </summary>
        private const string Now = "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))";
        private const string UtcNow = "(strftime('%Y-%m-%d %H:%M:%f','now'))";
        /// <summary>
        /// NEWID() becomes text: 16 random bytes as 32 lowercase hex digits grouped 8-4-4-4-12,
        /// with no version or variant bits set, where SQL CE returns a uniqueidentifier value.
        /// </summary>
        private const string NewId = "(lower(hex(randomblob(4))||'-'||hex(randomblob(2))||'-'||hex(randomblob(2))||'-'||hex(randomblob(2))||'-'||hex(randomblob(6))))";
        private static readonly string[] TextTypes = { "nvarchar", "varchar", "nchar", "char", "ntext", "text", "uniqueidentifier" };
        private static readonly string[] MaxTypes = { "nvarchar", "varchar", "varbinary" };

        public static string Translate(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql)) return sql;
            var t = Tokenize(sql);
            int start = 0;
            for (int i = 0; i <= t.Count; i++)
            {
                if (i < t.Count && !IsSym(t, i, ";")) continue;
                Statement(t, start, i);
                start = i + 1;
            }
            var sb = new StringBuilder();
            foreach (var x in t) sb.Append(x.Text).Append(x.Post);
            var result = sb.ToString();
            // Every statement was dropped (e.g. a lone foreign key): run an empty statement.
            return string.IsNullOrWhiteSpace(result) ? ";" : result;
        }

        // One statement: tokens [s, e), e is its ';' or the end.
        private static void Statement(List<Token> t, int s, int e)
        {
            int first = Next(t, s - 1, e);
            if (first < 0) return;
            int second = Next(t, first, e);
            if (Is(t, first, "SET") && Is(t, second, "IDENTITY_INSERT"))
            {
                Drop(t, s, e); // SQLite always takes explicit values for an INTEGER PRIMARY KEY
                return;
            }
            if (Is(t, first, "ALTER") && Is(t, second, "TABLE") && AlterTable(t, first, e)) return;
            if (Is(t, first, "CREATE") && Is(t, second, "TABLE")) CreateTable(t, second, e);
            General(t, s, e);
        }

        private static void General(List<Token> t, int s, int e)
        {
            for (int i = s; i < e; i++)
            {
                var tok = t[i];
                if (tok.Kind == TokenKind.Param && tok.Text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                    tok.Text = "last_insert_rowid()";
                if (tok.Kind != TokenKind.Word) continue;
                string w = tok.Text.ToUpperInvariant();
                int n = Next(t, i, e);
                if (w == "CLUSTERED" || w == "NONCLUSTERED") Blank(t, i, i + 1);
                else if (w == "SELECT") Top(t, i, e);
                else if (w == "OFFSET") Offset(t, i, e);
                else if (IsSym(t, n, "(")) Function(t, i, n, w, e);
            }
        }

        private static void Function(List<Token> t, int i, int open, string w, int e)
        {
            int close = Next(t, open, e);
            bool noArgs = IsSym(t, close, ")");
            // LEN becomes length, which also counts the trailing spaces that SQL CE's LEN leaves
            // out; SCOPE_IDENTITY, like @@IDENTITY above, becomes last_insert_rowid, the last
            // rowid inserted on the connection.
            if (w == "SCOPE_IDENTITY") t[i].Text = "last_insert_rowid";
            else if (w == "LEN") t[i].Text = "length";
            else if (w == "ISNULL") t[i].Text = "ifnull";
            else if (noArgs && (w == "GETDATE" || w == "GETUTCDATE" || w == "NEWID"))
            {
                Blank(t, open, close + 1);
                t[i].Text = w == "GETDATE" ? Now : w == "GETUTCDATE" ? UtcNow : NewId;
            }
            else if (MaxTypes.Contains(w.ToLowerInvariant()) && Is(t, close, "MAX") && IsSym(t, Next(t, close, e), ")"))
                Blank(t, open, Next(t, close, e) + 1); // nvarchar(max) -> nvarchar
        }

        // SELECT [DISTINCT|ALL] TOP n | TOP (expr) ... -> SELECT ... LIMIT expr, at the end of this SELECT.
        private static void Top(List<Token> t, int select, int e)
        {
            int j = Next(t, select, e);
            if (Is(t, j, "DISTINCT") || Is(t, j, "ALL")) j = Next(t, j, e);
            if (!Is(t, j, "TOP")) return;
            int k = Next(t, j, e), last;
            string limit;
            if (IsSym(t, k, "("))
            {
                last = Match(t, k, e);
                if (last < 0) return;
                limit = Text(t, k + 1, last).Trim();
            }
            else if (k >= 0 && (t[k].Kind == TokenKind.Number || t[k].Kind == TokenKind.Param))
            {
                last = k;
                limit = t[k].Text;
            }
            else return;
            Blank(t, j, last + 1);
            int end = EndOfSelect(t, last + 1, e);
            int p = Prev(t, end, last);
            // SELECT TOP 5 a FROM b WHERE c becomes SELECT a FROM b WHERE c LIMIT 5; in a subquery
            // the LIMIT lands just before its closing parenthesis.
            t[p < 0 ? last : p].Post += " LIMIT " + limit;
        }

        // OFFSET x ROWS [FETCH NEXT|FIRST y ROWS ONLY] -> LIMIT y|-1 OFFSET x
        private static void Offset(List<Token> t, int i, int e)
        {
            int before = Prev(t, i, -1);
            if (before < 0 || IsSym(t, before, ",") || IsSym(t, before, "(") || IsSym(t, before, ".")) return; // a name, not the clause
            int rows = FindWord(t, i + 1, e, "ROW", "ROWS");
            if (rows < 0) return;
            string offset = Text(t, i + 1, rows).Trim(), fetch = "-1";
            int last = rows, f = Next(t, rows, e);
            if (Is(t, f, "FETCH"))
            {
                int n = Next(t, f, e);
                int rows2 = n < 0 ? -1 : FindWord(t, n + 1, e, "ROW", "ROWS");
                int only = rows2 < 0 ? -1 : Next(t, rows2, e);
                if (Is(t, only, "ONLY"))
                {
                    fetch = Text(t, n + 1, rows2).Trim();
                    last = only;
                }
            }
            Blank(t, i, last + 1);
            t[i].Kind = TokenKind.Word;
            // OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY becomes LIMIT 10 OFFSET 20; without FETCH it
            // becomes LIMIT -1 OFFSET 20, where -1 is SQLite's "no limit".
            t[i].Text = "LIMIT " + fetch + " OFFSET " + offset;
        }

        // CREATE TABLE name ( items ): identity column -> INTEGER PRIMARY KEY AUTOINCREMENT (any other PRIMARY KEY of
        // the table becomes UNIQUE); text and guid columns compare case-insensitively, as SQL CE's default collation does.
        private static void CreateTable(List<Token> t, int table, int e)
        {
            int open = table;
            while (open >= 0 && !IsSym(t, open, "(")) open = Next(t, open, e);
            int close = open < 0 ? -1 : Match(t, open, e);
            if (close < 0) return;
            var items = new List<int[]>();
            int a = open + 1, depth = 0;
            for (int x = open + 1; x <= close; x++)
            {
                if (IsSym(t, x, "(")) depth++;
                else if (IsSym(t, x, ")") && x < close) depth--;
                else if (x == close || depth == 0 && IsSym(t, x, ","))
                {
                    items.Add(new[] { a, x });
                    a = x + 1;
                }
            }
            int identity = items.FindIndex(it => FindWord(t, it[0], it[1], "IDENTITY") >= 0);
            for (int n = 0; n < items.Count; n++)
            {
                int f = Next(t, items[n][0] - 1, items[n][1]);
                if (f < 0) continue;
                if (Is(t, f, "CONSTRAINT") || Is(t, f, "PRIMARY") || Is(t, f, "UNIQUE") || Is(t, f, "FOREIGN") || Is(t, f, "CHECK"))
                {
                    // With an identity column in the table, the table's own PRIMARY KEY becomes
                    // UNIQUE, because SQLite allows one primary key per table; unlike a SQL CE
                    // primary key, a UNIQUE constraint lets its columns hold NULL, even in several
                    // rows.
                    if (identity >= 0) PrimaryToUnique(t, f, items[n][1]);
                }
                else Column(t, f, items[n][1], n == identity, identity >= 0);
            }
        }

        private static void Column(List<Token> t, int name, int e, bool identity, bool tableHasIdentity)
        {
            int ty = Next(t, name, e);
            if (ty < 0) return;
            if (t[ty].Kind == TokenKind.Quoted && t[ty].Text.StartsWith("["))
            {
                t[ty].Kind = TokenKind.Word; // [nvarchar](50) -> nvarchar(50), so the declared type reads plainly
                t[ty].Text = t[ty].Text.Substring(1, t[ty].Text.Length - 2);
            }
            if (t[ty].Kind != TokenKind.Word) return;
            string type = t[ty].Text.ToLowerInvariant();
            int tyEnd = ty, n = Next(t, ty, e);
            if (IsSym(t, n, "(") && Match(t, n, e) > 0) tyEnd = Match(t, n, e);
            if (!identity)
            {
                if (tableHasIdentity) PrimaryToUnique(t, tyEnd + 1, e);
                // SQLite does not enforce declared lengths, so an nvarchar(50) column takes longer
                // text where SQL CE fails. NOCASE folds only ASCII letters, so non-ASCII letters
                // still compare by case, unlike SQL CE's case-insensitive default collation.
                if (TextTypes.Contains(type) && FindWord(t, tyEnd + 1, e, "COLLATE") < 0) t[tyEnd].Post += " COLLATE NOCASE";
                return;
            }
            t[ty].Text = "INTEGER";
            Blank(t, ty + 1, tyEnd + 1);
            for (int x = tyEnd + 1; x < e; x++)
            {
                if (Is(t, x, "IDENTITY"))
                {
                    t[x].Text = "PRIMARY KEY AUTOINCREMENT";
                    int p = Next(t, x, e);
                    // The IDENTITY(seed, increment) arguments are blanked, so AUTOINCREMENT
                    // numbers from one above the largest key used, starting at 1 and stepping by
                    // 1, whatever seed and increment SQL CE was given.
                    if (IsSym(t, p, "(") && Match(t, p, e) > 0) Blank(t, p, Match(t, p, e) + 1);
                }
                else if (Is(t, x, "CONSTRAINT") && Is(t, Next(t, Next(t, x, e), e), "PRIMARY"))
                {
                    int primary = Next(t, Next(t, x, e), e);
                    Blank(t, x, Next(t, primary, e) + 1); // CONSTRAINT name PRIMARY KEY
                }
                else if (Is(t, x, "PRIMARY") && Is(t, Next(t, x, e), "KEY"))
                    Blank(t, x, Next(t, x, e) + 1);
            }
        }

        private static void PrimaryToUnique(List<Token> t, int s, int e)
        {
            for (int x = s; x >= 0 && x < e; x++)
                if (Is(t, x, "PRIMARY") && Is(t, Next(t, x, e), "KEY"))
                {
                    Blank(t, x + 1, Next(t, x, e) + 1);
                    t[x].Text = "UNIQUE";
                }
        }

        // ALTER TABLE name [WITH CHECK|NOCHECK] ADD [CONSTRAINT c] PRIMARY KEY|UNIQUE (cols) -> CREATE UNIQUE INDEX c ON name (cols);
        // ... FOREIGN KEY|CHECK|DEFAULT and CHECK CONSTRAINT: dropped (SQLite cannot add constraints);
        // DROP CONSTRAINT c -> DROP INDEX IF EXISTS c. Returns false when the statement is left to the general rules.
        private static bool AlterTable(List<Token> t, int first, int e)
        {
            int nameStart = Next(t, Next(t, first, e), e), k = nameStart;
            while (k >= 0 && !(Is(t, k, "WITH") || Is(t, k, "ADD") || Is(t, k, "DROP") || Is(t, k, "ALTER") || Is(t, k, "CHECK") || Is(t, k, "NOCHECK")))
                k = Next(t, k, e);
            if (nameStart < 0 || k < 0) return false;
            string table = Text(t, nameStart, k).Trim();
            if (Is(t, k, "WITH")) k = Next(t, Next(t, k, e), e);
            if (Is(t, k, "CHECK") || Is(t, k, "NOCHECK"))
            {
                Drop(t, first, e);
                return true;
            }
            if (Is(t, k, "DROP") && Is(t, Next(t, k, e), "CONSTRAINT"))
            {
                int c = Next(t, Next(t, k, e), e);
                if (c < 0) return false;
                // A constraint that was a foreign key, check or default was never created here, so
                // IF EXISTS lets its DROP pass as a no-op.
                Replace(t, first, e, "DROP INDEX IF EXISTS " + t[c].Text);
                return true;
            }
            if (!Is(t, k, "ADD")) return false;
            int what = Next(t, k, e);
            string constraint = null;
            if (Is(t, what, "CONSTRAINT"))
            {
                int c = Next(t, what, e);
                if (c < 0) return false;
                constraint = t[c].Text;
                what = Next(t, c, e);
            }
            if (Is(t, what, "FOREIGN") || Is(t, what, "CHECK") || Is(t, what, "DEFAULT"))
            {
                // Foreign keys, checks and defaults added by ALTER TABLE are dropped, so SQLite
                // never enforces or applies them, where SQL CE would.
                Drop(t, first, e);
                return true;
            }
            if (Is(t, what, "PRIMARY") || Is(t, what, "UNIQUE"))
            {
                int open = what;
                while (open >= 0 && !IsSym(t, open, "(")) open = Next(t, open, e);
                int close = open < 0 ? -1 : Match(t, open, e);
                if (close < 0) return false;
                string columns = Text(t, open, close + 1);
                if (constraint == null)
                    constraint = "UQ_" + new string((table + "_" + columns).Where(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == ',').Select(ch => ch == ',' ? '_' : ch).ToArray());
                Replace(t, first, e, "CREATE UNIQUE INDEX " + constraint + " ON " + table + " " + columns);
                return true;
            }
            Column(t, what, e, false, false); // ADD column
            return false;
        }

        private static List<Token> Tokenize(string s)
        {
            var list = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i], d = i + 1 < s.Length ? s[i + 1] : '\0';
                int start = i;
                TokenKind kind;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    kind = TokenKind.Space;
                }
                else if (c == '-' && d == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    kind = TokenKind.Space;
                }
                else if (c == '/' && d == '*')
                {
                    int x = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = x < 0 ? s.Length : x + 2;
                    kind = TokenKind.Space;
                }
                else if (c == '\'' || (c == 'N' || c == 'n') && d == '\'')
                {
                    if (c != '\'') start = ++i; // N'text' -> 'text'
                    i = Quote(s, i, '\'');
                    kind = TokenKind.Str;
                }
                else if (c == '"' || c == '`' || c == '[')
                {
                    i = Quote(s, i, c == '[' ? ']' : c);
                    kind = TokenKind.Quoted;
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < s.Length && IsWordChar(s[i])) i++;
                    kind = TokenKind.Word;
                }
                else if (char.IsDigit(c))
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                    kind = TokenKind.Number;
                }
                else if (c == '@')
                {
                    i += d == '@' ? 2 : 1;
                    while (i < s.Length && IsWordChar(s[i])) i++;
                    kind = TokenKind.Param;
                }
                else
                {
                    i++;
                    kind = TokenKind.Sym;
                }
                list.Add(new Token { Kind = kind, Text = s.Substring(start, i - start) });
            }
            return list;
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';

        // End (exclusive) of a quoted run starting at i; a doubled closing character stays inside.
        private static int Quote(string s, int i, char close)
        {
            i++;
            while (i < s.Length)
            {
                if (s[i] == close)
                {
                    if (i + 1 < s.Length && s[i + 1] == close) i += 2;
                    else return i + 1;
                }
                else i++;
            }
            return s.Length;
        }

        private static bool Is(List<Token> t, int i, string word) =>
            i >= 0 && i < t.Count && t[i].Kind == TokenKind.Word && t[i].Text.Equals(word, StringComparison.OrdinalIgnoreCase);

        private static bool IsSym(List<Token> t, int i, string sym) => i >= 0 && i < t.Count && t[i].Kind == TokenKind.Sym && t[i].Text == sym;

        // Next code token after i, before e; -1 if none.
        private static int Next(List<Token> t, int i, int e)
        {
            if (i < -1) return -1;
            for (int x = i + 1; x < e && x < t.Count; x++)
                if (t[x].Kind != TokenKind.Space) return x;
            return -1;
        }

        // Last code token before e and after floor; -1 if none.
        private static int Prev(List<Token> t, int e, int floor)
        {
            for (int x = e - 1; x > floor; x--)
                if (t[x].Kind != TokenKind.Space) return x;
            return -1;
        }

        private static int Match(List<Token> t, int open, int e)
        {
            int depth = 0;
            for (int x = open; x < e; x++)
            {
                if (IsSym(t, x, "(")) depth++;
                else if (IsSym(t, x, ")") && --depth == 0) return x;
            }
            return -1;
        }

        // The token that ends the SELECT whose body starts at s: a ')' closing its enclosing parenthesis, or e.
        private static int EndOfSelect(List<Token> t, int s, int e)
        {
            int depth = 0;
            for (int x = s; x < e; x++)
            {
                if (IsSym(t, x, "(")) depth++;
                else if (IsSym(t, x, ")") && depth-- == 0) return x;
            }
            return e;
        }

        // One of the words, at this parenthesis depth, from s to e; -1 if none.
        private static int FindWord(List<Token> t, int s, int e, params string[] words)
        {
            int depth = 0;
            for (int x = s; x < e; x++)
            {
                if (IsSym(t, x, "(")) depth++;
                else if (IsSym(t, x, ")") && depth-- == 0) return -1;
                else if (depth == 0 && words.Any(w => Is(t, x, w))) return x;
            }
            return -1;
        }

        private static string Text(List<Token> t, int s, int e)
        {
            var sb = new StringBuilder();
            for (int x = s; x < e; x++) sb.Append(t[x].Text).Append(t[x].Post);
            return sb.ToString();
        }

        private static void Blank(List<Token> t, int s, int e)
        {
            for (int x = Math.Max(s, 0); x < e && x < t.Count; x++)
            {
                t[x].Kind = TokenKind.Space;
                t[x].Text = "";
            }
        }

        // Drops the statement [s, e) with its ';'.
        private static void Drop(List<Token> t, int s, int e) => Blank(t, s, e + 1);

        private static void Replace(List<Token> t, int s, int e, string text)
        {
            Blank(t, s, e);
            t[s].Kind = TokenKind.Word;
            t[s].Text = text;
        }
    }
}
