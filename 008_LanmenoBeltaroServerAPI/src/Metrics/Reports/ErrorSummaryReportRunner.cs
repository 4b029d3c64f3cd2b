/*
 * Sums execution counts for each exception class and message. The inner join keeps only executions
 * linked to an Error row, and Report.GetClauses, which always yields at least two clauses,
 * supplies the where condition.
 */
using System;
using System.Linq;


namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public class ErrorSummaryReportRunner : ReportRunner<ErrorSummaryReport, ErrorSummaryReportResult> {

		public ErrorSummaryReportRunner(ErrorSummaryReport report)
			: base(report) {
		}

		protected override string GetSql(ErrorSummaryReport report) {
			return
				@"select Sum(Count) as Count, ExceptionClass, Message
				from Execution ex inner join Error e on ex.ErrorId = e.ErrorId 
				where " + String.Join(" and ", report.GetClauses()) +
				@" group by ExceptionClass, Message";
		}


	}
}
