using System;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

/// <summary>
/// Event args for the event that occurs when a log message is added to the current running process.
/// </summary>
public sealed class ProcessLogOccurredEventArgs : EventArgs
{
    /// <summary>
    /// Data is produced on demand, so a message whose data no handler reads costs nothing to build.
    /// </summary>
    private readonly Func<object> getData;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProcessLogOccurredEventArgs"/> class.
    /// </summary>
    /// <param name="logType">The log type.</param>
    /// <param name="id">The ID of the step or process being logged.</param>
    /// <param name="fullName">The full name of the step or process being logged.</param>
    /// <param name="getData">A function to get the data being logged.</param>
    public ProcessLogOccurredEventArgs(ProcessLogType logType, string id, string fullName, Func<object> getData = null)
    {
        // Null is allowed and means the message carries no data.
        this.getData = getData;
        LogType = logType;
        Id = id;
        FullName = fullName;
    }

    /// <summary>
    /// Gets the log type.
    /// </summary>
    public ProcessLogType LogType { get; }

    /// <summary>
    /// Gets the ID of the step or process being logged.
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Gets the full name of the step or process being logged.
    /// </summary>
    public string FullName { get; }

    /// <summary>
    /// Gets a flag indicating if data is available for this message.
    /// </summary>
    public bool HasData => getData != null;

    /// <summary>
    /// Gets the data being logged.
    /// </summary>
    public object GetData() => getData();
}
