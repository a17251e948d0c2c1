// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Rewrites the T-SQL that SQL Server Compact accepts into SQLite's dialect, before a command
    /// runs. The text is cut into tokens (string literals, [names], words, numbers, signs) so
    /// that nothing inside a literal is touched. Rules:
    /// <list type="bullet">
    /// <item>[N]'text' + x, x + 'text' (and the rest of such a chain) → ||; other '+' stay arithmetic.</item>
    /// <item>SELECT [DISTINCT] TOP n|(n) ... → SELECT ... LIMIT n, at the end of the statement or subquery.</item>
    /// <item>A JOIN b JOIN c ON x ON y (SQL Server's nested join) → A JOIN (b JOIN c ON x) ON y.</item>
    /// <item>@@IDENTITY → last_insert_rowid().</item>
    /// <item>GETDATE() → the local time as text, to the millisecond (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')).</item>
    /// <item>CONVERT(DATETIME, x, 120|121|20|21) → x (ISO text already).</item>
    /// <item>CONVERT(DATETIME, x[, 103]) → ISO text 'yyyy-MM-dd HH:mm:ss' from 'dd/MM/yyyy[  HH:mm[:ss]]'
    ///   (any run of spaces before the time); a value that is already ISO text (a DateTime parameter) is left as it is.</item>
    /// <item>CONVERT(nvarchar(n), x, 103|108|14|120|121) → dd/MM/yyyy, HH:mm:ss, HH:mm:ss:mmm,
    ///   yyyy-MM-dd HH:mm:ss, yyyy-MM-dd HH:mm:ss.mmm, cut to n characters.</item>
    /// <item>CONVERT(type, x) otherwise → CAST(x AS type).</item>
    /// <item>DATEADD(unit, n, x) → datetime(x, n || ' unit') (days, months, years, hours, minutes, seconds; weeks as 7 days).</item>
    /// <item>DATEPART(part, x) → CAST(strftime('%Y'|'%m'|..., x) AS INT).</item>
    /// <item>CREATE TABLE: col INT IDENTITY(s,i) [NOT NULL] [PRIMARY KEY] → col INTEGER PRIMARY KEY AUTOINCREMENT.
    ///   SQLite autoincrements only an INTEGER PRIMARY KEY, whose values Mono.Data.Sqlite gives as
    ///   Int64; SqlCeDataReader hands them out as Int32. Such a table must not declare its key again
    ///   in a separate PRIMARY KEY constraint.</item>
    /// <item>CREATE TABLE / ALTER TABLE: text columns (NVARCHAR, NCHAR, VARCHAR, CHAR, NTEXT, TEXT) get
    ///   COLLATE NOCASE, as SQL Server Compact compares text without regard to case.</item>
    /// </list>
    /// DATETIME values are stored as ISO text ('yyyy-MM-dd HH:mm:ss[.fff]'), which SQLite compares
    /// in date order and Mono.Data.Sqlite reads back as DateTime in DATETIME columns.
    /// </summary>
    internal static class TSqlRewriter
    {
        public static string Rewrite(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            List<Token> tokens = Tokenize(sql);
            tokens = RewriteIdentityColumns(tokens);
            tokens = RewriteTextCollation(tokens);
            tokens = RewriteConcatenation(tokens);
            tokens = RewriteTop(tokens);
            tokens = RewriteNestedJoins(tokens);
            return RewriteCalls(tokens, 0, tokens.Count);
        }

        // ---- tokens ------------------------------------------------------------------------

        private enum Kind { Space, Literal, Name, Word, Number, Sign }

        private sealed class Token
        {
            public readonly Kind Kind;
            public readonly string Text;
            public Token(Kind kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) { return (Kind == Kind.Word || Kind == Kind.Sign) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
            public override string ToString() { return Text; }
        }

        private static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < n && char.IsWhiteSpace(sql[i])) i++;
                    tokens.Add(new Token(Kind.Space, sql.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    tokens.Add(new Token(Kind.Space, sql.Substring(start, i - start)));
                }
                else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    tokens.Add(new Token(Kind.Space, sql.Substring(start, i - start)));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    // N'text' is written 'text': SQLite strings are Unicode already.
                    if (c != '\'') { i++; start = i; }
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'') { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    tokens.Add(new Token(Kind.Literal, sql.Substring(start, i - start)));
                }
                else if (c == '[')
                {
                    int end = sql.IndexOf(']', i + 1);
                    i = end < 0 ? n : end + 1;
                    tokens.Add(new Token(Kind.Name, sql.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    tokens.Add(new Token(Kind.Word, sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.')) i++;
                    tokens.Add(new Token(Kind.Number, sql.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : "";
                    i += two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "||" ? 2 : 1;
                    tokens.Add(new Token(Kind.Sign, sql.Substring(start, i - start)));
                }
            }
            return tokens;
        }

        private static string Join(List<Token> tokens, int from, int to)
        {
            var sb = new StringBuilder();
            for (int i = from; i < to; i++) sb.Append(tokens[i].Text);
            return sb.ToString();
        }

        /// <summary>Index of the next token from i on that is not space, or tokens.Count.</summary>
        private static int Next(List<Token> tokens, int i)
        {
            while (i < tokens.Count && tokens[i].Kind == Kind.Space) i++;
            return i;
        }

        /// <summary>Index of the token before i that is not space, or -1.</summary>
        private static int Previous(List<Token> tokens, int i)
        {
            i--;
            while (i >= 0 && tokens[i].Kind == Kind.Space) i--;
            return i;
        }

        /// <summary>Index of the ')' that closes the '(' at open, or tokens.Count.</summary>
        private static int Closing(List<Token> tokens, int open, int end)
        {
            int depth = 0;
            for (int i = open; i < end; i++)
            {
                if (tokens[i].Is("(")) depth++;
                else if (tokens[i].Is(")") && --depth == 0) return i;
            }
            return end;
        }

        // ---- CREATE TABLE: IDENTITY columns ----------------------------------------------------

        private static List<Token> RewriteIdentityColumns(List<Token> tokens)
        {
            var result = new List<Token>();
            for (int i = 0; i < tokens.Count; i++)
            {
                int identity = Next(tokens, i + 1);
                int open = Next(tokens, identity + 1);
                if ((tokens[i].Is("INT") || tokens[i].Is("INTEGER") || tokens[i].Is("BIGINT"))
                    && identity < tokens.Count && tokens[identity].Is("IDENTITY"))
                {
                    int last = identity;
                    if (open < tokens.Count && tokens[open].Is("(")) last = Closing(tokens, open, tokens.Count);
                    int j = Next(tokens, last + 1);
                    if (j < tokens.Count && tokens[j].Is("NOT") && Next(tokens, j + 1) < tokens.Count && tokens[Next(tokens, j + 1)].Is("NULL"))
                    {
                        last = Next(tokens, j + 1);
                        j = Next(tokens, last + 1);
                    }
                    if (j < tokens.Count && tokens[j].Is("PRIMARY") && Next(tokens, j + 1) < tokens.Count && tokens[Next(tokens, j + 1)].Is("KEY"))
                        last = Next(tokens, j + 1);
                    result.Add(new Token(Kind.Word, "INTEGER PRIMARY KEY AUTOINCREMENT"));
                    i = last;
                }
                else result.Add(tokens[i]);
            }
            return result;
        }

        private static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NVARCHAR", "NCHAR", "VARCHAR", "CHAR", "NTEXT", "TEXT"
        };

        /// <summary>In CREATE TABLE and ALTER TABLE statements a text column type is followed by COLLATE NOCASE.</summary>
        private static List<Token> RewriteTextCollation(List<Token> tokens)
        {
            var result = new List<Token>();
            bool ddl = false;
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                result.Add(t);
                if (t.Is(";")) { ddl = false; continue; }
                if ((t.Is("CREATE") || t.Is("ALTER")) && Next(tokens, i + 1) < tokens.Count && tokens[Next(tokens, i + 1)].Is("TABLE"))
                {
                    ddl = true;
                    continue;
                }
                if (!ddl || t.Kind != Kind.Word || !TextTypes.Contains(t.Text)) continue;
                int before = Previous(tokens, i);
                if (before < 0 || (tokens[before].Kind != Kind.Word && tokens[before].Kind != Kind.Name) || tokens[before].Is("AS")) continue;
                int last = i, open = Next(tokens, i + 1);
                if (open < tokens.Count && tokens[open].Is("("))
                {
                    last = Closing(tokens, open, tokens.Count);
                    if (last >= tokens.Count) continue;
                    result.AddRange(tokens.GetRange(i + 1, last - i));
                }
                int after = Next(tokens, last + 1);
                if (after >= tokens.Count || !tokens[after].Is("COLLATE"))
                    result.Add(new Token(Kind.Word, " COLLATE NOCASE"));
                i = last;
            }
            return result;
        }

        // ---- string concatenation ----------------------------------------------------------

        private static readonly HashSet<string> ChainBreakers = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ",", ";", "=", "<", ">", "<>", "<=", ">=", "!=", "AND", "OR", "NOT", "LIKE", "AS", "FROM", "WHERE",
            "WHEN", "THEN", "ELSE", "END", "ON", "IN", "IS", "BETWEEN", "SELECT", "UNION", "ORDER", "GROUP",
            "HAVING", "SET", "VALUES", "JOIN", "BY", "CASE"
        };

        /// <summary>
        /// '+' next to a string literal joins text: it becomes ||, and so does every later '+' of
        /// the same expression (T-SQL adds from left to right, so the sum is text from there on).
        /// </summary>
        private static List<Token> RewriteConcatenation(List<Token> tokens)
        {
            var result = new List<Token>(tokens);
            var textual = new Stack<bool>();
            textual.Push(false);
            for (int i = 0; i < result.Count; i++)
            {
                Token t = result[i];
                if (t.Is("(")) { textual.Push(false); continue; }
                if (t.Is(")")) { if (textual.Count > 1) textual.Pop(); continue; }
                if ((t.Kind == Kind.Word || t.Kind == Kind.Sign) && ChainBreakers.Contains(t.Text))
                {
                    textual.Pop();
                    textual.Push(false);
                    continue;
                }
                if (!t.Is("+")) continue;
                int before = Previous(result, i), after = Next(result, i + 1);
                bool literalBeside = (before >= 0 && result[before].Kind == Kind.Literal)
                                     || (after < result.Count && result[after].Kind == Kind.Literal);
                if (literalBeside || textual.Peek())
                {
                    result[i] = new Token(Kind.Sign, "||");
                    textual.Pop();
                    textual.Push(true);
                }
            }
            return result;
        }

        // ---- TOP n ---------------------------------------------------------------------------

        /// <summary>SELECT [DISTINCT|ALL] TOP n → SELECT [DISTINCT|ALL] ... LIMIT n at the end of that SELECT's statement or subquery.</summary>
        private static List<Token> RewriteTop(List<Token> tokens)
        {
            var result = new List<Token>();
            var limits = new Dictionary<int, string>();
            int depth = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                if (t.Is("(")) depth++;
                else if (t.Is(")"))
                {
                    AddLimit(result, limits, depth);
                    depth--;
                }
                else if (t.Is(";")) AddLimit(result, limits, depth);

                result.Add(t);
                if (!t.Is("SELECT")) continue;
                int j = Next(tokens, i + 1);
                if (j < tokens.Count && (tokens[j].Is("DISTINCT") || tokens[j].Is("ALL")))
                {
                    result.AddRange(tokens.GetRange(i + 1, j + 1 - (i + 1)));
                    i = j;
                    j = Next(tokens, i + 1);
                }
                if (j >= tokens.Count || !tokens[j].Is("TOP")) continue;
                int k = Next(tokens, j + 1);
                if (k >= tokens.Count) continue;
                string count;
                int last;
                if (tokens[k].Is("("))
                {
                    last = Closing(tokens, k, tokens.Count);
                    count = Join(tokens, k, Math.Min(last + 1, tokens.Count));
                }
                else
                {
                    last = k;
                    count = tokens[k].Text;
                }
                limits[depth] = count;
                i = last;
            }
            while (limits.Count > 0)
            {
                int deepest = 0;
                foreach (int d in limits.Keys) deepest = Math.Max(deepest, d);
                AddLimit(result, limits, deepest);
            }
            return result;
        }

        private static void AddLimit(List<Token> result, Dictionary<int, string> limits, int depth)
        {
            string count;
            if (!limits.TryGetValue(depth, out count)) return;
            limits.Remove(depth);
            // Trailing blanks stay after the LIMIT clause.
            int at = result.Count;
            while (at > 0 && result[at - 1].Kind == Kind.Space) at--;
            result.Insert(at, new Token(Kind.Word, " LIMIT " + count));
        }

        // ---- nested joins ------------------------------------------------------------------------

        private static readonly HashSet<string> JoinStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS"
        };

        /// <summary>
        /// "JOIN b [AS x] JOIN c [AS y] ON ... ON ...": the joins after b take the next ONs, and the
        /// ON left over belongs to the first JOIN; the tables in between are put in brackets.
        /// </summary>
        private static List<Token> RewriteNestedJoins(List<Token> tokens)
        {
            var result = new List<Token>(tokens);
            for (int i = 0; i < result.Count; i++)
            {
                if (!result[i].Is("JOIN")) continue;
                int table = Next(result, i + 1);
                if (table >= result.Count || (result[table].Kind != Kind.Word && result[table].Kind != Kind.Name)) continue;
                int after = Next(result, table + 1);
                if (after < result.Count && result[after].Is("AS")) after = Next(result, Next(result, after + 1) + 1);
                else if (after < result.Count && (result[after].Kind == Kind.Word || result[after].Kind == Kind.Name)
                         && !JoinStarts.Contains(result[after].Text) && !result[after].Is("ON"))
                    after = Next(result, after + 1);
                if (after >= result.Count || !JoinStarts.Contains(result[after].Text)) continue;

                int depth = 0, pending = 0, end = -1;
                for (int j = after; j < result.Count && end < 0; j++)
                {
                    if (result[j].Is("(")) depth++;
                    else if (result[j].Is(")")) { if (--depth < 0) break; }
                    else if (depth == 0 && result[j].Is("JOIN")) pending++;
                    else if (depth == 0 && result[j].Is("ON")) { if (pending > 0) pending--; else end = j; }
                }
                if (end < 0) continue;
                int close = Previous(result, end) + 1;
                result.Insert(close, new Token(Kind.Sign, ")"));
                result.Insert(table, new Token(Kind.Sign, "("));
            }
            return result;
        }

        // ---- functions and @@IDENTITY ---------------------------------------------------------

        private static string RewriteCalls(List<Token> tokens, int from, int to)
        {
            var sb = new StringBuilder();
            for (int i = from; i < to; i++)
            {
                Token t = tokens[i];
                if (t.Is("@@IDENTITY"))
                {
                    sb.Append("last_insert_rowid()");
                    continue;
                }
                int open = Next(tokens, i + 1);
                if (t.Kind != Kind.Word || open >= to || !tokens[open].Is("("))
                {
                    sb.Append(t.Text);
                    continue;
                }
                string name = t.Text.ToUpperInvariant();
                if (name != "GETDATE" && name != "CONVERT" && name != "DATEADD" && name != "DATEPART")
                {
                    sb.Append(t.Text);
                    continue;
                }
                int close = Closing(tokens, open, to);
                List<string> args = Arguments(tokens, open + 1, close);
                string call = Call(name, args);
                if (call == null)
                {
                    sb.Append(t.Text);
                    continue;
                }
                sb.Append(call);
                i = close;
            }
            return sb.ToString();
        }

        /// <summary>The rewritten arguments between open+1 and close, cut at the top-level commas.</summary>
        private static List<string> Arguments(List<Token> tokens, int from, int close)
        {
            var args = new List<string>();
            int depth = 0, start = from;
            for (int i = from; i <= close && i < tokens.Count; i++)
            {
                if (i == close || (depth == 0 && tokens[i].Is(",")))
                {
                    args.Add(RewriteCalls(tokens, start, i).Trim());
                    start = i + 1;
                }
                else if (tokens[i].Is("(")) depth++;
                else if (tokens[i].Is(")")) depth--;
            }
            if (args.Count == 1 && args[0].Length == 0) args.Clear();
            return args;
        }

        /// <summary>
        /// The local time to the millisecond, written as SqlCeParameter writes a DateTime
        /// ('yyyy-MM-dd HH:mm:ss[.fff]' without trailing zeros), so that the two compare as dates.
        /// </summary>
        private const string Now = "rtrim(rtrim(strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'), '0'), '.')";

        private static string Call(string name, List<string> args)
        {
            switch (name)
            {
                case "GETDATE":
                    return args.Count == 0 ? "(" + Now + ")" : null;
                case "CONVERT":
                    return args.Count == 2 || args.Count == 3 ? Convert(args[0], args[1], args.Count == 3 ? args[2] : null) : null;
                case "DATEADD":
                    return args.Count == 3 ? DateAdd(args[0], args[1], args[2]) : null;
                case "DATEPART":
                    return args.Count == 2 ? DatePart(args[0], args[1]) : null;
            }
            return null;
        }

        private static string Convert(string type, string value, string style)
        {
            string t = type.Replace(" ", "").ToUpperInvariant();
            string s = style == null ? "" : style.Trim();
            if (t == "DATETIME" || t == "SMALLDATETIME")
            {
                if (s == "120" || s == "121" || s == "20" || s == "21") return "(" + value + ")";
                if (s == "" || s == "103") return ItalianDateToIso("(" + value + ")");
                return null;
            }
            if (t.StartsWith("NVARCHAR", StringComparison.Ordinal) || t.StartsWith("VARCHAR", StringComparison.Ordinal)
                || t.StartsWith("NCHAR", StringComparison.Ordinal) || t.StartsWith("CHAR", StringComparison.Ordinal))
            {
                string format = null;
                switch (s)
                {
                    case "103": format = "strftime('%d/%m/%Y', {0})"; break;
                    case "108": format = "strftime('%H:%M:%S', {0})"; break;
                    case "14": case "114": format = "(strftime('%H:%M:%S', {0}) || ':' || substr(strftime('%f', {0}), 4, 3))"; break;
                    case "120": case "20": format = "strftime('%Y-%m-%d %H:%M:%S', {0})"; break;
                    case "121": case "21": format = "(strftime('%Y-%m-%d %H:%M:', {0}) || strftime('%f', {0}))"; break;
                    case "": format = "CAST({0} AS TEXT)"; break;
                    default: return null;
                }
                string text = string.Format(CultureInfo.InvariantCulture, format, "(" + value + ")");
                int open = t.IndexOf('('), close = t.IndexOf(')');
                int length;
                if (open > 0 && close > open && int.TryParse(t.Substring(open + 1, close - open - 1), NumberStyles.None, CultureInfo.InvariantCulture, out length))
                    return "substr(" + text + ", 1, " + length.ToString(CultureInfo.InvariantCulture) + ")";
                return s == "" ? text : "substr(" + text + ", 1, 30)";
            }
            if (s != "") return null;
            return "CAST((" + value + ") AS " + type + ")";
        }

        /// <summary>
        /// 'dd/MM/yyyy', 'dd/MM/yyyy HH:mm' or 'dd/MM/yyyy HH:mm:ss' → 'yyyy-MM-dd HH:mm:ss', with
        /// any run of spaces between date and time; text that is not in that form (ISO text of a
        /// DateTime parameter) is left as it is.
        /// </summary>
        private static string ItalianDateToIso(string x)
        {
            string time = "ltrim(substr(" + x + ", 11))";
            return "(CASE WHEN substr(" + x + ", 3, 1) = '/' THEN "
                 + "substr(" + x + ", 7, 4) || '-' || substr(" + x + ", 4, 2) || '-' || substr(" + x + ", 1, 2) || ' ' || "
                 + "CASE WHEN length(" + time + ") >= 8 THEN substr(" + time + ", 1, 8) "
                 + "WHEN length(" + time + ") >= 5 THEN substr(" + time + ", 1, 5) || ':00' "
                 + "ELSE '00:00:00' END "
                 + "ELSE " + x + " END)";
        }

        private static string DateAdd(string unit, string number, string value)
        {
            string modifier;
            switch (unit.ToUpperInvariant())
            {
                case "DD": case "D": case "DAY": modifier = "' days'"; break;
                case "WK": case "WW": case "WEEK": number = "(" + number + ") * 7"; modifier = "' days'"; break;
                case "MM": case "M": case "MONTH": modifier = "' months'"; break;
                case "YY": case "YYYY": case "YEAR": modifier = "' years'"; break;
                case "HH": case "HOUR": modifier = "' hours'"; break;
                case "MI": case "N": case "MINUTE": modifier = "' minutes'"; break;
                case "SS": case "S": case "SECOND": modifier = "' seconds'"; break;
                default: return null;
            }
            return "datetime(" + value + ", (" + number + ") || " + modifier + ")";
        }

        private static string DatePart(string part, string value)
        {
            string format;
            switch (part.ToUpperInvariant())
            {
                case "YEAR": case "YY": case "YYYY": format = "%Y"; break;
                case "MONTH": case "MM": case "M": format = "%m"; break;
                case "DAY": case "DD": case "D": format = "%d"; break;
                case "DAYOFYEAR": case "DY": case "Y": format = "%j"; break;
                case "HOUR": case "HH": format = "%H"; break;
                case "MINUTE": case "MI": case "N": format = "%M"; break;
                case "SECOND": case "SS": case "S": format = "%S"; break;
                case "WEEKDAY": case "DW": return "(CAST(strftime('%w', " + value + ") AS INT) + 1)";
                default: return null;
            }
            return "CAST(strftime('" + format + "', " + value + ") AS INT)";
        }
    }
}
