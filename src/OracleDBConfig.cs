/*
 * Holds the connection string, table name, driver and minimum level for the Oracle sink.
 * WriteToOracle creates it and AddOracleLogger reads it.
 */
namespace CTI.Utilities.Log
{
    public class OracleDBConfig
    {
        private string connectionString = string.Empty;
        private string nombreTable = string.Empty;
        private DriverType driver;

        private LogEventLevel minimunLevel;

        public OracleDBConfig(string connectionString, string nombreTabla, DriverType driver, LogEventLevel minimunLevel = LogEventLevel.Verbose)
        {
            this.connectionString = connectionString;
            this.nombreTable = nombreTabla;
            this.driver = driver;
            this.minimunLevel = minimunLevel;
        }

        public string ConnectionString
        {
            get { return connectionString; }
        }

        public string NombreTable
        {
            get { return nombreTable; }
        }

        public DriverType Driver
        {
            get { return driver; }
        }

        public LogEventLevel MinimunLevel
        {
            get
            {
                return minimunLevel;
            }
        }

        /// <summary>
        /// Values start at 1, so default(DriverType), which is 0, matches no member. A DriverType
        /// left unset holds that unnamed value.
        /// </summary>
        public enum DriverType
        {
            OleDB = 1, ODP = 2
        }
    }
}
