/*
 * Captures an exception as a plain record. The constructor takes the exception returned by
 * ExceptionHelpers.GetInnerOrDefault, copies its type name, message and stack trace, and assigns a
 * newly generated GUID string as the id.
 */
using System;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Common.Sdk.Helpers;

namespace Lanmeno.Beltaro.Common.SDK.Metrics
{
    public class Error
    {
        public Error() { }

        public Error(Exception exc)
        {
            ErrorId = Guid.NewGuid().ToString();
            
            var exception = ExceptionHelpers.GetInnerOrDefault(exc);
            ExceptionClass = exception.GetType().Name;
            Message = exception.Message;
            StackTrace = exception.StackTrace;
        }

        public string ErrorId { get; set; }
        public string ExceptionClass { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }
}
