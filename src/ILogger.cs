/*
 * Declares the logging calls callers use, one pair per level from Verbose up to Fatal. In each
 * pair, one overload also takes an exception, which the file sink writes as type and message on
 * the line after the entry. Both overloads fill the {Name} holes of the message template from
 * propertyValues in order, so "Sale {Id} saved" with 7 renders as "Sale 7 saved".
 */
using System;

namespace CTI.Utilities.Log
{
    /// <summary>
    /// The logger that LoggerConfiguration.CreateLogger returns.
    /// </summary>
    public interface ILogger
    {
        void Verbose(Exception exception, string messageTemplate, params object[] propertyValues);

        void Verbose(string messageTemplate, params object[] propertyValues);

        void Debug(Exception exception, string messageTemplate, params object[] propertyValues);

        void Debug(string messageTemplate, params object[] propertyValues);

        void Information(Exception exception, string messageTemplate, params object[] propertyValues);

        void Information(string messageTemplate, params object[] propertyValues);

        void Warning(Exception exception, string messageTemplate, params object[] propertyValues);

        void Warning(string messageTemplate, params object[] propertyValues);

        void Error(Exception exception, string messageTemplate, params object[] propertyValues);

        void Error(string messageTemplate, params object[] propertyValues);

        void Fatal(Exception exception, string messageTemplate, params object[] propertyValues);

        void Fatal(string messageTemplate, params object[] propertyValues);
    }
}
