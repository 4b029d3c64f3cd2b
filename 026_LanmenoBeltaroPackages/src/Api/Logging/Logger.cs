/*
 * Adapts NuGet's ILogger to a single callback that takes the message text and a
 * System.Diagnostics.TraceLevel, so NuGet operations report through the caller's own logging.
 * Create is the only way to build one, and it returns NuGet's NullLogger when no callback is
 * given, so a Logger always holds a non-null callback. The ILogMessage overloads prefix the NuGet
 * code before forwarding.
 */
using Lanmeno.Beltaro.Packages.Api.Extensions;
using NuGet.Common;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Lanmeno.Beltaro.Packages.Api.Logging
{
    /// <summary>
    /// Represents a logger for NuGet operations.
    /// </summary>
    internal class Logger : ILogger
    {
        private readonly Action<string, TraceLevel> loggerCallback;

        private Logger(Action<string, TraceLevel> loggerCallback)
        {
            this.loggerCallback = loggerCallback;
        }

        /// <summary>
        /// Creates an instance of <see cref="ILogger"/>.
        /// </summary>
        /// <param name="loggerCallback">Callback to pass information to BeltaroRuntime.</param>
        /// <returns>An instance of <see cref="ILogger"/>.</returns>
        public static ILogger Create(Action<string, TraceLevel> loggerCallback)
        {
            return loggerCallback != null ? new Logger(loggerCallback) : NullLogger.Instance;
        }

        public void Log(ILogMessage message)
        {
            loggerCallback.Invoke(ConstructLogMessage(message), message.Level.ToTraceLevel());
        }

        public void Log(LogLevel level, string data)
        {
            loggerCallback.Invoke(data, level.ToTraceLevel());
        }

        public Task LogAsync(ILogMessage message)
        {
            // Task.Run queues the callback on the thread pool, so it may run on another thread
            // alongside other log calls. An exception from the callback surfaces through the
            // returned task, not at the call site.
            return Task.Run(() => loggerCallback.Invoke(ConstructLogMessage(message), message.Level.ToTraceLevel()));
        }

        public Task LogAsync(LogLevel level, string data)
        {
            return Task.Run(() => loggerCallback.Invoke(data, level.ToTraceLevel()));
        }

        /// <summary>
        /// Debug and verbose output both map to Verbose.
        /// </summary>
        public void LogDebug(string data)
        {
            loggerCallback.Invoke(data, TraceLevel.Verbose);
        }

        public void LogError(string data)
        {
            loggerCallback.Invoke(data, TraceLevel.Error);
        }

        public void LogInformation(string data)
        {
            loggerCallback.Invoke(data, TraceLevel.Info);
        }

        /// <summary>
        /// Summary and minimal output both map to Info, so the callback cannot tell them apart from
        /// LogInformation.
        /// </summary>
        public void LogInformationSummary(string data)
        {
            loggerCallback.Invoke(data, TraceLevel.Info);
        }

        public void LogMinimal(string data)
        {
            loggerCallback.Invoke(data, TraceLevel.Info);
        }

        public void LogVerbose(string data)
        {
            loggerCallback.Invoke(data, TraceLevel.Verbose);
        }

        public void LogWarning(string data)
        {
            loggerCallback.Invoke(data, TraceLevel.Warning);
        }

        private static string ConstructLogMessage(ILogMessage message)
        {
            // Append NuGet code if set
            if (message.Code != NuGetLogCode.Undefined)
            {
                // With a defined code the text reads like "NU1101: Unable to find package". Trim
                // applies to the whole string, so leading spaces in the message stay after the
                // colon and only trailing ones go.
                return $"{message.Code}: {message.Message}".Trim();
            }

            // Return standard message
            return message.Message.Trim();
        }
    }
}
