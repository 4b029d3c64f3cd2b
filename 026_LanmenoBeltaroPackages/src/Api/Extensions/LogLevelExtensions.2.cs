/*
 * Maps NuGet log levels onto System.Diagnostics trace levels for the logger callback, folding
 * Debug and Verbose into Verbose, and Information and Minimal into Info.
 */
using NuGet.Common;
using System;
using System.Diagnostics;

namespace Lanmeno.Beltaro.Packages.API.Extensions
{
    internal static class LogLevelExtensions
    {
        public static TraceLevel ToTraceLevel(this LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                case LogLevel.Verbose:
                    return TraceLevel.Verbose;
                case LogLevel.Information:
                case LogLevel.Minimal:
                    return TraceLevel.Info;
                case LogLevel.Warning:
                    return TraceLevel.Warning;
                case LogLevel.Error:
                    return TraceLevel.Error;
                // Any other value, such as an undefined integer cast to LogLevel, throws, so a
                // logging call made with it fails.
                default:
                    throw new NotImplementedException($"Unknown log level [{level}] specified.");
            }
        }
    }
}
