/*
 * Error summary limited to executions that have a ServiceId, with ServiceId added to the base
 * group columns. The criterion is built here, so callers cannot pass their own.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public class ServicesErrorSummaryReport : ErrorSummaryReport
	{
		public ServicesErrorSummaryReport(System.DateTime startDate, System.DateTime? endDate = null)
			: base(startDate, endDate, new BeltaroItemCriterion { ServicesOnly = true }) { }

		public override IEnumerable<string> GetGroupClauses()
		{
			return base.GetGroupClauses().Concat(new[] { "ServiceId" });
		}
	}

	public class ServicesErrorSummaryReportResult : ErrorSummaryReportResult
	{
		public string ServiceId { get; set; }
	}
}
