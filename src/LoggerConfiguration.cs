/*
 * Fluent builder that collects up to three sink settings (Oracle table, email and file), either
 * from explicit WriteTo calls or from CTILOG app settings, and then builds the global Serilog
 * logger. Each WriteTo method replaces one config field, so the last call for a sink wins.
 * CreateLogger turns every non-null field into a Serilog sink, assigns the result to the static
 * Serilog.Log.Logger, and returns the wrapper that forwards to it. The application name must be
 * set before CreateLogger, and before WriteToFile when relying on its default path.
 */
using System.Text;
using System.Data;
using Serilog;
using Serilog.Sinks.Email;
using System;
using System.Configuration;
using System.Net;
using System.IO;

namespace CTI.Utilities.Log
{
    public class LoggerConfiguration
    {
        private OracleDBConfig database;
        private EmailConfig emailConfig;
        private FileConfig fileConfig;

        private ISerilogLogger serilogLogger;

        private string nombreAplicacion = string.Empty;

        /// <summary>
        /// This constructor leaves the application name empty, so CreateLogger throws unless
        /// ReadFromAppSettings finds CTILOG:AppName. A null argument falls back to the plain
        /// SerilogLogger forwarder.
        /// </summary>
        public LoggerConfiguration(ISerilogLogger serilogLogger = null)
        {
            if (serilogLogger == null)
            {
                this.serilogLogger = new SerilogLogger();
            }
            else
            {
                this.serilogLogger = serilogLogger;
            }
        }

        public LoggerConfiguration(string nombreAplicacion)
        {
            this.nombreAplicacion = nombreAplicacion;
            this.serilogLogger = new SerilogLogger();
        }

        public LoggerConfiguration ReadFromAppSettings()
        {
            // The name is read first because ConfigurarFileAppSetting may call WriteToFile with an
            // empty path, and the default path is built from the name at that moment.
            NombreAplicacionAppSettings();
            // Each helper throws ConfigurationErrorsException when a required key of an enabled
            // sink is missing, which aborts the rest of the sequence. Sinks configured earlier in
            // the sequence stay set on this instance.
            ConfigurarOracleAppSetting();
            ConfigurarEmailAppSetting();
            ConfigurarFileAppSetting();

            return this;
        }

        public LoggerConfiguration WriteToOracle(string connectionString, string nombreTabla, OracleDBConfig.DriverType driver, LogEventLevel minimunLevel = LogEventLevel.Information)
        {
            database = new OracleDBConfig(connectionString, nombreTabla, driver, minimunLevel);

            return this;
        }

        public LoggerConfiguration WriteToEmail(string fromEmail, string toEmail, string mailServer, int port = 25, string emailSubject = "", ICredentialsByHost networkCredentials = null, LogEventLevel minimunLevel = LogEventLevel.Error)
        {
            emailConfig = new EmailConfig(fromEmail, toEmail, mailServer, port, emailSubject, networkCredentials, minimunLevel);

            return this;
        }

        public LoggerConfiguration WriteToFile(string rutaFichero = "", LogEventLevel minimunLevel = LogEventLevel.Verbose)
        {
            if (string.IsNullOrEmpty(rutaFichero))
            {
                // Example: an application name of "my:app" becomes "MY_APP", because ':' is an
                // invalid file-name character. That gives c:\Temp\MY_APP_LOG\LOG_ followed by day,
                // month and year joined by underscores. The date is taken here, once, so the path
                // is fixed at configuration time rather than per event.
                rutaFichero = string.Format("c:\\Temp\\{0}_LOG\\LOG_{1}.log", GetNombreFicheroValido(this.nombreAplicacion).ToUpper(), DateTime.Today.ToString("dd_MM_yyyy"));
            }

            fileConfig = new FileConfig(rutaFichero, minimunLevel);

            return this;
        }

