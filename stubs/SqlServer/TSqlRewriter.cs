// Part of the SQL Server stand-in: rewrites the T-SQL batches this project sends into SQLite.
// Supported: IF <condition> BEGIN ... END (the condition is evaluated on the database, the body kept or dropped),
// OBJECT_ID(N'[schema].[Table]', N'U') and SCHEMA_ID(N'schema') read from SQLite's catalog, statements without ';'
// split, SELECT [DISTINCT] TOP (n) -> LIMIT n, DATALENGTH(x) (bytes of NVARCHAR), GETUTCDATE(),
// INT IDENTITY(1,1) ... PRIMARY KEY -> INTEGER ... PRIMARY KEY AUTOINCREMENT, (MAX) lengths, N'' literals.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class TSqlRewriter
    {
        private static readonly Regex Tokens = new Regex(@"\s+|--[^\n]*|/\*.*?\*/|[Nn]?'(?:[^']|'')*'|\[[^\]]*\]|""[^""]*""|[@#\w]+|\S", RegexOptions.Singleline);
        private static readonly string[] StatementStarts = { "SELECT", "INSERT", "DELETE", "CREATE", "DROP" };

        public static string Rewrite(string sql, Func<string, bool> isTrue)
        {
            var tokens = Tokens.Matches(sql).Cast<Match>().Select(m => m.Value)
                .Where(t => !char.IsWhiteSpace(t[0]) && !t.StartsWith("--") && !t.StartsWith("/*")).ToList();
            var statements = Statements(Conditionals(Functions(tokens), isTrue)).Select(Limit).Select(Join).ToList();
            // A batch whose IF bodies were all skipped runs nothing and returns no result set, as on SQL Server
            // (SQLite ignores unknown pragmas; an empty text would be refused).
            return statements.Count > 0 ? string.Join(";\n", statements) : "PRAGMA empty_batch";
        }

        private static List<string> Functions(List<string> t)
        {
            var result = new List<string>();
            var identity = false;
            for (var i = 0; i < t.Count; i++)
            {
                var word = t[i].ToUpperInvariant();
                if (word.StartsWith("N'"))
                {
                    result.Add(t[i].Substring(1));
                }
                else if (word == "GETUTCDATE")
                {
                    // Yields text in 'YYYY-MM-DD HH:MM:SS.SSS' form, not a datetime value as on
                    // SQL Server; i += 2 skips the empty parentheses.
                    result.Add("(strftime('%Y-%m-%d %H:%M:%f', 'now'))");
                    i += 2;
                }
                else if (word == "DATALENGTH")
                {
                    var close = Close(t, i + 1);
                    // Counts two bytes per character whatever the argument type, as for NVARCHAR;
                    // SQL Server counts one byte per character for VARCHAR.
                    result.AddRange(new[] { "(", "2", "*", "LENGTH" });
                    result.AddRange(Functions(t.GetRange(i + 1, close - i)));
                    result.Add(")");
                    i = close;
                }
                else if (word == "OBJECT_ID" || word == "SCHEMA_ID")
                {
                    // OBJECT_ID gives 1 instead of an object ID, or NULL when the table is
                    // missing; it ignores its type argument and finds tables only.
                    result.Add(Catalog(word, t[i + 2]));
                    i = Close(t, i + 1);
                }
                else if (word == "IDENTITY")
                {
                    result[result.Count - 1] = "INTEGER";
                    identity = true;
                    i = Close(t, i + 1);
                }
                else if (identity && word == "PRIMARY")
                {
                    result.AddRange(new[] { "PRIMARY", "KEY", "AUTOINCREMENT" });
                    identity = false;
                    i++;
                }
                else if (word == "(" && i + 2 < t.Count && Is(t[i + 1], "MAX") && t[i + 2] == ")")
                {
                    i += 2;
                }
                else
                {
                    identity &= word != ",";
                    result.Add(t[i]);
                }
            }
            return result;
        }

        private static string Catalog(string function, string nameLiteral)
        {
            var name = nameLiteral.Substring(nameLiteral.IndexOf('\'') + 1).TrimEnd('\'');
            var parts = Regex.Matches(name, @"\[([^\]]*)\]|[^.\[\]]+").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
            var last = parts[parts.Length - 1];
            return function == "SCHEMA_ID"
                ? $"(SELECT seq FROM pragma_database_list WHERE name = '{last}' COLLATE NOCASE)"
                : $"(SELECT 1 FROM \"{(parts.Length > 1 ? parts[parts.Length - 2] : "main")}\".sqlite_master WHERE type = 'table' AND name = '{last}' COLLATE NOCASE)";
        }

        private static List<string> Conditionals(List<string> t, Func<string, bool> isTrue)
        {
            var result = new List<string>();
            for (var i = 0; i < t.Count; i++)
            {
                if (!Is(t[i], "IF"))
                {
                    result.Add(t[i]);
                    continue;
                }
                var begin = t.FindIndex(i, x => Is(x, "BEGIN"));
                var end = begin;
                for (var depth = 0; ; end++)
                {
                    depth += Is(t[end], "BEGIN") || Is(t[end], "CASE") ? 1 : Is(t[end], "END") ? -1 : 0;
                    if (depth == 0)
                    {
                        break;
                    }
                }
                // The condition runs before any statement of the batch, so it cannot see tables
                // created earlier in the same batch, as it could on SQL Server.
                if (isTrue(Join(t.GetRange(i + 1, begin - i - 1))))
                {
                    result.Add(";");
                    result.AddRange(Conditionals(t.GetRange(begin + 1, end - begin - 1), isTrue));
                    result.Add(";");
                }
                i = end;
            }
            return result;
        }

        private static IEnumerable<List<string>> Statements(List<string> t)
        {
            var current = new List<string>();
            var depth = 0;
            foreach (var token in t)
            {
                if (depth == 0 && (token == ";" || StartsStatement(current, token)))
                {
                    if (current.Count > 0)
                    {
                        yield return current;
                    }
                    current = new List<string>();
                    if (token == ";")
                    {
                        continue;
                    }
                }
                depth += token == "(" ? 1 : token == ")" ? -1 : 0;
                current.Add(token);
            }
            if (current.Count > 0)
            {
                yield return current;
            }
        }

        private static bool StartsStatement(List<string> current, string token)
        {
            if (current.Count == 0 || !StatementStarts.Any(s => Is(s, token)))
            {
                return false;
            }
            return !Is(token, "SELECT") || !(Is(current[0], "INSERT") && !current.Any(x => Is(x, "VALUES") || Is(x, "SELECT")));
        }

        private static List<string> Limit(List<string> s)
        {
            var top = s.FindIndex(x => Is(x, "TOP"));
            // Only a TOP directly after SELECT or SELECT DISTINCT is rewritten; a TOP in INSERT,
            // DELETE or a subquery is left unchanged, although SQL Server accepts it there.
            if (!Is(s[0], "SELECT") || top < 1 || top > 2)
            {
                return s;
            }
            var last = s[top + 1] == "(" ? Close(s, top + 1) : top + 1;
            var limit = s.GetRange(top + 1, last - top);
            s.RemoveRange(top, last - top + 1);
            s.Add("LIMIT");
            s.AddRange(limit);
            return s;
        }

        private static int Close(List<string> t, int open)
        {
            for (int i = open, depth = 0; ; i++)
            {
                depth += t[i] == "(" ? 1 : t[i] == ")" ? -1 : 0;
                if (depth == 0)
                {
                    return i;
                }
            }
        }

        private static bool Is(string token, string word) => string.Equals(token, word, StringComparison.OrdinalIgnoreCase);

        private static string Join(IEnumerable<string> tokens)
        {
            var sql = new StringBuilder();
            foreach (var token in tokens)
            {
                if (sql.Length > 0 && token != "." && sql[sql.Length - 1] != '.')
                {
                    sql.Append(' ');
                }
                sql.Append(token);
            }
            return sql.ToString();
        }
    }
}
