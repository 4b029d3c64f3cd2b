using System;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Provides access to information about the running process. This is an abstract data source that depends on the actual implementation class.
    /// </summary>
    public interface IProcessContext : IRunContext
    {
        /// <summary>
        /// This event is fired whenever an event needs to be logged about the process.
        /// </summary>
        event ProcessLogEvent LogEvent;

        /// <summary>
        /// Tells the process context to log the given item.
        /// </summary>
        void Log(ProcessLogType logType, string id, string fullName, Func<object> getData = null);

        /// <summary>
        /// Returns the context for the specified function. Most functions do not need a context, so this may return null.
        /// </summary>
        IFunctionContext GetFunctionContext(string functionId);
    }
}
