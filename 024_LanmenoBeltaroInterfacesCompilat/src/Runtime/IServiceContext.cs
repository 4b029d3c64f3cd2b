using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

/// <summary>
/// Defines the interface for a service context, which provides access to the service plugin context and process context factory.
/// </summary>
public interface IServiceContext
{
    /// <summary>
    /// Gets the service plugin context.
    /// </summary>
    Plugin.Runtime.IServiceContext PluginContext { get; }

    /// <summary>
    /// Gets the factory class that can be used to obtain a <see cref="IProcessContext"/> instance.
    /// </summary>
    IProcessContextFactory ProcessContextFactory { get; }

    // Maps between the delegate and event handler forms of a subscription so that
    // the matching handler can be found again to unregister it.
    private static readonly Dictionary<(IServiceContext, ServiceLogEvent), EventHandler<ServiceLogOccurredEventArgs>>
        serviceLogDelegateToEventHandlerLookup = [];
    /// <summary>
    /// Keyed per service context and handler; the lookups are static and shared by all contexts,
    /// and entries live until the matching remove.
    /// </summary>
    private static readonly Dictionary<(IServiceContext, EventHandler<ServiceLogOccurredEventArgs>), ServiceLogEvent>
        eventHandlerToServiceLogDelegateLookup = [];

    /// <summary>
    /// Occurs when a log message is added to the current running process.
    /// </summary>
    event ServiceLogEvent LogEvent
    {
        // Default bridge: an implementer that provides only ServiceLogOccurred gets LogEvent by
        // wrapping each delegate.
        add
        {
            EventHandler<ServiceLogOccurredEventArgs> eventHandler =
                (_, e) => value(e.LogType, e.Id, e.Data);
            serviceLogDelegateToEventHandlerLookup[(this, value)] = eventHandler;
            ServiceLogOccurred += eventHandler;
        }
        remove
        {
            // Unknown delegates are ignored; only a previously stored wrapper is unsubscribed.
            if (serviceLogDelegateToEventHandlerLookup.Remove((this, value), out var eventHandler))
            {
                ServiceLogOccurred -= eventHandler;
            }
        }
    }

    /// <summary>
    /// Occurs when a log message is added to the current running process.
    /// </summary>
    event EventHandler<ServiceLogOccurredEventArgs> ServiceLogOccurred
    {
        // The two default accessors forward to each other, so an implementer must override one of
        // the events to avoid endless recursion.
        add
        {
            ServiceLogEvent logEvent = (logType, id, data) => value(this,
                new ServiceLogOccurredEventArgs(logType, id, data));
            eventHandlerToServiceLogDelegateLookup[(this, value)] = logEvent;
            LogEvent += logEvent;
        }
        remove
        {
            // Removing the entry keeps the lookup from holding the context and handler after
            // unsubscription.
            if (eventHandlerToServiceLogDelegateLookup.Remove((this, value), out var logEvent))
            {
                LogEvent -= logEvent;
            }
        }
    }

    /// <summary>
    /// Occurs when a log message is added to an executing Service.
    /// </summary>
    event EventHandler<ComponentLogMessageEventArgs> ServiceLogMessage;

    /// <summary>
    /// Logs information about the current running service.
    /// </summary>
    /// <param name="logType">The log type.</param>
    /// <param name="id">The ID of the step being logged.</param>
    /// <param name="data">The data (such as input or output) being logged.</param>
    void Log(ServiceLogType logType, string id, params object[] data);
}
