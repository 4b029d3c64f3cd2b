/*
 * Keeps cached summaries of the installed application and its plugins, and runs application
 * installs and plugin install, update and remove requests. Each check or plugin change runs in a
 * separate application domain. Arguments and the logging configuration go in through named domain
 * data slots, and the result or error message comes back the same way. A 24-hour timer and Start
 * refresh both summaries. The shared isBusy flag makes a refresh or plugin update that arrives
 * while another runs return without doing anything. Plugin state can also be written out as an XML
 * manifest in a temporary file.
 */
using Newtonsoft.Json;
using NuGet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.API;
using Lanmeno.Beltaro.Server.API.Manager;
using Lanmeno.Beltaro.Common.SDK;
using Lanmeno.Beltaro.Common.SDK.Interfaces;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.Beltaro.Common.SDK.Helpers;

namespace Lanmeno.Beltaro.Server.API.Manager
{
    public class UpdateManager : IDisposable
    {
        /// <summary>
        /// Every running process with this name is killed before an application install or a plugin
        /// change starts.
        /// </summary>
        private const string designerProcessName = "IxnoTo";

        /// <summary>
        /// Data slot names shared between this domain and the child domain. The plugin slot carries
        /// a PluginUpdateSummary after a check, but an error message string after a plugin update.
        /// </summary>
        private const string dataKey = "Data";
        private const string pluginDataKey = "PluginData";
        private const string pluginResponseKey = "PluginResponse";
        private const string configurationKey = "Configuration";

        public enum PluginAction
        {
            Install,
            Update,
            Remove
        }

        private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Installers are copied here and logs are written here, so both live under the user's
        /// temporary folder.
        /// </summary>
        private static readonly string InstallBasePath = Path.Combine(Path.GetTempPath(), "BeltaroInstall");
        public static readonly string InstallLogPath;

        static UpdateManager()
        {
            InstallLogPath = Path.Combine(InstallBasePath, "Log");
            // The log directory exists as soon as the type is first used. CreateDirectory does
            // nothing if it is already there.
            Directory.CreateDirectory(InstallLogPath);
        }

        private ApplicationUpdateSummary applicationUpdateSummary;
        private PluginUpdateSummary pluginUpdateSummary;
        private System.Timers.Timer worker;
        /// <summary>
        /// Shared by both refreshes and the plugin update. It is only set under busyLock, and each
        /// owner clears it in its finally block.
        /// </summary>
        private volatile bool isBusy;
        private readonly object busyLock = new object();

        public UpdateManager()
        {
            // System.Timers.Timer repeats by default, so both summaries are rebuilt every 24 hours
            // once Start has run. The application refresh runs before the plugin refresh.
            worker = new System.Timers.Timer(TimeSpan.FromHours(24).TotalMilliseconds);
            worker.Elapsed += (sender, args) =>
            {
                PopulateApplicationUpdateSummary();
                PopulatePluginUpdateSummary();
            };
            // Until the first check finishes, both summaries report NotInitialized instead of
            // being null.
            applicationUpdateSummary = ApplicationUpdateSummary.CreateNotInitialized();
            pluginUpdateSummary = PluginUpdateSummary.CreateNotInitialized();
        }

        public void Dispose()
        {
            if (worker != null)
            {
                worker.Stop();
                worker.Dispose();
                // Nulling the timer makes a second Dispose do nothing.
                worker = null;
            }
        }

        public void Start()
        {
            // Enabled is only true after Start, so a second call fails instead of starting more
            // refreshes.
            if (worker.Enabled)
                throw new Exception("UpdateManager is already started.");
            // The first check runs in the background so Start returns at once. ContinueWith starts
            // the plugin check after the application check whether or not it succeeded, so the two
            // never compete for isBusy.
            Task.Factory.StartNew(() => PopulateApplicationUpdateSummary())
                .ContinueWith(task => PopulatePluginUpdateSummary()).ConfigureAwait(false);
            worker.Start();
        }

        public ApplicationUpdateSummary GetApplicationUpdateInfo()
        {
            return applicationUpdateSummary;
        }

        public bool ApplicationUpdateAvailable()
        {
            // A successful check with nothing newer stores a null UpdateInfo, so null means no
            // update.
            return applicationUpdateSummary.UpdateInfo != null;
        }

        public PluginUpdateSummary GetPluginUpdateInfo()
        {
            // Only after a successful check is the cached summary refreshed with the packages now
            // in the local install path, so local state stays current without a server round trip.
            var packageManager = new PackageManager(
                new Packages.API.PackageSettings()
                {
                    PackageInstallPath = LocalResources.PackageInstallPath
                }, SetupLoggerCallback());

            if (pluginUpdateSummary.Status == UpdateSummaryStatus.Success)
                pluginUpdateSummary.UpdateLocalPackages(packageManager.GetLocalPackages());

            return pluginUpdateSummary;
        }

