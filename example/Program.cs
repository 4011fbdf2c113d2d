using System;
using CTI.Utilities.Log;

namespace CTI.Utilities.Log.Example
{
    /// <summary>
    /// Builds the logger from the CTILOG:* keys of App.config and writes a few entries.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            ILogger logger = new LoggerConfiguration().ReadFromAppSettings().CreateLogger();

            logger.Verbose("Configuration read");
            logger.Debug("Example started");
            logger.Information("Order {OrderId} saved", 1001);
            logger.Warning("Stock of {Product} is low", "Paper");
            try
            {
                throw new InvalidOperationException("Payment service not reachable");
            }
            catch (Exception exception)
            {
                logger.Error(exception, "Order {OrderId} not paid", 1002);
            }

            // The e-mail and Oracle sinks send in batches; this sends what is left.
            Serilog.Log.CloseAndFlush();
            Console.WriteLine("Done");
        }
    }
}
