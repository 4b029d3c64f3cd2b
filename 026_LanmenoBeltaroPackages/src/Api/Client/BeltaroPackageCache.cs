using System.Collections.ObjectModel;
using NuGet.Packaging.Core;

namespace Lanmeno.Beltaro.Packages.Api.Client;

/// <summary>
/// A keyed collection for a generic package type (either <see cref="NuGetPackage"/> or <see cref="LocalPackage"/>).
/// </summary>
/// <typeparam name="PackageType">The type of the packages being stored in the collection.</typeparam>
internal class BeltaroPackageCache<PackageType> : KeyedCollection<PackageIdentity, PackageType>
where PackageType : BeltaroPackage
{
    /// <summary>
    /// Keys are full identities (Id and version), unlike BeltaroPackage.Equals, so two versions of one
    /// package can both be stored.
    /// </summary>
    protected override PackageIdentity GetKeyForItem(PackageType item) => item.Identity;
}
