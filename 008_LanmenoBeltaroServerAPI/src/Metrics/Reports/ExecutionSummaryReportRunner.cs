/*
 * Counts executions by success for each time bucket, with buckets measured from the report's
 * StartDate rather than from midnight.
 */
using System;
using System.Linq;


namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public class ExecutionSummaryReportRunner : ReportRunner<ExecutionSummaryReport, ExecutionSummaryReportResult> {

		public ExecutionSummaryReportRunner(ExecutionSummaryReport report)
			: base(report) {
		}

		/// <summary>
		/// Example with IntervalsPerDay 24 and StartDate 08:30: an execution at 10:45 is 2.25 hours
		/// in, round(2.25 - 0.5) is 2, so its bucket starts at 10:30.
		/// </summary>
		protected override string GetSql(ExecutionSummaryReport report) {
			return
				@"select 
					datetime(
						round((julianday(Min(StartDateTime)) - julianday(@StartDate))*@IntervalsPerDay - 0.5)/@IntervalsPerDay*(60*60*24) + strftime('%s', @StartDate), 
						'unixepoch'
					) as PeriodStart, 
					Success, sum(Count) as Count 
				from execution where " + String.Join(" and ", report.GetClauses()) + @" 
				group by " + (report.IntervalsPerDay == -1 ? String.Empty : "round((julianday(StartDateTime) - julianday(@StartDate))*@IntervalsPerDay - 0.5), ") + @"Success
				order by PeriodStart";
		}
	}
}
