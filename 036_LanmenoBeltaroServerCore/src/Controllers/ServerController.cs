/*
 * Serves the server's administration requests: license status and installation, resource
 * statistics, paged server and host logs with zip downloads, and application update checks. Each
 * action reads from or calls into the shared BeltaroServer object. Most actions pass the current
 * ApplicationUser.User when they change state. The class requires an antiforgery token, and only
 * the link-style GET actions opt out of it. License actions are turned off on portal servers: they
 * return null or a 400 with PortalErrorMessage.
 */
namespace Lanmeno.Beltaro.Server.Core.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Lanmeno.Beltaro.Common.Sdk.Logging;
    using Lanmeno.Beltaro.Server.Api;
    using Lanmeno.Beltaro.Server.Api.Manager;
    using Lanmeno.Beltaro.Server.Api.Security;
    using Lanmeno.Beltaro.Server.Core.Helpers;
    using Lanmeno.Beltaro.Server.Core.Models;
    using Lanmeno.Licensing;

    [Route("api/[controller]/[action]")]
    [ValidateAntiForgeryToken]
    public class ServerController : AuthenticatedBaseController
    {
        /// <summary>
        /// The body of the 400 that InstallLicense returns when the server uses a portal.
        /// </summary>
        private const string PortalErrorMessage = "Not allowed for Portal servers.";

        /// <summary>
        /// Constructor for the <see cref="ServerController"/> class.
        /// </summary>
        /// <param name="server">Reference to the BELTARO server object</param>
        public ServerController(Server server)
            : base(server)
        {
        }

        [HttpGet]
        [IgnoreAntiforgeryToken]
        [AllowAnonymous]
        public object InstalledLicense()
        {
            // This action also allows anonymous callers, so license state can be read before
            // anyone signs in. Portal servers answer with null instead.
            if (!BeltaroServer.UsingPortal)
                return GetLicenseResult();

            return null;
        }

        [HttpGet]
        [IgnoreAntiforgeryToken]
        public object RemoteLicenseManagementUrls()
        {
            if (!BeltaroServer.UsingPortal)
                return BeltaroServer.GetRemoteLicenseManagementUrls();

            return null;
        }

        [HttpPost]
        public IActionResult InstallLicense([FromBody] string licenseData)
        {
            // The portal check sits inside the try with the update. A rejected license from
            // UpdateLicense comes back as a 400 with its message, and success returns the
            // refreshed summary from GetLicenseResult.
            try
            {
                if (BeltaroServer.UsingPortal)
                    return BadRequest(PortalErrorMessage);

                BeltaroServer.UpdateLicense(licenseData, ApplicationUser.User);

                return Ok(GetLicenseResult());
            }
            catch (Exception exception)
            {
                return BadRequest(exception.Message);
            }
        }

        /// <summary>
        /// Gets resource statistics about the server and installed solutions.
        /// </summary>
        /// <returns>JSON representation of the resource statistics</returns>
        [HttpGet]
        public IActionResult GetSolutionResourceStatistics()
        {
            try
            {
                // Only the property read is inside the try. An exception while building the
                // statistics becomes a 400 carrying the message.
                return Json(BeltaroServer.ResourceStatistics);
            }
            catch (Exception exception)
            {
                return BadRequest(exception.Message);
            }
        }

        [HttpGet]
        public async Task<IEnumerable<LogEntry>> ServerLogEntriesAsync(DateTime fromDate, DateTime toDate, int skip, int take)
        {
            // Log reading runs on a separate task, and Skip and Take page the date-range results.
            // With skip=20 and take=10 the client gets entries 21 to 30. A negative skip acts as
            // 0, and a take of 0 or less gives an empty page.
            return await Task.Factory.StartNew<IEnumerable<LogEntry>>(() => BeltaroServer.GetServerLogEntries(fromDate, toDate).Skip(skip).Take(take)).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets server log entries in a zip file.
        /// Note: this is called as a link, and therefore has the IgnoreAntiforgeryToken attribute
        /// </summary>
        /// <param name="fromDate">from date to get entries from</param>
        /// <param name="toDate">to date to get entries from</param>
        [HttpGet]
        [IgnoreAntiforgeryToken]
        public async Task<FileResult> ServerLogZipFileAsync(DateTimeOffset fromDate, DateTimeOffset toDate)
        {
            var downloadName = LogHelpers.GetFileDownloadName("Server", fromDate, toDate);
            // The zip is built from the server log for the date range on a separate task. The
            // returned path is served as application/zip under a name built from "Server" and the
            // two dates.
            return await Task.Factory.StartNew(() => new DeletablePhysicalFileResult(BeltaroServer.GetServerLogZipFile(fromDate, toDate), "application/zip") { FileDownloadName = downloadName }).ConfigureAwait(false);
        }

        [HttpGet]
        public async Task<IEnumerable<LogEntry>> HostLogEntriesAsync(DateTime fromDate, DateTime toDate, int skip, int take)
        {
            // Paged in the same way as ServerLogEntriesAsync, but over the host log instead of the
            // server log.
            return await Task.Factory.StartNew<IEnumerable<LogEntry>>(() => BeltaroServer.GetHostLogEntries(fromDate, toDate).Skip(skip).Take(take)).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets host log entries in a zip file.
        /// Note: this is called as a link, and therefore has the IgnoreAntiforgeryToken attribute
        /// </summary>
        /// <param name="fromDate">from date to get entries from</param>
        /// <param name="toDate">to date to get entries from</param>
        [HttpGet]
        [IgnoreAntiforgeryToken]
        public async Task<FileResult> HostLogZipFileAsync(DateTimeOffset fromDate, DateTimeOffset toDate)
        {
            var downloadName = LogHelpers.GetFileDownloadName("Host", fromDate, toDate);
            return await Task.Factory.StartNew(() => new DeletablePhysicalFileResult(BeltaroServer.GetHostLogZipFile(fromDate, toDate), "application/zip") { FileDownloadName = downloadName }).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the latest update information on the BELTARO application.
        /// </summary>
        [HttpGet]
        [IgnoreAntiforgeryToken]
        public IActionResult ApplicationUpdateInfo()
        {
            try
            {
                // Both branches below return objects with the same fields, so the client always
                // reads one shape whether the check failed or succeeded.
                var updateSummary = BeltaroServer.GetApplicationUpdateInfo(ApplicationUser.User);
                switch (updateSummary.Status)
                {
                    case UpdateSummaryStatus.Error:
                        var errorInfo = new
                        {
                            IsError = true,
                            Error = updateSummary.Error,
                            UpdateAvailable = false,
                            CurrentVersion = updateSummary.InstalledVersion,
                            NewVersion = string.Empty,
                            ReleaseNotesUrl = string.Empty,
                            LogPath = string.Empty,
                            LastChecked = updateSummary.UpdateCheck
                        };

                        return Json(errorInfo);
                    case UpdateSummaryStatus.Success:
                        // A non-null UpdateInfo is the only sign that an update exists. Without
                        // one, NewVersion and ReleaseNotesUrl fall back to the installed values,
                        // so installed "2.0" gives NewVersion "2.0".
                        var updateAvailable = updateSummary.UpdateInfo != null;
                        var updateInfo = new
                        {
                            IsError = false,
                            Error = string.Empty,
                            UpdateAvailable = updateAvailable,
                            CurrentVersion = updateSummary.InstalledVersion,
                            NewVersion = updateAvailable
                                             ? updateSummary.UpdateInfo.Version.ToString()
                                             : updateSummary.InstalledVersion,
                            ReleaseNotesUrl = updateAvailable ? updateSummary.UpdateReleaseNotesUrl : updateSummary.InstalledReleaseNotesUrl,
                            LogPath = ApplicationUpdateManager.InstallLogPath,
                            LastChecked = updateSummary.UpdateCheck
                        };
                        return Json(updateInfo);
                    default:
                        // The throw is caught below, so an unknown status reaches the client as a
                        // 400 whose text is "Unknown status ... specified.".
                        throw new NotSupportedException($"Unknown status {updateSummary.Status} specified.");
                }
            }
            catch (Exception exception)
            {
                return BadRequest(exception.Message);
            }
        }

        /// <summary>
        /// Starts the application update.
        /// </summary>
        [HttpGet]
        public void StartApplicationUpdate()
        {
            // Nothing is returned. The current user is handed to the server, which starts the
            // update.
            BeltaroServer.StartApplicationUpdate(ApplicationUser.User);
        }

        private object GetLicenseResult()
        {
            // With no license installed, IsInstalled is false, and the null-conditional reads
            // leave code, name, company and properties null. IsExpired is still asked of the
            // license manager.
            var license = BeltaroServer.Context.LicenseManager.CurrentLicense;
            return new
            {
                IsInstalled = license != null,
                LicenseCode = license?.Id,
                Name = license?.UserName,
                Company = license?.CompanyName,
                IsExpired = BeltaroServer.Context.LicenseManager.IsExpired(false),
                LicenseProperties = license?.Properties
            };
        }
    }
}
