/*
 * Pairs a service's breakdown and summary with per-event pairs keyed by string in EventsMetrics;
 * no property is initialized, so each is null until assigned.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports

{
    internal class ServiceMetric
    {
        public MetricsBreakdown Breakdown { get; set; }
        public MetricsSummary MetricsSummary { get; set; }
        public Dictionary<string, EventMetric> EventsMetrics { get; set; }
    }

    internal class EventMetric
    {
        public MetricsBreakdown Breakdown { get; set; }
        public MetricsSummary MetricsSummary { get; set; }
    }
}
