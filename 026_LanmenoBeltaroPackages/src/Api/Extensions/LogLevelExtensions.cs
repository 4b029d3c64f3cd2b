/*
 * Maps NuGet log levels onto System.Diagnostics trace levels, folding Debug and Verbose into
 * Verbose and Information and Minimal into Info; any other value throws NotImplementedException.
 */
using System.Diagnostics;
using NuGet.Common;

namespace Lanmeno.Beltaro.Packages.Api.Extensions;

internal static class LogLevelExtensions
{
    public static TraceLevel ToTraceLevel(this LogLevel level) =>
        level switch
        {
            LogLevel.Debug or
            LogLevel.Verbose => TraceLevel.Verbose,
            LogLevel.Information or
            LogLevel.Minimal => TraceLevel.Info,
            LogLevel.Warning => TraceLevel.Warning,
            LogLevel.Error => TraceLevel.Error,
            _ => throw new NotImplementedException($"Unknown log level [{level}] specified."),
        };
}
