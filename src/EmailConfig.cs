/*
 * Holds the email sink settings as read-only values. LoggerConfiguration.WriteToEmail builds one,
 * and AddEmailLogger copies its fields into Serilog's EmailConnectionInfo. Nothing is validated
 * here. An empty subject and null credentials are kept as given and resolved later by
 * AddEmailLogger, which substitutes a subject containing the application name and skips setting
 * credentials.
 */
using System.Net;

namespace CTI.Utilities.Log
{
    public class EmailConfig
    {
        private string fromEmail = string.Empty;
        private string toEmail = string.Empty;
        private string mailServer = string.Empty;

        private int port;

        private string emailSubject = string.Empty;
        private ICredentialsByHost networkCredentials;

        private LogEventLevel minimunLevel;

        /// <summary>
        /// The constructor's default level is Verbose. WriteToEmail always passes its own level,
        /// which defaults to Error, so that path never uses this default.
        /// </summary>
        public EmailConfig(string fromEmail, string toEmail, string mailServer, int port = 25, string emailSubject = "", ICredentialsByHost networkCredentials = null, LogEventLevel minimunLevel = LogEventLevel.Verbose)
        {
            // Null arguments overwrite the string.Empty initialisers, so the properties can return
            // null.
            this.fromEmail = fromEmail;
            this.toEmail = toEmail;
            this.mailServer = mailServer;
            this.port = port;
            this.emailSubject = emailSubject;
            this.networkCredentials = networkCredentials;
            this.minimunLevel = minimunLevel;
        }

        public string FromEmail
        {
            get
            {
                return fromEmail;
            }
        }

        public string ToEmail
        {
            get
            {
                return toEmail;
            }
        }

        public string MailServer
        {
            get
            {
                return mailServer;
            }
        }

        public int Port
        {
            get
            {
                return port;
            }
        }
        public string EmailSubject
        {
            get
            {
                return emailSubject;
            }
        }

        public ICredentialsByHost NetworkCredentials
        {
            get
            {
                return networkCredentials;
            }
        }

        public LogEventLevel MinimunLevel
        {
            get
            {
                return minimunLevel;
            }
        }
    }
}
