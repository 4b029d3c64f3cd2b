using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence.SolutionUpdate;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Exposes methods to project an update onto solution metadata.
    /// </summary>
    public static class SolutionMetadataExtensions
    {
        /// <summary>
        /// Gets an updated copy of the solution's package information.
        /// </summary>
        /// <param name="metadata">Solution metadata containing the current solution package information.</param>
        /// <param name="context">Object representing the application's context.</param>
        /// <returns>Updated solution package information.</returns>
        public static SolutionPackageInfo GetUpdatedSolutionPackageInfo(this SolutionMetadata metadata, IApplicationContext context)
            => new SolutionPackageInfoUpdater(metadata, context).GetUpdatedSolutionPackageInfo();
    }
}
