/*
 * Builds the shared detail query: executions left-joined to their errors, grouped by time bucket
 * and by error, ordered by bucket start and optionally cut off at MaxResults rows.
 */
using System;
using System.Linq;


namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public abstract class ExecutionDetailReportRunnerBase<ReportType, ResultType>: ReportRunner<ReportType, ResultType>
		where ReportType: ExecutionDetailReportBase
		where ResultType: ExecutionDetailReportResultBase {

		public ExecutionDetailReportRunnerBase(ReportType report)
			: base(report) {
		}

		/// <summary>
		/// Example with IntervalsInDay 1440: julianday times 1440 gives whole numbers at minute
		/// boundaries, and rounding value minus 0.5 floors it, so an execution at 12:34:50 gets
		/// PeriodStart 12:34:00 after conversion back to unix seconds.
		/// </summary>
		protected override string GetSql(ReportType report) {
			return
				@"select 
				datetime((round(julianday(StartDateTime)*@IntervalsInDay - 0.5)/@IntervalsInDay - julianday('1970-01-01'))*(60*60*24), 'unixepoch') as PeriodStart, 
				ExecutionId, Sum(Count) as Count, ExceptionClass, Message, Min(MinimumDuration) as MinimumDuration, Max(MaximumDuration) as MaximumDuration, Avg(AverageDuration) as AverageDuration
			from Execution ex left join Error er on ex.ErrorId = er.ErrorId
			where " + String.Join(" and ", report.GetClauses()) +
			@"
			group by Cast(julianday(StartDateTime) * @IntervalsInDay as int), ExceptionClass, Message
			order by PeriodStart" +
			(report.MaxResults.HasValue ? " limit " + report.MaxResults : String.Empty);
		}
	}
}
