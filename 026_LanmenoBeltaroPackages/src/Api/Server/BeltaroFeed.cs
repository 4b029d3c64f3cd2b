/*
 * Fetches tag-filtered package metadata from a configured NuGet v3 source, keeps it in one static
 * snapshot shared by every feed instance, and hands callers the views that a subclass filter lets
 * through. Reads go through GetBeltaroPackagesFromCacheAsync. When the snapshot is missing, or was
 * built for a different URI or prerelease setting, it starts a refresh and waits on the static
 * RefreshComplete event. StartRefresh runs at most one background download at a time, guarded by
 * the static retrievingPackages flag, and raises RefreshStarting and RefreshComplete around it.
 * Subclasses decide which packages are visible through the abstract GetAllowedPackages.
 */
using NuGet.Common;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Packages.Api.Exceptions;
using Lanmeno.Beltaro.Packages.Api.Extensions;
using Lanmeno.Beltaro.Packages.Api.Logging;

namespace Lanmeno.Beltaro.Packages.Api.Server
{
    /// <summary>
    /// Responsible for providing access to Beltaro packages.
    /// </summary>
    public abstract class BeltaroFeed
    {
        #region Fields

        /// <summary>
        /// Receives the text of refresh failures and is also wrapped into the NuGet logger for
        /// search and metadata calls; direct calls are null-checked with ?.Invoke.
        /// </summary>
        private readonly Action<string, TraceLevel> loggerCallback;

        // Are we already retrieving packages?
        private static int retrievingPackages;

        // The last list of packages we received.
        private static PackagesSnapshot beltaroPackagesCache;

        // Are we considering packages that are flagged as prerelease packages?
        private readonly bool allowPrereleasePackages;

        // What Beltaro package source URI are we connecting to?
        private readonly string beltaroNuGetUri;
        /// <summary>
        /// Passed to NuGetRepositories as its combined-source flag and read nowhere else in this
        /// class.
        /// </summary>
        private readonly bool isOfflinePackageSource;

        #endregion

        #region Event Handling

        /// <summary>
        /// Static, so handlers hear about refreshes started by any feed instance; it is raised with
        /// a null sender from the background task.
        /// </summary>
        public static event EventHandler RefreshStarting;
        public delegate void OnRefreshComplete(Exception exception);
        /// <summary>
        /// Also static; handlers receive the refresh's exception, or null on success, after the
        /// busy flag has been cleared.
        /// </summary>
        public static event OnRefreshComplete RefreshComplete;

        #endregion

        #region Constructors

