using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
#if WINDOWS
using System.Windows;
#endif
using Lanmeno.Beltaro.Common.Sdk;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Plugin;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Persistence.Helpers;
using Lanmeno.Beltaro.Persistence.ServerSupport;
using Lanmeno.Beltaro.Runtime.Api;
using Lanmeno.Beltaro.Runtime.Metrics;
using Lanmeno.Beltaro.Runtime.Sdk;
using Lanmeno.Beltaro.SolutionHost.Api.Helpers;
using Lanmeno.Beltaro.SolutionHost.Api.Model;
using Service = Lanmeno.Beltaro.SolutionHost.Api.Model.Service;
using Solution = Lanmeno.Beltaro.SolutionHost.Api.Model.Solution;
using Setting = Lanmeno.Beltaro.SolutionHost.Api.Model.Setting;
using ProcessOutcome = Lanmeno.Beltaro.SolutionHost.Api.Model.ProcessOutcome;

namespace Lanmeno.Beltaro.SolutionHost.Api
{
	/// <summary>
	/// Provides APIs to manage a Solution Host.
	/// </summary>
	public sealed class SolutionHost : IDisposable
	{
		/// <summary>
		/// Event handler type for the <see cref="Terminated"/> event.
		/// </summary>
		public delegate void OnTerminate();

		private readonly object lockObject = new();
		private readonly IApplicationContext context;
		private readonly PackageLoadContextProvider packageLoadContextProvider;

		private CompiledSolution compiledSolution;
		private ContextLogger contextLogger;
		private ContextManager contextManager;
		private MetricsManager metricsManager;
		private SolutionDependencyManager solutionDependencyManager;
		private PluginManager pluginManager;
		private PackageAssembliesLoadingScope packageAssembliesLoadingScope;

		private static readonly Logger logger;

		private const string LogFileName = "Solution_${shortdate}.txt";

		// The server hosts several solutions in its process: each host logs its solution to a
		// target of its own.
		private readonly string solutionLogTargetName = "solutionlog" + Guid.NewGuid().ToString("N");

		/// <summary>
		/// Delegate to handle TryGetResolvedTypeNameHandler events
		/// </summary>
		/// <param name="packageId">Name of the persistence assembly</param>
		/// <param name="typeName">The type as it is stored in the solution</param>
		/// <param name="resolvedTypeName">The resolved type name</param>
		/// <returns>True if event handled properly</returns>
		public delegate bool TryGetResolvedTypeNameHandler(string packageId, string typeName, out string resolvedTypeName);

		/// <summary>
		/// Raised when the Solution Host has been terminated.
		/// </summary>
		public event OnTerminate Terminated;

		/// <summary>
		/// Initializes a new instance of the <see cref="SolutionHost"/> class with the specified <see cref="IApplicationContext"/>.
		/// </summary>
		/// <param name="context">An application context used to determine application paths.</param>
		/// <param name="packageLoadContextProvider">A package load context provider used to create plugin package load contexts.</param>
		public SolutionHost(IApplicationContext context, PackageLoadContextProvider packageLoadContextProvider)
		{
			this.context = context
				?? throw new ArgumentNullException(nameof(context));

			this.packageLoadContextProvider = packageLoadContextProvider
				?? throw new ArgumentNullException(nameof(packageLoadContextProvider));
		}

		static SolutionHost()
		{
			// Initialize logger instance
			logger = LogManager.Instance.GetCurrentClassLogger();

#if WINDOWS
			// Ensures those DLLs that require a WPF application can be loaded
			if (Application.Current == null)
				_ = new Application();
#endif

			// Ensure pack URLs can be parsed
			if (!UriParser.IsKnownScheme("pack"))
				UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
		}

		/// <summary>
		/// Gets a value which indicates if a solution has been loaded.
		/// </summary>
		private bool IsLoaded => compiledSolution != null;

		#region Public methods

