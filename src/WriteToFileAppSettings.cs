/*
 * Reads the optional CTILOG:Write-to:File path and minimum level. The sink is enabled by the
 * presence of the bare key alone, and no other key is required, because a missing path yields a
 * default one.
 */
using System;
using System.Configuration;

namespace CTI.Utilities.Log
{
    public class WriteToFileAppSettings
    {
        public string Path
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:File.path"];
            }
        }

        public LogEventLevel? MinimunLevel
        {
            get
            {
                string logEventLevelString = ConfigurationManager.AppSettings["CTILOG:Write-to:File.minimunLevel"];
                if (!string.IsNullOrEmpty(logEventLevelString))
                {
                    // Parsing ignores case. An unrecognised name throws ArgumentException.
                    return (LogEventLevel)Enum.Parse(typeof(LogEventLevel), logEventLevelString, true);
                }
                return null;
            }
        }

        public bool Habilitado()
        {
            return ConfigurationManager.AppSettings["CTILOG:Write-to:File"] != null;
        }
    }
}
