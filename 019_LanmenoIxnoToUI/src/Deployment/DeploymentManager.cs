using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.UI.Configuration;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// Deploys one solution file to one server: logs in with the server configuration's user,
    /// uploads the file, and reports each step through DeploymentStatusChanged. The server answers
    /// the upload once the solution is deployed.
    /// </summary>
    internal sealed class DeploymentManager
    {
        private const string LoginUrl = "/api/auth/login";
        private const string ModifySolutionUrl = "/api/solution/modifysolutionsdesigner";

        private readonly string solutionName;
        private readonly bool openServer;
        private Task deployment = Task.CompletedTask;

        /// <param name="apiKey">The portal session's key; deploying through the portal is not offered by the server, so it is not sent.</param>
        public DeploymentManager(string solutionName, Server serverConfig, bool openServer, string apiKey)
        {
            this.solutionName = solutionName;
            this.openServer = openServer;
            ServerConfig = serverConfig;
        }

        public event DeploymentStatusChangedEventHandler DeploymentStatusChanged;

        /// <summary>
        /// Raised once the deployment has ended, whether it succeeded or not.
        /// </summary>
        public event EventHandler DeploymentFinished;

        public Server ServerConfig { get; }

        private string ServerBaseAddress => ServerConfig.Address.TrimEnd('/');

        public Task DeployToServerAsync(string filePath)
        {
            deployment = DeployAsync(filePath);
            return deployment;
        }

        /// <summary>
        /// Waits for a running deployment to end.
        /// </summary>
        public Task FinishAsync() => deployment;

        private async Task DeployAsync(string filePath)
        {
            DesignerAnalyticsDeploying.DeployStarted(DesignerAnalyticsClient.Log, new FileInfo(filePath).Length);
            var timer = Stopwatch.StartNew();

            try
            {
                PostDeployMessage($"Uploading solution [{solutionName}]...", true, true);
                string token = await GetSecurityTokenAsync();
                await UploadSolutionToServer(token, filePath);

                DesignerAnalyticsDeploying.DeploySuccess(DesignerAnalyticsClient.Log, timer.Elapsed);
                PostDeployMessage($"Finished deploying [{solutionName}] on server", false, true);
            }
            catch (Exception ex)
            {
                DesignerAnalyticsDeploying.DeployError(DesignerAnalyticsClient.Log, ex, timer.Elapsed);
                PostDeployMessage($"Error during upload: {ex.Message}", false, false);
            }
            finally
            {
                DeploymentFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        private void PostDeployMessage(string message, bool inProgress, bool deploySuccess)
        {
            DeploymentStatusChanged?.Invoke(this, new DeploymentStatusChangedEventArgs
            {
                ServerConfig = ServerConfig,
                Message = message,
                InProgress = inProgress,
                DeploySuccess = deploySuccess,
                OpenServer = openServer
            });
        }

        private async Task<string> GetSecurityTokenAsync()
        {
            using var content = new MultipartFormDataContent
            {
                { new StringContent(ServerConfig.User), "username" },
                { new StringContent(ServerConfig.Password), "password" }
            };
            using var httpClient = CreateHttpClient();
            using HttpResponseMessage response = await httpClient.PostAsync($"{ServerBaseAddress}{LoginUrl}", content);
            response.EnsureSuccessStatusCode();

            using var loginResponse = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            return loginResponse.RootElement.GetProperty("token").GetString();
        }

        private async Task UploadSolutionToServer(string token, string filePath)
        {
            using var content = new MultipartFormDataContent { { new StringContent("Deployed from client"), "Comments" } };
            using var fileStream = File.OpenRead(filePath);
            using var streamContent = new StreamContent(fileStream);
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
            content.Add(streamContent, "File", Path.GetFileName(filePath));

            using var httpClient = CreateHttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using HttpResponseMessage response = await httpClient.PostAsync($"{ServerBaseAddress}{ModifySolutionUrl}", content);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Servers commonly use a self-signed certificate, which is accepted.
        /// </summary>
        private static HttpClient CreateHttpClient() => new(new HttpClientHandler
        {
            ClientCertificateOptions = ClientCertificateOption.Manual,
            ServerCertificateCustomValidationCallback = (request, certificate, chain, policyErrors) => true
        })
        {
            // The server may take a while on the first call and while it deploys.
            Timeout = TimeSpan.FromMinutes(5)
        };
    }
}
