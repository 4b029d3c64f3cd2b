/*
 * Writes an exception to a logger as two entries: first the messages of the exception and of each
 * inner exception, one per line, then the outer exception's stack trace.
 */
using System;
using System.Text;
using Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Log;

namespace Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Helpers
{
    internal static class LogHelpers
    {
        public static void LogExceptionDetails(ILogger logger, Exception exception)
        {
            var stringBuilder = new StringBuilder();
            GetExceptionText(exception, stringBuilder);
            logger.Log($"Exception message: {stringBuilder}");
            logger.Log($"Exception stack trace: {exception.StackTrace}");
        }

        private static void GetExceptionText(Exception exception, StringBuilder message)
        {
            if (exception == null)
                return;

            message.AppendLine(exception.Message);
            // The recursion follows the inner chain until it reaches null, so an outer exception
            // with one inner exception gives two lines.
            GetExceptionText(exception.InnerException, message);
        }
    }
} 
