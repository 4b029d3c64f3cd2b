using System.Collections.ObjectModel;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Convert.Api.Extensions;
using Lanmeno.Beltaro.Convert.Api.Helpers;
using Lanmeno.Beltaro.Convert.Api.Logging;
using Lanmeno.Beltaro.Convert.Common;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence;
using B5 = Lanmeno.Beltaro.Beltaro5.Data;
using D = Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Convert.Api
{
    /// <summary>
    /// Builds a solution of the current version from a loaded Beltaro 5 solution and saves it.
    /// </summary>
    public static class Beltaro6Manager
    {
        static readonly string packagesFolderPath = Path.Combine(Constants.PackageCacheBaseDirectory, "Beltaro 6 Packages");

        /// <summary>
        /// Installs the latest version of the plugin that replaces each Beltaro 5 plugin, converts
        /// the solution with those plugins and writes it to the directory.
        /// </summary>
        public static async Task SaveSolutionAsync(B5.Solution solution, string solutionDirectory, ILogger logger)
        {
            var context = new ApplicationContext("Designer", (level, message) => logger.Log(message, level));
            using var packageLoadContextProvider = new PackageLoadContextProvider();
            var pluginManager = new PluginManager(packagesFolderPath, context, packageLoadContextProvider, loggerCallback: logger.Log);

            foreach (var pluginId in solution.Packages.Select(p => ConversionMaps.GetPluginId(p.Id)).Distinct())
            {
                logger.LogVerbose($"Installing plugin \"{pluginId}\"");
                var plugin = (await context.CreatePluginFeed(null, logger.Log).GetPackagesAsync(pluginId, CancellationToken.None)).First().Identity;
                await pluginManager.UsePackageAsync(plugin, null, CancellationToken.None);
            }

            SaveSolution(solution, solutionDirectory, logger, context, pluginManager,
                new SolutionDependencyManager(packagesFolderPath, context, packageLoadContextProvider, null, null));
        }

        /// <summary>
        /// Converts the solution with the plugins in use and writes it to the directory. Secret
        /// setting values are not carried over.
        /// </summary>
        internal static void SaveSolution(B5.Solution solution, string solutionDirectory, ILogger logger,
            IApplicationContext context, PluginManager pluginManager, SolutionDependencyManager solutionDependencyManager)
        {
            logger.LogVerbose("Converting solution");
            SolutionDependencyRegistration.Register();
            var domainSolution = new D.Solution(solution.Name);

            // Custom types and processes are all created before any type or function is converted,
            // since those may refer to any of them.
            var customTypeMap = new Dictionary<string, D.CustomType>();
            var processMap = new Dictionary<string, D.ProcessBase>();
            foreach (var customType in solution.CustomTypes)
            {
                var domainCustomType = new D.CustomType(customType.Name);
                domainSolution.Items.Add(domainCustomType);
                customTypeMap.Add(customType.Id, domainCustomType);
            }
            foreach (var process in solution.Processes)
            {
                var domainProcess = new D.Process(process.Name);
                domainSolution.Items.Add(domainProcess);
                processMap.Add(process.Id, domainProcess);
            }

            var typeRegister = D.TypeRegister.Create();
            foreach (var customType in solution.CustomTypes)
            {
                foreach (var property in customType.Properties)
                    customTypeMap[customType.Id].Properties.Add(new D.CustomTypeProperty(property.Name,
                        property.Type.Convert(typeRegister, customTypeMap, processMap)));
            }

            foreach (var setting in solution.Settings)
            {
                domainSolution.Settings.Add(new D.Setting(setting.Name,
                    setting.TypeReference.Convert(typeRegister, customTypeMap, processMap), setting.Value, setting.Secret));
            }

            foreach (var service in solution.Services)
            {
                var domainService = new D.Service(service.Name, Type.GetType(service.GetServiceType(pluginManager), true));
                domainSolution.Items.Add(domainService);
                var (serviceData, lookupsById) = service.Data.Convert(domainService, customTypeMap, processMap);
                domainService.SetData(serviceData);

                foreach (var serviceEvent in service.ServiceEvents)
                {
                    var domainServiceEvent = new D.ServiceEvent(serviceEvent.Name) { PluginId = serviceEvent.EventId };
                    domainService.Events.Add(domainServiceEvent);
                    processMap.Add(serviceEvent.Id, domainServiceEvent);
                }
                // Paths into the event's old data are rewritten to where the converted event holds
                // them.
                foreach (var serviceEvent in service.ServiceEvents)
                {
                    AddFunctions(processMap[serviceEvent.Id].Functions, serviceEvent.Functions, logger, pluginManager,
                        customTypeMap, processMap, lookupsById[serviceEvent.EventId]);
                }
            }

            foreach (var process in solution.Processes)
            {
                AddFunctions(processMap[process.Id].Functions, process.Functions, logger, pluginManager,
                    customTypeMap, processMap, new Dictionary<string, string>());
            }

            logger.LogVerbose($"Saving solution to \"{solutionDirectory}\"");
            new SolutionWriter(solutionDirectory, new SecretSaver(logger), pluginManager, solutionDependencyManager, context)
                .Save(domainSolution);
        }

        /// <summary>
        /// Converts the functions in order into the container, and the functions on each of their
        /// execution paths into the path of the same key. An obsolete function that has no newer
        /// component is left out with a warning.
        /// </summary>
        private static void AddFunctions(ObservableCollection<D.Function> container, IEnumerable<B5.Function> functions,
            ILogger logger, PluginManager pluginManager,
            IReadOnlyDictionary<string, D.CustomType> customTypeMap,
            IReadOnlyDictionary<string, D.ProcessBase> processMap,
            IReadOnlyDictionary<string, string> expressionReplacementMap)
        {
            foreach (var function in functions)
            {
                if (!function.TryModifyObsoleteFunctionToNewType())
                {
                    logger.LogWarning($"Function \"{function.Name}\" of the obsolete type \"{function.TypeFullName}\" has no replacement and was left out.");
                    continue;
                }

                var domainFunction = new D.Function(function.Name, function.GetFunctionType(pluginManager));
                container.Add(domainFunction);
                domainFunction.SetData(function.Data.Convert(domainFunction, customTypeMap, processMap, expressionReplacementMap));

                foreach (var executionPath in function.Data.ExecutionPaths)
                {
                    var domainExecutionPath = domainFunction.ExecutionPaths.FirstOrDefault(p => p.PluginId == executionPath.Key);
                    if (domainExecutionPath is null)
                    {
                        logger.LogWarning($"Function \"{function.Name}\" has no execution path \"{executionPath.Name}\" any more; its functions were left out.");
                        continue;
                    }
                    AddFunctions(domainExecutionPath.Functions, executionPath.Functions, logger, pluginManager,
                        customTypeMap, processMap, expressionReplacementMap);
                }
            }
        }

        /// <summary>
        /// Beltaro 5 secret values cannot be read back here, so each secret setting is reported to
        /// be entered again.
        /// </summary>
        private sealed class SecretSaver : ISecretSaver
        {
            private readonly ILogger logger;

            public SecretSaver(ILogger logger) => this.logger = logger;

            public void Save(string name, string value)
                => logger.LogWarning($"The value of secret setting \"{name}\" was not converted; enter it again.");
        }
    }
}
