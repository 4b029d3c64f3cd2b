/*
 * Splits the services execution summary further by ProcessId. Since no ProcessId filter is set,
 * only executions whose ParentExecutionId is null are counted, grouped per ServiceId and
 * ProcessId.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public class ProcessesExecutionSummaryReport : ServicesExecutionSummaryReport
	{
		public ProcessesExecutionSummaryReport(System.DateTime startDate, System.DateTime? endDate = null)
			: base(startDate, endDate) { }

		public override IEnumerable<string> GetGroupClauses()
		{
			return base.GetGroupClauses().Concat(new[] { "ProcessId" });
		}
	}

	public class ProcessesExecutionSummaryReportResult : ServicesExecutionSummaryReportResult
	{
		public string ProcessId { get; set; }
	}
}