        public void StartApplicationUpdate()
        {
            // Both a successful check and a pending update are needed, because the install file
            // path comes from UpdateInfo.
            if (applicationUpdateSummary.Status != UpdateSummaryStatus.Success || applicationUpdateSummary.UpdateInfo == null)
                throw new Exception("No update information found.");

            CloseDesigners();
            // One log folder per minute, named year_month_day_hour_minute. Two installs started in
            // the same minute share a folder.
            string logPath = Path.Combine(InstallLogPath, DateTime.Now.ToString("yyyy_MM_dd_HH_mm"));
            Directory.CreateDirectory(logPath);
            string installFilePath = Path.Combine(InstallBasePath, Path.GetFileName(applicationUpdateSummary.UpdateInfo.InstallFile));
            // The installer is copied into the temporary install folder, overwriting any earlier
            // copy, and that copy is launched.
            File.Copy(applicationUpdateSummary.UpdateInfo.InstallFile, installFilePath, true);

            Common.SDK.Manager.UpdateManager.LaunchInstall(installFilePath, logPath, true);
        }

        public async Task StartPluginUpdateAsync(IDictionary<string, PluginAction> pluginData)
        {
            // Plugin actions need a successful prior check.
            if (pluginUpdateSummary.Status != UpdateSummaryStatus.Success)
                throw new Exception("No update information found.");
            lock (busyLock)
            {
                // If a refresh or another update is running, the request is dropped and the
                // returned task completes without error.
                if (isBusy)
                    return;
                isBusy = true;
            }

            await Task.Factory.StartNew(() =>
            {
                Common.SDK.Manager.PackageAppDomainManager appDomainManager = null;
                try
                {
                    // The flag is tested and set together under a lock before the task starts.
                    CloseDesigners();
                    appDomainManager = new Common.SDK.Manager.PackageAppDomainManager();
                    // The requested actions and the logging configuration are handed to the child
                    // domain before UpdatePluginPackages runs there.
                    appDomainManager.AppDomain.SetData(pluginResponseKey, pluginData);
                    appDomainManager.AppDomain.SetData(configurationKey, LogManager.Instance.XmlConfiguration);
                    appDomainManager.AppDomain.DoCallBack(UpdatePluginPackages);
                    // The callback writes this slot only on failure, so null or empty means every
                    // action succeeded.
                    string error = (string)appDomainManager.AppDomain.GetData(pluginDataKey);
                    // Passing true makes the refresh ignore isBusy, which this update still holds.
                    // The summary is rebuilt even when an action failed, so it reflects any
                    // actions that did apply.
                    PopulatePluginUpdateSummary(true);

                    if (!string.IsNullOrEmpty(error))
                        throw new Exception(error);
                }
                catch (Exception e)
                {
                    logger.Log(e);
                    throw e;
                }
                finally
                {
                    // Cleared whether the update succeeded or failed, so later refreshes and
                    // updates can run again.
                    isBusy = false;
                    if (appDomainManager != null)
                        appDomainManager.Dispose();
                }
            }).ConfigureAwait(false);
        }

