/*
 * Adapts NuGet's logger interface to a single callback that takes a message and a trace level, so
 * NuGet operations report through whatever callback the host supplies. Methods that receive a
 * LogLevel convert it through ToTraceLevel, while the fixed-level methods pick the trace level
 * directly. With a null callback every message is dropped.
 */
using NuGet.Common;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Packages.API.Extensions;

namespace Lanmeno.Beltaro.Packages.API.Logging
{
    internal class Logger : NuGet.Common.ILogger
    {
        private readonly Action<string, TraceLevel> loggerCallback;

        public Logger(Action<string, TraceLevel> loggerCallback)
        {
            this.loggerCallback = loggerCallback;
        }

        public void Log(ILogMessage message)
        {
            loggerCallback?.Invoke(ConstructLogMessage(message), message.Level.ToTraceLevel());
        }

        public void Log(LogLevel level, string data)
        {
            loggerCallback?.Invoke(data, level.ToTraceLevel());
        }

        public Task LogAsync(ILogMessage message)
        {
            // The callback and the level conversion run on a thread-pool task, so the callback may
            // run on another thread, and an unknown level faults the returned task instead of
            // throwing here.
            return Task.Run(() => loggerCallback?.Invoke(ConstructLogMessage(message), message.Level.ToTraceLevel()));
        }

        public Task LogAsync(LogLevel level, string data)
        {
            return Task.Run(() => loggerCallback?.Invoke(data, level.ToTraceLevel()));
        }

        public void LogDebug(string data)
        {
            loggerCallback?.Invoke(data, TraceLevel.Verbose);
        }

        public void LogError(string data)
        {
            loggerCallback?.Invoke(data, TraceLevel.Error);
        }

        public void LogInformation(string data)
        {
            loggerCallback?.Invoke(data, TraceLevel.Info);
        }

        public void LogInformationSummary(string data)
        {
            // Summary and minimal messages are reported at the same Info level as plain
            // information.
            loggerCallback?.Invoke(data, TraceLevel.Info);
        }

        public void LogMinimal(string data)
        {
            loggerCallback?.Invoke(data, TraceLevel.Info);
        }

        public void LogVerbose(string data)
        {
            loggerCallback?.Invoke(data, TraceLevel.Verbose);
        }

        public void LogWarning(string data)
        {
            loggerCallback?.Invoke(data, TraceLevel.Warning);
        }

        private static string ConstructLogMessage(ILogMessage message)
        {
            // A defined code is prefixed: code NU1101 with message "Package not found" becomes
            // "NU1101: Package not found". Otherwise the trimmed message, possibly null, is passed
            // on.
            if (message.Code != NuGetLogCode.Undefined)
            {
                return $"{message.Code}: {message.Message}".Trim();
            }

            return message.Message?.Trim();
        }
    }
}
