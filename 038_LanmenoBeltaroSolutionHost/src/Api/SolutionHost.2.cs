using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Runtime.API;
using Lanmeno.Beltaro.Runtime.API.Extensions;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.SolutionHost.API.Helpers;
using Lanmeno.Beltaro.SolutionHost.API.Metrics;
using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.SolutionHost.API
{
    /// <summary>
    /// Service representing the Solution Host, exposing functionality for solution loading/execution via WCF
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class SolutionHost : ISolutionHost
    {
        private const string logFileName = "Solution_${shortdate}.txt";
        private const string serviceStartErrorFormat = "Error starting service {0}: {1}";
        private const int lockTimeoutMilliseconds = 30000;
        private static readonly Logger logger;
        private RemoteSolution solution = null;
        /// <summary>
        /// Null until StartSolution finishes successfully; along with solution and contextManager
        /// it is cleared again by StopSolution.
        /// </summary>
        private ContextLogger contextLogger = null;
        private ContextManager contextManager = null;
        /// <summary>
        /// The single monitor that serializes every WCF call touching the solution state. The
        /// service is a singleton with ConcurrencyMode.Multiple, so calls may arrive on several
        /// threads at once.
        /// </summary>
        private object lockObject = new object();
        private ExecutionLogger executionLogger = null;
        private MetricsQueueWriter metricsQueueWriter = null;
        private static readonly int processID;

        public delegate void OnTerminate();
        public delegate bool TryGetResolvedTypeNameHandler(string packageId, string typeName, out string resolvedTypeName);
        public event OnTerminate Terminated;

        /// <summary>
        /// Everything uses this as the loaded flag, so solution must be assigned only after the
        /// rest of the start-up state exists, and cleared first on stop.
        /// </summary>
        private bool IsLoaded { get { return solution != null; } }

        public SolutionHost()
        {
            solution = null;
            contextLogger = null;
            contextManager = null;
            // Checked first because UriParser.Register throws when the scheme is already
            // registered, which happens if a second host is constructed in the same process.
            if (!UriParser.IsKnownScheme("pack"))
            {
                // Register a generic Uri parser for pack scheme, allowing creation of pack URIs (especially ones with relative paths)
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            }
        }

        static SolutionHost()
        {
            logger = LogManager.Instance.GetCurrentClassLogger();
            processID = Process.GetCurrentProcess().Id;

            // Create a WPF Application object if one doesn't exist. 
            // These are needed to enable resolution of pack URIs within assemblies (e.g. when using XAML functionality).
            if (System.Windows.Application.Current == null)
            {
                // Creating it sets Application.Current. The instance is deliberately not kept, and
                // a process may hold only one, which is why the null check above is needed.
                new Application();
            }
        }

        public bool IsAlive()
        {
            return true;
        }

        public void SetSolutionLoggingLevel(LogLevel level)
        {
            try
            {
                logger.Log(LogLevel.Info, "SetSolutionLoggingLevel. level: {0}", level);

                // Every GetLockObject call waits at most lockTimeoutMilliseconds (30 seconds) and
                // then throws, so a long-running call can cause other calls to fail.
                using (GetLockObject())
                {
                    ValidateSolutionLoaded();

                    if (contextLogger == null)
                    {
                        throw new ArgumentNullException(nameof(contextLogger));
                    }

                    contextLogger.SetLoggingLevel(level);
                }
            }
            catch (Exception exception)
            {
                HandleError(exception, nameof(SetSolutionLoggingLevel), level);
            }
        }
        public int GetProcessID()
        {
            return processID;
        }

        /// <summary>
        /// Get the package repository checksum for determining whether recompilation of the Solution is necessary.
        /// </summary>
        public Func<String> GetPackageRepositoryChecksum { get; set; }

        /// <summary>
        /// Delegate function for attempting to resolve a component type name. Primarily, won't resolve types not registered in the toolbox, e.g. function/service types.
        /// </summary>
        public TryGetResolvedTypeNameHandler TryGetResolvedTypeName { get; set; }
        
        /// <summary>
        /// If no delegate is set this yields an empty string, and that value is what gets compared
        /// against the saved checksum.
        /// </summary>
        private string PackageRepositoryChecksum => GetPackageRepositoryChecksum?.Invoke() ?? string.Empty;

        /// <summary>
        /// Start the Solution with the given file path
        /// </summary>
        /// <param name="solutionFilePath">Solution file path</param>
        /// <param name="settingsFilePath">Settings file path, or empty string for the Solution-specific settings</param>
        /// <param name="level">Logging level</param>
        /// <param name="recompiled">Whether the Solution was recompiled</param>
        public void StartSolution(string solutionFilePath, string settingsFilePath, string binFolderPath, string logFolderPath, LogLevel level, out bool recompiled, string[] activeServices)
        {
            // Out parameters must be assigned before any throw, so the caller sees false if
            // loading fails early.
            recompiled = false;

            try
            {
                logger.Log(LogLevel.Info, "StartSolution. solutionFilePath: {0}, settingsFilePath: {1}, binFolderPath: {2}, logFolderPath: {3}, level: {4}, activeServices: {5}", solutionFilePath, settingsFilePath, binFolderPath, logFolderPath, level, activeServices);

                using (GetLockObject())
                {
                    // A second start is rejected rather than replacing the running solution. The
                    // caller has to terminate the host first.
                    if (IsLoaded)
                        throw new Exception($"Solution [{solution.Name}] already loaded.");

                    // Registered before loading or recompiling so that assemblies in the bin
                    // folder can be resolved while the solution is compiled or created.
                    AssemblyHelpers.RegisterResolvePaths(binFolderPath);

                    // Initialize the log target and logging level
                    LogManager.Instance.InitializeLogTarget("solutionlog", Path.Combine(logFolderPath, logFileName), null, true);
                    contextLogger = new ContextLogger("solutionlog", level);

                    // Instantiate the context manager
                    contextManager = new ContextManager();

                    // A change either to the solution sources or to the installed plugin
                    // repository checksum forces a full rebuild instead of reusing the binaries.
                    if (ChecksumHelper.ShouldRecompile(solutionFilePath, binFolderPath, PackageRepositoryChecksum))
                    {
                        // Recompile the Solution, overwriting previous binaries if they exist
                        solution = RecompileAndSaveChecksum(solutionFilePath, settingsFilePath, binFolderPath, PackageRepositoryChecksum, contextManager, activeServices);
                        recompiled = true;
                    }
                    else
                    {
                        // Load solution settings
                        Settings settings;
                        // LoadSettings rethrows through HandleError, so a settings file that
                        // cannot be read aborts the start.
                        LoadSettings(settingsFilePath, out settings);

                        // Create a RemoteSolution object from the binaries
                        solution = RemoteSolutionHelper.CreateFromExisting(solutionFilePath, settingsFilePath, binFolderPath, contextManager, activeServices, settings);

                        recompiled = false;
                    }

                    // Set IsStarted flags for all services
                    foreach (var nextService in solution.Projects.SelectMany(p => p.Services))
                    {
                        // Services are active only if their Id appears in activeServices. A null
                        // or empty array therefore leaves every service inactive.
                        nextService.IsActive = activeServices != null && activeServices.Any(s => s == nextService.Id);
                    }

                    // Add a handler to the LogEvent for each new process and service context, so that we can log the events
                    contextManager.ProcessContextCreated += contextManager_ProcessContextCreated;
                    // These handlers are attached after the solution is created. Contexts created
                    // during creation or recompilation do not receive log handlers.
                    contextManager.ServiceContextCreated += contextManager_ServiceContextCreated;

                    // Create the metrics logger and queue writer for logging execution metrics to the database, and start it
                    executionLogger = new ExecutionLogger(solution);
                    metricsQueueWriter = new MetricsQueueWriter(executionLogger);
                    // If anything above throws, the fields assigned so far stay set. In
                    // particular, once solution is non-null, IsLoaded reports true.
                    metricsQueueWriter.Start();
                }
            }
            catch (Exception exception)
            {
                HandleError(exception, nameof(StartSolution), solutionFilePath, settingsFilePath, binFolderPath, logFolderPath, level);
            }
        }

        /// <summary>
        /// Update setting values in the solution
        /// </summary>
        /// <param name="settingValues">Solution setting values</param>
        public RemoteSetting[] UpdateSolutionSettingValues(IDictionary<string, string> settingValues)
        {
            try
            {
                logger.Log(LogLevel.Info, "UpdateSolutionSettingValues. settingValues: {0}", settingValues);

                using (GetLockObject())
                {
                    ValidateSolutionLoaded();

                    // Load the Solution and get the expected setting database values ready for exporting
                    Solution solution;
                    // This reloads the domain solution from disk for its setting definitions. The
                    // local variable shadows the field, which is why this.solution is used for the
                    // remote copy.
                    LoadSolution(this.solution.FilePath, out solution);
                    List<string> validationErrorMessages;
                    if (!SolutionSettingsHelper.ValidateValues(solution.Settings, settingValues, out validationErrorMessages))
                    {
                        // The messages are joined by newlines so that every validation failure
                        // reaches the client in a single fault message.
                        throw new Exception(string.Join(Environment.NewLine, validationErrorMessages));
                    }
                    var settings = SolutionSettingsHelper.GetServerSettings(solution.Settings, settingValues);

                    // Save settings to the file
                    SolutionSettingsHelper.SaveSettings(this.solution.SettingsFilePath, settings);

                    // Make sure the Studio Host refreshes the setting values for each project
                    RemoteProjectHelper.RefreshSettingValues(settings.ToSettingValues());

                    // Update our setting values in the remote object, returning to the client so that it can update its local copy
                    return (this.solution.Settings = RemoteSettingHelper.CreateNew(solution.Settings, settings));
                }
            }
            catch (Exception exception)
            {
                // This always throws a FaultException, so the return below is never reached. It is
                // there only because the compiler requires one.
                HandleRemoteExceptionError(exception, nameof(UpdateSolutionSettingValues), settingValues);
                return null;
            }
        }

        /// <summary>
        /// Get the currently loaded Solution
        /// </summary>
        /// <returns>Remote solution</returns>
        public RemoteSolution GetSolution()
        {
            try
            {
                using (GetLockObject())
                {
                    if (!IsLoaded)
                    {
                        return null;
                    }

                    // Re-fetch service running status and errors for all services
                    RemoteSolutionHelper.RefreshServicesRunning(solution);

                    // Get warnings for services with failed attempts to start
                    solution.Warnings = solution.Projects.SelectMany(p => p.Services.Where(s => !string.IsNullOrEmpty(s.ErrorMessage)).Select(s => string.Format(serviceStartErrorFormat, s.Name, s.ErrorMessage))).ToArray();

                    // IsLoaded cannot change while the lock is held, so this always returns
                    // solution.
                    return IsLoaded ? solution : null;
                }
            }
            catch (Exception exception)
            {
                // HandleError throws, so this wraps and rethrows. Null is returned only when no
                // solution is loaded.
                HandleError(exception);
                return null;
            }
        }

        /// <summary>
        /// Start a service
        /// </summary>
        /// <param name="solutionFilePath">Solution file path</param>
        /// <param name="serviceId">Service ID</param>
        public bool StartService(string solutionFilePath, string serviceId)
        {
            try
            {
                logger.Log(LogLevel.Info, "StartService. solutionFilePath: {0}, serviceId: {1}", solutionFilePath, serviceId);

                using (GetLockObject())
                {
                    ValidateSolutionLoaded();

                    var serviceInfo = RemoteSolutionHelper.FindService(solution, serviceId);
                    string serviceName = serviceInfo.Service.Name;

                    logger.Log(LogLevel.Debug, "StartService. Starting service [{0}]", serviceName);

                    try
                    {
                        RemoteSolutionHelper.StartService(solution, solutionFilePath, serviceInfo);
                        // A successful start clears any earlier failure message, so GetSolution
                        // stops reporting it as a warning.
                        serviceInfo.Service.ErrorMessage = null;
                    }
                    catch (Exception exception)
                    {
                        // The failure is recorded before rethrowing, so that GetSolution lists it
                        // in Warnings. Using throw exception resets the stack trace.
                        serviceInfo.Service.ErrorMessage = exception.Message;
                        throw exception;
                    }

                    logger.Log(LogLevel.Debug, "StartService. Service [{0}] started", serviceName);

                    return true;
                }
            }
            catch (Exception exception)
            {
                HandleError(exception, nameof(StartService), solutionFilePath, serviceId);
                return false;
            }
        }

        /// <summary>
        /// Stop a service
        /// </summary>
        /// <param name="solutionFilePath">Solution file path</param>
        /// <param name="serviceId">Service ID</param>
        public bool StopService(string solutionFilePath, string serviceId)
        {
            try
            {
                logger.Log(LogLevel.Info, "StopService. solutionFilePath: {0}, serviceId: {1}", solutionFilePath, serviceId);

                using (GetLockObject())
                {
                    ValidateSolutionLoaded();

                    var serviceInfo = RemoteSolutionHelper.FindService(solution, serviceId);

                    logger.Log(LogLevel.Debug, "StopService. Stopping service [{0}]", serviceInfo.Service.Name);

                    RemoteSolutionHelper.StopService(solution, solutionFilePath, serviceInfo);
                    serviceInfo.Service.ErrorMessage = null;

                    logger.Log(LogLevel.Debug, "StopService. Service [{0}] stopped", serviceInfo.Service.Name);

                    return true;
                }
            }
            catch (Exception exception)
            {
                HandleError(exception, nameof(StopService), solutionFilePath, serviceId);
                return false;
            }
        }

        /// <summary>
        /// Get all process data items (i.e. Process In/Out) for the given process, paired with default values
        /// </summary>
        /// <param name="solutionFilePath">Solution file path</param>
        /// <param name="processId">Process ID</param>
        public IDictionary<string, object> GetProcessDataInDefaultValues(string solutionFilePath, string processId)
        {
            try
            {
                using (GetLockObject())
                {
                    ValidateSolutionLoaded();

                    var processInfo = RemoteSolutionHelper.FindProcess(solution, processId);

                    return RemoteSolutionHelper.GetProcessDataInDefaultValues(solution, solutionFilePath, processInfo);
                }
            }
            catch (Exception exception)
            {
                HandleRemoteExceptionError(exception, nameof(GetProcessDataInDefaultValues), solutionFilePath, processId);
                return null;
            }
        }

        /// <summary>
        /// Execute a process
        /// </summary>
        /// <param name="solutionFilePath">Solution file path</param>
        /// <param name="processId">Process ID</param>
        /// <param name="parameters">Name-value pairs of parameters to pass to the process</param>
        /// <param name="waitToFinish">Whether to wait to finish execution</param>
        /// <returns>Process Execution ID</returns>
        public string ExecuteProcess(string solutionFilePath, string processId, IDictionary<string, string> parameters, bool waitToFinish)
        {
            try
            {
                logger.Log(LogLevel.Info, "ExecuteProcess. solutionFilePath: {0}, processId: {1}, parameter: {2}, waitToFinish: {3}", solutionFilePath, processId, parameters, waitToFinish);

                // This only waits until the lock is free and then releases it before executing.
                // Process runs therefore happen outside the lock and may overlap each other and
                // later calls.
                WaitForNoLocks();
                ValidateSolutionLoaded();

                // The solution field is read without holding the lock, so a concurrent stop can
                // set it to null after the validation above.
                var processInfo = RemoteSolutionHelper.FindProcess(solution, processId);

                return RemoteSolutionHelper.ExecuteProcess(solution, solutionFilePath, processInfo, parameters, waitToFinish);
            }
            catch (AggregateException aggregateException)
            {
                // Capture the exception text from all aggregated exceptions and throw a new exception with this
                // If we don't do this, faults serialized across WCF boundary will have no content
                var exceptionText = string.Empty;
                bool firstException = true;
                // Returning true marks every inner exception as handled, so Handle itself does not
                // rethrow. The new exception below carries the joined messages.
                aggregateException.Handle(exception =>
                {
                    exceptionText += (firstException ? string.Empty : Environment.NewLine) + exception.Message;
                    firstException = false;
                    logger.Log(LogLevel.Error, "SolutionHost.ExecuteProcess(): {0}", exception);
                    return true;
                });
                // This throw happens inside a catch clause, so the sibling catch (Exception) does
                // not handle it. It leaves without being converted to a fault.
                throw new Exception(exceptionText);
            }
            catch (Exception exception)
            {
                // Compose remote exception and throw a fault because we're back in almighty WCF land and
                // we need the remote (client) side to know the type of exception it is handling
                //(we're also passing on some important properties that are otherwise lost in the standard serialization).
                HandleRemoteExceptionError(exception, nameof(ExecuteProcess), solutionFilePath, processId, parameters, waitToFinish);
                return null;
            }
        }

        /// <summary>
        /// Terminate the Solution Host
        /// </summary>
        public void TerminateHost()
        {
            // This waits for in-flight locked calls to finish before stopping. Terminated is
            // raised even if StopSolution throws.
            try
            {
                WaitForNoLocks();
                StopSolution();
            }
            finally
            {
                Terminated?.Invoke();
            }
        }

        /// <summary>
        /// Stop the currently-loaded Solution, cleaning up all resources
        /// </summary>
        private void StopSolution()
        {
            try
            {
                using (GetLockObject())
                {
                    // Only do something if there is a Solution loaded
                    if (IsLoaded)
                    {
                        try
                        {
                            // Stop all services
                            RemoteSolutionHelper.StopServices(solution);
                        }
                        finally
                        {
                            // Unload the solution
                            solution = null;
                            // The context event handlers stay attached to this contextManager, which
                            // is simply dropped.
                            contextManager = null;
                            contextLogger = null;
                            executionLogger = null;
                            if (metricsQueueWriter != null)
                            {
                                // The writer is stopped after executionLogger has been cleared. Any
                                // process contexts still referencing the logger keep their own handler
                                // reference.
                                metricsQueueWriter.Stop();
                                metricsQueueWriter = null;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HandleError(exception);
            }
        }

        /// <summary>
        /// Load the Solution of the given file path
        /// </summary>
        /// <param name="solutionFilePath">Solution file path</param>
        /// <returns>Loaded solution (SolutionHost.Domain)</returns>
        private void LoadSolution(string solutionFilePath, out Solution solution)
        {
            solution = null;

            try
            {
                // Load the Solution in the old Domain format (i.e. with Domain Services)
                using (IBeltaroFile file = Factory.Open(solutionFilePath))
                {
                    // This throws NullReferenceException if TryGetResolvedTypeName was never
                    // assigned, because Invoke is bound when the delegate is built.
                    Store store = new Store(file) { TryResolveType = new Store.TryResolveTypeHandler(TryGetResolvedTypeName.Invoke) };
                    solution = store.Load();
                }

                // Check for missing packages
                if (solution.MissingPackages.Any())
                {
                    // Special case for missing packages with PackageId = "Unknown"
                    if (solution.MissingPackages.First().PackageId == "Unknown")
                    {
                        throw new Exception("Could not load solution. It contains functions/services not installed via any Plugin: " +
                            string.Join(", ", solution.MissingPackages.First().UsedComponentTypes.Select(t => t.Substring(0, t.IndexOf(',')))));
                    }
                    else
                    {
                        throw new Exception("Could not load solution. It contains references to the following Plugins that have not been installed: " +
                            string.Join(", ", solution.MissingPackages.Select(p => p.PackageName)));
                    }
                }

                // Solutions don't really have a Name anymore (we use the filename), but we need to set it for backwards compatibility
                solution.Name = Path.GetFileNameWithoutExtension(solutionFilePath);
            }
            catch (Exception exception)
            {
                // HandleError always throws, so the out value is never used after a failure.
                HandleError(exception, nameof(LoadSolution), solutionFilePath);
            }
        }

        private static void LoadSettings(string settingsFilePath, out Settings settings)
        {
            try
            {
                settings = SolutionSettingsHelper.LoadSettings(settingsFilePath);
            }
            catch (Exception exception)
            {
                settings = null;
                HandleError(exception, nameof(LoadSettings), settingsFilePath);
            }
        }

        /// <summary>
        /// Validate that a Solution is loaded and if not, throw an exception
        /// </summary>
        private void ValidateSolutionLoaded()
        {
            if (!IsLoaded)
            {
                throw new Exception("No solution is loaded.");
            }
        }

        #region Event handlers

        private void contextManager_ServiceContextCreated(IServiceContext newServiceContext)
        {
            // contextLogger is read when the event fires. If the solution has been stopped since,
            // this dereferences null.
            newServiceContext.LogEvent += contextLogger.ServiceLog;
        }

        private void contextManager_ProcessContextCreated(IProcessContext newProcessContext)
        {
            newProcessContext.LogEvent += contextLogger.ProcessLog;

            // Add execution logger handler if it exists
            if (executionLogger != null)
            {
                // executionLogger is checked per context, so contexts created after StopSolution
                // get only the context logger.
                newProcessContext.LogEvent += executionLogger.ProcessLog;
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Re-compiles the Solution and saves the new binary checksums
        /// </summary>
        /// <param name="solutionFilePath">Solution file path</param>
        /// <param name="settingsFilePath">Settings file path</param>
        /// <param name="binPath">Path to binary folder</param>
        /// <param name="packageRepositoryChecksum">Package repository checksum</param>
        /// <param name="contextManager">Context Manager</param>
        /// <param name="activeServices">Active services</param>
        /// <returns>Newly compiled and saved Remote Solution</returns>
        private RemoteSolution RecompileAndSaveChecksum(string solutionFilePath, string settingsFilePath, string binPath, string packageRepositoryChecksum, ContextManager contextManager, string[] activeServices)
        {
            // Load and compile the solution with its settings
            Solution solution;
            LoadSolution(solutionFilePath, out solution);
            Settings settings;
            LoadSettings(settingsFilePath, out settings);
            
            RemoteSolution remoteSolution = RemoteSolutionHelper.CreateNew(solution, solutionFilePath, settingsFilePath, binPath, contextManager, activeServices, settings);
            
            // Save new binary checksum file
            ChecksumHelper.Save(solutionFilePath, binPath, packageRepositoryChecksum);

            return remoteSolution;
        }

        private LockObject GetLockObject()
        {
            return new LockObject(lockObject);
        }

        /// <summary>
        /// Ensures that there are no usages of the lock object currently in effect before returning the caller's execution
        /// </summary>
        /// <remarks>In practicality, the given lock objet should typically be the only usage from WCF calls, so this method serves the purpose</remarks>
        private void WaitForNoLocks()
        {
            // lockTaken is set only after AcquireLock returns. A timeout throws without entering
            // the monitor, so the finally block must not call Exit.
            bool lockTaken = false;
            try
            {
                AcquireLock(lockObject);
                lockTaken = true;
            }
            finally
            {
                if (lockTaken)
                {
                    // Release object before returning from the method
                    Monitor.Exit(lockObject);
                }
            }
        }

        private static void AcquireLock(object lockObject)
        {
            bool lockTaken = false;
            // Monitor.TryEnter is reentrant, so a thread that already holds the lock enters again
            // at once, and every entry needs a matching Exit.
            Monitor.TryEnter(lockObject, lockTimeoutMilliseconds, ref lockTaken);
            if (!lockTaken)
            {
                throw new Exception("Could not acquire a lock in the specified time.");
            }
        }

        /// <summary>
        /// Convert the exception to a FaultException and handle remotely on the client
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <param name="methodName">Method name</param>
        /// <param name="parameters">Method arguments</param>
        private static void HandleRemoteExceptionError(Exception exception, [CallerMemberName] string methodName = null, params object[] parameters)
        {
            logger.Log(LogLevel.Error, "HandleRemoteExceptionError. exception: {0}, methodName: {1}, parameters: {2}", exception, methodName, parameters);

            // Compose remote exception and throw a fault because we're back in almighty WCF land and we need the remote (client) side to know the type of exception it is handling
            // (we're also passing on some important properties that are otherwise lost in the standard serialization)
            throw new FaultException<RemoteException>(RemoteExceptionHelper.Create(exception), new FaultReason(exception.Message));
        }

        private static void HandleError(Exception exception, [CallerMemberName] string methodName = null, params object[] parameters)
        {
            logger.Log(LogLevel.Error, "HandleError. exception: {0}, methodName: {1}, parameters: {2}", exception, methodName, parameters);

            // The original exception is kept as the inner exception. The outer message names only
            // the failing method.
            throw new Exception($"{methodName} failed", exception);
        }

        #endregion

        #region LockObject

        /// <summary>
        /// Helper class that locks a given object using a pre-defined timeout and releases it when Dispose() is called
        /// Designed for usage in a block scope, e.g.
        /// using (GetLockObject())
        /// {
        ///
        /// }
        /// </summary>
        private class LockObject : IDisposable
        {
            private object lockObject;

            public LockObject(object lockObject)
            {
                // The field is assigned before the acquire attempt. If the acquire times out, the
                // constructor throws, no instance reaches using, and Dispose is never called.
                AcquireLock(this.lockObject = lockObject);
            }

            /// <summary>
            /// Release the lock
            /// </summary>
            public void Dispose()
            {
                // Dispose must be called exactly once per successful construction. A second call
                // throws SynchronizationLockException.
                Monitor.Exit(lockObject);
            }
        }

        #endregion
    }
}
