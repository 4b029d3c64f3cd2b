/*
 * Summary report for one item over a date range: success and failure totals plus named errors with
 * their counts; Errors starts as an empty sequence rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports;

internal class MetricsSummary : Metric
{
    public MetricsSummary(string itemId, DateTime startDate, DateTime endDate)
        : base(startDate, endDate)
    {
        ItemId = itemId;
        Errors = Enumerable.Empty<Error>();
    }

    public string ItemId { get; }
    public int SuccessCount { get; set; }
    public int FailureCount { get; set; }
    public IEnumerable<Error> Errors { get; set; }
}

internal class Error
{
    public string Name { get; set; }
    public int Count { get; set; }
}
