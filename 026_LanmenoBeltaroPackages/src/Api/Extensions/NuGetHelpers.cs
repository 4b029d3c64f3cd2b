using NuGet.Versioning;

namespace Lanmeno.Beltaro.Packages.Api.Extensions;

internal static class NuGetHelpers
{
    // A package interfaces version is compatible when it has the same major version as the Beltaro interfaces version
    // and a version lower than the next minor version of the Beltaro interfaces version.
    public static bool IsCompatibleWith(this NuGetVersion beltaroInterfacesVersion, NuGetVersion packageInterfacesVersion) =>
        CreateVersionRange(beltaroInterfacesVersion).Satisfies(packageInterfacesVersion);

    /// <summary>
    /// The fourth component is fixed at zero, so any revision of the host's minor version is still
    /// inside the range.
    /// </summary>
    private static VersionRange CreateVersionRange(NuGetVersion beltaroInterfacesVersion) =>
        new(new NuGetVersion(beltaroInterfacesVersion.Major, 0, 0, 0), true, new NuGetVersion(beltaroInterfacesVersion.Major, beltaroInterfacesVersion.Minor + 1, 0, 0)); // Interpreted as: x >= Minimum, x < Maximum.
}
