using Lanmeno.Beltaro.Server.API.Analytics;
using Lanmeno.Beltaro.Server.API.Configuration;
using Lanmeno.Beltaro.Server.API.Interfaces;
using Lanmeno.Beltaro.SolutionHost.Interfaces;
using Lanmeno.Beltaro.Domain;
using System;

namespace Lanmeno.Beltaro.Server.API.Manager
{
    /// <summary>
    /// Command for starting a solution service
    /// </summary>
    internal class StartServiceCommand : ServiceModifierCommand
    {
        /// <summary>
        /// Creates a new instance of <see cref="StartServiceCommand" />
        /// </summary>
        /// <param name="serviceId">Identifier of the service to start.</param>
        /// <param name="user">User requesting the service to start.</param>
        public StartServiceCommand(string serviceId, string user)
            : base(serviceId, user) { }
        ///<inheritdoc />
        public override CommandType Type { get { return CommandType.StartService; } }

        /// <summary>Starts the specified service.</summary>
        /// <param name="runtimeInfo">The current runtime info in solution must be started.</param>
        /// <param name="communicationProxy">The solution host hosting initialized solution.</param>
        /// <param name="solutionInstanceToUpdate">(ref) Ensuing runtime (solution) instance after starting solution and invoking the service.</param>
        protected override void ExecuteCommand(SolutionRuntimeInfo runtimeInfo, ref SolutionHostProxy communicationProxy, ref RemoteSolution solutionInstanceToUpdate)
        {
            // The service type is read from the solution before starting, so analytics can name it
            // even when the start throws.
            ElicitServiceTypeFromSolution(solutionInstanceToUpdate);
            try
            {
                communicationProxy.StartService(runtimeInfo.SolutionFilePath, serviceId);
            }
            finally
            {
                // This runs whether or not the start succeeded, so the refreshed solution replaces
                // the caller's instance and the runtime state is saved even after a failed start.
                solutionInstanceToUpdate = communicationProxy.GetSolution();
                SaveRuntimeSolutionInfo(runtimeInfo, solutionInstanceToUpdate);
            }
        }

        /// <summary>Logs analytics in case of finishing command execution.</summary>
        /// <param name="analyticsClient">The analytics API client through which logging will be sent.</param>
        protected override void LogAnalyticsForFinish(IAnalytics analyticsClient)
        {
            // Starts requested by the system user are not recorded, so only user-initiated starts
            // count in analytics.
            if (User != SystemUser) analyticsClient.ServiceStarted(serviceType);
        }

        /// <summary>Logs analytics in case of exception thrown during command execution.</summary>
        /// <param name="analyticsClient">The analytics API client through which logging will be sent.</param>
        /// <param name="exception">The exception thrown.</param>
        protected override void LogAnalyticsForException(IAnalytics analyticsClient, Exception exception)
        {
            // Start errors from system-requested starts are skipped for the same reason; the
            // exception itself still propagates from the command.
            if (User != SystemUser) analyticsClient.ServiceException(serviceType, exception);
        }
    }
}
