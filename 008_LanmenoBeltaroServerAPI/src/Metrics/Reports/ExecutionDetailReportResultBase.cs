/*
 * One grouped detail row: its time bucket, summed Count, error identity, and the minimum, maximum
 * and average durations.
 */
using System;


namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public abstract class ExecutionDetailReportResultBase : ReportResult {
		public string ExecutionId { get; set; }

		public int Count { get; set; }

		public DateTime PeriodStart { get; set; }

		public string ExceptionClass { get; set; }

		public string Message { get; set; }

		public int MinimumDuration { get; set; }

		public int MaximumDuration { get; set; }

		public int AverageDuration { get; set; }
	}
}
