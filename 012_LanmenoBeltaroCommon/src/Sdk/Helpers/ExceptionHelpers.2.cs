namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    using System;

    /// <summary>
    /// Helpers for working with exceptions.
    /// </summary>
    public static class ExceptionHelpers
    {
        /// <summary>
        /// Extracts all of the text of the exception, including inner exceptions and trace.
        /// </summary>
        /// <param name="exception">The exception to extract relevant information from</param>             
        /// <returns>A string consisting of the relevant exception information</returns>
        public static string ExtractAllExceptionText(this Exception exception)
        {
            string consolidatedExceptionString = string.Empty;

            // Stops at a message already contained in the text, so a repeated inner message is
            // written only once. Only messages are collected, not stack traces.
            while ((exception != null) && (!consolidatedExceptionString.Contains(exception.Message)))
            {
                var separator = string.IsNullOrEmpty(consolidatedExceptionString) ? string.Empty : Environment.NewLine;
                consolidatedExceptionString += separator + exception.Message;
                exception = exception.InnerException;
            }

            return consolidatedExceptionString;
        }

        /// <summary>
        /// Returns the inner exception, or the exception itself if no InnerException is present
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static Exception GetInnerOrDefault(this Exception exception)
        {
            if (exception.InnerException != null)
                return exception.InnerException.GetInnerOrDefault();
            else
                return exception;
        }

        /// <summary>
        /// Returns the stacktrace for outermost inner exception, or the exceptions own stacktrace if no inner exceptions
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static string GetInnerStackTrace(this Exception exception)
        {
            // This is the innermost exception's trace; it can be null if that exception was never
            // thrown.
            return GetInnerOrDefault(exception).StackTrace;
        }
    }
}
