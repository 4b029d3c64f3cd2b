/*
 * Builds per-interval detail queries over executions left-joined to their errors. Each query
 * covers either successful runs or one exception class and message. The report supplies the
 * filters, the bucket width, the ordering and an optional row limit, and the runner turns them
 * into SQLite text. ReportRunner.Run then executes that text and passes the report itself as the
 * parameter object, which is where @IntervalsInDay, @ExceptionClass and @Message are meant to come
 * from.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public abstract class ExecutionDetailReportRunnerBase<ReportType, ResultType> : ReportRunner<ReportType, ResultType>
		where ReportType : ExecutionDetailReportBase
		where ResultType : ExecutionDetailReportResultBase
	{
		public ExecutionDetailReportRunnerBase(ReportType report) : base(report) { }

		protected override string GetSql(ReportType report)
		{
			// PeriodStart floors each StartDateTime to its bucket and converts the Julian day back
			// to Unix seconds. With 1440 intervals per day, a run at 10:07:30 lands in the bucket
			// starting 10:07:00, and the group by uses the same bucket number through a truncating
			// cast. Successful runs have a null class and message, so they fall together within
			// each bucket.
			return string.Format(
				@"select 
				datetime((round(julianday(StartDateTime)*@IntervalsInDay - 0.5)/@IntervalsInDay - julianday('1970-01-01'))*(60*60*24), 'unixepoch') as PeriodStart, 
				ExecutionId, Sum(Count) as Count, ExceptionClass, Message, Min(MinimumDuration) as MinimumDuration, Max(MaximumDuration) as MaximumDuration, Avg(AverageDuration) as AverageDuration
			from Execution ex left join Error er on ex.ErrorId = er.ErrorId
			where {0}
			group by ExceptionClass, Message, Cast(julianday(StartDateTime) * @IntervalsInDay as int)
			order by PeriodStart{1}{2}",
				string.Join(" and ", report.GetClauses()),
				report.OrderDescending ? " desc " : string.Empty,
				report.MaxResults.HasValue ? " limit " + report.MaxResults.ToString() : string.Empty);
		}
	}

	public abstract class ExecutionDetailReportBase : Report
	{
		private const int MinutesInDay = 24 * 60;

		public ExecutionDetailReportBase(DateTime startDate, DateTime? endDate = null, BeltaroItemCriterion beltaroItemCriterion = null)
			: base(startDate, endDate, beltaroItemCriterion)
		{
			// 1440 intervals per day gives one-minute buckets unless a caller sets another width.
			IntervalsInDay = MinutesInDay;
		}

		public int? MaxResults { get; set; }
		public int IntervalsInDay { get; set; }
		public ErrorType ErrorType { get; set; }
		public bool OrderDescending { get; set; }
		public string ExceptionClass => ErrorType?.ExceptionClass;
		public string Message => ErrorType?.Message;

		internal override IEnumerable<string> GetClauses()
		{
			// With no ErrorType, only executions with no error row are kept; otherwise both the
			// class and the message must match exactly.
			return base.GetClauses().Concat(ErrorType == null ?
				Enumerable.Repeat<string>("ex.ErrorId is null", 1) :
				new[] { "ExceptionClass = @ExceptionClass", "Message = @Message" });
		}
	}

	public abstract class ExecutionDetailReportResultBase : ReportResult
	{
		protected ExecutionDetailReportResultBase() { }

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
