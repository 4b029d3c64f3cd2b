using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

/// <summary>
/// Defines the interface for the process context, which provides access to process-level functionalities such as logging.
/// </summary>
public interface IProcessContext
{
    /// <summary>
    /// Gets the parent process context (if any) of the current context.
    /// </summary>
    IProcessContext Parent => null;

    // Maps between the delegate and event handler forms of a subscription so that
    // the matching handler can be found again to unregister it.
    private static readonly Dictionary<(IProcessContext, ProcessLogEvent), EventHandler<ProcessLogOccurredEventArgs>>
        processLogDelegateToEventHandlerLookup = [];
    /// <summary>
    /// Keyed per context instance and handler, so the same handler added to two contexts is tracked
    /// separately. A handler added twice to one context keeps only the latest wrapper here.
    /// </summary>
    private static readonly Dictionary<(IProcessContext, EventHandler<ProcessLogOccurredEventArgs>), ProcessLogEvent>
        eventHandlerToProcessLogDelegateLookup = [];

    /// <summary>
    /// Occurs when a log message is added to the current running process.
    /// </summary>
    event ProcessLogEvent LogEvent
    {
        // Default bridge: an implementer that provides only ProcessLogOccurred gets LogEvent by
        // wrapping each delegate in an event handler.
        add
        {
            EventHandler<ProcessLogOccurredEventArgs> eventHandler =
                (_, e) => value(e.LogType, e.Id, e.FullName, e.HasData ? e.GetData : null);
            // The wrapper is kept so that removing the original delegate can find and unsubscribe
            // the same wrapper instance.
            processLogDelegateToEventHandlerLookup[(this, value)] = eventHandler;
            ProcessLogOccurred += eventHandler;
        }
        remove
        {
            // Removing a delegate that was never added does nothing.
            if (processLogDelegateToEventHandlerLookup.Remove((this, value), out var eventHandler))
            {
                ProcessLogOccurred -= eventHandler;
            }
        }
    }

    /// <summary>
    /// Occurs when a log message is added to the current running process.
    /// </summary>
    event EventHandler<ProcessLogOccurredEventArgs> ProcessLogOccurred
    {
        // Adding to either event through the defaults adds to the other, so an implementer must
        // override at least one of LogEvent or ProcessLogOccurred or the two adders call each
        // other endlessly.
        add
        {
            ProcessLogEvent logEvent = (logType, id, fullName, getData) => value(this,
                new ProcessLogOccurredEventArgs(logType, id, fullName, getData));
            eventHandlerToProcessLogDelegateLookup[(this, value)] = logEvent;
            LogEvent += logEvent;
        }
        remove
        {
            // This entry is removed from the lookup, as in the LogEvent
            // remover.
            if (eventHandlerToProcessLogDelegateLookup.Remove((this, value), out var logEvent))
            {
                LogEvent -= logEvent;
            }
        }
    }

    /// <summary>
    /// Occurs when a log message is added to an executing Function.
    /// </summary>
    event EventHandler<ComponentLogMessageEventArgs> FunctionLogMessage;

    /// <summary>
    /// Logs information about the current running process.
    /// </summary>
    /// <param name="logType">The log type.</param>
    /// <param name="id">The ID of the step (or process) being logged.</param>
    /// <param name="fullName">The full name of the step (or process) being logged.</param>
    /// <param name="getData">A function to get the data being logged.</param>
    void Log(ProcessLogType logType, string id, string fullName, Func<object> getData = null);

    /// <summary>
    /// Gets the context for the function with the given ID.
    /// This context can be used to activate the Function with the given input.
    /// </summary>
    /// <param name="functionId">The function ID.</param>
    IFunctionContext GetFunctionContext(string functionId);
}
