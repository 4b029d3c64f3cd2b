/*
 * Splits the services error summary further by ProcessId, so rows are grouped per ServiceId and
 * ProcessId, and the result type adds the matching ProcessId field.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public class ProcessesErrorSummaryReport : ServicesErrorSummaryReport
	{
		public ProcessesErrorSummaryReport(System.DateTime startDate, System.DateTime? endDate = null)
			: base(startDate, endDate) { }

		public override IEnumerable<string> GetGroupClauses()
		{
			return base.GetGroupClauses().Concat(new[] { "ProcessId" });
		}
	}

	public class ProcessesErrorSummaryReportResult : ServicesErrorSummaryReportResult
	{
		public string ProcessId { get; set; }
	}
}
