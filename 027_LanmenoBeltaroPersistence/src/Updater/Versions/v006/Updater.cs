/*
 * A two-part migration. It first rebuilds the Package table without its Name column. It then asks
 * the plugin feed for its latest packages and rewrites each stored package version to the feed's
 * version. A package the feed lacks aborts the step with an exception; when run through
 * FileUpdater, that exception rolls back the whole transaction.
 */
namespace Lanmeno.Beltaro.Persistence.Updater.Versions.v006
{
    using Database;
    using Installation;
    using Newtonsoft.Json;
    using NuGet.Protocol.Core.Types;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Lanmeno.Beltaro.Packages.Api.Server;

    public class Updater : IAsyncVersionUpdater
    {
        public async Task Update(IBeltaroFile beltaroFile, IApplicationContext context, IProgress<string> progress)
        {
            var db = ((SqlBeltaroFile)beltaroFile).Database;

            DropNameColumnFromPackageTable(db, progress);
            await UpgradePackagesToLatestVersionAsync(db, context, progress);
        }

        static void DropNameColumnFromPackageTable(IDatabase database, IProgress<string> progress)
        {
            progress?.Report("Removing Name column from Package table.");

            // The column is removed by rebuilding the table: rename it aside, recreate it with
            // only Id and Version, copy the rows across, then drop the old copy.
            database.Execute(@"ALTER TABLE Package RENAME TO Temp_Package");
            database.Execute(@"CREATE TABLE Package (Id VARCHAR(255) PRIMARY KEY NOT NULL, Version VARCHAR(20) NOT NULL)");
            database.Execute(@"INSERT INTO Package (Id, Version) SELECT Id, Version FROM Temp_Package");
            database.Execute(@"DROP TABLE Temp_Package");
        }

        static async Task UpgradePackagesToLatestVersionAsync(IDatabase database, IApplicationContext context, IProgress<string> progress)
        {
            progress?.Report("Retrieving latest plugins from server.");

            // The plugin feed is where this version looks up the latest plugin packages.
            var pluginFeed = new PluginFeed
            (
                context.Settings.BeltaroNuGetUri,
                context.Settings.IsOfflinePackageSource,
                true,
                context.Info.PluginVersion,
                context.Info.StandardPluginVersion,
                context.Info.AsyncPluginVersion
            );

            var packages = await pluginFeed.GetLatestPackagesAsync(string.Empty, CancellationToken.None);

            // ToList reads every row before the loop starts issuing UPDATEs against the same
            // table.
            var currentPackages = database.Query<Package>(@"SELECT Id, Version FROM Package").ToList();
            foreach (var package in currentPackages)
            {
                // Ids match ignoring case, so a stored 'foo' picks up a feed package 'Foo'; when
                // several match, the first one wins.
                var latestPackage = packages.FirstOrDefault(sp => sp.Identity.Id.Equals(package.Id, StringComparison.InvariantCultureIgnoreCase));
                var latestVersion = latestPackage?.Identity?.Version?.ToString();

                // A package missing from the feed, or one without a version, stops the step. Rows
                // already updated earlier in this loop are not reverted by this method.
                if (latestVersion == null)
                {
                    throw new Exception("Cannot locate a current version for plugin " + package.Id + "." + package.Version + ".");
                }

                progress?.Report("Updating plugin version of " + package.Id + ".");
                database.Execute(@"UPDATE Package SET Version = @Version WHERE Id = @Id", new { Version = latestVersion, Id = package.Id });
            }

        }

        /// <summary>
        /// Local row type for the query, holding only the two columns the rebuilt table keeps.
        /// </summary>
        [Serializable]
        class Package
        {
            public string Id { get; set; }
            public string Version { get; set; }
        }
    }
}
