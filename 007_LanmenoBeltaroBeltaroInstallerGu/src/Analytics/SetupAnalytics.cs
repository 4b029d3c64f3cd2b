/*
 * Forwards each installer lifecycle event to a tracking client as a named event prefixed "inst-".
 * Success and cancellation events carry the elapsed time as whole seconds. All three exception
 * overloads end in the string overload, which sends the text as a "Message" property.
 */
using System;
using System.Text;
using Lanmeno.Beltaro.Analytics;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Lanmeno.Beltaro.BeltaroInstallerGui.Analytics
{
    class SetupAnalytics : IAnalytics
    {
        private Lanmeno.Beltaro.Analytics.AnalyticsClient client;

        public SetupAnalytics()
        {
            this.client = new Lanmeno.Beltaro.Analytics.AnalyticsClient();
        }

        public void InstallStarted()
        {
            this.client.Track("inst-InstallStarted");
        }

        public void UpdateStarted()
        {
            this.client.Track("inst-UpdateStarted");
        }

        public void UninstallStarted()
        {
            this.client.Track("inst-UninstallStarted");
        }

        public void InstallSuccess(TimeSpan sessionTime)
        {
            // Math.Round defaults to rounding halves to even, so 90.5 seconds is sent as "90",
            // 91.5 as "92" and 125.3 as "125".
            this.client.Track("inst-InstallSuccess",
                new TrackingProperty("inst-InstallSeconds", Math.Round(sessionTime.TotalSeconds).ToString()));
        }

        public void UpdateSuccess(TimeSpan sessionTime)
        {
            this.client.Track("inst-UpdateSuccess",
                new TrackingProperty("inst-UpdateSeconds", Math.Round(sessionTime.TotalSeconds).ToString()));
        }

        public void UninstallSuccess(TimeSpan sessionTime)
        {
            this.client.Track("inst-UninstallSuccess",
                new TrackingProperty("inst-UninstallSeconds", Math.Round(sessionTime.TotalSeconds).ToString()));
        }

        public void InstallCancelled(TimeSpan sessionTime)
        {
            // This uses the same property name as InstallSuccess, so only the event name tells a
            // cancelled run from a successful one.
            this.client.Track("inst-InstallCancelled",
                new TrackingProperty("inst-InstallSeconds", Math.Round(sessionTime.TotalSeconds).ToString()));
        }

        public void InstallException(Exception exception)
        {
            // Exception.ToString includes the type, message and stack trace, not just the message.
            InstallException(exception.ToString());
        }

        public void InstallException(string exception)
        {
            this.client.Track("inst-InstallException",
                new TrackingProperty("Message", exception));
        }

        public void InstallException(ErrorEventArgs args)
        {
            // Builds one "key=value" line for each field of the bootstrapper error, then sends the
            // whole block as a single message.
            var errorDetail = new StringBuilder();
            errorDetail.AppendLine(string.Format("Result={0}", args.Result));
            errorDetail.AppendLine(string.Format("ErrorCode={0}", args.ErrorCode));
            errorDetail.AppendLine(string.Format("ErrorMessage={0}", args.ErrorMessage));
            errorDetail.AppendLine(string.Format("ErrorType={0}", args.ErrorType));
            errorDetail.AppendLine(string.Format("PackageId={0}", args.PackageId));
            errorDetail.AppendLine(string.Format("UIHint={0}", args.UIHint));
            // The Data entries are joined with "; ". If Data is empty, the line reads "Data=".
            errorDetail.AppendLine(string.Format("Data={0}", string.Join("; ", args.Data)));
            InstallException(errorDetail.ToString());
        }
    }
}
