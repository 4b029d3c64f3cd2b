using System;

namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Enumerates the types of events that can be logged about a process.
    /// </summary>
    public enum ProcessLogType
    {
        /// <summary>
        /// Process started.
        /// </summary>
        ProcessStart,

        /// <summary>
        /// Process input has been created.
        /// </summary>
        ProcessInputCreated,

        /// <summary>
        /// Process output has been created.
        /// </summary>
        ProcessOutputCreated,

        /// <summary>
        /// Process ended.
        /// </summary>
        ProcessEnd,

        /// <summary>
        /// Process ended with an exception.
        /// </summary>
        ProcessException,

        /// <summary>
        /// Statement started executing.
        /// </summary>
        StatementStart,

        /// <summary>
        /// Statement ended.
        /// </summary>
        StatementEnd,

        /// <summary>
        /// Process started executing a section of a statement.
        /// </summary>
        SectionStart,

        /// <summary>
        /// Process finished executing a section of a statement.
        /// </summary>
        SectionEnd
    }

    /// <summary>
    /// Enumerates the types of events that can be logged about a service.
    /// </summary>
    public enum ServiceLogType
    {
        /// <summary>
        /// Service started.
        /// </summary>
        ServiceStart,

        /// <summary>
        /// Service startup failed.
        /// </summary>
        ServiceException,

        /// <summary>
        /// Service shut down.
        /// </summary>
        ServiceStop,

        /// <summary>
        /// Event routine started.
        /// </summary>
        EventStart,

        /// <summary>
        /// An exception has been created in the event routine.
        /// </summary>
        EventException,

        /// <summary>
        /// Event routine finished evaluation.
        /// </summary>
        EventEnd,

        /// <summary>
        /// Event has been fired at specific date and time.
        /// </summary>
        EventFired
    }

    /// <summary>
    /// Delegate for events raised by a process context when it needs to log a process event.
    /// </summary>
    /// <param name="logType">The type of log event.</param>
    /// <param name="id">The ID of the item to which the log event applies.</param>
    /// <param name="fullName">A fully-qualified path to the item to which the log event applies.</param>
    /// <param name="getData">A function to call if the log event type is common (e.g. <see cref="ProcessLogType.StatementStart"/> and does not typically require extra information. It must return an instance of a type that can be bound to a variable (e.g. a String or Int32).</param>
    public delegate void ProcessLogEvent(ProcessLogType logType, string id, string fullName, Func<object> getData);

    /// <summary>
    /// Delegate for events raised by a service context when it needs to log a service event.
    /// </summary>
    /// <param name="logType">The type of log event.</param>
    /// <param name="id">The ID of the item to which the log event applies.</param>
    /// <param name="data">Data about the event (e.g. a value for a service setting, or an object produced by an event).</param>
    public delegate void ServiceLogEvent(ServiceLogType logType, string id, params object[] data);
}
