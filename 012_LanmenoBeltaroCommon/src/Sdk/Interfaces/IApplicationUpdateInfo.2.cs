/*
 * Update details for an application release, adding the file to install.
 */
using NuGet.Versioning;

namespace Lanmeno.Beltaro.Common.SDK.Interfaces
{
    public interface IApplicationUpdateInfo : IVersionUpdateInfo
    {
        string InstallFile { get; }
    }
}
