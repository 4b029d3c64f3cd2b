namespace Lanmeno.IxnoTo.Api.Debug
{
	/// <summary>    
    /// Provides information about a service thread.
	/// </summary>
    public interface IServiceThreadInfo : IThreadInfo
    {
        /// <summary>
        /// Identifies the service that this debug thread runs, with a name for display.
        /// </summary>
        string ServiceId { get; }

        string ServiceName { get; }
    }
}