		/// <summary>
		/// Disposes the Solution Host.
		/// </summary>
		public void Dispose()
		{
			// Dispose waits for any lock holder to finish before stopping. StopSolution then takes
			// the lock itself.
			Locking.WaitForNoLocks(lockObject);

			StopSolution();

			// Terminated is raised even if nothing was loaded.
			Terminated?.Invoke();
		}

		/// <summary>
		/// Sets the logging level for the loaded solution.
		/// </summary>
		/// <param name="level">The log level required.</param>
		public void SetSolutionLoggingLevel(LogLevel level)
		{
			try
			{
				logger.Log(LogLevel.Information, "{0}. level: {1}", nameof(SetSolutionLoggingLevel), level);

				using (GetLockObject())
				{
					ValidateSolutionLoaded();

					// This is only reached while loaded, so a null logger means loading did not
					// finish the logger step.
					if (contextLogger == null)
						throw new ArgumentNullException($"{nameof(contextLogger)}");

					contextLogger.SetLoggingLevel(level);
				}
			}
			catch (Exception ex)
			{
				HandleError(ex, nameof(SetSolutionLoggingLevel), level);
			}
		}

		/// <summary>
		/// Starts a solution running.
		/// </summary>
		/// <param name="solutionFilePath">The path of the solution archive file.</param>
		/// <param name="settingsFilePath">The path of the server settings file.</param>
		/// <param name="binFolderPath">The path of the server bin folder.</param>
		/// <param name="logFolderPath">The path of the server log folder.</param>
		/// <param name="metricsFolderPath">The path of the server metrics folder.</param>
		/// <param name="packagesFolderPath">The path of the server packages folder.</param>
		/// <param name="level">The log level to store in.</param>
		/// <param name="activeServices">The Ids of active services to be auto-started if auto-starting is enabled, or started if not.</param>
		/// <param name="autoStartServices">True to auto start all services.</param>
		/// <param name="currentServices">The Ids of services that are currently running.</param>
		/// <param name="recompiled">True if the solution had to be recompiled when it was loaded, otherwise false.</param>
		public void StartSolution(string solutionFilePath, string settingsFilePath, string binFolderPath, string logFolderPath,
			string metricsFolderPath, string packagesFolderPath, LogLevel level, string[] activeServices,
			bool autoStartServices, string[] currentServices, out bool recompiled)
		{
			recompiled = false;

			try
			{
				logger.Log(LogLevel.Information, "{0}. " +
					"solutionFilePath: {1}, " +
					"settingsFilePath: {2}, " +
					"binFolderPath: {3}, " +
					"logFolderPath: {4}, " +
					"metricsFolderPath: {5}, " +
					"packagesFolderPath: {6}, " +
					"level: {7}, " +
					"activeServices: {8}",
					nameof(StartSolution),
					solutionFilePath,
					settingsFilePath,
					binFolderPath,
					logFolderPath,
					metricsFolderPath,
					packagesFolderPath,
					level,
					activeServices);

				using (GetLockObject())
				{
					// A second start while a solution is loaded fails. The host must be stopped
					// through Dispose before it can load again.
					if (IsLoaded)
						throw new Exception($"Solution [{compiledSolution.Solution.Name}] already loaded.");

					// These managers are created before the IsLoaded check can become true, so a
					// failure later in this block leaves them assigned while compiledSolution
					// stays null. A retry then replaces them.
					solutionDependencyManager = CreateSolutionDependencyManager(packagesFolderPath);
					pluginManager = CreatePluginManager(packagesFolderPath);
					packageAssembliesLoadingScope = PackageAssembliesLoadingScopeHelpers.Create(solutionDependencyManager, pluginManager);

					// The folder name uses the current tick count, so each start unpacks into a
					// new temp folder. Nothing in this class deletes it later.
					var extractionFolderPath = GetNewExtractionFolder();

					// Extract solution so that we can read its metadata
					Deployment.Extract(solutionFilePath, extractionFolderPath);

					var extractedSolutionFilePath = SolutionSummary.GetSolutionFile(extractionFolderPath);
					var solutionMetadata = SolutionMetadata.Load(extractedSolutionFilePath);
					var solutionPackageInfo = solutionMetadata.GetUpdatedSolutionPackageInfo(context);

					// Dependencies are registered before plugins are restored, and plugin
					// persistence types are registered before the solution is read, because the
					// reader is given the plugin manager.
					RegisterSolutionDependencies(solutionPackageInfo);
					RestorePackages(solutionPackageInfo);

					var solutionReader = new SolutionReader(extractedSolutionFilePath, new SecretLoader(settingsFilePath), pluginManager);

					// The checksum comparison runs only after packages are restored, so a compile
					// sees the solution's plugins and dependencies already registered.
					var shouldRecompile = ShouldRecompile(solutionFilePath, binFolderPath);

					if (shouldRecompile)
					{
						var solutionCompilation = new SolutionCompilation(solutionReader, binFolderPath);

						solutionCompilation.Compile();

						ChecksumHelper.Save(solutionFilePath, binFolderPath, context);
					}
					else
					{
						// Only the branch that skips recompiling loads the solution, sets up
						// logging and starts metrics. After a recompile the host stays unloaded
						// and the caller sees recompiled as true.
						InitializeContextManager();
						InitializeSolution(solutionFilePath, settingsFilePath, binFolderPath, activeServices, autoStartServices, currentServices);
						InitializeContextLogger(logFolderPath, level);
						InitializeMetrics(metricsFolderPath);
						StartActiveServices();
					}

					recompiled = shouldRecompile;
				}
			}
			catch (Exception ex)
			{
				HandleError(ex, nameof(StartSolution), solutionFilePath, settingsFilePath, binFolderPath, logFolderPath,
					metricsFolderPath, packagesFolderPath, level, activeServices);
			}
		}

