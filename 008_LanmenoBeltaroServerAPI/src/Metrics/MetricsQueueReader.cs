/*
 * Drains executions from the shared MetricsQueue on one long-running background task and raises
 * ExecutionReceived for each one. Start creates a fresh cancellation source, resets the wait
 * handle and launches the loop. Stop cancels that source and then blocks until the loop signals
 * the handle, so Stop needs a prior Start. Receive or handler errors are logged, and the loop
 * pauses before trying again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.Beltaro.Common.SDK.Metrics;


namespace Lanmeno.Beltaro.Server.API.Metrics {
	public class MetricsQueueReader {
		private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();
		/// <summary>
		/// Bounds each receive wait, so a cancellation is noticed within about five seconds; it
		/// also sets the pause after a failure.
		/// </summary>
		private static readonly TimeSpan QueueReceiveTimeout = TimeSpan.FromSeconds(5);

		private MetricsQueue metricsQueue;
		private CancellationTokenSource taskCancellationTokenSource;
		private EventWaitHandle taskFinishedWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

		public delegate void OnExecutionReceived(Execution execution);
		public event OnExecutionReceived ExecutionReceived;

		public MetricsQueueReader() {
			metricsQueue = MetricsQueue.Instance;
		}

		public void Start() {
			taskCancellationTokenSource = new CancellationTokenSource();
			taskFinishedWaitHandle.Reset();

			Task.Factory.StartNew(() => {
				try {
					while (!taskCancellationTokenSource.Token.IsCancellationRequested) {

						Execution execution;

						try {
							if (metricsQueue.TryReceive(out execution, QueueReceiveTimeout)) {
								ExecutionReceived?.Invoke(execution);
							}
						} catch (Exception ex) {
							logger.Log(ex);
							// Skips the back-off pause once cancellation is requested, so Stop is
							// not held up.
							if (!taskCancellationTokenSource.Token.IsCancellationRequested) {
								Thread.Sleep(QueueReceiveTimeout);
							}
						}
					}
				} finally {
					// Signals in finally, so Stop's WaitOne returns even if the loop ends
					// abnormally.
					taskFinishedWaitHandle.Set();
				}
			}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		public void Stop() {
			taskCancellationTokenSource.Cancel();
			taskFinishedWaitHandle.WaitOne();
		}

	}
}
