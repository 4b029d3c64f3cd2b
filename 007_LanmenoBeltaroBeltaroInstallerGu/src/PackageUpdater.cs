/*
 * Updates plugins on a background task against a temporary copy of the install folder, which this
 * class only reads. UpdateAsync builds the instance, makes a backup copy and an upgrade copy,
 * applies each available update to the upgrade copy, and returns the instance so the caller can
 * read the three paths. Progress is reported as numbered steps out of a precomputed total.
 * Cancellation is checked between stages and surfaces as OperationCanceledException. Dispose
 * deletes both temporary folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualBasic.FileIO;
using Lanmeno.Beltaro.Packages.API;
using Lanmeno.Beltaro.Packages.API.Interfaces;

namespace Lanmeno.Beltaro.BeltaroInstallerGui
{
    public class PackageUpdater : IDisposable
    {
        private CancellationToken cancellationToken;
        private IProgress<PackageProgress> progress;
        private int currentProgressStep;
        private int totalNumberOfProgressSteps;

        private PackageUpdater(int totalNumberOfProgressSteps, CancellationToken cancellationToken, IProgress<PackageProgress> progress)
        {
            this.totalNumberOfProgressSteps = totalNumberOfProgressSteps;
            this.cancellationToken = cancellationToken;
            this.progress = progress;
            // Starting at 1 makes the first report count as step 1 of the total.
            this.currentProgressStep = 1;
        }

        internal string InstallPath { get; private set; }
        internal string BackupPath { get; private set; }
        internal string UpgradePath { get; private set; }

        /// <summary>
        /// If copying never set the paths, they are null and Directory.Exists returns false, so
        /// nothing is deleted. Any failure during deletion is swallowed.
        /// </summary>
        public void Dispose()
        {
            //Ignore errors cleaning up backups
            try
            {
                if (Directory.Exists(this.BackupPath))
                {
                    Directory.Delete(this.BackupPath, true);
                }
                if (Directory.Exists(this.UpgradePath))
                {
                    Directory.Delete(this.UpgradePath, true);
                }
            }
            catch { }
        }

        public static async Task<PackageUpdater> UpdateAsync(string packageInstallPath, IComponentUpdateSummary componentUpdateSummary, CancellationToken cancellationToken, IProgress<PackageProgress> progress)
        {
            // Returns null instead of an instance when there is nothing to update, so callers must
            // check for null before reading paths or disposing.
            if (componentUpdateSummary == null || !componentUpdateSummary.AvailableUpdates.Any())
            {
                return null;
            }

            if (!Directory.Exists(packageInstallPath))
            {
                throw new DirectoryNotFoundException(string.Format("Directory [{0}] does not exist.", packageInstallPath));
            }

            // The copy stage reports 2 steps, UpgradePackages reports 2 framing steps, and each
            // update reports 2 more. For 3 updates that gives 3*2+4 = 10 steps, so the final
            // report reaches 100%.
            var totalNumberOfProgressSteps = (componentUpdateSummary.AvailableUpdates.Length * 2) + 4;
            // The copying and updating run on the thread pool, and any exception, including a
            // cancellation, is rethrown when the task is awaited.
            return await Task.Run(() =>
            {
                var packageUpdater = new PackageUpdater(totalNumberOfProgressSteps, cancellationToken, progress);
                packageUpdater.CopyExistingPackages(packageInstallPath);
                packageUpdater.UpgradePackages(componentUpdateSummary);
                return packageUpdater;
            });
        }

        private void CopyExistingPackages(string packageInstallPath)
        {
            ReportProgress("Copying existing plugins");
            this.InstallPath = packageInstallPath;
            // The temp folder name comes from the current tick count, so successive runs get
            // different folders.
            this.BackupPath = Path.Combine(Path.GetTempPath(), "Backup_" + DateTime.Now.Ticks);
            // Overwrite lets the copy merge into the target folder if it already exists.
            FileSystem.CopyDirectory(packageInstallPath, this.BackupPath, overwrite: true);
            // A cancellation requested during the backup stops the work before the second copy
            // starts.
            this.cancellationToken.ThrowIfCancellationRequested();
            this.UpgradePath = Path.Combine(Path.GetTempPath(), "Upgrade_" + DateTime.Now.Ticks);
            FileSystem.CopyDirectory(packageInstallPath, this.UpgradePath, overwrite: true);
            this.cancellationToken.ThrowIfCancellationRequested();
            ReportProgress("Existing plugins copied");
        }

        private void UpgradePackages(IComponentUpdateSummary componentUpdateSummary)
        {
            ReportProgress("Updating plugins");
            // The package manager is pointed at the upgrade copy, so every update is applied there
            // and not to the install path.
            var packageManager = new PackageManager(new PackageSettings { PackageInstallPath = this.UpgradePath });
            cancellationToken.ThrowIfCancellationRequested();
            // Updates run one at a time in array order, with a cancellation check after each one.
            foreach (var updateInfo in componentUpdateSummary.AvailableUpdates)
            {
                ReportProgress(string.Format("Updating {0}", updateInfo.Title));
                packageManager.Update(updateInfo.Id, updateInfo.Version);
                ReportProgress(string.Format("{0} updated", updateInfo.Title));
                cancellationToken.ThrowIfCancellationRequested();
            }
            ReportProgress("Plugins updated");
        }

        private void ReportProgress(string message)
        {
            if (this.progress != null)
            {
                // The post-increment uses the current step and then advances it, so step 3 of 10
                // gives 3/10*100 = 30. When no progress sink is set, the counter does not advance.
                var overallPercentage = (int)Math.Round((double)(this.currentProgressStep++) / this.totalNumberOfProgressSteps * 100);
                this.progress.Report(new PackageProgress { OverallPercentage = overallPercentage, Message = message });
            }
        }
    }

    public class PackageProgress
    {
        public int OverallPercentage { get; set; }
        public string Message { get; set; }
    }
}
