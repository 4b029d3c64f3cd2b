/*
 * Walks chains of inner exceptions: one method joins their messages line by line, and the others
 * find the innermost exception and its stack trace.
 */
using System;

namespace Lanmeno.Beltaro.Common.Sdk.Helpers
{
    public static class ExceptionHelpers
    {
        public static string ExtractAllExceptionText(this Exception exception)
        {
            var messageText = String.Empty;

            // The walk stops at the end of the chain or at the first message already in the text;
            // for example, outer "A" with inner "A" gives just "A".
            while (exception != null && !messageText.Contains(exception.Message))
            {
                messageText += string.IsNullOrEmpty(messageText) ? String.Empty : Environment.NewLine;
                messageText += exception.Message;
                exception = exception.InnerException;
            }

            return messageText;
        }

        public static Exception GetInnerOrDefault(this Exception exception)
        {
            // Recurses down the chain and returns the exception itself when it has no inner one.
            return exception.InnerException == null ? exception : exception.InnerException.GetInnerOrDefault();
        }

        public static string GetInnerStackTrace(this Exception exception)
        {
            return exception.GetInnerOrDefault().StackTrace;
        }
    }
}
