using Lanmeno.Licensing;
using Lanmeno.Beltaro.Installation.Data;
using Lanmeno.Beltaro.Installation.Info;
using Lanmeno.Beltaro.Installation.Settings;

namespace Lanmeno.Beltaro.Installation
{
    /// <summary>
    /// Interface for the Beltaro application's state.
    /// </summary>
    public interface IApplicationContext
    {
        /// <summary>
        /// Gets an object containing information about paths to the Beltaro application's data.
        /// </summary>
        IDataLocation Data { get; }
        /// <summary>
        /// Gets an object containing information about the Beltaro application.
        /// </summary>
        IApplicationInfo Info { get; }
        /// <summary>
        /// The configured LicenseManager object.
        /// </summary>
        ILicenseManager LicenseManager { get; }
        /// <summary>
        /// Gets a <see cref="Settings"/> object containing configurable settings for Beltaro.
        /// </summary>
        ISettings Settings { get; }
    }
}
