// Stand-in for the Serilog.Sinks.Email package, which no NuGet registry here serves. It holds only
// what CTI.Utilities.Log calls, and sends each batch of events as one mail through SmtpClient.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Serilog.Sinks.Email
{
    public class EmailConnectionInfo
    {
        public string FromEmail { get; set; }
        public string ToEmail { get; set; }
        public string MailServer { get; set; }
        public int Port { get; set; }
        public string EmailSubject { get; set; }
        public ICredentialsByHost NetworkCredentials { get; set; }
    }

    public static class EmailLoggerConfigurationExtensions
    {
        public static LoggerConfiguration Email(this LoggerSinkConfiguration loggerSinkConfiguration, EmailConnectionInfo emailConnectionInfo, string outputTemplate, LogEventLevel restrictedToMinimumLevel, int batchPostingLimit)
        {
            EmailSink sink = new EmailSink(emailConnectionInfo, new MessageTemplateTextFormatter(outputTemplate));
            return loggerSinkConfiguration.Sink(sink, new BatchingOptions { BatchSizeLimit = batchPostingLimit }, restrictedToMinimumLevel);
        }
    }

    internal class EmailSink : IBatchedLogEventSink
    {
        private readonly EmailConnectionInfo connectionInfo;
        private readonly MessageTemplateTextFormatter formatter;

        public EmailSink(EmailConnectionInfo connectionInfo, MessageTemplateTextFormatter formatter)
        {
            this.connectionInfo = connectionInfo;
            this.formatter = formatter;
        }

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            StringWriter body = new StringWriter();
            foreach (LogEvent logEvent in batch)
            {
                formatter.Format(logEvent, body);
            }

            using (SmtpClient client = new SmtpClient(connectionInfo.MailServer, connectionInfo.Port))
            using (MailMessage message = new MailMessage(connectionInfo.FromEmail, connectionInfo.ToEmail, connectionInfo.EmailSubject, body.ToString()))
            {
                client.Credentials = connectionInfo.NetworkCredentials;
                await client.SendMailAsync(message);
            }
        }

        public Task OnEmptyBatchAsync()
        {
            return Task.CompletedTask;
        }
    }
}
