/*
 * Rebuilds the SQLite test database from schema.sql and inserts rows with positional parameters.
 * Each operation opens and disposes its own connection. The assembly attribute turns off test
 * parallelization, so tests sharing this one database file and other static state never
 * interleave.
 */
using System;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValvoDex.HiS.Extend.Tests
{
    /// <summary>
    /// A fresh SQLite database from db/schema.sql, at the path that the config's HiS connection names.
    /// </summary>
    public static class TestDb
    {
        static string ConnectionString
        {
            // The config's HiS connection must point at his-test.db in the base directory, the
            // file that Fresh deletes.
            get { return System.Configuration.ConfigurationManager.ConnectionStrings["HiS"].ConnectionString; }
        }

        public static void Fresh()
        {
            // File.Delete does nothing when the file is absent. The whole schema script then runs
            // as one command and creates the file again.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "his-test.db"));
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
        }

        /// <summary>Inserts one row: column names and values alternate.</summary>
        public static void Insert(string table, params string[] columnsAndValues)
        {
            // Even positions are column names and odd positions are values. For example,
            // ("GM_BED", "ID", "B1", "DOCTOR", "7") becomes INSERT INTO GM_BED (ID, DOCTOR) VALUES
            // (:1, :2).
            string[] columns = columnsAndValues.Where((_, i) => i % 2 == 0).ToArray();
            string[] values = columnsAndValues.Where((_, i) => i % 2 == 1).ToArray();
            Execute("INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES ("
                + string.Join(", ", values.Select((_, i) => ":" + (i + 1))) + ")", values);
        }

        static void Execute(string sql, params string[] values)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                // Parameter names :1, :2 and so on match the placeholders built by Insert. Every
                // value is bound as a string, and the schema script passes no values.
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue(":" + (i + 1), values[i]);
                command.ExecuteNonQuery();
            }
        }
    }
}
