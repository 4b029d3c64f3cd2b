using System.Collections.Generic;
using System.ServiceModel;
using Lanmeno.Beltaro.Common.Sdk.Logging;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces
{
    /// <summary>
    /// Defines methods to interact with a solution host
    /// </summary>
    [ServiceContract]
    public interface ISolutionHost
    {
        /// <summary>
        /// Tests whether the solution host is alive
        /// </summary>
        /// <returns>True if the solution host is alive, false otherwise</returns>
        [OperationContract]
        bool IsAlive();

        /// <summary>
        /// Sets the solution logging level
        /// </summary>
        /// <param name="level">The level of detail to set in the logging</param>
        /// <remarks>
        /// The level should be set before StartSolution is called as logging
        /// commences immediately when a solution is started.
        /// </remarks>
        [OperationContract]
        void SetSolutionLoggingLevel(LogLevel level);

        /// <summary>
        /// Gets the process ID of the solution host
        /// </summary>
        /// <returns>The process ID of the solution host</returns>
        [OperationContract]
        int GetProcessID();

        /// <summary>
        /// Starts the specific solution.
        /// </summary>
        /// <remarks>
        /// Compiles the solution if necessary
        /// </remarks>
        /// <param name="solutionFilePath">Full path of the solution file path</param>
        /// <param name="settingsFilePath">Full path of the solution settings file path</param>
        /// <param name="binFolderPath">Full path of the bin folder path</param>
        /// <param name="logFolderPath">Full path of the log folder path</param>
        /// <param name="level">The level of detail to log</param>
        /// <param name="recompiled">True if a compile of the solution was executed, false otherwise</param>
        /// <param name="activeServices">An array of IDs of the services that should be activated</param>
        [OperationContract]
        void StartSolution(string solutionFilePath, string settingsFilePath, string binFolderPath, string logFolderPath, LogLevel level, out bool recompiled, string[] activeServices);

        /// <summary>
        /// Updates the values of exposed settings in the specified solution
        /// </summary>
        /// <param name="settingValues">A dictionary of the setting name to its new value</param>
        /// <returns>The new setting values, in case some of them were computed for</returns>
        [OperationContract]
        [FaultContract(typeof(RemoteException))]
        RemoteSetting[] UpdateSolutionSettingValues(IDictionary<string, string> settingValues);

        /// <summary>
        /// Gets the specified solution from the solution host
        /// </summary>
        /// <returns>A reference to the remoted solution</returns>
        [OperationContract]
        RemoteSolution GetSolution();

        /// <summary>
        /// Starts the specified service that must belong to the specified solution
        /// </summary>
        /// <param name="solutionFilePath">Full path of the solution file path</param>
        /// <param name="serviceId">The service id of the service that should be activated</param>
        /// <returns>True if the service was started, false otherwise</returns>
        [OperationContract]
        bool StartService(string solutionFilePath, string serviceId);

        /// <summary>
        /// Stops the specified service that must belong to the specified solution
        /// </summary>
        /// <param name="solutionFilePath">Full path of the solution file path</param>
        /// <param name="serviceId">The service id of the service that should be deactivated</param>
        /// <returns>True if the service was stopped, false otherwise</returns>
        [OperationContract]
        bool StopService(string solutionFilePath, string serviceId);

        /// <summary>
        /// Gets a dictionary of value for the process data, in the specified solution
        /// </summary>
        /// <param name="solutionFilePath">Full path of the solution file path</param>
        /// <param name="processId">The ID of the process</param>
        /// <returns>A dictionary of the process data name and value</returns>
        [OperationContract]
        [FaultContract(typeof(RemoteException))]
        IDictionary<string, object> GetProcessDataInDefaultValues(string solutionFilePath, string processId);

        /// <summary>
        /// Executes the specified process, in the specified solution
        /// </summary>
        /// <param name="solutionFilePath">Full path of the solution file path</param>
        /// <param name="processId">The ID of the process to execute</param>
        /// <param name="parameters">A dictionary that contains the parameter name and serialized value.</param>
        /// <param name="waitToFinish">Whether to wait for the process execution to finish</param>
        /// <returns>The ID of the process instance that was executed</returns>
        [OperationContract]
        [FaultContract(typeof(RemoteException))]
        string ExecuteProcess(string solutionFilePath, string processId, IDictionary<string, string> parameters, bool waitToFinish);

        /// <summary>
        /// Terminates the solution host
        /// </summary>
        [OperationContract]
        void TerminateHost();
    }
}
