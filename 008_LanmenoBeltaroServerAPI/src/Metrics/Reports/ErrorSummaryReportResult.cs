/*
 * One row per exception class and message, with Count summed over the matching executions.
 */
namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public class ErrorSummaryReportResult : ReportResult {

		public int Count { get; set; }

		public string ExceptionClass { get; set; }

		public string Message { get; set; }

	}
}
