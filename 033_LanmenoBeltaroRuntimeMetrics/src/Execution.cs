/*
 * Carries one flushed execution group, with its duration statistics and error, as the parameter
 * object for inserting a row into the Execution table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lanmeno.Beltaro.Runtime.Metrics
{
	public sealed class Execution
	{
		public Execution(string executionId, string parentExecutionId, DateTime startDateTime, int minimumDuration, int maximumDuration, int averageDuration, int count)
		{
			ExecutionId = executionId;
			ParentExecutionId = parentExecutionId;
			// Fixed, zero-padded, invariant text makes stored values sort in time order as plain
			// strings and lets SQLite date() parse them.
			StartDateTime = startDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			MinimumDuration = minimumDuration;
			MaximumDuration = maximumDuration;
			AverageDuration = averageDuration;
			Count = count;
		}
		public string ExecutionId { get; }
		public string ParentExecutionId { get; }
		public string ServiceId { get; init; }
		public string ProcessId { get; init; }
		/// <summary>
		/// Settable because MetricsStore.InsertExecution fills it after finding or inserting the
		/// matching Error row.
		/// </summary>
		public string ErrorId { get; set; }
		public string ErrorChildExecutionId { get; init; }
		public string StartDateTime { get; }
		public int MinimumDuration { get; }
		public int MaximumDuration { get; }
		public int AverageDuration { get; }
		public int Count { get; }
		public List<InputParameter> InputParameters { get; init; }
		public Exception Error { get; init; }
		public bool Success => Error == null;
	}
}