        public ILogger CreateLogger()
        {
            if (string.IsNullOrEmpty(nombreAplicacion))
            {
                throw new ConfigurationErrorsException("NombreAplicacion not defined");
            }

            // The pipeline minimum is Verbose so that nothing is dropped before reaching the
            // sinks. Each sink's restrictedToMinimumLevel is the filter that actually applies.
            // Every event also carries the machine name and an AppName property.
            Serilog.LoggerConfiguration loggerConfig = new Serilog.LoggerConfiguration()
            .Enrich.WithMachineName().Enrich.WithProperty("AppName", nombreAplicacion, false)
            .MinimumLevel.Verbose();

            if (database != null)
            {
                AddOracleLogger(loggerConfig);
            }

            if (emailConfig != null)
            {
                AddEmailLogger(loggerConfig);
            }

            if (fileConfig != null)
            {
                AddFileLogger(loggerConfig);
            }

            // This replaces the process-wide logger. Every SerilogLogger or CustomSerilogLogger
            // instance writes through it, including instances created before this call.
            Serilog.Log.Logger = loggerConfig.CreateLogger();

            // An injected ISerilogLogger must also implement ILogger, or this cast throws
            // InvalidCastException.
            return (ILogger)serilogLogger;
        }

        private void ConfigurarOracleAppSetting()
        {
            WriteToOracleAppSettings writeToOracleAppSettings = new WriteToOracleAppSettings();

            // Validar throws only when the Oracle key is present and a required value is missing.
            // Its return value can be ignored because Habilitado repeats the presence check.
            writeToOracleAppSettings.Validar();

            // The level key is parsed even when the sink is disabled, so an unrecognised name
            // throws ArgumentException from Enum.Parse in either case.
            LogEventLevel minimunLevel = LogEventLevel.Information;
            if (writeToOracleAppSettings.MinimunLevel != null)
            {
                minimunLevel = writeToOracleAppSettings.MinimunLevel.Value;
            }

            if (writeToOracleAppSettings.Habilitado())
            {
                WriteToOracle(
                    writeToOracleAppSettings.ConnectionString,
                    writeToOracleAppSettings.TableName,
                    writeToOracleAppSettings.Driver,
                    minimunLevel
                );
            }
        }

        private void ConfigurarEmailAppSetting()
        {
            WriteToEmailAppSettings writeToEmailAppSettings = new WriteToEmailAppSettings();

            writeToEmailAppSettings.Validar();

            if (writeToEmailAppSettings.Habilitado())
            {
                int port = 25;
                string subject = "";
                ICredentialsByHost credentials = null;

                LogEventLevel minimunLevel = LogEventLevel.Error;

                if (!string.IsNullOrEmpty(writeToEmailAppSettings.Port))
                {
                    // Convert.ToInt32 throws FormatException on a non-numeric port and
                    // OverflowException on a value outside the int range.
                    port = Convert.ToInt32(writeToEmailAppSettings.Port);
                }

                if (!string.IsNullOrEmpty(writeToEmailAppSettings.Subject))
                {
                    subject = writeToEmailAppSettings.Subject;
                }

                // Credentials are attached only when a user name is set. A password or domain
                // given on its own is ignored.
                if (!string.IsNullOrEmpty(writeToEmailAppSettings.UserName))
                {
                    credentials = GetCredentials(writeToEmailAppSettings);
                }

                if (writeToEmailAppSettings.MinimunLevel != null)
                {
                    minimunLevel = writeToEmailAppSettings.MinimunLevel.Value;
                }

                WriteToEmail(
                        writeToEmailAppSettings.From,
                        writeToEmailAppSettings.To,
                        writeToEmailAppSettings.MailServer,
                        port,
                        subject,
                        credentials,
                        minimunLevel
                );
            }
        }

        private void ConfigurarFileAppSetting()
        {
            WriteToFileAppSettings writeToFileAppSettings = new WriteToFileAppSettings();

            if (writeToFileAppSettings.Habilitado())
            {
                LogEventLevel minimunLevel = LogEventLevel.Verbose;
                if (writeToFileAppSettings.MinimunLevel != null)
                {
                    minimunLevel = writeToFileAppSettings.MinimunLevel.Value;
                }

                // Both branches end in WriteToFile. An empty or missing path makes it build the
                // default path from the application name.
                if (!string.IsNullOrEmpty(writeToFileAppSettings.Path))
                {
                    WriteToFile(writeToFileAppSettings.Path, minimunLevel);
                }
                else
                {
                    WriteToFile("", minimunLevel);
                }
            }
        }

        private void NombreAplicacionAppSettings()
        {
            string applicationName = ConfigurationManager.AppSettings["CTILOG:AppName"];

            // A missing or empty key leaves any name given to the constructor untouched.
            if (!string.IsNullOrEmpty(applicationName))
            {
                this.nombreAplicacion = applicationName;
            }
        }