        public string GetVersionManifestFile()
        {
            // Both summaries must be successful. The plugin call also refreshes local versions
            // before the filter below.
            var installedInfo = GetApplicationUpdateInfo();

            if (installedInfo.Status != UpdateSummaryStatus.Success)
                throw new Exception("Cannot retrieve application information.");

            var localPackageInfo = GetPluginUpdateInfo();
            if (localPackageInfo.Status != UpdateSummaryStatus.Success)
                throw new Exception("Cannot retrieve plugin information.");

            var versionFile = new VersionFile();
            versionFile.Version = installedInfo.InstalledVersion;
            // Only installed plugins are listed, each with its local version.
            versionFile.Plugins = localPackageInfo.Plugins.Where(plugin => plugin.Installed).Select(plugin => new Plugin()
            {
                Id = plugin.Id,
                Version = plugin.LocalVersion
            }).ToArray();

            // A new random file in the temporary folder is written each time, and its path is
            // returned. The caller owns the file and must delete it.
            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            var ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(tempPath, settings))
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(VersionFile));
                serializer.Serialize(writer, versionFile, ns);
            }

            return tempPath;
        }

        private void PopulateApplicationUpdateSummary()
        {
            lock (busyLock)
            {
                // While busy, the refresh is skipped and the previous summary is kept.
                if (isBusy)
                    return;
                isBusy = true;
            }

            Common.SDK.Manager.PackageAppDomainManager appDomainManager = null;
            try
            {
                appDomainManager = new Common.SDK.Manager.PackageAppDomainManager();
                appDomainManager.AppDomain.SetData(configurationKey, LogManager.Instance.XmlConfiguration);
                appDomainManager.AppDomain.DoCallBack(RetrieveUpdateInfo);
                // The child domain always stores a summary in the data slot. Failures while
                // creating or calling the domain become an Error summary below.
                applicationUpdateSummary = (ApplicationUpdateSummary)appDomainManager.AppDomain.GetData(dataKey);
            }
            catch (Exception e)
            {
                logger.Log(e);
                applicationUpdateSummary = ApplicationUpdateSummary.CreateError(e.Message);
            }
            finally
            {
                isBusy = false;
                if (appDomainManager != null)
                    appDomainManager.Dispose();
            }
        }

        private void PopulatePluginUpdateSummary(bool forceCheck = false)
        {
            lock (busyLock)
            {
                // With forceCheck the caller already holds isBusy. The gate is bypassed, and the
                // flag is neither set nor cleared here, so the caller keeps ownership.
                if (isBusy && !forceCheck)
                    return;
                if (!forceCheck)
                    isBusy = true;
            }

            Common.SDK.Manager.PackageAppDomainManager appDomainManager = null;
            try
            {
                appDomainManager = new Common.SDK.Manager.PackageAppDomainManager();
                appDomainManager.AppDomain.SetData(configurationKey, LogManager.Instance.XmlConfiguration);
                appDomainManager.AppDomain.DoCallBack(RetrievePluginUpdateInfo);
                pluginUpdateSummary = (PluginUpdateSummary)appDomainManager.AppDomain.GetData(pluginDataKey);
            }
            catch (Exception e)
            {
                logger.Log(e);
                pluginUpdateSummary = PluginUpdateSummary.CreateError(e.Message);
            }
            finally
            {
                if (!forceCheck)
                    isBusy = false;
                if (appDomainManager != null)
                    appDomainManager.Dispose();
            }
        }

        private static void CloseDesigners()
        {
            foreach (var process in Process.GetProcessesByName(designerProcessName))
            {
                try
                {
                    // Errors while killing are ignored, because the process may already have
                    // exited between enumeration and Kill.
                    process.Kill();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// Runs inside the child domain through DoCallBack. Logging there is set up from the
        /// configuration string placed in the slot by the caller.
        /// </summary>
        private static void RetrieveUpdateInfo()
        {
            LogManager.Instance.Initialize((string)AppDomain.CurrentDomain.GetData(configurationKey));
            ApplicationUpdateSummary updateSummary = null;

            try
            {
                var setupLogger = SetupLoggerCallback();

                updateSummary = ApplicationUpdateSummary.CreateSuccess(
                    Common.SDK.Manager.UpdateManager.CheckForUpdatesAsync(Common.SDK.Manager.ComponentManager.Initialize("", setupLogger)).Result);
            }
            catch (Exception e)
            {
                logger.Log(e);
                updateSummary = ApplicationUpdateSummary.CreateError(e.Message);
            }

            // Always stored, success or error. ApplicationUpdateSummary is serializable, so
            // GetData in the parent receives a copy.
            AppDomain.CurrentDomain.SetData(dataKey, updateSummary);
        }

        private static void RetrievePluginUpdateInfo()
        {
            LogManager.Instance.Initialize((string)AppDomain.CurrentDomain.GetData(configurationKey));
            PluginUpdateSummary updateSummary = null;

            try
            {
                var setupLogger = SetupLoggerCallback();
                var packageManager = Common.SDK.Manager.ComponentManager.Initialize("", setupLogger);

                // ToList enumerates both package lists inside the child domain before the summary
                // is built and sent back.
                var localPacakges = packageManager.GetLocalPackages().ToList();
                var serverPacakges = packageManager.GetServerPackages().ToList();

                updateSummary = PluginUpdateSummary.CreateSuccess(localPacakges, serverPacakges);
            }
            catch (Exception e)
            {
                logger.Log(e);
                updateSummary = PluginUpdateSummary.CreateError(e.Message);
            }

            AppDomain.CurrentDomain.SetData(pluginDataKey, updateSummary);
        }

        private static void UpdatePluginPackages()
        {
            LogManager.Instance.Initialize((string)AppDomain.CurrentDomain.GetData(configurationKey));
            // The action map placed by StartPluginUpdateAsync, keyed by package id.
            var pluginCommands = (IDictionary<string, PluginAction>)AppDomain.CurrentDomain.GetData(pluginResponseKey);

            try
            {
                var setupLogger = SetupLoggerCallback();
                var packageManager = Common.SDK.Manager.ComponentManager.Initialize("", setupLogger);
                var serverPackages = packageManager.GetServerPackages().ToList();

                foreach (var pluginCommand in pluginCommands)
                {
                    // Each action is matched by id against the server package list.
                    var package = serverPackages.Find(item => item.Id == pluginCommand.Key);

                    // Actions run in the map's enumeration order. An exception stops the remaining
                    // actions, and any actions already applied stay in place.
                    switch (pluginCommand.Value)
                    {
                        case PluginAction.Install:
                            packageManager.Install(package);
                            break;

                        case PluginAction.Update:
                            packageManager.Update(package);
                            break;

                        case PluginAction.Remove:
                            packageManager.Remove(package);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Log(e);
                // Only failures write this slot. A run with no error leaves it unset, and the
                // parent reads that as success.
                AppDomain.CurrentDomain.SetData(pluginDataKey, e.Message);
            }
        }

        private static Action<string, TraceLevel> SetupLoggerCallback()
        {
            return new Action<string, TraceLevel>((s, tl) =>
            {
                // Only Error-level messages are forwarded to the class logger. Every other trace
                // level is dropped.
                if (tl == TraceLevel.Error)
                    logger.Log(LogLevel.Error, s);
            });
        }
    }

    /// <summary>
    /// Marked serializable so it can be passed back by value from the child domain through
    /// AppDomain data.
    /// </summary>
    [Serializable]
    public class ApplicationUpdateSummary
    {
        /// <summary>
        /// A private constructor means summaries come only from the factories below.
        /// </summary>
        private ApplicationUpdateSummary() { }

        public string InstalledVersion { get; private set; }
        public string InstalledReleaseNotesUrl { get; private set; }
        public IApplicationUpdateInfo UpdateInfo { get; private set; }
        public string UpdateReleaseNotesUrl { get; private set; }
        public string UpdatePluginNotes { get; private set; }
        public UpdateSummaryStatus Status { get; private set; }
        public string Error { get; private set; }

        internal static ApplicationUpdateSummary CreateNotInitialized()
        {
            // Strings are empty instead of null, so callers can read them before the first check
            // completes.
            return new ApplicationUpdateSummary()
            {
                InstalledVersion = string.Empty,
                InstalledReleaseNotesUrl = string.Empty,
                UpdateInfo = null,
                UpdateReleaseNotesUrl = string.Empty,
                UpdatePluginNotes = string.Empty,
                Status = UpdateSummaryStatus.NotInitialized,
                Error = string.Empty
            };
        }

        internal static ApplicationUpdateSummary CreateError(string error)
        {
            return new ApplicationUpdateSummary()
            {
                InstalledVersion = string.Empty,
                InstalledReleaseNotesUrl = string.Empty,
                UpdateInfo = null,
                UpdateReleaseNotesUrl = string.Empty,
                UpdatePluginNotes = string.Empty,
                Status = UpdateSummaryStatus.Error,
                Error = error
            };
        }

        internal static ApplicationUpdateSummary CreateSuccess(IApplicationUpdateInfo updateInfo)
        {
            // The installed version is taken from the assembly containing this code.
            string installedVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            return new ApplicationUpdateSummary()
            {
                InstalledVersion = installedVersion,
                InstalledReleaseNotesUrl = string.Format(WebResources.ReleaseNotesURLFormat, WebResources.BuiltInDirectoryName, installedVersion.Replace('.', '_')),
                UpdateInfo = updateInfo,
                UpdateReleaseNotesUrl = updateInfo != null ? string.Format(WebResources.ReleaseNotesURLFormat, WebResources.BuiltInDirectoryName, updateInfo.Version.ToString().Replace('.', '_')) : string.Empty,
                UpdatePluginNotes = UpdateNotesHelpers.GetApplicationUpdateNotes(updateInfo),
                Status = UpdateSummaryStatus.Success,
                Error = string.Empty
            };
        }
    }

    /// <summary>
    /// Serialized by GetVersionManifestFile into the root installation element, with the version as
    /// an attribute.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("installation")]
    public class VersionFile
    {
        [System.Xml.Serialization.XmlAttribute("version")]
        public string Version { get; set; }

        [System.Xml.Serialization.XmlArray("plugins")]
        [System.Xml.Serialization.XmlArrayItem("plugin")]
        public Plugin[] Plugins { get; set; }
    }

    public class Plugin
    {
        /// <summary>
        /// The plugin id is written to the name attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Id { get; set; }

        [System.Xml.Serialization.XmlAttribute("version")]
        public string Version { get; set; }
    }

}
