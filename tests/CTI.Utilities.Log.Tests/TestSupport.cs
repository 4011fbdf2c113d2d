using System.Buffers;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;

// appSettings and Serilog.Log.Logger are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CTI.Utilities.Log.Tests
{
    internal static class AppSettings
    {
        /// <summary>
        /// Replaces the appSettings of the test host's config file, which ConfigurationManager reads.
        /// </summary>
        public static void Set(params (string Key, string Value)[] settings)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Clear();
            foreach ((string key, string value) in settings)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }
    }

    /// <summary>
    /// An SMTP server on 127.0.0.1 and a free port that keeps each mail it receives as raw text and
    /// each user name it is given, accepting any password. It listens until the test run ends.
    /// </summary>
    internal sealed class SmtpTestServer : MessageStore, IUserAuthenticator
    {
        public SmtpTestServer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            ISmtpServerOptions options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, Port)).AllowUnsecureAuthentication())
                .Build();
            SmtpServer.ComponentModel.ServiceProvider services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add((IMessageStore)this);
            services.Add((IUserAuthenticator)this);
            _ = new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);
        }

        public int Port { get; }

        public List<string> Mails { get; } = new List<string>();

        public List<string> Users { get; } = new List<string>();

        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            // The body comes quoted-printable: joining its soft line breaks keeps each entry whole.
            Mails.Add(Encoding.UTF8.GetString(buffer.ToArray()).Replace("=\r\n", ""));
            return Task.FromResult(SmtpResponse.Ok);
        }

        public Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken)
        {
            Users.Add(user);
            return Task.FromResult(true);
        }
    }
}
