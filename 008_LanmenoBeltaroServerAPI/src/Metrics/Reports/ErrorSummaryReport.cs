/*
 * Report with only the base date and item filters, which ErrorSummaryReportRunner uses to count
 * errors.
 */
using System;


namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public class ErrorSummaryReport : Report {
		public ErrorSummaryReport(DateTime startDate, DateTime? endDate = null, BeltaroItemCriterion beltaroItemCriterion = null)
			: base(startDate, endDate, beltaroItemCriterion) { }


	}
}
