/*
 * Holds the outcome of matching packages for a restore. It keeps the packages moved to a
 * best-match version, the packages kept as they are, and flags for upgrades and downgrades. The
 * combined list of identities to restore is built from both groups.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NuGet.Packaging.Core;
using NuGet.Versioning;

namespace Lanmeno.IxnoTo.Api;

public class PackageRestoreInfo
{
    internal PackageRestoreInfo(IEnumerable<BestMatchPackage> packagesWithBestMatchUpdates,
        IEnumerable<BestMatchPackage> packagesWithNoUpdatesRequired,
        bool containsUpgrades,
        bool containsDowngrades)
    {
        PackagesWithBestMatchUpdates = packagesWithBestMatchUpdates;
        PackagesWithNoUpdates = packagesWithNoUpdatesRequired;
        HasBestMatchDowngrades = containsDowngrades;
        HasBestMatchUpgrades = containsUpgrades;

        // This is deferred LINQ, rebuilt on each enumeration. Changed packages come first, and
        // each keeps its original Id paired with VersionToUse, so an Id at 1.0 matched to 1.2
        // yields Id 1.2.
        PackagesToRestore = PackagesWithBestMatchUpdates.Select(p => new PackageIdentity(p.PackageToRestore.Id, p.VersionToUse))
            .Concat(PackagesWithNoUpdates.Select(p => new PackageIdentity(p.PackageToRestore.Id, p.VersionToUse)));
    }

    internal IEnumerable<BestMatchPackage> PackagesWithBestMatchUpdates { get; }
    internal IEnumerable<BestMatchPackage> PackagesWithNoUpdates { get; }
    internal IEnumerable<PackageIdentity> PackagesToRestore { get; }

    internal bool HasBestMatchUpgrades { get; }
    internal bool HasBestMatchDowngrades { get; }

    internal bool HasAnyBestMatchUpdates => HasBestMatchUpgrades || HasBestMatchDowngrades;
    /// <summary>
    /// True only when the set holds both an upgrade and a downgrade at once.
    /// </summary>
    internal bool HasBestMatchUpgradesAndDowngrades => HasBestMatchUpgrades && HasBestMatchDowngrades;
}

[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Type's records are C# primary constructor, Pascal case is required for label names")]
internal sealed record BestMatchPackage(PackageIdentity PackageToRestore, NuGetVersion VersionToUse);
