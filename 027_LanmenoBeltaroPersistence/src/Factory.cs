using System;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence.Database;
using Lanmeno.Beltaro.Persistence.Updater;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Creates the IBeltaroFile objects which interface with specific file formats
    /// </summary>
    public static class Factory
    {
        static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Opens new or existing file.
        /// </summary>
        public static IBeltaroFile Open(string filePath)
        {
            // isOpened is false when the underlying database is blank, meaning the file is new.
            var (isOpened, beltaroFile) = OpenFile(filePath);
            // If it is a new file, set its version
            if (!isOpened)
            {
                // Only new files are stamped with the application version; existing files keep
                // their stored version so FileUpdater can find out whether they need an upgrade.
                SetFileVersion(beltaroFile);
            }

            return beltaroFile;
        }

        public static async Task UpgradeAsync(IBeltaroFile beltaroFile, IApplicationContext context, IProgress<string> progress = null)
        {
            if (FileUpdater.ShouldUpdate(beltaroFile))
            {
                logger.Log(LogLevel.Trace, "Solution must be updated.");
                await FileUpdater.UpdateAsync(beltaroFile, context, progress);
            }
        }

        /// <summary>
        /// Opens an new or existing file with automated structure upgrade.
        /// </summary>
        public static async Task<IBeltaroFile> OpenAndUpgradeAsync(string filePath, IApplicationContext context, IProgress<string> progress = null)
        {
            var beltaroFile = Open(filePath);
            // The upgrade runs only after the version is set, so a new file is already current and
            // no update steps are run on it.
            await Factory.UpgradeAsync(beltaroFile, context, progress);
            return beltaroFile;
        }
        /// <summary>
        /// Creation of IBeltaroFile object, which just opens the file, but doesn't upgrade it to newest version
        /// </summary>
        private static (bool opened, IBeltaroFile file) OpenFile(string filePath)
        {
            logger.Log(LogLevel.Trace, "Open filePath {0}.", filePath);
            // The database is created before the file, and its blank state is read only after
            // SqlBeltaroFile has been built around it.
            var db = new ZippedSQLiteDatabase(filePath);
            var beltaroFile = new SqlBeltaroFile(filePath, db);
            return (!db.IsDatabaseBlank, beltaroFile);
        }
        private static void SetFileVersion(IBeltaroFile beltaroFile)
        {
            logger.Log(LogLevel.Trace, "Set solution version to {0}.", VersionManager.Instance.ApplicationVersion);
            beltaroFile.SetVersion(VersionManager.Instance.ApplicationVersion);
        }

    }
}
