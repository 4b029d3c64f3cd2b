using System;
using System.Globalization;
using System.Runtime.InteropServices;
#if WINDOWS
using System.Windows;
#endif
using Mixpanel;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Analytics
{
    /// <summary>
    /// A wrapper class for the Mixpanel tracking library.  Clients can use this to track events.
    /// </summary>
    public class AnalyticsClient
    {
        private const string token = "YOUR_MIXPANEL_TOKEN";

        private MixpanelClient client;
        private bool profileRegistered;

        [DllImport("kernel32.dll")]
        private static extern uint GetUserDefaultLCID();

        /// <summary>
        /// Instantiates a new instance of the AnalyticsClient class.
        /// </summary>
        public AnalyticsClient()
        {
            client = MixpanelClient.GetCurrentClient();
            profileRegistered = false;
        }

        /// <summary>
        /// Resets the client so that the profile will be re-registered.
        /// </summary>
        public void ResetProfile()
        {
            profileRegistered = false;
        }

        /// <summary>
        /// Uploads event tracking data.
        /// </summary>
        /// <param name="eventName">The name of the event being tracked.</param>
        /// <param name="additionalProperties">An optional set of additional properties to include with the event.</param>
        public void Track(string eventName, params TrackingProperty[] additionalProperties)
        {
            // The profile update is queued before the first event, and the scheduler runs actions
            // in order, so the service always receives the machine description ahead of any event
            // from this client.
            if (!profileRegistered)
            {
                RegisterProfile();
                // Set even though sending happens later; a failed profile upload is not retried
                // unless ResetProfile is called.
                profileRegistered = true;
            }

            var data = new TrackingEvent(eventName);

            data.Properties = new TrackingEventProperties(token);
            // Events and the profile share the installation id, which is what links them together
            // on the service.
            data.Properties.DistinctId = InstallationDetails.Instance.InstallationId;
            data.Properties.Time = MixpanelClient.ToEpochTime(DateTime.Now);
            foreach (var additionalProperty in additionalProperties)
            {
                // A duplicate property name, including one already set by the token, distinct id
                // or time, makes Add throw before anything is queued.
                data.Properties.All.Add(additionalProperty.Name, additionalProperty.Value);
            }

            Track(data);
        }

        private void RegisterProfile()
        {
#if WINDOWS
            // Values are in device-independent units, so a 1920-pixel screen at 150% scaling
            // reports as 1280x720.
            var screenResolution = SystemParameters.PrimaryScreenWidth + "x" + SystemParameters.PrimaryScreenHeight;
#endif

            var profile = new ProfileUpdate(token, InstallationDetails.Instance.InstallationId, ProfileUpdateOperation.SetOperation);
            profile.OperationValues.Add("AppVersion", LocalResources.ApplicationVersion.ToString());
#if WINDOWS
            profile.OperationValues.Add("ScreenResolution", screenResolution);
#endif
            // Uses the user's default locale from Windows rather than the thread culture, which
            // the application may have changed.
            string userLanguage;
            try
            {
                userLanguage = new CultureInfo((int)GetUserDefaultLCID()).Name;
            }
            catch (ArgumentException)
            {
                userLanguage = CultureInfo.CurrentCulture.Name;
            }
            profile.OperationValues.Add("UserLanguage", userLanguage);
            profile.OperationValues.Add("OSVersion", Environment.OSVersion.VersionString);
            profile.OperationValues.Add("OSBitness", Environment.Is64BitOperatingSystem ? "64" : "32");

            var license = Installation.License.LicenseManager.Instance.CurrentLicense;
            if (license != null)
            {
                profile.OperationValues.Add("LicenseId", license.Id);
                profile.OperationValues.Add("LicenseUserName", license.UserName);
                profile.OperationValues.Add("LicenseCompanyName", license.CompanyName);
            }

            Track(profile);
        }

        private void Track(MixpanelEntity entity)
        {
            // The upload runs on the scheduler's background thread; Track returns before anything
            // is sent.
            scheduler.Add(() => client.Track(entity));
        }

        private SerialActionScheduler scheduler = new SerialActionScheduler();
    }
}
