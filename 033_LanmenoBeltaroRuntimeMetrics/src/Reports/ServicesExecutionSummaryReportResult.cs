namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
    /// <summary>
    /// Defines a Services Execution Summary Report result item.
    /// </summary>
    public class ServicesExecutionSummaryReportResult : ExecutionSummaryReportResult
    {
        /// <summary>
        /// Gets or sets the service Id.
        /// </summary>
        public string ServiceId { get; set; }
    }
}
