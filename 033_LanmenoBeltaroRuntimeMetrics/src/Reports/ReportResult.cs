namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	/// <summary>
	/// Base of the rows a report returns; Dapper fills each result's properties from the columns of
	/// the report's query.
	/// </summary>
	public abstract class ReportResult
	{
	}
}
