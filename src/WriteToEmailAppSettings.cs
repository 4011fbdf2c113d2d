/*
 * Reads the CTILOG:Write-to:Email settings from the application config for
 * LoggerConfiguration.ConfigurarEmailAppSetting. Every property reads
 * ConfigurationManager.AppSettings afresh on each access and returns null for a missing key. The
 * sink counts as enabled when the bare CTILOG:Write-to:Email key exists, whatever its value, and
 * Validar then requires from, to and mailServer.
 */
using System;
using System.Configuration;

namespace CTI.Utilities.Log
{
    public class WriteToEmailAppSettings
    {
        public string From
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:Email.from"];
            }
        }

        public string To
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:Email.to"];
            }
        }

        public string MailServer
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:Email.mailServer"];
            }
        }

        public string Subject
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:Email.subject"];
            }
        }

        /// <summary>
        /// Returned as text. The caller converts it to int and uses 25 when it is missing or empty.
        /// </summary>
        public string Port
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:Email.port"];
            }
        }

        public string UserName
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:Email.credentials.userName"];
            }
        }

        public string Password
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:Email.credentials.password"];
            }
        }

        public string Domain
        {
            get
            {
                return ConfigurationManager.AppSettings["CTILOG:Write-to:Email.credentials.domain"];
            }
        }

        public LogEventLevel? MinimunLevel
        {
            get
            {
                // Parsing ignores case, so "error" and "ERROR" both give Error. An unrecognised
                // name throws ArgumentException, and a missing or empty key returns null so the
                // caller keeps its default of Error.
                string logEventLevelString = ConfigurationManager.AppSettings["CTILOG:Write-to:Email.minimunLevel"];
                if (!string.IsNullOrEmpty(logEventLevelString))
                {
                    return (LogEventLevel)Enum.Parse(typeof(LogEventLevel), logEventLevelString, true);
                }
                return null;
            }
        }

        public bool Habilitado()
        {
            // Only presence matters: an empty value still enables the sink.
            return ConfigurationManager.AppSettings["CTILOG:Write-to:Email"] != null;
        }

        public bool Validar()
        {
            // Returns false when the sink is not enabled and true when all three required keys are
            // non-empty. Otherwise it throws ConfigurationErrorsException naming the first missing
            // key. Subject, port, credentials and level stay optional.
            if (ConfigurationManager.AppSettings["CTILOG:Write-to:Email"] != null)
            {
                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["CTILOG:Write-to:Email.from"]))
                {
                    throw new ConfigurationErrorsException("Email.from not provided");
                }
                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["CTILOG:Write-to:Email.to"]))
                {
                    throw new ConfigurationErrorsException("Email.to not provided");
                }
                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["CTILOG:Write-to:Email.mailServer"]))
                {
                    throw new ConfigurationErrorsException("Email.mailServer not provided");
                }
                return true;
            }
            return false;
        }
    }
}
