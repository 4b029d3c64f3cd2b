namespace Lanmeno.IxnoTo.Api.Debug
{
    /// <summary>
    /// The reason for a pause in debug execution
    /// </summary>
    public enum ProcessPauseReason
	{
		/// <summary>
		/// A specified breakpoint has been reached
		/// </summary>
		BreakpointReached,
		/// <summary>
		/// Debugging has been paused by user action
		/// </summary>
		RequestedByUser,
		/// <summary>
		/// Debugging has paused execution at the end of the last function
		/// </summary>
		PauseAtEndOfLastFunction,
		/// <summary>
		/// An exception has been raised during debugging
		/// </summary>
		Exception
	}
}
