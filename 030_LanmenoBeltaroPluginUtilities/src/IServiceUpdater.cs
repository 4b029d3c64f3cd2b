using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Utilities
{
    /// <summary>
    /// Defines the required members for a service updater.
    /// </summary>
    public interface IServiceUpdater
    {
        /// <summary>
        /// The version of the service data at the time of this revision.
        /// This value must be in XML schema date format (xs:date).
        /// </summary>
        string CurrentVersion { get; }

        /// <summary>
        /// Tries to update the specified service data to the latest version.
        /// The version of the data is in updatedData.Version.
        /// </summary>
        /// <param name="data">The service data to update, at the version before this revision.</param>
        /// <param name="context">The update context.</param>
        /// <param name="updatedData">Receives the updated data. Will be null if no update was required.</param>
        /// <returns>true if the service can be used; otherwise false.</returns>
        bool TryUpdate(IServiceData data, IUpdateContext context, out IServiceData updatedData);
    }
}
