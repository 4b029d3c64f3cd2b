namespace Lanmeno.IxnoTo.Api.Model
{
    /// <summary>
    /// The state of a service's debug thread
    /// </summary>
    public enum ServiceDebugState
    {
        /// <summary>
        /// The service debug thread is not running. It moves to Starting and then to Started, and
        /// the debugger should be stopped only once the thread is Started.
        /// </summary>
        Stopped,
        /// <summary>
        /// The service thread is starting. The designer should not attempt to stop the debugger during this state
        /// </summary>
        Starting,
        /// <summary>
        /// The service thread has started. The designer can attempt to stop the debugger by calling stop when the service is in this state
        /// </summary>
        Started,
        /// <summary>
        /// The service has no debug thread: the debugger is not attached or the service is not
        /// active in it.
        /// </summary>
        NotStarted
    }
}
