using System;

namespace Lanmeno.Wpf.PropertyGrid
{
    /// <summary>
    /// Carries the exception thrown while the grid wrote a property value.
    /// </summary>
    public class ValueExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExceptionEventArgs"/> class.
        /// </summary>
        public ValueExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>
        /// The exception thrown by the write.
        /// </summary>
        public Exception Exception { get; }
    }
}
