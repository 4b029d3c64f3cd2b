using System.Threading.Tasks;

namespace Lanmeno.IxnoTo.Api;

/// <summary>
/// Provides a mechanism to handle long-running tasks triggered from the UI.
/// </summary>
public abstract class LongRunningTaskManager
{
    // The task which is currently running, if any.
    private Task currentLongRunningTask;

    /// <summary>
    /// The task returned here becomes the current long-running task until it finishes.
    /// </summary>
    protected abstract Task HandleLongRunningTaskAsync(string componentName, Task longRunningTask);

    /// <summary>
    /// Invokes the long-running task handler.
    /// </summary>
    /// <returns>A <see cref="Task"/> representing the raising of the event so that
    /// other long-running tasks can be hooked into it.</returns>
    public Task RunLongRunningTaskAsync(string componentName, Task longRunningTask)
    {
        // Call the handler and let it register itself on the long-running task.
        return currentLongRunningTask = HandleLongRunningTaskAsync(componentName, longRunningTask)
            
            // Reset the current long-running task when this event is complete.
            .ContinueWith(_ => currentLongRunningTask = null);
    }

    /// <summary>
    /// Provides a means to wait for a long-running task to complete.
    /// </summary>
    /// <returns>
    /// A <see cref="Task"/> representing whether the current long-running task is complete.
    /// If there is no long-running task, the <see cref="Task"/> will already be completed.</returns>
    public Task CompleteCurrentLongRunningTaskAsync()
    {
        // The stored task is the ContinueWith continuation, so it completes whether the handler
        // succeeded, failed or was cancelled. Awaiting it never rethrows the handler's error.
        return currentLongRunningTask ?? Task.CompletedTask;
    }
}
