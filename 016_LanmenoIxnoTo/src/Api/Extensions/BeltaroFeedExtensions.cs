/*
 * Maps a package id to the versions of every package the BeltaroFeed returns for it, awaiting the
 * feed once and projecting each identity's version lazily on enumeration.
 */
using Lanmeno.Beltaro.Packages.Api.Server;
using NuGet.Versioning;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmeno.IxnoTo.Api.Extensions
{
    public static class BeltaroFeedExtensions
    {
        public async static Task<IEnumerable<NuGetVersion>> GetPackageVersionsAsync(this BeltaroFeed packageManager, string packageId, CancellationToken cancellationToken)
        {
            return (await packageManager.GetPackagesAsync(packageId, cancellationToken)).Select(p => p.Identity.Version);
        }
    }
}
