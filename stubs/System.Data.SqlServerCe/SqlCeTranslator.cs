// Part of the SQL Server Compact stand-in: rewrites the T-SQL forms that the product's SQL uses
// and SQLite lacks, leaving the rest of each statement as given. Rules, outside string literals:
//   getdate()                          -> (datetime('now','localtime'))
//   newid()                            -> randomblob(16)   (a uniqueidentifier is a 16-byte blob)
//   INFORMATION_SCHEMA.TABLES/COLUMNS  -> the same rows read from sqlite_master/pragma_table_info
//   text columns in CREATE/ALTER TABLE -> COLLATE NOCASE   (SQL CE compares text without case)
// and on string literals, the implicit conversions T-SQL makes:
//   '3f2504e0-4f89-11d3-9a0c-0305e82c3301' -> X'...'  (the Guid's bytes, as parameters store it)
//   'MM/DD/YYYY'                           -> 'YYYY-MM-DD 00:00:00' (the form dates are stored in)
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeTranslator
    {
        private const string Tables =
            "(SELECT name AS TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type='table'" +
            " AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name <> '" + SqlCeConnection.PasswordTable + "')";

        private const string Columns =
            "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION," +
            " CASE WHEN p.\"notnull\" THEN 'NO' ELSE 'YES' END AS IS_NULLABLE," +
            " lower(CASE WHEN instr(p.type, '(') > 0 THEN trim(substr(p.type, 1, instr(p.type, '(') - 1)) ELSE p.type END) AS DATA_TYPE" +
            " FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type='table')";

        private static readonly Regex GetDate = new Regex(@"\bgetdate\s*\(\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex NewId = new Regex(@"\bnewid\s*\(\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex SchemaTables = new Regex(@"\bINFORMATION_SCHEMA\s*\.\s*TABLES\b", RegexOptions.IgnoreCase);
        private static readonly Regex SchemaColumns = new Regex(@"\bINFORMATION_SCHEMA\s*\.\s*COLUMNS\b", RegexOptions.IgnoreCase);
        private static readonly Regex TableDdl = new Regex(@"^\s*(CREATE|ALTER)\s+TABLE\b", RegexOptions.IgnoreCase);
        private static readonly Regex TextType = new Regex(@"\b(nvarchar|nchar|ntext)\b(\s*\(\s*\d+\s*\))?(?!\s+COLLATE)", RegexOptions.IgnoreCase);
        private static readonly Regex GuidLiteral = new Regex(@"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$");
        private static readonly Regex UsDate = new Regex(@"^(\d{1,2})/(\d{1,2})/(\d{4})$");

        public static string Translate(string sql)
        {
            bool ddl = TableDdl.IsMatch(sql);
            StringBuilder result = new StringBuilder(sql.Length);
            int i = 0;
            while (i < sql.Length)
            {
                int quote = sql.IndexOf('\'', i);
                string code = quote < 0 ? sql.Substring(i) : sql.Substring(i, quote - i);
                result.Append(Code(code, ddl));
                if (quote < 0)
                    break;
                // a literal runs to the next lone quote; a doubled quote stands for itself
                int end = quote + 1;
                while (end < sql.Length && !(sql[end] == '\'' && (end + 1 >= sql.Length || sql[end + 1] != '\'')))
                    end += sql[end] == '\'' ? 2 : 1;
                result.Append(Literal(sql.Substring(quote + 1, Math.Min(end, sql.Length) - quote - 1)));
                i = end + 1;
            }
            return result.ToString();
        }

        private static string Code(string code, bool ddl)
        {
            code = GetDate.Replace(code, "(datetime('now','localtime'))");
            code = NewId.Replace(code, "randomblob(16)");
            code = SchemaTables.Replace(code, Tables);
            code = SchemaColumns.Replace(code, Columns);
            if (ddl)
                code = TextType.Replace(code, "$0 COLLATE NOCASE");
            return code;
        }

        private static string Literal(string text)
        {
            if (GuidLiteral.IsMatch(text))
            {
                StringBuilder hex = new StringBuilder("X'");
                foreach (byte b in new Guid(text).ToByteArray())
                    hex.Append(b.ToString("X2"));
                return hex.Append('\'').ToString();
            }
            Match m = UsDate.Match(text);
            if (m.Success)
                return string.Format("'{0}-{1:00}-{2:00} 00:00:00'", m.Groups[3].Value, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
            return "'" + text + "'";
        }
    }
}
