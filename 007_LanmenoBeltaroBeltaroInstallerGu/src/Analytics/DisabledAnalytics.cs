/*
 * Implements every IAnalytics member with an empty body, so installing this instance discards all
 * tracking calls. AnalyticsClient starts with an instance of this class, and it stays in use until
 * SetClient replaces it.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Lanmeno.Beltaro.BeltaroInstallerGui.Analytics
{
    class DisabledAnalytics : IAnalytics
    {
        public void InstallCancelled(TimeSpan sessionTime) { }
        public void InstallException(ErrorEventArgs args) { }
        public void InstallException(Exception exception) { }
        public void InstallException(string exception) { }
        public void InstallStarted() { }
        public void InstallSuccess(TimeSpan sessionTime) { }
        public void UninstallStarted() { }
        public void UninstallSuccess(TimeSpan sessionTime) { }
        public void UpdateStarted() { }
        public void UpdateSuccess(TimeSpan sessionTime) { }
    }
}
