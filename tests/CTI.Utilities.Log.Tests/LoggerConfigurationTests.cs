/*
 * Tests LoggerConfiguration end to end. Each test builds a logger through the WriteTo methods or
 * from CTILOG appSettings keys, writes entries, and calls Serilog.Log.CloseAndFlush so that the
 * batched sinks emit. It then reads back what reached the log file, the SQLite database that
 * WriteToOracle writes to, or the local SMTP test server. AppSettings and Serilog's static logger
 * are shared by the whole process, so Dispose resets both after every test. Each test also gets
 * its own temporary folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;

namespace CTI.Utilities.Log.Tests
{
    public class LoggerConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so this initializer gives every
        /// test a fresh folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("ctilog").FullName;

        /// <summary>
        /// Flushing comes first so that the sinks release the log file and the database before the
        /// folder is deleted recursively. Set with no arguments clears every key, so the next test
        /// starts with no CTILOG settings.
        /// </summary>
        public void Dispose()
        {
            Serilog.Log.CloseAndFlush();
            AppSettings.Set();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WriteToFile_WritesTheEntriesFromItsLevelInTheTemplate()
        {
            string path = Path.Combine(folder, "ventas.log");
            ILogger logger = new LoggerConfiguration("Ventas").WriteToFile(path, LogEventLevel.Information).CreateLogger();

            logger.Debug("Stock checked");
            logger.Information("Sale {Id} saved", 7);
            logger.Error(new InvalidOperationException("Stock missing"), "Sale failed");
            // Flushing before reading makes sure every queued entry is in the file and that the
            // file is closed.
            Serilog.Log.CloseAndFlush();

            string[] lines = File.ReadAllLines(path);
            // The template is a timestamp with milliseconds and UTC offset, the level in brackets,
            // then the rendered message. The Debug entry is below the Information minimum, so the
            // Information entry is the first line.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} [+-]\d\d:\d\d \[Information\] Sale 7 saved$", lines[0]);
            Assert.EndsWith(" [Error] Sale failed", lines[1]);
            // The exception follows on its own line as type and message.
            Assert.Equal("System.InvalidOperationException: Stock missing", lines[2]);
            Assert.DoesNotContain(lines, line => line.Contains("Stock checked"));
        }

        [Fact]
        public void WriteToFile_WithoutPath_WritesTheDefaultFileNamedAfterTheApplication()
        {
            // The name "Ventas/CRM" is expected in the folder as "VENTAS_CRM": upper-cased, with
            // the slash replaced by an underscore.
            new LoggerConfiguration("Ventas/CRM").WriteToFile().CreateLogger().Information("Started");
            Serilog.Log.CloseAndFlush();

            // The default file lies outside the test folder, so it is read and then deleted here
            // rather than in Dispose.
            Assert.Contains("[Information] Started", ReadAndDelete(DefaultPath("VENTAS_CRM")));
        }

        [Fact]
        public void WriteToMethods_DefaultToVerboseForTheFileAndInformationForOracle()
        {
            string path = Path.Combine(folder, "ventas.log");
            string database = Path.Combine(folder, "logs.db");
            // No level is given to either sink, so each one uses its own default minimum.
            ILogger logger = new LoggerConfiguration("Ventas")
                .WriteToFile(path)
                .WriteToOracle("Data Source=" + database, "LOGS", OracleDBConfig.DriverType.OleDB)
                .CreateLogger();

            logger.Verbose("Stock checked");
            logger.Debug("Price read");
            logger.Information("Sale saved");
            Serilog.Log.CloseAndFlush();

            Assert.Contains("[Verbose] Stock checked", File.ReadAllText(path));
            // Only the Information entry reaches the database. The third column shows that every
            // row gets the application name, even though the entry carries no such property.
            Assert.Equal(new[] { "Information|Sale saved|Ventas" }, Rows(database, "LOGS"));
        }

        [Fact]
        public void WriteToEmail_MailsTheErrorsWithTheDefaultSubject()
        {
            SmtpTestServer server = new SmtpTestServer();
            // No level is given, so the email sink's default minimum applies. The Information
            // entry below must not be mailed.
            ILogger logger = new LoggerConfiguration("Ventas").WriteToEmail("app@ventas.test", "ops@ventas.test", "127.0.0.1", server.Port).CreateLogger();

            logger.Information("Sale saved");
            logger.Error("Sale failed");
            logger.Error("Stock missing");
            Serilog.Log.CloseAndFlush();

            // NotEmpty rather than Single, because the two errors may arrive in one batch or in
            // several. Each mail is checked for the subject separately.
            Assert.NotEmpty(server.Mails);
            Assert.All(server.Mails, mail => Assert.Contains("Subject: Log registrado. App: Ventas", mail));
            string mails = string.Concat(server.Mails);
            Assert.Contains("[Error] Sale failed", mails);
            Assert.Contains("[Error] Stock missing", mails);
            Assert.DoesNotContain("Sale saved", mails);
            // No credentials were given, so the client never authenticates.
            Assert.Empty(server.Users);
        }

        [Fact]
        public void WriteToEmail_UsesTheGivenSubjectAndCredentials()
        {
            SmtpTestServer server = new SmtpTestServer();
            new LoggerConfiguration("Ventas")
                .WriteToEmail("app@ventas.test", "ops@ventas.test", "127.0.0.1", server.Port, "Ventas down", new NetworkCredential("ventas", "secreto"))
                .CreateLogger()
                .Fatal("Database lost");
            Serilog.Log.CloseAndFlush();

            // One Fatal entry gives exactly one mail, and the given user name reaches the server's
            // authentication.
            Assert.Contains("Subject: Ventas down", Assert.Single(server.Mails));
            Assert.Equal("ventas", Assert.Single(server.Users));
        }

        [Fact]
        public void WriteToOracle_WritesARowPerEntryFromItsLevel()
        {
            string database = Path.Combine(folder, "logs.db");
            ILogger logger = new LoggerConfiguration("Ventas")
                .WriteToOracle("Data Source=" + database, "LOGS", OracleDBConfig.DriverType.ODP, LogEventLevel.Warning)
                .CreateLogger();

            logger.Information("Sale saved");
            logger.Warning("Stock low");
            logger.Error(new InvalidOperationException("Stock missing"), "Sale failed");
            Serilog.Log.CloseAndFlush();

            Assert.Equal(new[] { "Warning|Stock low|Ventas", "Error|Sale failed|Ventas" }, Rows(database, "LOGS"));
        }

        [Fact]
        public void ReadFromAppSettings_SwitchesOnEachSinkByItsKeys()
        {
            SmtpTestServer server = new SmtpTestServer();
            string path = Path.Combine(folder, "ventas.log");
            string database = Path.Combine(folder, "logs.db");
            // A sink is switched on by its bare Write-to key, even with an empty value. Level and
            // driver values are matched without regard to case ("warning", "odp"). Each sink
            // filters on its own minimum: the file on Warning, the database on Error, and the mail
            // on Fatal.
            AppSettings.Set(
                ("CTILOG:AppName", "Ventas"),
                ("CTILOG:Write-to:File", ""),
                ("CTILOG:Write-to:File.path", path),
                ("CTILOG:Write-to:File.minimunLevel", "warning"),
                ("CTILOG:Write-to:Email", ""),
                ("CTILOG:Write-to:Email.from", "app@ventas.test"),
                ("CTILOG:Write-to:Email.to", "ops@ventas.test"),
                ("CTILOG:Write-to:Email.mailServer", "127.0.0.1"),
                ("CTILOG:Write-to:Email.port", server.Port.ToString()),
                ("CTILOG:Write-to:Email.subject", "Ventas down"),
                ("CTILOG:Write-to:Email.minimunLevel", "Fatal"),
                ("CTILOG:Write-to:Email.credentials.userName", "ventas"),
                ("CTILOG:Write-to:Email.credentials.password", "secreto"),
                ("CTILOG:Write-to:Email.credentials.domain", "CTI"),
                ("CTILOG:Write-to:Oracle", ""),
                ("CTILOG:Write-to:Oracle.connectionString", "Data Source=" + database),
                ("CTILOG:Write-to:Oracle.tableName", "LOGS"),
                ("CTILOG:Write-to:Oracle.driver", "odp"),
                ("CTILOG:Write-to:Oracle.minimunLevel", "Error"));
            ILogger logger = new LoggerConfiguration().ReadFromAppSettings().CreateLogger();

            logger.Information("Sale saved");
            logger.Warning("Stock low");
            logger.Error("Sale failed");
            logger.Fatal("Database lost");
            Serilog.Log.CloseAndFlush();

            string log = File.ReadAllText(path);
            Assert.Contains("[Warning] Stock low", log);
            Assert.Contains("[Fatal] Database lost", log);
            Assert.DoesNotContain("Sale saved", log);
            Assert.Equal(new[] { "Error|Sale failed|Ventas", "Fatal|Database lost|Ventas" }, Rows(database, "LOGS"));
            // Only the Fatal entry passes the email minimum, so a single mail is expected. It must
            // not contain the Error entry.
            string mail = Assert.Single(server.Mails);
            Assert.Contains("Subject: Ventas down", mail);
            Assert.Contains("[Fatal] Database lost", mail);
            Assert.DoesNotContain("Sale failed", mail);
            // With a domain given, the server is expected to see the user name as "CTI\ventas".
            Assert.Equal("CTI\\ventas", Assert.Single(server.Users));
        }

        [Fact]
        public void ReadFromAppSettings_BuildsNoCredentialsWithoutAUserName()
        {
            SmtpTestServer server = new SmtpTestServer();
            // A password and a domain without a user name must not produce credentials, so a mail
            // is still sent but no login happens.
            AppSettings.Set(
                ("CTILOG:AppName", "Ventas"),
                ("CTILOG:Write-to:Email", "true"),
                ("CTILOG:Write-to:Email.from", "app@ventas.test"),
                ("CTILOG:Write-to:Email.to", "ops@ventas.test"),
                ("CTILOG:Write-to:Email.mailServer", "127.0.0.1"),
                ("CTILOG:Write-to:Email.port", server.Port.ToString()),
                ("CTILOG:Write-to:Email.credentials.password", "secreto"),
                ("CTILOG:Write-to:Email.credentials.domain", "CTI"));

            new LoggerConfiguration().ReadFromAppSettings().CreateLogger().Error("Sale failed");
            Serilog.Log.CloseAndFlush();

            Assert.Single(server.Mails);
            Assert.Empty(server.Users);
        }

        /// <summary>
        /// A non-empty AppName key wins over the constructor's name. For example, "Compras" leads
        /// to the COMPRAS folder, while an empty key falls back to "Ventas" and so to the VENTAS
        /// folder.
        /// </summary>
        [Theory]
        [InlineData("Compras", "COMPRAS")]
        [InlineData("", "VENTAS")]
        public void ReadFromAppSettings_TakesTheAppNameKeyOverTheConstructorsNameUnlessEmpty(string appName, string folderName)
        {
            AppSettings.Set(("CTILOG:AppName", appName), ("CTILOG:Write-to:File", "true"));

            new LoggerConfiguration("Ventas").ReadFromAppSettings().CreateLogger().Information("Started");
            Serilog.Log.CloseAndFlush();

            Assert.Contains("[Information] Started", ReadAndDelete(DefaultPath(folderName)));
        }

        [Theory]
        [InlineData("CTILOG:Write-to:Oracle.connectionString", "Oracle.connectionString not provided")]
        [InlineData("CTILOG:Write-to:Oracle.tableName", "Oracle.tableName not provided")]
        [InlineData("CTILOG:Write-to:Oracle.driver", "Oracle.driver not provided")]
        [InlineData("CTILOG:Write-to:Email.from", "Email.from not provided")]
        [InlineData("CTILOG:Write-to:Email.to", "Email.to not provided")]
        [InlineData("CTILOG:Write-to:Email.mailServer", "Email.mailServer not provided")]
        public void ReadFromAppSettings_RefusesAMissingRequiredValue(string missingKey, string message)
        {
            // Both sinks are switched on, and each case drops exactly one required key. The other
            // sink's keys stay complete, so the error message names the dropped key as
            // "<sink>.<setting> not provided". ReadFromAppSettings throws before CreateLogger is
            // reached.
            AppSettings.Set(new[]
            {
                ("CTILOG:Write-to:Oracle", ""),
                ("CTILOG:Write-to:Oracle.connectionString", "Data Source=logs.db"),
                ("CTILOG:Write-to:Oracle.tableName", "LOGS"),
                ("CTILOG:Write-to:Oracle.driver", "ODP"),
                ("CTILOG:Write-to:Email", ""),
                ("CTILOG:Write-to:Email.from", "app@ventas.test"),
                ("CTILOG:Write-to:Email.to", "ops@ventas.test"),
                ("CTILOG:Write-to:Email.mailServer", "127.0.0.1"),
            }.Where(setting => setting.Item1 != missingKey).ToArray());

            ConfigurationErrorsException error = Assert.Throws<ConfigurationErrorsException>(() => new LoggerConfiguration("Ventas").ReadFromAppSettings());
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void ReadFromAppSettings_RefusesAnUnknownOracleDriver()
        {
            AppSettings.Set(
                ("CTILOG:Write-to:Oracle", ""),
                ("CTILOG:Write-to:Oracle.connectionString", "Data Source=logs.db"),
                ("CTILOG:Write-to:Oracle.tableName", "LOGS"),
                ("CTILOG:Write-to:Oracle.driver", "Sqlite"));

            // An unknown driver name fails with ArgumentException, not with
            // ConfigurationErrorsException.
            Assert.Throws<ArgumentException>(() => new LoggerConfiguration("Ventas").ReadFromAppSettings());
        }

        [Fact]
        public void CreateLogger_RefusesALoggerWithoutApplicationName()
        {
            // The AppName key is empty and the constructor gets no name, so no application name is
            // left to use.
            AppSettings.Set(("CTILOG:AppName", ""), ("CTILOG:Write-to:File", ""));

            ConfigurationErrorsException error = Assert.Throws<ConfigurationErrorsException>(() => new LoggerConfiguration().ReadFromAppSettings().CreateLogger());
            Assert.Equal("NombreAplicacion not defined", error.Message);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CreateLogger_HandsBackTheLoggerThatForwardsEveryLevel(bool custom)
        {
            string path = Path.Combine(folder, "ventas.log");
            AppSettings.Set(("CTILOG:AppName", "Ventas"), ("CTILOG:Write-to:File", ""), ("CTILOG:Write-to:File.path", path));
            // With custom set, the logger is built with a CustomSerilogLogger; otherwise it is
            // built with null.
            ISerilogLogger given = custom ? new CustomSerilogLogger() : null;

            ILogger logger = new LoggerConfiguration(given).ReadFromAppSettings().CreateLogger();

            if (custom)
            {
                // A given logger is handed back as the same object, while null leads to a
                // SerilogLogger.
                Assert.Same(given, logger);
            }
            else
            {
                Assert.IsType<SerilogLogger>(logger);
            }
            // Each level gets a plain call and a call with an exception, so that all twelve
            // members of ILogger are exercised.
            var levels = new (string Name, Action<string> Log, Action<Exception, string> LogException)[]
            {
                ("Verbose", message => logger.Verbose(message), (exception, message) => logger.Verbose(exception, message)),
                ("Debug", message => logger.Debug(message), (exception, message) => logger.Debug(exception, message)),
                ("Information", message => logger.Information(message), (exception, message) => logger.Information(exception, message)),
                ("Warning", message => logger.Warning(message), (exception, message) => logger.Warning(exception, message)),
                ("Error", message => logger.Error(message), (exception, message) => logger.Error(exception, message)),
                ("Fatal", message => logger.Fatal(message), (exception, message) => logger.Fatal(exception, message)),
            };
            // ThreadAbortException has no public constructor, so an instance is created without
            // running any constructor.
            Exception abort = (Exception)RuntimeHelpers.GetUninitializedObject(typeof(ThreadAbortException));
            foreach (var level in levels)
            {
                level.Log(level.Name + " entry");
                level.LogException(new InvalidOperationException("Stock missing"), level.Name + " failure");
                level.LogException(abort, level.Name + " abort");
            }
            Serilog.Log.CloseAndFlush();

            string log = File.ReadAllText(path);
            foreach (var level in levels)
            {
                Assert.Contains(string.Format("[{0}] {0} entry", level.Name), log);
                // The exception text must start on the line right after the message.
                Assert.Contains(string.Format("[{0}] {0} failure{1}System.InvalidOperationException: Stock missing", level.Name, Environment.NewLine), log);
                // Entries logged with the ThreadAbortException are expected in the file with the
                // default SerilogLogger, and absent with the custom logger.
                Assert.Equal(!custom, log.Contains(level.Name + " abort"));
            }
        }

        private static string DefaultPath(string folderName)
        {
            // Builds the default log path expected for a name. For "VENTAS", that is
            // c:\Temp\VENTAS_LOG\LOG_ followed by today's date as two-digit day, two-digit month
            // and four-digit year, separated by underscores, and .log.
            return string.Format("c:\\Temp\\{0}_LOG\\LOG_{1}.log", folderName, DateTime.Today.ToString("dd_MM_yyyy"));
        }

        private static string ReadAndDelete(string path)
        {
            string text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }

        /// <summary>
        /// Each row is returned as "Level|Message|AppName", and the tests compare these lists in
        /// order. GetString throws on a NULL column, so a row without an application name fails the
        /// test. The table name is double-quoted here in the same way the sink quotes it.
        /// </summary>
        private static List<string> Rows(string database, string table)
        {
            List<string> rows = new List<string>();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT Level, Message, AppName FROM \"" + table + "\"";
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(reader.GetString(0) + "|" + reader.GetString(1) + "|" + reader.GetString(2));
                    }
                }
            }
            return rows;
        }
    }
}
