/*
 * Runs a delegate on a new single-threaded-apartment thread and exposes its result or exception as
 * a Task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmeno.IxnoTo.API.Helpers
{
    public static class TaskHelpers
    {
        public static Task<T> StartSTATask<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            Thread thread = new Thread(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread, it does not keep the process alive when the application
            // exits.
            thread.IsBackground = true;
            thread.Start();
            return tcs.Task;
        }

        public static Task StartSTATask(Action action)
        {
            // A null action is allowed and completes with a null result.
            return StartSTATask(() => { action?.Invoke(); return (object)null; });
        }
    }
}
