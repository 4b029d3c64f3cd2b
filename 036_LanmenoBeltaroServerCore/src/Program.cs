using System;
using System.IO;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Linq;
using System.Threading;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Server.Api;
using Lanmeno.Beltaro.Server.Core.Web;
using Lanmeno.Beltaro.Common.Sdk.Logging;

namespace Lanmeno.Beltaro.Server.Core
{
    public class Program : ServiceBase
    {
        private Lanmeno.Beltaro.Server.Api.Server apiServer;
        private WebServer webServer;

        /// <summary>
        /// This main method handles any command line arguments, which at the moment will just start it up
        /// as a regular or a windows service. Otherwise it will just start the server with no UI.
        /// </summary>
        public static void Main(string[] args)
        {
            Program s = new Program();
            if (args.Contains("--windows-service"))
            {
                // Windows services start with the system directory as the current directory, so
                // relative paths for settings and logs would resolve there without this reset to
                // the executable's folder.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                InitializeAnalytics();
                Run(s);
            }
            else
                try
                {
                    // Console mode calls OnStart directly with null arguments; OnStart never reads
                    // them, so this stays valid only while that holds.
                    s.OnStart(null);
                    while (true)
                    {
                        var command = Console.ReadLine();
                        // A closed standard input (service manager, CI) gives null: no console
                        // commands then, the server keeps running until the process is stopped.
                        if (command == null)
                            Thread.Sleep(Timeout.Infinite);
                        else if (command.ToLower() == "exit")
                            break;
                        else
                            Console.WriteLine("unknown command - type 'exit' to close server");
                    }
                }
                catch (Exception ex)
                {
                    // Rethrowing still runs the finally block first, so the servers are stopped
                    // even when startup or the console loop fails.
                    throw;
                }
                finally
                {
                    // shutdown the service host so it closes and cleans up any existing sockets
                    s.OnStop();
                }
        }

        protected override void OnStart(string[] args)
        {
            LogManager.Instance.Initialize("");

            apiServer = new Lanmeno.Beltaro.Server.Api.Server(new ApplicationContext("Server", (level, message) => LogManager.Instance.GetCurrentClassLogger().Log(level, message)));
            apiServer.Start();

            // The web server's Startup registers the SignalR event broadcaster for this server.
            webServer = new WebServer();
            webServer.Start();
        }

        /// <summary>
        /// Teardown runs in the reverse order of OnStart: the web server (with the broadcaster)
        /// depends on the API server, so it goes first and the API server goes last.
        /// </summary>
        protected override void OnStop()
        {
            // Each field is nulled after disposal, so a second call, such as the finally block
            // after a failed start, skips parts already released.
            if (webServer != null)
            {
                webServer.Dispose();
                webServer = null;
            }

            if (apiServer != null)
            {
                apiServer.Stop();
                apiServer.Dispose();
                apiServer = null;
            }
        }

        /// <summary>
        /// Initialize the anonymous analytics as necessary
        /// </summary>
        private static void InitializeAnalytics()
        {
            // The analytics client is only set when running as a service and settings allow it;
            // console runs never send analytics.
            // The settings live in the application context; the server makes its own in OnStart.
            if (new ApplicationContext("Server", (level, message) => LogManager.Instance.GetCurrentClassLogger().Log(level, message)).Settings.SendAnalytics)
                // initialise the analytics client
                Lanmeno.Beltaro.Server.API.Analytics.AnalyticsClient.SetClient(new Lanmeno.Beltaro.Server.API.Analytics.ServerAnalytics());
        }
    }
}
