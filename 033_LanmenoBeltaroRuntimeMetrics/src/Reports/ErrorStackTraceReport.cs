/*
 * Extends execution detail reports with the chain of failing child executions behind each error.
 * For every base result it follows ErrorChildExecutionId links through the Execution table,
 * collecting one frame per row together with that row's input parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Runtime.Metrics.Database;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public class ErrorStackTraceReportRunner : ExecutionDetailReportRunnerBase<ErrorStackTraceReport, ErrorStackTraceReportResult>
	{
		public ErrorStackTraceReportRunner(ErrorStackTraceReport report) : base(report) { }

		public override IEnumerable<ErrorStackTraceReportResult> Run(MetricsDatabase database)
		{
			// The Select is lazy, so these queries run per result as the caller enumerates, and
			// the database must still be open then.
			return base.Run(database).Select(r => {
				// Seeding the child id with the result's own id makes the first query fetch the
				// reported execution itself as the top frame.
				StackFrame stackFrame = new StackFrame { ErrorChildExecutionId = r.ExecutionId };
				while (stackFrame != null) {
					// The walk ends when the id matches no row, including a null child id. Frames
					// run from the reported execution down to the innermost child where the error
					// arose.
					stackFrame = database.Query<StackFrame>(
						@"select ExecutionId, ErrorChildExecutionId, ProcessId, MinimumDuration, MaximumDuration, AverageDuration 
						from Execution where ExecutionId = @ErrorChildExecutionId", stackFrame).SingleOrDefault();
					if (stackFrame != null) {
						r.StackFrames.Add(stackFrame);
						stackFrame.InputParameters.AddRange(database.Query<InputParameter>("select Name, Value from InputParameter where ExecutionId = @ExecutionId", stackFrame));
					}
				}
				return r;
			});
		}
	}

	public class ErrorStackTraceReport : ExecutionDetailReportBase
	{
		public ErrorStackTraceReport(ErrorType errorType, DateTime startDate, DateTime? endDate = null, BeltaroItemCriterion beltaroItemCriterion = null)
			: base(startDate, endDate, beltaroItemCriterion)
		{
			ErrorType = errorType;
		}
	}

	public class ErrorStackTraceReportResult : ExecutionDetailReportResultBase
	{
		public ErrorStackTraceReportResult()
		{
			StackFrames = new List<StackFrame>();
		}

		public List<StackFrame> StackFrames { get; private set; }
	}

	public class StackFrame
	{
		public StackFrame()
		{
			InputParameters = new List<InputParameter>();
		}

		public string ExecutionId { get; set; }
		public string ErrorChildExecutionId { get; set; }
		public string ProcessId { get; set; }
		public int MinimumDuration { get; set; }
		public int MaximumDuration { get; set; }
		public int AverageDuration { get; set; }
		public List<InputParameter> InputParameters { get; private set; }
	}
}
