using System;
using System.Diagnostics;
using System.Linq;

namespace Lanmeno.Beltaro.Common.Sdk.Logging
{
    /// <summary>
    /// Defines a logger.
    /// </summary>
    public class Logger
    {
        private readonly NLog.ILogger logger;

        internal Logger(NLog.ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Gets the logger name.
        /// </summary>
        public string Name => logger.Name;

        /// <summary>
        /// Determines if a log level is enabled for this logger.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return logger.IsEnabled(LogManager.ToNLogLogLevel(logLevel));
        }

        /// <summary>
        /// Logs a message with the specified log level.
        /// </summary>
        public void Log(LogLevel logLevel, string message, params object[] args)
        {
            // Non-string arguments are wrapped so DisplayValue runs only if NLog actually renders
            // the message; strings pass through unquoted.
            logger.Log(LogManager.ToNLogLogLevel(logLevel), message, args.Select(a => (a is string) ? a : new LogArgWrapper(a)).ToArray());
        }

        /// <summary>
        /// Logs a message with the specified trace level.
        /// </summary>
        public void Log(TraceLevel traceLevel, string message, params object[] args)
        {
            Log(TraceLevelToLogLevel(traceLevel), message, args);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        public void Log(Exception exception)
        {
            // The full exception text, including the stack trace, is logged at Error level.
            Log(LogLevel.Error, exception.ToString());
        }

        private static LogLevel TraceLevelToLogLevel(TraceLevel traceLevel)
        {
            // Verbose maps to Trace; any value outside the defined TraceLevel members throws
            // instead of being dropped.
            return traceLevel switch
            {
                TraceLevel.Off => LogLevel.Off,
                TraceLevel.Error => LogLevel.Error,
                TraceLevel.Warning => LogLevel.Warning,
                TraceLevel.Info => LogLevel.Information,
                TraceLevel.Verbose => LogLevel.Trace,
                _ => throw new Exception($"Unknown TraceLevel {traceLevel}.")
            };
        }

        // Use a wrapper class to delay the conversion of a parameter until it is actually needed by the NLog event.
        private class LogArgWrapper
        {
            private readonly object value;

            public LogArgWrapper(object value)
            {
                this.value = value;
            }

            public override string ToString()
            {
                return value.DisplayValue();
            }
        }
    }
}
