/*
 * Returns detailed execution rows taken from the base runner and attaches the input parameters of
 * each failed execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Runtime.Metrics.Database;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{

	public class ExecutionDetailReportRunner : ExecutionDetailReportRunnerBase<ExecutionDetailReport, ExecutionDetailReportResult>
	{
		public ExecutionDetailReportRunner(ExecutionDetailReport report) : base(report) { }

		public override IEnumerable<ExecutionDetailReportResult> Run(MetricsDatabase database)
		{
			// Lazy like the base results, so each parameter lookup runs during enumeration while
			// the database is open.
			return base.Run(database).Select(r => {
				// ExceptionClass serves as the failure marker here. Input parameters are stored
				// only for executions whose group had an error, so successful rows need no lookup.
				if (r.ExceptionClass != null) {
					r.InputParameters.AddRange(database.Query<InputParameter>("select Name, Value from InputParameter where ExecutionId = @ExecutionId", r));
				}
				return r;
			});
		}
	}
	
	public class ExecutionDetailReport : ExecutionDetailReportBase
	{
		public ExecutionDetailReport(DateTime startDate, DateTime? endDate = null, BeltaroItemCriterion beltaroItemCriterion = null)
			: base(startDate, endDate, beltaroItemCriterion)
		{
		}
	}

	public class ExecutionDetailReportResult : ExecutionDetailReportResultBase
	{
		public ExecutionDetailReportResult()
		{
			InputParameters = new List<InputParameter>();
		}

		public List<InputParameter> InputParameters { get; private set; }
	}
}
