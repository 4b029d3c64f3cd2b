using System;
using Lanmeno.Beltaro.Common.Sdk.Interfaces;

namespace Lanmeno.Beltaro.Server.Api.Manager
{
    /// <summary>
    /// The result of the last check for an application update: the installed version, the update
    /// found (null when none), or the error that stopped the check.
    /// </summary>
    public class ApplicationUpdateSummary
    {
        private ApplicationUpdateSummary() { }

        public string InstalledVersion { get; private set; }
        public string InstalledReleaseNotesUrl { get; private set; }
        public IApplicationUpdateInfo UpdateInfo { get; private set; }
        public string UpdateReleaseNotesUrl { get; private set; }
        public UpdateSummaryStatus Status { get; private set; }
        public string Error { get; private set; }
        public DateTimeOffset? UpdateCheck { get; private set; }

        internal static ApplicationUpdateSummary CreateError(string error)
        {
            return new ApplicationUpdateSummary()
            {
                InstalledVersion = string.Empty,
                InstalledReleaseNotesUrl = string.Empty,
                UpdateInfo = null,
                UpdateReleaseNotesUrl = string.Empty,
                Status = UpdateSummaryStatus.Error,
                Error = error,
                UpdateCheck = DateTimeOffset.Now
            };
        }
    }
}
