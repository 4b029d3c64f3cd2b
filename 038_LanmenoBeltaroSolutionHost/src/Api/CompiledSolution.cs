/*
 * Wraps a compiled solution runtime object together with a Solution model that mirrors its state,
 * so callers can start and stop services, run processes and refresh settings. Create loads the
 * single assembly found in the bin folder and builds the runtime object through the resolver. It
 * then fills the model from the "solution descriptor" resource embedded at compile time.
 * Afterwards the service methods keep each service's IsRunning, IsActive and ErrorMessage in step
 * with the runtime. The Refresh methods derive ActiveServices and Warnings from those flags, so
 * they show current state only when called after the start and stop calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.Json;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using Lanmeno.Beltaro.Interfaces.Plugin;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence.ServerSupport;
using Lanmeno.Beltaro.Runtime.Api;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.Runtime.Sdk;
using Lanmeno.Beltaro.SolutionHost.Api.Helpers;
using Lanmeno.Beltaro.SolutionHost.Api.Model;
using Service = Lanmeno.Beltaro.SolutionHost.Api.Model.Service;
using Solution = Lanmeno.Beltaro.SolutionHost.Api.Model.Solution;
using Process = Lanmeno.Beltaro.SolutionHost.Api.Model.Process;
using FailureInfo = Lanmeno.Beltaro.SolutionHost.Api.Model.FailureInfo;
using ProcessOutcome = Lanmeno.Beltaro.SolutionHost.Api.Model.ProcessOutcome;

namespace Lanmeno.Beltaro.SolutionHost.Api
{
    /// <summary>
    /// A compiled solution stored in memory
    /// </summary>
    internal sealed class CompiledSolution
    {
        /// <summary>
        /// Supplies the plugin service context factory and service context lookup given to the
        /// runtime in Create, and the process context factory used on each process run.
        /// </summary>
        private readonly ContextManager contextManager;
        /// <summary>
        /// Every start, stop, running check, settings update and process run goes through this
        /// runtime object, while the Solution model only records the outcome.
        /// </summary>
        private readonly ICompiledSolution compiledSolution;
        
        /// <summary>
        /// Instances come only from Create, which builds the runtime object and the model together.
        /// </summary>
        private CompiledSolution(ContextManager contextManager, ICompiledSolution compiledSolution,
            Solution solution)
        {
            this.contextManager = contextManager;
            this.compiledSolution = compiledSolution;
            Solution = solution;
        }

        public Solution Solution { get; }

        /// <summary>
        /// Refresh the whole of the compilation of this solution for the specified setting values.
        /// This is quicker than a full recompile.
        /// </summary>
        /// <param name="newSettingValues"></param>
        public void RefreshSettingValues(IEnumerable<PersistenceSetting> newSettingValues)
        {
            // The settings object handed to the runtime is built only from the given values, and
            // the model's Settings collection is left as it was.
            compiledSolution.UpdateSettings(CreateSettings(newSettingValues));
        }

        /// <summary>
        /// Refresh the Active Services collection based on state from a compiled solution
        /// </summary>
        public void RefreshAllServices()
        {
            // Recomputed from each service's IsActive flag, which StartService sets and
            // StopService clears, giving an array of ids in the order of Services.
            Solution.ActiveServices = Solution
                .Services
                .Where(s => s.IsActive)
                .Select(s => s.Id)
                .ToArray();
        }

        /// <summary>
        /// Refresh the warnings list for the Solution
        /// </summary>
        public void RefreshWarnings()
        {
            // The list is replaced rather than appended, so a service whose later start succeeded
            // drops out because its message was cleared; a service named Mailer with message
            // "timeout" yields "Error starting service Mailer: timeout".
            Solution.Warnings = Solution
                .Services
                .Where(s => !string.IsNullOrEmpty(s.ErrorMessage))
                .Select(s => $"Error starting service {s.Name}: {s.ErrorMessage}")
                .ToArray();
        }

        /// <summary>
        /// Refresh the running state for all services
        /// </summary>
        public void RefreshServicesRunning()
        {
            // Asks the runtime for each service instead of trusting the model, so IsRunning
            // catches up with services whose state changed outside these methods.
            foreach (var service in Solution.Services)
            {
                service.IsRunning = compiledSolution.IsServiceRunning(service.Id);
            }
        }
        
        /// <summary>
        /// Get a service by id
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public Service GetService(string serviceId) =>
            Solution.Services.FirstOrDefault(s => s.Id == serviceId)
            ?? throw new Exception($"Cannot locate service with id [{serviceId}].");

        /// <summary>
        /// Start a service
        /// </summary>
        /// <param name="serviceId"></param>
        public void StartService(string serviceId) 
        {
            // An unknown id throws here, before the runtime is touched.
            var service = GetService(serviceId);

            // An already running service is left as it is: IsActive and ErrorMessage are not
            // updated on this path.
            if (service.IsRunning)
            {
                return; // Do nothing.
            }

            try
            {
                // Start the service.
                compiledSolution.StartService(service.Id);
                // Both flags are set only after the runtime call returns; IsActive is what
                // RefreshAllServices reads later.
                service.IsActive = service.IsRunning = true;
                // Clearing an earlier failure message stops RefreshWarnings from reporting it
                // again.
                service.ErrorMessage = null;
            }
            catch (Exception ex)
            {
                // The message is kept on the model for RefreshWarnings and the exception is
                // rethrown; IsRunning and IsActive keep their earlier values.
                service.ErrorMessage = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// Stop a service
        /// </summary>
        /// <param name="serviceId"></param>
        public void StopService(string serviceId) => StopService(GetService(serviceId));

        /// <summary>
        /// Stop all services
        /// </summary>
        public void StopServices()
        {
            // Services are stopped one at a time in model order; if a runtime stop throws, the
            // loop ends and later services are left untouched.
            foreach (var service in Solution.Services)
            {
                StopService(service);
            }
        }

        /// <summary>
        /// Execute a process
        /// </summary>
        /// <param name="processId"></param>
        /// <param name="parameters"></param>
        /// <returns>The output of the process</returns>
        public ProcessOutcome ExecuteProcess(string processId, IDictionary<string, string> parameters)
        {
            // The lookup covers top-level processes and processes behind service events, and
            // throws on an unknown id.
            var process = GetProcess(processId);

            // Convert parameters to the types expected.
            Dictionary<string, object> p = new Dictionary<string, object>();
            // Runtime parameter types keyed by parameter name; they drive the conversion of each
            // incoming string value.
            var actualProcessParamTypes = compiledSolution.GetProcessInfo(processId).ParameterInfo;
            // Only the supplied parameters are converted, so any the caller omits are simply
            // absent from the dictionary passed to the runtime. Each incoming key is resolved to
            // its definition and stored under the definition's Name, so two keys resolving to the
            // same parameter make Add throw.
            foreach (var param in parameters)
            {
                var paramDefn = ProcessHelper.FindInputParameter(process, param.Key);
                p.Add(paramDefn.Name, 
                    ParameterHelper.ConvertToActualType(paramDefn, param.Value, actualProcessParamTypes[paramDefn.Name]));
            }
            
            // Execute the process.
            var wasSuccessful = compiledSolution.ExecuteProcess(process.Id, p.ToImmutableDictionary(), contextManager.GetProcessContextFactory())
                .DidSucceed(out object result, out var failureInfo);
            // A successful result is JSON-serialised; a failed run gives no result text and, when
            // failure info exists, carries the function name, the error message and the full
            // exception text.
            return new ProcessOutcome(
                wasSuccessful,
                wasSuccessful ? JsonSerializer.Serialize(result) : null,
                failureInfo == null ? null
                    : new FailureInfo(
                        failureInfo.FunctionName,
                        failureInfo.Error.Message,
                        failureInfo.Error.ToString()));
        }

        /// <summary>
        /// Create a CompiledSolution
        /// </summary>
        /// <param name="solutionFilePath"></param>
        /// <param name="settingsFilePath"></param>
        /// <param name="binPath"></param>
        /// <param name="assembliesLoadingScope"></param>
        /// <param name="contextManager"></param>
        /// <param name="activeServices"></param>
        /// <param name="serverSettings"></param>
        /// <param name="solutionSettings"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static CompiledSolution Create(string solutionFilePath, string settingsFilePath, string binPath,
            PackageAssembliesLoadingScope assembliesLoadingScope, ContextManager contextManager, string[] activeServices,
            IEnumerable<PersistenceSetting> serverSettings, IEnumerable<PersistenceSetting> solutionSettings)
        {
            // Load the compiled solution.
            var assemblies = Directory.GetFiles(binPath, "*.dll", SearchOption.TopDirectoryOnly);
            // Zero or several dll files throw before anything is loaded; SolutionCompilation
            // clears old dlls before building, leaving the one assembly this expects.
            if (assemblies.Length != 1)
            {
                throw new Exception("Only 1 assembly file is expected.");
            }

            // Materialised once because the sequence feeds both the runtime settings and the
            // model's Settings below.
            var serverSettingsArray = serverSettings.ToArray();
            ISettings configSettings = CreateSettings(serverSettingsArray);
            ICompiledSolution compiledSolution = Resolver.Get<ICompiledSolutionFactory>().Create(
                LoadAssembly(assembliesLoadingScope, assemblies[0]),
                configSettings,
                new ExecutionContextFactory(),
                contextManager.GetPluginServiceContextFactory(),
                contextManager.GetServiceContext);

            // Reads back the descriptor that SolutionCompilation stored under this same key, so
            // the two key strings must match.
            var descriptor = compiledSolution.GetResource<SolutionDescriptor>("solution descriptor");

            // Name is the file name without extension, so "C:\sol\Orders.json" gives "Orders";
            // ActiveServices is taken from the caller as given until RefreshAllServices recomputes
            // it.
            Solution solution = new Solution
            {
                Name = Path.GetFileNameWithoutExtension(solutionFilePath),
                FilePath = solutionFilePath,
                SettingsFilePath = settingsFilePath,
                Settings = SettingHelper.Create(solutionSettings, serverSettingsArray),
                Folders = FolderHelper.Create(descriptor.Folders),
                CustomTypes = CustomTypeHelper.Create(descriptor.CustomTypes),
                Processes = ProcessHelper.Create(descriptor.Processes),
                Services = ServiceHelper.Create(descriptor.Services),
                ActiveServices = activeServices,
                IsActive = true,
                IsRunning = true,
                ErrorMessage = string.Empty
            };

            return new CompiledSolution(contextManager, compiledSolution, solution);
        }
        
        /// <summary>
        /// Loads the compiled solution from the file's content: each build of a solution has the
        /// same file name, and the runtime keeps the image of a path it has loaded.
        /// </summary>
        private static System.Reflection.Assembly LoadAssembly(PackageAssembliesLoadingScope assembliesLoadingScope, string assemblyPath)
        {
            // The using declaration closes the file when the method returns, after LoadFromStream
            // has read from it.
            using var assemblyStream = File.OpenRead(assemblyPath);
            return assembliesLoadingScope.LoadFromStream(assemblyStream);
        }

        /// <summary>
        /// Setting names become dictionary keys, so two settings sharing a Name make
        /// ToImmutableDictionary throw; each value goes through ConvertValue.
        /// </summary>
        private static ISettings CreateSettings(IEnumerable<PersistenceSetting> settings) => new Settings(
            settings.ToImmutableDictionary(setting => setting.Name, setting => setting.ConvertValue()),
            Resolver.Get<ISettingReferenceExtractor>());

        /// <summary>
        /// Top-level processes are searched first, then each service's event processes in service
        /// order, and the first id match wins.
        /// </summary>
        private Process GetProcess(string processId) =>
            Solution.Processes.Concat(
                        Solution.Services.SelectMany(s => s.Events).Select(e => e.Process))
                    .FirstOrDefault(p => p.Id == processId)
                ?? throw new Exception($"Cannot locate process with id [{processId}].");

        private void StopService(Service service)
        {
            // Only a running service is stopped in the runtime, but IsActive is cleared either
            // way, so the service leaves ActiveServices on the next RefreshAllServices.
            if (service.IsRunning)
            {
                // Stop the service.
                compiledSolution.StopService(service.Id);
                // Set only after the runtime stop returns; if that call throws, both flags keep
                // their values.
                service.IsRunning = false;
            }

            service.IsActive = false;
        }
    }
}
