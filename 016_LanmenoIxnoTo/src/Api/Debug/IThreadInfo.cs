namespace Lanmeno.IxnoTo.Api.Debug
{
    /// <summary>    
    /// Provides information about a solution thread.
    /// </summary>
    public interface IThreadInfo
    {
        /// <summary>    
        /// Returns true if this thread has started to run.
        /// </summary>
        /// <returns>True if this thread has started to run.</returns>
        bool HasStarted { get; }

        /// <summary>    
        /// Returns true if this thread is currently running.
        /// </summary>
        /// <returns>True if this thread is currently running.</returns>
        bool IsRunning { get; }

        /// <summary>    
        /// Returns true if this thread is currently in the process of stopping.
        /// </summary>
        /// <returns>True if this thread is currently in the process of stopping.</returns>
        bool IsStopping { get; }

        /// <summary>    
        /// Returns true if this thread has stopped.
        /// </summary>
        /// <returns>True if this thread has stopped.</returns>
        bool IsStopped { get; }

        /// <summary>    
        /// Returns true if this thread is paused.
        /// </summary>
        /// <returns>True if this thread is paused.</returns>
        bool IsPaused { get; }
    }
}
