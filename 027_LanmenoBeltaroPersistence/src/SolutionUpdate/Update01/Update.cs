using System.Text.Json.Nodes;
using NuGet.Versioning;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Packages.Api;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update01;

/// <summary>
/// Represents the version 1 solution update, including updated package dependencies and the introduction of result
/// custom types.
/// </summary>
/// <remarks>This update changes the pinned versions of key Beltaro solution dependency and plugin packages, and
/// introduces result custom types for processes and service events.</remarks>
internal class Update : IUpdate
{
    /// <summary>
    /// Gets the version number associated with this solution update definition.
    /// </summary>
    public int Version => 1;

    /// <summary>
    /// Gets the collection of package updates that describe changes to be applied, such as version upgrades, removals,
    /// or type switches for associated packages.
    /// </summary>
    public PackageUpdate[] PackageUpdates =>
    [
        new(
            "Lanmeno.Beltaro.SolutionDependencies.Compilation",
            new NuGetVersion(99, 0, 34, "vnext"),
            new NuGetVersion(2, 0, 0),
            PackageType.SolutionDependency
        ),
        new(
            "Lanmeno.Beltaro.Plugins.Standard",
            new NuGetVersion(99, 0, 37, "vnext"),
            new NuGetVersion(1, 1, 0),
            PackageType.Plugin
        ),
        new(
            "Lanmeno.Beltaro.Plugins.Database",
            new NuGetVersion(99, 0, 30, "vnext"),
            new NuGetVersion(1, 3, 0),
            PackageType.Plugin
        ),
        new(
            "Lanmeno.Beltaro.Plugins.File",
            new NuGetVersion(99, 0, 28, "vnext"),
            new NuGetVersion(1, 1, 1),
            PackageType.Plugin
        )
    ];

    /// <summary>
    /// Updates the specified solution folder structure to reflect changes in process result types and related
    /// artifacts.
    /// </summary>
    /// <param name="solution">The root solution item folder to update. Must not be null.</param>
    /// <param name="typeResolver">The type resolver used to resolve type information required during the update process. Must not be null.</param>
    public void UpdateSolution(SolutionItemFolder solution, ITypeResolver typeResolver)
    {
        // Create result custom types
        Dictionary<string, TypeReference> updatedTypesLookup = [];
        // Runs over the whole tree first so that UpdateProcesses sees every new type, including
        // types of processes in other folders.
        CreateResultCustomTypes(solution, updatedTypesLookup, typeResolver);

        // Update processes
        Dictionary<string, TypeReference> updatedProcessResultsLookup = [];
        // Separate pass because RunProcess functions may live in folders visited before the
        // process they call.
        UpdateProcesses(solution, updatedTypesLookup, updatedProcessResultsLookup, typeResolver);

        // Update associated run process functions: set the RunProcess function type and result based on the process result
        UpdateRunProcessFunctionsResults(solution, updatedProcessResultsLookup);
    }

