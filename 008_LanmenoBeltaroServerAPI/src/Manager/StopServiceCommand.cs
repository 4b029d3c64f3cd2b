using Lanmeno.Beltaro.Server.API.Analytics;
using Lanmeno.Beltaro.Server.API.Interfaces;
using Lanmeno.Beltaro.SolutionHost.Interfaces;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Server.API.Manager
{
    /// <summary>
    /// Command for stopping a solution service
    /// </summary>
    internal class StopServiceCommand : ServiceModifierCommand
    {
        /// <summary>
        /// Creates a new instance of the <see cref="StopServiceCommand" />
        /// </summary>
        /// <param name="serviceId">Identifier of the service to stop.</param>
        /// <param name="user">User requesting the service to stop.</param>
        public StopServiceCommand(string serviceId, string user)
            : base(serviceId, user) { }

        ///<inheritdoc />
        public override CommandType Type { get { return CommandType.StopService; } }

        /// <summary>Stops the specified service.</summary>
        /// <param name="runtimeInfo">The current runtime info in solution must be stopped.</param>
        /// <param name="communicationProxy">The solution host hosting initialized solution.</param>
        /// <param name="solutionInstanceToUpdate">(ref) Ensuing runtime (solution) instance after stopping the service.</param>
        protected override void ExecuteCommand(SolutionRuntimeInfo runtimeInfo, ref SolutionHostProxy communicationProxy, ref RemoteSolution solutionInstanceToUpdate)
        {
            // The service type is captured from the solution as it stood before the stop, for the
            // stop analytics event.
            ElicitServiceTypeFromSolution(solutionInstanceToUpdate);
            communicationProxy.StopService(runtimeInfo.SolutionFilePath, serviceId);
            // Unlike starting, there is no finally here: if stopping throws, the solution is
            // neither refreshed nor saved.
            solutionInstanceToUpdate = communicationProxy.GetSolution();
            SaveRuntimeSolutionInfo(runtimeInfo, solutionInstanceToUpdate);
        }
       
        /// <summary>Logs analytics in case of finishing command execution.</summary>
        /// <param name="analyticsClient">The analytics API client through which logging will be sent.</param>
        protected override void LogAnalyticsForFinish(IAnalytics analyticsClient)
        {
            // Every stop is recorded, including those requested by the system user, because no
            // user check is made here.
            analyticsClient.ServiceStopped(serviceType);
        }
    }
}
