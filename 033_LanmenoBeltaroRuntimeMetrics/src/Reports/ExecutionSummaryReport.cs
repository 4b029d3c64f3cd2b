/*
 * Counts executions by success flag, optionally split by extra group columns and by fixed-width
 * time buckets counted from the report's start date. Subclasses add columns through
 * GetGroupClauses, which feeds both the select list and the group by, so each added column also
 * comes back as a result field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
    public class ExecutionSummaryReportRunner : ExecutionSummaryReportRunner<ExecutionSummaryReport, ExecutionSummaryReportResult>
	{
		public ExecutionSummaryReportRunner(ExecutionSummaryReport report) : base(report) { }
	}
	
	public class ExecutionSummaryReportRunner<TReport, TReportResult> : ReportRunner<TReport, TReportResult>
        where TReport : ExecutionSummaryReport where TReportResult : ExecutionSummaryReportResult
	{
		public ExecutionSummaryReportRunner(TReport report) : base(report) { }

		protected override string GetSql(TReport report)
		{
			// Buckets start at @StartDate, not at midnight. With IntervalsPerDay 24 and @StartDate
			// 09:30, a run at 11:45 is 2.25 intervals in, round(1.75) gives 2, and PeriodStart is
			// 11:30.
			return string.Format(
				@"select {1}
					datetime(round((julianday(Min(StartDateTime)) - julianday(@StartDate))*@IntervalsPerDay - 0.5)/@IntervalsPerDay*(60*60*24) + strftime('%s', @StartDate), 'unixepoch') as PeriodStart, 
					Success, sum(Count) as Count 
				from execution where {0} 
				group by {1}{2}Success
				order by PeriodStart",
				string.Join(" and ", report.GetClauses()),
				report.GetGroupClauses().Count() == 0 ? string.Empty : string.Join(", ", report.GetGroupClauses()) + ", ",
				report.IntervalsPerDay == -1 ? string.Empty : "round((julianday(StartDateTime) - julianday(@StartDate))*@IntervalsPerDay - 0.5), ");
		}
	}

	public class ExecutionSummaryReport : Report
	{
		public ExecutionSummaryReport(DateTime startDate, DateTime? endDate = null, BeltaroItemCriterion beltaroItemCriterion = null)
			: base(startDate, endDate, beltaroItemCriterion)
		{
			// -1 leaves the bucket out of the group by, which gives one row per Success value
			// within each group.
			IntervalsPerDay = -1;
		}

		public int IntervalsPerDay { get; set; }

		public virtual IEnumerable<string> GetGroupClauses() { return Enumerable.Empty<string>(); }
	}

	public class ExecutionSummaryReportResult : ReportResult
	{
		public DateTime PeriodStart { get; set; }
		public bool Success { get; set; }
		public int Count { get; set; }
	}
}
