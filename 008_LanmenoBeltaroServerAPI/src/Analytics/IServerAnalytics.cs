using System;

namespace Lanmeno.Beltaro.Server.API.Analytics
{
    /// <summary>
    /// Interface for managing analytics relating to the server.
    /// </summary>
    public interface IServerAnalytics : Installation.Analytics.ILicenseAnalytics, Packages.API.Analytics.IPluginAnalytics
    {
        /// <summary>
        /// Marks the fact that the server has started.
        /// </summary>
        void ServerStarted();
        /// <summary>
        /// Marks the fact that the server has stopped.
        /// </summary>
        void ServerStopped();
        /// <summary>
        /// Marks the fact that there was an exception in the server.
        /// </summary>
        /// <param name="exception">The exception.</param>
        void ServerException(Exception exception);
        /// <summary>
        /// Marks the fact that a number of solutions have been loaded into the server.
        /// </summary>
        /// <param name="number">The number of solutions that were loaded.</param>
        /// <param name="time">The time taken to load the solutions.</param>
        void SolutionsLoaded(int number, TimeSpan time);
        /// <summary>
        /// Marks the fact that an exception occurred while loading a solution into the server.
        /// </summary>
        /// <param name="exception">The exception.</param>
        void SolutionLoadException(Exception exception);
        /// <summary>
        /// Marks the fact that a number of solutions have been uploaded to the server.
        /// </summary>
        /// <param name="number">The number of solutions that were uploaded.</param>
        /// <param name="time">The time taken to upload the solutions.</param>
        void SolutionsUploaded(int number, TimeSpan time);
        /// <summary>
        /// Marks the fact that an exception occurred while uploading a solution to the server.
        /// </summary>
        /// <param name="exception">The exception.</param>
        void SolutionUploadException(Exception exception);
        /// <summary>
        /// Marks the fact that a solution has been removed from the server.
        /// </summary>
        void SolutionRemoved();
        /// <summary>
        /// Marks the fact that a solution in the server has been restarted.
        /// </summary>
        void SolutionRestarted();
        /// <summary>
        /// Marks the fact that a service within the server has been started.
        /// </summary>
        /// <param name="serviceType">The fully qualified type name of the service that was started.</param>
        void ServiceStarted(string serviceType);
        /// <summary>
        /// Marks the fact that a service within the server has been stopped.
        /// </summary>
        /// <param name="serviceType">The fully qualified type name of the service that was stopped.</param>
        void ServiceStopped(string serviceType);
        /// <summary>
        /// Marks the fact that there was an exception in a service within the server.
        /// </summary>
        /// <param name="serviceType">The fully qualified type name of the service.</param>
        /// <param name="exception">The exception.</param>
        void ServiceException(string serviceType, Exception exception);
        /// <summary>
        /// Marks the fact that a process has been run.
        /// </summary>
        void ProcessRun();
        /// <summary>
        /// Marks the fact that there was an error message displayed in the UI.
        /// </summary>
        void UIErrorMessage(string message);
        /// <summary>
        /// Marks the fact that there was a page view in the UI.
        /// </summary>
        void PageView(string pageName, string userAgent, string browserDimensions);
    }
}