		private void RegisterSolutionDependencies(SolutionPackageInfo solutionPackageInfo) =>
			SolutionDependencyRegistration.RegisterDependenciesAsync(solutionDependencyManager, solutionPackageInfo.Dependencies).GetAwaiter().GetResult();

		private void RestorePackages(SolutionPackageInfo solutionPackageInfo)
		{
			// The async restore is blocked on here. This runs under the host lock on the caller's
			// thread.
			pluginManager.ResetAndUsePackagesAsync(solutionPackageInfo.Plugins, default, CancellationToken.None, false).GetAwaiter().GetResult();

			RegisterPersistenceTypesForPlugins();
		}

		private void RegisterPersistenceTypesForPlugins()
		{
			foreach (var pluginDescriptor in pluginManager.Plugins)
			{
				PersistenceRegistrationHelper.RegisterAdditionalPersistenceTypes(pluginDescriptor.Assembly);
			}
		}

		private void InitializeContextManager()
		{
			contextManager = new ContextManager();

			contextManager.ProcessContextCreated += ContextManager_ProcessContextCreated;
			contextManager.ServiceContextCreated += ContextManager_ServiceContextCreated;
		}

		private void InitializeSolution(string archiveFilePath, string settingsFilePath, string binFolderPath, string[] activeServices,
			bool autoStartServices, string[] currentServices)
		{
			var settings = LoadServerSettings(settingsFilePath);
			var solutionSummary = new SolutionSummary(archiveFilePath);
			compiledSolution = CompiledSolution.Create(archiveFilePath, settingsFilePath, binFolderPath,
				packageAssembliesLoadingScope, contextManager, Array.Empty<string>(), settings, solutionSummary.Settings);

			// Active service ids that do not match a service in the solution are dropped.
			// Duplicate ids are kept despite the variable name.
			var activeServicesDistinct = (activeServices ?? Enumerable.Empty<string>()).Where(serviceId => compiledSolution.Solution.Services.Any(s => s.Id == serviceId));
			// currentServices is used without a null check, so a null array throws here, even when
			// autoStartServices is false.
			var newServices = compiledSolution.Solution.Services.Where(service => !currentServices.Contains(service.Id));

			// With auto-start, every service not currently running is added after the requested
			// active ones. For example, active [A], current [A, B] and services A, B, C give [A,
			// C].
			compiledSolution.Solution.ActiveServices = autoStartServices
				? activeServicesDistinct.Concat(newServices.Select(s => s.Id)).ToArray()
				: activeServicesDistinct.ToArray();

			foreach (var activeServiceId in compiledSolution.Solution.ActiveServices)
			{
				// First cannot fail, because every id here was filtered or taken from the
				// solution's services.
				var activeService = compiledSolution.Solution.Services.First(service => service.Id == activeServiceId);
				activeService.IsActive = true;
			}
		}

