using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Utilities
{
    /// <summary>
    /// Defines the required members for a function updater.
    /// </summary>
    public interface IFunctionUpdater
    {
        /// <summary>
        /// The version of the function data at the time of this revision. This value must be in XML schema date format (xs:date).
        /// </summary>
        string CurrentVersion { get; }

        /// <summary>
        /// Tries to update the function definition and/or instance data.
        /// </summary>
        /// <param name="data">The data used to encode the function and instance in its persisted state.</param>
        /// <param name="context">The update context.</param>
        /// <param name="updatedData">Receives the updated data. Will be null if no update was required.</param>
        /// <returns>true if the function can be used; otherwise false.</returns>
        bool TryUpdate(IFunctionData data, IUpdateContext context, out IFunctionData updatedData);
    }
}
