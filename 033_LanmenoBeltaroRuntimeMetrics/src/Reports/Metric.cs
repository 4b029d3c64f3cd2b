/*
 * Abstract base for reports, holding the start and end dates set once by the constructor.
 */
using System;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports;

internal abstract class Metric
{
    public Metric(DateTime startDate, DateTime endDate)
    {
        StartDate = startDate;
        EndDate = endDate;
    }

    public DateTime StartDate { get; }
    public DateTime EndDate { get; }
}
