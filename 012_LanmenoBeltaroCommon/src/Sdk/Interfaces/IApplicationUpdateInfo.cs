/*
 * Describes an application update by its NuGet version and install file.
 */
using NuGet.Versioning;

namespace Lanmeno.Beltaro.Common.Sdk.Interfaces
{
    public interface IApplicationUpdateInfo
    {
        NuGetVersion Version { get; }

        string InstallFile { get; }
    }
}
