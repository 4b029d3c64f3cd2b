using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Lanmeno.Beltaro.Server.Core.Web
{
    /// <summary>
    /// Hosts the web API and the SignalR hub in Kestrel, with the pipeline that Startup wires.
    /// The addresses come from the usual ASP.NET Core settings (ASPNETCORE_URLS), by default
    /// http://localhost:5000; https addresses use the configured or a self-signed certificate.
    /// </summary>
    public class WebServer : IDisposable
    {
        private const string selfSignedSubjectName = "CN=Lanmeno.Beltaro5";

        private IHost host;

        public void Start()
        {
            host = Host.CreateDefaultBuilder()
                .ConfigureWebHostDefaults(webBuilder => webBuilder
                    .UseStartup<Startup>()
                    .ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = GetServerCertificate())))
                // Program decides when the server stops (console "exit" or the service host), so
                // the host does not take over Ctrl+C and SIGTERM.
                .ConfigureServices(services => services.AddSingleton<IHostLifetime, ProgramLifetime>())
                .Build();
            host.Start();
        }

        public void Dispose()
        {
            if (host != null)
            {
                host.StopAsync().GetAwaiter().GetResult();
                host.Dispose();
                host = null;
            }
        }

        /// <summary>
        /// A configured thumbprint must exist in the current user's personal store, or startup
        /// fails; an empty value gives a self-signed certificate made for this run.
        /// </summary>
        private static X509Certificate2 GetServerCertificate()
        {
            var thumbprint = Configuration.CertificateThumbprint;

            if (string.IsNullOrEmpty(thumbprint))
                return CreateSelfSignedCertificate();

            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                var certificate = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Cast<X509Certificate2>().FirstOrDefault();
                if (certificate == null)
                    throw new Exception($"The certificate with thumbprint [{thumbprint}] was not found in the local store.");
                return certificate;
            }
        }

        private static X509Certificate2 CreateSelfSignedCertificate()
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest(selfSignedSubjectName, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                DateTime start = DateTime.UtcNow.Date;
                using (var certificate = request.CreateSelfSigned(start, start.AddYears(20)))
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
            }
        }

        private class ProgramLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }
    }
}
