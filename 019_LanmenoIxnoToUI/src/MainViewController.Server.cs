/*
 * Handles update checks and installs, refreshes the server package feed, runs the portal login,
 * and deploys the current solution to servers. A deployment is refused while a manager for the
 * same server address is still in DeploymentManagers. Otherwise a new manager is subscribed to,
 * added to the list and run on the thread pool. Its status events are passed on through
 * DeploymentStatusChanged, and its finish event removes it from the list on the dispatcher, which
 * frees that address again. Portal login shows a modal login window first, then fetches
 * credentials only after a successful login, and reports the outcome as a success flag plus
 * credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.IxnoTo.UI.Configuration;

namespace Lanmeno.IxnoTo.UI
{
    internal sealed partial class MainViewController
    {
        public delegate void OnApplicationUpdateAvailable(Common.Sdk.Interfaces.IApplicationUpdateInfo updateInfo);
        public event DeploymentStatusChangedEventHandler DeploymentStatusChanged;
        public event OnApplicationUpdateAvailable UpdateAvailable;

        private List<DeploymentManager> deploymentManagers;
        public List<DeploymentManager> DeploymentManagers
        {
            // The list is created on first read, so the property never returns null, even after
            // the setter has assigned null. The backing field itself can still be null until that
            // first read, which is why solution-close code checks the field directly.
            get { return deploymentManagers ??= new List<DeploymentManager>(); }
            set { deploymentManagers = value; }
        }

        public bool UsePortal => Common.Sdk.Configuration.UsePortal;

        public async Task CheckForApplicationUpdatesAsync()
        {
            // Uses CancellationToken.None, so the check cannot be cancelled. The event is raised
            // only when an update was found and at least one handler is subscribed.
            var updateInfo = await Common.Sdk.Manager.UpdateManager.CheckForUpdatesAsync(Context, CancellationToken.None);
            if (updateInfo != null && UpdateAvailable != null)
            {
                Api.Helpers.UIHelpers.RaiseEventOnUIThread(UpdateAvailable, updateInfo);
            }
        }

        public void StartRefreshServerPackages()
        {
            // The cast throws InvalidCastException if the created plugin feed is not a
            // BeltaroFeed. Log messages from the feed are forwarded to the logger with the feed's
            // own level.
            var beltaroFeed = (Packages.Api.Server.BeltaroFeed)Context.CreatePluginFeed(UIController.DebugPluginPackage, (message, level) => Common.Sdk.Logging.LogManager.Instance.GetCurrentClassLogger().Log(level, message));
            beltaroFeed.StartRefresh(CancellationToken.None);
        }

        public void InstallUpdates(Common.Sdk.Interfaces.IApplicationUpdateInfo updateInfo)
        {
            // The close can be cancelled, so the flag is checked next. If it was cancelled, no
            // update is installed and the application keeps running.
            MainView.Close();

            if (MainView.CloseCancelled)
            {
                return;
            }

            // The handler is attached before Shutdown so that it is already registered when Exit
            // is raised. With a null updateInfo the application still shuts down but launches no
            // installer.
            Application.Current.Exit += (sender, args) =>
            {
                if (updateInfo != null)
                {
                    //Start separate updater application to install updates once the designer has exited
                    Common.Sdk.Manager.UpdateManager.LaunchInstall(updateInfo.InstallFile, "", false);
                }
            };

            Application.Current.Shutdown();
        }

        internal async Task<(bool Success, Portal.Credentials Credentials)> TryDoPortalLogin()
        {
            // Both the login URL and the credentials URL are derived from the portal manager's
            // base URL.
            var portalUrls = Common.Sdk.Portal.PortalUrls.CreateDesignerLoginUrls(MainView.PortalManager.BasePortalUrl);

            var loginStatus = DoPortalLogin(portalUrls.LoginUrl);
            switch (loginStatus)
            {
                // An incomplete login returns failure without any message, unlike LoginFailed.
                case Portal.LoginWindow.LoginStatus.LoginNotCompleted:
                    return (false, null);
                case Portal.LoginWindow.LoginStatus.LoginFailed:
                    MessageBox.Show("Unable to log in to the portal. Please try again.", "Portal Login", MessageBoxButton.OK, MessageBoxImage.Error);
                    return (false, null);
                case Portal.LoginWindow.LoginStatus.LoginSuccessful:
                    // Credentials are requested only after a successful login. A null result is
                    // treated as a failure even though the login itself succeeded.
                    var portalCredentials = await GetPortalCredentials(portalUrls.CredentialsUrl);
                    if (portalCredentials == null)
                    {
                        MessageBox.Show("Problem encountered with logging in to portal. Please try again.", "Portal Login", MessageBoxButton.OK, MessageBoxImage.Error);
                        return (false, null);
                    }
                    return (true, portalCredentials);
                default:
                    // Any status not listed above throws instead of returning a result.
                    throw new Exception("Unknown login status");
            }
        }

        internal void UpdatePortalSession(Portal.Credentials credentials)
        {
            MainView.UpdatePortalSession(credentials);
        }

        internal async Task LogoutPortalUser()
        {
            await MainView.LogoutPortalUser();
        }

        public void DeployToServer(string filePath, Server serverConfig, bool openServer)
        {
            // Only one deployment per server address is allowed at a time, and the address is the
            // only thing compared.
            if (AnotherDeployToServerInProgress(serverConfig))
            {
                MessageBox.Show("The solution is currently being deployed to this server. You will be notified when the deployment completes.", "Deploy in progress", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The API key is read from the current portal session at the moment of the call, so a
            // portal session has to exist before deploying.
            var deploymentManager = new DeploymentManager(UIController.CurrentSolution.Name, serverConfig, openServer, MainView.PortalManager.CurrentSession.ApiKey);
            // Handlers are attached, and the manager is added to the list, before the deployment
            // starts. That way no early event is missed, and a second request for the same address
            // is refused at once.
            deploymentManager.DeploymentStatusChanged += ServerHubSubscription_DeploymentStatusChanged;
            deploymentManager.DeploymentFinished += ServerHubSubscription_DeploymentFinished;

            DeploymentManagers.Add(deploymentManager);

            // The returned task is not awaited, so this method returns immediately. Progress and
            // completion arrive only through the manager's events.
            Task.Run(() =>
            {
                return deploymentManager.DeployToServerAsync(filePath);
            });
        }

        private bool AnotherDeployToServerInProgress(Server serverConfig)
        {
            // Addresses are compared ignoring case, so "Host.Example" and "host.example" count as
            // the same server.
            return DeploymentManagers.Any(sub => sub.ServerConfig.Address.Equals(serverConfig.Address, StringComparison.InvariantCultureIgnoreCase));
        }

        private Portal.LoginWindow.LoginStatus DoPortalLogin(string loginUrl)
        {
            var loginWindow = new Portal.LoginWindow.PortalLoginWindow(loginUrl, MainView.PortalManager.AuthCallbackUrl);
            // ShowDialog blocks until the window closes. The web view session is ended before the
            // status is read.
            loginWindow.ShowDialog();
            loginWindow.EndWebViewSession();

            return loginWindow.LoginStatus;
        }

        private async Task<Portal.Credentials> GetPortalCredentials(string credentialsUrl)
        {
            return await Portal.Login.PortalCredentials.GetCredentials(credentialsUrl);
        }

        private void ServerHubSubscription_DeploymentStatusChanged(object sender, DeploymentStatusChangedEventArgs e)
        {
            if (DeploymentStatusChanged != null)
            {
                Api.Helpers.UIHelpers.RaiseEventOnUIThread(DeploymentStatusChanged, sender, e);
            }
        }

        private void ServerHubSubscription_DeploymentFinished(object sender, EventArgs e)
        {
            // Removing the manager frees its server address for the next deployment.
            // The event comes from the deployment's background task, so the list is changed on the UI thread.
            var finishedManager = (DeploymentManager)sender;
            // BeginInvoke only queues the removal, so for a short time after finishing, the server
            // address still counts as busy.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => DeploymentManagers.Remove(finishedManager)));
        }
    }
}
