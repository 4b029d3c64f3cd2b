/*
 * Builds a readable message from an exception chain, one message per line with the outermost
 * first, cutting a repeated multiple-failures summary out of each message.
 */
using System;
using System.Linq;

namespace Lanmeno.Beltaro.TestRunner.Api.ErrorHandling
{
    internal static class ExceptionExtension
    {
        /// <summary>
        /// Recurses through InnerException, so a chain of three exceptions yields three lines
        /// joined by Environment.NewLine, with no trailing newline.
        /// </summary>
        public static string RecursiveMessage(this Exception exception)
        {
            var cleanMessage = CleanMessage(exception.Message);
            var exceptionMessage = cleanMessage;
            if (exception.InnerException == null)
            {
                return exceptionMessage;
            }
            var innerExceptionMessage = exception.InnerException.RecursiveMessage();
            return exceptionMessage + Environment.NewLine + innerExceptionMessage;
        }

        private static string CleanMessage(string message)
        {
            var containMultipleFailuresOrWarnings = message.Contains("Multiple failures or warnings in test");
            var startWithMultipleFailuresOrWarnings = message.StartsWith("Multiple failures or warnings in test");
            // The message is cut only when the marker appears after the start; a message that
            // begins with it is kept whole, because cutting at index 0 would leave an empty
            // string.
            var shouldRemoveMultipleFailuresOrWarningsPart = containMultipleFailuresOrWarnings && !startWithMultipleFailuresOrWarnings;
            if (!shouldRemoveMultipleFailuresOrWarningsPart)
            {
                return message;
            }
            var multipleFailuresOrWarningsIndex = message.IndexOf("Multiple failures or warnings in test");
            // Keeps only the text before the marker, so "Expected 1 Multiple failures or warnings
            // in test X" becomes "Expected 1 ".
            return message.Substring(0, multipleFailuresOrWarningsIndex);
        }
    }
}
