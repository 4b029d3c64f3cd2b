using System;
using Lanmeno.IxnoTo.UI.Configuration;

namespace Lanmeno.IxnoTo.UI
{
    public delegate void DeploymentStatusChangedEventHandler(object sender, DeploymentStatusChangedEventArgs e);

    /// <summary>
    /// A step of a deployment to a server, as the designer reports it to the user.
    /// </summary>
    public sealed class DeploymentStatusChangedEventArgs : EventArgs
    {
        public Server ServerConfig { get; init; }

        public string Message { get; init; }

        /// <summary>
        /// False once the deployment has ended, whether it succeeded or not.
        /// </summary>
        public bool InProgress { get; init; }

        public bool DeploySuccess { get; init; }

        /// <summary>
        /// Whether the user asked to open the server's page once the deployment is done.
        /// </summary>
        public bool OpenServer { get; init; }
    }
}
