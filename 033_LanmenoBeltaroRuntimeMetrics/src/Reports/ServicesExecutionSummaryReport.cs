/*
 * Execution summary limited to executions that have a ServiceId and grouped by it, which gives
 * success and failure counts per service. The result type adds the ServiceId field filled from
 * that column.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public class ServicesExecutionSummaryReport : ExecutionSummaryReport
	{
		public ServicesExecutionSummaryReport(System.DateTime startDate, System.DateTime? endDate = null)
			: base(startDate, endDate, new BeltaroItemCriterion { ServicesOnly = true }) { }

		public override IEnumerable<string> GetGroupClauses()
		{
			return base.GetGroupClauses().Concat(new[] { "ServiceId" });
		}
	}

	public class ServicesExecutionSummaryReportResult : ExecutionSummaryReportResult
	{
		public string ServiceId { get; set; }
	}
}
