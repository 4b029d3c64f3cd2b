namespace Lanmeno.Beltaro.Server.Core.Controllers
{
    using System;
    using Microsoft.AspNetCore.Mvc;
    using System.Linq;
    using Lanmeno.Beltaro.Server.Api;
    using Lanmeno.Beltaro.Runtime.Metrics.Reports;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Action route attributes append to this template. For example, SolutionServicesMetrics for
    /// solution "A" is served at api/Metrics/SolutionServicesMetrics/A.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [ValidateAntiForgeryToken]
    public class MetricsController : AuthenticatedBaseController
    {
        public MetricsController(Server server)
            : base(server)
        {
        }

        #region "Metrics Calls"

        /// <summary>
        /// Allows a user to get details of success and failure for a solution
        /// </summary>
        [HttpGet("{solutionName}")]
        public object SolutionServicesSuccessesAndFailures(string solutionName, Period periodSelection)
        {
            // The routed overload hands on the token that fires when the client disconnects.
            return SolutionServicesSuccessesAndFailures(solutionName, periodSelection, HttpContext.RequestAborted);
        }

        public object SolutionServicesSuccessesAndFailures(string solutionName, Period periodSelection, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                // Empty names are rejected too, still as ArgumentNullException.
                throw new ArgumentNullException("solutionName");
            }
            return ReportRepository.GetMetricsSuccessesAndFailures(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), new BeltaroItemCriterion() { ServicesOnly = true }, periodSelection, cancellationToken);
        }

        /// <summary>
        /// Allows a user to get details of success and failure for the services of a solution, together with their events.
        /// </summary>
        /// <param name="solutionName">Solution name</param>
        /// <returns>return Success and Faiulure count for the server.</returns>
        [HttpGet("{solutionName}")]
        public object SolutionServicesMetrics(string solutionName, Period periodSelection, int errorMaxLength = 500)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }
            // Maps each service Id of the named solution to the Ids of its events, so the report
            // covers only that solution's services. An unknown solution gives an empty dictionary.
            // Two services sharing an Id make ToDictionary throw. The event sequences stay
            // deferred until read.
            IDictionary<string, IEnumerable<string>> metricsIncludeOnlySolutionsMetrics = BeltaroServer.Solutions.SelectMany(solution => solution.Services, (solution, service) => new { solution, service }).Where(c => c.solution.Name == solutionName).Select(c => new ValueTuple<string, IEnumerable<string>>(c.service.Id, c.service.Events.Select(e => e.Id))).ToDictionary(pair => pair.Item1, pair => pair.Item2);
            // Here errorMaxLength defaults to 500, while the summary calls default it to null.
            return ReportRepository.GetSolutionMetrics(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), periodSelection, metricsIncludeOnlySolutionsMetrics, HttpContext.RequestAborted, errorMaxLength);
        }

        /// <summary>
        /// Allows a user to get details of services metrics for the given solution
        /// </summary>
        [HttpGet("{solutionName}")]
        public object SolutionServicesMetricsSummary(string solutionName, Period periodSelection, int? errorMaxLength = null)
        {
            return SolutionServicesMetricsSummary(solutionName, periodSelection, HttpContext.RequestAborted, errorMaxLength);
        }

        /// <summary>
        /// Allows a user to get details of services metrics for the given solution
        /// </summary>
        public object SolutionServicesMetricsSummary(string solutionName, Period periodSelection, CancellationToken cancellationToken, int? errorMaxLength = null)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }

            // ServicesOnly limits the summary to services found under the solution's metrics
            // folder.
            return ReportRepository.GetMetricsSummary(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), new BeltaroItemCriterion() { ServicesOnly = true }, periodSelection, cancellationToken, errorMaxLength);
        }

        /// <summary>
        /// Allows a user to get details of process metrics for the given solution
        /// </summary>
        [HttpGet("{solutionName}/{processId}")]
        public object ProcessMetricsSummary(string solutionName, string processId, Period periodSelection, int? errorMaxLength = null)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }
            if (string.IsNullOrEmpty(processId))
            {
                throw new ArgumentNullException("processId");
            }
            // A ProcessId criterion without ServicesOnly selects that one process's metrics.
            return ReportRepository.GetMetricsSummary(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), new BeltaroItemCriterion { ProcessId = processId }, periodSelection, HttpContext.RequestAborted, errorMaxLength);
        }

        /// <summary>
        /// Allows a user to get details of services metrics for the given service of a solution
        /// </summary>
        [HttpGet("{solutionName}/{serviceId}")]
        public object ServiceMetricsSummary(string solutionName, string serviceId, Period periodSelection, int? errorMaxLength = null)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }
            if (string.IsNullOrEmpty(serviceId))
            {
                throw new ArgumentNullException("serviceId");
            }
            return ReportRepository.GetMetricsSummary(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), new BeltaroItemCriterion { ServiceId = serviceId }, periodSelection, HttpContext.RequestAborted, errorMaxLength);
        }

        /// <summary>
        /// Allows a user to get details of services metrics for the given services of a solution
        /// </summary>
        /// <param name="solutionName">Name of the solution</param>
        /// <param name="periodSelection">Selected time period</param>
        /// <param name="serviceIds">A list of service IDs</param>
        [HttpPost("{solutionName}")]
        public object ServiceMetricsSuccessesAndFailures(string solutionName, Period periodSelection, [FromBody] IEnumerable<string> serviceIds)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }
            // Only the first Id is checked: an empty list or an empty first Id is rejected, and
            // later entries are used as given.
            if (string.IsNullOrEmpty(serviceIds.FirstOrDefault()))
            {
                throw new ArgumentNullException("serviceIds");
            }
            // The Select is deferred, so one report per service Id is built only when the result
            // is enumerated after this method returns, in the order the Ids were posted.
            return serviceIds.Select(serviceId => ReportRepository.GetMetricsSuccessesAndFailures(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), new BeltaroItemCriterion { ServiceId = serviceId }, periodSelection, HttpContext.RequestAborted));
        }

        /// <summary>
        /// Allows a user to get details of event metrics (for top level services only) for the given events of a solution
        /// </summary>
        /// <param name="solutionName">Name of the solution</param>
        /// <param name="periodSelection">Selected time period</param>
        /// <param name="eventIds">A list of event IDs</param>
        [HttpPost("{solutionName}")]
        public object EventMetricsSuccessesAndFailures(string solutionName, Period periodSelection, [FromBody] IEnumerable<string> eventIds)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }
            // A null body and an empty list are both rejected as ArgumentNullException.
            if (eventIds == null || !eventIds.Any())
            {
                throw new ArgumentNullException("eventIds");
            }
            // Each event Id is passed as ProcessId, and ServicesOnly limits the counts to
            // services. As with the service variant, reports are produced lazily when the result
            // is enumerated.
            return eventIds.Select(eventId => ReportRepository.GetMetricsSuccessesAndFailures(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), new BeltaroItemCriterion { ProcessId = eventId, ServicesOnly = true }, periodSelection, HttpContext.RequestAborted));
        }

        /// <summary>
        /// Allows a user to get details of success and failure for a process by its ID
        /// </summary>
        [HttpGet("{solutionName}/{processId}")]
        public object ProcessMetricsPeriodBreakdown(string solutionName, string processId, Period periodSelection)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }
            if (string.IsNullOrEmpty(processId))
            {
                throw new ArgumentNullException("processId");
            }
            return ReportRepository.GetMetricsPeriodBreakdown(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), new BeltaroItemCriterion { ProcessId = processId }, periodSelection, HttpContext.RequestAborted);
        }

        /// <summary>
        /// Allows a user to get details of success and failure for a service by its ID
        /// </summary>
        [HttpGet("{solutionName}/{serviceId}")]
        public object ServiceMetricsPeriodBreakdown(string solutionName, string serviceId, Period periodSelection)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }
            if (string.IsNullOrEmpty(serviceId))
            {
                throw new ArgumentNullException("serviceId");
            }
            return ReportRepository.GetMetricsPeriodBreakdown(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), new BeltaroItemCriterion { ServiceId = serviceId }, periodSelection, HttpContext.RequestAborted);
        }

        /// <summary>
        /// Allows a user to get process total success instance and Max duration for succes(either a certain period or a step), ordered by End time.
        /// </summary>
        [HttpGet("{solutionName}/{processId}")]
        public object ProcessMetricsSuccessDetail(string solutionName, string processId, Period periodSelection, DateTime? periodStepStartDate, int maxResults, bool orderDescending)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }
            if (string.IsNullOrEmpty(processId))
            {
                throw new ArgumentNullException("processId");
            }
            // Unlike the summary calls, no cancellation token is passed here, so a client
            // disconnect is not signalled to this query.
            return ReportRepository.GetProcessMetricsSuccessDetail(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), processId, periodSelection, periodStepStartDate, maxResults, orderDescending);
        }

        [HttpPost("{solutionName}/{processId}")]
        public object ProcessMetricsErrorDetail(string solutionName, string processId, Period periodSelection, DateTime? periodStepStartDate, [FromBody] string errorType, int maxResults)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }
            if (string.IsNullOrEmpty(processId))
            {
                throw new ArgumentNullException("processId");
            }
            // errorType is passed by ref, so the repository may reassign it; any new value is not
            // returned to the client.
            return ReportRepository.GetProcessMetricsErrorDetail(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), processId, periodSelection, periodStepStartDate, ref errorType, maxResults);
        }

        [HttpPost("{solutionName}/{processId}")]
        public object ProcessMetricsErrorStackTraces(string solutionName, string processId, Period periodSelection, DateTime? periodStepStartDate, [FromBody] string errorType, int maxResults, bool orderDescending = false)
        {
            if (string.IsNullOrEmpty(solutionName))
            {
                throw new ArgumentNullException("solutionName");
            }
            if (string.IsNullOrEmpty(processId))
            {
                throw new ArgumentNullException("processId");
            }
            // Process names come from this callback, which the repository calls with a solution
            // name and a process Id.
            return ReportRepository.GetProcessMetricsErrorStackTraces(BeltaroServer.GetSolutionMetricsFolderPath(solutionName), solutionName, processId, periodSelection, periodStepStartDate, ref errorType, maxResults, (nameOfSolution, idOfProcess) => BeltaroServer.GetProcess(nameOfSolution, idOfProcess).Name, orderDescending);
        }

        #endregion "Metrics Calls"
    }
}
