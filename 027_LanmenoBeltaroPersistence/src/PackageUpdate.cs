/*
 * Holds a package ID with its next and release versions, plus its package type.
 */
namespace Lanmeno.Beltaro.Persistence
{
    using NuGet.Versioning;

    public sealed record PackageUpdate(
        string PackageId,
        NuGetVersion VNextVersion,
        NuGetVersion ReleaseVersion,
        PackageType PackageType);
}
