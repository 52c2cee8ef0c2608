// Test helper: a database of its own made from stubs/schema.sql on the server that ERP_DB names,
// emptied before each test, and the example's host run on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.WebApi.Client;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Db
    {
        private static readonly string Connection;

        static Db()
        {
            NpgsqlConnectionStringBuilder server = new NpgsqlConnectionStringBuilder(DBUtils.ConnectionString);
            string name = server.Database + "_tests";
            server.Database = "postgres";
            using (NpgsqlConnection connection = new NpgsqlConnection(server.ConnectionString))
            {
                connection.Open();
                new NpgsqlCommand($"drop database if exists \"{name}\" with (force)", connection).ExecuteNonQuery();
                new NpgsqlCommand($"create database \"{name}\"", connection).ExecuteNonQuery();
            }
            server.Database = name;
            Connection = server.ConnectionString;
            Environment.SetEnvironmentVariable("ERP_DB", Connection);
            Scalar(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
        }

        /// <summary>Empties every table but spt_values and clears what a test handed to the stand-ins.</summary>
        public static void Fresh()
        {
            Scalar("do $$ declare t text; begin for t in select tablename from pg_tables where schemaname = 'public' and tablename <> 'spt_values'"
                + " loop execute format('truncate %I', t); end loop; end $$");
            ServiceHelper.Results.Clear();
            K3CloudApiClient.FailNext = null;
        }

        /// <summary>Inserts rows: values holds one value per column for each row in turn.</summary>
        public static void Insert(string table, string columns, params object[] values)
        {
            int width = columns.Split(',').Length;
            IEnumerable<string> rows = Enumerable.Range(0, values.Length / width)
                .Select(r => "(" + string.Join(",", Enumerable.Range(r * width + 1, width).Select(i => "$" + i)) + ")");
            Scalar($"insert into {table} ({columns}) values {string.Join(",", rows)}", values);
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(Connection))
            using (NpgsqlCommand command = Command(connection, sql, values))
            {
                return command.ExecuteScalar();
            }
        }

        public static List<string> Run(string className, params string[] pairs)
        {
            StringWriter output = new StringWriter();
            try
            {
                Example.Host.Run(className, pairs, output);
            }
            finally
            {
                Output = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return Output;
        }

        /// <summary>The report rows the last run printed, a column name to its value each.</summary>
        public static List<Dictionary<string, string>> Rows() => Output.Where(line => line.StartsWith("row: "))
            .Select(line => line.Substring(5).Split("; ").Select(cell => cell.Split('=', 2)).ToDictionary(c => c[0], c => c[1]))
            .ToList();

        /// <summary>What the last run printed, also when it threw.</summary>
        public static List<string> Output { get; private set; }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] values)
        {
            connection.Open();
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            foreach (object value in values)
            {
                command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
            }
            return command;
        }

    }
}
