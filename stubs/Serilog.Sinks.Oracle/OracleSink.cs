// Stand-in for the Serilog Oracle sink package and for the Oracle server, neither of which can be
// had here. WriteTo.Oracle writes the same rows to a SQLite database instead, opened with the
// connection string as given (for instance "Data Source=logs.db"); both driver names, OleDB and
// ODP, write there.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class OracleLoggerConfigurationExtensions
    {
        public static LoggerConfiguration Oracle(this LoggerSinkConfiguration loggerSinkConfiguration, string connectionString, string tableName, string driver, bool autoCreateTable, LogEventLevel restrictedToMinimumLevel, int batchPostingLimit, DataColumn[] extraProperties)
        {
            OracleSink sink = new OracleSink(connectionString, tableName, autoCreateTable, extraProperties.Select(c => c.ColumnName).ToArray());
            return loggerSinkConfiguration.Sink(sink, new BatchingOptions { BatchSizeLimit = batchPostingLimit }, restrictedToMinimumLevel);
        }
    }

    internal class OracleSink : IBatchedLogEventSink
    {
        private readonly string connectionString;
        private readonly string tableName;
        private readonly bool autoCreateTable;
        private readonly string[] extraColumns;

        public OracleSink(string connectionString, string tableName, bool autoCreateTable, string[] extraColumns)
        {
            this.connectionString = connectionString;
            this.tableName = tableName;
            this.autoCreateTable = autoCreateTable;
            this.extraColumns = extraColumns;
        }

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            string[] columns = new[] { "TimeStamp", "Level", "Message", "Exception" }.Concat(extraColumns).ToArray();

            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                await connection.OpenAsync();
                SqliteCommand command = connection.CreateCommand();

                if (autoCreateTable)
                {
                    command.CommandText = string.Format("CREATE TABLE IF NOT EXISTS {0} ({1})", Quote(tableName), string.Join(", ", columns.Select(c => Quote(c) + " TEXT")));
                    await command.ExecuteNonQueryAsync();
                }

                command.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Quote(tableName), string.Join(", ", columns.Select(Quote)), string.Join(", ", columns.Select((c, i) => "@p" + i)));
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    command.Transaction = transaction;
                    foreach (LogEvent logEvent in batch)
                    {
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@p0", logEvent.Timestamp.ToString("o"));
                        command.Parameters.AddWithValue("@p1", logEvent.Level.ToString());
                        command.Parameters.AddWithValue("@p2", logEvent.RenderMessage());
                        command.Parameters.AddWithValue("@p3", (object)logEvent.Exception?.ToString() ?? DBNull.Value);
                        for (int i = 0; i < extraColumns.Length; i++)
                        {
                            command.Parameters.AddWithValue("@p" + (i + 4), PropertyValue(logEvent, extraColumns[i]));
                        }
                        await command.ExecuteNonQueryAsync();
                    }
                    transaction.Commit();
                }
            }
        }

        public Task OnEmptyBatchAsync()
        {
            return Task.CompletedTask;
        }

        private static object PropertyValue(LogEvent logEvent, string name)
        {
            LogEventPropertyValue value;
            if (!logEvent.Properties.TryGetValue(name, out value))
            {
                return DBNull.Value;
            }
            ScalarValue scalar = value as ScalarValue;
            return scalar != null ? scalar.Value ?? DBNull.Value : value.ToString();
        }

        private static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
