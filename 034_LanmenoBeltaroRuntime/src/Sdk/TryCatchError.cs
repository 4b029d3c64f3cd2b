/*
 * Turns a wrapped exception into readable text. ErrorMessage walks the exception chain recursively
 * and joins one message per line, while ToString returns the exception's full text.
 */
namespace Lanmeno.Beltaro.Runtime.SDK
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public class TryCatchError
    {
        private readonly Exception exception;

        public TryCatchError(Exception exception)
        {
            // A null exception is rejected here, so ErrorMessage and ToString can use the field
            // without checks.
            this.exception = exception ?? throw new ArgumentNullException("exception");
        }

        public string ErrorMessage {

            get {
                var exceptions = new List<string>();
                ExtractExceptionText(exception, exceptions);
                return String.Join(Environment.NewLine, exceptions.ToArray());
            }

        }

        public override string ToString()
        {
            return exception.ToString();
        }

        private static void ExtractExceptionText(Exception exception, List<string> exceptions)
        {

            if (exception is TargetInvocationException)
            {
                // The inner exception's message stands in for the wrapper's own, so the recursion
                // jumps to the inner's inner to avoid repeating it.
                exceptions.Add(exception?.InnerException?.Message ?? exception.Message);
                ExtractExceptionText(exception?.InnerException?.InnerException, exceptions);
                return;
            }

            var aggregateException = exception as AggregateException;
            if (aggregateException != null)
            {
                // An aggregate adds only its inner messages, not its own. For example, inners "a"
                // and "b" give "a", newline, "b".
                foreach (var inner in aggregateException.InnerExceptions)
                {
                    ExtractExceptionText(inner, exceptions);
                }
            }
            else if (exception != null)
            {
                exceptions.Add(exception.Message);
                // A null inner exception ends the recursion.
                ExtractExceptionText(exception.InnerException, exceptions);
            }
        }
    }
}