    /// <summary>
    /// Recursively creates and registers result custom types for all processes and service event execution paths
    /// within the specified solution item container and its subfolders.
    /// </summary>
    /// <remarks>This method ensures that all required result custom type files and supporting folders are
    /// created in the solution structure, and updates the provided lookup with the newly created custom types. It
    /// operates recursively across all subfolders within the given container. Any changes to item containers are
    /// recorded in their respective properties files for consistency.</remarks>
    /// <param name="itemContainer">The solution item container that holds processes, services, and related solution items. This parameter is
    /// processed recursively.</param>
    /// <param name="updatedTypesLookup">A dictionary used to store and look up updated type references for custom result types. During execution,
    /// this lookup is populated with any newly created result custom types.</param>
    /// <param name="typeResolver">The type resolver used to resolve and instantiate process and service event results for custom type creation.</param>
    private void CreateResultCustomTypes(SolutionItemFolder itemContainer, IDictionary<string, TypeReference> updatedTypesLookup, ITypeResolver typeResolver)
    {
        // Create result custom types in subfolders first
        foreach (SolutionItemFolder subfolder in itemContainer.GetFolders().Where(i => i.ItemType == "folder"))
        {
            // Subfolders go first, so a result type shared by several processes is created in the
            // deepest folder visited first and skipped elsewhere.
            CreateResultCustomTypes(subfolder, updatedTypesLookup, typeResolver);
        }

        // Now create any required result custom types in the current item container (processes and event execution paths), and update the props file so they are included in the solution's type resolution
        List<string> itemsAddedToContainer = [];
        // Updaters are yielded lazily, so each call to GetProcessUpdatersForItemContainer builds
        // new instances from the current file content.
        foreach (ProcessUpdaterBase processUpdater in GetProcessUpdatersForItemContainer(itemContainer, typeResolver).Where(u => u.ShouldCreateResultCustomType))
        {
            // Processes sharing one result type get a single custom type; CreateResultCustomType
            // would throw on the duplicate key.
            if (!updatedTypesLookup.ContainsKey(processUpdater.ProcessResult.Id))
            {
                processUpdater.CreateResultCustomType(updatedTypesLookup, out string[] resultCustomTypes);
                itemsAddedToContainer.AddRange(resultCustomTypes);
            }
        }

        if (itemsAddedToContainer.Any())
        {
            // Update container properties file to include the newly created result custom types
            SolutionItemFile featureFile = itemContainer.GetFiles().Single(f => f.ItemType == "solution" || (f.Name == itemContainer.Name && f.ItemType == "properties"));
            JsonNode featureFileContent = featureFile.GetContent();
            JsonArray featureFileItems = featureFileContent["Items"]!.AsArray();
            foreach (string itemToAdd in itemsAddedToContainer)
            {
                featureFileItems.Add(itemToAdd);
            }

            featureFile.SetContent(featureFileContent);
        }
    }

    /// <summary>
    /// Recursively updates all process definitions within the specified solution item container and its subcontainers,
    /// applying the provided type updates and recording resulting type changes.
    /// </summary>
    /// <remarks>This method traverses the specified item container and all nested subfolders. When a process's
    /// result type changes, the update is recorded in the provided lookup.</remarks>
    /// <param name="itemContainer">The solution item folder that contains processes and subcontainers to be updated. This parameter is updated
    /// recursively for all nested folders.</param>
    /// <param name="updatedTypesLookup">A read-only dictionary mapping type identifiers to their updated type references. Used to determine how
    /// processes should be updated.</param>
    /// <param name="updatedProcessResultsLookup">A dictionary that accumulates mappings from process identifiers to their updated result type references
    /// during the update operation.</param>
    /// <param name="typeResolver">The type resolver used to resolve type information required for updating processes.</param>
    private void UpdateProcesses(SolutionItemFolder itemContainer, IReadOnlyDictionary<string, TypeReference> updatedTypesLookup, IDictionary<string, TypeReference> updatedProcessResultsLookup, ITypeResolver typeResolver)
    {
        // Update processes in subfolders first
        foreach (SolutionItemFolder subfolder in itemContainer.GetFolders().Where(i => i.ItemType == "folder"))
        {
            UpdateProcesses(subfolder, updatedTypesLookup, updatedProcessResultsLookup, typeResolver);
        }

        // Now update any processes at this level
        foreach (ProcessUpdaterBase processUpdater in GetProcessUpdatersForItemContainer(itemContainer, typeResolver))
        {
            processUpdater.Update(updatedTypesLookup);
            // Only changed results are recorded, so functions that run an unchanged process are
            // left untouched; Add throws on a repeated process id.
            if (processUpdater.ProcessResult != processUpdater.OriginalProcessResult)
            {
                updatedProcessResultsLookup.Add(processUpdater.ProcessId, processUpdater.ProcessResult);
            }
        }
    }

