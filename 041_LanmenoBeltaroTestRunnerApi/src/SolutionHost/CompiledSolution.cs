/*
 * Loads the one compiled solution assembly from a binaries directory, builds a runtime solution
 * object through a factory taken from Resolver, and rebuilds a Solution model from the "solution
 * descriptor" resource stored in that assembly. The resulting wrapper passes service start and
 * stop calls to the runtime object. It also runs processes, first converting their string
 * parameters to the types the runtime reports for them. Instances come only from Create, because
 * the constructor is private.
 */
using System.Collections.Immutable;
using System.Reflection;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using Lanmeno.Beltaro.Persistence.ServerSupport;
using Lanmeno.Beltaro.Runtime.Sdk;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Extensions;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost;

internal sealed class CompiledSolution
{
  private readonly ContextManager contextManager;
  private readonly ICompiledSolution compiledSolution;

  private CompiledSolution(ContextManager contextManager, ICompiledSolution compiledSolution, Solution solution)
  {
    this.contextManager = contextManager;
    this.compiledSolution = compiledSolution;
    Solution = solution;
  }

  public Solution Solution { get; }

  public void StopServices()
  {
    // Stop is called only for services the runtime reports as running, so services that are
    // already stopped are skipped.
    foreach (Service service in Solution.Services!)
      if (compiledSolution.IsServiceRunning(service.Id!))
        compiledSolution.StopService(service.Id!);
  }

  public void StartService(string serviceId) => compiledSolution.StartService(serviceId);

  public void StopService(string serviceId) => compiledSolution.StopService(serviceId);

  /// <summary>
  /// Each incoming key is resolved to an input parameter of the process, and its value is converted
  /// using the runtime's parameter info for that parameter's Name. Converted values are stored
  /// under Name rather than the incoming key.
  /// </summary>
  public ProcessOutcome ExecuteProcess(string processId, IDictionary<string, string> parameters)
  {
    var process = GetProcess(processId);
    var processParameters = new Dictionary<string, object>();
    var outputData = compiledSolution.GetProcessInfo(processId).ParameterInfo;
    foreach (var parameter in parameters)
    {
      var inputParameter = process.FindInputParameter(parameter.Key)!;
      var actualValue = inputParameter.ConvertToActualType(parameter.Value, outputData[inputParameter.Name!]);
      // Add throws if two incoming keys resolve to the same parameter name.
      processParameters.Add(inputParameter.Name!, actualValue);
    }
    var processParams = processParameters.ToImmutableDictionary();
    // A fresh process context factory is fetched from the context manager on every execution.
    var processContextFactory = contextManager.GetProcessContextFactory();
    return compiledSolution.ExecuteProcess(process.Id!, processParams, processContextFactory);
  }

  /// <summary>
  /// Without alternate settings an empty map is used. Otherwise each setting's converted value is
  /// stored under its name, and duplicate names make ToImmutableDictionary throw.
  /// </summary>
  private static ISettings CreateSettings(IEnumerable<PersistenceSetting>? alternateSettings)
  {
    var referenceExtractor = Resolver.Get<ISettingReferenceExtractor>();
    return alternateSettings == null
      ? new Settings(System.Collections.Immutable.ImmutableDictionary<string, object>.Empty, referenceExtractor)
      : new Settings(alternateSettings.ToImmutableDictionary(setting => setting.Name, setting => setting.ConvertValue()!), referenceExtractor);
  }

  private Process GetProcess(string processId)
  {
    // Collects the processes attached to every event of every service.
    var allProcesses = Solution.Services!.SelectMany(service => service.Events!).Select(service => service.Process!);
    // Top-level processes come before event processes, so the top-level one is returned when both
    // share an id.
    var process = Solution.Processes!.Concat(allProcesses).FirstOrDefault(process => process.Id == processId);
    if (process == null)
      throw new Exception($"Cannot locate process with id [{processId}].");
    return process;
  }

  public static CompiledSolution Create(string binariesDirectory, PackageAssembliesLoadingScope assembliesLoadingScope, ContextManager contextManager, IEnumerable<PersistenceSetting>? alternateSettings)
  {
    Assembly LoadSolutionAssembly(string assemblyPath)
    {
      using var assemblyStream = File.OpenRead(assemblyPath);
      return assembliesLoadingScope.LoadFromStream(assemblyStream);
    }

    string[] locateAssemblies() => Directory.GetFiles(binariesDirectory, "*.dll", SearchOption.TopDirectoryOnly);

    var assemblyFiles = locateAssemblies();
    // Zero dlls or two or more dlls in the top directory both throw. SolutionCompilation clears
    // old dlls before compiling, which keeps this at one.
    if (assemblyFiles.Length != 1)
      throw new Exception("Only 1 assembly file is expected.");

    var compiledSolutionFactory = Resolver.Get<ICompiledSolutionFactory>();
    var assembly = LoadSolutionAssembly(assemblyFiles[0]);
    // The solution is named after the file, so "Orders.dll" gives "Orders".
    var name = Path.GetFileNameWithoutExtension(assemblyFiles[0]);

    var settings = CreateSettings(alternateSettings);
    var contextFactory = new ExecutionContextFactory();
    var compiledSolution = compiledSolutionFactory.Create(
      assembly: assembly,
      settings: settings,
      executionContextFactory: contextFactory,
      serviceContextFactory: contextManager.GetPluginServiceContextFactory(),
      createServiceContext: contextManager.GetServiceContext);

    // The key must match the one SolutionCompilation.Compile puts into the compiler's additional
    // data.
    var solutionDescriptor = compiledSolution.GetResource<SolutionDescriptor>("solution descriptor")!;

    var solution = new Solution
    {
      Name = name,
      Folders = solutionDescriptor.Folders.Create(solutionDescriptor.TestProject),
      Processes = solutionDescriptor.Processes.Create(),
      Services = solutionDescriptor.Services.Create()
    };
    return new CompiledSolution(contextManager, compiledSolution, solution);
  }
}
