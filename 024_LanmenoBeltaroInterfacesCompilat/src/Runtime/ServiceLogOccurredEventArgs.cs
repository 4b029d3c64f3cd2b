using System;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

/// <summary>
/// Event args for the event that occurs when a log message is added to the current running service.
/// </summary>
public sealed class ServiceLogOccurredEventArgs(ServiceLogType logType, string id, params object[] data)
	: EventArgs
{
	/// <summary>
	/// Gets the log type.
	/// </summary>
	public ServiceLogType LogType { get; } = logType;

	/// <summary>
	/// Gets the ID of the step.
	/// </summary>
	public string Id { get; } = id;

	/// <summary>
	/// Gets the associated data.
	/// </summary>
	public object[] Data { get; } = data;
}
