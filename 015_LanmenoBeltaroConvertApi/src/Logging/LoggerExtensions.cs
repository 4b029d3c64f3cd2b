/*
 * Shorthands over ILogger.Log that fix the TraceLevel: error, warning or verbose.
 */
using System.Diagnostics;

namespace Lanmeno.Beltaro.Convert.Api.Logging
{
    public static class LoggerExtensions
    {
        public static void LogError(this ILogger logger, string message) => logger.Log(message, TraceLevel.Error);

        /// <summary>
        /// ToString logs the exception's type, message, stack trace and any inner exceptions, not
        /// just the message.
        /// </summary>
        public static void LogError(this ILogger logger, Exception exception) => logger.Log(exception.ToString(), TraceLevel.Error);

        public static void LogWarning(this ILogger logger, string message) => logger.Log(message, TraceLevel.Warning);

        public static void LogVerbose(this ILogger logger, string message) => logger.Log(message, TraceLevel.Verbose);
    }
}
