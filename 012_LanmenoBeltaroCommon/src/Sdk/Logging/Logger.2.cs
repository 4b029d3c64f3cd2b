namespace Lanmeno.Beltaro.Common.SDK.Logging
{
    using NLog;
    using System;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Provides logging functionality.
    /// Exposed via <see cref="ProviderContext.Logger"/>.
    /// </summary>
    public class Logger
    {
        private ILogger logger;

        /// <summary>
        /// Initialises a new instance of <see cref="Logger"/>.
        /// </summary>
        /// <param name="logger">An NLog <see cref="NLog.ILogger"/> instance.</param>
        internal Logger(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Gets the name of the logger.
        /// </summary>
        public string Name
        {
            get { return this.logger.Name; }
        }

        /// <summary>
        /// Checks if the logger should log at a particular log level.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return this.logger.IsEnabled(LogManager.ToNLogLogLevel(logLevel));
        }

        /// <summary>
        /// Logs a message at a particular log level.
        /// </summary>
        public void Log(LogLevel logLevel, string message, params object[] args)
        {
            this.logger.Log(
                LogManager.ToNLogLogLevel(logLevel),
                message,
                args.Select(a => a is string ? a : new LogArgWrapper(a)).ToArray());
        }

        /// <summary>
        /// Logs a message at a particular trace level.
        /// </summary>
        public void Log(TraceLevel traceLevel, string message, params object[] args)
        {
            // Trace levels are mapped onto this library's LogLevel first, so both overloads end up
            // in the same NLog call.
            this.Log(TraceLevelToLogLevel(traceLevel), message, args);
        }

        /// <summary>
        /// Logs an exception at <see cref="LogLevel.Error"/>.
        /// </summary>
        public void Log(Exception exception)
        {
            // The message is the full exception text, stack trace included, logged with no format
            // arguments.
            this.Log(LogLevel.Error, exception.ToString());
        }

        /// <summary>
        /// Converts a <see cref="TraceLevel"/> to a <see cref="LogLevel"/>.
        /// </summary>
        private static LogLevel TraceLevelToLogLevel(TraceLevel traceLevel)
        {
            switch (traceLevel)
            {
                case TraceLevel.Off: return LogLevel.Off;
                case TraceLevel.Error: return LogLevel.Error;
                case TraceLevel.Warning: return LogLevel.Warning;
                case TraceLevel.Info: return LogLevel.Information;
                case TraceLevel.Verbose: return LogLevel.Trace;
                // Any value outside the five defined members, such as one made by a cast from an
                // integer, throws rather than logging at a guessed level.
                default: throw new Exception("Unknown TraceLevel " + traceLevel + ".");
            }
        }

        /// <summary>
        /// Used to wrap log arguments to ensure that they are written using <see cref="LogExtensions.DisplayValue"/>.
        /// </summary>
        private class LogArgWrapper
        {
            private object value;

            /// <summary>
            /// Initialises a new instance of <see cref="LogArgWrapper"/>.
            /// </summary>
            /// <param name="value">The value or object to wrap.</param>
            public LogArgWrapper(object value)
            {
                this.value = value;
            }

            /// <summary>
            /// Override ToString to return <see cref="value"/> displayed using <see cref="LogExtensions.DisplayValue"/>.
            /// </summary>
            public override string ToString()
            {
                // A null wrapped value reaches this call as a null receiver, so the outcome
                // depends on how DisplayValue handles null.
                return this.value.DisplayValue();
            }
        }
    }
}
