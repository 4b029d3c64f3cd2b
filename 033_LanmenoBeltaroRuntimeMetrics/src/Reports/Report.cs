/*
 * Base for the metric reports. It holds the date range and the item criterion and turns them into
 * SQL where clauses, which runners join with "and". The ServiceId, ProcessId and ServicesOnly
 * setters write through to the criterion object, so they also change a criterion that the caller
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public abstract class Report
	{
		private readonly BeltaroItemCriterion beltaroItemCriterion;

		/// <summary>
		/// beltaroItemCriterion is dereferenced by the ServiceId, ProcessId and ServicesOnly
		/// properties, so a null criterion stands for an empty one.
		/// </summary>
		protected Report(DateTime startDate, DateTime? endDate, BeltaroItemCriterion beltaroItemCriterion)
		{
			StartDate = startDate;
			EndDate = endDate;
			this.beltaroItemCriterion = beltaroItemCriterion ?? new BeltaroItemCriterion();
		}

		public DateTime StartDate { get; }
		public DateTime? EndDate { get; }

		public string ServiceId
		{
			get { return beltaroItemCriterion.ServiceId; }
			set { beltaroItemCriterion.ServiceId = value; }
		}

		public string ProcessId
		{
			get { return beltaroItemCriterion.ProcessId; }
			set { beltaroItemCriterion.ProcessId = value; }
		}

		public bool ServicesOnly
		{
			get { return beltaroItemCriterion.ServicesOnly; }
			set { beltaroItemCriterion.ServicesOnly = value; }
		}

		internal virtual IEnumerable<string> GetClauses()
		{
			// A ProcessId selects that process's executions; without one, only top-level
			// executions, whose ParentExecutionId is null, are included. With no EndDate the range
			// has no upper bound.
			return new[] { EndDate.HasValue ? "StartDateTime between @StartDate and @EndDate" : "StartDateTime >= @StartDate",
				ProcessId == null ? "ParentExecutionId is null" : "ProcessId = @ProcessId"}
				.Concat(ServiceId == null ? Enumerable.Empty<string>() : Enumerable.Repeat("ServiceId = @ServiceId", 1))
				.Concat(ServicesOnly ? Enumerable.Repeat("ServiceId is not null", 1) : Enumerable.Empty<string>());
		}
	}

	public class BeltaroItemCriterion
	{
		public string ServiceId { get; set; }
		public string ProcessId { get; set; }
		public bool ServicesOnly { get; set; }
	}
}
