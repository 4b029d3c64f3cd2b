/*
 * Base runner: a subclass supplies the SQL for its report, and Run queries the database with the
 * report as the source of the @ parameters.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Persistence.Database;

namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public abstract class ReportRunner<ReportType, ReportResultType>
		where ReportType: Report
		where ReportResultType: ReportResult {
		private ReportType report;

		protected abstract string GetSql(ReportType report);

		protected ReportRunner(ReportType report) {
			this.report = report;
		}

		public virtual IEnumerable<ReportResultType> Run(IDatabase database) {
			return database.Query<ReportResultType>(GetSql(report), report);
		}

	}

}
