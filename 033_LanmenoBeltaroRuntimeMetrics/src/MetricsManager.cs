/*
 * Runs the metrics store writer together with a one-shot timer that shrinks the database file. The
 * timer does not repeat; each run re-arms it. The next run comes after 24 hours when cleanup
 * succeeds, or after 5 minutes when the CPU is busy or cleanup failed. Cleanup stops the writer
 * before opening its own store, and the finally block restarts the writer whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

namespace Lanmeno.Beltaro.Runtime.Metrics
{
	public sealed class MetricsManager : IDisposable
	{
		const int RetryMinutes = 5;
		const int CpuIdleThreshold = 25;

		static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();

		readonly string metricsFolderPath;
		readonly System.Timers.Timer reduceDBSizeWorker;
		readonly PerformanceCounter cpuCounter;
		readonly MetricsStoreLogger metricsStoreLogger;

		public MetricsManager(string metricsFolderPath)
		{
			this.metricsFolderPath = metricsFolderPath;
			// The first cleanup attempt comes five minutes after Start.
			reduceDBSizeWorker = new System.Timers.Timer(TimeSpan.FromMinutes(RetryMinutes).TotalMilliseconds) { AutoReset = false };
			reduceDBSizeWorker.Elapsed += (sender, args) => ReduceMetricsDatabaseSize();
			cpuCounter = new PerformanceCounter
			{
				CategoryName = "Processor",
				CounterName = "% Processor Time",
				InstanceName = "_Total"
			};
			metricsStoreLogger = new MetricsStoreLogger(this.metricsFolderPath);
		}

		public void Start()
		{
			metricsStoreLogger.Start();
			reduceDBSizeWorker.Start();
		}

		/// <summary>
		/// Only id is passed on, as the display name.
		/// </summary>
		public void ProcessLog(ProcessLogType logType, string id, string fullName, Func<object> getData)
		{
			metricsStoreLogger.ProcessLog(logType, id, getData);
		}

		public void Dispose()
		{
			reduceDBSizeWorker.Stop();
			reduceDBSizeWorker.Dispose();
			metricsStoreLogger.Stop();
		}

		void ReduceMetricsDatabaseSize()
		{
			if (SystemIdle())
			{
				try
				{
					logger.Log(LogLevel.Information, "Metrics database cleanup has started.");
					metricsStoreLogger.Stop();
					using (var metricsStore = MetricsStore.Create(metricsFolderPath))
					{
						metricsStore.ReduceDatabaseSize();
					}
					reduceDBSizeWorker.Interval = TimeSpan.FromHours(24).TotalMilliseconds;
				}
				catch (Exception ex)
				{
					logger.Log(LogLevel.Error, "Metrics database cleanup has encountered an error: {0}", ex.ToString());
					reduceDBSizeWorker.Interval = TimeSpan.FromMinutes(RetryMinutes).TotalMilliseconds;
				}
				finally
				{
					logger.Log(LogLevel.Information, "Metrics database cleanup has ended.");
					metricsStoreLogger.Start();
				}
			}
			else
			{
				reduceDBSizeWorker.Interval = TimeSpan.FromMinutes(RetryMinutes).TotalMilliseconds;
			}
			reduceDBSizeWorker.Start();
		}

		bool SystemIdle()
		{
			// The first read only primes the counter. The second gives the average total CPU over
			// the ten-second sleep, and 25 percent or less counts as idle.
			cpuCounter.NextValue();
			Thread.Sleep(10000);
			return cpuCounter.NextValue() <= CpuIdleThreshold;
		}
	}
}
