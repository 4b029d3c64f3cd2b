/*
 * Entry points that turn a metrics folder, an item criterion and a period choice into anonymous
 * result objects. Each method first fixes a UTC date range: either the trailing period ending at a
 * rounded-up now, or one step of that period from a given start. It then runs one or more report
 * runners against Metrics.db through RunReport and reshapes the rows. The error views first fetch
 * the error summary list and use ParseErrorType to pick or decode one error type before querying
 * its details. The chosen type is written back through the ref parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Runtime.Metrics.Database;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public class ReportRepository
	{
		private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Gives totals over the trailing period. The execution report has no IntervalsPerDay and
		/// no group columns, so it yields at most one success row and one failure row, which keeps
		/// SingleOrDefault from throwing. Only startDate reaches the reports, so rows are counted
		/// from it with no upper bound, and endDate is only returned.
		/// </summary>
		public static object GetMetricsSummary(string metricsFolderPath, BeltaroItemCriterion itemCriterion, Period periodSelection, CancellationToken cancellationToken,
			int? errorMaxLength = null)
		{
			// Cancellation is checked once, before any query runs.
			if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();

			DateTime startDate, endDate;
			GetDateRange(periodSelection, out startDate, out endDate);

			var executionSummaries = RunReport(metricsFolderPath,
				new ExecutionSummaryReportRunner(new ExecutionSummaryReport(startDate, beltaroItemCriterion: itemCriterion)))
				.ToList();
			var successSummary = executionSummaries.SingleOrDefault(r => r.Success);
			var failureSummary = executionSummaries.SingleOrDefault(r => !r.Success);
			var errorSummaries = RunReport(metricsFolderPath,
				new ErrorSummaryReportRunner(new ErrorSummaryReport(startDate, beltaroItemCriterion: itemCriterion)))
				.ToList();

			// C# concatenation treats a null part as empty, so ProcessId is whichever of the two
			// ids is set. Messages longer than errorMaxLength are cut to that length: with a limit
			// of 500, a 700-character message keeps its first 500 characters.
			return new
			{
				ProcessId = itemCriterion.ServiceId + itemCriterion.ProcessId,
				StartDate = startDate,
				EndDate = endDate,
				SuccessCount = successSummary == null ? 0 : successSummary.Count,
				FailureCount = failureSummary == null ? 0 : failureSummary.Count,
				Errors = errorSummaries.Select(r => new
				{
					Message = r.ExceptionClass + ": " + (errorMaxLength.HasValue && errorMaxLength.Value < r.Message.Length ?
						r.Message.Substring(0, errorMaxLength.Value) : r.Message),
					Count = r.Count
				})
			};
		}
		
		/// <summary>
		/// Gives the same success and failure totals as GetMetricsSummary, without the error list.
		/// </summary>
		public static object GetMetricsSuccessesAndFailures(string metricsFolderPath, BeltaroItemCriterion itemCriterion, Period periodSelection, CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();

			DateTime startDate, endDate;
			GetDateRange(periodSelection, out startDate, out endDate);

			var executionSummaries = RunReport(metricsFolderPath,
				new ExecutionSummaryReportRunner(new ExecutionSummaryReport(startDate, beltaroItemCriterion: itemCriterion)));
			var successSummary = executionSummaries.SingleOrDefault(r => r.Success);
			var failureSummary = executionSummaries.SingleOrDefault(r => !r.Success);

			return new
			{
				ProcessId = itemCriterion.ServiceId + itemCriterion.ProcessId,
				SuccessCount = successSummary == null ? 0 : successSummary.Count,
				FailureCount = failureSummary == null ? 0 : failureSummary.Count
			};
		}
		
		public static object GetMetricsPeriodBreakdown(string metricsFolderPath, BeltaroItemCriterion itemCriterion, Period periodSelection, CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();

			DateTime startDate, endDate;
			GetDateRange(periodSelection, out startDate, out endDate);

			// Bucket widths match the step lengths in GetPeriodStepEndDate: hourly for a day, 12
			// hours for a week and daily for a month. Each returned Period therefore spans exactly
			// one step range.
			int intervalsPerDay;
			switch (periodSelection)
			{
				case Period.Day:
					intervalsPerDay = 24;
					break;
				case Period.Week:
					intervalsPerDay = 2;
					break;
				case Period.Month:
					intervalsPerDay = 1;
					break;
				default:
					throw new ArgumentException("Unknown period: " + periodSelection.ToString());
			}

			var results = RunReport(metricsFolderPath,
				new ExecutionSummaryReportRunner(new ExecutionSummaryReport(startDate, beltaroItemCriterion: itemCriterion) { IntervalsPerDay = intervalsPerDay })).ToList();
			// Only buckets with at least one execution appear. Within a bucket, a missing success
			// or failure row is reported as 0 by getCount.
			var resultDates = results.Select(r => r.PeriodStart).Distinct();
			Func<ExecutionSummaryReportResult, int> getCount = result => result == null ? 0 : result.Count;

			return new
			{
				StartDate = startDate,
				EndDate = endDate,
				SuccessCounts = resultDates.Select(d => new { Period = d, Count = getCount(results.SingleOrDefault(r => r.Success && r.PeriodStart == d)) }),
				FailureCounts = resultDates.Select(d => new { Period = d, Count = getCount(results.SingleOrDefault(r => !r.Success && r.PeriodStart == d)) })
			};
		}
		
		/// <summary>
		/// Returns detail for one step of a period, or for the trailing period when
		/// periodStepStartDate is null. The summary gives the success total for the range. The
		/// detail report has no ErrorType, so it lists one-minute buckets of successful runs only,
		/// up to maxResults, newest first when desc is set. No cancellation check is made here.
		/// </summary>
		public static object GetProcessMetricsSuccessDetail(string metricsFolderPath, string processId, Period periodSelection, DateTime? periodStepStartDate,
			int maxResults, bool desc = false)
		{
			DateTime startDate, endDate;
			GetDateRange(periodSelection, periodStepStartDate, out startDate, out endDate);

			var beltaroItemCriterion = new BeltaroItemCriterion { ProcessId = processId };
			var executionSummary = RunReport(metricsFolderPath, new ExecutionSummaryReportRunner(
				new ExecutionSummaryReport(startDate, endDate, beltaroItemCriterion))).SingleOrDefault(r => r.Success);
			var successCount = executionSummary == null ? 0 : executionSummary.Count;

			var results = RunReport(metricsFolderPath, new ExecutionDetailReportRunner(
				new ExecutionDetailReport(startDate, endDate, beltaroItemCriterion) { MaxResults = maxResults, OrderDescending = desc }));

			return new
			{
				SuccessCount = successCount,
				Details = results.Select(r => new
				{
					Count = r.Count,
					StartDateTime = r.PeriodStart,
					MinimumDuration = r.MinimumDuration,
					MaximumDuration = r.MaximumDuration,
					AverageDuration = r.AverageDuration
				})
			};
		}

		/// <summary>
		/// errorType is read as "ExceptionClass: Message". When it is null, it is filled from the
		/// first error summary. It comes back empty when the range has no errors, and in that case
		/// no detail query runs.
		/// </summary>
		public static object GetProcessMetricsErrorDetail(string metricsFolderPath, string processId, Period periodSelection, DateTime? periodStepStartDate,
			ref string errorType, int maxResults)
		{
			DateTime startDate, endDate;
			GetDateRange(periodSelection, periodStepStartDate, out startDate, out endDate);
			
			var beltaroItemCriterion = new BeltaroItemCriterion { ProcessId = processId };
			var errorSummaries = RunReport(metricsFolderPath, new ErrorSummaryReportRunner(
				new ErrorSummaryReport(startDate, endDate, beltaroItemCriterion))).ToList();
			
			var errorTypeParsed = ParseErrorType(ref errorType, errorSummaries);

			IEnumerable<ExecutionDetailReportResult> results;
			if (errorTypeParsed == null)
				results = Enumerable.Empty<ExecutionDetailReportResult>();
			else
				results = RunReport(metricsFolderPath, new ExecutionDetailReportRunner(
					new ExecutionDetailReport(startDate, endDate, beltaroItemCriterion) { ErrorType = errorTypeParsed, MaxResults = maxResults }));

			return new
			{
				ErrorSummaryCounts = errorSummaries.Select(r => new
				{
					MessageWithExceptionClass = r.ExceptionClass + ": " + r.Message,
					Count = r.Count
				}),
				ErrorType = errorType,
				ErrorDetails = results.Select(r => new
				{
					Count = r.Count,
					StartDateTime = r.PeriodStart,
					MinimumDuration = r.MinimumDuration,
					MaximumDuration = r.MaximumDuration,
					AverageDuration = r.AverageDuration,
					Message = r.Message,
					InputParameters = r.InputParameters.Select(p => new { Name = p.Name, Value = p.Value })
				})
			};
		}
		
		/// <summary>
		/// Works like GetProcessMetricsErrorDetail but lists stack traces. getProcessName is called
		/// with solutionName and each frame's ProcessId only when the result is enumerated, because
		/// Select is lazy.
		/// </summary>
		public static object GetProcessMetricsErrorStackTraces(string metricsFolderPath, string solutionName, string processId, Period periodSelection,
			DateTime? periodStepStartDate, ref string errorType, int maxResults, Func<string, string, string> getProcessName, bool orderDescending = false)
		{
			DateTime startDate, endDate;
			GetDateRange(periodSelection, periodStepStartDate, out startDate, out endDate);
			
			var beltaroItemCriterion = new BeltaroItemCriterion { ProcessId = processId };
			var errorSummaries = RunReport(metricsFolderPath, new ErrorSummaryReportRunner(
				new ErrorSummaryReport(startDate, endDate, beltaroItemCriterion))).ToList();
			
			var errorTypeParsed = ParseErrorType(ref errorType, errorSummaries);

			IEnumerable<ErrorStackTraceReportResult> results;
			if (errorTypeParsed == null)
				results = Enumerable.Empty<ErrorStackTraceReportResult>();
			else
				results = RunReport(metricsFolderPath, new ErrorStackTraceReportRunner(
					new ErrorStackTraceReport(errorTypeParsed, startDate, endDate, beltaroItemCriterion) { MaxResults = maxResults, OrderDescending = orderDescending }));

			return new
			{
				ErrorSummaryCounts = errorSummaries.Select(r => new
				{
					MessageWithExceptionClass = r.ExceptionClass + ": " + r.Message,
					Count = r.Count
				}),
				ErrorType = errorType,			
				ErrorStackTraces = results.Select(r => new
				{
					Count = r.Count,
					StartDateTime = r.PeriodStart,
					Message = r.Message,
					Details = r.StackFrames.Select(f => new
					{
						ProcessId = f.ProcessId,
						ProcessName = getProcessName(solutionName, f.ProcessId),
						MinimumDuration = f.MinimumDuration,
						MaximumDuration = f.MaximumDuration,
						AverageDuration = f.AverageDuration,
						InputParameters = f.InputParameters.Select(p => new { Name = p.Name, Value = p.Value })
					})
				})
			};
		}

		/// <summary>
		/// Materialises the runner's rows while the database is still open. A missing Metrics.db
		/// gives an empty list, and any exception is logged and also gives an empty list, so
		/// callers see a failure the same way as no data.
		/// </summary>
		public static List<ReportResultType> RunReport<ReportType, ReportResultType>(string metricsFolderPath, ReportRunner<ReportType, ReportResultType> runner)
			where ReportType : Report where ReportResultType : ReportResult
		{
			var databaseFilePath = Path.Combine(metricsFolderPath, "Metrics.db");

			if (!File.Exists(databaseFilePath))
				return new List<ReportResultType>();

			try
			{
				using (var database = new MetricsDatabase(databaseFilePath, true))
					return runner.Run(database).ToList();
			}
			catch (Exception ex)
			{
				logger.Log(ex);
				return new List<ReportResultType>();
			}
		}
		
		/// <summary>
		/// Maps the period to the same bucket widths as GetMetricsPeriodBreakdown and hands the
		/// range to SolutionMetricsQuery, boxing each value as object.
		/// </summary>
		public static IDictionary<string, object> GetSolutionMetrics(string metricsFolderPath, Period periodSelection,
			IDictionary<string, IEnumerable<string>> serviceEventIds, CancellationToken cancellationToken, int? errorMaxLength = 500)
		{
			if (cancellationToken.IsCancellationRequested) throw new OperationCanceledException();

			DateTime startDate, endDate;
			GetDateRange(periodSelection, out startDate, out endDate);

			int intervalsPerDay;
			switch (periodSelection)
			{
				case Period.Day:
					intervalsPerDay = 24;
					break;
				case Period.Week:
					intervalsPerDay = 2;
					break;
				case Period.Month:
					intervalsPerDay = 1;
					break;
				default:
					throw new ArgumentException("Unknown period: " + periodSelection.ToString());
			}

			return new SolutionMetricsQuery(metricsFolderPath, startDate, endDate, intervalsPerDay)
				.Execute(serviceEventIds, errorMaxLength).ToDictionary(pair => pair.Key, pair => pair.Value as object);
		}

		/// <summary>
		/// A given step start is converted to UTC and ends one bucket later: 1 hour, 12 hours or 1
		/// day. Without a step start, the trailing period is used.
		/// </summary>
		private static void GetDateRange(Period periodSelection, DateTime? periodStepStartDate, out DateTime startDate, out DateTime endDate)
		{
			if (periodStepStartDate.HasValue)
			{
				var currentPeriodStepStart = periodStepStartDate.Value.ToUniversalTime();

				startDate = currentPeriodStepStart;
				endDate = GetPeriodStepEndDate(periodSelection, currentPeriodStepStart);
			}
			else
				GetDateRange(periodSelection, out startDate, out endDate);
		}

		private static void GetDateRange(Period periodSelection, out DateTime startDate, out DateTime endDate)
		{
			var now = DateTime.UtcNow;
			// Drops seconds and milliseconds so the end lands on a whole minute.
			endDate = now.AddMilliseconds(-now.Millisecond).AddSeconds(-now.Second);
			// A month ends at the next UTC midnight, even when now is already midnight, because
			// 00:00 gets 24 hours added.
			if (periodSelection == Period.Month)
				endDate = endDate.AddMinutes(-endDate.Minute).AddHours(24 - endDate.Hour);
			else
			{
				// Rounds up to the next half hour and always moves forward. At 10:07 the result is
				// 23, so the end is 10:30; 10:40 gives 20 and 11:00; 10:30 gives 0, which is
				// replaced by 30, and 11:00.
				var minutes = (60 - endDate.Minute) % 30;
				if (minutes == 0) minutes = 30;
				endDate = endDate.AddMinutes(minutes);
			}

			// The start is one day, seven days or one calendar month before the rounded end.
			switch (periodSelection)
			{
				case Period.Day:
					startDate = endDate.AddDays(-1);
					break;
				case Period.Week:
					startDate = endDate.AddDays(-7);
					break;
				case Period.Month:
					startDate = endDate.AddMonths(-1);
					break;
				default:
					throw new ArgumentException("Unknown period: " + periodSelection.ToString());
			}
		}
		
		private static DateTime GetPeriodStepEndDate(Period periodSelection, DateTime periodStepStart)
		{
			switch (periodSelection)
			{
				case Period.Day:
					return periodStepStart.AddHours(1);
				case Period.Week:
					return periodStepStart.AddHours(12);
				case Period.Month:
					return periodStepStart.AddDays(1);
				default:
					throw new ArgumentException("Unknown period: " + periodSelection.ToString());
			}
		}
		
		/// <summary>
		/// With no errorType, takes the first summary row and writes back its "class: message"
		/// text. If there are no rows, it writes an empty string and returns null. A given string
		/// is split at its first ": ", so "IOException: Disk: full" gives class "IOException" and
		/// message "Disk: full". A string without ": " makes IndexOf return -1, and Substring then
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		private static ErrorType ParseErrorType(ref string errorType, IEnumerable<ErrorSummaryReportResult> errorSummaries)
		{
			if (errorType == null)
			{
				var errorSummary = errorSummaries.FirstOrDefault();
				if (errorSummary == null)
				{
					errorType = String.Empty;
					return null;
				}
				errorType = errorSummary.ExceptionClass + ": " + errorSummary.Message;
				return new ErrorType(errorSummary.ExceptionClass, errorSummary.Message);
			}
			else
			{
				var index = errorType.IndexOf(": ");
				return new ErrorType(errorType.Substring(0, index), errorType.Substring(index + 2));
			}
		}
	}
}
