using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
    /// <summary>
    /// Queries the performance metrics of all services and events in a solution.
    /// </summary>
    class SolutionMetricsQuery
    {
        private readonly string metricsFolderPath;
        private readonly DateTime startDate;
        private readonly DateTime endDate;
        /// <summary>
        /// Used only by the breakdown reports to split each day into periods.
        /// </summary>
        private readonly int intervalsPerDay;

        public SolutionMetricsQuery(string metricsFolderPath, DateTime startDate, DateTime endDate, int intervalsPerDay)
        {
            this.metricsFolderPath = metricsFolderPath;
            this.startDate = startDate;
            this.endDate = endDate;
            this.intervalsPerDay = intervalsPerDay;
        }

        /// <summary>
        /// Queries the performance metrics of all services and events in the solution corresponding to the metrics folder.
        /// Any errors of more than the specified maximum length are truncated.
        /// </summary>
        /// <param name="servicesEventsIds">The ids of the events in each service, used to populate the returned metrics when they aren't yet available in the repository.</param>
        /// <param name="errorMaxLength">Maximum length of any error messages. Longer messages are truncated.</param>
        /// <returns>The performance metrics for each service.</returns>
        public IDictionary<string, ServiceMetric> Execute(IDictionary<string, IEnumerable<string>> servicesEventsIds, int? errorMaxLength = 500)
        {
            // First, get service metrics breakdown for the specified period.
            var servicesMetricsPeriodBreakdown = GetServicesMetricsPeriodBreakdown();
            // Second, get services metrics summary.
            var servicesMetricsSummary = GetServicesMetricsSummary(errorMaxLength);
            // Third, get events metrics summary for successes and failures, and events metrics breakdown for the specified period.
            var eventsMetricsSuccessesAndFailures = GetEventsMetricsSuccessesAndFailures(errorMaxLength);
            // Every (service, event) key in this breakdown must also exist in the successes and
            // failures dictionary, since the events are looked up there by indexer and a missing
            // key throws.
            var eventsMetricsPeriodBreakdown = GetEventsMetricsPeriodBreakdown();
            // Fourth, avoid having to do cartesian comparisons by precalculating events metrics first.
            var allEvents = GetEventMetrics(servicesEventsIds, eventsMetricsSuccessesAndFailures, eventsMetricsPeriodBreakdown);
            // Then, join the services metrics breakdown and summary with the metrics of their events.
            var serviceEventsJoined = servicesMetricsPeriodBreakdown
                .Join(servicesMetricsSummary, periodBreakdown => periodBreakdown.Key, metricsSummary => metricsSummary.Key, (periodBreakdown, metricsSummary) =>
                    (id: periodBreakdown.Key, breakdown: periodBreakdown.Value, metricsSummary: metricsSummary.Value, eventMetrics: allEvents.Where(r => r.id == periodBreakdown.Key).ToDictionary(r => r.eventId, r => (r.breakdown, r.metricsSummary))));
            // Finally, define the returned object shape as service metrics and their events.
            return serviceEventsJoined.Union(GetEventMetrics(servicesEventsIds, serviceEventsJoined))
                .ToDictionary(r => r.id, r => new ServiceMetric
                {
                    Breakdown = r.breakdown,
                    MetricsSummary = r.metricsSummary,
                    EventsMetrics = r.eventMetrics.ToDictionary(e => e.Key, e => new EventMetric { Breakdown = e.Value.breakdown, MetricsSummary = e.Value.metricsSummary })
                });
        }

        /// <summary>
        /// Returns empty metrics for the services that don't have metrics yet, including empty metrics for their events, using the events ids in the service definition.
        /// </summary>
        private IEnumerable<(string id, MetricsBreakdown breakdown, MetricsSummary metricsSummary, Dictionary<string, (MetricsBreakdown breakdown, MetricsSummary metricsSummary)> eventMetrics)> GetEventMetrics(
            IDictionary<string, IEnumerable<string>> servicesEventsIds,
            IEnumerable<(string id, MetricsBreakdown breakdown, MetricsSummary metricsSummary, Dictionary<string, (MetricsBreakdown breakdown, MetricsSummary metricsSummary)> eventMetrics)> serviceEventsJoined
        )
        {
            // The missing ids are ids of services that don't have metrics. Generate records for those with zero metrics and no events.
            var missingServiceMetrics = servicesEventsIds.Keys.Except(serviceEventsJoined.Select(s => s.id)).Select(itemId => (id: itemId, breakdown: new MetricsBreakdown(startDate, endDate), metricsSummary: new MetricsSummary(itemId, startDate, endDate),
                    eventMetrics: servicesEventsIds[itemId].ToDictionary(e => e, e => (new MetricsBreakdown(startDate, endDate), new MetricsSummary(itemId, startDate, endDate)))));
            // Only services listed in servicesEventsIds and absent from the recorded metrics get
            // zero records. A duplicate event id in a service's list makes ToDictionary throw.
            return missingServiceMetrics;
        }

        /// <summary>
        /// Returns the metrics of events, including the ones that haven't been called yet, using the events ids in the service definition.
        /// </summary>
        private IEnumerable<(string id, string eventId, MetricsBreakdown breakdown, MetricsSummary metricsSummary)> GetEventMetrics(
            IDictionary<string, IEnumerable<string>> servicesEventsIds, Dictionary<string, Dictionary<string, MetricsSummary>> eventsMetrics,
            IDictionary<(string serviceId, string eventId), MetricsBreakdown> eventsPeriodBreakdown)
        {
            // Combine the period dates with events metrics summary to get the metrics breakdown for each event.
            var eventMetrics = eventsPeriodBreakdown.Select(periodBreakdown => (id: periodBreakdown.Key.serviceId, eventId: periodBreakdown.Key.eventId,
                breakdown: periodBreakdown.Value, metricsSummary: eventsMetrics[periodBreakdown.Key.serviceId][periodBreakdown.Key.eventId]));
            // The metrics repository does not include ids of events with no metrics. Add missing ids, which are known from the service definition, to the metrics summaries and breakdown lists.
            var missingEventMetrics = from service in servicesEventsIds from @event in service.Value
                where !eventMetrics.Select(e => e.eventId).Contains(@event)
                select (id: service.Key, eventId: @event, breakdown: new MetricsBreakdown(startDate, endDate), metricsSummary: new MetricsSummary(@event, startDate, endDate));
            // An event id counts as present if it appears under any service. A service whose event
            // id is recorded only for another service does not get a zero record for it.
            return eventMetrics.Union(missingEventMetrics);
        }

        /// <summary>
        /// Gets a list of metrics breakdown of services within the specified time period. The data points list includes dates where there are no metrics, and 0 for the counts.
        /// </summary>
        private IDictionary<string, MetricsBreakdown> GetServicesMetricsPeriodBreakdown()
        {
            // The end date is passed as null here, so the breakdown report is bounded only by the
            // start date. The summary reports are bounded by both dates. IntervalsPerDay sets how
            // many periods each day is split into.
            var executionSummaryReport = new ServicesExecutionSummaryReport(startDate, null) { IntervalsPerDay = intervalsPerDay };
            var executionResults = ReportRepository.RunReport(metricsFolderPath, new ExecutionSummaryReportRunner<ServicesExecutionSummaryReport, ServicesExecutionSummaryReportResult>(executionSummaryReport))
                .ToList();
            // Period starts are collected across all services, so every service's breakdown gets a
            // point for each period that any service recorded, with zero counts where it had none.
            // Periods with no data for any service do not appear. The sequence is deferred and is
            // evaluated again for each service.
            var periodDates = executionResults.Select(r => r.PeriodStart).Distinct();

            // Function to get the count of successes or failures.
            Func<ServicesExecutionSummaryReportResult, int> getCount = result => result == null ? 0 : result.Count;

            // Convert the metrics to the breakdown we need.
            return executionResults.GroupBy(result => result.ServiceId)
                .ToDictionary(r => r.Key, groupedResult => new MetricsBreakdown(startDate, endDate)
                {
                    Data = periodDates.Select(d => new DataPoint()
                    { date = d, successes = getCount(groupedResult.SingleOrDefault(r => r.Success && r.PeriodStart == d)), errors = getCount(groupedResult.SingleOrDefault(r => !r.Success && r.PeriodStart == d)) })
                });
        }

        /// <summary>
        /// Gets a list of metrics summary of all services (successes, failures and error details), but not the breakdown.
        /// </summary>
        private IDictionary<string, MetricsSummary> GetServicesMetricsSummary(int? errorMaxLength = 500)
        {
            // First, get the list of services from the success and failure reports.
            var executionSummaryReport = new ServicesExecutionSummaryReport(startDate, endDate);
            // Without IntervalsPerDay this report gives totals over the whole range rather than
            // per-period rows.
            var executionResults = ReportRepository.RunReport(metricsFolderPath, new ExecutionSummaryReportRunner<ServicesExecutionSummaryReport, ServicesExecutionSummaryReportResult>(executionSummaryReport))
                .ToList();
            // SingleOrDefault requires at most one row per service and outcome in this report,
            // otherwise it throws. A missing row yields a zero count.
            Func<string, ServicesExecutionSummaryReportResult> getSuccessResult = serviceId => executionResults.SingleOrDefault(r => r.ServiceId == serviceId && r.Success == true);
            Func<string, ServicesExecutionSummaryReportResult> getFailureResult = serviceId => executionResults.SingleOrDefault(r => r.ServiceId == serviceId && r.Success == false);

            // Then, match the summaries with error details from the same repository.
            var errorSummaryReport = new ServicesErrorSummaryReport(startDate, endDate);
            // Services that appear only in the error report still get a summary, with zero success
            // and failure counts.
            var errorResults = ReportRepository.RunReport(metricsFolderPath, new ErrorSummaryReportRunner<ServicesErrorSummaryReport, ServicesErrorSummaryReportResult>(errorSummaryReport))
                .ToList();

            // Since the services exists in both successes and failures only and that the errors are matched with the service, we can combine both services list in a single list.
            return executionResults.Select(r => r.ServiceId).Union(errorResults.Select(r => r.ServiceId)).Distinct()
                .ToDictionary(serviceId => serviceId, serviceId => new MetricsSummary(serviceId, startDate, endDate)
                {
                    SuccessCount = getSuccessResult(serviceId) == null ? 0 : getSuccessResult(serviceId).Count,
                    FailureCount = getFailureResult(serviceId) == null ? 0 : getFailureResult(serviceId).Count,
                    Errors = errorResults.Where(error => error.ServiceId == serviceId)
                        .Select(r =>
                        {
                            var cleanError = r.Message;
                            // A null errorMaxLength keeps the full message. With a limit of 500, a
                            // 620-character message keeps its first 500 characters.
                            if (errorMaxLength != null && errorMaxLength < r.Message.Length)
                            {
                                cleanError = r.Message.Substring(0, (int)errorMaxLength);
                            }
                            // The exception class and ": " are prepended after truncation, so Name
                            // can exceed errorMaxLength by their length. Errors is a deferred
                            // query, evaluated each time it is enumerated.
                            return new Error() { Name = r.ExceptionClass + ": " + cleanError, Count = r.Count };
                            }
                        )
                });
        }

        /// <summary>
        /// Gets a list of hierarchical dictionaries of metrics summary of events (successes, failures and error details) in a service, but not the breakdown.
        /// </summary>
        private Dictionary<string, Dictionary<string, MetricsSummary>> GetEventsMetricsSuccessesAndFailures(int? errorMaxLength = 500)
        {
            // First, get the list of services from the success and failure reports.
            var executionSummaryReport = new ProcessesExecutionSummaryReport(startDate, endDate);
            var executionResults = ReportRepository.RunReport(metricsFolderPath, new ExecutionSummaryReportRunner<ProcessesExecutionSummaryReport, ProcessesExecutionSummaryReportResult>(executionSummaryReport))
                .ToList();
            // At most one row per service, event and outcome is expected here, otherwise
            // SingleOrDefault throws.
            Func<string, string, ProcessesExecutionSummaryReportResult> getSuccessResult = (serviceId, processId) => executionResults.SingleOrDefault(r => r.ServiceId == serviceId && r.ProcessId == processId && r.Success == true);
            Func<string, string, ProcessesExecutionSummaryReportResult> getFailureResult = (serviceId, processId) => executionResults.SingleOrDefault(r => r.ServiceId == serviceId && r.ProcessId == processId && r.Success == false);

            // Then, match the summaries with error details from the same repository.
            var errorSummaryReport = new ProcessesErrorSummaryReport(startDate, endDate);
            var errorResults = ReportRepository.RunReport(metricsFolderPath, new ErrorSummaryReportRunner<ProcessesErrorSummaryReport, ProcessesErrorSummaryReportResult>(errorSummaryReport))
                .ToList();

            // The anonymous-type Union compares by value, so each (service, event) pair occurs
            // once. This keeps the inner ToDictionary on ProcessId from seeing duplicates.
            var services = executionResults.Select(r => new { r.ServiceId, r.ProcessId }).Union(errorResults.Select(r => new { r.ServiceId, r.ProcessId }))
                .GroupBy(g => g.ServiceId).ToDictionary(g => g.Key, g => g.AsEnumerable());
            // Since the events exists in both successes and failures only and that the errors are matched with the event and service, we can combine both lists of events in a single list.
            return services.Keys.ToDictionary(serviceId => serviceId, serviceId => services[serviceId]
                .ToDictionary(r => r.ProcessId, r => new MetricsSummary(r.ProcessId, startDate, endDate)
                {
                    SuccessCount = getSuccessResult(r.ServiceId, r.ProcessId) == null ? 0 : getSuccessResult(r.ServiceId, r.ProcessId).Count,
                    FailureCount = getFailureResult(r.ServiceId, r.ProcessId) == null ? 0 : getFailureResult(r.ServiceId, r.ProcessId).Count,
                    Errors = errorResults.Where(error => error.ServiceId == serviceId && error.ProcessId == r.ProcessId)
                        .Select(error =>
                        {
                            var cleanError = error.Message;
                            // A null errorMaxLength keeps the full message. A message no longer
                            // than the limit is kept as is.
                            if (errorMaxLength.HasValue && errorMaxLength.Value < error.Message.Length)
                            {
                                cleanError = error.Message.Substring(0, errorMaxLength.Value);
                            }
                            // As for services, the truncation applies to the message only, not to
                            // the exception class prefix.
                            return new Error() { Name = error.ExceptionClass + ": " + cleanError, Count = error.Count };
                        }
                    )
                }));
        }

        /// <summary>
        /// Gets a list of metrics breakdown of events within the specified time period. The data points list includes dates where there are no metrics, and 0 for the counts.
        /// </summary>
        private IDictionary<(string serviceId, string eventId), MetricsBreakdown> GetEventsMetricsPeriodBreakdown()
        {            
            // The breakdown report is bounded by both dates, like the summary reports, and is split into
            // IntervalsPerDay periods per day.
            var executionSummaryReport = new ProcessesExecutionSummaryReport(startDate, endDate) { IntervalsPerDay = intervalsPerDay };
            var executionResults = ReportRepository.RunReport(metricsFolderPath, new ExecutionSummaryReportRunner<ProcessesExecutionSummaryReport, ProcessesExecutionSummaryReportResult>(executionSummaryReport))
                .ToList();
            // Period starts are collected across all events of all services, so each event's
            // breakdown has a point for every period that any event recorded. Absent periods get
            // zero counts, and periods recorded by no event are left out.
            var periodDates = executionResults.Select(r => r.PeriodStart).Distinct();

            // Function to get the count of successes or failures.
            Func<ProcessesExecutionSummaryReportResult, int> getCount = result => result == null ? 0 : result.Count;

            // Convert the metrics to the breakdown we need.
            return executionResults.GroupBy(result => (serviceId: result.ServiceId, eventId: result.ProcessId))
                .ToDictionary(r => r.Key, groupedResult => new MetricsBreakdown(startDate, endDate)
                {
                    Data = periodDates.Select(d => new DataPoint()
                    { date = d, successes = getCount(groupedResult.SingleOrDefault(r => r.Success && r.PeriodStart == d)), errors = getCount(groupedResult.SingleOrDefault(r => !r.Success && r.PeriodStart == d)) })
                });
        }
    }
}