        private void AddFileLogger(Serilog.LoggerConfiguration loggerConfig)
        {
            // The size limit is 1024 * 1024 * 1024 = 1,073,741,824 bytes, which is 1 GiB.
            loggerConfig.WriteTo.File(
            path: fileConfig.Ruta,
            restrictedToMinimumLevel: CastToSerilogLevel(fileConfig.MinimunLevel),
            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}",
            fileSizeLimitBytes: 1024 * 1024 * 1024);
        }

        private void AddOracleLogger(Serilog.LoggerConfiguration loggerConfig)
        {
            // The one extra column shares its name with the AppName property that CreateLogger
            // attaches to every event.
            DataColumn[] dataColumns = new DataColumn[] {
                new DataColumn()
                {
                    DataType = typeof(string),
                    ColumnName = "AppName"
                }
            };

            // The driver is passed to the sink as the enum member name, "OleDB" or "ODP", not as
            // its number.
            loggerConfig.WriteTo.Oracle(
            connectionString: database.ConnectionString,
            tableName: database.NombreTable,
            driver: database.Driver.ToString(),
            autoCreateTable: true,
            restrictedToMinimumLevel: CastToSerilogLevel(database.MinimunLevel),
            batchPostingLimit: 50,
            extraProperties: dataColumns);
        }

        private void AddEmailLogger(Serilog.LoggerConfiguration loggerConfig)
        {
            EmailConnectionInfo emailConnectionInfo = new EmailConnectionInfo()
            {
                FromEmail = emailConfig.FromEmail,
                ToEmail = emailConfig.ToEmail,
                MailServer = emailConfig.MailServer,
                Port = emailConfig.Port
            };

            // An empty subject is replaced with one naming the application, e.g. "Log registrado.
            // App: Billing".
            if (string.IsNullOrEmpty(emailConfig.EmailSubject))
            {
                emailConnectionInfo.EmailSubject = "Log registrado. App: " + nombreAplicacion;
            }
            else
            {
                emailConnectionInfo.EmailSubject = emailConfig.EmailSubject;
            }

            // When no credentials were configured, NetworkCredentials keeps whatever default
            // EmailConnectionInfo gives it.
            if (emailConfig.NetworkCredentials != null)
            {
                emailConnectionInfo.NetworkCredentials = emailConfig.NetworkCredentials;
            }

            loggerConfig.WriteTo.Email(
            emailConnectionInfo: emailConnectionInfo,
            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}",
            restrictedToMinimumLevel: CastToSerilogLevel(emailConfig.MinimunLevel),
            batchPostingLimit: 100
            );
        }

        private Serilog.Events.LogEventLevel CastToSerilogLevel(Log.LogEventLevel logLevel)
        {
            // Maps each level to the Serilog level of the same name. Any value outside the six
            // named ones falls to Verbose, which lets every event through that sink.
            switch (logLevel)
            {
                case Log.LogEventLevel.Verbose: return Serilog.Events.LogEventLevel.Verbose;
                case Log.LogEventLevel.Debug: return Serilog.Events.LogEventLevel.Debug;
                case Log.LogEventLevel.Information: return Serilog.Events.LogEventLevel.Information;
                case Log.LogEventLevel.Warning: return Serilog.Events.LogEventLevel.Warning;
                case Log.LogEventLevel.Error: return Serilog.Events.LogEventLevel.Error;
                case Log.LogEventLevel.Fatal: return Serilog.Events.LogEventLevel.Fatal;
                default: return Serilog.Events.LogEventLevel.Verbose;
            }
        }

        private string GetNombreFicheroValido(string texto)
        {
            StringBuilder sb = new StringBuilder(texto);
            // Each invalid character is replaced with '_' rather than removed, so the name keeps
            // its length.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                sb = sb.Replace(c, '_');
            }
            return sb.ToString();
        }

        private static NetworkCredential GetCredentials(WriteToEmailAppSettings writeToEmailAppSettings)
        {
            NetworkCredential credentials = new NetworkCredential(writeToEmailAppSettings.UserName, writeToEmailAppSettings.Password);
            // The domain is set only when configured; otherwise NetworkCredential's own default
            // stays.
            if (!string.IsNullOrEmpty(writeToEmailAppSettings.Domain))
            {
                credentials.Domain = writeToEmailAppSettings.Domain;
            }
            return credentials;
        }
    }
}
