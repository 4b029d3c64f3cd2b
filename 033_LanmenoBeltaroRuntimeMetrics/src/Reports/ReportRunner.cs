/*
 * Pairs a report with SQL text built by a subclass and runs that text on the database, passing the
 * report itself as the query's parameter object.
 */
namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public abstract class ReportRunner<ReportType, ReportResultType> where ReportType : Report where ReportResultType : ReportResult
	{
		private readonly ReportType report;

		protected ReportRunner(ReportType report)
		{
			this.report = report;
		}

		public virtual System.Collections.Generic.IEnumerable<ReportResultType> Run(Database.MetricsDatabase database)
		{
			return database.Query<ReportResultType>(GetSql(report), report);
		}

		protected abstract string GetSql(ReportType report);
	}
}