    /// <summary>
    /// Updates the result information for RunProcess functions in all services and functions within the
    /// specified solution folder and its subfolders.
    /// </summary>
    /// <remarks>This method recursively processes nested solution folders to ensure that all RunProcess
    /// functions that reference processes with changed results are updated. The method does not return a value and
    /// modifies the content of the affected functions in place.</remarks>
    /// <param name="itemContainer">The root solution folder to search for services and functions that need their RunProcess function
    /// results updated. This folder and all of its subfolders are processed.</param>
    /// <param name="updatedProcessResultsLookup">A read-only dictionary mapping process IDs to their updated result type references. Used to update the result
    /// information of RunProcess functions that reference processes whose result types have changed.</param>
    private void UpdateRunProcessFunctionsResults(SolutionItemFolder itemContainer, IReadOnlyDictionary<string, TypeReference> updatedProcessResultsLookup)
    {
        // Update RunProcess function results in subfolders first
        foreach (SolutionItemFolder subfolder in itemContainer.GetFolders().Where(i => i.ItemType == "folder"))
        {
            UpdateRunProcessFunctionsResults(subfolder, updatedProcessResultsLookup);
        }

        // All service and function folders at this level need their RunProcess functions updated
        IEnumerable<SolutionItemFolder> serviceProcessFolders =
            [.. itemContainer.GetFolders().Where(i => i.ItemType == "function"),
             .. itemContainer.GetFolders().Where(i => i.ItemType == "service").SelectMany(s => s.GetFolders().Where(i => i.ItemType == "event"))];

        foreach (var serviceProcessFolder in serviceProcessFolders)
        {
            JsonNode serviceProcessFolderContent = serviceProcessFolder.GetFile(serviceProcessFolder.Name, "properties").GetContent();
            // The list includes RunProcess calls nested in execution paths, not only top-level
            // functions.
            foreach (JsonObject functionContent in GetFunctionDefinitions(serviceProcessFolderContent["Functions"]!.AsArray()))
            {
                UpdateRunProcessFunction(serviceProcessFolder, functionContent["Name"]!.GetValue<string>());
            }
        }

        void UpdateRunProcessFunction(SolutionItemFolder process, string functionName)
        {
            SolutionItemFile processFunctionFile = process.GetFile(functionName, "function");
            JsonNode processFunctionContent = processFunctionFile.GetContent();
            // First throws if no property has the id "Process", so every RunProcess function file
            // is expected to have one.
            JsonObject runProcessProperty = processFunctionContent["Properties"]!.AsArray().First(p => p!["Id"]!.GetValue<string>() == "Process")!.AsObject();
            string processId = runProcessProperty["Value"]!["Id"]!.GetValue<string>();
            if (updatedProcessResultsLookup.TryGetValue(processId, out TypeReference? updatedProcessResult))
            {
                // Both the property value and the function's own Result are set so the two stay
                // the same.
                runProcessProperty["Value"]!["Result"] = updatedProcessResult.ToString();
                processFunctionContent["Result"] = updatedProcessResult.ToString();

                processFunctionFile.SetContent(processFunctionContent);
            }
        }
    }

