using System.Diagnostics;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using ServiceLogType = Lanmeno.Beltaro.Interfaces.Compilation.Runtime.ServiceLogType;

namespace Lanmeno.IxnoTo.Api.Debug;

/// <summary>
/// Represents a thread currently being debugged.
/// </summary>
public sealed class ServiceThread : IServiceThreadInfo
{
    #region Private Fields

    /// <summary>
    /// Both lookups are keyed by ID. A service ID missing from serviceNameLookup makes a Start log
    /// throw KeyNotFoundException. A missing event ID falls back to the raw ID.
    /// </summary>
    private readonly IReadOnlyDictionary<string, string> serviceNameLookup;
    private readonly IReadOnlyDictionary<string, string> eventNameLookup;

    #endregion

    #region Internal Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceThread" /> class.
    /// </summary>
    /// <param name="serviceId">The service ID.</param>
    /// <param name="serviceNameLookup">The service name lookup.</param>
    /// <param name="eventNameLookup">The event name lookup.</param>
    internal ServiceThread(string serviceId, IReadOnlyDictionary<string, string> serviceNameLookup, IReadOnlyDictionary<string, string> eventNameLookup)
    {
        // ServiceName stays null until the first Start log arrives. IsStopped starts true, so a
        // new thread never counts as running.
        ServiceId = serviceId;
        this.serviceNameLookup = serviceNameLookup;
        this.eventNameLookup = eventNameLookup;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the service ID.
    /// </summary>
    public string ServiceId { get; }

    /// <summary>
    /// Gets the service name.
    /// </summary>
    public string ServiceName { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the service has started.
    /// </summary>
    /// <value>
    ///   <c>true</c> if service has started; otherwise, <c>false</c>.
    /// </value>
    public bool HasStarted { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the service is stopped.
    /// </summary>
    public bool IsStopped { get; private set; } = true;

    /// <summary>
    /// Gets a value indicating whether the service is running.
    /// </summary>
    public bool IsRunning => !IsStopped && !IsPaused;

    /// <summary>
    /// Gets a value indicating whether the service is stopping.
    /// </summary>
    public bool IsStopping { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the service is paused.
    /// </summary>
    public bool IsPaused { get; private set; }

    #endregion

    #region Service Debug Events

    /// <summary>
    /// Occurs when a service is starting.
    /// </summary>
    public event EventHandler Starting;

    /// <summary>
    /// Occurs when a service is started.
    /// </summary>
    public event EventHandler Started;

    /// <summary>
    /// Occurs when a service is stopping.
    /// </summary>
    public event EventHandler Stopping;

    /// <summary>
    /// Occurs when a service is stopped.
    /// </summary>
    public event EventHandler Stopped;

    /// <summary>
    /// Event arguments for the <see cref="ServiceThread.ServiceException" /> event.
    /// </summary>
    public sealed class ServiceExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the service exception.
        /// </summary>
        public required Exception Exception { get; init; }
    }

    /// <summary>
    /// Occurs when service has encountered an exception.
    /// </summary>
    public event EventHandler<ServiceExceptionEventArgs> ServiceException;

    /// <summary>
    /// Occurs when a pause has been requested.
    /// </summary>
    public event EventHandler PauseRequested;

    /// <summary>
    /// Event arguments for the <see cref="ServiceThread.EventFired" /> event.
    /// </summary>
    public sealed class EventFiredEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventFiredEventArgs"/> class.
        /// </summary>
        /// <param name="eventName">The name of the event that was fired.</param>
        public EventFiredEventArgs(string eventName)
        {
            // DateTime.Now is read when the args are built, so the time is the local time at which
            // the handler raised the event.
            EventName = eventName;
            EventFireTime = DateTime.Now;
        }

        /// <summary>
        /// Gets the name of the fired event.
        /// </summary>
        public string EventName { get; }

        /// <summary>
        /// Gets the local time that the event was fired.
        /// </summary>
        public DateTime EventFireTime { get; }
    }

    /// <summary>
    /// Occurs when an event has been fired.
    /// </summary>
    public event EventHandler<EventFiredEventArgs> EventFired;

    /// <summary>
    /// Event arguments for the <see cref="ServiceThread.EventRejected" /> event.
    /// </summary>
    public sealed class EventRejectedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventRejectedEventArgs"/> class.
        /// </summary>
        /// <param name="eventName">The name of the event that was rejected.</param>
        public EventRejectedEventArgs(string eventName)
        {
            EventName = eventName;
            EventRejectedTime = DateTime.Now;
        }

        /// <summary>
        /// Gets the name of the rejected event.
        /// </summary>
        public string EventName { get; }

        /// <summary>
        /// Gets the local time that the event was rejected.
        /// </summary>
        public DateTime EventRejectedTime { get; }
    }

    /// <summary>
    /// Occurs when an event has been rejected.
    /// </summary>
    public event EventHandler<EventRejectedEventArgs> EventRejected;

    /// <summary>
    /// Occurs when a trace log message has been logged.
    /// </summary>
    public event EventHandler<TraceLogEventArgs> TraceLog;

    /// <summary>
    /// Event arguments for the <see cref="ServiceThread.TraceLog" /> event.
    /// </summary>
    public sealed class TraceLogEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the ID of the component that logged the message.
        /// </summary>
        public required string ServiceId { get; init; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        public required string Message { get; init; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Pauses the debugging of this service thread.
    /// </summary>
    public void Pause()
    {
        // IsRunning needs a thread that is started and not paused. Pausing before Started, after a
        // stop, or twice in a row fails the assertion.
        Trace.Assert(IsRunning, "Cannot pause, the debugger is not running.");
        // The flag is set before the event is raised, so PauseRequested handlers already see
        // IsRunning as false.
        IsPaused = true;
        PauseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Resumes the debugging of this service thread.
    /// </summary>
    public void Resume() => IsPaused = false;

    #endregion

    /// <summary>
    /// Accepts the service context.
    /// </summary>
    /// <param name="serviceContext">The service context.</param>
    internal void AcceptServiceContext(IServiceContext serviceContext)
    {
        // Call this once per context. A second call subscribes again and every log and trace event
        // is raised twice. The lambda below cannot be unsubscribed.
        serviceContext.ServiceLogOccurred += ServiceContext_ServiceLogOccurred;
        // The ServiceId in these args is the logging component's ID, not this thread's ServiceId.
        serviceContext.ServiceLogMessage += (_, e) => TraceLog?.Invoke(this, new TraceLogEventArgs { ServiceId = e.ComponentId, Message = e.Message });
    }

    #region Private methods

    /// <summary>
    /// Maps runtime log entries onto the state flags. Each flag is set before its event is raised,
    /// so handlers see the new state. Log types not listed here are ignored.
    /// </summary>
    private void ServiceContext_ServiceLogOccurred(object sender, ServiceLogOccurredEventArgs e)
    {
        switch (e.LogType)
        {
            case ServiceLogType.ServiceStart:
                // Start does not clear IsStopped. The thread only counts as running once Started
                // arrives.
                this.HasStarted = false;
                this.ServiceName = serviceNameLookup[e.Id];
                this.Starting?.Invoke(this, EventArgs.Empty);
                break;
            case ServiceLogType.ServiceStarted:
                this.HasStarted = true;
                this.IsStopped = false;
                this.Started?.Invoke(this, EventArgs.Empty);
                break;
            // Stopping leaves IsStopped false, so IsRunning stays true until Stopped or Exception
            // arrives.
            case ServiceLogType.ServiceStop:
                this.IsStopping = true;
                this.Stopping?.Invoke(this, EventArgs.Empty);
                break;
            case ServiceLogType.ServiceStopped:
                this.IsStopping = false;
                this.IsStopped = true;
                this.Stopped?.Invoke(this, EventArgs.Empty);
                break;
            // An exception is terminal and leaves the same state as Stopped, but only
            // ServiceException is raised, not Stopped. First() throws InvalidOperationException if
            // Data holds no Exception.
            case ServiceLogType.ServiceException:
                this.IsStopping = false;
                this.IsStopped = true;
                this.ServiceException?.Invoke(this, new ServiceExceptionEventArgs
                {
                    Exception = e.Data.OfType<Exception>().First(),
                });
                break;
            // Names fall back to the raw event ID, so an unknown event is still reported.
            case ServiceLogType.EventFired:
                this.EventFired?.Invoke(this, new EventFiredEventArgs(this.eventNameLookup.TryGetValue(e.Id, out var name) ? name : e.Id));
                break;
            case ServiceLogType.EventRejected:
                // All switch sections share one scope, so this out variable needs a name distinct
                // from the one above.
                this.EventRejected?.Invoke(this, new EventRejectedEventArgs(this.eventNameLookup.TryGetValue(e.Id, out var name2) ? name2 : e.Id));
                break;
        }
    }

    #endregion
}
