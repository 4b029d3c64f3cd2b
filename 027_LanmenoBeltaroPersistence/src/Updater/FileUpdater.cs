namespace Lanmeno.Beltaro.Persistence.Updater
{
    using System;
    using System.Threading.Tasks;
    using Database;
    using Installation;

    /// <summary>
    /// Extentions to <see cref="IBeltaroFile"/> to manage updates between Beltaro versions.
    /// </summary>
    public static class FileUpdater
    {
        /// <summary>
        /// Returns whether or not the <see cref="IBeltaroFile"/> is up to date with the latest Beltaro version.
        /// </summary>
        public static bool IsCurrentVersion(this IBeltaroFile beltaroFile)
        {
            // Equal only when the stored version matches exactly; an older or a newer file both
            // count as not current.
            var currentVersion = VersionManager.Instance.ApplicationVersion;
            var databaseVersion = beltaroFile.GetVersion();
            return databaseVersion == currentVersion;
        }

        /// <summary>
        /// Returns whether or not the <see cref="IBeltaroFile"/> should be updated to the latest Beltaro version.
        /// </summary>
        public static bool ShouldUpdate(this IBeltaroFile beltaroFile)
        {
            var currentVersion = VersionManager.Instance.ApplicationVersion;
            var databaseVersion = beltaroFile.GetVersion();
            // A file newer than the application returns false, so it is never downgraded.
            return databaseVersion < currentVersion;
        }

        /// <summary>
        /// Updates the <see cref="IBeltaroFile"/> to the latest Beltaro version.
        /// </summary>
        public static Task UpdateAsync(this IBeltaroFile beltaroFile, IApplicationContext context, IProgress<string> progress)
        {
            return beltaroFile.UpdateAsync(VersionManager.Instance.ApplicationVersion, context, progress);
        }

        /// <summary>
        /// Updates the <see cref="IBeltaroFile"/> to the specified Beltaro version.
        /// </summary>
        public static async Task UpdateAsync(this IBeltaroFile beltaroFile, int targetVersion, IApplicationContext context, IProgress<string> progress)
        {
            // Only SqlBeltaroFile exposes a database; for other implementations the steps run without
            // a transaction.
            var db = (beltaroFile as SqlBeltaroFile)?.Database;

            try
            {
                // While the transaction is open, the zipped database saves no intermediate state,
                // so a failed step leaves the archive unchanged.
                db?.StartTransaction();

                // Each step moves the file up by exactly one version. For example, a file at 4
                // with target 7 runs steps 5, 6 and 7.
                var startVersion = beltaroFile.GetVersion() + 1;
                for (var i = startVersion; i <= targetVersion; i++)
                {
                    await VersionManager.Instance.UpdateAsync(beltaroFile, i, context, progress);
                }
                // The version is recorded even when no step ran, for example when the target is
                // not above the stored version.
                beltaroFile.SetVersion(targetVersion);

                db?.CommitTransaction();
            }
            catch
            {
                db?.RollbackTransaction();
                // Rethrows after rollback so the caller still sees the original failure.
                throw;
            }
        }
    }
}