		/// <summary>
		/// The active services start with the solution, once their logs have somewhere to go. One
		/// that fails to start stays active, its error shown among the solution's warnings.
		/// </summary>
		private void StartActiveServices()
		{
			foreach (var activeServiceId in compiledSolution.Solution.ActiveServices)
			{
				try
				{
					compiledSolution.StartService(activeServiceId);
				}
				catch (Exception ex)
				{
					LogException(ex, nameof(StartService), activeServiceId);
				}
			}
			compiledSolution.RefreshWarnings();
		}

		private void InitializeContextLogger(string logFolderPath, LogLevel level)
		{
			IReadOnlyDictionary<string, string> GetServiceNameLookup()
			{
				// ToImmutableDictionary throws on a duplicate key, so two services or events with
				// the same Id make logger setup fail.
				return compiledSolution.Solution.Services.ToImmutableDictionary(s => s.Id, s => s.WebQualifiedPath);
			}

			IReadOnlyDictionary<string, string> GetEventNameLookup()
			{
				var events = compiledSolution.Solution.Services.SelectMany(s => s.Events);
				return events.ToImmutableDictionary(e => e.Id, e => e.Process.WebQualifiedPath);
			}

			// The file name holds the logging layout's date token, so the log file changes each
			// day.
			LogManager.Instance.InitializeLogTarget(solutionLogTargetName, Path.Combine(logFolderPath, LogFileName), true, null, true);

			contextLogger = new ContextLogger(solutionLogTargetName, level, GetServiceNameLookup(), GetEventNameLookup());
		}

		private void InitializeMetrics(string metricsFolderPath)
		{
			metricsManager = new MetricsManager(metricsFolderPath);
			metricsManager.Start();
		}

		/// <summary>
		/// Every step runs under the lock and only while loaded, so a second call does nothing.
		/// Metrics and the package loading scope are disposed before their fields are cleared.
		/// </summary>
		private void StopSolution()
		{
			try
			{
				using (GetLockObject())
				{
					if (IsLoaded)
					{
						compiledSolution.StopServices();
						compiledSolution = null;

						contextManager = null;
						contextLogger = null;
						// The next start adds the target again, so the solution log has one writer.
						LogManager.Instance.RemoveLogTarget(solutionLogTargetName);

						// If loading stopped before the context logger was set up, metricsManager
						// may be null here, so it is only disposed when it was created.
						metricsManager?.Dispose();
						metricsManager = null;

						packageAssembliesLoadingScope.Dispose();
						packageAssembliesLoadingScope = null;
						pluginManager = null;
						solutionDependencyManager = null;
					}
				}
			}
			catch (Exception ex)
			{
				HandleError(ex);
			}
		}

		private PluginManager CreatePluginManager(string packagesFolderPath)
			=> new(packagesFolderPath, context, packageLoadContextProvider, null,
				(message, traceLevel) =>
				{
					// Only error-level messages from the plugin manager reach the log. Messages at
					// other trace levels are dropped.
					if (traceLevel == TraceLevel.Error)
					{
						LogManager.Instance.GetCurrentClassLogger().Log(LogLevel.Error, message);
					}
				}, null);

		private SolutionDependencyManager CreateSolutionDependencyManager(string packagesFolderPath)
			=> new(packagesFolderPath, context, packageLoadContextProvider, null,
				(message, traceLevel) =>
				{
					if (traceLevel == TraceLevel.Error)
					{
						LogManager.Instance.GetCurrentClassLogger().Log(LogLevel.Error, message);
					}
				});

