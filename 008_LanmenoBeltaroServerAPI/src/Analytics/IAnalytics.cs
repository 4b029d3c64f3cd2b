/*
 * Declares the analytics callbacks the server reports to, grouped into server, solution, service
 * and UI events. Each lifecycle group pairs its normal events with a callback that receives the
 * thrown Exception.
 */
using System;

namespace Lanmeno.Beltaro.Server.API.Analytics
{
    public interface IAnalytics
    {
        void ServerStarted();
        void ServerStopped();
        void ServerException(Exception exception);

        /// <summary>
        /// Batch events carry an int number and the elapsed TimeSpan.
        /// </summary>
        void SolutionsLoaded(int number, TimeSpan time);
        void SolutionLoadException(Exception exception);

        void SolutionsUploaded(int number, TimeSpan time);
        void SolutionUploadException(Exception exception);

        void SolutionRemoved();
        void SolutionRestarted();

        void ServiceStarted(string serviceType);
        void ServiceStopped(string serviceType);
        void ServiceException(string serviceType, Exception exception);

        void ProcessRun();
        void UIErrorMessage(string message);

        void PageView(string pageName, string userAgent, string browserDimensions);
        void LicenseUpdated(string licenseId);
    }
}
