using System;
using System.Reflection;

namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// An exception that is thrown by a Beltaro process
    /// </summary>
    public class BeltaroException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BeltaroException"/> class
        /// </summary>
        /// <param name="innerException">The inner exception</param>
        /// <param name="processName">The name of the Beltaro process</param>
        /// <param name="functionName">The name of the source function - should be in the form: Type.Name</param>
        public BeltaroException(Exception innerException, string processName, string functionName)
            : base(string.Format("{0}.{1}: {2}", processName, functionName, innerException.Message), innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BeltaroException"/> class
        /// </summary>
        /// <param name="message">A message that describes the error</param>
        /// <param name="processName">The name of the Beltaro process</param>
        /// <param name="functionName">The name of the source function - should be in the form: Type.Name</param>
        public BeltaroException(string message, string processName, string functionName)
            : base(string.Format("{0}.{1}: {2}", processName, functionName, message))
        {
        }

        /// <summary>
        /// If the exception is not already a BeltaroException type, it will wrap it in one.
        /// Otherwise it will return the existing exception unchanged.
        /// </summary>
        /// <param name="exception">The exception to be wrapped</param>
        /// <param name="processName">The name of the Beltaro process</param>
        /// <param name="functionName">The name of the source function - should be in the form: Type.Name</param>
        /// <returns>The exception unchanged if it is a BeltaroException or a TargetInvocationException; otherwise a new BeltaroException</returns>
        public static Exception WrapException(Exception exception, string processName, string functionName)
        {
            // An existing BeltaroException already carries its process and function prefix; returning
            // it unchanged keeps a rethrow from prefixing the message a second time.
            if (exception is BeltaroException)
                return exception;
            // A TargetInvocationException is passed through as it is rather than wrapped, so its
            // inner exception from the invoked member stays reachable directly and no process
            // prefix is added around the reflection wrapper.
            if (exception is TargetInvocationException)
                return exception;
            // Any other exception is wrapped, giving a message such as "Orders.Mapper.Run: Value
            // cannot be null." with the original kept as the inner exception.
            return new BeltaroException(exception, processName, functionName);
        }
    }
}
