using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
    /// <summary>
    /// Defines a Services Execution Summary Report.
    /// </summary>
    public class ServicesExecutionSummaryReport : ExecutionSummaryReport
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServicesExecutionSummaryReport"/> class.
        /// </summary>
        /// <param name="startDate">The report start date.</param>
        /// <param name="endDate">The report end date.</param>
        public ServicesExecutionSummaryReport(DateTime startDate, DateTime? endDate = null) : base(startDate, endDate, new BeltaroItemCriterion() { ServicesOnly = true }) { }

        /// <summary>
        /// Gets the group clauses for the report query.
        /// </summary>
        /// <returns>A collection of grouping expressions to use in the report query.</returns>
        public override IEnumerable<string> GetGroupClauses() => base.GetGroupClauses().Concat(new[] { "ServiceId" });
    }
}
