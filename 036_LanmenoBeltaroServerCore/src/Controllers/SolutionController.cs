/*
 * Exposes the server's solutions over an authenticated HTTP API. It lists solutions with service
 * status counts and metrics, and starts, stops and restarts solutions and their services. It also
 * runs processes, reads and saves settings and logging levels, serves logs and downloads, and
 * rolls back or uploads solution files. Most actions check their names and then delegate to
 * BeltaroServer, acting as ApplicationUser.User. A server-side upload is a multi-call flow: the
 * start call stores a temporary solution file and returns its identifier, later calls retrieve it
 * to inspect settings or services, and apply or cancel deletes it. The folder tree for a solution
 * is built by a recursive helper that prunes empty folders.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Runtime.Metrics;
using Lanmeno.Beltaro.Server.Api;
using Lanmeno.Beltaro.Server.Api.Interfaces;
using Lanmeno.Beltaro.Server.Api.Model;
using Lanmeno.Beltaro.Server.Core.Helpers;
using Lanmeno.Beltaro.Server.Core.Models;
using Service = Lanmeno.Beltaro.Server.Api.Model.Service;
using Process = Lanmeno.Beltaro.Server.Api.Model.Process;
using Setting = Lanmeno.Beltaro.Server.Api.Model.Setting;
using Lanmeno.Beltaro.Runtime.Metrics.Reports;
using Lanmeno.Beltaro.Server.Core.SignalR;
using Solution = Lanmeno.Beltaro.Server.Api.Model.Solution;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Http.Features;

namespace Lanmeno.Beltaro.Server.Core.Controllers
{
    /// <summary>
    /// Action routes combine this template with each verb template, so Start maps to
    /// api/Solution/Start/{solutionName}. The class-level ValidateAntiForgeryToken makes every
    /// action, GETs included, require an antiforgery token unless the action opts out with
    /// IgnoreAntiforgeryToken.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [ValidateAntiForgeryToken]
    public class SolutionController : AuthenticatedBaseController
    {
        /// <summary>
        /// Injected metrics source, queried per solution with the request's abort token so metrics
        /// work stops if the client disconnects.
        /// </summary>
        private readonly MetricsController metricsController;

        /// <summary>
        /// The server instance goes to the base controller, which exposes it as BeltaroServer to
        /// every action here.
        /// </summary>
        public SolutionController(Api.Server server, MetricsController metricsController)
            : base(server)
        {
            this.metricsController = metricsController;
        }

        /// <summary>
        /// Shared lookup used by most read actions, so callers never null-check the result. A null
        /// or empty name throws ArgumentNullException, and an unknown name throws a plain Exception
        /// naming the solution.
        /// </summary>
        private Api.Model.Solution GetSolution(string solutionName)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");
            var solution = BeltaroServer.TryGetSolution(solutionName);

            return solution ?? throw new Exception($"Cannot locate solution with name [{solutionName}].");
        }

        /// <summary>
        /// Returns null when the server reports no executing command for this solution and the
        /// current user. Otherwise it turns the tuple's two parts into the client-facing data
        /// object.
        /// </summary>
        private object GetSolutionCommandActivity(string solutionName)
        {
            if (!BeltaroServer.TryGetExecutingCommand(solutionName, ApplicationUser.User, out var command))
                return null;

            return EventDataBuilder.GetDataObject(BeltaroServer, command.Item1, command.Item2);
        }

        /// <summary>
        /// Opts out of the antiforgery check, so the solutions overview can be fetched without a
        /// token.
        /// </summary>
        [HttpGet]
        [IgnoreAntiforgeryToken]
        public IEnumerable List(Period periodSelection)
        {
            // Select is lazy, so each solution's counts, metrics and command activity are computed
            // while the response is serialized, one metrics query per solution. Services fall into
            // three buckets: stopped (neither active nor running), partially started (active but
            // not running) and started (active and running). For services (active, running),
            // (active, not running) and (inactive, not running), the counts are 1, 1 and 1. A
            // service that is running but inactive is counted in none of them.
            return BeltaroServer.Solutions.Select(solution => new
            {
                solution.Name,
                solution.IsActive,
                solution.IsRunning,
                solution.ErrorMessage,
                Statistics = new
                {
                    SolutionServicesStopped = solution.Services.Count(s => !s.IsActive && !s.IsRunning),
                    SolutionServicesPartiallyStarted = solution.Services.Count(s => s.IsActive && !s.IsRunning),
                    SolutionServicesStarted = solution.Services.Count(s => s.IsActive && s.IsRunning),
                },
                Metrics = metricsController.SolutionServicesSuccessesAndFailures(solution.Name, periodSelection, HttpContext.RequestAborted),
                Command = GetSolutionCommandActivity(solution.Name),
            });
        }

        /// <summary>
        /// Polled for a single solution's running command; an idle solution answers 204 No Content
        /// rather than 200 with a null body.
        /// </summary>
        [HttpGet("{solutionName}")]
        public ActionResult GetCommandActivity(string solutionName)
        {
            var result = GetSolutionCommandActivity(solutionName);

            if (result == null)
            {
                return NoContent();
            }

            return Ok(result);
        }

        /// <summary>
        /// Same three status counts as List, for one solution; an unknown name throws through
        /// GetSolution.
        /// </summary>
        [HttpGet("{solutionName}")]
        public object GetSolutionServiceActivity(string solutionName)
        {
            var solution = GetSolution(solutionName);

            return new
            {
                SolutionServicesStopped = solution.Services.Count(s => !s.IsActive && !s.IsRunning),
                SolutionServicesPartiallyStarted = solution.Services.Count(s => s.IsActive && !s.IsRunning),
                SolutionServicesStarted = solution.Services.Count(s => s.IsActive && s.IsRunning),
            };
        }

        /// <summary>
        /// Combines the status counts with a detailed metrics summary, where List and
        /// UpdateOverviewMetrics use the successes-and-failures figures.
        /// </summary>
        [HttpGet("{solutionName}")]
        public object GetSolutionServicesAndMetrics(string solutionName, Period periodSelection)
        {
            var solution = GetSolution(solutionName);

            return new
            {
                Statistics = new
                {
                    SolutionServicesStopped = solution.Services.Count(s => !s.IsActive && !s.IsRunning),
                    SolutionServicesPartiallyStarted = solution.Services.Count(s => s.IsActive && !s.IsRunning),
                    SolutionServicesStarted = solution.Services.Count(s => s.IsActive && s.IsRunning),
                },
                SolutionServiceMetrics = metricsController.SolutionServicesMetricsSummary(solution.Name, periodSelection, HttpContext.RequestAborted)
            };
        }

        /// <summary>
        /// Lighter refresh of List that returns only names and metrics, so the overview can update
        /// metrics without recomputing status or command activity.
        /// </summary>
        [HttpGet]
        public IEnumerable UpdateOverviewMetrics(Period periodSelection)
        {
            return BeltaroServer.Solutions.Select(solution => new
            {
                solution.Name,
                Metrics = metricsController.SolutionServicesSuccessesAndFailures(solution.Name, periodSelection, HttpContext.RequestAborted)
            });
        }

        /// <summary>
        /// Validates only that the name is present; whether the solution exists is left to the
        /// server call.
        /// </summary>
        [HttpGet("{solutionName}")]
        public void Remove(string solutionName)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            BeltaroServer.RemoveSolution(solutionName, ApplicationUser.User);
        }

        /// <summary>
        /// No antiforgery token is needed, so the download can be started by a plain link.
        /// </summary>
        [HttpGet("{solutionName}")]
        [IgnoreAntiforgeryToken]
        public async Task<FileResult> Download(string solutionName)
        {
            // download takes time if there are a lot of cached items on the server, so do it on a different thread...
            var result = await Task.Factory.StartNew(() =>
            {
                // The server writes the package to a file and reports its path and content type
                // through out parameters.
                BeltaroServer.DownloadSolution(solutionName, ApplicationUser.User, out var filename, out var contentType);
                // Only the file name part of the server path is offered to the browser as the
                // download name.
                var name = System.IO.Path.GetFileName(filename);
                // The whole file is read into memory before the result is returned.
                return new FileContentResult(System.IO.File.ReadAllBytes(filename), contentType) { FileDownloadName = name };
            }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// RollbackAvailable is evaluated for the calling user. The history projection is lazy and
        /// is enumerated during serialization, with each entry flattening its version comments into
        /// who, when and what.
        /// </summary>
        [HttpGet("{solutionName}")]
        public object UpdateHistory(string solutionName)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            return new
            {
                RollbackAvailable = BeltaroServer.CanRollbackSolution(solutionName, ApplicationUser.User),
                UpdateHistory = BeltaroServer.GetSolutionUpdateHistory(solutionName).Select(history => new
                {
                    history.Version,
                    UpdatedBy = history.VersionComments.SolutionFileData.User,
                    UpdateTime = history.VersionComments.SolutionFileData.Date,
                    history.VersionComments.Comments
                })
            };
        }

        /// <summary>
        /// Unlike Stop and Restart, failures here, including a missing name, come back as 400 with
        /// the exception message instead of propagating.
        /// </summary>
        [HttpGet("{solutionName}")]
        public IActionResult Start(string solutionName)
        {
            try
            {
                if (string.IsNullOrEmpty(solutionName))
                    throw new ArgumentNullException("solutionName");

                BeltaroServer.StartSolution(solutionName, ApplicationUser.User);

                return Ok();
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// Exceptions from validation or the server call propagate to the pipeline unchanged.
        /// </summary>
        [HttpGet("{solutionName}")]
        public void Stop(string solutionName)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            BeltaroServer.StopSolution(solutionName, ApplicationUser.User);
        }

        /// <summary>
        /// Restarting is delegated as one server operation, unlike RestartServices, which stops and
        /// starts services individually.
        /// </summary>
        [HttpGet("{solutionName}")]
        public void Restart(string solutionName)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            BeltaroServer.RestartSolution(solutionName, ApplicationUser.User);
        }

        /// <summary>
        /// Restarts only the services that are active at the moment of the call; inactive services
        /// stay untouched.
        /// </summary>
        [HttpGet("{solutionName}")]
        public void RestartServices(string solutionName)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            // First stop all active services.
            var activeServiceIds = GetSolution(solutionName)
                .Services.Where(s => s.IsActive)
                .Select(s => s.Id)
                .ToList();

            // ToList above snapshots the ids. Without it, the second loop would re-evaluate
            // IsActive after the stops and could find a different set of services, or none. Every
            // stop finishes before any start begins.
            foreach (var serviceId in activeServiceIds)
            {
                BeltaroServer.StopService(solutionName, serviceId, ApplicationUser.User);
            }

            // Next, start each of them again.
            foreach (var serviceId in activeServiceIds)
            {
                // Each service is started under the same user who requested the restart.
                BeltaroServer.StartService(solutionName, serviceId, ApplicationUser.User);
            }
        }

        /// <summary>
        /// Comments come from the JSON request body and default to an empty string when none is
        /// sent.
        /// </summary>
        [HttpPost("{solutionName}")]
        public void Rollback(string solutionName, [FromBody] string comments = "")
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            BeltaroServer.RollbackSolution(solutionName, comments, ApplicationUser.User);
        }

        /// <summary>
        /// Returns a snapshot per service, including breadcrumb, events and retry time. The
        /// projection runs during serialization.
        /// </summary>
        [HttpGet("{solutionName}")]
        public IEnumerable SolutionServiceInfo(string solutionName)
        {
            var solution = GetSolution(solutionName);

            // The retry time is looked up by service id for each service and may be null.
            return solution.Services.Select(s => new ServiceItem(s, solution, BeltaroServer.RetryingDateTime(s.Id)));
        }

        /// <summary>
        /// Small status poll for one solution, returning the same three fields List reports per
        /// solution.
        /// </summary>
        [HttpGet("{solutionName}")]
        public object GetSolutionState(string solutionName)
        {
            var solution = GetSolution(solutionName);

            return new
            {
                solution.IsActive,
                solution.IsRunning,
                solution.ErrorMessage
            };
        }

        /// <summary>
        /// Both route segments are required and checked for null or empty before the search.
        /// </summary>
        [HttpGet("{solutionName}/{serviceId}")]
        public object ServiceInfo(string solutionName, string serviceId)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            if (string.IsNullOrEmpty(serviceId))
                throw new ArgumentNullException("serviceId");

            // Pairs every service with its owning solution, for all solutions whose name matches
            // exactly.
            var items = from s in BeltaroServer.Solutions
                        where s.Name == solutionName
                        from service in s.Services
                        select new { solution = s, service };

            // SingleOrDefault throws if more than one matching service has this id, and yields
            // null when none does.
            var result = (from item in items
                          where item.service.Id == serviceId
                          select new ServiceItem(item.service, item.solution, BeltaroServer.RetryingDateTime(item.service.Id))).SingleOrDefault();

            // A missing service is reported as an exception, not as 404.
            if (result == null)
                throw new Exception($"Cannot locate service with id [{serviceId}]");

            return result;
        }

        /// <summary>
        /// Starts one service as the current user; errors from the server call propagate.
        /// </summary>
        [HttpGet("{solutionName}/{serviceId}")]
        public void StartService(string solutionName, string serviceId)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            if (string.IsNullOrEmpty(serviceId))
                throw new ArgumentNullException("serviceId");

            BeltaroServer.StartService(solutionName, serviceId, ApplicationUser.User);
        }

        /// <summary>
        /// Stops one service as the current user; errors from the server call propagate.
        /// </summary>
        [HttpGet("{solutionName}/{serviceId}")]
        public void StopService(string solutionName, string serviceId)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            if (string.IsNullOrEmpty(serviceId))
                throw new ArgumentNullException("serviceId");

            BeltaroServer.StopService(solutionName, serviceId, ApplicationUser.User);
        }

        /// <summary>
        /// Opts out of the antiforgery check, like List and Download.
        /// </summary>
        [HttpGet("{solutionName}")]
        [IgnoreAntiforgeryToken]
        public IEnumerable SolutionInfo(string solutionName)
        {
            var solution = GetSolution(solutionName);

            // An empty folder id marks the root, so the tree is built from top-level folders,
            // processes and services downward.
            return PopulateContainerItems(solution.Folders, solution.Processes, solution.Services, string.Empty);
        }

        /// <summary>
        /// Returns a process's id, name, breadcrumb and the names of its input parameters, for
        /// display before running it.
        /// </summary>
        [HttpGet("{solutionName}/{processId}")]
        public object ProcessInfo(string solutionName, string processId)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            if (string.IsNullOrEmpty(processId))
                throw new ArgumentNullException("processId");

            // Called for its validation only; it makes an unknown solution throw before the
            // process lookup, and the breadcrumb needs the solution.
            var solution = GetSolution(solutionName);
            var process = BeltaroServer.GetProcess(solutionName, processId);

            return new
            {
                process.Id,
                process.Name,
                Breadcrumb = process.Breadcrumb(solution),
                InputParameters = from x in process.InputParameters select x.Name
            };
        }

        /// <summary>
        /// Get a processes input parameters
        /// </summary>
        /// <param name="solutionName">The containing solution name</param>
        /// <param name="processId">The Id of the process</param>
        /// <returns>A collection of input parameters</returns>
        [HttpGet("{solutionName}/{processId}")]
        public Parameter[] ProcessInputParameters(string solutionName, string processId)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            if (string.IsNullOrEmpty(processId))
                throw new ArgumentNullException("processId");

            // Returns the full parameter objects, where ProcessInfo returns only their names.
            return BeltaroServer.GetProcess(solutionName, processId).InputParameters;
        }

        /// <summary>
        /// Run a process
        /// </summary>
        /// <param name="solutionName">The containing solution name</param>
        /// <param name="processId">The Id of the process</param>
        /// <returns>The outcome of executing the process - this will tell us whether or not there was an unhandled exception</returns>
        [HttpPost("{solutionName}/{processId}")]
        public ProcessOutcome RunProcess(string solutionName, string processId, [FromBody] IDictionary<string, string> inputParameters)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            if (string.IsNullOrEmpty(processId))
                throw new ArgumentNullException("processId");

            // The body maps input parameter names to string values; the outcome comes back as the
            // server produced it.
            return BeltaroServer.ExecuteProcess(solutionName, processId, inputParameters, ApplicationUser.User);
        }

        /// <summary>
        /// Get the settings for a solution.
        /// </summary>
        /// <param name="solutionName">The solution name.</param>
        [HttpGet("{solutionName}")]
        public IEnumerable<Setting> Settings(string solutionName)
        {
            // An unknown solution throws through GetSolution before any settings are read.
            var solution = GetSolution(solutionName);

            // Sorted by name with the current culture, ignoring case.
            return solution.Settings.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Save settings over the network - not designer local copy
        /// </summary>
        /// <param name="settings">A combination of solution name, services and the settings that are to be saved</param>
        [HttpPost]
        public void Settings([FromBody] Models.Settings settings)
        {
            // A missing or unparsable body binds to null and is rejected here.
            if (settings == null) throw new ArgumentOutOfRangeException(nameof(settings));

            // The request model converts itself into server settings; the solution name inside it
            // chooses the target.
            BeltaroServer.SaveServerSettings(
                settings.SolutionName,
                settings.GetServerSettings(),
                ApplicationUser.User);
        }

        [HttpGet("{solutionName}")]
        public string GetLoggingLevel(string solutionName)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            // The "G" format returns the enum member's name, or its number when the value has no
            // defined name.
            return BeltaroServer.GetSolutionLoggingLevel(solutionName).ToString("G");
        }

        [HttpGet("{solutionName}")]
        public void SetLoggingLevel(string solutionName, string logLevel)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            if (string.IsNullOrEmpty(logLevel))
                throw new ArgumentNullException("logLevel");

            // Enum.Parse here is case-sensitive and also accepts numeric strings. A name that is
            // not defined throws ArgumentException, so only exact member names or numbers work.
            var logLevelEnum = (Common.Sdk.Logging.LogLevel)Enum.Parse(typeof(Common.Sdk.Logging.LogLevel), logLevel);

            BeltaroServer.SetSolutionLoggingLevel(solutionName, logLevelEnum, ApplicationUser.User);
        }

        /// <summary>
        /// Pages log entries within a date range: skip=20, take=10 returns entries 21 to 30. A take
        /// of zero or less returns nothing, and a skip of zero or less skips nothing.
        /// </summary>
        [HttpGet("{solutionName}")]
        public async Task<IEnumerable<Common.Sdk.Logging.LogEntry>> LogEntriesAsync(string solutionName, DateTime fromDate, DateTime toDate, int skip, int take)
        {
            if (string.IsNullOrEmpty(solutionName))
                throw new ArgumentNullException("solutionName");

            // fetching them can take time (maybe megabytes), so do it on a different thread...
            var result = await Task.Factory.StartNew(() =>
            {
                // Paging is applied after the server returns the whole range, so each page request
                // fetches the full range again.
                var entries = BeltaroServer.GetSolutionLogEntries(solutionName, fromDate, toDate);
                return entries.Skip(skip).Take(take);
            }).ConfigureAwait(false);

            return result;
        }

        [HttpGet("{solutionName}")]
        [IgnoreAntiforgeryToken]
        public async Task<FileResult> LogZipFileAsync(string solutionName, DateTimeOffset fromDate, DateTimeOffset toDate)
        {
            // The download name comes from the solution name and date range and is fixed before
            // the zip is produced.
            string downloadName = LogHelpers.GetFileDownloadName(solutionName, fromDate, toDate);

            // downloads take time if there are a lot of cached items on the server, so do it on a different thread...
            var result = await Task.Factory.StartNew(() =>
            {
                // The server builds a zip of the solution's logs for the range and returns its
                // path.
                var filename = BeltaroServer.GetSolutionLogZipFile(solutionName, fromDate, toDate);

                // The file is served from disk as application/zip under the name computed above.
                return new DeletablePhysicalFileResult(filename, "application/zip")
                {
                    FileDownloadName = downloadName
                };
            }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Returns only the names of all solutions, in the server's order.
        /// </summary>
        [HttpGet]
        public IEnumerable<string> GetExistingSolutions()
        {
            return BeltaroServer.Solutions.Select(s => s.Name);
        }

        /// <summary>
        /// ActionName groups the four server-upload steps under api/Solution/ModifySolutionsServer,
        /// with the step given by the suffix. This first step stores the upload and returns the
        /// identifier that the later calls need.
        /// </summary>
        [HttpPost("start")]
        [ActionName("ModifySolutionsServer")]
        public IActionResult StartModifySolutionsServer(Upload upload)
        {
            try
            {
                // The upload comes from the form, and the stored copy knows which solution it
                // targets, which is returned with the identifier.
                var tsf = Api.TempSolutionFile.Create(BeltaroServer, upload.Comments, upload.File.OpenReadStream());
                return Ok(new { tsf.UploadIdentifier, tsf.SolutionName });
            }
            catch (Exception x)
            {
                // The response carries the message, a blank line, then the full exception text
                // including its stack trace; every upload action answers failures this way.
                return BadRequest($"{x.Message}{Environment.NewLine}{Environment.NewLine}{x}");
            }
        }

        [HttpPost("{uploadIdentifier}/apply")]
        [ActionName("ModifySolutionsServer")]
        public IActionResult ApplyModifySolutionsServer(string uploadIdentifier, [FromBody] PartialUploadData partialUploadData)
        {
            try
            {
                // Retrieval by identifier only works after StartModifySolutionsServer has created
                // the file and before apply or cancel has deleted it.
                var tsf = Api.TempSolutionFile.Retrieve(BeltaroServer, uploadIdentifier);
                // Applies the upload as the current user with only the settings and services the
                // client chose.
                tsf.UploadFromServer(ApplicationUser.User, partialUploadData.Settings, partialUploadData.Services);
                // The temporary file is deleted only after the upload succeeds; if
                // UploadFromServer throws, Delete is skipped and the catch returns 400.
                tsf.Delete();
                return Ok();
            }
            catch (Exception x)
            {
                return BadRequest($"{x.Message}{Environment.NewLine}{Environment.NewLine}{x}");
            }
        }

        [HttpPost("{uploadIdentifier}/cancel")]
        [ActionName("ModifySolutionsServer")]
        public IActionResult CancelModifySolutionsServer(string uploadIdentifier)
        {
            try
            {
                // Cancelling just discards the stored upload; nothing is applied to the solution.
                var tsf = Api.TempSolutionFile.Retrieve(BeltaroServer, uploadIdentifier);
                tsf.Delete();
                return Ok();
            }
            catch (Exception x)
            {
                return BadRequest($"{x.Message}{Environment.NewLine}{Environment.NewLine}{x}");
            }
        }

        [HttpGet("{uploadIdentifier}/settings")]
        [ActionName("ModifySolutionsServer")]
        public IActionResult SettingsModifySolutionsServer(string uploadIdentifier)
        {
            try
            {
                var tsf = Api.TempSolutionFile.Retrieve(BeltaroServer, uploadIdentifier);
                // Settings are sorted with the invariant culture, ignoring case, so the order does
                // not depend on the server's culture.
                var result = tsf.FetchSettings().OrderBy(s => s.Name, StringComparer.InvariantCultureIgnoreCase);
                return Ok(result);
            }
            catch (Exception x)
            {
                return BadRequest($"{x.Message}{Environment.NewLine}{Environment.NewLine}{x}");
            }
        }

        [HttpGet("{uploadIdentifier}/services")]
        [ActionName("ModifySolutionsServer")]
        public IActionResult ServicesModifySolutionsServer(string uploadIdentifier)
        {
            try
            {
                var tsf = Api.TempSolutionFile.Retrieve(BeltaroServer, uploadIdentifier);
                // Services are sorted with the current culture, ignoring case.
                var result = tsf.FetchServices().OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase);
                return Ok(result);
            }
            catch (Exception x)
            {
                return BadRequest($"{x.Message}{Environment.NewLine}{Environment.NewLine}{x}");
            }
        }

        /// <summary>
        /// Single-call upload path that needs no antiforgery token: store the file, apply it as the
        /// current user, then delete it.
        /// </summary>
        [HttpPost]
        [IgnoreAntiforgeryToken]
        public IActionResult ModifySolutionsDesigner(Upload upload)
        {
            try
            {
                // Make a copy of the file on the server so we can deal with it without worrying about connection timeouts
                var tsf = Api.TempSolutionFile.Create(BeltaroServer, upload.Comments, upload.File.OpenReadStream());
                // Applies the whole uploaded file; there is no settings or services selection
                // here.
                tsf.UploadFromDesigner(ApplicationUser.User);
                tsf.Delete();

                return Ok();
            }
            catch (Exception x)
            {
                return BadRequest($"{x.Message}{Environment.NewLine}{Environment.NewLine}{x}");
            }
        }

        /// <summary>
        /// Artifact to separate folders and processes/services in terms of ordering
        /// </summary>
        private class ContainerItem
        {
            /// <summary>
            /// Tells the client which kind of node each entry is: a folder, or a leaf process or
            /// service.
            /// </summary>
            public enum Item
            {
                Folder,
                Process,
                Service
            }

            public string Id { get; set; }
            public string Name { get; set; }
            public Item Type { get; set; }
            /// <summary>
            /// Defaults to an empty list, so leaves serialize with an empty children collection
            /// rather than null.
            /// </summary>
            public IEnumerable<ContainerItem> Children { get; set; } = new List<ContainerItem>();
        }

        /// <summary>
        /// Builds one tree level for currentFolderId and recurses into each child folder. Each
        /// level lists folders sorted by name first, then processes and services merged and sorted
        /// together by name.
        /// </summary>
        private static IEnumerable<ContainerItem> PopulateContainerItems(Folder[] folders, Process[] processes, Service[] services, string currentFolderId)
        {
            var container = new List<ContainerItem>();

            // Only folders whose parent id equals currentFolderId belong to this level; at the
            // root that is the empty string.
            foreach (var folder in from f in folders where f.FolderId == currentFolderId orderby f.Name select f)
            {
                var ci = new ContainerItem
                {
                    Id = folder.Id,
                    Name = folder.Name,
                    Type = ContainerItem.Item.Folder,
                    Children = PopulateContainerItems(folders, processes, services, folder.Id)
                };

                // A folder is dropped when nothing was found beneath it, so empty folders and
                // folders holding only empty folders never appear. For example, folder A with no
                // content is omitted, while folder B holding one process is kept.
                if (ci.Children.Any())
                {
                    container.Add(ci);
                }
            }

            // Processes and services share one list so they are sorted against each other, not
            // grouped by type.
            var sortedItems = new List<ContainerItem>();

            foreach (var process in from p in processes where p.FolderId == currentFolderId select p)
            {
                var ci = new ContainerItem
                {
                    Id = process.Id,
                    Name = process.Name,
                    Type = ContainerItem.Item.Process,
                };

                sortedItems.Add(ci);
            }

            foreach (var service in from s in services where s.FolderId == currentFolderId select s)
            {
                var ci = new ContainerItem
                {
                    Id = service.Id,
                    Name = service.Name,
                    Type = ContainerItem.Item.Service,
                };

                sortedItems.Add(ci);
            }

            // For a root process "Beta" and service "Alpha" plus non-empty folder "Zed", the
            // result is Zed, Alpha, Beta, because folders always come first.
            sortedItems.Sort((left, right) => left.Name.CompareTo(right.Name));

            container.AddRange(sortedItems); // add ordered services and processes after sorted folders

            return container;
        }


        /// <summary>
        /// Snapshot of a service sent to the client, copying its status, breadcrumb, events and
        /// retry time into read-only properties.
        /// </summary>
        private class ServiceItem
        {
            public ServiceItem(Service service, Solution solution, DateTimeOffset? retryingDateTime)
            {
                // Both arguments are required; the breadcrumb is computed from the service within
                // the solution.
                if (service == null) throw new ArgumentNullException(nameof(service));
                if (solution == null) throw new ArgumentNullException(nameof(solution));

                Id = service.Id;
                Name = service.Name;
                ProviderName = service.ProviderName;
                IsActive = service.IsActive;
                IsRunning = service.IsRunning;
                ErrorMessage = service.ErrorMessage;
                Breadcrumb = service.Breadcrumb(solution);
                // Events are copied into an array of id/name pairs, so later changes to the
                // service's events do not affect this item.
                Events = service.Events.Select(e => new ServiceEvent(e)).ToArray();
                // Null here means the server returned no retry time for this service.
                RetryingDateTime = retryingDateTime;
            }

            public string Id { get; }
            public string Name { get; }
            public string ProviderName { get; }
            public bool IsActive { get; }
            public bool IsRunning { get; }
            public string ErrorMessage { get; }
            public BreadcrumbInfoItem[] Breadcrumb { get; }
            public ServiceEvent[] Events { get; }
            public DateTimeOffset? RetryingDateTime { get; }
        }

        /// <summary>
        /// Reduces a service event to the id and name that the client needs.
        /// </summary>
        private class ServiceEvent
        {
            public ServiceEvent(Api.Model.Event @event)
            {
                Id = @event.Id;
                Name = @event.Name;
            }

            public string Id { get; }
            public string Name { get; }
        }
    }
}
