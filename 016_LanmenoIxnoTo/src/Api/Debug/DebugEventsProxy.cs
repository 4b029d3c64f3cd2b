using System;

namespace Lanmeno.IxnoTo.API.Debug
{
    /// <summary>
    /// A class to raise events between app domains by proxy.
    /// </summary>
    public class DebugEventsProxy : MarshalByRefObject
    {
        IDebugEventsHandler handler;

        /// <summary>
        /// Initializes a new instance of the DebugEventsProxy class.
        /// </summary>
        /// <param name="handler">The class to handle debug events.</param>
        public DebugEventsProxy(IDebugEventsHandler handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Proxies a debugger started event.
        /// </summary>
        public void DebugStarted(DebugHost.DebuggerInfo debuggerInfo) => handler.DebuggerHasStarted(debuggerInfo);
        /// <summary>
        /// Proxies a debugger stopped event.
        /// </summary>
        public void DebugStopped(DebugHost.DebuggerInfo debuggerInfo) => handler.DebuggerHasStopped(debuggerInfo);
        /// <summary>
        /// Proxies a trace log event.
        /// </summary>
        /// <param name="traceLogLocation">The location.</param>
        /// <param name="text">The text.</param>
        public void TraceLog(string traceLogLocation, string text) => handler.TraceLogOccurred(traceLogLocation, text);

        /// <summary>
        /// Proxies a service log event.
        /// </summary>
        /// <param name="eventName">The event name.</param>
        /// <param name="fireTime">Time of the fire.</param>
        public void ServiceEventFired(string eventName, DateTime fireTime)
            => handler.ServiceEventFired(eventName, fireTime);

        /// <summary>
        /// Proxies a log event exception event.
        /// </summary>
        /// <param name="debuggerInfo">The debugger information.</param>
        public void LogEventException(DebugHost.DebuggerInfo debuggerInfo) =>
            handler.LogEventException(debuggerInfo);

        /// <summary>
        /// Proxies a log service paused event.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        public void LogServicePaused(string serviceName) =>
            handler.LogServicePaused(serviceName);

        /// <summary>
        /// Initializes the lifetime service for this instance.
        /// </summary>
        /// <returns>A lifetime lease</returns>
        public override object InitializeLifetimeService()
        {
            // Ensure we live forever
            var lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            // Lease times can only be changed while the lease is still in its Initial state.
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
                lease.InitialLeaseTime = TimeSpan.Zero;

            return lease;
        }
    }
}
