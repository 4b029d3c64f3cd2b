/*
 * Pairs a package version with a plugin version, as semantic versions.
 */
using NuGet;

namespace Lanmeno.Beltaro.Packages.API.Interfaces
{
    public interface IVersionUpdateInfo
    {
        SemanticVersion Version { get; }
        SemanticVersion PluginVersion { get; }
    }
}
