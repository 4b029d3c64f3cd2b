using System;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

/// <summary>
/// Event args for a message logged from within the execution of an assembled component (a Function or Service).
/// </summary>
public sealed class ComponentLogMessageEventArgs : EventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ComponentLogMessageEventArgs"/> class.
	/// </summary>
	/// <param name="componentId">The ID of the component whose execution caused this message to be logged.</param>
	/// <param name="message">The message.</param>
	public ComponentLogMessageEventArgs(string componentId, string message)
	{
		// Neither value is checked; handlers must allow for a null ID or message.
		ComponentId = componentId;
		Message = message;
	}

	/// <summary>
	/// Gets the ID of the component whose execution caused this message to be logged.
	/// </summary>
	public string ComponentId { get; }

	/// <summary>
	/// Gets the message.
	/// </summary>
	public string Message { get; }
}
