/*
 * Exposes the NuGet versions of an update and of its plugin.
 */
using NuGet.Versioning;

namespace Lanmeno.Beltaro.Common.SDK.Interfaces
{
    public interface IVersionUpdateInfo
    {
        NuGetVersion Version { get; }
        NuGetVersion PluginVersion { get; }
    }
}