		/// <summary>
		/// Returns the solution in its current state.
		/// </summary>
		/// <returns>The full solution with additional meta-data.</returns>
		public Solution GetSolution()
		{
			try
			{
				using (GetLockObject())
				{
					if (!IsLoaded)
						return null;

					// The refreshes change compiledSolution.Solution in place. The caller gets
					// that live object, not a snapshot.
					compiledSolution.RefreshServicesRunning();
					compiledSolution.RefreshAllServices();
					compiledSolution.RefreshWarnings();

					return compiledSolution.Solution;
				}
			}
			catch (Exception ex)
			{
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Refreshes setting values with new values loaded from the settings persistence.
		/// </summary>
		/// <returns>The refreshed setting values.</returns>
		public Setting[] RefreshSettingValues()
		{
			Setting[] settings;

			try
			{
				logger.Log(LogLevel.Information, "{0}.", nameof(RefreshSettingValues));

				using (GetLockObject())
				{
					ValidateSolutionLoaded();

					// If the settings file cannot be loaded, LoadServerSettings throws before null
					// can reach this point.
					var serverSettings = LoadServerSettings(compiledSolution.Solution.SettingsFilePath);

					compiledSolution.RefreshSettingValues(serverSettings);

					var solutionSummary = new SolutionSummary(compiledSolution.Solution.FilePath);
					var solutionSettings = solutionSummary.Settings;
					settings = SettingHelper.Create(solutionSettings, serverSettings);

					// Assign to solution's Settings also
					compiledSolution.Solution.Settings = settings;

					return settings;
				}
			}
			catch (Exception ex)
			{
				HandleError(ex);
				settings = null;
			}

			return settings;
		}

		/// <summary>
		/// Starts a service running.
		/// </summary>
		/// <param name="serviceId">The Id of the service.</param>
		/// <returns>True if the service started.</returns>
		public bool StartService(string serviceId)
		{
			try
			{
				logger.Log(LogLevel.Information, "{0}. serviceId: {1}", nameof(StartService), serviceId);

				using (GetLockObject())
				{
					ValidateSolutionLoaded();

					var service = compiledSolution.GetService(serviceId);
					logger.Log(LogLevel.Trace, "{0}. Starting service [{1}]", nameof(StartService), service.WebQualifiedPath);
					compiledSolution.StartService(serviceId);
					logger.Log(LogLevel.Trace, "{0}. Service [{1}] started", nameof(StartService), service.WebQualifiedPath);
					return true;
				}
			}
			catch (Exception ex)
			{
				HandleError(ex, nameof(StartService), serviceId);
				return false;
			}
		}

		/// <summary>
		/// Stops a service running.
		/// </summary>
		/// <param name="serviceId">The Id of the service.</param>
		/// <returns>True if the service stoped.</returns>
		public bool StopService(string serviceId)
		{
			try
			{
				logger.Log(LogLevel.Information, "{0}. serviceId: {1}", nameof(StopService), serviceId);

				using (GetLockObject())
				{
					ValidateSolutionLoaded();

					var service = compiledSolution.GetService(serviceId);
					logger.Log(LogLevel.Trace, "{0}. Stopping service [{1}]", nameof(StopService), service.WebQualifiedPath);
					compiledSolution.StopService(serviceId);
					// The error message is cleared only after a successful stop. If the stop
					// throws, it is kept.
					service.ErrorMessage = null; // When stopping, clear any error message
					logger.Log(LogLevel.Trace, "{0}. Service [{1}] stopped", nameof(StopService), service.WebQualifiedPath);
					return true;
				}
			}
			catch (Exception ex)
			{
				HandleError(ex, nameof(StopService), serviceId);
				return false;
			}
		}

		/// <summary>
		/// Executes a process and returns it's outcome.
		/// </summary>
		/// <param name="processId">The Id of the process.</param>
		/// <param name="parameters">The process's parameters collection (they'll be converted to their data types when the process is executed).</param>
		/// <returns>The process outcome.</returns>
		public ProcessOutcome ExecuteProcess(string processId, IDictionary<string, string> parameters)
		{
			try
			{
				// We cannot lock here because this function can be called from within a lock

				logger.Log(LogLevel.Information, "{0}. processId: {1}, parameter: {2}", nameof(ExecuteProcess), processId, parameters);

				Locking.WaitForNoLocks(lockObject);

				ValidateSolutionLoaded();

				return compiledSolution.ExecuteProcess(processId, parameters);
			}
			catch (Exception ex)
			{
				// Unlike the other public methods, the original exception is rethrown as is
				// instead of being wrapped by HandleError.
				LogException(ex, nameof(ExecuteProcess), processId, parameters);
				throw;
			}
		}

		#endregion //Public methods

		#region Private methods

		private void ContextManager_ProcessContextCreated(object sender, ContextManager.ProcessContextCreatedEventArgs e)
		{
			// Subscribe to any future process contexts
			// to allow us to log when the process to starts and finishes
			e.NewProcessContext.ProcessLogOccurred += (_, e) =>
				contextLogger.ProcessLog(e.LogType, e.Id, e.FullName, e.HasData ? e.GetData() : null);

			// Process contexts created before metrics start are not hooked up to metrics. The
			// check guards against that ordering.
			if (metricsManager is not null)
			{
				e.NewProcessContext.ProcessLogOccurred += (_, e) =>
					metricsManager.ProcessLog(e.LogType, e.Id, e.FullName, () => e.HasData ? e.GetData() : null);
			}
		}

		private void ContextManager_ServiceContextCreated(object sender, ContextManager.ServiceContextCreatedEventArgs e)
		{
			// Subscribe to any future service contexts
			// to allow us to log when the service starts and stops
			e.NewServiceContext.ServiceLogOccurred +=
				(_, e) => contextLogger.ServiceLog(e.LogType, e.Id, e.Data);
		}

		private void ValidateSolutionLoaded()
		{
			if (!IsLoaded)
				throw new Exception($"No solution is loaded.");
		}

		private bool ShouldRecompile(string archiveFilePath, string binFolderPath) =>
			ChecksumHelper.ShouldRecompile(archiveFilePath, binFolderPath, context);

		private Locking.LockObject GetLockObject() =>
			Locking.GetLock(lockObject);

		private static string GetNewExtractionFolder()
		{
			var tempPath = Path.GetTempPath();
			var newFolderName = $"Solution{DateTime.Now.Ticks}";
			return Path.Combine(tempPath, newFolderName);
		}

		/// <summary>
		/// HandleError always throws, so the final return null is never reached.
		/// </summary>
		private static IReadOnlyList<PersistenceSetting> LoadServerSettings(string settingsFilePath)
		{
			try
			{
				return ServerSettingPersistence.Load(settingsFilePath);
			}
			catch (Exception ex)
			{
				HandleError(ex, nameof(LoadServerSettings), settingsFilePath);
			}

			return null;
		}

		/// <summary>
		/// Every caught exception is logged with its method name and arguments, then wrapped in a
		/// new exception named "&lt;method&gt; failed". Callers always see an exception, never a
		/// quiet failure.
		/// </summary>
		private static void HandleError(Exception exception, [CallerMemberName] string methodName = null, params object[] parameters)
		{
			LogException(exception, methodName, parameters);
			throw new Exception(methodName + " failed", exception);
		}

		/// <summary>
		/// Logs any exceptions encountered to the logger.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="methodName">The name of the method from which the exception was thrown.</param>
		/// <param name="parameters">The method parameters, if relevant.</param>
		private static void LogException(Exception exception, [CallerMemberName] string methodName = null, params object[] parameters)
		{
			logger.Log(LogLevel.Error, $"{nameof(LogException)}. exception: {{0}}, methodName: {{1}}, parameters: {{2}}", exception, methodName, parameters);
		}

		#endregion //Private methods
	}
}
