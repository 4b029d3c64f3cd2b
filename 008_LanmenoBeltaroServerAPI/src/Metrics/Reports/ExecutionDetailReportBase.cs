/*
 * Base for detail reports: adds a result limit, a time-bucket size and an optional error filter to
 * Report's clauses.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public abstract class ExecutionDetailReportBase : Report {

		private const int MinutesInDay = 1440;

		public ExecutionDetailReportBase(DateTime startDate, DateTime? endDate = null, BeltaroItemCriterion beltaroItemCriterion = null)
			: base(startDate, endDate, beltaroItemCriterion) {
			// The default of 1440 intervals per day groups rows into one-minute periods.
			IntervalsInDay = MinutesInDay;
		}

		public int? MaxResults { get; set; }

		public int IntervalsInDay { get; set; }

		public ErrorType ErrorType { get; set; }

		public string ExceptionClass {
			get { return ErrorType?.ExceptionClass; }
		}
		public string Message {
			get { return ErrorType?.Message; }
		}

		internal override IEnumerable<string> GetClauses() {
			// With ErrorType set, rows must match its class and message; without it, only
			// executions with no error are kept.
			return base.GetClauses().Concat(
				ErrorType != null ?
					new[] { "ExceptionClass = @ExceptionClass", "Message = @Message" } :
					Enumerable.Repeat("ex.ErrorId is null", 1)
			);
		}

	}
}
