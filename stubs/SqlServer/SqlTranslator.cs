// Stand-in for SQL Server: turns the T-SQL this project sends into SQLite's dialect.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace LorlaVel.Stubs.SqlServer
{
    internal static class SqlTranslator
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private const string LocalNow = "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))";
        private const string UtcNow = "(strftime('%Y-%m-%d %H:%M:%f','now'))";

        private static readonly Regex DateLiteral = new Regex(@"'(\d{2})/(\d{2})/(\d{4}) (\d{2}:\d{2}:\d{2}\.\d{3})'", Options);
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s+", Options);
        private static readonly Regex Identity = new Regex(@"\b(BIG)?INT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", Options);

        /// <summary>
        /// Splits a batch into statements at semicolons outside quotes and brackets, and before the
        /// SET options SqlClient appends to a statement without one.
        /// </summary>
        public static List<string> Split(string batch)
        {
            batch = Regex.Replace(batch, @"\s+(?=SET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\b)", ";", Options);
            List<string> statements = new List<string>();
            StringBuilder current = new StringBuilder();
            char quote = '\0';
            foreach (char c in batch)
            {
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '[')
                {
                    quote = ']';
                }
                else if (c == ';')
                {
                    Add(statements, current);
                    continue;
                }
                current.Append(c);
            }
            Add(statements, current);
            return statements;
        }

        private static void Add(List<string> statements, StringBuilder current)
        {
            string statement = current.ToString().Trim();
            if (statement.Length > 0)
            {
                statements.Add(statement);
            }
            current.Length = 0;
        }

        /// <summary>
        /// One statement in SQLite's dialect. rowCount and scopeIdentity are what @@ROWCOUNT and
        /// SCOPE_IDENTITY() stand for at this point of the batch.
        /// </summary>
        public static string Translate(string statement, long rowCount, long? scopeIdentity)
        {
            string sql = DateLiteral.Replace(statement, "'$3-$1-$2 $4'");
            sql = Regex.Replace(sql, @"\bGETUTCDATE\s*\(\s*\)", UtcNow, Options);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", LocalNow, Options);
            sql = Regex.Replace(sql, @"@@ROWCOUNT\b", rowCount.ToString(), Options);
            sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", scopeIdentity.HasValue ? scopeIdentity.Value.ToString() : "NULL", Options);
            sql = Regex.Replace(sql, @"^\s*INSERT\s+(?!INTO\b)", "INSERT INTO ", Options);
            sql = Regex.Replace(sql, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", Options);
            sql = Identity.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
            Match top = Top.Match(sql);
            if (top.Success)
            {
                sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            }
            return sql;
        }

        /// <summary>
        /// The table an INSERT writes to, or null for any other statement.
        /// </summary>
        public static string InsertTable(string statement)
        {
            Match match = Regex.Match(statement, @"^\s*INSERT\s+(?:INTO\s+)?\[?(\w+)\]?", Options);
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
