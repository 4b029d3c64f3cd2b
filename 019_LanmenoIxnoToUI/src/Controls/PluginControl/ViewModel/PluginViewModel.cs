/*
 * Presents one installed plugin package as a tree node, with commands for help and removal and a
 * flag showing whether a newer version exists. The constructor copies descriptor data into display
 * properties and builds child category nodes. It then queues an asynchronous feed query for later
 * versions and subscribes to the controller's plugin-use event. Dispose must be called to drop
 * that subscription. Removal stays enabled for non-standard plugins until the controller reports
 * the package as added to use, and each removal attempt is recorded to analytics as a success or
 * an error.
 */
using NuGet.Versioning;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.IxnoTo.UI.Helpers;
using System.Windows.Input;
using Lanmeno.Beltaro.Sdk.UI.Commands;
using Lanmeno.Beltaro.Packages.Api.Server;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.Sdk.Logging;

namespace Lanmeno.IxnoTo.UI.Controls.PluginControl.ViewModel
{
    public class PluginViewModel : ComplexViewModel, IDisposable
    {
        private readonly PluginDescriptor pluginDescriptor;
        private readonly UIController controller;
        private bool canRemove;
        private bool canUpdate;
        private string updateVersion;
        private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();

        public PluginViewModel(PluginDescriptor pluginDescriptor, UIController controller) : base()
        {
            this.pluginDescriptor = pluginDescriptor;
            this.controller = controller;
            Text = this.pluginDescriptor.Title;
            Icon = this.pluginDescriptor.GetImageTemplate();
            Tag = this.pluginDescriptor;
            Version = pluginDescriptor.Identity.Version.ToString();

            DisplayHelpCommand = new DelegateCommand(() => WebHelper.DisplayHelp(this.pluginDescriptor.HelpUrl));

            // The node starts out removable. The getter still hides this for standard plugins, and
            // the use-changed event can clear it.
            CanRemove = true;
            RemoveCommand = new DelegateCommand(() =>
            {
                // The check is repeated at run time, so calling Execute directly cannot bypass the
                // CanExecute delegate.
                if (!CanRemove)
                {
                    throw new Exception("Remove not allowed.");
                }
                this.controller.Do(() =>
                {
                    try
                    {
                        this.controller.PluginManager.RemovePackage(this.pluginDescriptor.Identity);
                        DesignerAnalyticsPlugins.PluginRemoveSuccess(DesignerAnalyticsClient.Log, this.pluginDescriptor.Identity.Id,
                            this.pluginDescriptor.Identity.Version);
                    }
                    catch (Exception ex)
                    {
                        DesignerAnalyticsPlugins.PluginRemoveError(DesignerAnalyticsClient.Log,
                            this.pluginDescriptor.Identity.Id, this.pluginDescriptor.Identity.Version, ex);
                        // Rethrows after the error is recorded, so the failure still reaches
                        // whatever runs the wrapped action.
                        throw;
                    }
                });
            }, () => CanRemove);

            PopulateChildren();
            CheckForUpdate();

            // This subscription keeps the view model reachable from the controller until Dispose
            // removes it.
            this.controller.PluginUseChanged += Controller_PluginUseChanged;
        }

        public ICommand DisplayHelpCommand { get; }
        public ICommand RemoveCommand { get; }

        public bool IsObsolete => pluginDescriptor.IsObsolete;

        public string Version { get; }

        public string UpdateVersion
        {
            get => updateVersion;
            private set
            {
                if (updateVersion != value)
                {
                    updateVersion = value;
                    OnPropertyChanged(nameof(UpdateVersion));
                }
            }
        }

        public bool CanRemove
        {
            // Standard plugins always read false whatever the stored flag holds. The setter
            // compares against the field rather than the getter, so no change notice fires for
            // them.
            get => !IsStandardPlugin() && canRemove;
            private set
            {
                if (canRemove != value)
                {
                    canRemove = value;
                    OnPropertyChanged(nameof(CanRemove));
                }
            }
        }

        public bool CanUpdate
        {
            get => canUpdate;
            private set
            {
                if (canUpdate != value)
                {
                    canUpdate = value;
                    OnPropertyChanged(nameof(CanUpdate));
                }
            }
        }

        /// <summary>
        /// Only detaches the event handler. Call it when the node is discarded so the controller
        /// stops notifying it.
        /// </summary>
        public void Dispose()
        {
            controller.PluginUseChanged -= Controller_PluginUseChanged;
        }

        protected override void FindReferences()
        {
            controller.FindPluginReferences(pluginDescriptor);
        }

        private bool IsStandardPlugin()
        {
            return pluginDescriptor.IsStandardPlugin();
        }

        private void CheckForUpdate()
        {
            // The query is queued on the UI dispatcher, so the properties it sets change on the UI
            // thread. The async lambda is fire-and-forget, so failures are caught and logged here
            // instead of propagating.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(async () => {
                try
                {
                    // Get the latest version from the feed
                    var latestVersion = (await controller.Context.CreatePluginFeed(controller.DebugPluginPackage, LoggerCallback)
                        .GetPackageVersionsAsync(pluginDescriptor.Identity.Id, CancellationToken.None))
                        .Where(v => v > pluginDescriptor.Identity.Version)
                        .OrderByDescending(v => v)
                        .FirstOrDefault();

                    // Example: with 1.2.0 installed and feed versions 1.0.0, 1.2.0, 1.3.0 and
                    // 2.0.0, the filter keeps 1.3.0 and 2.0.0 and 2.0.0 is passed. With nothing
                    // newer, null is passed.
                    SetUpdateInformation(latestVersion);
                }
                catch (Exception ex)
                {
                    logger.Log(ex);
                }
            }));
        }

        private void SetUpdateInformation(NuGetVersion latestVersion)
        {
            // Null clears CanUpdate, and UpdateVersion keeps its previous value when no update is
            // found.
            CanUpdate = latestVersion != null && latestVersion > pluginDescriptor.Identity.Version;
            if (CanUpdate)
            {
                UpdateVersion = latestVersion.ToString();
            }
        }

        private void Controller_PluginUseChanged(NuGet.Packaging.Core.PackageIdentity packageIdentity, bool add)
        {
            if (pluginDescriptor.Identity.Equals(packageIdentity))
            {
                // An add event for this package disables removal and a remove event re-enables it.
                // Events for other packages are ignored.
                CanRemove = !add;
            }
        }

        private void PopulateChildren()
        {
            // Obsolete plugins get no child nodes.
            if (pluginDescriptor.IsObsolete)
            {
                return;
            }

            // Functions, services and types are merged into one sequence in that order and passed
            // to the category builder, together with whether this is a standard plugin.
            CategoryViewModel.Populate(pluginDescriptor.Functions.Cast<ItemDescriptor>()
                .Concat(pluginDescriptor.Services).Concat(pluginDescriptor.Types)
                .Select(i => new ItemDescriptorInfo(i, false)), this, controller, IsStandardPlugin());
        }

        private static void LoggerCallback(string message, System.Diagnostics.TraceLevel traceLevel)
        {
            logger.Log(traceLevel, message);

            // Error-level feed messages are also sent as exceptions through
            // DesignerRaygunClient.Logger. Other levels are only logged.
            if (traceLevel == System.Diagnostics.TraceLevel.Error)
            {
                DesignerRaygunClient.Logger.Send(new Exception(message));
            }
        }
    }
}
