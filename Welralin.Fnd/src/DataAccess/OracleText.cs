using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Welralin.Fnd.DataAccess
{
    // The small rewrite that lets the Oracle SQL and PL/SQL of the callers run on the PostgreSQL
    // stand-in of the ERP database (stubs/erp): the owner prefix, bind variables, three-part
    // package names (owner.Package_API.Method -> package_api.method), sysdate, varchar2, ROWNUM
    // limits, unnamed sub-queries, MINUS, ROWID, DECODE, LISTAGG, DISTINCT sorted by an expression,
    // TABLE(function), package functions called without parentheses, bare procedure calls inside
    // blocks (CALL ...), and cursors declared with arguments and tested with cursor%FOUND.
    // String literals and comments are left as they stand.
    internal static class OracleText
    {
        private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "if", "elsif", "else", "end", "return", "null", "raise", "loop", "for", "while", "exit", "select",
            "insert", "update", "delete", "open", "fetch", "close", "commit", "rollback", "begin", "declare",
            "exception", "when", "case", "perform", "call", "execute", "goto", "continue", "then", "merge", "get",
        };

        // The owner placeholders of the callers' text: &AO. and {IFSAPP}.
        public static string ReplaceOwner(string text, string owner)
        {
            return text.Replace("&AO.", owner + ".").Replace("&AO", owner).Replace("{IFSAPP}", owner);
        }

        // A query for Npgsql: :NAME binds become @NAME; the names found are returned.
        public static string ToQuery(string sql, string owner, ICollection<string> binds)
        {
            var literals = new List<string>();
            string text = Mask(ReplaceOwner(sql, owner), literals);
            text = Common(text, owner);
            text = Regex.Replace(text, @"(?<![:\w]):([A-Za-z_]\w*)", m =>
            {
                binds.Add(m.Groups[1].Value);
                return "@" + m.Groups[1].Value;
            });
            text = RowNum(DistinctOrderBy(text));
            text = AliasSubqueries(text);
            return Unmask(text, literals);
        }

        // A PL/SQL block as the body of a PL/pgSQL function: :NAME binds become the parameters
        // bind_name, bare procedure calls become CALL statements.
        public static string ToBlockBody(string plsql, string owner)
        {
            var literals = new List<string>();
            string text = Mask(ReplaceOwner(plsql, owner), literals).Trim();
            text = Common(text, owner);
            text = Regex.Replace(text, @"(?<![:\w]):([A-Za-z_]\w*)", m => BindName(m.Groups[1].Value));
            text = Regex.Replace(text, @"\bn?varchar2?\s*\(\s*\d+\s*(byte|char)?\s*\)", "text", Opt);
            text = Regex.Replace(text, @"\bnumber\b", "numeric", Opt);
            text = Regex.Replace(text, @"\bcommit\s*;", "", Opt);
            text = Regex.Replace(text, @"\bcursor\s+([A-Za-z_]\w*)\s*(\([^()]*\))?\s*is\b", "$1 CURSOR $2 FOR", Opt);
            text = Regex.Replace(text, @"\b[A-Za-z_]\w*%found\b", "FOUND", Opt);
            text = text.TrimEnd('/', ' ', '\r', '\n', '\t');
            if (!Regex.IsMatch(text, @"^(declare|begin)\b", Opt))
                text = "begin " + text + (text.EndsWith(";") ? "" : ";") + " end;";
            if (!text.EndsWith(";"))
                text += ";";
            text = AddCalls(text);
            text = AliasSubqueries(text);
            return "#variable_conflict use_column\n" + Unmask(text, literals);
        }

        public static string BindName(string name) => "bind_" + name.ToLowerInvariant();

        private static string Common(string text, string owner)
        {
            text = Regex.Replace(text, @"\b" + Regex.Escape(owner) + @"\s*\.\s*([A-Za-z_][\w$#]*)\s*\.\s*([A-Za-z_][\w$#]*)", "$1.$2", Opt);
            text = Regex.Replace(text, @"\bsysdate\b", "localtimestamp(0)", Opt);
            text = Regex.Replace(text, @"\bsystimestamp\b", "localtimestamp", Opt);
            text = Regex.Replace(text, @"\bn?varchar2\b", "varchar", Opt);
            text = Regex.Replace(text, @"\bminus\b", "except", Opt);
            text = Regex.Replace(text, @"\browid\b", "objid", Opt);
            text = Regex.Replace(text, @"\b(\w+_(?:api|sys)\s*\.\s*[A-Za-z_]\w*)\b(?!\s*[(.])", "$1()", Opt);
            text = RewriteCalls(text, "table", (args, rest) => Tuple.Create(args[0], 0));
            text = RewriteCalls(text, "decode", (args, rest) =>
            {
                var sb = new StringBuilder("CASE");
                for (int i = 1; i + 1 < args.Count; i += 2)
                    sb.AppendFormat(" WHEN {0} IS NOT DISTINCT FROM {1} THEN {2}", args[0], args[i], args[i + 1]);
                if (args.Count % 2 == 0)
                    sb.Append(" ELSE ").Append(args[args.Count - 1]);
                return Tuple.Create(sb.Append(" END").ToString(), 0);
            });
            // LISTAGG(x, sep) WITHIN GROUP (ORDER BY y)  ->  string_agg(x, sep ORDER BY y)
            text = RewriteCalls(text, "listagg", (args, rest) =>
            {
                var order = Regex.Match(rest, @"^\s*within\s+group\s*\((\s*order\s+by\s+[^()]*(?:\([^()]*\)[^()]*)*)\)", Opt);
                return Tuple.Create(string.Format("string_agg(CAST({0} AS text), {1}{2})", args[0], args.Count > 1 ? args[1] : "''", order.Success ? " " + order.Groups[1].Value.Trim() : ""),
                    order.Success ? order.Length : 0);
            });
            return text;
        }

        // Each call name(...) is replaced by what build makes of its top-level arguments and of the
        // text after it (build also says how much of that text it took).
        private static string RewriteCalls(string text, string name, Func<List<string>, string, Tuple<string, int>> build)
        {
            var m = Regex.Match(text, @"\b" + name + @"\s*\(", Opt);
            while (m.Success)
            {
                int depth = 0, start = m.Index + m.Length, close = -1;
                var args = new List<string>();
                for (int i = start, argStart = start; i < text.Length; i++)
                {
                    char c = text[i];
                    if (c == '(') depth++;
                    else if (c == ')' && depth-- == 0) { args.Add(text.Substring(argStart, i - argStart).Trim()); close = i; break; }
                    else if (c == ',' && depth == 0) { args.Add(text.Substring(argStart, i - argStart).Trim()); argStart = i + 1; }
                }
                if (close < 0)
                    break;
                var made = build(args, text.Substring(close + 1));
                text = text.Substring(0, m.Index) + made.Item1 + text.Substring(close + 1 + made.Item2);
                m = Regex.Match(text, @"\b" + name + @"\s*\(", Opt);
            }
            return text;
        }

        // WHERE ROWNUM <= n / AND ROWNUM < n  ->  LIMIT n at the end of the statement, or of the
        // sub-query in parentheses that holds it.
        private static string RowNum(string text)
        {
            var m = Regex.Match(text, @"\b(where|and)\s+rownum\s*(<=|<|=)\s*(\d+)\s*(and\b)?", Opt);
            while (m.Success)
            {
                int limit = int.Parse(m.Groups[3].Value) - (m.Groups[2].Value == "<" ? 1 : 0);
                if (m.Groups[2].Value == "=")
                    limit = 1;
                string keep = m.Groups[1].Value.Equals("where", StringComparison.OrdinalIgnoreCase) && m.Groups[4].Success ? "WHERE " : " ";
                text = text.Substring(0, m.Index) + keep + text.Substring(m.Index + m.Length);
                int depth = 0, close = -1;
                for (int i = m.Index; i < text.Length && close < 0; i++)
                {
                    if (text[i] == '(') depth++;
                    else if (text[i] == ')' && depth-- == 0) close = i;
                }
                text = close < 0 ? text.TrimEnd().TrimEnd(';') + " LIMIT " + limit
                                 : text.Substring(0, close) + " LIMIT " + limit + text.Substring(close);
                m = Regex.Match(text, @"\b(where|and)\s+rownum\s*(<=|<|=)\s*(\d+)\s*(and\b)?", Opt);
            }
            return text;
        }

        // SELECT DISTINCT ... ORDER BY f(column): PostgreSQL wants the expression in the select list,
        // Oracle only its columns; the distinct rows are sorted outside.
        private static string DistinctOrderBy(string text)
        {
            var m = Regex.Match(text, @"^\s*select\s+distinct\b(.*)\border\s+by\b([^()]*\(.*)$", Opt | RegexOptions.Singleline);
            if (!m.Success || m.Groups[2].Value.Split('(').Length != m.Groups[2].Value.Split(')').Length || Regex.IsMatch(m.Groups[2].Value, @"\b(select|from)\b", Opt))
                return text;
            return "SELECT * FROM (SELECT DISTINCT" + m.Groups[1].Value + ") sq_distinct ORDER BY" + m.Groups[2].Value;
        }

        // PostgreSQL wants a name for every sub-query in FROM; Oracle does not.
        private static string AliasSubqueries(string text)
        {
            var sb = new StringBuilder(text);
            int n = 0;
            foreach (Match m in Regex.Matches(text, @"\bfrom\s*\(", Opt))
            {
                int open = m.Index + m.Length - 1, depth = 0, close = -1;
                for (int i = open; i < text.Length; i++)
                {
                    if (text[i] == '(') depth++;
                    else if (text[i] == ')' && --depth == 0) { close = i; break; }
                }
                if (close < 0)
                    continue;
                var next = Regex.Match(text.Substring(close + 1), @"^\s*([A-Za-z_]\w*|.|$)");
                string word = next.Groups[1].Value;
                bool named = word.Length > 0 && (char.IsLetter(word[0]) || word[0] == '_')
                             && !Regex.IsMatch(word, @"^(where|group|order|union|except|intersect|having|limit|offset|fetch|connect|start|join|inner|left|right|full|cross|on|into|loop|then)$", Opt);
                if (!named)
                    sb.Insert(close + 1 + (sb.Length - text.Length), " sq_" + (n++));
            }
            return sb.ToString();
        }

        // In a block, a statement that is only a (package.)procedure call gets CALL in front.
        private static string AddCalls(string text)
        {
            var sb = new StringBuilder();
            int last = 0;
            foreach (Match m in Regex.Matches(text, @"(?:;|\bbegin\b|\bthen\b|\belse\b|\bloop\b)(\s*)(?=[A-Za-z_])", Opt))
            {
                int start = m.Index + m.Length;
                var call = Regex.Match(text.Substring(start), @"^([A-Za-z_][\w$#]*)((?:\s*\.\s*[A-Za-z_][\w$#]*)*)\s*(\(|;)");
                if (!call.Success || Keywords.Contains(call.Groups[1].Value))
                    continue;
                sb.Append(text, last, start - last).Append("CALL ");
                last = start;
            }
            return sb.Append(text, last, text.Length - last).ToString();
        }

        // Literals and comments are swapped for \u0001n\u0001 while the text is rewritten.
        private static string Mask(string text, List<string> literals)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int end = -1;
                if (c == '\'')
                {
                    end = i + 1;
                    while (end < text.Length && !(text[end] == '\'' && (end + 1 >= text.Length || text[end + 1] != '\'')))
                        end += text[end] == '\'' ? 2 : 1;
                }
                else if (c == '"')
                    end = text.IndexOf('"', i + 1);
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (end >= 0) end++;
                }
                else if (c == '-' && i + 1 < text.Length && text[i + 1] == '-')
                {
                    end = text.IndexOf('\n', i);
                    if (end < 0) end = text.Length - 1;
                }
                if (end < 0)
                {
                    sb.Append(c);
                    continue;
                }
                end = Math.Min(end, text.Length - 1);
                literals.Add(text.Substring(i, end - i + 1));
                sb.Append('\u0001').Append(literals.Count - 1).Append('\u0001');
                i = end;
            }
            return sb.ToString();
        }

        private static string Unmask(string text, List<string> literals)
        {
            return Regex.Replace(text, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value)]);
        }
    }
}
