// Stand-in for the ERP host's API: its database access. The host's database is SQL Server; here it
// is PostgreSQL, reached with the Npgsql connection string in ERP_DB. Before a statement runs, the
// parts of SQL Server's dialect that the plug-ins use and PostgreSQL lacks are mapped; the helper
// functions and operators that the mapped text calls are in stubs/schema.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Kingdee.BOS.Orm.DataEntity;
using Npgsql;
using NpgsqlTypes;

namespace Kingdee.BOS
{
    public enum KDDbType
    {
        String
    }

    public class SqlParam
    {
        public SqlParam(string name, KDDbType type, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}

namespace Kingdee.BOS.App.Data
{
    public static class DBUtils
    {
        private const string LocalDatabase = "Host=localhost;Username=postgres;Password=postgres;Database=erp";

        public static string ConnectionString => Environment.GetEnvironmentVariable("ERP_DB") is string s && s != "" ? s : LocalDatabase;

        public static DataSet ExecuteDataSet(Context ctx, string sql, List<SqlParam> paramList = null)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, paramList))
            {
                DataSet dataSet = new DataSet();
                new NpgsqlDataAdapter(command).Fill(dataSet);
                if (dataSet.Tables.Count == 0)
                {
                    dataSet.Tables.Add(new DataTable());
                }
                return dataSet;
            }
        }

        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql, object dataEntityType = null,
            object columnTypes = null, CommandType commandType = CommandType.Text, params SqlParam[] paramList)
        {
            DynamicObjectCollection rows = new DynamicObjectCollection();
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, paramList.ToList()))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.FieldCount > 0 && reader.Read())
                {
                    DynamicObject row = new DynamicObject();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        public static int Execute(Context ctx, string sql, List<SqlParam> paramList = null)
        {
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = Command(connection, sql, paramList))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static NpgsqlConnection Open()
        {
            NpgsqlConnection connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Each use of a parameter becomes its own positional parameter of unknown type, so that
        /// PostgreSQL types every use from where it stands, as SQL Server converts a string at
        /// each use.
        /// </summary>
        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, List<SqlParam> paramList)
        {
            Dictionary<string, SqlParam> byName = (paramList ?? new List<SqlParam>())
                .ToDictionary(p => p.Name.TrimStart('@'), StringComparer.OrdinalIgnoreCase);
            NpgsqlCommand command = new NpgsqlCommand { Connection = connection };
            string text = OutsideLiterals(MapDialect(sql), part => Regex.Replace(part, @"@(\w+)", m =>
            {
                if (!byName.TryGetValue(m.Groups[1].Value, out SqlParam param))
                {
                    return m.Value;
                }
                command.Parameters.Add(new NpgsqlParameter
                {
                    NpgsqlDbType = NpgsqlDbType.Unknown,
                    Value = param.Value == null ? DBNull.Value : (object)Convert.ToString(param.Value)
                });
                return "$" + command.Parameters.Count;
            }));
            command.CommandText = text;
            return command;
        }

        /// <summary>Maps the SQL Server dialect that the plug-ins use onto PostgreSQL.</summary>
        private static string MapDialect(string sql)
        {
            return MapUpdateFrom(OutsideLiterals(sql, part =>
            {
                part = Regex.Replace(part, @"\bCONVERT\s*\(\s*varchar\s*\(\s*(\d+)\s*\)\s*,", "kd_convert_varchar($1,", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bCONVERT\s*\(\s*datetime\s*,", "kd_convert_datetime(", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bDATEADD\s*\(\s*(\w+)\s*,", "kd_dateadd('$1',", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bDATEDIFF\s*\(\s*(\w+)\s*,", "kd_datediff('$1',", RegexOptions.IgnoreCase);
                return Regex.Replace(part, @"\bmaster\.dbo\.spt_values\b", "spt_values", RegexOptions.IgnoreCase);
            }));
        }

        /// <summary>
        /// SQL Server's UPDATE t SET c=x FROM list WHERE w, where the list holds t, updates the row
        /// of t that the list yields. It becomes an UPDATE of t joined on ctid to a select over the
        /// list that works out the new values in the list's own scope.
        /// </summary>
        private static string MapUpdateFrom(string sql)
        {
            Match update = Regex.Match(sql, @"^\s*(?:/\*.*?\*/\s*)*UPDATE\s+(\w+)\s+SET\s", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!update.Success)
            {
                return sql;
            }
            string table = update.Groups[1].Value;
            int from = TopLevel(sql, update.Index + update.Length,
                i => Regex.IsMatch(sql.Substring(i), @"^FROM\b", RegexOptions.IgnoreCase) && !Regex.IsMatch(sql.Substring(i - 1, 1), @"\w"));
            if (from < 0 || !Regex.IsMatch(sql.Substring(from), @"\b" + table + @"\b", RegexOptions.IgnoreCase))
            {
                return sql;
            }
            List<string> assignments = SplitTopLevel(sql.Substring(update.Index + update.Length, from - update.Index - update.Length));
            StringBuilder set = new StringBuilder();
            StringBuilder select = new StringBuilder(table + ".ctid kd_ctid");
            for (int i = 0; i < assignments.Count; i++)
            {
                int equals = assignments[i].IndexOf('=');
                string column = assignments[i].Substring(0, equals).Trim();
                column = column.Substring(column.LastIndexOf('.') + 1);
                set.Append(i == 0 ? "" : ",").Append(column).Append("=kd_source.kd_value").Append(i);
                select.Append(",").Append(assignments[i].Substring(equals + 1)).Append(" kd_value").Append(i);
            }
            return "UPDATE " + table + " SET " + set + " FROM (SELECT " + select + " " + sql.Substring(from)
                + ") kd_source WHERE " + table + ".ctid=kd_source.kd_ctid";
        }

        /// <summary>The first index from start, outside literals and parentheses, where found holds.</summary>
        private static int TopLevel(string sql, int start, Func<int, bool> found)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')')
                {
                    depth--;
                }
                else if (!quoted && depth == 0 && found(i))
                {
                    return i;
                }
            }
            return -1;
        }

        private static List<string> SplitTopLevel(string list)
        {
            List<string> parts = new List<string>();
            int start = 0, comma;
            while ((comma = TopLevel(list, start, i => list[i] == ',')) >= 0)
            {
                parts.Add(list.Substring(start, comma - start));
                start = comma + 1;
            }
            parts.Add(list.Substring(start));
            return parts;
        }

        /// <summary>Applies map to the text between string literals and comments only.</summary>
        private static string OutsideLiterals(string sql, Func<string, string> map)
        {
            StringBuilder result = new StringBuilder();
            foreach (Match piece in Regex.Matches(sql, @"'(?:[^']|'')*'|--[^\n]*|/\*.*?\*/|(?:[^'\-/]|-(?!-)|/(?!\*))+", RegexOptions.Singleline))
            {
                string text = piece.Value;
                result.Append(text.StartsWith("'") || text.StartsWith("--") || text.StartsWith("/*") ? text : map(text));
            }
            return result.ToString();
        }
    }
}
