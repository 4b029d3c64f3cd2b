/*
 * Hosts one solution at a time for test runs. StartSolutionAsync sets up package loading, plugins,
 * dependencies and secrets, recompiles only when the checksum calls for it, then loads the
 * binaries with settings and a solution log. ExecuteProcess and the service methods then call into
 * the loaded CompiledSolution until Dispose stops its services and releases the loading scope and
 * load contexts. A one-slot semaphore keeps starts and stops apart, and ExecuteProcess only waits
 * until it is free. The CompileSolution path instead installs per-run tracking of which process
 * IDs were on the call stack when a run failed.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.TestRunner.Api.Folders;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Compilation;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Persistence;
using Lanmeno.Beltaro.Packages.Api;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Runtime.Api;
using Lanmeno.Beltaro.Runtime.Sdk;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost
{
	internal class SolutionTestHost : IDisposable
	{
		private const string LogFileName = "Solution_${shortdate}.txt";
		private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();

		private readonly IApplicationContext context;
		private readonly CancellationToken? cancellationToken;
		private CompiledSolution? compiledSolution;
		private ContextLogger? contextLogger;
		private ContextManager contextManager;
		private PackageLoadContextProvider packageLoadContextProvider;
		private PackageAssembliesLoadingScope packageAssembliesLoadingScope;
		private PluginManager pluginManager;
		private SolutionDependencyManager solutionDependencyManager;
		private SecretPersistence secretPersistence;
		/// <summary>
		/// One slot, so Run and RunAsync let in one caller at a time.
		/// </summary>
		private readonly SemaphoreSlim semaphoreSlim;
		/// <summary>
		/// IDs of the main execution's processes that are running now, with the innermost on top;
		/// only the handler installed by Initialize(binFolderPath, packagesInUse) fills it.
		/// </summary>
		private readonly Stack<string> processCallStack;
		/// <summary>
		/// Snapshot of processCallStack at the first exception reported in the current run; null
		/// until then.
		/// </summary>
		private ImmutableArray<string>? currentFailureCallStackProcessIds = null;
		private Exception? currentProcessException = null;
		/// <summary>
		/// Together these decide which created process contexts belong to the run started by
		/// ExecuteProcess; they are reset at the start of each run.
		/// </summary>
		private string mainExecutionId;
		private bool mainProcessHasStarted;

		public SolutionTestHost(IApplicationContext context, CancellationToken? cancellationToken = default)
		{
			this.context = context ?? throw new ArgumentNullException(nameof(context));
			this.cancellationToken = cancellationToken;
			semaphoreSlim = new SemaphoreSlim(1, 1);
			processCallStack = new Stack<string>();
		}

		/// <summary>
		/// Only StopSolution, reached through Dispose, sets compiledSolution back to null.
		/// </summary>
		private bool IsLoaded => compiledSolution != null;

		#region Solution management methods

		public void Dispose()
		{
			// Goes through Run, so stopping waits for a start that is in progress and never
			// overlaps it.
			Run(StopSolution);
		}

		public async Task<Model.Solution> StartSolutionAsync(string solutionDirectory, string settingsFilePath, 
			string? secretsFilePath, LogLevel level, string[]? debugPackageArguments)
		{
			string message = $"{nameof(StartSolutionAsync)}: {nameof(solutionDirectory)} = {solutionDirectory}, " +
				$"{nameof(settingsFilePath)} = {settingsFilePath}, {nameof(secretsFilePath)} = {secretsFilePath}, {nameof(level)} = {level}.";
			logger.Log(LogLevel.Trace, message);
			return await RunAsync(async () =>
			{
				// Starting a host that is already loaded throws; Dispose must come first.
				if (IsLoaded)
					throw new Exception($"Solution [{compiledSolution!.Solution.Name}] already loaded.");

				var testRunnerFolder = new TestRunnerFolder(solutionDirectory);
				// Must be created before CreatePluginManager, which reads this field, and before
				// the dependency manager that receives it.
				packageLoadContextProvider = new PackageLoadContextProvider();
				pluginManager = CreatePluginManager(testRunnerFolder.PackagesDirectory, debugPackageArguments);
				solutionDependencyManager = new SolutionDependencyManager(testRunnerFolder.PackagesDirectory, context,
					packageLoadContextProvider, null,
					(message, traceLevel) => LogError(message, traceLevel));
				packageAssembliesLoadingScope = PackageAssembliesLoadingScopeHelpers.Create(solutionDependencyManager, pluginManager);

				secretPersistence = new SecretPersistence(context, secretsFilePath);

				// Throws when the folder tree holds no solution file or more than one.
				var solutionFilePath = SolutionSummary.GetSolutionFilePath(solutionDirectory);
				var solutionPackageInfo = SolutionMetadataExtensions.GetUpdatedSolutionPackageInfo(
					SolutionMetadata.Load(solutionFilePath), context);

				await SolutionDependencyRegistration.RegisterDependenciesAsync(
					solutionDependencyManager, solutionPackageInfo.Dependencies).ConfigureAwait(false);
				await pluginManager.ResetAndUsePackagesAsync(solutionPackageInfo.Plugins, null, CancellationToken.None,
					allowWarnings: false).ConfigureAwait(false);

				// Without a recompile, the binaries already in BinariesDirectory are loaded as
				// they are; a compile saves a new checksum for the next start.
				if (Checksum.ShouldRecompile(testRunnerFolder, context))
				{
					var secretLoader = new SecretLoader(secretPersistence);
					var solutionReader = new SolutionReader(solutionFilePath, secretLoader, pluginManager);
					CompileSolution(solutionReader, testRunnerFolder);
				}

				Initialize(testRunnerFolder, settingsFilePath, level);

				return compiledSolution.Solution;
			});;
		}

		/// <summary>
		/// Builds an in-memory solution into binFolderPath and loads it with the given packages,
		/// with no checksum, plugin or secret setup; only this path installs the failure call stack
		/// tracking.
		/// </summary>
		public Model.Solution CompileSolution(Solution solution, IEnumerable<BeltaroPackage> packagesInUse, string binFolderPath)
		{
			if (IsLoaded)
				throw new Exception($"Solution [{compiledSolution!.Solution.Name}] already loaded.");

			SolutionCompilation.Compile(solution, binFolderPath);
			Initialize(binFolderPath, packagesInUse);

			return compiledSolution.Solution;
		}

		public ProcessOutcome ExecuteProcess(string processId, IDictionary<string, string?> parameters,
			out IReadOnlyList<string>? failureCallStackProcessIds)
		{
			logger.Log(LogLevel.Trace, $"{nameof(ExecuteProcess)}: {nameof(processId)} = {processId}, {nameof(parameters)} = {parameters}.");
			try
			{
				WaitForNoLocks();
				ValidateSolutionLoaded();

				// Cleared so that the first process context this run creates becomes the main
				// execution.
				mainProcessHasStarted = false;
				processCallStack.Clear();
				currentFailureCallStackProcessIds = null;
				currentProcessException = null;
				failureCallStackProcessIds = null;

				var result = compiledSolution!.ExecuteProcess(processId, parameters);

				// The snapshot is handed out only for a failed outcome, and it stays null when the
				// tracking handler reported no exception.
				if (!result.DidSucceed(out _, out _))
					failureCallStackProcessIds = currentFailureCallStackProcessIds;

				return result;

				// Taking the semaphore and releasing it at once blocks while a start or stop holds
				// it, but it does not keep other calls out while the process runs.
				void WaitForNoLocks()
				{
					semaphoreSlim.Wait();
					semaphoreSlim.Release();
				}

				void ValidateSolutionLoaded()
				{
					if (!IsLoaded)
						throw new Exception("No solution is loaded.");
				}
			}
			catch (Exception ex)
			{
				logger.Log(ex);
				throw;
			}
		}

		public bool StartService(string serviceId) => RunService(serviceId, compiledSolution => compiledSolution.StartService(serviceId));

		public bool StopService(string serviceId) => RunService(serviceId, compiledSolution => compiledSolution.StopService(serviceId));

		/// <summary>
		/// A service that fails to start or stop is logged and reported as false, not thrown.
		/// </summary>
		private bool RunService(string serviceId, Action<CompiledSolution> action)
		{
			logger.Log(LogLevel.Trace, $"{nameof(RunService)}: {nameof(serviceId)} = {serviceId}.");
			try
			{
				// There is no loaded check; with nothing loaded, the resulting exception is caught
				// and reported as false like any other failure.
				action(compiledSolution!);
				return true;
			}
			catch (Exception ex)
			{
				logger.Log(ex);
				return false;
			}
		}

		private void Initialize(string binFolderPath, IEnumerable<BeltaroPackage> packagesInUse)
		{
			// Packages come straight from the caller rather than from the dependency and plugin
			// managers used by StartSolutionAsync.
			packageAssembliesLoadingScope = new PackageAssembliesLoadingScope(() => packagesInUse);

			contextManager = new ContextManager();
			contextManager.ProcessContextCreated += (sender, e) =>
			{
				// The first context created after ExecuteProcess resets the flag sets
				// mainExecutionId; contexts from other executions get no handler.
				if (!mainProcessHasStarted)
				{
					mainProcessHasStarted = true;
					mainExecutionId = e.ExecutionId;
				}

				if (e.ExecutionId == mainExecutionId)
				{
					e.NewProcessContext.ProcessLogOccurred += (_, s) =>
					{
						switch (s.LogType)
						{
							case ProcessLogType.ProcessStart:
								// Example: process A calls B and B throws; the stack holds B, then
								// A, and ToImmutableArray keeps that top-first order.
								processCallStack.Push(s.Id);
								break;
							case ProcessLogType.ProcessEnd:
								processCallStack.Pop();
								break;
							case ProcessLogType.ProcessException:
								var exception = (Exception)s.GetData()!;
								// When the same exception object is reported again while passing
								// up through outer processes, it does not replace the first,
								// deepest snapshot.
								if (exception != currentProcessException)
								{
									currentProcessException = exception;
									currentFailureCallStackProcessIds = processCallStack.ToImmutableArray();
								}
								break;
						}
					};
				}
			};

			compiledSolution = CompiledSolution.Create(binFolderPath, packageAssembliesLoadingScope, contextManager, null);
		}

		private void CompileSolution(SolutionReader solutionReader, TestRunnerFolder testRunnerFolder)
		{
			SolutionCompilation.Compile(solutionReader, testRunnerFolder.BinariesDirectory);
			Checksum.Save(testRunnerFolder, context);
		}

		private void Initialize(TestRunnerFolder testRunnerFolder, string settingsFilePath, LogLevel level)
		{
			// The context manager must exist before CompiledSolution.Create receives it; the
			// handlers it installs pass every process and service log to contextLogger.
			InitializeContextManager();

			compiledSolution = CompiledSolution.Create(testRunnerFolder.BinariesDirectory, packageAssembliesLoadingScope, contextManager,
				Persistence.Settings.Load(settingsFilePath));

			// Created last because its service and event maps are read from
			// compiledSolution.Solution.
			InitializeContextLogger(testRunnerFolder.LogDirectory, level);
		}

		private void InitializeContextManager()
		{
			contextManager = new ContextManager();
			contextManager.ProcessContextCreated += (sender, e) =>
			{
				e.NewProcessContext.ProcessLogOccurred += (_, s) =>
				{
					contextLogger!.ProcessLog(s.LogType, s.Id, s.FullName, s.HasData ? s.GetData() : null);
				};
			};
			contextManager.ServiceContextCreated += (sender, e) =>
			{
				e.NewServiceContext.ServiceLogOccurred += (_, s) =>
				{
					contextLogger!.ServiceLog(s.LogType, s.Id, s.Data);
				};
			};
		}

		private void InitializeContextLogger(string logFolderPath, LogLevel level)
		{
			var logFilePath = Path.Combine(logFolderPath, LogFileName);
			// Sets up the named log target that the ContextLogger writes to, with the file in the
			// test runner log folder.
			LogManager.Instance.InitializeLogTarget("solutionlog", logFilePath, true, null, true);

			contextLogger = new ContextLogger("solutionlog", level, GetServices(), GetEvents());

			// ToImmutableDictionary throws if two services share an ID, or if two events anywhere
			// in the solution share an ID.
			IReadOnlyDictionary<string, string> GetServices() =>
				compiledSolution.Solution.Services.ToImmutableDictionary(s => s.Id, s => s.WebQualifiedPath);

			// Maps each event ID to the web-qualified path of the process it runs.
			IReadOnlyDictionary<string, string> GetEvents() => compiledSolution.Solution.Services
				.SelectMany(s => s.Events)
				.ToImmutableDictionary(p => p.Id, x => x.Process.WebQualifiedPath);
		}

		private void StopSolution()
		{
			if (!IsLoaded)
				return;

			// Services stop before the references are dropped, and the loading scope is disposed
			// before the load context provider.
			compiledSolution!.StopServices();
			compiledSolution = null;

			contextManager = null!;
			contextLogger = null;

			packageAssembliesLoadingScope?.Dispose();
			packageAssembliesLoadingScope = null!;

			pluginManager = null!;
			solutionDependencyManager = null!;

			packageLoadContextProvider?.Dispose();
			packageLoadContextProvider = null!;
		}

		private PluginManager CreatePluginManager(string packagesDirectory, string[]? debugPackageArguments)
		{
			var debugPackage = GetDebugPluginPackage(debugPackageArguments);
			return new PluginManager(packagesDirectory, context, packageLoadContextProvider, null,
				(message, traceLevel) => LogError(message, traceLevel), debugPackage);
		}

		private DebugPluginPackage? GetDebugPluginPackage(string[]? debugPackageArguments)
		{
			// No arguments means no debug plugin package.
			if (debugPackageArguments is null || debugPackageArguments.Length == 0)
			{
				return null;
			}

			var debugPackageVersion = GetDebugPluginPackageVersion(debugPackageArguments);
			return DebugPluginPackage.CreateFromArguments(debugPackageArguments, debugPackageVersion);
		}

		/// <summary>
		/// Reads the value after the -debugPackageVersion flag. Example: ["-debugPackageVersion",
		/// "2.1"] gives index 1, and length 2 is not below 2, so "2.1" is parsed; with the flag
		/// last, the index equals the length and the context's plugin version is used. A malformed
		/// value makes the Version constructor throw.
		/// </summary>
		private Version GetDebugPluginPackageVersion(string[]? debugPackageArguments)
		{
			if (debugPackageArguments is null || !debugPackageArguments.Contains("-debugPackageVersion"))
			{
				return context.Info.PluginVersion;
			}

			var index = Array.IndexOf(debugPackageArguments, "-debugPackageVersion") + 1;
			if (debugPackageArguments.Length < index + 1)
			{
				return context.Info.PluginVersion;
			}

			return new Version(debugPackageArguments[index]);
		}

		/// <summary>
		/// Only Error messages from the package managers reach the log; other trace levels are
		/// dropped.
		/// </summary>
		private static void LogError(string message, TraceLevel traceLevel)
		{
			if (traceLevel == TraceLevel.Error)
			{
				LogManager.Instance.GetCurrentClassLogger().Log(LogLevel.Error, message);
			}
		}

		#endregion

		#region Private execution methods

		/// <summary>
		/// Wraps an action for Run&lt;T&gt;, so both share the semaphore and the error logging.
		/// </summary>
		private void Run(Action action) => Run(() =>
		{
			action();
			return default(object);
		});

		/// <summary>
		/// The semaphore is released in finally, so a throwing call never leaves it taken; the full
		/// exception is logged and rethrown.
		/// </summary>
		private T Run<T>(Func<T> func)
		{
			semaphoreSlim.Wait();
			try
			{
				return func();
			}
			catch(Exception ex)
			{
				logger.Log(ex);
				throw;
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Works like Run&lt;T&gt; but awaits the semaphore; only the exception message is logged
		/// before it is rethrown.
		/// </summary>
		private async Task<T> RunAsync<T>(Func<Task<T>> asyncFunc)
		{
			await semaphoreSlim.WaitAsync().ConfigureAwait(false);
			try
			{
				return await asyncFunc().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				logger.Log(LogLevel.Error, ex.Message);
				throw;
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}
		#endregion
	}
}
