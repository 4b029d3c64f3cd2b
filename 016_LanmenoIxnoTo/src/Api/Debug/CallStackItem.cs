using System;

namespace Lanmeno.IxnoTo.Api.Debug
{
	/// <summary>
	/// Specifies a single call stack item.
	/// </summary>
	/// <param name="ProcessId">The process that the call stack item is from.</param>
	/// <param name="UniqueId">The ID of the call stack item.</param>
	[Serializable]
	public record CallStackItem(string ProcessId, string UniqueId);
}
