using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.SolutionHost.API
{
    /// <summary>
    /// Listener responsible for setting up the Solution Host for inter-process communication with the Studio Host
    /// </summary>
    public class Listener
    {
        private ServiceHost serviceHost;

        public delegate void OnListenerStopped();
        public event OnListenerStopped ListenerStopped;

        public Listener()
        {
            Started = false;
            serviceHost = null;
            SolutionHostController = null;
        }

        /// <summary>
        /// Whether the Solution Host process is currently running
        /// </summary>
        public bool Started { get; private set; }

        /// <summary>
        /// Solution Host's controller object, on which the Studio Host makes remote calls
        /// </summary>
        public SolutionHost SolutionHostController { get; private set; }

        /// <summary>
        /// Start the SolutionHost
        /// </summary>
        /// <param name="solutionNamedPipeGuid">Solution named pipe GUID</param>
        public void Start(string solutionNamedPipeGuid)
        {
            // A Listener starts only once per Started cycle. After Stop it can be started again,
            // and a new SolutionHost and ServiceHost are created.
            if (Started)
            {
                throw new Exception("Service is already started.");
            }

            // Instantiate host controller object and handle terminate event
            SolutionHostController = new SolutionHost();
            SolutionHostController.Terminated += hostController_Terminated;

            // Configure named pipe that uses .NET binary serialization of ServiceModel.Message objects
            // This is quicker than the default serialization and supports enum values
            var uri = new Uri("net.pipe://localhost/SolutionHost/" + solutionNamedPipeGuid);
            // The singleton instance is passed in, which requires InstanceContextMode.Single on
            // the service. The base address list is empty because the endpoint uses an absolute
            // uri.
            serviceHost = new ServiceHost(SolutionHostController, new Uri[] { });
            var binding = new NetNamedPipeBinding();
            // Streamed transfer avoids buffering whole messages on the named pipe.
            binding.TransferMode = TransferMode.Streamed;
            serviceHost.AddServiceEndpoint(typeof(ISolutionHost), binding, uri);

            // Open the pipe
            // Will listen for calls from an external client until closed
            serviceHost.Open();

            // Mark this object as started
            Started = true;
        }

        private void hostController_Terminated()
        {
            if (Started)
            {
                // Running from a separate thread so that the Stop method can invoke a remote call to this SolutionHost (for terminating)
                Task.Factory.StartNew(() => Stop());
            }
        }

        /// <summary>
        /// Stop the SolutionHost
        /// </summary>
        public void Stop()
        {
            if (!Started)
            {
                throw new Exception("Service is not started.");
            }

            // Close the service host
            if (serviceHost != null)
            {
                // Close waits for calls still in progress to complete before returning.
                serviceHost.Close();
                serviceHost = null;
            }

            // Clear host controller object
            SolutionHostController = null;

            // Mark this object as stopped, and let any listeners know that the listener has stopped
            Started = false;

            if (ListenerStopped != null)
            {
                ListenerStopped();
            }
        }
    }
}
