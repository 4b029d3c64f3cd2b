using System;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.Beltaro.Common.SDK.Metrics;

namespace Lanmeno.Beltaro.SolutionHost.API.Metrics
{
    /// <summary>
    /// Runs a background loop that drains the ExecutionLogger every FlushInterval and sends each
    /// Execution to the metrics queue.
    /// </summary>
    public class MetricsQueueWriter
    {
        private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// This is the target time from one flush start to the next; time spent flushing is
        /// subtracted from the wait.
        /// </summary>
        private static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(5);

        private ExecutionLogger executionLogger;
        private MetricsQueue metricsQueue;
        private System.Threading.CancellationTokenSource taskCancellationTokenSource;
        /// <summary>
        /// AutoReset handle; Stop sets it so a pending wait ends at once instead of running out the
        /// interval.
        /// </summary>
        private System.Threading.EventWaitHandle cancelWaitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);

        public MetricsQueueWriter(ExecutionLogger executionLogger)
        {
            this.executionLogger = executionLogger;
            metricsQueue = MetricsQueue.Instance;
        }

        /// <summary>
        /// Start metrics recording
        /// The method starts a thread, which periodically flushes the execution
        /// groups and sends them to the metrics queue
        /// </summary>
        public void Start()
        {
            // A new token source is created on each Start, so a previous cancellation does not end
            // the new loop.
            taskCancellationTokenSource = new System.Threading.CancellationTokenSource();
            // Clears any signal left over from an earlier Stop, which would otherwise cut the
            // first wait short.
            cancelWaitHandle.Reset();

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                while (!taskCancellationTokenSource.Token.IsCancellationRequested)
                {
                    var flushStartTime = DateTime.Now;

                    try
                    {
                        // Save all groups as statistical executions
                        foreach (var executionGroup in executionLogger.Flush())
                        {
                            metricsQueue.Send(executionGroup);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and the loop keeps going. Executions already flushed
                        // but not sent are lost.
                        logger.Log(ex);
                    }

                    if (!taskCancellationTokenSource.Token.IsCancellationRequested)
                    {
                        // Example: a flush that took 1.5 s leaves a wait of 3.5 s. When a flush
                        // overruns the interval, there is no wait at all.
                        var flushDuration = DateTime.Now - flushStartTime;
                        if (FlushInterval > flushDuration)
                        {
                            cancelWaitHandle.WaitOne(FlushInterval - flushDuration);
                        }
                    }
                }
            }, taskCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Stop metrics recording
        /// The method signals the recording thread to stop when
        /// it is done with it's current executions and returns
        /// </summary>
        public void Stop()
        {
            // The loop checks the token only between iterations, so a flush that is under way
            // still completes.
            taskCancellationTokenSource.Cancel();
            cancelWaitHandle.Set();
        }
    }
}
