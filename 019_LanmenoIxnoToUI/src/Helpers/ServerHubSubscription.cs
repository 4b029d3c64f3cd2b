/*
 * Runs one solution deployment against a server and passes its progress to a status callback.
 * StartServerConnectionAsync logs in over HTTP to get a bearer token, opens a SignalR hub
 * connection with that token, then uploads the solution package. From then on, progress arrives as
 * JSON messages in ReceiveMessageFromServer, which turns each status and command type into text
 * and sends it through PostDeployMessage. Any failure, a server error, a final Signal success or
 * closing the current solution ends the subscription through RemoveSubscriptionAsync, which
 * removes this instance from the controller's list and disconnects the hub. The stopwatch started
 * at upload time gives the elapsed times sent to analytics.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.UI.Configuration;

namespace Lanmeno.IxnoTo.UI.Helpers
{
    public class ServerHubSubscription
    {
        private const string ModifySolutionUrl = "/api/solution/modifysolutionsdesigner";
        private const string LoginUrl = "/api/auth/login";

        /// <summary>
        /// Supplies the current solution, whose name filters hub messages, and owns the
        /// ServerHubSubscriptions collection this instance removes itself from.
        /// </summary>
        private readonly MainViewController controller;
        /// <summary>
        /// Receives every status update; PostDeployMessage is its only caller and passes this
        /// instance as sender.
        /// </summary>
        private readonly EventHandler<MainViewController.StatusChangeEventArgs> statusChangeCallback;
        /// <summary>
        /// Copied unchanged into each status event and not otherwise read here.
        /// </summary>
        private readonly bool openServer;

        /// <summary>
        /// Null until the hub connects and again after RemoveSubscriptionAsync, so teardown can run
        /// more than once without disconnecting twice.
        /// </summary>
        private AspNetCoreSignalRClient hubConnection;
        /// <summary>
        /// Started when the upload begins; read for the elapsed time in the error and success
        /// analytics calls.
        /// </summary>
        private Stopwatch timer;

        public ServerHubSubscription(MainViewController controller,
                                     Server serverConfig,
                                     EventHandler<MainViewController.StatusChangeEventArgs> statusChangeCallback,
                                     bool openServer)
        {
            this.controller = controller;
            // Closing the solution ends the subscription, so messages stop being handled once that
            // solution is no longer open.
            this.controller.UIController.SolutionClosed += async (name, path) => await RemoveSubscriptionAsync();
            this.statusChangeCallback = statusChangeCallback;
            this.openServer = openServer;
            ServerConfig = serverConfig;
        }

        /// <summary>
        /// A static constructor runs once before the type is first used, so the callback is added
        /// to the process-wide ServicePointManager once rather than once per instance.
        /// </summary>
        static ServerHubSubscription()
        {
            // Register the callback that validates the server certificate
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
        }

        public Server ServerConfig { get; }


        /// <summary>
        /// Trailing slashes are trimmed because the relative API paths start with '/'. An address
        /// ending in '/' would otherwise produce a double slash when LoginUrl or ModifySolutionUrl
        /// is appended.
        /// </summary>
        private string ServerBaseAddress => ServerConfig.Address.TrimEnd('/');

        public async Task StartServerConnectionAsync(string filePath)
        {
            // A missing file throws before analytics or the stopwatch start. The exception is
            // outside the try block, so it reaches the caller rather than the status callback.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"File \"{filePath}\" does not exist.");
            }

            // The package size in bytes is sent with the start event.
            DesignerAnalyticsDeploying.DeployStarted(DesignerAnalyticsClient.Log, new FileInfo(filePath).Length);
            timer = Stopwatch.StartNew();

            PostDeployMessage($"Uploading Solution...", true, true);

            try
            {
                // Get a security token
                string token = await GetSecurityTokenAsync();

                // Connect to the SignalR hub to receive notifications
                string authorizationTokenValue = $"Bearer {token}";
                // The hub is connected before the upload, so notifications the server sends while
                // it processes the package are already subscribed to.
                await StartHubConnectionAsync(authorizationTokenValue);

                // Upload the solution package
                await UploadSolutionToServer(token, filePath);

                // Reaching this line only means the server accepted the upload; further progress
                // comes through ReceiveMessageFromServer.
                PostDeployMessage("Verifying and compiling", true, true);
            }
            catch (Exception ex)
            {
                // Token, hub and upload failures are reported with deploySuccess false. The
                // subscription is then torn down, including a hub connection that may already be
                // open.
                PostUploadingError(ex);
                await RemoveSubscriptionAsync();
            }
        }

        private async Task StartHubConnectionAsync(string authorizationTokenValue)
        {
            hubConnection = await AspNetCoreSignalRClient.Connect(ServerBaseAddress,
                                                                  authorizationTokenValue,
                                                                  ReceiveMessageFromServer);
        }

        /// <summary>
        /// Callback for each hub message. The expected JSON has integer status and type at the top
        /// level, a data object holding solutionName, and a message string for errors.
        /// </summary>
        private async Task ReceiveMessageFromServer(string data)
        {
            try
            {
                var dataObject = ParseMessage(data);
                string solutionName = ParseSolutionName(dataObject);

                // Messages for other solutions are ignored. Only the local name is trimmed and
                // case is ignored, so a current name "Demo " matches a server name "demo".
                if(!solutionName.Equals(controller.UIController.CurrentSolution.Name.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                var status = ParseServerCommandStatus(dataObject);
                var commandType = ParseServerCommandType(dataObject);

                switch (status)
                {
                    case ServerCommandStatus.Executing:
                        {
                            // Intermediate progress is sent with inProgress true. Command types
                            // without a text give an empty string, which PostDeployMessage drops.
                            PostDeployMessage(GetStatusMessage(solutionName, commandType, status), true, true);
                            break;
                        }
                    case ServerCommandStatus.Error:
                        {
                            // The subscription is removed before reporting, so no further messages
                            // are handled after a server error.
                            await RemoveSubscriptionAsync();
                            // Each line break in the server message is followed by three spaces,
                            // which indents continuation lines under the first. A missing message
                            // property throws and is handled by the catch below.
                            var error = $"Error on server: {dataObject.GetProperty("message").GetString().Trim().Replace(Environment.NewLine, Environment.NewLine + "   ")}";
                            DesignerAnalyticsDeploying.DeployError(DesignerAnalyticsClient.Log, new Exception(error), timer.Elapsed);
                            PostDeployMessage(error, false, true);
                            break;
                        }
                    case ServerCommandStatus.Success:
                        {
                            bool inProgress = true;

                            // Only a successful Signal finishes the deployment; successes of Add,
                            // Update, Start or Stop keep inProgress true and the subscription
                            // open. For example, status Success with type Signal yields "Finished
                            // deploying [name] on server" with inProgress false.
                            if (commandType == ServerCommandType.Signal)
                            {
                                await RemoveSubscriptionAsync();
                                inProgress = false;
                                DesignerAnalyticsDeploying.DeploySuccess(DesignerAnalyticsClient.Log, timer.Elapsed);
                            }

                            PostDeployMessage(GetStatusMessage(solutionName, commandType, status), inProgress, true);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Also covers malformed messages: a missing property or a null solution name
                // throws inside the try block, which ends the subscription with an error status.
                PostUploadingError(ex);
                await RemoveSubscriptionAsync();
            }
        }

        /// <summary>
        /// Sent with deploySuccess false, unlike server-side errors in ReceiveMessageFromServer,
        /// which pass true.
        /// </summary>
        private void PostUploadingError(Exception exception)
        {
            DesignerAnalyticsDeploying.DeployError(DesignerAnalyticsClient.Log, exception, timer.Elapsed);
            PostDeployMessage($"Error during upload: {exception.Message}", false, false);
        }

        private void PostDeployMessage(string message, bool inProgress, bool deploySuccess)
        {
            // Empty text produces no event; GetStatusMessage returns empty text for unhandled
            // status or command values.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            statusChangeCallback.Invoke(this,
                new MainViewController.StatusChangeEventArgs
                {
                    ServerConfig = ServerConfig,
                    Message = message,
                    InProgress = inProgress,
                    DeploySuccess = deploySuccess,
                    OpenServer = openServer
                }
            );
        }

        /// <summary>
        /// Posts the configured user and password as multipart form fields and returns the "token"
        /// string from the JSON reply. A non-success status code throws HttpRequestException
        /// through EnsureSuccessStatusCode.
        /// </summary>
        private async Task<string> GetSecurityTokenAsync()
        {
            using (var content = new MultipartFormDataContent
            {
                { new StringContent(ServerConfig.User), "username" },
                { new StringContent(ServerConfig.Password), "password" }
            })
            {
                var requestUri = $"{ServerBaseAddress}{LoginUrl}";
                // A new client and handler are created and disposed for each call.
                using (var httpClient = new HttpClient(GetAllowUntrustedCertHandler())
                {
                    Timeout = TimeSpan.FromMinutes(1) //Increase timeout, because of the server might take more time on the first call
                })
                using (HttpResponseMessage response = await httpClient.PostAsync(requestUri, content))
                {
                    response.EnsureSuccessStatusCode();

                    JsonElement loginResponse = ParseMessage(await response.Content.ReadAsStringAsync());

                    return loginResponse.GetProperty("token").GetString();
                }
            }
        }

        /// <summary>
        /// Sends the package as a multipart POST with a fixed Comments field and the zip stream,
        /// authorized with the bearer token. Only the status code is checked; the response body is
        /// not read.
        /// </summary>
        private async Task UploadSolutionToServer(string token, string filePath)
        {
            using (var content = new MultipartFormDataContent { { new StringContent("Deployed from client"), "Comments" } })
            {
                // Only the media type is replaced, so the boundary parameter generated by
                // MultipartFormDataContent stays in the header.
                content.Headers.ContentType.MediaType = "multipart/form-data";
                // The file stream stays open until the POST completes, because the content reads
                // from it while sending.
                using (var fileStream = File.OpenRead(filePath))
                using (var streamContent = new StreamContent(fileStream))
                {
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue(@"application/zip");
                    content.Add(streamContent, @"""File""", $"\"{filePath}\"");
                    var modifySolutionUri = $"{ServerBaseAddress}{ModifySolutionUrl}";
                    using (var httpClient = new HttpClient(GetAllowUntrustedCertHandler())
                    {
                        Timeout = TimeSpan.FromMinutes(1) //Increase timeout, because of the server might take more time on the first call
                    })
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        using (HttpResponseMessage response = await httpClient.PostAsync(modifySolutionUri, content))
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
        }

        private static HttpClientHandler GetAllowUntrustedCertHandler()
        {
            return new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, chain, policyErrors) => true
            };
        }

        /// <summary>
        /// Maps a status and command pair to display text. Error and any unlisted values map to an
        /// empty string, which suppresses the message.
        /// </summary>
        private static string GetStatusMessage(string solutionName, ServerCommandType serverCommandType, ServerCommandStatus status)
        {
            switch (status)
            {
                case ServerCommandStatus.Executing:
                    return serverCommandType switch
                    {
                        ServerCommandType.AddSolution => $"Adding solution [{solutionName}] on server",
                        ServerCommandType.UpdateSolution => $"Updating solution [{solutionName}] on server",
                        ServerCommandType.StartSolution => $"Starting solution [{solutionName}] on server",
                        ServerCommandType.StopSolution => $"Stopping solution [{solutionName}] on server",
                        ServerCommandType.Signal => $"Waiting for solution [{solutionName}] on server",
                        _ => string.Empty
                    };
                case ServerCommandStatus.Success:
                    return serverCommandType switch
                    {
                        ServerCommandType.AddSolution => $"Finished adding solution [{solutionName}] on server",
                        ServerCommandType.UpdateSolution => $"Finished updating solution [{solutionName}] on server",
                        ServerCommandType.StartSolution => $"Finished starting solution [{solutionName}] on server",
                        ServerCommandType.StopSolution => $"Finished stopping solution [{solutionName}] on server",
                        ServerCommandType.Signal => $"Finished deploying [{solutionName}] on server",
                        _ => string.Empty,
                    };
                default:
                    return string.Empty;
            }
        }

        private static JsonElement ParseMessage(string message)
        {
            // With System.Text.Json, deserializing to dynamic yields a boxed JsonElement, so the
            // cast exposes the property accessors the parsers below use.
            return (JsonElement)JsonSerializer.Deserialize<dynamic>(message);
        }

        private async Task RemoveSubscriptionAsync()
        {
            // Removal comes first, so the controller stops tracking this instance even if
            // disconnecting throws.
            controller.ServerHubSubscriptions.Remove(this);
            
            // Clearing the field after disconnecting makes repeated calls skip a second
            // disconnect, for example an error followed by the solution closing.
            if (hubConnection != null) {
                await hubConnection.Disconnect();
                hubConnection = null;
            }
        }

        private static string ParseSolutionName(JsonElement dataObject)
        {
            dataObject = dataObject.GetProperty("data");
            dataObject = dataObject.GetProperty("solutionName");
            return dataObject.GetString();
        }

        private static ServerCommandStatus ParseServerCommandStatus(JsonElement dataObject)
        {
            // The integer is cast without a range check; a value matching no case in
            // ReceiveMessageFromServer's switch causes nothing to be reported.
            var status = (ServerCommandStatus)dataObject.GetProperty("status").GetInt32();
            return status;
        }

        private static ServerCommandType ParseServerCommandType(JsonElement dataObject)
        {
            // The same unchecked cast applies; an unknown type gives empty status text.
            var status = (ServerCommandType)dataObject.GetProperty("type").GetInt32();
            return status;
        }

        private static bool ValidateServerCertificate(object sender,
                                             X509Certificate certificate,
                                             X509Chain chain,
                                             SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when there are no policy errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