    /// <summary>
    /// Retrieves process updater instances for all processes and service event execution paths contained within the
    /// specified solution item folder or subfolder.
    /// </summary>
    /// <remarks>The updaters are created lazily while the solution's folder structure is enumerated.</remarks>
    /// <param name="itemContainer">The solution item folder representing a project or a solution subfolder from which to retrieve process
    /// updaters. Cannot be null.</param>
    /// <param name="typeResolver">The type resolver used to resolve type information for process updaters. Cannot be null.</param>
    /// <returns>An enumerable collection of <see cref="ProcessUpdaterBase"/> instances, each corresponding to a process or
    /// service event execution path within the specified container.</returns>
    private static IEnumerable<ProcessUpdaterBase> GetProcessUpdatersForItemContainer(SolutionItemFolder itemContainer, ITypeResolver typeResolver)
    {
        IEnumerable<SolutionItemFolder> processFolders = itemContainer.GetFolders().Where(i => i.ItemType == "function");
        foreach (SolutionItemFolder processFolder in processFolders)
        {
            JsonNode processFolderContent = processFolder.GetFile(processFolder.Name, "properties").GetContent();
            JsonValue? resultValue = processFolderContent["Result"]?.AsValue();
            // Only folders with a Result become updaters; others are skipped.
            if (resultValue is not null) // Usually means this folder isn't a function, but another usage of the "function" item type, e.g. a PBO input definition
            {
                string processId = processFolderContent["Id"]!.GetValue<string>();
                TypeReference processResult = TypeReference.Parse(resultValue.GetValue<string>());
                yield return new ProcessUpdater(itemContainer, processId, processFolder, processResult, typeResolver);
            }
        }

        IEnumerable<SolutionItemFolder> serviceFolders = itemContainer.GetFolders().Where(i => i.ItemType == "service");
        foreach (SolutionItemFolder service in serviceFolders)
        {
            JsonObject serviceProperties = service.GetFile(service.Name, "properties").GetContent()["ServiceData"]!.AsObject();
            JsonArray serviceEvents = serviceProperties["Events"]!.AsArray();
            foreach (JsonNode? serviceEvent in serviceEvents)
            {
                JsonValue? resultValue = serviceEvent!["Result"]?.AsValue();
                if (resultValue is not null) // Check needed because RemotingService events don't have a Result value
                {
                    // Older solutions without an event Id fall back to PluginId, so that value
                    // becomes the event's id.
                    string id = serviceEvent.AsObject().ContainsKey("Id") ? serviceEvent["Id"]!.GetValue<string>() : serviceEvent["PluginId"]!.GetValue<string>(); // The event IDs may be missing in very old solutions
                    // The event folder is looked up by the event's Name, so it has to match the
                    // folder name.
                    SolutionItemFolder serviceEventFolder = service.GetFolder(serviceEvent["Name"]!.GetValue<string>(), "event");
                    TypeReference serviceEventResult = TypeReference.Parse(resultValue.GetValue<string>());
                    yield return new ServiceEventUpdater(itemContainer, service, id, serviceEventFolder, serviceEventResult, typeResolver);
                }
            }
        }
    }

    /// <summary>
    /// Recursively enumerates all RunProcess function definition objects from a JSON array of functions and their execution paths.
    /// </summary>
    /// <param name="functions">A <see cref="JsonArray"/> containing function definitions, which may themselves contain execution paths as
    /// nested arrays.</param>
    /// <returns>An enumerable collection of <see cref="JsonObject"/> instances, each representing a RunProcess function definition within
    /// the provided JSON array, including all nested execution paths.</returns>
    internal static IEnumerable<JsonObject> GetFunctionDefinitions(JsonArray functions)
    {
        // Execution paths hold their own Functions arrays, which are searched recursively at any
        // depth.
        IEnumerable<JsonNode> functionExecutionPaths = functions.Select(f => f!.AsObject()).Where(f => f.ContainsKey("ExecutionPaths")).SelectMany(f => f["ExecutionPaths"]!.AsArray())!;
        return functions.Select(f => f!.AsObject()).Where(IsRunProcessFunction).Concat(functionExecutionPaths.SelectMany(p => GetFunctionDefinitions(p["Functions"]!.AsArray())));
    }

    /// <summary>
    /// Determines whether the specified function definition is a RunProcess function.
    /// </summary>
    /// <param name="function">The function definition to check.</param>
    /// <returns>true if the function is a RunProcess function; otherwise, false.</returns>
    internal static bool IsRunProcessFunction(JsonObject function)
    {
        // The indexer throws if a function definition has no Type.
        return function["Type"]!.GetValue<string>() == "Beltaro:RunProcess";
    }
}
