/*
 * Defers a UI-thread action until the current long-running task completes.
 */
using System.Threading.Tasks;
using Lanmeno.IxnoTo.Api.Helpers;

namespace Lanmeno.IxnoTo.Api.Extensions
{
    internal static class LongRunningTaskManagerExtensions
    {
        public static Task QueueToExecuteOnUIThreadAsync(this LongRunningTaskManager longRunningTaskManager, System.Action action)
        {
            // ContinueWith without options runs even if that task faulted or was cancelled;
            // exceptions from the action end up in the returned task.
            return longRunningTaskManager.CompleteCurrentLongRunningTaskAsync().ContinueWith(_ => UIHelpers.ExecuteOnUIThread(action));
        }
    }
}