        /// <summary>
        /// The URI and prerelease flag stored here are also the key the shared snapshot is checked
        /// against before it is reused.
        /// </summary>
        public BeltaroFeed(string beltaroNuGetUri, bool isOfflinePackageSource, bool allowPrereleasePackages, Action<string, TraceLevel> loggerCallback)
        {
            this.beltaroNuGetUri = beltaroNuGetUri;
            this.isOfflinePackageSource = isOfflinePackageSource;
            this.allowPrereleasePackages = allowPrereleasePackages;
            this.loggerCallback = loggerCallback;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Indicates if we're currently retrieving packages.
        /// </summary>
        public bool IsRefreshing
        {
            // This compares with 1 and swaps in 1, so the value never changes; it is only an
            // atomic read of the shared flag and is true while any instance's refresh is running.
            get { return Interlocked.CompareExchange(ref retrievingPackages, 1, 1) == 1; }
        }

        /// <summary>
        /// Gets the last refresh date for the Beltaro package list.
        /// </summary>
        public static DateTime? LastRefreshDate
        {
            // Null until a first snapshot has been stored; the time is local because the snapshot
            // uses DateTime.Now.
            get { return beltaroPackagesCache?.Timestamp; }
        }

        public async Task<IEnumerable<IPackageSearchMetadata>> GetPackagesAsync(string packageId,
            CancellationToken cancellationToken)
        {
            var allowedPackages = await GetAllowedPackagesAsync(cancellationToken);

            // The id match ignores case and the newest version comes first, e.g. versions 1.0.0,
            // 2.3.1 and 1.5.0 come back as 2.3.1, 1.5.0, 1.0.0; an unknown id gives an empty
            // sequence.
            return allowedPackages
                .Where(p => p.Identity.Id.Equals(packageId,
                    StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(v => v.Identity.Version);
        }

        public async Task<IPackageSearchMetadata> GetPackageAsync(PackageIdentity packageIdentity,
            CancellationToken cancellationToken)
        {
            var allowedPackages = await GetAllowedPackagesAsync(cancellationToken).ConfigureAwait(false);

            // First throws InvalidOperationException when the identity is not among the allowed
            // packages, rather than returning null.
            return allowedPackages.First(p => p.Identity.Equals(packageIdentity));
        }

        public async Task<string> GetPackageTitleAsync(PackageIdentity packageIdentity,
            CancellationToken cancellationToken)
        {
            // This searches the unfiltered snapshot, so titles resolve even for packages the
            // subclass filter hides; an identity that is absent throws from First.
            var beltaroPackages = await GetBeltaroPackagesFromCacheAsync(cancellationToken).ConfigureAwait(false);
            return beltaroPackages.First(p => p.Identity.Equals(packageIdentity)).Title;
        }

        /// <summary>
        /// Refreshes/updates the package search information.
        /// </summary>
        public void StartRefresh(CancellationToken cancellationToken)
        {
            // Make sure there's only one refresh task running
            if (Interlocked.Exchange(ref retrievingPackages, 1) == 0)
            {
                // The task is not awaited, so callers learn the outcome only through
                // RefreshComplete.
                Task.Run(async () =>
                {
                    Exception refreshException = null;

                    try
                    {
                        RefreshStarting?.Invoke(null, EventArgs.Empty);

                        // The shared snapshot is replaced only on success; after a failure the
                        // previous one stays in place.
                        beltaroPackagesCache = await GetBeltaroPackagesAsync(cancellationToken);
                    }
                    catch (FatalProtocolException e)
                    {
                        // Protocol failures are rewrapped so that listeners get a
                        // PackageDownloadException with the original as its inner exception.
                        refreshException = new PackageDownloadException("Failed downloading package metadata.", e);
                    }
                    catch (Exception e)
                    {
                        refreshException = e;
                    }
                    finally
                    {
                        if (refreshException != null)
                        {
                            loggerCallback?.Invoke(refreshException.ToString(), TraceLevel.Error);
                        }

                        // The flag is cleared before RefreshComplete fires, so a handler can start
                        // another refresh at once; with the order swapped, such a call would still
                        // see the flag set and start nothing.
                        Interlocked.Exchange(ref retrievingPackages, 0);
                        RefreshComplete?.Invoke(refreshException);
                    }
                });
            }
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Subclasses pick which packages from the full snapshot are visible; it is called on every
        /// read and its result is not cached.
        /// </summary>
        protected abstract IEnumerable<IPackageSearchMetadata> GetAllowedPackages(
            IEnumerable<IPackageSearchMetadata> beltaroPackages);

        protected async Task<IEnumerable<IPackageSearchMetadata>> GetLatestAllowedPackagesAsync(CancellationToken cancellationToken)
        {
            var allowedPackages = await GetAllowedPackagesAsync(cancellationToken);
            // Grouping on the lower-cased id merges ids that differ only in case, e.g. Foo 1.0.0
            // and foo 2.1.0 form one group whose 2.1.0 entry is returned.
            var packageGroups = allowedPackages.GroupBy(allowedPackage => allowedPackage.Identity.Id.ToLower());
            var versions = packageGroups.Select(packageGroup => new
            {
                packageGroup,
                maxVersion = packageGroup.Max(pg => pg.Identity.Version)
            });
            return versions.Select(v => v.packageGroup.First(pg => pg.Identity.Version == v.maxVersion));
        }

        protected async Task<IEnumerable<IPackageSearchMetadata>> GetAllowedPackagesAsync(CancellationToken cancellationToken)
        {
            var beltaroPackages = await GetBeltaroPackagesFromCacheAsync(cancellationToken);
            return GetAllowedPackages(beltaroPackages);
        }

        private async Task<IEnumerable<IPackageSearchMetadata>> GetBeltaroPackagesFromCacheAsync(CancellationToken cancellationToken)
        {
            var cachedPackages = beltaroPackagesCache;

            // Loops until the shared snapshot matches this feed's URI (ignoring case) and
            // prerelease flag; another instance with different settings can overwrite the static
            // cache, and then this feed refreshes again.
            while (cachedPackages == null || !cachedPackages.PackagesUri.Equals(beltaroNuGetUri, StringComparison.OrdinalIgnoreCase)
                || cachedPackages.AllowPrereleasePackages != allowPrereleasePackages)
            {
                // Wait for the refresh to finish
                await StartRefreshAndWaitToFinishAsync(cancellationToken);

                // If a refresh finished without storing a snapshot, an empty one keyed to this
                // feed ends the loop; it stays local and is not written to the cache.
                cachedPackages = beltaroPackagesCache ?? new PackagesSnapshot(new HashSet<IPackageSearchMetadata>(), beltaroNuGetUri,
                    allowPrereleasePackages);
            }

            return cachedPackages.Packages;
        }

        private async Task StartRefreshAndWaitToFinishAsync(CancellationToken cancellationToken)
        {
            // The completion handler releases this auto-reset handle; WaitOne runs on a pool
            // thread so the async caller is not blocked.
            var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

            Exception refreshException = null;

            OnRefreshComplete onRefreshComplete = exception =>
            {
                waitHandle.Set();
                refreshException = exception;
            };

            try
            {
                // Subscribing before StartRefresh ensures that the completion of a quick refresh
                // is not missed; if a refresh is already running, StartRefresh does nothing and
                // this waits for that one instead.
                RefreshComplete += onRefreshComplete;

                StartRefresh(cancellationToken);

                await Task.Run(() => waitHandle.WaitOne());

                if (refreshException != null)
                {
                    // Rethrowing here hands the background failure to the reader that triggered
                    // the wait.
                    throw refreshException;
                }
            }
            finally
            {
                // Unsubscribing in finally stops the static event from holding this handler and
                // its wait handle after the wait ends.
                RefreshComplete -= onRefreshComplete;
            }
        }

        private async Task<PackagesSnapshot> GetBeltaroPackagesAsync(CancellationToken cancellationToken)
        {
            var beltaroPackages = new ConcurrentBag<IPackageSearchMetadata>();
            var logger = Logger.Create(loggerCallback);

            var nuGetRepositories = new NuGetRepositories(beltaroNuGetUri, isOfflinePackageSource);
            // Both resources come from a repository built for the configured URI; the search
            // resource lists packages, and the metadata resource then expands each one into all of
            // its versions.
            var beltaroSearchResource = await nuGetRepositories.BeltaroRepository
                .GetResourceAsync<PackageSearchResource>(cancellationToken);
            // The search that follows uses a null term, skip 0 and take 10000, then keeps entries
            // that have a space-separated tag beginning with Beltaro6_, e.g.
            // Beltaro6_Plugin_6.2.0.
            var beltaroMetadataResource = await nuGetRepositories.BeltaroRepository
                .GetResourceAsync<PackageMetadataResource>(cancellationToken);

            // Filter by Beltaro tag
            var filteredBeltaroPackages = (await beltaroSearchResource.SearchAsync(null,
                new SearchFilter(allowPrereleasePackages), 0, 10000, logger, cancellationToken))
                .Where(p => p.Tags.Split(" ", StringSplitOptions.RemoveEmptyEntries)
                    .Any(t => t.StartsWith("Beltaro6_")));

            // Using SemaphoreSlim to limit concurrent threads
            var maxThreadSemaphore = new SemaphoreSlim(2, 2);

            // Include all versions of the Beltaro packages
            await Task.WhenAll(filteredBeltaroPackages.Select(async (filteredPackage) =>
            {
                // At most two metadata requests run at once; the slot is released in finally even
                // when a request throws or is cancelled.
                await maxThreadSemaphore.WaitAsync();
                try
                {
                    // The check comes after the slot is taken, so queued packages stop quickly
                    // once cancellation is requested.
                    cancellationToken.ThrowIfCancellationRequested();

                    using (var sourceCacheContext = new SourceCacheContext())
                    {
                        // Fetches every version of the id with unlisted ones excluded (third
                        // argument false), following the prerelease setting.
                        var packageVersions = await beltaroMetadataResource.GetMetadataAsync(
                            filteredPackage.Identity.Id, allowPrereleasePackages, false, sourceCacheContext,
                            logger, cancellationToken);

                        foreach (var packageVersion in packageVersions)
                        {
                            // A ConcurrentBag is used because these adds come from several
                            // continuations at the same time.
                            beltaroPackages.Add(packageVersion);
                        }
                    }
                }
                finally
                {
                    maxThreadSemaphore.Release();
                }
            }));

            // The snapshot copies the bag into a list and records the URI and prerelease flag it
            // was built for.
            return new PackagesSnapshot(beltaroPackages, beltaroNuGetUri, allowPrereleasePackages);
        }

        #endregion
    }
}
