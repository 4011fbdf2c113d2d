/*
 * Reads the CTILOG:Write-to:Oracle settings for ConfigurarOracleAppSetting, which calls Validar
 * before reading the values. Whenever the enabled sink is built, the connection string, table name
 * and driver are therefore known to be non-empty. Each property reads AppSettings on every access.
 */
using System;
using System.Configuration;

namespace CTI.Utilities.Log
{
    public class WriteToOracleAppSettings
    {
        public string ConnectionString
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:Oracle.connectionString"];
            }
        }

        public string TableName
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:Oracle.tableName"];
            }
        }

        public OracleDBConfig.DriverType Driver
        {
            get
            {
                // Enum.Parse ignores case and also accepts a numeric string, so "2" gives ODP. A
                // missing key throws ArgumentNullException, and the caller reads this only after
                // Validar has confirmed the key and only when the sink is enabled.
                return (OracleDBConfig.DriverType)Enum.Parse(typeof(OracleDBConfig.DriverType), ConfigurationManager.AppSettings["CTILOG:Write-to:Oracle.driver"], true);
            }
        }

        public LogEventLevel? MinimunLevel
        {
            get
            {
                string logEventLevelString = ConfigurationManager.AppSettings["CTILOG:Write-to:Oracle.minimunLevel"];
                if (!string.IsNullOrEmpty(logEventLevelString))
                {
                    return (LogEventLevel)Enum.Parse(typeof(LogEventLevel), logEventLevelString, true);
                }
                return null;
            }
        }

        public bool Habilitado()
        {
            // The sink is enabled by the key's presence alone, even with an empty value.
            return ConfigurationManager.AppSettings["CTILOG:Write-to:Oracle"] != null;
        }

        public bool Validar()
        {
            // Checks the required keys in order and reports only the first missing one.
            if (ConfigurationManager.AppSettings["CTILOG:Write-to:Oracle"] != null)
            {
                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["CTILOG:Write-to:Oracle.connectionString"]))
                {
                    throw new ConfigurationErrorsException("Oracle.connectionString not provided");
                }
                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["CTILOG:Write-to:Oracle.tableName"]))
                {
                    throw new ConfigurationErrorsException("Oracle.tableName not provided");
                }
                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["CTILOG:Write-to:Oracle.driver"]))
                {
                    throw new ConfigurationErrorsException("Oracle.driver not provided");
                }
                return true;
            }
            return false;
        }
    }
}
