/*
 * Declares the tracking calls for install, update and uninstall. The start of each action, its
 * success, a cancellation and an error are each reported, with elapsed durations passed as
 * TimeSpan. A separate single-method contract sends exceptions to a logger held by RaygunClient.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Lanmeno.Beltaro.BeltaroInstallerGui.Analytics
{
    interface IAnalytics
    {
        void InstallStarted();

        void UpdateStarted();

        void UninstallStarted();

        void InstallSuccess(TimeSpan sessionTime);

        void UpdateSuccess(TimeSpan sessionTime);

        void UninstallSuccess(TimeSpan sessionTime);

        void InstallCancelled(TimeSpan sessionTime);

        void InstallException(Exception exception);

        void InstallException(string exception);

        void InstallException(ErrorEventArgs args);
    }

    public interface IRaygunLogger
    {
        void Send(Exception exception);
    }
}
