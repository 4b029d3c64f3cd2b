/*
 * Base for all metric reports. It holds a date range and an optional item criterion and turns them
 * into SQL where-clauses whose @ names match its own properties. GetClauses always yields a time
 * clause and either a process clause or a top-level clause, then adds solution, service and
 * services-only clauses when they are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public abstract class Report {

		protected Report(DateTime startDate, BeltaroItemCriterion beltaroItemCriterion)
			: this(startDate, null, beltaroItemCriterion) { }

		protected Report(DateTime startDate, DateTime? endDate, BeltaroItemCriterion beltaroItemCriterion) {
			StartDate = startDate;
			EndDate = endDate;
			this.beltaroItemCriterion = beltaroItemCriterion;
		}

		public DateTime StartDate { get; private set; }
		
		public DateTime? EndDate { get; private set; }

		/// <summary>
		/// With no criterion these getters return null or false, but the setters write straight to
		/// the criterion, so setting them needs one.
		/// </summary>
		public string SolutionId { get { return beltaroItemCriterion?.SolutionId; } set { beltaroItemCriterion.SolutionId = value; } }
		public string ServiceId { get { return beltaroItemCriterion?.ServiceId; } set { beltaroItemCriterion.ServiceId = value; } }
		public string ProcessId { get { return beltaroItemCriterion?.ProcessId; } set { beltaroItemCriterion.ProcessId = value; } }
		public bool ServicesOnly { get { return beltaroItemCriterion != null && beltaroItemCriterion.ServicesOnly; } set { beltaroItemCriterion.ServicesOnly = value; } }


		BeltaroItemCriterion beltaroItemCriterion;

		internal virtual IEnumerable<string> GetClauses() {
			return new [] {
				// Time filter part
				(EndDate.HasValue ? "StartDateTime between @StartDate and @EndDate" : "StartDateTime >= @StartDate"),
				(ProcessId == null ? "ParentExecutionId is null" : "ProcessId = @ProcessId")
			}.Concat(
				// Beltaro item part
				SolutionId == null ? Enumerable.Empty<string>() : Enumerable.Repeat("SolutionId = @SolutionId", 1)
			).Concat(
				ServiceId == null ? Enumerable.Empty<string>() : Enumerable.Repeat("ServiceId = @ServiceId", 1)
			).Concat(
				ServicesOnly ? Enumerable.Repeat("ServiceId is not null", 1) : Enumerable.Empty<string>()
			);
		}

	}

	public class BeltaroItemCriterion {
		/// <summary>
		/// Only SolutionId is set at construction; the other filters are assigned afterwards.
		/// </summary>
		public BeltaroItemCriterion(string solutionId) {
			SolutionId = solutionId;
		}

		public string SolutionId { get; set; }
		public string ServiceId { get; set; }
		public string ProcessId { get; set; }
		public bool ServicesOnly { get; set; }
	}
}
