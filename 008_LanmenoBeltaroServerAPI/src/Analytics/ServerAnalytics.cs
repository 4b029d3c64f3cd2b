/*
 * Implements IServerAnalytics with an empty body for every event. A call through
 * AnalyticsClient.Log made before SetClient, or with this instance set, has no effect.
 */
using System;

namespace Lanmeno.Beltaro.Server.API.Analytics
{
    /// <summary>
    /// The server's analytics. The analytics service is not reachable from here, so every call is
    /// accepted and dropped.
    /// </summary>
    public class ServerAnalytics : IServerAnalytics
    {
        /// <summary>
        /// The lifecycle and exception events take their arguments and record nothing.
        /// </summary>
        public void ServerStarted() { }
        public void ServerStopped() { }
        public void ServerException(Exception exception) { }
        /// <summary>
        /// Solution counts and load or upload durations are discarded along with the call.
        /// </summary>
        public void SolutionsLoaded(int number, TimeSpan time) { }
        public void SolutionLoadException(Exception exception) { }
        public void SolutionsUploaded(int number, TimeSpan time) { }
        public void SolutionUploadException(Exception exception) { }
        public void SolutionRemoved() { }
        public void SolutionRestarted() { }
        /// <summary>
        /// Service events name the service by its type string; nothing is kept.
        /// </summary>
        public void ServiceStarted(string serviceType) { }
        public void ServiceStopped(string serviceType) { }
        public void ServiceException(string serviceType, Exception exception) { }
        public void ProcessRun() { }
        public void UIErrorMessage(string message) { }
        public void PageView(string pageName, string userAgent, string browserDimensions) { }
        /// <summary>
        /// Licence changes, successful or failed, are not recorded.
        /// </summary>
        public void LicenseChangeSuccess(string oldLicenseId, string newLicenseId) { }
        public void LicenseChangeError(Exception exception) { }
        /// <summary>
        /// Each plugin operation has started, success and error calls; the elapsed times passed in
        /// are dropped.
        /// </summary>
        public void PluginInstallStarted(string pluginId) { }
        public void PluginInstallSuccess(string pluginId, TimeSpan elapsedTime) { }
        public void PluginInstallError(string pluginId, Exception error, TimeSpan elapsedTime) { }
        public void PluginUpdateStarted(string pluginId) { }
        public void PluginUpdateSuccess(string pluginId, TimeSpan elapsedTime) { }
        public void PluginUpdateError(string pluginId, Exception error, TimeSpan elapsedTime) { }
        public void PluginRemoveStarted(string pluginId) { }
        public void PluginRemoveSuccess(string pluginId, TimeSpan elapsedTime) { }
        public void PluginRemoveError(string pluginId, Exception error, TimeSpan elapsedTime) { }
    }
}
