/*
 * Drains the ExecutionLogger into the metrics store on a long-running background task about every
 * ten seconds. Start opens one store for the life of the task. It can be called again after Stop,
 * because each call makes a new cancellation source. Stop cancels, which wakes the wait at once,
 * and the task writes one last batch before closing the store.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

namespace Lanmeno.Beltaro.Runtime.Metrics
{
	class MetricsStoreLogger
	{
		static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();
		static readonly TimeSpan flushInterval = TimeSpan.FromSeconds(10);

		readonly ExecutionLogger executionLogger;
		CancellationTokenSource taskCancellationTokenSource;
		readonly string metricsFolderPath;

		Task writeTask;

		public MetricsStoreLogger(string metricsFolderPath)
		{
			this.metricsFolderPath = metricsFolderPath;
			executionLogger = new ExecutionLogger();
		}

		public void Start()
		{
			taskCancellationTokenSource = new CancellationTokenSource();
			writeTask = Task.Factory.StartNew(() =>
			{
				using (var metricsStore = MetricsStore.Create(metricsFolderPath))
				{
					while (!taskCancellationTokenSource.Token.IsCancellationRequested)
					{
						var dateTimeBeforeWrite = DateTime.Now;
						WriteExecutionsToStore(metricsStore);
						if (!taskCancellationTokenSource.Token.IsCancellationRequested)
						{
							var diff = DateTime.Now - dateTimeBeforeWrite;
							// Write time is subtracted so batches start about ten seconds apart; a
							// write that takes longer than that loops straight on.
							if (flushInterval > diff)
							{
								taskCancellationTokenSource.Token.WaitHandle.WaitOne(flushInterval - diff);
							}
						}
					}
					WriteExecutionsToStore(metricsStore);
				}
			}, taskCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		public void Stop()
		{
			taskCancellationTokenSource?.Cancel();
			try
			{
				// Waits at most ten seconds for the final write, so the task may still be running
				// when Stop returns.
				writeTask?.Wait(flushInterval);
			}
			catch (AggregateException ex)
			{
				// A task cancelled before it started throws an OperationCanceledException
				// subclass, which is expected here.
				if (!(ex.InnerException is OperationCanceledException))
				{
					throw;
				}
			}
		}

		public void ProcessLog(ProcessLogType logType, string id, Func<object> getData)
		{
			executionLogger.ProcessLog(logType, id, getData);
		}

		void WriteExecutionsToStore(MetricsStore metricsStore)
		{
			try
			{
				// Flush clears the groups before AddBulk runs. A failed write is only logged, and
				// those executions are not retried.
				metricsStore.AddBulk(executionLogger.Flush());
			}
			catch (Exception ex)
			{
				logger.Log(ex);
			}
		}
	}
}
