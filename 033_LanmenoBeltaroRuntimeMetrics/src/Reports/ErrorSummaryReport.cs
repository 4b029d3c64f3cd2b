/*
 * Builds the SQL that counts failed executions by exception class and message, with optional extra
 * grouping columns supplied by derived reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Runtime.Metrics.Database;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public class ErrorSummaryReportRunner : ErrorSummaryReportRunner<ErrorSummaryReport, ErrorSummaryReportResult>
	{
		public ErrorSummaryReportRunner(ErrorSummaryReport report) : base(report) {}
	}

	public class ErrorSummaryReportRunner<TReport, TReportResult> : ReportRunner<TReport, TReportResult> where TReport : ErrorSummaryReport where TReportResult : ErrorSummaryReportResult
	{
		public ErrorSummaryReportRunner(TReport report) : base(report) { }
		protected override string GetSql(TReport report)
		{
			// Sum(Count) adds up each stored group's execution count, and the inner join keeps
			// only executions that have an error. The {1} slot puts group columns first:
			// GetGroupClauses returning ProcessId gives select ProcessId, Sum(Count) ... group by
			// ProcessId, ExceptionClass, Message.
			return string.Format(
				@"select {1} Sum(Count) as Count, ExceptionClass, Message
				from Execution ex inner join Error e on ex.ErrorId = e.ErrorId 
				where {0} 
				group by {1} ExceptionClass, Message", string.Join(" and ", report.GetClauses()), report.GetGroupClauses().Count() == 0 ? string.Empty : string.Join(", ", report.GetGroupClauses()) + ", ");
		}
	}

	public class ErrorSummaryReport : Report
	{
		public ErrorSummaryReport(DateTime startDate, DateTime? endDate = null, BeltaroItemCriterion beltaroItemCriterion = null)
			: base(startDate, endDate, beltaroItemCriterion)
		{
		}

		/// <summary>
		/// Empty by default; an override adds columns to both the select and the group by.
		/// </summary>
		public virtual IEnumerable<string> GetGroupClauses()
		{
			return Enumerable.Empty<string>();
		}
	}

	public class ErrorSummaryReportResult : ReportResult
	{
		public int Count { get; set; }
		public string ExceptionClass { get; set; }
		public string Message { get; set; }
	}
}
