/*
 * Forwards every level-specific call, with or without an exception, straight to the static
 * Serilog.Log facade. Output therefore depends entirely on the logger CreateLogger last assigned
 * to Serilog.Log.Logger. LoggerConfiguration uses this class when no other ISerilogLogger is
 * supplied. Unlike CustomSerilogLogger it filters nothing, so ThreadAbortException events are
 * logged like any other. Instances hold no logging state, so any number of them write to the same
 * global logger.
 */
using System;

namespace CTI.Utilities.Log
{
    public class SerilogLogger : ILogger, IDisposable, ISerilogLogger
    {
        private readonly Action _dispose;

        public void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            // Exception and template arguments pass through unchanged. A null exception simply
            // logs the message with no exception attached.
            Serilog.Log.Debug(exception, messageTemplate, propertyValues);
        }

        public void Debug(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Debug(messageTemplate, propertyValues);
        }

        public void Error(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Error(exception, messageTemplate, propertyValues);
        }

        public void Error(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Error(messageTemplate, propertyValues);
        }

        public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Fatal(exception, messageTemplate, propertyValues);
        }

        public void Fatal(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Fatal(messageTemplate, propertyValues);
        }

        public void Information(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Information(exception, messageTemplate, propertyValues);
        }

        public void Information(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Information(messageTemplate, propertyValues);
        }

        public void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Verbose(exception, messageTemplate, propertyValues);
        }

        public void Verbose(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Verbose(messageTemplate, propertyValues);
        }

        public void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Warning(exception, messageTemplate, propertyValues);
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
