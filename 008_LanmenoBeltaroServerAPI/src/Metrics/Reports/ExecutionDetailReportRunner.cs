/*
 * Runs the shared detail query and attaches input parameters to rows that carry an error. Rows
 * without an error keep an empty InputParameters list.
 */
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Metrics;
using Lanmeno.Beltaro.Persistence.Database;

namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {


	public class ExecutionDetailReportRunner : ExecutionDetailReportRunnerBase<ExecutionDetailReport, ExecutionDetailReportResult> {

		public ExecutionDetailReportRunner(ExecutionDetailReport report)
			: base(report) { }

		public override System.Collections.Generic.IEnumerable<ExecutionDetailReportResult> Run(IDatabase database) {
			return base.Run(database).Select(r => {
				// ExceptionClass is null for error-free rows, because the left join finds no Error
				// row for them.
				if (r.ExceptionClass != null) {
					// Parameters come from the single ExecutionId that SQLite returns for the
					// group, not from every execution in it. The lookup runs lazily as the results
					// are enumerated.
					r.InputParameters.AddRange(database.Query<InputParameter>("select Name, Value from InputParameter where ExecutionId = @ExecutionId", r));
				}
				return r;
			});
		}

	}

	public class ExecutionDetailReport : ExecutionDetailReportBase {

		public ExecutionDetailReport(System.DateTime startDate, System.DateTime? endDate = null, BeltaroItemCriterion beltaroItemCriterion = null)
			: base(startDate, endDate, beltaroItemCriterion) { }

	}


	public class ExecutionDetailReportResult : ExecutionDetailReportResultBase {

		public ExecutionDetailReportResult()
			: base() {
			InputParameters = new System.Collections.Generic.List<InputParameter>();
		}

		public System.Collections.Generic.List<InputParameter> InputParameters { get; private set; }

	}
}
