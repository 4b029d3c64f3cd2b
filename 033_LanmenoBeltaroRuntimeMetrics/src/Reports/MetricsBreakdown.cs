/*
 * Breakdown report over a date range whose Data is a series of per-date success and error counts;
 * Data starts empty, not null, until assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports;

internal class MetricsBreakdown : Metric
{
    public MetricsBreakdown(DateTime startDate, DateTime endDate)
        : base(startDate, endDate)
    {
        Data = Enumerable.Empty<DataPoint>();
    }

    public IEnumerable<DataPoint> Data { get; set; }
}

public enum Period
{
    Day,
    Week,
    Month
}

internal class DataPoint
{
    public DateTime date { get; set; }
    public int successes { get; set; }
    public int errors { get; set; }
}
