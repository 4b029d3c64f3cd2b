/*
 * Tests the web API over HTTP against a real web server on a loopback port. The GreetingsWebServer
 * fixture builds the Greetings server and starts the web server at an address chosen through
 * ASPNETCORE_URLS. LogIn gets a bearer token and the antiforgery cookie, and the tests send that
 * cookie's value back as a header on requests that change state. The tests cover login refusals,
 * the antiforgery check on posts, solution and service commands, the log query, and command
 * reports pushed through the SignalR hub.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Server.Api.Interfaces;
using Lanmeno.Beltaro.Server.Core;
using Lanmeno.Beltaro.Server.Core.Web;
using Lanmeno.Beltaro.ServerApi.Tests;
using Lanmeno.Beltaro.SolutionHost.Tests;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace Lanmeno.Beltaro.ServerCore.Tests
{
    /// <summary>
    /// The server with the solution "Greetings" deployed, served by its web server on a loopback
    /// port. The server keeps its solutions folder for the life of the process, so the web API
    /// tests share it.
    /// </summary>
    public sealed class GreetingsWebServer : IDisposable
    {
        /// <summary>
        /// This field initializer runs before the constructor, but the server only starts once the
        /// constructor has set its address.
        /// </summary>
        private readonly WebServer webServer = new WebServer();

        public GreetingsWebServer()
        {
            // The port comes from a listener bound to port 0 and closed again, so the web server
            // can bind it.
            Address = new Uri($"http://127.0.0.1:{FreeLoopbackPort()}");
            // ASP.NET Core reads ASPNETCORE_URLS when it starts, so the variable has to be set
            // before Start. The variable applies to the whole process.
            Environment.SetEnvironmentVariable("ASPNETCORE_URLS", Address.ToString());
            webServer.Start();
        }

        /// <summary>
        /// Property initializers run before the constructor body, so the Greetings server exists
        /// before the web server starts.
        /// </summary>
        public GreetingsServer Greetings { get; } = new GreetingsServer();

        public Uri Address { get; }

        public void Dispose()
        {
            // The web server stops before the server it serves is disposed.
            webServer.Dispose();
            Greetings.Dispose();
        }

        /// <summary>
        /// Logs in as a web client does: posts the credentials, sends the returned token as a bearer
        /// token, and takes the antiforgery token from the first answer to the signed-in client.
        /// </summary>
        public async Task<(HttpClient client, string antiforgeryToken)> LogIn(string userName, string password)
        {
            // The handler is kept so its cookie container can be read at the end.
            // HttpClientHandler stores cookies by default.
            var handler = new HttpClientHandler();
            var client = new HttpClient(handler) { BaseAddress = Address };
            using var login = await client.PostAsync("/api/auth/login", Credentials(userName, password));
            login.EnsureSuccessStatusCode();
            // The login answer is a JSON object, and its "token" property holds the bearer token.
            var token = JsonDocument.Parse(await login.Content.ReadAsStringAsync()).RootElement.GetProperty("token").GetString();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // This request is made only to receive the antiforgery cookie, and its body is never
            // read. A failing status throws here.
            using var solutions = await client.GetAsync("/api/solution/list");
            solutions.EnsureSuccessStatusCode();
            // The value is null when no cookie with that name arrived.
            return (client, handler.CookieContainer.GetCookies(Address)[Startup.AntiforgeryCookieName]?.Value);
        }

        // The designer posts its credentials as a multipart form.
        public static MultipartFormDataContent Credentials(string userName, string password) => new()
        {
            { new StringContent(userName), "username" },
            { new StringContent(password), "password" }
        };

        private static int FreeLoopbackPort()
        {
            // Port 0 lets the operating system pick a free port, which LocalEndpoint then reports.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    public class ServerWebApiTests(GreetingsWebServer server) : IClassFixture<GreetingsWebServer>
    {
        [Fact]
        public async Task AUserAddedThroughTheServerLogsInThroughTheApiAndItsTokenOpensTheApi()
        {
            // The user is added through the server object, not the API, and is then used for an
            // API login.
            server.Greetings.Server.AddUser("designer", "s3cret", server.Greetings.Administrator);

            // This plain client carries no token and no cookies, so both of the following requests
            // are refused with 401.
            using var client = new HttpClient { BaseAddress = server.Address };
            using var wrongPassword = await client.PostAsync("/api/auth/login", GreetingsWebServer.Credentials("designer", "wrong"));
            Assert.Equal(HttpStatusCode.Unauthorized, wrongPassword.StatusCode);
            using var noToken = await client.GetAsync("/api/solution/list");
            Assert.Equal(HttpStatusCode.Unauthorized, noToken.StatusCode);

            var (designer, _) = await server.LogIn("designer", "s3cret");
            using (designer)
            using (var solutions = await designer.GetAsync("/api/solution/list"))
            {
                Assert.Equal(HttpStatusCode.OK, solutions.StatusCode);
                // The list is a JSON array of objects, each with a "Name" property.
                Assert.Contains("Greetings", JsonDocument.Parse(await solutions.Content.ReadAsStringAsync()).RootElement.EnumerateArray().Select(s => s.GetProperty("Name").GetString()));
            }
        }

        [Fact]
        public async Task ALoggedInClientSendingTheAntiforgeryTokenAddsAUserAndListsIt()
        {
            var (client, antiforgeryToken) = await server.LogIn("admin", "changethis");
            using (client)
            {
                // The anonymous object is posted as JSON with the properties IsNew, Name and
                // Password.
                var user = new { IsNew = true, Name = "operator", Password = "0perator" };
                // Without the antiforgery header the post gets 400, even though the bearer token
                // is present.
                using (var withoutHeader = await client.PostAsJsonAsync("/api/user/update", user))
                    Assert.Equal(HttpStatusCode.BadRequest, withoutHeader.StatusCode);

                // The header is added to the client's defaults, so every later request sends it.
                client.DefaultRequestHeaders.Add(Startup.AntiforgeryHeaderName, antiforgeryToken);
                using (var added = await client.PostAsJsonAsync("/api/user/update", user))
                    added.EnsureSuccessStatusCode();
                var users = await client.GetFromJsonAsync<JsonElement>("/api/user/list");
                Assert.Contains("operator", users.EnumerateArray().Select(u => u.GetProperty("Name").GetString()));
            }
        }

        [Fact]
        public async Task ASolutionStoppedStartedAndRestartedRunsAndItsLogReadsBack()
        {
            var (client, antiforgeryToken) = await server.LogIn("admin", "changethis");
            using (client)
            {
                client.DefaultRequestHeaders.Add(Startup.AntiforgeryHeaderName, antiforgeryToken);
                // The window starts a minute earlier, and the "o" round-trip format keeps the UTC
                // time exact in the query.
                var from = DateTime.UtcNow.AddMinutes(-1).ToString("o");
                foreach (var command in new[] { "stop", "start", "restart" })
                    (await client.GetAsync($"/api/solution/{command}/Greetings")).EnsureSuccessStatusCode();

                // The empty dictionary goes as the JSON body {}, and the answer is an object with
                // "DidSucceed".
                using (var run = await client.PostAsJsonAsync($"/api/solution/runprocess/Greetings/{server.Greetings.Greet.Id}", new Dictionary<string, string>()))
                    Assert.True(JsonDocument.Parse(await run.Content.ReadAsStringAsync()).RootElement.GetProperty("DidSucceed").GetBoolean());

                var to = DateTime.UtcNow.AddMinutes(1).ToString("o");
                // The query window runs from one minute before the commands to one minute after
                // the run, and returns at most 100 entries.
                var entries = await client.GetFromJsonAsync<JsonElement>($"/api/solution/logentries/Greetings?fromDate={from}&toDate={to}&skip=0&take=100");
                // One entry: the stopped hosts no longer write to the log.
                Assert.Single(entries.EnumerateArray(), entry => entry.GetProperty("Description").GetString().Contains("Greetings.Greet"));
            }
        }

        [Fact]
        public async Task AStartOfAnUnknownServiceIsRefusedAndTheSolutionListStillAnswers()
        {
            var (client, antiforgeryToken) = await server.LogIn("admin", "changethis");
            using (client)
            {
                client.DefaultRequestHeaders.Add(Startup.AntiforgeryHeaderName, antiforgeryToken);
                using (var start = await client.GetAsync("/api/solution/startservice/Greetings/unknown"))
                    Assert.False(start.IsSuccessStatusCode);
                using (var solutions = await client.GetAsync("/api/solution/list"))
                    Assert.Equal(HttpStatusCode.OK, solutions.StatusCode);
            }
        }
    
        [Fact]
        public async Task AServiceStoppedAndStartedThroughTheRoutesIsReportedByTheHub()
        {
            // Packages the assembly holding GreeterServiceProvider together with the assembly
            // holding the SDK's ServiceProvider.
            var greeter = server.Greetings.CreatePackage("Beltaro6_Plugin_1.0.0", typeof(GreeterServiceProvider).Assembly, typeof(Sdk.Core.BeltaroServiceProvider.ServiceProvider).Assembly);
            string serviceId = null;
            // The callback adds one service of the only service type the plugins offer (Single
            // throws on none or several). It also records the service's id for the routes below.
            var archive = server.Greetings.WriteArchive("Greeter", (plugins, solution) =>
            {
                var service = Service.CreateNew(plugins.Services.Single().Type);
                solution.Items.Add(service);
                serviceId = service.Id;
            }, greeter);
            // The window starts before the upload, so events logged after the deployment fall
            // inside it.
            var from = DateTime.UtcNow.AddMinutes(-1).ToString("o");
            var (client, antiforgeryToken) = await server.LogIn("admin", "changethis");
            using (client)
            {
                client.DefaultRequestHeaders.Add(Startup.AntiforgeryHeaderName, antiforgeryToken);
                // The archive is posted as the multipart field "file" with the file name
                // Greeter.lsoz.
                using (var upload = new MultipartFormDataContent { { new StreamContent(File.OpenRead(archive)), "file", "Greeter.lsoz" } })
                    (await client.PostAsync("/api/solution/modifysolutionsdesigner", upload)).EnsureSuccessStatusCode();
                // A blocking collection lets the test thread wait for hub messages that arrive on
                // other threads.
                var reports = new BlockingCollection<JsonElement>();
                await using var hub = new HubConnectionBuilder().WithUrl(new Uri(server.Address, "/signalr"),
                    options => options.AccessTokenProvider = () => Task.FromResult(client.DefaultRequestHeaders.Authorization.Parameter)).Build();
                hub.On<string>("eventReceived", message => reports.Add(JsonDocument.Parse(message).RootElement));
                // The connection starts before the commands, so their reports cannot arrive before
                // anyone is listening.
                await hub.StartAsync();

                // Each pair is a command and the IsRunning value expected right after it. For
                // example, after "stop" the service info must report false.
                foreach (var (command, running) in new[] { ("stop", false), ("start", true) })
                {
                    (await client.GetAsync($"/api/solution/{command}service/Greeter/{serviceId}")).EnsureSuccessStatusCode();
                    var service = await client.GetFromJsonAsync<JsonElement>($"/api/solution/serviceinfo/Greeter/{serviceId}");
                    Assert.Equal(running, service.GetProperty("IsRunning").GetBoolean());
                }

                var completed = new List<CommandType>();
                // Take throws OperationCanceledException once 30 seconds pass without enough
                // reports.
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                // Reports with another status or for another service are skipped. The loop ends
                // after two completed reports for this service.
                while (completed.Count < 2)
                {
                    var report = reports.Take(timeout.Token);
                    if (report.GetProperty("status").GetInt32() == (int)CommandStatus.Completed && report.GetProperty("data").GetProperty("serviceId").GetString() == serviceId)
                        completed.Add((CommandType)report.GetProperty("type").GetInt32());
                }
                // The completed reports arrive in the order the commands were sent.
                Assert.Equal([CommandType.StopService, CommandType.StartService], completed);

                // The service raises its event with its name, "Ann": the event's log line carries it.
                var to = DateTime.UtcNow.AddMinutes(1).ToString("o");
                // The Greeter solution's log is read back over the same window.
                var entries = await client.GetFromJsonAsync<JsonElement>($"/api/solution/logentries/Greeter?fromDate={from}&toDate={to}&skip=0&take=100");
                Assert.Contains(entries.EnumerateArray(), entry => entry.GetProperty("Description").GetString() is var line
                    && line.StartsWith("EventFired, Greeter.") && line.EndsWith(".Greeted, Ann"));
            }
        }
    }
}
