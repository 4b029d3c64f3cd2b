using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text.Json;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Installation.Data;
using Lanmeno.Beltaro.Installation.Info;
using Lanmeno.Beltaro.Installation.Settings;
using Lanmeno.Beltaro.Server.Core.Web;
using Lanmeno.Licensing;
using Xunit;
using ApiServer = Lanmeno.Beltaro.Server.Api.Server;

namespace Lanmeno.Beltaro.ServerCore.Tests
{
    public class ServerLoginTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("servercore").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public async Task AUserAddedThroughTheServerLogsInThroughTheApiAndItsTokenOpensTheApi()
        {
            using var server = new ApiServer(new TempApplicationContext(folder));
            var admin = server.Login("admin", "changethis");
            server.AddUser("designer", "s3cret", admin);

            var address = $"http://127.0.0.1:{FreeLoopbackPort()}";
            Environment.SetEnvironmentVariable("ASPNETCORE_URLS", address);
            using var webServer = new WebServer();
            webServer.Start();

            using var client = new HttpClient { BaseAddress = new Uri(address) };
            using var wrongPassword = await client.PostAsync("/api/auth/login", Credentials("designer", "wrong"));
            Assert.Equal(HttpStatusCode.Unauthorized, wrongPassword.StatusCode);
            using var noToken = await client.GetAsync("/api/solution/list");
            Assert.Equal(HttpStatusCode.Unauthorized, noToken.StatusCode);

            using var login = await client.PostAsync("/api/auth/login", Credentials("designer", "s3cret"));
            login.EnsureSuccessStatusCode();
            var token = JsonDocument.Parse(await login.Content.ReadAsStringAsync()).RootElement.GetProperty("token").GetString();

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using var solutions = await client.GetAsync("/api/solution/list");
            Assert.Equal(HttpStatusCode.OK, solutions.StatusCode);
            Assert.Equal("[]", await solutions.Content.ReadAsStringAsync());
        }

        // The designer posts its credentials as a multipart form.
        private static MultipartFormDataContent Credentials(string userName, string password) => new()
        {
            { new StringContent(userName), "username" },
            { new StringContent(password), "password" }
        };

        private static int FreeLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The server's application context with every data folder in the test's temp folder.
        /// </summary>
        private class TempApplicationContext : IApplicationContext, IDataLocation
        {
            public TempApplicationContext(string folder)
            {
                UserDataPath = ApplicationDataPath = SharedApplicationDataPath = folder;
                Info = new ApplicationInfo("Server", this);
                LicenseManager = new LicenseManager("Beltaro", "Server", folder, (TraceLevel level, string message) => { }, false);
                Settings = new Installation.Settings.Settings(this, LicenseManager);
            }

            public IDataLocation Data => this;
            public IApplicationInfo Info { get; }
            public ILicenseManager LicenseManager { get; }
            public ISettings Settings { get; }
            public string UserDataPath { get; }
            public string ApplicationDataPath { get; }
            public string SharedApplicationDataPath { get; }
        }
    }
}
