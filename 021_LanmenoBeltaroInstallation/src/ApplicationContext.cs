using System;
using System.Diagnostics;
using Lanmeno.Licensing;
using Lanmeno.Beltaro.Installation.Data;
using Lanmeno.Beltaro.Installation.Info;
using Lanmeno.Beltaro.Installation.Settings;

namespace Lanmeno.Beltaro.Installation
{
    /// <summary>
    /// Encapsulates the Beltaro application's state.
    /// </summary>
    public class ApplicationContext : IApplicationContext
    {
        /// <summary>
        /// Creates an instance of the <see cref="ApplicationContext"/> class.
        /// </summary>
        public ApplicationContext(string applicationType, Action<TraceLevel, string> loggerCallback)
        {
            if (string.IsNullOrEmpty(applicationType))
                throw new ArgumentNullException(nameof(applicationType));

            // DataLocation must exist first because ApplicationInfo, LicenseManager and Settings
            // read the application data path.
            Data = new DataLocation(applicationType);
            Info = new ApplicationInfo(applicationType, Data);
            // ApplicationInfo's read of ApplicationDataPath has already created the machine data
            // folder as a side effect of the lazy path.
            LicenseManager = new LicenseManager("Beltaro", applicationType, Data?.ApplicationDataPath, loggerCallback, false);
            // Settings is created after LicenseManager because loading settings does not consult
            // the license, but every getter and setter does.
            Settings = new Settings.Settings(Data, LicenseManager);
        }

        /// <summary>
        /// Gets an object containing information about paths to the Beltaro application's data.
        /// </summary>
        public IDataLocation Data { get; }

        /// <summary>
        /// Gets an object containing information about the Beltaro application.
        /// </summary>
        public IApplicationInfo Info { get; }

        /// <summary>
        /// Gets the LicenseManager object to use for license management.
        /// </summary>
        public ILicenseManager LicenseManager { get; }

        /// <summary>
        /// Gets a <see cref="Settings"/> object containing configurable settings for Beltaro.
        /// </summary>
        public ISettings Settings { get; }
    }
}
