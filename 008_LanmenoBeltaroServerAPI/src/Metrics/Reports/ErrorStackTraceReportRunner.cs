/*
 * Builds error stack-trace reports. For each grouped row of the shared detail query, it follows
 * the ErrorChildExecutionId links through the Execution table, adding each execution it reaches as
 * a StackFrame with that execution's input parameters. Frames are listed from the reported
 * execution down the chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Persistence.Database;

namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public class ErrorStackTraceReportRunner : ExecutionDetailReportRunnerBase<ErrorStackTraceReport, ErrorStackTraceReportResult> {

		public ErrorStackTraceReportRunner(ErrorStackTraceReport report)
			: base(report) { }

		public override IEnumerable<ErrorStackTraceReportResult> Run(IDatabase database) {
			// Evaluated lazily through Select, so these extra queries run when the caller
			// enumerates, for example inside MetricsStore.RunReport's ToList.
			return base.Run(database).Select(r => {
				// get stack frame for errorchildexecutionid of execution
				StackFrame stackFrame = new StackFrame() { ErrorChildExecutionId = r.ExecutionId };
				// The seed frame holds the row's own ExecutionId in ErrorChildExecutionId, so the
				// first query fetches that execution; each fetched frame then aims the next query
				// at its child. The walk ends when the link is null or finds no row, because
				// SingleOrDefault then returns null.
				while (stackFrame != null) {
					stackFrame = database.Query<StackFrame>(
						@"select ExecutionId, ErrorChildExecutionId, ProcessId, MinimumDuration, MaximumDuration, AverageDuration 
						from Execution where ExecutionId = @ErrorChildExecutionId", stackFrame).SingleOrDefault();

					if (stackFrame != null) {
						r.StackFrames.Add(stackFrame);
						// Parameters are looked up by the frame's own ExecutionId, so each frame
						// lists only the inputs of that one execution.
						stackFrame.InputParameters.AddRange(database.Query<Common.SDK.Metrics.InputParameter>("select Name, Value from InputParameter where ExecutionId = @ExecutionId", stackFrame));
					}

				}
				return r;
			});
		}

	}

	public class ErrorStackTraceReport : ExecutionDetailReportBase {

		public ErrorStackTraceReport(ErrorType errorType, DateTime startDate, DateTime? endDate = null, BeltaroItemCriterion beltaroItemCriterion = null)
			: base(startDate, endDate, beltaroItemCriterion) {
			// With ErrorType set, the clauses filter on this class and message instead of on
			// error-free executions.
			ErrorType = errorType;
		}

	}

	public class ErrorStackTraceReportResult : ExecutionDetailReportResultBase {

		public ErrorStackTraceReportResult()
			: base() {
			StackFrames = new List<StackFrame>();
		}

		public List<StackFrame> StackFrames { get; private set; }

	}

	public class StackFrame {

		public StackFrame() {
			InputParameters = new List<Common.SDK.Metrics.InputParameter>();
		}

		public string ExecutionId { get; set; }

		public string ErrorChildExecutionId { get; set; }

		public string ProcessId { get; set; }

		public int MinimumDuration { get; set; }

		public int MaximumDuration { get; set; }

		public int AverageDuration { get; set; }

		public List<Common.SDK.Metrics.InputParameter> InputParameters { get; private set; }
	}
}
