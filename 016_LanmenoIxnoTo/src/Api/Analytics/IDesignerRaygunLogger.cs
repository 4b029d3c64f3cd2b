using System;

namespace Lanmeno.IxnoTo.Api.Analytics
{
    /// <summary>
    /// Sends errors to Raygun
    /// </summary>
    public interface IDesignerRaygunLogger
    {
        /// <summary>
        /// Sends an error to Raygun
        /// </summary>
        /// <param name="exception">The exception that has occurred</param>
        void Send(Exception exception);
    }
}
