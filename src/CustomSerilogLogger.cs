/*
 * Passes each level-specific call to the static Serilog.Log facade, so its output goes wherever
 * LoggerConfiguration.CreateLogger last pointed Serilog.Log.Logger. The overloads that take an
 * exception drop the whole event, message included, when that exception is a ThreadAbortException.
 * The message-only overloads pass every call through. Apart from the dispose callback it keeps no
 * state of its own. It can be handed to the LoggerConfiguration constructor as the ISerilogLogger
 * that CreateLogger returns.
 */
using System;

namespace CTI.Utilities.Log
{
    public class CustomSerilogLogger : ILogger, IDisposable, ISerilogLogger
    {
        private readonly Action _dispose;

        public void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            // A null exception fails the is test, so the call still goes through and Serilog
            // records the message with no exception attached. The same check guards all six
            // exception overloads in this class.
            if (!(exception is System.Threading.ThreadAbortException))
            {
                // The template and property values are passed through unchanged, so template
                // parsing and property capture are left to Serilog.
                Serilog.Log.Debug(exception, messageTemplate, propertyValues);
            }
        }

        public void Debug(string messageTemplate, params object[] propertyValues)
        {
            // Message-only overloads have no exception to inspect, so they never filter anything.
            Serilog.Log.Debug(messageTemplate, propertyValues);
        }

        public void Error(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            if (!(exception is System.Threading.ThreadAbortException))
            {
                Serilog.Log.Error(exception, messageTemplate, propertyValues);
            }
        }

        public void Error(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Error(messageTemplate, propertyValues);
        }

        public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            if (!(exception is System.Threading.ThreadAbortException))
            {
                Serilog.Log.Fatal(exception, messageTemplate, propertyValues);
            }
        }

        public void Fatal(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Fatal(messageTemplate, propertyValues);
        }

        public void Information(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            if (!(exception is System.Threading.ThreadAbortException))
            {
                Serilog.Log.Information(exception, messageTemplate, propertyValues);
            }
        }

        public void Information(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Information(messageTemplate, propertyValues);
        }

        public void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            if (!(exception is System.Threading.ThreadAbortException))
            {
                Serilog.Log.Verbose(exception, messageTemplate, propertyValues);
            }
        }

        public void Verbose(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Verbose(messageTemplate, propertyValues);
        }

        public void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            if (!(exception is System.Threading.ThreadAbortException))
            {
                Serilog.Log.Warning(exception, messageTemplate, propertyValues);
            }
        }

        public void Warning(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Warning(messageTemplate, propertyValues);
        }

        public void Dispose()
        {
            // Dispose runs the stored callback when one is held and otherwise does nothing. It
            // does not touch Serilog.Log.Logger.
            if (_dispose != null)
            {
                _dispose();
            }
        }
    }
}
