using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence.SolutionUpdate;
using NuGet.Versioning;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Updates <see cref="SolutionPackageInfo"/> to the current Beltaro solution version.
    /// </summary>
    public sealed class SolutionPackageInfoUpdater
    {
        private readonly IApplicationContext context;
        private readonly SolutionMetadata solutionMetadata;

        public SolutionPackageInfoUpdater(SolutionMetadata solutionMetadata, IApplicationContext context)
        {
            this.context = context;
            this.solutionMetadata = solutionMetadata;
        }

        /// <summary>
        /// The scenario where the solution is either out of date (and so will be updated in-memory) or up to date.
        /// </summary>
        public SolutionUpdateScenario SolutionUpdateScenario => GetSolutionUpdateScenario();

        /// <summary>
        /// Returns the solution <see cref="SolutionPackageInfo"/> based on <see cref="SolutionUpdateScenario"/>.
        /// </summary>
        /// <returns>The <see cref="SolutionPackageInfo"/> of the solution.</returns>
        /// <exception cref="Exception">If the solution is not compatible.</exception>
        public SolutionPackageInfo GetUpdatedSolutionPackageInfo()
        {
            // The scenario is evaluated again when the default case builds its message, so that
            // text may show a second evaluation.
            switch (SolutionUpdateScenario)
            {
                case SolutionUpdateScenario.UnsupportedVersion:
                    throw new Exception("Unsupported solution version. Please update Beltaro.");

                case SolutionUpdateScenario.UpToDate:
                    return solutionMetadata.PackageInfo;

                case SolutionUpdateScenario.UpdateRequired:
                    // Only this case returns an upgraded copy; the stored metadata is passed in
                    // and the file on disk is not written here.
                    return SolutionUpdater.Instance.UpdateSolutionPackageInfo(solutionMetadata.Version, solutionMetadata.PackageInfo, context);

                default:
                    throw new Exception($"Unhandled solution update scenario {SolutionUpdateScenario}");
            }
        }

        /// <summary>
        /// Each filtered update may propose the same package; grouping by id keeps one entry per
        /// package, the one with the highest vNext or release version depending on the running
        /// build.
        /// </summary>
        public IEnumerable<PackageUpdate> GetAllPackageUpdates() =>
            SolutionUpdater.Instance.GetFilteredUpdates(solutionMetadata.Version)
                .SelectMany(x => x.GetPackageUpdates(solutionMetadata.PackageInfo, context))
                .GroupBy(x => x.PackageId, (key, g) => g.MaxBy(y => context.Info.IsVNext ? y.VNextVersion : y.ReleaseVersion));

        private SolutionUpdateScenario GetSolutionUpdateScenario()
        {
            // Versions are compared on every read of SolutionUpdateScenario, so each access
            // reflects the current SolutionUpdater version rather than a cached result.
            if (solutionMetadata.Version == SolutionUpdater.Instance.CurrentSolutionVersion)
            {
                return SolutionUpdateScenario.UpToDate;
            }
            // A solution saved by a newer Beltaro cannot be downgraded, so any version above the
            // current one is refused rather than upgraded.
            if (solutionMetadata.Version > SolutionUpdater.Instance.CurrentSolutionVersion)
            {
                return SolutionUpdateScenario.UnsupportedVersion;
            }
            return SolutionUpdateScenario.UpdateRequired;
        }
    }
}
