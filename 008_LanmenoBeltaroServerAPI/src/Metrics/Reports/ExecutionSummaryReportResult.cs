/*
 * One row per bucket and outcome: PeriodStart, whether those executions succeeded, and their
 * summed Count.
 */
using System;


namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public class ExecutionSummaryReportResult : ReportResult {

		public DateTime PeriodStart { get; set; }

		public bool Success { get; set; }

		public int Count { get; set; }
	}
}
