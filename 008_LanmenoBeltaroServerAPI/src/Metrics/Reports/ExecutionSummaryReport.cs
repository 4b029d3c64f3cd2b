/*
 * Summary report whose IntervalsPerDay defaults to -1, which makes the runner group by Success
 * only.
 */
using System;


namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public class ExecutionSummaryReport : Report {

		public ExecutionSummaryReport(DateTime startDate, DateTime? endDate = null, BeltaroItemCriterion beltaroItemCriterion = null)
			: base(startDate, endDate, beltaroItemCriterion) {
			IntervalsPerDay = -1;
		}

		public int IntervalsPerDay { get; set; }


	}
}
